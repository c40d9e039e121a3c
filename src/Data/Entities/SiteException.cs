/*
 * Maps dbo.SiteException rows, each pairing one site with one portal, to a LINQ to SQL entity;
 * Portal.ListBySite and Portal.Advertise leave out any site and portal pair that has such a row.
 * Two key and reference pairs, SiteId with Site and PortalId with Portal, are kept in step by the
 * setters. The reference setters rewrite the key and the other side's SiteExceptions set, and the
 * key setters refuse a change once a reference is attached. Static helpers look rows up by id or
 * by site and portal, list them for binding from either side, delete by id and save.
 */
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using DataCore;
    using System.Collections;

    [Table(Name = "dbo.SiteException")]
    public class SiteException : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {

        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _SiteId;

        private int _PortalId;

        private EntityRef<Portal> _Portal;

        private EntityRef<Site> _Site;


        public SiteException()
        {
            // Both references start empty, with nothing loaded or assigned, so SiteId and PortalId
            // can be set directly on a new row.
            _Portal = default;
            _Site = default;
        }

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

        [Column(Storage = "_SiteId", DbType = "Int NOT NULL")]
        public int SiteId
        {
            get
            {
                return _SiteId;
            }
            set
            {
                if ((_SiteId != value))
                {
                    // Once a Site is loaded or assigned, it owns SiteId, and changes must go
                    // through the Site property. With Site 3 attached, SiteId = 8 throws and
                    // SiteId = 3 is ignored.
                    if (_Site.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    _SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [Column(Storage = "_PortalId", DbType = "Int NOT NULL")]
        public int PortalId
        {
            get
            {
                return _PortalId;
            }
            set
            {
                if ((_PortalId != value))
                {
                    // The same rule holds for PortalId: it can be set directly only while no
                    // Portal is loaded or assigned.
                    if (_Portal.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    _PortalId = value;
                    this.SendPropertyChanged("PortalId");
                }
            }
        }

        [Association(Name = "Portal_SiteException", Storage = "_Portal", ThisKey = "PortalId", OtherKey = "Id", IsForeignKey = true)]
        public Portal Portal
        {
            get
            {
                return _Portal.Entity;
            }
            set
            {
                Portal previousValue = _Portal.Entity;
                // The setter skips when the same portal is already attached, which ends the round
                // trip started by the Add below through the portal's attach callback.
                if (((previousValue != value)
                            || (_Portal.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before Remove, so the nested Portal = null call
                        // from the detach callback sees no previous portal and does not try to
                        // remove this row a second time.
                        _Portal.Entity = null;
                        previousValue.SiteExceptions.Remove(this);
                    }
                    _Portal.Entity = value;
                    if ((value != null))
                    {
                        value.SiteExceptions.Add(this);
                        // The key field is written directly because the reference now has an
                        // assigned value and the PortalId setter would throw. Attaching portal 6
                        // leaves PortalId 6.
                        _PortalId = value.Id;
                    }
                    else
                    {
                        // Detaching resets PortalId to 0.
                        _PortalId = default;
                    }
                    this.SendPropertyChanged("Portal");
                }
            }
        }

        [Association(Name = "Site_SiteException", Storage = "_Site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return _Site.Entity;
            }
            set
            {
                Site previousValue = _Site.Entity;
                if (((previousValue != value)
                            || (_Site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        _Site.Entity = null;
                        // The Site side follows the same order as Portal: clear the reference,
                        // leave the old site's set, assign, join the new set, then copy Site.Id
                        // into the key, or 0 when cleared.
                        previousValue.SiteExceptions.Remove(this);
                    }
                    _Site.Entity = value;
                    if ((value != null))
                    {
                        value.SiteExceptions.Add(this);
                        _SiteId = value.Id;
                    }
                    else
                    {
                        _SiteId = default;
                    }
                    this.SendPropertyChanged("Site");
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




        public static SiteException GetSiteExceptionById(int siteExId)
        {

            var db = new Factory();
            // SingleOrDefault on the key gives the row or null.
            return db.FactoryContext.SiteExceptions.Where(p => p.Id.Equals(siteExId)).SingleOrDefault();

        }
        public static SiteException GetSiteExceptionBySiteandPortal(int siteId , int portalId)
        {

            var db = new Factory();
            // Returns null when the pair has no row. SingleOrDefault throws
            // InvalidOperationException if more than one row holds the same pair.
            return db.FactoryContext.SiteExceptions.Where(p => p.SiteId.Equals(siteId) && p.PortalId.Equals(portalId)).SingleOrDefault();

        }


        public static void DelSiteExceptionById(int iId)
        {

            var SiteExceptionObj = GetSiteExceptionById(iId);
            // An unknown id is ignored instead of raising an error.
            if (SiteExceptionObj != null)
            {
                Factory<DataCMSDataContext>.Remove(SiteExceptionObj);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }
        public static IEnumerable SiteExceptionsByPortalId(int portalId)
        {
     
            var db = new Factory();
            // The projection reads Site.Name, which LINQ to SQL folds into the same query as a
            // join. ToList runs it now, and the anonymous rows are returned as IEnumerable.
            return db.FactoryContext.SiteExceptions.Where(s => s.PortalId.Equals(portalId))
                .Select(s => new
                {
                    s.Id,
                    s.SiteId,
                    s.PortalId,
                    s.Site.Name
                }).ToList();
        }
        public static IEnumerable SiteExceptionsBySiteId(int siteId)
        {

            var db = new Factory();
            // The portal's name is exposed as Name, so rows from either listing bind the same Name
            // property.
            return db.FactoryContext.SiteExceptions.Where(s => s.SiteId.Equals(siteId))
                .Select(s => new
                {
                    s.Id,
                    s.PortalId,
                    Name=s.Portal.Name
                }).ToList();
        }


        public static void SaveorUpdateSiteException(int iId, int siteId, int portalId)
        {
            // The returned entity gets both keys through the key setters. These throw
            // ForeignKeyReferenceAlreadyHasValueException if its Site or Portal reference is
            // already loaded or assigned and the value changes.
            var siteObj = Factory<DataCMSDataContext>.GetEntityOrNew<SiteException, int>(iId);
            siteObj.SiteId = siteId;
            siteObj.PortalId = portalId;
            Factory<DataCMSDataContext>.SubmitChanges();
        }

    }
}
