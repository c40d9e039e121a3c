/*
 * Maps rows of dbo.AdminSectionEvents for LINQ to SQL and adds static data access around them.
 * Each row ties an event name, a delegate name and type, and argument types to one admin section.
 * Setters raise PropertyChanging before storing a new value and PropertyChanged after it, so a
 * tracking DataContext records each edit. ListBySection reads a section's rows through CacheUtil
 * under a per-section key. Save and Delete write through Factory<DataCMSDataContext> and then
 * clear that same key, so its format must stay identical in all three. ListByAdminSection and
 * GetNoCache query the database directly, and DeleteBySectionId calls Delete once per row.
 */
namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using System.Collections;
    using ralmeVio.DataCore;
    using ralmeVio.CMS;
    using ralmeVio.CMS.Data.DataContext;

    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.AdminSectionEvents")]
    public class AdminSectionEvent : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {

        /// <summary>
        /// One shared instance with an empty property name is passed on every PropertyChanging
        /// call, so those listeners learn that the object is about to change but not which
        /// property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _SectionId;

        private string _EventName;

        private string _DelegateName;

        private string _DelegateType;

        private string _ArgumentTypes;

        private System.Nullable<int> _SearchResultsSectionId;

        /// <summary>
        /// Holds the loaded or assigned section; the AdminSection setter keeps it and SectionId in
        /// step.
        /// </summary>
        private EntityRef<AdminSection> _AdminSection;

        public AdminSectionEvent()
        {
            this._AdminSection = default(EntityRef<AdminSection>);
        }

        /// <summary>
        /// The database identity column fills Id and it is read back on insert (AutoSync.OnInsert),
        /// so a new object has Id 0 until SubmitChanges; Save relies on that 0 to decide whether to
        /// insert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Events are raised only when the value really differs, so assigning the current
                // value leaves the object unchanged for change tracking.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SectionId", DbType = "Int NOT NULL")]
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
                    // Once the section reference is loaded or assigned, the foreign key can't be
                    // changed directly and this throws; set the AdminSection property instead.
                    if (this._AdminSection.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._SectionId = value;
                    this.SendPropertyChanged("SectionId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_EventName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string EventName
        {
            get
            {
                return this._EventName;
            }
            set
            {
                if ((this._EventName != value))
                {
                    this.SendPropertyChanging();
                    this._EventName = value;
                    this.SendPropertyChanged("EventName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DelegateName", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string DelegateName
        {
            get
            {
                return this._DelegateName;
            }
            set
            {
                if ((this._DelegateName != value))
                {
                    this.SendPropertyChanging();
                    this._DelegateName = value;
                    this.SendPropertyChanged("DelegateName");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_DelegateType", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string DelegateType
        {
            get
            {
                return this._DelegateType;
            }
            set
            {
                if ((this._DelegateType != value))
                {
                    this.SendPropertyChanging();
                    this._DelegateType = value;
                    this.SendPropertyChanged("DelegateType");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ArgumentTypes", DbType = "NVarChar(100) NOT NULL", CanBeNull = false)]
        public string ArgumentTypes
        {
            get
            {
                return this._ArgumentTypes;
            }
            set
            {
                if ((this._ArgumentTypes != value))
                {
                    this.SendPropertyChanging();
                    this._ArgumentTypes = value;
                    this.SendPropertyChanged("ArgumentTypes");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SearchResultsSectionId", DbType = "Int")]
        public System.Nullable<int> SearchResultsSectionId
        {
            get
            {
                return this._SearchResultsSectionId;
            }
            set
            {
                if ((this._SearchResultsSectionId != value))
                {
                    this.SendPropertyChanging();
                    this._SearchResultsSectionId = value;
                    this.SendPropertyChanged("SearchResultsSectionId");
                }
            }
        }

        /// <summary>
        /// The association joins this side's SectionId to the section's Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "AdminSection_AdminSectionEvent", Storage = "_AdminSection", ThisKey = "SectionId", OtherKey = "Id", IsForeignKey = true)]
        public AdminSection AdminSection
        {
            get
            {
                return this._AdminSection.Entity;
            }
            set
            {
                AdminSection previousValue = this._AdminSection.Entity;
                // The second condition lets the first assignment run even when the new value
                // equals the current, still unassigned, null entity.
                if (((previousValue != value)
                            || (this._AdminSection.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The event leaves the old section's AdminSectionEvents collection before it
                    // joins the new one.
                    if ((previousValue != null))
                    {
                        this._AdminSection.Entity = null;
                        previousValue.AdminSectionEvents.Remove(this);
                    }
                    this._AdminSection.Entity = value;
                    if ((value != null))
                    {
                        value.AdminSectionEvents.Add(this);
                        // The field is written directly, bypassing the SectionId setter, which
                        // would throw now that the reference holds an assigned value.
                        this._SectionId = value.Id;
                    }
                    else
                    {
                        // Clearing the section stores 0, not null, because the column is NOT NULL.
                        this._SectionId = default(int);
                    }
                    this.SendPropertyChanged("AdminSection");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each setter calls this before writing its field and calls SendPropertyChanged
        /// afterwards.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // Copying the handler into a local before the null check means a subscriber removed
            // meanwhile can't turn the call into a null call.
            System.ComponentModel.PropertyChangingEventHandler h = this.PropertyChanging;
            if ((h != null))
            {
                h(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler h = this.PropertyChanged;
            if ((h != null))
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static List<AdminSectionEvent> ListBySection(int sectionId)
        {
            var retVal = new List<AdminSectionEvent>();

            var cacheUtil = new CacheUtil();
            // For section 7 the key is "ralmeVio.CMS.Data.Entities.AdminSectionEvent_SectionId:7";
            // Save and Delete build the same string to clear it.
            var cacheKey = string.Format("{0}_SectionId:{1}", typeof(AdminSectionEvent).FullName, sectionId);
            var f = new Factory();

            retVal = cacheUtil.GetFromCache(cacheKey,
                () =>
                {
                    retVal = f.FactoryContext.AdminSectionEvents.Where(ase => ase.SectionId == sectionId).ToList();
                    return retVal;
                });

            return retVal;
        }

        public static IEnumerable ListByAdminSection(int adminSectionId)
        {
            // Unlike ListBySection this reads from the database on every call and returns a
            // non-generic IEnumerable of AdminSectionEvent rows.
            var f = new Factory();
            return f.FactoryContext.AdminSectionEvents.Where(s => s.SectionId == adminSectionId).ToList();
        }

        public static AdminSectionEvent GetNoCache(int adminSectionEventId)
        {
            // Reads by primary key through the generic factory without consulting CacheUtil.
            return Factory<DataCMSDataContext>.GetEntity<AdminSectionEvent, int>(adminSectionEventId);
        }

        public void Save()
        {
            // The original state is fetched before SubmitChanges, so its SectionId can still name
            // the section the row held before an edit.
            AdminSectionEvent stored = new Factory().FactoryContext.AdminSectionEvents.GetOriginalEntityState(this);
            // Id 0 marks an object the identity column has not numbered yet, so only then is it
            // queued for insert; other objects go straight to SubmitChanges.
            if (this.Id == 0)
                Factory<DataCMSDataContext>.Insert(this);

            Factory<DataCMSDataContext>.SubmitChanges();

            var cacheUtil = new CacheUtil();
            // The entries of the current SectionId and, when SectionId was changed, of the former
            // section are cleared.
            var cacheKey = string.Format("{0}_SectionId:{1}", typeof(AdminSectionEvent).FullName, SectionId);

            cacheUtil.RemoveFromCache(cacheKey);
            if (stored != null)
                cacheUtil.RemoveFromCache(string.Format("{0}_SectionId:{1}", typeof(AdminSectionEvent).FullName, stored.SectionId));
        }

        /// <summary>
        /// Does nothing when the Id is unknown; otherwise the key is built from the row (the submit
        /// may clear its SectionId), then the row is removed and submitted before its section's
        /// cache entry is cleared.
        /// </summary>
        public static void Delete(int adminSectionEventId)
        {
            var baseObject = Factory<DataCMSDataContext>.GetEntity<AdminSectionEvent, int>(adminSectionEventId);

            if (baseObject == null)
                return;

            var cacheUtil = new CacheUtil();
            var cacheKey = string.Format("{0}_SectionId:{1}", typeof(AdminSectionEvent).FullName, baseObject.SectionId);

            Factory<DataCMSDataContext>.Remove(baseObject);
            Factory<DataCMSDataContext>.SubmitChanges();
            cacheUtil.RemoveFromCache(cacheKey);
        }

        public static void DeleteBySectionId(int adminSectionId)
        {
            // Each Delete looks its row up again and submits on its own, so a section with three
            // events costs three lookups and three submits and clears the same cache key three
            // times.
            foreach (AdminSectionEvent adminSectionEvent in ListByAdminSection(adminSectionId))
            {
                Delete(adminSectionEvent.Id);
            }
        }
    }
}
