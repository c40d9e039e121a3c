/*
 * Maps a row of dbo.Menus for LINQ to SQL and keeps both sides of its links in step. A menu owns a
 * set of MenuItem rows and points to one PageGroup, and setting either side updates the other
 * along with the PageGroupId key. Each setter raises PropertyChanging before a real change and
 * PropertyChanged after it. The static helpers read through the shared generic factory or a new
 * Factory context and cache lists under keys built from a type's full name and an id. Save and
 * Delete evict those same keys around their writes.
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
    [Table(Name = "dbo.Menus")]
    public class Menu : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared argument with an empty property name is reused by every PropertyChanging
        /// event, so raising it names no property and allocates nothing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _Name;

        private int _PageGroupId;

        private EntitySet<MenuItem> _MenuItems;

        private EntityRef<PageGroup> _PageGroup;

        public Menu()
        {
            // The callbacks make the set two-way: adding an item to MenuItems runs
            // attach_MenuItems, which points the item's Menu back at this menu, and removing one
            // runs detach_MenuItems.
            this._MenuItems = new EntitySet<MenuItem>(attach_MenuItems, detach_MenuItems);
            this._PageGroup = default(EntityRef<PageGroup>);
        }

        #region Entities

        /// <summary>
        /// The database generates this value on insert, and it is synced back into the object then;
        /// Save treats 0 as a menu not yet stored.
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

        [Column(Storage = "_Name", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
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
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_PageGroupId", DbType = "Int NOT NULL")]
        public int PageGroupId
        {
            get
            {
                return _PageGroupId;
            }
            set
            {
                if ((_PageGroupId != value))
                {
                    // Once the PageGroup reference is loaded or assigned, the key may only change
                    // through the PageGroup property, so setting it here throws rather than let
                    // key and reference disagree.
                    if (_PageGroup.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._PageGroupId = value;
                    this.SendPropertyChanged("PageGroupId");
                }
            }
        }        

        [Association(Name = "Menu_MenuItem", Storage = "_MenuItems", ThisKey = "Id", OtherKey = "MenuId")]
        public EntitySet<MenuItem> MenuItems
        {
            get
            {
                return this._MenuItems;
            }
            set
            {
                this._MenuItems.Assign(value);
            }
        }

        [Association(Name = "PageGroup_Menu", Storage = "_PageGroup", ThisKey = "PageGroupId", OtherKey = "Id", IsForeignKey = true)]
        public PageGroup PageGroup
        {
            get
            {
                return this._PageGroup.Entity;
            }
            set
            {
                PageGroup previousValue = this._PageGroup.Entity;
                // The second test lets the body run even when the value is unchanged but the
                // reference was never loaded or assigned. For example, assigning null to a new
                // menu still marks the reference as assigned and sets the key to 0.
                if (((previousValue != value)
                            || (this._PageGroup.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove so that detach_Menus, which sets
                        // PageGroup to null, finds both the old and new value null and returns
                        // instead of recursing.
                        this._PageGroup.Entity = null;
                        previousValue.Menus.Remove(this);
                    }
                    // The reference is set before Add for the same reason: attach_Menus assigns
                    // this group back to PageGroup, which then matches the stored value and does
                    // nothing.
                    this._PageGroup.Entity = value;
                    if ((value != null))
                    {
                        value.Menus.Add(this);
                        // Copies the group's Id into the key, so a menu linked to group 4 gets
                        // PageGroupId 4; clearing the reference sets it to 0.
                        this._PageGroupId = value.Id;
                    }
                    else
                    {
                        this._PageGroupId = default(int);
                    }
                    this.SendPropertyChanged("PageGroup");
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

        #region Assoc Methods

        private void attach_MenuItems(MenuItem entity)
        {
            // Announces a change on this menu before the item's Menu setter moves the item, which
            // also rewrites the item's MenuId.
            this.SendPropertyChanging();
            entity.Menu = this;
        }

        private void detach_MenuItems(MenuItem entity)
        {
            this.SendPropertyChanging();
            entity.Menu = null;
        }

        #endregion

        #region Utility Methods

        public static Menu Get(int menuId)
        {
            Menu retVal = new Menu();
            // Looks the menu up by primary key through the shared generic factory; Delete checks
            // the result for null.
            retVal = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntity<Menu, int>(menuId);
            return retVal;
        }

        public static List<Menu> ListByPageGroup(int pageGroupId)
        {
            CacheUtil cache = new CacheUtil();
            // The key is the full name of List<Menu>, an underscore and the group id, so group 7
            // gives a key ending in _7; Save and Delete remove this same key.
            string key = string.Format("{0}_{1}", typeof(List<Menu>).FullName, pageGroupId.ToString());
            List<Menu> retVal = new List<Menu>();
            retVal = cache.GetFromCache(key, () => 
            {
                Factory factory = new Factory();
                retVal = factory.FactoryContext.Menus.Where(menu => menu.PageGroupId == pageGroupId).ToList();
                return retVal;
            });
            return retVal;
        }

        public List<MenuItem> Items
        {
            get
            {
                CacheUtil cache = new CacheUtil();
                // This key has the same format as the one in MenuItem.List, so both read one
                // cached list per menu, and MenuItem.Save evicts it.
                string key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, this.Id.ToString());
                List<MenuItem> retVal = new List<MenuItem>();
                retVal = cache.GetFromCache(key, () => 
                {
                    Factory factory = new Factory();
                    retVal = factory.FactoryContext.MenuItems.Where(menuItem => menuItem.MenuId == this.Id).ToList();
                    return retVal;
                });
                return retVal;
            }
        }

        public void Save()
        {
            Factory factory = new Factory();
            // An Id of 0 means the row was never stored, so only then is the menu queued for
            // insert; otherwise the submit writes the changes the context tracked.
            if (Id == 0)
                factory.FactoryContext.Menus.InsertOnSubmit(this);

            DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();

            // Both cached lists that depend on this menu are evicted after the submit, so the next
            // read queries again.
            CacheUtil cache = new CacheUtil();
            string key = string.Format("{0}_{1}", typeof(List<Menu>).FullName, this.PageGroupId.ToString());
            cache.RemoveFromCache(key);

            key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, this.Id.ToString());
            cache.RemoveFromCache(key);
        }

        public static void Delete(int menuId, int siteId)
        {
            Menu menu = Get(menuId);
            if (menu == null)
                return;

            CacheUtil cache = new CacheUtil();
            string key = string.Format("{0}_{1}", typeof(List<Menu>).FullName, menu.PageGroupId.ToString());
            cache.RemoveFromCache(key);

            // This is the site's group list as PageGroup.GetBySiteId caches it; siteId is used
            // only to build this key.
            key = string.Format("{0}_SiteId_{1}", typeof(PageGroup).FullName,siteId);
            cache.RemoveFromCache(key);

            // The menu's own item list, as Items reads it.
            key = string.Format("{0}_{1}", typeof(List<MenuItem>).FullName, menu.Id.ToString());
            cache.RemoveFromCache(key);

            if (menu != null)
            {
                // Items are removed and submitted before the menu itself, so no item row still
                // refers to the menu when its row is deleted.
                foreach (MenuItem menuItem in menu.MenuItems)
                {
                    DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(menuItem);
                }
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();

                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(menu);
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
            }
        }
        #endregion
    }
}
