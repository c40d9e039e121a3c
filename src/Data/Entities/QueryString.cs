using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Web;
using System.Configuration;
using ralmeVio.Data;
using ralmeVio.DataCore;
using ralmeVio.Resources;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.Files;
using ralmeVio.Log.DAO;

namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// Holds the URL query string name-value pairs associated to sites.
	/// </summary>
	[Table(Name = "dbo.QueryString")]
	public class QueryString : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{

		#region Table implementation

		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int id;

		private string queryString;

		private int siteId;

		private EntityRef<Site> site;

		#region Extensibility Method Definitions

		private void OnIdChanging(int value)
		{
			AddActionLog("Id", Id, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnIdChanged()
		{
			CommitActionLog("Id");
		}

		private void OnValueChanging(string value)
		{
			AddActionLog("Value", Value, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnValueChanged()
		{
			CommitActionLog("Value");
		}

		private void OnSiteIdChanging(int value)
		{
			AddActionLog("SiteId", SiteId, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnSiteIdChanged()
		{
			CommitActionLog("SiteId");
		}

		#endregion

		public QueryString()
		{
			site = default(EntityRef<Site>);
		}

		/// <summary>
		/// Primary key.
		/// </summary>
		[Column(Name = "QueryStringId", Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int Id
		{
			get
			{
				return id;
			}
			set
			{
				if ((id != value))
				{
					OnIdChanging(value);
					SendPropertyChanging();
					id = value;
					SendPropertyChanged("Id");
					OnIdChanged();
				}
			}
		}
		
		/// <summary>
		/// The URL query string name-value pair:
		/// (qsPageName=qsValue)
		/// </summary>
		[Column(Name = "QueryString", Storage = "queryString", DbType = "NVarChar(1024)", CanBeNull = false)]
		public string Value
		{
			get
			{
				return this.queryString;
			}
			set
			{
				if ((this.queryString != value))
				{
					this.OnValueChanging(value);
					this.SendPropertyChanging();
					this.queryString = value;
					this.SendPropertyChanged("Value");
					this.OnValueChanged();
				}
			}
		}
		
		/// <summary>
		/// Site id for which the query string is defined.
		/// </summary>
		[Column(Storage = "siteId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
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
					// Once Site is loaded or assigned, the key must be changed through Site so the
					// two never disagree.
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
		/// Returns the Site for this query string.
		/// </summary>
		[Association(Name = "Site_QueryString", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
		public Site Site
		{
			get
			{
				return site.Entity;
			}
			set
			{
				Site previousValue = this.site.Entity;
				// Assignment also runs when nothing is loaded yet, so setting null on a fresh
				// object still marks the reference as assigned.
				if (((previousValue != value) 
							|| (this.site.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.site.Entity = null;
						// The old site's list is updated before the new one so that both sides of
						// the association stay consistent.
						previousValue.QueryStrings.Remove(this);
					}
					this.site.Entity = value;
					if ((value != null))
					{
						value.QueryStrings.Add(this);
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

		#endregion

		#region INotifyPropertyChanging Members

		public event PropertyChangingEventHandler PropertyChanging;

		#endregion
		
		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		/// <summary>
		/// Send the PropertyChanging event type.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Send the PropertyChanged event type.
		/// </summary>
		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Return all query strings.
		/// </summary>
		public static IQueryable<QueryString> AllQueryStrings()
		{
			Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();

			Table<QueryString> t = factory.FactoryContext.QueryStrings;

			return t;
		}

		/// <summary>
		/// Returns the QueryString for a specific site via its associated (key, value) pair or it
		/// inserts it if not present.
		/// </summary>
		public static QueryString GetQueryStringOrAddNewBySiteIdAndValue(int siteId, string value)
		{
			// The match ignores case under the invariant culture, so "Page=1" and "page=1" count
			// as the same pair and only the first one stored for the site is returned.
			var qs = SiteQueryStrings(siteId).Where(x => x.Value.Equals(value, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

			//Insert new query string/value pair if it does not exist.
			if (qs == null) return SaveBySiteIdAndKey(siteId, value);

			return qs;
		}

		/// <summary>
		/// Returns the QueryString for a specific site via qsId
		/// </summary>
		public static QueryString GetQueryStringBySiteIdAndId(int siteId, int qsId)
		{
			var qs = SiteQueryStrings(siteId).Where(x => x.Id == qsId).FirstOrDefault();

			return qs;
		}

		/// <summary>
		/// Returns the QueryStrings defined for the site provided.
		/// </summary>
		public static List<QueryString> SiteQueryStrings(int siteId)
		{
			List<QueryString> retVal = new List<QueryString>();

			// The cache entry is tied to the cache-reset file, so touching that file on any server
			// clears this list everywhere that shares the file.
			CacheUtil cacheUtil = new CacheUtil(StorageFile);

			// For example, site 7 gives "ralmeVio.CMS.Data.Entities.QueryString_SiteId7";
			// RemoveFromCache builds the same key, so the two formats must stay identical.
			var cachedItemKey = string.Format("{0}_SiteId{1}", typeof(QueryString).FullName, siteId);
			retVal = cacheUtil.GetFromCache<List<QueryString>>(cachedItemKey, () =>
			{
				// ToList runs the query inside the loader, so the cache holds a materialized list
				// rather than a query that would hit the database on every read.
				retVal = AllQueryStrings().Where(x => x.SiteId == siteId).ToList();

				return retVal;
			});

			return retVal;
		}

		/// <summary>
		/// Saves a QueryString object by its site id, and a (key, value) pair.
		/// </summary>
		public static QueryString SaveBySiteIdAndKey(int siteId, string value)
		{
			// The cache is cleared before the insert, and Save clears it again once the row is in.
			RemoveFromCache(siteId);

			QueryString qStr = new QueryString();
			qStr.SiteId = siteId;
			qStr.Value = value;
			qStr.Save();

			return qStr;
		}

		/// <summary>
		/// Save this object to the actual repository.
		/// </summary>
		public void Save()
		{
			Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();

			// An Id of zero means the row has never been inserted, because the identity column
			// only fills Id on insert; a loaded row is only submitted, not inserted again.
			if (Id == 0)
			{
				//Insert the new query string; it is submitted below.
				factory.FactoryContext.QueryStrings.InsertOnSubmit(this);
			}
			Factory<DataCMSDataContext>.SubmitChanges();
			RemoveFromCache(SiteId);
		}

		#region Helper Methods

		/// <summary>
		/// Touches the "cache-reset" file and removes the cached query strings of the site,
		/// so that subsequent reads are taken from the database.
		/// </summary>
		private static void RemoveFromCache(int siteId)
		{
			//Tell the instances of web logic to wipe their local cache and take what's in the file.
			QueryString.RefreshStorageFile();

			CacheUtil cacheUtil = new CacheUtil();

			var cachedItemKey = string.Format("{0}_SiteId{1}", typeof(QueryString).FullName, siteId);

			cacheUtil.RemoveFromCache(cachedItemKey);

		}

		/// <summary>
		///This method updates the "reset" cache file by its name in the web.config.
		///The idea is that by updating this file, we will be alerting all web instances to reset their caches.
		///This is implemented because we don't have a caching service, or benefit from a cache dependency
		///between web instances.
		/// </summary>
		public static void RefreshStorageFile()
		{
			// A failure to write the file is logged and swallowed, so the save still goes ahead
			// and other servers keep their cached lists until the file is next touched.
			try
			{
				using (System.IO.StreamWriter sw = new System.IO.StreamWriter(QueryString.StorageFile))
				{
					// Only the write time matters; the file is truncated and left holding a single
					// line break.
					sw.WriteLine();
					sw.Close();
				}
			}
			catch (Exception ex)
			{
				ObjectDumper.Error(ex);
			}
		}

		/// <summary>
		/// The "cache-reset" file name.
		/// </summary>
		private static string StorageFile
		{
			get
			{
				// Outside a web request there is no Server.MapPath, so the path comes from a
				// machine-specific setting, then from the plain "_Local" setting; it can be null
				// if neither exists.
				if (System.Web.HttpContext.Current != null)
					return HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["CountListingsDependencyFile"]);
				else
				{
					string key = "CountListingsDependencyFile";
					string fileName = ConfigurationManager.AppSettings[key + "_Local_" + Environment.MachineName];

					//Machine-specific key was not found, default to the "non-machine-specific" key.
					if (string.IsNullOrEmpty(fileName))
						fileName = ConfigurationManager.AppSettings[key + "_Local"];

					return fileName;
				}
			}
		}
		#endregion
	}
}
