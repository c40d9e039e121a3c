/*
 * Maps a row of dbo.PageGroups for LINQ to SQL: a named group on one site that owns a set of pages
 * and a set of menus. Attach and detach callbacks keep both of these links two-way. Lookups by id,
 * by site, and of a group's visible pages are cached under keys built from type names and ids, and
 * uncached variants sit alongside them. Save writes the group and then evicts its three keys.
 * Delete removes menu items, then menus, unlinks the pages, removes the group, and then evicts the
 * same keys.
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
	[Table(Name = "dbo.PageGroups")]
	public class PageGroup : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
	{
        /// <summary>
        /// One shared argument is reused for every PropertyChanging event, which carries no
        /// property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _Name;

        private bool _DisplayedOnPages;

        private int siteId;

        private EntitySet<Page> _Pages;

        private EntitySet<Menu> _Menus;

        public PageGroup() 
        {
            // The callbacks point a page or menu added to either set back at this group, and point
            // it at null when it is removed.
            this._Pages = new EntitySet<Page>(attach_Pages, detach_Pages);
            this._Menus = new EntitySet<Menu>(attach_Menus, detach_Menus);
        }

        #region Entities

        /// <summary>
        /// Identity column filled by the database; Save inserts the group only while this is still
        /// 0.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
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

        [Column(Storage = "_DisplayedOnPages", DbType = "Bit NOT NULL")]
        public bool DisplayedOnPages
        {
            get
            {
                return _DisplayedOnPages;
            }
            set
            {
                if ((_DisplayedOnPages != value))
                {
                    this.SendPropertyChanging();
                    this._DisplayedOnPages = value;
                    this.SendPropertyChanged("DisplayedOnPages");
                }
            }
        }
        /// <summary>
        /// UpdateCheck.Never leaves SiteId out of the concurrency check when a changed row is
        /// updated. Save also uses its backing field to build the site list's cache key.
        /// </summary>
        [Column(Storage = "siteId", DbType = "Int NOT NULL", UpdateCheck = UpdateCheck.Never)]
        public int SiteId
        {
            get
            {
                return siteId;
            }
            set
            {
                if ((siteId != value))
                {
                    this.SendPropertyChanging();
                    siteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        /// <summary>
        /// Pages whose PageGroupId equals this Id; Delete walks this set to unlink them.
        /// </summary>
        [Association(Name = "PageGroup_Page", Storage = "_Pages", ThisKey = "Id", OtherKey = "PageGroupId")]
        public EntitySet<Page> Pages
        {
            get
            {
                return this._Pages;
            }
            set
            {
                this._Pages.Assign(value);
            }
        }

        /// <summary>
        /// Menus whose PageGroupId equals this Id; Menu.PageGroup adds itself to and removes itself
        /// from this set.
        /// </summary>
        [Association(Name = "PageGroup_Menu", Storage = "_Menus", ThisKey = "Id", OtherKey = "PageGroupId")]
        public EntitySet<Menu> Menus
        {
            get
            {
                return this._Menus;
            }
            set
            {
                this._Menus.Assign(value);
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

        private void attach_Pages(Page entity)
        {
            this.SendPropertyChanging();
            entity.PageGroup = this;
        }

        private void detach_Pages(Page entity)
        {
            this.SendPropertyChanging();
            entity.PageGroup = null;
        }

        private void attach_Menus(Menu entity)
        {
            this.SendPropertyChanging();
            // Sets the menu's reference, which in turn copies this group's Id into the menu's
            // PageGroupId.
            entity.PageGroup = this;
        }

        private void detach_Menus(Menu entity)
        {
            this.SendPropertyChanging();
            entity.PageGroup = null;
        }

        #endregion

        #region Utility Methods

        public static PageGroup Get(int pageGroupId)
        {
            PageGroup retVal = new PageGroup();
            // Uncached primary-key lookup, used by Delete.
            retVal = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntity<PageGroup, int>(pageGroupId);
            return retVal;
        }

        public static PageGroup GetPageGroupById(int? pageGroupId)
        {
            PageGroup retVal;

            // A null id returns null before any cache key is built.
            if (pageGroupId == null)
                return null;

            CacheUtil cache = new CacheUtil();
            // The nullable id formats like a plain int, so 9 gives a key ending in _9, matching
            // the key that Save and Delete build from Id.
            string key = string.Format("{0}_{1}", typeof(PageGroup).FullName, pageGroupId);
            retVal = cache.GetFromCache(key, () => 
            {
                retVal = DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.GetEntity<PageGroup, int>(pageGroupId.Value);
                return retVal;
            });
            return retVal;
        }

        public static List<PageGroup> GetBySiteId(int siteId)
        {
            List<PageGroup> retVal;

            CacheUtil cache = new CacheUtil();
            // Menu.Delete evicts a key of this same format, so deleting a menu also refreshes its
            // site's group list.
            string key = string.Format("{0}_SiteId_{1}", typeof(PageGroup).FullName, siteId);
            retVal = cache.GetFromCache(key, () => 
            {
                Factory factory = new Factory();
                // Groups are returned sorted by Name.
                retVal = factory.FactoryContext.PageGroups.Where(_ => _.SiteId == siteId).OrderBy(_ => _.Name).ToList();
                return retVal;
            });
            return retVal;
            
        }

        public static List<PageGroup> GetBySiteIdNoCache(int siteId)
        {
            List<PageGroup> retVal;

            Factory factory = new Factory();
            // Same query as GetBySiteId, but read fresh on each call and never stored in the
            // cache.
            retVal = factory.FactoryContext.PageGroups.Where(_ => _.SiteId == siteId).OrderBy(_ => _.Name).ToList();

            return retVal;
        }

        public static List<Page> ListPages(int pageGroupId)
        {           
            CacheUtil cache = new CacheUtil();
            string key = string.Format("{0}_{1}", typeof(List<Page>).FullName, pageGroupId);
            List<Page> retVal = new List<Page>();
            retVal = cache.GetFromCache(key, () => 
            {
                Factory factory = new Factory();
                // Only pages flagged ShowOnGroup are kept, in Position order, under the full name
                // of List<Page> plus the group id.
                retVal = factory.FactoryContext.Pages.Where(_ => _.PageGroupId == pageGroupId && _.ShowOnGroup == true).OrderBy(_ => _.Position).ToList();
                return retVal;
            });
            
            return retVal;
        }

        public void Save()
        {
            Factory factory = new Factory();
            // Only a group with Id 0 is queued for insert.
            if (this.Id == 0)
                factory.FactoryContext.PageGroups.InsertOnSubmit(this);

            DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();            
      

            CacheUtil cache = new CacheUtil();
            string key = string.Format("{0}_{1}", typeof(List<Page>).FullName, this.Id);
            cache.RemoveFromCache(key);

            // Built from the field behind SiteId, in the same format GetBySiteId reads.
            key = string.Format("{0}_SiteId_{1}", typeof(PageGroup).FullName, this.siteId);
            cache.RemoveFromCache(key);

            key = string.Format("{0}_{1}", typeof(PageGroup).FullName, this.Id);
            cache.RemoveFromCache(key);
        }

        public static void Delete(int pageGroupId, int siteId)
        {
            PageGroup pageGroup = Get(pageGroupId);
            if (pageGroup == null)
                return;

            if (pageGroup != null)
            {
                // Each menu's items are removed and submitted before the menu is removed, and all
                // menus are submitted before the group, so no child row refers to a deleted
                // parent.
                foreach (Menu menu in pageGroup.Menus)
                {
                    foreach (MenuItem menuItem in menu.MenuItems)
                    {
                        DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(menuItem);
                    }
                    DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
                    DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(menu);
                }
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();

                foreach (Page page in pageGroup.Pages)
                {
                    // Pages are kept rather than deleted: their group key is cleared and each page
                    // is saved before the group row is removed.
                    page.PageGroupId = null;
                    page.Save();
                }

                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.Remove(pageGroup);
                DataCore.Factory<CMS.Data.DataContext.DataCMSDataContext>.SubmitChanges();
            }

            // The cache is cleared once the deletes are submitted, so a read in between cannot
            // cache the group again.
            CacheUtil cache = new CacheUtil();
            // The deleted object still carries its Id, which builds the same keys Save evicts.
            string key = string.Format("{0}_{1}", typeof(List<Page>).FullName, pageGroup.Id);
            cache.RemoveFromCache(key);

            key = string.Format("{0}_SiteId_{1}", typeof(PageGroup).FullName, siteId);
            cache.RemoveFromCache(key);

            key = string.Format("{0}_{1}", typeof(PageGroup).FullName, pageGroup.Id);
            cache.RemoveFromCache(key);
        }

        #endregion
    }
}
