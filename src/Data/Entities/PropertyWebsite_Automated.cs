/*
 * Maps one row of dbo.PropertyWebsites_Automated as a LINQ to SQL entity. The row holds package,
 * template, owner, parent-site, subdirectory, app pool, active flag, site and listings-criteria
 * settings. Every setter compares with the stored value and, only on a change, raises
 * PropertyChanging, writes the field and raises PropertyChanged with the property name. Get and
 * List read through a fresh Factory instance's FactoryContext, while Save and the static Delete
 * write through the static Factory<DataCMSDataContext>. Delete first looks the row up by id and
 * does nothing for ids of 0 or below or for ids with no row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Web.Caching;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.PropertyWebsites_Automated")]
	public class PropertyWebsite_Automated : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		/// <summary>
		/// One shared args object with an empty property name serves every PropertyChanging raise,
		/// so no allocation happens per change and listeners get no property name from it.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int _Id;
		
		private int _PackageId;

        private int _TemplateId;

        private bool _AgentWebsite;

        private int? _OwnerId;

        private string _DefaultParentSiteAlias;

        private string _DefaultParentSiteName;

        private string _SubDirectory;

        private string _AppPool;

        private bool _Active;

        private int _SiteId;

        private string _ListingsCriteria;
		
		public PropertyWebsite_Automated()
		{
		}
		
		/// <summary>
		/// Identity column filled by the database; AutoSync.OnInsert copies the generated value
		/// back after insert, so Save sees a non-zero Id on later calls.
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
		/// UpdateCheck.Never keeps this column out of the concurrency check that LINQ to SQL adds
		/// to updates, as with most columns here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PackageId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int PackageId
		{
			get
			{
				return this._PackageId;
			}
			set
			{
				if ((this._PackageId != value))
				{
					this.SendPropertyChanging();
					this._PackageId = value;
					this.SendPropertyChanged("PackageId");
				}
			}
		}
		
		/// <summary>
		/// The property is named TemplateId but is stored in the PWTemplateId column; having no
		/// UpdateCheck setting, it takes the default and, unlike the other non-key columns, takes
		/// part in concurrency checks on update.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="PWTemplateId", Storage="_TemplateId", DbType="Int NOT NULL")]
		public int TemplateId
		{
			get
			{
				return this._TemplateId;
			}
			set
			{
				if ((this._TemplateId != value))
				{
					this.SendPropertyChanging();
					this._TemplateId = value;
					this.SendPropertyChanged("TemplateId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AgentWebsite", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool AgentWebsite
		{
			get
			{
				return this._AgentWebsite;
			}
			set
			{
				if ((this._AgentWebsite != value))
				{
					this.SendPropertyChanging();
					this._AgentWebsite = value;
					this.SendPropertyChanged("AgentWebsite");
				}
			}
		}
		
		/// <summary>
		/// Comparison uses lifted != on int?, so null to null counts as no change while null to 0
		/// raises both events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_OwnerId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public int? OwnerId
		{
			get
			{
				return this._OwnerId;
			}
			set
			{
				if ((this._OwnerId != value))
				{
					this.SendPropertyChanging();
					this._OwnerId = value;
					this.SendPropertyChanged("OwnerId");
				}
			}
		}
		
		/// <summary>
		/// Strings compare by value, so assigning an equal but separate string raises no events and
		/// marks nothing changed.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DefaultParentSiteAlias", DbType="NVarChar(MAX) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string DefaultParentSiteAlias
		{
			get
			{
				return this._DefaultParentSiteAlias;
			}
			set
			{
				if ((this._DefaultParentSiteAlias != value))
				{
					this.SendPropertyChanging();
					this._DefaultParentSiteAlias = value;
					this.SendPropertyChanged("DefaultParentSiteAlias");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DefaultParentSiteName", DbType="NVarChar(250) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string DefaultParentSiteName
		{
			get
			{
				return this._DefaultParentSiteName;
			}
			set
			{
				if ((this._DefaultParentSiteName != value))
				{
					this.SendPropertyChanging();
					this._DefaultParentSiteName = value;
					this.SendPropertyChanged("DefaultParentSiteName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SubDirectory", DbType="NVarChar(50) NULL", UpdateCheck=UpdateCheck.Never)]
		public string SubDirectory
		{
			get
			{
				return this._SubDirectory;
			}
			set
			{
				if ((this._SubDirectory != value))
				{
					this.SendPropertyChanging();
					this._SubDirectory = value;
					this.SendPropertyChanged("SubDirectory");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AppPool", DbType="NVarChar(50) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string AppPool
		{
			get
			{
				return this._AppPool;
			}
			set
			{
				if ((this._AppPool != value))
				{
					this.SendPropertyChanging();
					this._AppPool = value;
					this.SendPropertyChanged("AppPool");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Active", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool Active
		{
			get
			{
				return this._Active;
			}
			set
			{
				if ((this._Active != value))
				{
					this.SendPropertyChanging();
					this._Active = value;
					this.SendPropertyChanged("Active");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SiteId", DbType="int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
					this.SendPropertyChanging();
					this._SiteId = value;
					this.SendPropertyChanged("SiteId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ListingsCriteria", DbType="NVarChar(MAX) NULL", UpdateCheck=UpdateCheck.Never)]
		public string ListingsCriteria
		{
			get
			{
				return this._ListingsCriteria;
			}
			set
			{
				if ((this._ListingsCriteria != value))
				{
					this.SendPropertyChanging();
					this._ListingsCriteria = value;
					this.SendPropertyChanged("ListingsCriteria");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Raised before the field is written, so a listener still sees the old value in place.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			PropertyChangingEventHandler h = this.PropertyChanging;
			if ((h != null))
			{
				h(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			// Copying the delegate first means an unsubscribe on another thread between the check
			// and the call cannot cause a null reference.
			PropertyChangedEventHandler h = this.PropertyChanged;
			if ((h != null))
			{
				h(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        /// <summary>
        /// Returns the row with the given id, or null when no row matches.
        /// </summary>
        public static PropertyWebsite_Automated Get(int id)
        {
            Factory factory = new Factory();
            return factory.FactoryContext.PropertyWebsites_Automated.Where(pwa => pwa.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// Loads every row of the table into a new list; an empty table gives an empty list, not
        /// null.
        /// </summary>
        public static List<PropertyWebsite_Automated> List()
        {
            Factory factory = new Factory();
            return factory.FactoryContext.PropertyWebsites_Automated.ToList();
        }

        public void Save()
        {
            // A new entity still has the default Id of 0, so it is inserted before the submit; an
            // already saved one only has its changes submitted.
            if (Id == 0)
                Factory<DataCMSDataContext>.Insert(this);

            Factory<DataCMSDataContext>.SubmitChanges();
        }

        public static void Delete(int id)
        {
            // Ids of 0 or below return without a query, and an id with no row is ignored, so
            // Delete gives no sign of whether anything was removed.
            if (id > 0)
            {
                var item = Get(id);
                if (item != null)
                {
                    // The item comes from Get's Factory instance but is removed and submitted
                    // through the static Factory<DataCMSDataContext>.
                    Factory<DataCMSDataContext>.Remove(item);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }
    }
}
