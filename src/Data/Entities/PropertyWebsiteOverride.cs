/*
 * Maps one row of dbo.PropertyWebsiteOverrides as a LINQ to SQL entity. Each row pairs a property
 * website and a page with a theme string and an optional template. Every setter acts only on a
 * real change: it raises PropertyChanging before writing and PropertyChanged after, so change
 * tracking still sees the old value at the first event. The three navigation properties keep their
 * foreign-key ids and the other side's PropertyWebsiteOverrides collections in step, while the raw
 * id setters refuse changes once the related entity is loaded or assigned. Get reads through a new
 * Factory instance; Save and Delete write through the static
 * Factory<DataContext.DataCMSDataContext>.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.PropertyWebsiteOverrides")]
	public class PropertyWebsiteOverride : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging raise,
		/// so nothing is allocated per change, but a listener cannot tell from it which property is
		/// about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _PropertyWebsiteId;
		
		private int _PageId;
		
		private string _Theme;
		
		private int? _TemplateId;
		
		private EntityRef<PropertyWebsite> _PropertyWebsite;
		
		private EntityRef<Page> _Page;
		
		private EntityRef<Template> _Template;
		
		public PropertyWebsiteOverride()
		{
			// Each association starts empty with HasLoadedOrAssignedValue false, which is what
			// lets the raw id setters below accept values on a new entity.
			this._PropertyWebsite = default(EntityRef<PropertyWebsite>);
			this._Page = default(EntityRef<Page>);
			this._Template = default(EntityRef<Template>);
		}
		
		/// <summary>
		/// Identity column filled by the database; AutoSync.OnInsert copies the generated value
		/// back after insert, and Save relies on an unsaved entity still holding 0 here.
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
		
		/// <summary>
		/// UpdateCheck.Never leaves this column out of optimistic concurrency checks, as with the
		/// other non-key columns in this class.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PropertyWebsiteId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PropertyWebsiteId
		{
			get
			{
				return this._PropertyWebsiteId;
			}
			set
			{
				if ((this._PropertyWebsiteId != value))
				{
					// Once PropertyWebsite has been loaded or assigned, the id must change through
					// that navigation property instead; for example, reading PropertyWebsite and
					// then setting PropertyWebsiteId from 3 to 5 throws here, leaving both at 3.
					if (this._PropertyWebsite.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PropertyWebsiteId = value;
					this.SendPropertyChanged("PropertyWebsiteId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PageId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PageId
		{
			get
			{
				return this._PageId;
			}
			set
			{
				if ((this._PageId != value))
				{
					if (this._Page.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PageId = value;
					this.SendPropertyChanged("PageId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Theme", DbType="VarChar(50) NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Theme
		{
			get
			{
				return this._Theme;
			}
			set
			{
				if ((this._Theme != value))
				{
					this.SendPropertyChanging();
					this._Theme = value;
					this.SendPropertyChanged("Theme");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TemplateId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public int? TemplateId
		{
			get
			{
				return this._TemplateId;
			}
			set
			{
				if ((this._TemplateId != value))
				{
					if (this._Template.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._TemplateId = value;
					this.SendPropertyChanged("TemplateId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsite_PropertyWebsiteOverride", Storage="_PropertyWebsite", ThisKey="PropertyWebsiteId", OtherKey="Id", IsForeignKey=true)]
		public PropertyWebsite PropertyWebsite
		{
			get
			{
				return this._PropertyWebsite.Entity;
			}
			set
			{
				PropertyWebsite previousValue = this._PropertyWebsite.Entity;
				// The setter also runs when the same entity is set again if nothing was loaded or
				// assigned yet, so the assignment still marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._PropertyWebsite.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before this override is taken out of the old
						// site's collection, so any call back into this setter during the removal
						// finds no previous value to remove again.
						this._PropertyWebsite.Entity = null;
						previousValue.PropertyWebsiteOverrides.Remove(this);
					}
					this._PropertyWebsite.Entity = value;
					if ((value != null))
					{
						value.PropertyWebsiteOverrides.Add(this);
						// Copying the related key keeps the column and the navigation property in
						// agreement; setting null instead drops the key to 0.
						this._PropertyWebsiteId = value.Id;
					}
					else
					{
						this._PropertyWebsiteId = default(int);
					}
					this.SendPropertyChanged("PropertyWebsite");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Page_PropertyWebsiteOverride", Storage="_Page", ThisKey="PageId", OtherKey="Id", IsForeignKey=true)]
		public Page Page
		{
			get
			{
				return this._Page.Entity;
			}
			set
			{
				Page previousValue = this._Page.Entity;
				if (((previousValue != value) 
							|| (this._Page.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Page.Entity = null;
						previousValue.PropertyWebsiteOverrides.Remove(this);
					}
					this._Page.Entity = value;
					if ((value != null))
					{
						value.PropertyWebsiteOverrides.Add(this);
						// Same pairing as for PropertyWebsite, here against the page's own
						// PropertyWebsiteOverrides collection.
						this._PageId = value.Id;
					}
					else
					{
						this._PageId = default(int);
					}
					this.SendPropertyChanged("Page");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteOverride", Storage="_Template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template Template
		{
			get
			{
				return this._Template.Entity;
			}
			set
			{
				Template previousValue = this._Template.Entity;
				if (((previousValue != value) 
							|| (this._Template.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._Template.Entity = null;
						previousValue.PropertyWebsiteOverrides.Remove(this);
					}
					this._Template.Entity = value;
					if ((value != null))
					{
						value.PropertyWebsiteOverrides.Add(this);
						this._TemplateId = value.Id;
					}
					else
					{
						// Template is optional, so clearing it stores null rather than 0 in the
						// nullable TemplateId column.
						this._TemplateId = default(Nullable<int>);
					}
					this.SendPropertyChanged("Template");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			// Copying the delegate first means a subscriber removed on another thread between the
			// null check and the call cannot cause a null reference.
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// Returns the first override matching both the website id and the page id, or null when
        /// none matches.
        /// </summary>
        public static PropertyWebsiteOverride Get(int propertyWesiteId, int pageId)
        {
            Factory factory = new Factory();
            return factory.FactoryContext.PropertyWebsiteOverrides.FirstOrDefault(pwo => pwo.PropertyWebsiteId == propertyWesiteId && pwo.PageId == pageId);
        }

        public void Save()
        {
            // An unsaved entity still has the default Id of 0, so it is inserted first; later
            // saves only submit pending changes.
            if (Id == 0)
                Factory<DataContext.DataCMSDataContext>.Insert(this);

            Factory<DataContext.DataCMSDataContext>.SubmitChanges();
        }

        public void Delete()
        {
                // Removal is submitted at once, so the row is deleted immediately rather than on a
                // later Save.
                Factory<DataContext.DataCMSDataContext>.Remove(this);
                Factory<DataContext.DataCMSDataContext>.SubmitChanges();
        }
    }
}
