/*
 * Maps rows of dbo.SettingsMasterPageAdmin as plain LINQ to SQL objects, each holding a Guid Id, a
 * Guid PlaceholderId, and a setting key and value. It raises no change events and marks no column
 * as the primary key, so a DataContext finds edits by comparing snapshots.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace ralmeVio.CMS.Data.Entities
{
    [Table(Name = "dbo.SettingsMasterPageAdmin")]
    public class SettingsMasterPageAdmin
    {
        private System.Guid _Id;

        private System.Guid _PlaceholderId;

        private string _SettingKey;

        private string _SettingValue;

        public SettingsMasterPageAdmin()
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
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        /// <summary>
        /// A bare Guid column; this class maps no association over it, so any link to another table
        /// has to be made in queries.
        /// </summary>
        [Column(Storage = "_PlaceholderId", DbType = "UniqueIdentifier NOT NULL")]
        public System.Guid PlaceholderId
        {
            get
            {
                return this._PlaceholderId;
            }
            set
            {
                if ((this._PlaceholderId != value))
                {
                    this._PlaceholderId = value;
                }
            }
        }

        [Column(Storage = "_SettingKey", DbType = "NChar(50) NOT NULL", CanBeNull = false)]
        public string SettingKey
        {
            get
            {
                return this._SettingKey;
            }
            set
            {
                if ((this._SettingKey != value))
                {
                    this._SettingKey = value;
                }
            }
        }

        /// <summary>
        /// SettingValue has the same fixed NChar(50) type as SettingKey, so both come back
        /// space-padded to 50 characters, and a longer value does not fit the column.
        /// </summary>
        [Column(Storage = "_SettingValue", DbType = "NChar(50) NOT NULL", CanBeNull = false)]
        public string SettingValue
        {
            get
            {
                return this._SettingValue;
            }
            set
            {
                if ((this._SettingValue != value))
                {
                    this._SettingValue = value;
                }
            }
        }
    }
}
