/*
 * Maps the dbo.Page table to a LINQ to SQL entity and holds the static queries, cached lookups,
 * saves and deletes for pages. Most column setters skip unchanged values, record the old and new
 * value through the action-log base class, then raise change events. The Site, Template and
 * PageGroup setters keep both ends of each link and the matching foreign-key field in step. Reads
 * either go through CacheUtil with string keys built from the type's full name and site, page or
 * type ids, or query the data context directly in the NoCache variants. Save and DelPageById
 * remove those same keys after writing, so the key formats in the getters and in these two methods
 * must stay identical.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlTypes;
using System.Data.Sql;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;

using ralmeVio.Log.DAO;
using ralmeVio.Log;
using ralmeVio.DataCore;

using ralmeVio.CMS;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
	/// <summary>
	/// Apart from the key, only PageGroupId and ShowOnGroup leave UpdateCheck at its default of
	/// Always, so only those two columns are compared with the stored row when LINQ to SQL submits
	/// an update.
	/// </summary>
	[Table(Name="dbo.Page")]
	public class Page : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		/// <summary>
		/// One shared instance with an empty property name is passed on every PropertyChanging
		/// event, so listeners learn that the entity is about to change but not which member.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		private int id;
		
		private System.Nullable<int> parentPageId;
		
		private string pageAlias;
		
		private PageType pageType;
		
		private System.Nullable<int> templateId;
		
		private int siteId;
		
		private string title;
		
		private string theme;
		
		private string shortDescription;
		
		private int position;
		
		private System.Nullable<bool> showInSitemap;
		
		private ContentPageType contentPageType;
		
		private System.DateTime insertTimeStamp;
		
		private System.DateTime updateTimeStamp;
		
		private System.Nullable<int> _PageGroupId;
		
		private System.Nullable<bool> _ShowOnGroup;
		
		/// <summary>
		/// These collections hold the child rows whose PageId equals this page's Id; the
		/// constructor wires them to the attach and detach callbacks below.
		/// </summary>
		private EntitySet<PageRole> pageRoles;
		
		private EntitySet<Section> sections;
		
		private EntitySet<PropertyWebsiteOverride> propertyWebsiteOverrides;
		
		/// <summary>
		/// These references hold the parent rows. Once one has been loaded or assigned, the setter
		/// of its foreign-key property throws instead of changing the key.
		/// </summary>
		private EntityRef<Site> site;
		
		private EntityRef<Template> template;
		
		private EntityRef<PageGroup> _PageGroup;

		private EntityRef<Page> _ParentPage;


    #region Extensibility Method Definitions

    /// <summary>
    /// Runs before the field is written, so this.Id still gives the old value; the entry pairs old
    /// and new under the property name with ActionType.Update.
    /// </summary>
    private void OnIdChanging(int value)
    {
            
            base.AddActionLog("Id", this.Id, value, ActionType.Update);
        }
    
    /// <summary>
    /// Runs only after the field has been written and PropertyChanged raised, so the entry for "Id"
    /// is committed with the new value in place; the other Changed hooks follow the same order.
    /// </summary>
    private void OnIdChanged()
    {
        base.CommitActionLog("Id");
    }
    
    private void OnParentPageIdChanging(System.Nullable<int> value)
    {
            
                base.AddActionLog("ParentPageId", this.ParentPageId, value, ActionType.Update);
            }
    
    private void OnParentPageIdChanged()
    {
        base.CommitActionLog("ParentPageId");
    }
    
    private void OnPageAliasChanging(string value)
    {
            
                base.AddActionLog("PageAlias", this.PageAlias, value, ActionType.Update);
            }
    
    private void OnPageAliasChanged()
    {
        base.CommitActionLog("PageAlias");
    }
    
    private void OnPageTypeChanging(PageType value)
    {
            
                base.AddActionLog("PageType", this.PageType, value, ActionType.Update);
            }
    
    private void OnPageTypeChanged()
    {
        base.CommitActionLog("PageType");
    }

    private void OnTemplateIdChanging(System.Nullable<int> value)
    {
            
                base.AddActionLog("TemplateId", this.TemplateId, value, ActionType.Update);
            }
    
    private void OnTemplateIdChanged()
    {
        base.CommitActionLog("TemplateId");
    }
    
    private void OnSiteIdChanging(int value)
    {
            
                base.AddActionLog("SiteId", this.SiteId, value, ActionType.Update);
            }
    
    private void OnSiteIdChanged()
    {
        base.CommitActionLog("SiteId");
    }
    
    private void OnTitleChanging(string value)
    {
            
                base.AddActionLog("Title", this.Title, value, ActionType.Update);
            }
    
    private void OnTitleChanged()
    {
        base.CommitActionLog("Title");
    }
    
    private void OnShortDescriptionChanging(string value)
    {
            
                base.AddActionLog("ShortDescription", this.ShortDescription, value, ActionType.Update);
            }
    
    private void OnShortDescriptionChanged()
    {
        base.CommitActionLog("ShortDescription");
    }
    
    private void OnPositionChanging(int value)
    {
            
                base.AddActionLog("Position", this.Position, value, ActionType.Update);
            }
    
    private void OnPositionChanged()
    {
        base.CommitActionLog("Position");
    }
    
    private void OnShowInSitemapChanging(System.Nullable<bool> value)
    {
            
                base.AddActionLog("ShowInSitemap", this.ShowInSitemap, value, ActionType.Update);
            }
    
    private void OnShowInSitemapChanged()
    {
        base.CommitActionLog("ShowInSitemap");
    }
    
    private void OnInsertTimeStampChanging(System.DateTime value)
    {
            
                base.AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ActionType.Update);
            }
    
    private void OnInsertTimeStampChanged()
    {
        base.CommitActionLog("InsertTimeStamp");
    }
    
    private void OnUpdateTimeStampChanging(System.DateTime value)
    {
            
                base.AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ActionType.Update);
            }
    
    private void OnUpdateTimeStampChanged()
    {
        base.CommitActionLog("UpdateTimeStamp");
    }
    #endregion
		
		/// <summary>
		/// Each child collection gets an attach and a detach callback so that adding or removing an
		/// item also sets or clears that item's Page. The parent references start empty, so
		/// HasLoadedOrAssignedValue is false until LINQ to SQL loads them or a setter assigns them.
		/// </summary>
		public Page()
		{
			this.pageRoles = new EntitySet<PageRole>(new Action<PageRole>(this.attachpageRoles), new Action<PageRole>(this.detachpageRoles));
			this.sections = new EntitySet<Section>(new Action<Section>(this.attachsections), new Action<Section>(this.detachsections));
			this.propertyWebsiteOverrides = new EntitySet<PropertyWebsiteOverride>(new Action<PropertyWebsiteOverride>(this.attachpropertyWebsiteOverrides), new Action<PropertyWebsiteOverride>(this.detachpropertyWebsiteOverrides));
			this.site = default(EntityRef<Site>);
			this.template = default(EntityRef<Template>);
			this._PageGroup = default(EntityRef<PageGroup>);
			this._ParentPage = default(EntityRef<Page>);
		}
		
		/// <summary>
		/// Id is an identity column. AutoSync.OnInsert copies the generated value back after an
		/// insert, which is how Save can use Id right after SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="PageId", Storage="id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// Assigning the value already held does nothing: no log entry is made and no event
				// is raised.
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
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="parentPageId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> ParentPageId
		{
			get
			{
				return this.parentPageId;
			}
			set
			{
				if ((this.parentPageId != value))
				{
					// While the ParentPage reference is loaded or assigned, this key cannot be
					// changed directly and the LINQ to SQL exception is thrown before any log
					// entry or event.
					if (this._ParentPage.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnParentPageIdChanging(value);
					this.SendPropertyChanging();
					this.parentPageId = value;
					this.SendPropertyChanged("ParentPageId");
					this.OnParentPageIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="pageAlias", DbType="NVarChar(100) NULL", UpdateCheck=UpdateCheck.Never)]
		public string PageAlias
		{
			get
			{
				return this.pageAlias;
			}
			set
			{
				// Strings are compared by value, so changing null to an empty string counts as a
				// change and is logged.
				if ((this.pageAlias != value))
				{
					this.OnPageAliasChanging(value);
					this.SendPropertyChanging();
					this.pageAlias = value;
					this.SendPropertyChanged("PageAlias");
					this.OnPageAliasChanged();
				}
			}
		}
		
		/// <summary>
		/// The column is NOT NULL, and the enum is stored as its integer value.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="pageType", DbType="Int NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public PageType PageType
		{
			get
			{
				return this.pageType;
			}
			set
			{
				if ((this.pageType != value))
				{
					this.OnPageTypeChanging(value);
					this.SendPropertyChanging();
					this.pageType = value;
					this.SendPropertyChanged("PageType");
					this.OnPageTypeChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="templateId", DbType="Int", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<int> TemplateId
		{
			get
			{
				return this.templateId;
			}
			set
			{
				if ((this.templateId != value))
				{
					// Same rule as for ParentPageId: a loaded or assigned Template blocks a direct
					// change to the key.
					if (this.template.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnTemplateIdChanging(value);
					this.SendPropertyChanging();
					this.templateId = value;
					this.SendPropertyChanged("TemplateId");
					this.OnTemplateIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="siteId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int SiteId
		{
			get
			{
				return this.siteId;
			}
			set
			{
				if ((this.siteId != value))
				{
					// A loaded or assigned Site blocks a direct change to SiteId; reassign Site
					// instead, which writes siteId itself.
					if (this.site.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSiteIdChanging(value);
					this.SendPropertyChanging();
					this.siteId = value;
					this.SendPropertyChanged("SiteId");
					this.OnSiteIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="title", DbType="NVarChar(100) NOT NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if ((this.title != value))
				{
					this.OnTitleChanging(value);
					this.SendPropertyChanging();
					this.title = value;
					this.SendPropertyChanged("Title");
					this.OnTitleChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="theme", DbType="NVarChar(50) NULL", UpdateCheck=UpdateCheck.Never)]
		public string Theme
		{
			get
			{
				return this.theme;
			}
			set
			{
				// Unlike most column setters, this one records no action-log entry; only the
				// change events fire.
				if ((this.theme != value))
				{
					this.SendPropertyChanging();
					this.theme = value;
					this.SendPropertyChanged("Theme");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="shortDescription", DbType="NVarChar(200)", UpdateCheck=UpdateCheck.Never)]
		public string ShortDescription
		{
			get
			{
				return this.shortDescription;
			}
			set
			{
				if ((this.shortDescription != value))
				{
					this.OnShortDescriptionChanging(value);
					this.SendPropertyChanging();
					this.shortDescription = value;
					this.SendPropertyChanged("ShortDescription");
					this.OnShortDescriptionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="position", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Position
		{
			get
			{
				return this.position;
			}
			set
			{
				if ((this.position != value))
				{
					this.OnPositionChanging(value);
					this.SendPropertyChanging();
					this.position = value;
					this.SendPropertyChanged("Position");
					this.OnPositionChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="showInSitemap", DbType="Bit NULL", UpdateCheck=UpdateCheck.Never)]
		public System.Nullable<bool> ShowInSitemap
		{
			get
			{
				return this.showInSitemap;
			}
			set
			{
				if ((this.showInSitemap != value))
				{
					this.OnShowInSitemapChanging(value);
					this.SendPropertyChanging();
					this.showInSitemap = value;
					this.SendPropertyChanged("ShowInSitemap");
					this.OnShowInSitemapChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="contentPageType", DbType="int not null", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public ContentPageType ContentPageType
		{
			get
			{
				return this.contentPageType;
			}
			set
			{
				// No action-log entry is made for this column either.
				if ((this.contentPageType != value))
				{
					this.SendPropertyChanging();
					this.contentPageType = value;
					this.SendPropertyChanged("ContentPageType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="insertTimeStamp", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
					this.OnInsertTimeStampChanging(value);
					this.SendPropertyChanging();
					this.insertTimeStamp = value;
					this.SendPropertyChanged("InsertTimeStamp");
					this.OnInsertTimeStampChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="updateTimeStamp", DbType="DateTime NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public System.DateTime UpdateTimeStamp
		{
			get
			{
				return this.updateTimeStamp;
			}
			set
			{
				if ((this.updateTimeStamp != value))
				{
					this.OnUpdateTimeStampChanging(value);
					this.SendPropertyChanging();
					this.updateTimeStamp = value;
					this.SendPropertyChanged("UpdateTimeStamp");
					this.OnUpdateTimeStampChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PageGroupId", DbType="Int")]
		public System.Nullable<int> PageGroupId
		{
			get
			{
				return this._PageGroupId;
			}
			set
			{
				// The PageGroup guard applies here as for the other foreign keys, and the change
				// is not logged.
				if ((this._PageGroupId != value))
				{
					if (this._PageGroup.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PageGroupId = value;
					this.SendPropertyChanged("PageGroupId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ShowOnGroup", DbType="Bit NULL")]
		public System.Nullable<bool> ShowOnGroup
		{
			get
			{
				return this._ShowOnGroup;
			}
			set
			{
				// Changes to this flag raise events but make no action-log entry.
				if ((this._ShowOnGroup != value))
				{
					this.SendPropertyChanging();
					this._ShowOnGroup = value;
					this.SendPropertyChanged("ShowOnGroup");
				}
			}
		}
		
		/// <summary>
		/// Setting the collection calls Assign, which replaces its contents in place, so the detach
		/// and attach callbacks run for the items leaving and entering.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Page_PageRole", Storage="pageRoles", ThisKey="Id", OtherKey="PageId")]
		public EntitySet<PageRole> PageRoles
		{
			get
			{
				return this.pageRoles;
			}
			set
			{
				this.pageRoles.Assign(value);
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Page_Section", Storage="sections", ThisKey="Id", OtherKey="PageId")]
		public EntitySet<Section> Sections
		{
			get
			{
				return this.sections;
			}
			set
			{
				this.sections.Assign(value);
			}
		}

    [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Page_PropertyWebsiteOverride", Storage = "propertyWebsiteOverrides", ThisKey = "Id", OtherKey = "PageId")]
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

		/// <summary>
		/// Keeps both ends of the link consistent: the page leaves the old site's Pages collection,
		/// joins the new one, and siteId is copied from the new site.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Site_Page", Storage="site", ThisKey="SiteId", OtherKey="Id", IsForeignKey=true)]
		public Site Site
		{
			get
			{
				return this.site.Entity;
			}
			set
			{
				Site previousValue = this.site.Entity;
				// The second condition lets the first assignment through even when both values are
				// null, so the reference is marked as assigned.
				if (((previousValue != value) 
							|| (this.site.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before Remove, so it no longer points at the
						// old site while that site's collection is updated.
						this.site.Entity = null;
						previousValue.Pages.Remove(this);
					}
					this.site.Entity = value;
					if ((value != null))
					{
						value.Pages.Add(this);
						// The field is written directly rather than through SiteId, so neither the
						// foreign-key guard nor the action log is involved.
						this.siteId = value.Id;
					}
					else
					{
						// Clearing the site leaves SiteId at 0, not null, because the column is an
						// int NOT NULL.
						this.siteId = default(int);
					}
					this.SendPropertyChanged("Site");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_Page", Storage="template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template Template
		{
			get
			{
				return this.template.Entity;
			}
			set
			{
				Template previousValue = this.template.Entity;
				if (((previousValue != value) 
							|| (this.template.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.template.Entity = null;
						previousValue.Pages.Remove(this);
					}
					this.template.Entity = value;
					if ((value != null))
					{
						value.Pages.Add(this);
						// Assigning a template copies its Id into templateId; passing null sets
						// templateId back to null, so PageTemplate then falls back to the site's
						// template.
						this.templateId = value.Id;
					}
					else
					{
						this.templateId = default(Nullable<int>);
					}
					this.SendPropertyChanged("Template");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="PageGroup_Page", Storage="_PageGroup", ThisKey="PageGroupId", OtherKey="Id", IsForeignKey=true)]
		public PageGroup PageGroup
		{
			get
			{
				return this._PageGroup.Entity;
			}
			set
			{
				// Same pattern as Site: the page is moved between the PageGroup.Pages collections
				// and _PageGroupId follows the new group or becomes null.
				PageGroup previousValue = this._PageGroup.Entity;
				if (((previousValue != value) 
							|| (this._PageGroup.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._PageGroup.Entity = null;
						previousValue.Pages.Remove(this);
					}
					this._PageGroup.Entity = value;
					if ((value != null))
					{
						value.Pages.Add(this);
						this._PageGroupId = value.Id;
					}
					else
					{
						this._PageGroupId = default(Nullable<int>);
					}
					this.SendPropertyChanged("PageGroup");
				}
			}
		}

    [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Page_Page", Storage = "_ParentPage", ThisKey = "ParentPageId", OtherKey = "Id", IsForeignKey = true)]
    public Page ParentPage
    {
      get
      {
        return this._ParentPage.Entity;
      }
      set
      {
        // Only the reference changes and the events fire. This setter does not write parentPageId
        // and makes no action-log entry.
        Page previousValue = this._ParentPage.Entity;
        if ((previousValue != value))
        {
          this.SendPropertyChanging();
          this._ParentPage.Entity = value;
          this.SendPropertyChanged("ParentPage");
        }
      }
    }
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Called before every field write and from the collection callbacks, so LINQ to SQL change
		/// tracking sees the entity before it changes.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A new event-args object is made for each change, carrying the name of the changed
		/// property.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Invoked when a PageRole is added to PageRoles; it sets the role's Page back to this
		/// page. The detach counterpart sets it to null.
		/// </summary>
		private void attachpageRoles(PageRole entity)
		{
			this.SendPropertyChanging();
			entity.Page = this;
		}
		
		private void detachpageRoles(PageRole entity)
		{
			this.SendPropertyChanging();
			entity.Page = null;
		}
		
		private void attachsections(Section entity)
		{
			this.SendPropertyChanging();
			entity.Page = this;
		}
		
		private void detachsections(Section entity)
		{
			this.SendPropertyChanging();
			entity.Page = null;
		}

    private void attachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
    {
      this.SendPropertyChanging();
      entity.Page = this;
    }

    private void detachpropertyWebsiteOverrides(PropertyWebsiteOverride entity)
    {
      this.SendPropertyChanging();
      entity.Page = null;
    }

    #region 自定义逻辑

    #region 静态方法

    /// <summary>
    /// Each call creates a new Factory and returns its Pages table as an unexecuted query, so
    /// callers can add filters that are translated to SQL.
    /// </summary>
    private static IQueryable<Page> AllPage()
    {
      Factory pFactory = new Factory();
      return pFactory.FactoryContext.Pages;
    }

    /// <summary>
    /// 根据页面ID获取页面
    /// </summary>
    /// <param name="pageId"></param>
    /// <returns></returns>
    public static Page GetPageById(int pageId)
    {
      // For page 12 the key is "ralmeVio.CMS.Data.Entities.Page_PageId:12"; Save and DelPageById
      // remove exactly this form.
      Page retVal;
      CacheUtil cache = new CacheUtil();
      string cacheKey = string.Format("{0}_PageId:{1}", typeof(Page).FullName, pageId);
      retVal = cache.GetFromCache(cacheKey, () =>
      {
        retVal = Factory<DataCMSDataContext>.GetEntity<Page, int>(pageId);
        return retVal;
      });
      return retVal;
    }

    /// <summary>
    /// 根据页面类型获取页面
    /// </summary>
    /// <param name="siteId"></param>
    /// <param name="pageType"></param>
    /// <returns></returns>
    public static Page GetPageByType(int siteId, PageType pageType)
    {
      Page retVal;
      CacheUtil cache = new CacheUtil();
      // The key has no separator before SiteId and formats the enum by name. The delegate reuses
      // the cached site list, which is sorted by Position, so the first page of that type in
      // Position order is returned, or null if there is none.
      string cacheKey = string.Format("{0}SiteId:{1}_PageType{2}", typeof(Page).FullName, siteId, pageType);
      retVal = cache.GetFromCache(cacheKey, () =>
      {
        List<Page> pagesBySite = GetPagesBySite(siteId);
        retVal = pagesBySite.Where(p => p.PageType == pageType).FirstOrDefault();
        return retVal;
      });
      return retVal;    
    }

    /// <summary>
    /// 根据页面类型获取页面
    /// </summary>
    /// <param name="pageType"></param>
    /// <returns></returns>
    public static List<Page> GetPagesByType(PageType pageType)
    {
            List<Page> retVal;
            CacheUtil cache = new CacheUtil();
            // Saving or deleting a page removes this key.
            string cacheKey = string.Format("{0}:PageType:{1}", typeof(Page).FullName, pageType);
            retVal = cache.GetFromCache(cacheKey, () =>
            {
                // Pages of every site are included, because the filter is only on PageType.
                var pages = Factory<DataCMSDataContext>.GetEntities<Page>().Where(pg => pg.PageType == pageType);
                retVal = pages.ToList();
                return retVal;
            });
            return retVal;
        }

        /// <summary>
        /// 根据页面类型获取页面,没有缓存
        /// </summary>
        /// <param name="siteId"></param>
        /// <param name="pageType"></param>
        /// <returns></returns>
        public static Page GetPageByTypeNoCache(int siteId, PageType pageType)
    {
      Factory pFactory = new Factory();
      // The query has no ordering, so if a site has several pages of one type, the row the
      // database returns first is used.
      return pFactory.FactoryContext.Pages.Where(s => s.SiteId == siteId && s.PageType == pageType).FirstOrDefault();
    }

    /// <summary>
    /// 根据静态HTML的Id获取引用它的页面
    /// </summary>
    /// <param name="staticHtmlId"></param>
    /// <returns></returns>
    public static Page GetByStaticHtml(int staticHtmlId)
    {
      Factory pFactory = new Factory();
      // Finds the first section that points to the given static HTML and returns that section's
      // page, or null when no section refers to it.
      return pFactory.FactoryContext.Sections.Where(s => s.StaticHtmlId == staticHtmlId).Select(s => s.Page).FirstOrDefault();
    }

    /// <summary>
    /// 根据页面Id查询其子页面,没有缓存
    /// </summary>
    /// <param name="pageId"></param>
    /// <returns></returns>
    public static List<Page> GetChildPages(int pageId)
    {
      // Lists the pages whose ParentPageId equals pageId, sorted by Position ascending. The
      // DataSource of the result is cast to List<Page>.
      return (List<Page>)Factory<DataCMSDataContext>.List<Page>(
                                            new List<Criteria>() { 
                                                new Criteria() { Key="ParentPageId", Operand=Operand.EqualTo, Value=pageId } 
                                          }, 
                                            new List<OrderByStruct>() { 
                                                new OrderByStruct("Position", OrderDirection.Ascending)
                                          }).DataSource;
    }

    /// <summary>
    /// 根据页面Id查询其子页面
    /// </summary>
    /// <param name="pageId"></param>
    /// <returns></returns>
    public static CustomDataSource GetPageSubPage(int pageId)
    {
      Factory pFactory = new Factory();
      // Unlike GetChildPages, the result is not sorted, and the count passed to CustomDataSource
      // is simply the length of the list.
      var result = from p in pFactory.FactoryContext.Pages
                   where p.ParentPageId == pageId
                   select p;

      var resultList = result.ToList();
      int itemCount = resultList.Count();

      return new CustomDataSource(resultList, itemCount);
    }

    /// <summary>
    /// 查询存在子页面的页面
    /// </summary>
    /// <param name="siteId"></param>
    /// <returns></returns>
    public static CustomDataSource GetWithSubPage(int siteId)
    {
      Factory pFactory = new Factory();
      List<Page> retVal = new List<Page>();
      // Each ParentPageId is collected once, so a parent with several children is listed once.
      var result = (from p in pFactory.FactoryContext.Pages
                    where p.SiteId == siteId && p.ParentPageId != null
                    select p.ParentPageId).Distinct().ToList();

      // Each parent is loaded by a separate query, so N distinct parents cost N extra round trips.
      foreach (int? pageId in result)
      {
        int parentId = pageId.Value;
        retVal.AddRange(pFactory.FactoryContext.Pages.Where(p => p.Id == parentId).ToList());
      }

      var resultList = retVal.ToList();
      int itemCount = retVal.Count();

      return new CustomDataSource(resultList, itemCount);
    }

    /// <summary>
    /// 根据站点查询并排序页面
    /// </summary>
    /// <param name="siteId"></param>
    /// <returns></returns>
    public static List<Page> GetPagesBySite(int siteId)
    {
      List<Page> retVal;
      CacheUtil cache = new CacheUtil();
      // For site 4 the key is "ralmeVio.CMS.Data.Entities.Page_SiteId:4". GetPageByType and the
      // three dictionary builders all start from this list, so it must stay sorted by Position.
      string cacheKey = string.Format("{0}_SiteId:{1}", typeof(Page).FullName, siteId);
      retVal = cache.GetFromCache(cacheKey, () =>
      {
        retVal = (List<Page>)Factory<DataCMSDataContext>.List<Page>(
                                          new List<Criteria>() { 
                                                new Criteria() { Key="SiteId", Operand=Operand.EqualTo, Value=siteId } 
                                          },
                                          new List<OrderByStruct>() { 
                                                new OrderByStruct("Position", OrderDirection.Ascending) 
                                          }).DataSource;
        return retVal;
      });
      return retVal;
    }

    /// <summary>
    /// 根据站点查询页面,没有缓存
    /// </summary>
    /// <param name="siteId"></param>
    /// <returns></returns>
    public static List<Page> GetPagesBySiteNoCache(int siteId)
    {
      // Reads the same rows as GetPagesBySite, but with no cache and no ordering.
      Factory pFactory = new Factory();
      return pFactory.FactoryContext.Pages.Where(x => x.SiteId == siteId).ToList();
    }

    public static List<Page> GetPages()
    {
      return Factory<DataCMSDataContext>.List<Page>(null);
    }
        #endregion

        #region 关联方法

        /// <summary>
        /// 该页面所在站点的站点配置对象
        /// </summary>
        public Site PageSite
        {
            // Reads the site through Site.GetSiteById instead of the mapped Site reference.
            get { return Site.GetSiteById(SiteId); }
        }


        /// <summary>
        /// 当前页的页面组对象
        /// </summary>
        public PageGroup CurrentPageGroup
        {
            // PageGroupId may be null; the lookup receives it as is.
            get { return PageGroup.GetPageGroupById(PageGroupId); }
        }
        #endregion



        public static void DeletePage(string pageId)
        {
            int parsedPageId = 0;
            // A text that is not an integer, such as "12a", is ignored, and nothing is deleted.
            if (int.TryParse(pageId, out parsedPageId))
            {
                DelPageById(parsedPageId);
            }
        }

        /// <summary>
        /// 交换两个页面的位置
        /// </summary>
        /// <param name="sourcePageId"></param>
        /// <param name="destPageId"></param>
        public static void SwapPagesPosition(int sourcePageId, int destPageId)
        {
            // Position swap in one expression. With source 3 and dest 7, the inner assignment sets
            // dest to 3 and yields 3, so source becomes 3 + 7 - 3 = 7. Both pages are read in this
            // request's context, so the submit writes them, and Save clears their cache entries.
            Page sourcePage = Page.GetPageByIdNoCache(sourcePageId);
            Page destPage = Page.GetPageByIdNoCache(destPageId);

            // Swap position                            
            sourcePage.Position = sourcePage.Position + destPage.Position - (destPage.Position = sourcePage.Position);

            sourcePage.Save();
            destPage.Save();
        }

        /// <summary>
        /// 改变页面的父页面
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="parentId"></param>
        public static void ChangePageParent(int pageId, int parentId)
        {
            // Both pages are read without the cache. A missing page is not checked here, so
            // page.Site is read at once.
            Page page = Page.GetPageByIdNoCache(pageId);
            Page parentPage = Page.GetPageByIdNoCache(parentId);

            // Moving a page under a parent that belongs to another site is refused with a plain
            // Exception that has no message.
            if (page.Site.Id != parentPage.Site.Id)
                throw new System.Exception();

            // Goes through the ParentPageId setter, so the change is logged, but it throws if the
            // page's ParentPage reference has already been loaded or assigned.
            page.ParentPageId = parentId;
            page.Save();
        }

        /// <summary>
        /// 该页面使用的模板对象
        /// </summary>
        public Template PageTemplate
        {
            get
            {
                // A page with its own template id uses that template; otherwise the template of
                // its site is returned through the Site reference.
                if (templateId.HasValue)
                    return Template.GetTemplateById(templateId.Value);
                else
                    return Site.SiteTemplate;
            }
        }

    /// <summary>
    /// 所有页面的控制点集合
    /// </summary>
    public List<Section> PageSections
    {
      get
      {
        // Sections are fetched through Section.GetSectionByPage on each read of the property.
        return Section.GetSectionByPage(Id);
      }
    }

    /// <summary>
    /// 页面别名hashtable缓存
    /// </summary>
    public static Hashtable PagesAlias(int siteId)
    {
      Hashtable retVal = new Hashtable();
      CacheUtil cache = new CacheUtil();
      string cacheKey = string.Format("PagesAlias_{0}",siteId);

      // Keys are the aliases in upper case, mapped to page ids, so lookups ignore case. A page
      // without an alias is left out. Hashtable.Add throws on a duplicate key, so aliases must be
      // unique regardless of case.
      retVal = cache.GetFromCache(cacheKey, () =>
      {
          var pagesBySite = GetPagesBySite(siteId);
        foreach (Page p in pagesBySite.Where(p => p.PageAlias != null))
        {
          retVal.Add(p.PageAlias.ToUpper(), p.Id);
        }
        return retVal;
      });
      return retVal;
    }

    /// <summary>
    /// 页面别名字典缓存
    /// </summary>
    public static Dictionary<string, int> DictionaryPagesAlias(int siteId)
    {
      // The dictionary is filled inside the delegate and returned from it, so the value given to
      // the cache is the finished map.
      Dictionary<string, int> retVal = new Dictionary<string,int>();
      CacheUtil cache = new CacheUtil();
      string cacheKey = string.Format("PagesAlias_Dictionary_{0}", siteId);

      retVal = cache.GetFromCache(cacheKey, () =>
      {
          var pagesBySite = GetPagesBySite(siteId);
        foreach (Page p in pagesBySite.Where(p => p.PageAlias != null))
        {
          // Unlike the Hashtable version, keys keep their case here. A page without an alias is
          // left out; a duplicate alias makes Add throw.
          retVal.Add(p.PageAlias, p.Id);
        }
        return retVal;
      });
      return retVal;
    }

    /// <summary>
    /// 同一站点页面类型字典
    /// </summary>
    public static Dictionary<PageType, int> DictionaryPagesTypes(int siteId)
    {
      Dictionary<PageType, int> retVal = new Dictionary<PageType, int>();
      CacheUtil cache = new CacheUtil();
      string cacheKey = string.Format("PagesTypes_Dictionary_{0}", siteId);

      retVal = cache.GetFromCache(cacheKey, () =>
      {
        // Pages come in Position order, so for each type the page with the lowest Position is kept
        // and later ones are skipped. Example: pages 8 (Position 1) and 5 (Position 2) both of one
        // type give that type the value 8.
        foreach (Page p in GetPagesBySite(siteId))
        {
          if (!retVal.Any(rv => rv.Key == p.PageType))
            retVal.Add(p.PageType, p.Id);
        }
        return retVal;
      });
      return retVal;
    }

    /// <summary>
    /// 根据页面Id查询页面,没有缓存
    /// </summary>
    /// <param name="pageId"></param>
    /// <returns></returns>
    public static Page GetPageByIdNoCache(int pageId)
    {
      // Loads through the factory without the cache that GetPageById uses; SwapPagesPosition and
      // ChangePageParent call this before they modify and save.
      return Factory<DataCMSDataContext>.GetEntityOrNew<Page, int>(pageId);
    }

    /// <summary>
    /// 根据页面Id查询页面
    /// </summary>
    /// <param name="iID"></param>
    /// <returns></returns>
    public static Page SelPageByID(int iID)
    {
      // An id of 0 gives a new, unsaved Page instead of a query.
      if (iID == 0)
        return new Page();

      IQueryable<Page> selResult = AllPage();

      selResult = selResult.Where(p => p.Id == iID);

      // Take(1) keeps SingleOrDefault from throwing, so a missing id gives null.
      return selResult.Take(1).SingleOrDefault();
    }

    /// <summary>
    /// 根据站点Id和模板Id查询页面
    /// </summary>
    /// <param name="sSiteId"></param>
    /// <param name="sTemplateID"></param>
    /// <returns></returns>
    public static System.Collections.IEnumerable GetBySiteAndTemplateID(string sSiteId, string sTemplateID)
    {
      IQueryable<Page> selResult = AllPage();

      // Four cases: site only, template only, both, or neither. With neither, the query returns
      // every page. The query is returned unexecuted, so it runs when the caller enumerates it.
      if (!string.IsNullOrEmpty(sSiteId) && string.IsNullOrEmpty(sTemplateID))
        selResult = selResult.Where(p => p.SiteId == int.Parse(sSiteId));

      if (string.IsNullOrEmpty(sSiteId) && !string.IsNullOrEmpty(sTemplateID))
        selResult = selResult.Where(p => p.TemplateId == int.Parse(sTemplateID));

      if (!string.IsNullOrEmpty(sSiteId) && !string.IsNullOrEmpty(sTemplateID))
        selResult = selResult.Where(p => p.TemplateId == int.Parse(sTemplateID) && p.SiteId == int.Parse(sSiteId));

      return selResult;
    }

        /// <summary>
        /// Finds the eligible pages for meta.
        /// </summary>
        /// <param name="moduleTypeId">The module type id.</param>
        /// <param name="siteId">The site id.</param>
        /// <param name="allowedPageTypes">The allowed page types.</param>
        /// <returns></returns>
    public static IQueryable<Page> FindEligiblePagesForMeta(int moduleTypeId, int siteId, List<PageType> allowedPageTypes)
    {
      Factory pFactory = new Factory();
      // The list of allowed types is translated into an SQL IN test. A page qualifies only if at
      // least one of its sections uses the given module type; results are sorted by title.
      return from p in pFactory.FactoryContext.Pages
             where
               p.SiteId == siteId && allowedPageTypes.Contains(p.PageType) &&
               p.Sections.Where(s => s.ModuleTypeId == moduleTypeId).Any()
             orderby p.Title ascending
             select p;
    }

        public static IQueryable<Page> FindEligiblePagesForMeta(int siteId)
        {
            Factory pFactory = new Factory();
            // A page qualifies as a content page or an SEO page, or if any of its sections has a
            // module type with Category 5. Distinct is applied after the first ordering, so the
            // final OrderBy sorts by title again.
            return (from p in pFactory.FactoryContext.Pages
                                   where
                                     p.SiteId == siteId &&
                                     (p.ContentPageType == ContentPageType.ContentPage || p.ContentPageType == ContentPageType.SEOPage || p.Sections.Where(_ => _.ModuleType.Category == 5).Any())
                                   orderby p.Title ascending
                                   select p).Distinct().OrderBy(p => p.Title);
        }

        public static bool CanEditMetaForPage(int pageId)
        {
            Factory pFactory = new Factory();
            // Uses the same rule as the second FindEligiblePagesForMeta overload, for one page; an
            // unknown id gives false.
            return pFactory.FactoryContext.Pages.Where(p => p.Id == pageId
                && (p.ContentPageType == ContentPageType.ContentPage ||p.ContentPageType == ContentPageType.SEOPage ||
                        p.Sections.Where(_ => _.ModuleType.Category == 5).Any())).Any();
        }

        public static bool HavePageByModuleId(int moduleTypeId, int siteId)
        {
            Factory pFactory = new Factory();
            // True when any page of the site has a section whose module type has the given id.
            return pFactory.FactoryContext.Pages.Any(p => p.SiteId == siteId &&
                                                     p.Sections.Where(_ => _.ModuleType.Id == moduleTypeId).Any());
        }

        public static bool HaveSeoPages(int siteId)
        {
            Factory pFactory = new Factory();
            // Only sections that hold static HTML and belong to top-level pages of the site count,
            // meaning pages whose ParentPageId is null; the next filter narrows them to SEO pages.
            IQueryable<Section> con = pFactory.FactoryContext.Sections.Where(s => s.StaticHtmlId != null && s.Page.ParentPageId == null && s.Page.SiteId.Equals(siteId));
            con = con.Where(q => q.Page.ContentPageType == ContentPageType.SEOPage);
            return con.Any();
        }

    /// <summary>
    /// 根据一个模块的类型查找有引用到这个模块的页面的不翻页分页数据源。
    /// </summary>
    /// <param name="moduleId">模块ID（模块类型，参考ModuleType表）</param>
    /// <param name="currentPage">当前页码，从1开始</param>
    /// <param name="pageSize">每页记录数</param>
    /// <returns>不翻页分页数据源</returns>
    public static CustomDataSource GetPagesByModule(int moduleId, int currentPage, int pageSize)
    {
      Factory pFactory = new Factory();
      // Each row describes one section that uses the module: its site name, section title, the URL
      // made from the site's home URL, a slash and the page alias, and the change description, or
      // an empty string when the section has none.
      var result = from l in pFactory.FactoryContext.Sections
                   where l.ModuleTypeId.Equals(moduleId)
                   orderby l.Page.Site.Name ascending
                   select new
                   {
                       Site = l.Page.Site.Name,
                       Section = l.Title,
                     Url = l.Page.Site.HomeUrl + String.Concat('/', l.Page.PageAlias),
                     Description = l.SectionChange != null ? l.SectionChange.Description : String.Empty
                   };

      // With pageSize 10 and currentPage 2, rows 11 to 20 are taken. itemCount counts every
      // matching section, not just the rows returned.
      var resultList = result.Skip(Math.Max(pageSize * (currentPage - 1), 0)).Take(pageSize).ToList();

      // A second query counts every matching section, so the count ignores paging; Math.Max above
      // turns a currentPage of 0 or less into a skip of 0.
      int itemCount = result.Count();

      return new CustomDataSource(resultList, itemCount);
    }

    /// <summary>
    /// 绑定页面信息
    /// </summary>
    /// <returns></returns>
    public static IEnumerable BindPages()
    {
      Factory pFactory = new Factory();
      // Only title and id are read, as anonymous objects, and the list is built at once.
      return pFactory.FactoryContext.Pages.Select(p => new { Title = p.Title, Id = p.Id }).ToList();
    }

    /// <summary>
    /// 根据给定页面的ID查找该页面的子页面数量。
    /// </summary>
    /// <param name="pageId">页面的ID</param>
    /// <returns>该页面的子页面数量</returns>
    public static int GetSubpagesCount(int pageId)
    {
      Factory pFactory = new Factory();
      // Counts the direct children only; the pages below those children are not included.
      return pFactory.FactoryContext.Pages.Where(p => p.ParentPageId == pageId).Count();
    }

    /// <summary>
    /// 查找某一个站点中可用的下一个子页面的页面类型。
    /// 如果该站点没有子页面，则返回 PageType.Subpage1
    /// 否则返回当前站点中的确定类型的子页面中的页面类型的最大值加上1
    /// </summary>
    /// <param name="siteId">站点ID</param>
    /// <returns>找到的可用的PageType</returns>
    public static PageType GetNextFreeSubpageType(int siteId)
    {
      Factory pFactory = new Factory();
      // The highest subpage type used in the site is read; a site without subpages gives 0.
      PageType retVal = (PageType)(pFactory.FactoryContext.Pages.Where(p => p.SiteId == siteId && p.PageType >= PageType.Subpage1 && p.PageType <= PageType.Subpage999).Max(p => (int?)p.PageType) ?? 0);

      // Example: if the highest subpage type in the site is Subpage3, the result is the value
      // after Subpage3; a site with none gets Subpage1.
      if (retVal < PageType.Subpage1)
        retVal = PageType.Subpage1;
      else
        retVal = (PageType)((int)retVal + 1);

      return retVal;
    }

    /// <summary>
    /// 查找某一父页面下最大的Position
    /// 如果父页面没有子页面，则返回 0
    /// </summary>
    /// <param name="pageId">父页面Id</param>
    /// <returns>找到最大的Position</returns>
    public static int GetMaxSubpagePosition(int pageId)
    {
      Factory pFactory = new Factory();

      // FirstOrDefault on an int column gives 0 when the parent has no children. Children with
      // Positions 1, 4 and 2 give 4.
      return pFactory.FactoryContext.Pages
                        .Where(p => p.ParentPageId == pageId)
                        .OrderByDescending(p => p.Position)
                        .Select(p => p.Position).FirstOrDefault();
    }

    /// <summary>
    /// 查找某一页面下最大的控制点Position
    /// 如果页面没有控制点，则返回 0
    /// </summary>
    /// <param name="pageId">页面Id</param>
    /// <returns>找到最大的Position</returns>
    public static int GetMaxSectionPosition(int pageId)
    {
      Factory pFactory = new Factory();

      // Same pattern for sections: the highest Position of the page's sections, or 0 when it has
      // none.
      return pFactory.FactoryContext.Sections
                        .Where(s => s.PageId == pageId)
                        .OrderByDescending(s => s.Position)
                        .Select(s => s.Position).FirstOrDefault();
    }

        /// <summary>
        /// 将当前对象保存到数据库中
        /// </summary>
        public void Save()
        {
            Factory pFactory = new Factory();
            // An Id of 0 marks a page that has not been stored yet, so it is queued for insert. An
            // existing page is written by SubmitChanges through change tracking.
            if (this.Id == 0)
            {
                pFactory.FactoryContext.Pages.InsertOnSubmit(this);
            }

            Factory<DataCMSDataContext>.SubmitChanges();

            // After the write, every cached entry that this page can appear in is removed: the
            // alias maps, the site list, the site and type lookup, the single-page entry, the type
            // dictionary, the list for the type, and the page-group list.
            CacheUtil cache = new CacheUtil();
            string cacheKey = string.Format("PagesAlias_{0}", SiteId);
            cache.RemoveFromCache(cacheKey);

            cacheKey = string.Format("{0}_SiteId:{1}", typeof(Page).FullName, SiteId);
            cache.RemoveFromCache(cacheKey);

            cacheKey = string.Format("{0}SiteId:{1}_PageType{2}", typeof(Page).FullName, this.SiteId, this.PageType);
            cache.RemoveFromCache(cacheKey);

            cacheKey = string.Format("{0}_PageId:{1}", typeof(Page).FullName, this.Id);
            cache.RemoveFromCache(cacheKey);

            cacheKey = string.Format("PagesAlias_Dictionary_{0}", this.SiteId);
            cache.RemoveFromCache(cacheKey);

            cache.RemoveFromCache(string.Format("PagesTypes_Dictionary_{0}", this.SiteId));
            cache.RemoveFromCache(string.Format("{0}:PageType:{1}", typeof(Page).FullName, this.PageType));
            // The page-group key is formed from the full name of List<Page> and PageGroupId; a
            // null group id gives an empty suffix.
            cache.RemoveFromCache(string.Format("{0}_{1}", typeof(List<Page>).FullName, this.PageGroupId));

            // The log entries are tied to Id after SubmitChanges, so a newly inserted page passes
            // its generated Id rather than 0.
            SetObjectId(Id);
            AddLogsToCurrentTransaction();

            // Sections are saved one by one after the page, each through its own save method.
            foreach (Section subSection in this.Sections)
                subSection.save();

        }

    /// <summary>
    /// 根据页面Id将当前对象从数据库中删除
    /// </summary>
    /// <param name="iId"></param>
    public static void DelPageById(int iId)
    {
      // SelPageByID gives null for an unknown id, and in that case nothing is removed from the
      // cache or the database.
      Page selPages = SelPageByID(iId);
      if (selPages != null)
      {
          // The same keys as in Save are removed, built from the stored page's site, type, id and
          // group.
          CacheUtil cache = new CacheUtil();
          string cacheKey = string.Format("PagesAlias_{0}", selPages.SiteId);
          cache.RemoveFromCache(cacheKey);

          cacheKey = string.Format("{0}_SiteId:{1}", typeof(Page).FullName, selPages.SiteId);
          cache.RemoveFromCache(cacheKey);

          cacheKey = string.Format("{0}SiteId:{1}_PageType{2}", typeof(Page).FullName, selPages.SiteId, selPages.PageType);
          cache.RemoveFromCache(cacheKey);

          cacheKey = string.Format("{0}_PageId:{1}", typeof(Page).FullName, selPages.Id);
          cache.RemoveFromCache(cacheKey);

          cacheKey = string.Format("PagesAlias_Dictionary_{0}", selPages.SiteId);
          cache.RemoveFromCache(cacheKey);

          cache.RemoveFromCache(string.Format("PagesTypes_Dictionary_{0}", selPages.SiteId));
          cache.RemoveFromCache(string.Format("{0}:PageType:{1}", typeof(Page).FullName, selPages.PageType));
          cache.RemoveFromCache(string.Format("{0}_{1}", typeof(List<Page>).FullName, selPages.PageGroupId));

          // Sections, role grants and menu items that refer to the page are deleted before the
          // page row itself.
          Section.DelSectionByPage(selPages.Id);
          PageRole.DelPageRoleByPage(selPages.Id);
          MenuItem.DeleteByPageId(selPages.Id);
          // The page row is removed and submitted only after the three dependent deletes above.
          Factory<DataCMSDataContext>.Remove(selPages);
          Factory<DataCMSDataContext>.SubmitChanges();
      }
    }

    /// <summary>
    /// 根据站点Id将当前对象从数据库中删除
    /// </summary>
    /// <param name="iSiteID"></param>
    public static void DelPageBySite(int iSiteID)
    {
      IQueryable<Page> selResult = AllPage();

      selResult = selResult.Where(p => p.SiteId == iSiteID);

      // Each page of the site is removed with its roles, sections and menu items, and submitted on
      // its own, one page per pass.
      foreach (Page p in selResult)
      {
        if (p != null)
        {
          PageRole.DelPageRoleByPage(p.Id);
          Section.DelSectionByPage(p.Id);
          MenuItem.DeleteByPageId(p.Id);
          Factory<DataCMSDataContext>.Remove(p);
          Factory<DataCMSDataContext>.SubmitChanges();
        }
      }

      CacheUtil pWebCache = new CacheUtil();
      // This key has the form "<type>_SiteId:<siteId>", as GetPagesBySite reads it. The alias and
      // type maps of the site and every page type list go too.
      pWebCache.RemoveFromCache(typeof(Page).FullName + "_SiteId:" + iSiteID);
      pWebCache.RemoveFromCache(string.Format("PagesAlias_{0}", iSiteID));
      pWebCache.RemoveFromCache(string.Format("PagesAlias_Dictionary_{0}", iSiteID));
      pWebCache.RemoveFromCache(string.Format("PagesTypes_Dictionary_{0}", iSiteID));
      pWebCache.RemoveFromCacheStartingWith(typeof(Page).FullName + ":PageType:");
    }

    /// <summary>
    /// Inserts when Id is 0 and submits, as Save does, but clears no cache entries, writes no
    /// action logs and does not save the sections.
    /// </summary>
    public static void SavePageForGenerator(Page page)
    {
      Factory pFactory = new Factory();
      if (page.Id == 0)
      {
        pFactory.FactoryContext.Pages.InsertOnSubmit(page);
      }

      Factory<DataCMSDataContext>.SubmitChanges();
    }

        #endregion
    }
}
