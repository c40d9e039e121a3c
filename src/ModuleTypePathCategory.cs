/*
 * Five sbyte values 0 to 4; Forms is 0, hence the default value.
 */
namespace ralmeVio.CMS
{
    public enum ModuleTypePathCategory :sbyte
    {
        Forms = 0,
        CustomTools = 1,
        RealEstate = 2,
        MyAccount = 3,
        PropertyWebsites = 4
    }
}
