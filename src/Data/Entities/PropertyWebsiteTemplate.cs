/*
 * Maps a row of dbo.PropertyWebsiteTemplates with LINQ to SQL: a name, a required Template,
 * optional home and popup Templates, a theme for each, a sort Weight, a preview image and a
 * CustomTemplate flag. Each template key has an EntityRef whose setter moves this row between the
 * matching collection on the Template side and copies that Template's Id. The
 * CustomPWTemplatePackages set links the row to the owners it is packaged for. The three-argument
 * List uses those packages to choose which custom templates an owner sees, returning every
 * non-custom template plus the matching custom ones, ordered by Weight. Other static helpers list
 * all rows or one page, fetch by id, save and delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;

namespace ralmeVio.CMS.Data.Entities
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.PropertyWebsiteTemplates")]
	public partial class PropertyWebsiteTemplate : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// A single args instance with an empty property name is reused for every PropertyChanging
		/// event this class raises.
		/// </summary>
		private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);

		private int _Id;

		private string _Name;

		private int _TemplateId;

		/// <summary>
		/// These nullable keys are for the optional home and popup templates, where null means
		/// none; TemplateId, by contrast, is required.
		/// </summary>
		private int? _HomeTemplateId;

		private int? _PopupTemplateId;

		private string _Theme;

		private string _HomeTheme;

		private string _PopupTheme;

		private int _Weight;

		/// <summary>
		/// When true, the three-argument List returns this template only if one of its packages has
		/// a matching owner.
		/// </summary>
		private bool _CustomTemplate;

		private string _PreviewImage;

		private EntitySet<CustomPWTemplatePackage> _CustomPWTemplatePackages;

		private EntityRef<Template> _Template;

		private EntityRef<Template> _PopupTemplate;

		private EntityRef<Template> _HomeTemplate;

		public PropertyWebsiteTemplate()
		{
			this._CustomPWTemplatePackages = new EntitySet<CustomPWTemplatePackage>(new Action<CustomPWTemplatePackage>(this.attach_CustomPWTemplatePackages), new Action<CustomPWTemplatePackage>(this.detach_CustomPWTemplatePackages));
			this._Template = default(EntityRef<Template>);
			this._PopupTemplate = default(EntityRef<Template>);
			this._HomeTemplate = default(EntityRef<Template>);

		}

		/// <summary>
		/// The database generates this identity key and it is read back on insert; Save treats 0 as
		/// not yet inserted.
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
		/// UpdateCheck.Never on this and every later column leaves them out of LINQ to SQL's
		/// optimistic concurrency check, so an update does not fail because another writer changed
		/// them first.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(50) NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				if ((this._Name != value))
				{
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_TemplateId", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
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
					// The key cannot change while the Template reference is loaded or assigned;
					// assign Template instead, so that key and entity change together.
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HomeTemplateId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public int? HomeTemplateId
		{
			get
			{
				return this._HomeTemplateId;
			}
			set
			{
				if ((this._HomeTemplateId != value))
				{
					// As with TemplateId, once HomeTemplate is loaded or assigned, only that
					// reference may change this key.
					if (this._HomeTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._HomeTemplateId = value;
					this.SendPropertyChanged("HomeTemplateId");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PopupTemplateId", DbType="Int NULL", UpdateCheck=UpdateCheck.Never)]
		public int? PopupTemplateId
		{
			get
			{
				return this._PopupTemplateId;
			}
			set
			{
				if ((this._PopupTemplateId != value))
				{
					if (this._PopupTemplate.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.SendPropertyChanging();
					this._PopupTemplateId = value;
					this.SendPropertyChanged("PopupTemplateId");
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

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_HomeTheme", DbType="VarChar(50) NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string HomeTheme
		{
			get
			{
				return this._HomeTheme;
			}
			set
			{
				if ((this._HomeTheme != value))
				{
					this.SendPropertyChanging();
					this._HomeTheme = value;
					this.SendPropertyChanged("HomeTheme");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PopupTheme", DbType="VarChar(50) NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string PopupTheme
		{
			get
			{
				return this._PopupTheme;
			}
			set
			{
				if ((this._PopupTheme != value))
				{
					this.SendPropertyChanging();
					this._PopupTheme = value;
					this.SendPropertyChanged("PopupTheme");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Weight", DbType="Int NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public int Weight
		{
			get
			{
				return this._Weight;
			}
			set
			{
				if ((this._Weight != value))
				{
					this.SendPropertyChanging();
					this._Weight = value;
					this.SendPropertyChanged("Weight");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CustomTemplate", DbType="bit NOT NULL", UpdateCheck=UpdateCheck.Never)]
		public bool CustomTemplate
		{
			get
			{
				return this._CustomTemplate;
			}
			set
			{
				if ((this._CustomTemplate != value))
				{
					this.SendPropertyChanging();
					this._CustomTemplate = value;
					this.SendPropertyChanged("CustomTemplate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_PreviewImage", DbType="VarChar(150) NULL", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public string PreviewImage
		{
			get
			{
				return this._PreviewImage;
			}
			set
			{
				if ((this._PreviewImage != value))
				{
					this.SendPropertyChanging();
					this._PreviewImage = value;
					this.SendPropertyChanged("PreviewImage");
				}
			}
		}

		/// <summary>
		/// These are the packages that point here through PropertyWebsiteTemplateId; the handlers
		/// set or clear each package's PropertyWebsiteTemplate as it joins or leaves.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="PropertyWebsiteTemplate_CustomPWTemplatePackage", Storage="_CustomPWTemplatePackages", ThisKey="Id", OtherKey="PropertyWebsiteTemplateId")]
		public EntitySet<CustomPWTemplatePackage> CustomPWTemplatePackages
		{
			get
			{
				return this._CustomPWTemplatePackages;
			}
			set
			{
				this._CustomPWTemplatePackages.Assign(value);
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate", Storage="_Template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template Template
		{
			get
			{
				return this._Template.Entity;
			}
			set
			{
				Template previousValue = this._Template.Entity;
				// The body also runs on an unchanged value if the reference was never loaded or
				// assigned, so a first null assignment still marks it assigned.
				if (((previousValue != value) 
							|| (this._Template.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					// The setter leaves the old Template's PropertyWebsiteTemplates collection and
					// joins the new one's, so both ends show the same link.
					if ((previousValue != null))
					{
						this._Template.Entity = null;
						previousValue.PropertyWebsiteTemplates.Remove(this);
					}
					this._Template.Entity = value;
					if ((value != null))
					{
						value.PropertyWebsiteTemplates.Add(this);
						this._TemplateId = value.Id;
					}
					else
					{
						// With no Template, TemplateId falls back to 0, the int default, because
						// the column is not nullable.
						this._TemplateId = default(int);
					}
					this.SendPropertyChanged("Template");
				}
			}
		}

		/// <summary>
		/// This link ties PopupTemplateId to the Template's PropertyWebsitePopupTemplates
		/// collection, separate from the main and home links, so one Template may fill several
		/// roles on the same row.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate1", Storage="_PopupTemplate", ThisKey="PopupTemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template PopupTemplate
		{
			get
			{
				return this._PopupTemplate.Entity;
			}
			set
			{
				Template previousValue = this._PopupTemplate.Entity;
				if (((previousValue != value) 
							|| (this._PopupTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._PopupTemplate.Entity = null;
						previousValue.PropertyWebsitePopupTemplates.Remove(this);
					}
					this._PopupTemplate.Entity = value;
					if ((value != null))
					{
						value.PropertyWebsitePopupTemplates.Add(this);
						this._PopupTemplateId = value.Id;
					}
					else
					{
						// Unlike the main template, clearing the popup sets its key to null rather
						// than 0.
						this._PopupTemplateId = default(Nullable<int>);
					}
					this.SendPropertyChanged("PopupTemplate");
				}
			}
		}

		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Template_PropertyWebsiteTemplate2", Storage="_HomeTemplate", ThisKey="HomeTemplateId", OtherKey="Id", IsForeignKey=true)]
		public Template HomeTemplate
		{
			get
			{
				return this._HomeTemplate.Entity;
			}
			set
			{
				Template previousValue = this._HomeTemplate.Entity;
				if (((previousValue != value) 
							|| (this._HomeTemplate.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						this._HomeTemplate.Entity = null;
						previousValue.PropertyWebsiteHomeTemplates.Remove(this);
					}
					this._HomeTemplate.Entity = value;
					if ((value != null))
					{
						// The home link uses the Template's PropertyWebsiteHomeTemplates
						// collection, the third of the three lists a Template keeps for these
						// rows.
						value.PropertyWebsiteHomeTemplates.Add(this);
						this._HomeTemplateId = value.Id;
					}
					else
					{
						this._HomeTemplateId = default(Nullable<int>);
					}
					this.SendPropertyChanged("HomeTemplate");
				}
			}
		}

		public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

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
				this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}

		#region Attachment handlers

		private void attach_CustomPWTemplatePackages(CustomPWTemplatePackage entity)
		{
			this.SendPropertyChanging();
			// Adding a package to this set points it at this template, which also copies this Id
			// into its PropertyWebsiteTemplateId.
			entity.PropertyWebsiteTemplate = this;
		}

		private void detach_CustomPWTemplatePackages(CustomPWTemplatePackage entity)
		{
			this.SendPropertyChanging();
			entity.PropertyWebsiteTemplate = null;
		}

		#endregion

		/// <summary>
		/// Returns every template ordered by ascending Weight, with no filtering or paging.
		/// </summary>
		public static List<PropertyWebsiteTemplate> ListAll() {
			var f = new Factory();
			var result = from pwt in f.FactoryContext.PropertyWebsiteTemplates
				orderby pwt.Weight
				select pwt;

			return result.ToList();
		}

		public static CustomDataSource ListAll(string criteriaTree, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize) {
			var f = new Factory();

			// Rows to skip are page size times the zero-based page index, floored at 0; pageSize
			// 10 with page 3 skips 30 and takes 10.
			var index = Math.Max(pageSize * curentPageIndex, 0);

			var dataContext = f.FactoryContext;
			var pwtList = dataContext.PropertyWebsiteTemplates.AsQueryable();

			pwtList = pwtList.AddCriteriaTree(criteriaTree, true).AddOrder(orderBy, true);

			// Counted before Skip and Take, so the total spans all matching templates rather than
			// one page.
			var total = pwtList.Count();

			var result = pwtList.Skip(index).Take(pageSize).ToList();

			return new CustomDataSource(result, total);
		}

		public static List<PropertyWebsiteTemplate> List() {
			// Same as List(null, false, string.Empty): every non-custom template, plus custom ones
			// only where a package's owner passes the test against a null OwnerId and IsAgent
			// false.
			return List(null, false);
		}

		public static List<PropertyWebsiteTemplate> List(int? ownerId, bool isAgent) {
			// An empty code switches off the Code test, so OwnerId and IsAgent alone decide which
			// custom templates are included.
			return List(ownerId, isAgent, string.Empty);
		}

		/// <summary>
		/// The templates that are not custom, and the custom ones packaged for this owner (same
		/// OwnerId and IsAgent, and same Code when a code is given), by ascending Weight.
		/// </summary>
		public static List<PropertyWebsiteTemplate> List(int? ownerId, bool isAgent, string code) {
			var f = new Factory();
			// For example, with owner 5, agent false and code "B": a non-custom template passes at
			// once, while a custom one passes only if some package's owner has OwnerId 5, IsAgent
			// false and Code "B". A custom template with no packages never passes.
			var result = from pwt in f.FactoryContext.PropertyWebsiteTemplates
				where !pwt.CustomTemplate || pwt.CustomPWTemplatePackages.Any(p => p.CustomPWTemplate_Owner.OwnerId == ownerId
					&& p.CustomPWTemplate_Owner.IsAgent == isAgent && (code == null || code == string.Empty || p.CustomPWTemplate_Owner.Code == code))
				orderby pwt.Weight
				select pwt;

			return result.ToList();
		}

		/// <summary>
		/// Returns null when no template has this id.
		/// </summary>
		public static PropertyWebsiteTemplate Get(int id) {
			var f = new Factory();

			return f.FactoryContext.PropertyWebsiteTemplates.FirstOrDefault(pwt => pwt.Id == id);
		}

		public void Save() {
			// Id 0 queues an insert before the submit; a row that already has an Id goes straight
			// to SubmitChanges.
			if (this.Id == 0) {
				var f = new Factory();
				f.FactoryContext.PropertyWebsiteTemplates.InsertOnSubmit(this);
			}

			Factory<DataCMSDataContext>.SubmitChanges();
		}

		/// <summary>
		/// Does nothing when the id is not found; otherwise it removes just this row and submits,
		/// without calling CustomPWTemplatePackage.Delete for its packages.
		/// </summary>
		public static void Delete(int iId) {
			var pwt = Get(iId);

			if (pwt != null) {
				Factory<DataCMSDataContext>.Remove(pwt);
				Factory<DataCMSDataContext>.SubmitChanges();
			}
		}

	}
}
