// Replacement for Finisar.SQLite's SQLiteDataReader: reads the rows of a query, over Microsoft.Data.Sqlite.
using System;
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>
    /// The rows of a query, one at a time. A column's value comes as SQLite stores it: INTEGER as Int64,
    /// REAL as Double, TEXT as String, BLOB as byte[], NULL as DBNull.
    /// </summary>
    public class SQLiteDataReader
    {
        private readonly SqliteDataReader inner;

        internal SQLiteDataReader(SqliteDataReader inner)
        {
            this.inner = inner;
        }

        public bool Read() => inner.Read();

        public void Close() => inner.Dispose();

        public int FieldCount => inner.FieldCount;

        /// <summary>The value of the named column in the current row (the name's case does not matter).</summary>
        public object this[string name]
        {
            get
            {
                int ordinal = -1;
                for (int i = 0; i < inner.FieldCount && ordinal < 0; i++)
                    if (string.Equals(inner.GetName(i), name, StringComparison.Ordinal))
                        ordinal = i;
                for (int i = 0; i < inner.FieldCount && ordinal < 0; i++)
                    if (string.Equals(inner.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                        ordinal = i;
                if (ordinal < 0)
                    throw new IndexOutOfRangeException("No column named " + name + ".");
                return inner.GetValue(ordinal);
            }
        }
    }
}
