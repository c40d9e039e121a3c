/*
 * Maps the dbo.Users table to a LINQ to SQL entity that raises change notifications and writes
 * audit entries. Each column property's setter does nothing when the value is unchanged. Otherwise
 * it records the old and new value through an On…Changing hook, raises PropertyChanging, stores
 * the value, raises PropertyChanged, then commits the entry for that property name in an
 * On…Changed hook. Five EntitySet collections hold related rows, and their attach/detach callbacks
 * keep each child's reference back to this user in step. Static helpers load, page, save and
 * delete users through Factory and DataCMSDataContext. The save paths submit changes before
 * calling Save, so the logs are tied to the database-assigned Id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Data;
using System.Data.Common;
using System.Xml.Linq;
using System.Xml.XPath;
using ralmeVio.DataCore;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Derives from ActionLogBase, which supplies the AddActionLog, CommitActionLog, SetObjectId
    /// and AddLogsToCurrentTransaction calls this class makes unqualified; IIdentifier&lt;Int32&gt;
    /// is met by the Id property.
    /// </summary>
    [Table(Name = "dbo.Users")]
    [Serializable]
    public class User: ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<Int32>
    {
        /// <summary>
        /// Shared by every SendPropertyChanging call, so no object is allocated per change. Because
        /// its property name is empty, PropertyChanging subscribers learn that the entity is about
        /// to change but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        /// <summary>
        /// Backing field for Id. It stays 0 until the row is inserted and the generated identity is
        /// read back, and SaveChanges and SaveUserForGenerator treat 0 as "not yet in the
        /// database".
        /// </summary>
        private Int32 _UserId;
        
        private string _UserName;
        
        private string _Password;
        
        private string _FirstName;
        
        private string _LastName;
        
        private string _Email;
        
        private string _WebSite;
        
        private bool _IsActive;
        
        private bool _IsApproved;
        
        /// <summary>
        /// A non-nullable DateTime, so a freshly constructed user holds DateTime.MinValue here
        /// until SaveChanges stamps it for a new row.
        /// </summary>
        private System.DateTime _LastLogin;
        
        private string _LastIp;
        
        /// <summary>
        /// Nullable, unlike the other date fields, so "never set" can be told apart from a real
        /// time; only the new-user branch of SaveChanges fills the two timestamps.
        /// </summary>
        private System.Nullable<System.DateTime> _InsertTimeStamp;
        
        private System.Nullable<System.DateTime> _UpdateTimeStamp;
        
        private System.DateTime _LastPasswordChangedDate;
        
        private System.DateTime _LastLockoutDate;
        
        /// <summary>
        /// This counter and FailedPasswordAnswerAttemptCount are set to 0 when SaveChanges creates
        /// a user or turns an inactive one active again.
        /// </summary>
        private int _FailedPasswordAttemptCount;
        
        private System.DateTime _FailedPasswordAttemptWindowStart;
        
        private int _FailedPasswordAnswerAttemptCount;
        
        private System.DateTime _FailedPasswordAnswerAttemptWindowStart;
        
        /// <summary>
        /// Rows whose AuthorId points at this user; _StaticHtmls1 below holds the same entity type
        /// linked through ModifierId instead.
        /// </summary>
        private EntitySet<StaticHtml> _StaticHtmls;
        
        private EntitySet<StaticHtml> _StaticHtmls1;
        
        private EntitySet<UserSite> _UserSites;
        
        private EntitySet<StaticHtmlHistory> _StaticHtmlHistories;

        private EntitySet<Support> _Support;

        /// <summary>
        /// Runs before the field is assigned, so the Id getter still returns the old value and the
        /// log entry gets the real before/after pair; each On…Changing/On…Changed pair below
        /// follows the same pattern for its own property.
        /// </summary>
        private void OnIdChanging(int value)
        {
            AddActionLog("Id", Id, value);
        }
        /// <summary>
        /// Called only after PropertyChanged has been raised, so the entry opened by OnIdChanging
        /// is committed once the new value is in the field.
        /// </summary>
        private void OnIdChanged()
        {
            CommitActionLog("Id");
        }
        private void OnUserNameChanging(string value)
        {
            AddActionLog("UserName", UserName, value);
        }
        private void OnUserNameChanged()
        {
            CommitActionLog("UserName");
        }
        private void OnPasswordChanging(string value)
        {
            // Ignores value and logs fixed placeholder text, so neither the old nor the new
            // password is written to the action log; only the fact that it changed is recorded.
            AddActionLog("Password", "(hidden)", "(changed)");
        }
        private void OnPasswordChanged()
        {
            CommitActionLog("Password");
        }
        private void OnFirstNameChanging(string value)
        {
            AddActionLog("FirstName", FirstName, value);
        }
        private void OnFirstNameChanged()
        {
            CommitActionLog("FirstName");
        }
        private void OnLastNameChanging(string value)
        {
            AddActionLog("LastName", LastName, value);
        }
        private void OnLastNameChanged()
        {
            CommitActionLog("LastName");
        }
        private void OnEmailChanging(string value)
        {
            AddActionLog("Email", Email, value);
        }
        private void OnEmailChanged()
        {
            CommitActionLog("Email");
        }
        private void OnWebSiteChanging(string value)
        {
            AddActionLog("WebSite", WebSite, value);
        }
        private void OnWebSiteChanged()
        {
            CommitActionLog("WebSite");
        }
        private void OnIsActiveChanging(bool value)
        {
            AddActionLog("IsActive", IsActive, value);
        }
        private void OnIsActiveChanged()
        {
            CommitActionLog("IsActive");
        }
        private void OnIsApprovedChanging(bool value)
        {
            AddActionLog("IsApproved", IsApproved, value);
        }
        private void OnIsApprovedChanged()
        {
            CommitActionLog("IsApproved");
        }
        private void OnLastLoginChanging(System.DateTime value)
        {
            AddActionLog("LastLogin", LastLogin, value);
        }
        private void OnLastLoginChanged()
        {
            CommitActionLog("LastLogin");
        }
        private void OnLastIpChanging(string value)
        {
            AddActionLog("LastIp", LastIp, value);
        }
        private void OnLastIpChanged()
        {
            CommitActionLog("LastIp");
        }
        /// <summary>
        /// Both the old value and value may be null here, and they are passed to AddActionLog as
        /// they are.
        /// </summary>
        private void OnInsertTimeStampChanging(System.Nullable<System.DateTime> value)
        {
            AddActionLog("InsertTimeStamp", InsertTimeStamp, value);
        }
        private void OnInsertTimeStampChanged()
        {
            CommitActionLog("InsertTimeStamp");
        }
        private void OnUpdateTimeStampChanging(System.Nullable<System.DateTime> value)
        {
            AddActionLog("UpdateTimeStamp", UpdateTimeStamp, value);
        }
        private void OnUpdateTimeStampChanged()
        {
            CommitActionLog("UpdateTimeStamp");
        }
        private void OnLastPasswordChangedDateChanging(System.DateTime value)
        {
            AddActionLog("LastPasswordChangedDate", LastPasswordChangedDate, value);
        }
        private void OnLastPasswordChangedDateChanged()
        {
            CommitActionLog("LastPasswordChangedDate");
        }
        private void OnLastLockoutDateChanging(System.DateTime value)
        {
            AddActionLog("LastLockoutDate", LastLockoutDate, value);
        }
        private void OnLastLockoutDateChanged()
        {
            CommitActionLog("LastLockoutDate");
        }
        private void OnFailedPasswordAttemptCountChanging(int value)
        {
            AddActionLog("FailedPasswordAttemptCount", FailedPasswordAttemptCount, value);
        }
        private void OnFailedPasswordAttemptCountChanged()
        {
            CommitActionLog("FailedPasswordAttemptCount");
        }
        private void OnFailedPasswordAttemptWindowStartChanging(System.DateTime value)
        {
            AddActionLog("FailedPasswordAttemptWindowStart", FailedPasswordAttemptWindowStart, value);
        }
        private void OnFailedPasswordAttemptWindowStartChanged()
        {
            CommitActionLog("FailedPasswordAttemptWindowStart");
        }
        private void OnFailedPasswordAnswerAttemptCountChanging(int value)
        {
            AddActionLog("FailedPasswordAnswerAttemptCount", FailedPasswordAnswerAttemptCount, value);
        }
        private void OnFailedPasswordAnswerAttemptCountChanged()
        {
            CommitActionLog("FailedPasswordAnswerAttemptCount");
        }
        private void OnFailedPasswordAnswerAttemptWindowStartChanging(System.DateTime value)
        {
            AddActionLog("FailedPasswordAnswerAttemptWindowStart", FailedPasswordAnswerAttemptWindowStart, value);
        }
        private void OnFailedPasswordAnswerAttemptWindowStartChanged()
        {
            CommitActionLog("FailedPasswordAnswerAttemptWindowStart");
        }
        /// <summary>
        /// Each EntitySet receives an attach and a detach callback, which it invokes when an entity
        /// is added to or removed from the set; this is how the child's reference to this user is
        /// set or cleared without the caller doing it.
        /// </summary>
        public User()
        {
            this._StaticHtmls = new EntitySet<StaticHtml>(new Action<StaticHtml>(this.attach_StaticHtmls), new Action<StaticHtml>(this.detach_StaticHtmls));
            this._StaticHtmls1 = new EntitySet<StaticHtml>(new Action<StaticHtml>(this.attach_StaticHtmls1), new Action<StaticHtml>(this.detach_StaticHtmls1));
            this._UserSites = new EntitySet<UserSite>(new Action<UserSite>(this.attach_UserSites), new Action<UserSite>(this.detach_UserSites));
            this._StaticHtmlHistories = new EntitySet<StaticHtmlHistory>(new Action<StaticHtmlHistory>(this.attach_StaticHtmlHistories), new Action<StaticHtmlHistory>(this.detach_StaticHtmlHistories));
            this._Support = new EntitySet<Support>(new Action<Support>(this.attach_Support), new Action<Support>(this.detach_Support));
        }

        /// <summary>
        /// IsDbGenerated means inserts leave the column to SQL Server's IDENTITY, and
        /// AutoSync.OnInsert reads the generated value back after insert, so Id is valid as soon as
        /// SubmitChanges returns.
        /// </summary>
        [Column(Storage="_UserId", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true, Name = "UserId")]
        public int Id
        {
            get
            {
                return this._UserId;
            }
            set
            {
                // The equality guard makes repeated assignments free: setting the same value logs
                // nothing and raises no events. The steps that follow must stay in order, because
                // the Changing hook reads the old value, and the LINQ to SQL change tracker relies
                // on PropertyChanging arriving before the field is overwritten.
                if ((this._UserId != value))
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this._UserId = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

        /// <summary>
        /// The length in DbType is used when LINQ to SQL creates the schema; the setter does not
        /// check it, so an over-long value is only rejected by the database on submit.
        /// </summary>
        [Column(Storage="_UserName", DbType="NVarChar(50) NOT NULL", CanBeNull=false)]
        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                // C# string != compares by value and case-sensitively, so changing "ann" to "Ann"
                // counts as a change and is logged. For "ann" to "bob" the steps are
                // AddActionLog("UserName", "ann", "bob"), then PropertyChanging, the store,
                // PropertyChanged("UserName") and CommitActionLog("UserName").
                if ((this._UserName != value))
                {
                    this.OnUserNameChanging(value);
                    this.SendPropertyChanging();
                    this._UserName = value;
                    this.SendPropertyChanged("UserName");
                    this.OnUserNameChanged();
                }
            }
        }
        
        [Column(Storage="_Password", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
        public string Password
        {
            get
            {
                return this._Password;
            }
            set
            {
                if ((this._Password != value))
                {
                    // Goes through the placeholder logging in OnPasswordChanging, while the
                    // assignment below stores value exactly as given.
                    this.OnPasswordChanging(value);
                    this.SendPropertyChanging();
                    this._Password = value;
                    this.SendPropertyChanged("Password");
                    this.OnPasswordChanged();
                }
            }
        }
        
        [Column(Storage="_FirstName", DbType="NVarChar(100)")]
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                if ((this._FirstName != value))
                {
                    this.OnFirstNameChanging(value);
                    this.SendPropertyChanging();
                    this._FirstName = value;
                    this.SendPropertyChanged("FirstName");
                    this.OnFirstNameChanged();
                }
            }
        }
        
        [Column(Storage="_LastName", DbType="NVarChar(100)")]
        public string LastName
        {
            get
            {
                return this._LastName;
            }
            set
            {
                if ((this._LastName != value))
                {
                    this.OnLastNameChanging(value);
                    this.SendPropertyChanging();
                    this._LastName = value;
                    this.SendPropertyChanged("LastName");
                    this.OnLastNameChanged();
                }
            }
        }
        
        [Column(Storage="_Email", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if ((this._Email != value))
                {
                    this.OnEmailChanging(value);
                    this.SendPropertyChanging();
                    this._Email = value;
                    this.SendPropertyChanged("Email");
                    this.OnEmailChanged();
                }
            }
        }
        
        [Column(Storage="_WebSite", DbType="NVarChar(100)")]
        public string WebSite
        {
            get
            {
                return this._WebSite;
            }
            set
            {
                if ((this._WebSite != value))
                {
                    this.OnWebSiteChanging(value);
                    this.SendPropertyChanging();
                    this._WebSite = value;
                    this.SendPropertyChanged("WebSite");
                    this.OnWebSiteChanged();
                }
            }
        }
        
        [Column(Storage="_IsActive", DbType="Bit")]
        public bool IsActive
        {
            get
            {
                return this._IsActive;
            }
            set
            {
                if ((this._IsActive != value))
                {
                    this.OnIsActiveChanging(value);
                    this.SendPropertyChanging();
                    this._IsActive = value;
                    this.SendPropertyChanged("IsActive");
                    this.OnIsActiveChanged();
                }
            }
        }
        
        [Column(Storage="_IsApproved", DbType="Bit")]
        public bool IsApproved
        {
            get
            {
                return this._IsApproved;
            }
            set
            {
                if ((this._IsApproved != value))
                {
                    this.OnIsApprovedChanging(value);
                    this.SendPropertyChanging();
                    this._IsApproved = value;
                    this.SendPropertyChanged("IsApproved");
                    this.OnIsApprovedChanged();
                }
            }
        }
        
        [Column(Storage="_LastLogin", DbType="DateTime")]
        public System.DateTime LastLogin
        {
            get
            {
                return this._LastLogin;
            }
            set
            {
                if ((this._LastLogin != value))
                {
                    this.OnLastLoginChanging(value);
                    this.SendPropertyChanging();
                    this._LastLogin = value;
                    this.SendPropertyChanged("LastLogin");
                    this.OnLastLoginChanged();
                }
            }
        }
        
        [Column(Storage="_LastIp", DbType="NVarChar(40)")]
        public string LastIp
        {
            get
            {
                return this._LastIp;
            }
            set
            {
                if ((this._LastIp != value))
                {
                    this.OnLastIpChanging(value);
                    this.SendPropertyChanging();
                    this._LastIp = value;
                    this.SendPropertyChanged("LastIp");
                    this.OnLastIpChanged();
                }
            }
        }
        
        [Column(Storage="_InsertTimeStamp", DbType="DateTime")]
        public System.Nullable<System.DateTime> InsertTimeStamp
        {
            get
            {
                return this._InsertTimeStamp;
            }
            set
            {
                // The lifted != on Nullable<DateTime> treats null and null as equal, while null
                // and any date differ, so clearing a set timestamp is logged.
                if ((this._InsertTimeStamp != value))
                {
                    this.OnInsertTimeStampChanging(value);
                    this.SendPropertyChanging();
                    this._InsertTimeStamp = value;
                    this.SendPropertyChanged("InsertTimeStamp");
                    this.OnInsertTimeStampChanged();
                }
            }
        }
        
        [Column(Storage="_UpdateTimeStamp", DbType="DateTime")]
        public System.Nullable<System.DateTime> UpdateTimeStamp
        {
            get
            {
                return this._UpdateTimeStamp;
            }
            set
            {
                if ((this._UpdateTimeStamp != value))
                {
                    this.OnUpdateTimeStampChanging(value);
                    this.SendPropertyChanging();
                    this._UpdateTimeStamp = value;
                    this.SendPropertyChanged("UpdateTimeStamp");
                    this.OnUpdateTimeStampChanged();
                }
            }
        }
        
        [Column(Storage="_LastPasswordChangedDate", DbType="DateTime")]
        public System.DateTime LastPasswordChangedDate
        {
            get
            {
                return this._LastPasswordChangedDate;
            }
            set
            {
                if ((this._LastPasswordChangedDate != value))
                {
                    this.OnLastPasswordChangedDateChanging(value);
                    this.SendPropertyChanging();
                    this._LastPasswordChangedDate = value;
                    this.SendPropertyChanged("LastPasswordChangedDate");
                    this.OnLastPasswordChangedDateChanged();
                }
            }
        }
        
        [Column(Storage="_LastLockoutDate", DbType="DateTime")]
        public System.DateTime LastLockoutDate
        {
            get
            {
                return this._LastLockoutDate;
            }
            set
            {
                if ((this._LastLockoutDate != value))
                {
                    this.OnLastLockoutDateChanging(value);
                    this.SendPropertyChanging();
                    this._LastLockoutDate = value;
                    this.SendPropertyChanged("LastLockoutDate");
                    this.OnLastLockoutDateChanged();
                }
            }
        }
        
        /// <summary>
        /// CanBeNull=false matches the non-nullable int, so a NULL in this column cannot be
        /// materialised into the entity.
        /// </summary>
        [Column(Storage="_FailedPasswordAttemptCount", DbType="int", CanBeNull=false)]
        public int FailedPasswordAttemptCount
        {
            get
            {
                return this._FailedPasswordAttemptCount;
            }
            set
            {
                if ((this._FailedPasswordAttemptCount != value))
                {
                    this.OnFailedPasswordAttemptCountChanging(value);
                    this.SendPropertyChanging();
                    this._FailedPasswordAttemptCount = value;
                    this.SendPropertyChanged("FailedPasswordAttemptCount");
                    this.OnFailedPasswordAttemptCountChanged();
                }
            }
        }
        
        [Column(Storage="_FailedPasswordAttemptWindowStart", DbType="DateTime")]
        public System.DateTime FailedPasswordAttemptWindowStart
        {
            get
            {
                return this._FailedPasswordAttemptWindowStart;
            }
            set
            {
                if ((this._FailedPasswordAttemptWindowStart != value))
                {
                    this.OnFailedPasswordAttemptWindowStartChanging(value);
                    this.SendPropertyChanging();
                    this._FailedPasswordAttemptWindowStart = value;
                    this.SendPropertyChanged("FailedPasswordAttemptWindowStart");
                    this.OnFailedPasswordAttemptWindowStartChanged();
                }
            }
        }
        
        [Column(Storage="_FailedPasswordAnswerAttemptCount", DbType="int", CanBeNull=false)]
        public int FailedPasswordAnswerAttemptCount
        {
            get
            {
                return this._FailedPasswordAnswerAttemptCount;
            }
            set
            {
                if ((this._FailedPasswordAnswerAttemptCount != value))
                {
                    this.OnFailedPasswordAnswerAttemptCountChanging(value);
                    this.SendPropertyChanging();
                    this._FailedPasswordAnswerAttemptCount = value;
                    this.SendPropertyChanged("FailedPasswordAnswerAttemptCount");
                    this.OnFailedPasswordAnswerAttemptCountChanged();
                }
            }
        }
        
        [Column(Storage="_FailedPasswordAnswerAttemptWindowStart", DbType="DateTime")]
        public System.DateTime FailedPasswordAnswerAttemptWindowStart
        {
            get
            {
                return this._FailedPasswordAnswerAttemptWindowStart;
            }
            set
            {
                if ((this._FailedPasswordAnswerAttemptWindowStart != value))
                {
                    this.OnFailedPasswordAnswerAttemptWindowStartChanging(value);
                    this.SendPropertyChanging();
                    this._FailedPasswordAnswerAttemptWindowStart = value;
                    this.SendPropertyChanged("FailedPasswordAnswerAttemptWindowStart");
                    this.OnFailedPasswordAnswerAttemptWindowStartChanged();
                }
            }
        }
        
        /// <summary>
        /// ThisKey/OtherKey join this user's Id to StaticHtml.AuthorId.
        /// </summary>
        [Association(Name="User_StaticHtml", Storage="_StaticHtmls", ThisKey="Id", OtherKey="AuthorId")]
        public EntitySet<StaticHtml> StaticHtmls
        {
            get
            {
                return this._StaticHtmls;
            }
            set
            {
                // Assign replaces the contents of the existing set rather than swapping the
                // instance, so the attach/detach callbacks wired in the constructor stay in
                // effect.
                this._StaticHtmls.Assign(value);
            }
        }
        
        /// <summary>
        /// A second association to the same StaticHtml type, joined on ModifierId. It needs its own
        /// set and callbacks because a page's author and modifier can be different users.
        /// </summary>
        [Association(Name="User_StaticHtml1", Storage="_StaticHtmls1", ThisKey="Id", OtherKey="ModifierId")]
        public EntitySet<StaticHtml> StaticHtmls1
        {
            get
            {
                return this._StaticHtmls1;
            }
            set
            {
                this._StaticHtmls1.Assign(value);
            }
        }
        
        [Association(Name="User_UserSite", Storage="_UserSites", ThisKey="Id", OtherKey="UserId")]
        public EntitySet<UserSite> UserSites
        {
            get
            {
                return this._UserSites;
            }
            set
            {
                this._UserSites.Assign(value);
            }
        }
        
        /// <summary>
        /// Joined on StaticHtmlHistory.ModifiedById; DeleteUser passes the user id to
        /// StaticHtmlHistory.ReplaceCreatedBy before the user is removed.
        /// </summary>
        [Association(Name="User_StaticHtmlHistory", Storage="_StaticHtmlHistories", ThisKey="Id", OtherKey="ModifiedById")]
        public EntitySet<StaticHtmlHistory> StaticHtmlHistories
        {
            get
            {
                return this._StaticHtmlHistories;
            }
            set
            {
                this._StaticHtmlHistories.Assign(value);
            }
        }
        
        [Association(Name="User_Support", Storage="_Support", ThisKey="Id", OtherKey="UserId")]
        public EntitySet<Support> Support
        {
            get
            {
                return this._Support;
            }
            set
            {
                this._Support.Assign(value);
            }
        }
        
        public event PropertyChangingEventHandler PropertyChanging;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Passes the shared empty-name args; LINQ to SQL subscribes to this event to learn that
        /// the entity is about to change.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }
        
        /// <summary>
        /// Unlike SendPropertyChanging, this builds a new args object on each call, carrying the
        /// property's name.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs when a StaticHtml is added to StaticHtmls: it raises PropertyChanging on this user
        /// first, then points the page's Author at this user. Each detach counterpart sets the same
        /// reference to null.
        /// </summary>
        private void attach_StaticHtmls(StaticHtml entity)
        {
            this.SendPropertyChanging();
            entity.Author = this;
        }

        private void detach_StaticHtmls(StaticHtml entity)
        {
            this.SendPropertyChanging();
            entity.Author = null;
        }

        /// <summary>
        /// Same pattern as attach_StaticHtmls, but for the ModifierId association, so it sets
        /// Modifier rather than Author.
        /// </summary>
        private void attach_StaticHtmls1(StaticHtml entity)
        {
            this.SendPropertyChanging();
            entity.Modifier = this;
        }

        private void detach_StaticHtmls1(StaticHtml entity)
        {
            this.SendPropertyChanging();
            entity.Modifier = null;
        }

        private void attach_UserSites(UserSite entity)
        {
            this.SendPropertyChanging();
            entity.User = this;
        }

        private void detach_UserSites(UserSite entity)
        {
            this.SendPropertyChanging();
            entity.User = null;
        }

        private void attach_StaticHtmlHistories(StaticHtmlHistory entity)
        {
            this.SendPropertyChanging();
            entity.ModifiedBy = this;
        }

        private void detach_StaticHtmlHistories(StaticHtmlHistory entity)
        {
            this.SendPropertyChanging();
            entity.ModifiedBy = null;
        }

        /// <summary>
        /// Same pattern for Support rows, which reference this user through User and the UserId
        /// key.
        /// </summary>
        private void attach_Support(Support entity)
        {
            this.SendPropertyChanging();
            entity.User = this;
        }

        private void detach_Support(Support entity)
        {
            this.SendPropertyChanging();
            entity.User = null;
        }

        /// <summary>
        /// Null names format as empty strings, so FirstName "Ann" with LastName null gives "Ann "
        /// with a trailing space, and two nulls give a single space.
        /// </summary>
        public string FullName {
            get
            {
                return String.Format("{0} {1}", FirstName, LastName);
            }
        }
       
        /// <summary>
        /// True when the user holds the role on any of its sites.
        /// </summary>
        public bool IsInRole(PermissionLevel role)
        {
            // Any over an empty UserSites set returns false, so a user with no site links holds no
            // role.
            return UserSites.Any(us => us.IsInRole(role));
        }

        public static User GetUserById(int userId)
        {
            // SaveChanges uses the result without a null check and treats Id 0 as a new user.
            return Factory<DataCMSDataContext>.GetEntityOrNew<User, int>(userId);
        }

        public void SaveUser()
        {
            // SubmitChanges must come first: for a new user the Id is only filled in once the
            // insert runs, and Save hands that Id to SetObjectId.
            Factory<DataCMSDataContext>.SubmitChanges();
            Save();
        }

        public static User GetUserByUserName(string userName, string currentUser)
        {
            // Works on a new Factory's context rather than the shared Factory<DataCMSDataContext>,
            // so entities returned here are not tracked by the context the save methods submit
            // through.
            Factory factory = new Factory();

            IQueryable<User> users = factory.FactoryContext.Users.AsQueryable();

            // Both Equals filters become part of the SQL query, so no users are loaded into memory
            // to be compared.
            users = users.Where(u => u.UserName.Equals(userName));

            // A non-empty currentUser excludes that name. For example, userName "bob" with
            // currentUser "bob" matches nothing and returns null, while currentUser "amy" returns
            // bob's row if it exists. Null or empty skips the exclusion.
            if (!String.IsNullOrEmpty(currentUser))
                users = users.Where(u => !u.UserName.Equals(currentUser));

            return users.FirstOrDefault();
        }

        public static CustomDataSource GetAllUsers(string queryString,
                                     List<OrderByStruct> orderBy,
                int curentPageIndex, int pageSize, int siteId)
        {
            Factory factory = new Factory();
            // curentPageIndex is zero-based. pageSize 20 with index 2 gives rows = 40, so rows
            // 41–60 are returned, and a negative product is clamped to 0 so Skip never gets a
            // negative count.
            int rows = Math.Max(pageSize * curentPageIndex, 0);
            
            IQueryable<User> users = factory.FactoryContext.Users.AsQueryable();

            // siteId 0 means all sites; any other value keeps only users that have at least one
            // UserSite row for that site.
            if (siteId != 0)
                users = users.Where(u => u.UserSites.Where(us => us.SiteId == siteId).Any());

            // Filtering from queryString and ordering from orderBy are added here, before Count
            // and Skip, so both the total and the page reflect them.
            users = users.AddCriteriaTree(queryString, true).AddOrder<User>(orderBy, true);

            // Counts the whole filtered set before paging, so totalRecords is the full match count
            // and not the size of one page; this runs as its own query.
            int totalRecords = users.Count();

            // Skip and Take follow the ordering added above, so the page is a slice of the sorted
            // result.
            IQueryable<User> query = users.Skip(rows)
                               .Take(pageSize);

            // ToList runs the paged query; CustomDataSource receives that page together with the
            // earlier total.
            return new CustomDataSource(query.ToList(), totalRecords);
        }

        /// <summary>
        /// Loads the user first, then passes the user id and the replacement id to the Support,
        /// StaticHtml and StaticHtmlHistory helpers, and only after those calls removes the user
        /// and submits. Whatever the helpers change is therefore in place before the user row is
        /// deleted.
        /// </summary>
        public static void DeleteUser(int userId, int usedToReplaceCurrentUser)
        {
            User userEntity = GetUserById(userId);

            ralmeVio.CMS.Data.Entities.Support.ReplaceUserIdWithNull(userId);

            StaticHtml.ReplaceCreatedBy(userId, usedToReplaceCurrentUser);

            StaticHtmlHistory.ReplaceCreatedBy(userId, usedToReplaceCurrentUser);

            Factory<DataCMSDataContext>.Remove(userEntity);
            Factory<DataCMSDataContext>.SubmitChanges();
        }


        /// <summary>
        /// Opens its own context and connection and binds a new transaction to the context, so the
        /// context's DeleteUser call and the log entry both run before any commit.
        /// </summary>
        public static bool DeleteUser(int userId,int usedToReplaceCurrentUser,int siteId)
        {
            using (DataCMSDataContext dbContext = new DataCMSDataContext())
            {
                dbContext.Connection.Open();
                DbTransaction dbTransaction = dbContext.Connection.BeginTransaction();
                dbContext.Transaction = dbTransaction;

                int result = dbContext.DeleteUser(userId, usedToReplaceCurrentUser, siteId);
                // Exactly 1 counts as success; any other result, including 0 or a count above 1,
                // rolls the transaction back and returns false.
                if (result == 1)
                {
                    GenericActionLog log = new GenericActionLog();
                    // The log entry is added before Commit, and it records userId with no old
                    // value under ActionType.Delete.
                    log.AddLog("User Deleted", userId, null, Log.ActionType.Delete);
                    dbTransaction.Commit();
                    return true;
                }
                else
                {
                    dbTransaction.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// The caller owns dataContext and any transaction on it: this overload neither opens,
        /// commits nor rolls back, and only reports whether DeleteUser returned 1. userSiteId goes
        /// as the first argument to dataContext.DeleteUser and is also the id written to the log.
        /// </summary>
        public static bool DeleteUser(int userSiteId, int usedToReplaceCurrentUser, int siteId,DataCMSDataContext dataContext)
        {
            int result = dataContext.DeleteUser(userSiteId, usedToReplaceCurrentUser, siteId);
            if (result == 1)
            {
                GenericActionLog log = new GenericActionLog();
                log.AddLog("User Deleted", userSiteId, null, Log.ActionType.Delete);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Does nothing, and raises no error, when no user has userId. When isActive equals the
        /// stored flag, the setter logs nothing but changes are still submitted and Save still
        /// runs.
        /// </summary>
        public static void SaveChanges(int userId, bool isActive)
        {
            User user = Factory<DataCMSDataContext>.GetEntity<User, int>(userId);
            if (user != null)
            {
                user.IsActive = isActive;
                Factory<DataCMSDataContext>.SubmitChanges();
                user.Save();
            }
        }

        /// <summary>
        /// Creates or updates a user from form values and returns its Id. Each assignment goes
        /// through the logging setter, so only fields whose values really differ produce log
        /// entries.
        /// </summary>
        public static int SaveChanges(int userId, string userName, string firstName, string lastName, string email, string password, string website, bool isApproved, bool isActive)
        {   
           User user = Factory<DataCMSDataContext>.GetEntityOrNew<User, int>(userId);

           user.UserName = userName;
           user.FirstName = firstName;
           user.LastName = lastName;
           user.Email = email;
           user.Password = password;
           user.WebSite = website;
           user.IsApproved = isApproved;

           // Id 0 means the entity is new. All tracking dates are set to now and both failure
           // counters to 0. Each DateTime.Now call reads the clock separately, so the stamps can
           // differ by a few ticks.
           if (user.Id == 0)
           {
               user.LastLogin = DateTime.Now;
               user.InsertTimeStamp = DateTime.Now;
               user.UpdateTimeStamp = DateTime.Now;
 
               user.LastPasswordChangedDate = DateTime.Now;
               user.LastLockoutDate = DateTime.Now;
               user.FailedPasswordAnswerAttemptCount = 0;
               user.FailedPasswordAnswerAttemptWindowStart = DateTime.Now;
               user.FailedPasswordAttemptCount = 0;
               user.FailedPasswordAttemptWindowStart = DateTime.Now;
           }
           else
           {
               // Runs only when an existing user goes from inactive to active. It clears both
               // failure counters and sets LastLockoutDate to now, while a user who stays active,
               // or is being deactivated, keeps their counters.
               if (!user.IsActive && isActive)
               {
                   user.FailedPasswordAnswerAttemptCount = 0;
                   user.FailedPasswordAttemptCount = 0;
                   user.LastLockoutDate = DateTime.Now;
               }
           }

           // Assigned after the branch above because that branch must read the stored IsActive
           // before it is overwritten.
           user.IsActive = isActive;

           Factory<DataCMSDataContext>.SubmitChanges();
           user.Save();
           // For a new user this is the identity value the insert generated, which AutoSync has
           // already copied into Id.
           return user.Id;
        }

        /// <summary>
        /// Must run after SubmitChanges, because SetObjectId receives Id, which is still 0 for a
        /// user whose insert has not yet run; the collected log entries are then added to the
        /// current transaction.
        /// </summary>
        internal void Save()
        {
            SetObjectId(this.Id);

            AddLogsToCurrentTransaction();
        }
       
        /// <summary>
        /// Queues the user for insert only when Id is 0. The submit goes through
        /// Factory&lt;DataCMSDataContext&gt;, and Save is not called, so this path adds no logs to
        /// the current transaction.
        /// </summary>
        public static void SaveUserForGenerator(User user)
        {
            Factory factory = new Factory();
            if (user.Id == 0)
            {
                factory.FactoryContext.Users.InsertOnSubmit(user);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
