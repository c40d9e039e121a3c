/*
 * Maps rows of dbo.PlaceHolders for LINQ to SQL: each placeholder links one template, by its int
 * key, to a set of sections and carries a content placeholder name. Every column setter runs in
 * the same order: its Changing hook records old and new values through the inherited action log,
 * PropertyChanging fires, the field is assigned, PropertyChanged fires, and the Changed hook
 * commits that log entry. Static helpers read placeholders, some through a cache keyed by type
 * name plus placeholder id or template id, and save or delete them. They evict both cache keys
 * around every write.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Collections.Generic;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.PlaceHolders")]
    public class PlaceHolder : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<Guid>
    {
        #region Definitions

        private Guid id;
        private int templateId;
        private string contentPlaceHolderId;
        private EntitySet<Section> sections;
        private EntityRef<Template> template;
        /// <summary>
        /// One shared instance with an empty property name is reused for every PropertyChanging
        /// event, so no arguments object is allocated per change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        #endregion

        #region Event Handlers

        private void OnCreated()
        {
            // This goes through the Id setter, so a new instance already holds an action log entry
            // for Id changing from Guid.Empty to the new Guid.
            Id = Guid.NewGuid();
        }

        #endregion

        #region Event Methods

        private void OnIdChanging(Guid value)
        {
            AddActionLog("Id", this.Id, value, ActionType.Updated);
        }

        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        private void OnTemplateIdChanging(int value)
        {
            AddActionLog("TemplateId", this.TemplateId, value, ActionType.Updated);
        }

        private void OnTemplateIdChanged()
        {
            CommitActionLog("TemplateId");
        }

        private void OnContentPlaceHolderIdChanging(string value)
        {
            AddActionLog("ContentPlaceHolderId", this.ContentPlaceHolderId, value, ActionType.Updated);
        }

        private void OnContentPlaceHolderIdChanged()
        {
            CommitActionLog("ContentPlaceHolderId");
        }

        #endregion

        #region Constructor, Destructor

        public PlaceHolder()
        {
            // The attach and detach callbacks keep each Section's back-reference in step when the
            // set is added to or removed from.
            this.sections = new EntitySet<Section>(new Action<Section>(this.attachsections), new Action<Section>(this.detachsections));
            this.template = default(EntityRef<Template>);
            OnCreated();
        }

        #endregion

        #region Column Attributes

        /// <summary>
        /// The Id property is stored in the PlaceHolderId column and is the primary key.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "PlaceHolderId", Storage = "id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public System.Guid Id
        {
            get
            {
                return this.id;
            }
            set
            {
                // Assigning an equal Guid does nothing: no log entry and no events.
                if (id != value)
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "templateId", DbType = "Int NOT NULL")]
        public int TemplateId
        {
            get
            {
                return this.templateId;
            }
            set
            {
                if ((this.templateId != value))
                {
                    // Once the Template reference is loaded or assigned, the key can no longer be
                    // changed directly and this throws. Changing it then has to go through the
                    // Template property.
                    if (this.template.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnTemplateIdChanging(value);
                    this.SendPropertyChanging();
                    this.templateId = value;
                    this.SendPropertyChanged("TemplateId");
                    this.OnTemplateIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "contentPlaceHolderId", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string ContentPlaceHolderId
        {
            get
            {
                return this.contentPlaceHolderId;
            }
            set
            {
                if (contentPlaceHolderId != value)
                {
                    this.OnContentPlaceHolderIdChanging(value);
                    this.SendPropertyChanging();
                    this.contentPlaceHolderId = value;
                    this.SendPropertyChanged("ContentPlaceHolderId");
                    this.OnContentPlaceHolderIdChanged();
                }
            }
        }

        #endregion

        #region Assocation

        /// <summary>
        /// Sections holds the Section rows whose PlaceHolderId equals this placeholder's Id.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "PlaceHolder_Section", Storage = "sections", ThisKey = "Id", OtherKey = "PlaceHolderId")]
        public EntitySet<Section> Sections
        {
            get
            {
                return this.sections;
            }
            set
            {
                // Assign replaces the set's contents, and the attach and detach callbacks run for
                // each entity that is added or removed.
                this.sections.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Template_PlaceHolder", Storage = "template", ThisKey = "TemplateId", OtherKey = "Id", IsForeignKey = true)]
        public Template Template
        {
            get
            {
                return this.template.Entity;
            }
            set
            {
                Template previousValue = this.template.Entity;
                // It also runs when the reference was never loaded, even if the value equals the
                // current entity, so the first assignment always links both sides.
                if (((previousValue != value)
                            || (this.template.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the removal from the old template's
                        // collection, so that removal finds this side already detached.
                        this.template.Entity = null;
                        previousValue.PlaceHolders.Remove(this);
                    }
                    this.template.Entity = value;
                    if ((value != null))
                    {
                        value.PlaceHolders.Add(this);
                        // The field is written directly rather than through TemplateId. This skips
                        // the foreign key exception and the action log entry for TemplateId.
                        this.templateId = value.Id;
                    }
                    else
                    {
                        // Setting Template to null leaves TemplateId as 0.
                        this.templateId = default(int);
                    }
                    this.SendPropertyChanged("Template");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanging and INotifyPropertyChanged implementation

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if (PropertyChanging != null)
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region EntitySet event handler

        /// <summary>
        /// Called by the Sections set when a section is added. It points the section back at this
        /// placeholder.
        /// </summary>
        private void attachsections(Section entity)
        {
            this.SendPropertyChanging();
            entity.PlaceHolder = this;
        }

        private void detachsections(Section entity)
        {
            this.SendPropertyChanging();
            entity.PlaceHolder = null;
        }
        #endregion
        #region Data Fetch
        /// <summary>
        /// It builds the cache key from the type's full name and the Guid. The lambda loads the
        /// entity by primary key when the cache has to supply the value. The result of GetFromCache
        /// is what gets returned.
        /// </summary>
        public static PlaceHolder GetPlaceHolderById(Guid placeHolderId)
        {
            PlaceHolder retVal = null;
            CacheUtil cache = new CacheUtil();
            // Must match the key built in RemoveFromCache. For example, it becomes
            // "ralmeVio.CMS.Data.Entities.PlaceHolder_PlaceHolderId" followed by the Guid.
            string cacheName = string.Format("{0}_PlaceHolderId{1}", typeof(PlaceHolder).FullName, placeHolderId);
            retVal = cache.GetFromCache<PlaceHolder>(cacheName, () =>
              {
                  retVal = Factory<DataCMSDataContext>.GetEntity<PlaceHolder, Guid>(placeHolderId);
                  return retVal;
              });
            return retVal;
        }

        /// <summary>
        /// Reads straight from the data context and does not touch the cache.
        /// </summary>
        public static PlaceHolder GetPlaceHolderByIdNoCache(Guid placeHolderId)
        {
            return Factory<DataCMSDataContext>.GetEntity<PlaceHolder, Guid>(placeHolderId);
        }


        public static PlaceHolder GetFirstPlaceHolderForTemplate(int templateId)
        {
            Factory factory = new Factory();
            // A placeholder named "Right" is preferred. Failing that, any placeholder of the
            // template is taken. If the template has none, the result is null.
            var perTemplate = factory.FactoryContext.PlaceHolders.FirstOrDefault(p => p.TemplateId == templateId && p.ContentPlaceHolderId == "Right");
            if (perTemplate == null)
                perTemplate = factory.FactoryContext.PlaceHolders.FirstOrDefault(p => p.TemplateId == templateId);
            return perTemplate;
        }

        /// <summary>
        /// Each placeholder is projected to an anonymous object with Title and a string Id for
        /// binding. The query is materialized with ToList before it is returned.
        /// </summary>
        public static IEnumerable BindPlaceHolder()
        {
            Factory factory = new Factory();
            var result = factory.FactoryContext.PlaceHolders.Select(s => new { Title = s.ContentPlaceHolderId, Id = s.Id.ToString() });

            return result.ToList();
        }

        /// <summary>
        /// The whole list for a template is cached under one key. Any write that touches a
        /// placeholder of this template has to evict that key, which RemoveFromCache does.
        /// </summary>
        public static List<PlaceHolder> GetPlaceHolders(int templateId)
        {
            List<PlaceHolder> retVal = null;
            CacheUtil cache = new CacheUtil();
            // Same format as in RemoveFromCache. For template 7 the key is
            // "ralmeVio.CMS.Data.Entities.PlaceHolder_TemplateId7".
            string cacheName = string.Format("{0}_TemplateId{1}", typeof(PlaceHolder).FullName, templateId);
            retVal = cache.GetFromCache<List<PlaceHolder>>(cacheName, () =>
            {
                Factory factory = new Factory();
                retVal = factory.FactoryContext.PlaceHolders.Where(p => p.TemplateId == templateId).ToList();
                return retVal;
            });
            return retVal;
        }

        public static List<PlaceHolder> GetPlaceHoldersNoCache(int templateId)
        {
            Factory factory = new Factory();
            var result = factory.FactoryContext.PlaceHolders.Where(p => p.TemplateId == templateId);
            return result.ToList();
        }

        #endregion

        #region Save changes

        /// <summary>
        /// Upserts a placeholder and then evicts cache entries. For example, moving a placeholder
        /// from template 3 to template 7 evicts TemplateId3 before the change and TemplateId7 after
        /// it. For an unknown id, the new entity's TemplateId is still 0 at the first eviction, so
        /// TemplateId0 is evicted.
        /// </summary>
        public static void SaveChanges(Guid placeHolderId, string contentPlaceHolderId, int templateId)
        {
            var entity = Factory<DataCMSDataContext>.GetEntityOrNew<PlaceHolder, Guid>(placeHolderId);
            // The list of the template the placeholder leaves is evicted too.
            RemoveFromCache(placeHolderId, entity.TemplateId);
            entity.ContentPlaceHolderId = contentPlaceHolderId;
            entity.TemplateId = templateId;
            Factory<DataCMSDataContext>.SubmitChanges();
            // This runs after the submit, so the ids passed to the action log belong to a stored
            // row.
            entity.Save();
            // A second eviction removes anything that was cached again between the first eviction
            // and the submit.
            RemoveFromCache(placeHolderId, templateId);
        }

        /// <summary>
        /// Evicts both the single placeholder entry and the template's list entry. The key formats
        /// must match those in GetPlaceHolderById and GetPlaceHolders.
        /// </summary>
        private static void RemoveFromCache(Guid placeHolderId, int templateId)
        {
            CacheUtil cache = new CacheUtil();
            string cacheName = string.Format("{0}_PlaceHolderId{1}", typeof(PlaceHolder).FullName, placeHolderId);
            cache.RemoveFromCache(cacheName);

            cacheName = string.Format("{0}_TemplateId{1}", typeof(PlaceHolder).FullName, templateId);
            cache.RemoveFromCache(cacheName);
        }

        #endregion

        #region Delete

        public static void DelPlaceHolderById(Guid placeHolderId)
        {
            var entity = Factory<DataCMSDataContext>.GetEntity<PlaceHolder, Guid>(placeHolderId);
            // An id with no row is ignored.
            if (entity != null)
            {
                // The cache is evicted with the placeholder's current template id, before the
                // removal is submitted.
                RemoveFromCache(placeHolderId, entity.TemplateId);
                Factory<DataCMSDataContext>.Remove(entity);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        #endregion

        /// <summary>
        /// The object id is set before the queued log entries are added to the current transaction.
        /// </summary>
        internal void Save()
        {
            SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
        }


        public static void Save(PlaceHolder placeHolder)
        {
            Factory factory = new Factory();
            // Only an entity whose Id is not stored yet is queued for insert (the constructor
            // always sets a new Guid). Any other entity is submitted as if the context tracks it.
            if (!factory.FactoryContext.PlaceHolders.Any(p => p.Id == placeHolder.Id))
            {
                // The caller's Id is replaced with a fresh Guid before the insert, even though it
                // was not stored yet.
                placeHolder.Id = Guid.NewGuid();
                factory.FactoryContext.PlaceHolders.InsertOnSubmit(placeHolder);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
