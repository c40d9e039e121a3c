/*
 * Maps rows of dbo.TipDescription, each holding description text for one Tip in one culture, as a
 * LINQ to SQL entity with change notification but no action logging. Static helpers start from
 * AllTipDescription, which opens a Factory context and returns the unexecuted table, then add
 * filters on TipId and Culture. They count, fetch the first match, or delete rows one at a time.
 * Save queues an insert when Id is still 0 and then submits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ComponentModel;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.Log.DAO;
using ralmeVio.Log;
using ralmeVio.Log.LogInfo;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.TipDescription")]
    public class TipDescriptions : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private int _id;
        /// <summary>
        /// Backs the Culture property, not Description. Its column attribute gives no Name, so the
        /// column takes the property name.
        /// </summary>
        private string description;
         private int _TipId;
        /// <summary>
        /// Backs the Description property, an nvarchar(MAX) column.
        /// </summary>
        private string _Description;
        /// <summary>
        /// Reference to the owning tip. Once it is loaded or assigned, TipId can only change
        /// through the Tip setter.
        /// </summary>
        private EntityRef<Tip> _Tip;

        #region Extensibility Method Definitions
        /// <summary>
        /// Empty hook, called at the end of the constructor.
        /// </summary>
        private void OnCreated()
        {
           
        }
        #endregion

        public TipDescriptions()
        {
            this._Tip = default(EntityRef<Tip>);
            OnCreated();
        }


        /// <summary>
        /// Identity key filled in by the database and copied back after insert. Save treats 0 as
        /// not yet stored.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._id;
            }
            set
            {
                if ((this._id != value))
                {
                    this.SendPropertyChanging();
                    this._id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Limited to ten characters by its NVarChar(10) type.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "description", DbType = "NVarChar(10)")]
        public string Culture
        {
            get
            {
                return this.description;
            }
            set
            {
                if ((this.description != value))
                {
                    this.SendPropertyChanging();
                    this.description = value;
                    this.SendPropertyChanged("Culture");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_TipId", DbType = "int")]
        public int TipId
        {
            get
            {
                return this._TipId;
            }
            set
            {
                if ((this._TipId != value))
                {
                    // Throws rather than let the key drift away from a loaded or assigned Tip
                    // reference.
                    if (this._Tip.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TipId = value;
                    this.SendPropertyChanged("TipId");
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Description", DbType = "nvarchar(MAX)")]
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
        
   
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Tip_TipDescriptions", Storage = "_Tip", ThisKey = "TipId", OtherKey = "Id", IsForeignKey = true)]
        public Tip Tip
        {
            get
            {
                return this._Tip.Entity;
            }
            set
            {
                Tip previousValue = this._Tip.Entity;
                // Runs when the tip differs, or when the reference was never loaded or assigned.
                if (((previousValue != value)
                            || (this._Tip.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // Clears the reference, then removes this description from the old tip's
                        // collection so both sides agree.
                        this._Tip.Entity = null;
                        previousValue.TipDescriptions.Remove(this);
                    }
                    this._Tip.Entity = value;
                    if ((value != null))
                    {
                        value.TipDescriptions.Add(this);
                        // Writes the key field directly, since the TipId setter would throw now
                        // that the reference is assigned. A null tip leaves TipId at 0.
                        this._TipId = value.Id;
                    }
                    else
                    {
                        this._TipId = default(int);
                    }
                    this.SendPropertyChanged("Tip");
                }
            }
        }
         public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                // Uses the shared empty-name args, so listeners are told a change is coming
                // without the property name.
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
  
            private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);


        /// <summary>
        /// Loads by key through Factory.GetEntityOrNew. Delete tests the result for null before
        /// removing it.
        /// </summary>
        public static TipDescriptions GetById(int Id)
        {
            return Factory<DataCMSDataContext>.GetEntityOrNew<TipDescriptions, int>(Id);
        }

        /// <summary>
        /// Each call creates a Factory and returns its table as an IQueryable without running it,
        /// so the callers' Where clauses are translated into the SQL query.
        /// </summary>
        private static IQueryable<TipDescriptions> AllTipDescription()
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();
            Table<TipDescriptions> db = factory.FactoryContext.TipDescriptions;

            return db;
        }

        /// <summary>
        /// Returns the filtered query itself, not a list. Every enumeration runs it against the
        /// database again.
        /// </summary>
        public static System.Collections.IEnumerable GetAllByTipID(int iTipID)
        {
            var db = AllTipDescription().Where(t => t.TipId == iTipID);
            return db;
        }

        /// <summary>
        /// Count is translated to a SQL COUNT, so no rows are loaded.
        /// </summary>
        public static int GetAllByTipIDCount(int iTipID)
        {
            var db = AllTipDescription().Where(t => t.TipId == iTipID);
            return db.Count();
        }

        public static System.Collections.IEnumerable GetByTipIdCulture(int iTipID, string sCulture)
        {
            var db = AllTipDescription().Where(t => t.Culture == sCulture && t.TipId == iTipID);
            return db;
        }
        /// <summary>
        /// Issues two queries, a count and then a select of the first row. It returns null when no
        /// description exists for that tip and culture.
        /// </summary>
        public static TipDescriptions GetByTipIdCultureFirst(int iTipID, string sCulture)
        {
            var db = AllTipDescription().Where(t => t.Culture == sCulture && t.TipId == iTipID);
            if (db.Count() > 0)
                return db.First();
            else
                return null;
        }
        public static int GetByTipIdCultureCount(int iTipID, string sCulture)
        {
            var db = AllTipDescription().Where(t => t.Culture == sCulture && t.TipId == iTipID);
            return db.Count();
        }

        /// <summary>
        /// Filters on both tip and culture, the same as GetByTipIdCultureCount.
        /// </summary>
        public static int GetByCultureCount(int iTipID, string sCulture)
        {
            var db = AllTipDescription().Where(t => t.Culture == sCulture && t.TipId == iTipID);
            return db.Count();
        }
        /// <summary>
        /// Removes the row and submits at once, so the delete is written before the method returns.
        /// </summary>
        public static void Delete(int iID)
        {
            TipDescriptions tipDescription = GetById(iID);
            if ((tipDescription != null))
            {
                Factory<DataCMSDataContext>.Remove<TipDescriptions>(tipDescription);
                Factory<DataCMSDataContext>.SubmitChanges();
            }
        }

        public static void DeleteAll(int iTipID)
        {
            var db = AllTipDescription().Where(t => t.TipId == iTipID);

            // ToList loads all matches first, so the loop does not enumerate the query while rows
            // are being removed. Each removal is submitted on its own.
            foreach (TipDescriptions TipDescription in db.ToList())
            {
                if ((TipDescription != null))
                {
                    Factory<DataCMSDataContext>.Remove<TipDescriptions>(TipDescription);
                    Factory<DataCMSDataContext>.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// A new description, with Id 0, is queued for insert. For rows already loaded, the submit
        /// writes their tracked changes. After an insert, AutoSync copies the generated Id back, so
        /// a second Save does not insert the row again.
        /// </summary>
        public void Save()
        {
            Factory<DataCMSDataContext> factory = new Factory<DataCMSDataContext>();

            if (Id == 0)
            {
              factory.FactoryContext.TipDescriptions.InsertOnSubmit(this);
            }

            Factory<DataCMSDataContext>.SubmitChanges();
          
        }

    }
}
