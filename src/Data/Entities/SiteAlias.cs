/*
 * Maps each row of the dbo.SiteAlias table to a LINQ to SQL entity, and provides static helpers
 * that read, cache, save and delete those rows. Every property setter raises PropertyChanging
 * before it writes its field and PropertyChanged after. Many setters also call a pair of hooks
 * from ActionLogBase: AddActionLog records the old and new value, and CommitActionLog closes that
 * entry. Reads of the full list go through a cache keyed by the type's full name, and the update
 * and delete helpers remove that key so the next read reloads from the database. Save() has to run
 * after SubmitChanges, because it stamps the log entries with the Id the database generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ralmeVio.Data;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.SiteAlias")]
	public class SiteAlias : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		private int id;
		
		private int siteId;

        /// <summary>
        /// Nullable key for the optional PropertyWebsite association. SaveOrUpdateSiteAlias writes
        /// this field directly, so that write raises no change events.
        /// </summary>
        private int? propertyWebsiteId;
		
		/// <summary>
		/// When this has a value, DefaultSitePage resolves the page from it first, before it looks
		/// at the Site's settings.
		/// </summary>
		private int? pageId;
		
		private string url;
		
		private string googleMapsKey;
		
		private string map24Key;
		
		private string virtualEarthKey;
		
		private System.DateTime insertTimeStamp;
		
		private System.DateTime updateTimeStamp;
		
		private string defaultPage;
		
		private string facebookKey;
		
		private string routeValues;
		
		private string pageCssFiles;
		
		private string popupCssFiles;
		
		private string jsFiles;
		
		/// <summary>
		/// Holds the database rowversion. The LastUpdated mapping below makes it the concurrency
		/// token.
		/// </summary>
		private System.Data.Linq.Binary lastUpdated;
		
		/// <summary>
		/// Holds the loaded or assigned Site. Once this has a value, the SiteId setter refuses to
		/// change the raw key.
		/// </summary>
		private EntityRef<Site> site;

        private EntityRef<PropertyWebsite> propertyWebsite;
		
    #region Extensibility Method Definitions
    /// <summary>
    /// Each Changing hook reads the current property value before the setter overwrites it, so it
    /// can log the old and new values together. Every hook in this region passes ActionType.Insert,
    /// whether the row is new or existing.
    /// </summary>
    private void OnIdChanging(int value)
    {
		AddActionLog("Id", Id, value, ActionType.Insert);
    }
    private void OnIdChanged()
    {
		CommitActionLog("Id");
    }
    private void OnSiteIdChanging(int value)
    {
		AddActionLog("SiteId", SiteId, value, ActionType.Insert);
    }
    private void OnSiteIdChanged()
    {
		CommitActionLog("SiteId");
    }
    private void OnPageIdChanging(int? value)
    {
		AddActionLog("PageId", PageId, value, ActionType.Insert);
    }
    private void OnPageIdChanged()
    {
		CommitActionLog("PageId");
    }
    private void OnUrlChanging(string value)
    {
		AddActionLog("Url", Url, value, ActionType.Insert);
    }
    private void OnUrlChanged()
    {
		CommitActionLog("Url");
    }
    private void OnGoogleMapsKeyChanging(string value)
    {
        AddActionLog("GoogleMapsKey", GoogleMapsKey, value, ActionType.Insert);
    }
    private void OnGoogleMapsKeyChanged()
    {
        CommitActionLog("GoogleMapsKey");
    }
    private void OnMap24KeyChanging(string value)
    {
        AddActionLog("Map24Key", Map24Key, value, ActionType.Insert);
    }
    private void OnMap24KeyChanged()
    {
        CommitActionLog("Map24Key");
    }
		
		private void OnVirtualEarthKeyChanging(string value)
    {
        AddActionLog("VirtualEarthKey", VirtualEarthKey, value, ActionType.Insert);
    }
    private void OnVirtualEarthKeyChanged()
    {
        CommitActionLog("VirtualEarthKey");
    }

    private void OnInsertTimeStampChanging(System.DateTime value)
    {
		AddActionLog("InsertTimeStamp", InsertTimeStamp, value, ActionType.Insert);
    }
    private void OnInsertTimeStampChanged()
    {
		CommitActionLog("InsertTimeStamp");
    }
    private void OnUpdateTimeStampChanging(System.DateTime value)
    {
		AddActionLog("UpdateTimeStamp", UpdateTimeStamp, value, ActionType.Insert);
    }
    private void OnUpdateTimeStampChanged()
    {
		CommitActionLog("UpdateTimeStamp");
    }

    #endregion

    /// <summary>
    /// Resolves the page in a fixed order: the page named by PageId, then the Site's own
    /// DefaultSitePage, then the first entry of Site.Pages. When PageId is null, Site must be
    /// loaded. When the site also has no default page, Site.Pages needs at least one page, or
    /// indexing it throws.
    /// </summary>
    public Page DefaultSitePage
    {
        get
        {
            if (pageId.HasValue)
                return Page.GetPageById(pageId.Value);

            if (this.Site.DefaultSitePage != null)
                return this.Site.DefaultSitePage;

            return this.Site.Pages[0];
        }
    }
   
		/// <summary>
		/// Starts both references as empty EntityRefs, so HasLoadedOrAssignedValue is false until a
		/// Site or PropertyWebsite is loaded or assigned.
		/// </summary>
		public SiteAlias()
		{
			this.site = default(EntityRef<Site>);

            this.propertyWebsite = default(EntityRef<PropertyWebsite>);
		}

		/// <summary>
		/// Identity column. The database fills it on insert, and AutoSync.OnInsert copies it back
		/// after SubmitChanges. New aliases have 0 until then, and several helpers below use that 0
		/// to mean "not saved".
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "SiteAliasId", Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				if ((this.id != value))
				{
					// Runs before the assignment on the next lines so that OnIdChanging still sees
					// the old Id.
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this.id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "siteId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
					// Once the Site reference is loaded or assigned, changing only the raw key
					// would leave the two out of step, so LINQ to SQL throws instead. To move the
					// alias, assign the Site property. This check runs only when the value
					// actually differs.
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

        /// <summary>
        /// Follows the same foreign-key guard as SiteId but has no action-log hooks, so changes to
        /// it are not logged.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "propertyWebsiteId", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public int? PropertyWebsiteId
        {
            get
            {
                return this.propertyWebsiteId;
            }
            set
            {
                if ((this.propertyWebsiteId != value))
                {
                    if (this.propertyWebsite.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this.propertyWebsiteId = value;
                    this.SendPropertyChanged("PropertyWebsiteId");
                }
            }
        }


		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="pageId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public int? PageId
		{
			get
			{
				return this.pageId;
			}
			set
			{
				if ((this.pageId != value))
				{
					this.OnPageIdChanging(value);
					this.SendPropertyChanging();
					this.pageId = value;
					this.SendPropertyChanged("PageId");
					this.OnPageIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Required column, at most 512 characters. Callers such as SaveOrUpdateSiteAlias trim the
		/// value before they assign it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="url", DbType="NVarChar(512) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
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
					this.OnUrlChanging(value);
					this.SendPropertyChanging();
					this.url = value;
					this.SendPropertyChanged("Url");
					this.OnUrlChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="googleMapsKey", DbType="NVarChar(256) NULL", UpdateCheck=UpdateCheck.Never)]
		public string GoogleMapsKey
		{
			get
			{
				return this.googleMapsKey;
			}
			set
			{
				if ((this.googleMapsKey != value))
				{
					this.OnGoogleMapsKeyChanging(value);
					this.SendPropertyChanging();
					this.googleMapsKey = value;
					this.SendPropertyChanged("GoogleMapsKey");
					this.OnGoogleMapsKeyChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="map24Key", DbType="NVarChar(256) NULL", UpdateCheck=UpdateCheck.Never)]
		public string Map24Key
		{
			get
			{
				return this.map24Key;
			}
			set
			{
				if ((this.map24Key != value))
				{
					this.OnMap24KeyChanging(value);
					this.SendPropertyChanging();
					this.map24Key = value;
					this.SendPropertyChanged("Map24Key");
					this.OnMap24KeyChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="virtualEarthKey", DbType="NVarChar(256) NULL", UpdateCheck=UpdateCheck.Never)]
		public string VirtualEarthKey
		{
			get
			{
				return this.virtualEarthKey;
			}
			set
			{
				if ((this.virtualEarthKey != value))
				{
					this.OnVirtualEarthKeyChanging(value);
					this.SendPropertyChanging();
					this.virtualEarthKey = value;
					this.SendPropertyChanged("VirtualEarthKey");
					this.OnVirtualEarthKeyChanged();
				}
			}
		}

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="insertTimeStamp", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime InsertTimeStamp
		{
			get
			{
				return this.insertTimeStamp;
			}
			set
			{
				if ((this.insertTimeStamp != value))
				{
					this.OnInsertTimeStampChanging(value);
					this.SendPropertyChanging();
					this.insertTimeStamp = value;
					this.SendPropertyChanged("InsertTimeStamp");
					this.OnInsertTimeStampChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="updateTimeStamp", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime UpdateTimeStamp
		{
			get
			{
				return this.updateTimeStamp;
			}
			set
			{
				if ((this.updateTimeStamp != value))
				{
					this.OnUpdateTimeStampChanging(value);
					this.SendPropertyChanging();
					this.updateTimeStamp = value;
					this.SendPropertyChanged("UpdateTimeStamp");
					this.OnUpdateTimeStampChanged();
				}
			}
		}
		
		/// <summary>
		/// This column and the ones after it have no action-log hooks; their setters raise only the
		/// change events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="defaultPage", DbType="NVarChar(512) NULL", UpdateCheck=UpdateCheck.Never)]
		public string DefaultPage
		{
			get
			{
				return this.defaultPage;
			}
			set
			{
				if ((this.defaultPage != value))
				{
					this.SendPropertyChanging();
					this.defaultPage = value;
					this.SendPropertyChanged("DefaultPage");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="facebookKey", DbType="NVarChar(256) NULL", UpdateCheck=UpdateCheck.Never)]
		public string FacebookKey
		{
			get
			{
				return this.facebookKey;
			}
			set
			{
				if ((this.facebookKey != value))
				{
					this.SendPropertyChanging();
					this.facebookKey = value;
					this.SendPropertyChanged("FacebookKey");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="routeValues", DbType="NVarChar(256) NULL", UpdateCheck=UpdateCheck.Never)]
		public string RouteValues
		{
			get
			{
				return this.routeValues;
			}
			set
			{
				if ((this.routeValues != value))
				{
					this.SendPropertyChanging();
					this.routeValues = value;
					this.SendPropertyChanged("RouteValues");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="pageCssFiles", DbType="NVarChar(512) NULL", UpdateCheck=UpdateCheck.Never)]
		public string PageCssFiles
		{
			get
			{
				return this.pageCssFiles;
			}
			set
			{
				if ((this.pageCssFiles != value))
				{
					this.SendPropertyChanging();
					this.pageCssFiles = value;
					this.SendPropertyChanged("PageCssFiles");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="popupCssFiles", DbType="NVarChar(512) NULL", UpdateCheck=UpdateCheck.Never)]
		public string PopupCssFiles
		{
			get
			{
				return this.popupCssFiles;
			}
			set
			{
				if ((this.popupCssFiles != value))
				{
					this.SendPropertyChanging();
					this.popupCssFiles = value;
					this.SendPropertyChanged("PopupCssFiles");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="jsFiles", DbType="NVarChar(512) NULL", UpdateCheck=UpdateCheck.Never)]
		public string JsFiles
		{
			get
			{
				return this.jsFiles;
			}
			set
			{
				if ((this.jsFiles != value))
				{
					this.SendPropertyChanging();
					this.jsFiles = value;
					this.SendPropertyChanged("JsFiles");
				}
			}
		}
		
		/// <summary>
		/// Rowversion that the database regenerates on every insert and update; AutoSync.Always
		/// reads it back each time. Because it is marked IsVersion and the other columns use
		/// UpdateCheck.Never, updates compare only this value for concurrency.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="lastUpdated", AutoSync=AutoSync.Always, DbType="rowversion", IsDbGenerated=true, IsVersion=true, UpdateCheck=UpdateCheck.Never)]
		public System.Data.Linq.Binary LastUpdated
		{
			get
			{
				return this.lastUpdated;
			}
			set
			{
				if ((this.lastUpdated != value))
				{
					this.SendPropertyChanging();
					this.lastUpdated = value;
					this.SendPropertyChanged("LastUpdated");
				}
			}
		}

		/// <summary>
		/// Keeps both sides of the relationship in step. The setter detaches the alias from the old
		/// Site's SiteAlias collection and attaches it to the new one. It then copies the new
		/// Site's Id straight into siteId, which skips the SiteId guard and its action log.
		/// Assigning null sets siteId to 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_SiteAlias", Storage="site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
		public Site Site
		{
			get
			{
				return this.site.Entity;
			}
			set
			{
				Site previousValue = this.site.Entity;
				// Also proceeds when nothing is loaded or assigned yet, so a first assignment is
				// recorded even if it equals the current null.
				if (((previousValue != value) 
							|| (this.site.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// Cleared before the old Site's collection is updated, so this alias
						// already reports no Site while that removal runs.
						this.site.Entity = null;
						previousValue.SiteAlias.Remove(this);
					}
					this.site.Entity = value;
					if ((value != null))
					{
						value.SiteAlias.Add(this);
						this.siteId = value.Id;
					}
					else
					{
						this.siteId = default(int);
					}
					this.SendPropertyChanged("Site");
				}
			}
		}

        /// <summary>
        /// Mirrors the Site association for the nullable key. Assigning null clears
        /// propertyWebsiteId to null rather than 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "PropertyWebsite_SiteAlias", Storage = "propertyWebsite", ThisKey = "PropertyWebsiteId", OtherKey = "Id", IsForeignKey = true)]
        public PropertyWebsite PropertyWebsite
        {
            get
            {
                return this.propertyWebsite.Entity;
            }
            set
            {
                PropertyWebsite previousValue = this.propertyWebsite.Entity;
                if (((previousValue != value)
                            || (this.propertyWebsite.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.propertyWebsite.Entity = null;
                        previousValue.SiteAliases.Remove(this);
                    }
                    this.propertyWebsite.Entity = value;
                    if ((value != null))
                    {
                        value.SiteAliases.Add(this);
                        this.propertyWebsiteId = value.Id;
                    }
                    else
                    {
                        this.propertyWebsiteId = default(int?);
                    }
                    this.SendPropertyChanged("PropertyWebsite");
                }
            }
        }


        #region Additional Code
        // This is the default empty PropertyChanging event args used by 
        // the entity class.
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
        #endregion
        #region INotifyPropertyChanging Members

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Must fire before a field changes; LINQ to SQL's change tracker listens to this event to
        /// know the entity is being modified. It always sends the shared args with an empty
        /// property name.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Builds a new event args object on each call, carrying the name of the changed property.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// On a cache miss, the loader lambda lists all SiteAlias rows through Factory, and the
        /// result is stored under the type's full name. The update and delete helpers remove that
        /// key, so after those calls the next read reloads from the database.
        /// </summary>
        public static List<SiteAlias> GetSitesAlias()
        {
            List<SiteAlias> retVal;
            CacheUtil cacheUtil = new CacheUtil();

            retVal =
            cacheUtil.GetFromCache(string.Format("{0}", typeof(SiteAlias).FullName),
              () =>
              {
                  retVal = Factory<DataCMSDataContext>.List<SiteAlias>();
                  return retVal;

              }
              );

            return retVal;
        }

        /// <summary>
        /// Builds lookup pairs from the cached list. The key is the URL, upper-cased, trimmed and
        /// with trailing slashes removed; the value is the pair (alias Id, SiteId). For example,
        /// "example.com/ " becomes "EXAMPLE.COM". Because the result is a list, duplicate keys are
        /// kept.
        /// </summary>
        public static List<KeyValuePair<string, KeyValuePair<int, int>>> SitesAliasCollection()
        {
            List<KeyValuePair<string, KeyValuePair<int, int>>> siteAlias = new List<KeyValuePair<string, KeyValuePair<int, int>>>();

            foreach (var sa in GetSitesAlias())
            {
                siteAlias.Add(new KeyValuePair<string, KeyValuePair<int, int>>(RemoveLastSlash(sa.Url.ToUpper()), new KeyValuePair<int, int>(sa.Id, sa.SiteId)));
            }

            return siteAlias;
        }

        /// <summary>
        /// Trims the string, then removes one trailing slash and calls itself again, so repeated
        /// slashes and the spaces between them all go. For example, "a/ /" trims to "a/ /", loses a
        /// slash to give "a/ ", trims to "a/", and ends as "a". An empty string comes back
        /// unchanged.
        /// </summary>
        private static string RemoveLastSlash(string url)
        {
            url = url.Trim();

            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
                return RemoveLastSlash(url);
            }

            return url;

        }


        /// <summary>
        /// Keys the aliases by upper-cased Url only; unlike SitesAliasCollection, it does not trim
        /// or remove slashes. Hashtable.Add throws ArgumentException on a duplicate key, so two
        /// URLs that differ only in letter case cause this call to throw.
        /// </summary>
        public static Hashtable SitesAliasObjectsCollection()
        {
            Hashtable siteAlias = new Hashtable();

            foreach (var sa in GetSitesAlias())
            {
                siteAlias.Add(sa.Url.ToUpper(), sa);
            }

            return siteAlias;
        }

        public static SiteAlias GetSitesAliasByID(int siteAliasId)
        {
            // This returns a new, unpersisted instance with Id 0 when the id is not found, rather
            // than null.
            return Factory<DataCMSDataContext>.GetEntityOrNewNotForPersistence<SiteAlias, int>(siteAliasId);
        }

        /// <summary>
        /// Returns null when no row matches. The Url comparison runs in SQL, so whether it is
        /// case-sensitive depends on the database collation.
        /// </summary>
        public static SiteAlias GetSiteAliasBySiteIdAndUrl(int siteId, string url)
        {
            Factory _factory = new Factory();
            return _factory.FactoryContext.SiteAlias.Where(sa => sa.SiteId == siteId && sa.Url.Equals(url)).FirstOrDefault();
        }

        /// <summary>
        /// Returns true only when no row has exactly this Url. Saves store trimmed URLs, so pass a
        /// trimmed value to get a meaningful answer.
        /// </summary>
        public static bool IsUrlavailable(string url)
        {
            Factory _factory = new Factory();
            return !_factory.FactoryContext.SiteAlias.Where(sa => sa.Url == url).Any();
        }

        /// <summary>
        /// Runs the query against the database directly, not against the cached list, so it
        /// reflects rows that are not yet in the cache.
        /// </summary>
        public static List<SiteAlias> List(int siteId)
        {
            Factory _factory = new Factory();
            var data = _factory.FactoryContext.SiteAlias.Where(sa => sa.SiteId.Equals(siteId)).AsQueryable();
            return data.ToList();
        }

        /// <summary>
        /// Compares with a nullable column, so aliases whose PropertyWebsiteId is null never match.
        /// </summary>
        public static List<SiteAlias> ListByPropWebsite(int propWebsiteId)
        {
            Factory _factory = new Factory();
            var data = _factory.FactoryContext.SiteAlias.Where(sa => sa.PropertyWebsiteId == propWebsiteId).AsQueryable();
            return data.ToList();
        }

        /// <summary>
        /// Exact match on the stored RouteValues string, also read from the database rather than
        /// the cache.
        /// </summary>
        public static List<SiteAlias> FilterByRoute(string route)
        {
            Factory _factory = new Factory();
            var data = _factory.FactoryContext.SiteAlias.Where(sa => sa.RouteValues == route).AsQueryable();
            return data.ToList();
        }

        /// <summary>
        /// Passes null for propertyWebsiteId, so updating an existing alias through this overload
        /// clears its PropertyWebsite key.
        /// </summary>
        public static int SaveOrUpdateSiteAlias(int siteId, int siteAliasId, string url, DateTime insertTime, DateTime updateTime, string defaultPage, string routeValues, string jsFiles, string pageCssFiles, string popupCssFiles)
        {
            return SaveOrUpdateSiteAlias(siteId, siteAliasId, url, insertTime, updateTime, defaultPage, routeValues, jsFiles, pageCssFiles, popupCssFiles, null);
        }

        /// <summary>
        /// Loads the alias by id or gets a new entity from Factory, then copies every argument onto
        /// it. routeValues and propertyWebsiteId are written to their fields directly, so those two
        /// raise no change events and create no action-log entries.
        /// </summary>
        public static int SaveOrUpdateSiteAlias(int siteId, int siteAliasId, string url, DateTime insertTime, DateTime updateTime, string defaultPage, string routeValues, string jsFiles, string pageCssFiles, string popupCssFiles, int? propertyWebsiteId)
        {
            SiteAlias siteAlias = Factory<DataCMSDataContext>.GetEntityOrNew<SiteAlias, int>(siteAliasId);
            siteAlias.SiteId = siteId;
            // Throws NullReferenceException when url is null. The stored value is trimmed; the
            // other lookups compare against that trimmed form.
            siteAlias.Url = url.Trim();
            siteAlias.InsertTimeStamp = insertTime;
            siteAlias.UpdateTimeStamp = updateTime;
            siteAlias.DefaultPage = defaultPage;
            siteAlias.routeValues = routeValues;
            siteAlias.JsFiles = jsFiles;
            siteAlias.PageCssFiles = pageCssFiles;
            siteAlias.PopupCssFiles = popupCssFiles;
            siteAlias.propertyWebsiteId = propertyWebsiteId;

            // Submits first so that a new row has its identity Id before Save() uses it for the
            // log entries.
            Factory<DataCMSDataContext>.SubmitChanges();

            CacheUtil cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
            // Attaches the action-log entries gathered by the setters above to the current
            // transaction, tagged with the now-known Id.
            siteAlias.Save();
            // For a new alias, this is the identity value the database assigned during the submit.
            return siteAlias.Id;
        }

        public static void UpdateSiteAliasUrl(int siteAliasId, string url)
        {
            // Uses the same load-or-new step as SaveOrUpdateSiteAlias; unlike it, this method
            // removes the cache key after Save() rather than before.
            SiteAlias siteAlias = Factory<DataCMSDataContext>.GetEntityOrNew<SiteAlias, int>(siteAliasId);
            siteAlias.Url = url.Trim();

            Factory<DataCMSDataContext>.SubmitChanges();

            siteAlias.Save();
            CacheUtil cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
        }

        /// <summary>
        /// FacebookKey has no action-log hooks, and this path does not call Save(), so no log
        /// entries are added. The static Save queues the entity for insert when its Id is 0 and
        /// then submits.
        /// </summary>
        public static void  SaveFacebookKey(int siteAliasId, string fbKey)
        {
            SiteAlias siteAlias = Factory<DataCMSDataContext>.GetEntityOrNew<SiteAlias, int>(siteAliasId);
            siteAlias.FacebookKey = fbKey;
            CacheUtil cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
            Save(siteAlias);
        }

        /// <summary>
        /// Submits pending changes and clears the cached list; it writes no action-log entries.
        /// </summary>
        public void SaveOrUpdate()
        {
            Factory<DataCMSDataContext>.SubmitChanges();
            new CacheUtil().RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
        }

        /// <summary>
        /// Call only after SubmitChanges, so that Id holds the database value that SetObjectId
        /// attaches to the pending log entries.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }

        public static void DeleteSiteAlias(int siteAliasId)
        {
            SiteAlias siteAlias = GetSitesAliasByID(siteAliasId);

            // GetSitesAliasByID returns an unsaved instance with Id 0 for an unknown id, so 0 here
            // means there is nothing to delete. The cache is cleared either way.
            if (siteAlias.Id != 0)
            {
                Factory<DataCMSDataContext>.Remove(siteAlias);
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            CacheUtil cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
        }

        public static void DeleteBySiteIdAndUrl(int siteId, string url)
        {
            SiteAlias siteAlias = GetSiteAliasBySiteIdAndUrl(siteId, url);
            // FirstOrDefault yields null when no alias matches, so nothing is removed in that
            // case.
            if (siteAlias != null)
            {
                Factory<DataCMSDataContext>.Remove(siteAlias);
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            var cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
        }

        public static void Save(SiteAlias siteAlias)
        {
            Factory factory = new Factory();

            // An Id of 0 marks an alias not yet in the database, so it is queued for insert; an
            // existing alias is only submitted. This method does not clear the cached list.
            if (siteAlias.Id == 0)
                factory.FactoryContext.SiteAlias.InsertOnSubmit(siteAlias);

            Factory<DataCMSDataContext>.SubmitChanges();
        }

        /// <summary>
        /// Returns the alias with the latest InsertTimeStamp for the property website, or null if
        /// it has none. Rows with equal timestamps come back in no defined order.
        /// </summary>
        public static SiteAlias GetLastAliasByPropertyWebsite(int propertyWebsiteId)
        {
            Factory _factory = new Factory();

            return _factory.FactoryContext.SiteAlias.Where(s => s.PropertyWebsiteId == propertyWebsiteId)
                            .OrderByDescending(s => s.InsertTimeStamp).FirstOrDefault();
        }
    }
}
