/*
 * Maps redirect rows for LINQ to SQL. Each column setter does nothing when the value is unchanged.
 * Otherwise it raises PropertyChanging before writing the field and PropertyChanged after, which
 * is how a DataContext tracking the object learns that it must update it. SiteId and Site are two
 * views of one foreign key. The Site setter keeps SiteId and the Site's RedirectRules collection
 * in step. SiteId refuses a new value once a Site is loaded or assigned, so in that state the link
 * must be changed through Site.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.RedirectRules: on one Site, requests for FromUrl are sent on to ToUrl.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.RedirectRules")]
    public class RedirectRule : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared instance with an empty property name serves every PropertyChanging call,
        /// since that event only says the entity is about to change, not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _SiteId;

        private string _FromUrl;

        private string _ToUrl;

        private EntityRef<Site> _Site;

        public RedirectRule()
        {
            // A default EntityRef is neither loaded nor assigned, so the SiteId setter accepts new
            // values until Site is loaded or set.
            this._Site = default(EntityRef<Site>);
        }

        /// <summary>
        /// The database makes the identity value, and AutoSync.OnInsert copies it back into Id when
        /// the insert is submitted, so a new rule has Id 0 until then.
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
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SiteId", DbType = "Int NOT NULL")]
        public int SiteId
        {
            get
            {
                return this._SiteId;
            }
            set
            {
                if ((this._SiteId != value))
                {
                    // Once Site holds an entity, changing the raw key alone would leave the key
                    // and the reference disagreeing, so this throws instead.
                    if (this._Site.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._SiteId = value;
                    this.SendPropertyChanged("SiteId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FromUrl", DbType = "NVarChar(500) NOT NULL", CanBeNull = false)]
        public string FromUrl
        {
            get
            {
                return this._FromUrl;
            }
            set
            {
                if ((this._FromUrl != value))
                {
                    this.SendPropertyChanging();
                    this._FromUrl = value;
                    this.SendPropertyChanged("FromUrl");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ToUrl", DbType = "NVarChar(500) NOT NULL", CanBeNull = false)]
        public string ToUrl
        {
            get
            {
                return this._ToUrl;
            }
            set
            {
                if ((this._ToUrl != value))
                {
                    this.SendPropertyChanging();
                    this._ToUrl = value;
                    this.SendPropertyChanged("ToUrl");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Site_RedirectRule", Storage = "_Site", ThisKey = "SiteId", OtherKey = "Id", IsForeignKey = true)]
        public Site Site
        {
            get
            {
                return this._Site.Entity;
            }
            set
            {
                Site previousValue = this._Site.Entity;
                // The second test lets the first assignment run even when it equals the current
                // value: assigning null to a never-loaded reference still marks it assigned and
                // sets SiteId to 0.
                if (((previousValue != value)
                            || (this._Site.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared before the old Site's collection is changed, so
                        // a call back into this setter with null during Remove finds no change and
                        // returns.
                        this._Site.Entity = null;
                        previousValue.RedirectRules.Remove(this);
                    }
                    this._Site.Entity = value;
                    if ((value != null))
                    {
                        value.RedirectRules.Add(this);
                        // The field is written directly, skipping the SiteId setter's check and
                        // events; a Site with Id 7 gives SiteId 7, while null gives 0.
                        this._SiteId = value.Id;
                    }
                    else
                    {
                        this._SiteId = default(int);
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
    }
}
