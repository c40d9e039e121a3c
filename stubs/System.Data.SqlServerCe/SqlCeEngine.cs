// Stand-in for the SQL Server Compact (System.Data.SqlServerCe) provider: it hands the work to SQLite
// through Mono.Data.Sqlite. This file: the engine LINQ to SQL's CreateDatabase() calls to make the database file.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }

        public SqlCeEngine(string connectionString) { LocalConnectionString = connectionString; }

        public string LocalConnectionString { get; set; }

        /// <summary>Creates the empty database file; fails when it exists, as SQL Server Compact does.</summary>
        public void CreateDatabase()
        {
            string path = SqlCeConnection.GetDataSource(LocalConnectionString);
            if (path.Length == 0)
                throw new InvalidOperationException("The connection string has no Data Source.");
            if (File.Exists(path))
                throw new IOException("The database file already exists: " + path);
            SqliteConnection.CreateFile(path);
        }

        public void Dispose() { }
    }
}
