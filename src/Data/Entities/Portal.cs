/*
 * Maps dbo.Portals rows to a LINQ to SQL entity with a name, URL, last export time, logo resource
 * id, active flag and default filter text, plus the set of SiteException rows that exclude sites
 * from the portal. Setters raise change events for tracking, and the SiteExceptions set keeps each
 * member's Portal reference in step through attach and detach callbacks. Static helpers list, look
 * up, bind and save portals, and ListBySite returns the active portals a site has not been
 * excluded from. Advertise walks the advertising-enabled sites that have no exception for this
 * portal and reads their per-site settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Xml.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.Data;
using ralmeVio.DataCore;
using ralmeVio.Log;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.Portals")]
    public class Portal : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;


        private string _Name;

        private string _URL;

        private DateTime _LastExport;

        private int _LogoResourceId;

        private bool _Active;

        private string _DefaultFilter;

        private EntitySet<SiteException> _SiteExceptions;

        public Portal()
        {
             // The callbacks run whenever an item enters or leaves the set. Adding a SiteException
             // here therefore also sets its Portal, and removing one clears it.
             _SiteExceptions = new EntitySet<SiteException>(new Action<SiteException>(this.attach_SiteExceptions), new Action<SiteException>(this.detach_SiteExceptions));
         
        }

        /// <summary>
        /// The database generates Id, and AutoSync.OnInsert copies it back after insertion, so a
        /// portal not yet submitted has Id 0.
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
                    _Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_Name", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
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
                    _Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_URL", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string URL
        {
            get
            {
                return _URL;
            }
            set
            {
                if ((_URL != value))
                {
                    this.SendPropertyChanging();
                    _URL = value;
                    this.SendPropertyChanged("URL");
                }
            }
        }

        [Column(Storage = "_LastExport", DbType = "DateTime NOT NULL")]
        public DateTime LastExport
        {
            get
            {
                return _LastExport;
            }
            set
            {
                if ((_LastExport != value))
                {
                    this.SendPropertyChanging();
                    _LastExport = value;
                    this.SendPropertyChanged("LastExport");
                }
            }
        }

        [Column(Storage = "_LogoResourceId", DbType = "Int NOT NULL")]
        public int LogoResourceId
        {
            get
            {
                return _LogoResourceId;
            }
            set
            {
                if ((_LogoResourceId != value))
                {
                    this.SendPropertyChanging();
                    _LogoResourceId = value;
                    this.SendPropertyChanged("LogoResourceId");
                }
            }
        }

        [Column(Storage = "_Active", DbType = "Bit NOT NULL")]
        public bool Active
        {
            get
            {
                return _Active;
            }
            set
            {
                if ((_Active != value))
                {
                    this.SendPropertyChanging();
                    _Active = value;
                    this.SendPropertyChanged("Active");
                }
            }
        }

        [Column(Storage = "_DefaultFilter", DbType = "NVarChar(400) NOT NULL", CanBeNull = false)]
        public string DefaultFilter
        {
            get
            {
                return _DefaultFilter;
            }
            set
            {
                if ((_DefaultFilter != value))
                {
                    this.SendPropertyChanging();
                    _DefaultFilter = value;
                    this.SendPropertyChanged("DefaultFilter");
                }
            }
        }

        /// <summary>
        /// One portal maps to many SiteException rows, matched on SiteException.PortalId =
        /// Portal.Id; this side holds no key.
        /// </summary>
        [Association(Name = "Portal_SiteException", Storage = "_SiteExceptions", ThisKey = "Id", OtherKey = "PortalId")]
        public EntitySet<SiteException> SiteExceptions
        {
            get
            {
                return _SiteExceptions;
            }
            set
            {
                // Assign replaces the current contents with the given items rather than swapping
                // the set, so the attach and detach callbacks run for the members added and
                // removed.
                _SiteExceptions.Assign(value);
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



        private void attach_SiteExceptions(SiteException entity)
        {
            // When SiteException.Portal is set, that setter assigns its reference before adding
            // the row to this set. The nested entity.Portal = this made here then finds the same
            // portal already attached and returns, which ends the round trip.
            this.SendPropertyChanging();
            entity.Portal = this;
        }

        private void detach_SiteExceptions(SiteException entity)
        {
            // Setting Portal to null on an item leaving the set clears its reference and, through
            // the SiteException setter, resets its PortalId to 0.
            this.SendPropertyChanging();
            entity.Portal = null;
        }


        public static List<Portal> GetPortalsNoCache()
        {
            return Factory<DataCMSDataContext>.List<Portal>();
            
        }

        public static void SaveOrUpdatePortal(int id, string Name, string Url, DateTime data, int LogoId, bool active, string filter)
        {
            // Every mapped column except Id is overwritten on the entity that GetEntityOrNew
            // returns for id, and then one SubmitChanges writes them. The data argument becomes
            // LastExport.
            var portalObj = Factory<DataCMSDataContext>.GetEntityOrNew<Portal, int>(id);
            portalObj.Name = Name;
            portalObj.URL = Url;
            portalObj.LastExport = data;
            portalObj.LogoResourceId = LogoId;
            portalObj.Active = active;
            portalObj.DefaultFilter = filter;
            Factory<DataCMSDataContext>.SubmitChanges();
        }


        public static IEnumerable  BindPortals()
        {
            var db = new Factory();
            // Each portal is projected to an anonymous Name and Id pair, with Id turned into a
            // string (12 becomes "12"). ToArray runs the query now, and the result is typed
            // IEnumerable because the element type has no name.
            return db.FactoryContext.Portals
                            .Select(s => new
                            {
                                s.Name,
                                Id = s.Id.ToString()
                            }).ToArray();
        }

        public static IEnumerable ListBySite(int siteId)
        {
            var db = new Factory();
            
           
            // Keeps active portals that have no SiteException row for siteId, so an exception
            // works as an opt-out. If site 4 has an exception for portal 2, portal 2 is left out
            // for site 4 but still listed for other sites.
            return db.FactoryContext.Portals.Where(p => Enumerable.Where(p.SiteExceptions,se=>se.SiteId == siteId).Any() == false && p.Active).ToList();

            }

        public static Portal GetPortalById( int portalId)
        {
            var db = new Factory();
            // Id is the key, so the result is the single match or null.
            return db.FactoryContext.Portals.Where(p => p.Id.Equals(portalId)).SingleOrDefault();

        }


        public void Advertise(XStreamingElement root, FormatFeedSerialize formatFeed)
        {
            // An inactive portal advertises nothing.
            if(!Active) return;

            var db = new Factory();
            // Selects sites with EnableAdvertising set and no SiteException for this portal, the
            // same opt-out rule ListBySite applies from the site side. ToList loads them all
            // before the loop.
            var li = db.FactoryContext.Sites.Where(s => s.EnableAdvertising  &&Enumerable.Where(s.SiteExceptions,se=>se.PortalId.Equals(Id)).Any()==false).ToList();
            foreach (var site in li)
            {

                string adminSql = SiteExtensions.Key(site.Settings, "AdminEditListings");
                string retsConnection = SiteExtensions.Key(site.Settings, "syriVo_RETSConnectionString");
                string resoFilter = DefaultFilter;

                string wh = "";

                if (!String.IsNullOrEmpty(adminSql) && ! String.IsNullOrEmpty(resoFilter))
                    wh = String.Format("({0} And {1})", adminSql, resoFilter);
                else
                {
                    if (!string.IsNullOrEmpty(adminSql))
                        wh = adminSql;

                    if (!String.IsNullOrEmpty(resoFilter))
                        wh = resoFilter;


                }


                if (!String.IsNullOrEmpty(retsConnection))
                {


                }
            }

        }

    }
}
