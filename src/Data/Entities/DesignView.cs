/*
 * Maps rows of dbo.DesignView to objects for LINQ to SQL, forming a tree in which each row belongs
 * to a site and a resource and may point at a parent row through ParentId. Column setters raise
 * PropertyChanging before and PropertyChanged after a real change, which lets the DataContext
 * track edits. Association setters keep the object reference, the other side's child set and the
 * foreign key column in step. Static helpers query through a Factory context, and deletion walks
 * the child tree depth first, marks rows and resources for removal, then submits.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
	[Table(Name = "dbo.DesignView")]
	public class DesignView : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		/// <summary>
		/// One shared instance with an empty property name is sent before every change, so
		/// listeners learn that something will change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

		private int _Id;

		private int _SiteId;

		private int _ResourceId;

		private System.Nullable<int> _ParentId;

		private System.Nullable<System.DateTime> _DateUploaded;

		private string _Version;

		private string _Comment;

		private bool _ShowToClient;

		/// <summary>
		/// Children of this row, meaning rows whose ParentId equals this Id.
		/// </summary>
		private EntitySet<DesignView> _DesignViews;

		/// <summary>
		/// The parent row that ParentId refers to.
		/// </summary>
		private EntityRef<DesignView> _DesignView1;

		private EntityRef<Resource> _Resource;

		private EntityRef<Site> _Site;

		public DesignView()
		{
			// The attach and detach callbacks run when a row is added to or removed from
			// DesignViews, so changing the set also sets or clears that child's parent and
			// ParentId.
			this._DesignViews = new EntitySet<DesignView>(new Action<DesignView>(this.attach_DesignViews), new Action<DesignView>(this.detach_DesignViews));
			this._DesignView1 = default(EntityRef<DesignView>);
			this._Resource = default(EntityRef<Resource>);
			this._Site = default(EntityRef<Site>);
		}

		/// <summary>
		/// The database assigns Id as an identity, and AutoSync.OnInsert copies it back after
		/// insert, so an unsaved object keeps Id 0 until submitted, which Save relies on.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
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
					// Once the Site reference is loaded or assigned, the key can only change
					// through the Site property; setting it here throws
					// ForeignKeyReferenceAlreadyHasValueException so the key and the reference
					// cannot disagree.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ResourceId", DbType="Int NOT NULL")]
		public int ResourceId
		{
			get
			{
				return this._ResourceId;
			}
			set
			{
				if ((this._ResourceId != value))
				{
					if (this._Resource.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ResourceId = value;
					this.SendPropertyChanged("ResourceId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ParentId", DbType="Int")]
		public System.Nullable<int> ParentId
		{
			get
			{
				return this._ParentId;
			}
			set
			{
				// Nullable comparison: changing null to 5, or 5 to null, counts as a change.
				if ((this._ParentId != value))
				{
					if (this._DesignView1.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._ParentId = value;
					this.SendPropertyChanged("ParentId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DateUploaded", DbType="DateTime")]
		public System.Nullable<System.DateTime> DateUploaded
		{
			get
			{
				return this._DateUploaded;
			}
			set
			{
				if ((this._DateUploaded != value))
				{
					this.SendPropertyChanging();
					this._DateUploaded = value;
					this.SendPropertyChanged("DateUploaded");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Version", DbType="VarChar(10)")]
		public string Version
		{
			get
			{
				return this._Version;
			}
			set
			{
				if ((this._Version != value))
				{
					this.SendPropertyChanging();
					this._Version = value;
					this.SendPropertyChanged("Version");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Comment", DbType="VarChar(250)")]
		public string Comment
		{
			get
			{
				return this._Comment;
			}
			set
			{
				if ((this._Comment != value))
				{
					this.SendPropertyChanging();
					this._Comment = value;
					this.SendPropertyChanged("Comment");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowToClient", DbType="Bit NOT NULL")]
		public bool ShowToClient
		{
			get
			{
				return this._ShowToClient;
			}
			set
			{
				if ((this._ShowToClient != value))
				{
					this.SendPropertyChanging();
					this._ShowToClient = value;
					this.SendPropertyChanged("ShowToClient");
				}
			}
		}
		
		/// <summary>
		/// One-to-many link from a row to its children, matching this Id to their ParentId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="DesignView_DesignView", Storage="_DesignViews", ThisKey="Id", OtherKey="ParentId")]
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
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="DesignView_DesignView", Storage="_DesignView1", ThisKey="ParentId", OtherKey="Id", IsForeignKey=true)]
		public DesignView DesignView1
		{
			get
			{
				return this._DesignView1.Entity;
			}
			set
			{
				DesignView previousValue = this._DesignView1.Entity;
				// The second test lets assigning null to a reference that was never loaded still
				// run, marking the reference as assigned.
				if (((previousValue != value) 
							|| (this._DesignView1.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removal from the old parent's set,
						// because Remove calls detach, which sets DesignView1 to null; with the
						// entity already null that nested call finds nothing to change and
						// returns.
						this._DesignView1.Entity = null;
						previousValue.DesignViews.Remove(this);
					}
					this._DesignView1.Entity = value;
					if ((value != null))
					{
						// Add calls attach, which sets DesignView1 to this same parent; the entity
						// is already set, so the nested call changes nothing.
						value.DesignViews.Add(this);
						// The field is written directly because the ParentId setter would throw
						// now that the reference is assigned; for a parent with Id 7 this leaves
						// ParentId 7.
						this._ParentId = value.Id;
					}
					else
					{
						this._ParentId = default(Nullable<int>);
					}
					this.SendPropertyChanged("DesignView1");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Resource_DesignView", Storage="_Resource", ThisKey="ResourceId", OtherKey="Id", IsForeignKey=true)]
		public Resource Resource
		{
			get
			{
				return this._Resource.Entity;
			}
			set
			{
				Resource previousValue = this._Resource.Entity;
				if (((previousValue != value) 
							|| (this._Resource.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Resource.Entity = null;
						// Same ordering as for the parent link: clear first so the callback from
						// the resource's set finds nothing to change.
						previousValue.DesignViews.Remove(this);
					}
					this._Resource.Entity = value;
					if ((value != null))
					{
						value.DesignViews.Add(this);
						this._ResourceId = value.Id;
					}
					else
					{
						// ResourceId is not nullable, so clearing the resource leaves it 0.
						this._ResourceId = default(int);
					}
					this.SendPropertyChanged("Resource");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_DesignView", Storage="_Site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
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
						previousValue.DesignViews.Remove(this);
					}
					this._Site.Entity = value;
					if ((value != null))
					{
						value.DesignViews.Add(this);
						this._SiteId = value.Id;
					}
					else
					{
						// As with Resource, a null site leaves SiteId 0.
						this._SiteId = default(int);
					}
					this.SendPropertyChanged("Site");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised by setters and by the attach and detach callbacks before any field changes.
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
        /// Runs when a row is added to this row's DesignViews; the row's DesignView1 setter then
        /// fills in ParentId.
        /// </summary>
        private void attach_DesignViews(DesignView entity)
        {
            this.SendPropertyChanging();
            entity.DesignView1 = this;
        }

        /// <summary>
        /// Runs when a row is removed from DesignViews; setting DesignView1 to null resets ParentId
        /// to null.
        /// </summary>
        private void detach_DesignViews(DesignView entity)
        {
            this.SendPropertyChanging();
            entity.DesignView1 = null;
        }

        /// <summary>
        /// Each helper makes a new Factory and reads its FactoryContext.
        /// </summary>
        public static List<DesignView> ListBySite(int SiteId)
        {
            var Service = new Factory();
            return Service.FactoryContext.DesignViews.Where(d => d.SiteId.Equals(SiteId)).ToList();
        }

        public static DesignView GetById(int id)
        {
            var Service = new Factory();
            // Runs one count query and then a second Single query; when no row matches it returns
            // a new unsaved DesignView with Id 0 instead of null.
            if (Service.FactoryContext.DesignViews.Where(d => d.Id.Equals(id)).Count() != 0)
                return Service.FactoryContext.DesignViews.Where(d => d.Id.Equals(id)).Single();
            else
                return new DesignView();
        }

        public static List<DesignView> BindDesignView(int SiteId)
        {
            var Service = new Factory();
            // Returns only the top-level rows of the site, those with no parent.
            return Service.FactoryContext.DesignViews.Where(d => d.ParentId.Equals(null) && d.SiteId.Equals(SiteId)).ToList();
        }

        public static List<DesignView> ListByParentId(int ParentId)
        {
            var Service = new Factory();
            return Service.FactoryContext.DesignViews.Where(d => d.ParentId != null && d.ParentId.Equals(ParentId)).ToList();
        }

        /// <summary>
        /// Looks the row up, queues it and its whole subtree for deletion, then writes everything
        /// in one SubmitChanges.
        /// </summary>
        public static void DeleteById(int id)
        {
            var result = GetById(id);
            DeleteDesignViews(result);
            Factory<DataCMSDataContext>.SubmitChanges();            
        }

        public static void DeleteDesignViews(DesignView dsg)
        {
            // Recursion goes depth first: each child's descendants, with their resources, are
            // queued before the child itself.
            foreach (var result in dsg.DesignViews)
            {
                DeleteDesignViews(result);
                Factory<DataCMSDataContext>.Remove(result);
                if (result.Resource != null) Factory<DataCMSDataContext>.Remove(result.Resource);
            }

            // The node and its uploaded file go in the same pending delete, written by
            // SubmitChanges; the file's stored bytes are deleted from the file store at once.
            Factory<DataCMSDataContext>.Remove(dsg);
            if (dsg.Resource != null) Factory<DataCMSDataContext>.Remove(dsg.Resource);
            // The file is deleted by key at once, before SubmitChanges runs in DeleteById.
            ralmeVio.Files.Data.Entities.Resource.Delete(dsg.ResourceId);
        }

        public static void Save(DesignView dsg)
        {
            var service = new Factory();
            // Id 0 marks an object not yet inserted; rows loaded earlier are saved through change
            // tracking when SubmitChanges runs.
            if (dsg.Id == 0) service.FactoryContext.DesignViews.InsertOnSubmit(dsg);
            Factory<DataCMSDataContext>.SubmitChanges();
        }

        public static List<DesignView> GetBySiteIdCriteria(string criteria)
        {
            // The criteria string is handed to AddCriteriaTree, and only rows with ShowToClient
            // set are kept.
            return new Factory().FactoryContext.DesignViews.AddCriteriaTree(criteria, true).Where(c => c.ShowToClient.Equals(true)).ToList();
        }
	}
}
