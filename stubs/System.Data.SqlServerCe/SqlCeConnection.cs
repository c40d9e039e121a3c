// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the connection, a SQLite connection on the file named by "Data Source".
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string connectionString = string.Empty;
        private SqliteConnection inner;
        private Transactions.Transaction enlisted;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>The SQLite connection that does the work.</summary>
        internal SqliteConnection Inner => inner ?? (inner = new SqliteConnection(ToSqliteConnectionString(connectionString)));

        /// <summary>The connection string as set, saying MultipleActiveResultSets=True: SQLite runs several readers on
        /// one connection, and LINQ to SQL reads this to know it need not copy an open reader into a DataTable
        /// before it runs a nested query (LoadWith, a subquery per row).</summary>
        public override string ConnectionString
        {
            get => connectionString.Length == 0 || connectionString.IndexOf("MultipleActiveResultSets", StringComparison.OrdinalIgnoreCase) >= 0
                ? connectionString
                : connectionString.TrimEnd(';', ' ') + ";MultipleActiveResultSets=True";
            set
            {
                if (inner != null && inner.State != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection string cannot be changed while the connection is open.");
                connectionString = value ?? string.Empty;
                inner?.Dispose();
                inner = null;
            }
        }

        public override string Database => string.Empty;

        public override string DataSource => GetDataSource(connectionString);

        public override string ServerVersion => "3.5.0.0";

        public override ConnectionState State => inner == null ? ConnectionState.Closed : inner.State;

        public override int ConnectionTimeout => 0;

        public override void Open()
        {
            if (State == ConnectionState.Open)
                throw new InvalidOperationException("The connection is already open.");
            Inner.Open();
            enlisted = null;
            EnlistTransaction(Transactions.Transaction.Current);
        }

        public override void Close() => inner?.Close();

        /// <summary>Joins a System.Transactions transaction: Open() joins the ambient one, and LINQ to SQL asks again
        /// inside a TransactionScope, which is then nothing more to do.</summary>
        public override void EnlistTransaction(Transactions.Transaction transaction)
        {
            if (transaction == null || transaction.Equals(enlisted) && enlisted.TransactionInformation.Status == Transactions.TransactionStatus.Active)
                return;
            Inner.EnlistTransaction(transaction);
            enlisted = transaction;
        }

        public override void ChangeDatabase(string databaseName) =>
            throw new NotSupportedException("SQL Server Compact has one database per file.");

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (State != ConnectionState.Open)
                throw new InvalidOperationException("The connection must be open to begin a transaction.");
            // SQLite transactions are serializable; SQL Server Compact's default ReadCommitted is weaker, so both fit.
            return new SqlCeTransaction(this, inner.BeginTransaction(), isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel);
        }

        public new SqlCeTransaction BeginTransaction() => (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel) => (SqlCeTransaction)BeginDbTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        public new SqlCeCommand CreateCommand() => (SqlCeCommand)CreateDbCommand();

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        protected override void Dispose(bool disposing)
        {
            if (disposing && inner != null)
            {
                inner.Dispose();
                inner = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>The file named by "Data Source" ("|DataDirectory|" expanded as SQL Server Compact does).</summary>
        internal static string GetDataSource(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? string.Empty };
            object value;
            if (!builder.TryGetValue("Data Source", out value) && !builder.TryGetValue("DataSource", out value))
                return string.Empty;
            string path = Convert.ToString(value, Globalization.CultureInfo.InvariantCulture);
            const string dataDirectory = "|DataDirectory|";
            if (path.StartsWith(dataDirectory, StringComparison.OrdinalIgnoreCase))
            {
                string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir)) dir = AppDomain.CurrentDomain.BaseDirectory;
                path = Path.Combine(dir, path.Substring(dataDirectory.Length).TrimStart('\\', '/'));
            }
            return path;
        }

        private static string ToSqliteConnectionString(string connectionString)
        {
            string path = GetDataSource(connectionString);
            if (path.Length == 0)
                throw new ArgumentException("The connection string has no Data Source.");
            // SQL Server Compact refuses to open a file that does not exist (SqlCeEngine.CreateDatabase makes it);
            // DateTimes are stored as ISO-8601 text and Guids as 16-byte blobs, Mono.Data.Sqlite's own conversions.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = path,
                FailIfMissing = true,
                DateTimeFormat = SQLiteDateFormats.ISO8601,
                BinaryGUID = true,
                Enlist = false, // Open() enlists itself (see EnlistTransaction)
            };
            return builder.ConnectionString;
        }
    }
}
