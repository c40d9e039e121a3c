/*
 * Role is a LINQ to SQL entity mapped to the dbo.Role table, with static helpers that list, page,
 * fetch and save roles through Factory. Each scalar setter runs the same sequence: a changing hook
 * passes the property name, old value and new value to AddActionLog, then PropertyChanging fires,
 * the field is stored, PropertyChanged fires, and a changed hook calls CommitActionLog with that
 * name. The three EntitySet collections hold the page, group and user link rows, and their attach
 * and detach callbacks keep each child's Role reference in step with the collection. SaveChanges
 * creates or updates a role, submits it, and only then calls Save so the logs see the
 * database-generated Id.
 */
using System;
using System.Data.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using ralmeVio.DataCore;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// User role
    /// </summary>
	[Table(Name="dbo.Role")]
	public class Role : ActionLogBase , INotifyPropertyChanging, INotifyPropertyChanged,IIdentifier<int>
	{
        /// <summary>
        /// Event change
        /// </summary>
		public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Event change
        /// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		#region private Fields
        /// <summary>
        /// Backing field named as Storage in the Id column mapping, so LINQ to SQL writes it
        /// directly when loading rows and the setter hooks do not run then.
        /// </summary>
        private int _RoleId;

        private string _Name;

        private PermissionLevel _PermissionLevel;

        private System.DateTime _InsertTimeStamp;

        private System.DateTime _UpdateTimeStamp;

        private EntitySet<PageRole> _PageRoles;

        private EntitySet<GroupRole> _GroupRoles;

        private EntitySet<UserRole> _UserRoles;

        #endregion
		/// <summary>
		/// Shared instance with an empty property name. Every PropertyChanging event from this
		/// class reuses it, so listeners are not told which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);



    #region Properties
        /// <summary>
        /// The value is _RoleId
        /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Name="RoleId", Storage="_RoleId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._RoleId;
			}
			set
			{
				// Assigning the current value raises no events and writes no log. OnIdChanging
				// runs before the field is assigned, so the Id it reads is still the old value.
				if ((this._RoleId != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._RoleId = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
        /// <summary>
        /// The value is _Name
        /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				// Strings compare by value here, so assigning an equal string is a no-op, while
				// null to "" counts as a change.
				if ((this._Name != value))
				{
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
        /// <summary>
        /// The value is _PermissionLevel
        /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PermissionLevel", DbType="int NOT NULL", CanBeNull=false)]
		public PermissionLevel PermissionLevel
		{
			get
			{
				return this._PermissionLevel;
			}
			set
			{
				if ((this._PermissionLevel != value))
				{
					this.OnPermissionLevelChanging(value);
					this.SendPropertyChanging();
					this._PermissionLevel = value;
					this.SendPropertyChanged("PermissionLevel");
					this.OnPermissionLevelChanged();
				}
			}
		}
        /// <summary>
        /// The value is _InsertTimeStamp
        /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InsertTimeStamp", DbType="DateTime NOT NULL")]
	public System.DateTime InsertTimeStamp
		{
			get
			{
				return this._InsertTimeStamp;
			}
			set
			{
				if ((this._InsertTimeStamp != value))
				{
					this.OnInsertTimeStampChanging(value);
					this.SendPropertyChanging();
					this._InsertTimeStamp = value;
					this.SendPropertyChanged("InsertTimeStamp");
					this.OnInsertTimeStampChanged();
				}
			}
		}
        /// <summary>
        /// The value is _UpdateTimeStamp
        /// </summary>
    [global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UpdateTimeStamp", DbType="DateTime NOT NULL")]
	public System.DateTime UpdateTimeStamp
		{
			get
			{
				return this._UpdateTimeStamp;
			}
			set
			{
				if ((this._UpdateTimeStamp != value))
				{
					this.OnUpdateTimeStampChanging(value);
					this.SendPropertyChanging();
					this._UpdateTimeStamp = value;
					this.SendPropertyChanged("UpdateTimeStamp");
					this.OnUpdateTimeStampChanged();
				}
			}
		}
        /// <summary>
        /// The value is _PageRoles
        /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_PageRole", Storage="_PageRoles", ThisKey="Id", OtherKey="RoleId")]
		public EntitySet<PageRole> PageRoles
		{
			get
			{
				return this._PageRoles;
			}
			set
			{
				// Assign replaces the collection's contents, and the detach and attach callbacks
				// passed in the constructor run for removed and added items.
				this._PageRoles.Assign(value);
			}
		}

        /// <summary>
        /// The value is _GroupRoles
        /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_GroupRole", Storage="_GroupRoles", ThisKey="Id", OtherKey="RoleId")]
		public EntitySet<GroupRole> GroupRoles
		{
			get
			{
				return this._GroupRoles;
			}
			set
			{
				this._GroupRoles.Assign(value);
			}
		}

        /// <summary>
        /// The value is _UserRoles
        /// </summary>
    [global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_UserRole", Storage="_UserRoles", ThisKey="Id", OtherKey="RoleId")]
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
            #endregion

		#region Constructor

        /// <summary>
        /// Each collection gets attach and detach callbacks, so adding or removing a link row
        /// through these sets also updates that row's Role reference.
        /// </summary>
        public Role()
		{
			this._PageRoles = new EntitySet<PageRole>(new Action<PageRole>(this.attach_PageRoles), new Action<PageRole>(this.detach_PageRoles));
			this._GroupRoles = new EntitySet<GroupRole>(new Action<GroupRole>(this.attach_GroupRoles), new Action<GroupRole>(this.detach_GroupRoles));
			this._UserRoles = new EntitySet<UserRole>(new Action<UserRole>(this.attach_UserRoles), new Action<UserRole>(this.detach_UserRoles));
		}

		#endregion

		
		#region Event Handler For Change Field
		private void OnIdChanging(int value)
        {
            // Called from the Id setter before assignment, so this.Id is the old value and value
            // is the new one. For example, a change from 0 to 5 is logged with 0 as old and 5 as
            // new.
            this.AddActionLog("Id", this.Id, value, ActionType.EventHandler);
		}
		private void OnIdChanged()
        {
            // Called after the field is stored, pairing with the AddActionLog entry made under the
            // same property name.
            this.CommitActionLog("Id");
		}

		private void OnNameChanging(string value)
        {
            this.AddActionLog("Name", this.Name, value, ActionType.EventHandler);
        }

        private void OnNameChanged()
        {
            this.CommitActionLog("Name");
        }
		private void OnPermissionLevelChanging(PermissionLevel value)
        {
            this.AddActionLog("PermissionLevel", this.PermissionLevel, value, ActionType.EventHandler);
        }

        private void OnPermissionLevelChanged()
        {
            this.CommitActionLog("PermissionLevel");
        }

		private void OnInsertTimeStampChanging(System.DateTime value)
        {
            this.AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ActionType.EventHandler);
        }

        private void OnInsertTimeStampChanged()
        {
            this.CommitActionLog("InsertTimeStamp");
        }

		private void OnUpdateTimeStampChanging(System.DateTime value)
        {
            this.AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ActionType.EventHandler);
        }

        private void OnUpdateTimeStampChanged()
        {
            this.CommitActionLog("UpdateTimeStamp");
        }


        #endregion
		
		#region Property Changed Event Handlers

		protected virtual void SendPropertyChanging() 
		{
			if ((this.PropertyChanging != null)) 
			{
				// Raised only when someone has subscribed, always with the shared empty-name
				// arguments.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName) 
		{
			if ((this.PropertyChanged != null)) 
			{
				// Unlike the changing event, this allocates fresh arguments carrying the actual
				// property name.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        #endregion

        #region Attach And Detach





        private void attach_PageRoles(PageRole entity)
        {
            // Announces a pending change on this role before the child's reference is altered.
            this.SendPropertyChanging();
            // Sets the child's back-reference to this role, keeping both ends of the Role_PageRole
            // association consistent.
            entity.Role = this;
        }

        private void detach_PageRoles(PageRole entity)
        {
            this.SendPropertyChanging();
            // Clears the child's back-reference when it leaves this role's collection.
            entity.Role = null;
        }



        private void attach_GroupRoles(GroupRole entity)
        {
            // Same sequence as the page-role callbacks, for the Role_GroupRole association.
            this.SendPropertyChanging();
            entity.Role = this;
        }

        private void detach_GroupRoles(GroupRole entity)
        {
            this.SendPropertyChanging();
            entity.Role = null;
        }



        private void attach_UserRoles(UserRole entity)
        {
            // Same sequence as the page-role callbacks, for the Role_UserRole association.
            this.SendPropertyChanging();
            entity.Role = this;
        }

        private void detach_UserRoles(UserRole entity)
        {
            this.SendPropertyChanging();
            entity.Role = null;
        }

        #endregion

        #region Query data

        #region List Member method

        /// <summary>
        /// Get all
        /// </summary>
        /// <returns>Result Role query</returns>
        public static List<Role> List()
        {
            // Returns every role through the Factory helper, with no filtering, ordering or
            // paging.
            return Factory<DataCMSDataContext>.List<Role>();
        }


        #endregion


        #endregion
#region Save Or Update method
        internal void Save()
        {
            // SetObjectId needs the real key, which is why SaveChanges calls Save only after
            // SubmitChanges has filled in the generated Id.
            SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }

        /// <summary>
        /// Get All Role by Query string
        /// </summary>
        public static CustomDataSource GetRoles(string queryString, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize)
        {
            var _DC = new Factory();
            // The row offset is page size times zero-based page index, clamped at zero. For
            // example, pageSize 20 and index 2 give 40, while index -1 gives 0.
            var _Skip = Math.Max((pageSize * curentPageIndex), 0);
            var _Data = _DC.FactoryContext.Roles.AsQueryable();
            // Filtering and ordering are applied before counting and paging, so the total reflects
            // the criteria and the page follows the requested order.
            _Data = _Data.AddCriteriaTree(queryString, true).AddOrder(orderBy, true);
            // Count runs on the filtered query before Skip and Take. For example, 53 matching
            // roles with pageSize 20 at index 2 yield a total of 53 and a page of 13 rows.
            var _Total = _Data.Count();
            _Data = _Data.Skip(_Skip).Take(pageSize);
            // The page is still a deferred query when handed to CustomDataSource, and it runs when
            // enumerated.
            return new CustomDataSource(_Data, _Total);
        }
#endregion
        #region Get method

        /// <summary>
        /// Get role by Id
        /// </summary>
        /// <param name="roleId">Role Id</param>
        /// <returns>Role result</returns>
        public static Role GetRoleById(int roleId)
        {
            // Fetches one role by primary key through the Factory helper.
            return Factory<DataCMSDataContext>.GetEntity<Role,int>(roleId);
        }

        /// <summary>
        /// Save change role
        /// </summary>
        /// <param name="roleId">id of role</param>
        /// <param name="name">name </param>
        /// <param name="permissionLevel">permissionLevel</param>
        public static void SaveChanges(int roleId, string name, PermissionLevel permissionLevel)
        {
            // The entity may be an existing row or a fresh one; the Id check below treats zero as
            // new.
            var _Role = Factory<DataCMSDataContext>.GetEntityOrNew<Role, int>(roleId);
            _Role.Name = name;
            _Role.PermissionLevel = permissionLevel;
            // A new role still has Id 0 here because the key is generated by the database, so the
            // insert time is set only on creation.
            if (_Role.Id == 0)
                _Role.InsertTimeStamp = DateTime.Now;
            // The update time is refreshed on every save. Both stamps use local time from
            // DateTime.Now.
            _Role.UpdateTimeStamp = DateTime.Now;
            // The submit must come first: it assigns the identity Id that Save then passes to
            // SetObjectId along with the pending logs.
            Factory<DataCMSDataContext>.SubmitChanges();
            _Role.Save();
        }



        #endregion
    }
}
