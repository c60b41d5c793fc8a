/*
 * Reads and writes progress, recommendation, package and live-stream rows in a local SQLite
 * database reached through ConnectionString2. Every public method opens its own connection, builds
 * its SQL by string concatenation with single quotes doubled, runs it, and closes the connection
 * in finally, so no connection state carries over between calls. Most failures are logged or
 * swallowed and turned into a sentinel result such as null, 0, -1, false or an empty list.
 * Live-stream rows are tied to packages through token rows found by an activation code encrypted
 * with the machine's MAC address. Four live-stream columns are stored encrypted with that same
 * address and decrypted with it on read.
 */
using System;
using System.Collections.Generic;
using Finisar.SQLite;
using SHIELD;
using SHIELD.Helpers;
using System.Windows;
using EncryptionDecryptionUtil = zenmelor.decrypter.utils.Utils;

namespace PELRARA
{
    internal partial class DB_Helper
    {
        /// <summary>
        /// Builds a per-file percentage list for one media type. pType picks a single extension
        /// filter. Any value other than the five checked leaves the WHERE clause empty, so the
        /// query fails, the error is logged and null is returned.
        /// </summary>
        public List<ProgressModel> getMediaTypeWiseProgress(string pType)
        {
            // Both variables are declared outside try so that finally can reach them on every exit
            // path.
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                List<ProgressModel> mediaList = new List<ProgressModel>();
                List<MediaRecord> media = new List<MediaRecord>();
                // The statement ends with a bare WHERE here, so exactly one of the pType checks
                // below must append the condition for the SQL to be valid.
                string sql = string.Format("select filename, TotalDuration, " +
                    "CompletedDuration, ReviewCount from " + DB_Helper.MEDIA_TABLE_NAME + " where " + "");

                // The checks are independent ifs rather than else-ifs, but since pType can equal
                // only one of the strings, at most one condition is appended.
                if (pType == "VIDEOs")
                    sql += string.Format(" filename like '%" + FileTypesExtension.mp4 + "' ");
                if (pType == "PDFs")
                    sql += string.Format(" filename like '%" + FileTypesExtension.pdf + "' ");
                if (pType == "SWFs")
                    sql += string.Format(" filename like '%" + FileTypesExtension.swf + "' ");
                if (pType == "EPUBs")
                    sql += string.Format(" filename like '%" + FileTypesExtension.epub + "' ");
                if (pType == "AUDIOs")
                    sql += string.Format(" filename like '%" + FileTypesExtension.mp3 + "' ");


                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // An empty or null TotalDuration becomes 1 rather than 0, and empty completed
                    // and review values become 0, so missing data still gives a nonzero divisor
                    // below.
                    int TotalDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["TotalDuration"])) ? 1 : reader["TotalDuration"]);
                    int CompletedDuration = Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["CompletedDuration"])) ? 0 : reader["CompletedDuration"]);
                    int ReviewCount= Convert.ToInt32(string.IsNullOrEmpty(Convert.ToString(reader["ReviewCount"])) ? 0 : reader["ReviewCount"]);
                    // Any ReviewCount of 0 or more, including a missing one read as 0, marks the
                    // file as fully done. Only a negative count keeps the stored partial duration.
                    // Example: Total 300, Completed 150 and ReviewCount -1 give 150*100/300 = 50,
                    // so pValue is "50". With ReviewCount 0 it becomes 300*100/300 = "100".
                    if (ReviewCount > -1) CompletedDuration = TotalDuration;

                    // Integer arithmetic drops the fraction, so 2 of 3 minutes gives 66. Every
                    // item is tagged "file" whatever media type was requested.
                    mediaList.Add(new ProgressModel
                    {
                        pTitle = Convert.ToString(reader["filename"]),
                        pType = "file",
                        pValue = (TotalDuration != 0 ? (CompletedDuration * 100) / TotalDuration : 0).ToString(),
                        pHideToggler = false
                    });

                }
                reader.Close();
                return mediaList;
            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                // This runs on both the return path and the exception path, so the connection
                // closes whether the list or null is returned.
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Averages completion, as a whole percentage, across the mp4, swf, epub, pdf and mp3 files
        /// whose stored filename starts with the given path.
        /// </summary>
        public int getReadingProgressForFolderPath(string path)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                // The extension tests sit inside parentheses so the trailing path-prefix LIKE
                // applies to every extension. The escaped path is followed by % so it matches
                // anything beneath that folder.
                string sql = string.Format("select filename, TotalDuration, CompletedDuration,"
                + " ReviewCount from " + MEDIA_TABLE_NAME + " where (filename like '%" + FileTypesExtension.mp4
                + "' or filename like '%" + FileTypesExtension.swf + "' or filename like '%"
                + FileTypesExtension.epub + "' or filename like '%" + FileTypesExtension.pdf
                + "' or filename like '%" + FileTypesExtension.mp3 + "') and filename like '"+ EscapeSqlLiteral(path) + "%'");

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                int counter = 0;
                // These hold only the current row's values; totalSum and counter accumulate across
                // rows.
                int ReviewCount = -1;
                float totalSum = 0;
                string TotalDuration = "", CompletedDuration = "";
                while (reader.Read())
                {
                    // Every matched row counts toward the divisor, even one that adds nothing to
                    // totalSum because a duration is missing.
                    counter++;
                    TotalDuration = Convert.ToString(reader["TotalDuration"]);
                    CompletedDuration = Convert.ToString(reader["CompletedDuration"]);
                    // ReviewCount is converted without an empty check, so a NULL in that column
                    // throws and the method falls through to the catch and returns 0.
                    ReviewCount = Convert.ToInt32(reader["ReviewCount"]);
                    // A file with ReviewCount 0 or more adds a full 100. Otherwise it adds
                    // Completed/Total*100, but only when both durations are nonempty; a file
                    // missing either adds 0.
                    if (ReviewCount > -1) totalSum += 100;
                    else if (TotalDuration != "")
                    {
                        if (CompletedDuration != "")
                        {
                            totalSum += (float)Convert.ToDouble(CompletedDuration) / (float)Convert.ToDouble(TotalDuration) * 100;
                        }
                    }
                }
                reader.Close();
                // Example: three files scoring 100, 50 and 0 give totalSum 150 and counter 3, so
                // the result is 50. The sum is cast to int before dividing, so its fraction is
                // dropped first. With no matching rows, counter is 0, the integer division throws,
                // and the catch logs it before 0 is returned.
                return (int)totalSum / counter;
            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return 0;
        }

        /// <summary>
        /// Picks one dashboard recommendation by comparing scores with the overall competition
        /// percentage. The stages run in order: a zero overall score means new user, then subjects
        /// below it, then topics below it, then career. Each stage reopens the same connection
        /// object after the previous stage's finally closed it. A stage's errors are swallowed and
        /// the next stage still runs.
        /// </summary>
        public clsRecommendations getRecommendationsForDashboard()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            double AttemptedMarks = 0, MarksGained = 0, OverAllMarksPercentage = 0;
            double AttemptedMarks2 = 0, MarksGained2 = 0, percOfSubject = 0;
            double AttemptedMarks3 = 0, MarksGained3 = 0, percOfTopic = 0;
            string SubjectsForRecommendation = "";
            string TopicsForRecommendation = "";
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                try
                {
                    try
                    {
                        string sql = string.Format("select sum(AttemptedMarks) AttemptedMarks, sum(MarksGained) MarksGained " +
                        " from " + COMPETITION_TABLE.TABLE_NAME);
                        cmd = conn.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.CommandTimeout = 0;
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AttemptedMarks = Convert.ToDouble(reader["AttemptedMarks"]);
                            MarksGained = Convert.ToDouble(reader["MarksGained"]);
                        }
                        // Example: MarksGained 120 over AttemptedMarks 200 gives 60, which becomes
                        // the bar for subjects and topics.
                        try { OverAllMarksPercentage = (MarksGained / AttemptedMarks) * 100; } catch (Exception e) { }
                        reader.Close();
                        // Returning from inside try still runs the finally, so the connection is
                        // closed before the outer finally closes it again.
                        if (OverAllMarksPercentage == 0) return new clsRecommendations { RecommendationType = (int)RecommendationType.newUser, Text = "" };
                    }
                    catch (Exception err) { }
                }
                finally
                {
                    conn.Close();
                }

                // Reached when the first stage did not return, either because the overall
                // percentage is nonzero or because the first query threw.
                try
                {
                    try
                    {
                        // Only subjects with nonzero AttemptedMarks are read, so the per-subject
                        // division has a nonzero divisor.
                        string sql = string.Format("select Name, AttemptedMarks, MarksGained from " + SUBJECTS_TABLE.TABLE_NAME
                        + " where AttemptedMarks !=0 ");
                        // The first stage's finally closed the connection, so it must be opened
                        // again before a command can run.
                        conn.Open();
                        cmd = conn.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.CommandTimeout = 0;
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AttemptedMarks2 = Convert.ToDouble(reader["AttemptedMarks"]);
                            MarksGained2 = Convert.ToDouble(reader["MarksGained"]);
                            try
                            {
                                // The reset gives a row a 0 score if the division throws, instead
                                // of the previous row's value.
                                percOfSubject = 0;
                                percOfSubject = (MarksGained2 / AttemptedMarks2) * 100;
                            }
                            catch (Exception e) { }
                            // A subject scoring below the overall percentage is appended with a
                            // trailing comma. Example: with an overall score of 60, a subject at
                            // 40/100 = 40 is added, while one at 70/100 is not.
                            if (percOfSubject < OverAllMarksPercentage) SubjectsForRecommendation += Convert.ToString(reader["Name"]) + ",";
                        }
                        reader.Close();
                        // If any subject qualifies, the trailing comma is cut off and the list is
                        // returned, for example "A,B," becomes "A,B". Topics are examined only
                        // when no subject falls below the overall percentage.
                        if (SubjectsForRecommendation.Trim() != "")
                            return new clsRecommendations
                            {
                                RecommendationType = (int)RecommendationType.subject,
                                Text = SubjectsForRecommendation.Trim().Substring(0, SubjectsForRecommendation.Trim().Length - 1)
                            };
                    }
                    catch (Exception err) { }
                }
                finally
                {
                    conn.Close();
                }

                try
                {
                    try
                    {
                        // This repeats the subject stage against the topics table, with the same
                        // nonzero filter and the same comparison with the overall percentage.
                        string sql = string.Format("select Name, AttemptedMarks, MarksGained from " + TOPICS_TABLE.TABLE_NAME
                        + " where AttemptedMarks !=0 ");
                        // Reopened for the same reason as the subject stage.
                        conn.Open();
                        cmd = conn.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.CommandTimeout = 0;
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            AttemptedMarks3 = Convert.ToDouble(reader["AttemptedMarks"]);
                            MarksGained3 = Convert.ToDouble(reader["MarksGained"]);
                            try
                            {
                                percOfTopic = 0;
                                percOfTopic = (MarksGained3 / AttemptedMarks3) * 100;
                            }
                            catch (Exception e) { }
                            if (percOfTopic < OverAllMarksPercentage) TopicsForRecommendation += Convert.ToString(reader["Name"]) + ",";
                        }
                        reader.Close();
                        // A nonempty topic list is returned with its trailing comma removed, the
                        // same way as the subject list.
                        if (TopicsForRecommendation.Trim() != "")
                            return new clsRecommendations
                            {
                                RecommendationType = (int)RecommendationType.topic,
                                Text = TopicsForRecommendation.Trim().Substring(0, TopicsForRecommendation.Trim().Length - 1)
                            };
                        // Reached when no subject or topic is below the overall percentage. A
                        // positive overall score then gives a career recommendation with empty
                        // text.
                        if (OverAllMarksPercentage > 0) return new clsRecommendations { RecommendationType = (int)RecommendationType.career, Text = "" };
                    }
                    catch (Exception err) { }
                }
                finally
                {
                    conn.Close();
                }

            }
            catch (Exception err)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }

            // Fallback when no stage returned. One example: the first query throws, so the overall
            // percentage stays 0, nothing can fall below it, and the career check fails.
            return new clsRecommendations { RecommendationType = (int)RecommendationType.newUser, Text = "" };
        }

        /// <summary>
        /// Replaces the rank row for cr.ID by deleting any existing row with that ID and inserting
        /// the new values in one transaction. Either both statements take effect, or the
        /// transaction is rolled back and false is returned.
        /// </summary>
        public bool SaveCompetitionRanks(COMPETITION_RANKS_TABLE cr)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "";
                cmd = conn.CreateCommand();
                // The transaction is attached to this one command, and the delete and insert both
                // reuse it, so they share the transaction.
                cmd.Transaction = conn.BeginTransaction();
                //First Delete old values if exists
                sql = string.Format("DELETE FROM " + sCOMPETITION_RANKS_TABLE + " WHERE ID='{0}';",
                  Convert.ToInt32(cr.ID));
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                //Save new values
                sql = "INSERT INTO " + COMPETITION_RANKS_TABLE.TABLE_NAME + " (" + COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + ", "
                  + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name + ", "
                  + COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants + ", "
                  + COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + ", "
                  + COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn + ") VALUES ( '"
                  + cr.ID.ToString() + "','" + EscapeSqlLiteral(cr.Name) + "','" + cr.NumOfParticipants.ToString() + "','"
                  + cr.Rank.ToString() + "','" + Convert.ToDouble(cr.UpdatedOn).ToString() + "' )";
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                // Commit comes only after the insert succeeds, so a failed insert cannot leave the
                // old row deleted.
                cmd.Transaction.Commit();
                return true;

            }
            catch (Exception err)
            {
                // The null-conditional calls skip the rollback when the failure happened before
                // the command or transaction existed, for example in Open.
                cmd?.Transaction?.Rollback();
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Reads the stored durations for one file by exact filename and uses only the first
        /// matching row. An empty or "0" value leaves the matching field of the new MediaRecord as
        /// constructed. On error the failure is logged and the partly filled record is still
        /// returned.
        /// </summary>
        public MediaRecord getFileReadingStatus(string filename)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            MediaRecord status = new MediaRecord();
            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "SELECT TotalDuration, CompletedDuration"
                +  " FROM " + DB_Helper.MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " ='"
                + filename.Replace("'", "''") + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    string TotalDuration = Convert.ToString(reader[MediaRecord.TOTAL_DURATION]);
                    string CompletedDuration = Convert.ToString(reader[MediaRecord.COMPLETED_DURATION]);
                    // Treating "0" like an empty value means a completed position reset to 0 by
                    // saveFileReadingStatus reads back as unset.
                    if (TotalDuration.Trim() != "" && TotalDuration.Trim() != "0") status.totalDuration = Convert.ToInt32(TotalDuration);
                    if (CompletedDuration.Trim() != "" && CompletedDuration.Trim() != "0") status.completedDuration = Convert.ToInt32(CompletedDuration);
                    // The break keeps only the first matching row.
                    break;
                }
                reader.Close();
            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return status;
        }


        /// <summary>
        /// Records progress for one file. It first reads the saved state through
        /// getFileReadingStatus on a separate connection and keeps the larger of the saved and
        /// current positions. When that position equals total, it adds 1 to ReviewCount and resets
        /// the position to 0. It returns true when the UPDATE runs, even if no row has that
        /// filename, and false on error.
        /// </summary>
        public bool saveFileReadingStatus(string filename, int total, int current)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            MediaRecord saved = getFileReadingStatus(filename);
            // TotalDuration starts empty, so the saved total is never reused and the passed total
            // is always written. CompletedDuration starts from the saved value only when that
            // value is positive.
            string TotalDuration = "", CompletedDuration = saved.completedDuration > 0 ? saved.completedDuration.ToString() : "";

            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "";

                TotalDuration = TotalDuration.Trim();
                CompletedDuration = CompletedDuration.Trim();
                // Trimming the just-built strings leaves them as they were, so these tests come
                // down to the starting values above.
                if (TotalDuration == "") TotalDuration = total.ToString();
                if (CompletedDuration == "") CompletedDuration = current.ToString();
                else if (Convert.ToInt32(CompletedDuration) < current) CompletedDuration = current.ToString();
                int CompletedCount = 0;
                // The comparison is between decimal strings. Example: total 100 and a completed
                // value of 100 set CompletedCount to 1 and store "0", so the next pass starts from
                // zero.
                if (TotalDuration == CompletedDuration)
                {
                    CompletedCount = 1;
                    CompletedDuration = "0";
                }
                // ReviewCount is incremented in SQL from its stored value, adding 0 or 1, rather
                // than read and written back.
                sql = "UPDATE " + DB_Helper.MEDIA_TABLE_NAME + " SET "  
                + MediaRecord.TOTAL_DURATION + "='" + TotalDuration + "', " 
                + MediaRecord.COMPLETED_DURATION + "='" + CompletedDuration + "'," 
                + MediaRecord.REVIEW_COUNT + " = (" + MediaRecord.REVIEW_COUNT + " + " + CompletedCount.ToString()
                + ")  WHERE "+ MediaRecord.FILENAME + " ='"
                + filename.Replace("'", "''") + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Returns OpenLimit for the first imported-package row matching both name and path. -1
        /// means no row matched or the read failed; for example, a NULL OpenLimit becomes "" and
        /// fails to convert.
        /// </summary>
        public int getPackageOpenLimit(string pkgName, string pkgPath)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            int OpenLimit = -1;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();   
                
                // Both name and path must match, and each has its single quotes doubled.
                string limiter = Package.COLUMN_NAMES.NAME + " = '" + pkgName.Replace("'", "''")
                    + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";
                string sql = "SELECT OpenLimit FROM " + DB_Helper.IMPORTED_PACKAGES_TABLE_NAME + " where " + limiter;

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // The break means duplicate name and path rows resolve to whichever row the
                    // query returns first.
                    OpenLimit = Convert.ToInt32((reader[Package.COLUMN_NAMES.OpenLimit]).ToString());
                    break;
                }
                reader.Close();
            }
            catch (Exception err)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return OpenLimit;
        }

        /// <summary>
        /// Same lookup as getPackageOpenLimit but reads OriginalOpenLimit, again returning -1 for
        /// no row or an error.
        /// </summary>
        public int getPackageOriginalOpenLimit(string pkgName, string pkgPath)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            int OpenLimit = -1;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string limiter = Package.COLUMN_NAMES.NAME + " = '" + pkgName.Replace("'", "''")
                    + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";
                string sql = "SELECT " + Package.COLUMN_NAMES.OriginalOpenLimit + " FROM " + DB_Helper.IMPORTED_PACKAGES_TABLE_NAME + " where " + limiter;

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    OpenLimit = Convert.ToInt32((reader[Package.COLUMN_NAMES.OriginalOpenLimit]).ToString());
                    break;
                }
                reader.Close();
            }
            catch (Exception err)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return OpenLimit;
        }

        /// <summary>
        /// Returns ReviewCount for the first row matching the filename, or -1 when no row matches
        /// or the read fails. A stored 0 is therefore distinct from an unknown file.
        /// </summary>
        public int getFileReviewCount(string filename)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            int ReviewCount = -1;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string limiter = " WHERE " + MediaRecord.FILENAME + " ='" + filename.Replace("'", "''") + "'";
                // The WHERE clause is built separately and appended directly after the table name.
                string sql = "SELECT ReviewCount FROM " + DB_Helper.MEDIA_TABLE_NAME + limiter;

                cmd = conn.CreateCommand();
                cmd.CommandTimeout = 0;
                cmd.CommandText = sql;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    ReviewCount = Convert.ToInt32((reader[MediaRecord.REVIEW_COUNT]).ToString());
                    break;
                }
                reader.Close();
            }
            catch (Exception err)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return ReviewCount;
        }

        /// <summary>
        /// Deletes every media row whose package ID equals the trimmed packageId. It returns true
        /// even when no row matched and false only when an exception occurs; finally still closes
        /// the connection after either return.
        /// </summary>
        public bool deleteMediaForPackage(string packageId)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "DELETE  FROM " + DB_Helper.MEDIA_TABLE_NAME +
                    " WHERE " + MediaRecord.Package_ID + " = '" + EscapeSqlLiteral(packageId.Trim()) + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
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
        /// Same pattern against the tokens table keyed by package ID. Once these rows are gone,
        /// getPackageID no longer finds that package for any activation code.
        /// </summary>
        public bool deleteTokenForPackage(string packageId)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "DELETE  FROM " + DB_Helper.TOKENS_TABLE_NAME +
                    " WHERE " + Token.COLUMN_NAMES.PackageID + " = '" + EscapeSqlLiteral(packageId.Trim()) + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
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
        /// Deletes the imported-package row by ID with the same true/false result. This statement
        /// does not touch media, token or live-stream rows.
        /// </summary>
        public bool deletePackageByID(string packageId)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                string sql = "DELETE  FROM " + DB_Helper.IMPORTED_PACKAGES_TABLE_NAME +
                    " WHERE " + Package.COLUMN_NAMES.ID + " = '" + EscapeSqlLiteral(packageId.Trim()) + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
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
        /// Empties the whole live-stream table with no filter.
        /// </summary>
        public bool deleteLiveStream()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "DELETE  FROM " + sTBL_LIVE_STREAM + ";";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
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
        /// Stores live-stream entries. Each entry's activation code is resolved to package IDs
        /// through getPackageID, and one row is inserted per package. An entry mapped to two
        /// packages gives two rows, and one with no token row gives none. All inserts share one
        /// transaction, which is rolled back, logged and rethrown on any error.
        /// </summary>
        public void SaveLiveStreamDetails(List<LiveStreamDetails> objResponse)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "";
                // The MAC address is read once and used as the encryption input for every row.
                // getLiveStreamDetailsForPackage must read the same address to decrypt them.
                string deviceId = Utils.GetMACAddress();
                cmd = conn.CreateCommand();
                cmd.Transaction = conn.BeginTransaction();
              
                // A null objResponse throws here, which triggers the rollback-and-rethrow path.
                foreach (LiveStreamDetails data in objResponse)
                {

                  // getPackageID opens its own connection for each entry and returns an empty list
                  // on error, so that entry is skipped without aborting the batch.
                  var lstPackages = getPackageID(data.activationCode);
                    if (lstPackages.Count > 0)
                    {
                        foreach (int pId in lstPackages)
                        {
                            // The VALUES order must follow the column list. liveId,
                            // sourceProvider, liveUrl and playerUrl are encrypted and
                            // Base64-encoded, the text fields are escaped, and date and status are
                            // written as they are.
                            sql = "INSERT INTO " + sTBL_LIVE_STREAM + "(" + TBL_LIVE_STREAM.COLUMN_NAMES.liveId + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.subject + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.description + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.date + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.timeFrom + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.timeTo + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.sourceProvider + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.liveUrl + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.status + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.playerUrl + ", "
                           + TBL_LIVE_STREAM.COLUMN_NAMES.pId
                           + ") VALUES ('" + Convert.ToBase64String(EncryptionDecryptionUtil.commonEncryptionWithMac(data.liveId.ToString(), deviceId))
                           + "','" + EscapeSqlLiteral(data.subject) + "','" + EscapeSqlLiteral(data.description) + "','" + data.date + "','" + EscapeSqlLiteral(data.timeFrom)
                           + "','" + EscapeSqlLiteral(data.timeTo) + "','" + Convert.ToBase64String(EncryptionDecryptionUtil.commonEncryptionWithMac(data.sourceProvider.ToString(), deviceId))
                           + "','" + Convert.ToBase64String(EncryptionDecryptionUtil.commonEncryptionWithMac(data.liveUrl, deviceId))
                           + "','" + data.status + "','" + Convert.ToBase64String(EncryptionDecryptionUtil.commonEncryptionWithMac(data.playerUrl, deviceId))
                           + "','" + pId + "')";

                            cmd.CommandText = sql;
                            cmd.CommandTimeout = 0;
                            cmd.ExecuteNonQuery();

                        }
                    }



                }
                // Commit happens only after every entry has been processed, so a failure partway
                // keeps none of the inserts.
                cmd.Transaction.Commit();

            }
            catch (Exception err)
            {
                cmd?.Transaction?.Rollback();
                Utils.LogFile(err.Message, err.ToString());
                // Rethrowing after rollback lets the caller see the failure, unlike the methods
                // here that return a flag.
                throw;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }


        }
        /// <summary>
        /// Finds every package ID whose token row holds the given activation code. The code is
        /// trimmed and encrypted with the MAC address before comparison, so it matches only tokens
        /// stored in that encrypted form with the same address. Errors are logged and the IDs read
        /// so far are returned.
        /// </summary>
        public List<int> getPackageID(string activationCode)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            List<int> lstPackageId = new List<int>();


            try
            {
               string deviceId = Utils.GetMACAddress();
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                string limiter = Token.COLUMN_NAMES.ActivationCode + " = '" + Convert.ToBase64String(EncryptionDecryptionUtil.commonEncryptionWithMac(activationCode.Trim(),deviceId))+ "'";
                string sql = "SELECT " + Token.COLUMN_NAMES.PackageID + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " WHERE " + limiter;

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {

                    // A non-numeric PackageID throws here, ending the read with the IDs collected
                    // before it.
                    lstPackageId.Add(Convert.ToInt32((reader[Token.COLUMN_NAMES.PackageID]).ToString()));

                }
                reader.Close();

            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }

            return lstPackageId;
        }


        /// <summary>
        /// Reads the last live-stream sync time from the first metadata row. An empty value, no
        /// row, or any error all give 0.
        /// </summary>
        public double getLastLiveStreamSyncedOn_mSec()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                double LastLiveStreamSyncedOn = 0;
                string sql = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + " FROM " + DB_Helper.sTBL_METADATA;

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    string value = ((reader[TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn])).ToString();
                    // An empty string marks a value that was never set; a non-numeric one throws
                    // and is caught as 0.
                    LastLiveStreamSyncedOn = value == "" ? 0 : Convert.ToDouble(value);

                    break;
                }
                reader.Close();
                return LastLiveStreamSyncedOn;

            }
            catch (Exception err)
            {
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }

        }

        /// <summary>
        /// Writes obj.LastLiveStreamSyncedOn as a quoted literal. With no WHERE clause, every
        /// metadata row receives it. Errors are swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void setLastLiveStreamSyncedOn(TBL_METADATA obj)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                cmd = conn.CreateCommand();
                String sql = "UPDATE " + DB_Helper.sTBL_METADATA + " SET " + TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn +
                 " = '" + obj.LastLiveStreamSyncedOn + "'";
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();

            }
            catch (Exception err)
            {

            }

            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Returns the live-stream rows for one package, turning liveId, sourceProvider, liveUrl
        /// and playerUrl back from Base64 and decrypting them with the current MAC address. If any
        /// row fails to decode or convert, the loop stops, the error is logged, and the rows
        /// already added are returned. The status column is not read back.
        /// </summary>
        public List<LiveStreamDetails> getLiveStreamDetailsForPackage(string packageId)
        {

            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            List<LiveStreamDetails>  lstLiveStream = new List<LiveStreamDetails>() ;
            try
            {
                string deviceId = Utils.GetMACAddress();
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                string sql = "SELECT * FROM " + sTBL_LIVE_STREAM + " WHERE " + TBL_LIVE_STREAM.COLUMN_NAMES.pId + " = '" + EscapeSqlLiteral(packageId.Trim()) + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;

                SQLiteDataReader reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    LiveStreamDetails liveStream = new LiveStreamDetails();

                    liveStream.liveId = Convert.ToInt32(EncryptionDecryptionUtil.commonDecryptionWithMac(Convert.FromBase64String((reader[TBL_LIVE_STREAM.COLUMN_NAMES.liveId]).ToString()), Utils.GetMACAddress()));
                    liveStream.subject = (reader[TBL_LIVE_STREAM.COLUMN_NAMES.subject]).ToString();
                    liveStream.description = (reader[TBL_LIVE_STREAM.COLUMN_NAMES.description]).ToString();
                    // date passes through double before long, so a stored value with a decimal
                    // part still parses; for example, "12.0" becomes 12.
                    liveStream.date = (long)Convert.ToDouble((reader[TBL_LIVE_STREAM.COLUMN_NAMES.date]).ToString());
                    liveStream.timeFrom = (reader[TBL_LIVE_STREAM.COLUMN_NAMES.timeFrom]).ToString();
                    liveStream.timeTo = (reader[TBL_LIVE_STREAM.COLUMN_NAMES.timeTo]).ToString();                
                    liveStream.sourceProvider = Convert.ToInt32(EncryptionDecryptionUtil.commonDecryptionWithMac(Convert.FromBase64String((reader[TBL_LIVE_STREAM.COLUMN_NAMES.sourceProvider]).ToString()), Utils.GetMACAddress()));
                    liveStream.liveUrl = Convert.ToString(EncryptionDecryptionUtil.commonDecryptionWithMac(Convert.FromBase64String((reader[TBL_LIVE_STREAM.COLUMN_NAMES.liveUrl]).ToString()), Utils.GetMACAddress()));
                    liveStream.playerUrl = Convert.ToString(EncryptionDecryptionUtil.commonDecryptionWithMac(Convert.FromBase64String((reader[TBL_LIVE_STREAM.COLUMN_NAMES.playerUrl]).ToString()), Utils.GetMACAddress()));

                    // A row is added only after every field converts, so a failing row is never
                    // half-filled in the list.
                    lstLiveStream.Add(liveStream);
                }
                reader.Close();

            }
            catch (Exception err)
            {
                Utils.LogFile(err.Message, err.ToString());
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;

            }

            return lstLiveStream;
          
        }

        /// <summary>
        /// Deletes the live-stream rows for one package ID. It returns true when the statement runs
        /// and false on exception.
        /// </summary>
        public bool deleteLiveStreamForPackage(string packageId)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "DELETE  FROM " + sTBL_LIVE_STREAM +
                      " WHERE " + TBL_LIVE_STREAM.COLUMN_NAMES.pId + " = '" + EscapeSqlLiteral(packageId.Trim()) + "'";

                cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception err)
            {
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
        /// Inserts each screen-capture app as (Id, AppName) without a transaction. If an insert
        /// fails, the rows already inserted stay, the remaining ones are skipped, and the error is
        /// swallowed.
        /// </summary>
        public void AddScreenCaptureApps(List<ScreenCaptureAppsResponse> objResponse)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;

            try
            {

                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sql = "";
                cmd = conn.CreateCommand();

                foreach (ScreenCaptureAppsResponse data in objResponse)
                {
                        sql = "INSERT INTO " + sTBL_SCREEN_CAPTURE_APPS + "("
                        + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id+ ", "
                        + TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName 
                        + ") VALUES (" + data.Id.ToString() + ",'" + EscapeSqlLiteral(data.AppName) + "')";

                        // Id is written unquoted as a number, and AppName is escaped into a
                        // literal; the single command is reused with new text for each item.
                        cmd.CommandText = sql;
                        cmd.CommandTimeout = 0;
                        cmd.ExecuteNonQuery();



                }

            }
            catch (Exception err)
            {

            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }


        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal; for example,
        /// it's becomes it''s. A null passes through as null, which string concatenation then
        /// treats as empty.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
