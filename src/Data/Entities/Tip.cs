/*
 * Maps tips for LINQ to SQL. A tip holds only its Id; its texts come from the TipDescriptions
 * child rows. The EntitySet's attach and detach callbacks set each description's Tip as it enters
 * or leaves the set, so both sides of the link stay in step.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.Tips: one tip, whose text is held per culture in TipDescriptions.
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.Tips")]
    public class Tip : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private EntitySet<TipDescriptions> _TipDescriptions;

        public Tip()
        {
            // The callbacks run whenever a description is added to or removed from the set,
            // whether by direct calls or by Assign.
            this._TipDescriptions = new EntitySet<TipDescriptions>(new Action<TipDescriptions>(this.attach_TipDescriptions), new Action<TipDescriptions>(this.detach_TipDescriptions));
        }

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
        /// A one-to-many link in which the child's TipId matches this Id; this side holds no key
        /// column, so there is nothing here to keep in step.
        /// </summary>
        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "Tip_TipDescriptions", Storage = "_TipDescriptions", ThisKey = "Id", OtherKey = "TipId")]
        public EntitySet<TipDescriptions> TipDescriptions
        {
            get
            {
                return this._TipDescriptions;
            }
            set
            {
                // Assign replaces the set's contents with the given items, running detach for
                // those removed and attach for those added.
                this._TipDescriptions.Assign(value);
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

        private void attach_TipDescriptions(TipDescriptions entity)
        {
            // Raising PropertyChanging first tells change tracking that this tip is about to
            // change, before the child's Tip is set.
            this.SendPropertyChanging();
            entity.Tip = this;
        }

        private void detach_TipDescriptions(TipDescriptions entity)
        {
            this.SendPropertyChanging();
            entity.Tip = null;
        }
    }
}
