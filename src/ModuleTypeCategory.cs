/*
 * Six sbyte-backed categories 0 to 5, with Unknown as the zero default.
 */
namespace ralmeVio.CMS
{
    public enum ModuleTypeCategory: sbyte
    {
        Unknown = 0,
        SearchForms = 1,
        Forms = 2,
        HomePage = 3,
        MyAccount = 4,
        UsefulLinks = 5,
    }
}
