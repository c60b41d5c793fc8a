/*
 * Reads and writes subject, topic and subtopic rows, plus one hierarchy lookup, in a SQLite
 * database through the Finisar provider. Every method opens its own connection from
 * ConnectionString2 and closes it in a finally block. SQL is built by concatenating values between
 * single quotes, with text values passed through EscapeSqlValue. The Save methods use a COUNT(*)
 * probe to choose between UPDATE and INSERT, and the list overloads run a whole batch in one
 * transaction that is rolled back on the first failure. The Marks methods add the given amounts
 * onto the stored columns, and every failure is logged through Utils.LogFile and reported as false
 * or null.
 */
namespace PELRARA
{
    using SHIELD;
    using System;
    using System.Collections.Generic;

    internal partial class DB_Helper
    {
        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal: O'Neil becomes
        /// O''Neil, which SQLite reads back as O'Neil. Null is returned as null; string.Concat and
        /// string.Format render it as nothing, so the statement gets an empty literal ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Upsert keyed on ID. It first counts the rows that have tt.ID, then sends either an
        /// UPDATE or an INSERT on the same command. The two statements are separate and run outside
        /// any transaction. Returns true once the write statement has run, and false after logging
        /// any exception.
        /// </summary>
        public bool SaveSubject(SUBJECTS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                // The integer ID is formatted straight into the literal, unescaped, so ID 5 gives
                // WHERE ID='5'.
                string str = string.Format("SELECT COUNT(*) FROM " + sSUBJECTS_TABLE + " WHERE ID='{0}';", tt.ID);
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                // The scalar is turned into a string and then parsed, so a count of 0 goes to
                // INSERT and anything higher goes to UPDATE.
                if (Convert.ToInt32(command.ExecuteScalar().ToString()) > 0)
                {
                    // The UPDATE rewrites only Name and CompetitionID. The ID stays as the match
                    // key, and the marks columns are left as they are.
                    str = string.Concat(new object[] { "UPDATE ", sSUBJECTS_TABLE, " SET ", SUBJECTS_TABLE.COLUMN_NAMES.Name, " = '", EscapeSqlValue(tt.Name), "' , ", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, " = '", tt.CompetitionID.ToString(), "' WHERE ", SUBJECTS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "'" });
                }
                else
                {
                    // The INSERT sets only ID, Name and CompetitionID, so the other columns of the
                    // new row are not given values here.
                    str = string.Concat(new object[] { "INSERT INTO ", sSUBJECTS_TABLE, " (", SUBJECTS_TABLE.COLUMN_NAMES.ID, ", ", SUBJECTS_TABLE.COLUMN_NAMES.Name, ", ", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, ") VALUES ( '", tt.ID.ToString(), "','", EscapeSqlValue(tt.Name), "','", tt.CompetitionID.ToString(), "' )" });
                }
                // The command used for the count is reused, so only the text changes before the
                // write runs.
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                // The message and the full exception text are logged, and the caller sees only
                // false.
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                // The connection is closed on the success path and the failure path alike.
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch upsert of subjects in one transaction. For each item a COUNT(*) probe decides
        /// between INSERT, UPDATE (when overwrite is true) or leaving the row alone. The first
        /// exception rolls back every statement in the batch, is logged, and makes the method
        /// return false. It returns true only after a commit.
        /// </summary>
        public bool SaveSubject(List<SHIELD.TestPaper.Subject> objSubject, bool overwrite = true)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = "";
                command = connection.CreateCommand();
                // Binding the transaction to the single command puts every statement sent in the
                // loop inside it.
                command.Transaction = connection.BeginTransaction();
                foreach (SHIELD.TestPaper.Subject subject in objSubject)
                {
                    try
                    {
                        // Id goes through Convert.ToInt32 before it is formatted. A value that
                        // does not convert throws here and aborts the whole batch.
                        str = string.Format("SELECT COUNT(*) FROM " + sSUBJECTS_TABLE + " WHERE ID='{0}';", Convert.ToInt32(subject.Id));
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        // ExecuteScalar is converted directly, without the ToString step the
                        // single-item overload uses.
                        if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                        {
                            // On insert, Competition_id is converted to an int and back to text,
                            // so "07" would be stored as '7'.
                            str = string.Concat(new object[] { "INSERT INTO ", sSUBJECTS_TABLE, " (", SUBJECTS_TABLE.COLUMN_NAMES.ID, ", ", SUBJECTS_TABLE.COLUMN_NAMES.Name, ", ", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, ") VALUES ( '", Convert.ToInt32(subject.Id).ToString(), "','", EscapeSqlValue(subject.Name), "','", Convert.ToInt32(subject.Competition_id).ToString(), "' )" });
                        }
                        else if (overwrite)
                        {
                            // On update, Competition_id is escaped and written exactly as given,
                            // with no int conversion. The WHERE clause still uses the converted
                            // Id.
                            str = string.Concat(new object[] { "UPDATE ", sSUBJECTS_TABLE, " SET ", SUBJECTS_TABLE.COLUMN_NAMES.Name, "='", EscapeSqlValue(subject.Name), "',", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, "='", EscapeSqlValue(subject.Competition_id), "' WHERE ID='", Convert.ToInt32(subject.Id).ToString(), "'" });
                        }
                        else
                        {
                            // A statement with no effect, used when overwrite is false and the row
                            // exists, so the shared execute lines below still run for every item.
                            str = "select 1";
                        }
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // The exception is rethrown unchanged, so it reaches the outer catch and
                        // stops the loop at the first failing item.
                        throw;
                    }
                }
                // The commit is reached only if every item succeeded, so a batch is either saved
                // whole or not at all.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // The null-conditional calls cover a failure before the command or the transaction
                // exists, such as one in Open.
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            // Reached only through the catch block, because the success path has already returned
            // true.
            return false;
        }

