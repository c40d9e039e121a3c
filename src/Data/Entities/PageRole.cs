/*
 * Maps each dbo.PageRole row, which pairs a page with a role and carries view and edit flags, as a
 * LINQ to SQL entity. Every scalar setter first calls AddActionLog with the property name, old
 * value and new value, then raises the changing event, writes the field, raises the changed event
 * and calls CommitActionLog. The Page and Role setters keep the foreign key field and the other
 * side's PageRoles collection in step. Static helpers query through a new Factory context and
 * delete by id or by page, and Save hands the queued logs on.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.Log.DAO;


namespace ralmeVio.CMS.Data.Entities
{
	[Table(Name = "dbo.PageRole")]
	public class PageRole : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{

		#region Table Members

		/// <summary>
		/// One instance is shared by every SendPropertyChanging call, so no new event args object
		/// is made per change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int id;

		private int pageId;

		private int roleId;

		private bool viewAllowed;

		private bool editAllowed;

		private EntityRef<Page> page;

		private EntityRef<Role> _Role;

		#region Extensibility Method Definitions

		/// <summary>
		/// Every logging hook, this one included, tags its entry ActionType.Create, whether the row
		/// is new or not.
		/// </summary>
		private void OnIdChanging(int value)
		{
			AddActionLog("Id", Id, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnIdChanged()
		{
			CommitActionLog("Id");
		}

		private void OnPageIdChanging(int value)
		{
			AddActionLog("PageId", PageId, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnPageIdChanged()
		{
			CommitActionLog("PageId");
		}

		private void OnRoleIdChanging(int value)
		{
			AddActionLog("RoleId", RoleId, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnRoleIdChanged()
		{
			CommitActionLog("RoleId");
		}

		private void OnViewAllowedChanging(bool value)
		{
			AddActionLog("ViewAllowed", ViewAllowed, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnViewAllowedChanged()
		{
			CommitActionLog("ViewAllowed");
		}

		private void OnEditAllowedChanging(bool value)
		{
			AddActionLog("EditAllowed", EditAllowed, value, ralmeVio.Log.ActionType.Create);
		}

		private void OnEditAllowedChanged()
		{
			CommitActionLog("EditAllowed");
		}


		#endregion

		public PageRole()
		{
			page = default(EntityRef<Page>);
			_Role = default(EntityRef<Role>);
		}

		/// <summary>
		/// The database generates Id, and AutoSync.OnInsert reads it back after the insert, so Id
		/// stays 0 until changes are submitted.
		/// </summary>
		[Column(Name = "PageRoleId", Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// Assigning the value already held skips logging and both events.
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

		[Column(Storage = "pageId", DbType = "Int NOT NULL")]
		public int PageId
		{
			get
			{
				return this.pageId;
			}
			set
			{
				if ((this.pageId != value))
				{
					// Once Page is loaded or assigned, PageId can no longer be set directly and
					// this throws, so change the link through the Page property instead.
					if (this.page.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnPageIdChanging(value);
					this.SendPropertyChanging();
					this.pageId = value;
					this.SendPropertyChanged("PageId");
					this.OnPageIdChanged();
				}
			}
		}

		[Column(Storage = "roleId", DbType = "Int NOT NULL")]
		public int RoleId
		{
			get
			{
				return this.roleId;
			}
			set
			{
				if ((this.roleId != value))
				{
					// RoleId follows the same rule as PageId, this time tied to the Role
					// reference.
					if (this._Role.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnRoleIdChanging(value);
					this.SendPropertyChanging();
					this.roleId = value;
					this.SendPropertyChanged("RoleId");
					this.OnRoleIdChanged();
				}
			}
		}

		[Column(Storage = "viewAllowed", DbType = "Bit NOT NULL")]
		public bool ViewAllowed
		{
			get
			{
				return this.viewAllowed;
			}
			set
			{
				if ((this.viewAllowed != value))
				{
					this.OnViewAllowedChanging(value);
					this.SendPropertyChanging();
					this.viewAllowed = value;
					this.SendPropertyChanged("ViewAllowed");
					this.OnViewAllowedChanged();
				}
			}
		}

		[Column(Storage = "editAllowed", DbType = "Bit NOT NULL")]
		public bool EditAllowed
		{
			get
			{
				return this.editAllowed;
			}
			set
			{
				if ((this.editAllowed != value))
				{
					this.OnEditAllowedChanging(value);
					this.SendPropertyChanging();
					this.editAllowed = value;
					this.SendPropertyChanged("EditAllowed");
					this.OnEditAllowedChanged();
				}
			}
		}

		[Association(Name = "Page_PageRole", Storage = "page", ThisKey = "PageId", OtherKey = "Id", IsForeignKey = true)]
		public Page Page
		{
			get
			{
				return this.page.Entity;
			}
			set
			{
				Page previousValue = this.page.Entity;
				// The body also runs when the reference was never loaded, so a first assignment of
				// the same value, null included, still marks it assigned.
				if (((previousValue != value)
							|| (this.page.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.page.Entity = null;
						// Detaching from the old page's collection keeps both ends of the link
						// consistent.
						previousValue.PageRoles.Remove(this);
					}
					this.page.Entity = value;
					if ((value != null))
					{
						value.PageRoles.Add(this);
						// The field is written directly, because the PageId setter would throw now
						// that the reference holds a value. Assigning a Page whose Id is 5 sets
						// pageId to 5, and assigning null resets it to 0.
						this.pageId = value.Id;
					}
					else
					{
						this.pageId = default(int);
					}
					this.SendPropertyChanged("Page");
				}
			}
		}

		[Association(Name = "Role_PageRole", Storage = "_Role", ThisKey = "RoleId", OtherKey = "Id", IsForeignKey = true)]
		public Role Role
		{
			get
			{
				return this._Role.Entity;
			}
			set
			{
				Role previousValue = this._Role.Entity;
				// Same steps as the Page setter, applied to the Role link and roleId.
				if (((previousValue != value)
							|| (this._Role.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Role.Entity = null;
						previousValue.PageRoles.Remove(this);
					}
					this._Role.Entity = value;
					if ((value != null))
					{
						value.PageRoles.Add(this);
						this.roleId = value.Id;
					}
					else
					{
						this.roleId = default(int);
					}
					this.SendPropertyChanged("Role");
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
		/// LINQ to SQL change tracking listens for this event, so it has to fire before each field
		/// write.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		protected virtual void SendPropertyChanged(string propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// A new Factory is built on each call, and the returned query is deferred, so nothing runs
		/// until it is enumerated.
		/// </summary>
		public static IQueryable<PageRole> AllPageRoles()
		{
			var factory = new Factory<DataCMSDataContext>();
			return factory.FactoryContext.PageRoles;
		}

		public static PageRole GetPageRoleById(int iId)
		{
			IQueryable<PageRole> result = PageRole.AllPageRoles();
			result = from p in result
					 where p.Id == iId
					 select p;
			// Returns null when no row matches the id.
			return result.Take(1).SingleOrDefault();
		}

		public static void DelPageRoleById(int iId)
		{
			// If no row has this id, nothing is removed or submitted.
			PageRole objPageRole = PageRole.GetPageRoleById(iId);
			if (objPageRole != null)
			{
				Factory<DataCMSDataContext>.Remove(objPageRole);
				Factory<DataCMSDataContext>.SubmitChanges();
			}
		}
		public static void DelPageRoleByPage(int iPageID)
		{
			IQueryable<PageRole> result = PageRole.AllPageRoles();
			result = from p in result
					 where p.PageId == iPageID
					 select p;
			// Each matching row is removed and submitted on its own, so a failure partway leaves
			// the earlier rows deleted.
			foreach (PageRole objPageRole in result)
			{
				if (objPageRole != null)
				{
					Factory<DataCMSDataContext>.Remove(objPageRole);
					Factory<DataCMSDataContext>.SubmitChanges();
				}
			}
		}

		/// <summary>
		/// Save this object to the actual repository.
		/// </summary>
		internal void Save()
		{
			// Nothing is inserted or submitted here. Id, which is still 0 for a row not yet
			// inserted, goes to SetObjectId, and then AddLogsToCurrentTransaction runs.
			this.SetObjectId(Id);
			this.AddLogsToCurrentTransaction();
		}

	}
}
