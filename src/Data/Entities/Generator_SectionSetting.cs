/*
 * Maps one row of dbo.G_SectionSettings for LINQ to SQL: a key and a value with a weight and two
 * flags, optionally tied to a ModuleType through ModuleTypeId and to a Generator_Section through
 * SectionId. Both foreign keys are nullable, so a setting can exist with no section or module
 * type. The reference setters keep each parent's Generator_SectionSettings set and the matching
 * key in step, and the key setters refuse a change once their reference is loaded or assigned.
 * Static helpers return all settings, the settings of one section sorted by SettingsKey, or the
 * settings of one module type in a caller-chosen order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    [Serializable]
    [Table(Name = "dbo.G_SectionSettings")]
    public class Generator_SectionSetting : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;
        private string _SettingsKey;
        private string _SettingsValue;
        private bool _ValueInSearchExpression;
        private int? _ModuleTypeId;
        private int? _Weight;
        private bool _IsOptional;
        private int? _SectionId;

        private EntityRef<ModuleType> _ModuleType;

        /// <summary>
        /// Despite its plural name, this holds a single Generator_Section, the parent matched by
        /// SectionId.
        /// </summary>
        private EntityRef<Generator_Section> _Generator_SectionSettings;

        public Generator_SectionSetting()
        {
            // This entity owns no child set, so unlike the other two entities it registers no
            // callbacks here.
            _ModuleType = default(EntityRef<ModuleType>);
            _Generator_SectionSettings = default(EntityRef<Generator_Section>);
        }
        /// <summary>
        /// The database fills this identity key, and AutoSync.OnInsert reads it back after insert,
        /// so Save treats an Id of 0 as not yet stored.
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

        [Column(Storage = "_SettingsKey", DbType = "NVarChar(150)")]
        public string SettingsKey
        {
            get
            {
                return _SettingsKey;
            }
            set
            {
                if ((_SettingsKey != value))
                {
                    this.SendPropertyChanging();
                    this._SettingsKey = value;
                    this.SendPropertyChanged("SettingsKey");
                }
            }
        }

        /// <summary>
        /// Unbounded text, unlike the key, which is limited to 150 characters.
        /// </summary>
        [Column(Storage = "_SettingsValue", DbType = "NVarChar(MAX)")]
        public string SettingsValue
        {
            get
            {
                return _SettingsValue;
            }
            set
            {
                if ((_SettingsValue != value))
                {
                    this.SendPropertyChanging();
                    this._SettingsValue = value;
                    this.SendPropertyChanged("SettingsValue");
                }
            }
        }

        [Column(Storage = "_ValueInSearchExpression", DbType = "Bit")]
        public bool ValueInSearchExpression
        {
            get
            {
                return _ValueInSearchExpression;
            }
            set
            {
                if ((_ValueInSearchExpression != value))
                {
                    this.SendPropertyChanging();
                    this._ValueInSearchExpression = value;
                    this.SendPropertyChanged("ValueInSearchExpression");
                }
            }
        }

        [Column(Storage = "_ModuleTypeId", DbType = "Int")]
        public int? ModuleTypeId
        {
            get
            {
                return _ModuleTypeId;
            }
            set
            {
                if ((_ModuleTypeId != value))
                {
                    // Once ModuleType is loaded or assigned, changing the raw key throws; assign
                    // ModuleType instead, which rewrites ModuleTypeId.
                    if (_ModuleType.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ModuleTypeId = value;
                    this.SendPropertyChanged("ModuleTypeId");
                }
            }
        }

        [Column(Storage = "_Weight", DbType = "Int")]
        public int? Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                if ((_Weight != value))
                {
                    this.SendPropertyChanging();
                    this._Weight = value;
                    this.SendPropertyChanged("Weight");
                }
            }
        }

        [Column(Storage = "_IsOptional", DbType = "Bit")]
        public bool IsOptional
        {
            get
            {
                return _IsOptional;
            }
            set
            {
                if ((_IsOptional != value))
                {
                    this.SendPropertyChanging();
                    this._IsOptional = value;
                    this.SendPropertyChanged("IsOptional");
                }
            }
        }

        [Column(Storage = "_SectionId", DbType = "Int")]
        public int? SectionId
        {
            get
            {
                return _SectionId;
            }
            set
            {
                if ((_SectionId != value))
                {
                    // The same guard protects SectionId: after Generator_SectionSettings is loaded
                    // or assigned, move the setting by assigning that reference.
                    if (_Generator_SectionSettings.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._SectionId = value;
                    this.SendPropertyChanged("SectionId");
                }
            }
        }

        [Association(Name = "ModuleType_Generator_SectionSetting", Storage = "_ModuleType", ThisKey = "ModuleTypeId",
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
                // The second test runs the body on the first assignment even when the value
                // matches, so a first assignment of null still marks the reference as assigned and
                // sets the key to null.
                if (((previousValue != value)
                    || (this._ModuleType.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove, and the new reference is set
                        // before Add, so any callback those calls make that assigns ModuleType
                        // back finds no change.
                        this._ModuleType.Entity = null;
                        previousValue.Generator_SectionSettings.Remove(this);
                    }
                    this._ModuleType.Entity = value;
                    if ((value != null))
                    {
                        value.Generator_SectionSettings.Add(this);
                        this._ModuleTypeId = value.Id;
                    }
                    else
                    {
                        // This key is nullable, so clearing the module type stores null rather
                        // than 0, and the setting then matches no id in List(moduleTypeId, ...).
                        this._ModuleTypeId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("ModuleType");
                }
            }
        }

        [Association(Name = "Generator_Section_Generator_SectionSetting",
            Storage = "_Generator_SectionSettings", ThisKey = "SectionId", OtherKey = "Id", IsForeignKey = true)]
        public Generator_Section Generator_SectionSettings
        {
            get
            {
                return this._Generator_SectionSettings.Entity;
            }
            set
            {
                Generator_Section previousValue = this._Generator_SectionSettings.Entity;
                if (((previousValue != value)
                    || (this._Generator_SectionSettings.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Clearing first matters here because Remove runs Generator_Section's
                        // detach callback, which assigns this reference null again and then stops
                        // at the guard.
                        this._Generator_SectionSettings.Entity = null;
                        previousValue.Generator_SectionSettings.Remove(this);
                    }
                    // The new section is stored before Add, so Generator_Section's attach
                    // callback, which assigns this same section back, sees no change.
                    this._Generator_SectionSettings.Entity = value;
                    if ((value != null))
                    {
                        value.Generator_SectionSettings.Add(this);
                        // A section not yet inserted still has Id 0 at this point, so SectionId
                        // receives 0 until that section is stored and the key is set again.
                        this._SectionId = value.Id;
                    }
                    else
                    {
                        // Clearing the section stores null, which drops the setting out of every
                        // List(sectionId) result.
                        this._SectionId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Generator_SectionSettings");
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

        public static List<Generator_SectionSetting> List()
        {
            return Factory<DataCMSDataContext>.List<Generator_SectionSetting>();
        }

        public static Generator_SectionSetting GetGeneratorSectionSettingById(int gSectionSettingId)
        {
            return Factory<DataCMSDataContext>.GetEntity<Generator_SectionSetting, int>(gSectionSettingId);
        }

        public static List<Generator_SectionSetting> List(int sectionId)
        {
            Factory fac = new Factory();
            // The HasValue test excludes rows with no SectionId; the rest are sorted ascending by
            // SettingsKey. Example: keys B, A and C on section 5 come back as A, B, C.
            var query = fac.FactoryContext.Generator_SectionSettings
                            .Where(gss => gss.SectionId.HasValue && gss.SectionId.Value == sectionId)
                            .OrderBy(gss => gss.SettingsKey);
            return query.ToList();
        }

        public static List<Generator_SectionSetting> List(int moduleTypeId, string orderByField, ralmeVio.DataCore.OrderDirection orderDirection)
        {
            Factory fac = new Factory();
            // Rows whose ModuleTypeId is null never equal moduleTypeId and are left out; the sort
            // is passed to the AddOrder extension as the caller's field name and direction.
            var query = fac.FactoryContext.Generator_SectionSettings
                .Where(gss => gss.ModuleTypeId == moduleTypeId)
                .AddOrder(orderByField, orderDirection);
            return query.ToList();
        }

        public static void Save(Generator_SectionSetting gSectionSetting)
        {
            Factory fac = new Factory();
            // Only a setting still at Id 0 is queued for insert; any other setting reaches the
            // database only through changes the submitting context already tracks.
            if (gSectionSetting.Id == 0)
            {
                fac.FactoryContext.Generator_SectionSettings.InsertOnSubmit(gSectionSetting);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
