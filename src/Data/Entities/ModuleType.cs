/*
 * Maps a row of dbo.ModuleType to an object that LINQ to SQL can track, and adds static helpers to
 * read, list, page, save and delete those rows. Each setter with an OnXChanging/OnXChanged pair
 * logs the old and new value through the ActionLogBase methods before the field changes and
 * commits that entry afterwards. Save then hands the row id to SetObjectId and adds the gathered
 * logs to the current transaction. Four child collections keep their back references in step
 * through attach and detach callbacks wired up in the constructor. GetModuleById and GetModules go
 * through CacheUtil under keys built from the type's full name, and the save and delete helpers
 * remove both keys before they write.
 */
namespace ralmeVio.CMS.Data.Entities
{
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using ralmeVio.CMS.Data.DataContext;
    using ralmeVio.DataCore;
    using ralmeVio.Log.DAO;

    /// <summary>
    /// Description: Entity ModuleType
    /// Created Date: 12/7/2007
    /// </summary>
    [Table(Name = "dbo.ModuleType")]
    public class ModuleType : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        #region Field

        /// <summary>
        /// One shared argument object with an empty property name serves every PropertyChanging
        /// raise, so no allocation happens per change; listeners learn that this entity is about to
        /// change, but not which member.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs( string.Empty );

        /// <summary>
        /// Like every mapped field here, this is named as Storage in its column attribute, so LINQ
        /// to SQL fills it directly when loading and values read from the database never pass
        /// through the setter or create log entries.
        /// </summary>
        private int _Id;

        private string _Name;

        private string _AssemblyName;

        private string _ClassName;

        private string _Path;

        private string _EditPath;

        private System.DateTime _InsertTimeStamp;

        private System.DateTime _UpdateTimeStamp;

        /// <summary>
        /// Category has no log hooks, unlike most scalar properties here; its setter only raises
        /// the two change events.
        /// </summary>
        private int _Category;

        private string _Description;

        /// <summary>
        /// Nullable because the column is a plain Int without NOT NULL; a null here stands for no
        /// stored value, and, like Category, changes to it are not logged.
        /// </summary>
        private System.Nullable<int> _PathCategory;

        /// <summary>
        /// Holds the Section rows whose ModuleTypeId equals this Id; the set is created in the
        /// constructor with callbacks that keep each child's ModuleType reference in step.
        /// </summary>
        private EntitySet<Section> _Sections;

        private EntitySet<ModuleCss> _ModuleCsses;

        /// <summary>
        /// These children are matched on their ModuleId column rather than ModuleTypeId, as the
        /// association attribute on Generator_Sections states.
        /// </summary>
        private EntitySet<Generator_Section> _Generator_Sections;

        private EntitySet<Generator_SectionSetting> _Generator_SectionSettings;

        #endregion Field

        #region Property

