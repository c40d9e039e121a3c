/*
 * Maps the dbo.AdminModuleType table for LINQ to SQL and offers static helpers to read, page, save
 * and delete its rows. Property setters raise PropertyChanging before and PropertyChanged after a
 * real change, so a DataContext can track edits, and the AdminSections set keeps each child
 * section's back reference in step through its attach and detach callbacks. Get reads through a
 * cache keyed on the type's full name and the id, while the NoCache and ById lookups, List and
 * GetAllModuleTypes query the data context directly. SaveChanges and DelModuleTypeById submit
 * through the shared data context and then drop that id's cache key.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.AdminModuleType")]
    public class AdminModuleType : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<System.Int32>
    {
        /// <summary>
        /// One shared instance with an empty property name, reused for every PropertyChanging
        /// event, so raising that event allocates nothing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _Name;

        private string _Path;

        private int _RoleId;

        private EntitySet<AdminSection> _AdminSections;

        public AdminModuleType()
        {
            // The callbacks run when a section is added to or removed from this set, and set or
            // clear that section's AdminModuleType so both sides agree.
            this._AdminSections = new EntitySet<AdminSection>(new Action<AdminSection>(this.attach_AdminSections), new Action<AdminSection>(this.detach_AdminSections));
        }

        /// <summary>
        /// Identity column: the database assigns the value on insert, and AutoSync copies it back
        /// into _Id after the submit.
        /// </summary>
        [Column(Name = "ModuleTypeId", Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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
                    // PropertyChanging is raised before the write so a change-tracking DataContext
                    // can keep the original value; a setter that receives an equal value raises
                    // neither event.
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_Name", DbType = "NVarChar(50)")]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if (this._Name != value)
                {
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_Path", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string Path
        {
            get
            {
                return this._Path;
            }
            set
            {
                if (this._Path != value)
                {
                    this.SendPropertyChanging();
                    this._Path = value;
                    this.SendPropertyChanged("Path");
                }
            }
        }

        [Column(Storage = "_RoleId", DbType = "Int NOT NULL")]
        public int RoleId
        {
            get
            {
                return this._RoleId;
            }
            set
            {
                if (this._RoleId != value)
                {
                    this.SendPropertyChanging();
                    this._RoleId = value;
                    this.SendPropertyChanged("RoleId");
                }
            }
        }

        [Association(Name = "AdminModuleType_AdminSection", Storage = "_AdminSections", ThisKey = "Id", OtherKey = "ModuleTypeId")]
        public EntitySet<AdminSection> AdminSections
        {
            get
            {
                return this._AdminSections;
            }
            set
            {
                // Assign replaces the set's contents, which runs detach for removed sections and
                // attach for added ones.
                this._AdminSections.Assign(value);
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

        private void attach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            // The AdminSection.AdminModuleType setter copies this Id into the section's
            // ModuleTypeId, so adding a section here also sets its foreign key.
            entity.AdminModuleType = this;
        }

        private void detach_AdminSections(AdminSection entity)
        {
            this.SendPropertyChanging();
            // Clearing the reference resets the section's ModuleTypeId to 0 through the same
            // setter.
            entity.AdminModuleType = null;
        }

        public static AdminModuleType Get(int adminModuleTypeId)
        {
            AdminModuleType retVal;
            // Key example: id 5 gives "ralmeVio.CMS.Data.Entities.AdminModuleType_5"; SaveChanges
            // and DelModuleTypeById remove the same key.
            retVal = new CacheUtil().GetFromCache(typeof(AdminModuleType).FullName + "_" + adminModuleTypeId, () =>
            {
                retVal = Factory<DataCMSDataContext>.GetEntity<AdminModuleType, Int32>(adminModuleTypeId);
                return retVal;
            });
            return retVal;
        }

        /// <summary>
        /// Reads through the data context without consulting the cache that Get uses.
        /// </summary>
        public static AdminModuleType GetByIdNoCache(int adminModuleTypeId)
        {
            return Factory<DataCMSDataContext>.GetEntity<AdminModuleType, Int32>(adminModuleTypeId);
        }
        
        /// <summary>
        /// Same lookup as GetByIdNoCache; DelModuleTypeById uses it to find the row to remove.
        /// </summary>
        public static AdminModuleType GetAdminModuleTypeById(int adminModuleType)
        {
            return Factory<DataCMSDataContext>.GetEntity<AdminModuleType, Int32>(adminModuleType);
        }

        public static List<AdminModuleType> List()
        {
            // Uncached, and ordered by Name ascending.
            return new Factory().FactoryContext.AdminModuleTypes.OrderBy(p => p.Name).ToList();
        }

        public static CustomDataSource GetAllModuleTypes(string queryString, List<OrderByStruct> orderBy, int curentPageIndex, int pageSize)
        {
            var context = new Factory();
            // Rows to skip: pageSize 20 and page index 2 give 40; a negative product is clamped to
            // 0, so page indexes start at 0.
            int startRowIndexParameter = Math.Max(pageSize * curentPageIndex, 0);

            var stmt = context.FactoryContext.AdminModuleTypes.AsQueryable();
            
            
            stmt = stmt.AddCriteriaTree(queryString).AddOrder(orderBy);
            
            // Counted after filtering but before Skip and Take, so totalRecords is the size of the
            // whole filtered result, not of the page.
            var totalRecords = stmt.Count();
            var innerSearch = stmt.Skip(startRowIndexParameter).Take(pageSize).ToList();


            var returnValue = new CustomDataSource(innerSearch, totalRecords);
            return returnValue;
        }

        public static void SaveChanges(int moduleTypeId, string name, string path, int roleId)
        {
            // The new values go onto whatever entity GetEntityOrNew returns for moduleTypeId, and
            // are then submitted.
            var mt = Factory<DataCMSDataContext>.GetEntityOrNew<AdminModuleType, Int32>(moduleTypeId);
            mt.Name = name;
            mt.Path = path;
            mt.RoleId = roleId;
            Factory<DataCMSDataContext>.SubmitChanges();

           
            var cu = new CacheUtil();
            // Drops the key Get uses for this id, after the submit has written the row.
            cu.RemoveFromCache(typeof(AdminModuleType).FullName + "_" + moduleTypeId);

        }

        public static void DelModuleTypeById(int moduleTypeId)
        {
            var moduleType = GetAdminModuleTypeById(moduleTypeId);

            // An id with no row is not an error: nothing is removed, but the cache key is still
            // cleared below.
            if (moduleType != null)
            {
                Factory<DataCMSDataContext>.Remove(moduleType);
                Factory<DataCMSDataContext>.SubmitChanges();
            }


            var cu = new CacheUtil();
            cu.RemoveFromCache(typeof(AdminModuleType).FullName + "_" + moduleTypeId);

        }
    }
}
