/*
 * Maps one row of the dbo.Section table as a LINQ to SQL entity, and carries static and instance
 * helpers that query, cache, save and delete sections. Each mapped column setter runs the same
 * steps in order: an On...Changing hook records the old and new value in the base class action
 * log, PropertyChanging is raised, the field is written, PropertyChanged is raised, and an
 * On...Changed hook commits that log entry. Association properties keep both ends of a link in
 * step and copy the key from the linked entity. Page section lists and merged settings are cached
 * under keys built from a type's full name and an id, and the save and delete methods remove those
 * same keys so that readers reload from the database.
 */
namespace ralmeVio.CMS.Data.Entities
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Linq;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;
	using ralmeVio.DataCore;

	/// <summary>
	/// entity/DAO for a row in table dbo.Section
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.Section")]
	[Serializable()]
    public class Section : Log.DAO.ActionLogBase 
        , INotifyPropertyChanging, INotifyPropertyChanged , ralmeVio.DataCore.IIdentifier<int>
	{
		
		/// <summary>
		/// Backing field for Id. The database generates this identity value, so it stays 0 until
		/// the row is inserted, and SaveSection and SaveSectionForGenerator test for that 0.
		/// </summary>
		private int id;
		
		/// <summary>
		/// The Page association writes this field directly, so a change made through Page produces
		/// no PageId action log entry and no PageId PropertyChanged event.
		/// </summary>
		private int pageId;
		
		private int moduleTypeId;
		
		private System.Nullable<int> staticHtmlId;
		
		private string title;
		
		private System.Nullable<bool> showTitle;
		
		/// <summary>
		/// Mapped to the column named "PlaceHolder", not "PlaceHolderId", as the ColumnAttribute on
		/// PlaceHolderId states.
		/// </summary>
		private System.Guid placeHolderId;
		
		private int position;
		
		private System.Nullable<int> cacheDuration;

		private System.DateTime insertTimeStamp;

		private System.DateTime updateTimeStamp;

		/// <summary>
		/// Child settings of this section. The constructor creates this set with attach and detach
		/// callbacks, so it is never null on an instance built through the constructor.
		/// </summary>
		private EntitySet<Setting> settings;
		
		private EntitySet<SectionTemplate> _SectionTemplates;
		
		private EntitySet<FormLabel> _FormLabels;

		/// <summary>
		/// One-to-one link that joins on Id on both sides. It is not a foreign key of this row.
		/// </summary>
		private EntityRef<SectionChange> _SectionChange;

		private EntityRef<Page> page;

		private EntityRef<PlaceHolder> placeHolder;

		private EntityRef<StaticHtml> staticHtml;
		
		private EntityRef<ModuleType> _ModuleType;

		/// <summary>
		/// A single shared instance with an empty property name. PropertyChanging listeners
		/// therefore cannot tell from the arguments which property is about to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(string.Empty);

		#region Action log
		/// <summary>
		/// Records the current (old) value and the incoming one under the name "Id" as an Update
		/// entry. It must run before the field is written, or the old value would already be gone.
		/// </summary>
		private void OnIdChanging(int value)
		{
			base.AddActionLog("Id", this.Id, value, ralmeVio.Log.ActionType.Update);
		}

		/// <summary>
		/// Commits the entry opened under the same name. The string here must match the one passed
		/// to AddActionLog in the Changing hook.
		/// </summary>
		private void OnIdChanged()
		{
			base.CommitActionLog("Id");
		}

		private void OnPageIdChanging(int value)
		{
			base.AddActionLog("PageId", this.PageId, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnPageIdChanged()
		{
			base.CommitActionLog("PageId");
		}

		private void OnModuleTypeIdChanging(int value)
		{
			base.AddActionLog("ModuleTypeId", this.ModuleTypeId, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnModuleTypeIdChanged()
		{
			base.CommitActionLog("ModuleTypeId");
		}

		/// <summary>
		/// Both the old and the new value can be null here, because the column is nullable.
		/// </summary>
		private void OnStaticHtmlIdChanging(System.Nullable<int> value)
		{
			base.AddActionLog("StaticHtmlId", this.StaticHtmlId, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnStaticHtmlIdChanged()
		{
			base.CommitActionLog("StaticHtmlId");
		}

		private void OnTitleChanging(string value)
		{
			base.AddActionLog("Title", this.Title, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnTitleChanged()
		{
			base.CommitActionLog("Title");
		}

		private void OnShowTitleChanging(System.Nullable<bool> value)
		{
			base.AddActionLog("ShowTitle", this.ShowTitle, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnShowTitleChanged()
		{
			base.CommitActionLog("ShowTitle");
		}

		private void OnPlaceHolderIdChanging(System.Guid value)
		{
			base.AddActionLog("PlaceHolderId", this.PlaceHolderId, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnPlaceHolderIdChanged()
		{
			base.CommitActionLog("PlaceHolderId");
		}

		private void OnPositionChanging(int value)
		{
			base.AddActionLog("Position", this.Position, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnPositionChanged()
		{
			base.CommitActionLog("Position");
		}

		private void OnCacheDurationChanging(System.Nullable<int> value)
		{
			base.AddActionLog("CacheDuration", this.CacheDuration, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnCacheDurationChanged()
		{
			base.CommitActionLog("CacheDuration");
		}

		/// <summary>
		/// Every hook in this region passes ActionType.Update, so the first timestamp set on a new
		/// row is also logged as an Update.
		/// </summary>
		private void OnInsertTimeStampChanging(System.DateTime value)
		{
			base.AddActionLog("InsertTimeStamp", this.InsertTimeStamp, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnInsertTimeStampChanged()
		{
			base.CommitActionLog("InsertTimeStamp");
		}

		private void OnUpdateTimeStampChanging(System.DateTime value)
		{
			base.AddActionLog("UpdateTimeStamp", this.UpdateTimeStamp, value, ralmeVio.Log.ActionType.Update);
		}

		private void OnUpdateTimeStampChanged()
		{
			base.CommitActionLog("UpdateTimeStamp");
		}
		#endregion

		#region Mapping
		/// <summary>
		/// Builds the three child sets with callbacks, so adding a child through a set points that
		/// child at this section and removing it clears the link. The EntityRef fields start empty,
		/// so HasLoadedOrAssignedValue is false until LINQ to SQL loads them or a setter assigns
		/// them.
		/// </summary>
		public Section()
		{
			this.settings = new EntitySet<Setting>(new Action<Setting>(this.attach_Settings), new Action<Setting>(this.detach_Settings));
			this._SectionTemplates = new EntitySet<SectionTemplate>(new Action<SectionTemplate>(this.attach_SectionTemplates), new Action<SectionTemplate>(this.detach_SectionTemplates));
			this._FormLabels = new EntitySet<FormLabel>(new Action<FormLabel>(this.attach_FormLabels), new Action<FormLabel>(this.detach_FormLabels));
			this._SectionChange = default(EntityRef<SectionChange>);
			this.page = default(EntityRef<Page>);
			this.placeHolder = default(EntityRef<PlaceHolder>);
			this.staticHtml = default(EntityRef<StaticHtml>);
			this._ModuleType = default(EntityRef<ModuleType>);
		}

		/// <summary>
		/// Stored in the database column SectionId. AutoSync.OnInsert writes the generated value
		/// back into this property after an insert.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="SectionId", Storage="id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this.id;
			}
			set
			{
				// Assigning the value already held raises no events and writes no log entry. The
				// same check guards every column setter below.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="pageId", DbType="Int NOT NULL")]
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
					// Once Page has been loaded or assigned, the raw key can no longer be changed
					// here and LINQ to SQL throws instead. To move the section to another page at
					// that point, assign Page.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="moduleTypeId", DbType="Int NOT NULL")]
		public int ModuleTypeId
		{
			get
			{
				return this.moduleTypeId;
			}
			set
			{
				if ((this.moduleTypeId != value))
				{
					// Same guard as PageId: after ModuleType is loaded or assigned, change the
					// link through ModuleType instead.
					if (this._ModuleType.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnModuleTypeIdChanging(value);
					this.SendPropertyChanging();
					this.moduleTypeId = value;
					this.SendPropertyChanged("ModuleTypeId");
					this.OnModuleTypeIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="staticHtmlId", DbType="Int")]
		public System.Nullable<int> StaticHtmlId
		{
			get
			{
				return this.staticHtmlId;
			}
			set
			{
				if ((this.staticHtmlId != value))
				{
					// Same guard for the StaticHtml link. Setting the key to null counts as a
					// change and is also blocked once StaticHtml is loaded.
					if (this.staticHtml.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnStaticHtmlIdChanging(value);
					this.SendPropertyChanging();
					this.staticHtmlId = value;
					this.SendPropertyChanged("StaticHtmlId");
					this.OnStaticHtmlIdChanged();
				}
			}
		}

		/// <summary>
		/// The DbType allows at most 50 characters in the column.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="title", DbType="NVarChar(50)")]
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="showTitle", DbType="Bit")]
		public System.Nullable<bool> ShowTitle
		{
			get
			{
				return this.showTitle;
			}
			set
			{
				if ((this.showTitle != value))
				{
					this.OnShowTitleChanging(value);
					this.SendPropertyChanging();
					this.showTitle = value;
					this.SendPropertyChanged("ShowTitle");
					this.OnShowTitleChanged();
				}
			}
		}

		/// <summary>
		/// SectionPlaceHolder and the PlaceHolder association both read this Guid. Assigning
		/// PlaceHolder null writes Guid.Empty here.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="PlaceHolder", Storage="placeHolderId", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid PlaceHolderId
		{
			get
			{
				return this.placeHolderId;
			}
			set
			{
				if ((this.placeHolderId != value))
				{
					this.OnPlaceHolderIdChanging(value);
					this.SendPropertyChanging();
					this.placeHolderId = value;
					this.SendPropertyChanged("PlaceHolderId");
					this.OnPlaceHolderIdChanged();
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="position", DbType="Int NOT NULL")]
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

		/// <summary>
		/// SaveorUpdateSection stores null here when it receives an empty cache string.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="cacheDuration", DbType="Int")]
		public System.Nullable<int> CacheDuration
		{
			get
			{
				return this.cacheDuration;
			}
			set
			{
				if ((this.cacheDuration != value))
				{
					this.OnCacheDurationChanging(value);
					this.SendPropertyChanging();
					this.cacheDuration = value;
					this.SendPropertyChanged("CacheDuration");
					this.OnCacheDurationChanged();
				}
			}
		}

		/// <summary>
		/// SaveorUpdateSection sets this only while it still equals DateTime.MinValue, which is the
		/// default for a row that was never saved.
		/// </summary>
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
					this.OnInsertTimeStampChanging(value);
					this.SendPropertyChanging();
					this.insertTimeStamp = value;
					this.SendPropertyChanged("InsertTimeStamp");
					this.OnInsertTimeStampChanged();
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

		/// <summary>
		/// Assign replaces the set's contents. Each child added or removed goes through
		/// attach_Settings or detach_Settings.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Section_Setting", Storage="settings", ThisKey="Id", OtherKey="SectionId")]
		public EntitySet<Setting> Settings
		{
			get
			{
				return this.settings;
			}
			set
			{
				this.settings.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Section_SectionTemplate", Storage="_SectionTemplates", ThisKey="Id", OtherKey="SectionId")]
		public EntitySet<SectionTemplate> SectionTemplates
		{
			get
			{
				return this._SectionTemplates;
			}
			set
			{
				this._SectionTemplates.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Section_FormLabel", Storage="_FormLabels", ThisKey="Id", OtherKey="SectionId")]
		public EntitySet<FormLabel> FormLabels
		{
			get
			{
				return this._FormLabels;
			}
			set
			{
				this._FormLabels.Assign(value);
			}
		}

		/// <summary>
		/// Because IsForeignKey is false and the keys are Id to Id, assigning this never changes a
		/// column of this row. It only wires up the back reference on the SectionChange side.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Section_SectionChange", Storage="_SectionChange", ThisKey="Id", OtherKey="Id", IsUnique=true, IsForeignKey=false)]
		public SectionChange SectionChange
		{
			get
			{
				return this._SectionChange.Entity;
			}
			set
			{
				SectionChange previousValue = this._SectionChange.Entity;
				// The second condition lets the body run even when the value is unchanged (for
				// example null over null) if nothing was loaded or assigned yet. Setting Entity
				// then marks the reference as assigned.
				if (((previousValue != value) 
							|| (this._SectionChange.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The old partner is unlinked first, and its Section is cleared, so a
					// SectionChange never keeps pointing at a section that no longer points back.
					if ((previousValue != null))
					{
						this._SectionChange.Entity = null;
						previousValue.Section = null;
					}
					this._SectionChange.Entity = value;
					if ((value != null))
					{
						value.Section = this;
					}
					this.SendPropertyChanged("SectionChange");
				}
			}
		}

		/// <summary>
		/// Example: assigning a Page with Id 7 removes this section from the old page's Sections,
		/// adds it to page 7's Sections and writes 7 straight into pageId. Assigning null writes 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Page_Section", Storage="page", ThisKey="PageId", OtherKey="Id", IsForeignKey=true)]
		public Page Page
		{
			get
			{
				return this.page.Entity;
			}
			set
			{
				Page previousValue = this.page.Entity;
				if (((previousValue != value) 
							|| (this.page.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared before removal from the old page's Sections. If
						// that collection calls back into this setter, it then finds no previous
						// page to detach again.
						this.page.Entity = null;
						previousValue.Sections.Remove(this);
					}
					this.page.Entity = value;
					if ((value != null))
					{
						value.Sections.Add(this);
						// Writes the field, not the PageId property, so the key guard and the
						// PageId log hooks are bypassed.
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

		/// <summary>
		/// Same pattern as Page. A null assignment sets placeHolderId to Guid.Empty.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="PlaceHolder_Section", Storage="placeHolder", ThisKey="PlaceHolderId", OtherKey="Id", IsForeignKey=true)]
		public PlaceHolder PlaceHolder
		{
			get
			{
				return this.placeHolder.Entity;
			}
			set
			{
				PlaceHolder previousValue = this.placeHolder.Entity;
				if (((previousValue != value) 
							|| (this.placeHolder.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.placeHolder.Entity = null;
						previousValue.Sections.Remove(this);
					}
					this.placeHolder.Entity = value;
					if ((value != null))
					{
						value.Sections.Add(this);
						this.placeHolderId = value.Id;
					}
					else
					{
						this.placeHolderId = default(System.Guid);
					}
					this.SendPropertyChanged("PlaceHolder");
				}
			}
		}

		/// <summary>
		/// Same pattern as Page. Because the key is nullable, a null assignment stores null rather
		/// than 0.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="StaticHtml_Section", Storage="staticHtml", ThisKey="StaticHtmlId", OtherKey="Id", IsForeignKey=true)]
		public StaticHtml StaticHtml
		{
			get
			{
				return this.staticHtml.Entity;
			}
			set
			{
				StaticHtml previousValue = this.staticHtml.Entity;
				if (((previousValue != value) 
							|| (this.staticHtml.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this.staticHtml.Entity = null;
						previousValue.Sections.Remove(this);
					}
					this.staticHtml.Entity = value;
					if ((value != null))
					{
						value.Sections.Add(this);
						this.staticHtmlId = value.Id;
					}
					else
					{
						this.staticHtmlId = default(System.Nullable<int>);
					}
					this.SendPropertyChanged("StaticHtml");
				}
			}
		}

		/// <summary>
		/// Same pattern as Page. A null assignment stores 0 in moduleTypeId.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="ModuleType_Section", Storage="_ModuleType", ThisKey="ModuleTypeId", OtherKey="Id", IsForeignKey=true)]
		public ModuleType ModuleType
		{
			get
			{
				return this._ModuleType.Entity;
			}
			set
			{
				ModuleType previousValue = this._ModuleType.Entity;
				if (((previousValue != value) 
							|| (this._ModuleType.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._ModuleType.Entity = null;
						previousValue.Sections.Remove(this);
					}
					this._ModuleType.Entity = value;
					if ((value != null))
					{
						value.Sections.Add(this);
						this.moduleTypeId = value.Id;
					}
					else
					{
						this.moduleTypeId = default(int);
					}
					this.SendPropertyChanged("ModuleType");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called before every field write and from the attach and detach callbacks. It always
		/// sends the shared empty-name arguments.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}

		/// <summary>
		/// Builds new arguments carrying the property name on each call. Nothing is raised when no
		/// handler is attached.
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Runs when a Setting enters the settings set. It raises PropertyChanging on this section
		/// and then points the child's Section at it.
		/// </summary>
		private void attach_Settings(Setting entity)
		{
			this.SendPropertyChanging();
			entity.Section = this;
		}

		/// <summary>
		/// Runs when a Setting leaves the set and clears the child's link to this section.
		/// </summary>
		private void detach_Settings(Setting entity)
		{
			this.SendPropertyChanging();
			entity.Section = null;
		}

		private void attach_SectionTemplates(SectionTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Section = this;
		}

		private void detach_SectionTemplates(SectionTemplate entity)
		{
			this.SendPropertyChanging();
			entity.Section = null;
		}

		private void attach_FormLabels(FormLabel entity)
		{
			this.SendPropertyChanging();
			entity.Section = this;
		}

		private void detach_FormLabels(FormLabel entity)
		{
			this.SendPropertyChanging();
			entity.Section = null;
		}
		#endregion

		#region Custom Methods
		#region Statics
		#region Get all Section

		/// <summary>
		/// Get all the Section from the DataBase
		/// </summary>
		/// <returns></returns>
		public static IQueryable<Section> AllSection()
		{
			// Returns a deferred query over the context's Sections table. Nothing is read until
			// the caller enumerates it, so filters that callers add (as the delete methods do)
			// become part of the SQL.
			Factory factory = new Factory();

			IQueryable<Section> allSection = factory.FactoryContext.Sections;

			return allSection;
		} 
		#endregion

		public static Section GetSectionById(int sectionId)
        {
			// Looks the section up by primary key through the generic DataCore factory, not
			// through a new Factory instance.
			return DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntity<Section, Int32>(sectionId);
        }

		public static Section GetByStaticHtml(int staticHtmlId)
        {
			Factory factory = new Factory();

			// Returns the first section that uses this static HTML id, or null. With several
			// matches there is no ordering, so which one is returned is not fixed.
			var section = factory.FactoryContext.Sections.Where(s => s.StaticHtmlId == staticHtmlId).FirstOrDefault();

			return section;

		}

		public ModuleType SectionModuleType
		{
			get
            {
				// Each read runs a new lookup with the raw key field, independent of the
				// _ModuleType association.
				return ModuleType.GetModuleById(moduleTypeId);
            }
		}

		public PlaceHolder SectionPlaceHolder
		{
			get
            {
				// Each read runs a new lookup with the raw placeHolderId field, independent of the
				// placeHolder association.
				return PlaceHolder.GetPlaceHolderById(placeHolderId);
            }
		}
		/// <summary>
		/// Get section list for page
		/// </summary>
		/// <param name="pageId">int</param>
		/// <returns>List<Section></returns>
		public static List<Section> GetSectionByPage(int pageId)
        {
            var retVal = new List<Section>();
            var cache = new CacheUtil();

            // The loader handed to GetFromCache. It lists the sections that match one criterion,
            // PageId equal to the given id.
            Func<List<Section>> invoke = null;
            invoke = new Func<List<Section>>(() =>
            {
                var criteria = new List<ralmeVio.DataCore.Criteria>()
                            {
                                new ralmeVio.DataCore.Criteria()
                                {
                                    Key = "PageId",
                                    Operand = DataCore.Operand.Equal,
                                    Value = pageId
                                }
                            };

				retVal =  DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.List<Section>(criteria);
                return retVal;
            });

            // For page 12 the key is "ralmeVio.CMS.Data.Entities.Section_12". SaveorUpdateSection,
            // SaveSection and the delete methods remove keys in this same format.
            retVal = cache.GetFromCache<List<Section>>(string.Format("{0}_{1}", typeof(Section).FullName, pageId), invoke);

            return retVal;
        }
        /// <summary>
        /// Get Section models for page
        /// </summary>
        /// <param name="pageId">int</param>
        /// <returns>List<SectionModel></returns>
        public static List<SectionModel> GetSections(int pageId)
        {
            var retVal = new List<SectionModel>();
            var cache = new CacheUtil();

            Func<List<SectionModel>> invoke = null;
            invoke = new Func<List<SectionModel>>(() =>
            {
                var criteria = new List<ralmeVio.DataCore.Criteria>()
                            {
                                new ralmeVio.DataCore.Criteria()
                                {
                                    Key = "PageId",
                                    Operand = DataCore.Operand.Equal,
                                    Value = pageId
                                }
                            };

                var list = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.List<Section>(criteria);


                // PlaceHolder and ModuleType are read with the null-conditional operator, so a
                // missing link gives a null field. Each read of s.SectionHtml calls
                // StaticHtml.GetById again, and s.SectionSettings goes through its own cache.
                retVal = list.Select(s => new SectionModel()
                {
                    Id = s.Id,
                    ContentPlaceHolderId = s.PlaceHolder?.ContentPlaceHolderId,
                    ModulePath = s.ModuleType?.Path,
                    PageId = s.PageId,
                    Position = s.Position,
                    SectionHtml = s.SectionHtml == null ? null : new StaticHtmlModel
                    {
                        Content = s.SectionHtml.Content,
                        Name = s.SectionHtml.Name
                    },
                    SectionSettings = s.SectionSettings,
                    ShowTitle = s.ShowTitle,
                    Title =s.Title
                }).ToList();
                return retVal;
            });

            // This key uses SectionModel's full name, so it is separate from the Section list key
            // of the same page. Saves and deletes remove both.
            retVal = cache.GetFromCache<List<SectionModel>>(string.Format("{0}_{1}", typeof(SectionModel).FullName, pageId), invoke);

            return retVal;
        }

		/// <summary>
		/// Get section list for page no cache
		/// </summary>
		/// <param name="pageId">int</param>
		/// <returns>List<Section></returns>
		public static List<Section> GetSectionByPageNoCache(int pageId)
		{
			// Same single PageId criterion as GetSectionByPage, but it reads the database directly
			// and never touches the cache.
			var criteria = new List<ralmeVio.DataCore.Criteria>()
							{
								new ralmeVio.DataCore.Criteria()
								{
									Key = "PageId",
									Operand = DataCore.Operand.Equal,
									Value = pageId
								}
							};

			return DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.List<Section>(criteria);
		}

        #endregion

		#region Instances

		private List<ListTemplate> SectionTemplatesList
		{
			get
			{
				// Each read asks SectionTemplate.List again, and nothing is kept on the instance.
				return SectionTemplate.List(this.Id);
			}
		}
		/// <summary>
		/// Extract List of Section Templates(for them first check own section templates and if no such templates exists then use application templates
		/// </summary>
		/// <param name="siteId"></param>
		/// <param name="siteVersion"></param>
		/// <returns>
		/// returns list of section templates for own section , or list of application templates for section when section does not have own templates
		///</returns>
		public List<ListTemplate> ListTemplates(ListTemplateType listTemplateType, int siteId, SiteVersion siteVersion)
		{
			// With no section templates of its own, the section falls back to the application
			// templates for the given type, site and version. A non-empty result reads the
			// property twice, which means two lookups.
			if (SectionTemplatesList.Count == 0)
				return ApplicationListTemplate.List(listTemplateType, siteId, siteVersion);
			else
				return SectionTemplatesList;
		}
		public List<Setting> OnlySectionSettingsNoCache
		{
			get
			{
				// Only this section's own settings, with no site settings merged in.
				var setting = Setting.SectionSettingsNoCache(this.Id).ToList();
				return setting;
			}

		}
		/// <summary>
		/// get merged settings from site and section (section settings overrite site settings)
		/// </summary>
		/// <param name="sectionId"></param>
		/// <param name="siteId"></param>
		/// <returns>list of merged settings</returns>
		public static List<Setting> GetSectionSettings(int sectionId, int siteId)
		{
			// Section settings override site settings by key. Example: site A=1, B=2 and section
			// B=5, C=3 give A=1, B=5, C=3. The work is done on the list that Copy returns.
			var siteSettings = Setting.SiteSettings(siteId);
			var oSiteSettingCopy = siteSettings.Copy();
			var oSectionSettings = Setting.SectionSettings(sectionId).ToList();

			foreach (var sectionSetting in oSectionSettings)
			{
				var duplicateSetting =
					oSiteSettingCopy.Where(s => s.Key.Equals(sectionSetting.Key)).SingleOrDefault();
				if (duplicateSetting == null)
					oSiteSettingCopy.Add(sectionSetting);
				else
					oSiteSettingCopy.Where(s => s.Key.Equals(sectionSetting.Key)).Single().Value = sectionSetting.Value;
			}
			return oSiteSettingCopy;
		}

		public static List<Section> GetSectionsBySettings(string settingsKey, string settingsValue)
		{
			Factory factory = new Factory();
			// The left join followed by o != null keeps only sections with a matching setting. A
			// section with two matching settings appears twice, because nothing removes
			// duplicates.
			var Datasource = from sec in factory.FactoryContext.Sections
							 join set in factory.FactoryContext.Settings
							 on sec equals set.Section
									 into g
							 from o in g.DefaultIfEmpty()
							 where o != null && o.Key == settingsKey && o.Value == settingsValue
							 select sec;
			return Datasource.ToList();
		}

		#endregion
		#region Binding HTML
		/// <summary>
		/// Gets an IEnumerable containing the sections for a Html dropdown list
		/// </summary>
		public static IEnumerable BindSection()
		{
			Factory factory = new Factory();

			// The query runs when ToArray is called. Example CompleteDescription for title "News",
			// id 5, site "Main", page "Home" and module "Text": "News  5 / Main / Home / News (
			// Text )".
			var linq = from s in factory.FactoryContext.Sections
					   select new
					   {
						   s.Title,
						   s.Id,
						   CompleteDescription = s.Title + ' ' + ' ' + s.Id + ' ' + '/' + ' ' + s.Page.Site.Name + ' ' + '/' + ' ' +
												 s.Page.Title + ' ' + '/' + ' ' + s.Title + ' ' + '(' + ' ' + s.ModuleType.Name + ' ' + ')'
					   };
			return linq.ToArray();
		}
		#endregion

		#region Section List
		public static IEnumerable SectionList()
		{
			Factory factory = new Factory();

			// One anonymous row per section, with the page title and module name taken from the
			// associations. ToList runs the query at once.
			var linq = from s in factory.FactoryContext.Sections
					   select new
					   {
						   s.Id,
						   s.Title,
						   Page = s.Page.Title,
						   Module = s.ModuleType.Name
					   };
			return linq.ToList();
		}
		#endregion
		#region Section List by Page or by module

		public static IEnumerable SectionListbyPageorModule(string pag, string mod)
		{
			// Four cases: page only, module only, neither (which returns SectionList), or both.
			// For example, pag "3" with mod "" filters by page 3. Only the empty string counts as
			// "not given".
			if (pag != String.Empty && mod == string.Empty)
			{
				Factory factory = new Factory();
				var linq = from s in factory.FactoryContext.Sections.Where(s => s.Page.Id == int.Parse(pag))
						   select new
						   {
							   s.Id,
							   s.Title,
							   Page = s.Page.Title,
							   Module = s.ModuleType.Name
						   };
				return linq.ToList();
			}
			if (pag == String.Empty && mod != string.Empty)
			{
				Factory factory = new Factory();
				var linq = from s in factory.FactoryContext.Sections.Where(s => s.ModuleType.Id == int.Parse(mod))
						   select new
						   {
							   s.Id,
							   s.Title,
							   Page = s.Page.Title,
							   Module = s.ModuleType.Name
						   };
				return linq.ToList();
			}
			if (pag == string.Empty && mod == string.Empty)
				return SectionList();

			{
				Factory factory = new Factory();
				var linq = from s in
							   factory.FactoryContext.Sections.Where(
								   s => s.ModuleType.Id == int.Parse(mod) && s.Page.Id == int.Parse(pag))
						   select new
						   {
							   s.Id,
							   s.Title,
							   Page = s.Page.Title,
							   Module = s.ModuleType.Name
						   };
				return linq.ToList();
			}
		}

		#endregion

		public static IEnumerable FindByModuleTypeSite(int moduleTypeId, int siteId)
		{

			Factory factory = new Factory();
			// Rows are ordered by page title. Id and SectionId carry the same section id.
			var linq = from s in factory.FactoryContext.Sections.Where(s => s.ModuleTypeId == moduleTypeId && s.Page.SiteId == siteId).OrderBy(s => s.Page.Title)
					   select new
					   {
						   s.Id,
						   PageId = s.Page.Id,
						   s.Page.PageAlias,
						   PageTitle = s.Page.Title,
						   SectionId = s.Id
					   };


			// The query is returned without being run, so it executes when the caller enumerates
			// it.
			return linq;
		}

		/// <summary>
		/// Pagination
		/// </summary>
		/// <param name="searchCriteria">search criteria</param>
		/// <param name="orderBy">order by expression</param>
		/// <param name="currentPage">the current page</param>
		/// <param name="pageSize">nr of rows per page</param>
		/// <param name="moduleTypeId">module type id</param>
		/// <param name="siteId">site id</param>
		/// <returns></returns>
		public static ralmeVio.DataCore.CustomDataSource GetPagesByModuleType(List<ralmeVio.DataCore.Criteria> searchCriteria, List<ralmeVio.DataCore.OrderByStruct> orderBy, int currentPage, int pageSize, int moduleTypeId, int siteId)
		{
			Factory factory = new Factory();
			var tableQuery = (from s in factory.FactoryContext.Sections where s.ModuleTypeId == moduleTypeId && s.Page.SiteId == siteId select s).AddClause(searchCriteria).AddOrder(orderBy).Distinct();
			// The total is counted on the filtered query before paging, so it covers every
			// matching row, not just one page.
			int count = tableQuery.Count();
			// currentPage counts from 0. With pageSize 20, page 0 takes rows 1 to 20 and page 2
			// skips 40 and takes rows 41 to 60.
			var result = tableQuery.Skip(pageSize * currentPage).Take(pageSize).ToList();
			ralmeVio.DataCore.CustomDataSource retVal = new ralmeVio.DataCore.CustomDataSource(result, count);
			return retVal;
		}

		#region Relationships
		public StaticHtml SectionHtml
        {
			get
            {
				// Null when the section has no static HTML id. Otherwise each read runs a new
				// StaticHtml.GetById lookup.
				if(this.StaticHtmlId != null)
					return StaticHtml.GetById((int)this.StaticHtmlId);

				return null;
            }
        }

		public Page SectionPage
		{
			get
			{
				// Each read runs a new Page.GetPageById lookup. SectionSettings uses it to find
				// the site.
				return Page.GetPageById(this.PageId);
			}
		}



		#endregion


		#region Insert/Update/Delete
		public static int SaveorUpdateSection(Int32 SecId, string pgId, string modId, string title, bool showTitle, string place, string htmlId, string pos, string cache, DateTime timp)
		{
			// Before anything else, oSection.PageId still holds the page the section is on now.
			// The cache removals below depend on reading it before PageId is reassigned.
			Section oSection = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntityOrNew<Section, Int32>(SecId);
			var cacheUtil = new CacheUtil();

			// The entries are removed under the page id passed in and under the page the section
			// leaves, in the same "<type>_<page id>" format GetSectionByPage and GetSections read.
			cacheUtil.RemoveFromCache(typeof(Section).FullName + "_" + pgId);
			cacheUtil.RemoveFromCache(typeof(SectionModel).FullName + "_" + pgId);
			cacheUtil.RemoveFromCache(typeof(Section).FullName + "_" + oSection.PageId);
			cacheUtil.RemoveFromCache(typeof(SectionModel).FullName + "_" + oSection.PageId);
			// These removals also clear the section's own Setting, SectionTemplate and
			// merged-settings keys, in the formats that SaveSection and SectionSettings use.
			cacheUtil.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, SecId));
			cacheUtil.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, SecId));
			cacheUtil.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, SecId));

			// Each int.Parse or new Guid throws on text that is not a number or a GUID. By then
			// the cache entries above are already removed. The PageId setter also throws if Page
			// is already loaded.
			oSection.PageId = int.Parse(pgId);
			oSection.ModuleTypeId = int.Parse(modId);
			oSection.Title = title;
			oSection.ShowTitle = showTitle;
			oSection.PlaceHolderId = new Guid(place);

			// An empty htmlId clears the link to static HTML by storing null.
			if (htmlId != string.Empty)
			{
				oSection.StaticHtmlId = int.Parse(htmlId);
			}
			else
			{
				oSection.StaticHtmlId = null;
			}

			oSection.Position = int.Parse(pos);

			//insert new cache param
			if (cache != string.Empty)
			{
				oSection.CacheDuration = int.Parse(cache);
			}
			else
			{
				oSection.CacheDuration = null;
			}



			// Keeps the first insert time on later updates. A new entity still has
			// DateTime.MinValue, so it gets timp, while an existing row keeps its stored value.
			if (oSection.InsertTimeStamp == DateTime.MinValue)
				oSection.InsertTimeStamp = timp;

			oSection.UpdateTimeStamp = timp;





			// Changes are submitted before save() is called, because a new row only receives its
			// generated Id from the insert. The action log is then tagged with that real Id.
			DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
			oSection.save();
			return oSection.Id;
		}

		public void SaveSection()
		{
			Factory factory = new Factory();
			// An Id of 0 means the row was never inserted, so it is queued for insert. Otherwise
			// the tracked changes are submitted as an update.
			if (this.Id == 0)
				factory.FactoryContext.Sections.InsertOnSubmit(this);

			DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();

			var cache = new CacheUtil();

			// The cache entries are removed after the submit, using the current Id and PageId. A
			// new section therefore clears keys under its newly generated Id.
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, this.Id));
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, this.Id));
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, this.PageId));
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, this.PageId));
			cache.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, this.Id));
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, this.Id));

		}

		internal void save()
		{
			// Tags the collected log entries with this section's Id and adds them to the current
			// transaction. It must run after the Id is final.
			this.SetObjectId(this.Id);
			AddLogsToCurrentTransaction();
		}

		public static void DelSection(int iId)
		{
			// When no section is found, nothing is removed and no cache entry is touched.
			Section oSection = GetSectionById(iId);

			if (oSection != null)
			{
				var cache = new CacheUtil();
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, iId));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, iId));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, oSection.PageId));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, oSection.PageId));

				// Also removes a Setting key in the "_SectionId<id>" format, which differs from
				// the plain "<type>_<id>" key above.
				cache.RemoveFromCache(string.Format("{0}_SectionId{1}", typeof(Setting).FullName, iId));

				cache.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, iId));

				// The cache entries are removed before the delete is submitted.
				DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(oSection);
				DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
			}
		}


		public static void DelSectionByPage(int iPageID)
		{
			var cache = new CacheUtil();

			// The PageId filter is added to the deferred query, so only this page's sections are
			// read. Each one is then removed and submitted separately.
			var secPage = AllSection();
			secPage = secPage.Where(s => s.PageId == iPageID);

			foreach (Section oSec in secPage)
			{
				if (oSec != null)
				{
					DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(oSec);
					DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
				}
				// Removes the per-section setting, model and template entries for each deleted
				// section. The page's section and model list entries are removed once after the loop.
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, oSec.Id));

				cache.RemoveFromCache(string.Format("{0}_SectionId{1}", typeof(Setting).FullName, oSec.Id));

				cache.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, oSec.Id));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, oSec.Id));
			}

			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, iPageID));
			cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, iPageID));

		}

		public static void DelSectionByModuleType(int iModulTypeID)
		{
			var cache = new CacheUtil();
			// The filter is added to the deferred query, and each matching section is removed and
			// submitted on its own as the loop reaches it.
			var secModType = AllSection();
			secModType = secModType.Where(s => s.ModuleTypeId == iModulTypeID);

			foreach (Section oSec in secModType)
			{
				if (oSec != null)
				{
					DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(oSec);
					DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
				}
				// Sections of one module type can sit on many pages, so each section's own page
				// list entries are removed here.
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Setting).FullName, oSec.Id));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionTemplate).FullName, oSec.Id));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, oSec.PageId));
				cache.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, oSec.PageId));

				cache.RemoveFromCache(string.Format("{0}_SectionId{1}", typeof(Setting).FullName, oSec.Id));
				cache.RemoveFromCache(string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName, oSec.Id));
			}
		}
		#endregion
		#region Search
		public static List<Section> GetSectionsWithDescription(int siteId, string description)
		{
			Factory factory = new Factory();
			// Only sections on the given site that have a SectionChange row whose Description
			// contains the text are returned.
			var result = from s in factory.FactoryContext.Sections
						 where
							 s.Page.SiteId.Equals(siteId) &&
							 (s.SectionChange != null && s.SectionChange.Description.Contains(description))
						 select s;
			return result.ToList();
		}
		#endregion

		#region For UI builder

		public static void SaveSectionForGenerator(Section section)
		{
			Factory factory = new Factory();
			// Same insert-or-update step as SaveSection, but no cache entries are removed and no
			// action logs are added.
			if (section.Id == 0)
			{
				factory.FactoryContext.Sections.InsertOnSubmit(section);
			}
			DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
		}

		public List<SettingModel> SectionSettings
		{
			get
			{
				var cache = new CacheUtil();
				// Example key for section 5: the full name of SettingModel followed by
				// "_SectionSettings_SectionId:5". SaveorUpdateSection, SaveSection and the delete
				// methods remove this same key.
				string cacheKey = string.Format("{0}_SectionSettings_SectionId:{1}", typeof(SettingModel).FullName,
					this.Id);

				Func<List<SettingModel>> invoke = new Func<List<SettingModel>>(() =>
				{
					// Finds the site through SectionPage, which runs a page lookup whenever this
					// loader runs.
					var siteSettings = Setting.GetSiteSettings(SectionPage.SiteId);
					var oSiteSettingCopy = siteSettings.Copy();
					var oSectionSettings = Setting.GetSectionSettings(this.Id).ToList();

					foreach (var sectionSetting in oSectionSettings)
					{
						// Merges by key like GetSectionSettings, but uses Any and FirstOrDefault.
						// Duplicate keys in the site list therefore do not throw, and only the
						// first match is overwritten. Example: site A=1, B=2 and section B=5 give
						// A=1, B=5.
						if (!oSiteSettingCopy.Any(s => s.Key.Equals(sectionSetting.Key)))
							oSiteSettingCopy.Add(sectionSetting);
						else
						{
							var duplicateSetting =
								oSiteSettingCopy.FirstOrDefault(s => s.Key.Equals(sectionSetting.Key));
							duplicateSetting.Value = sectionSetting.Value;
						}
					}
					return oSiteSettingCopy;

				});

				var oSiteSettingCopy = cache.GetFromCache<List<SettingModel>>(cacheKey, invoke);

				return oSiteSettingCopy;
			}
		}
		#endregion
		#endregion
	}
}
