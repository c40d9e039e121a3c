/*
 * Maps one row of the dbo.AdminPageSite table, which ties an admin page to a site along with a
 * template, title, short description, position and page version. The key columns PageId, SiteId
 * and TemplateId each sit beside a lazily loaded association (Page, Site, AdminTemplate). Every
 * setter raises PropertyChanging before it writes and PropertyChanged after, which is how the LINQ
 * to SQL change tracker sees edits. The static helpers sit on top of this mapping: ListBySite runs
 * a filtered, ordered projection through CacheUtil, and Create_AdminSitePages_ForSiteId hands its
 * work to a data context method of the same name.
 */
using ralmeVio.DataCore;
using ralmeVio.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// PageId and SiteId are both marked IsPrimaryKey, so a row is identified by the pair and a
    /// page can appear at most once per site.
    /// </summary>
    [Table(Name = "dbo.AdminPageSite")]
    public class AdminPageSite : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One static args instance is reused for every PropertyChanging event, so no allocation
        /// happens per change and handlers get no property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _PageId;
        private int _SiteId;
        private int _TemplateId;
        private string _Title;
        private string _ShortDescription;
        private int _Position;
        private PageVersion pageVersion;
        private EntityRef<Site> site;
        private EntityRef<AdminPage> page;
        private EntityRef<AdminTemplate> _AdminTemplate;

        /// <summary>
        /// Sets the three association holders to their default, not-yet-loaded state; the key
        /// setters below check that state.
        /// </summary>
        public AdminPageSite()
        {
            site = default(EntityRef<Site>);
            page = default(EntityRef<AdminPage>);
            _AdminTemplate = default(EntityRef<AdminTemplate>);
        }

        [Column(Storage = "_PageId", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int PageId
        {
            get
            {
                return this._PageId;
            }
            set
            {
                if ((this._PageId != value))
                {
                    // Once the Page reference has been loaded or assigned, changing the raw key is
                    // refused with ForeignKeyReferenceAlreadyHasValueException, so the key and the
                    // loaded entity cannot disagree.
                    if (this.page.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PageId = value;
                    this.SendPropertyChanged("PageId");
                }
            }
        }

        [Column(Storage = "_SiteId", DbType = "Int NOT NULL", IsPrimaryKey = true)]
        public int SiteId
        {
            get
            {
                return this._SiteId;
            }
            set
            {
                if ((this._SiteId != value))
                {
                    // Same guard as PageId, tied to the Site reference.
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

        [Column(Storage = "_TemplateId", DbType = "Int NOT NULL")]
        public int TemplateId
        {
            get
            {
                return this._TemplateId;
            }
            set
            {
                if ((this._TemplateId != value))
                {
                    // Same guard, tied to the AdminTemplate reference; a loaded template freezes
                    // TemplateId.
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

        [Column(Storage = "_Title", DbType = "NVarChar(350) NOT NULL", CanBeNull = false)]
        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                // String inequality here compares contents, so assigning an equal string raises no
                // events.
                if ((this._Title != value))
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        [Column(Storage = "_ShortDescription", DbType = "NVarChar(350)")]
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

        [Column(Storage = "_Position", DbType = "Int NOT NULL")]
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

        /// <summary>
        /// The column is stored as an Int and read into PageVersion; UpdateCheck.Never leaves it
        /// out of the optimistic concurrency check when rows are updated.
        /// </summary>
        [Column(Storage = "pageVersion", DbType = "Int NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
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

        [Association(Name = "Site_AdminPageSite", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return this.site.Entity;
            }
            set
            {
                Site previousValue = this.site.Entity;
                // Events fire only when the new entity differs from the current one, so
                // reassigning the same object is a no-op.
                if ((previousValue != value))
                {
                    this.SendPropertyChanging();
                    this.site.Entity = value;
                    this.SendPropertyChanged("Site");
                }
            }
        }

        [Association(Name = "AdminPage_AdminPageSite", Storage = "page", ThisKey = "PageId", OtherKey = "Id", IsForeignKey = true)]
        public AdminPage Page
        {
            get
            {
                return this.page.Entity;
            }
            set
            {
                AdminPage previousValue = this.page.Entity;
                if ((previousValue != value))
                {
                    this.SendPropertyChanging();
                    this.page.Entity = value;
                    this.SendPropertyChanged("Page");
                }
            }
        }

        [Association(Name="AdminTemplate_AdminPageSite", Storage="_AdminTemplate", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
        public AdminTemplate AdminTemplate
        {
            get
            {
                return this._AdminTemplate.Entity;
            }
            set
            {
                AdminTemplate previousValue = this._AdminTemplate.Entity;
                if ((previousValue != value))
                {
                    this.SendPropertyChanging();
                    this._AdminTemplate.Entity = value;
                    this.SendPropertyChanged("AdminTemplate");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called before each field write so the change tracker can record the original state
        /// before the value moves.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// A new args object is built per call because, unlike the changing event, this one carries
        /// the property name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Resolves the template through the cached AdminTemplate.Get lookup using the raw
        /// TemplateId, not through the AdminTemplate association, so it works even when that
        /// reference was never loaded.
        /// </summary>
        public AdminTemplate PageTemplate
        {
            get { return AdminTemplate.Get(this._TemplateId); }
        }

        #region Public Core

        /// <summary>
        /// Returns one site's pages as lightweight alias and id pairs, ordered by Position, with
        /// the whole list stored under a single cache key per site.
        /// </summary>
        public static List<AdminPageSiteHash> ListBySite(
               int siteId
              )
        {
            List<AdminPageSiteHash> retVal;
            CacheUtil cacheUtil = new CacheUtil();

            // For site 5 the key is the full name of AdminPageSiteHash followed by "_SiteId:5", so
            // each site gets its own entry.
            var key = string.Format("{0}_SiteId:{1}", typeof(AdminPageSiteHash).FullName, siteId);

            // The factory is created before the loader lambda, so the lambda captures it and uses
            // its context whenever the loader runs.
            var F = new Factory();
            retVal = cacheUtil.GetFromCache(key,
                () =>
                {
                    // Projects to AdminPageSiteHash inside the query, so only the alias and page
                    // id are selected; Alias is read through the Page association, which joins to
                    // the page table.
                    var query = F.FactoryContext.AdminPageSites
                            .Where(ap => ap.SiteId == siteId).OrderBy(ap => ap.Position).Select<AdminPageSite, AdminPageSiteHash>
                                (ap => new AdminPageSiteHash
                                {
                                    Alias = ap.Page.PageAlias,
                                    PageId = ap.PageId,
                                });


                    // Assigning retVal inside the lambda only supplies the loader's return value;
                    // the outer assignment from GetFromCache is what the method returns.
                    retVal = query.ToList();
                    return retVal;
                });
            return retVal;                       
    }

        /// <summary>
        /// Passes the site id straight to the data context method of the same name and returns
        /// nothing; no cache key is touched here.
        /// </summary>
        public static void Create_AdminSitePages_ForSiteId(
                int siteId
            )
        {
            var f = new Factory();
            f.FactoryContext.Create_AdminSitePages_ForSiteId(siteId);
        }

        #endregion
    }
}
