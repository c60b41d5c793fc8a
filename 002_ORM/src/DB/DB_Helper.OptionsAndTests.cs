/*
 * Stores and reads exam content in the SQLite database named by ConnectionString2: question-bank
 * questions with their options, package upgrade history, tests, and per-attempt test scores. Each
 * public method opens its own connection, builds one SQL string by concatenation, runs it, and
 * closes the connection in its finally block, so no connection or state is shared between calls.
 * Text values pass through EscapeSqlValue, and numbers and booleans go in as their ToString text
 * inside quotes. Failures are logged through Utils.LogFile and turned into false, null or zero
 * rather than thrown. SaveQuestionAndOption is the one bulk path: it replaces many questions and
 * their options inside a single transaction.
 */
using System;
using System.Collections.Generic;
using SHIELD;
using SHIELD.QuestionBankHelpers;
using Finisar.SQLite;


namespace PELRARA
{
    partial class DB_Helper
    {
        #region QUESTION BANK

        /// <summary>
        /// Master Method to save the Entire Question Bank
        /// </summary>
        /// <returns>true on Success</returns>
        public bool SaveQuestionAndOption(List<Question> objQuestion, string QuestionBankFolderPath, int PackageID, bool overwrite = true)
        {
            // Declared outside the try so that the catch can roll back through cmd and the finally
            // can close conn on every exit path.
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();
                string sqlq = "";
                cmd = conn.CreateCommand();
                // One transaction spans the whole list, so the rows for every question are
                // committed together or not at all; a failure on the fifth question also undoes
                // the first four.
                cmd.Transaction = conn.BeginTransaction();
                // An empty list skips the loop, commits an empty transaction and returns true.
                foreach (var loQuestion in objQuestion)
                {
                    try
                    {
                        // Id is parsed to an int before it goes into the SQL, so a non-numeric Id
                        // throws here and rolls back the whole batch.
                        sqlq = string.Format("SELECT COUNT(*) FROM " + sQUESTION_BANK_TABLE + " WHERE ID='{0}';", Convert.ToInt32(loQuestion.Id));
                        cmd.CommandText = sqlq;
                        cmd.CommandTimeout = 0;
                        // ExecuteScalar returns the COUNT(*) value, which becomes 0 when the ID is
                        // absent and 1 or more when it is present.
                        int iCountQuestionID = Convert.ToInt32(cmd.ExecuteScalar());


                        // A question is written when its ID is absent or when overwrite is true.
                        // With overwrite false, an existing ID is skipped whole, options included,
                        // and nothing for it changes. Both operands are bool, so the
                        // non-short-circuit | yields the same result as ||.
                        if ((iCountQuestionID == 0) | (overwrite))
                        {
                            try
                            {
                                // Deleting first lets the INSERT below reuse the same ID when
                                // overwriting. When the count was 0 this deletes nothing.
                                sqlq = string.Format("DELETE FROM " + sQUESTION_BANK_TABLE + " WHERE ID='{0}';", Convert.ToInt32(loQuestion.Id));
                                cmd.CommandText = sqlq;
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();


                                // Every value goes in as a quoted literal. A blank or all-space
                                // Year becomes 0, so " " stores 0 and "2019" stores 2019. Marks
                                // and Duration pass through double to float before ToString.
                                // Booleans are written as bool.ToString() text, "True" or "False".
                                // An image path is the folder, a backslash, then the file name,
                                // and only when its flag is true: folder "QB" with image "q1.png"
                                // gives "QB\q1.png", and a false flag stores "". Enabled is always
                                // written as "True", and every row gets the PackageID argument.
                                sqlq = "INSERT INTO " + sQUESTION_BANK_TABLE + " (" +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.ID + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Question + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Type + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Year + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + ", " +
                                    QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID +
                                    ") VALUES ( '" +
                                    Convert.ToInt32(loQuestion.Id).ToString() + "','" +
                                    EscapeSqlValue(loQuestion.question) + "','" +
                                    Convert.ToInt32(loQuestion.Type).ToString() + "','" +
                                    Convert.ToInt32(loQuestion.Difficulty_level).ToString() + "','" +
                                    ((loQuestion.Year.Trim() != "") ? Convert.ToInt32(loQuestion.Year) : 0).ToString() + "','" +
                                    ((float)Convert.ToDouble(loQuestion.Max_marks)).ToString() + "','" +
                                    ((float)Convert.ToDouble(loQuestion.Negative_marks)).ToString() + "','" +
                                    EscapeSqlValue(loQuestion.Answer) + "','" +
                                    EscapeSqlValue(loQuestion.Answer_value) + "','" +
                                    ((float)Convert.ToDouble(loQuestion.Duration)).ToString() + "','" +
                                    Convert.ToBoolean(loQuestion.Is_question_image).ToString() + "','" +
                                    EscapeSqlValue((Convert.ToBoolean(loQuestion.Is_question_image)) ? QuestionBankFolderPath + "\\" + loQuestion.Image_path : "") + "','" +
                                    Convert.ToBoolean(loQuestion.Is_answer_explanantion_has_image).ToString() + "','" +
                                    EscapeSqlValue(loQuestion.Answer_explanation) + "','" +
                                    EscapeSqlValue((Convert.ToBoolean(loQuestion.Is_answer_explanantion_has_image)) ? QuestionBankFolderPath + "\\" + loQuestion.Answer_explanation_image_path : "") + "','" +
                                    (true).ToString() + "','" +
                                    PackageID.ToString() + "' )";

                                // Runs the INSERT on the same command, so it joins the transaction
                                // started above.
                                cmd.CommandText = sqlq;
                                cmd.CommandTimeout = 0;
                                cmd.ExecuteNonQuery();


                                // Clears every stored option of this question before reinserting.
                                // After the loop, the option rows for this ID match
                                // loQuestion.Options.Option exactly, and an option dropped from
                                // the input disappears from the table.
                                sqlq = "DELETE FROM " + sQUESTION_OPTIONS_TABLE + " WHERE " + QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + "='" + Convert.ToInt32(loQuestion.Id).ToString() + "'";
                                cmd.CommandText = sqlq;
                                cmd.ExecuteNonQuery();
                                foreach (var loQuestionOption in loQuestion.Options.Option)
                                {
                                    try
                                    {
                                        // Each option row stores the parent question's int ID as
                                        // QuestionID, which links it back to the question. The
                                        // image path gets the same folder prefix rule as the
                                        // question image: prefixed when Is_option_image is true,
                                        // empty otherwise.
                                        sqlq = "INSERT INTO " + sQUESTION_OPTIONS_TABLE + " (" +
                                            QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id + ", " +
                                            QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + ", " +
                                            QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value + ", " +
                                            QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage + ", " +
                                            QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath +
                                            ") VALUES ( '" +
                                            Convert.ToInt32(loQuestionOption.Id).ToString() + "','" +
                                            Convert.ToInt32(loQuestion.Id).ToString() + "','" +
                                            EscapeSqlValue(loQuestionOption.Value) + "','" +
                                            Convert.ToBoolean(loQuestionOption.Is_option_image).ToString() + "','" +
                                            EscapeSqlValue((Convert.ToBoolean(loQuestionOption.Is_option_image)) ? QuestionBankFolderPath + "\\" + loQuestionOption.Image_path : "") + "' );";
                                        cmd.CommandText = sqlq;
                                        cmd.CommandTimeout = 0;
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception)
                                    {
                                        // Rethrows unchanged so the outer catch can roll back the
                                        // transaction and log the error; this catch adds no
                                        // handling of its own.
                                        throw;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Rethrows unchanged, as with the inner catch, so that any error
                                // still reaches the rollback below.
                                throw;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Rethrows unchanged. Any error in any question therefore leaves the loop
                        // and skips the Commit.
                        throw;
                    }
                }
                // Commit is reached only after every question has been processed without an
                // exception.
                cmd.Transaction.Commit();
                return true;
            }
            catch (Exception e)
            {
                // The null-conditional calls skip the rollback when the failure came before the
                // command or its transaction existed, for example when Open threw.
                cmd?.Transaction?.Rollback();
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                // Runs on success and failure alike, releasing the connection opened above; the
                // nulling only clears these locals.
                conn.Close();
                conn = null;
                cmd = null;
            }
            // Reached only through the catch, so false means the batch was rolled back and logged.
            return false;
        }

        /// <summary>
        /// Looks up one option by the pair of option ID and question ID. It returns null both when
        /// no row matches and when an error was logged, so callers cannot tell these two cases
        /// apart.
        /// </summary>
        public QUESTION_OPTIONS_TABLE getQuestionOption(string ID,string QuestionID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();
                QUESTION_OPTIONS_TABLE option = null;
                // Both keys are strings from the caller, so both pass through EscapeSqlValue
                // before being quoted into the WHERE clause.
                string sqlq = string.Format("SELECT * FROM " + sQUESTION_OPTIONS_TABLE + " WHERE ID='{0}' and QuestionID='{1}';", EscapeSqlValue(ID), EscapeSqlValue(QuestionID));
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                // If several rows match, each one overwrites option, so the last row read is
                // returned.
                while (reader.Read())
                {
                    option = new QUESTION_OPTIONS_TABLE
                    { 
                        Id = Convert.ToInt32(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id]),
                        QuestionID = Convert.ToInt32(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID]),
                        Value = Convert.ToString(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value]),
                        IsOptionImage = Convert.ToBoolean(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage]),
                        ImagePath = Convert.ToString(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath])
                    };
                }
                // The reader is closed before returning; the connection itself is closed in the
                // finally.
                reader.Close();

