/*
 * Maps rows of dbo.AdminTemplate, a named template with a base path that owns a set of admin
 * placeholders and a set of admin pages. The two EntitySets use attach and detach callbacks that
 * set the child's AdminTemplate, so adding or removing a child updates the child's side as well.
 * Static helpers read a template through CacheUtil by id or straight from the factory, list all
 * templates, and delete by id. Save inserts a template when needed, submits, and then evicts the
 * cache key that Get uses.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Log;
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name="dbo.AdminTemplate")]
    public class AdminTemplate : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;
        private string _Name;
        private string _BasePath;
        private EntitySet<AdminPlaceHolder> adminPlaceHolders;
        private EntitySet<AdminPage> _AdminPages;

        public AdminTemplate()
        {
            adminPlaceHolders = new EntitySet<AdminPlaceHolder>(new Action<AdminPlaceHolder>(this.attachadminPlaceHolders), new Action<AdminPlaceHolder>(this.detachadminPlaceHolders));
            _AdminPages = new EntitySet<AdminPage>(new Action<AdminPage>(this.attach_AdminPages), new Action<AdminPage>(this.detach_AdminPages));
        }

        /// <summary>
        /// The database assigns the identity value, and AutoSync.OnInsert copies it back into Id
        /// after insert; until then a new template's Id is 0.
        /// </summary>
        [Column(Name="TemplateId", Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int Id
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

        [Column(Storage="_Name", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage="_BasePath", DbType="NVarChar(256) NOT NULL", CanBeNull=false)]
        public string BasePath
        {
            get
            {
                return this._BasePath;
            }
            set
            {
                if ((this._BasePath != value))
                {
                    this.SendPropertyChanging();
                    this._BasePath = value;
                    this.SendPropertyChanged("BasePath");
                }
            }
        }

        #region Child Entity Properties

        [Association(Name="AdminTemplate_AdminPlaceHolder", Storage="adminPlaceHolders", ThisKey="Id", OtherKey="TemplateId")]
        public EntitySet<AdminPlaceHolder> AdminPlaceHolders
        {
            get
            {
                return this.adminPlaceHolders;
            }
            set
            {
                // Assign replaces the contents of the existing set, firing the attach and detach
                // callbacks for each placeholder.
                this.adminPlaceHolders.Assign(value);
            }
        }

        [Association(Name="AdminTemplate_AdminPage", Storage="_AdminPages", ThisKey="Id", OtherKey="TemplateId")]
        public EntitySet<AdminPage> AdminPages
        {
            get
            {
                return this._AdminPages;
            }
            set
            {
                this._AdminPages.Assign(value);
            }
        }
        #endregion Child Entity Properties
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

        private void attachadminPlaceHolders(AdminPlaceHolder entity)
        {
            this.SendPropertyChanging();
            // Setting the placeholder's AdminTemplate also updates its TemplateId to this
            // template's Id.
            entity.AdminTemplate = this;
        }

        private void detachadminPlaceHolders(AdminPlaceHolder entity)
        {
            this.SendPropertyChanging();
            entity.AdminTemplate = null;
        }

        private void attach_AdminPages(AdminPage entity)
        {
            this.SendPropertyChanging();
            entity.AdminTemplate = this;
        }

        private void detach_AdminPages(AdminPage entity)
        {
            this.SendPropertyChanging();
            entity.AdminTemplate = null;
        }

        /// <summary>
        /// The cache key is the type's full name, an underscore and the id, for example "..._7" for
        /// template 7; Save and Delete rebuild the same string to evict the entry.
        /// </summary>
        public static AdminTemplate Get(int adminTemplateId)
        {
            AdminTemplate retVal;
            CacheUtil c = new CacheUtil();
            var key = string.Format("{0}_{1}", typeof(AdminTemplate).FullName, adminTemplateId);

            retVal = c.GetFromCache(key,
                () =>
                {
                    retVal = Factory<DataCMSDataContext>.GetEntity<AdminTemplate, int>(adminTemplateId);
                    return retVal;
                });

            return retVal;
        }

        public static AdminTemplate GetNoCache(int adminTemplateId)
        {
            var apt = Factory<DataCMSDataContext>.GetEntity<AdminTemplate, int>(adminTemplateId);
            return apt;
        }
        /// <summary>
        /// Returns every template, in no specified order, as a non-generic IEnumerable.
        /// </summary>
        public static System.Collections.IEnumerable List()
        {
            var f = new Data.Factory();
            var query = f.FactoryContext.AdminTemplates.ToList();
            return (query);
        }

        public void Save()
        {
            // An Id of 0 means the row has not been inserted yet, so it is queued for insert.
            // Existing templates are only submitted, which relies on them being tracked by the
            // same factory context.
            if (this.Id == 0) Factory<DataCMSDataContext>.Insert<AdminTemplate>(this);

            Factory<DataCMSDataContext>.SubmitChanges();
            var cacheUtil = new CacheUtil();
            // The key is built after SubmitChanges, so for a new template it uses the generated
            // Id. For example, Id 0 becomes, say, 12 after the insert, and the "_12" key is
            // evicted.
            var key = string.Format("{0}_{1}", typeof(AdminTemplate).FullName, this.Id);
            cacheUtil.RemoveFromCache(key);
        }

        public static void Delete(int adminTemplateId)
        {
            var apt = Factory<DataCMSDataContext>.GetEntity<AdminTemplate, int>(adminTemplateId);
            if (apt != null)
            {
                Factory<DataCMSDataContext>.Remove(apt);
                Factory<DataCMSDataContext>.SubmitChanges();
            }

            // The key is evicted even when no template was found, so a stale cached copy cannot
            // outlive a deletion made elsewhere.
            var cacheUtil = new CacheUtil();
            var key = string.Format("{0}_{1}", typeof(AdminTemplate).FullName, adminTemplateId);
            cacheUtil.RemoveFromCache(key);                    
        }
    }
}
