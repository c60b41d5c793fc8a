// Replacement for Finisar.SQLite's SQLiteConnection: Finisar's connection string translated, the work handed to Microsoft.Data.Sqlite.
using System;
using System.IO;
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>
    /// A connection to one SQLite database file. Finisar's connection-string keywords are translated:
    /// "Data Source" is the file; "New=True" starts a new database file (an existing one is replaced by
    /// an empty one); otherwise the file must already exist; "Version", "UTF8Encoding", "UTF16Encoding"
    /// and "Compress" have no counterpart and are dropped. Connections are not pooled: Close closes the file.
    /// </summary>
    public class SQLiteConnection
    {
        static SQLiteConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        private readonly SqliteConnection inner;
        private readonly string dataSource;
        private readonly bool isNew;
        private SQLiteTransaction activeTransaction;

        public SQLiteConnection(string connectionString)
        {
            var builder = new SqliteConnectionStringBuilder();
            foreach (string pair in (connectionString ?? "").Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                {
                    if (pair.Trim().Length > 0)
                        throw new ArgumentException("Bad connection string part: " + pair);
                    continue;
                }
                string key = pair.Substring(0, eq).Trim();
                string value = pair.Substring(eq + 1).Trim();
                switch (key.ToLowerInvariant())
                {
                    case "data source":
                    case "datasource":
                        dataSource = value;
                        break;
                    case "new":
                        isNew = ParseBool(value);
                        break;
                    case "version":
                    case "utf8encoding":
                    case "utf16encoding":
                    case "compress":
                        break;
                    default:
                        builder[key] = value;
                        break;
                }
            }
            if (string.IsNullOrEmpty(dataSource))
                throw new ArgumentException("The connection string names no Data Source.");
            builder.DataSource = dataSource;
            builder.Mode = isNew ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
            builder.Pooling = false;
            inner = new SqliteConnection(builder.ToString());
        }

        private static bool ParseBool(string value)
        {
            return value.Equals("true", StringComparison.OrdinalIgnoreCase)
                || value.Equals("yes", StringComparison.OrdinalIgnoreCase)
                || value == "1";
        }

        internal SqliteConnection Inner => inner;

        /// <summary>The transaction begun on this connection and not yet committed or rolled back.</summary>
        internal SQLiteTransaction ActiveTransaction => activeTransaction;

        internal void TransactionEnded(SQLiteTransaction transaction)
        {
            if (ReferenceEquals(activeTransaction, transaction))
                activeTransaction = null;
        }

        public void Open()
        {
            activeTransaction = null;
            if (isNew && dataSource != ":memory:" && File.Exists(dataSource))
                File.Delete(dataSource);
            inner.Open();
        }

        public void Close()
        {
            // Closing rolls back a transaction still open, as SQLite does when its handle is closed.
            activeTransaction = null;
            inner.Close();
        }

        public SQLiteCommand CreateCommand()
        {
            return new SQLiteCommand(this);
        }

        public SQLiteTransaction BeginTransaction()
        {
            // "BEGIN" (deferred), as a plain SQLite transaction starts.
            var transaction = new SQLiteTransaction(this, inner.BeginTransaction(deferred: true));
            activeTransaction = transaction;
            return transaction;
        }
    }
}
