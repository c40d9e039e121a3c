/*
 * Maps a row of dbo.MenuItems for LINQ to SQL. Each row is a menu entry with a title, an optional
 * weight and external link, a page key and a menu key. The Menu property keeps the item and its
 * menu's MenuItems set in step and copies the menu's Id into MenuId, while Page sets only the
 * reference and PageId. A menu's items are cached under the same key Menu.Items uses, and Save,
 * Delete and DeleteByPageId evict it by MenuId. PageToOpen caches its page under a separate key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Linq;
using ralmeVio.DataCore;
using ralmeVio.Log;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.MenuItems")]
    public class MenuItem : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared argument is reused for every PropertyChanging event, which carries no
        /// property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _MenuId;

        private int? _Weight;

        private string _Title;

        private string _ExternalLink;

        private int _PageId;

        private EntityRef<Page> _Page;

        private EntityRef<Menu> _Menu;

        public MenuItem()
        {
            this._Page = default(EntityRef<Page>);
            this._Menu = default(EntityRef<Menu>);
        }

        #region Entities

        /// <summary>
        /// The database sets this on insert; Save inserts the item only while it is still 0.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if ((_Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_MenuId", DbType = "Int NOT NULL")]
        public int MenuId
        {
            get
            {
                return _MenuId;
            }
            set
            {
                if ((_MenuId != value))
                {
                    // While the Menu reference is loaded or assigned, MenuId may only change
                    // through Menu, so this throws rather than let the key and reference differ.
                    if (_Menu.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._MenuId = value;
                    this.SendPropertyChanged("MenuId");
                }
            }
        }

        /// <summary>
        /// The property and the column are both nullable, so an item may have no weight.
        /// </summary>
        [Column(Storage = "_Weight", DbType = "Int")]
        public int? Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                if ((this._Weight != value))
                {
                    this.SendPropertyChanging();
                    this._Weight = value;
                    this.SendPropertyChanged("Weight");
                }
            }
        }

        /// <summary>
        /// The column is NOT NULL and holds at most 50 characters.
        /// </summary>
        [Column(Storage = "_Title", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if ((_Title != value))
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Nullable column of up to 128 characters.
        /// </summary>
        [Column(Storage = "_ExternalLink", DbType = "NVarChar(128)")]
        public string ExternalLink
        {
            get
            {
                return _ExternalLink;
            }
            set
            {
                if ((_ExternalLink != value))
                {
                    this.SendPropertyChanging();
                    this._ExternalLink = value;
                    this.SendPropertyChanged("ExternalLink");
                }
            }
        }

        [Column(Storage = "_PageId", DbType = "Int NOT NULL")]
        public int PageId
        {
            get
            {
                return _PageId;
            }
            set
            {
                if ((_PageId != value))
                {
                    // Same guard as MenuId: once the Page reference is set, PageId follows it and
                    // cannot be set directly.
                    if (_Page.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PageId = value;
                    this.SendPropertyChanged("PageId");
                }
            }
        }

        [Association(Name = "Page_MenuItem", Storage = "_Page", ThisKey = "PageId", OtherKey = "Id", IsForeignKey = true)]
        public Page Page
        {
            get
            {
                return this._Page.Entity;
            }
            set
            {
                // Unlike the Menu setter, this one touches no collection on the page, so only this
                // item's side of the link changes.
                if ((this._Page.Entity != value))
                {
                    this.SendPropertyChanging();
                    this._Page.Entity = value;
                    // The key follows the reference, as the PageId setter cannot once it is set.
                    this._PageId = value != null ? value.Id : default(int);
                    this.SendPropertyChanged("Page");
                }
            }
        }

        [Association(Name = "Menu_MenuItem", Storage = "_Menu", ThisKey = "MenuId", OtherKey = "Id", IsForeignKey = true)]
        public Menu Menu
        {
            get
            {
                return this._Menu.Entity;
            }
            set
            {
                Menu previousValue = this._Menu.Entity;
                // The body runs on a real change, or when the reference has not yet been loaded or
                // assigned, so a first assignment of null still marks the reference and sets
                // MenuId to 0.
                if (((previousValue != value)
                    || (this._Menu.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Clearing the reference first means the detach callback's assignment of
                        // null finds nothing to change and stops, which avoids a loop between the
                        // item and the set.
                        this._Menu.Entity = null;
                        previousValue.MenuItems.Remove(this);
                    }
                    this._Menu.Entity = value;
                    if ((value != null))
                    {
                        // The reference is already set, so the attach callback's assignment of the
                        // same menu does nothing; MenuId then takes the menu's Id, for example 3
                        // for menu 3.
                        value.MenuItems.Add(this);
                        this._MenuId = value.Id;
                    }
                    else
                    {
                        this._MenuId = default(int);
                    }
                    this.SendPropertyChanged("Menu");
                }
            }
        }
        
        #endregion

        #region Notify Methods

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

        #endregion

        #region Utility Methods

        public static MenuItem Get(int menuItemId)
        {
            MenuItem retVal = new MenuItem();
            // Looks the item up by primary key through the shared generic factory; Delete treats a
            // null result as nothing to delete.
            retVal = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntity<MenuItem, int>(menuItemId);
            return retVal;
        }

        public static List<MenuItem> ListByPageId(int pageId)
        {
            Factory factory = new Factory();
            // Reads through a new Factory context with no caching, so DeleteByPageId works on the
            // rows as read at that moment.
            List<MenuItem> retVal = factory.FactoryContext.MenuItems.Where(_ => _.PageId == pageId).ToList();

            return retVal;
        }

        public static List<MenuItem> List(int menuId)
        {
            CacheUtil cache = new CacheUtil();
            // Same key as Menu.Items: the full name of List<MenuItem>, an underscore and the menu
            // id. Save, Delete and DeleteByPageId evict it using the item's MenuId.
            string key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, menuId.ToString());
            List<MenuItem> retVal = new List<MenuItem>();
            retVal = cache.GetFromCache(key, () => 
            {
                Factory factory = new Factory();
                retVal = factory.FactoryContext.MenuItems.Where(_ => _.MenuId == menuId).ToList();
                return retVal;
            });
            return retVal;
        }

        public Page PageToOpen
        {
            get
            {
                CacheUtil cache = new CacheUtil();
                // The key holds both ids, so item 5 pointing at page 12 gives MenuItem5_Page:12,
                // and a changed PageId leads to a different key; none of the methods shown evict
                // it.
                string key = string.Format("MenuItem{0}_Page:{1}", this.Id, this.PageId);
                Page retVal = new Page();
                retVal = cache.GetFromCache(key, () => 
                {
                    Factory factory = new Factory();
                    // SingleOrDefault yields null when no page has that Id and throws if more than
                    // one does.
                    retVal = factory.FactoryContext.Pages.Where(page => page.Id == this.PageId).SingleOrDefault();
                    return retVal;
                });
                return retVal;
            }
        }

        public void Save()
        {
            Factory factory = new Factory();
            // Only an item with Id 0 is queued for insert; an existing item is written by the
            // submit from its tracked changes.
            if (Id == 0)
                factory.FactoryContext.MenuItems.InsertOnSubmit(this);

            DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();

            CacheUtil cache = new CacheUtil();
            // The key is built after the submit from the item's current MenuId.
            string key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, this.MenuId.ToString());
            cache.RemoveFromCache(key);
        }

        public static void Delete(int menuItemId)
        {
            MenuItem menuItem = Get(menuItemId);
            if (menuItem == null)
                return;

            CacheUtil cache = new CacheUtil();
            // The key is taken from the loaded item before the item is removed, since its MenuId
            // identifies the cached list.
            string key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, menuItem.MenuId.ToString());
            cache.RemoveFromCache(key);

            
            if (menuItem != null)
            {
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(menuItem);
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
            }
        }

        public static void DeleteByPageId(int pageId)
        {
            List<MenuItem> menuItems = ListByPageId(pageId);
            // Each item evicts its own menu's list and is removed and submitted on its own, so
            // items spread over several menus clear each of those keys.
            foreach (MenuItem item in menuItems)
            {
                CacheUtil cache = new CacheUtil();
                string key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, item.MenuId.ToString());
                cache.RemoveFromCache(key);


                if (item != null)
                {
                    DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(item);
                    DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
                }
            }
        }
        #endregion
    }
}
