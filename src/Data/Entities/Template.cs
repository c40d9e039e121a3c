/*
 * Maps the dbo.Template table as a LINQ to SQL entity and adds the static queries, paging and save
 * and delete helpers that the CMS uses for templates. Setters for the Id, Name, BasePath and
 * timestamp columns record the old and new value in the action log before the field changes and
 * commit that entry once the changed event has been raised. The child collections use attach and
 * detach callbacks to keep each child's back reference in step. Saving submits changes first, so
 * the database has assigned the Id, then stamps the pending logs with that Id, and finally evicts
 * the per-id cache entry that GetTemplateById fills.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Web;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.DataCore.Operators;
using ralmeVio.DataCore.ValueProviders;
using ralmeVio.Log;
using ralmeVio.Log.DAO;

namespace ralmeVio.CMS.Data.Entities
{
	[Table(Name="dbo.Template")]
	public class Template : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// event, so listeners are told that something is about to change but not which property.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int id;
		
		private string name;
		
		private string basePath;
		
		private System.DateTime insertTimeStamp;
		
		private System.DateTime updateTimeStamp;
		
		/// <summary>
		/// Foreign key column for the owning site. It is nullable, so a template may belong to no
		/// site, and such rows never match the site filters below.
		/// </summary>
		private System.Nullable<int> siteId;
		
		private EntitySet<Page> pages;
		
		private EntitySet<Site> sites;
		
		private EntitySet<PropertyWebsite> propertyWebsites;

		private EntitySet<PropertyWebsiteOverride> propertyWebsiteOverrides;

		private EntitySet<PropertyWebsiteTemplate> propertyWebsiteTemplates;

		private EntitySet<PropertyWebsiteTemplate> propertyWebsitePopupTemplates;

		private EntitySet<PropertyWebsiteTemplate> propertyWebsiteHomeTemplates;

		private EntitySet<PlaceHolder> placeHolders;

		/// <summary>
		/// Reference to the owning Site. Once it holds a loaded or assigned value, setting SiteId
		/// directly throws.
		/// </summary>
		private EntityRef<Site> site;

	    #region action log

        /// <summary>
        /// Runs before the field is assigned, so this.Id still returns the old value. That value is
        /// logged under the key "Id" together with the incoming one; OnIdChanged then commits the
        /// entry under the same key.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", this.Id, value, ActionType.Update);
        }

        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        private void OnNameChanging(string value)
        {
            AddActionLog("Name", this.Name, value, ActionType.Update);
        }

        private void OnNameChanged()
        {
            CommitActionLog("Name");
        }

        private void OnBasePathChanging(string value)
        {
            AddActionLog("BasePath", this.BasePath, value, ActionType.Update);
        }

        private void OnBasePathChanged()
        {
            CommitActionLog("BasePath");
        }

        private void OnInsertTimeStampChanging(System.DateTime value)
        {
            AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ActionType.Update);
        }

        private void OnInsertTimeStampChanged()
        {
            CommitActionLog("InsertTimeStamp");
        }

        private void OnUpdateTimeStampChanging(System.DateTime value)
        {
            AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ActionType.Update);
        }

        private void OnUpdateTimeStampChanged()
        {
            CommitActionLog("UpdateTimeStamp");
        }
        #endregion
		
		/// <summary>
		/// Each EntitySet gets attach and detach callbacks, so adding a child to a collection sets
		/// the child's back reference to this template, and removing it sets that reference to
		/// null.
		/// </summary>
		public Template()
		{
			this.pages = new EntitySet<Page>(new Action<Page>(this.attachpages), new Action<Page>(this.detachpages));
			this.sites = new EntitySet<Site>(new Action<Site>(this.attachsites), new Action<Site>(this.detachsites));
			this.propertyWebsites = new EntitySet<PropertyWebsite>(new Action<PropertyWebsite>(this.attachpropertyWebsites), new Action<PropertyWebsite>(this.detachpropertyWebsites));
			this.propertyWebsiteOverrides = new EntitySet<PropertyWebsiteOverride>(new Action<PropertyWebsiteOverride>(this.attachpropertyWebsiteOverrides), new Action<PropertyWebsiteOverride>(this.detachpropertyWebsiteOverrides));
			this.propertyWebsiteTemplates = new EntitySet<PropertyWebsiteTemplate>(new Action<PropertyWebsiteTemplate>(this.attachpropertyWebsiteTemplates), new Action<PropertyWebsiteTemplate>(this.detachpropertyWebsiteTemplates));
			this.propertyWebsitePopupTemplates = new EntitySet<PropertyWebsiteTemplate>(new Action<PropertyWebsiteTemplate>(this.attachpropertyWebsitePopupTemplates), new Action<PropertyWebsiteTemplate>(this.detachpropertyWebsitePopupTemplates));
			this.propertyWebsiteHomeTemplates = new EntitySet<PropertyWebsiteTemplate>(new Action<PropertyWebsiteTemplate>(this.attachpropertyWebsiteHomeTemplates), new Action<PropertyWebsiteTemplate>(this.detachpropertyWebsiteHomeTemplates));
			this.placeHolders = new EntitySet<PlaceHolder>(new Action<PlaceHolder>(this.attachplaceHolders), new Action<PlaceHolder>(this.detachplaceHolders));
			// The site reference starts out neither loaded nor assigned, which is what allows
			// SiteId to be set on a new instance.
			this.site = default(EntityRef<Site>);
		}
		
		/// <summary>
		/// Identity primary key. AutoSync.OnInsert copies the value the database generated back
		/// into this field after an insert, and SaveChanges relies on that to return the new Id.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="TemplateId", Storage="id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// An unchanged value skips both logging and notification. Otherwise the steps run
				// as: log the old and new values, raise changing, assign, raise changed, then
				// commit the log entry.
				if ((this.id != value))
				{
				    OnIdChanging(value);
					this.SendPropertyChanging();
					this.id = value;
					this.SendPropertyChanged("Id");
                    OnIdChanged();
                }
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="name", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				// Strings are compared by value, so assigning equal text, or null over null,
				// records nothing.
				if ((this.name != value))
				{
				    OnNameChanging(value);
					this.SendPropertyChanging();
					this.name = value;
					this.SendPropertyChanged("Name");
                    OnNameChanged();
                }
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="basePath", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
		public string BasePath
		{
			get
			{
				return this.basePath;
			}
			set
			{
				if ((this.basePath != value))
				{
				    OnBasePathChanging(value);
					this.SendPropertyChanging();
					this.basePath = value;
					this.SendPropertyChanged("BasePath");
                    OnBasePathChanged();
                }
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="insertTimeStamp", DbType="DateTime NOT NULL")]
		public System.DateTime InsertTimeStamp
		{
			get
			{
				return this.insertTimeStamp;
			}
			set
			{
				if ((this.insertTimeStamp != value))
				{
				    OnInsertTimeStampChanging(value);
					this.SendPropertyChanging();
					this.insertTimeStamp = value;
					this.SendPropertyChanged("InsertTimeStamp");
                    OnInsertTimeStampChanged();
                }
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="updateTimeStamp", DbType="DateTime NOT NULL")]
		public System.DateTime UpdateTimeStamp
		{
			get
			{
				return this.updateTimeStamp;
			}
			set
			{
				// For example, saving an existing template sets this property to DateTime.Now,
				// which always differs from the stored value, so every such save adds an
				// UpdateTimeStamp log entry.
				if ((this.updateTimeStamp != value))
				{
                    OnUpdateTimeStampChanging(value);
					this.SendPropertyChanging();
					this.updateTimeStamp = value;
					this.SendPropertyChanged("UpdateTimeStamp");
                    OnUpdateTimeStampChanged();
				}
			}
		}
		
		/// <summary>
		/// The setter for this column records no action log entry.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="siteId", DbType="Int")]
		public System.Nullable<int> SiteId
		{
			get
			{
				return this.siteId;
			}
			set
			{
				if ((this.siteId != value))
				{
					// If the Site reference has already been loaded or assigned,
					// ForeignKeyReferenceAlreadyHasValueException is thrown. Callers must
					// therefore set SiteId before anything reads or sets Site.
					if (this.site.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this.siteId = value;
					this.SendPropertyChanged("SiteId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_Page", Storage="pages", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<Page> Pages
		{
			get
			{
				return this.pages;
			}
			set
			{
				// Assign replaces the collection's contents with the given items, and the attach
				// and detach callbacks run for the items that are added and removed.
				this.pages.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_Site", Storage="sites", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<Site> Sites
		{
			get
			{
				return this.sites;
			}
			set
			{
				this.sites.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsite", Storage="propertyWebsites", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<PropertyWebsite> PropertyWebsites
		{
			get
			{
				return this.propertyWebsites;
			}
			set
			{
				this.propertyWebsites.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteOverride", Storage="propertyWebsiteOverrides", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<PropertyWebsiteOverride> PropertyWebsiteOverrides
		{
			get
			{
				return this.propertyWebsiteOverrides;
			}
			set
			{
				this.propertyWebsiteOverrides.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate", Storage="propertyWebsiteTemplates", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<PropertyWebsiteTemplate> PropertyWebsiteTemplates
		{
			get
			{
				return this.propertyWebsiteTemplates;
			}
			set
			{
				this.propertyWebsiteTemplates.Assign(value);
			}
		}
		
		/// <summary>
		/// PropertyWebsiteTemplate rows can point at a template through three keys: TemplateId,
		/// PopupTemplateId and HomeTemplateId. Each key has its own collection here.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate1", Storage="propertyWebsitePopupTemplates", ThisKey="Id", OtherKey="PopupTemplateId")]
		public EntitySet<PropertyWebsiteTemplate> PropertyWebsitePopupTemplates
		{
			get
			{
				return this.propertyWebsitePopupTemplates;
			}
			set
			{
				this.propertyWebsitePopupTemplates.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate2", Storage="propertyWebsiteHomeTemplates", ThisKey="Id", OtherKey="HomeTemplateId")]
		public EntitySet<PropertyWebsiteTemplate> PropertyWebsiteHomeTemplates
		{
			get
			{
				return this.propertyWebsiteHomeTemplates;
			}
			set
			{
				this.propertyWebsiteHomeTemplates.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PlaceHolder", Storage="placeHolders", ThisKey="Id", OtherKey="TemplateId")]
		public EntitySet<PlaceHolder> PlaceHolders
		{
			get
			{
				return this.placeHolders;
			}
			set
			{
				this.placeHolders.Assign(value);
			}
		}
		
		/// <summary>
		/// Foreign key side of the Site_Template association, joined through SiteId to Site.Id.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_Template", Storage="site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
		public Site Site
		{
			get
			{
				return this.site.Entity;
			}
			set
			{
				// The setter only swaps the referenced entity and raises the change events; it
				// does not write the siteId field itself.
				if ((this.site.Entity != value))
				{
					this.SendPropertyChanging();
					this.site.Entity = value;
					this.SendPropertyChanged("Site");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			// The handler is checked for null because the event has no subscribers until LINQ to
			// SQL or other code attaches one.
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
		/// The changing event is raised on this template before the child's Template is set, so
		/// change tracking sees the template as about to be modified.
		/// </summary>
		private void attachpages(Page entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachpages(Page entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}
		
		private void attachsites(Site entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachsites(Site entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}
		
		private void attachpropertyWebsites(PropertyWebsite entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachpropertyWebsites(PropertyWebsite entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}
		
		private void attachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}
		
		private void attachpropertyWebsiteTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachpropertyWebsiteTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}
		
		/// <summary>
		/// The popup collection sets PopupTemplate rather than Template, so the same
		/// PropertyWebsiteTemplate can be attached here and to the other two collections
		/// independently.
		/// </summary>
		private void attachpropertyWebsitePopupTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.PopupTemplate = this;
		}
		
		private void detachpropertyWebsitePopupTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.PopupTemplate = null;
		}
		
		private void attachpropertyWebsiteHomeTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.HomeTemplate = this;
		}
		
		private void detachpropertyWebsiteHomeTemplates(PropertyWebsiteTemplate entity)
		{
			this.SendPropertyChanging();
			entity.HomeTemplate = null;
		}
		
		private void attachplaceHolders(PlaceHolder entity)
		{
			this.SendPropertyChanging();
			entity.Template = this;
		}
		
		private void detachplaceHolders(PlaceHolder entity)
		{
			this.SendPropertyChanging();
			entity.Template = null;
		}


        #region Custom Code
        /// <summary>
        /// Returns every template that Factory.List yields, with no filter by site.
        /// </summary>
        public static IEnumerable<Template> GetSiteTemplates()
        {
            return Factory.List<Template>();
        }

        /// <summary>
        /// Equality with a non-null int never matches rows whose SiteId is null. The results are
        /// materialised before being returned.
        /// </summary>
        public static List<Template> GetSiteTemplates(int siteId)
        {
            var f = new Factory();
            var query = from t in f.FactoryContext.Templates
                        where t.SiteId == siteId
                        select t;
            return query.ToList();
        }

        /// <summary>
        /// The query yields one filtered placeholder sequence per matching template.
        /// SingleOrDefault gives null when no template has that id, and FirstOrDefault then picks
        /// the first placeholder whose ContentPlaceHolderId equals the given name, or null if none
        /// does.
        /// </summary>
        public static PlaceHolder GetPlaceHolder(int templateId, string placeHolderName)
        {
            var f = new Factory();
            var placeHolder = (from t in f.FactoryContext.Templates
                where t.Id == templateId
                select t.PlaceHolders.Where(p => p.ContentPlaceHolderId == placeHolderName)).SingleOrDefault();
            return placeHolder?.FirstOrDefault();
        }

        /// <summary>
        /// Cached per id under the key "&lt;type full name&gt;_&lt;id&gt;", for example
        /// "ralmeVio.CMS.Data.Entities.Template_7". DelTemplateById and SaveChanges remove entries
        /// under this same key format.
        /// </summary>
        public static Template GetTemplateById(int templateId)
        {
            Template retVal;
            var cache = new CacheUtil();
            retVal = cache.GetFromCache($"{typeof(Template).FullName}_{templateId}", () =>
            {
                retVal = DataCore.Factory<DataCMSDataContext>.GetEntity<Template, int>(templateId);
                return retVal;
            });
            return retVal;
        }

        /// <summary>
        /// Loads the template straight from DataCore.Factory, without reading or filling the cache.
        /// </summary>
        public static Template GetTemplateByIdNoCache(int templateId)
        {
            return DataCore.Factory<DataCMSDataContext>.GetEntity<Template, int>(templateId);
        }

        /// <summary>
        /// Sorts all templates by Name, ascending, and materialises them into a list.
        /// </summary>
        public static List<Template> GetTemplates()
        {
            return (from t in Factory.List<Template>()
                    orderby t.Name ascending
                    select t).ToList();
        }
        #endregion

        #region Paging - Order By
        /// <summary>
        /// Returns a custom data source object containing a 
        /// paginated and filtered collection of all templates.
        /// </summary>
        /// <param name="queryString">The search keyword</param>
        /// <param name="siteId">The site Id</param>
        /// <param name="orderBy">The sort order column and type collection</param>
        /// <param name="curentPageIndex">The current page number</param>
        /// <param name="pageSize">The total number of items to be included per page</param>
        /// <returns>A custom data source with paginated results</returns>
        public static CustomDataSource GetAllTemplates(string queryString, int siteId, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize)
        {
            var f = new Factory();
            // The page index is zero-based. With pageSize 20 and curentPageIndex 2 the start index
            // is 40, and a negative product is clamped to 0.
            int startRecordIndex = Math.Max(pageSize * curentPageIndex, 0);

            IQueryable<Template> query = f.FactoryContext.Templates.AsQueryable();

            // A siteId of 0 means no site filter, so templates from every site, including those
            // with no site, are listed.
            if (siteId != 0)
                query = query.Where(@_ => @_.SiteId == siteId);

            // The keyword criteria and the ordering are applied before counting and paging, so
            // both the total and the returned page reflect the search.
            query = query.AddCriteriaTree(queryString, true).AddOrder(orderBy, true);

            // The count is taken before Skip and Take, so it is the number of rows matching the
            // search across all pages, not just the current page.
            int totalRowCount = query.Count();

            List<Template> templates = query.Skip(startRecordIndex)
                .Take(pageSize).ToList();

            return new CustomDataSource(templates, totalRowCount);
        }

        /// <summary>
        /// Every read calls PlaceHolder.GetPlaceHolders again; nothing is stored on the instance.
        /// </summary>
        public List<PlaceHolder> TemplatePlaceHolders
        {
            get
            {
                return PlaceHolder.GetPlaceHolders(this.Id);
            }
        }
        #endregion
        #region Static Section
        /// <summary>
        /// Returns the Templates table as a deferred query, so callers can compose further filters
        /// before anything executes.
        /// </summary>
        public static IQueryable<Template> AllTemplate()
        {
            Factory f = new Factory();
            Table<Template> query = f.FactoryContext.Templates;

            return query;
        }
        public static Template GetListTemplateByIdNoCache(int iId)
        {
            IQueryable<Template> query = AllTemplate();

            query = from t in query
                    where t.Id == iId

                    select t;


            // Take(1) limits the query to one row, so SingleOrDefault returns that template, or
            // null when the id does not exist.
            return query.Take(1).SingleOrDefault();
        }
        /// <summary>
        /// The cache entry for the id is removed even when no template was found, so a stale cached
        /// copy cannot outlive the database row.
        /// </summary>
        public static void DelTemplateById(int iId)
        {
            var template = GetListTemplateByIdNoCache(iId);
            if (template != null)
            {
                DataCore.Factory<DataCMSDataContext>.Remove<Template>(template);
                DataCore.Factory<DataCMSDataContext>.SubmitChanges();
            }
            var cache = new CacheUtil();
            cache.RemoveFromCache($"{typeof(Template).FullName}_{iId}");
        }
        /// <summary>
        /// A templateId of 0 produces a new entity from GetEntityOrNew. The siteId parameter is a
        /// string: null or empty leaves SiteId unchanged, and anything else must parse as an int.
        /// </summary>
        public static int SaveChanges(int templateId, String name, String basePath, string siteId)
        {
            Template template = DataCore.Factory<DataCMSDataContext>.GetEntityOrNew<Template, int>(templateId);
            template.Name = name;
            template.BasePath = basePath;
            // InsertTimeStamp is set only when a new template is being created, so edits keep the
            // original creation time.
            if(templateId == 0)
            {
                template.InsertTimeStamp = DateTime.Now;
            }
            
            if (!string.IsNullOrEmpty(siteId))
                template.SiteId = int.Parse(siteId);

            template.UpdateTimeStamp = DateTime.Now;

            // The submit must come before Save and before the cache eviction, because for a new
            // template the generated Id only exists after the insert.
            DataCore.Factory<DataCMSDataContext>.SubmitChanges();

            // Attaches the pending action log entries, now keyed by the real Id, to the current
            // transaction, and cascades the same step to the template's pages and placeholders.
            template.Save();
            var cache = new CacheUtil();
            cache.RemoveFromCache($"{typeof(Template).FullName}_{template.Id}");
            return template.Id;
        }
        /// <summary>
        /// SetObjectId must run before the logs are added to the transaction so that they carry
        /// this template's Id. Enumerating Pages and PlaceHolders loads those collections if they
        /// are not already loaded.
        /// </summary>
        internal void Save()
        {
            base.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
            foreach (Page p in this.Pages)
                p.Save();
            foreach (PlaceHolder ph in this.PlaceHolders)
                ph.Save();
        }
        /// <summary>
        /// Only a template whose Id is still 0 is queued for insert; the insert is queued on a new
        /// Factory's context, while the submit goes through DataCore.Factory. Templates that
        /// already have an Id are not queued, so their changes are written only if that submit
        /// tracks them.
        /// </summary>
        public static void Save(Template template)
        {
            var f = new Factory();
            if (template.Id == 0)
            {
                f.FactoryContext.Templates.InsertOnSubmit(template);
            }
            DataCore.Factory<DataCMSDataContext>.SubmitChanges();
        }
        #endregion
    }
}
