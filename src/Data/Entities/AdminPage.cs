/*
 * Maps the dbo.AdminPage table for LINQ to SQL and adds static helpers that read, page, cache,
 * save and delete pages. Each column setter raises PropertyChanging before and PropertyChanged
 * after a real change, which lets the data context track edits. The Site and AdminTemplate setters
 * keep both ends of their relations and the matching id fields in step. Read helpers build a
 * Factory context per call, and several of them store results in CacheUtil under string keys; Save
 * and Delete rebuild those same keys to evict stale entries. AdminPagesAlias merges the cached
 * lists from ListByDefaultSite and ListBySite with per-site alias rows, and Get lays a per-site
 * AdminPageSite row over the page's own values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using System.Data.Linq.SqlClient;


namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// A page with a null SiteId is not tied to one site; several helpers below combine such pages
    /// with the pages of a given site.
    /// </summary>
    [Table(Name = "dbo.AdminPage")]
    public class AdminPage : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private int _Id;

        private System.Nullable<int> _ParentPageId;

        private string _PageAlias;

        private int _TemplateId;

        private System.Nullable<int> _SiteId;

        private string _Title;

        private string _ShortDescription;

        private int _Position;

        /// <summary>
        /// Stored in an Int column. UpdateCheck.Never leaves it out of the conflict check on
        /// update, so a different database value here alone does not make SubmitChanges fail.
        /// </summary>
        private PageVersion pageVersion;

        /// <summary>
        /// Child sections joined on AdminSection.PageId; the constructor wires the callbacks that
        /// maintain each section's back reference.
        /// </summary>
        private EntitySet<AdminSection> _AdminSections;

        /// <summary>
        /// Parent references. Their HasLoadedOrAssignedValue flag decides whether SiteId and
        /// TemplateId may still be written directly.
        /// </summary>
        private EntityRef<Site> site;

        private EntityRef<AdminTemplate> _AdminTemplate;
        


        public AdminPage()
        {
            // Adding a section to AdminSections calls attach_AdminSections, which points the
            // section at this page; removing one calls detach_AdminSections, which clears that
            // reference.
            this._AdminSections = new EntitySet<AdminSection>(new Action<AdminSection>(this.attach_AdminSections), new Action<AdminSection>(this.detach_AdminSections));
            this.site = default(EntityRef<Site>);
            this._AdminTemplate = default(EntityRef<AdminTemplate>);
        }

        /// <summary>
        /// Identity key filled by the database; AutoSync.OnInsert copies the generated value back
        /// after insert, so Id stays 0 until SubmitChanges, which is how Save recognises a new
        /// page.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "PageId", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // The equality guard means that assigning the current value raises no events and
                // marks nothing as changed; every column setter follows this pattern.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ParentPageId", DbType = "Int")]
        public System.Nullable<int> ParentPageId
        {
            get
            {
                return this._ParentPageId;
            }
            set
            {
                if ((this._ParentPageId != value))
                {
                    this.SendPropertyChanging();
                    this._ParentPageId = value;
                    this.SendPropertyChanged("ParentPageId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_PageAlias", DbType = "NVarChar(150)")]
        public string PageAlias
        {
            get
            {
                return this._PageAlias;
            }
            set
            {
                if ((this._PageAlias != value))
                {
                    this.SendPropertyChanging();
                    this._PageAlias = value;
                    this.SendPropertyChanged("PageAlias");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TemplateId", DbType = "Int NOT NULL")]
        public int TemplateId
        {
            get
            {
                return this._TemplateId;
            }
            set
            {
                // Once AdminTemplate has been loaded or assigned, changing this id throws
                // ForeignKeyReferenceAlreadyHasValueException; change the template through the
                // AdminTemplate property instead, which updates this field itself.
                if ((this._TemplateId != value))
                {
                    if (this._AdminTemplate.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TemplateId = value;
                    this.SendPropertyChanged("TemplateId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SiteId", DbType = "Int")]
        public System.Nullable<int> SiteId
        {
            get
            {
                return this._SiteId;
            }
            set
            {
                // Same rule as TemplateId: after Site has been loaded or assigned, set Site rather
                // than SiteId.
                if ((this._SiteId != value))
                {
                    if (this.site.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Title", DbType = "NVarChar(350) NOT NULL", CanBeNull = false)]
        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                if ((this._Title != value))
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ShortDescription", DbType = "NVarChar(350)")]
        public string ShortDescription
        {
            get
            {
                return this._ShortDescription;
            }
            set
            {
                if ((this._ShortDescription != value))
                {
                    this.SendPropertyChanging();
                    this._ShortDescription = value;
                    this.SendPropertyChanged("ShortDescription");
                }
            }
        }

        /// <summary>
        /// Sort key for ListBySite and ListByDefaultSite.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Position", DbType = "Int NOT NULL")]
        public int Position
        {
            get
            {
                return this._Position;
            }
            set
            {
                if ((this._Position != value))
                {
                    this.SendPropertyChanging();
                    this._Position = value;
                    this.SendPropertyChanged("Position");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "pageVersion", DbType = "Int NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public PageVersion PageVersion
        {
            get
            {
                return this.pageVersion;
            }
            set
            {
                if ((this.pageVersion != value))
                {
                    this.SendPropertyChanging();
                    this.pageVersion = value;
                    this.SendPropertyChanged("PageVersion");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "AdminPage_AdminSection", Storage = "_AdminSections", ThisKey = "Id", OtherKey = "PageId")]
        public EntitySet<AdminSection> AdminSections
        {
            get
            {
                return this._AdminSections;
            }
            set
            {
                // Assign replaces the contents of the existing EntitySet rather than the instance,
                // so the attach and detach callbacks stay in place.
                this._AdminSections.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Site_AdminPage", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return this.site.Entity;
            }
            set
            {
                Site previousValue = this.site.Entity;
                // The second test lets the body run when the reference has been neither loaded nor
                // assigned, even if the value matches.
                if (((previousValue != value)
                            || (this.site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The page leaves the old site's AdminPages before it joins the new one.
                    if ((previousValue != null))
                    {
                        this.site.Entity = null;
                        previousValue.AdminPages.Remove(this);
                    }
                    this.site.Entity = value;
                    if ((value != null))
                    {
                        value.AdminPages.Add(this);
                        // The id is written to the field, not through SiteId, whose setter would
                        // throw now that the reference holds a value; assigning a Site with Id 7
                        // leaves SiteId at 7.
                        this._SiteId = value.Id;
                    }
                    else
                    {
                        // Assigning null detaches the page and sets SiteId to null.
                        this._SiteId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Site");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "AdminTemplate_AdminPage", Storage = "_AdminTemplate", ThisKey = "TemplateId", OtherKey = "Id", IsForeignKey = true)]
        public AdminTemplate AdminTemplate
        {
            get
            {
                return this._AdminTemplate.Entity;
            }
            set
            {
                AdminTemplate previousValue = this._AdminTemplate.Entity;
                if (((previousValue != value)
                            || (this._AdminTemplate.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._AdminTemplate.Entity = null;
                        previousValue.AdminPages.Remove(this);
                    }
                    this._AdminTemplate.Entity = value;
                    if ((value != null))
                    {
                        value.AdminPages.Add(this);
                        // As with Site, the field is written directly to avoid the TemplateId
                        // setter's exception.
                        this._TemplateId = value.Id;
                    }
                    else
                    {
                        // A null template sets TemplateId to 0, since the column is a non-nullable
                        // int.
                        this._TemplateId = default(int);
                    }
                    this.SendPropertyChanged("AdminTemplate");
                }
            }
        }


        /// <summary>
        /// One shared instance with an empty property name serves every PropertyChanging event, so
        /// handlers learn that the page is about to change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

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
        /// The page raises PropertyChanging first, then the section is pointed at this page.
        /// </summary>
        private void attach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            entity.AdminPage = this;
        }

        private void detach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            entity.AdminPage = null;
        }


        /// <summary>
        /// Looks the template up by the stored TemplateId through AdminTemplate.Get rather than
        /// through the AdminTemplate association, so it neither uses nor loads that reference.
        /// </summary>
        public AdminTemplate PageTemplate
        {
            get
            {
                return AdminTemplate.Get(_TemplateId);
            }
        }


        /// <summary>
        /// Maps upper-cased alias to page id for one site, cached under "AdminPagesAlias_{siteId}".
        /// Later sources override earlier ones: default-site pages, then the site's own pages, then
        /// its AdminPageSite aliases. Example: default page "about" with id 5 and site page "About"
        /// with id 9 both become key "ABOUT", which ends as 9; an AdminPageSite alias "about" for
        /// page 12 then sets it to 12.
        /// </summary>
        public static Hashtable AdminPagesAlias(int siteId)
        {
            Hashtable htable = new Hashtable();
            CacheUtil cache = new CacheUtil();
            string cacheKey = string.Format("AdminPagesAlias_{0}", siteId);
            // The lambda fills htable and returns it; the method returns whatever GetFromCache
            // gives back.
            htable = cache.GetFromCache(cacheKey, () =>
            {
                // Hashtable.Add throws if two default-site pages share an alias, differing only by
                // case. A page without an alias is left out.
                foreach (AdminPage item in ListByDefaultSite().Where(item => item.PageAlias != null))
                {
                    htable.Add(item.PageAlias.ToUpper(), item.Id);
                }

                // Site pages go into a table of their own, so that a key here can replace a
                // default-site entry instead of making Add throw; a duplicate alias within the
                // same site still throws.
                Hashtable htableSite = new Hashtable();
                foreach (AdminPage item in ListBySite(siteId).Where(item => item.PageAlias != null))
                {
                    htableSite.Add(item.PageAlias.ToUpper(), item.Id);
                }

                Hashtable htableSiteHash = new Hashtable();
                // AdminPageSite rows carry their own Alias, which can differ from the page's
                // PageAlias; it is upper-cased without a null check.
                foreach (AdminPageSiteHash item in AdminPageSite.ListBySite(siteId))
                {
                    htableSiteHash.Add(item.Alias.ToUpper(), item.PageId);
                }

                // New keys are added and existing keys overwritten, so a site page wins over a
                // default-site page with the same alias.
                foreach (string key in htableSite.Keys)
                {
                    if (!htable.ContainsKey(key))
                        htable.Add(key, htableSite[key]);
                    else
                        htable[key] = htableSite[key];
                }

                // AdminPageSite aliases are merged last and so win over both page lists.
                foreach (string key in htableSiteHash.Keys)
                {
                    if (!htable.ContainsKey(key))
                        htable.Add(key, htableSiteHash[key]);
                    else
                        htable[key] = htableSiteHash[key];
                }

                return htable;

            });

            return htable;
        }

        /// <summary>
        /// Returns the page model, with the values of the AdminPageSite for the siteId provided applied when one exists.
        /// </summary>
        /// <param name="adminPageId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public static AdminPageModel Get(int adminPageId, int siteId)
        {
            AdminPageModel retVal;

            CacheUtil cache = new CacheUtil();
            // The key includes both ids, as in "…AdminPageModel_PageId:5_SiteId:3"; Save and
            // Delete remove by the prefix "…_PageId:5_", which clears page 5's entries for every
            // site but not those of page 50.
            string cacheKey = string.Format("{0}_PageId:{1}_SiteId:{2}", typeof(AdminPageModel).FullName, adminPageId, siteId);
            retVal = cache.GetFromCache(cacheKey, () =>
            {
                AdminPage adminPage = ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<AdminPage, int>(adminPageId);
                // An unknown id gives null, which is not cached.
                if (adminPage == null) return null;
                // PageAlias and ParentPageId always come from the page itself; the site override
                // below does not touch them.
                retVal = new AdminPageModel()
                {
                    PageId = adminPage.Id,
                    ParentPageId = adminPage.ParentPageId,
                    PageAlias = adminPage.PageAlias,
                    SiteId = adminPage.SiteId,
                    TemplateId = adminPage.TemplateId,
                    PageVersion = adminPage.PageVersion,
                    Title = adminPage.Title,
                    ShortDescription = adminPage.ShortDescription,
                    Position = adminPage.Position
                };

                Factory f = new Factory();
                // A separate Factory context looks for the override row for this page and site;
                // only the first match is used.
                AdminPageSite aps = f.FactoryContext.AdminPageSites.FirstOrDefault(p => p.PageId == adminPageId && p.SiteId == siteId);
                if (aps != null)
                {
                    // All six values are copied without checks, so a null Title or
                    // ShortDescription in the override row replaces the page's own value.
                    retVal.SiteId = aps.SiteId;
                    retVal.TemplateId = aps.TemplateId;
                    retVal.PageVersion = aps.PageVersion;
                    retVal.Title = aps.Title;
                    retVal.ShortDescription = aps.ShortDescription;
                    retVal.Position = aps.Position;
                }

                return retVal;
            });

            return retVal;
        }

        public static AdminPage GetNoCache(int adminPageId)
        {
            // Reads through Factory without the cache, so edits made after Get cached a model are
            // visible here.
            return ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<AdminPage, int>(adminPageId);
        }

        public static CustomDataSource GetAllPages(string queryString, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize, string selectedSite)
        {
            Factory f = new Factory();
            // The skip count is clamped at 0, so a negative page index gives the first page;
            // pageSize 20 with index 2 skips 40 rows.
            int skipPages = Math.Max(pageSize * curentPageIndex, 0);
            IQueryable<AdminPage> qry = f.FactoryContext.AdminPages.AsQueryable();
            // "All" applies no site filter, "None" keeps pages without a site, and any other value
            // must be an int site id.
            if (selectedSite != "All")
            {
                if (selectedSite == "None")
                {
                    qry = qry.Where(x => x.SiteId == null);
                }
                else
                {
                    qry = qry.Where(x => x.SiteId == int.Parse(selectedSite));
                }
            }
            qry = qry.AddCriteriaTree(queryString, true).AddOrder(orderBy, true);
            // Counted after the criteria and before Skip and Take, so callers get the size of the
            // whole filtered set together with one page of it.
            int totalItemCount = qry.Count();
            List<AdminPage> pagedResult = qry
                .Skip(skipPages)
                .Take(pageSize)
                .ToList();

            var resultData = new CustomDataSource(pagedResult, totalItemCount);
            return resultData;
        }

        public static List<AdminPage> List()
        {
            Factory f = new Factory();
            // Every page of every site, ordered by title, without caching.
            return f.FactoryContext.AdminPages.OrderBy(p => p.Title).ToList();
        }

        /// <summary>
        /// Returns the Pages that have the siteId specified.
        /// </summary>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public static List<AdminPage> ListBySite(int siteId)
        {
            List<AdminPage> retVal;

            CacheUtil cache = new CacheUtil();
            // Save and Delete rebuild this key to drop the list when a page of this site changes.
            // Only pages with exactly this site id are listed; pages without a site are excluded.
            string cacheKey = string.Format("{0}_SiteId:{1}", typeof(AdminPage).FullName, siteId);

            Factory f = new Factory();
            retVal = cache.GetFromCache(cacheKey, () =>
            {
                var query = f.FactoryContext.AdminPages.Where(ap => ap.SiteId == siteId);

                retVal = query.OrderBy(ap => ap.Position).ToList();

                return retVal;
            });

            return retVal;
        }

        public static List<AdminPage> ListBySiteNoCache(int siteId)
        {
            List<AdminPage> retVal;

            Factory f = new Factory();
            var query = f.FactoryContext.AdminPages.Where(ap => ap.SiteId == siteId);
            // Same query and ordering as ListBySite, but it always reaches the database.
            retVal = query.OrderBy(ap => ap.Position).ToList();

            return retVal;
        }

        /// <summary>
        /// Returns all AdminPages as IQueryable.
        /// </summary>
        public static IQueryable<AdminPage> GetAdminPages()
        {
            Factory f = new Factory();
            // Returns the query unexecuted; each enumeration runs it against the database, and
            // filters the caller adds become part of the SQL.
            return f.FactoryContext.AdminPages;
        }

        /// <summary>
        /// Returns the Pages that have the siteId equal to default (null).
        /// </summary>
        /// <returns></returns>
        public static List<AdminPage> ListByDefaultSite()
        {
            List<AdminPage> retVal;

            CacheUtil cache = new CacheUtil();
            // Matches the key Save and Delete build for a page whose SiteId is null.
            string cacheKey = string.Format("{0}_SiteId:null", typeof(AdminPage).FullName);

            Factory f = new Factory();
            retVal = cache.GetFromCache(cacheKey, () =>
            {
                var query = f.FactoryContext.AdminPages.Where(ap => ap.SiteId == null);

                retVal = query.OrderBy(ap => ap.Position).ToList();

                return retVal;
            });

            return retVal;
        }

        /// <summary>
        /// Resolves an alias in three steps and returns the first id found, or -1 if none is found:
        /// an AdminPageSite row for this site whose page has the alias, then a page of this site
        /// with the alias, then a page with the alias in any site or none. Matching uses PageAlias
        /// as stored, not the upper-cased form.
        /// </summary>
        public static int GetIdByPageAlias(string pageAlias, int siteId)
        {
            int retval = -1;
            Factory f = new Factory();
            int? pageId = null;
            // Each step checks Any before fetching because FirstOrDefault on an empty int sequence
            // yields 0, which would give pageId a value and stop the later steps.
            if (f.FactoryContext.AdminPageSites.Any(p => p.Page.PageAlias == pageAlias && p.SiteId == siteId))
                pageId = f.FactoryContext.AdminPageSites.Where(p => p.Page.PageAlias == pageAlias && p.SiteId == siteId).Select(p => p.PageId).FirstOrDefault();

            if (!pageId.HasValue && f.FactoryContext.AdminPages.Any(p => p.PageAlias == pageAlias && p.SiteId == siteId))
                pageId = f.FactoryContext.AdminPages.Where(p => p.PageAlias == pageAlias && p.SiteId == siteId).Select(p => p.Id).FirstOrDefault();

            // There is no ordering, so when several pages share the alias, the database decides
            // which id comes back.
            if (!pageId.HasValue && f.FactoryContext.AdminPages.Any(p => p.PageAlias == pageAlias))
                pageId = f.FactoryContext.AdminPages.Where(p => p.PageAlias == pageAlias).Select(p => p.Id).FirstOrDefault();

            if (pageId.HasValue)
                retval = pageId.Value;
            return retval;
        }

        public static List<AdminPage> ListForCategories(int parentId, int siteId)
        {
            Factory f = new Factory();
            // Pages under parentId that have no site or belong to siteId; the comparison on
            // ParentPageId.Value becomes SQL, where a null parent does not match.
            return f.FactoryContext.AdminPages.Where(p => p.ParentPageId.Value == parentId && (p.SiteId == null || p.SiteId.Value == siteId)).ToList();
        }

        public static bool HasCustomPages(int siteId)
        {
            // Applies the same filter as ListForCategories with a fixed parent id, and only asks
            // whether any row exists instead of loading them.
            int parentId = 24;
            Factory f = new Factory();
            return f.FactoryContext.AdminPages.Where(p => p.ParentPageId.Value == parentId && (p.SiteId == null || p.SiteId.Value == siteId)).Any();
        }

        public static CustomDataSource GetPagesForCategories(int currentPage, int pageSize, int parentId, int siteId)
        {
            Factory f = new Factory();
            // All matching rows are loaded, then counted and paged in memory, with no ordering.
            List<AdminPage> Pages = f.FactoryContext.AdminPages.Where(p => p.ParentPageId.Value == parentId && (p.SiteId == null || p.SiteId.Value == siteId)).ToList();
            int totalItemCount = Pages.Count();
            List<AdminPage> retVal = Pages.Skip(pageSize * currentPage).Take(pageSize).ToList();

            var resultData = new CustomDataSource(retVal, totalItemCount);
            return resultData;
        }

        public static CustomDataSource GetPagesForCategoriesWithSearch(int currentPage, int pageSize, int parentId, int siteId, string searchIn)
        {
            Factory f = new Factory();
            // Title.Contains becomes a LIKE match; rows are ordered by title and then paged in
            // memory.
            List<AdminPage> Pages = f.FactoryContext.AdminPages.Where(p => p.ParentPageId.Value == parentId && (p.SiteId == null || p.SiteId.Value == siteId) && p.Title.Contains(searchIn)).OrderBy(p => p.Title).ToList();
            int totalItemCount = Pages.Count();
            List<AdminPage> retVal = Pages.Skip(pageSize * currentPage).Take(pageSize).ToList();

            var resultData = new CustomDataSource(retVal, totalItemCount);
            return resultData;
        }

        public static CustomDataSource GetCustomPagesWithSearch(int currentPage, int pageSize, int parentId, int siteId, string searchIn)
        {
            Factory f = new Factory();
            // Here paging runs in the database. Each item is an anonymous object holding the page,
            // its id and the value of the "CategoryTypeId" setting from the first section that has
            // it, or null when no section has it.
            var customPagesIds = f.FactoryContext.AdminPages.Where(p => p.ParentPageId.Value == parentId && (p.SiteId == null || p.SiteId.Value == siteId) && p.Title.Contains(searchIn)).OrderBy(p => p.Title)
                .Select(p => new { Id = p.Id, AdminPage = p, CategoryTypeId = p.AdminSections.Where(_ => _.AdminSettings.Any(ass => ass.Key == "CategoryTypeId")).FirstOrDefault().AdminSettings.Where(ass => ass.Key == "CategoryTypeId").Select(_ => _.Value).FirstOrDefault() });
            int totalItemCount = customPagesIds.Count();
            var retVal = customPagesIds.Skip(pageSize * currentPage).Take(pageSize).ToList();

            var resultData = new CustomDataSource(retVal, totalItemCount);
            return resultData;
        }

        public void Save()
        {
            // An Id of 0 marks an unsaved page, which is queued for insert; an existing page is
            // saved through the changes the shared context tracks.
            if (Id == 0)
                Factory<DataCMSDataContext>.Insert<AdminPage>(this);

            // Writes every pending change in the shared context, not just this page, and fills Id
            // for a new page before the cache keys below use it.
            Factory<DataCMSDataContext>.SubmitChanges();

            CacheUtil cache = new CacheUtil();
            // The trailing underscore keeps page 5's prefix from matching page 50's keys.
            string cacheKey = string.Format("{0}_PageId:{1}_", typeof(AdminPageModel).FullName, this.Id);
            // A shared page (SiteId null) is listed under "_SiteId:null", and its alias key
            // "AdminPagesAlias_" is the start of every site's map, which all hold it.
            string cacheKeySiteSpecific = string.Format("{0}_SiteId:{1}", typeof(AdminPage).FullName, this.SiteId?.ToString() ?? "null");
            // For site 3, the prefix "AdminPagesAlias_3" also matches sites 30 to 39, whose maps
            // are simply rebuilt on next use.
            string cacheKeyAlias = string.Format("AdminPagesAlias_{0}", this.SiteId);

            cache.RemoveFromCacheStartingWith(cacheKey);
            cache.RemoveFromCache(cacheKeySiteSpecific);
            cache.RemoveFromCacheStartingWith(cacheKeyAlias);
        }

        public static void Delete(int adminPageId)
        {
            AdminPage existingAdmin = ralmeVio.DataCore.Factory<DataCMSDataContext>.GetEntity<AdminPage, int>(adminPageId);
            if (existingAdmin != null)
            {
                //first delete AdminSection then page
                AdminSection.DeleteByPageId(adminPageId);
                Factory<DataCMSDataContext>.Remove<AdminPage>(existingAdmin);
                // If no page has this id, nothing is removed and the method returns without
                // touching the cache.
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            if (existingAdmin == null)
                return;

            CacheUtil cache = new CacheUtil();
            // Same keys as in Save, built from the removed entity, whose Id and SiteId can still
            // be read after the removal is submitted.
            string cacheKey = string.Format("{0}_PageId:{1}_", typeof(AdminPageModel).FullName, existingAdmin.Id);
            string cacheKeySiteSpecific = string.Format("{0}_SiteId:{1}", typeof(AdminPage).FullName, existingAdmin.SiteId?.ToString() ?? "null");
            string cacheKeyAlias = string.Format("AdminPagesAlias_{0}", existingAdmin.SiteId);
            cache.RemoveFromCacheStartingWith(cacheKey);
            cache.RemoveFromCache(cacheKeySiteSpecific);
            cache.RemoveFromCacheStartingWith(cacheKeyAlias);
        }
    }
}
