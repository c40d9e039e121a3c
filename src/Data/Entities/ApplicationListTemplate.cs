/*
 * A LINQ to SQL entity for a row that links a list template to a template type, a site version, an
 * optional site and an ordering weight, with static helpers that read, save and delete these rows.
 * Four of the column setters pass each change through a Changing hook that records an action log,
 * then the change events, then a Changed hook that commits the log; SiteVersion raises only the
 * events. Reads go through CacheUtil under string keys built from type, site and version, and a
 * site that has no matching rows falls back to the site-less default list. Saving and deleting
 * rebuild the same keys through ListCacheKey and SiteListCacheKey to evict stale entries, so those
 * formats must stay in step with the ones in the List overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log.DAO;

namespace ralmeVio.CMS.Data.Entities
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.ApplicationListingTemplates")]
    public class ApplicationListTemplate
        : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<Guid>
    {
        /// <summary>
        /// One shared instance is passed to every PropertyChanging raise, so no allocation happens
        /// per change; its property name is left empty, and listeners learn only that this entity
        /// is about to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private Guid id;

        private Guid listingTemplateId;

        /// <summary>
        /// Null marks a default row that belongs to no site; the two-argument List overload selects
        /// exactly these rows.
        /// </summary>
        private System.Nullable<int> siteId;
        /// <summary>
        /// Mapped to the TemplateType column (see the attribute on ListTemplateType), not to a
        /// column named after this field.
        /// </summary>
        private ListTemplateType listingTemplateType;
        private SiteVersion _SiteVersion;
        /// <summary>
        /// Sort key within one template type; the List queries order by it in the database.
        /// </summary>
        private System.Nullable<int> weight;

        /// <summary>
        /// A default EntityRef holds nothing and reports no loaded or assigned value, which is what
        /// the key setters test before they allow a raw key change.
        /// </summary>
        private EntityRef<ListTemplate> listingTemplate;

        private EntityRef<Site> site;

        #region Extensibility Method Definitions

        /// <summary>
        /// Runs from the constructor, so Id goes through its setter and the change from Guid.Empty
        /// to the new Guid is logged. Rows read from the database get their id written straight
        /// into the field named by Storage, which replaces this generated value without running the
        /// setter.
        /// </summary>
        private void OnCreated()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Each Changing hook records the property name with its old and new value, typed as Insert
        /// in every case; the matching Changed hook commits that entry after the field has been
        /// assigned.
        /// </summary>
        private void OnIdChanging(Guid value)
        {
            AddActionLog("Id", this.Id, value, ralmeVio.Log.ActionType.Insert);
        }

        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        private void OnListingTemplateIdChanging(Guid value)
        {
            AddActionLog("ListingTemplateId", this.ListingTemplateId, value, ralmeVio.Log.ActionType.Insert);
        }

        private void OnListingTemplateIdChanged()
        {
            CommitActionLog("ListingTemplateId");
        }

        private void OnSiteIdChanging(System.Nullable<int> value)
        {
            AddActionLog("SiteId", this.SiteId, value, ralmeVio.Log.ActionType.Insert);
        }

        private void OnSiteIdChanged()
        {
            CommitActionLog("SiteId");
        }

        private void OnListTemplateTypeChanging(ListTemplateType value)
        {
            this.AddActionLog("ListTemplateType", this.ListTemplateType, value, ralmeVio.Log.ActionType.Insert);
        }

        private void OnListTemplateTypeChanged()
        {
            this.CommitActionLog("ListTemplateType");
        }

        private void OnWeightChanging(System.Nullable<int> value)
        {
            AddActionLog("Weight", this.Weight, value, ralmeVio.Log.ActionType.Insert);
        }

        private void OnWeightChanged()
        {
            CommitActionLog("Weight");
        }

        #endregion

        /// <summary>
        /// Both association references start empty before OnCreated runs, so the Id setter it
        /// triggers finds them unloaded.
        /// </summary>
        public ApplicationListTemplate()
        {
            this.listingTemplate = default(EntityRef<ListTemplate>);
            this.site = default(EntityRef<Site>);
            this.OnCreated();
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Assigning the value already held raises no events and writes no action log.
                if ((this.id != value))
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "listingTemplateId", DbType = "UniqueIdentifier NOT NULL")]
        public Guid ListingTemplateId
        {
            get
            {
                return this.listingTemplateId;
            }
            set
            {
                if ((this.listingTemplateId != value))
                {
                    // Once the ListingTemplate entity is loaded or assigned, the raw key can no
                    // longer be set; change the association instead, whose setter writes the key
                    // field directly.
                    if (this.listingTemplate.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnListingTemplateIdChanging(value);
                    this.SendPropertyChanging();
                    this.listingTemplateId = value;
                    this.SendPropertyChanged("ListingTemplateId");
                    this.OnListingTemplateIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "siteId", DbType = "Int")]
        public System.Nullable<int> SiteId
        {
            get
            {
                return this.siteId;
            }
            set
            {
                if ((this.siteId != value))
                {
                    // Same rule as for ListingTemplateId: with Site loaded or assigned, set Site
                    // rather than SiteId.
                    if (this.site.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnSiteIdChanging(value);
                    this.SendPropertyChanging();
                    this.siteId = value;
                    this.SendPropertyChanged("SiteId");
                    this.OnSiteIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "TemplateType", Storage = "listingTemplateType", DbType = "Int NOT NULL", CanBeNull = false)]
        public ListTemplateType ListTemplateType
        {
            get
            {
                return this.listingTemplateType;
            }
            set
            {
                if ((this.listingTemplateType != value))
                {
                    this.OnListTemplateTypeChanging(value);
                    this.SendPropertyChanging();
                    this.listingTemplateType = value;
                    this.SendPropertyChanged("ListTemplateType");
                    this.OnListTemplateTypeChanged();
                }
            }
        }

        /// <summary>
        /// This setter calls no log hooks, so changes to SiteVersion are never action-logged.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SiteVersion", DbType = "Int NOT NULL", CanBeNull = false)]
        public SiteVersion SiteVersion
        {
            get
            {
                return this._SiteVersion;
            }
            set
            {
                if ((this._SiteVersion != value))
                {
                    this.SendPropertyChanging();
                    this._SiteVersion = value;
                    this.SendPropertyChanged("SiteVersion");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "weight", DbType = "Int")]
        public System.Nullable<int> Weight
        {
            get
            {
                return this.weight;
            }
            set
            {
                if ((this.weight != value))
                {
                    this.OnWeightChanging(value);
                    this.SendPropertyChanging();
                    this.weight = value;
                    this.SendPropertyChanged("Weight");
                    this.OnWeightChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ListTemplate_ApplicationListTemplate", Storage = "listingTemplate", ThisKey = "ListingTemplateId", OtherKey = "Id", IsForeignKey = true)]
        public ListTemplate ListingTemplate
        {
            get
            {
                return this.listingTemplate.Entity;
            }
            set
            {
                ListTemplate previousValue = this.listingTemplate.Entity;
                // The setter also proceeds when the reference was never loaded or assigned, even
                // if the value matches, so assigning null to a fresh entity still marks the
                // reference as assigned.
                if (((previousValue != value)
                            || (this.listingTemplate.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old parent's collection is updated.
                        // If that removal sets this property back to null, the re-entered setter
                        // finds the reference already null and assigned and does nothing.
                        this.listingTemplate.Entity = null;
                        previousValue.ApplicationListingTemplates.Remove(this);
                    }
                    this.listingTemplate.Entity = value;
                    if ((value != null))
                    {
                        value.ApplicationListingTemplates.Add(this);
                        // The key field is written directly, which skips the ListingTemplateId
                        // setter (it would throw here because the reference is now assigned) and
                        // skips its action log.
                        this.listingTemplateId = value.Id;
                    }
                    else
                    {
                        // Clearing the association sets the key to Guid.Empty, because the column
                        // does not allow null.
                        this.listingTemplateId = default(Guid);
                    }
                    this.SendPropertyChanged("ListingTemplate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Site_ApplicationListTemplate", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return this.site.Entity;
            }
            set
            {
                Site previousValue = this.site.Entity;
                if (((previousValue != value)
                            || (this.site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.site.Entity = null;
                        previousValue.SiteListingTemplates.Remove(this);
                    }
                    this.site.Entity = value;
                    if ((value != null))
                    {
                        value.SiteListingTemplates.Add(this);
                        this.siteId = value.Id;
                    }
                    else
                    {
                        // Unlike ListingTemplate, a cleared site leaves the nullable key null,
                        // which turns the row into a default row.
                        this.siteId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Site");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the default templates, from rows with no site, for one type and version, ordered
        /// by weight. The delegate runs only when the key is missing from the cache. Its result is
        /// the ListTemplate of each row, not the row itself.
        /// </summary>
        public static List<ListTemplate> List(ListTemplateType listTemplateType, SiteVersion siteVersion)
        {
            List<ListTemplate> retVal;
            var cacheUtil = new CacheUtil();
            retVal = cacheUtil.GetFromCache(String.Format("{0}_{1}_SiteVersion_{2}", typeof(ListTemplate).FullName,
                    listTemplateType, siteVersion),
                () =>
                {
                    retVal = AllApplicationListTemplate().Where(lt => lt.ListTemplateType == listTemplateType && lt.SiteId == null && lt.SiteVersion==siteVersion)
                            .OrderBy(lt => lt.Weight)
                            .Select(lt => lt.ListingTemplate)
                            .ToList();

                    return retVal;
                });
            return retVal;
        }

        public static List<ListTemplate> List(ListTemplateType listTemplateType, int siteId, SiteVersion siteVersion)
        {
            List<ListTemplate> retVal;
            var cacheUtil = new CacheUtil();
            // For example, site 7 gives "<ListTemplate full
            // name>_ListTemplateType<type>_SiteId7_SiteVersion_<version>". ListCacheKey must
            // produce this same text so that saving and deleting can evict it.
            var cacheItem = String.Format("{0}_ListTemplateType{1}_SiteId{2}_SiteVersion_{3}", typeof(ListTemplate).FullName, listTemplateType, siteId, siteVersion);
            retVal = cacheUtil.GetFromCache(cacheItem,
                () =>
                {
                    retVal = AllApplicationListTemplate().Where(lt => lt.ListTemplateType == listTemplateType && lt.SiteId == siteId && lt.SiteVersion==siteVersion)
                            .OrderBy(lt => lt.Weight)
                            .Select(lt => lt.ListingTemplate)
                            .ToList();

                    return retVal;
                });
            
            // A site with no rows of this type and version gets the defaults from the site-less
            // overload, which has its own cache entry.
            if(retVal.Count > 0)
                return retVal;
            else 
                return List(listTemplateType, siteVersion);
        }
         
        /// <summary>
        /// Caches whole rows (not templates) for one site and version; SaveorUpdate and
        /// DelApplicationListTemplateById evict this entry through SiteListCacheKey.
        /// </summary>
        public static List<ApplicationListTemplate> List(int siteId, SiteVersion siteVersion)
        {
            List<ApplicationListTemplate> retVal;
            var cacheUtil = new CacheUtil();
            retVal = cacheUtil.GetFromCache(SiteListCacheKey(siteId, siteVersion), () =>
            {
                return ListNoCache(siteId, siteVersion);
            });

            return retVal;
        }

        /// <summary>
        /// Uncached query used to fill the cache entry above; rows are grouped by template type,
        /// then ordered by weight within each type.
        /// </summary>
        public static List<ApplicationListTemplate> ListNoCache(int siteId, SiteVersion siteVersion)
        {
            var retVal = AllApplicationListTemplate()
                .Where(lt => lt.SiteId == siteId && lt.SiteVersion==siteVersion)
                .OrderBy(lt => lt.ListTemplateType)
                .ThenBy(lt => lt.Weight)
                .ToList();

            return retVal;
        }

        /// <summary>
        /// Lists the rows that use one listing template as anonymous objects holding the row Id,
        /// the template description, the site name and the site version, and returns them as a
        /// materialized list.
        /// </summary>
        public static IEnumerable AppListTemplatebyListTempId(Guid lt)
        {
            Factory factory = new Factory();
            var appListtemp =
                from l in factory.FactoryContext.ApplicationListTemplates
                where l.ListingTemplateId == lt
                select new
                {
                    Id = l.Id,
                    ListingTemp = l.ListingTemplate.Description,
                    Site=l.Site.Name, 
                    l.SiteVersion
                };

            return appListtemp.ToList();

        }

        public static ApplicationListTemplate GetbyId(Guid appId)
        {
            return Factory<DataCMSDataContext>.GetEntity<ApplicationListTemplate, Guid>(appId);
        }

        public static void SaveorUpdate(Guid appId, string lt, string siteId, string ltype, string wght,
            SiteVersion siteVersion)
        {

            // Loads the row with this Id, or creates one, so the same call serves both insert and
            // update.
            var appListTemplate = Factory<DataCMSDataContext>.GetEntityOrNew<ApplicationListTemplate, Guid>(appId);
            // The string arguments are parsed without checks: a malformed Guid or number throws
            // before anything is saved. On a row whose ListingTemplate is already loaded, this
            // setter throws as well.
            appListTemplate.ListingTemplateId = new Guid(lt);
            // An empty string stores null, which makes the row a default; any other text must
            // parse as an int.
            if (siteId != string.Empty) appListTemplate.SiteId = int.Parse(siteId); else appListTemplate.SiteId = null;
            // Enum.Parse takes either a member name or a numeric string and throws on a name that
            // is not a member.
            appListTemplate.ListTemplateType = (ListTemplateType)Enum.Parse(typeof(ListTemplateType), ltype);
            if (wght != string.Empty) appListTemplate.Weight = int.Parse(wght); else appListTemplate.Weight = null;
            appListTemplate.SiteVersion = siteVersion;
            // Changes are submitted before Save, so the action logs are attached only after the
            // row has been written. Then the cached list of the row's site (or of the defaults)
            // is evicted.
            Factory<DataCMSDataContext>.SubmitChanges();
            appListTemplate.Save();
            // Both keys are built from the row's values after the update, so the evicted entries
            // are those of the row's current site, type and version.
            new CacheUtil().RemoveFromCache(ListCacheKey(appListTemplate));
            new CacheUtil().RemoveFromCache(SiteListCacheKey(appListTemplate.SiteId, appListTemplate.SiteVersion));

        }

        /// <summary>
        /// Returns the live table from a new Factory, so nothing runs until the caller enumerates;
        /// filters added on top are translated into the database query.
        /// </summary>
        public static IQueryable<ApplicationListTemplate> AllApplicationListTemplate()
        {
            Factory factory = new Factory();
            Table<ApplicationListTemplate> appListTemp = factory.FactoryContext.ApplicationListTemplates;
            return appListTemp;

        }

        public static ApplicationListTemplate GetApplicationListTemplateById(Guid Id)
        {
            IQueryable<ApplicationListTemplate> appListTemps = AllApplicationListTemplate();
            appListTemps = appListTemps.Where(a => a.Id == Id);
            // Take(1) caps the result at one row, so SingleOrDefault returns the row or null and
            // never throws for duplicates.
            return appListTemps.Take(1).SingleOrDefault();
        }

        public static void DelApplicationListTemplateById(Guid Id)
        {
            ApplicationListTemplate template = GetApplicationListTemplateById(Id);
            // This string is used only when no row was found; it then feeds the fallback key.
            string siteIdString = template != null && template.SiteId.HasValue? template.SiteId.Value.ToString() : "0";
            // The keys are built from the row before it is removed.
            var cacheItem = template != null ? ListCacheKey(template) : String.Format("{0}_{1}", typeof(SectionTemplate).FullName, siteIdString);
            // When no row exists, both variables hold the same fallback key, so that key is
            // removed twice.
            var siteCacheItem = template != null ? SiteListCacheKey(template.SiteId, template.SiteVersion) : cacheItem;
            if (template != null)
            {
                // The row is removed and submitted at once; unlike a save, this path writes no
                // action log.
                Factory<DataCMSDataContext>.Remove(template);
                Factory<DataCMSDataContext>.SubmitChanges();

            }
            var cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(cacheItem);
            cacheUtil.RemoveFromCache(siteCacheItem);

        }

        // The key of the cached template list the row belongs to: its site's, or the defaults' when it has no site.
        private static string ListCacheKey(ApplicationListTemplate row)
        {
            // For example, a row with no site gives "<ListTemplate full
            // name>_<type>_SiteVersion_<version>", the same text the two-argument List overload
            // caches under.
            return row.SiteId.HasValue
                ? String.Format("{0}_ListTemplateType{1}_SiteId{2}_SiteVersion_{3}", typeof(ListTemplate).FullName, row.ListTemplateType, row.SiteId, row.SiteVersion)
                : String.Format("{0}_{1}_SiteVersion_{2}", typeof(ListTemplate).FullName, row.ListTemplateType, row.SiteVersion);
        }

        // The key of the cached rows of one site and version (List(siteId, siteVersion)).
        private static string SiteListCacheKey(int? siteId, SiteVersion siteVersion)
        {
            // A null siteId formats as nothing, so the key for a site-less row has two underscores
            // together.
            return String.Format("{0}_{1}_SiteVersion_{2}", typeof(ApplicationListTemplate).FullName, siteId, siteVersion);
        }

        internal void Save()
        {
            // Tags the pending log entries with this row's Id before they are added to the current
            // transaction, so every logged change points back to the row.
            this.SetObjectId(this.Id);            
            this.AddLogsToCurrentTransaction();
        }
    }
}
