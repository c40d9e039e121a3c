/*
 * Two sbyte-backed modes; SearchCriteria is 0 and so the default value.
 */
namespace ralmeVio.CMS
{
    public enum FeaturedListingsType: sbyte
    {
        SearchCriteria = 0,
        SelectedListings = 1,
    }
}
