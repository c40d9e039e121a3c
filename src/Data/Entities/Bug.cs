/*
 * Maps rows of dbo.Bugs for LINQ to SQL. Each row records a reported problem with a title, a
 * description, an optional screenshot resource id, who observed it and when, whether it is fixed,
 * who fixed it, and comments. Static Get, List and Delete and the instance Save go through
 * Factory<DataCMSDataContext> or a new Factory context, and none of them use a cache. Setters
 * raise PropertyChanging before and PropertyChanged after a real change so the DataContext tracks
 * edits. Save relies on a zero Id to tell a new bug from a stored one.
 */
namespace ralmeVio.CMS.Data.Entities
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.ComponentModel;
    using ralmeVio.DataCore;
    using ralmeVio.CMS;
    using ralmeVio.CMS.Data.DataContext;

    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Bugs")]
    public class Bug : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {

        /// <summary>
        /// A single shared instance with an empty property name serves every PropertyChanging call,
        /// so those listeners can't tell which property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _ShortTitle;

        private string _Description;

        private System.Nullable<int> _ScreenshotResourceId;

        private string _ObservedBy;

        private System.DateTime _ObservedDate;

        private bool _Fixed;

        private string _FixedBy;

        private string _Comments;

        public Bug()
        {
        }

        /// <summary>
        /// The identity column assigns Id and it is read back on insert, so a new Bug has Id 0
        /// until it is saved.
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
                // Events fire only on a real change, so reassigning the same value does not mark
                // the bug as modified.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Limited to 50 characters and not nullable, as Description is limited to 500.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ShortTitle", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string ShortTitle
        {
            get
            {
                return this._ShortTitle;
            }
            set
            {
                if ((this._ShortTitle != value))
                {
                    this.SendPropertyChanging();
                    this._ShortTitle = value;
                    this.SendPropertyChanged("ShortTitle");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Description", DbType = "NVarChar(500) NOT NULL", CanBeNull = false)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this.SendPropertyChanging();
                    this._Description = value;
                    this.SendPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Nullable and stored as a plain int; no association to a resource entity is mapped here.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ScreenshotResourceId", DbType = "Int")]
        public System.Nullable<int> ScreenshotResourceId
        {
            get
            {
                return this._ScreenshotResourceId;
            }
            set
            {
                if ((this._ScreenshotResourceId != value))
                {
                    this.SendPropertyChanging();
                    this._ScreenshotResourceId = value;
                    this.SendPropertyChanged("ScreenshotResourceId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ObservedBy", DbType = "NVarChar(50) NOT NULL", CanBeNull = false)]
        public string ObservedBy
        {
            get
            {
                return this._ObservedBy;
            }
            set
            {
                if ((this._ObservedBy != value))
                {
                    this.SendPropertyChanging();
                    this._ObservedBy = value;
                    this.SendPropertyChanged("ObservedBy");
                }
            }
        }

        /// <summary>
        /// SQL Server datetime starts at the year 1753, so a new Bug's default DateTime, year 1,
        /// cannot be stored and ObservedDate must be set before Save.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ObservedDate", DbType = "DateTime NOT NULL")]
        public System.DateTime ObservedDate
        {
            get
            {
                return this._ObservedDate;
            }
            set
            {
                if ((this._ObservedDate != value))
                {
                    this.SendPropertyChanging();
                    this._ObservedDate = value;
                    this.SendPropertyChanged("ObservedDate");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Fixed", DbType = "Bit NOT NULL")]
        public bool Fixed
        {
            get
            {
                return this._Fixed;
            }
            set
            {
                if ((this._Fixed != value))
                {
                    this.SendPropertyChanging();
                    this._Fixed = value;
                    this.SendPropertyChanged("Fixed");
                }
            }
        }

        /// <summary>
        /// NChar(10) is fixed length, so SQL Server pads shorter names with spaces up to 10
        /// characters and values read back include that padding.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_FixedBy", DbType = "NChar(10)")]
        public string FixedBy
        {
            get
            {
                return this._FixedBy;
            }
            set
            {
                if ((this._FixedBy != value))
                {
                    this.SendPropertyChanging();
                    this._FixedBy = value;
                    this.SendPropertyChanged("FixedBy");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Comments", DbType = "NVarChar(500)")]
        public string Comments
        {
            get
            {
                return this._Comments;
            }
            set
            {
                if ((this._Comments != value))
                {
                    this.SendPropertyChanging();
                    this._Comments = value;
                    this.SendPropertyChanged("Comments");
                }
            }
        }

        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter calls this before writing its field and SendPropertyChanged after it.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            // The handler is copied to a local so that it can't become null between the check and
            // the call.
            System.ComponentModel.PropertyChangingEventHandler h = this.PropertyChanging;
            if ((h != null))
            {
                h(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler h = this.PropertyChanged;
            if ((h != null))
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public static Bug Get(int bugId)
        {
            // Reads by primary key through the generic factory; Delete treats a null result as no
            // such bug.
            return Factory<DataCMSDataContext>.GetEntity<Bug, int>(bugId);
        }

        public static List<Bug> List()
        {
            var f = new Factory();
            // false sorts before true, so open bugs come first and each group runs newest
            // ObservedDate first: open bugs from the 3rd then the 1st, then a fixed bug from the
            // 5th.
            return f.FactoryContext.Bugs.OrderBy(b => b.Fixed).ThenByDescending(b => b.ObservedDate).ToList();
        }

        public void Save()
        {
            // Id 0 means the bug is not yet in the table, so it is queued for insert; either way
            // SubmitChanges then writes pending changes.
            if (Id == 0) Factory<DataCMSDataContext>.Insert(this);
            Factory<DataCMSDataContext>.SubmitChanges();
        }

        public static void Delete(int bugId)
        {
            // Goes through Get, so an unknown id yields null and the method returns without
            // touching the database further.
            var baseObject = Bug.Get(bugId);

            if (baseObject != null)
            {
                // Remove is followed at once by SubmitChanges, so the row is deleted within this
                // call.
                Factory<DataCMSDataContext>.Remove(baseObject);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }
    }
}
