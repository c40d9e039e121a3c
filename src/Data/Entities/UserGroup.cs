/*
 * Maps each row of the dbo.UserGroup table, which pairs a UserSite with a Group, to a LINQ to SQL
 * entity, and adds static helpers that look up and delete those rows. Every column setter passes
 * the property name, old value and new value to the ActionLogBase hooks before the write and
 * commits that entry after it, raising the change-notification events LINQ to SQL tracks in
 * between. The Group and UserSite association setters keep both ends of the relation and the
 * matching key field in step. Save reads the Id, so it belongs after a submit has filled in the
 * database key.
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
	/// <summary>
	/// Entity for dbo.UserGroup; the Id property satisfies IIdentifier&lt;int&gt;, and the logging
	/// members used below come from ActionLogBase.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.UserGroup")]
	public class UserGroup : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		/// <summary>
		/// One shared instance is enough because SendPropertyChanging always raises
		/// PropertyChanging with an empty property name, so nothing needs to be allocated per
		/// write.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _UserSiteId;
		
		private int _GroupId;
		
		private System.Nullable<System.DateTime> _InsertDate;
		
		private System.Nullable<System.DateTime> _LastUpdated;
		
		/// <summary>
		/// References for the two foreign keys; their HasLoadedOrAssignedValue flag decides whether
		/// the raw key setters below may still be used.
		/// </summary>
		private EntityRef<Group> _Group;
		
		private EntityRef<UserSite> _UserSite;

		#region Define extensibility methods
		/// <summary>
		/// Runs before the field is written, so this.Id still returns the old value; changing Id
		/// from 5 to 7 logs ("Id", 5, 7, Update).
		/// </summary>
		private void OnIdChanging(int value)
		{
			this.AddActionLog("Id", this.Id, value, ActionType.Update);
		}
		/// <summary>
		/// Runs only after the field holds the new value and closes the entry opened by the
		/// matching Changing hook; each column below repeats this pair.
		/// </summary>
		private void OnIdChanged()
		{ this.CommitActionLog("Id"); }

		private void OnUserSiteIdChanging(int value)
		{
			this.AddActionLog("UserSiteId", this.UserSiteId, value, ActionType.Update);
		}
		private void OnUserSiteIdChanged()
		{ this.CommitActionLog("UserSiteId"); }

		private void OnGroupIdChanging(int value)
		{
			this.AddActionLog("GroupId", this.GroupId, value, ActionType.Update);
		}
		private void OnGroupIdChanged()
		{ this.CommitActionLog("GroupId"); }

		private void OnInsertDateChanging(System.Nullable<System.DateTime> value)
		{
			this.AddActionLog("InsertDate", this.InsertDate, value, ActionType.Update);
		}
		private void OnInsertDateChanged()
		{ this.CommitActionLog("InsertDate"); }

		private void OnLastUpdatedChanging(System.Nullable<System.DateTime> value)
		{
			this.AddActionLog("LastUpdated", this.LastUpdated, value, ActionType.Update);
		}
		private void OnLastUpdatedChanged()
		{ this.CommitActionLog("LastUpdated"); }

		
		#endregion

		public UserGroup()
		{
			this._Group = default(EntityRef<Group>);
			this._UserSite = default(EntityRef<UserSite>);
		}
		
		/// <summary>
		/// The database generates this key, and AutoSync.OnInsert makes LINQ to SQL copy the
		/// generated value back into Id after an insert, which is the value Save later reads.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="UserGroupId", Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// Assigning the current value changes nothing, so no events fire and nothing is
				// logged.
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
					// Once the UserSite reference has been loaded or assigned, the key has to
					// change through the UserSite property; LINQ to SQL's exception keeps the id
					// and the reference from disagreeing.
					if (this._UserSite.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					// The order is hook, changing event, write, changed event, commit; the hook
					// and the changing event must come before the write so they still see the old
					// value.
					this.OnUserSiteIdChanging(value);
					this.SendPropertyChanging();
					this._UserSiteId = value;
					this.SendPropertyChanged("UserSiteId");
					this.OnUserSiteIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_GroupId", DbType="Int NOT NULL")]
		public int GroupId
		{
			get
			{
				return this._GroupId;
			}
			set
			{
				if ((this._GroupId != value))
				{
					if (this._Group.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnGroupIdChanging(value);
					this.SendPropertyChanging();
					this._GroupId = value;
					this.SendPropertyChanged("GroupId");
					this.OnGroupIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_InsertDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> InsertDate
		{
			get
			{
				return this._InsertDate;
			}
			set
			{
				// Nullable comparison: null to a date or one date to another counts as a change,
				// while null to null is skipped.
				if ((this._InsertDate != value))
				{
					this.OnInsertDateChanging(value);
					this.SendPropertyChanging();
					this._InsertDate = value;
					this.SendPropertyChanged("InsertDate");
					this.OnInsertDateChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastUpdated", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastUpdated
		{
			get
			{
				return this._LastUpdated;
			}
			set
			{
				if ((this._LastUpdated != value))
				{
					this.OnLastUpdatedChanging(value);
					this.SendPropertyChanging();
					this._LastUpdated = value;
					this.SendPropertyChanged("LastUpdated");
					this.OnLastUpdatedChanged();
				}
			}
		}
		
		/// <summary>
		/// This setter writes _GroupId directly instead of going through GroupId, so neither the
		/// foreign-key guard nor the GroupId log hooks run for it.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Group_UserGroup", Storage="_Group", ThisKey="GroupId", OtherKey="Id", IsForeignKey=true)]
		public Group Group
		{
			get
			{
				return this._Group.Entity;
			}
			set
			{
				Group previousValue = this._Group.Entity;
				// The second test lets the body run even for an unchanged value if the reference
				// was never loaded; setting Group to null on a fresh entity still marks the
				// reference assigned and sets GroupId to 0.
				if (((previousValue != value) 
							|| (this._Group.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// Detaches this row from the previous group on both sides: first the
					// reference, then that group's UserGroups collection.
					if ((previousValue != null))
					{
						this._Group.Entity = null;
						previousValue.UserGroups.Remove(this);
					}
					this._Group.Entity = value;
					if ((value != null))
					{
						value.UserGroups.Add(this);
						// Written to the field because the GroupId setter would now throw, since
						// _Group has just been assigned.
						this._GroupId = value.Id;
					}
					else
					{
						// Clearing the group resets the key to 0.
						this._GroupId = default(int);
					}
					this.SendPropertyChanged("Group");
				}
			}
		}
		
		/// <summary>
		/// Works like Group, but keeps UserSite.UserGroups and UserSiteId in step.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="UserSite_UserGroup", Storage="_UserSite", ThisKey="UserSiteId", OtherKey="Id", IsForeignKey=true)]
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
						previousValue.UserGroups.Remove(this);
					}
					this._UserSite.Entity = value;
					if ((value != null))
					{
						value.UserGroups.Add(this);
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
		/// The userId argument is compared with the UserSiteId column; the result is the first row
		/// matching both ids, or null when none match.
		/// </summary>
		public static UserGroup GetByUserIdGroupId(int userId, int groupId)
        {
            Factory factory = new Factory();
            var results = (from ug in factory.FactoryContext.UserGroups
                           where ug.GroupId.Equals(groupId) && ug.UserSiteId.Equals(userId)
                           select ug);
            return results.FirstOrDefault();
        }

        /// <summary>
        /// ToList runs the query at once and returns every row for the user site, or an empty list.
        /// </summary>
        public static System.Collections.Generic.List<UserGroup> List(int userSiteId)
        {
            Factory factory = new Factory();
            var results = (from ug in factory.FactoryContext.UserGroups
                           where ug.UserSiteId.Equals(userSiteId)
                           select ug).ToList();
            return results;
        }


        /// <summary>
        /// Returns the table itself without running it, so Where clauses added by callers become
        /// part of the SQL query.
        /// </summary>
        public static IQueryable<UserGroup> AllUserGroup()
        {
            Factory factory = new Factory();
            Table<UserGroup> results = factory.FactoryContext.UserGroups;
            return results;
        }

        /// <summary>
        /// Take(1) followed by FirstOrDefault yields the row with that key, or null.
        /// </summary>
        public static UserGroup GetUserGroupById(int iId)
        {
            var results = AllUserGroup();
            results = results.Where(u => u.Id == iId);
            return results.Take(1).FirstOrDefault(); 
        }

        /// <summary>
        /// Uses the same filter as List; both return all rows for the user site as a list.
        /// </summary>
        public static List<UserGroup> GetUserGroupByUserSite(int userSiteId)
        {
            Factory factory = new Factory();
            var results = from x in factory.FactoryContext.UserGroups
                          where x.UserSiteId == userSiteId
                          select x;
            return results.ToList();
        }

        /// <summary>
        /// Does nothing when no row has the id; otherwise it removes the row through
        /// Factory&lt;DataCMSDataContext&gt; and submits at once.
        /// </summary>
        public static void DelUserGroupById(int iId)
        {
            UserGroup item = GetUserGroupById(iId);
            if (item != null)
            {
                Factory<DataCMSDataContext>.Remove(item);
                Factory<DataCMSDataContext>.SubmitChanges();
            } 
        }


        /// <summary>
        /// The query runs when the foreach starts, and SubmitChanges is called once per matching
        /// row inside the loop, so an empty result submits nothing.
        /// </summary>
        public static void DelUserGroupByUserSite(int iUserSiteID)
        {
            var results = AllUserGroup();
            results = results.Where(u => u.UserSiteId == iUserSiteID);
            foreach (UserGroup obj in results)
            {
                if (obj != null)
                {
                    Factory<DataCMSDataContext>.Remove(obj);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Loads every row for the user site into memory and returns true when any of them has
        /// GroupId 13; a user site with no rows gives false.
        /// </summary>
        public static bool HasAdminRights(int userSiteId)
        {
            bool checker = false;
            checker = GetUserGroupByUserSite(userSiteId).Any(ug => ug.GroupId == 13);
            return checker;
        }

        /// <summary>
        /// Reads Id, so for a new row it must follow SubmitChanges, which fills in the generated
        /// key; SaveChange in UserSetting calls its own Save in that order.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
		
	}
}
