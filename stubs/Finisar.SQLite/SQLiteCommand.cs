// Replacement for Finisar.SQLite's SQLiteCommand: an IDbCommand that binds named (@x) and positional (?) parameters, over Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Microsoft.Data.Sqlite;

namespace Finisar.SQLite
{
    /// <summary>
    /// A SQL command on one connection (made by SQLiteConnection.CreateCommand). Parameters added through
    /// IDbCommand.CreateParameter / Parameters are bound by name when they have one ("@x") and, when they
    /// have none, in order to the "?" marks of the text. A null value is bound as NULL.
    /// </summary>
    public class SQLiteCommand : IDbCommand
    {
        private const string PositionalPrefix = "@__positional";

        private readonly SQLiteConnection connection;
        private readonly SqliteCommand inner;
        // Holds the parameters as the caller adds them; they are copied onto 'inner' at each execution.
        private readonly SqliteCommand parameterHolder = new SqliteCommand();
        private string commandText = "";
        private SqliteDataReader openReader;

        internal SQLiteCommand(SQLiteConnection connection)
        {
            this.connection = connection;
            inner = connection.Inner.CreateCommand();
        }

        public string CommandText
        {
            get { return commandText; }
            set
            {
                CloseOpenReader();
                commandText = value ?? "";
            }
        }

        /// <summary>Seconds to keep retrying while the database is busy; 0 waits without limit.</summary>
        public int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public SQLiteTransaction Transaction { get; set; }

        public int ExecuteNonQuery()
        {
            Prepare();
            return inner.ExecuteNonQuery();
        }

        public SQLiteDataReader ExecuteReader()
        {
            return new SQLiteDataReader(ExecuteInnerReader(CommandBehavior.Default));
        }

        /// <summary>The first column of the first row (COUNT as Int64, NULL as DBNull); null when there is no row.</summary>
        public object ExecuteScalar()
        {
            Prepare();
            return inner.ExecuteScalar();
        }

        private SqliteDataReader ExecuteInnerReader(CommandBehavior behavior)
        {
            Prepare();
            openReader = inner.ExecuteReader(behavior);
            return openReader;
        }

        private void CloseOpenReader()
        {
            if (openReader != null)
            {
                openReader.Dispose();
                openReader = null;
            }
        }

        /// <summary>Gets the inner command ready: its text, its parameters and the connection's open transaction.</summary>
        private void Prepare()
        {
            CloseOpenReader();

            var unnamed = new List<SqliteParameter>();
            inner.Parameters.Clear();
            foreach (SqliteParameter p in parameterHolder.Parameters)
            {
                if (string.IsNullOrEmpty(p.ParameterName))
                    unnamed.Add(p);
                else
                    inner.Parameters.Add(Copy(p, p.ParameterName));
            }

            int marks;
            inner.CommandText = NamePositionalMarks(commandText, out marks);
            if (marks != unnamed.Count)
                throw new InvalidOperationException("The SQL text has " + marks + " '?' mark(s) but "
                    + unnamed.Count + " parameter(s) without a name were given.");
            for (int i = 0; i < unnamed.Count; i++)
                inner.Parameters.Add(Copy(unnamed[i], PositionalPrefix + i));

            // SQLite runs every statement of a connection inside the transaction open on it.
            SQLiteTransaction open = connection.ActiveTransaction;
            inner.Transaction = open?.Inner;
        }

        private static SqliteParameter Copy(SqliteParameter p, string name)
        {
            var copy = new SqliteParameter(name, p.Value ?? DBNull.Value);
            if (p.Size != 0)
                copy.Size = p.Size;
            return copy;
        }

        /// <summary>
        /// Gives the n-th "?" of the SQL text (outside quotes and comments) the name "@__positional" + n,
        /// since Microsoft.Data.Sqlite binds parameters by name only. "?NNN" marks are left as they are.
        /// </summary>
        internal static string NamePositionalMarks(string sql, out int count)
        {
            count = 0;
            if (sql.IndexOf('?') < 0)
                return sql;
            var sb = new StringBuilder(sql.Length + 16);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '`' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    int end = i + 1;
                    while (end < sql.Length)
                    {
                        if (sql[end] == close)
                        {
                            // A doubled quote inside a quoted part stands for the quote itself.
                            if (close != ']' && end + 1 < sql.Length && sql[end + 1] == close)
                            {
                                end += 2;
                                continue;
                            }
                            break;
                        }
                        end++;
                    }
                    end = Math.Min(end + 1, sql.Length);
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sql.Length : end + 2;
                    sb.Append(sql, i, end - i);
                    i = end;
                }
                else if (c == '?' && !(i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    sb.Append(PositionalPrefix).Append(count);
                    count++;
                    i++;
                }
                else
                {
                    sb.Append(c);
                    i++;
                }
            }
            return sb.ToString();
        }

        // IDbCommand, for callers that add parameters through the interface.

        IDataParameterCollection IDbCommand.Parameters => parameterHolder.Parameters;

        IDbDataParameter IDbCommand.CreateParameter() => parameterHolder.CreateParameter();

        string IDbCommand.CommandText
        {
            get { return CommandText; }
            set { CommandText = value; }
        }

        int IDbCommand.CommandTimeout
        {
            get { return CommandTimeout; }
            set { CommandTimeout = value; }
        }

        CommandType IDbCommand.CommandType
        {
            get { return CommandType.Text; }
            set
            {
                if (value != CommandType.Text)
                    throw new ArgumentException("Only CommandType.Text is supported.");
            }
        }

        IDbConnection IDbCommand.Connection
        {
            get { return connection.Inner; }
            set { throw new NotSupportedException("A command stays on the connection that created it."); }
        }

        IDbTransaction IDbCommand.Transaction
        {
            get { return Transaction?.Inner; }
            set
            {
                if (value != null)
                    throw new NotSupportedException("Set SQLiteCommand.Transaction instead.");
                Transaction = null;
            }
        }

        UpdateRowSource IDbCommand.UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        int IDbCommand.ExecuteNonQuery() => ExecuteNonQuery();

        IDataReader IDbCommand.ExecuteReader() => ExecuteInnerReader(CommandBehavior.Default);

        IDataReader IDbCommand.ExecuteReader(CommandBehavior behavior) => ExecuteInnerReader(behavior);

        object IDbCommand.ExecuteScalar() => ExecuteScalar();

        void IDbCommand.Prepare() => Prepare();

        void IDbCommand.Cancel() => inner.Cancel();

        void IDisposable.Dispose()
        {
            CloseOpenReader();
            inner.Dispose();
            parameterHolder.Dispose();
        }
    }
}
