/*
 * Maps a CSS text row tied to one module type through both ModuleTypeId and the Module reference.
 * It also provides a static helper that deletes all the CSS rows of a module type. The Module
 * setter keeps ModuleType.ModuleCsses and ModuleTypeId in step with the reference, and
 * ModuleTypeId cannot be set directly once Module is loaded or assigned.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    /// <summary>
    /// Row of dbo.ModuleCss: a CSS text belonging to one module type (ModuleTypeId).
    /// </summary>
    [global::System.Data.Linq.Mapping.TableAttribute(Name = "dbo.ModuleCss")]
    public class ModuleCss : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// Static args with an empty property name, reused for every PropertyChanging notification.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;

        private int _ModuleTypeId;

        private string _Css;

        private EntityRef<ModuleType> _Module;

        public ModuleCss()
        {
            // Starts with no loaded or assigned module, so ModuleTypeId can still be set directly
            // on a new row.
            this._Module = default(EntityRef<ModuleType>);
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

        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_ModuleTypeId", DbType = "Int NOT NULL")]
        public int ModuleTypeId
        {
            get
            {
                return this._ModuleTypeId;
            }
            set
            {
                if ((this._ModuleTypeId != value))
                {
                    // With Module already loaded or assigned, a different raw key throws
                    // ForeignKeyReferenceAlreadyHasValueException, so ModuleTypeId cannot drift
                    // away from Module.Id.
                    if (this._Module.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._ModuleTypeId = value;
                    this.SendPropertyChanged("ModuleTypeId");
                }
            }
        }

        /// <summary>
        /// Neither NOT NULL nor CanBeNull = false is given, so null counts as a valid value for
        /// Css.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Storage = "_Css", DbType = "NVarChar(MAX)")]
        public string Css
        {
            get
            {
                return this._Css;
            }
            set
            {
                if ((this._Css != value))
                {
                    this.SendPropertyChanging();
                    this._Css = value;
                    this.SendPropertyChanged("Css");
                }
            }
        }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Name = "ModuleType_ModuleCss", Storage = "_Module", ThisKey = "ModuleTypeId", OtherKey = "Id", IsForeignKey = true)]
        public ModuleType Module
        {
            get
            {
                return this._Module.Entity;
            }
            set
            {
                ModuleType previousValue = this._Module.Entity;
                // The second test makes the first assignment take effect even when it equals the
                // current entity, such as null on a fresh row, which then sets ModuleTypeId to 0.
                if (((previousValue != value)
                            || (this._Module.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The reference is cleared first, so the removal from the old module
                        // type's ModuleCsses finds nothing left to undo if it calls back into this
                        // setter.
                        this._Module.Entity = null;
                        previousValue.ModuleCsses.Remove(this);
                    }
                    this._Module.Entity = value;
                    if ((value != null))
                    {
                        value.ModuleCsses.Add(this);
                        // The key is taken from the module type as it stands, so one not yet
                        // inserted gives 0.
                        this._ModuleTypeId = value.Id;
                    }
                    else
                    {
                        this._ModuleTypeId = default(int);
                    }
                    this.SendPropertyChanged("Module");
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
        /// Deletes every CSS row of the module type and submits at once.
        /// </summary>
        public static void DelModuleCssByModuleType(int moduleTypeId)
        {
            var f = new Factory();
            // DeleteAllOnSubmit marks every row the query returns for deletion in
            // f.FactoryContext, and nothing is removed before a submit. If no row has this module
            // type, nothing is marked.
            f.FactoryContext.ModuleCss.DeleteAllOnSubmit(f.FactoryContext.ModuleCss.Where(c => c.ModuleTypeId == moduleTypeId));
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
