/*
 * Maps one row of the user-to-site link table to a LINQ to SQL entity that ties a user to a site.
 * The entity carries last-login data, an active flag, a login counter and child collections of
 * groups, roles, settings, resources, events and resource categories. Setters for Id, UserId,
 * SiteId, LastLogin and LastIp record each old and new value through the inherited action-log
 * methods, and every setter raises change notifications so the data context tracks edits. Role
 * checks merge direct roles with roles granted through groups and cache the result per instance.
 * Static helpers each open their own Factory to query, create, sync and delete rows; deletion
 * removes dependent rows before the link itself.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using ralmeVio.Log.DAO;
using ralmeVio.Log;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// Mapped to dbo.UserSites and marked serializable; it also implements IIdentifier&lt;int&gt;,
	/// which lets the generic Factory.GetEntity helpers look it up by Id.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UserSites")]
	[Serializable]
	public class UserSite : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		/// <summary>
		/// Database-generated primary key, written back after insert (AutoSync.OnInsert), so it
		/// stays 0 on an unsaved instance; Save and both SaveChanges overloads rely on that 0 to
		/// tell a new link from an existing one.
		/// </summary>
		private int _Id;
		
		/// <summary>
		/// Foreign-key value behind the User reference; the User setter writes this field directly,
		/// while the UserId setter refuses changes once the reference is loaded or assigned.
		/// </summary>
		private int _UserId;
		
		/// <summary>
		/// Foreign-key value behind the Site reference, kept in step by the Site setter in the same
		/// way as _UserId.
		/// </summary>
		private int _SiteId;
		
		private System.DateTime _LastLogin;
		
		private string _LastIp;

		private bool _IsActiveUser;
		
		/// <summary>
		/// Nullable login counter; its setter raises notifications but writes no action-log entry.
		/// </summary>
		private System.Nullable<int> _LoginsNumber;
		
		/// <summary>
		/// Each child collection is built in the constructor with attach and detach callbacks that
		/// set or clear the child's back-reference to this link.
		/// </summary>
		private EntitySet<UserGroup> _UserGroups;
		
		private EntitySet<UserRole> _UserRoles;
		
		private EntitySet<UserSetting> _UserSettings;
		
		private EntitySet<Resource> _Resources;
		
		private EntitySet<Event> _Event;
		
		private EntitySet<ResourceCategory> _ResourceFolders;
		
		/// <summary>
		/// Lazy reference to the owning site; it counts as loaded or assigned once read from the
		/// database or set through the Site property.
		/// </summary>
		private EntityRef<Site> _Site;

		private EntityRef<User> _User;

		#region Extensibility Method Definitions

		/// <summary>
		/// Empty hook run as the last step of the constructor.
		/// </summary>
		private void OnCreated()
		{
			
		}

		/// <summary>
		/// Each Changing hook records the property name, current value and incoming value, and the
		/// matching Changed hook commits the entry of that name, so the pair must run around the
		/// field write in this order.
		/// </summary>
		private void OnIdChanging(int value)
		{
			AddActionLog("Id", Id, value, ActionType.ACTION_TYPE_SELECT);
		}
		private void OnIdChanged()
		{
			CommitActionLog("Id");
		}
		
		
		private void OnUserIdChanging(int value)
		{
			AddActionLog("UserId", UserId, value, ActionType.ACTION_TYPE_SELECT);
		}
		private void OnUserIdChanged()
		{
			CommitActionLog("UserId");
		}
		
		private void OnSiteIdChanging(int value)
		{
			AddActionLog("SiteId", SiteId, value, ActionType.ACTION_TYPE_SELECT);
		}
		private void OnSiteIdChanged()
		{
			CommitActionLog("SiteId");
		}
		
		private void OnLastLoginChanging(System.DateTime value)
		{
			AddActionLog("LastLogin", LastLogin, value, ActionType.ACTION_TYPE_SELECT);
		}
		private void OnLastLoginChanged()
		{
			CommitActionLog("LastLogin");
		}
		
		private void OnLastIpChanging(string value)
		{
			AddActionLog("LastIp", LastIp, value, ActionType.ACTION_TYPE_SELECT);
		}
		private void OnLastIpChanged()
		{
			CommitActionLog("LastIp");
		}

		/// <summary>
		/// Cache for SiteUserRoles; null means not built yet, and only BuildRoles writes it, so
		/// roles granted after the first read are not seen by this instance.
		/// </summary>
		private List<Role> siteUserRoles = null;
		#endregion
		
		/// <summary>
		/// Wires all six child collections to their attach and detach callbacks; the two references
		/// start empty and unloaded.
		/// </summary>
		public UserSite()
		{
			this._UserGroups = new EntitySet<UserGroup>(new Action<UserGroup>(this.attach_UserGroups), new Action<UserGroup>(this.detach_UserGroups));
			this._UserRoles = new EntitySet<UserRole>(new Action<UserRole>(this.attach_UserRoles), new Action<UserRole>(this.detach_UserRoles));
			this._UserSettings = new EntitySet<UserSetting>(new Action<UserSetting>(this.attach_UserSettings), new Action<UserSetting>(this.detach_UserSettings));
			this._Resources = new EntitySet<Resource>(new Action<Resource>(this.attach_Resources), new Action<Resource>(this.detach_Resources));
			this._Event = new EntitySet<Event>(new Action<Event>(this.attach_Event), new Action<Event>(this.detach_Event));
			this._ResourceFolders = new EntitySet<ResourceCategory>(new Action<ResourceCategory>(this.attach_ResourceFolders), new Action<ResourceCategory>(this.detach_ResourceFolders));
			this._Site = default(EntityRef<Site>);
			this._User = default(EntityRef<User>);
			OnCreated();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// An equal value skips the hooks and notifications entirely, so assigning the
				// current value writes no action-log entry.
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserId", DbType="Int NOT NULL")]
		public int UserId
		{
			get
			{
				return this._UserId;
			}
			set
			{
				if ((this._UserId != value))
				{
					// Once User is loaded or assigned, changing the raw key throws
					// ForeignKeyReferenceAlreadyHasValueException; change the link through the
					// User property instead.
					if (this._User.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnUserIdChanging(value);
					this.SendPropertyChanging();
					this._UserId = value;
					this.SendPropertyChanged("UserId");
					this.OnUserIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="Int NOT NULL")]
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
					// Same rule as UserId: with Site loaded or assigned, only the Site property
					// may change the key.
					if (this._Site.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSiteIdChanging(value);
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
					this.OnSiteIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastLogin", DbType="DateTime")]
		public System.DateTime LastLogin
		{
			get
			{
				return this._LastLogin;
			}
			set
			{
				if ((this._LastLogin != value))
				{
					this.OnLastLoginChanging(value);
					this.SendPropertyChanging();
					this._LastLogin = value;
					this.SendPropertyChanged("LastLogin");
					this.OnLastLoginChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastIp", DbType="VarChar(40)")]
		public string LastIp
		{
			get
			{
				return this._LastIp;
			}
			set
			{
				if ((this._LastIp != value))
				{
					this.OnLastIpChanging(value);
					this.SendPropertyChanging();
					this._LastIp = value;
					this.SendPropertyChanged("LastIp");
					this.OnLastIpChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsActiveUser", DbType="bit NOT NULL")]
		public bool IsActiveUser
		{
			get
			{
				return this._IsActiveUser;
			}
			set
			{
				// IsActiveUser, unlike the logged properties above, bypasses the action-log hooks
				// and only raises notifications.
				if ((this._IsActiveUser != value))
				{
					this.SendPropertyChanging();
					this._IsActiveUser = value;
					this.SendPropertyChanged("IsActiveUser");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LoginsNumber", DbType="Int")]
		public System.Nullable<int> LoginsNumber
		{
			get
			{
				return this._LoginsNumber;
			}
			set
			{
				// Nullable comparison, so moving between null and 0 counts as a change and raises
				// notifications.
				if ((this._LoginsNumber != value))
				{
					this.SendPropertyChanging();
					this._LoginsNumber = value;
					this.SendPropertyChanged("LoginsNumber");
				}
			}
		}

		/// <summary>
		/// Holds the UserGroup rows whose UserSiteId equals this Id; assigning a new set goes
		/// through Assign, which fires the detach and attach callbacks for removed and added items.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_UserGroup", Storage="_UserGroups", ThisKey="Id", OtherKey="UserSiteId")]
		public EntitySet<UserGroup> UserGroups
		{
			get
			{
				return this._UserGroups;
			}
			set
			{
				this._UserGroups.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_UserRole", Storage="_UserRoles", ThisKey="Id", OtherKey="UserSiteId")]
		public EntitySet<UserRole> UserRoles
		{
			get
			{
				return this._UserRoles;
			}
			set
			{
				this._UserRoles.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_UserSetting", Storage="_UserSettings", ThisKey="Id", OtherKey="UserSiteId")]
		public EntitySet<UserSetting> UserSettings
		{
			get
			{
				return this._UserSettings;
			}
			set
			{
				this._UserSettings.Assign(value);
			}
		}
		
		/// <summary>
		/// Resources link through their UploadedById column rather than a UserSiteId column.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_Resource", Storage="_Resources", ThisKey="Id", OtherKey="UploadedById")]
		public EntitySet<Resource> Resources
		{
			get
			{
				return this._Resources;
			}
			set
			{
				this._Resources.Assign(value);
			}
		}
		
		/// <summary>
		/// Events link through AddedById.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_Event", Storage="_Event", ThisKey="Id", OtherKey="AddedById")]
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
		
		/// <summary>
		/// Resource categories link through CreatedById.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_ResourceCategory", Storage="_ResourceFolders", ThisKey="Id", OtherKey="CreatedById")]
		public EntitySet<ResourceCategory> ResourceFolders
		{
			get
			{
				return this._ResourceFolders;
			}
			set
			{
				this._ResourceFolders.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_UserSite", Storage="_Site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
		public Site Site
		{
			get
			{
				return this._Site.Entity;
			}
			set
			{
				Site previousValue = this._Site.Entity;
				// Runs when the site differs or the reference has never been loaded or assigned,
				// so a first assignment of null still takes effect.
				if (((previousValue != value) 
							|| (this._Site.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before the old site's collection drops this
						// link, so any callback from that collection that sets Site back to null
						// finds nothing left to change.
						this._Site.Entity = null;
						previousValue.UserSites.Remove(this);
					}
					this._Site.Entity = value;
					if ((value != null))
					{
						value.UserSites.Add(this);
						// The key field is written directly, skipping the SiteId setter's
						// exception and its action-log entry; for example, moving from site 3 to
						// site 7 removes this link from site 3's UserSites, adds it to site 7's
						// and leaves SiteId at 7, while assigning null sets it to 0.
						this._SiteId = value.Id;
					}
					else
					{
						this._SiteId = default(int);
					}
					this.SendPropertyChanged("Site");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="User_UserSite", Storage="_User", ThisKey="UserId", OtherKey="Id", IsForeignKey=true)]
		public User User
		{
			get
			{
				return this._User.Entity;
			}
			set
			{
				User previousValue = this._User.Entity;
				// Mirrors the Site setter: the link leaves the old user's UserSites, joins the new
				// one's, and _UserId follows the new user's Id or becomes 0 on null.
				if (((previousValue != value) 
							|| (this._User.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._User.Entity = null;
						previousValue.UserSites.Remove(this);
					}
					this._User.Entity = value;
					if ((value != null))
					{
						value.UserSites.Add(this);
						this._UserId = value.Id;
					}
					else
					{
						this._UserId = default(int);
					}
					this.SendPropertyChanged("User");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Reuses one static args object with an empty property name instead of allocating one per
		/// change.
		/// </summary>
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
		/// Each attach callback announces a pending change on this entity, then points the child's
		/// back-reference here; each detach callback clears it.
		/// </summary>
		private void attach_UserGroups(UserGroup entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = this;
		}
		
		private void detach_UserGroups(UserGroup entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = null;
		}
		
		private void attach_UserRoles(UserRole entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = this;
		}
		
		private void detach_UserRoles(UserRole entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = null;
		}
		
		private void attach_UserSettings(UserSetting entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = this;
		}
		
		private void detach_UserSettings(UserSetting entity)
		{
			this.SendPropertyChanging();
			entity.UserSite = null;
		}
		
		private void attach_Resources(Resource entity)
		{
			this.SendPropertyChanging();
			entity.UploadedBy = this;
		}
		
		private void detach_Resources(Resource entity)
		{
			this.SendPropertyChanging();
			entity.UploadedBy = null;
		}
		
		private void attach_Event(Event entity)
		{
			this.SendPropertyChanging();
			entity.AddedBy = this;
		}
		private void detach_Event(Event entity)
		{
			this.SendPropertyChanging();
			entity.AddedBy = null;
		}
		
		private void attach_ResourceFolders(ResourceCategory entity)
		{
			this.SendPropertyChanging();
			entity.CreatedBy = this;
		}
		
		private void detach_ResourceFolders(ResourceCategory entity)
		{
			this.SendPropertyChanging();
			entity.CreatedBy = null;
		}

		/// <summary>
		/// Loads direct roles from UserRoles and roles granted through each group's GroupRoles,
		/// materialises both lists, then unions them and drops duplicates. Both queries share one
		/// context, so a role found both ways comes back as the same object and is listed once:
		/// direct {Editor} plus group {Editor, Viewer} gives {Editor, Viewer}. On an unsaved
		/// instance this.Id is 0, so only rows with UserSiteId 0 match.
		/// </summary>
		private void BuildRoles()
		{
			Factory dataContext = new Factory();
			siteUserRoles = (from r in 
								(from r in dataContext.FactoryContext.UserRoles
									where r.UserSiteId == this.Id
									select r.Role).ToList().Union(
										(from r in dataContext.FactoryContext.UserGroups
											where r.UserSiteId == this.Id
											from ug in r.Group.GroupRoles
											select ug.Role).ToList()) 
								 select r).Distinct().ToList();
		}
		#region Static Methods

		/// <summary>
		/// Same merge as BuildRoles for any link id, rebuilt on every call with no caching.
		/// </summary>
		public static List<Role> ListUserRoles(int userSiteId)
		{
			Factory dataContext = new Factory();
			return (from r in  ( from r in dataContext.FactoryContext.UserRoles
                                                     where r.UserSiteId == userSiteId
                                                     select r.Role).ToList().Union((
										from r in dataContext.FactoryContext.UserGroups
										where r.UserSiteId == userSiteId
										from ug in r.Group.GroupRoles
										select ug.Role).ToList()) select r).Distinct().ToList();
		}

		public List<Role> SiteUserRoles
		{
			get
			{
				// Built lazily on first read and then served from the cache.
				if (siteUserRoles == null) BuildRoles();
				return siteUserRoles;
			}
		}
		public bool IsInRole(PermissionLevel role)
		{
			// True when any cached role carries the given permission level; the first call
			// triggers the database queries through SiteUserRoles.
			if (SiteUserRoles.Where(ur => ur.PermissionLevel == role).Count() > 0)
				return true;
			else 
				return false;
		}
		public static List<UserSetting> ListUserSettings(int userSiteId)
		{
			Factory dataContext = new Factory();
			return dataContext.FactoryContext.UserSettings.Where(us => us.UserSiteId.Equals(userSiteId)).ToList();
		}

		public static UserSite GetUserSiteById(int userSiteId)
		{
			// Returns whatever Factory.GetEntity yields for the key; DelUserSiteById treats a null
			// result as nothing to delete.
			return Factory.GetEntity<UserSite, int>(userSiteId);
		}

        public static UserSite GetUserSiteByUserId(int userId, int siteId)
        {
            Factory dataContext = new Factory();
            // Returns the first link matching both site and user, or null when none exists.
            return dataContext.FactoryContext.UserSites.Where(us => us.SiteId.Equals(siteId) && us.UserId.Equals(userId)).FirstOrDefault();
        }

		public static UserSite GetUserSiteByUsername(int siteId, string username)
		{
			Factory dataContext = new Factory();
			// The user-name test runs through the User association inside the query, so it is
			// evaluated by the database together with the site filter.
			UserSite userSite = dataContext.FactoryContext.UserSites.Where(us => us.SiteId.Equals(siteId) && us.User.UserName.Equals(username)).FirstOrDefault();
			return userSite;
		}
        public static User GetUserByUsername(string username)
        {
            Factory dataContext = new Factory();
            User user = dataContext.FactoryContext.Users.Where(us => us.UserName.Equals(username)).FirstOrDefault();
            return user;
        }
		public static IQueryable<UserSite> AllUserSites()
		{
			Factory dataContext = new Factory();
			// Returns the table itself as a deferred query bound to the Factory created here;
			// nothing runs until it is enumerated.
			Table<UserSite> users = dataContext.FactoryContext.UserSites;
			return users;
		}

		public static List<UserSite> GetUserSitesByUserId(int userId)
		{
			Factory dataContext = new Factory();
			IQueryable<UserSite> listUsetSites = dataContext.FactoryContext.UserSites.Where(x => x.UserId == userId);
			return listUsetSites.ToList();		}

        public static List<UserSite> ListBySiteId(int siteId)
        {
            Factory dataContext = new Factory();
            return dataContext.FactoryContext.UserSites.Where(us => us.SiteId == siteId).ToList();
        
		}

        public static IQueryable<UserSite> QueryableBySiteId(int siteId)
        {
            Factory dataContext = new Factory();
            // Deferred like AllUserSites, so callers can add filters or paging before the query
            // runs.
            return dataContext.FactoryContext.UserSites.Where(us => us.SiteId == siteId);

        }

        public static System.Collections.IEnumerable ListByUserId(int userId)
        {
            Factory dataContext = new Factory();
            // Projects to anonymous objects with SiteName and SiteId sorted by name; the
            // non-generic return type allows binding to controls, and the query runs only when
            // enumerated.
            return dataContext.FactoryContext.UserSites.Where(us => us.User.Id == userId).Select(us => new
            {
                SiteName = us.Site.Name,
                SiteId = us.Site.Id,

            }).OrderBy(us => us.SiteName);
        }
        public static System.Collections.IEnumerable ListByUserNamePassword(string userName, string password)
        {
            Factory dataContext = new Factory();
            // Same projection, filtered on rows whose user's stored UserName and Password both
            // equal the arguments.
            return dataContext.FactoryContext.UserSites.Where(us => us.User.UserName == userName && us.User.Password == password).Select(us => new
            {
                SiteName = us.Site.Name,
                SiteId = us.Site.Id,

            }).OrderBy(us => us.SiteName);
        }
		public void Save()
		{
			Factory dataContext = new Factory();
			// Only an unsaved link (Id 0) is queued for insert; an existing one is saved through
			// change tracking alone.
			if (this.Id == 0)
			{
				dataContext.FactoryContext.UserSites.InsertOnSubmit(this);
			}
			Factory.SubmitChanges();
			// The action-log object id is set after SubmitChanges because a new row's Id is only
			// known once the insert has run.
			SetObjectId(Id);
			AddLogsToCurrentTransaction();
		}
        /// <summary>
        /// Loads the link or builds an unsaved one, then, if it is new, creates it for an existing
        /// user and returns 0 when that user is missing. It then syncs each checkbox item against
        /// the existing rows: checked with no row inserts one, unchecked with a row removes it, and
        /// the other two cases leave it unchanged. Example: groups 2 (checked, no row) and 5
        /// (unchecked, row present) add a row for group 2 and delete the one for group 5. Item
        /// values go through int.Parse, so a non-numeric value throws FormatException.
        /// </summary>
        public static int SaveChanges(int userSiteId, CheckBoxList ckListGroups, CheckBoxList ckListRoles, int siteId, int userId)
        {
            UserSite userSite = Factory.GetEntityOrNewNotForPersistence<UserSite, int>(userSiteId);
            // SiteId is set before the new-or-existing check; on an existing link whose Site
            // reference is already loaded, a different siteId throws
            // ForeignKeyReferenceAlreadyHasValueException.
            userSite.SiteId = siteId;
            if (userSite.Id == 0)
            {
                  if (Factory.GetEntity<User, int>(userId) != null)
                {
                    userSite.UserId = userId;
                    userSite.LastLogin = DateTime.Now;
                    userSite.IsActiveUser = true;
                    userSite.Save();
                    // The id of the freshly inserted link replaces the incoming 0 so the group and
                    // role rows below point at it.
                    userSiteId = userSite.Id;
                }
                else
                    return 0;
            }
            Factory.SubmitChanges();
            UserGroup ug = null;
            foreach (ListItem li in ckListGroups.Items)
            {
                // Each lookup uses a new Factory, so it reads the rows already submitted rather
                // than earlier items' changes still pending in memory.
                ug = (new Factory()).FactoryContext.UserGroups.Where(x => x.GroupId == int.Parse(li.Value) && x.UserSiteId == userSiteId).FirstOrDefault();
                if (ug == null && li.Selected)
                {
                    UserGroup userGroup = Factory.GetNewEntity<UserGroup, int>();
                    userGroup.GroupId = int.Parse(li.Value);
                    userGroup.UserSiteId = userSiteId;
                    userGroup.InsertDate = DateTime.Now;
                    userGroup.LastUpdated = DateTime.Now;
                    Factory.SubmitChanges();
                    userGroup.Save();
                }
                else if (!li.Selected && ug != null)
                {
                    Factory.Remove<UserGroup>(ug);
                    Factory.SubmitChanges();
                    ug.Save();
                }
            }
            UserRole userRole = null;
            foreach (ListItem li in ckListRoles.Items)
            {
                // Roles follow the same four-case sync as groups, keyed by RoleId.
                userRole = (new Factory()).FactoryContext.UserRoles.Where(x => x.RoleId == int.Parse(li.Value) && x.UserSiteId == userSiteId).FirstOrDefault();
                if (userRole == null && li.Selected)
                {
                    UserRole newUserRole = Factory.GetNewEntity<UserRole, int>();
                    newUserRole.RoleId = int.Parse(li.Value);
                    newUserRole.UserSiteId = userSiteId;
                    newUserRole.InsertTimeStamp = DateTime.Now;
                    newUserRole.UpdateTimeStamp = DateTime.Now;
                    Factory.SubmitChanges();
                    newUserRole.Save();
                }
                else if (!li.Selected && userRole != null)
                {
                    Factory.Remove<UserRole>(userRole);
                    Factory.SubmitChanges();
                    userRole.Save();
                }
            }
            return userSiteId;
        }
        /// <summary>
        /// Runs the same create-if-new path as the checkbox overload, then submits and returns the
        /// link id, or 0 when the user does not exist.
        /// </summary>
        public static int SaveChanges(int userSiteId, DropDownList ddlRights, int siteId, int userId)
        {
            UserSite userSite = Factory.GetEntityOrNewNotForPersistence<UserSite, int>(userSiteId);
            userSite.SiteId = siteId;
            if (userSite.Id == 0)
            {
                if (Factory.GetEntity<User, int>(userId) != null)
                {
                    userSite.UserId = userId;
                    userSite.LastLogin = DateTime.Now;
                    userSite.IsActiveUser = true;
                    userSite.Save();
                    userSiteId = userSite.Id;
                }
                else
                    return 0;
            }
           
            Factory.SubmitChanges();
            return userSiteId;
        }
		
		/// <summary>
		/// Hands the link's created resource categories and resources to the replacement link id,
		/// deletes its settings, roles and groups, then removes the link itself. Dependents go
		/// first so no rows still point at the removed link; an unknown id does nothing.
		/// </summary>
		public static void DelUserSiteById(int iId, int usedToReplaceCurrentUser)
		{
			UserSite user = GetUserSiteById(iId);
			if (user != null)
			{
                ResourceCategory.ReplaceCreatedBy(user.Id, usedToReplaceCurrentUser);
                Resource.ReplaceCreatedBy(user.Id, usedToReplaceCurrentUser);

                UserSetting.DelUserSettingByUserSite(iId);
                UserRole.DelUserRoleByUserSite(iId);
                UserGroup.DelUserGroupByUserSite(iId);

                Factory.Remove<UserSite>(user);
                Factory.SubmitChanges();
            }
		}
        /// <summary>
        /// For every link on the site, deletes settings, roles and groups, then the link,
        /// submitting after each one.
        /// </summary>
        public static void DelUserSiteBySite(int iSiteID)
        {
            IQueryable<UserSite> userSites = UserSite.AllUserSites();
            userSites = userSites.Where(u => u.SiteId == iSiteID);
            foreach (UserSite user in userSites)
            {
                if (user != null)
                {
                    UserSetting.DelUserSettingByUserSite(user.Id);
                    UserRole.DelUserRoleByUserSite(user.Id);
                    UserGroup.DelUserGroupByUserSite(user.Id);
                    Factory.Remove<UserSite>(user);
                    Factory.SubmitChanges();
                    
                }
            }
        }
		#endregion

		/// <summary>
		/// Shared by all instances for PropertyChanging; the empty name signals a change without
		/// naming a property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
	}
}
