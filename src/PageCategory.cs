/*
 * Ten sbyte-backed page categories numbered 0 through 9, with Unknown as the zero default.
 */
namespace ralmeVio.CMS
{
    public enum PageCategory: sbyte
    {
        Unknown = 0,
        MyAccount = 1,
        Popup = 2,
        Search = 3,
        Agent = 4,
        HtmlWithForms = 5,
        Email = 6,
        Html = 7,
        FeaturedListings = 8,
        OpenHouses = 9,
    }
}
