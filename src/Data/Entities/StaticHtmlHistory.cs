/*
 * Maps dbo.StaticHtmlHistory rows, each holding HTML text and a name, linked to a StaticHtml
 * through CurrentVersionId and to the User who made it through ModifiedById. Scalar setters wrap
 * each write in an action-log hook pair and the change events, as in Resource. Association setters
 * keep both sides of the relation and the key field in step. Save doesn't touch the database; it
 * only passes the Id and pending logs to the action log. Static helpers reassign ModifiedById in
 * bulk and test whether a StaticHtml has any history rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using ralmeVio.DataCore;
using ralmeVio.Log;
using ralmeVio.Log.DAO;
using ralmeVio.CMS.Data.DataContext;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// The key is a Guid created on the client, so an instance has its Id before it is ever saved.
    /// </summary>
    [Table(Name = "dbo.StaticHtmlHistory")]
    public class StaticHtmlHistory : ActionLogBase, System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged, IIdentifier<Guid>
    {
        private Guid _Id;

        /// <summary>
        /// Backing field for CurrentVersionId, stored in the StaticHtmlId column.
        /// </summary>
        private int currentVersionId;

        private string _StaticHtml;

        private string _Name;

        private System.DateTime _InsertDate;

        /// <summary>
        /// Stored in the ModifiedBy column. The ModifiedBy property, of type User, is the
        /// navigation over it.
        /// </summary>
        private int modifiedById;

        private EntityRef<StaticHtml> _CurrentVersion;

        private EntityRef<User> modifiedBy;

        /// <summary>
        /// Runs from the constructor, so every new instance starts with a fresh Guid. Writing _Id
        /// directly skips the action-log hooks and change events.
        /// </summary>
        private void OnCreated()
        {
            _Id = Guid.NewGuid();

        }

        /// <summary>
        /// As in Resource, each pair records the old and new value with ActionType.Create and
        /// commits the entry after the field is written.
        /// </summary>
        private void OnIdChanging(Guid value)
        {
            this.AddActionLog("Id", this.Id, value, ActionType.Create);
        }
        private void OnIdChanged()
        {
            this.CommitActionLog("Id");
        }
        private void OnCurrentVersionIdChanging(int value)
        {
            this.AddActionLog("CurrentVersionId", this.CurrentVersionId, value, ActionType.Create);
        }
        private void OnCurrentVersionIdChanged()
        {
            this.CommitActionLog("CurrentVersionId");
        }
        private void OnStaticHtmlChanging(string value)
        {
            this.AddActionLog("StaticHtml", this.StaticHtml, value, ActionType.Create);
        }
        private void OnStaticHtmlChanged()
        {
            this.CommitActionLog("StaticHtml");
        }
        private void OnNameChanging(string value)
        {
            this.AddActionLog("Name", this.Name, value, ActionType.Create);
        }
        private void OnNameChanged()
        {
            this.CommitActionLog("Name");
        }
        private void OnInsertDateChanging(System.DateTime value)
        {
            this.AddActionLog("InsertDate", this.InsertDate, value, ActionType.Create);
        }
        private void OnInsertDateChanged()
        {
            this.CommitActionLog("InsertDate");
        }
        private void OnModifiedByIdChanging(int value)
        {
            this.AddActionLog("ModifiedById", this.ModifiedById, value, ActionType.Create);
        }
        private void OnModifiedByIdChanged()
        {
            this.CommitActionLog("ModifiedById");
        }

        /// <summary>
        /// Both references start empty, so the association setters treat the first assignment as a
        /// change even when it is null.
        /// </summary>
        public StaticHtmlHistory()
        {
            this._CurrentVersion = default(EntityRef<StaticHtml>);
            this.modifiedBy = default(EntityRef<User>);
            OnCreated();
        }

        /// <summary>
        /// IsDbGenerated is not set, so the inserted key is the Guid assigned in OnCreated or by a
        /// caller.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Id", DbType = "UniqueIdentifier NOT NULL", IsPrimaryKey = true)]
        public Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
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

        /// <summary>
        /// Maps to the StaticHtmlId column. HasOlderVersions filters on this key.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "StaticHtmlId", Storage = "currentVersionId", DbType = "Int NOT NULL")]
        public int CurrentVersionId
        {
            get
            {
                return this.currentVersionId;
            }
            set
            {
                if ((this.currentVersionId != value))
                {
                    this.OnCurrentVersionIdChanging(value);
                    this.SendPropertyChanging();
                    this.currentVersionId = value;
                    this.SendPropertyChanged("CurrentVersionId");
                    this.OnCurrentVersionIdChanged();
                }
            }
        }

        /// <summary>
        /// VarChar(MAX) has no fixed length limit but stores non-Unicode text, unlike the NVarChar
        /// Name column.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_StaticHtml", DbType = "VarChar(MAX) NOT NULL", CanBeNull = false)]
        public string StaticHtml
        {
            get
            {
                return this._StaticHtml;
            }
            set
            {
                if ((this._StaticHtml != value))
                {
                    this.OnStaticHtmlChanging(value);
                    this.SendPropertyChanging();
                    this._StaticHtml = value;
                    this.SendPropertyChanged("StaticHtml");
                    this.OnStaticHtmlChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Name", DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this.OnNameChanging(value);
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                    this.OnNameChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_InsertDate", DbType = "DateTime NOT NULL")]
        public System.DateTime InsertDate
        {
            get
            {
                return this._InsertDate;
            }
            set
            {
                if ((this._InsertDate != value))
                {
                    this.OnInsertDateChanging(value);
                    this.SendPropertyChanging();
                    this._InsertDate = value;
                    this.SendPropertyChanged("InsertDate");
                    this.OnInsertDateChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name = "ModifiedBy", Storage = "modifiedById", DbType = "Int NOT NULL")]
        public int ModifiedById
        {
            get
            {
                return this.modifiedById;
            }
            set
            {
                if ((this.modifiedById != value))
                {
                    this.OnModifiedByIdChanging(value);
                    this.SendPropertyChanging();
                    this.modifiedById = value;
                    this.SendPropertyChanged("ModifiedById");
                    this.OnModifiedByIdChanged();
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "StaticHtml_StaticHtmlHistory", Storage = "_CurrentVersion", ThisKey = "CurrentVersionId", OtherKey = "Id", IsForeignKey = true)]
        public StaticHtml CurrentVersion
        {
            get
            {
                return this._CurrentVersion.Entity;
            }
            set
            {
                StaticHtml previousValue = this._CurrentVersion.Entity;
                // The second condition lets the first assignment run even when it equals the
                // current value. The old StaticHtml loses this row from StaticHtmlHistories before
                // the new one gains it.
                if (((previousValue != value) || (this._CurrentVersion.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this._CurrentVersion.Entity = null;
                        previousValue.StaticHtmlHistories.Remove(this);
                    }
                    this._CurrentVersion.Entity = value;
                    if ((value != null))
                    {
                        value.StaticHtmlHistories.Add(this);
                        // This writes the backing field directly, so the CurrentVersionId hooks
                        // and events don't run for this change.
                        this.currentVersionId = value.Id;
                    }
                    else
                    {
                        // Clearing the version leaves the key at 0.
                        this.currentVersionId = default(int);
                    }
                    this.SendPropertyChanged("CurrentVersion");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "User_StaticHtmlHistory", Storage = "modifiedBy", ThisKey = "ModifiedById", OtherKey = "Id", IsForeignKey = true)]
        public User ModifiedBy
        {
            get
            {
                return this.modifiedBy.Entity;
            }
            set
            {
                User previousValue = this.modifiedBy.Entity;
                // Same pattern as CurrentVersion, on the User's StaticHtmlHistories set.
                if (((previousValue != value) || (this.modifiedBy.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        this.modifiedBy.Entity = null;
                        previousValue.StaticHtmlHistories.Remove(this);
                    }
                    this.modifiedBy.Entity = value;
                    if ((value != null))
                    {
                        value.StaticHtmlHistories.Add(this);
                        // modifiedById is written directly, so the ModifiedById action-log hooks
                        // don't record this change.
                        this.modifiedById = value.Id;
                    }
                    else
                    {
                        this.modifiedById = default(int);
                    }
                    this.SendPropertyChanged("ModifiedBy");
                }
            }
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reuses one static event-args instance for every property.
        /// </summary>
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
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Performs no insert or submit. It only hands the Guid to SetObjectId and adds the pending
        /// logs to the current transaction, so the caller has to queue and submit the row
        /// separately.
        /// </summary>
        internal void Save()
        {
            SetObjectId(this.Id);
            AddLogsToCurrentTransaction();
        }

        ///<summary>
        /// Метод для изменения совозданного объекта пользователя в статической истории на замещающего пользователя
        ///</summary>
        ///<param name="userId">Id пользователя, чей CreatedBy объект хранится в статической истории</param>
        ///<param name="usedToReplaceCurrentUser">Пользователь, который должен заместить пользователя с Id = userId</param>
        public static void ReplaceCreatedBy(int userId, int usedToReplaceCurrentUser)
        {
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();
            // Every history row modified by userId is loaded before any is changed. If none match,
            // the loop does nothing, but SubmitChanges is still called.
            List<StaticHtmlHistory> staticHtmlHistories = (from shh in cmsDataContext.FactoryContext.StaticHtmlHistories where shh.ModifiedById == userId select shh).ToList();

            foreach (StaticHtmlHistory staticHtmlHistory in staticHtmlHistories)
            {
                // The replacement user is looked up again for each row. When it exists, each row
                // gets its id through the ModifiedById setter, so the action-log hooks run.
                User user = Factory<DataCMSDataContext>.GetEntity<User, int>(usedToReplaceCurrentUser);

                if (user != null)
                {
                    staticHtmlHistory.ModifiedById = usedToReplaceCurrentUser;
                }
                else
                {
                    // When the replacement user can't be found, the row gets ModifiedById 1.
                    staticHtmlHistory.ModifiedById = 1;
                }
            }

            Factory<DataCMSDataContext>.SubmitChanges();
        }

        /// <summary>
        /// Есть ли старые версии статического текста
        /// </summary>
        /// <param name="staticHtmlId"></param>
        ///<returns></returns>
        public static bool HasOlderVersions(int staticHtmlId)
        {
            bool result = false;
            Factory<DataCMSDataContext> cmsDataContext = new Factory<DataCMSDataContext>();
            // Any lets the database stop at the first row whose CurrentVersionId matches. An id
            // with no history rows simply gives false.
            result = cmsDataContext.FactoryContext.StaticHtmlHistories.Where(_ => _.CurrentVersionId == staticHtmlId).Any();

            return result;
        }

        /// <summary>
        /// Shared by every SendPropertyChanging call in this class.
        /// </summary>
        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);
    }
}
