using System;

namespace ralmeVio.CMS
{
    /// <summary>
    /// Values run by position from Masteradmin = 0 up to EditAgentAlias = 58. Inserting or
    /// reordering a member shifts the number of every member after it, so new members belong at the
    /// end.
    /// </summary>
    public enum PermissionLevel
    {
        Masteradmin = 0,
        HTMLPagesList,
        HTMLPageEdit,
        ViewListigs,
        ViewContacts,
        EditContacts,
        DeleteContacts,
        AddContacts,
        ViewAgents,
        EditAgents,
        DeleteAgents,
        AddAgents,
        HTMLViewHistory,
        FeatureListings,
        EditListing,
        AddListing,
        AgentsSettings,
        ViewEvents,
        EditEvents,
        AddEvents,
        ViewFileManagement,
        EditFileManagement,
        ViewAnnouncements,
        EditAnnouncements,
        DeleteListings,
        FeatureAgents,
        DeleteEvents,
        DeleteAnnouncements,
        DeleteFileManagement,
        AccountInfoManagement,
        EmailTools,
        VideoTools,
        LinkTools,
        ResourcesTools,
        LinksSlideShowTools,
        Advertising,
        EditOfficeInfo,
        WebsitesAdmin,
        EditAutoAssignMembers,
        CreateAgentAccount,
        Subpages,
        Autoresponders,
        MarketSnapshot,
        EditMeta,
        AddMeta,
        CopyHTML,
        GetSocial,
        OfficePwAdmin,
        DuplicateListing,
        ViewAllSavedSearches,
        SetSiteSuspendedStatus,
        ViewVisistat,
        ViewRoundRobinStatus,
        AgentRights,
        AdminRights,
        AgentInfoOnly,
        AttachListingsAsPdf,
        OverridePocOnPrintFlyer,
        EditAgentAlias,
    }

    /// <summary>
    /// Numbered 0 to 3. An uninitialised field of this type reads as NotGenerated because its value
    /// is 0.
    /// </summary>
    public enum PropertyWebsiteStatus
    {
        NotGenerated = 0,
        FreePreview,
        PendingPayment,
        Generated,
    }

    /// <summary>
    /// Members before Other are numbered 0 to 15, with OfficeAnnouncementsV3 at 15. Other is pinned
    /// at 100, which leaves 16 to 99 free for new members without changing Other's value.
    /// </summary>
    [Serializable]
    public enum TipsCategory
    {
        OfficeAnnouncements,
        syriVoMarketing,
        SearchModuleTips,
        ListingsModuleTips,
        ContactsModuleTips,
        EmailToolsModuleTips,
        ContentPagesModuleTips,
        AgentsModuleTips,
        ReportsModuleTips,
        CMAModuleTips,
        ToolsModuleTips,
        TipOfTheWeek,
        HomepageBanner,
        OpenHouses,
        ImportantLinks,
        OfficeAnnouncementsV3,
        Other = 100,
    }

    /// <summary>
    /// Public is 0, so it is this type's default value.
    /// </summary>
    [Serializable]
    public enum ResourceCategoryTypes
    {
        Public,

        Agents,

        Listings,
    }

    /// <summary>
    /// Explicit values fix Original at 0 and V3 at 1, so a default instance is Original.
    /// </summary>
    public enum PageVersion
    {
        Original = 0,
        V3 = 1,
    }

    /// <summary>
    /// V2 is 0 and therefore the default, and V25 is 1.
    /// </summary>
    public enum SiteVersion
    {
        V2 = 0,
        V25 = 1,
    }
}
