/*
 * Maps one row of the ResourceCategories table to a folder that holds resources, has subfolders
 * and may belong to a site and a creating user. It also offers static queries that find, count,
 * insert, delete and reassign such folders. Each scalar setter follows one order: a Changing hook
 * hands the old and new value to the action log, PropertyChanging is raised, the field is written,
 * PropertyChanged is raised, and a Changed hook commits that log entry. The Files, Subfolders,
 * RootFolder and CreatedBy associations keep both ends of each link in step through the EntitySet
 * attach and detach callbacks. Every static query starts from a fresh context table, adds filters,
 * and runs as one SQL statement when it calls ToList, Count or First.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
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
    [Table(Name = "dbo.ResourceCategories")]
    public class ResourceCategory : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {

        /// <summary>
        /// Storage names the private field that LINQ to SQL reads and writes directly when it loads
        /// a row, so loaded values skip this setter and its logging. AutoSync OnInsert makes the
        /// database-generated key come back into this property after an insert.
        /// </summary>
        [Column(Storage = "id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Name = "CategoryId")]
        public int Id
        {
            get { return id; }
            set
            {
                // The guard means that assigning the current value again raises no events and logs
                // nothing.
                if ((id != value))
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this.id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        [Column(Storage = "parentId", DbType = "Int")]
        public int? ParentId
        {
            get
            {
                return this.parentId;
            }
            set
            {
                if ((this.parentId != value))
                {
                    // Once RootFolder has been loaded or assigned, the key may only change through
                    // that reference, so writing the raw id here throws
                    // ForeignKeyReferenceAlreadyHasValueException.
                    if (_RootFolder.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.OnParentIdChanging(value);
                    this.SendPropertyChanging();
                    this.parentId = value;
                    this.SendPropertyChanged("ParentId");
                    this.OnParentIdChanged();
                }
            }
        }

        [Column(Storage = "categoryName", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string CategoryName
        {
            get
            {
                return categoryName;
            }
            set
            {
                // Compares through the getter, which returns the same field, so an equal string
                // causes no log entry.
                if ((CategoryName != value))
                {
                    this.OnCategoryNameChanging(value);
                    this.SendPropertyChanging();
                    categoryName = value;
                    this.SendPropertyChanged("CategoryName");
                    this.OnCategoryNameChanged();
                }
            }
        }

        /// <summary>
        /// Stored as a nullable Int column and mapped onto the CategoryType enum.
        /// </summary>
        [Column(Storage = "categoryType", DbType = "Int", CanBeNull = true)]
        public CategoryType CategoryType
        {
            get { return categoryType; }
            set
            {
                if ((this.categoryType != value))
                {
                    this.OnCategoryTypeChanging(value);
                    this.SendPropertyChanging();
                    categoryType = value;
                    this.SendPropertyChanged("CategoryType");
                    this.OnCategoryTypeChanged();
                }
            }
        }

        [Column(Storage = "siteId", DbType = "Int")]
        public int? SiteId
        {
            get
            {
                return this.siteId;
            }
            set
            {
                if ((this.siteId != value))
                {
                    this.OnSiteIdChanging(value);
                    this.SendPropertyChanging();
                    this.siteId = value;
                    this.SendPropertyChanged("SiteId");
                    this.OnSiteIdChanged();
                }
            }
        }

        [Column(Storage = "isVisible", DbType = "Bit NOT NULL")]
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if ((isVisible != value))
                {
                    this.OnIsVisibleChanging(value);
                    this.SendPropertyChanging();
                    isVisible = value;
                    this.SendPropertyChanged("IsVisible");
                    this.OnIsVisibleChanged();
                }
            }
        }

        [Column(Storage = "isLocked", DbType = "Bit NOT NULL")]
        public bool IsLocked
        {
            get { return isLocked; }
            set
            {
                if ((isLocked != value))
                {
                    this.OnIsLockedChanging(value);
                    this.SendPropertyChanging();
                    isLocked = value;
                    this.SendPropertyChanged("IsLocked");
                    this.OnIsLockedChanged();
                }
            }
        }

        [Column(Storage = "createdById", DbType = "Int", Name = "CreatedBy")]
        public int? CreatedById
        {
            get { return createdById; }
            set
            {
                if (createdById != value)
                {
                    this.OnCreatedByIdChanging(value);
                    this.SendPropertyChanging();
                    this.createdById = value;
                    this.SendPropertyChanged("CreatedById");
                    this.OnCreatedByIdChanged();
                }
            }
        }

        /// <summary>
        /// Nullable flag; the queries below treat only true as set, so a null or false value is not
        /// counted as an image gallery folder.
        /// </summary>
        [Column(Storage = "_ImageGallery", DbType = "Bit")]
        public Nullable<bool> ImageGallery
        {
            get
            {
                return this._ImageGallery;
            }
            set
            {
                if ((this._ImageGallery != value))
                {
                    this.OnImageGalleryChanging(value);
                    this.SendPropertyChanging();
                    this._ImageGallery = value;
                    this.SendPropertyChanged("ImageGallery");
                    this.OnImageGalleryChanged();
                }
            }
        }

        [Column(Storage = "_DefaultFolder", DbType = "Bit")]
        public Nullable<bool> DefaultFolder
        {
            get
            {
                return this._DefaultFolder;
            }
            set
            {
                if ((this._DefaultFolder != value))
                {
                    this.OnDefaultFolderChanging(value);
                    this.SendPropertyChanging();
                    this._DefaultFolder = value;
                    this.SendPropertyChanged("DefaultFolder");
                    this.OnDefaultFolderChanged();
                }
            }
        }

        /// <summary>
        /// The backing field shares its name with the FileManagerMode enum type, and the column
        /// keeps that name while the property is exposed as Mode.
        /// </summary>
        [Column(Storage = "FileManagerMode", DbType = "Int", CanBeNull = true, Name = "FileManagerMode")]
        public FileManagerMode Mode
        {
            get { return this.FileManagerMode; }
            set
            {
                if ((this.FileManagerMode != value))
                {
                    this.OnModeChanging(value);
                    this.SendPropertyChanging();
                    this.FileManagerMode = value;
                    this.SendPropertyChanged("Mode");
                    this.OnModeChanged();
                }
            }
        }
        #region EntitySets


        /// <summary>
        /// Resources whose CategoryId equals this folder's Id. Assigning a new set replaces the
        /// contents through Assign rather than swapping the instance, so the attach and detach
        /// callbacks still fire.
        /// </summary>
        [Association(Name = "ResourceCategory_Resource", Storage = "files", ThisKey = "Id", OtherKey = "CategoryId")]
        public EntitySet<Resource> Files
        {
            get
            {
                return this.files;
            }
            set
            {
                this.files.Assign(value);
            }
        }

        /// <summary>
        /// Child folders, which are rows whose ParentId equals this Id. This is the other side of
        /// the RootFolder reference, and both use the same association name.
        /// </summary>
        [Association(Name = "ResourceCategory_ResourceCategory", Storage = "_Subfolders", ThisKey = "Id", OtherKey = "ParentId")]
        public EntitySet<ResourceCategory> Subfolders
        {
            get
            {
                return this._Subfolders;
            }
            set
            {
                this._Subfolders.Assign(value);
            }
        }

        /// <summary>
        /// The parent folder, found through ParentId. A null value marks a top-level folder, which
        /// many of the static queries below look for.
        /// </summary>
        [Association(Name = "ResourceCategory_ResourceCategory", Storage = "_RootFolder", ThisKey = "ParentId", OtherKey = "Id", IsForeignKey = true)]
        public ResourceCategory RootFolder
        {
            get
            {
                return this._RootFolder.Entity;
            }
            set
            {
                ResourceCategory previousValue = this._RootFolder.Entity;
                // The second test lets the first assignment run even when both the old and new
                // values are null, so the reference becomes marked as assigned.
                if (((previousValue != value) || (this._RootFolder.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove, so when detach_Subfolders sets
                        // RootFolder to null again the old and new values are equal and the nested
                        // call does nothing.
                        this._RootFolder.Entity = null;
                        previousValue.Subfolders.Remove(this);
                    }
                    // The reference is set before Add for the same reason: attach_Subfolders then
                    // assigns this same parent and the nested call stops at the guard.
                    this._RootFolder.Entity = value;
                    if ((value != null))
                    {
                        value.Subfolders.Add(this);
                        // The field is written directly, not through ParentId, because that setter
                        // would throw now that the reference is assigned. This write creates no
                        // action log entry.
                        this.parentId = value.Id;
                    }
                    else
                    {
                        this.parentId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("RootFolder");
                }
            }
        }

        /// <summary>
        /// The creating user-site, linked through CreatedById. This setter mirrors RootFolder but
        /// keeps the ResourceFolders collection of UserSite in step.
        /// </summary>
        [Association(Name = "UserSite_ResourceCategory", Storage = "_CreatedBy", ThisKey = "CreatedById", OtherKey = "Id", IsForeignKey = true)]
        public UserSite CreatedBy
        {
            get
            {
                return this._CreatedBy.Entity;
            }
            set
            {
                UserSite previousValue = this._CreatedBy.Entity;
                if (((previousValue != value) || (this._CreatedBy.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._CreatedBy.Entity = null;
                        // As with RootFolder, the reference is cleared before Remove so that any
                        // callback on the UserSite side that sets CreatedBy again finds nothing to
                        // change.
                        previousValue.ResourceFolders.Remove(this);
                    }
                    this._CreatedBy.Entity = value;
                    if ((value != null))
                    {
                        value.ResourceFolders.Add(this);
                        // Written to the field, so the CreatedById hooks and their log entry are
                        // skipped.
                        this.createdById = value.Id;
                    }
                    else
                    {
                        this.createdById = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("CreatedBy");
                }
            }
        }
        #endregion

        public event PropertyChangingEventHandler PropertyChanging;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property passes the single shared instance with an empty name, so listeners learn
        /// that a change is coming but not which property.
        /// </summary>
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

        // Methods
        public ResourceCategory()
        {
            // The EntitySet calls these callbacks whenever an item is added or removed, so
            // Files.Add(resource) also sets resource.ResourceCategory to this folder.
            this.files = new EntitySet<Resource>(new Action<Resource>(this.attachfiles), new Action<Resource>(this.detachfiles));
            this._Subfolders = new EntitySet<ResourceCategory>(new Action<ResourceCategory>(this.attach_Subfolders), new Action<ResourceCategory>(this.detach_Subfolders));
            // The default EntityRef has no loaded or assigned value, which lets ParentId and
            // CreatedById be set freely until the references are used.
            this._RootFolder = default(EntityRef<ResourceCategory>);
            this._CreatedBy = default(EntityRef<UserSite>);
        }

        private void attachfiles(Resource entity)
        {
            this.SendPropertyChanging();
            entity.ResourceCategory = this;
        }

        private void detachfiles(Resource entity)
        {
            this.SendPropertyChanging();
            entity.ResourceCategory = null;
        }

        /// <summary>
        /// Runs when a folder is added to Subfolders. It sets the child's RootFolder, which updates
        /// the child's parentId; the RootFolder guard stops the cycle from running again.
        /// </summary>
        private void attach_Subfolders(ResourceCategory entity)
        {
            this.SendPropertyChanging();
            entity.RootFolder = this;
        }

        private void detach_Subfolders(ResourceCategory entity)
        {
            this.SendPropertyChanging();
            entity.RootFolder = null;
        }

        /// <summary>
        /// Each call builds a new Factory, so entities returned by separate query methods may come
        /// from different contexts.
        /// </summary>
        private static IQueryable<ResourceCategory> IQueryableListing()
        {
            Factory fac = new Factory();

            Table<ResourceCategory> realTable = fac.FactoryContext.ResourceCategories;
            return realTable;
        }

        // Methods
        public static IList SelResCatParentIDNull(string sDefaultExpression, FileManagerMode fileManagerMode)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            // AddCriteriaTree applies the caller's expression before the top-level filter. Rows
            // are then ordered by SiteId and by DefaultFolder, both descending.
            realTable = realTable.AddCriteriaTree<ResourceCategory>(sDefaultExpression, true)
                    .Where(r => r.ParentId == null)
                    .OrderByDescending(@_ => @_.SiteId)
                    .ThenByDescending(@_ => @_.DefaultFolder);
            // The mode filter applies only for these two modes; any other mode returns every
            // matching folder. For example, ImageGallery keeps folders whose Mode is ImageGallery
            // or All.
            if (fileManagerMode == FileManagerMode.FilesManagement || fileManagerMode == FileManagerMode.ImageGallery) realTable = realTable.Where(r => r.Mode == fileManagerMode || r.Mode == FileManagerMode.All);

            return realTable.ToList();
        }

        public static IList SelResCatByParentID(string sDefaultExpression, int iParentID, FileManagerMode fileManagerMode)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            // Comparing the nullable ParentId with an int never matches null, so top-level folders
            // are never returned here.
            realTable = realTable.AddCriteriaTree<ResourceCategory>(sDefaultExpression, true)
                                    .Where(r => r.ParentId == iParentID);

            if (fileManagerMode == FileManagerMode.FilesManagement || fileManagerMode == FileManagerMode.ImageGallery) realTable = realTable.Where(r => r.Mode == fileManagerMode || r.Mode == FileManagerMode.All);

            return realTable.ToList();
        }// END FUNCTION

        public static IList SelResCatSearch(string sDefaultExpression)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.AddCriteriaTree<ResourceCategory>(sDefaultExpression, true);
            return realTable.ToList();
        }

        //Check to rename category has already existed
        public static int SelResCatByCategoryNameCount(string sCategoryName, int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == sCategoryName && r.CreatedById == null && r.ParentId == null);

            return realTable.Count();
        }

        /// <summary>
        /// Same check as the top-level version but one level down, under the given parent.
        /// </summary>
        public static int SelByListingNameCount(string sCategoryName, int iSiteID, int iParentID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == sCategoryName && r.CreatedById == null && r.ParentId == iParentID);

            return realTable.Count();
        }

        //Check to add new category has already existed
        public static int SelResCatByCategoryNameCount(string sCategoryName, int iSiteID, int iParentID, int? createdById = null)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == sCategoryName && r.ParentId == iParentID);
            if (createdById == null) realTable = realTable.Where(r => r.CreatedById == null);
            else realTable = realTable.Where(r => r.CreatedById == createdById);
            return realTable.Count();
        }

        /// <summary>
        /// First throws InvalidOperationException when the site has no top-level system folder
        /// named Listings.
        /// </summary>
        public static int SelListingID(int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == "Listings" && r.CreatedById == null && r.ParentId == null);
            return realTable.First().Id;
        }

        /// <summary>
        /// Like SelListingID but under any parent; it throws when no row matches.
        /// </summary>
        public static int SelListingNameID(int iSiteID, string sCategoryName, int iParentID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == sCategoryName && r.CreatedById == null && r.ParentId == iParentID);
            return realTable.First().Id;
        }

        /// <summary>
        /// Returns 0 when nothing matches. A null parentId checks top-level folders and any other
        /// value checks that parent's children; no creator filter is applied.
        /// </summary>
        public static int GetResourceCategoryByName(int iSiteID, string sCategoryName, int? parentId = null)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();
            realTable = realTable.Where(r => r.SiteId == iSiteID && r.CategoryName == sCategoryName);
            if (parentId == null) realTable = realTable.Where(r => r.ParentId == null);
            else realTable = realTable.Where(r => r.ParentId == parentId);
            var rs = realTable.FirstOrDefault();
            return rs == null ? 0 : rs.Id;
        }

        public static ResourceCategory GetResourceCategoryByName(string catName)
        {
            var fac = new Factory();
            // Matches by name across all sites and levels; when several folders have this name,
            // the first one found is returned.
            return fac.FactoryContext.ResourceCategories.Where(rc => rc.CategoryName.Equals(catName)).FirstOrDefault();
        }

        /// <summary>
        /// Returns null for an unknown id, unlike SelResourceCategoryByID, which throws.
        /// </summary>
        public static ResourceCategory SelResCatByID(int iID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.Id == iID);
            return realTable.FirstOrDefault();
        }

        /// <summary>
        /// Uses the first matching row whichever order the database returns;
        /// SelResCatDefaultFolderCount shows whether any such row exists.
        /// </summary>
        public static int SelResCatDefaultFolderID(int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.DefaultFolder == true);
            return realTable.First().Id;
        }

        public static int SelResCatDefaultFolderCount(int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.DefaultFolder == true);
            return realTable.Count();
        }

        /// <summary>
        /// Same pattern for the image gallery folder: First throws when the site has none.
        /// </summary>
        public static int SelResCatImageGalleryID(int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.ImageGallery == true);
            return realTable.First().Id;
        }

        public static int SelResCatImageGalleryCount(int iSiteID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == iSiteID && r.ImageGallery == true);
            return realTable.Count();
        }

        /// <summary>
        /// Picks a top-level folder that has no site and no creator, the same shape as the
        /// syriVoFiles folder protected in SelResCatByCategoryNameEditable.
        /// </summary>
        public static int SelResCatSyriVoFilesID()
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.SiteId == null && r.CreatedById == null && r.ParentId == null);
            return realTable.First().Id;
        }

        public static int SelResCatByCategoryNameEditable(int iID, int iSiteID)
        {
            //Check to Edit_Delete the main folder
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            // && binds tighter than ||, so this matches either a top-level Listings, Agents or
            // Public folder of the given site, or the top-level "syriVoFiles" folder with no
            // site; both branches apply only to the row with id iID. A count above 0 means the
            // folder is one of these protected system folders.
            realTable = realTable.Where(r => r.Id == iID).Where(r => (r.CategoryName == "Listings" || r.CategoryName == "Agents" || r.CategoryName == "Public") && r.SiteId == iSiteID && r.ParentId == null || r.CategoryName == "syriVoFiles" && r.ParentId == null && r.SiteId == null);
            return realTable.Count();
        }

        /// <summary>
        /// Returns 1 when the folder with this id passes the caller's criteria and 0 otherwise.
        /// </summary>
        public static int SelResCatEditable(string sDefaultExpression, int iID, int iSiteID)
        {
            //Check to Edit_Delete to prevent editing or deleting to other documents
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.AddCriteriaTree<ResourceCategory>(sDefaultExpression, true)
                            .Where(r => r.Id == iID);

            return realTable.Count();
        }

        public static ResourceCategory SelResourceCategoryByID(int iID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.Id == iID);
            return realTable.First();
        }

        /// <summary>
        /// Returns direct children only, with no criteria or mode filter.
        /// </summary>
        public static IList SelAllResourceCategoryByParentID(int iID)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            realTable = realTable.Where(r => r.ParentId == iID);
            return realTable.ToList();
        }

        public static ResourceCategory SelResourceCategoryByType(ResourceCategoryTypes categoryType, int siteId)
        {
            IQueryable<ResourceCategory> realTable = IQueryableListing();

            // CategoryType is cast to ResourceCategoryTypes so it can be compared with the
            // argument.
            realTable = realTable.Where(r => (ResourceCategoryTypes)r.CategoryType == categoryType && r.SiteId == siteId);
            // Take(1) before SingleOrDefault means several matches return the first one rather
            // than throwing, and no match returns null.
            return realTable.Take(1).SingleOrDefault();
        }

        public static void DelResourceCat(int iID)
        {
            // The folder is loaded by id and then removed through the Factory, whose SubmitChanges
            // issues the delete.
            ResourceCategory delResourceCategory = ResourceCategory.SelResourceCategoryByID(iID);

            if (delResourceCategory != null)
            {
                Factory<DataCMSDataContext>.Remove(delResourceCategory);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        /// <summary>
        /// Moves every folder created by userSiteId to the user-site of usedToReplaceCurrentUser on
        /// the same site. If that user has no user-site there, the folder keeps its creator. If
        /// userSiteId itself is not found, the creator is cleared.
        /// </summary>
        public static void ReplaceCreatedBy(int userSiteId, int usedToReplaceCurrentUser)
        {
            Factory fac = new Factory();
            List<ResourceCategory> resourceCategories = fac.FactoryContext.ResourceCategories.Where(rc => rc.CreatedById == userSiteId).ToList();
            foreach (ResourceCategory resourceCategory in resourceCategories)
            {
                UserSite userSite = UserSite.GetUserSiteById(userSiteId);
                if (userSite != null)
                {
                    int siteId = userSite.SiteId;
                    userSite = UserSite.GetUserSiteByUserId(usedToReplaceCurrentUser, siteId);
                    // Assigning through CreatedBy, not CreatedById, moves the folder between the
                    // two ResourceFolders collections as well as updating the key.
                    if (userSite != null) resourceCategory.CreatedBy = userSite;
                }
                else
                    resourceCategory.CreatedBy = null;
            }
            // One submit at the end writes all the reassignments together.
            Factory<DataCMSDataContext>.SubmitChanges();

        }

        public static int InsertResourceCat(ResourceCategory insResource)
        {
            Factory fac = new Factory();

            // The new row is queued here and written by the submit that follows.
            fac.FactoryContext.ResourceCategories.InsertOnSubmit(insResource);

            Factory<DataCMSDataContext>.SubmitChanges();

            // The id is the one the submit wrote back to insResource.
            int iNewID = insResource.Id;

            return iNewID;
        }

        #region ActionLog

        /// <summary>
        /// Passes Id to SetObjectId before adding the logs to the current transaction, so the logs
        /// carry this folder's id. Before an insert has synced the key back, Id is still 0.
        /// </summary>
        internal void Save()
        {
            SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
        }

        /// <summary>
        /// Shared by every instance, which is why SendPropertyChanging carries no property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        private int id;
        private int? parentId;
        private string categoryName;
        private CategoryType categoryType;
        private int? siteId;
        private bool isVisible;
        private bool isLocked;
        private int? createdById;
        private Nullable<bool> _ImageGallery;
        private Nullable<bool> _DefaultFolder;
        private FileManagerMode FileManagerMode;
        private EntitySet<Resource> files;
        private EntitySet<ResourceCategory> _Subfolders;
        /// <summary>
        /// Both EntityRefs start as default (see the constructor). The associations above read
        /// HasLoadedOrAssignedValue from them to decide whether a raw key may still change.
        /// </summary>
        private EntityRef<ResourceCategory> _RootFolder;
        private EntityRef<UserSite> _CreatedBy;

        /// <summary>
        /// Each Changing hook runs before the field is written, so the getter still gives the old
        /// value and AddActionLog records old and new together. The matching Changed hook runs
        /// after PropertyChanged and commits the entry under the same name.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", Id, value);
        }
        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }

        /// <summary>
        /// Called only from the ParentId setter. Changes made through RootFolder write the field
        /// directly and never reach this hook.
        /// </summary>
        private void OnParentIdChanging(int? value)
        {
            AddActionLog("ParentId", ParentId, value);
        }

        private void OnParentIdChanged()
        {
            CommitActionLog("ParentId");
        }

        private void OnCategoryNameChanging(string value)
        {
            AddActionLog("CategoryName", CategoryName, value);
        }

        private void OnCategoryNameChanged()
        {
            CommitActionLog("CategoryName");
        }

        private void OnCategoryTypeChanging(CategoryType value)
        {
            AddActionLog("CategoryType", this.CategoryType, value);
        }

        private void OnCategoryTypeChanged()
        {
            CommitActionLog("CategoryType");
        }

        private void OnSiteIdChanging(int? value)
        {
            AddActionLog("SiteId", SiteId, value);
        }

        private void OnSiteIdChanged()
        {
            CommitActionLog("SiteId");
        }

        private void OnIsVisibleChanging(bool value)
        {
            AddActionLog("IsVisible", IsVisible, value);
        }

        private void OnIsVisibleChanged()
        {
            CommitActionLog("IsVisible");
        }

        private void OnIsLockedChanging(bool value)
        {
            AddActionLog("IsLocked", IsLocked, value);
        }

        private void OnIsLockedChanged()
        {
            CommitActionLog("IsLocked");
        }

        /// <summary>
        /// As with ParentId, assignments through CreatedBy skip this hook and log nothing.
        /// </summary>
        private void OnCreatedByIdChanging(int? value)
        {
            AddActionLog("CreatedById", CreatedById, value);
        }

        private void OnCreatedByIdChanged()
        {
            CommitActionLog("CreatedById");
        }

        private void OnImageGalleryChanging(Nullable<bool> value)
        {
            AddActionLog("ImageGallery", ImageGallery, value);
        }

        private void OnImageGalleryChanged()
        {
            CommitActionLog("ImageGallery");
        }

        private void OnDefaultFolderChanging(Nullable<bool> value)
        {
            AddActionLog("DefaultFolder", DefaultFolder, value);
        }

        private void OnDefaultFolderChanged()
        {
            CommitActionLog("DefaultFolder");
        }

        /// <summary>
        /// Logged under the property name Mode, not under the column name FileManagerMode.
        /// </summary>
        private void OnModeChanging(FileManagerMode value)
        {
            AddActionLog("Mode", Mode, value);
        }

        /// <summary>
        /// Commits the entry that OnModeChanging opened under the same name.
        /// </summary>
        private void OnModeChanged()
        {
            CommitActionLog("Mode");
        }

        #endregion
    }
}
