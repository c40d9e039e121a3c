/*
 * Maps an event category row for LINQ to SQL and logs each real column change through the same
 * AddActionLog and CommitActionLog pair that Event uses. A category either belongs to a site or,
 * with SiteId null, to none, and it holds the set of events whose CategoryId points to it. Each
 * static method opens a new Factory context to list, find, delete or save categories. SaveOrUpdate
 * submits first and only then calls Save, so a newly inserted category already has its generated
 * Id when logging runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using Factory = ralmeVio.DataCore.Factory<ralmeVio.CMS.Data.DataContext.DataCMSDataContext>;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.EventCategories")]
    public class EventCategory : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared instance with an empty property name is sent for every PropertyChanging
        /// notification, so handlers of that event cannot tell which property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _CategoryName;

        private int? _SiteId;

        private EntityRef<Site> site;

        private EntitySet<Event> _Event;

        #region Extensibility Method Definitions

        /// <summary>
        /// Runs before the field is written, so Id still holds the old value that is logged next to
        /// value; the other Changing hooks work the same way.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", Id, value, ActionType.Update);
        }

        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        private void OnCategoryNameChanging(string value)
        {
            AddActionLog("CategoryName", CategoryName, value, ActionType.Update);
        }

        private void OnCategoryNameChanged()
        {
            CommitActionLog("CategoryName");
        }

        private void OnSiteIdChanging(int? value)
        {
            AddActionLog("SiteId", SiteId, value, ActionType.Update);
        }

        private void OnSiteIdChanged()
        {
            CommitActionLog("SiteId");
        }

        #endregion

        /// <summary>
        /// Site stays null until it is loaded or assigned; Event, the category's events, loads
        /// when it is first read.
        /// </summary>
        public EventCategory()
        {
            site = default(EntityRef<Site>);
            _Event = new EntitySet<Event>();
        }

        /// <summary>
        /// An IDENTITY column: the database assigns it on insert and AutoSync copies it back, which
        /// SaveOrUpdate relies on before calling Save.
        /// </summary>
        [Column(Name = "CategoryId", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    OnIdChanging(value);
                    SendPropertyChanging();
                    _Id = value;
                    SendPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }

        [Column(Storage = "_CategoryName", DbType = "VarChar(100) NOT NULL", CanBeNull = false)]
        public string CategoryName
        {
            get
            {
                return _CategoryName;
            }
            set
            {
                if (_CategoryName != value)
                {
                    OnCategoryNameChanging(value);
                    SendPropertyChanging();
                    _CategoryName = value;
                    SendPropertyChanged("CategoryName");
                    OnCategoryNameChanged();
                }
            }
        }

        [Column(Storage = "_SiteId", DbType = "Int")]
        public int? SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                if (_SiteId != value)
                {
                    // Once Site is loaded or assigned, setting SiteId directly throws, so the site
                    // must then be changed through the Site property.
                    if (site.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    OnSiteIdChanging(value);
                    SendPropertyChanging();
                    _SiteId = value;
                    SendPropertyChanged("SiteId");
                    OnSiteIdChanged();
                }
            }
        }

        [Association(Name = "Site_EventCategory", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return site.Entity;
            }
            set
            {
                var previousValue = site.Entity;
                // The body also runs on the first assignment when nothing has been loaded, even
                // for an unchanged null, so the reference becomes assigned and the key is set.
                if (previousValue != value || site.HasLoadedOrAssignedValue == false)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        site.Entity = null;
                        previousValue.EventCategory.Remove(this);
                    }
                    site.Entity = value;
                    if (value != null)
                    {
                        value.EventCategory.Add(this);
                        // Writes the key field directly, so no SiteId log entry is made and the
                        // exception in SiteId is never reached.
                        _SiteId = value.Id;
                    }
                    else
                    {
                        _SiteId = default(int?);
                    }
                    SendPropertyChanged("Site");
                }
            }
        }
        
        /// <summary>
        /// The events whose CategoryId is this category's Id: the other side of Event.Category.
        /// </summary>
        [Association(Name = "EventCategory_Event", Storage = "_Event", ThisKey = "Id", OtherKey = "CategoryId")]
        public EntitySet<Event> Event
        {
            get
            {
                return _Event;
            }
            set
            {
                // Assign replaces the set's contents with the items in value, so the EntitySet
                // created in the constructor stays in use.
                _Event.Assign(value);
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void SendPropertyChanging()
        {
            if ((PropertyChanging != null))
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Static Methods

        public static List<EventCategory> List()
        {
            return Factory.List<EventCategory>();
        }

        /// <summary>
        /// Returns the query without running it. It executes each time it is enumerated, on the
        /// context created here, and it includes the categories with a null SiteId for every site.
        /// </summary>
        public static System.Collections.IEnumerable SelEventCategory(int iSiteID)
        {
            var factory = new Factory();
            var eventQuery = factory.FactoryContext.EventCategories
                .Where(n => n.SiteId == iSiteID || n.SiteId == null);
            return eventQuery;
        }

        public static void DelEventCategory(int iID)
        {
            var factory = new Factory();
            // Single throws when no category has this Id, so deleting a missing category fails
            // instead of doing nothing.
            var category = factory.FactoryContext.EventCategories.Single(n => n.Id == iID);
            factory.FactoryContext.EventCategories.DeleteOnSubmit(category);
            factory.FactoryContext.SubmitChanges();
        }

        public static EventCategory SelEventCategoryByID(int iId)
        {
            var factory = new Factory();
            // Gives null for an unknown Id.
            var category = factory.FactoryContext.EventCategories.Where(n => n.Id == iId).FirstOrDefault();
            return category;
        }

        public static void SaveOrUpdate(EventCategory evUpdate)
        {
            var factory = new Factory();
            // An Id of 0 means the category has not been inserted yet, since real Ids come from
            // the database, so only then is it queued for insertion.
            if ((evUpdate.Id == 0))
                factory.FactoryContext.EventCategories.InsertOnSubmit(evUpdate);
            factory.FactoryContext.SubmitChanges();

            // Runs after SubmitChanges so that a newly inserted category's generated Id reaches
            // SetObjectId.
            evUpdate.Save();
        }

        #endregion

        /// <summary>
        /// Passes Id to SetObjectId before the pending logs are added. Event.Save also calls this
        /// for the event's category.
        /// </summary>
        internal void Save()
        {
            SetObjectId(Id);
            AddLogsToCurrentTransaction();
        }
    }
}
