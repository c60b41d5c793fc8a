/*
 * Reads and writes two SQLite tables through ConnectionString2: hierarchy rows, which place a
 * question ID under company, competition, subject, topic and sub-topic IDs, and question-bank
 * rows, which hold the question text, answer, marks, timing and image data. Every method opens its
 * own connection, builds its SQL text by string concatenation or string.Format, runs it, and
 * closes the connection in a finally block, so no connection or transaction outlives a call. The
 * two lookups return the last matching row or null. The filtered query joins the tables on
 * HT.QuestionID = QBT.ID, and the Save methods upsert by counting rows with the given ID before
 * choosing UPDATE or INSERT. Exceptions caught in the try blocks are logged through Utils.LogFile
 * and become null or false for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Returns the hierarchy row whose QuestionID matches, or null both when nothing matches
        /// and when any step throws, so callers cannot tell "not found" from "failed" by the result
        /// alone.
        /// </summary>
        public HIERARCHY_TABLE getHierarchyForQuestion(string QuestionID)
        {
            // Declared outside the try so the finally block can close the connection on both the
            // success path and the failure path.
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            Finisar.SQLite.SQLiteDataReader m_SqlReader = null;

            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                // Stays null when the reader yields no rows, which is how an unmatched QuestionID
                // becomes a null result.
                HIERARCHY_TABLE objData = null;
                // The {0} placeholder sits inside single quotes, so the question ID is compared as
                // a quoted literal after EscapeSqlValue processes it.
                string queryString = "SELECT * FROM " + sHIERARCHY_TABLE + @" WHERE QuestionID='{0}';";

                queryString = string.Format(queryString, EscapeSqlValue(QuestionID));

                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;
                m_SqlReader = Sqlite_Command.ExecuteReader();
                // Each row read replaces objData, so if several rows share a QuestionID the last
                // one returned by SQLite wins; with rows for IDs 7 and 9 both pointing at question
                // 5, only the row read second is returned.
                while (m_SqlReader.Read())
                {
                    // Convert.ToInt32 throws on a DBNull column value, so one NULL in any of these
                    // seven columns sends control to the catch and the method returns null.
                    objData = new HIERARCHY_TABLE()
                    {
                        ID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.ID]),
                        CompanyID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID]),
                        CompetitionID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID]),
                        SubjectID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID]),
                        TopicID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID]),
                        SubTopicID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID]),
                        QuestionID = Convert.ToInt32(m_SqlReader[PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID]),
                    };


                }
                // Closes the reader before returning; the finally block still runs afterwards and
                // closes the connection.
                m_SqlReader.Close();
                return objData;
            }
            catch (Exception e)
            {
                // Logs the message and full exception text, then control leaves the catch and
                // reaches the trailing return null.
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                // Runs after the return value in the try is already computed, so closing here does
                // not affect the object being returned.
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
                m_SqlReader = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts one hierarchy row using the caller's own ID. Unlike SaveHierarchy it does no
        /// existence check, so whatever the table does with a repeated ID decides the outcome, and
        /// any exception is logged and reported as false.
        /// </summary>
        public Boolean AddHierarchy(HIERARCHY_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                // Every value, numeric or not, is written inside single quotes; the column list
                // and the VALUES list must stay in the same order, because SQLite pairs them by
                // position.
                string queryString = "INSERT INTO " + sHIERARCHY_TABLE + " (" + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.ID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + ") VALUES ( '" + tt.ID.ToString() + "','" + tt.CompanyID.ToString() + "','" + tt.CompetitionID.ToString() + "','" + tt.SubjectID.ToString() + "','" + tt.TopicID.ToString() + "','" + tt.SubTopicID.ToString() + "','" + tt.QuestionID.ToString() + "' )";
                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;

                Sqlite_Command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString());
                // The finally block still closes the connection after this false is returned.
                return false;
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
            }
        }

        /// <summary>
        /// Upserts a single hierarchy row keyed on tt.ID: it counts rows with that ID and then
        /// issues either an UPDATE or an INSERT on the same command object and connection.
        /// </summary>
        public Boolean SaveHierarchy(HIERARCHY_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                // tt.ID is formatted straight into the quoted placeholder with no escaping call,
                // unlike the string lookups above.
                string queryString = "SELECT COUNT(*) FROM " + sHIERARCHY_TABLE + @" WHERE ID='{0}';";
                queryString = string.Format(queryString, tt.ID);
                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;
                // ExecuteScalar returns the count, which is turned into a string and then an int.
                // For example, if ID 42 already exists the count is 1, so the UPDATE branch runs
                // with WHERE ID = '42'; a count of 0 leads to the INSERT.
                if (Convert.ToInt32(Sqlite_Command.ExecuteScalar().ToString()) > 0)
                {
                    // ID is left out of the SET list, so an update never moves a row to a
                    // different key; it only rewrites the six hierarchy columns.
                    queryString = "UPDATE " + sHIERARCHY_TABLE + " SET " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + " = '" + tt.CompanyID.ToString() + "' , " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + " = '" + tt.CompetitionID.ToString() + "' , " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + " = '" + tt.SubjectID.ToString() + "' , " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID + " = '" + tt.TopicID.ToString() + "' , " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + " = '" + tt.SubTopicID.ToString() + "' , " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + " = '" + tt.QuestionID.ToString() + "' WHERE " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "'";

                }
                else
                {
                    queryString = "INSERT INTO " + sHIERARCHY_TABLE + " (" + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.ID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + ") VALUES ( '" + tt.ID.ToString() + "','" + tt.CompanyID.ToString() + "','" + tt.CompetitionID.ToString() + "','" + tt.SubjectID.ToString() + "','" + tt.TopicID.ToString() + "','" + tt.SubTopicID.ToString() + "','" + tt.QuestionID.ToString() + "' )";
                }
                // Reuses the command that ran the count. The count and the write are two separate
                // statements with no transaction around them.
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;

                Sqlite_Command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
            }
        }

        /// <summary>
        /// Upserts a batch of hierarchy records inside one transaction. New IDs are inserted;
        /// existing IDs are updated only when overwrite is true and are otherwise left as they are.
        /// It returns true only if the whole batch commits.
        /// </summary>
        public Boolean SaveHierarchy(List<SHIELD.TestPaper.Hierarchy> objHierarchy, Boolean overwrite = true)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                string queryString = "";

                Sqlite_Command = myConnection.CreateCommand();
                // A single transaction covers every item, so either all inserts and updates commit
                // together or, after any exception, all of them are rolled back.
                Sqlite_Command.Transaction = myConnection.BeginTransaction();
                // For an empty list no statement runs inside the transaction, the commit still
                // happens, and the method returns true.
                foreach (SHIELD.TestPaper.Hierarchy h in objHierarchy)
                {
                    try
                    {
                        queryString = "SELECT COUNT(*) FROM " + sHIERARCHY_TABLE + @" WHERE ID='{0}';";
                        // h.Id goes through Convert.ToInt32 before it is formatted, so a value
                        // that does not convert throws here and aborts the whole batch through the
                        // outer catch.
                        queryString = string.Format(queryString, Convert.ToInt32(h.Id));
                        Sqlite_Command.CommandText = queryString;
                        Sqlite_Command.CommandTimeout = 0;
                        int cnt = Convert.ToInt32(Sqlite_Command.ExecuteScalar());
                        // A count of 0 means the ID is new and always gets inserted, whatever the
                        // overwrite flag says.
                        if (cnt == 0)
                        {
                            // Blank or whitespace-only Topic_id and Sub_topic_id values are stored
                            // as 0 rather than converted. For example, Topic_id "  " is written as
                            // '0' and Topic_id "12" as '12'; the other IDs are always passed
                            // through Convert.ToInt32.
                            queryString = "INSERT INTO " + sHIERARCHY_TABLE + " (" + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.ID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + ", " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + ") VALUES ( '" + Convert.ToInt32(h.Id).ToString() + "','" + Convert.ToInt32(h.Company_id).ToString() + "','" + Convert.ToInt32(h.Competition_id).ToString() + "','" + Convert.ToInt32(h.Subject_id).ToString() + "','" + (h.Topic_id.Trim() != "" ? Convert.ToInt32(h.Topic_id) : 0).ToString() + "','" + (h.Sub_topic_id.Trim() != "" ? Convert.ToInt32(h.Sub_topic_id) : 0).ToString() + "','" + Convert.ToInt32(h.Question_id).ToString() + "' )";

                        }
                        else
                        {
                            // overwrite defaults to true, so callers that pass only the list
                            // replace existing rows.
                            if (overwrite)
                            {
                                // Applies the same blank-to-0 rule for topic and sub-topic as the
                                // insert path; the WHERE clause names the ID column literally
                                // instead of using COLUMN_NAMES.ID.
                                queryString = "UPDATE " + sHIERARCHY_TABLE + " SET " + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + "='" + Convert.ToString(Convert.ToInt32(h.Company_id)) + "'," + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + "='" + Convert.ToString(Convert.ToInt32(h.Competition_id)) + "'," + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + "='" + Convert.ToString(Convert.ToInt32(h.Subject_id)) + "'," + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.TopicID + "='" + Convert.ToString(h.Topic_id.Trim() != "" ? Convert.ToInt32(h.Topic_id) : 0) + "'," + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + "='" + Convert.ToString(h.Sub_topic_id.Trim() != "" ? Convert.ToInt32(h.Sub_topic_id) : 0) + "'," + PELRARA.HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + "='" + Convert.ToString(Convert.ToInt32(h.Question_id)) + "' WHERE ID='" + Convert.ToInt32(h.Id).ToString() + "'";

                            }
                            else
                            {
                                // A do-nothing statement lets the shared ExecuteNonQuery below run
                                // on every path while leaving the existing row untouched.
                                queryString = "select 1";
                            }
                        }
                        Sqlite_Command.CommandText = queryString;
                        Sqlite_Command.CommandTimeout = 0;

                        Sqlite_Command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // Rethrows instead of skipping the item, so a failure on any record
                        // reaches the outer catch and rolls back the records already written in
                        // this batch.
                        throw;
                    }
                }
                // Reached only when every item's statement succeeded, which makes the whole batch
                // visible at once.
                Sqlite_Command.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                // The null-conditional calls cover failures that happen before CreateCommand or
                // BeginTransaction have run, when there is no command or transaction yet to roll
                // back.
                Sqlite_Command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
            }
            // Reached only after the catch has rolled back and logged, so false always means
            // nothing from this batch was committed.
            return false;
        }

        /// <summary>
        /// Returns the question-bank row with the given ID, or null when no row matches or any step
        /// throws; like the hierarchy lookup, the last matching row wins.
        /// </summary>
        public QUESTION_BANK_TABLE getQuestion(string ID)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            Finisar.SQLite.SQLiteDataReader m_SqlReader = null;

            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                QUESTION_BANK_TABLE objData = null;
                string queryString = "SELECT * FROM " + sQUESTION_BANK_TABLE + @" WHERE ID='{0}';";

                queryString = string.Format(queryString, EscapeSqlValue(ID));

                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;
                m_SqlReader = Sqlite_Command.ExecuteReader();
                // Each row read replaces objData, so only the final row survives if the ID is not
                // unique.
                while (m_SqlReader.Read())
                {
                    objData = new QUESTION_BANK_TABLE()
                    {
                        ID = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ID]),
                        Question = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Question]),
                        Type = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Type]),
                        DifficultyLevel = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel]),
                        Year = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Year]),
                        MaxMarks = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks]),
                        NegativeMarks = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks]),
                        Answer = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Answer]),
                        AnswerValue = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue]),
                        Duration = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Duration]),
                        IsQuestionImage = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage]),
                        ImagePath = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath]),
                        AnswerExplanationHasImage = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage]),
                        AnswerExplanation = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation]),
                        AnswerExplanationImagePath = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath]),
                        Enabled = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled]),
                        PackageID = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID]),
                    };


                }
                // The reader is closed here only on the success path; on failure, the finally
                // block closes the connection.
                m_SqlReader.Close();
                return objData;
            }
            catch (Exception e)
            {
                // After logging, control falls through to the trailing return null.
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
                m_SqlReader = null;
            }
            return null;
        }

        /// <summary>
        /// Builds one filtered join of questions with their hierarchy rows and returns every
        /// matching question. It returns an empty list when nothing matches and null when an
        /// exception is caught. A filter value of "-1" disables that level of the hierarchy filter.
        /// </summary>
        public List<QUESTION_BANK_TABLE> getQuestionsForDynamicTestPaper(string CompanyID, string CompetitionID, string SubjectID, string TopicID, string SubTopicID, bool PreviousYearQuestions, bool QuestionLevelTiming)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            Finisar.SQLite.SQLiteDataReader m_SqlReader = null;

            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                List<QUESTION_BANK_TABLE> objList = new List<QUESTION_BANK_TABLE>();
                QUESTION_BANK_TABLE objData = null;
                // Uses literal table names with the aliases QBT and HT rather than the
                // sQUESTION_BANK_TABLE and sHIERARCHY_TABLE fields; the later fragments depend on
                // these aliases.
                string qs1 = @" SELECT * FROM QUESTION_BANK_TABLE QBT INNER JOIN HIERARCHY_TABLE HT ON HT.QuestionID = QBT.ID ";

                // Each level either compares the escaped, trimmed value or compares the column
                // with itself, which keeps the AND chain well formed without filtering on that
                // level. For example, CompanyID "5" with all others "-1" yields HT.CompanyID = '5'
                // AND HT.CompetitionID = HT.CompetitionID AND ... for the remaining levels. A null
                // argument throws at Trim and leads to a null result.
                string qs2 = @" WHERE " + (CompanyID.Trim() != "-1" ? (" HT.CompanyID = '" + EscapeSqlValue(CompanyID.Trim()) + "'") : (" HT.CompanyID = HT.CompanyID ")) + " AND " + (CompetitionID.Trim() != "-1" ? (" HT.CompetitionID = '" + EscapeSqlValue(CompetitionID.Trim()) + "'") : (" HT.CompetitionID = HT.CompetitionID ")) + " AND " + (SubjectID.Trim() != "-1" ? (" HT.SubjectID = '" + EscapeSqlValue(SubjectID.Trim()) + "'") : (" HT.SubjectID = HT.SubjectID ")) + " AND " + (TopicID.Trim() != "-1" ? (" HT.TopicID = '" + EscapeSqlValue(TopicID.Trim()) + "'") : (" HT.TopicID = HT.TopicID ")) + " AND " + (SubTopicID.Trim() != "-1" ? (" HT.SubTopicID = '" + EscapeSqlValue(SubTopicID.Trim()) + "'") : (" HT.SubTopicID = HT.SubTopicID "));

                // PreviousYearQuestions keeps only rows whose Year is not '0', and
                // QuestionLevelTiming keeps only rows whose Duration is not '0'; a false flag adds
                // a self-comparison instead.
                string qs3 = @" AND " + (PreviousYearQuestions ? (" QBT.Year != '0' ") : (" QBT.Year = QBT.Year ")) + " AND " + (QuestionLevelTiming ? (" QBT.Duration != '0' ") : (" QBT.Duration = QBT.Duration "));

                // The order matters: qs2 supplies the WHERE and qs3 starts with AND, so qs3 cannot
                // come first or stand alone.
                string queryString = qs1 + qs2 + qs3;

                // The package IDs are joined with commas and spliced in without quotes or
                // escaping. For example, ["3","7"] produces AND QBT.PackageID NOT IN (3,7).
                List<string> disabledPackageIDlist = GetLicenseDisabledPackageList();
                // The clause is appended only when the list has entries, so an empty list never
                // produces NOT IN ().
                if (disabledPackageIDlist.Count() > 0)
                    queryString = queryString + " AND QBT.PackageID NOT IN (" + String.Join(",", disabledPackageIDlist) + ")";


                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;
                m_SqlReader = Sqlite_Command.ExecuteReader();
                // Every row becomes a new object appended in reader order. When the query matches
                // nothing, the list created earlier is returned empty rather than null.
                while (m_SqlReader.Read())
                {
                    objData = new QUESTION_BANK_TABLE()
                    {
                        ID = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ID]),
                        Question = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Question]),
                        Type = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Type]),
                        DifficultyLevel = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel]),
                        Year = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Year]),
                        MaxMarks = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks]),
                        NegativeMarks = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks]),
                        Answer = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Answer]),
                        AnswerValue = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue]),
                        Duration = (float)Convert.ToDouble(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Duration]),
                        IsQuestionImage = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage]),
                        ImagePath = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath]),
                        AnswerExplanationHasImage = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage]),
                        AnswerExplanation = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation]),
                        AnswerExplanationImagePath = Convert.ToString(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath]),
                        Enabled = Convert.ToBoolean(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled]),
                        PackageID = Convert.ToInt32(m_SqlReader[PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID]),
                    };

                    objList.Add(objData);
                }
                m_SqlReader.Close();
                return objList;
            }
            catch (Exception e)
            {
                // Any exception, including one from GetLicenseDisabledPackageList or a NULL column
                // conversion, is logged and makes the method return null instead of a partial
                // list.
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
                m_SqlReader = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts one question-bank row with the caller's ID and does no existence check; any
        /// exception is logged and reported as false.
        /// </summary>
        public Boolean AddQuestion(QUESTION_BANK_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                // The five text fields go through EscapeSqlValue, while the numbers and flags are
                // written with ToString inside quotes; the seventeen names in the column list must
                // stay in the same order as the seventeen values.
                string queryString = "INSERT INTO " + sQUESTION_BANK_TABLE + " (" + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ID + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Question + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Type + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Year + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID + ") VALUES ( '" + tt.ID.ToString() + "','" + EscapeSqlValue(tt.Question) + "','" + tt.Type.ToString() + "','" + tt.DifficultyLevel.ToString() + "','" + tt.Year.ToString() + "','" + tt.MaxMarks.ToString() + "','" + tt.NegativeMarks.ToString() + "','" + EscapeSqlValue(tt.Answer) + "','" + EscapeSqlValue(tt.AnswerValue) + "','" + tt.Duration.ToString() + "','" + tt.IsQuestionImage.ToString() + "','" + EscapeSqlValue(tt.ImagePath) + "','" + tt.AnswerExplanationHasImage.ToString() + "','" + EscapeSqlValue(tt.AnswerExplanation) + "','" + EscapeSqlValue(tt.AnswerExplanationImagePath) + "','" + tt.Enabled.ToString() + "','" + tt.PackageID.ToString() + "' )";
                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;

                Sqlite_Command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
            }
        }

        /// <summary>
        /// Upserts one question keyed on tt.ID. It counts matching rows, then runs either an UPDATE
        /// of every other column or a full INSERT on the same command and connection.
        /// </summary>
        public Boolean SaveQuestion(QUESTION_BANK_TABLE tt)
        {
            Finisar.SQLite.SQLiteConnection myConnection = null;
            Finisar.SQLite.SQLiteCommand Sqlite_Command = null;
            try
            {
                myConnection = new Finisar.SQLite.SQLiteConnection(ConnectionString2);
                myConnection.Open();
                string queryString = "SELECT COUNT(*) FROM " + sQUESTION_BANK_TABLE + @" WHERE ID='{0}';";
                queryString = string.Format(queryString, tt.ID);
                Sqlite_Command = myConnection.CreateCommand();
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;
                // A count above zero selects the UPDATE. For example, saving ID 101 when it
                // already exists rewrites that row in place instead of adding a second one.
                if (Convert.ToInt32(Sqlite_Command.ExecuteScalar().ToString()) > 0)
                {
                    // ID stays out of the SET list, so the row keeps its key. The fields are
                    // escaped and formatted the same way as in the INSERT, so both paths store
                    // identical text for the same object.
                    queryString = "UPDATE " + sQUESTION_BANK_TABLE + " SET " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Question + " = '" + EscapeSqlValue(tt.Question) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Type + " = '" + tt.Type.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + " = '" + tt.DifficultyLevel.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Year + " = '" + tt.Year.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + " = '" + tt.MaxMarks.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + " = '" + tt.NegativeMarks.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + " = '" + EscapeSqlValue(tt.Answer) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + " = '" + EscapeSqlValue(tt.AnswerValue) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + " = '" + tt.Duration.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + " = '" + tt.IsQuestionImage.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + " = '" + EscapeSqlValue(tt.ImagePath) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + " = '" + tt.AnswerExplanationHasImage.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + " = '" + EscapeSqlValue(tt.AnswerExplanation) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + " = '" + EscapeSqlValue(tt.AnswerExplanationImagePath) + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + " = '" + tt.Enabled.ToString() + "' , " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID + " = '" + tt.PackageID.ToString() + "' WHERE " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "'";

                }
                else
                {
                    queryString = "INSERT INTO " + sQUESTION_BANK_TABLE + " (" + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ID + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Question + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Type + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Year + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + ", " + PELRARA.QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID + ") VALUES ( '" + tt.ID.ToString() + "','" + EscapeSqlValue(tt.Question) + "','" + tt.Type.ToString() + "','" + tt.DifficultyLevel.ToString() + "','" + tt.Year.ToString() + "','" + tt.MaxMarks.ToString() + "','" + tt.NegativeMarks.ToString() + "','" + EscapeSqlValue(tt.Answer) + "','" + EscapeSqlValue(tt.AnswerValue) + "','" + tt.Duration.ToString() + "','" + tt.IsQuestionImage.ToString() + "','" + EscapeSqlValue(tt.ImagePath) + "','" + tt.AnswerExplanationHasImage.ToString() + "','" + EscapeSqlValue(tt.AnswerExplanation) + "','" + EscapeSqlValue(tt.AnswerExplanationImagePath) + "','" + tt.Enabled.ToString() + "','" + tt.PackageID.ToString() + "' )";
                }
                // The count and the write run as two separate statements on one command, with no
                // transaction joining them.
                Sqlite_Command.CommandText = queryString;
                Sqlite_Command.CommandTimeout = 0;

                Sqlite_Command.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString());
                return false;
            }
            finally
            {
                myConnection.Close();
                myConnection = null;
                Sqlite_Command = null;
            }
        }

    }
}
