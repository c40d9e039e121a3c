/*
 * Maps login records for LINQ to SQL. Every property is a plain column whose setter raises change
 * events only on a real change. UserSiteId is a bare key with no entity reference behind it, so
 * setting it is never refused. Save only queues a new row through InsertOnSubmit on the UserLogins
 * table of a newly created Factory's FactoryContext. The row and its generated Id reach the
 * database only when changes are submitted afterwards.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.UserLogins: one login of a UserSite, with the session, address and
    /// browser it came from.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.UserLogins")]
    public class UserLogin : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One empty-named instance is shared by all PropertyChanging calls, since that event
        /// carries no property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _UserSiteId;

        private System.DateTime _LoginDate;

        private string _SessionID;

        private string _IP;

        private string _UserAgent;

        private string _Browser;

        /// <summary>
        /// The identity comes from the database and is copied back after the insert, so a queued
        /// login still has Id 0.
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

        /// <summary>
        /// No association is mapped, so unlike the keys of RedirectRule and Support this one has no
        /// reference to agree with and no check in its setter.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserSiteId", DbType = "Int NOT NULL")]
        public int UserSiteId
        {
            get
            {
                return this._UserSiteId;
            }
            set
            {
                if ((this._UserSiteId != value))
                {
                    this.SendPropertyChanging();
                    this._UserSiteId = value;
                    this.SendPropertyChanged("UserSiteId");
                }
            }
        }

        /// <summary>
        /// Set this before submitting: the field starts at DateTime.MinValue, year 1, and the SQL
        /// Server DateTime type only holds dates from 1753 on.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_LoginDate", DbType = "DateTime NOT NULL")]
        public System.DateTime LoginDate
        {
            get
            {
                return this._LoginDate;
            }
            set
            {
                if ((this._LoginDate != value))
                {
                    this.SendPropertyChanging();
                    this._LoginDate = value;
                    this.SendPropertyChanged("LoginDate");
                }
            }
        }

        /// <summary>
        /// Optional and limited to 100 characters; nothing here shortens a longer value before it
        /// is sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SessionID", DbType = "NVarChar(100)")]
        public string SessionID
        {
            get
            {
                return this._SessionID;
            }
            set
            {
                // String != compares text by value, so assigning the same session id again raises
                // no events.
                if ((this._SessionID != value))
                {
                    this.SendPropertyChanging();
                    this._SessionID = value;
                    this.SendPropertyChanged("SessionID");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_IP", DbType = "NVarChar(255)")]
        public string IP
        {
            get
            {
                return this._IP;
            }
            set
            {
                if ((this._IP != value))
                {
                    this.SendPropertyChanging();
                    this._IP = value;
                    this.SendPropertyChanged("IP");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_UserAgent", DbType = "NVarChar(500)")]
        public string UserAgent
        {
            get
            {
                return this._UserAgent;
            }
            set
            {
                if ((this._UserAgent != value))
                {
                    this.SendPropertyChanging();
                    this._UserAgent = value;
                    this.SendPropertyChanged("UserAgent");
                }
            }
        }

        /// <summary>
        /// Unlike the other text columns, NVarChar(MAX) puts no length limit on Browser.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Browser", DbType = "NVarChar(MAX)")]
        public string Browser
        {
            get
            {
                return this._Browser;
            }
            set
            {
                if ((this._Browser != value))
                {
                    this.SendPropertyChanging();
                    this._Browser = value;
                    this.SendPropertyChanged("Browser");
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

        /// <summary>
        /// Only queues the row for insert; the caller submits it with Factory.SubmitChanges().
        /// </summary>
        public static void Save(UserLogin login)
        {
            // The login joins the pending inserts of that FactoryContext; calling this without a
            // later submit writes nothing.
            new Factory().FactoryContext.UserLogins.InsertOnSubmit(login);
        }
    }
}
