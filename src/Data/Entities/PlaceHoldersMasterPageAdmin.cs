/*
 * Maps rows of dbo.PlaceHoldersMasterPageAdmin to plain LINQ to SQL objects, each holding a Guid
 * Id, a placeholder name, a module name and a weight. Unlike the Generator entities, it raises no
 * change events and marks no column as the primary key.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.PlaceHoldersMasterPageAdmin")]
    public class PlaceHoldersMasterPageAdmin
    {
        private System.Guid _Id;

        private string _Placeholder;

        private string _Module;

        private int _Weight;

        public PlaceHoldersMasterPageAdmin()
        {
        }
        [Column(Storage = "_Id", DbType = "UniqueIdentifier NOT NULL")]
        public System.Guid Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // The setters only store a changed value; with no PropertyChanging event, a
                // DataContext has to compare against its own snapshot of the original values to
                // find edits.
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        /// <summary>
        /// NChar(50) is fixed length, so SQL Server returns values padded with spaces to 50
        /// characters; "main" reads back as "main" followed by 46 spaces, and comparisons against
        /// it may need Trim.
        /// </summary>
        [Column(Storage = "_Placeholder", DbType = "NChar(50) NOT NULL", CanBeNull = false)]
        public string Placeholder
        {
            get
            {
                return this._Placeholder;
            }
            set
            {
                if ((this._Placeholder != value))
                {
                    this._Placeholder = value;
                }
            }
        }

        /// <summary>
        /// Module is also fixed length, at 150 characters, so it comes back padded in the same way.
        /// </summary>
        [Column(Storage = "_Module", DbType = "NChar(150) NOT NULL", CanBeNull = false)]
        public string Module
        {
            get
            {
                return this._Module;
            }
            set
            {
                if ((this._Module != value))
                {
                    this._Module = value;
                }
            }
        }

        [Column(Storage = "_Weight", DbType = "Int NOT NULL")]
        public int Weight
        {
            get
            {
                return this._Weight;
            }
            set
            {
                if ((this._Weight != value))
                {
                    this._Weight = value;
                }
            }
        }
    }
}
