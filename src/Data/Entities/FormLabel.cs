/*
 * Maps one row of dbo.FormLabels, a named text value for a section and culture, as a LINQ to SQL
 * entity that logs its own edits. Each column setter calls a Changing hook that passes the old and
 * new value to AddActionLog, raises the change events, writes the field, and then commits the log
 * entry for that property. Static helpers read labels by key or through a cache keyed on section,
 * name and culture, and list them as flat rows. Others save or delete labels, and these rebuild
 * the same cache key in RemoveFromCacheFormLabel to evict entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.Log.DAO;
using ralmeVio.Log;
using ralmeVio.Log.LogInfo;

namespace ralmeVio.CMS.Data.Entities
{
    [global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.FormLabels")]
	[global::System.Serializable()]
	public class FormLabel : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
		
		private int _Id;
		
		private int _SectionId;
		
		private string _Name;
		
		private string _Culture;
		
		private string _Value;
		
		/// <summary>
		/// Reference to the owning section. Whether it HasLoadedOrAssignedValue decides if
		/// SectionId may still be set directly.
		/// </summary>
		private EntityRef<Section> _Section;

        #region Extensibility Method Definitions

        /// <summary>
        /// Runs before the field is written, so this.Id still returns the old value that the log
        /// pairs with the new one.
        /// </summary>
        private void OnIdChanging(int value)
        {
            this.AddActionLog("Id", this.Id, value);
        }

        /// <summary>
        /// Runs after the change events, once the new value is stored, and commits the entry that
        /// OnIdChanging recorded under the same property name.
        /// </summary>
        private void OnIdChanged()
        {
            this.CommitActionLog("Id");
        }

        private void OnSectionIdChanging(int value)
        {
            this.AddActionLog("SectionId", this.SectionId, value);
        }

        private void OnSectionIdChanged()
        {
            this.CommitActionLog("SectionId");
        }

        private void OnNameChanging(string value)
        {
            this.AddActionLog("Name", this.Name, value);
        }

        private void OnNameChanged()
        {
            this.CommitActionLog("Name");
        }

        private void OnCultureChanging(string value)
        {
            this.AddActionLog("Culture", this.Culture, value);
        }

        private void OnCultureChanged()
        {
            this.CommitActionLog("Culture");
        }

        private void OnValueChanging(string value)
        {
            this.AddActionLog("Value", this.Value, value);
        }

        private void OnValueChanged()
        {
            this.CommitActionLog("Value");
        }

        #endregion

        public FormLabel()
		{
			this._Section = default(EntityRef<Section>);
		}
		
		/// <summary>
		/// Database-generated identity key. AutoSync.OnInsert copies the new value back into _Id
		/// after an insert is submitted, so it is only meaningful after SubmitChanges.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="FormLabelsId", Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
		public int Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				// An equal value returns at once, so reassigning the same key raises no events and
				// logs nothing.
				if ((this._Id != value))
				{
					this.OnIdChanging(value);
					this.SendPropertyChanging();
					this._Id = value;
					this.SendPropertyChanged("Id");
					this.OnIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SectionId", DbType="Int NOT NULL")]
		public int SectionId
		{
			get
			{
				return this._SectionId;
			}
			set
			{
				if ((this._SectionId != value))
				{
					// Once the Section reference is loaded or assigned, the key may only change
					// through the Section setter, which keeps reference and key in step. Setting
					// it here throws instead.
					if (this._Section.HasLoadedOrAssignedValue)
					{
						throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
					}
					this.OnSectionIdChanging(value);
					this.SendPropertyChanging();
					this._SectionId = value;
					this.SendPropertyChanged("SectionId");
					this.OnSectionIdChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Name", DbType="NVarChar(100)")]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				// Strings are compared by value, so assigning an equal string, or null to a null
				// field, does nothing.
				if ((this._Name != value))
				{
					this.OnNameChanging(value);
					this.SendPropertyChanging();
					this._Name = value;
					this.SendPropertyChanged("Name");
					this.OnNameChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Culture", DbType="NVarChar(50)")]
		public string Culture
		{
			get
			{
				return this._Culture;
			}
			set
			{
				if ((this._Culture != value))
				{
					this.OnCultureChanging(value);
					this.SendPropertyChanging();
					this._Culture = value;
					this.SendPropertyChanged("Culture");
					this.OnCultureChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Value", DbType="NVarChar(500)")]
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				if ((this._Value != value))
				{
					this.OnValueChanging(value);
					this.SendPropertyChanging();
					this._Value = value;
					this.SendPropertyChanged("Value");
					this.OnValueChanged();
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.AssociationAttribute(Name="Section_FormLabel", Storage="_Section", ThisKey="SectionId", OtherKey="Id", IsForeignKey=true)]
		public Section Section
		{
			get
			{
				return this._Section.Entity;
			}
			set
			{
				Section previousValue = this._Section.Entity;
				// Proceeds if the section differs, or if the reference was never loaded or
				// assigned, so even a first assignment of null marks it as assigned.
				if (((previousValue != value) 
							|| (this._Section.HasLoadedOrAssignedValue == false)))
				{
					this.SendPropertyChanging();
					if ((previousValue != null))
					{
						// The reference is cleared first, then the old section's FormLabels
						// collection drops this label so both sides agree.
						this._Section.Entity = null;
                        previousValue.FormLabels.Remove(this);
					}
					this._Section.Entity = value;
					if ((value != null))
					{
                        value.FormLabels.Add(this);
						// The key field is written directly rather than through SectionId, whose
						// check would throw now that the reference is assigned. For example,
						// assigning a section with Id 7 sets _SectionId to 7.
						this._SectionId = value.Id;
					}
					else
					{
						// Detaching from any section leaves SectionId at 0.
						this._SectionId = default(int);
					}
					this.SendPropertyChanged("Section");
				}
			}
		}
		
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// All changing notifications share one static args object with an empty property name, so
		/// listeners learn that something will change but not which property.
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


        public static FormLabel GetFormLabelById(int formLabelId)
        {         
            // Primary-key lookup delegated to the Factory's generic GetEntity. DeleteFormLabel
            // relies on it.
            return Factory<DataCMSDataContext>.GetEntity<FormLabel, int>(formLabelId);
        }


        public static FormLabel GetFormLabelBySectionCultureName(int sectionId, string culture, string name)
        {
            FormLabel retVal = null;

            CacheUtil cacheUtil = new CacheUtil();
            // The key is the type name, then section, name and culture, for example
            // "ralmeVio.CMS.Data.Entities.FormLabel_5_Email_en-US". RemoveFromCacheFormLabel must
            // build the key in the same format and order, or entries are never evicted.
            string cacheKey = string.Format("{0}_{1}_{2}_{3}",
                            typeof(FormLabel).FullName, sectionId, name, culture);
            // The delegate runs the query. SingleOrDefault yields null when no row matches and
            // throws InvalidOperationException if several rows share the same section, culture and
            // name.
            retVal = cacheUtil.GetFromCache<FormLabel>(cacheKey, () =>
            {
                Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
                retVal = factory.FactoryContext.FormLabels
                    .Where(fl => fl.SectionId.Equals(sectionId) 
                        && fl.Culture.Equals(culture) 
                        && fl.Name.Equals(name))
                    .Select(fl => fl)
                    .SingleOrDefault();

                return retVal;
            });
            return retVal;
        }

        public static System.Collections.IEnumerable List()
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
            Table<FormLabel> db = factory.FactoryContext.FormLabels;
            // Flattens each label into an anonymous row, with the Id as text and the section's
            // title read through the association. ToList runs the query here, and the return type
            // is the non-generic IEnumerable because an anonymous type cannot be named.
            return db.Select(s => new
            {
                Id = s.Id.ToString(),
                SectionTitle = s.Section.Title,
                s.Culture,
                s.Name,
                s.Value
            }).ToList();
        }

        public static System.Collections.IEnumerable ListBySectionId(int sectionId)
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
            var db = factory.FactoryContext.FormLabels.Where(s => s.SectionId == sectionId);
            return db.Select(s => new
            {
                Id = s.Id.ToString(),
                SectionTitle = s.Section.Title,
                s.Culture,
                s.Name,
                s.Value
            }).ToList();
        }

        public static System.Collections.IEnumerable ListByPageId(int pageId)
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
            // Filters through the Section association, so only labels whose section belongs to the
            // page are returned.
            var db = factory.FactoryContext.FormLabels.Where(s => s.Section.PageId == pageId);
            return db.Select(s => new
            {
                Id = s.Id.ToString(),
                SectionTitle = s.Section.Title,
                s.Culture,
                s.Name,
                s.Value
            }).ToList();
        }

        public static System.Collections.IEnumerable ListBySiteId(int siteId)
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
            // Two association hops, label to section to page, select the labels of the site.
            var db = factory.FactoryContext.FormLabels.Where(s => s.Section.Page.SiteId == siteId);
            return db.Select(s => new
            {
                Id = s.Id.ToString(),
                SectionTitle = s.Section.Title,
                s.Culture,
                s.Name,
                s.Value
            }).ToList();
        }

        public static void SaveOrUpdateFormLabel(int formLabelId, string sectionId, string name, string culture, string value)
        {
            // When GetEntityOrNew yields a fresh label, its SectionId is 0 and its Name and
            // Culture are null. The first eviction below then targets a key ending in
            // "FormLabel_0__", because string.Format writes null arguments as empty text.
            FormLabel formLabel = Factory<DataCMSDataContext>.GetEntityOrNew<FormLabel, int>(formLabelId);
            // The keys built from the stored and from the incoming section, name and culture are
            // evicted, before any change is made.
            RemoveFromCacheFormLabel(formLabel.SectionId.ToString(), formLabel.Name, formLabel.Culture);
            RemoveFromCacheFormLabel(sectionId, name, culture);

            // int.Parse throws FormatException for text such as "" or "abc". By then both
            // evictions have run, but no field has changed.
            formLabel.SectionId = int.Parse(sectionId);

            // Empty strings are stored as null, so these columns hold NULL rather than ''. A null
            // argument also ends up as null.
            if (name != string.Empty) formLabel.Name = name;
            else formLabel.Name = null;

            if (culture != string.Empty) formLabel.Culture = culture;
            else formLabel.Culture = null;

            if (value != string.Empty) formLabel.Value = value;
            else formLabel.Value = null;

            // SubmitChanges comes first so that an inserted label already has its generated Id
            // when Save hands it to SetObjectId.
            Factory<DataCMSDataContext>.SubmitChanges();
            formLabel.Save();
        }

        public static void DeleteFormLabel(int formLabelId)
        {
            FormLabel formLabel = GetFormLabelById(formLabelId);
            if (formLabel != null)
            {
                // Evicts using the stored section, name and culture, the same values the cached
                // lookup keyed this label under.
                RemoveFromCacheFormLabel(formLabel.SectionId.ToString(), formLabel.Name, formLabel.Culture);
                Factory<DataCMSDataContext>.Remove(formLabel);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        /// <summary>
        /// Takes sectionId as text. A positive id such as 5 formats as "5" in both places, so the
        /// keys match those built in GetFormLabelBySectionCultureName, while a null name or culture
        /// becomes an empty segment.
        /// </summary>
        public static void RemoveFromCacheFormLabel(string sectionId, string name, string culture)
        {
            CacheUtil cacheUtil = new CacheUtil();
            string cacheKey = string.Format("{0}_{1}_{2}_{3}",
                            typeof(FormLabel).FullName, sectionId, name, culture);
            cacheUtil.RemoveFromCache(cacheKey);
        }
        
        /// <summary>
        /// Called after SubmitChanges. It tags the pending action logs with this label's Id and
        /// adds them to the current transaction.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
	}
}
