namespace ralmeVio.CMS.Data.Entities
{
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Linq;
    using System.Data.Linq.Mapping;
    using ralmeVio.CMS.Data.DataContext;
    using ralmeVio.DataCore;
    using ralmeVio.Log.DAO;

    /// <summary>
    /// Description: Entity Section_Changes
    /// Created Date: 12/9/2007
    /// </summary>
    [Table(Name = "dbo.SectionChanges")]
    public class SectionChange : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared, property-less argument object is reused for every change notice, so no
        /// allocation is made per setter call.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs( string.Empty );

        #region Fields

        private int _Id;

        private string _Description;

        private EntityRef<Section> _Section;

        #endregion Fields

        #region Property

        /// <summary>
        /// Description: OnIdChanging
        /// Created Date: 12/9/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnIdChanging(int value)
        {
            base.AddActionLog("Id", Id, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnIdChanged
        /// Created Date: 12/9/2007
        /// </summary>
        private void OnIdChanged()
        {
            base.CommitActionLog("Id");
        }

        /// <summary>
        /// Description: OnDescriptionChanging
        /// Created Date: 12/9/2007
        /// </summary>
        /// <param name="value">value</param>
        private void OnDescriptionChanging(string value)
        {
            base.AddActionLog("Description", Description, value, ralmeVio.Log.ActionType.Insert);
        }

        /// <summary>
        /// Description: OnDescriptionChanged
        /// Created Date: 12/9/2007
        /// </summary>
        private void OnDescriptionChanged()
        {
            base.CommitActionLog("Description");
        }

        #endregion Property

        #region Constructor

        /// <summary>
        /// Description: Init Entity SectionChange
        /// Created Date: 12/9/2007
        /// </summary>
        public SectionChange()
        {
            // A default EntityRef has nothing loaded or assigned, so the first Section assignment
            // always passes the check in the Section setter.
            this._Section = default( EntityRef<Section> );
        }

        #endregion Constructor

        #region associate association

        /// <summary>
        /// Description: Property Id
        /// Created Date: 12/9/2007
        /// </summary>
        [Column(Storage = "_Id", DbType = "Int NOT NULL", IsPrimaryKey = true, Name = "SectionId")]
        public int Id
        {
            get
            {
                return this._Id;
            }

            set
            {
                if( this._Id != value)
                {
                    this.OnIdChanging( value );
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged( "Id" );
                    this.OnIdChanged();
                }
            }
        }

        /// <summary>
        /// Description: Property Description
        /// Created Date: 12/9/2007
        /// </summary>
        [Column(Storage = "_Description", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Description
        {
            get
            {
                return this._Description;
            }

            set
            {
                if(this._Description != value)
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
        /// Description: association Section_SectionChange
        /// Created Date: 12/9/2007
        /// </summary>
        [Association(
            Name = "Section_SectionChange",
            Storage = "_Section",
            ThisKey = "Id",
            OtherKey = "Id",
            IsForeignKey = true
            )]
        public Section Section
        {
            get
            {
                return this._Section.Entity;
            }

            set
            {
                Section previousValue = this._Section.Entity;
                // Also runs when the reference was never loaded or assigned, so a first assignment
                // takes effect even if the value matches.
                if(((previousValue != value)
                                    || (this._Section.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if((previousValue != null))
                    {
                        // This side is cleared before the old section's back-reference, so the old
                        // section no longer sees this note as attached to it.
                        this._Section.Entity = null;
                        previousValue.SectionChange = null;
                    }

                    this._Section.Entity = value;
                    if((value != null))
                    {
                        value.SectionChange = this;
                        // The key is copied straight into the field, bypassing the Id setter, so
                        // no action log entry or Id change notice is produced.
                        this._Id = value.Id;
                    }
                    else
                    {
                        // Clearing the section resets the key to 0.
                        this._Id = default( int );
                    }

                    this.SendPropertyChanged( "Section" );
                }
            }
        }

        #endregion association

        #region INotifyPropertyChanging Members

        /// <summary>
        /// Description: Member PropertyChanging
        /// Created Date: 12/9/2007
        /// </summary>
        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Description: protected member SendPropertyChanging
        /// Created Date: 12/9/2007
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Description: Member PropertyChanged
        /// Created Date: 12/9/2007
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Description: protected member SendPropertyChanged
        /// Created Date: 12/9/2007
        /// </summary>
        /// <param name="propertyName">propertyName</param>
        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members

        #region Method

        /// <summary>
        /// Description: SaveOrUpdate
        /// Created Date: 12/9/2007
        /// </summary>
        public static void SaveOrUpdate(int SectionId, string description)
        {
            // Loads the note keyed by the section id, or creates one with that key, then submits
            // before Save so the logs are tagged with the stored key.
            SectionChange s = Factory<DataCMSDataContext>.GetEntityOrNew<SectionChange,int>(SectionId);
            s.Id = SectionId;
            s.Description = description;
            Factory<DataCMSDataContext>.SubmitChanges();
            s.Save();
        }

        internal void Save()
        {
            this.SetObjectId( this.Id );
            this.AddLogsToCurrentTransaction();
        }

        /// <summary>
        /// Description: Save
        /// Created Date: 12/9/2007
        /// </summary>
        public static void Save(SectionChange sectionChange)
        {
            var f = new Factory();
            // A note whose section id is not stored yet is queued for insertion. Any other is just
            // submitted with the context's pending changes.
            if ( !f.FactoryContext.SectionChanges.Any( c => c.Id == sectionChange.Id ) )
            {
                f.FactoryContext.SectionChanges.InsertOnSubmit( sectionChange );
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }

        /// <summary>
        /// Description: DeleteSectionChange
        /// Created Date: 12/9/2007
        /// </summary>
        public static void DeleteSectionChange(int sectionId)
        {
            // Keyed by section id. Nothing happens when no note exists for that section.
            var sectionChange = Factory<DataCMSDataContext>.GetEntity<SectionChange,int>(sectionId);
            if ( ( sectionChange != null ) )
            {
                Factory<DataCMSDataContext>.Remove(sectionChange);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        #endregion Method
    }
}
