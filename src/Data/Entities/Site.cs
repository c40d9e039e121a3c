/*
 * Maps one row of the dbo.Site table through LINQ to SQL attributes: columns become properties,
 * and related rows become EntitySet or EntityRef associations that keep both sides linked. Each
 * column setter compares the old and new value and raises PropertyChanging and PropertyChanged so
 * the data context can track the edit. For the audited columns, the setter also calls AddActionLog
 * before the field changes and CommitActionLog after it. The static helpers read sites through
 * Factory, and GetSiteById also goes through CacheUtil under the key "{type full name}_{id}". The
 * write helpers follow a fixed order: submit the changes, call Save so the collected logs join the
 * current transaction, then evict that cache key. DeleteSite removes dependent rows in stages,
 * submitting after each, so that rows still referenced by others are removed last.
 */
namespace ralmeVio.CMS.Data.Entities
{
	using ralmeVio.DataCore;
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Collections;
	using ralmeVio.CMS.Properties;
    using ralmeVio.Log.DAO;
    using ralmeVio.Log;
    using System.Web;

	/// <summary>
	/// Id satisfies IIdentifier&lt;int&gt;. ActionLogBase supplies the AddActionLog,
	/// CommitActionLog, SetObjectId and AddLogsToCurrentTransaction members that the setters and
	/// Save call.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Site")]
	public class Site : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged,IIdentifier<int>
	{

		/// <summary>
		/// One shared instance with an empty property name is passed by every SendPropertyChanging
		/// call. The changing notice therefore never says which property is about to change, and no
		/// new args object is allocated per edit.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		/// <summary>
		/// Database identity value. It stays 0 on a new Site until SubmitChanges inserts the row;
		/// AutoSync.OnInsert then writes the generated value back.
		/// </summary>
		private int id;

		/// <summary>
		/// Raw foreign key behind the template EntityRef. The Template setter writes this field
		/// directly, so it follows whichever template entity is assigned.
		/// </summary>
		private int templateId;

		/// <summary>
		/// Nullable key behind the defaultPage EntityRef; null means the site has no default page.
		/// DeleteSite treats null as 0.
		/// </summary>
		private System.Nullable<int> defaultPageId;

		private string name;

		private string homeUrl;

		private string webMasterEmail;

		private string description;

		private bool enableAdvertising;

		private System.DateTime insertTimeStamp;

		private System.DateTime updateTimeStamp;

		private System.Nullable<int> logoId;

		private bool isEnabled;

		private bool hideFromLinksPage;

		/// <summary>
		/// Nullable because the bit column allows null. UpdateMobileSettings always stores a
		/// concrete true or false here.
		/// </summary>
		private System.Nullable<bool> mobileSiteEnabled;

		private string mobileSiteTheme;

		private string mobileSiteURL;

		private string facebookUrl;

		private string twitterUrl;

		private string youTubeUrl;

		private string blogUrl;

		private bool isSuspended;

		/// <summary>
		/// Created in the constructor with attach and detach callbacks. Adding a Page to this set
		/// sets that page's Site to this object, and removing it clears that page's Site.
		/// </summary>
		private EntitySet<Page> pages;

		private EntitySet<QueryString> queryStrings;

		private EntitySet<SiteAlias> siteAlias;

		private EntitySet<Setting> setting;

		private EntitySet<ApplicationListTemplate> siteListingTemplates;

		private EntitySet<UserSite> _UserSites;

		private EntitySet<Event> _Event;

		private EntitySet<EventCategory> _EventCategory;

		private EntitySet<SiteException> _SiteExceptions;

		/// <summary>
		/// Holds the single related account row on the non-key side of a one-to-one association.
		/// The key lives on the account, in its SiteId.
		/// </summary>
		private EntityRef<GoogleBaseAccount> _GoogleBaseAccount;

		private EntitySet<AdminPage> adminPages;

		private EntitySet<AdminSetting> _AdminSettings;

		private EntitySet<DesignView> _DesignViews;

		private EntitySet<RedirectRule> _RedirectRules;

		/// <summary>
		/// Starts as the default EntityRef, with nothing loaded or assigned. While it stays that
		/// way, TemplateId may be changed directly.
		/// </summary>
		private EntityRef<Template> template;

		private EntityRef<Page> defaultPage;

		#region Extensibility Method Declarations
		/// <summary>
		/// First half of the audit pair used by each logged column. It runs before the field is
		/// written, so this.Id still holds the old value, and AddActionLog records the old value,
		/// the new value and an Update action under the column name.
		/// </summary>
		private void OnIdChanging(int value)
		{
            this.AddActionLog("Id", this.Id, value, ActionType.Update);
        }

		/// <summary>
		/// Second half of the pair. It runs after the field and the PropertyChanged event are
		/// updated, and CommitActionLog finalises the entry opened under the same name.
		/// </summary>
		private void OnIdChanged()
		{
            this.CommitActionLog("Id");
		}

		/// <summary>
		/// Logs the raw key change only when TemplateId is set directly. Assigning through the
		/// Template property writes the field without passing through here.
		/// </summary>
		private void OnTemplateIdChanging(int value)
		{
            this.AddActionLog("TemplateId", this.TemplateId, value, ActionType.Update);
        }

        /// <summary>
        /// Commits the TemplateId entry opened by the changing hook.
        /// </summary>
        private void OnTemplateIdChanged()
		{
            this.CommitActionLog("TemplateId");
		}

        /// <summary>
        /// Both old and new values are int?, so a change from a page id to null is logged with a
        /// null new value.
        /// </summary>
        private void OnDefaultPageIdChanging(int? value)
        {
            this.AddActionLog("DefaultPageId", this.DefaultPageId, value, ActionType.Update);
        }
        private void OnDefaultPageIdChanged()
		{
            this.CommitActionLog("DefaultPageId");
		}

