/*
 * Maps rows of dbo.AdminPlaceHolders, each a named content placeholder that belongs to an admin
 * template and owns a set of admin sections. The AdminTemplate setter and the AdminSections attach
 * and detach callbacks keep both sides of each relation in step as entities are moved. Static
 * helpers handle reading, listing, saving and deleting: Get reads through CacheUtil under a key
 * built from the placeholder id, while SaveChanges and DelAdminPlaceHolderById remove that same
 * key after they submit. GetNoCache and the List methods go straight to the data context.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name="dbo.AdminPlaceHolders")]
    public class AdminPlaceHolder : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<Guid>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private Guid _Id;
        private int _TemplateId;
        private string _ContentPlaceHolderId;
        private EntitySet<AdminSection> _AdminSections;
        private EntityRef<AdminTemplate> adminTemplate;

        /// <summary>
        /// Gives every new instance a fresh Guid so a placeholder has its key before it is
        /// inserted, since the key is not generated by the database.
        /// </summary>
        private void OnCreated()
        {
            Id = Guid.NewGuid();
        }

        public AdminPlaceHolder()
        {
            // The EntitySet calls attach_AdminSections or detach_AdminSections whenever a section
            // is added to or removed from this collection.
            _AdminSections = new EntitySet<AdminSection>(new Action<AdminSection>(this.attach_AdminSections), new Action<AdminSection>(this.detach_AdminSections));
            adminTemplate = default(EntityRef<AdminTemplate>);
            OnCreated();
        }

        /// <summary>
        /// The property is Id, but the mapped column is named PlaceHolderId.
        /// </summary>
        [Column(Name="PlaceHolderId", Storage="_Id", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
        public Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage="_TemplateId", DbType="Int NOT NULL")]
        public int TemplateId
        {
            get
            {
                return this._TemplateId;
            }
            set
            {
                if ((this._TemplateId != value))
                {
                    // Once the template reference is loaded or assigned, TemplateId can only
                    // change through the AdminTemplate setter; setting it directly throws.
                    if (this.adminTemplate.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TemplateId = value;
                    this.SendPropertyChanged("TemplateId");
                }
            }
        }

        [Column(Storage="_ContentPlaceHolderId", DbType="NVarChar(128) NOT NULL", CanBeNull=false)]
        public string ContentPlaceHolderId
        {
            get
            {
                return this._ContentPlaceHolderId;
            }
            set
            {
                if ((this._ContentPlaceHolderId != value))
                {
                    this.SendPropertyChanging();
                    this._ContentPlaceHolderId = value;
                    this.SendPropertyChanged("ContentPlaceHolderId");
                }
            }
        }

        [Association(Name="AdminPlaceHolder_AdminSection", Storage="_AdminSections", ThisKey="Id", OtherKey="PlaceHolder")]
        public EntitySet<AdminSection> AdminSections
        {
            get
            {
                return this._AdminSections;
            }
            set
            {
                // Assign swaps the collection's contents in place rather than replacing the
                // EntitySet, so the attach and detach callbacks run for each item.
                this._AdminSections.Assign(value);
            }
        }

        [Association(Name="AdminTemplate_AdminPlaceHolder", Storage="adminTemplate", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
        public AdminTemplate AdminTemplate
        {
            get
            {
                return this.adminTemplate.Entity;
            }
            set
            {
                AdminTemplate previousValue = this.adminTemplate.Entity;
                // Also runs when the reference has never been loaded or assigned, so the first
                // assignment always records the reference, even one of null.
                if (((previousValue != value) 
                            || (this.adminTemplate.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before removal from the old template's set, so
                        // the detach callback on that set finds nothing to undo.
                        this.adminTemplate.Entity = null;
                        previousValue.AdminPlaceHolders.Remove(this);
                    }
                    this.adminTemplate.Entity = value;
                    if ((value != null))
                    {
                        value.AdminPlaceHolders.Add(this);
                        // Writes the backing field directly because the TemplateId setter would
                        // throw now that the reference is assigned. For example, moving to
                        // template 7 sets TemplateId to 7, and assigning null sets it to 0.
                        this._TemplateId = value.Id;
                    }
                    else
                    {
                        this._TemplateId = default(int);
                    }
                    this.SendPropertyChanged("AdminTemplate");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called by the EntitySet when a section is added; it points the section back at this
        /// placeholder.
        /// </summary>
        private void attach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            entity.AdminPlaceHolder = this;
        }

        private void detach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            entity.AdminPlaceHolder = null;
        }

        /// <summary>
        /// Cached read by Guid; SaveChanges and DelAdminPlaceHolderById build the same key string,
        /// with no separator between the suffix and the id, to evict it.
        /// </summary>
        public static AdminPlaceHolder Get(Guid adminPlaceHolderId)
        {
            AdminPlaceHolder retVal;
            CacheUtil cacheUtil = new CacheUtil();

            var key = string.Format("{0}_PlaceHolderId{1}", typeof(AdminPlaceHolder).FullName, adminPlaceHolderId);
            retVal = cacheUtil.GetFromCache(key,
                () =>
                {
                    retVal = Factory<DataCMSDataContext>.GetEntity<AdminPlaceHolder, Guid>(adminPlaceHolderId);

                    return retVal;
                });
            return retVal;
        }

        /// <summary>
        /// Same query as ListByAdminTemplateId, returned as a non-generic IEnumerable.
        /// </summary>
        public static IEnumerable ListByAdminTemplate(int adminTemplateId)
        {
            var f = new Data.Factory();
            var query = f.FactoryContext.AdminPlaceHolders.Where(a => a.TemplateId == adminTemplateId).ToList();
            return (query);
        }

        public static List<AdminPlaceHolder> ListByAdminTemplateId(int id)
        {
            var f = new Data.Factory();
            var query = f.FactoryContext.AdminPlaceHolders.Where(a => a.TemplateId == id).ToList();
            return query;
        }

        public static List<AdminPlaceHolder> List()
        {
            var f = new Data.Factory();
            // Sorted by the placeholder name, not by template.
            var query = f.FactoryContext.AdminPlaceHolders.OrderBy(p => p.ContentPlaceHolderId).ToList();
            return query;

        }

        public static AdminPlaceHolder SaveChanges(Guid adminPlaceHolderId, string name, int templateId)
        {
            var retVal = Factory<DataCMSDataContext>.GetEntityOrNew<AdminPlaceHolder, Guid>(adminPlaceHolderId);
            // If the entity's AdminTemplate reference is already loaded or assigned and templateId
            // differs, this setter throws before anything is submitted.
            retVal.TemplateId = templateId;
            retVal.ContentPlaceHolderId = name;

            Factory<DataCMSDataContext>.SubmitChanges();

            var cacheUtil = new CacheUtil();
            // Evicts only the single-placeholder key, so the next Get reloads the saved row.
            cacheUtil.RemoveFromCache(string.Format("{0}_PlaceHolderId{1}", typeof(AdminPlaceHolder).FullName, adminPlaceHolderId));

            return retVal;
        }
        public static AdminPlaceHolder GetNoCache(Guid adminPlaceHolderId)
        {
            var apholder = Factory<DataCMSDataContext>.GetEntity<AdminPlaceHolder, Guid>(adminPlaceHolderId);
            return apholder;
        }

        public static void DelAdminPlaceHolderById(Guid adminPlaceHolderId)
        {     
            // Loads through the factory rather than the cache, so the object removed is one
            // obtained from the data layer.
            var apholder = AdminPlaceHolder.GetNoCache(adminPlaceHolderId);
            if (apholder != null)
            {
                Factory<DataCMSDataContext>.Remove(apholder);
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            // The cache entry is evicted even when no row was found.
            var cacheUtil = new CacheUtil();
            cacheUtil.RemoveFromCache(string.Format("{0}_PlaceHolderId{1}", typeof(AdminPlaceHolder).FullName, adminPlaceHolderId));
        }
    }
}
