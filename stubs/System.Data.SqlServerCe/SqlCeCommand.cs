// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the command; it rewrites CommandText from SQL Server Compact's dialect
// into SQLite's (SqlCeDialect), binds the parameters and runs the statement on the SQLite connection.
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        /// <summary>
        /// Setting the environment variable SQLCE_STANDIN_TRACE to 1 writes each rewritten
        /// statement to standard error; the real SqlCeCommand has no such switch.
        /// </summary>
        private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLCE_STANDIN_TRACE") == "1";
        private SqlCeConnection connection;
        private SqlCeTransaction transaction;
        private CommandType commandType = CommandType.Text;
        private readonly SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText, SqlCeConnection connection = null)
        {
            CommandText = commandText;
            this.connection = connection;
        }

        public override string CommandText { get; set; } = string.Empty;

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType
        {
            get => commandType;
            set
            {
                // Only Text is accepted in this stub, unlike the real SqlCeCommand, which also
                // runs CommandType.TableDirect.
                if (value != CommandType.Text)
                    throw new NotSupportedException("SQL Server Compact runs only CommandType.Text commands.");
                commandType = value;
            }
        }

        [DefaultValue(true), DesignOnly(true), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override bool DesignTimeVisible { get; set; } = true;

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection
        {
            get => connection;
            set => connection = value;
        }

        protected override DbConnection DbConnection
        {
            get => connection;
            set => connection = value == null ? null : value as SqlCeConnection
                ?? throw new ArgumentException("A SqlCeCommand needs a SqlCeConnection.");
        }

        public new SqlCeTransaction Transaction
        {
            get => transaction;
            set => transaction = value;
        }

        protected override DbTransaction DbTransaction
        {
            get => transaction;
            set => transaction = value == null ? null : value as SqlCeTransaction
                ?? throw new ArgumentException("A SqlCeCommand needs a SqlCeTransaction.");
        }

        public new SqlCeParameterCollection Parameters => parameters;

        protected override DbParameterCollection DbParameterCollection => parameters;

        protected override DbParameter CreateDbParameter() => new SqlCeParameter();

        public new SqlCeParameter CreateParameter() => new SqlCeParameter();

        public override void Cancel() { }

        /// <summary>
        /// Prepare does nothing in this stub, while the real SqlCeCommand prepares a compiled
        /// version of the command on the data source.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            using (var cmd = ToSqlite())
                return cmd.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public new SqlCeDataReader ExecuteReader() => (SqlCeDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior) => (SqlCeDataReader)ExecuteDbDataReader(behavior);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var cmd = ToSqlite();
            try
            {
                return new SqlCeDataReader(cmd.ExecuteReader(behavior), cmd);
            }
            catch
            {
                cmd.Dispose();
                throw;
            }
        }

        /// <summary>Which parameters hold text and which numbers (the '+' rewrite needs to know).</summary>
        private Dictionary<string, SqlCeDialect.ValueKind> ParameterKinds()
        {
            var kinds = new Dictionary<string, SqlCeDialect.ValueKind>(StringComparer.OrdinalIgnoreCase);
            foreach (SqlCeParameter p in parameters.Items)
            {
                string name = p.ParameterName.StartsWith("@", StringComparison.Ordinal) ? p.ParameterName : "@" + p.ParameterName;
                object v = p.Value;
                kinds[name] = v is string || v is char || v is char[] ? SqlCeDialect.ValueKind.Text
                    : v == null || v is DBNull || v is bool || v is DateTime || v is Guid || v is byte[] ? SqlCeDialect.ValueKind.Unknown
                    : v is IConvertible ? SqlCeDialect.ValueKind.Number : SqlCeDialect.ValueKind.Unknown;
            }
            return kinds;
        }

        /// <summary>The SQLite command: the rewritten text, the transaction and the parameters.</summary>
        private SqliteCommand ToSqlite()
        {
            if (connection == null || connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command needs an open SqlCeConnection.");
            var cmd = connection.Inner.CreateCommand();
            cmd.CommandText = SqlCeDialect.ToSqlite(CommandText, ParameterKinds());
            if (Trace) Console.Error.WriteLine("[SqlCe->SQLite] " + cmd.CommandText);
            if (CommandTimeout > 0) cmd.CommandTimeout = CommandTimeout;
            if (transaction != null) cmd.Transaction = transaction.Inner;
            foreach (SqlCeParameter p in parameters.Items)
            {
                if (p.Direction != ParameterDirection.Input)
                    throw new NotSupportedException("SQL Server Compact commands take input parameters only.");
                cmd.Parameters.Add(new SqliteParameter(p.ParameterName, SqlCeValues.ToSqlite(p.Value, p.SqlDbType)));
            }
            return cmd;
        }
    }
}