		/// <summary>
		/// A Name change is logged before the field is replaced, so the old name is still readable
		/// here.
		/// </summary>
		private void OnNameChanging(string value)
		{
            this.AddActionLog("Name", this.Name, value, ActionType.Update);
        }

		private void OnNameChanged()
		{
            this.CommitActionLog("Name");
		}

		/// <summary>
		/// HomeUrl edits from SaveOrUpdateSite pass through here on each call that changes the URL.
		/// </summary>
		private void OnHomeUrlChanging(string value)
		{
            this.AddActionLog("HomeUrl", this.HomeUrl, value, ActionType.Update);
        }

		private void OnHomeUrlChanged()
		{
            this.CommitActionLog("HomeUrl");
		}

		private void OnWebMasterEmailChanging(string value)
		{
            this.AddActionLog("WebMasterEmail", this.WebMasterEmail, value, ActionType.Update);
        }

		private void OnWebMasterEmailChanged()
		{
            this.CommitActionLog("WebMasterEmail");
        }

		/// <summary>
		/// Description edits from SaveOrUpdateSite and UpdateDescription are both logged here.
		/// </summary>
		private void OnDescriptionChanging(string value)
		{
            this.AddActionLog("Description", this.Description, value, ActionType.Update);
        }

		private void OnDescriptionChanged()
		{
            this.CommitActionLog("Description");
		}

		/// <summary>
		/// InsertTimeStamp is logged too, even though SaveOrUpdateSite sets it only for a site
		/// whose Id is still 0.
		/// </summary>
		private void OnInsertTimeStampChanging(System.DateTime value)
		{
            this.AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ActionType.Update);
        }

		private void OnInsertTimeStampChanged()
		{
            this.CommitActionLog("InsertTimeStamp");
		}

