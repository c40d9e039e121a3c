// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: a command parameter and the parameter collection. LINQ to SQL sets
// SqlDbType (and Precision/Scale) by reflection, so they are plain properties here.
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A command parameter and the list-backed collection that holds such parameters, which finds
    /// one by name case-insensitively with any leading @, : or $ ignored. In this stub SqlDbType
    /// and DbType are separate properties: setting SqlDbType leaves DbType unchanged, and a DbType
    /// that was never set follows the CLR type of Value. The SQL Server Compact parameter instead
    /// keeps the two types in step.
    /// </summary>
    public sealed class SqlCeParameter : DbParameter
    {
        private DbType? dbType;

        public SqlCeParameter() { }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public override DbType DbType
        {
            get => dbType ?? (Value == null || Value is DBNull ? DbType.Object : SqlCeValues.DbTypeOf(Value.GetType()));
            set => dbType = value;
        }

        /// <summary>The SQL Server type LINQ to SQL assigns (a string sent for a UniqueIdentifier is bound as a Guid).</summary>
        public SqlDbType SqlDbType { get; set; } = SqlDbType.NVarChar;

        public override byte Precision { get; set; }

        public override byte Scale { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; } = string.Empty;

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = string.Empty;

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType() => dbType = null;
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> items = new List<SqlCeParameter>();

        internal IEnumerable<SqlCeParameter> Items => items;

        public override int Count => items.Count;

        public override object SyncRoot => ((ICollection)items).SyncRoot;

        public SqlCeParameter Add(string parameterName, object value)
        {
            var p = new SqlCeParameter(parameterName, value);
            items.Add(p);
            return p;
        }

        public override int Add(object value)
        {
            items.Add(Cast(value));
            return items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (object value in values) Add(value);
        }

        public override void Clear() => items.Clear();

        public override bool Contains(object value) => value is SqlCeParameter p && items.Contains(p);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => items.GetEnumerator();

        public override int IndexOf(object value) => value is SqlCeParameter p ? items.IndexOf(p) : -1;

        public override int IndexOf(string parameterName) =>
            items.FindIndex(p => string.Equals(Bare(p.ParameterName), Bare(parameterName), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => items.Insert(index, Cast(value));

        public override void Remove(object value) => items.Remove(Cast(value));

        public override void RemoveAt(int index) => items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => items.RemoveAt(Find(parameterName));

        protected override DbParameter GetParameter(int index) => items[index];

        protected override DbParameter GetParameter(string parameterName) => items[Find(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => items[index] = Cast(value);

        protected override void SetParameter(string parameterName, DbParameter value) => items[Find(parameterName)] = Cast(value);

        private int Find(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            return i;
        }

        private static string Bare(string name) => (name ?? string.Empty).TrimStart('@', ':', '$');

        private static SqlCeParameter Cast(object value) =>
            value as SqlCeParameter ?? throw new InvalidCastException("Only SqlCeParameter objects can be added.");
    }
}
