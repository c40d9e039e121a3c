/*
 * Maps one row of dbo.G_Page to an object for LINQ to SQL and adds static helpers that read and
 * save those rows. Each mapped setter raises PropertyChanging before a real change and
 * PropertyChanged after it, which is how a listening DataContext learns the entity has changed.
 * Setting a property to its current value raises neither event. A page owns a set of
 * Generator_Section rows, matched by their PageId, and refers to one Generator_Template through
 * TemplateId. The section set's callbacks keep each section's Page reference in step when the set
 * is edited. Save queues a page for insert only while its Id is still 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

using ralmeVio.CMS.Data.DataContext;
using ralmeVio.DataCore;

namespace ralmeVio.CMS.Data.Entities
{
    [Serializable]
    [Table(Name = "dbo.G_Page")]
    public class Generator_Page : INotifyPropertyChanging, INotifyPropertyChanged, IIdentifier<int>
    {
        /// <summary>
        /// One instance is reused for every PropertyChanging call, so no allocation happens per
        /// change; its property name is empty, so listeners learn which object is about to change
        /// but not which property.
        /// </summary>
        private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        private int _Id;
        private string _Alias;
        private PageType? _PageType;
        private string _Title;
        private int? _TemplateId;
        private PageCategory _PageCategory;

        /// <summary>
        /// Child sections matched by their PageId; adding to or removing from this set runs
        /// attach_Generator_Sections or detach_Generator_Sections.
        /// </summary>
        private EntitySet<Generator_Section> _Generator_Sections;

        /// <summary>
        /// Holds the loaded or assigned template; once it has a value, TemplateId can no longer be
        /// set directly.
        /// </summary>
        private EntityRef<Generator_Template> _Template;

        public Generator_Page()
        {
            // The callbacks are registered here so that Add and Remove on the set reach the two
            // private methods below.
            _Generator_Sections = new EntitySet<Generator_Section>(attach_Generator_Sections, detach_Generator_Sections);
            _Template = default(EntityRef<Generator_Template>);
        }

        /// <summary>
        /// The database fills this identity key, and AutoSync.OnInsert copies the generated value
        /// back after an insert, so a new page reads 0 until it has been submitted.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY",
            IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if ((_Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        [Column(Storage = "_Alias", DbType = "NVarChar(50)")]
        public string Alias
        {
            get
            {
                return _Alias;
            }
            set
            {
                if ((_Alias != value))
                {
                    this.SendPropertyChanging();
                    this._Alias = value;
                    this.SendPropertyChanged("Alias");
                }
            }
        }

        [Column(Storage = "_PageType", DbType = "int", CanBeNull = true)]
        public PageType? PageType
        {
            get
            {
                return _PageType;
            }
            set
            {
                if ((_PageType != value))
                {
                    this.SendPropertyChanging();
                    this._PageType = value;
                    this.SendPropertyChanged("PageType");
                }
            }
        }
        [Column(Storage = "_Title", DbType = "NVarChar(150)")]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if ((_Title != value))
                {
                    this.SendPropertyChanging();
                    this._Title = value;
                    this.SendPropertyChanged("Title");
                }
            }
        }

        [Column(Storage = "_TemplateId", DbType = "int")]
        public int? TemplateId
        {
            get
            {
                return _TemplateId;
            }
            set
            {
                if ((_TemplateId != value))
                {
                    // Once the template reference is loaded or assigned, changing only the key
                    // would leave the key and the reference disagreeing, so LINQ to SQL's
                    // exception is thrown instead; in that state, change Template, which rewrites
                    // the key.
                    if (_Template.HasLoadedOrAssignedValue)
                    {
                        throw new System.Data.Linq.ForeignKeyReferenceAlreadyHasValueException();
                    }
                    this.SendPropertyChanging();
                    this._TemplateId = value;
                    this.SendPropertyChanged("TemplateId");
                }
            }
        }

        /// <summary>
        /// Unlike PageType, this is not nullable, so a page whose category was never set carries
        /// PageCategory's default value rather than null.
        /// </summary>
        [Column(Storage = "_PageCategory", DbType = "int", CanBeNull = false)]
        public PageCategory PageCategory
        {
            get
            {
                return _PageCategory;
            }
            set
            {
                if ((_PageCategory != value))
                {
                    this.SendPropertyChanging();
                    this._PageCategory = value;
                    this.SendPropertyChanged("PageCategory");
                }
            }
        }

        [Association(Name = "Generator_Page_Generator_Section", Storage = "_Generator_Sections",
            ThisKey = "Id", OtherKey = "PageId")]
        public EntitySet<Generator_Section> Generator_Sections
        {
            get
            {
                return _Generator_Sections;
            }
            set
            {
                // Assign replaces the contents of the existing set with those of value, so the
                // same EntitySet instance and its callbacks stay in place.
                _Generator_Sections.Assign(value);
            }
        }

        [Association(Name = "Generator_Template_Generator_Page", Storage = "_Template", ThisKey = "TemplateId",
            OtherKey = "Id", IsForeignKey = true)]
        public Generator_Template Template
        {
            get
            {
                return this._Template.Entity;
            }
            set
            {
                // This setter changes only the reference and the key; it adds or removes nothing
                // in any collection on the template. Example: assigning a template with Id 4
                // leaves TemplateId 4.
                Generator_Template previousValue = this._Template.Entity;
                if ((previousValue != value))
                {
                    this.SendPropertyChanging();
                    this._Template.Entity = value;
                    // The key follows the reference, as the TemplateId setter cannot once it is set.
                    this._TemplateId = value != null ? value.Id : default(int?);
                    this.SendPropertyChanged("Template");
                }
            }
        }

        #region INotifyPropertyChanging Members
        public event PropertyChangingEventHandler PropertyChanging;
        #endregion INotifyPropertyChanging Members

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// Raised before each mapped value changes, so a listening DataContext can record the
        /// original values before they are overwritten.
        /// </summary>
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(
                    this,
                    emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(
                    this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Called when a section is added to Generator_Sections; setting the section's Page points
        /// it back at this page, and that setter also copies this page's Id into the section's
        /// PageId.
        /// </summary>
        private void attach_Generator_Sections(Generator_Section entity)
        {
            this.SendPropertyChanging();
            entity.Page = this;
        }

        /// <summary>
        /// Called when a section leaves the set; clearing its Page also resets its PageId to 0.
        /// </summary>
        private void detach_Generator_Sections(Generator_Section entity)
        {
            this.SendPropertyChanging();
            entity.Page = null;
        }

        public static List<Generator_Page> List()
        {
            return Factory<DataCMSDataContext>.List<Generator_Page>();
        }

        public static List<Generator_Page> GetByPageCategory(PageCategory pageCategory)
        {
            // ToList runs the query immediately and returns every page whose PageCategory equals
            // the argument, or an empty list when none match.
            Factory fac = new Factory();
            var query = fac.FactoryContext.Generator_Page.Where(gp => gp.PageCategory.Equals(pageCategory));
            return query.ToList();
        }

        public static Generator_Page GetGeneratorPageById(int gPageId)
        {
            return Factory<DataCMSDataContext>.GetEntity<Generator_Page, int>(gPageId);
        }

        public static void Save(Generator_Page gPage)
        {
            Factory fac = new Factory();
            // Id 0 marks a page the database has not numbered yet, so only then is the page queued
            // for insert; a page with any other Id is not queued here and reaches the database
            // only through changes the submitting context already tracks.
            if (gPage.Id == 0)
            {
                fac.FactoryContext.Generator_Page.InsertOnSubmit(gPage);
            }
            Factory<DataCMSDataContext>.SubmitChanges();
        }
    }
}
