/*
 * Maps one action log entry to a LINQ to SQL table row through attributes. The log classes fill
 * instances and insert them through Factory<LogDataContext>.
 */
using System;
using System.Data.Linq.Mapping;
using ralmeVio.DataCore;

namespace ralmeVio.Log.DAO
{
    /// <summary>One stored change: which field of which row changed, from what to what, and when.</summary>
    [Serializable]
    [Table(Name = "dbo.ActionLog")]
    public class ActionLog : IIdentifier<int>
    {
        /// <summary>
        /// The database assigns Id on insert, and AutoSync copies it back into the object after the
        /// submit, so it reads 0 before then.
        /// </summary>
        [Column(DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string EntityType { get; set; }

        [Column(DbType = "NVarChar(64)")]
        public string ObjectId { get; set; }

        [Column(DbType = "NVarChar(256) NOT NULL", CanBeNull = false)]
        public string Field { get; set; }

        [Column(DbType = "NVarChar(MAX)")]
        public string OldValue { get; set; }

        [Column(DbType = "NVarChar(MAX)")]
        public string NewValue { get; set; }

        /// <summary>
        /// The enum is stored as its int value, so the order of the ActionType members fixes what
        /// each stored number means.
        /// </summary>
        [Column(DbType = "Int NOT NULL")]
        public ActionType ActionType { get; set; }

        [Column(DbType = "DateTime NOT NULL")]
        public DateTime Time { get; set; }
    }
}
