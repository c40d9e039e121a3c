using System;
using System.Data.Linq;
using ralmeVio.CMS.Data.Entities;
using System.Data;
using System.Data.Linq.Mapping;
using System.Reflection;

namespace ralmeVio.CMS.Data.DataContext
{
    ///<summary>
    /// The DataCMSDataContext class provides context to the syriVo_CMS database
    ///</summary>
    [Database(Name = "syriVo_CMS")]
    public class DataCMSDataContext: System.Data.Linq.DataContext
    {
        ///<summary>
        /// The Version variable isn't used in the generated code.  It can be used to pass a ticks value to stored procedures to indicate the 'DateTime' the stored procedure was called.  It can also be used as a version number for optimistic concurrency.
        ///</summary>
        public long Version = DateTime.Now.Ticks;

        /// <summary>
        /// One attribute mapping source is shared by every context built through the constructors
        /// that take no mapping source, so the mapping metadata is read from the attributes once
        /// and reused.
        /// </summary>
        private static MappingSource mappingSource = new AttributeMappingSource();

        #region Extensibility Method Definitions
        /// <summary>
        /// The machine-specific key is tried first, so a host whose name has its own entry
        /// overrides the shared one. An entry that is missing or holds an empty string counts as
        /// absent and falls back to the shared key. If neither key is set, a null connection string
        /// reaches the base constructor.
        /// </summary>
        public DataCMSDataContext():
                this(string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[string.Format("syriVo_{0}_CMSConnectionString", System.Environment.MachineName)]) ? System.Configuration.ConfigurationManager.AppSettings["syriVo_CMSConnectionString"] : System.Configuration.ConfigurationManager.AppSettings[string.Format("syriVo_{0}_CMSConnectionString", System.Environment.MachineName)])
        {
            
        }
        /// <summary>
        /// Pass a connection string here to bypass the configuration lookup; the shared attribute
        /// mapping source is still used.
        /// </summary>
        public DataCMSDataContext(string connection) :
                base(connection, mappingSource)
        {
            
        }

        /// <summary>
        /// Takes an existing connection instead of a string, still with the shared attribute
        /// mapping source.
        /// </summary>
        public DataCMSDataContext(IDbConnection connection) :
                base(connection, mappingSource)
        {
            
        }
		
        /// <summary>
        /// This overload and the one below take the caller's mapping source and ignore the shared
        /// static one.
        /// </summary>
        public DataCMSDataContext(string connection, MappingSource mappingSource) :
                base(connection, mappingSource)
        {

        }

        public DataCMSDataContext(IDbConnection connection, MappingSource mappingSource) :
                base(connection, mappingSource)
        {
        }
        #endregion