		/// <summary>
		/// SaveOrUpdateSite sets UpdateTimeStamp on every call, so each save whose time differs
		/// from the stored one adds an entry.
		/// </summary>
		private void OnUpdateTimeStampChanging(System.DateTime value)
		{
            this.AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ActionType.Update);
        }

		private void OnUpdateTimeStampChanged()
		{
            this.CommitActionLog("UpdateTimeStamp");
		}

		/// <summary>
		/// EnableDisableWebsite flips IsEnabled, so each toggle produces one entry here.
		/// </summary>
		private void OnIsEnabledChanging(bool value)
		{
            this.AddActionLog("IsEnabled", this.IsEnabled, value, ActionType.Update);
        }

		private void OnIsEnabledChanged()
		{
            this.CommitActionLog("IsEnabled");
		}

		/// <summary>
		/// UpdateSuspendedStatus reaches this hook when the status actually changes.
		/// </summary>
		private void OnIsSuspendedChanging(bool value)
		{
            this.AddActionLog("IsSuspended", this.IsSuspended, value, ActionType.Update);
        }

		private void OnIsSuspendedChanged()
		{
            this.CommitActionLog("IsSuspended");
		}
		#endregion


		/// <summary>
		/// Wires every collection to its attach and detach callbacks so membership and the child's
		/// Site reference stay in step. All three EntityRefs start unloaded.
		/// </summary>
		public Site()
		{
			this.pages = new EntitySet<Page>(new Action<Page>(this.attachpages), new Action<Page>(this.detachpages));
			this.queryStrings = new EntitySet<QueryString>(new Action<QueryString>(this.attachqueryStrings), new Action<QueryString>(this.detachqueryStrings));
			this.siteAlias = new EntitySet<SiteAlias>(new Action<SiteAlias>(this.attachsiteAlias), new Action<SiteAlias>(this.detachsiteAlias));
			this.setting = new EntitySet<Setting>(new Action<Setting>(this.attachsetting), new Action<Setting>(this.detachsetting));
			this.siteListingTemplates = new EntitySet<ApplicationListTemplate>(new Action<ApplicationListTemplate>(this.attachsiteListingTemplates), new Action<ApplicationListTemplate>(this.detachsiteListingTemplates));
			this._UserSites = new EntitySet<UserSite>(new Action<UserSite>(this.attach_UserSites), new Action<UserSite>(this.detach_UserSites));
			this._Event = new EntitySet<Event>(new Action<Event>(this.attach_Event), new Action<Event>(this.detach_Event));
			this._EventCategory = new EntitySet<EventCategory>(new Action<EventCategory>(this.attach_EventCategory), new Action<EventCategory>(this.detach_EventCategory));
			this._SiteExceptions = new EntitySet<SiteException>(new Action<SiteException>(this.attach_SiteExceptions), new Action<SiteException>(this.detach_SiteExceptions));
			this._GoogleBaseAccount = default(EntityRef<GoogleBaseAccount>);
			this.adminPages = new EntitySet<AdminPage>(new Action<AdminPage>(this.attachadminPages), new Action<AdminPage>(this.detachadminPages));
			this._AdminSettings = new EntitySet<AdminSetting>(new Action<AdminSetting>(this.attach_AdminSettings), new Action<AdminSetting>(this.detach_AdminSettings));
			this._DesignViews = new EntitySet<DesignView>(new Action<DesignView>(this.attach_DesignViews), new Action<DesignView>(this.detach_DesignViews));
			this._RedirectRules = new EntitySet<RedirectRule>(new Action<RedirectRule>(this.attach_RedirectRules), new Action<RedirectRule>(this.detach_RedirectRules));
			this.template = default(EntityRef<Template>);
			this.defaultPage = default(EntityRef<Page>);

        }

		/// <summary>
		/// Maps the property to the SiteId column. Because IsDbGenerated is set, inserts never send
		/// this value; the database assigns it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, Name = "SiteId")]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// The equality guard means that assigning the current value raises no events and
				// writes no log entry. For example, setting Id to 5 when it is already 5 does
				// nothing.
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
		
		/// <summary>
		/// TemplateId is a NOT NULL int column. When the Template property is set to null, this
		/// field falls back to 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="templateId", DbType="Int NOT NULL")]
		public int TemplateId
		{
			get
			{
				return this.templateId;
			}
			set
			{
				if ((this.templateId != value))
				{
					// Once the template reference has been loaded or assigned, changing the raw
					// key throws ForeignKeyReferenceAlreadyHasValueException. From that point,
					// change the template through the Template property.
					if (this.template.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnTemplateIdChanging(value);
					this.SendPropertyChanging();
					this.templateId = value;
					this.SendPropertyChanged("TemplateId");
					this.OnTemplateIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="defaultPageId", DbType="Int")]
		public int? DefaultPageId
		{
			get
			{
				return this.defaultPageId;
			}
			set
			{
				if ((this.defaultPageId != value))
				{
					// Same rule as TemplateId. After defaultPage has been loaded or assigned, a
					// new DefaultPageId value throws, so the two paths must not be mixed on one
					// instance.
					if (this.defaultPage.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnDefaultPageIdChanging(value);
					this.SendPropertyChanging();
					this.defaultPageId = value;
					this.SendPropertyChanged("DefaultPageId");
					this.OnDefaultPageIdChanged();
				}
			}
		}
		
		/// <summary>
		/// A nullable NVarChar(50) column. GetSites and GetQueryableSites sort by it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="name", DbType="NVarChar(50)")]
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if ((this.name != value))
				{
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this.name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false marks this column as required in the mapping, matching the NOT NULL
		/// column type.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="homeUrl", DbType="NVarChar(250) NOT NULL", CanBeNull=false)]
		public string HomeUrl
		{
			get
			{
				return this.homeUrl;
			}
			set
			{
				if ((this.homeUrl != value))
				{
					this.OnHomeUrlChanging(value);
					this.SendPropertyChanging();
					this.homeUrl = value;
					this.SendPropertyChanged("HomeUrl");
					this.OnHomeUrlChanged();
				}
			}
		}
		
		/// <summary>
		/// Also mapped as required. SaveOrUpdateSite fills it from its email parameter.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="webMasterEmail", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string WebMasterEmail
		{
			get
			{
				return this.webMasterEmail;
			}
			set
			{
				if ((this.webMasterEmail != value))
				{
					this.OnWebMasterEmailChanging(value);
					this.SendPropertyChanging();
					this.webMasterEmail = value;
					this.SendPropertyChanged("WebMasterEmail");
					this.OnWebMasterEmailChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="description", DbType="NVarChar(MAX)")]
		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				if ((this.description != value))
				{
					this.OnDescriptionChanging(value);
					this.SendPropertyChanging();
					this.description = value;
					this.SendPropertyChanged("Description");
					this.OnDescriptionChanged();
				}
			}
		}
		
		/// <summary>
		/// Changes notify the context but write no action log entry. EnableDisableWebsite turns
		/// this off on disable and may restore it on enable.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="enableAdvertising", DbType="bit NOT NULL")]
		public bool EnableAdvertising
		{
			get
			{
				return this.enableAdvertising;
			}
			set
			{
				if ((this.enableAdvertising != value))
				{
					this.SendPropertyChanging();
					this.enableAdvertising = value;
					this.SendPropertyChanged("EnableAdvertising");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="insertTimeStamp", DbType="DateTime NOT NULL")]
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="updateTimeStamp", DbType="DateTime NOT NULL")]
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
		/// A nullable logo reference with no audit hooks. SaveOrUpdateSite overwrites it, including
		/// with null.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="logoId", DbType="Int NULL")]
		public int? LogoId
		{
			get
			{
				return this.logoId;
			}
			set
			{
				if ((this.logoId != value))
				{
					this.SendPropertyChanging();
					this.logoId = value;
					this.SendPropertyChanged("LogoId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="isEnabled", DbType="bit NOT NULL")]
		public bool IsEnabled
		{
			get
			{
				return this.isEnabled;
			}
			set
			{
				if ((this.isEnabled != value))
				{
					this.OnIsEnabledChanging(value);
					this.SendPropertyChanging();
					this.isEnabled = value;
					this.SendPropertyChanged("IsEnabled");
					this.OnIsEnabledChanged();
				}
			}
		}
		
		/// <summary>
		/// Not audited. SaveOrUpdateSite sets it on each call.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="hideFromLinksPage", DbType="bit NOT NULL")]
		public bool HideFromLinksPage
		{
			get
			{
				return this.hideFromLinksPage;
			}
			set
			{
				if ((this.hideFromLinksPage != value))
				{
					this.SendPropertyChanging();
					this.hideFromLinksPage = value;
					this.SendPropertyChanged("HideFromLinksPage");
				}
			}
		}
		
		/// <summary>
		/// The nullable comparison counts null against false as different. The first assignment of
		/// false to a null column therefore still raises the events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="mobileSiteEnabled", DbType="bit")]
		public System.Nullable<bool> MobileSiteEnabled
		{
			get
			{
				return this.mobileSiteEnabled;
			}
			set
			{
				if ((this.mobileSiteEnabled != value))
				{
					this.SendPropertyChanging();
					this.mobileSiteEnabled = value;
					this.SendPropertyChanged("MobileSiteEnabled");
				}
			}
		}
		
		/// <summary>
		/// The mobile theme, URL and social link columns below are tracked for SubmitChanges but
		/// never reach the action log.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="mobileSiteTheme", DbType="NVarChar(50)")]
		public string MobileSiteTheme
		{
			get
			{
				return this.mobileSiteTheme;
			}
			set
			{
				if ((this.mobileSiteTheme != value))
				{
					this.SendPropertyChanging();
					this.mobileSiteTheme = value;
					this.SendPropertyChanged("MobileSiteTheme");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="mobileSiteURL", DbType="NVarChar(250)")]
		public string MobileSiteURL
		{
			get
			{
				return this.mobileSiteURL;
			}
			set
			{
				if ((this.mobileSiteURL != value))
				{
					this.SendPropertyChanging();
					this.mobileSiteURL = value;
					this.SendPropertyChanged("MobileSiteURL");
				}
			}
		}
		
		/// <summary>
		/// Stored as NVarChar(256). SaveOrUpdateSite writes it along with the other link columns.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="facebookUrl", DbType="NVarChar(256)")]
		public string FacebookUrl
		{
			get
			{
				return this.facebookUrl;
			}
			set
			{
				if ((this.facebookUrl != value))
				{
					this.SendPropertyChanging();
					this.facebookUrl = value;
					this.SendPropertyChanged("FacebookUrl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="twitterUrl", DbType="NVarChar(256)")]
		public string TwitterUrl
		{
			get
			{
				return this.twitterUrl;
			}
			set
			{
				if ((this.twitterUrl != value))
				{
					this.SendPropertyChanging();
					this.twitterUrl = value;
					this.SendPropertyChanged("TwitterUrl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="youTubeUrl", DbType="NVarChar(256)")]
		public string YouTubeUrl
		{
			get
			{
				return this.youTubeUrl;
			}
			set
			{
				if ((this.youTubeUrl != value))
				{
					this.SendPropertyChanging();
					this.youTubeUrl = value;
					this.SendPropertyChanged("YouTubeUrl");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="blogUrl", DbType="NVarChar(256)")]
		public string BlogUrl
		{
			get
			{
				return this.blogUrl;
			}
			set
			{
				if ((this.blogUrl != value))
				{
					this.SendPropertyChanging();
					this.blogUrl = value;
					this.SendPropertyChanged("BlogUrl");
				}
			}
		}
		
		/// <summary>
		/// IsSuspended is audited and is separate from IsEnabled; nothing in this class changes one
		/// when the other changes.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="isSuspended", DbType="bit NOT NULL")]
		public bool IsSuspended
		{
			get
			{
				return this.isSuspended;
			}
			set
			{
				if ((this.isSuspended != value))
				{
					this.OnIsSuspendedChanging(value);
					this.SendPropertyChanging();
					this.isSuspended = value;
					this.SendPropertyChanged("IsSuspended");
					this.OnIsSuspendedChanged();
				}
			}
		}
		
		/// <summary>
		/// Joins Site.Id to Page.SiteId. The setter replaces the set's contents through Assign,
		/// which runs the detach callback for removed pages and the attach callback for added ones.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_Page", Storage="pages", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<Page> Pages
		{
			get
			{
				return this.pages;
			}
			set
			{
				this.pages.Assign(value);
			}
		}
		
		/// <summary>
		/// Same pattern as Pages: Assign moves QueryString rows in and out through the attach and
		/// detach callbacks.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_QueryString", Storage="queryStrings", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<QueryString> QueryStrings
		{
			get
			{
				return this.queryStrings;
			}
			set
			{
				this.queryStrings.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_SiteAlias", Storage="siteAlias", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<SiteAlias> SiteAlias
		{
			get
			{
				return this.siteAlias;
			}
			set
			{
				this.siteAlias.Assign(value);
			}
		}
		
		/// <summary>
		/// The property is named Settings while its storage field is setting. DeleteSite removes
		/// these rows through Setting.GetSettingsBySiteId rather than through this set.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_Setting", Storage="setting", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<Setting> Settings
		{
			get
			{
				return this.setting;
			}
			set
			{
				this.setting.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_ApplicationListTemplate", Storage="siteListingTemplates", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<ApplicationListTemplate> SiteListingTemplates
		{
			get
			{
				return this.siteListingTemplates;
			}
			set
			{
				this.siteListingTemplates.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_UserSite", Storage="_UserSites", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<UserSite> UserSites
		{
			get
			{
				return this._UserSites;
			}
			set
			{
				this._UserSites.Assign(value);
			}
		}

		/// <summary>
		/// Joins Site.Id to Event.SiteId. The attach and detach callbacks set or clear each Event's
		/// Site.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_Event", Storage="_Event", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<Event> Event
		{
			get
			{
				return this._Event;
			}
			set
			{
				this._Event.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_EventCategory", Storage="_EventCategory", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<EventCategory> EventCategory
		{
			get
			{
				return this._EventCategory;
			}
			set
			{
				this._EventCategory.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_SiteException", Storage="_SiteExceptions", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<SiteException> SiteExceptions
		{
			get
			{
				return this._SiteExceptions;
			}
			set
			{
				this._SiteExceptions.Assign(value);
			}
		}
		
		/// <summary>
		/// A one-to-one link with IsUnique set and the key on the account side, so this setter
		/// changes no column of Site.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_GoogleBaseAccount", Storage="_GoogleBaseAccount", ThisKey="Id", OtherKey="SiteId", IsUnique=true, IsForeignKey=false)]
		public GoogleBaseAccount GoogleBaseAccount
		{
			get
			{
				return this._GoogleBaseAccount.Entity;
			}
			set
			{
				GoogleBaseAccount previousValue = this._GoogleBaseAccount.Entity;
				// Proceeds when the account differs, or when the reference was never loaded or
				// assigned. In that case, assigning the same value still marks the reference as
				// assigned.
				if (((previousValue != value) 
							|| (this._GoogleBaseAccount.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._GoogleBaseAccount.Entity = null;
						// Clears the old account's back-reference after this side is emptied, so
						// the account's own setter does not find this site still linked.
						previousValue.Site = null;
					}
					this._GoogleBaseAccount.Entity = value;
					if ((value != null))
					{
						value.Site = this;
					}
					this.SendPropertyChanged("GoogleBaseAccount");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_AdminPage", Storage="adminPages", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<AdminPage> AdminPages
		{
			get
			{
				return this.adminPages;
			}
			set
			{
				this.adminPages.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_AdminSetting", Storage="_AdminSettings", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<AdminSetting> AdminSettings
		{
			get
			{
				return this._AdminSettings;
			}
			set
			{
				this._AdminSettings.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_DesignView", Storage="_DesignViews", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<DesignView> DesignViews
		{
			get
			{
				return this._DesignViews;
			}
			set
			{
				this._DesignViews.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_RedirectRule", Storage="_RedirectRules", ThisKey="Id", OtherKey="SiteId")]
		public EntitySet<RedirectRule> RedirectRules
		{
			get
			{
				return this._RedirectRules;
			}
			set
			{
				this._RedirectRules.Assign(value);
			}
		}
		
		/// <summary>
		/// Foreign key association from TemplateId to Template.Id. The setter keeps Template.Sites,
		/// the entity reference and the raw key field in step.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_Site", Storage="template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template Template
		{
			get
			{
				return this.template.Entity;
			}
			set
			{
				Template previousValue = this.template.Entity;
				if (((previousValue != value) 
							|| (this.template.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.template.Entity = null;
						// The previous template loses this site from its Sites collection before
						// the new one is linked.
						previousValue.Sites.Remove(this);
					}
					this.template.Entity = value;
					if ((value != null))
					{
						value.Sites.Add(this);
						// Writes the field directly, bypassing the TemplateId setter. So no
						// TemplateId log entry is made and the already-assigned check is not run.
						// For example, assigning a template with Id 9 sets templateId to 9.
						this.templateId = value.Id;
					}
					else
					{
						// With no template, the key falls back to 0.
						this.templateId = default(int);
					}
					this.SendPropertyChanged("Template");
				}
			}
		}
		
		/// <summary>
		/// Foreign key association on DefaultPageId. The setter swaps only the entity reference and
		/// raises the events; it neither writes defaultPageId nor touches the page's side.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Page_Site", Storage="defaultPage", ThisKey="DefaultPageId", OtherKey="Id", IsForeignKey=true)]
		public Page DefaultPage
		{
			get
			{
				return this.defaultPage.Entity;
			}
			set
			{
				Page previousValue = this.defaultPage.Entity;
				// Unlike Template, an unchanged value skips the update even when the reference was
				// never loaded.
				if ((previousValue != value))
				{
					this.SendPropertyChanging();
					this.defaultPage.Entity = value;
					this.SendPropertyChanged("DefaultPage");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The data context uses this notice to snapshot the entity before its first edit. It must
		/// come before the field is written, which is the order every setter here follows.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike the changing notice, this one carries the property name, in a new args object on
		/// each call.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Runs when a Page is added to Pages. It notifies a pending change on the site, then
		/// points the page's Site at this object so both ends agree.
		/// </summary>
		private void attachpages(Page entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		/// <summary>
		/// Runs when a Page leaves Pages; clearing its Site detaches it from this site.
		/// </summary>
		private void detachpages(Page entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		/// <summary>
		/// The remaining attach and detach callbacks repeat the same two steps for their own child
		/// type: notify, then set or clear that child's Site.
		/// </summary>
		private void attachqueryStrings(QueryString entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detachqueryStrings(QueryString entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attachsiteAlias(SiteAlias entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detachsiteAlias(SiteAlias entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attachsetting(Setting entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detachsetting(Setting entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attachsiteListingTemplates(ApplicationListTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detachsiteListingTemplates(ApplicationListTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_UserSites(UserSite entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_UserSites(UserSite entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}

		private void attach_Event(Event entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_Event(Event entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_EventCategory(EventCategory entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_EventCategory(EventCategory entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_SiteExceptions(SiteException entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_SiteExceptions(SiteException entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attachadminPages(AdminPage entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detachadminPages(AdminPage entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_AdminSettings(AdminSetting entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_AdminSettings(AdminSetting entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_DesignViews(DesignView entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_DesignViews(DesignView entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}
		
		private void attach_RedirectRules(RedirectRule entity)
		{
			this.SendPropertyChanging();
			entity.Site = this;
		}
		
		private void detach_RedirectRules(RedirectRule entity)
		{
			this.SendPropertyChanging();
			entity.Site = null;
		}

		/// <summary>
		/// Each call builds a new Factory and returns its Sites table as an unexecuted query.
		/// Nothing is read until the result is enumerated.
		/// </summary>
		static IQueryable<Site> AllSite()
		{
			Factory f = new Factory();
			return f.FactoryContext.Sites;
		}

		/// <summary>
		/// Returns the same deferred query typed as a plain IEnumerable, so each enumeration runs
		/// it again against the database.
		/// </summary>
		public static IEnumerable SelSites()
		{
			var query = AllSite();
			return query;
		}

        /// <summary>
        /// Reads the raw defaultPageId field and fetches through Page.GetPageById on each get,
        /// rather than using the defaultPage association. It returns null when no id is stored.
        /// </summary>
        public Page DefaultSitePage
        {
            get
            {
                if (defaultPageId.HasValue)
                    return Page.GetPageById(defaultPageId.Value);
                else
                    return null;
            }
        }

        /// <summary>
        /// Calls Page.GetPagesBySite with this site's Id on every read. Callers that loop should
        /// keep the returned list.
        /// </summary>
        public List<Page> SitePages
        {
            get
            {
                return Page.GetPagesBySite(this.Id);
            }
        }

        public List<AdminPage> SiteAdminPages
        {
            get
            {
                return AdminPage.ListBySite(this.Id);
            }
        }

        /// <summary>
        /// Sorts by Name and materialises the result immediately. GetEntities receives null as its
        /// only argument.
        /// </summary>
        public static List<Site> GetSites()
        {
            return (from s in Factory<Data.DataContext.DataCMSDataContext>.GetEntities<Site>(null) orderby s.Name select s).ToList();
        }

        /// <summary>
        /// Same Name ordering as GetSites, but left as a deferred query so the caller can add more
        /// operators before it runs.
        /// </summary>
        public static IQueryable<Site> GetQueryableSites()
        {
            return (from s in Factory<Data.DataContext.DataCMSDataContext>.GetEntities<Site>(null) orderby s.Name select s);
        }

        /// <summary>
        /// Reads straight from a fresh Factory context, not the cache.
        /// </summary>
        public static Site GetSiteByIdNoCache(int siteId)
        {
            Factory f = new Factory();
            var site = from s in f.FactoryContext.Sites where s.Id.Equals(siteId) select s;
            // When no row matches, the result is a new, unsaved Site with Id 0 rather than null.
            // Otherwise the query runs a second time for First.
            if (site.FirstOrDefault() == null) return new Site();
            return site.First();
        }

        /// <summary>
        /// Looks the template up by the raw templateId field on each read instead of using the
        /// Template association.
        /// </summary>
        public Template SiteTemplate
        {
            get
            {
                return Template.GetTemplateById(templateId);
            }
        }

        /// <summary>
        /// The cache key is the full type name plus the id, for example
        /// "ralmeVio.CMS.Data.Entities.Site_42". Every write in this class removes this same key.
        /// </summary>
        public static Site GetSiteById(int siteId)
        {
            Site retVal;

            CacheUtil cache = new CacheUtil();
            string cacheKey = string.Format("{0}_{1}", typeof(Site).FullName, siteId);
            retVal = cache.GetFromCache<Site>(cacheKey, () =>
            {
                // The loader assigns the captured retVal and returns it. The outer assignment then
                // replaces retVal with whatever GetFromCache hands back.
                retVal = Factory<Data.DataContext.DataCMSDataContext>.GetEntity<Site, int>(siteId);
                return retVal;
            });

            return retVal;
        }

        /// <summary>
        /// Root pages are those with no ParentPageId.
        /// </summary>
        public static List<Page> GetChildNodes(int siteId)
        {
            // Passes two criteria: SiteId equal to siteId, and ParentPageId compared with the
            // string "NULL".
            return ralmeVio.DataCore.Factory<Data.DataContext.DataCMSDataContext>.List<Page>(new List<Criteria> {                                                        
                                                 new Criteria { Key = "SiteId", Operand = Operand.EqualTo, Value = siteId },
                                                 new Criteria { Key = "ParentPageId", Operand = Operand.EqualTo, Value = "NULL" }
                                                 });
        }

        /// <summary>
        /// Despite the class it sits in, this counts child pages of a page by fetching the full
        /// child list and taking its Count.
        /// </summary>
        public static int NbOfChildren(int pageId)
        {
            return Page.GetChildPages(pageId).Count;
        }

        public static int GetSiteByUserSiteId(int userSiteId)
        {
            // Looks the UserSite up by its Id property and returns only the SiteId of that row.
            UserSite us = Factory<Data.DataContext.DataCMSDataContext>.GetByProperty<UserSite>("Id", userSiteId);
            return us.SiteId;
        }

        /// <summary>
        /// Creates the site when siteId has no row, otherwise updates it. A templateId that does
        /// not parse leaves tid at 0 before the template lookup. A defaultPageId of null or 0
        /// leaves the stored default page unchanged. insertTime is stored for a new site only. Each
        /// property setter records its old and new value through the action log before
        /// SubmitChanges.
        /// </summary>
        public static void SaveOrUpdateSite(int siteId, string templateId,
                                            string siteName, int? defaultPageId, string siteUrl,
                                            string facebookUrl, string twitterUrl, string youTubeUrl, string blogUrl, string email,
                                            string description, bool enableAdvertising, int? logoId,
                                            DateTime insertTime, DateTime updateTime, bool hideFromLinksPage)
        {
            Site site;
            int tid = 0;
            Int32.TryParse(templateId, out tid);

            // GetEntityOrNew returns the stored site for siteId, or a new Site whose Id is 0.
            site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);
            // Assigns through the Template property so that templateId, Template.Sites and the
            // reference stay in step. If GetEntity gives back null, templateId becomes 0.
            site.Template = Factory<Data.DataContext.DataCMSDataContext>.GetEntity<Template, int>(tid);
            if (defaultPageId.HasValue && defaultPageId.Value != 0)
                site.DefaultPageId = defaultPageId;

            site.Name = siteName;
            site.HomeUrl = siteUrl;
            site.FacebookUrl = facebookUrl;
            site.TwitterUrl = twitterUrl;
            site.YouTubeUrl = youTubeUrl;
            site.BlogUrl = blogUrl;
            site.WebMasterEmail = email;
            site.Description = description;
            site.EnableAdvertising = enableAdvertising;
            site.HideFromLinksPage = hideFromLinksPage;
            site.LogoId = logoId;
            site.UpdateTimeStamp = updateTime;
            // Id is still 0 only for a site not yet inserted, so an existing site keeps its
            // original InsertTimeStamp.
            if (site.Id == 0) site.InsertTimeStamp = insertTime;

            // The submit must come before Save. For a new site, AutoSync fills Id only on insert,
            // and Save passes Id to SetObjectId.
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();

            site.Save();

            CacheUtil cache = new CacheUtil();
            // Evicts under the siteId that was passed in. For a new site that is the pre-insert
            // value, not the generated Id.
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));

        }

        /// <summary>
        /// Stamps the collected action logs with this site's Id, then adds them to the current
        /// transaction. The Template is then saved, along with the DefaultPage when one is set.
        /// Template must be non-null here, or the call throws.
        /// </summary>
        internal void Save()
        {
            SetObjectId(Id);
            AddLogsToCurrentTransaction();
            Template.Save();           
            if (this.DefaultPage != null) DefaultPage.Save();
        }

        /// <summary>
        /// Deletes a site in stages, each followed by SubmitChanges: aliases, then page sections,
        /// then site settings, then listing templates and the default page reference, then that page
        /// and the site row. A failure partway leaves the stages already submitted in place. The site
        /// and its pages are read from the database, not the cache, so they can be removed. A
        /// non-numeric siteId throws at int.Parse before anything is removed.
        /// </summary>
        public static void DeleteSite(string siteId)
        {
            int defaultPageId = 0;
            List<Page> pages;
            List<Setting> siteSettings;
            List<ApplicationListTemplate> listingTemplates;

            CacheUtil cache = new CacheUtil();

            int sid = int.Parse(siteId);
            Site site = GetSiteByIdNoCache(sid);
            if (site.DefaultPageId.HasValue)
                defaultPageId = site.DefaultPageId.Value;

            // Removes each alias, then clears the SiteAlias cache entry keyed by type name alone,
            // which is the same key on every pass.
            List<SiteAlias> aliases = Entities.SiteAlias.List(sid);
            foreach (SiteAlias alias in aliases)
            {
                Factory<Data.DataContext.DataCMSDataContext>.Remove(alias);
                cache.RemoveFromCache(string.Format("{0}", typeof(SiteAlias).FullName));
            }
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();

            // Pages are read without the cache so that the entities removed below come from the
            // current context.
            pages = Page.GetPagesBySiteNoCache(sid);

            foreach (Page page in pages)
            {
                foreach (Section section in page.Sections)
                {
                    // Within each section, its templates and settings are removed before the
                    // section itself, so the child rows go before their parent in the same submit.
                    foreach (SectionTemplate sectionTemplate in section.SectionTemplates)
                        Factory<Data.DataContext.DataCMSDataContext>.Remove(sectionTemplate);
                        
                    foreach (Setting setting in section.Settings)
                        Factory<Data.DataContext.DataCMSDataContext>.Remove(setting);                   

                    Factory<Data.DataContext.DataCMSDataContext>.Remove(section);

                    // Settings and section templates are cached per section id, while sections and
                    // section models are cached per page id.
                    cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, section.Id));
                    cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, section.Id));
                    cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, page.Id));
                    cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, page.Id));
                }
                // The default page is kept while the site row still references it through
                // DefaultPageId; below, that reference is cleared first, then the page and the
                // site row, which the page references through SiteId, are removed together.
                if (page.Id != defaultPageId)
                    Factory<Data.DataContext.DataCMSDataContext>.Remove(page);

                // This key uses siteId exactly as passed in as a string, after a colon, for
                // example "..._SiteId:12".
                cache.RemoveFromCache(string.Format("{0}_SiteId:{1}", typeof(Page).FullName, siteId));
            }
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();

            // The site version is read before the site settings are removed below. An empty
            // result falls back to V2, and any other value must parse as a SiteVersion name or
            // Enum.Parse throws.
            string siteVersion = Setting.SiteSettings(sid).Key("SiteVersion");
            if (string.IsNullOrEmpty(siteVersion)) siteVersion = SiteVersion.V2.ToString();

            // The site settings are removed only after the SiteVersion value has been read from
            // them.
            siteSettings = Setting.GetSettingsBySiteId(sid);
            foreach (Setting setting in siteSettings)
            {
                Factory<Data.DataContext.DataCMSDataContext>.Remove(setting);
            }

            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();

            // Only the listing templates for the site's recorded version are listed and removed.
            // Their removals go out with the next SubmitChanges, alongside the cleared default
            // page.
            listingTemplates = ApplicationListTemplate.List(site.Id, (SiteVersion)Enum.Parse(typeof(SiteVersion), siteVersion));
            foreach (ApplicationListTemplate listTemplate in listingTemplates)
            {
                Factory<Data.DataContext.DataCMSDataContext>.Remove(listTemplate);
                // The same per-site SectionTemplate key is evicted on each pass and again after
                // the final submit.
                cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, siteId));
            }

            site.DefaultPage = null;
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();  
            // When the site had no default page, defaultPageId stayed 0. The page loop above then
            // removed every page, and this loop matches only a page whose Id is 0.
            foreach (Page page in pages.Where(p => p.Id == defaultPageId))
                Factory<Data.DataContext.DataCMSDataContext>.Remove(page);
            // The site row is removed in the same submit as its default page, after that page's
            // reference from the site was cleared.
            Factory<Data.DataContext.DataCMSDataContext>.Remove(site);
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
                  
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, siteId));
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }

        /// <summary>
        /// Projects each site to Name and a string Id, sorted by Name. ToArray runs the query
        /// before returning, so the result no longer depends on the Factory context.
        /// </summary>
        public static IEnumerable BindSites()
        {
            Factory f = new Factory();

            var query = from site in f.FactoryContext.Sites
                        orderby site.Name
                        select new { Name = site.Name, Id = site.Id.ToString() };

            return query.ToArray();
        }

        /// <summary>
        /// Trims before storing, so a null description throws before anything is saved. Like the
        /// other Update helpers, it submits, calls Save, then evicts the site's cache key.
        /// </summary>
        public static void UpdateDescription(int siteId, string description)
        {
            Site site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);
            site.Description = description.Trim();
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            site.Save();
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }

        public static void UpdateSuspendedStatus(int siteId, bool suspendedStatus)
        {
            // A change in status makes the IsSuspended hooks record the old and new flag before
            // Save adds the log to the transaction.
            Site site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);
            site.IsSuspended = suspendedStatus;
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            site.Save();
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }

        public static void UpdateTemplate(int siteId, Template template)
        {
            Site site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);            
            // Assigning through the Template property also updates templateId, so the new key is
            // written by SubmitChanges.
            site.Template = template;            
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            site.Save();
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }

        public static void UpdateDefaultPage(int siteId, Page defaultPage)
        {
            Site site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);
            // Only the association is set here; the DefaultPageId setter and its log hooks are not
            // called.
            site.DefaultPage = defaultPage;
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            site.Save();
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }

        /// <summary>
        /// Method to update mobile site settings
        /// </summary>
        /// <param name="siteId">Site id</param>
        /// <param name="mobileTheme">MobileTheme</param>
        /// <param name="mobileURL">MobileURL</param>
        public static void UpdateMobileSettings(int siteId, string mobileTheme, string mobileURL, bool mobileEnable)
        {
            Site site = Factory<Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Site, int>(siteId);
            // Both strings are trimmed, so a null theme or URL throws before any change is
            // submitted.
            site.MobileSiteTheme = mobileTheme.Trim();
            site.MobileSiteURL = mobileURL.Trim();
            // Assigning a bool always leaves the nullable column holding a concrete true or false.
            site.MobileSiteEnabled = mobileEnable;

            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            site.Save();
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
        }
        public static CustomDataSource List(List<Criteria> searchCriteria, string defaultExpression,
            List<OrderByStruct> orderBy)
        {
            // Page size 0 turns paging off, so every matching row is returned.
            return List(searchCriteria, defaultExpression, orderBy, 0, 0);
        }

        /// <summary>
        /// Listings Method
        /// </summary>
        /// <param name="searchCriteria">List of Criteria(s)</param>
        /// <param name="defaultExpression">The default expression can be single or multiple comma seperated Expressions</param>
        /// <param name="orderBy">List of Ordered By</param>
        /// <param name="pageSize">0 - Off</param>
        /// <returns></returns>
        public static CustomDataSource List(List<Criteria> searchCriteria, string defaultExpression, List<OrderByStruct> orderBy, int currentPage, int pageSize)
        {
            Factory f = new Factory();
            // Applies the search criteria, then the default expression tree, then the ordering to
            // the Sites table, all before anything runs.
            var query = f.FactoryContext.Sites.AddSiteClause(searchCriteria).AddCriteriaTree(defaultExpression).AddSiteOrder(orderBy);
            // Counted before Skip and Take, so rowCount is the total number of matches, not the
            // size of the page.
            int rowCount = query.Count();
            if (pageSize > 0)
            {
                // currentPage is zero-based. For example, pageSize 20 and currentPage 2 skip 40
                // rows and take rows 41 to 60, while a negative product is clamped to 0.
                int skipRows = Math.Max(pageSize * currentPage, 0);
                query = (query).Skip(skipRows).Take(pageSize);
            }
            return new CustomDataSource(query.ToList(), rowCount);
        }

        /// <summary>
        /// Toggles IsEnabled. On disable, the current advertising flag is stored in the
        /// SiteHasHadAdvertising setting and advertising is turned off. On enable, a non-empty
        /// stored value turns advertising back on. Users whose lower-cased name appears in the
        /// syriVoUsers app setting keep their active state. If that setting is missing, Split
        /// throws.
        /// </summary>
        public static void EnableDisableWebsite(int siteId)
        {
            // Works on a freshly read site, not the cached copy, so that the changes are tracked
            // by the context that submits them.
            Site site = Site.GetSiteByIdNoCache(siteId);
            // Entries are split on commas without trimming and compared with lower-cased user
            // names. So each entry must be written in lower case with no spaces to match.
            string[] syriVoUsers = System.Configuration.ConfigurationManager.AppSettings["syriVoUsers"].Split(',');
            if (site.IsEnabled)
            {
                site.IsEnabled = false;
                foreach (UserSite us in UserSite.ListBySiteId(siteId))
                    if (!syriVoUsers.Contains(us.User.UserName.ToLower()))
                        us.IsActiveUser = false;

                Setting siteSetting;

                // Finds or creates the single setting row keyed SiteHasHadAdvertising for this
                // site. A new row is queued for insert with the next submit.
                siteSetting = Setting.SelSettingBySiteIdSettingsKey(siteId, SITE_HAS_HAD_ADVERTISING);
                if (siteSetting == null)
                {
                    siteSetting = new Setting();
                    siteSetting.SiteId = siteId;
                    siteSetting.Key = SITE_HAS_HAD_ADVERTISING;
                    Factory<Data.DataContext.DataCMSDataContext>.Insert(siteSetting);
                }
                // "Yes" marks that advertising was on at the moment of disabling, and an empty
                // value marks that it was off. Advertising is then forced off.
                if (site.EnableAdvertising) siteSetting.Value = "Yes"; else siteSetting.Value = string.Empty;
                site.EnableAdvertising = false;
            }
            else
            {
                site.IsEnabled = true;
                foreach (UserSite us in UserSite.ListBySiteId(siteId))
                    if (!syriVoUsers.Contains(us.User.UserName.ToLower()))
                        us.IsActiveUser = true;

                // This reads the setting through Setting.SiteSettings, whose cached list the disable
                // branch evicted after writing the row.
                if (!string.IsNullOrEmpty(Setting.SiteSettings(siteId).Key(SITE_HAS_HAD_ADVERTISING))) site.EnableAdvertising = true;
            }
            // One submit writes the site flags, every changed UserSite and the setting row
            // together.
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Site).FullName, siteId));
            // The Setting and SettingModel keys here have no colon between "SiteId" and the id,
            // for example "..._SiteId12".
            cache.RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(Setting).FullName, siteId));
            cache.RemoveFromCache(string.Format("{0}_SiteId{1}", typeof(SettingModel).FullName, siteId));
        }

        /// <summary>
        /// Setting key shared by both branches of EnableDisableWebsite.
        /// </summary>
        public const string SITE_HAS_HAD_ADVERTISING = "SiteHasHadAdvertising";

        public static int SaveSiteForGenerator(Site site)
        {
            Factory pf = new Factory();
            // Only a site with Id 0 is queued for insert. An existing site's pending edits are
            // simply submitted, and the method returns site.Id as it stands after SubmitChanges.
            if (site.Id == 0)
            {
                pf.FactoryContext.Sites.InsertOnSubmit(site);
            }
            Factory<Data.DataContext.DataCMSDataContext>.SubmitChanges();
            return site.Id;
        }
    }
}