                return option;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Returns every option stored for one question. An unknown question gives an empty list,
        /// while an error gives null, so callers can tell "no options" from "failed".
        /// </summary>
        public List<QUESTION_OPTIONS_TABLE> getQuestionOptions(string QuestionID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                List<QUESTION_OPTIONS_TABLE> loListOfQuestionBank = new List<QUESTION_OPTIONS_TABLE>();
                QUESTION_OPTIONS_TABLE option = null;
                // There is no ORDER BY, so the options come back in whatever order SQLite yields
                // them, not necessarily by option Id.
                string sqlq = string.Format("SELECT * FROM " + sQUESTION_OPTIONS_TABLE + " WHERE QuestionID='{0}';", EscapeSqlValue(QuestionID));
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    option = new QUESTION_OPTIONS_TABLE
                    { 
                        Id = Convert.ToInt32(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id]),
                        QuestionID = Convert.ToInt32(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID]), 
                        Value = Convert.ToString(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value]), 
                        IsOptionImage = Convert.ToBoolean(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage]), 
                        ImagePath = Convert.ToString(reader[QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath])
                    };
                    // A new object is built for each row, so the list holds one independent entry
                    // per option row.
                    loListOfQuestionBank.Add(option);
                }
                reader.Close();

                return loListOfQuestionBank;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts a single option row with no existence check and no explicit transaction. Any
        /// exception, such as one raised by a table constraint, is logged and returns false.
        /// </summary>
        public bool AddQuestionOption(QUESTION_OPTIONS_TABLE tt)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                string sqlq = "INSERT INTO " + sQUESTION_OPTIONS_TABLE + " (" +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath +
                    ") VALUES ( '" + tt.Id.ToString() + "','" + tt.QuestionID.ToString() + "','" + EscapeSqlValue(tt.Value) + "','" + tt.IsOptionImage.ToString() + "','" + EscapeSqlValue(tt.ImagePath) + "' )";

                cmd = conn.CreateCommand();
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();


                return true;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Works as an upsert keyed on the pair (Id, QuestionID): it counts matching rows, then
        /// either updates them or inserts a new row. The count and the write run as two separate
        /// statements on one connection.
        /// </summary>
        public bool SaveQuestionOption(QUESTION_OPTIONS_TABLE tt)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                string sqlq = string.Format("SELECT COUNT(*) FROM " + sQUESTION_OPTIONS_TABLE + " WHERE Id='{0}' and QuestionID='{1}';", tt.Id, tt.QuestionID);
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                // The scalar result is turned into a string and then parsed, giving the match
                // count for the key pair.
                int count = Convert.ToInt32(cmd.ExecuteScalar().ToString());
                if (count > 0)
                {
                    // The update rewrites only Value, IsOptionImage and ImagePath. The key columns
                    // in the WHERE clause stay as they were.
                    sqlq = "UPDATE " + sQUESTION_OPTIONS_TABLE + " SET " +
                        QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value + " = '" + EscapeSqlValue(tt.Value) + "' , " +
                        QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage + " = '" + tt.IsOptionImage.ToString() + "' , " +
                        QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath + " = '" + EscapeSqlValue(tt.ImagePath) + "' " +
                        "WHERE " + QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id + " = '" + tt.Id.ToString() + "' AND " +
                        QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + " = '" + tt.QuestionID.ToString() + "'";
                }
                else
                {
                    // No row carries this key pair, so the option is inserted with the same column
                    // layout that AddQuestionOption uses.
                    sqlq = "INSERT INTO " + sQUESTION_OPTIONS_TABLE + " (" +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Value + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage + ", " +
                    QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath +
                    ") VALUES ( '" + tt.Id.ToString() + "','" + tt.QuestionID.ToString() + "','" + EscapeSqlValue(tt.Value) + "','" + tt.IsOptionImage.ToString() + "','" + EscapeSqlValue(tt.ImagePath) + "' )";
                }
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();


                // True means the chosen statement ran without an exception, even if the update
                // matched zero rows.
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Reports whether the question-bank table holds at least one row, whatever its package.
        /// </summary>
        public bool CheckQuestionExists()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            // It starts at 0 and stays 0 when the query fails, so an error is reported as "no
            // questions exist" after being logged.
            int iCount = 0;
            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                string sqlq = string.Format("SELECT COUNT(*) FROM " + sQUESTION_BANK_TABLE);
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlq;
                cmd.CommandTimeout = 0;
                iCount = Convert.ToInt32(cmd.ExecuteScalar().ToString());
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            // The return sits after the finally, so it covers both the success and the failure
            // paths.
            return (iCount > 0);
        }

        #endregion // QUESTION BANK ENDS

        #region Tbl_UpgradeHistory

        /// <summary>
        /// Appends one row to the upgrade-history table for a package. The row is stamped with the
        /// current time from Utils.getCurrentDateTimeInmSec, and the eight remaining arguments are
        /// stored in pairs.
        /// </summary>
        public bool SavePackageUpgradeHistory(int iPackageID, int imedia, int imediaUpgrade, int iTests, int iTestsUpgrade, int iHierarchy, int iHierarchyUpgrade, int iQuestionBank, int iQuestionBankUpgrade)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                // The placeholders are filled in argument order: {0} is the package, {1} the
                // timestamp, and {2} to {9} the four pairs in the order the columns are listed.
                // All arguments are ints, so none pass through EscapeSqlValue.
                string s = string.Format("INSERT INTO " + sTBL_UPGRADE_HISTORY + " ("
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.PackageID + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.UpgradedOn + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.media + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.mediaUpgrade + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.Tests + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.TestsUpgrade + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.Hierarchy + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.HierarchyUpgrade + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.QuestionBank + ", "
                                            + SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.QuestionBankUpgrade + ") "
                                            + "VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}','{9}')",
                                            iPackageID, Utils.getCurrentDateTimeInmSec(),
                                            imedia, imediaUpgrade,
                                            iTests, iTestsUpgrade,
                                            iHierarchy, iHierarchyUpgrade,
                                            iQuestionBank, iQuestionBankUpgrade);


                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;
                // Runs as a single INSERT with no explicit transaction. There is no duplicate
                // check, so repeated calls add more history rows.
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        #endregion

        #region TESTS

        /// <summary>
        /// Fetches one test by its ID string. It returns null when no row matches or after a logged
        /// error.
        /// </summary>
        public TESTS_TABLE getTEST(string ID)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();
                TESTS_TABLE test = null;
                string s = string.Format("SELECT * FROM " + sTESTS_TABLE + " WHERE ID='{0}';", EscapeSqlValue(ID));
                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                // If more than one row matches, the last row read wins.
                while (reader.Read())
                {
                    test = new TESTS_TABLE
                    {
                        ID = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Name]),
                        Path = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Path]),
                        Status = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.Status]),
                        PausedState = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.PausedState]),
                        RemainingTime = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.RemainingTime]),
                        Score = (float)Convert.ToDouble(reader[TESTS_TABLE.COLUMN_NAMES.Score]),
                        TotalMarks = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.TotalMarks]),
                        AttemptedCount = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.AttemptedCount])
                    };
                }

                reader.Close();
                return test;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts a test row using the caller's ID, along with its full progress state: status,
        /// paused state, remaining time, score, totals and attempt count.
        /// </summary>
        public bool addTestToDB(TESTS_TABLE tt)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                string s = "INSERT INTO " + sTESTS_TABLE + " (" +
                    TESTS_TABLE.COLUMN_NAMES.ID + ", " +
                    TESTS_TABLE.COLUMN_NAMES.Name + ", " +
                    TESTS_TABLE.COLUMN_NAMES.Path + ", " +
                    TESTS_TABLE.COLUMN_NAMES.Status + ", " +
                    TESTS_TABLE.COLUMN_NAMES.PausedState + ", " +
                    TESTS_TABLE.COLUMN_NAMES.RemainingTime + ", " +
                    TESTS_TABLE.COLUMN_NAMES.Score + ", " +
                    TESTS_TABLE.COLUMN_NAMES.TotalMarks + ", " +
                    TESTS_TABLE.COLUMN_NAMES.AttemptedCount +
                    ") VALUES ( '" + tt.ID.ToString() + "','" + EscapeSqlValue(tt.Name) + "','" + EscapeSqlValue(tt.Path) + "','" + tt.Status.ToString() + "','" + tt.PausedState.ToString() + "','" + tt.RemainingTime.ToString() + "','" + tt.Score.ToString() + "','" + tt.TotalMarks.ToString() + "','" + tt.AttemptedCount.ToString() + "' )";

                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;

                // The transaction is attached after the SQL is built and before it runs. The
                // single INSERT is then committed, or rolled back in the catch if it throws.
                cmd.Transaction = conn.BeginTransaction();

                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                // A null Transaction means BeginTransaction itself failed, so there is nothing to
                // roll back and only the log runs.
                cmd?.Transaction?.Rollback();
                Utils.LogFile(e.Message, e.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Overwrites every column of the test whose ID matches tt.ID, leaving only the ID itself
        /// unchanged. No error is raised when no row matches, so an unknown ID still returns true.
        /// </summary>
        public bool UpdateTest(TESTS_TABLE tt)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                string s = "UPDATE " + sTESTS_TABLE + " SET " +
                    TESTS_TABLE.COLUMN_NAMES.Name + "='" + EscapeSqlValue(tt.Name) + "'," +
                    TESTS_TABLE.COLUMN_NAMES.Path + "='" + EscapeSqlValue(tt.Path) + "'," +
                    TESTS_TABLE.COLUMN_NAMES.Status + "='" + tt.Status.ToString() + "'," +
                    TESTS_TABLE.COLUMN_NAMES.PausedState + "='" + tt.PausedState.ToString() + "'," +
                    TESTS_TABLE.COLUMN_NAMES.RemainingTime + "='" + tt.RemainingTime.ToString() + "'," +
                    TESTS_TABLE.COLUMN_NAMES.Score + "='" + tt.Score.ToString() + "'," +
                    TESTS_TABLE.COLUMN_NAMES.TotalMarks + "='" + tt.TotalMarks.ToString() + "'," +
                    TESTS_TABLE.COLUMN_NAMES.AttemptedCount + "='" + tt.AttemptedCount.ToString() + "' " +
                    "WHERE " + TESTS_TABLE.COLUMN_NAMES.ID + "='" + tt.ID.ToString() + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;

                // A single-statement transaction, committed right away, with rollback in the catch
                // on failure.
                cmd.Transaction = conn.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(e.Message, e.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Finds a stored test by its file path and returns its Status value. The package-name
        /// argument does not appear in the query.
        /// </summary>
        public int CheckForTestHistory(string sPackageName, string sTestFilePath)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            int iTestStatus = 0;
            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                TESTS_TABLE test = null;
                // The path is escaped and matched exactly, so a path stored with different text
                // will not match.
                string s = string.Format("SELECT * FROM " + sTESTS_TABLE + " WHERE Path='{0}';", EscapeSqlValue(sTestFilePath));
                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    test = new TESTS_TABLE
                    {
                        ID = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Name]),
                        Path = Convert.ToString(reader[TESTS_TABLE.COLUMN_NAMES.Path]),
                        Status = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.Status]),
                        PausedState = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.PausedState]),
                        RemainingTime = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.RemainingTime]),
                        Score = (float)Convert.ToDouble(reader[TESTS_TABLE.COLUMN_NAMES.Score]),
                        TotalMarks = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.TotalMarks]),
                        AttemptedCount = Convert.ToInt32(reader[TESTS_TABLE.COLUMN_NAMES.AttemptedCount])
                    };
                    // The break keeps the first matching row, unlike getTEST, which keeps the
                    // last.
                    break;
                }
                reader.Close();

                // When no row matches, or the query failed, iTestStatus stays 0. Callers therefore
                // see "not found" or "error" as status 0, the same as a test stored with Status 0.
                if (test != null)
                    iTestStatus = test.Status;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return iTestStatus;
        }

        #endregion TESTS

        #region TESTS SCORES

        /// <summary>
        /// Returns one score row of a test, picked by position. The rows for TestID are sorted by
        /// ID and AttemptedCount rows are skipped, so AttemptedCount works as a zero-based attempt
        /// index.
        /// </summary>
        public TESTS_SCORES_TABLE getTESTSCORES(String TestID, int AttemptedCount)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();
                TESTS_SCORES_TABLE testScore = null;
                // For example, with score rows whose IDs are 4, 9 and 12 for the test, an
                // AttemptedCount of 0 gives row 4 and 2 gives row 12. An AttemptedCount of 3 skips
                // past every row, so the reader is empty and null is returned.
                string s = string.Format("SELECT * FROM " + sTESTS_SCORES_TABLE + " WHERE TestID='{0}' ORDER BY ID LIMIT 1 OFFSET {1};", EscapeSqlValue(TestID), AttemptedCount);
                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    testScore = new TESTS_SCORES_TABLE
                    {
                        ID = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.ID]),
                        TestID = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestID]),
                        StudentLoginID = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID]),
                        Score = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.Score]),
                        TEST_MODE = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE]),
                        TestTakenDateTime = Convert.ToString(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime]),
                        IsSubmittedToServer = Convert.ToInt32(reader[TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer])
                    };
                    // LIMIT 1 already yields at most one row, and the break leaves after reading
                    // it.
                    break;
                }

                reader.Close();
                return testScore;
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Appends a score row for one attempt. ID is left out of the column list, so its value is
        /// whatever the table assigns, and getTESTSCORES orders attempts by that ID.
        /// </summary>
        public bool addTESTSCORESToDB(TESTS_SCORES_TABLE tst)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                // StudentLoginID and TestTakenDateTime are stored as escaped text exactly as
                // given. Score, TEST_MODE and IsSubmittedToServer go in as number text.
                string s = "INSERT INTO " + sTESTS_SCORES_TABLE + " (" +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + ", " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + ", " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.Score + ", " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + ", " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + ", " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer +
                    ") VALUES ( '" + tst.TestID.ToString() + "','" + EscapeSqlValue(tst.StudentLoginID) + "','" + tst.Score.ToString() + "','" + tst.TEST_MODE.ToString() + "','" + EscapeSqlValue(tst.TestTakenDateTime) + "','" + tst.IsSubmittedToServer.ToString() + "' )";

                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;

                // One INSERT inside one transaction, committed on success and rolled back in the
                // catch on failure.
                cmd.Transaction = conn.BeginTransaction();

                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(e.Message, e.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Updates a score row matched on both its ID and its TestID, so a row whose ID belongs to
        /// another test is left untouched. Neither key column is changed.
        /// </summary>
        public bool UpdateTESTSCORES(TESTS_SCORES_TABLE tst)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(this.ConnectionString2);
                conn.Open();

                // Every non-key column is rewritten, IsSubmittedToServer included, so the caller
                // must pass the full current state of the row and not only the changed fields.
                string s = "UPDATE " + sTESTS_SCORES_TABLE + " SET " +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + "='" + EscapeSqlValue(tst.StudentLoginID) + "'," +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.Score + "='" + tst.Score.ToString() + "'," +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + "='" + tst.TEST_MODE.ToString() + "'," +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + "='" + EscapeSqlValue(tst.TestTakenDateTime) + "'," +
                    TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + "='" + tst.IsSubmittedToServer.ToString() + "' " +
                    "WHERE " + TESTS_SCORES_TABLE.COLUMN_NAMES.ID + "='" + tst.ID.ToString() + "' AND " + TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + "='" + tst.TestID.ToString() + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = s;
                cmd.CommandTimeout = 0;

                // The update is committed on success; the catch rolls it back, logs the error and
                // returns false.
                cmd.Transaction = conn.BeginTransaction();
                cmd.ExecuteNonQuery();
                cmd.Transaction.Commit();

                return true;
            }
            catch (Exception e)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(e.Message, e.ToString(), "");
                return false;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        #endregion TESTS SCORES
    }
}
