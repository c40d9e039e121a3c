/*
 * Maps an event row for LINQ to SQL and records an action-log entry for each column that really
 * changes. Each column setter returns early when the value is unchanged. Otherwise it passes the
 * property name, old value and new value to AddActionLog, raises the changing and changed
 * notifications around the field write, and then calls CommitActionLog for that name. The key
 * columns behind Site, Category and AddedBy cannot be set directly once their linked entity is
 * loaded or assigned, and the association setters write those key fields themselves. Static
 * methods list, page and delete events through Factory, and Save hands the Id and pending logs to
 * the ActionLogBase methods before saving the category.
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
    [Table(Name = "dbo.Events")]
    public class Event : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// A single shared instance with an empty property name is sent for every PropertyChanging
        /// notification, so handlers of that event cannot tell which property is about to change;
        /// only PropertyChanged carries the real name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int id;

        private string _EventName;

        private string _ShortDescription;

        private string _Description;

        private DateTime _EventDate;

        private string _Location;

        private string _EventTime;

        private string _ContactablePerson;

        private DateTime? _AddedDate;

        /// <summary>
        /// _CategoryId, _SiteId and _AddedById hold the foreign keys. The association setters below
        /// write these fields directly, so they bypass the key properties' checks and action
        /// logging.
        /// </summary>
        private int _CategoryId;

        private int? _SiteId;

        private bool? _AllowSignUp;

        private int? _AddedById;

        /// <summary>
        /// Each EntityRef holds the linked entity for one association below. The default value
        /// starts with nothing loaded or assigned, which is the state the key setters test with
        /// HasLoadedOrAssignedValue.
        /// </summary>
        private EntityRef<Site> site;

        private EntityRef<EventCategory> _Category;

        private EntityRef<UserSite> userSite;

        #region Extensibility Method Definitions

        /// <summary>
        /// Empty hook, called as the last step of the constructor.
        /// </summary>
        private void OnCreated()
        {
        }

        /// <summary>
        /// Runs before the field is written, so reading Id here yields the old value and the entry
        /// records old and new together; every Changing hook in this region follows the same
        /// pattern.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", Id, value, ActionType.Update);
        }

        /// <summary>
        /// Runs after the new value is stored and PropertyChanged is raised, and commits the entry
        /// that was added under the same name.
        /// </summary>
        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        private void OnEventNameChanging(string value)
        {
            AddActionLog("EventName", EventName, value, ActionType.Update);
        }

        private void OnEventNameChanged()
        {
            CommitActionLog("EventName");
        }

        private void OnShortDescriptionChanging(string value)
        {
            AddActionLog("ShortDescription", ShortDescription, value, ActionType.Update);
        }

        private void OnShortDescriptionChanged()
        {
            CommitActionLog("ShortDescription");
        }

        private void OnDescriptionChanging(string value)
        {
            AddActionLog("Description", Description, value, ActionType.Update);
        }

        private void OnDescriptionChanged()
        {
            CommitActionLog("Description");
        }

        private void OnEventDateChanging(DateTime value)
        {
            AddActionLog("EventDate", EventDate, value, ActionType.Update);
        }

        private void OnEventDateChanged()
        {
            CommitActionLog("EventDate");
        }

        private void OnLocationChanging(string value)
        {
            AddActionLog("Location", Location, value, ActionType.Update);
        }

        private void OnLocationChanged()
        {
            CommitActionLog("Location");
        }

        private void OnEventTimeChanging(string value)
        {
            AddActionLog("EventTime", EventTime, value, ActionType.Update);
        }

        private void OnEventTimeChanged()
        {
            CommitActionLog("EventTime");
        }

        private void OnContactablePersonChanging(string value)
        {
            AddActionLog("ContactablePerson", ContactablePerson, value, ActionType.Update);
        }

        private void OnContactablePersonChanged()
        {
            CommitActionLog("ContactablePerson");
        }

        private void OnAddedDateChanging(DateTime? value)
        {
            AddActionLog("AddedDate", AddedDate, value, ActionType.Update);
        }

        private void OnAddedDateChanged()
        {
            CommitActionLog("AddedDate");
        }

        private void OnCategoryIdChanging(int value)
        {
            AddActionLog("CategoryId", CategoryId, value, ActionType.Update);
        }

        private void OnCategoryIdChanged()
        {
            CommitActionLog("CategoryId");
        }

        private void OnSiteIdChanging(int? value)
        {
            AddActionLog("SiteId", SiteId, value, ActionType.Update);
        }

        private void OnSiteIdChanged()
        {
            CommitActionLog("SiteId");
        }

        private void OnAllowSignUpChanging(bool? value)
        {
            AddActionLog("AllowSignUp", AllowSignUp, value, ActionType.Update);
        }

        private void OnAllowSignUpChanged()
        {
            CommitActionLog("AllowSignUp");
        }

        private void OnAddedByIdChanging(int? value)
        {
            AddActionLog("AddedById", AddedById, value, ActionType.Update);
        }

        private void OnAddedByIdChanged()
        {
            CommitActionLog("AddedById");
        }

        #endregion
        

        /// <summary>
        /// Leaves all three associations empty, so the first assignment to Site, Category or
        /// AddedBy is what marks each one as assigned.
        /// </summary>
        public Event()
        {
            site = default(EntityRef<Site>);
            _Category = default(EntityRef<EventCategory>);
            userSite = default(EntityRef<UserSite>);
            OnCreated();
        }

        /// <summary>
        /// The database generates EventID on insert and AutoSync copies it back into id, so a new
        /// event reads 0 until its insert is submitted.
        /// </summary>
        [Column(Name = "EventID", Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "int NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                // An assignment of an equal value returns here, so it produces no log entry and no
                // notification.
                if (id != value)
                {
                    OnIdChanging(value);
                    // Raised before the write so that a listening LINQ to SQL change tracker can
                    // capture the original value.
                    SendPropertyChanging();
                    id = value;
                    SendPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }

        [Column(Storage = "_EventName", DbType = "VarChar(256) NOT NULL", CanBeNull = false)]
        public string EventName
        {
            get
            {
                return _EventName;
            }
            set
            {
                if (_EventName != value)
                {
                    OnEventNameChanging(value);
                    SendPropertyChanging();
                    _EventName = value;
                    SendPropertyChanged("EventName");
                    OnEventNameChanged();
                }
            }
        }

        [Column(Storage = "_ShortDescription", DbType = "VarChar(512)")]
        public string ShortDescription
        {
            get
            {
                return _ShortDescription;
            }
            set
            {
                if (_ShortDescription != value)
                {
                    OnShortDescriptionChanging(value);
                    SendPropertyChanging();
                    _ShortDescription = value;
                    SendPropertyChanged("ShortDescription");
                    OnShortDescriptionChanged();
                }
            }
        }

        [Column(Storage = "_Description", DbType = "VarChar(4000)")]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (_Description != value)
                {
                    OnDescriptionChanging(value);
                    SendPropertyChanging();
                    _Description = value;
                    SendPropertyChanged("Description");
                    OnDescriptionChanged();
                }
            }
        }

        [Column(Storage = "_EventDate", DbType = "DateTime NOT NULL")]
        public DateTime EventDate
        {
            get
            {
                return _EventDate;
            }
            set
            {
                if (_EventDate != value)
                {
                    OnEventDateChanging(value);
                    SendPropertyChanging();
                    _EventDate = value;
                    SendPropertyChanged("EventDate");
                    OnEventDateChanged();
                }
            }
        }

        [Column(Storage = "_Location", DbType = "VarChar(256) NOT NULL", CanBeNull = false)]
        public string Location
        {
            get
            {
                return _Location;
            }
            set
            {
                if (_Location != value)
                {
                    OnLocationChanging(value);
                    SendPropertyChanging();
                    _Location = value;
                    SendPropertyChanged("Location");
                    OnLocationChanged();
                }
            }
        }

        [Column(Storage = "_EventTime", DbType = "VarChar(20)")]
        public string EventTime
        {
            get
            {
                return _EventTime;
            }
            set
            {
                if (_EventTime != value)
                {
                    OnEventTimeChanging(value);
                    SendPropertyChanging();
                    _EventTime = value;
                    SendPropertyChanged("EventTime");
                    OnEventTimeChanged();
                }
            }
        }

        [Column(Storage = "_ContactablePerson", DbType = "VarChar(50)")]
        public string ContactablePerson
        {
            get
            {
                return _ContactablePerson;
            }
            set
            {
                if (_ContactablePerson != value)
                {
                    OnContactablePersonChanging(value);
                    SendPropertyChanging();
                    _ContactablePerson = value;
                    SendPropertyChanged("ContactablePerson");
                    OnContactablePersonChanged();
                }
            }
        }

        [Column(Storage = "_AddedDate", DbType = "DateTime")]
        public DateTime? AddedDate
        {
            get
            {
                return _AddedDate;
            }
            set
            {
                // The lifted nullable comparison treats null and null as equal, so clearing a date
                // that is already empty does nothing.
                if (_AddedDate != value)
                {
                    OnAddedDateChanging(value);
                    SendPropertyChanging();
                    _AddedDate = value;
                    SendPropertyChanged("AddedDate");
                    OnAddedDateChanged();
                }
            }
        }

        [Column(Storage = "_CategoryId", DbType = "Int NOT NULL")]
        public int CategoryId
        {
            get
            {
                return _CategoryId;
            }
            set
            {
                if (_CategoryId != value)
                {
                    // Once Category is loaded or assigned, the key can only change through the
                    // Category property. Setting CategoryId directly throws, which keeps the key
                    // and the reference from disagreeing.
                    if (_Category.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    OnCategoryIdChanging(value);
                    SendPropertyChanging();
                    _CategoryId = value;
                    SendPropertyChanged("CategoryId");
                    OnCategoryIdChanged();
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
                    // Same rule as CategoryId: once the site is loaded or assigned, change it
                    // through Site.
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

        [Column(Storage = "_AllowSignUp", DbType = "bit")]
        public bool? AllowSignUp
        {
            get
            {
                return _AllowSignUp;
            }
            set
            {
                if (_AllowSignUp != value)
                {
                    OnAllowSignUpChanging(value);
                    SendPropertyChanging();
                    _AllowSignUp = value;
                    SendPropertyChanged("AllowSignUp");
                    OnAllowSignUpChanged();
                }
            }
        }

        [Column(Storage = "_AddedById", DbType = "Int")]
        public int? AddedById
        {
            get
            {
                return _AddedById;
            }
            set
            {
                if (_AddedById != value)
                {
                    // Same rule for the adding user: once that reference is loaded or assigned,
                    // change it through AddedBy.
                    if (userSite.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    OnAddedByIdChanging(value);
                    SendPropertyChanging();
                    _AddedById = value;
                    SendPropertyChanged("AddedById");
                    OnAddedByIdChanged();
                }
            }
        }

        /// <summary>
        /// SiteId here matches Site.Id, and IsForeignKey marks this side as the one that stores the
        /// key.
        /// </summary>
        [Association(Name = "Site_Event", Storage = "site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return site.Entity;
            }
            set
            {
                var previousValue = site.Entity;
                // The body also runs when nothing has been loaded or assigned, even if both values
                // are null. The first assignment therefore always marks the reference as assigned
                // and sets the key, for example to null.
                if (previousValue != value || site.HasLoadedOrAssignedValue == false)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // Detaches both sides of the old link: first the reference held here, then
                        // this event from the old site's Event collection.
                        site.Entity = null;
                        previousValue.Event.Remove(this);
                    }
                    site.Entity = value;
                    if (value != null)
                    {
                        value.Event.Add(this);
                        // Writes the field rather than SiteId, which skips both the key setter's
                        // exception and its action-log entry.
                        _SiteId = value.Id;
                    }
                    else
                    {
                        // A null site clears the key to null.
                        _SiteId = default(int?);
                    }
                    SendPropertyChanged("Site");
                }
            }
        }

        /// <summary>
        /// Unlike Site and AddedBy, this setter leaves the category's side of the link alone; it
        /// keeps CategoryId in step with the reference.
        /// </summary>
        [Association(Name = "EventCategory_Event", Storage = "_Category", ThisKey = "CategoryId", OtherKey = "Id", IsForeignKey = true)]
        public EventCategory Category
        {
            get
            {
                return _Category.Entity;
            }
            set
            {
                if ((_Category.Entity != value))
                {
                    SendPropertyChanging();
                    _Category.Entity = value;
                    // A null category sets the key to 0 because CategoryId is not nullable. As in
                    // the other association setters, no CategoryId log entry is made.
                    _CategoryId = value != null ? value.Id : default(int);
                    SendPropertyChanged("Category");
                }
            }
        }

        [Association(Name = "UserSite_Event", Storage = "userSite", ThisKey = "AddedById", OtherKey = "Id", IsForeignKey = true)]
        public UserSite AddedBy
        {
            get
            {
                return userSite.Entity;
            }
            set
            {
                var previousValue = userSite.Entity;
                // Same first-assignment rule as Site: the body runs when nothing has been loaded
                // or assigned, even for an unchanged null.
                if (previousValue != value || userSite.HasLoadedOrAssignedValue == false)
                {
                    SendPropertyChanging();
                    if (previousValue != null)
                    {
                        userSite.Entity = null;
                        previousValue.Event.Remove(this);
                    }
                    userSite.Entity = value;
                    if (value != null)
                    {
                        value.Event.Add(this);
                        // Writes the key field directly, so AddedById's check and action log are
                        // bypassed.
                        _AddedById = value.Id;
                    }
                    else
                    {
                        _AddedById = default(int?);
                    }
                    SendPropertyChanged("AddedBy");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Takes no property name and always sends the shared empty-name arguments.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((PropertyChanging != null))
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Creates new arguments on each call. Association setters pass the association's name,
        /// such as Site, not the name of the key column they also change.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        #region Static Methods

        public static Event GetEventById(int eventId)
        {
            return Factory.GetEntityOrNew<Event, int>(eventId);
        }

        public static CustomDataSource List(List<Criteria> searchCriteria, List<OrderByStruct> orderBy, int currentPage, int pageSize, string sStartDate, string sEndDate)
        {
            return List(searchCriteria, null, orderBy, currentPage, pageSize, sStartDate, sEndDate);
        }

        /// <summary>
        /// currentPage is zero-based, because skipRows is pageSize times currentPage. Page 2 with
        /// size 10 skips 20 rows and returns rows 21 to 30, and a negative product is clamped to 0.
        /// </summary>
        public static CustomDataSource List(List<Criteria> searchCriteria, string defaultExpression, List<OrderByStruct> orderBy, int currentPage, int pageSize, string sStartDate, string sEndDate)
        {
            var factory = new Factory();
            int skipRows = Math.Max(pageSize * currentPage, 0);
            // The search criteria, default expression and ordering are applied before the date
            // filters. Nothing runs against the database until Count and ToList.
            var query = factory.FactoryContext.Events
                .AddClause(searchCriteria)
                .AddCriteriaTree(defaultExpression, true)
                .AddOrder(orderBy);
            // A null or empty start string leaves the lower bound open.
            if (!string.IsNullOrEmpty(sStartDate))
                query = query.Where(n => n.EventDate >= Convert.ToDateTime(sStartDate));
            // This compares full date-times, so an end string with no time parses to midnight, and
            // events later on that day fall outside the range. SelEventsByMonth differs, because
            // it compares by date alone.
            if (!string.IsNullOrEmpty(sEndDate))
                query = query.Where(n => n.EventDate <= Convert.ToDateTime(sEndDate));
            // The count is taken before paging, so totalRows covers every match and not just this
            // page. Count and the paged ToList run as two separate queries.
            int totalRows = query.Count();
            var list = query.Skip(skipRows).Take(pageSize).ToList();
            return new CustomDataSource(list, totalRows);
        }

        /// <summary>
        /// Removes the event and submits at once, but only when GetEventById returns something.
        /// </summary>
        public static void DeleteEvent(int eventId)
        {
            var item = GetEventById(eventId);
            if (item != null)
            {
                Factory.Remove(item);
                Factory.SubmitChanges();
            }
        }

        public static List<Event> SelEventsByMonth(System.DateTime data, string searchCriteria)
        {
            // A default DateTime means no date was given, so it is replaced by today's date and
            // the current month is used.
            if (data.Equals(DateTime.MinValue))
                data = System.DateTime.Now.Date;

            // The bounds come from data's year and month alone. Any day in April gives April 1
            // through April 30, which is May 1 less one day, and for December AddMonths rolls into
            // January of the next year before the day is subtracted.
            var factory = new Factory();
            // Runs from the first of the month to its last day, both compared by date alone, so
            // events at any time of the last day match.
            var events = factory.FactoryContext.Events.AddCriteriaTree(searchCriteria, true).Where(n => n.EventDate.Date >= new DateTime(data.Year, data.Month, 1) &&
                                                                                                       n.EventDate.Date <= new DateTime(data.Year, data.Month, 1).AddMonths(1).AddDays(-1));
            // Runs the query immediately with no ordering applied. searchCriteria is added as a
            // criteria tree before the month filter.
            return events.ToList();
        }

        #endregion

        /// <summary>
        /// Passes the event's Id to SetObjectId and then adds the pending log entries, after which
        /// Category.Save does the same for the category. Category must not be null here, because
        /// its Save is called directly.
        /// </summary>
        internal void Save()
        {
            SetObjectId(Id);
            AddLogsToCurrentTransaction();

            Category.Save();
        }
    }
}
