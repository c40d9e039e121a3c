/*
 * Twenty-three template kinds as contiguous sbyte values 0 through 22, with no gaps between them.
 */
namespace ralmeVio.CMS
{
    /// <summary>
    /// The sbyte base limits members to -128..127, and ListingResults, as 0, is what default or
    /// unassigned values read as.
    /// </summary>
    public enum ListTemplateType: sbyte
    {
        ListingResults = 0,
        ListingDetails = 1,
        ListingFeature = 2,
        ListingStrip = 3,
        Agent = 4,
        AdministrationListingResults = 5,
        FeaturedListings = 6,
        OpenHouses = 7,
        SavedListings = 8,
        FeaturedAgent = 9,
        InventoryStats = 10,
        OnlyMapSearchResults = 11,
        ListingResultsRss = 12,
        PrintProperty = 13,
        SEOLandingPage = 14,
        PropWebsitePrintDetails = 15,
        AdministrationEmailTools = 16,
        AdministrationPrintFlyer = 17,
        AdministrationAgentViewFlyer = 18,
        NewToMarket = 19,
        HighlightSheets = 20,
        FeaturedListingsHighlighted = 21,
        FeaturedListingsPremium = 22
    }
}
