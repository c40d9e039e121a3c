using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log.DAO;
using System;
using System.Collections;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// List Template Entity Representing the ListingTemplate Table
	/// </summary>
	[Serializable]
	[Table(Name = "dbo.ListingTemplate")]
	public class ListTemplate : ActionLogBase, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IIdentifier<Guid>
	{
	   
		/// <summary>
		/// One shared empty-name instance is reused for every PropertyChanging event, so listeners
		/// learn that something will change but not which property.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(string.Empty);
		
		private System.Guid id;
		
		private string description;
		
		private string itemTemplatePath;

		private string alternateItemTemplatePath;

		private string expression;

        /// <summary>
        /// Collection property representing the corresponding ApplicationListingTemplate Entity Set
        /// </summary>
        private EntitySet<ApplicationListTemplate> applicationListingTemplates;

		/// <summary>
		/// Collection property representing the corresponding SectionTemplate Entity Set
		/// </summary>
		private EntitySet<SectionTemplate> sectionTemplates;
		
		#region Extensibility Method Definitions
		private void OnCreated()
		{
			// Each new instance gets a fresh Guid when it is built, so an entity from
			// GetEntityOrNew already has a key. The assignment goes through the Id setter, so it
			// is audited like any other change.
			this.Id = Guid.NewGuid();
		}
		
		private void OnIdChanging(Guid value)
		{
			// Records the old value, read through the getter, and the new one. The setter calls
			// this only when the value really differs.
			AddActionLog("Id", Id, value);
		}
		
		private void OnIdChanged()
		{
			CommitActionLog("Id");
		}
		
		private void OnDescriptionChanging(string value)
		{
			AddActionLog("Description", Description, value);
		}
		
		private void OnDescriptionChanged()
		{
			CommitActionLog("Description");
		}
		
		private void OnItemTemplatePathChanging(string value)
		{
			AddActionLog("ItemTemplatePath", ItemTemplatePath, value);
		}
		
		private void OnItemTemplatePathChanged()
		{
			CommitActionLog("ItemTemplatePath");
		}

        private void OnAlternateItemTemplatePathChanging(string value)
        {
            AddActionLog("AlternateItemTemplatePath", AlternateItemTemplatePath, value);
        }

        private void OnAlternateItemTemplatePathChanged()
        {
            CommitActionLog("AlternateItemTemplatePath");
        }

        private void OnExpressionChanging(string value)
        {
            AddActionLog("Expression", Expression, value);
        }

        private void OnExpressionChanged()
        {
            CommitActionLog("Expression");
        }
		#endregion
		/// <summary>
		/// Constructor for ListTemplate Class
		/// </summary>
		public ListTemplate()
		{
			// The attach and detach callbacks keep each child's ListingTemplate back-reference in
			// step with membership in these sets.
			this.applicationListingTemplates = new EntitySet<ApplicationListTemplate>(new Action<ApplicationListTemplate>(this.attachapplicationListingTemplates), new Action<ApplicationListTemplate>(this.detachapplicationListingTemplates));
			this.sectionTemplates = new EntitySet<SectionTemplate>(new Action<SectionTemplate>(this.attachsectionTemplates), new Action<SectionTemplate>(this.detachsectionTemplates));
			OnCreated();
		}
		
        /// <summary>
        /// Property to contain the Id
        /// </summary>
        [Column(Storage = "id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
		public System.Guid Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// Assigning an equal value returns here, so it writes no audit entry and raises no
				// change events.
				if ((this.id != value))
				{
					// The order matters. The changing hook reads the old value, so it must run
					// before the field is written, and the changed hook commits the entry
					// afterwards.
					this.OnIdChanging(value);
					// Must fire before the write, so a tracking DataContext can take its
					// original-value snapshot for the UPDATE.
					this.SendPropertyChanging();
					this.id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
        /// <summary>
        /// Property to contain the Description
        /// </summary>
        [Column(Storage = "description", DbType = "NVarChar(256)")]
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
        /// Property to contain the ItemTemplatePath
        /// </summary>
        [Column(Storage = "itemTemplatePath", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
		public string ItemTemplatePath
		{
			get
			{
				return this.itemTemplatePath;
			}
			set
			{
				if ((this.itemTemplatePath != value))
				{
					this.OnItemTemplatePathChanging(value);
					this.SendPropertyChanging();
					this.itemTemplatePath = value;
					this.SendPropertyChanged("ItemTemplatePath");
					this.OnItemTemplatePathChanged();
				}
			}
		}

        /// <summary>
        /// Property to contain the AlternateItemTemplatePath
        /// </summary>
        [Column(Storage = "alternateItemTemplatePath", DbType = "NVarChar(256)")]
        public string AlternateItemTemplatePath
        {
            get
            {
                return this.alternateItemTemplatePath;
            }
            set
            {
                if ((this.alternateItemTemplatePath != value))
                {
                    this.OnAlternateItemTemplatePathChanging(value);
                    this.SendPropertyChanging();
                    this.alternateItemTemplatePath = value;
                    this.SendPropertyChanged("AlternateItemTemplatePath");
                    this.OnAlternateItemTemplatePathChanged();
                }
            }
        }

        /// <summary>
        /// Property to contain the Expression
        /// </summary>
        [Column(Storage = "expression", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string Expression
        {
            get
            {
                return this.expression;
            }
            set
            {
                if ((this.expression != value))
                {
                    this.OnExpressionChanging(value);
                    this.SendPropertyChanging();
                    this.expression = value;
                    this.SendPropertyChanged("Expression");
                    this.OnExpressionChanged();
                }
            }
        }

        /// <summary>
        /// Collection property representing the corresponding ApplicationListingTemplate Entity Set
        /// </summary>
        [Association(Name = "ListTemplate_ApplicationListTemplate", Storage = "applicationListingTemplates", ThisKey = "Id", OtherKey = "ListingTemplateId")]
        public EntitySet<ApplicationListTemplate> ApplicationListingTemplates
        {
            get
            {
                return this.applicationListingTemplates;
            }
            set
            {
                // Assign replaces the contents of the tracked set, not the reference, so the
                // attach and detach callbacks run for each entity added or removed.
                this.applicationListingTemplates.Assign(value);
            }
        }
		
		/// <summary>
		/// Collection property representing the corresponding SectionTemplate Entity Set
		/// </summary>
		[Association(Name = "ListTemplate_SectionTemplate", Storage = "sectionTemplates", ThisKey = "Id", OtherKey = "ListingTemplateId")]
		public EntitySet<SectionTemplate> SectionTemplates
		{
			get
			{
				return this.sectionTemplates;
			}
			set
			{
				this.sectionTemplates.Assign(value);
			}
		}

		#region INotifyPropertyChanging Members

		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        /// <summary>
        /// SendPropertyChanging Method
        /// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((PropertyChanging != null))
			{
				PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		#endregion
		#region INotifyPropertyChanged Members

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SendPropertyChanged Method
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((PropertyChanged != null))
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion
		
		#region Association Attach and Detach Methods
        /// <summary>
        /// Method to attach the Entity to the corresponding Collection
        /// </summary>
        /// <param name="entity">Instance of the corresponding ApllicationListingTemplate Entity</param>
        private void attachapplicationListingTemplates(ApplicationListTemplate entity)
        {
            this.SendPropertyChanging();
            // The child's setter also copies this Id into its ListingTemplateId.
            entity.ListingTemplate = this;
        }
		
        /// <summary>
        /// Method to detach the Entity from the corresponding Collection
        /// </summary>
        /// <param name="entity">Instance of the corresponding ApllicationListingTemplate Entity</param>
        private void detachapplicationListingTemplates(ApplicationListTemplate entity)
        {
            this.SendPropertyChanging();
            entity.ListingTemplate = null;
        }
		
		/// <summary>
		/// Method to attach the Entity to the corresponding Collection
		/// </summary>
		/// <param name="entity">Instance of the corresponding SectionTemplate Entity</param>
		private void attachsectionTemplates(SectionTemplate entity)
		{
			this.SendPropertyChanging();
			entity.ListingTemplate = this;
		}
		
		/// <summary>
		/// Method to detach the Entity from the corresponding Collection
		/// </summary>
		/// <param name="entity">Instance of the corresponding SectionTemplate Entity</param>
		private void detachsectionTemplates(SectionTemplate entity)
		{
			this.SendPropertyChanging();
			entity.ListingTemplate = null;
		}
		#endregion



        public static System.Collections.IEnumerable BindListingTemplate()
        {
            Factory f = new Factory();
            // The result is materialized with ToList, so the query runs here and not later when a
            // control binds to the result.
            return f.FactoryContext.ListTemplates.Select(lt => new
            {
                Id = lt.Id.ToString(),
                Name = lt.Description
            }).OrderBy(lt => lt.Name).ToList();

        } 
       
       //get a list of listing templates
       public static System.Collections.IEnumerable ListingTemplateList()
        {
            Factory f = new Factory();
            return f.FactoryContext.ListTemplates.Select(t => new
            {
                Id = t.Id.ToString(),
                Description = t.Description,
                Path = t.ItemTemplatePath
            }).OrderBy(t => t.Description).ToList(); 
        }
        /// <summary>
        /// Method to get the Listing Template given the ListTemplate Id
        /// </summary>
        /// <param name="ltId">Type -Guid- ListTemplate Id</param>
        /// <returns>ListTemplate</returns>
        public static ListTemplate GetListingTemplatebyId(Guid ltId)
        {
            return Factory<DataCMSDataContext>.GetEntity<ListTemplate, Guid>(ltId);
        }

        /// <summary>
        /// Method to save or update the Listing Template
        /// </summary>
        /// <param name="ltId">Type - Guid - Listing Template Id</param>
        /// <param name="desc">Type - string - Listing Template Description </param>
        /// <param name="path">Type - string - Listing Template Item Template Path </param>
        /// <param name="altpath">Type - string - Listing Template Alternate Item Template Path </param>
        /// <param name="exp">Type - string - Listing Template Expression </param>
        public static void SaveorUpdate(Guid ltId, string desc, string path, string altpath, string exp)
        {
            ListTemplate item = Factory<DataCMSDataContext>.GetEntityOrNew<ListTemplate, Guid>(ltId);
            item.Description = desc;
            item.ItemTemplatePath = path;
            // A null or empty alternate path is stored as NULL, never as an empty string.
            if(!string.IsNullOrEmpty(altpath))
                item.AlternateItemTemplatePath = altpath;
            else
                item.AlternateItemTemplatePath = null; 
            // ItemTemplatePath and Expression map to NOT NULL columns, so a null path or exp
            // cannot be stored.
            item.Expression = exp;
            // Changes are submitted first. Save then attaches the audit entries collected by the
            // setters above. Every section's and site's cached template list may hold the template.
            Factory<DataCMSDataContext>.SubmitChanges();
            item.Save();
            new CacheUtil().RemoveFromCacheStartingWith(typeof(ListTemplate).FullName + "_");
        }
        public static IQueryable<ListTemplate> AllListTemplate()
        {
            Factory f = new Factory();
            var listTemp = f.FactoryContext.ListTemplates;
            return listTemp;
        }
        internal void Save()
        {
            // Ties the pending audit entries to this row's Id before they join the current
            // transaction.
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
        public static ListTemplate GetListTemplateById(Guid Id)
        {
            var listTempTakeOne = AllListTemplate();
            listTempTakeOne = from u in listTempTakeOne where u.Id == Id select u;
            // Returns null when no row has this Id.
            return listTempTakeOne.Take(1).SingleOrDefault();
        }
        public static void DelListTemplateById(Guid Id)
        {
            var listTem = GetListingTemplatebyId(Id);
            if (listTem != null)
            {
                // Section mappings point at this template through ListingTemplateId. They are
                // deleted and submitted before the template itself is removed.
                SectionTemplate.DelSectionTemplateByListeTemplate(Id);  //delete the child fisrt then then the parent
                Factory<DataCMSDataContext>.Remove(listTem);
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            // This runs even when no template was found. The key is the type's full name, an
            // underscore and the Id.
            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, Id));
            
        }
    }
}
