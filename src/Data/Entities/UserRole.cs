/*
 * Maps rows of dbo.UserRole, which link a UserSite to a Role, to a LINQ to SQL entity with static
 * query and delete helpers. Column setters log each change through ActionLogBase in two steps
 * around the write and raise the notifications that LINQ to SQL change tracking listens to. The
 * Role and UserSite association setters update the other side's UserRoles collection and copy the
 * key into the raw field. Lookups read through a new Factory's FactoryContext, deletions go
 * through the static Factory<DataCMSDataContext>, and Save passes the Id to the log once a submit
 * has produced it.
 */
using System;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.Log;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UserRole")]
	public class UserRole : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged,  IIdentifier<int>
	{
		
		/// <summary>
		/// Shared because every PropertyChanging event in this class carries the same empty
		/// property name.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _UserSiteId;
		
		private int _RoleId;
		
		private System.Nullable<System.DateTime> _InsertTimeStamp;
		
		private System.Nullable<System.DateTime> _UpdateTimeStamp;
		
		/// <summary>
		/// Holds the loaded or assigned Role; once it has a value, RoleId can only change through
		/// the Role property.
		/// </summary>
		private EntityRef<Role> _Role;
		
		private EntityRef<UserSite> _UserSite;

		#region Define extensibility methods	
		/// <summary>
		/// Called while _Id still holds the old value, so the log entry pairs the old value with
		/// the incoming one.
		/// </summary>
		private void OnIdChanging(int value)
		{
			this.AddActionLog("Id", this.Id, value, ActionType.Update);
		}
		/// <summary>
		/// Commits the pending Id entry after the write; the other columns below follow the same
		/// Changing and Changed pair.
		/// </summary>
		private void OnIdChanged()
		{ this.CommitActionLog("Id"); }

		private void OnUserSiteIdChanging(int value)
		{
			this.AddActionLog("UserSiteId", this.UserSiteId, value, ActionType.Update);
		}
		private void OnUserSiteIdChanged()
		{ this.CommitActionLog("UserSiteId"); }

		private void OnRoleIdChanging(int value)
		{
			this.AddActionLog("RoleId", this.RoleId, value, ActionType.Update);
		}
		private void OnRoleIdChanged()
		{ this.CommitActionLog("RoleId"); }

		private void OnInsertTimeStampChanging(System.Nullable<System.DateTime> value)
		{
			this.AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ActionType.Update);
		}
		private void OnInsertTimeStampChanged()
		{ this.CommitActionLog("InsertTimeStamp"); }

		private void OnUpdateTimeStampChanging(System.Nullable<System.DateTime> value)
		{
			this.AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ActionType.Update);
		}
		private void OnUpdateTimeStampChanged()
		{ this.CommitActionLog("UpdateTimeStamp"); }
        #endregion
		
		public UserRole()
		{
			this._Role = default(EntityRef<Role>);
			this._UserSite = default(EntityRef<UserSite>);
		}
		
		/// <summary>
		/// Key generated by the database (the IDENTITY column); AutoSync.OnInsert copies it back
		/// into Id after insert, and Save depends on that.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="UserRoleId", Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// Equal values short-circuit, so re-assigning a column neither logs nor notifies.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserSiteId", DbType="Int NOT NULL")]
		public int UserSiteId
		{
			get
			{
				return this._UserSiteId;
			}
			set
			{
				if ((this._UserSiteId != value))
				{
					// LINQ to SQL throws here when UserSite is already loaded or assigned, so the
					// raw key cannot drift from the referenced user site.
					if (this._UserSite.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// The logging hook runs first, while UserSiteId still returns the previous
					// key, and the commit runs last, after the changed event.
					this.OnUserSiteIdChanging(value);
					this.SendPropertyChanging();
					this._UserSiteId = value;
					this.SendPropertyChanged("UserSiteId");
					this.OnUserSiteIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RoleId", DbType="Int NOT NULL")]
		public int RoleId
		{
			get
			{
				return this._RoleId;
			}
			set
			{
				if ((this._RoleId != value))
				{
					// Same guard as for UserSiteId: with a Role present, changing RoleId directly
					// throws instead of leaving the reference stale.
					if (this._Role.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnRoleIdChanging(value);
					this.SendPropertyChanging();
					this._RoleId = value;
					this.SendPropertyChanged("RoleId");
					this.OnRoleIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InsertTimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> InsertTimeStamp
		{
			get
			{
				return this._InsertTimeStamp;
			}
			set
			{
				// Comparison of nullable dates: assigning null to a null field is skipped, but
				// null to a value, or the reverse, counts as a change.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UpdateTimeStamp", DbType="DateTime")]
		public System.Nullable<System.DateTime> UpdateTimeStamp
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
		/// Association setter for Role; it writes _RoleId itself and so skips the RoleId guard and
		/// the RoleId log hooks.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Role_UserRole", Storage="_Role", ThisKey="RoleId", OtherKey="Id", IsForeignKey=true)]
		public Role Role
		{
			get
			{
				return this._Role.Entity;
			}
			set
			{
				Role previousValue = this._Role.Entity;
				// The body also runs when the value is unchanged if the reference was never
				// loaded, so the first assignment, even of null, always marks the reference as
				// assigned.
				if (((previousValue != value) 
							|| (this._Role.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared and this row leaves the old role's UserRoles
						// before the new role is attached.
						this._Role.Entity = null;
						previousValue.UserRoles.Remove(this);
					}
					this._Role.Entity = value;
					if ((value != null))
					{
						value.UserRoles.Add(this);
						// Direct field write: going through RoleId would throw, because _Role now
						// has an assigned value.
						this._RoleId = value.Id;
					}
					else
					{
						// With no role the key falls back to 0.
						this._RoleId = default(int);
					}
					this.SendPropertyChanged("Role");
				}
			}
		}
		
		/// <summary>
		/// Same pattern as Role, applied to UserSite, its UserRoles collection and UserSiteId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_UserRole", Storage="_UserSite", ThisKey="UserSiteId", OtherKey="Id", IsForeignKey=true)]
		public UserSite UserSite
		{
			get
			{
				return this._UserSite.Entity;
			}
			set
			{
				UserSite previousValue = this._UserSite.Entity;
				if (((previousValue != value) 
							|| (this._UserSite.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._UserSite.Entity = null;
						previousValue.UserRoles.Remove(this);
					}
					this._UserSite.Entity = value;
					if ((value != null))
					{
						value.UserRoles.Add(this);
						this._UserSiteId = value.Id;
					}
					else
					{
						this._UserSiteId = default(int);
					}
					this.SendPropertyChanged("UserSite");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before each write with the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Names the property that changed; this method is also raised by the association setters,
		/// which bypass the logging hooks.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// Runs the filter at once and returns all roles rows for the user site, or an empty list.
        /// </summary>
        public static System.Collections.Generic.List<UserRole> List(int userSiteId)
        {
            Factory factory = new Factory();
            var results = (from ur in factory.FactoryContext.UserRoles
                           where ur.UserSiteId.Equals(userSiteId)
                           select ur).ToList();
            return results;
            
        }


        /// <summary>
        /// Hands back the table without running it, so callers' filters are added to the SQL query.
        /// </summary>
        public static IQueryable<UserRole> AllUserRole()
        {
            Factory factory = new Factory();
            Table<UserRole> results = factory.FactoryContext.UserRoles;
            return results;
        }

        /// <summary>
        /// Take(1) caps the result at one row, so SingleOrDefault returns that row or null and
        /// cannot throw for several matches.
        /// </summary>
        public static UserRole GetUserRoleById(int iId)
        {

            var results = AllUserRole();
            results = results.Where(u => u.Id == iId);
            return results.Take(1).SingleOrDefault();
             
        }

        /// <summary>
        /// Same result as List: every row for the user site, materialised with ToList.
        /// </summary>
        public static List<UserRole> GetUserRoleByUserSite(int userSiteId)
        {
            Factory factory = new Factory();
            var results = from x in factory.FactoryContext.UserRoles
                          where x.UserSiteId == userSiteId
                          select x;
            return results.ToList();
        }


        /// <summary>
        /// A missing id is a no-op; otherwise the row is removed and submitted immediately.
        /// </summary>
        public static void DelUserRoleById(int iId)
        {
            UserRole item = GetUserRoleById(iId);
            if (item != null)
            {
                Factory<DataCMSDataContext>.Remove(item);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        /// <summary>
        /// Enumerating the query runs it, and each matching row gets its own Remove and
        /// SubmitChanges call inside the loop.
        /// </summary>
        public static void DelUserRoleByUserSite(int iUserSiteID)
        {
            var results = AllUserRole();
            results = results.Where(u => u.UserSiteId == iUserSiteID);
            foreach (UserRole obj in results)
            {
                if (obj != null)
                {
                    Factory<DataCMSDataContext>.Remove(obj);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// SetObjectId takes the current Id, so calling this before the row is submitted passes the
        /// unsaved value.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
	}
}
