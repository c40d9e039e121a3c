// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the data reader LINQ to SQL's materializer is compiled against; it reads
// the SQLite reader and converts each value to the CLR type asked for (GetInt32 on a long, GetGuid on a blob, ...).
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader inner;
        private readonly SqliteCommand command;

        internal SqlCeDataReader(SqliteDataReader inner, SqliteCommand command)
        {
            this.inner = inner;
            this.command = command;
        }

        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => inner.Read();
        public override bool NextResult() => inner.NextResult();
        public override void Close()
        {
            inner.Close();
            command.Dispose();
        }

        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);

        /// <summary>The CLR type SQL Server Compact would give. Mono.Data.Sqlite's answer, except for an integer key
        /// (declared INTEGER so that SQLite numbers it, it was Int): Int32. LINQ to SQL copies a reader into a DataTable
        /// whose reader unboxes strictly, so the two must agree.</summary>
        public override Type GetFieldType(int ordinal) =>
            IsIntegerKey(ordinal) ? typeof(int) : inner.GetFieldType(ordinal);

        private bool IsIntegerKey(int ordinal) =>
            string.Equals(inner.GetDataTypeName(ordinal), "INTEGER", StringComparison.OrdinalIgnoreCase);

        public override DataTable GetSchemaTable()
        {
            var table = inner.GetSchemaTable();
            if (table != null && table.Columns.Contains("DataType"))
                for (int i = 0; i < table.Rows.Count && i < FieldCount; i++)
                    table.Rows[i]["DataType"] = GetFieldType(i);
            return table;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this, false);

        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);

        /// <summary>The value as Mono.Data.Sqlite gives it: converted by the column's declared type when it has one
        /// (Bit to bool, UniqueIdentifier to Guid, DateTime to DateTime, ...), otherwise SQLite's own storage class.</summary>
        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            return value is long l && l >= int.MinValue && l <= int.MaxValue && IsIntegerKey(ordinal) ? (int)l : value;
        }

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override bool GetBoolean(int ordinal) => SqlCeValues.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => SqlCeValues.ToNumber<byte>(GetValue(ordinal));
        public override short GetInt16(int ordinal) => SqlCeValues.ToNumber<short>(GetValue(ordinal));
        public override int GetInt32(int ordinal) => SqlCeValues.ToNumber<int>(GetValue(ordinal));
        public override long GetInt64(int ordinal) => SqlCeValues.ToNumber<long>(GetValue(ordinal));
        public override float GetFloat(int ordinal) => SqlCeValues.ToNumber<float>(GetValue(ordinal));
        public override double GetDouble(int ordinal) => SqlCeValues.ToNumber<double>(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => SqlCeValues.ToDecimal(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => SqlCeValues.ToDateTime(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => SqlCeValues.ToGuid(GetValue(ordinal));
        public override char GetChar(int ordinal) => SqlCeValues.ToChar(GetValue(ordinal));
        public override string GetString(int ordinal) => SqlCeValues.ToText(GetValue(ordinal));

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            object v = GetValue(ordinal);
            byte[] data = v as byte[] ?? (v is Guid g ? g.ToByteArray() : Text.Encoding.UTF8.GetBytes(SqlCeValues.ToText(v)));
            return CopyOut(data, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) =>
            CopyOut(GetString(ordinal).ToCharArray(), dataOffset, buffer, bufferOffset, length);

        private static long CopyOut<T>(T[] data, long dataOffset, T[] buffer, int bufferOffset, int length)
        {
            if (buffer == null) return data.Length;
            long n = Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }
}
