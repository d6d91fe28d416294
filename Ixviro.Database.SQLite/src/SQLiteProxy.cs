using System;
using System.IO;
using SQLite;

namespace Ixviro.Database.SQLite
{
    /// <summary>
    /// One open SQLite database file, reached through sqlite-net's <see cref="SQLiteConnection"/>.
    /// Without auto-commit, every change made through <see cref="Connection"/> stays in the
    /// transaction begun by the constructor until <see cref="CommitTransaction"/>; what is not
    /// committed is rolled back by <see cref="Dispose"/>.
    /// </summary>
    public class SQLiteProxy : IDisposable
    {
        /// <summary>
        /// The sqlite-net connection to the database file.
        /// </summary>
        public SQLiteConnection Connection { get; private set; }

        /// <summary>
        /// Opens an existing database file; it is not created here (see <see cref="CreateDb"/>).
        /// </summary>
        /// <param name="databasePath">Path of the database file.</param>
        /// <param name="autoCommit">
        /// <c>true</c> to commit each statement on its own; <c>false</c> to keep the changes in one
        /// transaction until <see cref="CommitTransaction"/>.
        /// </param>
        public SQLiteProxy(string databasePath, bool autoCommit = true)
        {
            Connection = new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex);

            if (!autoCommit)
            {
                Connection.BeginTransaction();
            }
        }

        /// <summary>
        /// Tells whether the database file exists.
        /// </summary>
        public static bool IsAvailableDatabase(string databasePath)
        {
            return File.Exists(databasePath);
        }

        /// <summary>
        /// Creates an empty database file at <paramref name="databasePath"/>; an existing file is
        /// opened and left as it is.
        /// </summary>
        public static void CreateDb(string databasePath)
        {
            using (new SQLiteConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex))
            {
            }
        }

        /// <summary>
        /// Tells whether the database holds a table named <paramref name="tableName"/>.
        /// </summary>
        public bool IsExistingTable(string tableName)
        {
            return Connection.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?", tableName) > 0;
        }

        /// <summary>
        /// Commits the open transaction, if any. Later changes are committed statement by
        /// statement.
        /// </summary>
        public void CommitTransaction()
        {
            if (Connection.IsInTransaction)
            {
                Connection.Commit();
            }
        }

        /// <summary>
        /// Rolls back what was not committed and closes the database.
        /// </summary>
        public void Dispose()
        {
            if (Connection == null)
            {
                return;
            }

            if (Connection.IsInTransaction)
            {
                Connection.Rollback();
            }

            Connection.Dispose();
            Connection = null;
        }
    }
}
