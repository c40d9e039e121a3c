/*
 * Maps dbo.AdminSection rows, each placing a module type on a page at a placeholder and position,
 * with its settings and events as child sets. Foreign key columns and their association properties
 * are kept in step: the association setters copy the related Id into the key field, and the raw
 * key setters refuse changes once the association is loaded or assigned. Per-page section lists
 * are cached under the type name plus page id, and Save, SaveChanges and DelAdminSectionById clear
 * that key after submitting. SectionSettings builds a section's effective settings by layering
 * section values over site values, then resolving entries that point into site settings or search
 * expressions.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Web;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.AdminSection")]
    public class AdminSection : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<System.Int32>

    {
        private int _Id;

        private int _PageId;

        private int _ModuleTypeId;

        private string _Title;

        private bool? _ShowTitle;

        /// <summary>
        /// _PlaceHolder holds the Guid Id of the related AdminPlaceHolder row, unlike the int keys
        /// used for the page and the module type.
        /// </summary>
        private Guid _PlaceHolder;

        private int _Position;

        private EntitySet<AdminSetting> _AdminSettings;

        private EntitySet<AdminSectionEvent> _AdminSectionEvents;

        private EntityRef<AdminPage> _AdminPage;

        private EntityRef<AdminPlaceHolder> _AdminPlaceHolder;

        private EntityRef<AdminModuleType> _AdminModuleType;

        public AdminSection()
        {
            // Each child set's callbacks point the added setting or event at this section, or
            // clear that link when it is removed.
            this._AdminSettings = new EntitySet<AdminSetting>(new Action<AdminSetting>(this.attach_AdminSettings), new Action<AdminSetting>(this.detach_AdminSettings));
            this._AdminSectionEvents = new EntitySet<AdminSectionEvent>(new Action<AdminSectionEvent>(this.attach_AdminSectionEvents), new Action<AdminSectionEvent>(this.detach_AdminSectionEvents));
            // Default EntityRef values start unloaded, so HasLoadedOrAssignedValue stays false
            // until the association is read or set.
            this._AdminPage = default(EntityRef<AdminPage>);
            this._AdminPlaceHolder = default(EntityRef<AdminPlaceHolder>);
            this._AdminModuleType = default(EntityRef<AdminModuleType>);
        }

        [Column(Name = "SectionId", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if (this._Id != value)
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_PageId", DbType = "Int NOT NULL")]
        public int PageId
        {
            get
            {
                return this._PageId;
            }
            set
            {
                if (this._PageId != value)
                {
                    // Once AdminPage is loaded or assigned, changing the raw key would let the two
                    // disagree, so the setter throws ForeignKeyReferenceAlreadyHasValueException;
                    // move the section through AdminPage instead.
                    if (this._AdminPage.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PageId = value;
                    this.SendPropertyChanged("PageId");
                }
            }
        }

        [Column(Storage = "_ModuleTypeId", DbType = "Int NOT NULL")]
        public int ModuleTypeId
        {
            get
            {
                return this._ModuleTypeId;
            }
            set
            {
                if (this._ModuleTypeId != value)
                {
                    // Same rule as PageId: with AdminModuleType loaded or assigned, change the
                    // type through that property.
                    if (this._AdminModuleType.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ModuleTypeId = value;
                    this.SendPropertyChanged("ModuleTypeId");
                }
            }
        }

        [Column(Storage = "_Title", DbType = "NVarChar(50)")]
        public string Title
        {
            get
            {
                return this._Title;
            }
            set
            {
                if (this._Title != value)
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        [Column(Storage = "_ShowTitle", DbType = "Bit")]
        public bool? ShowTitle
        {
            get
            {
                return this._ShowTitle;
            }
            set
            {
                if (this._ShowTitle != value)
                {
                    this.SendPropertyChanging();
                    this._ShowTitle = value;
                    this.SendPropertyChanged("ShowTitle");
                }
            }
        }

        [Column(Storage = "_PlaceHolder", DbType = "UniqueIdentifier NOT NULL")]
        public Guid PlaceHolder
        {
            get
            {
                return this._PlaceHolder;
            }
            set
            {
                if (this._PlaceHolder != value)
                {
                    // Same rule for the placeholder Guid and the AdminPlaceHolder reference.
                    if (this._AdminPlaceHolder.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PlaceHolder = value;
                    this.SendPropertyChanged("PlaceHolder");
                }
            }
        }

        /// <summary>
        /// ListByPage sorts a page's sections by this value, ascending.
        /// </summary>
        [Column(Storage = "_Position", DbType = "Int NOT NULL")]
        public int Position
        {
            get
            {
                return this._Position;
            }
            set
            {
                if (this._Position != value)
                {
                    this.SendPropertyChanging();
                    this._Position = value;
                    this.SendPropertyChanged("Position");
                }
            }
        }

        [Association(Name = "AdminSection_AdminSetting", Storage = "_AdminSettings", ThisKey = "Id", OtherKey = "SectionId")]
        public EntitySet<AdminSetting> AdminSettings
        {
            get
            {
                return this._AdminSettings;
            }
            set
            {
                this._AdminSettings.Assign(value);
            }
        }

        [Association(Name = "AdminSection_AdminSectionEvent", Storage = "_AdminSectionEvents", ThisKey = "Id", OtherKey = "SectionId")]
        public EntitySet<AdminSectionEvent> AdminSectionEvents
        {
            get
            {
                return this._AdminSectionEvents;
            }
            set
            {
                this._AdminSectionEvents.Assign(value);
            }
        }

        [Association(Name = "AdminPage_AdminSection", Storage = "_AdminPage", ThisKey = "PageId", OtherKey = "Id", IsForeignKey = true)]
        public AdminPage AdminPage
        {
            get
            {
                return this._AdminPage.Entity;
            }
            set
            {
                AdminPage previousValue = this._AdminPage.Entity;
                // Also runs when the new value equals the old one but the reference was never
                // loaded or assigned, so the first assignment, even of null, marks it as assigned.
                if (previousValue != value || this._AdminPage.HasLoadedOrAssignedValue == false)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // The reference is cleared before the old page's set is updated, the same
                        // order used for AdminModuleType below.
                        this._AdminPage.Entity = null;
                        previousValue.AdminSections.Remove(this);
                    }
                    this._AdminPage.Entity = value;
                    if (value != null)
                    {
                        value.AdminSections.Add(this);
                        // The foreign key follows the reference: assigning a page stores its Id in
                        // _PageId, and null stores 0.
                        this._PageId = value.Id;
                    }
                    else
                    {
                        this._PageId = default(int);
                    }
                    this.SendPropertyChanged("AdminPage");
                }
            }
        }

        [Association(Name = "AdminPlaceHolder_AdminSection", Storage = "_AdminPlaceHolder", ThisKey = "PlaceHolder", OtherKey = "Id", IsForeignKey = true)]
        public AdminPlaceHolder AdminPlaceHolder
        {
            get
            {
                return this._AdminPlaceHolder.Entity;
            }
            set
            {
                AdminPlaceHolder previousValue = this._AdminPlaceHolder.Entity;
                if (previousValue != value || this._AdminPlaceHolder.HasLoadedOrAssignedValue == false)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        this._AdminPlaceHolder.Entity = null;
                        previousValue.AdminSections.Remove(this);
                    }
                    this._AdminPlaceHolder.Entity = value;
                    if (value != null)
                    {
                        value.AdminSections.Add(this);
                        // The Guid key is copied from the placeholder, as the int keys are for the
                        // other two associations.
                        this._PlaceHolder = value.Id;
                    }
                    else
                    {
                        this._PlaceHolder = default(Guid);
                    }
                    this.SendPropertyChanged("AdminPlaceHolder");
                }
            }
        }

        [Association(Name = "AdminModuleType_AdminSection", Storage = "_AdminModuleType", ThisKey = "ModuleTypeId", OtherKey = "Id", IsForeignKey = true)]
        public AdminModuleType AdminModuleType
        {
            get
            {
                return this._AdminModuleType.Entity;
            }
            set
            {
                AdminModuleType previousValue = this._AdminModuleType.Entity;
                if (previousValue != value || this._AdminModuleType.HasLoadedOrAssignedValue == false)
                {
                    this.SendPropertyChanging();
                    if (previousValue != null)
                    {
                        // Entity is nulled first: removing this section from the old type's set
                        // runs detach_AdminSections, which sets this property to null, and that
                        // nested call finds both values null with the reference already assigned,
                        // so it does nothing.
                        this._AdminModuleType.Entity = null;
                        previousValue.AdminSections.Remove(this);
                    }
                    this._AdminModuleType.Entity = value;
                    if (value != null)
                    {
                        // Adding runs attach_AdminSections, which assigns the same type back to
                        // this property; since Entity already holds it, the nested call does
                        // nothing.
                        value.AdminSections.Add(this);
                        this._ModuleTypeId = value.Id;
                    }
                    else
                    {
                        this._ModuleTypeId = default(int);
                    }
                    this.SendPropertyChanged("AdminModuleType");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void attach_AdminSettings(AdminSetting entity)
        {
            this.SendPropertyChanging();
            entity.AdminSection = this;
        }

        private void detach_AdminSettings(AdminSetting entity)
        {
            this.SendPropertyChanging();
            entity.AdminSection = null;
        }

        private void attach_AdminSectionEvents(AdminSectionEvent entity)
        {
            this.SendPropertyChanging();
            entity.AdminSection = this;
        }

        private void detach_AdminSectionEvents(AdminSectionEvent entity)
        {
            this.SendPropertyChanging();
            entity.AdminSection = null;
        }

        public AdminPageModel SectionPage(int siteId)
        {
            // Looks the page up by the stored PageId and the given site, not through the AdminPage
            // association.
            return AdminPage.Get(this.PageId, siteId);
        }
        public AdminModuleType SectionModuleType
        {
            get
            {
                // Goes through AdminModuleType.Get, so the result comes from that type's id-keyed
                // cache rather than the association.
                return AdminModuleType.Get(this._ModuleTypeId);
            }
        }

        public AdminPlaceHolder SectionPlaceHolder
        {
            get
            {
                // Looks the placeholder up by the stored Guid key, not through the
                // AdminPlaceHolder association.
                return AdminPlaceHolder.Get(this._PlaceHolder);
            }
        }

        /// <summary>
        /// Shared empty-name argument, reused for every PropertyChanging event this class raises.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        public static List<AdminSection> ListByPage(int pageId)
        {
            List<AdminSection> retVal;
            // Key example: page 12 gives "ralmeVio.CMS.Data.Entities.AdminSection_12". Results come
            // back ordered by Position, ascending.
            retVal = new CacheUtil().GetFromCache(typeof(AdminSection).FullName + "_" + pageId, () =>
            {
                // This key is cleared by Save, SaveChanges and DelAdminSectionById after they
                // submit.
                retVal = new Factory().FactoryContext.AdminSections
                    .Where(s => s.PageId == pageId)
                    .OrderBy(s => s.Position)
                    .ToList();
                return retVal;
            });
            return retVal;
        }


        public static List<AdminSection> ListByPageNoCache(int adminPageId)
        {
            // Uncached and unordered; DeleteByPageId uses it, so deletion works from the rows as
            // they stand in the database.
            return new Factory().FactoryContext.AdminSections.Where(x => x.PageId == adminPageId).ToList();
        }

        private List<ListTemplate> SectionTemplatesList
        {
            get
            {
                // Runs SectionTemplate.List again on every read; ListTemplates reads it twice when
                // the section has templates of its own.
                return SectionTemplate.List(this.Id);
            }
        }

        public List<ListTemplate> ListTemplates(ListTemplateType listTemplateType, int siteId, SiteVersion siteVersion)
        {
            // A section with no templates of its own falls back to the application's list
            // templates for the given type, site and version.
            if (SectionTemplatesList.Count == 0)
                return ApplicationListTemplate.List(listTemplateType, siteId, siteVersion);
            else
                return SectionTemplatesList;
        }

        public static System.Collections.IList ListByModuleTypeName(string moduleTypeName)
        {
            // The module type name must match exactly. Each item is an anonymous object, hence the
            // non-generic IList: page "Home" and section "News" give Text "Home -> News", with
            // Value set to the section Id.
            return new Factory().FactoryContext.AdminSections.Where(s => s.AdminModuleType.Name == moduleTypeName)                                                                              
                                                                              .Select(s => new { Text = s.AdminPage.Title + " -> " + s.Title, Value = s.Id })
                                                                              .ToList();
        }

        public void Save()
        {
            var f = new Factory();

            // Id 0 means no identity has been assigned yet, so the section is queued for insert; a
            // nonzero Id queues nothing here.
            if (this.Id == 0)
            {
                f.FactoryContext.AdminSections.InsertOnSubmit(this);
                
            }
            Factory<DataCMSDataContext>.SubmitChanges();

            var cu = new CacheUtil();
            // Only the list for the current PageId is cleared; SaveChanges also clears the
            // previous page's list.
            cu.RemoveFromCache(typeof(AdminSection).FullName + "_" + this.PageId);

        }

        public static void SaveChanges(int adminSectionId, int position, string title, bool? showTitle, int moduleTypeId, int pageId, Guid placeHolderId)
        {
            var s = Factory<DataCMSDataContext>.GetEntityOrNew<AdminSection, int>(adminSectionId);
            // Captured before PageId is overwritten, so the old page's cached list can be cleared
            // after the submit.
            int previousPageId = s.PageId;
            s.Position = position;
            s.Title = title;
            s.ShowTitle = showTitle;
            // ModuleTypeId, PageId and PlaceHolder throw
            // ForeignKeyReferenceAlreadyHasValueException if s already has the matching
            // association loaded or assigned, so s must arrive with those references untouched.
            s.ModuleTypeId = moduleTypeId;
            s.PageId = pageId;
            s.PlaceHolder = placeHolderId;
            Factory<DataCMSDataContext>.SubmitChanges();

            var cu = new CacheUtil();
            // Both pages' lists are cleared, so a section moved to pageId leaves the old page's list.
            cu.RemoveFromCache(typeof(AdminSection).FullName + "_" + pageId);
            cu.RemoveFromCache(typeof(AdminSection).FullName + "_" + previousPageId);

        }

        public static void DelAdminSectionById(int adminSectionId)
        {
            var section = GetNoCache(adminSectionId);

            if (section != null)
            {
                // The section's settings and events, which point at it through SectionId, are
                // deleted before the section row is removed and submitted.
                AdminSetting.DeleteByAdminSectionId(adminSectionId);
                AdminSectionEvent.DeleteBySectionId(adminSectionId);
                Factory<DataCMSDataContext>.Remove(section);
                Factory<DataCMSDataContext>.SubmitChanges();

                var cu = new CacheUtil();
                // section stays readable after removal, so its PageId still names the cache key to
                // clear.
                cu.RemoveFromCache(typeof(AdminSection).FullName + "_" + section.PageId);
            }

        }

        public static void DeleteByPageId(int adminPageId)
        {
            // Each section goes through DelAdminSectionById, so its settings, events and page
            // cache key are handled as for a single delete.
            foreach (AdminSection adminSection in ListByPageNoCache(adminPageId))
            {
                DelAdminSectionById(adminSection.Id);
            }
        }

        public static AdminSection GetNoCache(int adminSectionId)
        {
            return Factory<DataCMSDataContext>.GetEntity<AdminSection, Int32>(adminSectionId);
        }

        public List<AdminSetting> SectionSettings(int siteId)
        {
            List<AdminSetting> secSettings = new List<AdminSetting>();
            // Base layer: the site settings of the page's own SiteId when it has one, otherwise
            // those of the siteId passed in; SectionPage is called again to read that SiteId.
            if (this.SectionPage(siteId).SiteId.HasValue)
                secSettings = AdminSetting.SiteSettings(this.SectionPage(siteId).SiteId.Value);
            else
                secSettings = AdminSetting.SiteSettings(siteId);



            // The steps below add to and change entries of settings, the list Copy returns, rather
            // than working on secSettings.
            var settings = secSettings.Copy();

            // Section settings override by key: with a site entry PageSize 10 and a section entry
            // PageSize 20, the result holds one PageSize 20, and keys absent from the site list
            // are appended. SingleOrDefault throws if settings already holds two entries with one
            // key.
            foreach (var sectionSetting in AdminSetting.SectionSettings(this.Id).ToList())
            {
                if (settings.Where(s => s.Key.Equals(sectionSetting.Key)).SingleOrDefault() == null)
                    settings.Add(sectionSetting);
                else
                    settings.Where(s => s.Key.Equals(sectionSetting.Key)).Single().Value = sectionSetting.Value;
            }

            foreach (var item in settings)
            {
                // For these entries, Value is passed as a key to the site settings of siteId, not
                // of the page's site, and is replaced by what that lookup returns.
                if (item.LoadFromSettings)
                {
                    var value = Setting.SiteSettings(siteId).Key(item.Value);
                    var searchExpressionKeys = System.Configuration.ConfigurationManager.AppSettings["SettingsKeysWithSearchExpressions"];
                    // The configured text is a comma list of keys; only a whole listed key matches.
                    if (!string.IsNullOrEmpty(searchExpressionKeys) && searchExpressionKeys.Split(',').Any(k => k.Trim() == item.Value))
                    {
                        int expid;
                        // For listed keys the looked-up value is read as a SearchExpression id; a
                        // non-numeric value, or an id with no expression, keeps the looked-up
                        // value.
                        if (int.TryParse(value, out expid))
                        {
                            SearchExpression exp = SearchExpression.GetSearchExpressionById(expid);
                            if (exp != null)
                                value = exp.Expression;

                        }
                    }

                    // Entries are changed in place, so the returned list holds the resolved
                    // values.
                    item.Value = value;
                }
            }


            return settings;
        }
    }
}
