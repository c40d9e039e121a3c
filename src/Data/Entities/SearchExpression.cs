/*
 * Maps stored search expressions for LINQ to SQL: Id and Expression raise change events only when
 * their value really changes, and GetSearchExpressionById loads one row by key through a newly
 * created Factory.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.SearchExpressions: a stored search expression that settings can refer to by Id.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.SearchExpressions")]
    public class SearchExpression : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// Shared by every PropertyChanging call; the empty name says only that the entity is about
        /// to change.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private string _Expression;

        /// <summary>
        /// The database generates this value and it is copied back on insert, so an unsaved
        /// expression has Id 0.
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
        /// NVarChar(MAX) sets no length limit, and CanBeNull = false maps the column as required.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Expression", DbType = "NVarChar(MAX) NOT NULL", CanBeNull = false)]
        public string Expression
        {
            get
            {
                return this._Expression;
            }
            set
            {
                // String != compares by value, so assigning equal text raises no events.
                if ((this._Expression != value))
                {
                    this.SendPropertyChanging();
                    this._Expression = value;
                    this.SendPropertyChanged("Expression");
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
        /// Returns null when no expression has this id.
        /// </summary>
        public static SearchExpression GetSearchExpressionById(int id)
        {
            // FirstOrDefault with a predicate is translated into the SQL query, so the lookup runs
            // immediately and fetches only the row whose Id matches.
            return new Factory().FactoryContext.SearchExpressions.FirstOrDefault(s => s.Id == id);
        }
    }
}