        /// <summary>
        /// Description: OnIdChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnIdChanging(int value)
        {
            // Runs before the field is assigned, so Id still returns the old value and the log
            // gets old then new; every hook in this class passes ActionType.Insert, whatever the
            // change.
            base.AddActionLog("Id", Id, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnIdChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnIdChanged()
        {
            // Commits under the same key string "Id" that OnIdChanging gave to AddActionLog, so
            // the two calls refer to one entry.
            base.CommitActionLog("Id");
        }

        /// <summary>
        /// Description: OnNameChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnNameChanging(string value)
        {
            // On a freshly constructed entity _Name is still null, so the first assignment logs
            // null as the old value and the given name as the new one.
            base.AddActionLog("Name", Name, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnNameChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnNameChanged()
        {
            base.CommitActionLog("Name");
        }

        /// <summary>
        /// Description: OnAssemblyNameChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnAssemblyNameChanging(string value)
        {
            base.AddActionLog("AssemblyName", AssemblyName, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnAssemblyNameChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnAssemblyNameChanged()
        {
            base.CommitActionLog("AssemblyName");
        }

        /// <summary>
        /// Description: OnClassNameChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnClassNameChanging(string value)
        {
            base.AddActionLog("ClassName", ClassName, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnClassNameChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnClassNameChanged()
        {
            base.CommitActionLog("ClassName");
        }

        /// <summary>
        /// Description: OnPathChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnPathChanging(string value)
        {
            base.AddActionLog("Path", Path, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnPathChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnPathChanged()
        {
            base.CommitActionLog("Path");
        }

        /// <summary>
        /// Description: OnEditPathChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnEditPathChanging(string value)
        {
            base.AddActionLog("EditPath", EditPath, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnEditPathChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnEditPathChanged()
        {
            base.CommitActionLog("EditPath");
        }

        /// <summary>
        /// Description: OnInsertTimeStampChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnInsertTimeStampChanging(System.DateTime value)
        {
            // For a new entity the old value logged here is default(DateTime), that is
            // DateTime.MinValue, because the field has never been set.
            base.AddActionLog("InsertTimeStamp", InsertTimeStamp, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnInsertTimeStampChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnInsertTimeStampChanged()
        {
            base.CommitActionLog("InsertTimeStamp");
        }

        /// <summary>
        /// Description: OnUpdateTimeStampChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnUpdateTimeStampChanging(System.DateTime value)
        {
            base.AddActionLog("UpdateTimeStamp", UpdateTimeStamp, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnUpdateTimeStampChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnUpdateTimeStampChanged()
        {
            base.CommitActionLog("UpdateTimeStamp");
        }

        /// <summary>
        /// Description: OnDescriptionChanging
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnDescriptionChanging(string value)
        {
            // The column allows null, so both the old and the new value logged here may be null;
            // clearing a description logs its text as old and null as new.
            base.AddActionLog("Description", Description, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnDescriptionChanged
        /// Created Date: 12/7/2007
        /// </summary>
        private void OnDescriptionChanged()
        {
            base.CommitActionLog("Description");
        }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Description: Init Entity ModuleType
        /// Created Date: 12/7/2007
        /// </summary>
        public ModuleType()
        {
            // Each EntitySet gets an add and a remove callback; LINQ to SQL calls them when an
            // entity enters or leaves the set, and they set or clear that child's reference back
            // to this type.
            _Sections = new EntitySet<Section>( new System.Action<Section>( this.attach_Sections ), new System.Action<Section>( this.detach_Sections ) );
            _ModuleCsses = new EntitySet<ModuleCss>( new System.Action<ModuleCss>( this.attach_ModuleCsses ), new System.Action<ModuleCss>( this.detach_ModuleCsses ) );
            _Generator_Sections = new EntitySet<Generator_Section>(
           new System.Action<Generator_Section>( this.attach_Generator_Sections ), new System.Action<Generator_Section>
           ( this.detach_Generator_Sections ) );
            // The generator sets are wired the same way, so every one of the four collections
            // routes membership changes through the matching attach_ and detach_ methods below.
            _Generator_SectionSettings = new EntitySet<Generator_SectionSetting>(
           new System.Action<Generator_SectionSetting>( this.attach_Generator_SectionSettings ), new System.Action<Generator_SectionSetting>
           ( this.detach_Generator_SectionSettings ) );
        }

        #endregion Constructor

        #region associate association

        /// <summary>
        /// Description: Property Id
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true,
            IsDbGenerated = true, Name = "ModuleTypeId" )]
        public int Id
        {
            get
            {
                return this._Id;
            }

            // The column is an identity with AutoSync.OnInsert, so after an insert is submitted
            // the context writes the generated key into _Id; Save reads Id and therefore runs
            // after SubmitChanges.
            set
            {
                // Setting Id to the value it already holds skips the whole block: nothing is
                // logged and no event is raised.
                if( ( this._Id != value ) )
                {
                    // The log hook and PropertyChanging both come before the assignment, so the
                    // hook still reads the old Id and a listening context sees the entity before
                    // it changes; PropertyChanged and the commit follow once the new value is
                    // stored.
                    this.OnIdChanging( value );
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged( "Id" );
                    this.OnIdChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property Name
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_Name", DbType = "NVarChar(50)" )]
        public string Name
        {
            get
            {
                return this._Name;
            }

            set
            {
                // For strings != compares contents, so assigning an equal text held in a different
                // string instance leaves the field, the log and the events untouched.
                if( ( this._Name != value ) )
                {
                    this.OnNameChanging( value );
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged( "Name" );
                    this.OnNameChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property AssemblyName
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_AssemblyName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false )]
        public string AssemblyName
        {
            get
            {
                return this._AssemblyName;
            }

            set
            {
                // The column is NOT NULL with CanBeNull set to false, yet the setter itself
                // accepts null without any check.
                if( ( this._AssemblyName != value ) )
                {
                    this.OnAssemblyNameChanging( value );
                    this.SendPropertyChanging();
                    this._AssemblyName = value;
                    this.SendPropertyChanged( "AssemblyName" );
                    this.OnAssemblyNameChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property ClassName
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_ClassName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false )]
        public string ClassName
        {
            get
            {
                return this._ClassName;
            }

            set
            {
                if( ( this._ClassName != value ) )
                {
                    this.OnClassNameChanging( value );
                    this.SendPropertyChanging();
                    this._ClassName = value;
                    this.SendPropertyChanged( "ClassName" );
                    this.OnClassNameChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property Path
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_Path", DbType = "NVarChar(256) NOT NULL", CanBeNull = false )]
        public string Path
        {
            get
            {
                return this._Path;
            }

            set
            {
                if( ( this._Path != value ) )
                {
                    this.OnPathChanging( value );
                    this.SendPropertyChanging();
                    this._Path = value;
                    this.SendPropertyChanged( "Path" );
                    this.OnPathChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property EditPath
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_EditPath", DbType = "NVarChar(256) NOT NULL", CanBeNull = false )]
        public string EditPath
        {
            get
            {
                return this._EditPath;
            }

            set
            {
                if( ( this._EditPath != value ) )
                {
                    this.OnEditPathChanging( value );
                    this.SendPropertyChanging();
                    this._EditPath = value;
                    this.SendPropertyChanged( "EditPath" );
                    this.OnEditPathChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property InsertTimeStamp
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_InsertTimeStamp", DbType = "DateTime NOT NULL" )]
        public System.DateTime InsertTimeStamp
        {
            get
            {
                return this._InsertTimeStamp;
            }

            set
            {
                // DateTime != compares ticks and ignores Kind, so a value with the same ticks but
                // a different Kind counts as unchanged and is not stored.
                if( ( this._InsertTimeStamp != value ) )
                {
                    this.OnInsertTimeStampChanging( value );
                    this.SendPropertyChanging();
                    this._InsertTimeStamp = value;
                    this.SendPropertyChanged( "InsertTimeStamp" );
                    this.OnInsertTimeStampChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property UpdateTimeStamp
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_UpdateTimeStamp", DbType = "DateTime NOT NULL" )]
        public System.DateTime UpdateTimeStamp
        {
            get
            {
                return this._UpdateTimeStamp;
            }

            set
            {
                if( ( this._UpdateTimeStamp != value ) )
                {
                    this.OnUpdateTimeStampChanging( value );
                    this.SendPropertyChanging();
                    this._UpdateTimeStamp = value;
                    this.SendPropertyChanged( "UpdateTimeStamp" );
                    this.OnUpdateTimeStampChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property Category
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_Category", DbType = "Int NOT NULL" )]
        public int Category
        {
            get
            {
                return this._Category;
            }

            set
            {
                // With no log hooks, changes to Category reach no action log, but both events
                // still fire so change tracking notices them.
                if( ( this._Category != value ) )
                {
                    this.SendPropertyChanging();
                    this._Category = value;
                    this.SendPropertyChanged( "Category" );
                }
            }
        }

        /// <summary>
        /// Description: Property Description
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_Description", DbType = "NVarChar(MAX)" )]
        public string Description
        {
            get
            {
                return this._Description;
            }

            set
            {
                if( ( this._Description != value ) )
                {
                    this.OnDescriptionChanging( value );
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged( "Description" );
                    this.OnDescriptionChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property PathCategory
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute( Storage = "_PathCategory", DbType = "Int" )]
        public System.Nullable<int> PathCategory
        {
            get
            {
                return this._PathCategory;
            }

            set
            {
                // Nullable comparison is lifted: null against 3 counts as a change, while null
                // against null does not, so clearing an already empty PathCategory does nothing.
                if( ( this._PathCategory != value ) )
                {
                    this.SendPropertyChanging();
                    this._PathCategory = value;
                    this.SendPropertyChanged( "PathCategory" );
                }
            }
        }

        /// <summary>
        /// Description: association ModuleType_Section
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute( Name = "ModuleType_Section", Storage = "_Sections", ThisKey = "Id", OtherKey = "ModuleTypeId" )]
        public EntitySet<Section> Sections
        {
            get
            {
                return this._Sections;
            }

            set
            {
                // Assign replaces the contents of the existing set with the given sequence instead
                // of swapping the instance, so the callbacks wired in the constructor stay in
                // force.
                this._Sections.Assign( value );
            }
        }

        /// <summary>
        /// Description: association ModuleType_ModuleCss
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute( Name = "ModuleType_ModuleCss", Storage = "_ModuleCsses", ThisKey = "Id", OtherKey = "ModuleTypeId" )]
        public EntitySet<ModuleCss> ModuleCsses
        {
            get
            {
                return this._ModuleCsses;
            }

            set
            {
                this._ModuleCsses.Assign( value );
            }
        }

        /// <summary>
        /// Description: association ModuleType_Generator_Section
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute( Name = "ModuleType_Generator_Section", Storage = "_Generator_Sections", ThisKey = "Id",
            OtherKey = "ModuleId" )]
        public EntitySet<Generator_Section> Generator_Sections
        {
            get
            {
                return this._Generator_Sections;
            }

            set
            {
                this._Generator_Sections.Assign( value );
            }
        }

        /// <summary>
        /// Description: association ModuleType_Generator_SectionSetting
        /// Created Date: 12/7/2007
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute( Name = "ModuleType_Generator_SectionSetting", Storage = "_Generator_SectionSettings", ThisKey = "Id",
            OtherKey = "ModuleTypeId" )]
        public EntitySet<Generator_SectionSetting> Generator_SectionSettings
        {
            get
            {
                return this._Generator_SectionSettings;
            }

            set
            {
                this._Generator_SectionSettings.Assign( value );
            }
        }

        #endregion association

        #region INotifyPropertyChanging Members

        /// <summary>
        /// Description: Member PropertyChanging
        /// Created Date: 12/7/2007
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Description: protected member SendPropertyChanging
        /// Created Date: 12/7/2007
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // The event field is null when nobody subscribes, and the check avoids invoking a null
            // delegate.
            if( ( this.PropertyChanging != null ) )
            {
                this.PropertyChanging( this, emptyChangingEventArgs );
            }
        }

        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Description: Member PropertyChanged
        /// Created Date: 12/7/2007
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Description: protected member SendPropertyChanged
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if((this.PropertyChanged != null))
            {
                // Unlike the changing event, each raise builds new arguments carrying the property
                // name, for example "Name".
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

        #region Attach Method

        /// <summary>
        /// Description: attach_Sections
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void attach_Sections(Section entity)
        {
            // Notifies listeners on this parent before the child's reference is changed, then sets
            // entity.ModuleType so the child's side agrees with membership in Sections.
            this.SendPropertyChanging();
            entity.ModuleType = this;
        }

        /// <summary>
        /// Description: detach_Sections
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void detach_Sections(Section entity)
        {
            this.SendPropertyChanging();
            // The inverse of attach_Sections; what the Section setter does when given null is
            // decided in that class.
            entity.ModuleType = null;
        }

        /// <summary>
        /// Description: attach_ModuleCsses
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void attach_ModuleCsses(ModuleCss entity)
        {
            this.SendPropertyChanging();
            // ModuleCss calls its back reference Module, not ModuleType, so this callback sets
            // that property.
            entity.Module = this;
        }

        /// <summary>
        /// Description: detach_ModuleCsses
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void detach_ModuleCsses(ModuleCss entity)
        {
            this.SendPropertyChanging();
            entity.Module = null;
        }

        /// <summary>
        /// Description: attach_Generator_Sections
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void attach_Generator_Sections(Generator_Section entity)
        {
            this.SendPropertyChanging();
            // Same pattern as attach_Sections, applied to the generator section rows matched on
            // ModuleId.
            entity.ModuleType = this;
        }

        /// <summary>
        /// Description: detach_Generator_Sections
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void detach_Generator_Sections(Generator_Section entity)
        {
            this.SendPropertyChanging();
            entity.ModuleType = null;
        }

        /// <summary>
        /// Description: attach_Generator_SectionSettings
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void attach_Generator_SectionSettings(Generator_SectionSetting entity)
        {
            this.SendPropertyChanging();
            entity.ModuleType = this;
        }

        /// <summary>
        /// Description: detach_Generator_SectionSettings
        /// Created Date: 12/7/2007
        /// </summary>
        /// <param name="entity">entity</param>
        private void detach_Generator_SectionSettings(Generator_SectionSetting entity)
        {
            this.SendPropertyChanging();
            entity.ModuleType = null;
        }

        #endregion Attach Method

        #region Method

        /// <summary>
        /// Description: GetModuleById
        /// Created Date: 12/7/2007
        /// </summary>
        public static ModuleType GetModuleById(int moduleId)
        {
            ModuleType retVal;
            var cache = new CacheUtil();
            // Per-item cache key: the full type name, an underscore, and the id. For id 5 that is
            // "ralmeVio.CMS.Data.Entities.ModuleType_5". Save and delete remove this same key.
            string key = string.Format("{0}_{1}", typeof( ModuleType ).FullName, moduleId);
            // The lambda reads the row through Factory<DataCMSDataContext>.GetEntity and is passed
            // to GetFromCache; whatever retVal the lambda sets is replaced by the value
            // GetFromCache returns.
            retVal = cache.GetFromCache(key, () =>
            {
                retVal = Factory<DataCMSDataContext>.GetEntity<ModuleType, int>(moduleId);
                return retVal;
            });
            return retVal;
        }

        /// <summary>
        /// Description: GetModuleByIdNoCache
        /// Created Date: 12/7/2007
        /// </summary>
        static public ModuleType GetModuleByIdNoCache(int moduleId)
        {
            // Skips the cache and queries through a new Factory; FirstOrDefault gives null when no
            // row has this id.
            var f = new Factory();
            return f.FactoryContext.ModuleTypes.Where(m => m.Id == moduleId).FirstOrDefault();
        }

        /// <summary>
        /// Description: GetModuleTypeById
        /// Created Date: 12/7/2007
        /// </summary>
        static public ModuleType GetModuleTypeById(int iId)
        {
            // AllModuleType returns an unread query, so the Where and Take here are translated to
            // SQL rather than run in memory; Take(1) ahead of SingleOrDefault means at most one
            // row reaches it, so it yields that row or null.
            var result = AllModuleType();
            result = result.Where(m => m.Id == iId);
            return result.Take(1).SingleOrDefault();
        }

        /// <summary>
        /// Description: Get
        /// Created Date: 12/7/2007
        /// </summary>
        static public ModuleType Get(string moduleTypeName)
        {
            var f = new Factory();
            // The comparison runs in SQL, so case sensitivity follows the column's collation; if
            // several rows share a name, FirstOrDefault returns one of them with no order given.
            var result = f.FactoryContext.ModuleTypes.Where(m => m.Name == moduleTypeName);
            return result.FirstOrDefault();
        }

        /// <summary>
        /// Description: AllModuleType
        /// Created Date: 12/7/2007
        /// </summary>
        static public IQueryable<ModuleType> AllModuleType()
        {
            var f = new Factory();
            // Nothing is read here; callers receive the table as IQueryable and can keep composing
            // filters before enumerating.
            var result = f.FactoryContext.ModuleTypes;
            return result;
        }

        /// <summary>
        /// Description: ModuleListBySearch
        /// Created Date: 12/7/2007
        /// </summary>
        static public System.Collections.Generic.List<ModuleType> ModuleListBySearch(string moduleName, int moduleId)
        {
            var f = new Factory();

            // A nonzero id wins and moduleName is ignored: moduleId 7 yields a list with the row
            // of Id 7 or an empty list. With id 0 the rows whose Name or Path contains moduleName
            // are returned.
            if(moduleId != 0)
                return f.FactoryContext.ModuleTypes.Where(m => m.Id.Equals(moduleId)).ToList();
            else
                return f.FactoryContext.ModuleTypes.Where(m => m.Name.Contains(moduleName) || m.Path.Contains(moduleName)).ToList();
        }

        /// <summary>
        /// Description: List
        /// Created Date: 12/7/2007
        /// </summary>
        static public CustomDataSource List(System.Collections.Generic.List<Criteria> searchCriteria, string defaultExpression,
            System.Collections.Generic.List<OrderByStruct> orderBy, int currentPage, int pageSize)
        {
            var f = new Factory();
            // currentPage counts from zero: page 2 with pageSize 10 gives startRow 20, and a
            // negative product such as page -1 is clamped to 0, giving the first page.
            int startRow = System.Math.Max( pageSize * currentPage, 0 );
            var result = f.FactoryContext.ModuleTypes.AddClause(searchCriteria).AddCriteriaTree(defaultExpression).AddOrder(orderBy);
            // Counting before Skip and Take makes totalCount cover all matching rows; with 45
            // matches, page 4 and size 10, the page skips 40 and holds 5 rows while totalCount
            // stays 45.
            int totalCount = result.Count();
            result = result.Skip(startRow).Take(pageSize);
            var resultData = new CustomDataSource(result.ToList(), totalCount);
            return resultData;
        }

        /// <summary>
        /// Description: GetModules
        /// Created Date: 12/7/2007
        /// </summary>
        static public System.Collections.Generic.List<ModuleType> GetModules()
        {
            System.Collections.Generic.List<ModuleType> retVal;
            var cache = new CacheUtil();
            // The list key is the full type name alone, so it never equals a per-id key, which
            // adds an underscore and the id.
            string key = string.Format("{0}", typeof( ModuleType ).FullName);
            retVal = cache.GetFromCache(key, () =>
            {
                // No ordering is applied here, unlike GetModulesNoCache, so the cached list keeps
                // whatever order List returns.
                retVal = Factory<DataCMSDataContext>.List<ModuleType>();
                return retVal;
            });
            return retVal;
        }

        /// <summary>
        /// Description: GetModulesNoCache
        /// Created Date: 12/7/2007
        /// </summary>
        static public System.Collections.Generic.List<ModuleType> GetModulesNoCache()
        {
            // List returns a List<ModuleType>, so this OrderBy sorts by Name in memory after the
            // rows are read.
            return Factory<DataCMSDataContext>.List<ModuleType>().OrderBy(a => a.Name).ToList();
        }

        /// <summary>
        /// Description: BindModules
        /// Created Date: 12/7/2007
        /// </summary>
        static public System.Collections.IEnumerable BindModules()
        {
            var result = new Factory().FactoryContext.ModuleTypes;
            var data = result.OrderBy(s => s.Name);
            // Projects each row to its Name and its Id as a string; ToArray runs the query right
            // away, so the result is a finished array rather than a query tied to the Factory
            // context.
            return data.Select(s => new
            {
                s.Name,
                Id = s.Id.ToString()
            }).ToArray();
        }

        /// <summary>
        /// Description: SaveorUpdateModule
        /// Created Date: 12/7/2007
        /// </summary>
        static public void SaveorUpdateModule(int moduleId, string name, string path, string editpath, string classname, System.DateTime time, string description)
        {
            // The per-item key and the list key are removed before the write, so the next
            // GetModuleById or GetModules call builds its value again instead of returning an
            // entry cached before this change; for moduleId 0 the per-item key removed ends in
            // "_0".
            var cache = new CacheUtil();
            string key = string.Format("{0}_{1}", typeof( ModuleType ).FullName, moduleId);
            cache.RemoveFromCache(key);
            key = string.Format("{0}", typeof( ModuleType ).FullName);
            cache.RemoveFromCache(key);

            ModuleType retVal;
            retVal = Factory<DataCMSDataContext>.GetEntityOrNew<ModuleType, int>(moduleId);
            // Each assignment goes through its property setter, so every value that differs from
            // the current one is logged and raises the change events before the submit.
            retVal.Name = name;
            // AssemblyName receives the same value as name; the method takes no separate assembly
            // parameter.
            retVal.AssemblyName = name;
            retVal.ClassName = classname;
            retVal.Path = path;
            retVal.EditPath = editpath;
            // Both timestamps get the same time on every call, whether the row is new or already
            // stored.
            retVal.InsertTimeStamp = time;
            retVal.UpdateTimeStamp = time;
            retVal.Description = description;

            // Submitting before Save lets a newly inserted row receive its identity, which Save
            // then reads through Id.
            Factory<DataCMSDataContext>.SubmitChanges();
            retVal.Save();
        }

        /// <summary>
        /// Hands this row's Id to SetObjectId and adds the logs gathered by the setters to the
        /// current transaction; call it only after SubmitChanges so Id holds the stored key.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }

        /// <summary>
        /// Description: DelModuleTypeById
        /// Created Date: 12/30/2007
        /// </summary>
        static public void DelModuleTypeById(int iId)
        {
            // Looks the row up in this request's context, not the cache, so it can be removed. A
            // missing id leaves the caches and the database untouched.
            ModuleType mt = GetModuleByIdNoCache(iId);
            if((mt != null))
            {
                // Clears the same two cache keys that SaveorUpdateModule clears, so no cached copy
                // of the deleted type is served afterwards.
                var cache = new CacheUtil();
                string key = string.Format("{0}_{1}", typeof( ModuleType ).FullName, iId);
                cache.RemoveFromCache(key);
                key = string.Format("{0}", typeof( ModuleType ).FullName);
                cache.RemoveFromCache(key);

                // Section and style rows tied to this type id are removed through their own
                // classes first, and only then is the type row removed and the change submitted.
                Section.DelSectionByModuleType(iId);
                ModuleCss.DelModuleCssByModuleType(iId);
                Factory<DataCMSDataContext>.Remove(mt);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
         }

        #endregion Method
    }
}
