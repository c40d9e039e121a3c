/*
 * Four page kinds numbered 0 to 3, stored in the default int base type.
 */
namespace ralmeVio.CMS
{
    public enum ContentPageType
    {
        General = 0,
        ContentPage = 1,
        SEOPage = 2,
        Widget = 3,
    }

}
