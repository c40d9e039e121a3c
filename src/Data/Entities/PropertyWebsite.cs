/*
 * Maps a row of dbo.PropertyWebsites to a LINQ to SQL entity and adds static helpers that read,
 * cache, save and delete those rows and that build a site's standard set of property-website
 * pages. Column setters raise PropertyChanging before a real change and PropertyChanged after it,
 * which LINQ to SQL change tracking listens to, while the association setters and the EntitySet
 * attach and detach callbacks keep both ends of each relation in step. Reads open a new Factory
 * context per call; Save and Delete go through Factory's static members, then rewrite the file
 * named by StorageFile and evict the per-site cached list. GeneratePropertyWebsitePages creates
 * any missing page of each property-website page type for a site, with sections and settings, and
 * links the given property website to its home and pop-up pages through overrides.
 */
namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.IO;
    using System.Web;
    using System.Linq;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ComponentModel;
    using System.Configuration;

    using ralmeVio.CMS.Data.DataContext;
    using ralmeVio.DataCore;
    using ralmeVio.Files;

    /// <summary>
    /// Each public property below carries its own Column or Association mapping, so this class is
    /// the whole mapping for the table; renaming a Storage value without renaming its field breaks
    /// materialization, because LINQ to SQL writes loaded values straight into the named field.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.PropertyWebsites")]
    public class PropertyWebsite : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared, immutable instance with an empty property name is passed to every
        /// PropertyChanging call, so raising the event allocates nothing; listeners learn that
        /// something is about to change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        
        private int id;
        
        private int siteId;
        
        private int? listingId;
        
        private string listingName;
        
        private bool isLaunched;
        
        private string metaTitle;
        
        private string metaDescription;
        
        private string metaKeywords;
        
        private string theme;
        
        private System.Nullable<int> templateId;
        
        private bool agentWebsite;
        
        private System.Nullable<int> ownerMemberId;
        
        private bool active;
        
        private string url;
        
        /// <summary>
        /// Child rows whose PropertyWebsiteId equals this Id; the set is created in the constructor
        /// with callbacks that set or clear each child's back reference.
        /// </summary>
        private EntitySet<SiteAlias> siteAliases;
        
        /// <summary>
        /// Per-page overrides of theme and template for this property website, filled by
        /// GeneratePropertyWebsitePages and removed one by one in Delete.
        /// </summary>
        private EntitySet<PropertyWebsiteOverride> propertyWebsiteOverrides;
        
        /// <summary>
        /// Holds at most one related PropertyWebsiteVisistat; the key lives on that row, not on
        /// this one, so this side is never the foreign key.
        /// </summary>
        private EntityRef<PropertyWebsiteVisistat> propertyWebsiteVisistat;
        
        /// <summary>
        /// Screenflows that point at this property website; Delete removes each of them before the
        /// row itself.
        /// </summary>
        private EntitySet<Screenflow> screenflows;
        
        /// <summary>
        /// Loaded or assigned Template; once it holds a value, the TemplateId setter refuses
        /// changes and the Template setter becomes the only way to change the key.
        /// </summary>
        private EntityRef<Template> template;

        /// <summary>
        /// Builds the association holders before any mapped value is loaded, so the attach and
        /// detach callbacks are in place when LINQ to SQL fills the sets.
        /// </summary>
        public PropertyWebsite()
        {
            // Each EntitySet gets an attach and a detach callback; adding a SiteAlias to the set
            // runs attachsiteAliases, removing one runs detachsiteAliases.
            this.siteAliases = new EntitySet<SiteAlias>(new Action<SiteAlias>(this.attachsiteAliases), new Action<SiteAlias>(this.detachsiteAliases));
            this.propertyWebsiteOverrides = new EntitySet<PropertyWebsiteOverride>(new Action<PropertyWebsiteOverride>(this.attachpropertyWebsiteOverrides), new Action<PropertyWebsiteOverride>(this.detachpropertyWebsiteOverrides));
            // A default EntityRef reports HasLoadedOrAssignedValue as false, which the TemplateId
            // setter and both reference setters rely on to tell an untouched reference from one
            // set to null.
            this.propertyWebsiteVisistat = default(EntityRef<PropertyWebsiteVisistat>);
            this.screenflows = new EntitySet<Screenflow>(new Action<Screenflow>(this.attachscreenflows), new Action<Screenflow>(this.detachscreenflows));
            this.template = default(EntityRef<Template>);
        }
        /// <summary>
        /// Identity column: the database assigns the value, and AutoSync.OnInsert reads it back
        /// after the insert, so Id moves from 0 to the new key during SubmitChanges; Save relies on
        /// Id being 0 to tell a new row from an existing one.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="id", AutoSync = AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Notifications fire only on a real change; assigning the current value again
                // leaves change tracking untouched.
                if ((this.id != value))
                {
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }
        
        /// <summary>
        /// UpdateCheck.Never leaves this column out of the optimistic concurrency check, so an
        /// update is not rejected when another writer changed SiteId in between; most columns here
        /// use the same setting.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="siteId", DbType="Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SiteId
        {
            get
            {
                return this.siteId;
            }
            set
            {
                if ((this.siteId != value))
                {
                    this.SendPropertyChanging();
                    this.siteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }
        
        /// <summary>
        /// No UpdateCheck is given, so the default applies and the stored ListingId is compared on
        /// update; rows with a null ListingId never match the listing filters in Get,
        /// HasPropertyWebsite and ListByListing.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="listingId", DbType="Int NULL")]
        public int? ListingId
        {
            get
            {
                return this.listingId;
            }
            set
            {
                if ((this.listingId != value))
                {
                    this.SendPropertyChanging();
                    this.listingId = value;
                    this.SendPropertyChanged("ListingId");
                }
            }
        }
        
        /// <summary>
        /// Nothing in this class enforces the 50-character limit; a longer value only meets the
        /// column size when SubmitChanges sends it to the database.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="listingName", DbType="NVarChar(50) NOT NULL", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public string ListingName
        {
            get
            {
                return this.listingName;
            }
            set
            {
                if ((this.listingName != value))
                {
                    this.SendPropertyChanging();
                    this.listingName = value;
                    this.SendPropertyChanged("ListingName");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="isLaunched", DbType="bit NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public bool IsLaunched
        {
            get
            {
                return this.isLaunched;
            }
            set
            {
                if ((this.isLaunched != value))
                {
                    this.SendPropertyChanging();
                    this.isLaunched = value;
                    this.SendPropertyChanged("IsLaunched");
                }
            }
        }
        
        /// <summary>
        /// The setter stores whatever it receives, null included; the same holds for
        /// MetaDescription, MetaKeywords and Theme below.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="metaTitle", DbType="NVarChar(512) NULL", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public string MetaTitle
        {
            get
            {
                return this.metaTitle;
            }
            set
            {
                if ((this.metaTitle != value))
                {
                    this.SendPropertyChanging();
                    this.metaTitle = value;
                    this.SendPropertyChanged("MetaTitle");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="metaDescription", DbType="NVarChar(MAX) NULL", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public string MetaDescription
        {
            get
            {
                return this.metaDescription;
            }
            set
            {
                if ((this.metaDescription != value))
                {
                    this.SendPropertyChanging();
                    this.metaDescription = value;
                    this.SendPropertyChanged("MetaDescription");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="metaKeywords", DbType="NVarChar(MAX) NULL", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public string MetaKeywords
        {
            get
            {
                return this.metaKeywords;
            }
            set
            {
                if ((this.metaKeywords != value))
                {
                    this.SendPropertyChanging();
                    this.metaKeywords = value;
                    this.SendPropertyChanged("MetaKeywords");
                }
            }
        }
        
        /// <summary>
        /// Site theme name for this property website; GeneratePropertyWebsitePages takes per-page
        /// themes from PropertyWebsiteTemplate instead and never reads this value.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="theme", DbType="VarChar(50) NULL", CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
        public string Theme
        {
            get
            {
                return this.theme;
            }
            set
            {
                if ((this.theme != value))
                {
                    this.SendPropertyChanging();
                    this.theme = value;
                    this.SendPropertyChanged("Theme");
                }
            }
        }
        
        /// <summary>
        /// Raw foreign key to Template; the Template setter below writes the backing field directly
        /// so the two stay in agreement.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="templateId", DbType="Int NULL", UpdateCheck = UpdateCheck.Never)]
        public System.Nullable<int> TemplateId
        {
            get
            {
                return this.templateId;
            }
            set
            {
                if ((this.templateId != value))
                {
                    // Once Template has been loaded or assigned, changing the key here would leave
                    // it out of step with the reference, so LINQ to SQL's exception is thrown; set
                    // Template instead, which updates templateId itself.
                    if (this.template.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this.templateId = value;
                    this.SendPropertyChanged("TemplateId");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="agentWebsite", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public bool AgentWebsite
        {
            get
            {
                return this.agentWebsite;
            }
            set
            {
                if ((this.agentWebsite != value))
                {
                    this.SendPropertyChanging();
                    this.agentWebsite = value;
                    this.SendPropertyChanged("AgentWebsite");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="ownerMemberId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<int> OwnerMemberId
        {
            get
            {
                return this.ownerMemberId;
            }
            set
            {
                if ((this.ownerMemberId != value))
                {
                    this.SendPropertyChanging();
                    this.ownerMemberId = value;
                    this.SendPropertyChanged("OwnerMemberId");
                }
            }
        }
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="active", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
        public bool Active
        {
            get
            {
                return this.active;
            }
            set
            {
                if ((this.active != value))
                {
                    this.SendPropertyChanging();
                    this.active = value;
                    this.SendPropertyChanged("Active");
                }
            }
        }
        
        /// <summary>
        /// Url is the only string column here without NOT NULL or CanBeNull=false, so a null value
        /// can be stored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="url", DbType="NVarChar(250)", UpdateCheck=UpdateCheck.Never)]
        public string Url
        {
            get
            {
                return this.url;
            }
            set
            {
                if ((this.url != value))
                {
                    this.SendPropertyChanging();
                    this.url = value;
                    this.SendPropertyChanged("Url");
                }
            }
        }
        
        /// <summary>
        /// Joins this Id to SiteAlias.PropertyWebsiteId; GetBySiteAlias walks the same relation
        /// from the alias side.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsite_SiteAlias", Storage="siteAliases", ThisKey="Id", OtherKey="PropertyWebsiteId")]
        public EntitySet<SiteAlias> SiteAliases
        {
            get
            {
                return this.siteAliases;
            }
            set
            {
                // Assign replaces the set's contents with the given items, so the detach callback
                // runs for removed children and the attach callback for added ones.
                this.siteAliases.Assign(value);
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsite_PropertyWebsiteOverride", Storage="propertyWebsiteOverrides", ThisKey="Id", OtherKey="PropertyWebsiteId")]
        public EntitySet<PropertyWebsiteOverride> PropertyWebsiteOverrides
        {
            get
            {
                return this.propertyWebsiteOverrides;
            }
            set
            {
                this.propertyWebsiteOverrides.Assign(value);
            }
        }
        /// <summary>
        /// IsUnique marks a one-to-one relation and IsForeignKey=false says the PropertyWebsiteId
        /// key is on the other row, so this setter has no local key field to update.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "PropertyWebsite_PropertyWebsiteVisistat", Storage = "propertyWebsiteVisistat", ThisKey = "Id", OtherKey="PropertyWebsiteId", IsUnique=true, IsForeignKey=false)]
        public PropertyWebsiteVisistat PropertyWebsiteVisistat
        {
            get
            {
                return this.propertyWebsiteVisistat.Entity;
            }
            set
            {
                PropertyWebsiteVisistat previousValue = this.propertyWebsiteVisistat.Entity;
                // The second test lets a first assignment go through even when the value equals
                // the empty default, for example setting null on a fresh entity, so the reference
                // counts as assigned afterwards.
                if (((previousValue != value) 
                            || (this.propertyWebsiteVisistat.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The old entity is detached before the new one is set, and its back reference
                    // is cleared so it no longer points here.
                    if ((previousValue != null))
                    {
                        this.propertyWebsiteVisistat.Entity = null;
                        previousValue.PropertyWebsite = null;
                    }
                    // Setting value.PropertyWebsite right after ties the other side to this
                    // instance; with null nothing is linked and the reference ends up empty but
                    // assigned.
                    this.propertyWebsiteVisistat.Entity = value;
                    if ((value != null))
                    {
                        value.PropertyWebsite = this;
                    }
                    this.SendPropertyChanged("PropertyWebsiteVisistat");
                }
            }
        }
        
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsite_Screenflow", Storage="screenflows", ThisKey="Id", OtherKey="PropertyWebsiteId")]
        public EntitySet<Screenflow> Screenflows
        {
            get
            {
                return this.screenflows;
            }
            set
            {
                this.screenflows.Assign(value);
            }
        }
        
        /// <summary>
        /// IsForeignKey=true: this row holds TemplateId, so the setter maintains that key alongside
        /// the reference.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsite", Storage="template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
        public Template Template
        {
            get
            {
                return this.template.Entity;
            }
            set
            {
                Template previousValue = this.template.Entity;
                
                // Same guard as the visit-stat setter: a repeated assignment is ignored unless the
                // reference has never been loaded or assigned.
                if (((previousValue != value) || (this.template.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The reference is emptied before Remove so that any callback on the old
                    // template's collection sees this entity already detached.
                    if ((previousValue != null))
                    {
                        this.template.Entity = null;
                        previousValue.PropertyWebsites.Remove(this);
                    }

                    // The entity is set before the new template's collection is updated; the key
                    // is then copied from it, for example a template with Id 5 makes templateId 5.
                    this.template.Entity = value;
                    if ((value != null))
                    {
                        value.PropertyWebsites.Add(this);
                        // Written to the field, not through TemplateId, because that setter would
                        // throw now that the reference holds a value.
                        this.templateId = value.Id;
                    }
                    else
                    {
                        // Clearing the template also clears the key, so the row is saved with a
                        // null TemplateId.
                        this.templateId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Template");
                }
            }
        }

        /// <summary>
        /// LINQ to SQL subscribes to this to take a snapshot before the first change; every setter
        /// and callback raises it before changing state.
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so that a derived entity can add its own handling; passes the shared empty
        /// arguments described above.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((PropertyChanging != null))
                PropertyChanging(this, emptyChangingEventArgs);
        }

        /// <summary>
        /// Builds new arguments on each call so listeners receive the exact property name, for
        /// example "Template" after a template change.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((PropertyChanged != null))
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Run by the siteAliases set when an alias is added; raising PropertyChanging first lets
        /// change tracking notice the parent before the child's back reference changes.
        /// </summary>
        private void attachsiteAliases(SiteAlias entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = this;
        }
        
        /// <summary>
        /// Run on removal from the set; clearing the back reference detaches the alias from this
        /// website in memory.
        /// </summary>
        private void detachsiteAliases(SiteAlias entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = null;
        }
        
        /// <summary>
        /// Same pattern for overrides: the child's PropertyWebsite is kept pointing at the set that
        /// holds it.
        /// </summary>
        private void attachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = this;
        }
        
        private void detachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = null;
        }
        
        /// <summary>
        /// Same pattern for screenflows; Delete walks this set before removing the parent row.
        /// </summary>
        private void attachscreenflows(Screenflow entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = this;
        }
        
        private void detachscreenflows(Screenflow entity)
        {
            this.SendPropertyChanging();
            entity.PropertyWebsite = null;
        }

        #region public methods

        /// <summary>
        /// Looks up the property website behind a site alias through a cache entry built with the
        /// dependency file path; RefreshStorageFile rewrites that same file in Save and Delete.
        /// </summary>
        public static PropertyWebsite GetBySiteAlias(int siteAliasId)
        {
            PropertyWebsite retVal;

            // The cache utility is given the dependency file path, unlike the one in
            // CurrentPropertyWebsitesCached.
            CacheUtil cache = new CacheUtil(StorageFile);
            // The key joins the type's full name and the alias id. For example, alias 42 gives
            // "ralmeVio.CMS.Data.Entities.PropertyWebsite_42", so different aliases never share an
            // entry.
            string cacheKey = string.Format("{0}_{1}", typeof(PropertyWebsite).FullName, siteAliasId);

            // The delegate is only invoked to fill the cache; its result, including a fallback
            // value, is what later calls with the same alias id get back.
            retVal = cache.GetFromCache<PropertyWebsite>(cacheKey, () =>
            {
                // Starts from a new, unsaved instance with Id 0, so an unknown alias yields that
                // empty entity rather than null and it is cached as such.
                retVal = new PropertyWebsite();
                SiteAlias siteAlias = Factory.GetEntity<SiteAlias, int>(siteAliasId);
                // For an alias that exists the result is its PropertyWebsite, which is null if the
                // alias is linked to no website; in that case null is cached.
                if (siteAlias != null) retVal = siteAlias.PropertyWebsite;
                return retVal;
            });

            return retVal;
        }

        /// <summary>
        /// Returns the first match for the listing and site pair in whatever order the database
        /// gives, since no ordering is applied; HasPropertyWebsite uses the same filter.
        /// </summary>
        public static PropertyWebsite Get(int listingId, int siteId)
        {
            Factory f = new Factory();
            // The query runs on a fresh context each call, so the returned entity is tracked by
            // that context, not by the one Factory's static methods use.
            PropertyWebsite retVal = (from pw in f.FactoryContext.PropertyWebsites
                                      where pw.ListingId.Equals(listingId) && pw.SiteId.Equals(siteId)
                                      select pw).FirstOrDefault();

            return retVal;
        }

        /// <summary>
        /// Id is the primary key, so SingleOrDefault gets either one row or null for an unknown id.
        /// </summary>
        public static PropertyWebsite Get(int id)
        {
            Factory f = new Factory();
            // As with the other readers, the result is attached to a context created just for this
            // call.
            PropertyWebsite retVal = (from pw in f.FactoryContext.PropertyWebsites
                                      where pw.Id.Equals(id)
                                      select pw).SingleOrDefault();

            return retVal;
        }

        /// <summary>
        /// Any becomes an existence test in the database, so no entity is loaded; true exactly when
        /// Get(listingId, siteId) would return a row.
        /// </summary>
        public static bool HasPropertyWebsite(int listingId, int siteId)
        {
            Factory f = new Factory();
            bool retVal = (from pw in f.FactoryContext.PropertyWebsites
                           where pw.ListingId.Equals(listingId) && pw.SiteId.Equals(siteId)
                           select pw).Any();

            return retVal;
        }

        /// <summary>
        /// Loads every row of the table, across all sites, with no filtering or caching.
        /// </summary>
        public static List<PropertyWebsite> List()
        {
            Factory f = new Factory();
            return f.FactoryContext.PropertyWebsites.ToList();
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly: the clone shares the same EntitySet objects,
        /// whose callbacks are bound to the original, and the event delegates, so subscribers of
        /// the original also hear the clone's changes.
        /// </summary>
        public PropertyWebsite Clone()
        {
            return (PropertyWebsite)MemberwiseClone();
        }

        /// <summary>
        /// Per-site list served from the cache; the first call for a site runs List(siteId), later
        /// calls reuse the stored list until Save or Delete evicts that site's key.
        /// </summary>
        public static List<PropertyWebsite> CurrentPropertyWebsitesCached(int siteId)
        {
            List<PropertyWebsite> retVal = new List<PropertyWebsite>();
            CacheUtil cacheUtil = new CacheUtil();

            // The key is per site, for example "..._SiteId7". It is built without StorageFile, so
            // RefreshStorageFile plays no part in this entry; Save and Delete remove it instead.
            string cacheKey = string.Format("{0}_SiteId{1}", typeof(PropertyWebsite).FullName, siteId);

            // On a miss the delegate queries the database; the list it returns is what gets stored
            // under the key.
            List<PropertyWebsite> objList = cacheUtil.GetFromCache<List<PropertyWebsite>>(cacheKey, () =>
            {
                List<PropertyWebsite> _list = List(siteId);
                return _list;
            });

            // Callers receive the result of Copy on the cached list, not the stored list itself.
            retVal = objList.Copy();

            return retVal;

        }

        /// <summary>
        /// Uncached query for the websites of one site; CurrentPropertyWebsitesCached uses it to
        /// fill the cache.
        /// </summary>
        public static List<PropertyWebsite> List(int siteId)
        {
            Factory f = new Factory();
            return (from pw in f.FactoryContext.PropertyWebsites
                    where pw.SiteId == siteId
                    select pw).ToList();
        }
        /// <summary>
        /// Rows whose ListingId is null are never returned, since they cannot equal the int
        /// argument.
        /// </summary>
        public static List<PropertyWebsite> ListByListing(int listingId)
        {
            Factory f = new Factory();
            return (from pw in f.FactoryContext.PropertyWebsites
                    where pw.ListingId == listingId
                    select pw).ToList();
        }

        /// <summary>
        /// Makes sure the site has one page of each property-website page type, up to 17 pages with
        /// their sections and settings, and the given property website has overrides for the home,
        /// print-details and brochure pages; returns the home page id. For example, on a new site
        /// the first call creates all 17 pages and 3 overrides, while a second call for another
        /// property website of the same site finds every page by PageType and only adds that
        /// website's 3 overrides.
        /// </summary>
        public static int GeneratePropertyWebsitePages(int propWebsiteTemplateId, int propWebsiteId, int siteId)
        {
            // The template id must exist: the next line reads TemplateId from the result without a
            // null check.
            PropertyWebsiteTemplate propWebsiteTemplate = PropertyWebsiteTemplate.Get(propWebsiteTemplateId);
            int homePageId = 0;
            // The default template supplies the placeholders for every page that has no dedicated
            // home or pop-up template.
            Template defaultTemplate = Template.GetTemplateById(propWebsiteTemplate.TemplateId);

            // Module types id
            const int sectionBasicTitleBarModuleTypeId = 172;

            // All the site's pages are read once; each existence and alias test below runs against
            // this list, so pages created during this call are not in it.
            List<Page> pages = Page.GetPagesBySite(siteId);
            // Pages are found by PageType, not by alias, so a page renamed by an editor is still
            // recognized and not created again.
            Page homePage = (from p in pages where p.PageType == PageType.PropertyWebsiteIndex select p).FirstOrDefault();
            // Only a new home page gets sections; an existing one is reused as it stands and only
            // its id is taken.
            if (homePage == null)
            {
                #region Home Page Sections

                // Get place holders
                PlaceHolder headerPlaceHolder = null, slideShowPlaceholder = null, detailsPlaceholder = null, smallDetailsPlaceholder = null;
                // With a home template its named placeholders are used; each one must be present,
                // since the sections below read their Id.
                if (propWebsiteTemplate.HomeTemplateId != null)
                {
                    int homeTemplateId = propWebsiteTemplate.HomeTemplateId.Value;
                    Template homeWebsiteTemplate = Template.GetTemplateById(homeTemplateId);
                    headerPlaceHolder = homeWebsiteTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteHeader");
                    slideShowPlaceholder = homeWebsiteTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteSlideshow");
                    detailsPlaceholder = homeWebsiteTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "FullDetails");
                    smallDetailsPlaceholder = homeWebsiteTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "SmallDetails");
                }
                else
                {
                    // Without a home template the slideshow and the details sections both go to
                    // the WebsiteContent placeholder, and smallDetailsPlaceholder stays null.
                    headerPlaceHolder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteHeader");
                    slideShowPlaceholder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteContent");
                    detailsPlaceholder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteContent");
                }

                // Module types id
                const int sectionSlideshowModuleTypeId = 151;
                const int sectionDetailsModuleTypeId = 173;
                const int sectionPreviewDetailsModuleTypeId = 175;


                // The home page alias is fixed and, unlike the other pages, is not checked against
                // aliases already on the site.
                homePage = new Page();
                homePage.PageAlias = "property-website";
                homePage.SiteId = siteId;
                homePage.Title = "Home";
                homePage.ShortDescription = "property-website";
                homePage.ContentPageType = ContentPageType.General;
                homePage.PageType = PageType.PropertyWebsiteIndex;
                homePage.UpdateTimeStamp = DateTime.Now;
                homePage.InsertTimeStamp = DateTime.Now;
                // The page is saved first because each section below needs homePage.Id as its
                // PageId.
                homePage.Save();

                // Home page Sections creation
                Section homeBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = homePage.Id, PlaceHolderId = headerPlaceHolder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                // Every section is saved right after it is built, and SectionId values of settings
                // later in this method come from sections saved this way.
                Section.SaveSectionForGenerator(homeBannerSection);

                Section homeSlideshowSection = new Section { Title = "SlideShow", ModuleTypeId = sectionSlideshowModuleTypeId, PageId = homePage.Id, PlaceHolderId = slideShowPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(homeSlideshowSection);

                // Falls back to the details placeholder when there is no SmallDetails one; for
                // example, with no home template both the preview and the full details sections
                // land in WebsiteContent.
                Section homePreviewDetailSection = new Section { Title = "Preview Details", ModuleTypeId = sectionPreviewDetailsModuleTypeId, PageId = homePage.Id, PlaceHolderId = (smallDetailsPlaceholder != null ? smallDetailsPlaceholder.Id : detailsPlaceholder.Id), Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(homePreviewDetailSection);

                Section homeDetailSection = new Section { Title = "Details", ModuleTypeId = sectionDetailsModuleTypeId, PageId = homePage.Id, PlaceHolderId = detailsPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(homeDetailSection);

                // The id of the page just saved becomes the return value and the page linked by
                // the home override.
                homePageId = homePage.Id;

                #endregion
            }
            else
            {
                // An existing home page gives its id without any of its sections being checked or
                // changed.
                homePageId = homePage.Id;
            }

            #region Home Page Overrides

            // At most one override per property website and page is created here; an existing one
            // is left as it is, so a rerun does not reset a theme changed later.
            PropertyWebsiteOverride homeOverride = PropertyWebsiteOverride.Get(propWebsiteId, homePageId);
            if (homeOverride == null)
            {
                homeOverride = new PropertyWebsiteOverride();
                homeOverride.PropertyWebsiteId = propWebsiteId;
                homeOverride.PageId = homePageId;
                // Theme and template come from the property website template; a null
                // HomeTemplateId is copied as null.
                homeOverride.Theme = propWebsiteTemplate.HomeTheme;
                homeOverride.TemplateId = propWebsiteTemplate.HomeTemplateId;
                homeOverride.Save();
            }

            #endregion

            #region Pop-up details Page

            PlaceHolder popupDetailsPlaceholder = null;
            // The print-details section goes to the pop-up template's Content placeholder when
            // there is one, otherwise to the default template's; the placeholder must exist
            // because its Id is read below.
            if (propWebsiteTemplate.PopupTemplateId != null)
            {
                int popupTemplateId = propWebsiteTemplate.PopupTemplateId.Value;
                Template popupWebsiteTemplate = Template.GetTemplateById(popupTemplateId);
                popupDetailsPlaceholder = popupWebsiteTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "Content");
            }
            else
            {
                popupDetailsPlaceholder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "Content");
            }

            // The print-details page is found by its page type, PropertyWebsitePrintDetails.
            Page popupPrintPage = (from p in pages where p.PageType == PageType.PropertyWebsitePrintDetails select p).FirstOrDefault();
            int popupPrintPageId = 0;
            if (popupPrintPage == null)
            {
                const int sectionPopupDetailsModuleTypeId = 174;

                // If some page already uses the plain alias, the new page takes the prefixed one;
                // for example, an existing "popup-details" page makes this one
                // "property-popup-details". Every page below follows the same rule.
                Page popupIndexPage = (from p in pages where p.PageAlias.Equals("popup-details", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page popupPage = new Page();
                popupPage.PageAlias = popupIndexPage == null ? "popup-details" : "property-popup-details";
                popupPage.SiteId = siteId;
                popupPage.Title = "Popup Details";
                popupPage.ShortDescription = "popup-details";
                popupPage.ContentPageType = ContentPageType.General;
                popupPage.PageType = PageType.PropertyWebsitePrintDetails;
                popupPage.UpdateTimeStamp = DateTime.Now;
                popupPage.InsertTimeStamp = DateTime.Now;
                popupPage.Save();

                // Pop up page Sections creation
                Section popupDetailsSection = new Section { Title = "Popup Details", ModuleTypeId = sectionPopupDetailsModuleTypeId, PageId = popupPage.Id, PlaceHolderId = popupDetailsPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(popupDetailsSection);

                // Either the new or the existing page id is kept for the override that follows.
                popupPrintPageId = popupPage.Id;
            }
            else
            {
                popupPrintPageId = popupPrintPage.Id;
            }

            #endregion

            #region pop-up details override

            // The override gives this website's print-details page the pop-up theme and template.
            PropertyWebsiteOverride popupPrintOverride = PropertyWebsiteOverride.Get(propWebsiteId, popupPrintPageId);
            if (popupPrintOverride == null)
            {
                popupPrintOverride = new PropertyWebsiteOverride();
                popupPrintOverride.PropertyWebsiteId = propWebsiteId;
                popupPrintOverride.PageId = popupPrintPageId;
                popupPrintOverride.Theme = propWebsiteTemplate.PopupTheme;
                popupPrintOverride.TemplateId = propWebsiteTemplate.PopupTemplateId;
                popupPrintOverride.Save();
            }

            #endregion

            #region pop-up brochure Page

            // The brochure page gets no sections here, only the page row and an override.
            Page popupBrochurePage = (from p in pages where p.PageType == PageType.PropertyWebsiteBrochure select p).FirstOrDefault();
            int popupBrochurePageId = 0;
            if (popupBrochurePage == null)
            {
                Page popupIndexPage = (from p in pages where p.PageAlias.Equals("popup-brochure", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page popupPage = new Page();
                popupPage.PageAlias = popupIndexPage == null ? "popup-brochure" : "property-popup-brochure";
                popupPage.SiteId = siteId;
                popupPage.Title = "Popup Brochure";
                popupPage.ShortDescription = "popup-brochure";
                popupPage.ContentPageType = ContentPageType.General;
                popupPage.PageType = PageType.PropertyWebsiteBrochure;
                popupPage.UpdateTimeStamp = DateTime.Now;
                popupPage.InsertTimeStamp = DateTime.Now;
                popupPage.Save();

                // A new brochure page's id comes from its Save, as for the other pages.
                popupBrochurePageId = popupPage.Id;
            }
            else
            {
                popupBrochurePageId = popupBrochurePage.Id;
            }

            #endregion

            #region pop-up brochure override

            // The brochure override uses the same pop-up theme and template as the print-details
            // override.
            PropertyWebsiteOverride popupDetailsOverride = PropertyWebsiteOverride.Get(propWebsiteId, popupBrochurePageId);
            if (popupDetailsOverride == null)
            {
                popupDetailsOverride = new PropertyWebsiteOverride();
                popupDetailsOverride.PropertyWebsiteId = propWebsiteId;
                popupDetailsOverride.PageId = popupBrochurePageId;
                popupDetailsOverride.Theme = propWebsiteTemplate.PopupTheme;
                popupDetailsOverride.TemplateId = propWebsiteTemplate.PopupTemplateId;
                popupDetailsOverride.Save();
            }

            #endregion

            #region Full Description Page

            // From here on every page uses the default template's header and content placeholders,
            // whatever home or pop-up templates are set; both must exist when any page below has
            // to be created.
            PlaceHolder fullWebsiteHeaderPlaceholder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteHeader");
            PlaceHolder fullWebsiteContentPlaceholder = defaultTemplate.PlaceHolders.FirstOrDefault(ph => ph.ContentPlaceHolderId == "WebsiteContent");

            // Pages from here to the end get no override and do not affect the return value; each
            // gets a title-bar section in the header and its content section in WebsiteContent.
            Page fullDescriptionPage = (from p in pages where p.PageType == PageType.PropertyWebsiteDescription select p).FirstOrDefault();
            if (fullDescriptionPage == null)
            {
                const int sectionFullDescriptionModuleTypeId = 145;

                // A page with the plain alias "full-description" pushes the new page to
                // "property-full-description".
                Page ifFullDescriptionPage = (from p in pages where p.PageAlias.Equals("full-description", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page fullDescriptionPage2 = new Page();
                fullDescriptionPage2.PageAlias = ifFullDescriptionPage == null ? "full-description" : "property-full-description";
                fullDescriptionPage2.SiteId = siteId;
                fullDescriptionPage2.Title = "Full Description";
                fullDescriptionPage2.ShortDescription = "full-description";
                fullDescriptionPage2.ContentPageType = ContentPageType.General;
                fullDescriptionPage2.PageType = PageType.PropertyWebsiteDescription;
                fullDescriptionPage2.UpdateTimeStamp = DateTime.Now;
                fullDescriptionPage2.InsertTimeStamp = DateTime.Now;
                fullDescriptionPage2.Save();

                // Full description page Sections creation
                Section fullDescriptionBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = fullDescriptionPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(fullDescriptionBannerSection);

                Section fullDescriptionSection = new Section { Title = "Property Websites FullDescription", ModuleTypeId = sectionFullDescriptionModuleTypeId, PageId = fullDescriptionPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(fullDescriptionSection);

                fullDescriptionPage = fullDescriptionPage2;
            }

            #endregion

            #region Floor plan Page

            // The floor-plan page follows the same check, alias rule and two-section layout as the
            // page above.
            Page floorplanPage = (from p in pages where p.PageType == PageType.PropertyWebsiteFloorPlan select p).FirstOrDefault();
            if (floorplanPage == null)
            {
                const int floorplansModuleTypeId = 153;

                Page ifFloorplanPage = (from p in pages where p.PageAlias.Equals("floorplan", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page floorplanPage2 = new Page();
                floorplanPage2.PageAlias = ifFloorplanPage == null ? "floorplan" : "property-floorplan";
                floorplanPage2.SiteId = siteId;
                floorplanPage2.Title = "Floorplan";
                floorplanPage2.ShortDescription = "floorplan";
                floorplanPage2.ContentPageType = ContentPageType.General;
                floorplanPage2.PageType = PageType.PropertyWebsiteFloorPlan;
                floorplanPage2.UpdateTimeStamp = DateTime.Now;
                floorplanPage2.InsertTimeStamp = DateTime.Now;
                floorplanPage2.Save();

                // Floor plan pages Sections creation
                Section floorplanBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = floorplanPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(floorplanBannerSection);

                // Unlike the title-bar sections, this one has ShowTitle set to true.
                Section floorplanSection = new Section { Title = "Floor Plans", ShowTitle = true, ModuleTypeId = floorplansModuleTypeId, PageId = floorplanPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(floorplanSection);

                floorplanPage = floorplanPage2;
            }

            #endregion

            #region Contact Page

            // The contact page uses the same content module type id as the inquiry sections on the
            // map pages.
            Page contactPage = (from p in pages where p.PageType == PageType.PropertyWebsiteContact select p).FirstOrDefault();
            if (contactPage == null)
            {
                const int sectionContactHomeModuleTypeId = 148;

                Page ifContactPage = (from p in pages where p.PageAlias.Equals("contact", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page contactPage2 = new Page();
                contactPage2.PageAlias = ifContactPage == null ? "contact" : "property-contact";
                contactPage2.SiteId = siteId;
                contactPage2.Title = "Contact";
                contactPage2.ShortDescription = "contact";
                contactPage2.ContentPageType = ContentPageType.General;
                contactPage2.PageType = PageType.PropertyWebsiteContact;
                contactPage2.UpdateTimeStamp = DateTime.Now;
                contactPage2.InsertTimeStamp = DateTime.Now;
                contactPage2.Save();

                // Contact pages Sections creation
                Section contactBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = contactPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(contactBannerSection);

                Section contactSection = new Section { Title = "Contact", ShowTitle = true, ModuleTypeId = sectionContactHomeModuleTypeId, PageId = contactPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(contactSection);

                contactPage = contactPage2;
            }

            #endregion

            #region All photos Page

            // The all-photos page follows the same pattern, with its gallery section in the
            // content placeholder.
            Page allPhotoPage = (from p in pages where p.PageType == PageType.PropertyWebsiteAllPhotos select p).FirstOrDefault();
            if (allPhotoPage == null)
            {
                const int photoGalleryModuleTypeId = 146;

                Page ifAllPhotoPage = (from p in pages where p.PageAlias.Equals("all-photos", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page allPhotoPage2 = new Page();
                allPhotoPage2.PageAlias = ifAllPhotoPage == null ? "all-photos" : "property-all-photos";
                allPhotoPage2.SiteId = siteId;
                allPhotoPage2.Title = "All Photos";
                allPhotoPage2.ShortDescription = "all-photos";
                allPhotoPage2.ContentPageType = ContentPageType.General;
                allPhotoPage2.PageType = PageType.PropertyWebsiteAllPhotos;
                allPhotoPage2.UpdateTimeStamp = DateTime.Now;
                allPhotoPage2.InsertTimeStamp = DateTime.Now;
                allPhotoPage2.Save();

                // All photos pages Sections creation
                Section allPhotoBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = allPhotoPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(allPhotoBannerSection);

                Section allPhotoSection = new Section { Title = "All Photos", ModuleTypeId = photoGalleryModuleTypeId, PageId = allPhotoPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(allPhotoSection);

                allPhotoPage = allPhotoPage2;
            }

            #endregion

            #region Play Slide show Page

            // The slideshow page reuses the home page's slideshow module type id, here in the
            // default template's content placeholder.
            Page playSlideshowPage = (from p in pages where p.PageType == PageType.PropertyWebsitePlaySlideshow select p).FirstOrDefault();
            if (playSlideshowPage == null)
            {
                const int sectionSlideshowModuleTypeId = 151;

                Page ifPlaySlideshowPage = (from p in pages where p.PageAlias.Equals("play-slideshow", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page playSlideshowPage2 = new Page();
                playSlideshowPage2.PageAlias = ifPlaySlideshowPage == null ? "play-slideshow" : "property-play-slideshow";
                playSlideshowPage2.SiteId = siteId;
                playSlideshowPage2.Title = "Slideshow";
                playSlideshowPage2.ShortDescription = "play-slideshow";
                playSlideshowPage2.ContentPageType = ContentPageType.General;
                playSlideshowPage2.PageType = PageType.PropertyWebsitePlaySlideshow;
                playSlideshowPage2.UpdateTimeStamp = DateTime.Now;
                playSlideshowPage2.InsertTimeStamp = DateTime.Now;
                playSlideshowPage2.Save();

                // Play slide show pages Sections creation
                Section playSlideshowBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = playSlideshowPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(playSlideshowBannerSection);

                Section playSlideshowSection = new Section { Title = "Play slideshow", ModuleTypeId = sectionSlideshowModuleTypeId, PageId = playSlideshowPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(playSlideshowSection);

                playSlideshowPage = playSlideshowPage2;
            }

            #endregion

            #region Virtual Tour Page

            // The virtual-tour page follows the same pattern, with a visible section title.
            Page virtualTourPage = (from p in pages where p.PageType == PageType.PropertyWebsiteVirtualTour select p).FirstOrDefault();
            if (virtualTourPage == null)
            {
                const int virtualTourModuleTypeId = 154;

                Page ifvirtualTourPage = (from p in pages where p.PageAlias.Equals("virtual-tour", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page virtualTourPage2 = new Page();
                virtualTourPage2.PageAlias = ifvirtualTourPage == null ? "virtual-tour" : "property-virtual-tour";
                virtualTourPage2.SiteId = siteId;
                virtualTourPage2.Title = "Virtual Tour";
                virtualTourPage2.ShortDescription = "virtual-tour";
                virtualTourPage2.ContentPageType = ContentPageType.General;
                virtualTourPage2.PageType = PageType.PropertyWebsiteVirtualTour;
                virtualTourPage2.UpdateTimeStamp = DateTime.Now;
                virtualTourPage2.InsertTimeStamp = DateTime.Now;
                virtualTourPage2.Save();

                // virtual Tour pages Sections creation
                Section virtualTourBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = virtualTourPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(virtualTourBannerSection);

                Section virtualTourSection = new Section { Title = "Virtual Tours", ShowTitle = true, ModuleTypeId = virtualTourModuleTypeId, PageId = virtualTourPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(virtualTourSection);

                virtualTourPage = virtualTourPage2;
            }

            #endregion

            #region Google map Page

            // Three map pages share one layout: a map section at Position 1 and an inquiry form at
            // Position 2 in the content placeholder; their settings differ, with this page using
            // street view false and map type Default.
            Page googleMapPage = (from p in pages where p.PageType == PageType.PropertyWebsiteGoogleMap select p).FirstOrDefault();
            if (googleMapPage == null)
            {
                const int mapModuleTypeId = 147;
                const int contactModuleTypeId = 148;

                Page ifGoogleMapPage = (from p in pages where p.PageAlias.Equals("google-map", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page googleMapPage2 = new Page();
                googleMapPage2.PageAlias = ifGoogleMapPage == null ? "google-map" : "property-google-map";
                googleMapPage2.SiteId = siteId;
                googleMapPage2.Title = "Google Map";
                googleMapPage2.ShortDescription = "google-map";
                googleMapPage2.ContentPageType = ContentPageType.General;
                googleMapPage2.PageType = PageType.PropertyWebsiteGoogleMap;
                googleMapPage2.UpdateTimeStamp = DateTime.Now;
                googleMapPage2.InsertTimeStamp = DateTime.Now;
                googleMapPage2.Save();

                // Google map pages Sections creation
                Section googleMapBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = googleMapPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(googleMapBannerSection);

                Section googleMapSection = new Section { Title = "Google Map", ShowTitle = true, ModuleTypeId = mapModuleTypeId, PageId = googleMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(googleMapSection);

                // This section takes Position 2 while the map section holds Position 1 in the same
                // placeholder.
                Section googleMapSection2 = new Section { Title = "Inquire About This Property", ModuleTypeId = contactModuleTypeId, PageId = googleMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 2, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(googleMapSection2);

                // Settings are keyed by the id of the saved map section, which is why that section
                // is saved first; SiteId is left null.
                Setting useStreetViewSetting = new Setting { SectionId = googleMapSection.Id, SiteId = null, Key = USE_GOOGLE_MAP_STREET_VIEW_WHERE_AVAILABLE, Value = "false" };
                useStreetViewSetting.SaveSettingForGenerator(true);

                Setting googleMapTypeSetting = new Setting { SectionId = googleMapSection.Id, SiteId = null, Key = GOOGLE_MAP_TYPE, Value = "Default" };
                googleMapTypeSetting.SaveSettingForGenerator(true);

                // The form title is stored on the inquiry section, not on the map section.
                Setting formTitleSetting = new Setting { SectionId = googleMapSection2.Id, Key = FORMTITLE, Value = "Inquire About This Property" };
                formTitleSetting.SaveSettingForGenerator(true);

                googleMapPage = googleMapPage2;
            }

            #endregion

            #region Street view map Page

            // Same layout as the map page above, but street view is turned on here.
            Page streetViewMapPage = (from p in pages where p.PageType == PageType.PropertyWebsiteStreetViewMap select p).FirstOrDefault();
            if (streetViewMapPage == null)
            {
                const int mapModuleTypeId = 147;
                const int contactModuleTypeId = 148;

                Page ifStreetViewMapPage = (from p in pages where p.PageAlias.Equals("street-view-map", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page streetViewMapPage2 = new Page();
                streetViewMapPage2.PageAlias = ifStreetViewMapPage == null ? "street-view-map" : "property-street-view-map";
                streetViewMapPage2.SiteId = siteId;
                streetViewMapPage2.Title = "Street View";
                streetViewMapPage2.ShortDescription = "street-view-map";
                streetViewMapPage2.ContentPageType = ContentPageType.General;
                streetViewMapPage2.PageType = PageType.PropertyWebsiteStreetViewMap;
                streetViewMapPage2.UpdateTimeStamp = DateTime.Now;
                streetViewMapPage2.InsertTimeStamp = DateTime.Now;
                streetViewMapPage2.Save();

                // Street view map pages Sections creation
                Section streetViewMapBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = streetViewMapPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(streetViewMapBannerSection);

                Section streetViewMapSection = new Section { Title = "Street View Map", ShowTitle = true, ModuleTypeId = mapModuleTypeId, PageId = streetViewMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(streetViewMapSection);

                Section streetViewMapSection2 = new Section { Title = "Inquire About This Property", ModuleTypeId = contactModuleTypeId, PageId = streetViewMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 2, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(streetViewMapSection2);

                // The only setting in this method with street view set to "true".
                Setting useStreetViewSetting = new Setting { SectionId = streetViewMapSection.Id, SiteId = null, Key = USE_GOOGLE_MAP_STREET_VIEW_WHERE_AVAILABLE, Value = "true" };
                useStreetViewSetting.SaveSettingForGenerator(true);

                Setting googleMapTypeSetting = new Setting { SectionId = streetViewMapSection.Id, SiteId = null, Key = GOOGLE_MAP_TYPE, Value = "Default" };
                googleMapTypeSetting.SaveSettingForGenerator(true);

                Setting formTitleSetting = new Setting { SectionId = streetViewMapSection2.Id, Key = FORMTITLE, Value = "Inquire About This Property" };
                formTitleSetting.SaveSettingForGenerator(true);

                streetViewMapPage = streetViewMapPage2;
            }

            #endregion

            #region Satellite map Page

            // The satellite page stores no street view setting, only a map type and the form
            // title.
            Page satelliteMapPage = (from p in pages where p.PageType == PageType.PropertyWebsiteSatelliteMap select p).FirstOrDefault();
            if (satelliteMapPage == null)
            {
                const int mapModuleTypeId = 147;
                const int contactModuleTypeId = 148;

                Page ifSatelliteMapPage = (from p in pages where p.PageAlias.Equals("satellite-map", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page satelliteMapPage2 = new Page();
                satelliteMapPage2.PageAlias = ifSatelliteMapPage == null ? "satellite-map" : "property-satellite-map";
                satelliteMapPage2.SiteId = siteId;
                satelliteMapPage2.Title = "Satellite Map";
                satelliteMapPage2.ShortDescription = "satellite-map";
                satelliteMapPage2.ContentPageType = ContentPageType.General;
                satelliteMapPage2.PageType = PageType.PropertyWebsiteSatelliteMap;
                satelliteMapPage2.UpdateTimeStamp = DateTime.Now;
                satelliteMapPage2.InsertTimeStamp = DateTime.Now;
                satelliteMapPage2.Save();

                // Satellite map pages Sections creation
                Section satelliteMapBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = satelliteMapPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(satelliteMapBannerSection);

                // The map section on this page has ShowTitle false, unlike the other two map
                // pages.
                Section satelliteMapSection = new Section { Title = "Satellite Map", ShowTitle = false, ModuleTypeId = mapModuleTypeId, PageId = satelliteMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(satelliteMapSection);

                Section satelliteMapSection2 = new Section { Title = "Inquire About This Property", ModuleTypeId = contactModuleTypeId, PageId = satelliteMapPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 2, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(satelliteMapSection2);

                // "Satellite" is the only map type value here other than "Default".
                Setting googleMapTypeSetting = new Setting { SectionId = satelliteMapSection.Id, SiteId = null, Key = GOOGLE_MAP_TYPE, Value = "Satellite" };
                googleMapTypeSetting.SaveSettingForGenerator(true);

                Setting formTitleSetting = new Setting { SectionId = satelliteMapSection2.Id, Key = FORMTITLE, Value = "Inquire About This Property" };
                formTitleSetting.SaveSettingForGenerator(true);

                satelliteMapPage = satelliteMapPage2;
            }

            #endregion

            #region Get Direction Page

            // The directions page has a single content section and no inquiry form.
            Page getDirectionsPage = (from p in pages where p.PageType == PageType.PropertyWebsiteGetDirections select p).FirstOrDefault();
            if (getDirectionsPage == null)
            {
                const int getDirectionModuleTypeId = 155;

                Page ifGetDirectionsPage = (from p in pages where p.PageAlias.Equals("get-directions", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page getDirectionsPage2 = new Page();
                getDirectionsPage2.PageAlias = ifGetDirectionsPage == null ? "get-directions" : "property-get-directions";
                getDirectionsPage2.SiteId = siteId;
                getDirectionsPage2.Title = "Get Directions";
                getDirectionsPage2.ShortDescription = "get-directions";
                getDirectionsPage2.ContentPageType = ContentPageType.General;
                getDirectionsPage2.PageType = PageType.PropertyWebsiteGetDirections;
                getDirectionsPage2.UpdateTimeStamp = DateTime.Now;
                getDirectionsPage2.InsertTimeStamp = DateTime.Now;
                getDirectionsPage2.Save();

                // Get directions pages Sections creation
                Section getDirectionsBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = getDirectionsPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(getDirectionsBannerSection);

                // This content section uses Position 0, where the other content sections start at
                // 1.
                Section getDirectionsSection = new Section { Title = "Get Directions", ModuleTypeId = getDirectionModuleTypeId, PageId = getDirectionsPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 0, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(getDirectionsSection);

                // Street view off and map type Default, the same settings as the map page.
                Setting useStreetViewSetting = new Setting { SectionId = getDirectionsSection.Id, SiteId = null, Key = USE_GOOGLE_MAP_STREET_VIEW_WHERE_AVAILABLE, Value = "false" };
                useStreetViewSetting.SaveSettingForGenerator(true);

                Setting googleMapTypeSetting = new Setting { SectionId = getDirectionsSection.Id, SiteId = null, Key = GOOGLE_MAP_TYPE, Value = "Default" };
                googleMapTypeSetting.SaveSettingForGenerator(true);

                getDirectionsPage = getDirectionsPage2;
            }

            #endregion

            #region Schools info

            // The schools page follows the same two-section pattern.
            Page schoolsInfoPage = (from p in pages where p.PageType == PageType.PropertyWebsiteSchoolsInfo select p).FirstOrDefault();
            if (schoolsInfoPage == null)
            {
                const int schoolsInfoModuleTypeId = 143;

                Page ifschoolsInfoPage = (from p in pages where p.PageAlias.Equals("schools-info", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page schoolsInfoPage2 = new Page();
                schoolsInfoPage2.PageAlias = ifschoolsInfoPage == null ? "schools-info" : "property-schools-info";
                schoolsInfoPage2.SiteId = siteId;
                schoolsInfoPage2.Title = "Schools Info";
                schoolsInfoPage2.ShortDescription = "schools-info";
                schoolsInfoPage2.ContentPageType = ContentPageType.General;
                schoolsInfoPage2.PageType = PageType.PropertyWebsiteSchoolsInfo;
                schoolsInfoPage2.UpdateTimeStamp = DateTime.Now;
                schoolsInfoPage2.InsertTimeStamp = DateTime.Now;
                schoolsInfoPage2.Save();

                // schools info pages Sections creation
                Section schoolsInfoBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = schoolsInfoPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(schoolsInfoBannerSection);

                Section schoolsInfoSection = new Section { Title = "Property Websites Schools Info", ModuleTypeId = schoolsInfoModuleTypeId, PageId = schoolsInfoPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(schoolsInfoSection);

                schoolsInfoPage = schoolsInfoPage2;
            }

            #endregion

            #region Neighborhood Info

            // The neighborhood page follows the same two-section pattern.
            Page neighborhoodPage = (from p in pages where p.PageType == PageType.PropertyWebsiteNeighborhoods select p).FirstOrDefault();
            if (neighborhoodPage == null)
            {
                const int neighborhoodModuleTypeId = 144;

                Page ifneighborhoodPage = (from p in pages where p.PageAlias.Equals("neighborhoods", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page neighborhoodPage2 = new Page();
                neighborhoodPage2.PageAlias = ifneighborhoodPage == null ? "neighborhoods" : "property-neighborhoods";
                neighborhoodPage2.SiteId = siteId;
                neighborhoodPage2.Title = "Neighborhood Info";
                neighborhoodPage2.ShortDescription = "neighborhoods";
                neighborhoodPage2.ContentPageType = ContentPageType.General;
                neighborhoodPage2.PageType = PageType.PropertyWebsiteNeighborhoods;
                neighborhoodPage2.UpdateTimeStamp = DateTime.Now;
                neighborhoodPage2.InsertTimeStamp = DateTime.Now;
                neighborhoodPage2.Save();

                // neighborhood pages Sections creation
                Section neighborhoodBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = neighborhoodPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(neighborhoodBannerSection);

                Section neighborhoodSection = new Section { Title = "Property Websites Neighborhood Info", ModuleTypeId = neighborhoodModuleTypeId, PageId = neighborhoodPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(neighborhoodSection);

                neighborhoodPage = neighborhoodPage2;
            }

            #endregion

            #region Schedule Appointment Page

            // The appointment page adds a form title setting on its content section.
            Page appointmentPage = (from p in pages where p.PageType == PageType.PropertyWebsiteScheduleAppointment select p).FirstOrDefault();
            if (appointmentPage == null)
            {
                const int appointmentModuleTypeId = 149;

                Page ifappointmentPage = (from p in pages where p.PageAlias.Equals("schedule-appointment", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page appointmentPage2 = new Page();
                appointmentPage2.PageAlias = ifappointmentPage == null ? "schedule-appointment" : "property-schedule-appointment";
                appointmentPage2.SiteId = siteId;
                appointmentPage2.Title = "Schedule Appointment";
                appointmentPage2.ShortDescription = "schedule-appointment";
                appointmentPage2.ContentPageType = ContentPageType.General;
                appointmentPage2.PageType = PageType.PropertyWebsiteScheduleAppointment;
                appointmentPage2.UpdateTimeStamp = DateTime.Now;
                appointmentPage2.InsertTimeStamp = DateTime.Now;
                appointmentPage2.Save();

                // Schedule appointment pages Sections creation
                Section appointmentBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = appointmentPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(appointmentBannerSection);

                Section appointmentSection = new Section { Title = "Schedule Appointment", ShowTitle = true, ModuleTypeId = appointmentModuleTypeId, PageId = appointmentPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(appointmentSection);

                // The form title here is "Schedule Appointment", matching the section title.
                Setting formTitleSetting = new Setting { SectionId = appointmentSection.Id, Key = FORMTITLE, Value = "Schedule Appointment" };
                formTitleSetting.SaveSettingForGenerator(true);

                appointmentPage = appointmentPage2;
            }

            #endregion

            #region Send a friend Page

            // The send-to-a-friend page follows the same pattern, with a visible section title.
            Page sendAFriendPage = (from p in pages where p.PageType == PageType.PropertyWebsiteSendToFriend select p).FirstOrDefault();
            if (sendAFriendPage == null)
            {
                const int sendToFriendModuleTypeId = 152;

                Page ifSendAFriendPage = (from p in pages where p.PageAlias.Equals("send-to-a-friend", StringComparison.InvariantCultureIgnoreCase) select p).FirstOrDefault();
                Page sendAFriendPage2 = new Page();
                sendAFriendPage2.PageAlias = ifSendAFriendPage == null ? "send-to-a-friend" : "property-send-to-a-friend";
                sendAFriendPage2.SiteId = siteId;
                sendAFriendPage2.Title = "Send to a Friend";
                sendAFriendPage2.ShortDescription = "send-to-a-friend";
                sendAFriendPage2.ContentPageType = ContentPageType.General;
                sendAFriendPage2.PageType = PageType.PropertyWebsiteSendToFriend;
                sendAFriendPage2.UpdateTimeStamp = DateTime.Now;
                sendAFriendPage2.InsertTimeStamp = DateTime.Now;
                sendAFriendPage2.Save();

                // Send to a friend pages Sections creation
                Section sendAFriendBannerSection = new Section { Title = "Title", ModuleTypeId = sectionBasicTitleBarModuleTypeId, PageId = sendAFriendPage2.Id, PlaceHolderId = fullWebsiteHeaderPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, ShowTitle = false };
                Section.SaveSectionForGenerator(sendAFriendBannerSection);

                Section sendAFriendSection = new Section { Title = "Email to a Friend", ShowTitle = true, ModuleTypeId = sendToFriendModuleTypeId, PageId = sendAFriendPage2.Id, PlaceHolderId = fullWebsiteContentPlaceholder.Id, Position = 1, InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now };
                Section.SaveSectionForGenerator(sendAFriendSection);

                // The form title differs from the section title "Email to a Friend".
                Setting formTitleSetting = new Setting { SectionId = sendAFriendSection.Id, Key = FORMTITLE, Value = "Send To A Friend" };
                formTitleSetting.SaveSettingForGenerator(true);

                sendAFriendPage = sendAFriendPage2;
            }

            #endregion

            // This is either the existing home page id or the one created above; the ids of the
            // other pages are not returned.
            return homePageId;
        }

        /// <summary>
        /// Order matters: changes are submitted first, so Id and SiteId are final, and only then is
        /// the dependency file rewritten and the cached site lists evicted.
        /// </summary>
        public void Save()
        {
            // Only a new entity, with Id 0, is queued for insert. An existing entity is assumed to
            // be tracked already, so SubmitChanges writes its changes; the list of the site it
            // was stored under is evicted too.
            PropertyWebsite stored = new Factory().FactoryContext.PropertyWebsites.GetOriginalEntityState(this);
            // Works with the static Factory members, so this entity is expected to be in the
            // context they use.
            if (Id == 0) Factory.Insert(this);
            Factory.SubmitChanges();
            // Rewrites the file whose path GetBySiteAlias gives to its cache.
            RefreshStorageFile();
            new CacheUtil().RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(PropertyWebsite).FullName, SiteId));
            // Covers a moved website: if SiteId changed from 3 to 7, both the "_SiteId7" and the
            // "_SiteId3" lists are removed; with the same site the key is simply removed twice.
            if (stored != null) new CacheUtil().RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(PropertyWebsite).FullName, stored.SiteId));
        }

        #region public static void Delete(int id)
        /// <summary>
        /// Deletes a property website by id together with its screenflows, overrides and site
        /// aliases, then clears the same caches as Save.
        /// </summary>
        public static void Delete(int id)
        {
            // An id of zero or less does nothing, as does an id with no row.
            if (id > 0)
            {
                PropertyWebsite entity = Get(id);

                if (entity != null)
                {
                    // ToList copies the set first, so the loop does not run over the collection
                    // that the deletions may change.
                    foreach (Screenflow screenflow in entity.Screenflows.ToList())
                    {
                        screenflow.Delete();
                    }

                    foreach (PropertyWebsiteOverride _override in entity.PropertyWebsiteOverrides.ToList())
                    {
                        _override.Delete();
                    }

                    // Site aliases are deleted by id through SiteAlias.DeleteSiteAlias, not
                    // through a method on the alias object.
                    foreach (SiteAlias _SiteAlias in entity.SiteAliases.ToList())
                    {
                        SiteAlias.DeleteSiteAlias(_SiteAlias.Id);
                    }

                    // The parent row is removed only after its child rows have been deleted.
                    Factory.Remove(entity);
                    Factory.SubmitChanges();
                    // Called after SubmitChanges, as in Save, so the file is rewritten only once
                    // the row is gone.
                    RefreshStorageFile();
                    // Only the list of the site the entity belonged to is evicted.
                    new CacheUtil().RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(PropertyWebsite).FullName, entity.SiteId));
                }
            }
        }
        #endregion

        /// <summary>
        /// Overwrites the dependency file with a single line break; the content does not matter,
        /// only that the file is written again.
        /// </summary>
        public static void RefreshStorageFile()
        {
            try
            {
                // StreamWriter creates the file or truncates it if it exists; a null path, as when
                // StorageFile finds no setting, throws here.
                using (TextWriter writer = new StreamWriter(StorageFile))
                {
                    writer.WriteLine();
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure is passed to ObjectDumper.Error and swallowed, so Save and Delete
                // still complete when the file cannot be written.
                ObjectDumper.Error(ex);
            }
        }
        /// <summary>
        /// Resolves the dependency file path: inside a web request the app setting is mapped to a
        /// physical path, elsewhere local settings are read as given.
        /// </summary>
        private static string StorageFile
        {
            get
            {
                // HttpContext.Current is null outside a request, for example in a background job
                // or test, so MapPath can only be used here.
                if (HttpContext.Current != null)
                    return HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["PropertyWebsitesDependencyFile"]);
                else
                {
                    const string key = "PropertyWebsitesDependencyFile";
                    // A machine-specific key comes first; on a machine named BUILD01 the key read
                    // is "PropertyWebsitesDependencyFile_Local_BUILD01".
                    string dependencyFileName = ConfigurationManager.AppSettings[key + "_Local_" + Environment.MachineName];
                    // Falls back to the shared local key; if neither key is set the path is null.
                    if (String.IsNullOrEmpty(dependencyFileName)) dependencyFileName = ConfigurationManager.AppSettings[key + "_Local"];
                    return dependencyFileName;
                }
            }
        }


        /// <summary>
        /// Setting keys written by GeneratePropertyWebsitePages: the form title on inquiry and form
        /// sections, and the map type and street view flag on map and direction sections.
        /// </summary>
        private const string FORMTITLE = "FormTitle";
        private const string GOOGLE_MAP_TYPE = "GoogleMapType";
        private const string USE_GOOGLE_MAP_STREET_VIEW_WHERE_AVAILABLE = "UseGoogleMapStreetViewWhereAvailable";


        #endregion
    }
}
