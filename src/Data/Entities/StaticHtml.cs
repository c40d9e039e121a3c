/*
 * Maps one row of dbo.M_StaticHtml (a named text block with author and modifier users, timestamps
 * and a rowversion) for LINQ to SQL, and every column setter writes the old and new value to the
 * inherited action log. The Sections and StaticHtmlHistories sets and the Author and Modifier refs
 * keep both ends of each link in step, through attach and detach callbacks and the users' back
 * collections. The static queries each open a new Factory and mostly reach blocks through
 * Sections, so a block is found by the pages that use it. Paged queries return a CustomDataSource
 * holding one page of rows plus the total count. Writes call SubmitChanges first, then Save so the
 * logs get the generated Id, then ClearCache to drop cached section data for each page that uses
 * the block.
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
    [Table(Name = "dbo.M_StaticHtml")]
    public class StaticHtml : Log.DAO.ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private int id;

        private string content;

        private string _Name;

        private System.Nullable<System.DateTime> _InsertDate;

        private System.Nullable<System.DateTime> _LastUpdated;

        private System.Nullable<int> authorId;

        private System.Nullable<int> modifierId;

        /// <summary>
        /// Database-generated rowversion. It is the column marked IsVersion, and every other column
        /// says UpdateCheck.Never, so LINQ to SQL checks only this value for concurrency conflicts
        /// on update and delete.
        /// </summary>
        private System.Data.Linq.Binary version;

        /// <summary>
        /// Sections whose StaticHtmlId equals this Id. The constructor wires its attach and detach
        /// callbacks.
        /// </summary>
        private EntitySet<Section> sections;

        private EntitySet<StaticHtmlHistory> _StaticHtmlHistories;

        /// <summary>
        /// Unloaded until first read or assigned; it holds the User whose Id is stored in authorId.
        /// </summary>
        private EntityRef<User> author;

        private EntityRef<User> modifier;

        /// <summary>
        /// Each Changing hook logs the current value and the incoming one as an Update before the
        /// field is written; the paired Changed hook then commits that entry under the same name.
        /// Every Column names a Storage field, so LINQ to SQL fills loaded rows through the fields
        /// and these hooks fire only on assignments made in code.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", Id, value, Log.ActionType.Update);
        }

        private void OnIdChanged()
        {
            this.CommitActionLog("Id");
        }

        private void OnContentChanging(string value)
        {
            AddActionLog("Content", Content, value, Log.ActionType.Update);
        }

        private void OnContentChanged()
        {
            this.CommitActionLog("Content");
        }

        private void OnNameChanging(string value)
        {
            AddActionLog("Name", Name, value, Log.ActionType.Update);
        }

        private void OnNameChanged()
        {
            this.CommitActionLog("Name");
        }

        private void OnInsertDateChanging(System.Nullable<System.DateTime> value)
        {
            AddActionLog("InsertDate", InsertDate, value, Log.ActionType.Update);
        }

        private void OnInsertDateChanged()
        {
            this.CommitActionLog("InsertDate");
        }

        private void OnLastUpdatedChanging(System.Nullable<System.DateTime> value)
        {
            AddActionLog("LastUpdated", LastUpdated, value, Log.ActionType.Update);
        }

        private void OnLastUpdatedChanged()
        {
            this.CommitActionLog("LastUpdated");
        }

        private void OnAuthorIdChanging(System.Nullable<int> value)
        {
            AddActionLog("AuthorId", AuthorId, value, Log.ActionType.Update);
        }

        private void OnAuthorIdChanged()
        {
            this.CommitActionLog("AuthorId");
        }

        private void OnModifierIdChanging(System.Nullable<int> value)
        {
            AddActionLog("ModifierId", ModifierId, value, Log.ActionType.Update);
        }

        private void OnModifierIdChanged()
        {
            this.CommitActionLog("ModifierId");
        }

        private void OnVersionChanging(Binary value)
        {
            AddActionLog("Version", Version, value, Log.ActionType.Update);
        }

        private void OnVersionChanged()
        {
            this.CommitActionLog("Version");
        }

        /// <summary>
        /// The EntitySets get callbacks so that adding or removing an item also sets or clears that
        /// item's back-reference to this block.
        /// </summary>
        public StaticHtml()
        {
            sections = new EntitySet<Section>(this.attachsections, this.detachsections);
            _StaticHtmlHistories = new EntitySet<StaticHtmlHistory>(this.attach_StaticHtmlHistories, this.detach_StaticHtmlHistories);
            author = default(EntityRef<User>);
            modifier = default(EntityRef<User>);
        }

        /// <summary>
        /// Identity key: it stays 0 until the row is inserted, and AutoSync.OnInsert writes the
        /// generated value back after SubmitChanges.
        /// </summary>
        [Column(Name = "StaticHtmlID", Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, UpdateCheck = UpdateCheck.Never)]
        public int Id
        {
            get
            {
                return id;
            }

            set
            {
                // Assigning the same value does nothing, so no log entry and no change events.
                if ((this.id != value))
                {
                    // The Changing hook must run before the field is overwritten, because it reads
                    // the current value through the getter for the log.
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        [Column(Name = "StaticHtml", Storage = "content", DbType = "NText", UpdateCheck = UpdateCheck.Never)]
        public string Content
        {
            get
            {
                return content;
            }

            set
            {
                if ((content != value))
                {
                    this.OnContentChanging(value);
                    this.SendPropertyChanging();
                    content = value;
                    this.SendPropertyChanged("Content");
                    this.OnContentChanged();
                }
            }
        }

        /// <summary>
        /// Required column of at most 256 characters; CanBeNull false makes LINQ to SQL reject null
        /// on submit.
        /// </summary>
        [Column(Storage = "_Name", DbType = "NVarChar(256) NOT NULL", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public string Name
        {
            get
            {
                return _Name;
            }

            set
            {
                if ((_Name != value))
                {
                    this.OnNameChanging(value);
                    this.SendPropertyChanging();
                    _Name = value;
                    this.SendPropertyChanged("Name");
                    this.OnNameChanged();
                }
            }
        }

        [Column(Storage = "_InsertDate", DbType = "DateTime", UpdateCheck = UpdateCheck.Never)]
        public System.Nullable<System.DateTime> InsertDate
        {
            get
            {
                return _InsertDate;
            }

            set
            {
                if ((_InsertDate != value))
                {
                    this.OnInsertDateChanging(value);
                    this.SendPropertyChanging();
                    _InsertDate = value;
                    this.SendPropertyChanged("InsertDate");
                    this.OnInsertDateChanged();
                }
            }
        }

        [Column(Storage = "_LastUpdated", DbType = "DateTime", UpdateCheck = UpdateCheck.Never)]
        public System.Nullable<System.DateTime> LastUpdated
        {
            get
            {
                return _LastUpdated;
            }

            set
            {
                if ((_LastUpdated != value))
                {
                    this.OnLastUpdatedChanging(value);
                    this.SendPropertyChanging();
                    _LastUpdated = value;
                    this.SendPropertyChanged("LastUpdated");
                    this.OnLastUpdatedChanged();
                }
            }
        }

        [Column(Name = "Author", Storage = "authorId", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public System.Nullable<int> AuthorId
        {
            get
            {
                return authorId;
            }

            set
            {
                if ((authorId != value))
                {
                    this.OnAuthorIdChanging(value);
                    this.SendPropertyChanging();
                    authorId = value;
                    this.SendPropertyChanged("AuthorId");
                    this.OnAuthorIdChanged();
                }
            }
        }

        [Column(Name = "LastUpdatedBy", Storage = "modifierId", DbType = "Int", UpdateCheck = UpdateCheck.Never)]
        public System.Nullable<int> ModifierId
        {
            get
            {
                return modifierId;
            }

            set
            {
                if ((modifierId != value))
                {
                    this.OnModifierIdChanging(value);
                    this.SendPropertyChanging();
                    modifierId = value;
                    this.SendPropertyChanged("ModifierId");
                    this.OnModifierIdChanged();
                }
            }
        }

        /// <summary>
        /// AutoSync.Always reloads this value after each insert and update. The refresh writes the
        /// storage field directly, so the log hooks do not see it.
        /// </summary>
        [Column(Storage = "version", AutoSync = AutoSync.Always, DbType = "rowversion", IsDbGenerated = true, IsVersion = true, UpdateCheck = UpdateCheck.Never)]
        public Binary Version
        {
            get
            {
                return version;
            }

            set
            {
                if ((version != value))
                {
                    this.OnVersionChanging(value);
                    this.SendPropertyChanging();
                    version = value;
                    this.SendPropertyChanged("Version");
                    this.OnVersionChanged();
                }
            }
        }

        [Association(Name = "StaticHtml_Section", Storage = "sections", ThisKey = "Id", OtherKey = "StaticHtmlId")]
        public EntitySet<Section> Sections
        {
            get
            {
                return sections;
            }

            set
            {
                // Assign replaces the set's contents; removed and added items pass through the
                // detach and attach callbacks.
                sections.Assign(value);
            }
        }

        [Association(Name = "StaticHtml_StaticHtmlHistory", Storage = "_StaticHtmlHistories", ThisKey = "Id", OtherKey = "CurrentVersionId")]
        public EntitySet<StaticHtmlHistory> StaticHtmlHistories
        {
            get
            {
                return _StaticHtmlHistories;
            }

            set
            {
                _StaticHtmlHistories.Assign(value);
            }
        }

        [Association(Name = "User_StaticHtml", Storage = "author", ThisKey = "AuthorId", OtherKey = "Id", IsForeignKey = true)]
        public User Author
        {
            get
            {
                return author.Entity;
            }

            set
            {
                User previousValue = this.author.Entity;

                // The body also runs when the value is equal but the ref was never loaded or
                // assigned, so the first assignment always takes effect.
                if (((previousValue != value)
                    || (this.author.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // The old user is detached first and loses this block from its StaticHtmls
                    // collection, so both sides stay consistent.
                    if ((previousValue != null))
                    {
                        author.Entity = null;
                        previousValue.StaticHtmls.Remove(this);
                    }

                    author.Entity = value;
                    if ((value != null))
                    {
                        value.StaticHtmls.Add(this);
                        // The key is written to the field, not through AuthorId, so changing
                        // Author adds no AuthorId entry to the action log.
                        authorId = value.Id;
                    }
                    else
                    {
                        authorId = default(System.Nullable<int>);
                    }

                    this.SendPropertyChanged("Author");
                }
            }
        }

        /// <summary>
        /// Same pattern as Author, but for the LastUpdatedBy column and the user's StaticHtmls1
        /// collection.
        /// </summary>
        [Association(Name = "User_StaticHtml1", Storage = "modifier", ThisKey = "ModifierId", OtherKey = "Id", IsForeignKey = true)]
        public User Modifier
        {
            get
            {
                return modifier.Entity;
            }

            set
            {
                User previousValue = this.modifier.Entity;
                if (((previousValue != value)
                    || (this.modifier.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        modifier.Entity = null;
                        previousValue.StaticHtmls1.Remove(this);
                    }

                    modifier.Entity = value;
                    if ((value != null))
                    {
                        value.StaticHtmls1.Add(this);
                        // As with Author, the key field is set directly and no ModifierId log
                        // entry is made.
                        modifierId = value.Id;
                    }
                    else
                    {
                        modifierId = default(System.Nullable<int>);
                    }

                    this.SendPropertyChanged("Modifier");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the one shared args instance with an empty property name, meaning the whole entity
        /// is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called by the Sections set when a Section is added; it points that Section back at this
        /// block.
        /// </summary>
        private void attachsections(Section entity)
        {
            this.SendPropertyChanging();
            entity.StaticHtml = this;
        }

        private void detachsections(Section entity)
        {
            this.SendPropertyChanging();
            entity.StaticHtml = null;
        }

        private void attach_StaticHtmlHistories(StaticHtmlHistory entity)
        {
            this.SendPropertyChanging();
            entity.CurrentVersion = this;
        }

        private void detach_StaticHtmlHistories(StaticHtmlHistory entity)
        {
            this.SendPropertyChanging();
            entity.CurrentVersion = null;
        }
        /// <summary>
        /// Returns null when no row has this Id; SingleOrDefault would throw if the key matched
        /// more than one row.
        /// </summary>
        public static StaticHtml GetById(int staticHtmlId)
        {
            var factory = new Factory();
            return factory.FactoryContext.M_StaticHtmls.Where(s => s.Id == staticHtmlId).SingleOrDefault();
        }

        /// <summary>
        /// Returns the block only if some Section links it to a page whose PageType is in
        /// allowedPageTypes; otherwise it returns null.
        /// </summary>
        public static StaticHtml Get(int staticHtmlId, List<PageType> allowedPageTypes)
        {
            var factory = new Factory();
            return factory.FactoryContext.Sections.Where(s => s.StaticHtmlId == staticHtmlId && allowedPageTypes.Contains(s.Page.PageType)).Select(s => s.StaticHtml).FirstOrDefault();
        }

        /// <summary>
        /// Takes the page of the first Section that uses the block, or 0 when no Section refers to
        /// it.
        /// </summary>
        public static int GetPageId(int staticHtmlId)
        {
            var factory = new Factory();
            return factory.FactoryContext.Sections.Where(s => s.StaticHtmlId == staticHtmlId).Select(s => s.PageId).FirstOrDefault();
        }

        public static Page GetPageByStaticId(int staticHtmlId)
        {
            var factory = new Factory();
            return factory.FactoryContext.Sections.Where(s => s.StaticHtmlId == staticHtmlId).Select(s => s.Page).FirstOrDefault();
        }

        /// <summary>
        /// Criteria and ordering apply to Sections before projecting, and Distinct counts a block
        /// used on several pages only once. currentPage is zero-based: pageSize 10 and currentPage
        /// 2 skip 20 rows and return rows 21 to 30. The total comes from the full filtered query
        /// before paging.
        /// </summary>
        public static CustomDataSource GetPages(List<Criteria> searchCriteria, List<OrderByStruct> orderBy, int currentPage, int pageSize)
        {
            var factory = new Factory();

            var result = factory.FactoryContext.Sections.Where(s => s.StaticHtmlId != null).AddClause(searchCriteria).AddOrder(orderBy).Select(s => s.StaticHtml).Distinct();

            int totalRecords = result.Count();
            var data = result.Skip(pageSize * currentPage).Take(pageSize).ToList();
            var customDataSource = new CustomDataSource(data, totalRecords);

            return customDataSource;
        }

        /// <summary>
        /// Returns Page rows, not blocks: pages of the given site whose type is ContentPage or
        /// SEOPage and whose Title contains searchFor, sorted by title. Paging works as in
        /// GetPages.
        /// </summary>
        public static CustomDataSource GetPagesKeywords(string searchFor, List<OrderByStruct> orderBy, int currentPage, int pageSize, int siteId)
        {
            var factory = new Factory();

            var result =
                factory.FactoryContext
                    .Pages
                    .Where(
                        s => s.SiteId == siteId &&
                             (s.ContentPageType == ContentPageType.ContentPage ||
                              s.ContentPageType == ContentPageType.SEOPage) &&
                             s.Title.Contains(searchFor))
                    .OrderBy(s => s.Title)
                    .Distinct()
                        .OrderBy(s => s.Title)
                    ;

            int totalRecords = result.Count();
            List<Page> data = result.Skip(pageSize * currentPage).Take(pageSize).ToList();
            var customDataSource = new CustomDataSource(data, totalRecords);

            return customDataSource;
        }


        /// <summary>
        /// Like GetPages, but only for sections on top-level pages (no ParentPageId) whose PageType
        /// is in allowedPageTypes.
        /// </summary>
        public static CustomDataSource List(List<Criteria> searchCriteria, List<OrderByStruct> orderBy, int currentPage, int pageSize, List<PageType> allowedPageTypes)
        {
            var factory = new Factory();

            var result =
                factory.FactoryContext
                    .Sections
                    .Where(s => s.StaticHtmlId != null && s.Page.ParentPageId == null && allowedPageTypes.Contains(s.Page.PageType))
                    .AddClause(searchCriteria)
                    .AddOrder(orderBy)
                    .Select(s => s.StaticHtml)
                    .Distinct();

            int totalRecords = result.Count();
            List<StaticHtml> data = result.Skip(pageSize * currentPage).Take(pageSize).ToList();
            var customDataSource = new CustomDataSource(data, totalRecords);

            return customDataSource;
        }

        /// <summary>
        /// Not paged. It returns the distinct blocks on the site's top-level pages, sorted by Name:
        /// SEOPage pages when forSeoPages is true, otherwise ContentPage pages.
        /// </summary>
        public static List<StaticHtml> ListSeoPages(int siteId,bool forSeoPages)
        {
            var factory = new Factory();

            var results = factory.FactoryContext.Sections.Where(s => s.StaticHtmlId != null && s.Page.ParentPageId == null && s.Page.SiteId.Equals(siteId));
            if (forSeoPages)
                results = results.Where(q => q.Page.ContentPageType == ContentPageType.SEOPage);
            else
                results = results.Where(q => q.Page.ContentPageType == ContentPageType.ContentPage);

            var data = results.Select(a => a.StaticHtml).Distinct().OrderBy(sh => sh.Name).ToList();
            return data;
        }

        /// <summary>
        /// Returns null when no Section uses the block or its page has no child pages. Otherwise it
        /// returns every distinct block on those child pages within the same site, unpaged, with
        /// the total equal to the list size.
        /// </summary>
        public static CustomDataSource GetSubPages(int statichtmlid)
        {
            var factory = new Factory();
            Section sc = factory.FactoryContext.Sections
                                    .Where(s => s.StaticHtmlId.Equals(statichtmlid))
                                    .FirstOrDefault();
            if (sc == null)
                return null;

            List<Page> pages = Page.GetChildPages(sc.PageId);
            if (pages.Count == 0)
                return null;
            // The child page ids build a criteria string; ids 3, 7 and 12 give
            // "(PageId@In@3,7,12)".
            var ids = pages.Select(ls => ls.Id.ToString()).ToArray();
            var result = factory.FactoryContext.Sections.Where(s => s.StaticHtmlId != null && s.Page.SiteId == sc.Page.SiteId).AddCriteriaTree(string.Format("(PageId@In@{0})", string.Join(",", ids)), true).Select(ss => ss.StaticHtml).Distinct();

            var data = result.ToList();
            int totalRecords = data.Count;
            return new CustomDataSource(data, totalRecords);
        }

        /// <summary>
        /// Copies the current Id, Name and Content into a new history row stamped with local time
        /// and the given user. It then submits, runs the history's Save and drops this block's
        /// cached page data.
        /// </summary>
        public void SaveHistory(int modifiedBy)
        {
            var statHtmlHistory = Factory<DataCMSDataContext>.GetNewEntity<StaticHtmlHistory, Guid>();
            statHtmlHistory.CurrentVersionId = Id;
            statHtmlHistory.ModifiedById = modifiedBy;
            statHtmlHistory.Name = Name;
            statHtmlHistory.StaticHtml = Content;
            statHtmlHistory.InsertDate = DateTime.Now;
            Factory<DataCMSDataContext>.SubmitChanges();
            statHtmlHistory.Save();
            ClearCache();
        }

        /// <summary>
        /// Looping over Sections may load them; every page that uses the block loses its cached
        /// entries.
        /// </summary>
        private void ClearCache()
        {
            var cacheUtil = new CacheUtil();
            // Two cache entries are removed per page that uses this block. For page 42 the keys are
            // the full type names of Section and SectionModel (which holds the content) followed by "_42".
            foreach (var section in this.Sections)
            {
                cacheUtil.RemoveFromCache(string.Format("{0}_{1}", typeof(Section).FullName, section.PageId));
                cacheUtil.RemoveFromCache(string.Format("{0}_{1}", typeof(SectionModel).FullName, section.PageId));
            }
        }

        /// <summary>
        /// Projects every block's Name and Id and materializes the list, returned as a non-generic
        /// IEnumerable.
        /// </summary>
        public static System.Collections.IEnumerable BindStaticHtml()
        {
            var factory = new Factory();
            return factory.FactoryContext
                    .M_StaticHtmls.Select(s => new l<string, int>()
            {
                Name = s.Name,
                Value = s.Id
            }).ToList();
        }

        /// <summary>
        /// Save an item, or creates if it doesn't exists
        /// </summary>
        public static int SaveOrUpdate(
            int staticHtmlId,
            string content,
            string name,
            DateTime time,
            int? authorId,
            int? modifierId)
        {
            // SubmitChanges comes before Save so that, for a new row, Save reads the identity
            // value rather than 0.
            var item = Factory<DataCMSDataContext>.GetEntityOrNew<StaticHtml, Int32>(staticHtmlId);
            item.Content = content;
            item.Name = name;
            // InsertDate is set only on the first save that finds it empty; LastUpdated is
            // overwritten every time with the same time value.
            if (!item.InsertDate.HasValue)
                item.InsertDate = time;
            item.LastUpdated = time;
            item.AuthorId = authorId;
            item.ModifierId = modifierId;
            Factory<DataCMSDataContext>.SubmitChanges();
            item.Save();
            item.ClearCache();
            return item.Id;
        }

        public static void DeleteStaticHtml(int id)
        {
            // Does nothing when the Id is not found. History rows are marked for removal first,
            // the cache is cleared while Sections can still be read, and then the block is
            // removed; one SubmitChanges sends all of it.
            var statHtml = StaticHtml.GetById(id);
            if (statHtml != null)
            {
                //remove referances from statHtmlHistory
                foreach (var statHtmlHistory in statHtml.StaticHtmlHistories)
                    Factory<DataCMSDataContext>.Remove(statHtmlHistory);
                statHtml.StaticHtmlHistories = null;

                statHtml.ClearCache();
                Factory<DataCMSDataContext>.Remove(statHtml);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        internal void Save()
        {
            this.SetObjectId(Id);
            this.AddLogsToCurrentTransaction();
        }

        /// <summary>
        /// Queues an insert only when id is 0, meaning the row was never inserted; an existing
        /// tracked entity is just submitted.
        /// </summary>
        public static void Save(StaticHtml staticHtml)
        {
            var factory = new Factory();
            if (staticHtml.id == 0)
            {
                factory.FactoryContext.M_StaticHtmls.InsertOnSubmit(staticHtml);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }


        /// <summary>
        /// Example: with userId 5 and replacement 9, a row with Author 5 and Modifier 7 becomes
        /// Author 9 and Modifier 7.
        /// </summary>
        public static void ReplaceCreatedBy(int userId, int usedToReplaceCurrentUser)
        {
            var factory = new Factory();
            // A row matches if the user is either its author or its modifier; only the matching
            // field is replaced.
            var staticHtmls = factory.FactoryContext.M_StaticHtmls.Where(sh => sh.Author.Id == userId || sh.Modifier.Id == userId).ToList();
            foreach (var item in staticHtmls)
            {
                // The replacement user is looked up again for each row. If it does not exist, both
                // fields of the row are set to 1, whichever field matched.
                User user = Factory<DataCMSDataContext>.GetEntity<User, int>(usedToReplaceCurrentUser);
                if (user != null)
                {
                    if (item.AuthorId == userId) item.AuthorId = usedToReplaceCurrentUser;
                    if (item.ModifierId == userId) item.ModifierId = usedToReplaceCurrentUser;
                }
                else
                {
                    item.AuthorId = 1;
                    item.ModifierId = 1;
                }
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }

        /// <summary>
        /// One shared instance is reused by every SendPropertyChanging call.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
    }
}
