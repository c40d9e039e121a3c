/*
 * Six sbyte-backed categories; None is 0, so default values read as None.
 */
namespace ralmeVio.CMS
{
    public enum DefaultHTMLCategory: sbyte
    {
        None = 0,
        Real_Estate_Guides = 1,
        Tips = 2,
        Service_Guides = 3,
        Miscellaneous = 4,
        Reports_and_Tools = 5,
    }

}
