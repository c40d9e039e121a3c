using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log.DAO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// List Template to Section Mapping Entity Representing the SectionTemplates Table
	/// </summary>
	[Table(Name = "dbo.SectionTemplates")]
	public class SectionTemplate : ActionLogBase, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IIdentifier<Guid>
	{
		#region Private Member Declarations
		/// <summary>
		/// One shared empty-name instance is reused for every PropertyChanging event, so listeners
		/// learn that something will change but not which property.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
		
		private System.Guid id;
		
		private int sectionId;
		
		private System.Guid listingTemplateId;
		
		private System.Nullable<int> weight;
		
		private EntityRef<Section> section;
		
		private EntityRef<ListTemplate> listingTemplate;
		#endregion

		#region Extensibility Method Definitions
		private void OnCreated()
		{
			// Each new mapping gets a fresh Guid at construction, and this is audited through the
			// Id setter.
			this.Id = Guid.NewGuid();
		}
		
		private void OnIdChanging(Guid value)
		{
			AddActionLog("Id", Id, value);
		}
		
		private void OnIdChanged()
		{
			CommitActionLog("Id");
		}
		
		private void OnSectionIdChanging(int value)
		{
			AddActionLog("SectionId", SectionId, value);
		}
		
		private void OnSectionIdChanged()
		{
			CommitActionLog("SectionId");
		}
		
		private void OnListingTemplateIdChanging(Guid value)
		{
			AddActionLog("ListingTemplateId", ListingTemplateId, value);
		}
		
		private void OnListingTemplateIdChanged()
		{
			CommitActionLog("ListingTemplateId");
		}
		
		private void OnWeightChanging(Nullable<int> value)
		{
			AddActionLog("Weight", Weight, value);
		}
		
		private void OnWeightChanged()
		{
			CommitActionLog("Weight");
		}
		#endregion
		/// <summary>
		/// Constructor for SectionTemplate Class
		/// </summary>
		public SectionTemplate()
		{
			this.section = default(EntityRef<Section>);
			this.listingTemplate = default(EntityRef<ListTemplate>);
			OnCreated();
		}
		#region Columns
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
		/// Property to contain the SectionId
		/// </summary>
		[Column(Storage = "sectionId", DbType = "Int NOT NULL")]
		public int SectionId
		{
			get
			{
				return this.sectionId;
			}
			set
			{
				if ((this.sectionId != value))
				{
					// Once the Section reference is loaded or assigned, the raw key cannot be set
					// directly and throws ForeignKeyReferenceAlreadyHasValueException. Change it
					// through Section instead.
					if (this.section.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSectionIdChanging(value);
					this.SendPropertyChanging();
					this.sectionId = value;
					this.SendPropertyChanged("SectionId");
					this.OnSectionIdChanged();
				}                
			}
		}
		
		/// <summary>
		/// Property to contain the ListingTemplateId
		/// </summary>
		[Column(Storage = "listingTemplateId", DbType = "UniqueIdentifier NOT NULL")]
		public System.Guid ListingTemplateId
		{
			get
			{
				return this.listingTemplateId;
			}
			set
			{
				if ((this.listingTemplateId != value))
				{
					// Once ListingTemplate is loaded or assigned, this key can only change through
					// that property. Setting it directly throws.
					if (this.listingTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnListingTemplateIdChanging(value);
					this.SendPropertyChanging();
					this.listingTemplateId = value;
					this.SendPropertyChanged("ListingTemplateId");
					this.OnListingTemplateIdChanged();
				}
			}
		}
		
		/// <summary>
		/// Property to contain the Weight
		/// </summary>
		[Column(Storage = "weight", DbType = "Int")]
		public Nullable<int> Weight
		{
			get
			{
				return this.weight;
			}
			set
			{
				// Nullable comparison, so going from null to 0 counts as a change and is audited.
				if ((this.weight != value))
				{
					this.OnWeightChanging(value);
					this.SendPropertyChanging();
					this.weight = value;
					this.SendPropertyChanged("Weight");
					this.OnWeightChanged();
				}
			}
		}
		#endregion

		#region Associations
		/// <summary>
		/// Entity Property for Section which maps to the SectionId column of the SectionTemplate table
		/// </summary>
		[Association(Name = "Section_SectionTemplate", Storage = "section", ThisKey = "SectionId", OtherKey = "Id", IsForeignKey = true)]
		public Section Section
		{
			get
			{
				return this.section.Entity;
			}
			set
			{
				Section previousValue = this.section.Entity;
				// Also proceeds when the reference has never been loaded, so assigning null still
				// marks it as assigned and resets sectionId.
				if (((previousValue != value) 
							|| (this.section.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.section.Entity = null;
						previousValue.SectionTemplates.Remove(this);
					}
					this.section.Entity = value;
					if ((value != null))
					{
						value.SectionTemplates.Add(this);
						// Writes the field directly, which skips the SectionId setter's exception
						// check and its audit entry.
						this.sectionId = value.Id;
					}
					else
					{
						// With no section, the key becomes 0.
						this.sectionId = default(int);
					}
					this.SendPropertyChanged("Section");
				}
			}
		}
		
		/// <summary>
		/// Entity Property for ListTemplate which maps to the ListingTemplateId column of the SectionTemplate table
		/// </summary>
		[Association(Name = "ListTemplate_SectionTemplate", Storage = "listingTemplate", ThisKey = "ListingTemplateId", OtherKey = "Id", IsForeignKey = true)]
		public ListTemplate ListingTemplate
		{
			get
			{
				return this.listingTemplate.Entity;
			}
			set
			{
				ListTemplate previousValue = this.listingTemplate.Entity;
				if (((previousValue != value) 
							|| (this.listingTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared first, so when the old template's detach
						// callback sets ListingTemplate to null again, that inner call finds
						// nothing to change.
						this.listingTemplate.Entity = null;
						previousValue.SectionTemplates.Remove(this);
					}
					this.listingTemplate.Entity = value;
					if ((value != null))
					{
						value.SectionTemplates.Add(this);
						this.listingTemplateId = value.Id;
					}
					else
					{
						// With no template, the key becomes Guid.Empty.
						this.listingTemplateId = default(System.Guid);
					}
					this.SendPropertyChanged("ListingTemplate");
				}
			}
		}
		#endregion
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
        /// <summary>
        /// SectionTemplate Query
        /// </summary>
        public static IQueryable<SectionTemplate> AllSectionTemplate()
        {
            Factory f = new Factory();
            var secTemp = f.FactoryContext.SectionTemplates;
            return secTemp;
        }

        /// <summary>
        /// Method to get the ListTemplates given the Section Id
        /// </summary>
        /// <param name="sectionId">Type - int - Section Id</param>
        /// <returns>List of ListTemplate</returns>
        public static List<ListTemplate> List(int sectionId)
        {
            var cache = new CacheUtil();
            // Results are cached per section. For section 12 the key is
            // "ralmeVio.CMS.Data.Entities.ListTemplate_12".
            var retVal = cache.GetFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName, sectionId), () =>
            {
                var templates = AllSectionTemplate()
                        .Where(st => st.SectionId == sectionId)
                        .OrderBy(lt => lt.Weight)
                        .Select(lt => lt.ListingTemplate)
                        .ToList();
                return templates;
            });
            return retVal;
        }

        /// <summary>
        /// Method to get the corresponding Section Templates given the Section Id
        /// </summary>
        /// <param name="secId">Type - int - Section Id</param>
        public static System.Collections.IEnumerable SectionTemplateSection(int secId)
        {
            Factory f = new Factory();
            var list = from s in f.FactoryContext.SectionTemplates where s.SectionId == secId select s;
            // The Section and ListingTemplate navigations are used inside the query, so they are
            // translated into the same SQL statement and not loaded per row.
            return list.Select(s => new
                                        {
                                            Section = s.Section.Title,
                                            ListTemp = s.ListingTemplate.Description,
                                            Id = s.Id,
                                            Weight = s.Weight
                                        }).ToList(); 
        }
        /// <summary>
        /// Method to get the SectionTemplate given the SectionTemplate Id
        /// </summary>
        /// <param name="listId">Type -Guid- SectionTemplate Id</param>
        /// <returns>SectionTemplate</returns>
        public static SectionTemplate GetSectionTemplateById(Guid listId)
        {
            return Factory<DataCMSDataContext>.GetEntity<SectionTemplate, Guid>(listId);
        }
        /// <summary>
        /// Method to save or update the Section Template
        /// </summary>
        /// <param name="Setid">Type - Guid - Section Template Id</param>
        /// <param name="Sectionid">Type - string - Section Template SectionId </param>
        /// <param name="TemplateId">Type - string - Section Template Template Id </param>
        /// <param name="weight">Type - string - Section Template Weight </param>
        public static void SaveorUpdate(Guid Setid, string Sectionid, string TemplateId, string weight)
        {
           
            SectionTemplate item = Factory<DataCMSDataContext>.GetEntityOrNew<SectionTemplate, Guid>(Setid);  
            int previousSectionId = item.SectionId;
            // int.Parse and new Guid throw on malformed input and on null. Nothing has been
            // submitted at that point.
            item.SectionId = int.Parse(Sectionid); 
            item.ListingTemplateId = new Guid(TemplateId);
            // Only an exactly empty string gives a NULL weight. Whitespace or null still reaches
            // int.Parse and throws.
            if (weight != string.Empty)
                item.Weight = int.Parse(weight);
            else
                item.Weight = null;
            // Changes are submitted before Save attaches the audit entries; then the template
            // lists (the key SectionTemplate.List reads) of the section and of the one it left are
            // evicted.
            Factory<DataCMSDataContext>.SubmitChanges();
            item.Save();
            new CacheUtil().RemoveFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName, item.SectionId));
            new CacheUtil().RemoveFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName, previousSectionId));
            
        }

        public static void DelSectionTemplateByID(Guid Id)
        {
            var secTemp = GetSectionTemplateById(Id);
            if (secTemp != null)
            {
                Factory<DataCMSDataContext>.Remove(secTemp);
                Factory<DataCMSDataContext>.SubmitChanges();

                CacheUtil cache = new CacheUtil();
                // The key uses the SectionId read from the deleted entity, which is still held in
                // memory after the submit.
                cache.RemoveFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName,secTemp.SectionId));
            }
        
        }
        /// <summary>
        /// Method to delete the SectionTemplates by SectionID
        /// </summary>
        /// <param name="iSectionID">Type - int - Section Id</param>
        public static void DelSectionTemplateBySection(int iSectionID) 
        {
            var secTemp = AllSectionTemplate();
            secTemp = secTemp.Where(s => s.SectionId == iSectionID);
            // Each row is removed and submitted on its own, so a failure partway leaves the
            // earlier deletions committed.
            foreach (var item in secTemp)
            {
                if (item != null)
                {
                    Factory<DataCMSDataContext>.Remove(item);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }

            CacheUtil cache = new CacheUtil();
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName, iSectionID));
        }

        /// <summary>
        /// Method to delete the Section template
        /// </summary>
        /// <param name="ListTemplateID">Type - Guid - ListTemplate Id</param>
        public static void DelSectionTemplateByListeTemplate(Guid ListTemplateID)
        {
            var ltTemp = AllSectionTemplate();
            ltTemp = ltTemp.Where(s => s.ListingTemplateId == ListTemplateID);
            foreach (var item in ltTemp)
            {
                if (item != null)
                {
                    Factory<DataCMSDataContext>.Remove(item);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
                // Clears the key for each row's own section, so a template used in several
                // sections clears each one.
                CacheUtil cache = new CacheUtil();
                cache.RemoveFromCache(string.Format("{0}_{1}", typeof(ListTemplate).FullName, item.SectionId));
            }

        }
        internal void Save()
        {
            // Ties the pending audit entries to this row's Id before they join the current
            // transaction.
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
    }
}
