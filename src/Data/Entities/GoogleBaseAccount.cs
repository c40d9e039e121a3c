/*
 * Maps one row of dbo.GoogleBaseAccount, keyed by site, to a LINQ to SQL entity that holds a feed
 * name, FTP login, last export time, an integer Google id and an active flag. Every setter raises
 * PropertyChanging before writing its field and PropertyChanged after it, and the data context
 * tracks edits through these events. The Site association and the SiteId key are kept in step:
 * setting Site rewrites the key and the Site's back-reference to this account, while SiteId
 * refuses a change once a Site is attached. GetBySiteId reads one account, and Save and Delete
 * push work through Factory<DataCMSDataContext>.SubmitChanges.
 */
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.ComponentModel;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Linq;
    using System.Xml.Linq;
    using Data;


    [Table(Name = "dbo.GoogleBaseAccount")]
    public class GoogleBaseAccount : INotifyPropertyChanging, INotifyPropertyChanged
    {
        /// <summary>
        /// One shared instance with an empty property name is reused for every PropertyChanging
        /// event, so listeners learn that the entity is about to change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _SiteId;

        private string _FeedName;

        private string _FtpUser;

        private string _FtpPassword;

        private DateTime _LastExport;

        private int _GoogleId;

        private bool _Active;

        private EntityRef<Site> _Site;

        public GoogleBaseAccount()
        {
            // An EntityRef left at its default holds nothing loaded or assigned, so SiteId can be
            // set freely until a Site is attached or fetched.
            _Site = default;
        }

        [Column(Storage = "_SiteId", DbType = "Int NOT NULL", IsPrimaryKey = true)]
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
                    // Once a Site is loaded or assigned, it owns the key, and changes must go
                    // through the Site property. With Site 5 attached, SiteId = 7 throws, while
                    // SiteId = 5 does nothing because the values match.
                    if (_Site.HasLoadedOrAssignedValue)
                    {
                        throw new ForeignKeyReferenceAlreadyHasValueException();
                    }
                    // PropertyChanging comes before the write so that a context tracking through
                    // INotifyPropertyChanging can record the original value first. Assigning an
                    // unchanged value raises neither event.
                    this.SendPropertyChanging();
                    _SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [Column(Storage = "_FeedName", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string FeedName
        {
            get
            {
                return _FeedName;
            }
            set
            {
                if ((_FeedName != value))
                {
                    this.SendPropertyChanging();
                    _FeedName = value;
                    this.SendPropertyChanged("FeedName");
                }
            }
        }

        [Column(Storage = "_FtpUser", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string FtpUser
        {
            get
            {
                return _FtpUser;
            }
            set
            {
                if ((_FtpUser != value))
                {
                    this.SendPropertyChanging();
                    _FtpUser = value;
                    this.SendPropertyChanged("FtpUser");
                }
            }
        }

        [Column(Storage = "_FtpPassword", DbType = "NVarChar(128) NOT NULL", CanBeNull = false)]
        public string FtpPassword
        {
            get
            {
                return _FtpPassword;
            }
            set
            {
                if ((_FtpPassword != value))
                {
                    this.SendPropertyChanging();
                    _FtpPassword = value;
                    this.SendPropertyChanged("FtpPassword");
                }
            }
        }

        /// <summary>
        /// SQL Server datetime starts at 1753, so a LastExport left at DateTime.MinValue cannot be
        /// stored.
        /// </summary>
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

        [Column(Storage = "_GoogleId", DbType = "Int NOT NULL")]
        public int GoogleId
        {
            get
            {
                return _GoogleId;
            }
            set
            {
                if ((_GoogleId != value))
                {
                    this.SendPropertyChanging();
                    _GoogleId = value;
                    this.SendPropertyChanged("GoogleId");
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

        [Association(Name = "Site_GoogleBaseAccount", Storage = "_Site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return _Site.Entity;
            }
            set
            {
                var previousValue = _Site.Entity;
                // The setter runs when the target differs or nothing is loaded or assigned yet. If
                // the Site side calls back with this same Site, the setter returns at once instead
                // of looping.
                if (((previousValue != value)
                            || (_Site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old Site's GoogleBaseAccount is set
                        // to null, so whatever that call runs already finds this account detached.
                        _Site.Entity = null;
                        previousValue.GoogleBaseAccount = null;
                    }
                    _Site.Entity = value;
                    if ((value != null))
                    {
                        value.GoogleBaseAccount = this;
                        // The key field is written directly because _Site now has an assigned
                        // value and the SiteId setter would throw. Attaching a Site with Id 9
                        // leaves SiteId 9.
                        _SiteId = value.Id;
                    }
                    else
                    {
                        // Clearing Site resets the key to 0.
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





        public static GoogleBaseAccount GetBySiteId(int siteId)
        {
            var db = new Factory();
            // A new Factory is made per call. SiteId is the key, so SingleOrDefault yields the one
            // match, or null when the site has no account.
            return db.FactoryContext.GoogleBaseAccounts.Where(a => a.SiteId == siteId).SingleOrDefault();

        }

        public void Save(bool isNew)
        {

            // Only a new entity is queued for insertion. For an existing one, only SubmitChanges
            // runs, writing whatever changes have been tracked.
            if (isNew)
            {
            var db = new Factory();

                db.FactoryContext.GoogleBaseAccounts.InsertOnSubmit(this);
            }
            Factory<DataCMSDataContext>.SubmitChanges();

        }

        public void Delete()
        {
            Factory<DataCMSDataContext>.Remove(this);
            Factory<DataCMSDataContext>.SubmitChanges();
        }

    }

}
