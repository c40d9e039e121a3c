/*
 * Maps rows of dbo.AdminSettings, key and value pairs that belong either to the whole application
 * (no site and no section), to one site, or to one section. ApplicationSettings, SiteSettings and
 * SectionSettings each read through CacheUtil under their own key and return dbValues.Copy() of
 * the cached list. SiteSettings folds the application settings into each site's list. Save and
 * Delete write through Factory<DataCMSDataContext> and then clear the key for the row's scope,
 * rebuilding the same key formats the readers use. Setters raise PropertyChanging and
 * PropertyChanged around each real change so a tracking DataContext records it.
 */
namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System.Collections;
    using ralmeVio.DataCore;
    using ralmeVio.CMS;
    using ralmeVio.CMS.Data.DataContext;

    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.AdminSettings")]
	public class AdminSetting : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<Guid>
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging call, so
		/// those listeners are not told which property changes.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private System.Guid _Id;
		
		private System.Nullable<int> _SiteId;
		
		private System.Nullable<int> _SectionId;
		
		private string _Key;
		
		private string _Value;
		
		private bool _LoadFromSettings;
		
		private EntityRef<AdminSection> _AdminSection;
		
		private EntityRef<Site> _Site;

		public AdminSetting()
		{
			this._AdminSection = default(EntityRef<AdminSection>);
			this._Site = default(EntityRef<Site>);
		}
		
		/// <summary>
		/// The database column is SettingsId; it is not generated by the database, so a new object
		/// keeps Guid.Empty until Save assigns a fresh Guid.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsId", Storage="_Id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				if ((this._Id != value))
				{
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="Int")]
		public System.Nullable<int> SiteId
		{
			get
			{
				return this._SiteId;
			}
			set
			{
				if ((this._SiteId != value))
				{
					// After the site reference is loaded or assigned, the key can only change
					// through the Site property; assigning here throws.
					if (this._Site.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SectionId", DbType="Int")]
		public System.Nullable<int> SectionId
		{
			get
			{
				return this._SectionId;
			}
			set
			{
				if ((this._SectionId != value))
				{
					if (this._AdminSection.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._SectionId = value;
					this.SendPropertyChanged("SectionId");
				}
			}
		}
		
		/// <summary>
		/// Key maps to column SettingsKey and Value to SettingsValue; Key can't be null, while
		/// Value may be.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsKey", Storage="_Key", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
		public string Key
		{
			get
			{
				return this._Key;
			}
			set
			{
				if ((this._Key != value))
				{
					this.SendPropertyChanging();
					this._Key = value;
					this.SendPropertyChanged("Key");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SettingsValue", Storage="_Value", DbType="NVarChar(1024)")]
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				if ((this._Value != value))
				{
					this.SendPropertyChanging();
					this._Value = value;
					this.SendPropertyChanged("Value");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LoadFromSettings", DbType="Bit NOT NULL")]
		public bool LoadFromSettings
		{
			get
			{
				return this._LoadFromSettings;
			}
			set
			{
				if ((this._LoadFromSettings != value))
				{
					this.SendPropertyChanging();
					this._LoadFromSettings = value;
					this.SendPropertyChanged("LoadFromSettings");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="AdminSection_AdminSetting", Storage="_AdminSection", ThisKey="SectionId", OtherKey="Id", IsForeignKey=true)]
		public AdminSection AdminSection
		{
			get
			{
				return this._AdminSection.Entity;
			}
			set
			{
				AdminSection previousValue = this._AdminSection.Entity;
				// The second condition lets the first assignment run even when the value equals
				// the still unassigned null entity.
				if (((previousValue != value) 
							|| (this._AdminSection.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._AdminSection.Entity = null;
						previousValue.AdminSettings.Remove(this);
					}
					this._AdminSection.Entity = value;
					if ((value != null))
					{
						value.AdminSettings.Add(this);
						// Written straight into the field, bypassing the SectionId setter that
						// would throw once the reference is assigned.
						this._SectionId = value.Id;
					}
					else
					{
						// Clearing the section stores null, so the setting no longer belongs to
						// any section.
						this._SectionId = default(Nullable<int>);
					}
					this.SendPropertyChanged("AdminSection");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_AdminSetting", Storage="_Site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
		public Site Site
		{
			get
			{
				return this._Site.Entity;
			}
			set
			{
				Site previousValue = this._Site.Entity;
				if (((previousValue != value) 
							|| (this._Site.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Site.Entity = null;
						previousValue.AdminSettings.Remove(this);
					}
					this._Site.Entity = value;
					if ((value != null))
					{
						value.AdminSettings.Add(this);
						// As with the section, the field is set directly and becomes null when the
						// site is cleared.
						this._SiteId = value.Id;
					}
					else
					{
						this._SiteId = default(Nullable<int>);
					}
					this.SendPropertyChanged("Site");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			System.ComponentModel.PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public AdminSetting Clone()
		{
			// MemberwiseClone makes a shallow copy: strings, the EntityRef fields and the event
			// delegate fields are copied as they are, so handlers subscribed to the original also
			// receive the clone's change events.
			return (AdminSetting)(this.MemberwiseClone());
		}

		public static List<AdminSetting> ApplicationSettings()
		{
			var retVal = new List<AdminSetting>();

			var cacheUtil = new CacheUtil();
			// The key "ApplicationSettings_ralmeVio.CMS.Data.Entities.AdminSetting" does not begin
			// with the type name, so the prefix removal of site keys in Save and Delete leaves it
			// in place.
			var cacheKey = string.Format("ApplicationSettings_{0}", typeof(AdminSetting).FullName);
			var f = new Factory();

			var dbValues = cacheUtil.GetFromCache(cacheKey,
				() =>
				{
					// Application settings are the rows with neither a site nor a section.
					return f.FactoryContext.AdminSettings.Where(s => s.SectionId == null && s.SiteId == null).ToList();
				});

			retVal = dbValues.Copy();

			return retVal;
		}

		/// <summary>
		/// Cached per site under a key such as "ralmeVio.CMS.Data.Entities.AdminSetting_SiteId5" for
		/// site 5.
		/// </summary>
		public static List<AdminSetting> SiteSettings(int siteId)
		{
			var retVal = new List<AdminSetting>();

			var cacheUtil = new CacheUtil();
			var cacheKey = string.Format("{0}_SiteId{1}", typeof(AdminSetting).FullName, siteId);
			var f = new Factory();

			var dbValues = cacheUtil.GetFromCache(cacheKey,
				() =>
				{
					// Only this site's rows are read; a row that also has a SectionId matches too.
					var dbAdminSettingsValues = f.FactoryContext.AdminSettings.Where(s => s.SiteId == siteId).ToList();

					foreach (var appSetting in ApplicationSettings())
					{
						// An application setting is added only when the site has no row with that
						// Key, so site values win: site row Theme plus application rows Theme and
						// Culture yield the site's Theme and the application's Culture. Keys
						// compare by ordinal, case-sensitive Equals, and two site rows sharing a
						// key make SingleOrDefault throw.
						if (dbAdminSettingsValues.Where(s => s.Key.Equals(appSetting.Key)).SingleOrDefault() == null)
							dbAdminSettingsValues.Add(appSetting);
					}
					return dbAdminSettingsValues;
				});

			retVal = dbValues.Copy();

			return retVal;
		}

		public static List<AdminSetting> SectionSettings(int sectionId)
		{
			var retVal = new List<AdminSetting>();

			var cacheUtil = new CacheUtil();
			// For section 3 the key is "ralmeVio.CMS.Data.Entities.AdminSetting_SectionId3", with
			// no colon, unlike AdminSectionEvent's keys.
			var cacheKey = string.Format("{0}_SectionId{1}", typeof(AdminSetting).FullName, sectionId);
			var f = new Factory();

			var dbValues = cacheUtil.GetFromCache(cacheKey,
				()=>
				{
					// Every row of the section is returned, whatever its SiteId.
					return f.FactoryContext.AdminSettings.Where(s => s.SectionId == sectionId).ToList();
				});

			retVal = dbValues.Copy();
			return retVal;
		}

		public static AdminSetting GetNoCache(Guid adminSettingId)
		{
			return Factory<DataCMSDataContext>.GetEntity<AdminSetting, Guid>(adminSettingId);
		}

		public static IEnumerable ListByAdminSection(int adminSectionId)
		{
			var f = new Factory();
			// Reads from the database on each call; the result bypasses the cache used by
			// SectionSettings.
			return f.FactoryContext.AdminSettings.Where(s => s.SectionId == adminSectionId).ToList();
		}

		public void Save()
		{
			// A Guid.Empty Id marks a new setting: it gets a new Guid and is queued for insert
			// before SubmitChanges.
			if (this.Id == Guid.Empty)
			{
				this.Id = Guid.NewGuid();
				Factory<DataCMSDataContext>.Insert(this);
			}

			Factory<DataCMSDataContext>.SubmitChanges();
			var cacheUtil = new CacheUtil();
			var cacheKey = string.Empty;

			// A setting with both SiteId and SectionId set matches no branch, so the empty key is
			// passed to RemoveFromCache. An application setting is also merged into every site's list.
			if (SiteId == null && SectionId == null)
			{
				cacheKey = string.Format("ApplicationSettings_{0}", typeof(AdminSetting).FullName);
				// One prefix removal drops every site list, such as both the _SiteId5 and
				// _SiteId12 keys; keys containing _SectionId do not start with this prefix and
				// stay cached.
				cacheUtil.RemoveFromCacheStartingWith(string.Format("{0}_SiteId", typeof(AdminSetting).FullName));
			}
			else if (SiteId != null && SectionId == null)
				cacheKey = string.Format("{0}_SiteId{1}", typeof(AdminSetting).FullName, SiteId);
			else if (SiteId == null && SectionId != null)
				cacheKey = string.Format("{0}_SectionId{1}", typeof(AdminSetting).FullName, SectionId);

			// Only the key for the setting's current SiteId and SectionId is cleared.
			cacheUtil.RemoveFromCache(cacheKey);
		}

		/// <summary>
		/// Does nothing when no row has this Id; otherwise the cache key is built from the row (the
		/// submit may clear its SectionId), then the row is removed and submitted before its cache
		/// entry is cleared.
		/// </summary>
		public static void Delete(Guid adminSettingId)
		{
			var baseObject = Factory<DataCMSDataContext>.GetEntity<AdminSetting, Guid>(adminSettingId);

			if (baseObject == null)
				return;

			var cacheUtil = new CacheUtil();
			var cacheKey = string.Empty;

			if (baseObject.SiteId == null && baseObject.SectionId == null)
			{
				cacheKey = string.Format("ApplicationSettings_{0}", typeof(AdminSetting).FullName);
				// Mirrors Save: deleting an application setting also drops every cached site list.
				cacheUtil.RemoveFromCacheStartingWith(string.Format("{0}_SiteId", typeof(AdminSetting).FullName));
			}
			else if (baseObject.SiteId != null && baseObject.SectionId == null)
				cacheKey = string.Format("{0}_SiteId{1}", typeof(AdminSetting).FullName, baseObject.SiteId);
			else if (baseObject.SiteId == null && baseObject.SectionId != null)
				cacheKey = string.Format("{0}_SectionId{1}", typeof(AdminSetting).FullName, baseObject.SectionId);

			Factory<DataCMSDataContext>.Remove(baseObject);
			Factory<DataCMSDataContext>.SubmitChanges();
			cacheUtil.RemoveFromCache(cacheKey);
		}

		public static void DeleteByAdminSectionId(int adminSectionId)
		{
			// Every row found here has a SectionId, so only those without a SiteId clear a section
			// key inside Delete; each one is submitted separately.
			foreach (AdminSetting adminSettingToDelete in ListByAdminSection(adminSectionId))
			{
				Delete(adminSettingToDelete.Id);
			}
		}
	}
}
