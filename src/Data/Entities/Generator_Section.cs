/*
 * Maps one row of dbo.G_Sections for LINQ to SQL. A section belongs to one Generator_Page, sits in
 * one Generator_PlaceHolder at a Position, uses one ModuleType, and owns a set of
 * Generator_SectionSetting rows. Mapped setters raise PropertyChanging and PropertyChanged only
 * when a value really changes. The Page and ModuleType setters keep both ends of their association
 * in step: they move the section between the parents' Generator_Sections sets and copy the
 * parent's Id into the foreign key, while the settings set's callbacks do the same from the other
 * side. Each foreign-key setter refuses a change once its reference is loaded or assigned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;

using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    [Serializable]
    [Table(Name = "dbo.G_Sections")]
    public class Generator_Section : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;
        private int _PageId;
        private int _ModuleId;
        private string _Title;
        private bool? _ShowTitle;
        /// <summary>
        /// A plain int, so a section with no placeholder still carries 0 here, not null.
        /// </summary>
        private int _PlaceHolderId;
        private int _Position;
        /// <summary>
        /// Nullable, and no association is mapped over it in this class, so it has no navigation
        /// property and no foreign-key guard.
        /// </summary>
        private int? _DefaultHTMLContentId;

        /// <summary>
        /// Settings whose SectionId equals this section's Id; edits to this set run
        /// attach_Generator_SectionSettings and detach_Generator_SectionSettings.
        /// </summary>
        private EntitySet<Generator_SectionSetting> _Generator_SectionSettings;

        private EntityRef<Generator_PlaceHolder> _PlaceHolder;

        private EntityRef<Generator_Page> _Page;

        private EntityRef<ModuleType> _ModuleType;

        public Generator_Section()
        {
            // Registering the callbacks here is what makes Add and Remove on the settings set
            // update each setting's reference back to this section.
            _Generator_SectionSettings = new EntitySet<Generator_SectionSetting>(attach_Generator_SectionSettings, detach_Generator_SectionSettings);
            _PlaceHolder = default(EntityRef<Generator_PlaceHolder>);
            _Page = default(EntityRef<Generator_Page>);
            _ModuleType = default(EntityRef<ModuleType>);
        }

        /// <summary>
        /// The database fills this identity key, and AutoSync.OnInsert reads it back after insert,
        /// so an unsaved section has Id 0.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY",
            IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if ((_Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_PageId", DbType = "int")]
        public int PageId
        {
            get
            {
                return _PageId;
            }
            set
            {
                if ((_PageId != value))
                {
                    // After Page has been read or set, assigning PageId directly (for example
                    // PageId = 9) throws rather than letting the key and the loaded page disagree;
                    // assign Page instead, which rewrites the key itself.
                    if (_Page.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PageId = value;
                    this.SendPropertyChanged("PageId");
                }
            }
        }

        [Column(Storage = "_ModuleId", DbType = "int")]
        public int ModuleId
        {
            get
            {
                return _ModuleId;
            }
            set
            {
                if ((_ModuleId != value))
                {
                    // ModuleId has the same guard: once ModuleType is loaded or assigned, move the
                    // section by assigning ModuleType.
                    if (_ModuleType.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ModuleId = value;
                    this.SendPropertyChanged("ModuleId");
                }
            }
        }
        /// <summary>
        /// Mapped as a non-nullable column, but the setter itself accepts null without complaint.
        /// </summary>
        [Column(Storage = "_Title", DbType = "NVarChar(150)", CanBeNull = false)]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if ((_Title != value))
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// A nullable bool, so null stays distinct from false when the column holds no value.
        /// </summary>
        [Column(Storage = "_ShowTitle", DbType = "bit")]
        public bool? ShowTitle
        {
            get
            {
                return _ShowTitle;
            }
            set
            {
                if ((_ShowTitle != value))
                {
                    this.SendPropertyChanging();
                    this._ShowTitle = value;
                    this.SendPropertyChanged("ShowTitle");
                }
            }
        }

        [Column(Storage = "_PlaceHolderId", DbType = "int")]
        public int PlaceHolderId
        {
            get
            {
                return _PlaceHolderId;
            }
            set
            {
                if ((_PlaceHolderId != value))
                {
                    // PlaceHolderId has the same guard: it cannot change once PlaceHolder is
                    // loaded or assigned.
                    if (_PlaceHolder.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PlaceHolderId = value;
                    this.SendPropertyChanged("PlaceHolderId");
                }
            }
        }
        [Column(Storage = "_Position", DbType = "int")]
        public int Position
        {
            get
            {
                return _Position;
            }
            set
            {
                if ((_Position != value))
                {
                    this.SendPropertyChanging();
                    this._Position = value;
                    this.SendPropertyChanged("Position");
                }
            }
        }
        [Column(Storage = "_DefaultHTMLContentId", DbType = "int")]
        public int? DefaultHTMLContentId
        {
            get
            {
                return _DefaultHTMLContentId;
            }
            set
            {
                if ((_DefaultHTMLContentId != value))
                {
                    this.SendPropertyChanging();
                    this._DefaultHTMLContentId = value;
                    this.SendPropertyChanged("DefaultHTMLContentId");
                }
            }
        }
        [Association(Name = "Generator_Section_Generator_SectionSetting",
            Storage = "_Generator_SectionSettings", ThisKey = "Id", OtherKey = "SectionId")]
        public EntitySet<Generator_SectionSetting> Generator_SectionSettings
        {
            get
            {
                return _Generator_SectionSettings;
            }
            set
            {
                // Assign swaps the contents of the existing set, so the registered callbacks stay
                // attached.
                _Generator_SectionSettings.Assign(value);
            }
        }

        [Association(Name = "Generator_PlaceHolder_Generator_Section", Storage = "_PlaceHolder",
            ThisKey = "PlaceHolderId", OtherKey = "Id", IsForeignKey = true)]
        public Generator_PlaceHolder PlaceHolder
        {
            get
            {
                return this._PlaceHolder.Entity;
            }
            set
            {
                Generator_PlaceHolder previousValue = this._PlaceHolder.Entity;
                if ((previousValue != value))
                {
                    this.SendPropertyChanging();
                    this._PlaceHolder.Entity = value;
                    this.SendPropertyChanged("PlaceHolder");
                }
            }
        }

        [Association(Name = "Generator_Page_Generator_Section", Storage = "_Page",
            ThisKey = "PageId", OtherKey = "Id", IsForeignKey = true)]
        public Generator_Page Page
        {
            get
            {
                return this._Page.Entity;
            }
            set
            {
                Generator_Page previousValue = this._Page.Entity;
                // The second test lets the body run even when the value matches, as long as the
                // reference has never been loaded or assigned. Example: on a new section, Page =
                // null still runs, marks the reference as assigned and sets PageId to 0.
                if (((previousValue != value)
                    || (this._Page.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove because Remove calls the old
                        // page's detach callback, which assigns Page = null again; finding the
                        // reference already null and assigned, that re-entrant call stops at the
                        // guard above.
                        this._Page.Entity = null;
                        previousValue.Generator_Sections.Remove(this);
                    }
                    // The new reference is stored before Add for the same reason: Add calls the
                    // page's attach callback, which assigns Page back to this same page, and the
                    // guard then sees no change.
                    this._Page.Entity = value;
                    if ((value != null))
                    {
                        value.Generator_Sections.Add(this);
                        // Example: moving a section to a page with Id 12 leaves PageId 12. A page
                        // not yet inserted still has Id 0 at this moment, so 0 is what gets
                        // copied.
                        this._PageId = value.Id;
                    }
                    else
                    {
                        // PageId is a non-nullable int, so clearing Page leaves 0 rather than
                        // null.
                        this._PageId = default(int);
                    }
                    this.SendPropertyChanged("Page");
                }
            }
        }

        [Association(Name = "ModuleType_Generator_Section", Storage = "_ModuleType", ThisKey = "ModuleId",
            OtherKey = "Id", IsForeignKey = true)]
        public ModuleType ModuleType
        {
            get
            {
                return this._ModuleType.Entity;
            }
            set
            {
                ModuleType previousValue = this._ModuleType.Entity;
                // This uses the same guard and ordering as Page: the reference changes before the
                // ModuleType's Generator_Sections set is edited, so a callback on that set that
                // assigns ModuleType back finds nothing to change.
                if (((previousValue != value)
                    || (this._ModuleType.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._ModuleType.Entity = null;
                        previousValue.Generator_Sections.Remove(this);
                    }
                    this._ModuleType.Entity = value;
                    if ((value != null))
                    {
                        value.Generator_Sections.Add(this);
                        this._ModuleId = value.Id;
                    }
                    else
                    {
                        // Clearing ModuleType leaves ModuleId at 0, because the key is a
                        // non-nullable int here.
                        this._ModuleId = default(int);
                    }
                    this.SendPropertyChanged("ModuleType");
                }
            }
        }

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;
        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Raised before each mapped value changes, so a listening DataContext can record the
        /// original values first.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(
                    this,
                    emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(
                    this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called when a setting is added to Generator_SectionSettings. Assigning this section to
        /// the setting's reference runs that setter, which copies this Id into the setting's
        /// SectionId; because the reference is already this section when the setter re-enters, no
        /// second Add follows.
        /// </summary>
        private void attach_Generator_SectionSettings(Generator_SectionSetting entity)
        {
            this.SendPropertyChanging();
            entity.Generator_SectionSettings = this;
        }

        /// <summary>
        /// Called when a setting leaves the set; clearing its reference sets its SectionId to null.
        /// </summary>
        private void detach_Generator_SectionSettings(Generator_SectionSetting entity)
        {
            this.SendPropertyChanging();
            entity.Generator_SectionSettings = null;
        }

        public static List<Generator_Section> List()
        {
            // Returns all sections through the shared factory, with no filter or order applied
            // here.
            return Factory<DataCMSDataContext>.List<Generator_Section>();
        }

        public static Generator_Section GetGeneratorSectionById(int gSectionId)
        {
            return Factory<DataCMSDataContext>.GetEntity<Generator_Section, int>(gSectionId);
        }

        public static void Save(Generator_Section gSection)
        {
            Factory fac = new Factory();
            // Only a section still at Id 0 is queued for insert; any other section reaches the
            // database only through changes the submitting context already tracks.
            if (gSection.Id == 0)
            {
                fac.FactoryContext.Generator_Sections.InsertOnSubmit(gSection);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
