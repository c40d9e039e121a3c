/*
 * Defines two database-mapped entity classes, templates and their placeholders, linked one-to-many
 * through the placeholder's TemplateId column. The template keeps its placeholders in an EntitySet
 * whose attach and detach callbacks set each placeholder's Template property. The placeholder's
 * Template setter keeps the object reference, the template's collection and the TemplateId key in
 * step. Every setter raises PropertyChanging before a real change and PropertyChanged after it.
 * The static lookup methods each build a new Factory for the query and return a blank new entity
 * rather than null when no row matches.
 */
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;
using ralmeVio.Files.ExceptionHandling;
using ralmeVio.Log.ExceptionLogging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace ralmeVio.CMS.Data.Entities
{
    [Serializable]
    [Table(Name= "dbo.G_Template")]
    public class Generator_Template : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One shared argument object with an empty property name is reused for every
        /// PropertyChanging event, so that event never says which property is changing.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
        private int _Id;
        private string _Name;
        private string _BasePath;

        private EntitySet<Generator_PlaceHolder> _PlaceHolders;

        public Generator_Template()
        {
            // The callbacks passed here run whenever a placeholder enters or leaves the set, so
            // adding to PlaceHolders also points that placeholder back at this template.
            this._PlaceHolders = new EntitySet<Generator_PlaceHolder>(new Action<Generator_PlaceHolder>(this.attach_PlaceHolders), new Action<Generator_PlaceHolder>(this.detach_PlaceHolders));
        }

        /// <summary>
        /// The database generates Id and it is read back on insert, so a template that has not been
        /// submitted still has Id 0.
        /// </summary>
        [Column(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Comparing first means assigning the current value raises no events.
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage="_Name", DbType="NVarChar(250)")]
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
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Column(Storage = "_BasePath", DbType = "NVarChar(500)")]
        public string BasePath
        {
            get
            {
                return this._BasePath;
            }
            set
            {
                if ((this._BasePath != value))
                {
                    this.SendPropertyChanging();
                    this._BasePath = value;
                    this.SendPropertyChanged("BasePath");
                }
            }
        }

        /// <summary>
        /// Placeholders belong to this template when their TemplateId equals this Id.
        /// </summary>
        [Association(Name="Generator_Template_Generator_PlaceHolder", Storage="_PlaceHolders", ThisKey="Id", OtherKey="TemplateId")]
        public EntitySet<Generator_PlaceHolder> PlaceHolders
        {
            get
            {
                return this._PlaceHolders;
            }
            set
            {
                // Assign replaces the set's contents, so removed items pass through
                // detach_PlaceHolders and added items through attach_PlaceHolders.
                this._PlaceHolders.Assign(value);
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

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigning Template goes through the placeholder's setter, which also sets its TemplateId
        /// to this template's Id.
        /// </summary>
        private void attach_PlaceHolders(Generator_PlaceHolder entity)
        {
            this.SendPropertyChanging();
            entity.Template = this;
        }

        /// <summary>
        /// Setting Template to null through the setter also resets the placeholder's TemplateId to
        /// null.
        /// </summary>
        private void detach_PlaceHolders(Generator_PlaceHolder entity)
        {
            this.SendPropertyChanging();
            entity.Template = null;
        }

        #region [ Methods ]

        public static List<Generator_Template> List()
        {
            return Factory<DataCMSDataContext>.List<Generator_Template>();
        }

        /// <summary>
        /// When no row has the id, the result is an unsaved template with Id 0 and null Name, so
        /// callers must check Id rather than null. For example, GetById(42) with no such row
        /// returns Id 0.
        /// </summary>
        public static Generator_Template GetById(int gTemplateId)
        {
            Factory dataContextFactory = new Factory();
            var template = from gt in dataContextFactory.FactoryContext.Generator_Templates where (gt.Id.Equals(gTemplateId)) select gt;
            if (template.FirstOrDefault() == null)
                return new Generator_Template();
            else
                return template.First();
        }

        /// <summary>
        /// As with GetById, a name with no match gives a blank template, not null.
        /// </summary>
        public static Generator_Template GetByTemplateName(string gTemplateName)
        {
            Factory dataContextFactory = new Factory();
            var template = from gt in dataContextFactory.FactoryContext.Generator_Templates where (gt.Name.Equals(gTemplateName)) select gt;
            if (template.FirstOrDefault() == null)
                return new Generator_Template();
            else
                return template.First();
        }
        #endregion
    }

    [Serializable]
    [Table(Name= "dbo.G_PlaceHolders")]
    public class Generator_PlaceHolder : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// As in Generator_Template, every PropertyChanging event carries an empty property name.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;
        /// <summary>
        /// A null value means the placeholder is linked to no template.
        /// </summary>
        private Nullable<int> _TemplateId;
        private string _Name;

        private EntityRef<Generator_Template> _Template;


        public Generator_PlaceHolder()
        {
            // The default EntityRef has neither loaded nor been assigned an entity, which the
            // TemplateId and Template setters both test.
            this._Template = default(EntityRef<Generator_Template>);
        }

        [Column(Storage="_Id", AutoSync=AutoSync.OnInsert, DbType="Int NOT NULL IDENTITY", IsPrimaryKey=true, IsDbGenerated=true)]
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

        [Column(Storage="_TemplateId", DbType="int")]
        public Nullable<int> TemplateId
        {
            get
            {
                return this._TemplateId;
            }
            set
            {
                if ((this._TemplateId != value))
                {
                    // Once the Template reference has been loaded or assigned, the key may only
                    // change through the Template property. Setting TemplateId directly then
                    // throws, so the key cannot drift from the referenced entity.
                    if (this._Template.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TemplateId = value;
                    this.SendPropertyChanged("TemplateId");
                }
            }
        }

        [Column(Storage="_Name", DbType="NVarChar(50)")]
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
                    this.SendPropertyChanging();
                    this._Name = value;
                    this.SendPropertyChanged("Name");
                }
            }
        }

        [Association(Name="Generator_Template_Generator_PlaceHolder", Storage="_Template", ThisKey="TemplateId", OtherKey="Id", IsForeignKey=true)]
        public Generator_Template Template
        {
            get
            {
                return this._Template.Entity;
            }
            set
            {
                Generator_Template previousValue = this._Template.Entity;
                // The setter also runs when the reference was never loaded or assigned, so a first
                // assignment of null is still recorded.
                if (((previousValue != value) 
                            || (this._Template.HasLoadedOrAssignedValue == false)))
                {
                    this.SendPropertyChanging();
                    if ((previousValue != null))
                    {
                        // The entity is cleared before Remove. When detach_PlaceHolders sets
                        // Template to null again, that nested call sees a null previous value and
                        // an assigned reference and stops without recursing.
                        this._Template.Entity = null;
                        previousValue.PlaceHolders.Remove(this);
                    }
                    // The new entity is stored before Add for the same reason. The nested
                    // assignment from attach_PlaceHolders finds the same value already set and
                    // does nothing.
                    this._Template.Entity = value;
                    if ((value != null))
                    {
                        value.PlaceHolders.Add(this);
                        // The key is copied once, at assignment. If the template has not been
                        // inserted yet, it is 0 here.
                        this._TemplateId = value.Id;
                    }
                    else
                    {
                        this._TemplateId = default(Nullable<int>);
                    }
                    this.SendPropertyChanged("Template");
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

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region [ Methods ]

        public static List<Generator_PlaceHolder> List()
        {
            // Loading is handed to the generic factory for the CMS data context.
            return Factory<DataCMSDataContext>.List<Generator_PlaceHolder>();
        }

        /// <summary>
        /// When no row has the id, the result is a new placeholder with Id 0 and null Template, not
        /// null.
        /// </summary>
        public static Generator_PlaceHolder GetById(int gPlaceHolderId)
        {
            Factory dataContextFactory = new Factory();
            var placeHolder = from gph in dataContextFactory.FactoryContext.Generator_PlaceHolders where (gph.Id.Equals(gPlaceHolderId)) select gph;
            if (placeHolder.FirstOrDefault() == null)
                return new Generator_PlaceHolder();
            else
                return placeHolder.First();
        }

        /// <summary>
        /// An unmatched name likewise gives a blank placeholder, not null.
        /// </summary>
        public static Generator_PlaceHolder GetByName(string gPlaceHolderName)
        {
            Factory dataContextFactory = new Factory();
            var placeHolder = from gph in dataContextFactory.FactoryContext.Generator_PlaceHolders where (gph.Name.Equals(gPlaceHolderName)) select gph;
            if (placeHolder.FirstOrDefault() == null)
                return new Generator_PlaceHolder();
            else
                return placeHolder.First();
        }

        /// <summary>
        /// Returns the query without running it. It runs against this new Factory's context only
        /// when the caller enumerates it.
        /// </summary>
        public static IQueryable<Generator_PlaceHolder> AllGeneratorPlaceHolders()
        {
            Factory dataContextFactory = new Factory();
            var generatorPlaceHolders = dataContextFactory.FactoryContext.Generator_PlaceHolders;
            return generatorPlaceHolders;
        }
        #endregion
    }
}
