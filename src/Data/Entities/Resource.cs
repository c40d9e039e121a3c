/*
 * Maps the dbo.Resources table for LINQ to SQL and pairs each row with a separate file-store
 * record of the same Id, which holds the bytes behind FileContent. Scalar setters run an
 * On...Changing hook that passes the old and new value to AddActionLog, raise the change events,
 * write the field and then call CommitActionLog. Association setters keep both sides of a relation
 * and the foreign-key field in step. Static helpers query, search, delete and reassign rows
 * through Factory<DataCMSDataContext>, and the delete helpers remove the matching file record as
 * well. Save inserts or updates the row, submits it, copies the resulting Id onto the file record
 * and saves that record, then hands the Id to the action log.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.Files.Data.Entities;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// LINQ to SQL listens to INotifyPropertyChanging to learn that an entity is about to change,
    /// which is why every setter raises PropertyChanging before it writes a field.
    /// </summary>
    [Table(Name = "dbo.Resources")]
    public class Resource : ActionLogBase, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IIdentifier<int>
    {
        private int _Id;

        /// <summary>
        /// Backing field for CategoryId, where null means no category. The ResourceCategory setter
        /// writes it directly.
        /// </summary>
        private int? categoryId;

        private string _FileName;

        private DateTime _Uploaded;

        private string _MimeType;

        private ContentType _ContentType;

        private int _UploadedById;

        /// <summary>
        /// Byte count of the content, which Save sets for new resources. It is stored in a float
        /// column, and MBSize and KBSize are derived from it.
        /// </summary>
        private Double _Size;

        /// <summary>
        /// DesignView rows whose ResourceId equals this Id. The set is created in the constructor
        /// with callbacks that point each child's Resource back here.
        /// </summary>
        private EntitySet<DesignView> _DesignViews;

        /// <summary>
        /// Navigation over UploadedById, empty until a user is loaded or assigned.
        /// </summary>
        private EntityRef<UserSite> _UploadedBy;

        private EntityRef<ResourceCategory> _ResourceCategory;

        private void OnCreated()
        {
        }


        /// <summary>
        /// Each Changing/Changed pair in this block passes the property name, current value and
        /// incoming value to AddActionLog with ActionType.Create, and the Changed half commits that
        /// entry once the field holds the new value. The setters call a pair only when the value
        /// actually differs.
        /// </summary>
        private void OnIdChanging(int value)
        {
            this.AddActionLog("Id", Id, value, ActionType.Create);
        }
        private void OnIdChanged()
        {
            this.CommitActionLog("Id");
        }
        private void OnCategoryIdChanging(int? value)
        {
            this.AddActionLog("CategoryId", CategoryId, value, ActionType.Create);
        }
        private void OnCategoryIdChanged()
        {
            this.CommitActionLog("CategoryId");
        }
        private void OnFileNameChanging(string value)
        {
            this.AddActionLog("FileName", FileName, value, ActionType.Create);
        }
        private void OnFileNameChanged()
        {
            this.CommitActionLog("FileName");
        }
        private void OnUploadedChanging(DateTime value)
        {
            this.AddActionLog("Uploaded", Uploaded, value, ActionType.Create);
        }
        private void OnUploadedChanged()
        {
            this.CommitActionLog("Uploaded");
        }
        private void OnContentTypeChanging(ContentType value)
        {
            this.AddActionLog("ContentType", ContentType, value, ActionType.Create);
        }
        private void OnContentTypeChanged()
        {
            this.CommitActionLog("ContentType");
        }
        private void OnUploadedByIdChanging(int value)
        {
            this.AddActionLog("UploadedById", UploadedById, value, ActionType.Create);
        }
        private void OnUploadedByIdChanged()
        {
            this.CommitActionLog("UploadedById");
        }
        private void OnSizeChanging(Double value)
        {
            this.AddActionLog("Size", Size, value, ActionType.Create);
        }
        private void OnSizeChanged()
        {
            this.CommitActionLog("Size");
        }

        /// <summary>
        /// The attach and detach callbacks run whenever a DesignView is added to or removed from
        /// DesignViews. Both EntityRef fields start empty, so HasLoadedOrAssignedValue stays false
        /// until an entity is loaded or assigned.
        /// </summary>
        public Resource()
        {
            this._DesignViews = new EntitySet<DesignView>(new Action<DesignView>(this.attach_DesignViews), new Action<DesignView>(this.detach_DesignViews));
            this._UploadedBy = default(EntityRef<UserSite>);
            this._ResourceCategory = default(EntityRef<ResourceCategory>);
            OnCreated();
        }

        /// <summary>
        /// The database identity generates the Id, and AutoSync.OnInsert reads it back into _Id
        /// once an insert is submitted. Save treats 0 as a resource that has not been inserted yet.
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
                if ((this._Id != value))
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "categoryId", DbType = "Int")]
        public int? CategoryId
        {
            get
            {
                return this.categoryId;
            }
            set
            {
                if ((this.categoryId != value))
                {
                    // Once a category entity is loaded or assigned, the key can't be changed
                    // through this setter. Change it through ResourceCategory instead, which
                    // rewrites categoryId itself.
                    if (this._ResourceCategory.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnCategoryIdChanging(value);
                    this.SendPropertyChanging();
                    this.categoryId = value;
                    this.SendPropertyChanged("CategoryId");
                    this.OnCategoryIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FileName", DbType = "VarChar(256) NOT NULL", CanBeNull = false)]
        public string FileName
        {
            get
            {
                return this._FileName;
            }
            set
            {
                if ((this._FileName != value))
                {
                    this.OnFileNameChanging(value);
                    this.SendPropertyChanging();
                    this._FileName = value;
                    this.SendPropertyChanged("FileName");
                    this.OnFileNameChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Uploaded", DbType = "DateTime NOT NULL")]
        public DateTime Uploaded
        {
            get
            {
                return this._Uploaded;
            }
            set
            {
                if ((this._Uploaded != value))
                {
                    this.OnUploadedChanging(value);
                    this.SendPropertyChanging();
                    this._Uploaded = value;
                    this.SendPropertyChanged("Uploaded");
                    this.OnUploadedChanged();
                }
            }
        }

        /// <summary>
        /// MimeType has no action-log hook pair, so its changes raise the events but are not
        /// recorded through AddActionLog.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_MimeType", DbType = "NVarChar(250) NULL")]
        public string MimeType
        {
            get
            {
                return this._MimeType;
            }
            set
            {
                if ((this._MimeType != value))
                {
                    this.SendPropertyChanging();
                    this._MimeType = value;
                    this.SendPropertyChanged("MimeType");
                }
            }
        }

        /// <summary>
        /// The enum is stored as its integer value in an int column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ContentType", DbType = "Int NOT NULL", CanBeNull = false)]
        public ContentType ContentType
        {
            get
            {
                return this._ContentType;
            }
            set
            {
                if ((this._ContentType != value))
                {
                    this.OnContentTypeChanging(value);
                    this.SendPropertyChanging();
                    this._ContentType = value;
                    this.SendPropertyChanged("ContentType");
                    this.OnContentTypeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UploadedById", DbType = "Int NOT NULL")]
        public int UploadedById
        {
            get
            {
                return this._UploadedById;
            }
            set
            {
                if ((this._UploadedById != value))
                {
                    // The same rule as CategoryId applies: once UploadedBy is loaded or assigned,
                    // change the uploader through that property.
                    if (this._UploadedBy.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnUploadedByIdChanging(value);
                    this.SendPropertyChanging();
                    this._UploadedById = value;
                    this.SendPropertyChanged("UploadedById");
                    this.OnUploadedByIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Size", DbType = "Float NOT NULL")]
        public Double Size
        {
            get
            {
                return this._Size;
            }
            set
            {
                if ((this._Size != value))
                {
                    this.OnSizeChanging(value);
                    this.SendPropertyChanging();
                    this._Size = value;
                    this.SendPropertyChanged("Size");
                    this.OnSizeChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Resource_DesignView", Storage = "_DesignViews", ThisKey = "Id", OtherKey = "ResourceId")]
        public EntitySet<DesignView> DesignViews
        {
            get
            {
                return this._DesignViews;
            }
            // Assign replaces the whole contents, and the attach and detach callbacks run for each
            // item added or removed.
            set
            {
                this._DesignViews.Assign(value);
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "UserSite_Resource", Storage = "_UploadedBy", ThisKey = "UploadedById", OtherKey = "Id", IsForeignKey = true)]
        public UserSite UploadedBy
        {
            get
            {
                return this._UploadedBy.Entity;
            }
            set
            {
                UserSite previousValue = this._UploadedBy.Entity;
                // The second condition lets an assignment run even when it equals the current
                // value, as long as nothing has been loaded or assigned yet, so the reference gets
                // marked as assigned. The old user loses this resource from its Resources set
                // before the new user gains it.
                if (((previousValue != value) || (this._UploadedBy.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._UploadedBy.Entity = null;
                        previousValue.Resources.Remove(this);
                    }
                    this._UploadedBy.Entity = value;
                    if ((value != null))
                    {
                        value.Resources.Add(this);
                        // This writes the backing field rather than the UploadedById property. No
                        // action-log entry is recorded for the key change, and the
                        // loaded-reference check in that setter is not reached.
                        this._UploadedById = value.Id;
                    }
                    else
                    {
                        // With no user assigned, the key falls back to 0.
                        this._UploadedById = default(int);
                    }
                    this.SendPropertyChanged("UploadedBy");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ResourceCategory_Resource", Storage = "_ResourceCategory", ThisKey = "CategoryId", OtherKey = "Id", IsForeignKey = true)]
        public ResourceCategory ResourceCategory
        {
            get
            {
                return this._ResourceCategory.Entity;
            }
            set
            {
                ResourceCategory previousValue = this._ResourceCategory.Entity;
                // Works like UploadedBy, but on the category's Files set. categoryId is written
                // directly and becomes null when the category is cleared.
                if (((previousValue != value) || (this._ResourceCategory.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._ResourceCategory.Entity = null;
                        previousValue.Files.Remove(this);
                    }
                    this._ResourceCategory.Entity = value;
                    if ((value != null))
                    {
                        value.Files.Add(this);
                        this.categoryId = value.Id;
                    }
                    else
                    {
                        this.categoryId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("ResourceCategory");
                }
            }
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reuses one static event-args instance for every property instead of allocating one per
        /// call.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// PropertyChanged, by contrast, carries the specific property name on every call.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called by the DesignViews set when an item is added. It raises PropertyChanging on this
        /// resource, then points the child's Resource here.
        /// </summary>
        private void attach_DesignViews(DesignView entity)
        {
            this.SendPropertyChanging();
            entity.Resource = this;
        }

        /// <summary>
        /// Called when an item is removed from DesignViews. It clears the child's Resource
        /// reference.
        /// </summary>
        private void detach_DesignViews(DesignView entity)
        {
            this.SendPropertyChanging();
            entity.Resource = null;
        }

        /// <summary>
        /// FileContent is not a mapped column. Reads and writes go through FileResource, which
        /// loads on first access, and a write is skipped when the Binary already equals the new
        /// value.
        /// </summary>
        public Binary FileContent
        {
            get { return FileResource.FileContent; }
            set
            {
                if (FileResource.FileContent != value)
                {
                    FileResource.FileContent = value;    
                }
            }
        }

        /// <summary>
        /// Cached file-store record. Once set it is reused even if Id changes later, and Save
        /// copies the generated Id onto it.
        /// </summary>
        ralmeVio.Files.Data.Entities.Resource _FileResource;

        /// <summary>
        /// Loads the record by the current Id on the first read while the cache is empty. For a new
        /// resource, that first read happens while Id is still 0.
        /// </summary>
        ralmeVio.Files.Data.Entities.Resource FileResource
        {
            get
            {
                if (_FileResource == null)
                    _FileResource = ralmeVio.Files.Data.Entities.Resource.GetById(this.Id);
                return _FileResource;
            }
            set
            {
                if (_FileResource != value)
                {
                    _FileResource = value;
                }
            }
        }

        public static Resource GetByFileName(string fileName)
        {
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();

            // Compares only the part after the last backslash of each stored FileName:
            // "docs\\a.pdf" yields "a.pdf". A name with no backslash gives LastIndexOf -1, so
            // Substring(0) keeps the whole name.
            List<Resource> resources = cmsDataContext.FactoryContext.Resources.Where(r => r.FileName.Substring(r.FileName.LastIndexOf("\\") + 1) == fileName).ToList();

            // With several matches, the first row returned is used, in whatever order the query
            // produced since none is imposed. With no match, a new unsaved Resource comes back
            // instead of null.
            if (resources.Count == 1)
                return resources[0];
            else if (resources.Count > 1)
                return resources[0];
            else
                return Factory<DataCMSDataContext>.GetNewEntity<Resource, int>();
        }


        /// <summary>
        /// Callers get either the stored resource with this key or a new entity from
        /// GetEntityOrNew.
        /// </summary>
        public static Resource GetById(int resourceId)
        {
            return Factory<DataCMSDataContext>.GetEntityOrNew<Resource, int>(resourceId);
        }

        /// <summary>
        /// Maps a MIME string to ContentType by exact, case-sensitive match. "image/pjpeg" and
        /// "image/jpeg" both give ImageJpeg, while "IMAGE/GIF", null or any unlisted type falls to
        /// GenericFile. It reads no instance state and doesn't set ContentType.
        /// </summary>
        public ContentType FileContentType(string mimeType)
        {
            switch (mimeType)
            {
                case "image/gif":
                    {
                        return ContentType.ImageGif;
                    }
                case "image/jpeg":
                    {
                        return ContentType.ImageJpeg;
                    }
                case "image/pjpeg":
                    {
                        return ContentType.ImageJpeg;
                    }
                case "application/pdf":
                    {
                        return ContentType.PDF;
                    }
                case "application/msword":
                    {
                        return ContentType.DOC;
                    }
                case "video/x-ms-wmv":
                    {
                        return ContentType.VideoWmv;
                    }
                case "text/plain":
                    {
                        return ContentType.Text;
                    }
                case "video/quicktime":
                    {
                        return ContentType.VideoMov;
                    }
                default:
                    {
                        return ContentType.GenericFile;
                    }

            }
        }

        /// <summary>
        /// Base query for the static helpers: every resource, newest Uploaded first. It is returned
        /// without running, so callers' extra filters are combined into one query.
        /// </summary>
        private static IQueryable<Resource> AllResource()
        {
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();

            var _qResources = from Resources in cmsDataContext.FactoryContext.Resources
                              orderby Resources.Uploaded descending
                              select Resources;

            return _qResources;
        }

        /// <summary>
        /// Returns a query, not yet run, of resources whose CategoryId equals iCategoryID, newest
        /// first. Rows with a null CategoryId never match.
        /// </summary>
        public static IQueryable SelResourceByCategoyID(int iCategoryID, FileManagerMode mode)
        {
            IQueryable<Resource> _qResource =
                from _Resources in AllResource()
                where _Resources.CategoryId == iCategoryID
                select _Resources;

            return _qResource;
        }

        public static IEnumerable SelResouceSearch(string sDefaultExpresion, FileManagerMode mode)
        {
            // The AddCriteriaTree expression is applied to the ordered base query before any type
            // filter.
            IQueryable<Resource> _qResource = AllResource().AddCriteriaTree(sDefaultExpresion, true);

            // ImageGallery keeps only ImageGif and ImageJpeg, FilesManagement keeps every other
            // type, and any other mode adds no type filter. The result is still a query that has
            // not run.
            if (mode == FileManagerMode.ImageGallery)
                _qResource = _qResource.Where(r => r.ContentType == ContentType.ImageGif || r.ContentType == ContentType.ImageJpeg);
            else if (mode == FileManagerMode.FilesManagement)
                _qResource = _qResource.Where(r => !(r.ContentType == ContentType.ImageGif || r.ContentType == ContentType.ImageJpeg));

            return _qResource;
        }

        public static Resource SelResourceByID(int iID)
        {
            IQueryable<Resource> _qResource = AllResource();

            _qResource = (from _Resources in _qResource
                          where _Resources.Id == iID
                          select _Resources);

            // Take(1) before SingleOrDefault returns null when no row matches and doesn't throw
            // when several do.
            return _qResource.Take(1).SingleOrDefault<Resource>();
        }

        public static void DelResource(int resourceId)
        {
            // If no resource has this id, neither the CMS table nor the file store is touched.
            Resource resource = SelResourceByID(resourceId);

            if (resource != null)
            {
                // The CMS row is removed and submitted before the file record with the same id is
                // deleted.
                Factory<DataCMSDataContext>.Remove<Resource>(resource);
                Factory<DataCMSDataContext>.SubmitChanges();

                ralmeVio.Files.Data.Entities.Resource.Delete(resourceId);
            }
        }

        public static void DelAllResource(int iCategoryId)
        {
            IQueryable<Resource> _qResource = AllResource();

            _qResource = (from _Resources in _qResource
                          where _Resources.CategoryId == iCategoryId
                          select _Resources);

            // ToList runs the query once up front, so rows can be removed while the loop runs.
            foreach (Resource oResource in _qResource.ToList<Resource>())
            {
                if (oResource != null)
                {
                    // Each resource is marked for removal, its file record is deleted, and then
                    // changes are submitted, so every resource is committed on its own.
                    Factory<DataCMSDataContext>.Remove<Resource>(oResource);
                    ralmeVio.Files.Data.Entities.Resource.Delete(oResource.Id);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }        

        public void Save()
        {
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();

            // A zero Id marks a new resource. For one, FileContent must already hold data, because
            // its Length is read immediately.
            if (this.Id == 0)
            {
                cmsDataContext.FactoryContext.Resources.InsertOnSubmit(this);

                // The uploaded content is copied whole, and Size records its length in bytes.
                byte[] byTempContentBinary = new byte[this.FileContent.Length];
                Array.Copy(this.FileContent.ToArray(), byTempContentBinary, byTempContentBinary.Length);
                this.FileContent = new Binary(byTempContentBinary);

                // Spaces in FileName become hyphens: "my file.pdf" is stored as "my-file.pdf".
                // This happens only on insert.
                if (!string.IsNullOrEmpty(this.FileName))
                    this.FileName = this.FileName.Replace(" ", "-");
                this.Size = byTempContentBinary.Length;
                                                    
            }

            // After this submit the generated Id is available. For an existing resource, this
            // submit and the file-record save are all Save does.
            Factory<DataCMSDataContext>.SubmitChanges();            

            // Gives the file record the same key as the CMS row before saving it, so later lookups
            // by Id find it.
            FileResource.Id = this.Id;
            FileResource.Save();

            // The action log receives the final Id only after both saves.
            SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
        }

        public string MBSize
        {
            // Divides the byte count by 1024 twice: 1572864 bytes gives 1.50 MB, with the decimal
            // separator taken from the current culture.
            get { return string.Format("{0:0.00} MB", Size / 1024D / 1024D); }
        }

        public string KBSize
        {
            // 1536 bytes gives 1.50 KB.
            get { return string.Format("{0:0.00} KB", Size / 1024D); }
        }

        public static int SelResIdMax()
        {
            IQueryable<Resource> _qResource = AllResource();            
            // An empty table gives 0.
            int iResMax = _qResource.Select(r => (int?)r.Id).Max() ?? 0;

            return iResMax;
        }

        public static IList SelResouceByIdDefEx(string sDefaultExpresion)
        {
            // Same criteria filter as SelResouceSearch with no type narrowing, run at once into a
            // list, newest first.
            IQueryable<Resource> _qResource = AllResource().AddCriteriaTree(sDefaultExpresion, true);

            return _qResource.ToList();
        }

        ///<summary>
        /// Метод для изменения совозданного объекта пользователя в данных ресурсов на замещающего пользователя
        ///</summary>
        ///<param name="userSiteId">Id пользователя на сайте, чей UploadedBy объект хранится в данных ресурсов</param>
        ///<param name="usedToReplaceCurrentUser">Пользователь, который должен заместить пользователя с Id = userSiteId, т.е. тот, кем будет заменено значение null</param>
        public static void ReplaceCreatedBy(int userSiteId, int usedToReplaceCurrentUser)
        {
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();
            // All resources uploaded by userSiteId are loaded before any is changed.
            List<Resource> resources = (from r in cmsDataContext.FactoryContext.Resources where r.UploadedById == userSiteId select r).ToList();

            foreach (Resource resource in resources)
            {
                // The original site user is looked up again for every resource. When found, its
                // SiteId is used to find the replacement user's entry on that same site.
                UserSite userSite = UserSite.GetUserSiteById(userSiteId);

                if (userSite != null)
                {
                    // Сайт, на котором находится userSite с Id = userSiteId
                    int siteId = userSite.SiteId;

                    userSite = UserSite.GetUserSiteByUserId(usedToReplaceCurrentUser, siteId);
                    // If the replacement user has no entry on that site, the resource is left as
                    // it is.
                    if (userSite != null)
                        resource.UploadedBy = userSite;
                }
                else
                    resource.UploadedBy = null;
            }

            // One submit covers every resource changed in the loop.
            Factory<DataCMSDataContext>.SubmitChanges();
        }        

        /// <summary>
        /// Shared by every SendPropertyChanging call.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
    }
}
