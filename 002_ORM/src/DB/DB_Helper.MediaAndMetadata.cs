/*
 * Reads and writes the application's SQLite tables for media items, imported packages, copy status
 * entries, package paths, tokens and a metadata row. Every query method opens its own connection
 * from ConnectionString2 and closes it in a finally block, so no connection or reader outlives a
 * call. SQL text is built by string concatenation, with quotes doubled to keep values inside their
 * literals. Media keys, tokens and package dates are encrypted against the machine's MAC address
 * and stored base64-encoded, and timestamps are millisecond counts since the Unix epoch, which
 * some methods turn into local dd-MM-yyyy strings. Failures are mostly swallowed and mapped to
 * false, 0, -1, an empty string or null, with some logged through Utils.LogFile. A few methods
 * call others in this class, such as getReviewCount through isFileExists and UpdateFileReadingData
 * through both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using zenmelor.decrypter.utils;
using Finisar.SQLite;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Doubles every double quote so the value can sit between double quotes in the SQL text
        /// below. For example, say "Hi" becomes say ""Hi"". Null becomes an empty string, so a null
        /// field is stored as empty text rather than NULL.
        /// </summary>
        private static string EscapeDoubleQuoted(string value)
        {
            return value == null ? "" : value.Replace("\"", "\"\"");
        }

        //Data Management
        public bool addMediaItemToDB(MediaRecord m)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                // Inserts one media row and returns true only when the INSERT ran. Any failure
                // inside yields false. The connection is closed by the inner finally and again by
                // the outer one.
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                try
                {
                    // The same MAC address is passed to the encryption helper for both key and
                    // token, tying the stored ciphertext to that value. getMediaRecord reads it
                    // back with the address current at read time.
                    string MACAddress = Utils.GetMACAddress(null);
                    // Text fields go through EscapeDoubleQuoted, the key and token are encrypted
                    // and then base64-encoded, enabled is written as 1 or 0, and the package id is
                    // written as single-quoted text from its ToString form.
                    string sqlcmd = "INSERT INTO " + MEDIA_TABLE_NAME + "(" + MediaRecord.FILENAME + ", " + MediaRecord.NAME + ", " + MediaRecord.THUMBNAME + ", " + MediaRecord.KEY + ", " + MediaRecord.TOKEN + ", " + MediaRecord.ENABLED + ", " + MediaRecord.Package_ID + ") VALUES (\"" + EscapeDoubleQuoted(m.filePath) + "\", \"" + EscapeDoubleQuoted(m.title) + "\", \"" + EscapeDoubleQuoted(m.thumbname) + "\", \"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(m.key, MACAddress)) + "\", \"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(m.token, MACAddress)) + "\"," + (m.enabled ? 1 : 0) + ",'" + m.PackageID.ToString() + "');";
                    cmdDB = dbcon.CreateCommand();
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;
                    cmdDB.ExecuteNonQuery();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
                finally
                {
                    dbcon.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
            return false;
        }


        public bool isMediaExists(string filePath)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                // This is a plain = comparison on the stored path, unlike the lower() match in
                // getMediaRecord. Single quotes are doubled, so a path like O'Neil.mp4 stays one
                // literal.
                string cond = MediaRecord.FILENAME + " = '" + filePath.Replace("'", "''") + "'";
                // COUNT over the name column counts only rows whose name is not NULL. A matching
                // row with a NULL name therefore reads as absent here, whereas isFileExists counts
                // with COUNT(*).
                string sqlcmd = "SELECT COUNT(" + MediaRecord.NAME + ") AS rowcount FROM " + MEDIA_TABLE_NAME + " where " + cond + ";";
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlcmd;
                cmd.CommandTimeout = 0;
                SQLiteDataReader rd = cmd.ExecuteReader();
                // The aggregate yields one row, so the loop returns on its first pass. Only
                // SQLException is caught, so any other exception leaves the method after the
                // finally closes the connection.
                while (rd.Read())
                {
                    int rowcount = Convert.ToInt32(rd[@"rowcount"]);
                    rd.Close();
                    return rowcount > 0 ? true : false;
                }
            }
            catch (SQLException)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return false;
        }

        public MediaRecord getMediaRecord(string filePath)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            // filePath must be non-null, because Contains runs before the try block and a null
            // throws straight to the caller.
            string filePath2 = filePath;
            if (filePath2.Contains("'"))
                filePath2 = filePath2.Replace("'", "''");

            // Both sides are lowercased, so the match ignores letter case. The column goes through
            // SQLite's lower(), which folds ASCII letters, and the argument through .NET ToLower
            // under the current culture.
            string cond = "lower(" + MediaRecord.FILENAME + ")='" + filePath2.ToLower() + "'";
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                MediaRecord record = null;
                string sqlcmd = "SELECT * FROM " + MEDIA_TABLE_NAME + " where " + cond + ";";
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlcmd;
                cmd.CommandTimeout = 0;
                SQLiteDataReader rd = cmd.ExecuteReader();

                // Each matching row overwrites record, so when several paths differ only in case,
                // the last row read wins. With no match, the method returns null.
                while (rd.Read())
                {

                    record = new MediaRecord();
                    // Key and token are decrypted with the current MAC address, the counterpart of
                    // the encryption in addMediaItemToDB. A decode or decrypt failure that is not
                    // an SQLException propagates to the caller.
                    string MACAddress = Utils.GetMACAddress(null);
                    record.title = rd[MediaRecord.NAME].ToString();
                    record.filePath = rd[MediaRecord.FILENAME].ToString();
                    record.key = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(rd[MediaRecord.KEY].ToString()), MACAddress);

                    record.thumbname = rd[MediaRecord.THUMBNAME].ToString();

                    record.token = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(Convert.ToString(rd[MediaRecord.TOKEN])), MACAddress);

                    // Enabled is read as text and parsed as an integer, so 1 gives true and 0
                    // gives false. The package id column is not copied into the record.
                    record.enabled = (int.Parse(rd[MediaRecord.ENABLED].ToString()) > 0);

                }
                rd.Close();
                return record;
            }
            catch (SQLException)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return null;
        }

        public bool isFileExists(string file)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // Counts every row with exactly this path. Any exception yields false, so callers
                // cannot tell a database failure from a missing file.
                string cond = MediaRecord.FILENAME + " = '" + file.Replace("'", "''") + "'";
                string sqlcmd = "SELECT COUNT(*) AS rowcount FROM " + MEDIA_TABLE_NAME + " where " + cond;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                int rowcount = 0;
                while (rd.Read())
                {
                    rowcount = Convert.ToInt32(rd[@"rowcount"]);
                }
                rd.Close();
                return rowcount > 0;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public int getReviewCount(string fileName, int totDuration, int viewedDuration)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // -1 is returned both when the file has no row and when any step throws.
                int reviewCount = -1;
                // isFileExists opens a second connection of its own while this one stays open.
                if (isFileExists(fileName))
                {
                    string cond = " WHERE " + MediaRecord.FILENAME + " ='" + fileName.Replace("'", "''") + "'";
                    string sqlcmd = "SELECT ReviewCount as reviewCount FROM " + MEDIA_TABLE_NAME + cond;
                    cmdDB = dbcon.CreateCommand();
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;
                    SQLiteDataReader rd = cmdDB.ExecuteReader();
                    while (rd.Read())
                    {
                        // If ReviewCount is NULL, Convert.ToInt32 throws on DBNull and the catch
                        // returns -1.
                        reviewCount = Convert.ToInt32(rd["reviewCount"]);
                    }
                    rd.Close();
                    // Only a full view raises the count. With a stored count of 2, viewing 300 of
                    // 300 returns 3, while viewing 120 of 300 returns 2. Nothing is written here;
                    // UpdateFileReadingData stores the result.
                    if (viewedDuration == totDuration)
                    {
                        return reviewCount = reviewCount + 1;
                    }
                }
                return reviewCount;
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public bool UpdateFileReadingData(string fileName, int totDuration, int viewedDuration)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // When no row has this path, the method returns false without writing anything.
                if (isFileExists(fileName))
                {
                    string cond = " WHERE " + MediaRecord.FILENAME + " ='" + fileName.Replace("'", "''") + "'";
                    // The count is read before the UPDATE, so the increment applies to the stored
                    // value. getReviewCount checks existence again and uses its own connection.
                    int reviewCount = getReviewCount(fileName, totDuration, viewedDuration);
                    // Both durations are concatenated as bare integers, ReviewCount receives the
                    // value computed above, and the WHERE clause limits the update to rows with
                    // this exact path.
                    string sqlcmd = "UPDATE " + MEDIA_TABLE_NAME + " SET " +
                        MediaRecord.TOTAL_DURATION + " = " + totDuration + ", " +
                        MediaRecord.COMPLETED_DURATION + " = " + viewedDuration + ", " +
                        MediaRecord.REVIEW_COUNT + " = " + reviewCount + cond;
                    cmdDB = dbcon.CreateCommand();
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;
                    cmdDB.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public float GetReadingScore()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                float ReadingScore = 0;
                // Divides the summed completed duration by the summed total duration over every
                // media row, multiplies by 100 and rounds to two places. If both sums are
                // integers, SQLite divides integer-wise: 150/200 gives 0, so the score is 0. With
                // real values the ratio is 0.75, giving 75.0.
                string sqlcmd = "SELECT ROUND((SUM(completedDuration) / sum(TotalDuration)) * 100, 2) as ReadingScore from " + MEDIA_TABLE_NAME;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                while (rd.Read())
                {
                    // An empty table makes SUM return NULL, and a zero total makes SQLite return
                    // NULL for the division. Convert.ToSingle then throws on DBNull, and the catch
                    // returns 0.
                    ReadingScore = Convert.ToSingle(rd["ReadingScore"]);
                }
                rd.Close();
                return ReadingScore;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public float GetReadingScoreByMIMEType()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                float ReadingScore = 0;
                // Runs the same aggregate as GetReadingScore over the whole table with no filter
                // on any column, so both methods return the same value for the same data.
                string sqlcmd = "SELECT ROUND((SUM(completedDuration) / sum(TotalDuration)) * 100, 2) as ReadingScore from " + MEDIA_TABLE_NAME;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                while (rd.Read())
                {
                    ReadingScore = Convert.ToSingle(rd["ReadingScore"]);
                }
                rd.Close();
                return ReadingScore;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public List<string> getStartNExpiryDate(string name, string pkgPath)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                List<string> list = new List<string>();
                double startDate = 0;
                double expiryDate = 0;
                string stDate = "";
                string expDate = "";

                // When isPackageExists returns false, both values stay 0 and the method returns
                // two empty strings.
                if (isPackageExists(name, pkgPath))
                {
                    // Every imported package row is fetched and matched in code rather than in
                    // SQL. Paths are compared after Path.GetFullPath, so relative and absolute
                    // forms of the same path match, and names must match exactly. The first match
                    // ends the loop.
                    string sqlcmd = "SELECT ExpiryDate as ExpiryDate, StartDate as StartDate, Path, Name FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                    cmdDB = dbcon.CreateCommand();
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;
                    SQLiteDataReader rd = cmdDB.ExecuteReader();
                    while (rd.Read())
                    {
                        if (Path.GetFullPath(@rd["Path"].ToString()) == Path.GetFullPath(pkgPath) && rd["Name"].ToString() == name)
                        {
                            string macAddress = Utils.GetMACAddress(null);
                            // Both dates are stored encrypted with the MAC address and
                            // base64-encoded. After decryption, an empty string means no date and
                            // becomes 0.
                            string s = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(rd[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);

                            string e = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(rd[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);

                            // The values cross over here: startDate receives the expiry column and
                            // expiryDate the start column. The branches below cross them back, so
                            // the first returned item always comes from the start column and the
                            // second from the expiry column.
                            startDate = (e == "") ? 0 : Convert.ToDouble(e);
                            expiryDate = (s == "") ? 0 : Convert.ToDouble(s);
                            break;
                        }
                    }
                    rd.Close();
                }

                // Each value is milliseconds since 1970-01-01 UTC. Dividing by 1000 gives seconds,
                // and the local time is formatted as dd-MM-yyyy. For example, 86400000 is one day,
                // which is 02-01-1970 in UTC but shows as 01-01-1970 in a zone behind UTC.
                if ((startDate != 0) && (expiryDate != 0))
                {
                    System.DateTime start = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    start = start.AddSeconds(expiryDate / 1000d).ToLocalTime();

                    System.DateTime expire = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    expire = expire.AddSeconds(startDate / 1000d).ToLocalTime();

                    stDate = expire.ToString("dd-MM-yyyy");
                    expDate = start.ToString("dd-MM-yyyy");
                }
                else if ((startDate == 0) && (expiryDate != 0))
                {
                    // This is the case where only the start column holds a date: the first item is
                    // that date and the second is empty.
                    System.DateTime start = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    start = start.AddSeconds(expiryDate / 1000d).ToLocalTime();

                    stDate = "";
                    expDate = start.ToString("dd-MM-yyyy");
                }
                else if ((startDate != 0) && (expiryDate == 0))
                {
                    // This is the case where only the expiry column holds a date: the first item
                    // is empty and the second is that date.
                    System.DateTime start = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    start = start.AddSeconds(startDate / 1000d).ToLocalTime();

                    stDate = start.ToString("dd-MM-yyyy");
                    expDate = "";
                }
                else if (startDate == 0 && (expiryDate == 0))
                {
                    // Neither column holds a date, so both items are empty strings.
                    stDate = "";
                    expDate = "";
                }
                else
                {
                    stDate = "N/A";
                    expDate = "N/A";
                }
                // The list is built expDate first and stDate second, which, given the crossing
                // above, means start date first and expiry date second.
                list.Add(expDate);
                list.Add(stDate);
                return list;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        // Return the count of materials added
        public int getPackageCount()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // Counts every row in the imported packages table. Any error returns 0, which
                // looks the same as an empty table.
                string sqlcmd = "SELECT COUNT(*) FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                return Convert.ToInt32(cmdDB.ExecuteScalar());
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public TBL_METADATA getMetaData()
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            // record is created before the reader runs. A table with no rows therefore yields an
            // object with default field values, and an exception while filling fields returns the
            // partly filled object after logging it.
            TBL_METADATA record = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();

                string sqlcmd = "SELECT * FROM " + DB_Helper.sTBL_METADATA;
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlcmd;
                cmd.CommandTimeout = 0;
                record = new TBL_METADATA();
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // AppVersion is stored as text and parsed with float.Parse under the current
                    // culture. UpdateAppVersion writes it with ToString, so the two round-trip
                    // only under the same culture.
                    record.AppVersion = float.Parse(Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.AppVersion]));
                    record.IsDeviceEnabled = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled]);
                    record.DeviceConnectedToServerOn = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn]);
                    record.LastDataUploadDate = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastDataUploadDate]);
                    record.LastDataDownloadDate = Convert.ToString(reader[TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate]);
                    record.IsLocalMacAddressUpdated = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated]);
                    record.ServerMacAddressUpdateStatus = Convert.ToInt32(reader[TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus]);
                    record.HDMI_VGA_Enabled = Convert.ToBoolean(reader[TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled]);
                    record.Max_Screen_Size = Convert.ToInt32(reader[TBL_METADATA.COLUMN_NAMES.Max_Screen_Size]);
                    // Only the first row is read, so the metadata table is treated as holding a
                    // single row.
                    break;
                }
                reader.Close();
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
            return record;
        }

        public string getDeviceConnectedToServerOn()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();

                double Date = 0;
                string convertedDate = null;

                // Reads the stored millisecond timestamp from the first metadata row.
                string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " FROM " + DB_Helper.sTBL_METADATA;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string conn = @reader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn].ToString();
                    Date = (conn == "") ? 0 : Convert.ToDouble(conn);
                    break;
                }
                reader.Close();

                // An empty or zero value, no rows, or any exception gives null. Otherwise the
                // milliseconds are converted as in getStartNExpiryDate into a local dd-MM-yyyy
                // string.
                if (Date != 0)
                {
                    System.DateTime start = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

                    start = start.AddSeconds(Date / 1000d).ToLocalTime();

                    convertedDate = start.ToString("dd-MM-yyyy");
                }

                return convertedDate;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public double getDeviceConnectedToServerOn_mSec()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                double Date = 0;


                // Performs the same read as getDeviceConnectedToServerOn but returns the raw
                // milliseconds. An empty value, no rows or an error all give 0.
                string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " FROM " + DB_Helper.sTBL_METADATA;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string conn = @reader[TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn].ToString();
                    Date = (conn == "") ? 0 : Convert.ToDouble(conn);
                    break;
                }
                reader.Close();
                return Date;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }
        public double getLastPlayerParamsSyncedOn_mSec()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                double Date = 0;


                // Returns raw milliseconds from the first metadata row, or 0 when the value is
                // empty, there are no rows, or the read fails.
                string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " FROM " + DB_Helper.sTBL_METADATA;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string value = @reader[TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn].ToString();

                    Date = (value == "") ? 0 : Convert.ToDouble(value);
                    break;
                }
                reader.Close();
                return Date;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }
        public double getPkgDeviceConnectedToServerOn_mSec()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                double Date = 0;

                // Reads from the tokens table rather than the metadata table. LIMIT 1 with no
                // ORDER BY takes whichever row SQLite returns first.
                string sqlcmd = "SELECT " + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " LIMIT 1 ";
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string conn = @reader[Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn].ToString();
                    Date = (conn == "") ? 0 : Convert.ToDouble(conn);
                    break;
                }
                reader.Close();
                return Date;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public double getLastDataUploadDate_mSec()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                double Date = 0;

                // Returns the raw millisecond value of the last upload from the first metadata
                // row, or 0 when it is empty, absent, or the read fails.
                string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " FROM " + DB_Helper.sTBL_METADATA;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string value = @reader[TBL_METADATA.COLUMN_NAMES.LastDataUploadDate].ToString();
                    Date = (value == "") ? 0 : Convert.ToDouble(value);
                    break;
                }
                reader.Close();
                return Date;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }
        public double getLastDataDownloadDate_mSec()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                double Date = 0;

                // The download counterpart of getLastDataUploadDate_mSec, with the same 0 results
                // for an empty value, no rows or an error.
                string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " FROM " + DB_Helper.sTBL_METADATA;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;

                SQLiteDataReader reader = cmdDB.ExecuteReader();
                while (reader.Read())
                {
                    string value = @reader[TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate].ToString();
                    Date = (value == "") ? 0 : Convert.ToDouble(value);
                    break;
                }
                reader.Close();
                return Date;
            }
            catch (Exception)
            {
                return 0;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public void AddCopyStatus(CopyStatus cs)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // Name and path are double-quoted through EscapeDoubleQuoted, and status is
                // concatenated as a bare number. Errors are logged and not passed on, so the
                // caller cannot tell whether the row was added.
                string sqlcmd = "INSERT INTO " + TBL_COPY_STATUS + "(" + CopyStatus.COLUMN_NAMES.PKG_NAME + ", " + CopyStatus.COLUMN_NAMES.PKG_PATH + ", " + CopyStatus.COLUMN_NAMES.STATUS + ") VALUES (\"" + EscapeDoubleQuoted(cs.packageName) + "\", \"" + EscapeDoubleQuoted(cs.packagePath) + "\"," + cs.status + ");";
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                cmdDB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public void DeleteCopyStatus(string pkgName)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // Removes every copy status row with this name, whatever its path. Double quotes
                // in the name are doubled inline. A null name throws inside the try and is only
                // logged.
                string sqlcmd = "delete from " + TBL_COPY_STATUS + " where " + CopyStatus.COLUMN_NAMES.PKG_NAME + " = \"" + pkgName.Replace("\"", "\"\"") + "\";";
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                cmdDB.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public List<CopyStatus> GetUnsuccessfulCopyPackages()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();

                List<CopyStatus> list = new List<CopyStatus>();

                // Returns every row of the copy status table with its stored status, with no
                // filter on status. An empty table gives an empty list, and any error gives null.
                string sqlcmd = "SELECT * FROM " + TBL_COPY_STATUS + " ;";
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                while (rd.Read())
                {
                    string packageName = rd[CopyStatus.COLUMN_NAMES.PKG_NAME].ToString();
                    string packagePath = rd[CopyStatus.COLUMN_NAMES.PKG_PATH].ToString();
                    int status = Convert.ToInt32(rd[CopyStatus.COLUMN_NAMES.STATUS]);
                    CopyStatus cs = new CopyStatus(packageName, packagePath, status);
                    list.Add(cs);
                }
                rd.Close();
                return list;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public bool isPackageNameExistsUnSuccessfulCopy(string name)
        {
            SQLiteConnection conn = null;
            SQLiteCommand cmd = null;
            try
            {
                conn = new SQLiteConnection(ConnectionString2);
                conn.Open();
                // Matches on the column named by Package.COLUMN_NAMES.NAME inside the copy status
                // table, with single quotes doubled. Any error yields false.
                string cond = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "'";
                string sqlcmd = "SELECT COUNT(*) AS rowcount FROM " + TBL_COPY_STATUS + " where " + cond;
                cmd = conn.CreateCommand();
                cmd.CommandText = sqlcmd;
                cmd.CommandTimeout = 0;
                SQLiteDataReader rd = cmd.ExecuteReader();
                int rowcount = 0;
                while (rd.Read())
                {
                    rowcount = Convert.ToInt32(rd[@"rowcount"]);
                }
                rd.Close();
                return rowcount > 0 ? true : false;
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
                conn = null;
                cmd = null;
            }
            return false;
        }

        public string getThumbnailsPathForPackagedFile(string filename)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            String thumbnailPath = "";
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                // Returns the thumbnail name from the first row with this exact path, or an empty
                // string when there is no match or any error occurs.
                string cond = " WHERE " + MediaRecord.FILENAME + " ='" + filename.Replace("'", "''") + "'";
                string sqlcmd = "SELECT thumbname FROM " + MEDIA_TABLE_NAME + cond;
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                while (rd.Read())
                {
                    thumbnailPath = rd[MediaRecord.THUMBNAME].ToString();
                    break;
                }
                rd.Close();
            }
            catch (Exception)
            {
                thumbnailPath = "";
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
            return thumbnailPath;
        }

        public bool addPackagePath(string Path)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();

                cmdDB = dbcon.CreateCommand();
                // The delete and the insert run in one transaction, so a path ends up stored once:
                // adding the same path twice leaves a single row. On failure, the rollback undoes
                // both steps and false is returned.
                cmdDB.Transaction = dbcon.BeginTransaction();

                // A null path is treated as empty, and single quotes are doubled in both
                // statements.
                string sqlcmd = string.Format("DELETE FROM "
                        + DB_Helper.sTBL_PACKAGE_PATHS
                        + " WHERE "
                        + TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH
                        + "='{0}';",
                        (Path ?? "").Replace("'", "''"));
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                cmdDB.ExecuteNonQuery();
                sqlcmd = "INSERT INTO "
                        + DB_Helper.sTBL_PACKAGE_PATHS + " ("
                        + TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH
                        + ") VALUES ( '"
                        + (Path ?? "").Replace("'", "''") + "' )";

                cmdDB.CommandText = sqlcmd;
                cmdDB.ExecuteNonQuery();
                cmdDB.Transaction.Commit();
                return true;
            }
            catch (Exception)
            {
                // The null-conditional calls cover a failure that happens before the command or
                // its transaction exists.
                cmdDB?.Transaction?.Rollback();
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
            return false;
        }




        public List<TBL_PACKAGE_PATHS> getPackagePaths()
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                List<TBL_PACKAGE_PATHS> arrRes = new List<TBL_PACKAGE_PATHS>();
                // Returns every stored path with its Id, in the order SQLite gives them. Errors
                // are logged and null is returned.
                string sqlcmd = string.Format("SELECT * FROM " + DB_Helper.sTBL_PACKAGE_PATHS);
                cmdDB = dbcon.CreateCommand();
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                SQLiteDataReader rd = cmdDB.ExecuteReader();
                while (rd.Read())
                {
                    arrRes.Add(new TBL_PACKAGE_PATHS()
                    {
                        Id = Convert.ToInt32(rd[TBL_PACKAGE_PATHS.COLUMN_NAMES.ID]),
                        Path = Convert.ToString(rd[TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH]),
                    });
                }
                rd.Close();
                return arrRes;
            }
            catch (Exception c)
            {
                Utils.LogFile(c.Message, c.ToString(), "");
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
            return null;
        }




        public void SeedMetaData(TBL_METADATA obj)
        {

            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            bool isDataExists = false;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();

                try
                {
                    // Any row at all counts as existing data. If this query throws, the flag stays
                    // false and the insert below is still attempted.
                    string sqlcmd = "SELECT " + TBL_METADATA.COLUMN_NAMES.AppVersion + " FROM " + DB_Helper.sTBL_METADATA + ";";
                    cmdDB = dbcon.CreateCommand();
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;

                    SQLiteDataReader reader = cmdDB.ExecuteReader();
                    while (reader.Read())
                    {
                        isDataExists = true;
                        break;
                    }
                    reader.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The connection is closed here and reopened below, so the same object serves
                    // both the check and the insert.
                    dbcon.Close();
                }

                // Returning here still runs the outer finally, which closes the connection again.
                if (isDataExists)
                    return;

                try
                {
                    dbcon.Open();
                    cmdDB = dbcon.CreateCommand();
                    // Only AppVersion, IsDeviceEnabled and DeviceConnectedToServerOn are written;
                    // other columns take whatever the table gives them. The bool is written as its
                    // ToString text, True or False, which getMetaData reads back through
                    // Convert.ToBoolean.
                    string sqlcmd = "INSERT INTO " + DB_Helper.sTBL_METADATA + " ("
                            + TBL_METADATA.COLUMN_NAMES.AppVersion + ", "
                            + TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + ", "
                            + TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn
                            + ") VALUES ( '"
                            + Convert.ToString(obj.AppVersion) + "','"
                        + Convert.ToString(obj.IsDeviceEnabled) + "','"
                        + (Convert.ToString(obj.DeviceConnectedToServerOn) ?? "").Replace("'", "''")
                        + "' )";
                    cmdDB.CommandText = sqlcmd;
                    cmdDB.CommandTimeout = 0;
                    cmdDB.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }
                finally
                {
                    dbcon.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }

        public void UpdateAppVersion(TBL_METADATA obj)
        {
            SQLiteConnection dbcon = null;
            SQLiteCommand cmdDB = null;
            try
            {
                dbcon = new SQLiteConnection(ConnectionString2);
                dbcon.Open();
                cmdDB = dbcon.CreateCommand();
                // There is no WHERE clause, so every metadata row gets the new version. The value
                // is the culture-dependent ToString text inside single quotes, and errors are only
                // logged.
                string sqlcmd = "UPDATE " + DB_Helper.sTBL_METADATA + " SET " + TBL_METADATA.COLUMN_NAMES.AppVersion + " = '" + obj.AppVersion.ToString() + "'";
                cmdDB.CommandText = sqlcmd;
                cmdDB.CommandTimeout = 0;
                cmdDB.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            finally
            {
                dbcon.Close();
                dbcon = null;
                cmdDB = null;
            }
        }


    }
}
