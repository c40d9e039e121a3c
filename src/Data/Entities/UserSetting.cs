/*
 * Maps each row of dbo.UserSettings, a string key and value owned by a UserSite, to a LINQ to SQL
 * entity with static helpers to list, look up, save and delete settings. Column setters log each
 * change through the ActionLogBase hooks before and after the field is written and raise the
 * notification events LINQ to SQL tracks. SaveChange fetches or creates a setting through
 * Factory<DataCMSDataContext>, fills it, submits, then calls Save so the log receives the
 * generated Id. Reads use a fresh Factory's FactoryContext, and deletes go through
 * Factory<DataCMSDataContext>.
 */
using System;
using System.Linq;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.ComponentModel;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.Log;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Entity for dbo.UserSettings; it has one foreign key, to UserSite, with UserSettings as the
    /// collection on the other side.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.UserSettings")]
    public class UserSetting : ActionLogBase, INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {

        /// <summary>
        /// One reusable instance, since PropertyChanging is only ever raised with an empty name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _UserSiteId;

        /// <summary>
        /// Stored as VarChar(100) NOT NULL; CanBeNull = false tells LINQ to SQL the column takes no
        /// nulls.
        /// </summary>
        private string _SettingsKey;

        /// <summary>
        /// VarChar(1000) NOT NULL, mapped with CanBeNull = false.
        /// </summary>
        private string _SettingsValue;

        private EntityRef<UserSite> _UserSite;

        #region Define extensibility methods
        /// <summary>
        /// Called while the old Id is still in place, so the entry pairs it with the new one;
        /// changing 3 to 9 logs ("Id", 3, 9, Update).
        /// </summary>
        private void OnIdChanging(int value)
        {
            this.AddActionLog("Id", this.Id, value, ActionType.Update);
        }
        /// <summary>
        /// Completes the pending entry once the field holds the new value; every column setter
        /// below uses the same pair.
        /// </summary>
        private void OnIdChanged()
        { this.CommitActionLog("Id"); }

        private void OnUserSiteIdChanging(int value)
        {
            this.AddActionLog("UserSiteId", this.UserSiteId, value, ActionType.Update);
        }
        private void OnUserSiteIdChanged()
        { this.CommitActionLog("UserSiteId"); }

        private void OnSettingsKeyChanging(string value)
        {
            this.AddActionLog("SettingsKey", this.SettingsKey, value, ActionType.Update);
        }
        private void OnSettingsKeyChanged()
        { this.CommitActionLog("SettingsKey"); }

        private void OnSettingsValueChanging(string value)
        {
            this.AddActionLog("SettingsValue", this.SettingsValue, value, ActionType.Update);
        }
        private void OnSettingsValueChanged()
        { this.CommitActionLog("SettingsValue"); }

        #endregion

        public UserSetting()
        {
            this._UserSite = default(EntityRef<UserSite>);
        }

        /// <summary>
        /// The database generates this key, and AutoSync.OnInsert writes it back after insert;
        /// SaveChange relies on this when it calls Save after SubmitChanges.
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
                // Re-assigning the current value skips logging and events.
                if ((this._Id != value))
                {
                    this.OnIdChanging(value);
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                    this.OnIdChanged();
                }
            }
        }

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
                    // Once UserSite holds an entity, the key can only change through UserSite;
                    // LINQ to SQL's exception stops the two from disagreeing.
                    if (this._UserSite.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    // The order matters: the hook reads the old value, then the changing event
                    // fires, the field is written, the changed event fires, and the entry is
                    // committed.
                    this.OnUserSiteIdChanging(value);
                    this.SendPropertyChanging();
                    this._UserSiteId = value;
                    this.SendPropertyChanged("UserSiteId");
                    this.OnUserSiteIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SettingsKey", DbType = "VarChar(100) NOT NULL", CanBeNull = false)]
        public string SettingsKey
        {
            get
            {
                return this._SettingsKey;
            }
            set
            {
                // Ordinal string comparison, so changing "a" to "A" counts as a change, and null
                // to null is skipped.
                if ((this._SettingsKey != value))
                {
                    this.OnSettingsKeyChanging(value);
                    this.SendPropertyChanging();
                    this._SettingsKey = value;
                    this.SendPropertyChanged("SettingsKey");
                    this.OnSettingsKeyChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_SettingsValue", DbType = "VarChar(1000) NOT NULL", CanBeNull = false)]
        public string SettingsValue
        {
            get
            {
                return this._SettingsValue;
            }
            set
            {
                if ((this._SettingsValue != value))
                {
                    this.OnSettingsValueChanging(value);
                    this.SendPropertyChanging();
                    this._SettingsValue = value;
                    this.SendPropertyChanged("SettingsValue");
                    this.OnSettingsValueChanged();
                }
            }
        }

        /// <summary>
        /// This setter writes _UserSiteId itself, so the UserSiteId guard and log hooks do not run
        /// for key changes made this way.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "UserSite_UserSetting", Storage = "_UserSite", ThisKey = "UserSiteId", OtherKey = "Id", IsForeignKey = true)]
        public UserSite UserSite
        {
            get
            {
                return this._UserSite.Entity;
            }
            set
            {
                UserSite previousValue = this._UserSite.Entity;
                // An unloaded reference lets the body run even for the same value, which marks it
                // assigned; for example, UserSite = null on a new setting sets UserSiteId to 0.
                if (((previousValue != value)
                            || (this._UserSite.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    // Detaches from the previous user site on both sides before attaching the new
                    // one.
                    if ((previousValue != null))
                    {
                        this._UserSite.Entity = null;
                        previousValue.UserSettings.Remove(this);
                    }
                    this._UserSite.Entity = value;
                    if ((value != null))
                    {
                        value.UserSettings.Add(this);
                        // Set on the field because the UserSiteId setter would throw now that the
                        // reference is assigned.
                        this._UserSiteId = value.Id;
                    }
                    else
                    {
                        this._UserSiteId = default(int);
                    }
                    this.SendPropertyChanged("UserSite");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires before each write with the shared empty-name arguments.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        /// <summary>
        /// Called after each write with the changed property's name, including from the UserSite
        /// setter.
        /// </summary>
        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Fetch All User Settings
        /// </summary>
        public static System.Collections.Generic.List<UserSetting> List(int userSiteId)
        {
            // The filter runs immediately; the result is every setting for the user site, or an
            // empty list.
            Factory factory = new Factory();
            var results = (from us in factory.FactoryContext.UserSettings
                           where us.UserSiteId.Equals(userSiteId)
                           select us).ToList();
            return results;
        }

        /// <summary>
        /// Query allUserSettings
        /// </summary>
        public static IQueryable<UserSetting> AllUserSetting()
        {
            // Returns the table unexecuted, so Where clauses added by callers become part of the
            // SQL query.
            Factory factory = new Factory();
            Table<UserSetting> results = factory.FactoryContext.UserSettings;
            return results;
        }

        /// <summary>
        /// Query by Id
        /// </summary>
        public static UserSetting GetUserSettingById(int iId)
        {

            // Take(1).SingleOrDefault gives the row with this key or null, and never throws for
            // several matches.
            var results = AllUserSetting();
            results = results.Where(u => u.Id == iId);
            return results.Take(1).SingleOrDefault();
        }

        public static ralmeVio.DataCore.CustomDataSource GetUserSettingByUserSite(int userSiteId)
        {
            Factory factory = new Factory();
            // The query is not run here; Count issues one query, and the unexecuted query is
            // passed to CustomDataSource along with that count.
            var anag = from x in factory.FactoryContext.UserSettings
                       where x.UserSiteId == userSiteId
                       select x;
            int count = anag.Count();
            return new ralmeVio.DataCore.CustomDataSource(anag, count);
        }

        /// <summary>
        /// SaveChanges
        /// </summary>
        public static void SaveChange(int userSettingId, string key, string value, int userSiteId)
        {
            // GetEntityOrNew is looked up by userSettingId; an Id of 0 afterwards is what sends
            // the code down the new-row path.
            UserSetting userSetting = Factory<DataCMSDataContext>.GetEntityOrNew<UserSetting, int>(userSettingId);

            if (userSetting.Id == 0)
            {
                // For a new setting the user site is looked up first; when GetEntity returns null,
                // no field is set, yet SubmitChanges and Save below still run.
                UserSite checkId = Factory<DataCMSDataContext>.GetEntity<UserSite, int>(userSiteId);
                if (checkId != null)
                {
                    userSetting.SettingsKey = key;
                    userSetting.SettingsValue = value;
                    // Allowed here because a new setting has no UserSite assigned, so the
                    // foreign-key guard does not throw.
                    userSetting.UserSiteId = userSiteId;

                }
            }
            else
            {
                // An existing setting only gets a new key and value; its UserSiteId stays as
                // stored whatever userSiteId is passed.
                userSetting.SettingsKey = key;
                userSetting.SettingsValue = value;
            }

            // For example, SaveChange(0, "theme", "dark", 4) with user site 4 present fills all
            // three fields before this submit.
            Factory<DataCMSDataContext>.SubmitChanges();
            // Runs after the submit so SetObjectId sees the generated Id instead of 0.
            userSetting.Save();


        }

        /// <summary>
        /// Delete by Id
        /// </summary>
        public static void DelUserSettingById(int iId)
        {
            // A missing id does nothing; otherwise the row is removed and submitted at once.
            UserSetting item = GetUserSettingById(iId);
            if (item != null)
            {
                Factory<DataCMSDataContext>.Remove(item);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        public static void DelUserSettingByUserSite(int iUserSiteID)
        {
            // The query runs when the foreach starts, and every matching setting gets its own
            // Remove and SubmitChanges inside the loop.
            var results = AllUserSetting();
            results = results.Where(u => u.UserSiteId == iUserSiteID);
            foreach (UserSetting obj in results)
            {
                if (obj != null)
                {
                    Factory<DataCMSDataContext>.Remove(obj);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// Passes the current Id to SetObjectId, then calls AddLogsToCurrentTransaction for the
        /// entries this entity has collected.
        /// </summary>
        internal void Save()
        {
            this.SetObjectId(this.Id);
            this.AddLogsToCurrentTransaction();
        }
    }
}
