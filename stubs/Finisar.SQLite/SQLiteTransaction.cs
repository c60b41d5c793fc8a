// Replacement for Finisar.SQLite's SQLiteTransaction: a transaction on one connection, over Microsoft.Data.Sqlite.
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>
    /// A transaction begun with SQLiteConnection.BeginTransaction. Every command run on the connection
    /// while it is open takes part in it. Rollback after the transaction has ended does nothing.
    /// </summary>
    public class SQLiteTransaction
    {
        private readonly SQLiteConnection connection;
        private SqliteTransaction inner;

        internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner)
        {
            this.connection = connection;
            this.inner = inner;
        }

        internal SqliteTransaction Inner => inner;

        internal bool IsOpen => inner != null && ReferenceEquals(connection.ActiveTransaction, this);

        public void Commit()
        {
            if (!IsOpen)
                throw new System.InvalidOperationException("The transaction has already ended.");
            inner.Commit();
            End();
        }

        public void Rollback()
        {
            if (!IsOpen)
                return;
            try
            {
                inner.Rollback();
            }
            finally
            {
                End();
            }
        }

        private void End()
        {
            connection.TransactionEnded(this);
            inner.Dispose();
            inner = null;
        }
    }
}