        /// <summary>
        /// Adds tt.AttemptedMarks and tt.MarksGained onto the stored values rather than replacing
        /// them. With a stored AttemptedMarks of 10 and tt.AttemptedMarks of 4, the column becomes
        /// 10+'4', which SQLite evaluates as 14. Calling it twice with the same object counts the
        /// marks twice.
        /// </summary>
        public bool SaveSubjectMarks(SUBJECTS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                // The row must match both ID and CompetitionID. If none matches, nothing changes,
                // and the method still returns true because the affected-row count is not checked.
                string str = string.Concat(new object[] { "UPDATE ", sSUBJECTS_TABLE, " SET ", SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", tt.AttemptedMarks, "',", SUBJECTS_TABLE.COLUMN_NAMES.MarksGained, " = ", SUBJECTS_TABLE.COLUMN_NAMES.MarksGained, "+'", tt.MarksGained, "' WHERE ", SUBJECTS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "' AND ", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, " = '", tt.CompetitionID.ToString(), "'" });
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.CommandText = str;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch form of the subject marks update. It runs one additive UPDATE per item in a single
        /// transaction, and any failure rolls back all earlier increments in the batch.
        /// </summary>
        public bool SaveSubjectMarks(List<SUBJECTS_TABLE> ttList)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                command = connection.CreateCommand();
                // The timeout is set once, before the loop, because the same command carries every
                // UPDATE.
                command.CommandTimeout = 0;
                command.Transaction = connection.BeginTransaction();
                foreach (SUBJECTS_TABLE subjects_table in ttList)
                {
                    try
                    {
                        // Same additive statement as the single-item overload, matched on ID and
                        // CompetitionID. Items that match no row change nothing.
                        string commandText = string.Concat(new object[] { "UPDATE ", sSUBJECTS_TABLE, " SET ", SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", subjects_table.AttemptedMarks, "',", SUBJECTS_TABLE.COLUMN_NAMES.MarksGained, " = ", SUBJECTS_TABLE.COLUMN_NAMES.MarksGained, "+'", subjects_table.MarksGained, "' WHERE ", SUBJECTS_TABLE.COLUMN_NAMES.ID, " = '", subjects_table.ID.ToString(), "' AND ", SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID, " = '", subjects_table.CompetitionID.ToString(), "'" });
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // Commits all increments together only after the loop finishes without an
                // exception.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // Rolling back undoes the increments already applied in this batch before the
                // failure is logged.
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns the topic row with this ID, filled with ID, Name, CompetitionID and SubjectID.
        /// It returns null both when no row matches and when an exception was logged, so the caller
        /// cannot tell the two apart.
        /// </summary>
        public TOPICS_TABLE getTopic(string ID)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                TOPICS_TABLE topics_table = null;
                // Here the ID arrives as a string, so it is escaped before it is quoted.
                string str = string.Format("SELECT * FROM " + sTOPICS_TABLE + " WHERE ID='{0}';", EscapeSqlValue(ID));
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                // Each row read replaces the previous object, so if several rows shared the ID,
                // the last one read would be returned.
                while (reader.Read())
                {
                    // Each column goes through Convert.ToInt32 or Convert.ToString. A value that
                    // does not convert throws and ends in the catch block.
                    topics_table = new TOPICS_TABLE
                    {
                        ID = Convert.ToInt32(reader[TOPICS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.Name]),
                        CompetitionID = Convert.ToInt32(reader[TOPICS_TABLE.COLUMN_NAMES.CompetitionID]),
                        SubjectID = Convert.ToInt32(reader[TOPICS_TABLE.COLUMN_NAMES.SubjectID])
                    };
                }
                reader.Close();
                return topics_table;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            // Reached only after an exception, since a successful read returns inside the try
            // block.
            return null;
        }

        /// <summary>
        /// Lists the topics that match both CompetitionID and SubjectID, given as strings and
        /// escaped. Only ID and Name are filled on each item; the other properties keep their
        /// defaults.
        /// </summary>
        public List<TOPICS_TABLE> getTopics(string CompetitionID, string SubjectID)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                // Created before the query, so a query with no matches returns an empty list,
                // while a failure returns null.
                List<TOPICS_TABLE> list = new List<TOPICS_TABLE>();
                string str = string.Format("SELECT * FROM " + sTOPICS_TABLE + " WHERE CompetitionID='{0}' AND SubjectID='{1}';", EscapeSqlValue(CompetitionID), EscapeSqlValue(SubjectID));
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    TOPICS_TABLE item = new TOPICS_TABLE
                    {
                        ID = Convert.ToInt32(reader[TOPICS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[TOPICS_TABLE.COLUMN_NAMES.Name])
                    };
                    // Rows are added in the order the reader returns them, and the query has no
                    // ORDER BY.
                    list.Add(item);
                }
                reader.Close();
                return list;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            // Null here means an exception was logged, which callers can tell apart from an empty
            // result.
            return null;
        }

        /// <summary>
        /// Plain INSERT with no existence check. If the database rejects the row, for example
        /// because of a key conflict, the error is logged and false is returned. SaveTopic is the
        /// variant that updates an existing row.
        /// </summary>
        public bool AddTopic(TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                // Writes ID, Name, CompetitionID and SubjectID. Only Name is escaped, and the
                // integer fields are written through ToString.
                string str = string.Concat(new object[] { "INSERT INTO ", sTOPICS_TABLE, " (", TOPICS_TABLE.COLUMN_NAMES.ID, ", ", TOPICS_TABLE.COLUMN_NAMES.Name, ", ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, ", ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, ") VALUES ( '", tt.ID.ToString(), "','", EscapeSqlValue(tt.Name), "','", tt.CompetitionID.ToString(), "','", tt.SubjectID.ToString(), "' )" });
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Single-topic upsert keyed on ID. A count above 0 rewrites Name, CompetitionID and
        /// SubjectID; otherwise it inserts all four columns. The probe and the write run without a
        /// transaction between them.
        /// </summary>
        public bool SaveTopic(TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = string.Format("SELECT COUNT(*) FROM " + sTOPICS_TABLE + " WHERE ID='{0}';", tt.ID);
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                // The same count-then-choose step as SaveSubject: a count of 0 goes to INSERT, and
                // anything higher goes to UPDATE.
                if (Convert.ToInt32(command.ExecuteScalar().ToString()) > 0)
                {
                    // The marks columns are not touched by this UPDATE. They change only through
                    // SaveTopicMarks.
                    str = string.Concat(new object[] { "UPDATE ", sTOPICS_TABLE, " SET ", TOPICS_TABLE.COLUMN_NAMES.Name, " = '", EscapeSqlValue(tt.Name), "' , ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, " = '", tt.CompetitionID.ToString(), "' , ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, " = '", tt.SubjectID.ToString(), "' WHERE ", TOPICS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "'" });
                }
                else
                {
                    str = string.Concat(new object[] { "INSERT INTO ", sTOPICS_TABLE, " (", TOPICS_TABLE.COLUMN_NAMES.ID, ", ", TOPICS_TABLE.COLUMN_NAMES.Name, ", ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, ", ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, ") VALUES ( '", tt.ID.ToString(), "','", EscapeSqlValue(tt.Name), "','", tt.CompetitionID.ToString(), "','", tt.SubjectID.ToString(), "' )" });
                }
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch topic upsert in one transaction, following the same rules as the subject batch.
        /// Items are inserted when their ID is absent, updated when overwrite is true, and
        /// otherwise skipped. The first failure rolls back the batch and makes the method return
        /// false.
        /// </summary>
        public bool SaveTopic(List<SHIELD.TestPaper.Topic> objTopic, bool overwrite = true)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = "";
                command = connection.CreateCommand();
                command.Transaction = connection.BeginTransaction();
                foreach (SHIELD.TestPaper.Topic topic in objTopic)
                {
                    try
                    {
                        // The probe counts rows whose ID equals the converted topic.Id. A value
                        // that does not convert aborts the batch.
                        str = string.Format("select count(*) FROM " + sTOPICS_TABLE + " WHERE ID='{0}';", Convert.ToInt32(topic.Id));
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                        {
                            // On insert, Competition_id and Subject_id are normalised through
                            // Convert.ToInt32, so "012" becomes '12'.
                            str = string.Concat(new object[] { "INSERT INTO ", sTOPICS_TABLE, " (", TOPICS_TABLE.COLUMN_NAMES.ID, ", ", TOPICS_TABLE.COLUMN_NAMES.Name, ", ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, ", ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, ") VALUES ( '", Convert.ToInt32(topic.Id).ToString(), "','", EscapeSqlValue(topic.Name), "','", Convert.ToInt32(topic.Competition_id).ToString(), "','", Convert.ToInt32(topic.Subject_id).ToString(), "' )" });
                        }
                        else if (overwrite)
                        {
                            // On update, Competition_id and Subject_id are stored as the escaped
                            // original strings, with no int conversion.
                            str = string.Concat(new object[] { "UPDATE ", sTOPICS_TABLE, " SET ", TOPICS_TABLE.COLUMN_NAMES.Name, "='", EscapeSqlValue(topic.Name), "',", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, "='", EscapeSqlValue(topic.Competition_id), "',", TOPICS_TABLE.COLUMN_NAMES.SubjectID, "='", EscapeSqlValue(topic.Subject_id), "' WHERE ID='", Convert.ToInt32(topic.Id).ToString(), "'" });
                        }
                        else
                        {
                            // A statement with no effect, so an existing topic is left alone when
                            // overwrite is false while the loop keeps its single execute path.
                            str = "select 1";
                        }
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // Rethrown so the outer handler can roll back the whole batch.
                        throw;
                    }
                }
                // Commits only after every topic in the list has been processed.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // Undoes the inserts and updates made earlier in this batch before the failure is
                // logged.
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            // Reached only after the catch block has handled an exception.
            return false;
        }

        /// <summary>
        /// Additive update of one topic's marks, matched on ID, CompetitionID and SubjectID
        /// together. For example, a stored MarksGained of 3 plus tt.MarksGained of 2 becomes 5. A
        /// row that differs in any of the three keys is not changed, yet the method still returns
        /// true.
        /// </summary>
        public bool SaveTopicMarks(TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = string.Concat(new object[] { "UPDATE ", sTOPICS_TABLE, " SET ", TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", tt.AttemptedMarks, "',", TOPICS_TABLE.COLUMN_NAMES.MarksGained, " = ", TOPICS_TABLE.COLUMN_NAMES.MarksGained, "+'", tt.MarksGained, "' WHERE ", TOPICS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "' AND ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, " = '", tt.CompetitionID.ToString(), "' AND ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, " = '", tt.SubjectID.ToString(), "'" });
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.CommandText = str;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch form of SaveTopicMarks. It runs one additive UPDATE per topic inside a single
        /// transaction, so a failure on any item discards every increment in the batch.
        /// </summary>
        public bool SaveTopicMarks(List<TOPICS_TABLE> ttList)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                command = connection.CreateCommand();
                command.CommandTimeout = 0;
                command.Transaction = connection.BeginTransaction();
                foreach (TOPICS_TABLE topics_table in ttList)
                {
                    try
                    {
                        // Matches on all three keys, like the single-item version. Adding the same
                        // item twice in the list adds its marks twice.
                        string commandText = string.Concat(new object[] { "UPDATE ", sTOPICS_TABLE, " SET ", TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", topics_table.AttemptedMarks, "',", TOPICS_TABLE.COLUMN_NAMES.MarksGained, " = ", TOPICS_TABLE.COLUMN_NAMES.MarksGained, "+'", topics_table.MarksGained, "' WHERE ", TOPICS_TABLE.COLUMN_NAMES.ID, " = '", topics_table.ID.ToString(), "' AND ", TOPICS_TABLE.COLUMN_NAMES.CompetitionID, " = '", topics_table.CompetitionID.ToString(), "' AND ", TOPICS_TABLE.COLUMN_NAMES.SubjectID, " = '", topics_table.SubjectID.ToString(), "'" });
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // All increments become visible together at this commit.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // Rollback first, then log. The method returns false and no exception reaches the
                // caller.
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns the subtopic row with this ID, filled with ID, Name and TopicID. It returns null
        /// both when nothing matches and after a logged failure.
        /// </summary>
        public SUB_TOPICS_TABLE getSubtopic(string ID)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                SUB_TOPICS_TABLE sub_topics_table = null;
                // The string ID is escaped before it is placed inside quotes.
                string str = string.Format("SELECT * FROM " + sSUB_TOPICS_TABLE + " WHERE ID='{0}';", EscapeSqlValue(ID));
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                // A later row replaces an earlier one, so only the last row read is returned.
                while (reader.Read())
                {
                    sub_topics_table = new SUB_TOPICS_TABLE
                    {
                        ID = Convert.ToInt32(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.Name]),
                        TopicID = Convert.ToInt32(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID])
                    };
                }
                reader.Close();
                return sub_topics_table;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return null;
        }

        /// <summary>
        /// Lists the subtopics under the given TopicID. Only ID and Name are filled; TopicID and
        /// the marks keep their default values on each item.
        /// </summary>
        public List<SUB_TOPICS_TABLE> getSubtopics(string TopicID)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                // An empty list means no matches, and null means an exception was logged.
                List<SUB_TOPICS_TABLE> list = new List<SUB_TOPICS_TABLE>();
                string str = string.Format("SELECT * FROM " + sSUB_TOPICS_TABLE + " WHERE TopicID='{0}';", EscapeSqlValue(TopicID));
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    SUB_TOPICS_TABLE item = new SUB_TOPICS_TABLE
                    {
                        ID = Convert.ToInt32(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[SUB_TOPICS_TABLE.COLUMN_NAMES.Name])
                    };
                    list.Add(item);
                }
                reader.Close();
                return list;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts a subtopic row without checking whether it already exists. Any rejection by the
        /// database is logged and reported as false.
        /// </summary>
        public bool AddSubtopic(SUB_TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = string.Concat(new object[] { "INSERT INTO ", sSUB_TOPICS_TABLE, " (", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.Name, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, ") VALUES ( '", tt.ID.ToString(), "','", EscapeSqlValue(tt.Name), "','", tt.TopicID.ToString(), "' )" });
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Single-subtopic upsert keyed on ID. An existing row gets a new Name and TopicID;
        /// otherwise ID, Name and TopicID are inserted. The probe and the write are separate
        /// statements.
        /// </summary>
        public bool SaveSubtopic(SUB_TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = string.Format("SELECT COUNT(*) FROM " + sSUB_TOPICS_TABLE + " WHERE ID='{0}';", tt.ID);
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                // A count of 0 goes to INSERT, and anything higher goes to UPDATE.
                if (Convert.ToInt32(command.ExecuteScalar().ToString()) > 0)
                {
                    str = string.Concat(new object[] { "UPDATE ", sSUB_TOPICS_TABLE, " SET ", SUB_TOPICS_TABLE.COLUMN_NAMES.Name, " = '", EscapeSqlValue(tt.Name), "' , ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, " = '", tt.TopicID.ToString(), "' WHERE ", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "'" });
                }
                else
                {
                    str = string.Concat(new object[] { "INSERT INTO ", sSUB_TOPICS_TABLE, " (", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.Name, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, ") VALUES ( '", tt.ID.ToString(), "','", EscapeSqlValue(tt.Name), "','", tt.TopicID.ToString(), "' )" });
                }
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch subtopic upsert in one transaction, following the same rules as the subject and
        /// topic batches. Absent IDs are inserted, existing ones are updated only when overwrite is
        /// true, and the first failure rolls back everything and returns false.
        /// </summary>
        public bool SaveSubtopic(List<SHIELD.TestPaper.Subtopic> objSubtopic, bool overwrite = true)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = "";
                command = connection.CreateCommand();
                command.Transaction = connection.BeginTransaction();
                foreach (SHIELD.TestPaper.Subtopic subtopic in objSubtopic)
                {
                    try
                    {
                        str = string.Format("SELECT COUNT(*) FROM " + sSUB_TOPICS_TABLE + " WHERE ID='{0}';", Convert.ToInt32(subtopic.Id));
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                        {
                            // On insert, Topic_id goes through Convert.ToInt32, so its text form
                            // is normalised.
                            str = string.Concat(new object[] { "INSERT INTO ", sSUB_TOPICS_TABLE, " (", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.Name, ", ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, ") VALUES ( '", Convert.ToInt32(subtopic.Id).ToString(), "','", EscapeSqlValue(subtopic.Name), "','", Convert.ToInt32(subtopic.Topic_id).ToString(), "' )" });
                        }
                        else if (overwrite)
                        {
                            // On update, Topic_id is written as the escaped original string, while
                            // the WHERE clause uses the int-converted Id.
                            str = string.Concat(new object[] { "UPDATE ", sSUB_TOPICS_TABLE, " SET ", SUB_TOPICS_TABLE.COLUMN_NAMES.Name, "='", EscapeSqlValue(subtopic.Name), "',", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, "='", EscapeSqlValue(subtopic.Topic_id), "' WHERE ID='", Convert.ToInt32(subtopic.Id).ToString(), "'" });
                        }
                        else
                        {
                            // A statement with no effect, used to skip an existing subtopic when
                            // overwrite is false.
                            str = "select 1";
                        }
                        command.CommandText = str;
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // Commits only after every subtopic has been processed without an exception.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                // The null-conditional rollback also covers failures before a transaction was
                // started.
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return false;
        }

        /// <summary>
        /// Adds the given marks onto the stored AttemptedMarks and MarksGained of the row that
        /// matches both ID and TopicID. For example, a stored 7 plus 1 becomes 8. It returns true
        /// even when no row matched.
        /// </summary>
        public bool SaveSubtopicMarks(SUB_TOPICS_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                string str = string.Concat(new object[] { "UPDATE ", sSUB_TOPICS_TABLE, " SET ", SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", tt.AttemptedMarks, "',", SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained, " = ", SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained, "+'", tt.MarksGained, "' WHERE ", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, " = '", tt.ID.ToString(), "' AND ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, " = '", tt.TopicID.ToString(), "'" });
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                command.CommandText = str;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Batch additive marks update for subtopics in one transaction, matched per item on ID and
        /// TopicID. A failure rolls back every increment in the batch and returns false.
        /// </summary>
        public bool SaveSubtopicMarks(List<SUB_TOPICS_TABLE> ttList)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                command = connection.CreateCommand();
                command.CommandTimeout = 0;
                command.Transaction = connection.BeginTransaction();
                foreach (SUB_TOPICS_TABLE sub_topics_table in ttList)
                {
                    try
                    {
                        // Each item's values are quoted and added to the current column values, so
                        // the result depends on what is already stored.
                        string commandText = string.Concat(new object[] { "UPDATE ", sSUB_TOPICS_TABLE, " SET ", SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, " = ", SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks, "+'", sub_topics_table.AttemptedMarks, "',", SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained, " = ", SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained, "+'", sub_topics_table.MarksGained, "' WHERE ", SUB_TOPICS_TABLE.COLUMN_NAMES.ID, " = '", sub_topics_table.ID.ToString(), "' AND ", SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID, " = '", sub_topics_table.TopicID.ToString(), "'" });
                        command.CommandText = commandText;
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // All subtopic increments are committed together here.
                command.Transaction.Commit();
                return true;
            }
            catch (Exception exception)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(exception.Message, exception.ToString(), "");
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
        }

        /// <summary>
        /// Returns the hierarchy row with this ID, reading seven integer columns from ID through
        /// QuestionID. Any column that does not convert to an int throws, and the error is logged.
        /// The method returns null for that case as well as for no match.
        /// </summary>
        public HIERARCHY_TABLE getHierarchy(string ID)
        {
            Finisar.SQLite.SQLiteConnection connection = null;
            Finisar.SQLite.SQLiteCommand command = null;
            try
            {
                connection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                connection.Open();
                HIERARCHY_TABLE hierarchy_table = null;
                // The string ID is escaped and quoted the same way as in the other single-row
                // lookups.
                string str = string.Format("SELECT * FROM " + sHIERARCHY_TABLE + " WHERE ID='{0}';", EscapeSqlValue(ID));
                command = connection.CreateCommand();
                command.CommandText = str;
                command.CommandTimeout = 0;
                Finisar.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                // A later matching row replaces an earlier one, so the last row read is returned.
                while (reader.Read())
                {
                    hierarchy_table = new HIERARCHY_TABLE
                    {
                        ID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.ID]),
                        CompanyID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.CompanyID]),
                        CompetitionID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID]),
                        SubjectID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.SubjectID]),
                        TopicID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.TopicID]),
                        SubTopicID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID]),
                        QuestionID = Convert.ToInt32(reader[HIERARCHY_TABLE.COLUMN_NAMES.QuestionID])
                    };
                }
                reader.Close();
                return hierarchy_table;
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString(), "");
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            // Reached only after an exception has been logged.
            return null;
        }
    }
}