        /// <summary>
        /// Hides the base method so the tables below go through this single point.
        /// </summary>
        internal Table<TEntity> GetTable<TEntity>() where TEntity : class
        {
            return base.GetTable<TEntity>();
        }
        #region Entity Tables
        ///<summary>
        /// There is no documentation off the underlying table/view "Pages"
        ///</summary>
        public Table<Page> Pages
        {
            // Each call asks the base context for the table again. Queries built from it run
            // against this context and its connection.
            get
            {
                return this.GetTable<Page>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "QueryStrings"
        ///</summary>
        public Table<QueryString> QueryStrings
        {
            get
            {
                return this.GetTable<QueryString>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PageRoles"
        ///</summary>
        public Table<PageRole> PageRoles
        {
            get
            {
                return this.GetTable<PageRole>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Sections"
        ///</summary>
        public Table<Section> Sections
        {
            get
            {
                return this.GetTable<Section>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Sites"
        ///</summary>
        public Table<Site> Sites
        {
            get
            {
                return this.GetTable<Site>();
            }
        }

        ///<summary>
        /// There is no documentation off the underlying table/view "SiteAlias"
        ///</summary>
        public Table<SiteAlias> SiteAlias
        {
            get
            {
                return this.GetTable<SiteAlias>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PropertyWebsites"
        ///</summary>
        public Table<PropertyWebsite> PropertyWebsites
        {
            get
            {
                return this.GetTable<PropertyWebsite>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "M_PropertyWebsite_Automated"
        ///</summary>
        public Table<PropertyWebsite_Automated> PropertyWebsites_Automated
        {
            get
            {
                return this.GetTable<PropertyWebsite_Automated>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PropertyWebsiteOverrides"
        ///</summary>
        public Table<PropertyWebsiteOverride> PropertyWebsiteOverrides
        {
            get
            {
                return this.GetTable<PropertyWebsiteOverride>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PropertyWebsiteVisistat"
        ///</summary>
        public Table<PropertyWebsiteVisistat> PropertyWebsiteVisistat
        {
            get
            {
                return this.GetTable<PropertyWebsiteVisistat>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PropertyWebsiteTemplate"
        ///</summary>
        public Table<PropertyWebsiteTemplate> PropertyWebsiteTemplates
        {
            get
            {
                return this.GetTable<PropertyWebsiteTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "CustomPWTemplate_Owner"
        ///</summary>
        public Table<CustomPWTemplate_Owner> CustomPWTemplate_Owners
        {
            get
            {
                return this.GetTable<CustomPWTemplate_Owner>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "CustomPWTemplatePackages"
        ///</summary>
        public Table<CustomPWTemplatePackage> CustomPWTemplatePackages
        {
            get
            {
                return this.GetTable<CustomPWTemplatePackage>();
            }
        }
        ///<summary>
        /// There is no documentation off the underlying table/view "Templates"
        ///</summary>
        public Table<Template> Templates
        {
            get
            {
                return this.GetTable<Template>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Settings"
        ///</summary>
        public Table<Setting> Settings
        {
            get
            {
                return this.GetTable<Setting>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PlaceHolders"
        ///</summary>
        public Table<PlaceHolder> PlaceHolders
        {
            get
            {
                return this.GetTable<PlaceHolder>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "ApplicationListTemplates"
        ///</summary>
        public Table<ApplicationListTemplate> ApplicationListTemplates
        {
            get
            {
                return this.GetTable<ApplicationListTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "ListTemplate"
        ///</summary>
        public Table<ListTemplate> ListTemplates
        {
            get
            {
                return this.GetTable<ListTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "SectionTemplate"
        ///</summary>
        public Table<SectionTemplate> SectionTemplates
        {
            get
            {
                return this.GetTable<SectionTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "M_StaticHtml"
        ///</summary>
        public Table<StaticHtml> M_StaticHtmls
        {
            get
            {
                return this.GetTable<StaticHtml>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Groups"
        ///</summary>
        public Table<Group> Groups
        {
            get
            {
                return this.GetTable<Group>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "GroupDefaultSettings"
        ///</summary>
        public Table<GroupDefaultSettings> GroupDefaultSettings
        {
            get
            {
                return this.GetTable<GroupDefaultSettings>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "GroupRoles"
        ///</summary>
        public Table<GroupRole> GroupRoles
        {
            get
            {
                return this.GetTable<GroupRole>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Roles"
        ///</summary>
        public Table<Role> Roles
        {
            get
            {
                return this.GetTable<Role>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Users"
        ///</summary>
        public Table<User> Users
        {
            get
            {
                return this.GetTable<User>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "UserGroups"
        ///</summary>
        public Table<UserGroup> UserGroups
        {
            get
            {
                return this.GetTable<UserGroup>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "UserRoles"
        ///</summary>
        public Table<UserRole> UserRoles
        {
            get
            {
                return this.GetTable<UserRole>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "UserSettings"
        ///</summary>
        public Table<UserSetting> UserSettings
        {
            get
            {
                return this.GetTable<UserSetting>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "UserLogins"
        ///</summary>
        public Table<UserLogin> UserLogins
        {
            get
            {
                return this.GetTable<UserLogin>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "UserSites"
        ///</summary>
        public Table<UserSite> UserSites
        {
            get
            {
                return this.GetTable<UserSite>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "M_StaticHtmlHistory"
        ///</summary>
        public Table<StaticHtmlHistory> StaticHtmlHistories
        {
            get
            {
                return this.GetTable<StaticHtmlHistory>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Resources"
        ///</summary>
        public Table<Resource> Resources
        {
            get
            {
                return this.GetTable<Resource>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "ModuleCss"
        ///</summary>
        public Table<ModuleCss> ModuleCss
        {
            get
            {
                return this.GetTable<ModuleCss>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Tips"
        ///</summary>
        public Table<Tip> Tips
        {
            get
            {
                return this.GetTable<Tip>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "SearchExpressions"
        ///</summary>
        public Table<SearchExpression> SearchExpressions
        {
            get
            {
                return this.GetTable<SearchExpression>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Events"
        ///</summary>
        public Table<Event> Events
        {
            get
            {
                return this.GetTable<Event>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "EventCategories"
        ///</summary>
        public Table<EventCategory> EventCategories
        {
            get
            {
                return this.GetTable<EventCategory>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "ResourceCategories"
        ///</summary>
        public Table<ResourceCategory> ResourceCategories
        {
            get
            {
                return this.GetTable<ResourceCategory>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "TipDescriptions"
        ///</summary>
        public Table<TipDescriptions> TipDescriptions
        {
            get
            {
                return this.GetTable<TipDescriptions>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "FormLabel"
        ///</summary>
        public Table<FormLabel> FormLabels
        {
            get
            {
                return this.GetTable<FormLabel>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_HTMLContent"
        ///</summary>
        public Table<Generator_DefaultHTMLContent> Generator_HTMLContents
        {
            get
            {
                return this.GetTable<Generator_DefaultHTMLContent>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_OverviewTexts"
        ///</summary>
        public Table<Generator_OverviewTexts> Generator_OverviewTexts
        {
            get
            {
                return this.GetTable<Generator_OverviewTexts>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_SiteAlias"
        ///</summary>
        public Table<Generator_SiteAlias> Generator_SiteAliases
        {
            get
            {
                return this.GetTable<Generator_SiteAlias>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_SiteSettings"
        ///</summary>
        public Table<Generator_SiteSettings> Generator_SiteSettings
        {
            get
            {
                return this.GetTable<Generator_SiteSettings>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_Template"
        ///</summary>
        public Table<Generator_Template> Generator_Templates
        {
            get
            {
                return this.GetTable<Generator_Template>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_PlaceHolder"
        ///</summary>
        public Table<Generator_PlaceHolder> Generator_PlaceHolders
        {
            get
            {
                return this.GetTable<Generator_PlaceHolder>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_Pages"
        ///</summary>
        public Table<Generator_Page> Generator_Page
        {
            get
            {
                return this.GetTable<Generator_Page>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_Sections"
        ///</summary>
        public Table<Generator_Section> Generator_Sections
        {
            get
            {
                return this.GetTable<Generator_Section>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Generator_SectionSetting"
        ///</summary>
        public Table<Generator_SectionSetting> Generator_SectionSettings
        {
            get
            {
                return this.GetTable<Generator_SectionSetting>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "SettingsMasterPageAdmin"
        ///</summary>
        public Table<SettingsMasterPageAdmin> SettingsMasterPageAdmins
        {
            get
            {
                return this.GetTable<SettingsMasterPageAdmin>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "PlaceHoldersMasterPageAdmin"
        ///</summary>
        public Table<PlaceHoldersMasterPageAdmin> PlaceHoldersMasterPageAdmins
        {
            get
            {
                return this.GetTable<PlaceHoldersMasterPageAdmin>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "M_SiteExceptions"
        ///</summary>
        public Table<SiteException> SiteExceptions
        {
            get
            {
                return this.GetTable<SiteException>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Portals"
        ///</summary>
        public Table<Portal> Portals
        {
            get
            {
                return this.GetTable<Portal>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "GoogleBaseAccounts"
        ///</summary>
        public Table<GoogleBaseAccount> GoogleBaseAccounts
        {
            get
            {
                return this.GetTable<GoogleBaseAccount>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminPlaceHolders"
        ///</summary>
        public Table<AdminPlaceHolder> AdminPlaceHolders
        {
            get
            {
                return this.GetTable<AdminPlaceHolder>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminTemplates"
        ///</summary>
        public Table<AdminTemplate> AdminTemplates
        {
            get
            {
                return this.GetTable<AdminTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminPageSites"
        ///</summary>
        public Table<AdminPageSite> AdminPageSites
        {
            get
            {
                return this.GetTable<AdminPageSite>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminPages"
        ///</summary>
        public Table<AdminPage> AdminPages
        {
            get
            {
                return this.GetTable<AdminPage>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminSections"
        ///</summary>
        public Table<AdminSection> AdminSections
        {
            get
            {
                return this.GetTable<AdminSection>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminModuleTypes"
        ///</summary>
        public Table<AdminModuleType> AdminModuleTypes
        {
            get
            {
                return this.GetTable<AdminModuleType>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminSettings"
        ///</summary>
        public Table<AdminSetting> AdminSettings
        {
            get
            {
                return this.GetTable<AdminSetting>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminSectionEvents"
        ///</summary>
        public Table<AdminSectionEvent> AdminSectionEvents
        {
            get
            {
                return this.GetTable<AdminSectionEvent>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Bugs"
        ///</summary>
        public Table<Bug> Bugs
        {
            get
            {
                return this.GetTable<Bug>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "DesignViews"
        ///</summary>
        public Table<DesignView> DesignViews
        {
            get
            {
                return this.GetTable<DesignView>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "ModuleTypes"
        ///</summary>
        public Table<ModuleType> ModuleTypes
        {
            get
            {
                return this.GetTable<ModuleType>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "SectionChanges"
        ///</summary>
        public Table<SectionChange> SectionChanges
        {
            get
            {
                return this.GetTable<SectionChange>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Support"
        ///</summary>
        public Table<Support> Support
        {
            get
            {
                return this.GetTable<Support>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "RedirectRules"
        ///</summary>
        public Table<RedirectRule> RedirectRules
        {
            get
            {
                return this.GetTable<RedirectRule>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "AdminSiteTemplate"
        ///</summary>
        public Table<AdminSiteTemplate> AdminSiteTemplate
        {
            get
            {
                return this.GetTable<AdminSiteTemplate>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "m_PageGroup"
        ///</summary>
        public Table<PageGroup> PageGroups
        {
            get
            {
                return this.GetTable<PageGroup>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "MenuItem"
        ///</summary>
        public Table<MenuItem> MenuItems
        {
            get
            {
                return this.GetTable<MenuItem>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Menu"
        ///</summary>
        public Table<Menu> Menus
        {
            get
            {
                return this.GetTable<Menu>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Package_Owner"
        ///</summary>
        public Table<Package_Owner> Package_Owners
        {
            get
            {
                return this.GetTable<Package_Owner>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Packages"
        ///</summary>
        public Table<Package> Packages
        {
            get
            {
                return this.GetTable<Package>();
            }
        }


        ///<summary>
        /// There is no documentation off the underlying table/view "Screenflow"
        ///</summary>
        public Table<Screenflow> Screenflows
        {
            get
            {
                return this.GetTable<Screenflow>();
            }
        }
        #endregion

        #region Stored Procedures
        ///<summary>
        /// There is no documentation off the underlying procedure/function "DeleteUser"
        ///</summary>
        [Function(Name = "dbo.DeleteUser")]
        public int DeleteUser([Parameter(Name = "UserSiteId", DbType = "Int")] int? userSiteId,
            [Parameter(Name = "MoveActivityToId", DbType = "Int")] int? moveActivityToId, 
            [Parameter(Name = "SiteId", DbType = "Int")]int? siteId)
        {
            // The current method's parameter attributes map the arguments to the procedure
            // parameters by name, so their order and names must match the method signature. A null
            // argument is sent as a database null.
            IExecuteResult result = ExecuteMethodCall(this,
                ((MethodInfo)(MethodBase.GetCurrentMethod())), userSiteId, moveActivityToId, siteId);
            // The cast throws if the procedure yields no integer return value.
            return (int)(result.ReturnValue);
        }

        ///<summary>
        /// There is no documentation off the underlying procedure/function "Create_AdminSitePages_ForSiteId"
        ///</summary>
        [Function(Name = "dbo.Create_AdminSitePages_ForSiteId")]
        public int Create_AdminSitePages_ForSiteId([Parameter(Name = "SiteId", DbType = "Int")] int? siteId)
        {
            // The SiteId parameter attribute must match the procedure's parameter name, or the
            // call fails at run time.
            IExecuteResult result = ExecuteMethodCall(this, ((MethodInfo)(MethodBase.GetCurrentMethod())), siteId);
            // The procedure's integer return value is passed through as it is.
            return (int)(result.ReturnValue);
        }
        #endregion
    }
}
