// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: a transaction, a SQLite transaction whose Connection is the SqlCeConnection
// (LINQ to SQL checks that).
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private SqlCeConnection connection;
        private readonly IsolationLevel isolationLevel;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            Inner = inner;
            this.isolationLevel = isolationLevel;
        }

        internal SqliteTransaction Inner { get; private set; }

        public new SqlCeConnection Connection => connection;

        protected override DbConnection DbConnection => connection;

        public override IsolationLevel IsolationLevel => isolationLevel;

        public override void Commit()
        {
            Check();
            Inner.Commit();
            connection = null;
        }

        public override void Rollback()
        {
            Check();
            Inner.Rollback();
            connection = null;
        }

        private void Check()
        {
            if (connection == null)
                throw new InvalidOperationException("This transaction has completed; it is no longer usable.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null)
            {
                Inner.Dispose(); // rolls back when neither committed nor rolled back
                Inner = null;
                connection = null;
            }
            base.Dispose(disposing);
        }
    }
}
