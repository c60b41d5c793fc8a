/*
 * Reads and writes two groups of local SQLite records: one sync value in the metadata table plus a
 * list of screen-capture app names, and online package rows keyed by package name. Each public
 * method opens its own connection from ConnectionString2 and builds one SQL text by concatenation,
 * passing every value through EscapeSqlValue. It runs that text and closes the connection in
 * finally, so no connection or transaction is shared between calls. Exceptions raised in the try
 * blocks are caught and turned into a default result (0, false, null or the list built so far),
 * and only AddOnlinePackage logs them. The package update and lookup methods all match rows on
 * package_name, not Id.
 */
using Finisar.SQLite;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Turns any value into text and doubles each single quote so the text can sit inside a
        /// '...' SQL literal; for example it's becomes it''s, which SQLite reads back as it's.
        /// Because the parameter is object, a null value comes out of Convert.ToString as an empty
        /// string, so a null field is written as ''.
        /// </summary>
        private static string EscapeSqlValue(object value)
        {
            return Convert.ToString(value)?.Replace("'", "''");
        }

        public double getLastScreenCaptureAppsSyncedOn_mSec()
        {
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                double dateTimeOut = 0;
                // There is no WHERE clause, so every metadata row is selected; the loop below
                // keeps only the first one returned.
                string getCommandText = @"SELECT " + TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn + @" FROM " + sTBL_METADATA; ;
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL column comes back as DBNull, whose ToString is an empty string; the
                    // empty check on the next line relies on that.
                    string lastSyncedOn_mSecLocalString = (reader[TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn]).ToString();
                    dateTimeOut = lastSyncedOn_mSecLocalString.Equals("") ? 0 : Convert.ToDouble(lastSyncedOn_mSecLocalString);
                    // Stops after the first row, so any later metadata rows are ignored.
                    break;
                }
                reader.Close();
                return dateTimeOut;
            }
            catch (Exception e)
            {
                // Any failure, including a parse error on the stored text, is reported as 0 rather
                // than thrown.
                return 0;
            }
            finally
            {
                // Runs on every path, including the returns inside try and catch, so the
                // connection is closed before the caller receives the value.
                con.Close();
                con = null;
                cmd = null;
            }
        }

        public void setLastScreenCaptureAppsSyncedOn(TBL_METADATA obj)
        {
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                // Without a WHERE clause the UPDATE sets this column in every metadata row, which
                // keeps all rows consistent with what the reader above picks.
                string cmdText = "UPDATE " + sTBL_METADATA + " SET " + TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn +
                    " = '" + EscapeSqlValue(obj.LastScreenCaptureAppsSyncedOn) + "'";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
        }

        #region screen captures apps

        /// <summary>
        /// Returns the largest Id in the screen-capture apps table, or 0 when the table is empty or
        /// the query fails. MAX over an empty table yields NULL, and Convert.ToString turns that
        /// into an empty string, so the whitespace check fails and the final return 0 is reached.
        /// </summary>
        public int getMaxScreenCaptureAppId()
        {
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                // The alias keeps the result column named Id; ExecuteScalar only reads the first
                // column of the first row, so the name does not affect the value.
                string getCommandText = "SELECT MAX(" + SHIELD.Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + @")" +
                    " AS " + SHIELD.Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + " FROM " + sTBL_SCREEN_CAPTURE_APPS;
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                string responseStr = Convert.ToString(cmd.ExecuteScalar());
                // Returning from inside try still runs the finally block first, so the connection
                // is closed on this path too.
                if (!string.IsNullOrWhiteSpace(responseStr))
                    return Convert.ToInt32(responseStr);
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return 0;
        }

        /// <summary>
        /// Removes every row from the screen-capture apps table. It returns true if the statement
        /// ran, even when the table was already empty, and false on any exception.
        /// </summary>
        public bool deleteScreenCaptureApps()
        {
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                string cmdText = @"DELETE " +
                    @" FROM " + sTBL_SCREEN_CAPTURE_APPS + ";";
                cmd = con.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Returns the AppName of every row in the screen-capture apps table, in whatever order
        /// SQLite yields them, since there is no ORDER BY. The list is never null. On failure it
        /// holds the names read before the exception, possibly none.
        /// </summary>
        public List<string> getScreenCaptureApps()
        {
            List<string> retVal = new List<string>();
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                string MAC = Utils.GetMACAddress(null);
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                // Only the AppName column is selected, so Ids and any other columns are not read.
                string getCommandText = "SELECT " + SHIELD.Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + @" FROM " + sTBL_SCREEN_CAPTURE_APPS;
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL AppName is added as an empty string, because DBNull prints as ''.
                    retVal.Add((reader[SHIELD.Helpers.TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName]).ToString());
                }
                reader.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }
        #endregion

        #region Online_Packages

        /// <summary>
        /// Inserts one online package row from obj's ten descriptive fields. Columns not listed,
        /// such as Id, PackageLocalPath, DownloadStatus, LicenseKey and the two permission flags,
        /// get whatever the table defines, and the update methods below set them later by name.
        /// Nothing here checks whether the name already exists; CheckOnlinePackageExists and
        /// UpdateOnlinePackage cover that path. It returns true only if the insert ran.
        /// </summary>
        public bool AddOnlinePackage(TBL_ONLINE_PACKAGE obj)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                // Every value is wrapped in quotes, so fields that look numeric, such as
                // package_size and price, are sent as text literals. Each value passes through
                // EscapeSqlValue, so embedded quotes stay part of the value.
                string cmdText = "INSERT INTO " + sTBL_ONLINE_PACKAGES
                                                + " ( " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + ", " +
                                                         TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags +
                                                         @") VALUES ( '" + EscapeSqlValue(obj.package_name) + @"', '" +
                                                                        EscapeSqlValue(obj.package_base_url) + @"', '" +
                                                                        EscapeSqlValue(obj.package_url) + @"', '" +
                                                                        EscapeSqlValue(obj.thumbnail) + @"', '" +
                                                                        EscapeSqlValue(obj.package_size) + @"', '" +
                                                                        EscapeSqlValue(obj.class_or_competition) + @"', '" +
                                                                        EscapeSqlValue(obj.title_or_course) + @"', '" +
                                                                        EscapeSqlValue(obj.price) + @"', '" +
                                                                        EscapeSqlValue(obj.description) + @"', '" +
                                                                        EscapeSqlValue(obj.search_tags) + @"' ) ";
                cmd = con.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
                // This is the only method here that logs its failure; it then returns false
                // through retVal.
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when at least one row's package_name equals name. The comparison is an
        /// exact = match under SQLite's default binary collation, so case and trailing spaces
        /// matter. A query failure also returns false.
        /// </summary>
        public bool CheckOnlinePackageExists(string name)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                string getCommandText = @"SELECT * FROM " + sTBL_ONLINE_PACKAGES +
                    @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"';";
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                // The loop breaks after the first row, so count is at most 1 and the check does
                // not depend on how many rows share the name.
                int count = 0;
                while (reader.Read())
                {
                    count++;
                    break;
                }
                reader.Close();
                retVal = count > 0;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Overwrites the nine descriptive columns of every row whose package_name equals
        /// obj.package_name. The name itself, the local path, the download status, the license key
        /// and the permission flags are left unchanged.
        /// </summary>
        public bool UpdateOnlinePackage(TBL_ONLINE_PACKAGE obj)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                string cmdText = "UPDATE " + sTBL_ONLINE_PACKAGES +
                                 @" SET " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " = '" + EscapeSqlValue(obj.package_base_url) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " = '" + EscapeSqlValue(obj.package_url) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " = '" + EscapeSqlValue(obj.thumbnail) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " = '" + EscapeSqlValue(obj.package_size) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " = '" + EscapeSqlValue(obj.class_or_competition) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " = '" + EscapeSqlValue(obj.title_or_course) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " = '" + EscapeSqlValue(obj.price) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " = '" + EscapeSqlValue(obj.description) + @"'," +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " = '" + EscapeSqlValue(obj.search_tags) + @"'" +
                                 @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(obj.package_name) + @"';";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                // True means the UPDATE ran, not that a row matched; a name that is not stored
                // gives true with no change.
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Deletes every row whose package_name matches any entry in names and returns true if the
        /// combined command ran. A null list throws in the foreach, which is caught and returns
        /// false.
        /// </summary>
        public bool DeleteOnlinePackagesByName(List<string> names)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                // Starts empty and grows by one DELETE statement per name. For example, names a
                // and b give DELETE FROM table WHERE package_name='a';DELETE FROM table WHERE
                // package_name='b'; which is sent as one command text.
                string cmdText = "";
                foreach (string item in names)
                {
                    // Each statement ends with ';' so the next one appended starts a new
                    // statement. Duplicate names just repeat a DELETE that finds nothing on the
                    // second pass.
                    cmdText = cmdText + @"DELETE " +
                                            @" FROM " + sTBL_ONLINE_PACKAGES +
                                            @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(item) + @"';";
                }
                cmd = con.CreateCommand();
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Loads every online package row into a TBL_ONLINE_PACKAGE, including local path, download
        /// status, license key and both permission flags. An exception partway through returns the
        /// packages built before it, and the list is never null.
        /// </summary>
        public List<TBL_ONLINE_PACKAGE> getOnlinePackages()
        {
            List<TBL_ONLINE_PACKAGE> retVal = new List<TBL_ONLINE_PACKAGE>();
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                string getCommandText = @"SELECT * FROM " + sTBL_ONLINE_PACKAGES;
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    TBL_ONLINE_PACKAGE obj = new TBL_ONLINE_PACKAGE();
                    obj.Id = Convert.ToInt32((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id])?.ToString());
                    // The ?. only guards a null object. A NULL column arrives as DBNull, whose
                    // ToString gives an empty string, so empty text fields read back as ''.
                    obj.package_name = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name])?.ToString();
                    obj.package_base_url = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url])?.ToString();
                    obj.package_url = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url])?.ToString();
                    obj.PackageLocalPath = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath])?.ToString();
                    obj.thumbnail = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail])?.ToString();
                    obj.DownloadStatus = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus])?.ToString();
                    obj.LicenseKey = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey])?.ToString();

                    // Flags are stored as text. A value such as True, false or TRUE parses, while
                    // an empty or whitespace value is skipped, because Convert.ToBoolean would
                    // throw on it. In that case the property keeps the TBL_ONLINE_PACKAGE default.
                    var isDownloadAllowed = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed])?.ToString();
                    if (!string.IsNullOrWhiteSpace(isDownloadAllowed))
                    {
                        obj.IsDownloadAllowed = Convert.ToBoolean(isDownloadAllowed);
                    }
                    // Same rule as the download flag. Text such as 1 or yes makes
                    // Convert.ToBoolean throw, which ends the read and returns the packages
                    // gathered so far.
                    var isstreamallowed = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed])?.ToString();
                    if (!string.IsNullOrWhiteSpace(isstreamallowed))
                    {
                        obj.IsStreamAllowed = Convert.ToBoolean(isstreamallowed);
                    }
                    retVal.Add(obj);
                }
                reader.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first row whose package_name equals name, or null when none matches or the
        /// query fails. It fills only Id, name, both URLs, local path, thumbnail and license key.
        /// Size, price, description, download status and the permission flags keep
        /// TBL_ONLINE_PACKAGE defaults; GetOnlinePackageStreamingOrDownloadAllowed reads the flags.
        /// </summary>
        public TBL_ONLINE_PACKAGE getOnlinePackageByName(string name)
        {
            TBL_ONLINE_PACKAGE retVal = null;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                string getCommandText = @"SELECT * FROM " + sTBL_ONLINE_PACKAGES +
                                                @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"'";
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                cmd.CommandTimeout = 0;
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Convert.ToString around ToString leaves the text unchanged. NULL columns
                    // become '' here, while a NULL Id would give Convert.ToInt32 an empty string.
                    retVal = new TBL_ONLINE_PACKAGE
                    {
                        Id = Convert.ToInt32((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id]).ToString()),
                        package_name = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name]).ToString()),
                        package_base_url = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url]).ToString()),
                        package_url = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url]).ToString()),
                        PackageLocalPath = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath]).ToString()),
                        thumbnail = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail]).ToString()),
                        LicenseKey = Convert.ToString((reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey]).ToString())

                    };
                    // Only the first matching row is used, even if several rows share the name.
                    break;
                }
                reader.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Sets DownloadStatus to the given text for every row named name. getOnlinePackages reads
        /// the text back without parsing it. True means the UPDATE ran, not that a row matched.
        /// </summary>
        public bool updateOnlinePackageDownloadStatus(string name, string downloadStatus)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                string cmdText = "UPDATE " + sTBL_ONLINE_PACKAGES +
                                 @" SET " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " = '" + EscapeSqlValue(downloadStatus) + @"'" +
                                 @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"';";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Sets PackageLocalPath for every row named name, using the same match-by-name and return
        /// rules as updateOnlinePackageDownloadStatus. The path is stored with its quotes doubled
        /// in SQL, so it reads back exactly as given.
        /// </summary>
        public bool updateOnlinePackageLocalPath(string name, string packageLocalPath)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                string cmdText = "UPDATE " + sTBL_ONLINE_PACKAGES +
                                 @" SET " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " = '" + EscapeSqlValue(packageLocalPath) + @"'" +
                                 @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"';";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Sets LicenseKey for every row named name. Both getOnlinePackages and
        /// getOnlinePackageByName return it as stored text. True means the UPDATE ran, not that a
        /// row matched.
        /// </summary>
        public bool updateOnlinePackageLicenseKey(string name, string LicenseKey)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                string cmdText = "UPDATE " + sTBL_ONLINE_PACKAGES +
                                 @" SET " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " = '" + EscapeSqlValue(LicenseKey) + @"'" +
                                 @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"';";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Stores both permission flags as text for every row named name. The readers pass them to
        /// Convert.ToBoolean, so True or false round-trips and an empty string reads back as not
        /// set. Text such as 1 or yes makes those reads throw, and the readers catch that.
        /// </summary>
        public bool updateOnlinePackageStreamAndDownload(string name, string isStreamAllowed, string isDownloadAllowed)
        {
            bool retVal = false;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                cmd = con.CreateCommand();
                string cmdText = "UPDATE " + sTBL_ONLINE_PACKAGES +
                                 @" SET " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed + " = '" + EscapeSqlValue(isStreamAllowed) + @"', " +
                                 TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed + " = '" + EscapeSqlValue(isDownloadAllowed) + @"'" +
                                 @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(name) + @"';";
                cmd.CommandText = cmdText;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        /// <summary>
        /// Reports the two permission flags for package_Name through the out parameters. It returns
        /// true when a matching row was read. Both outs start as true, so a missing row, an empty
        /// stored flag or a failure before parsing leaves them true. Example: a row with
        /// IsStreamingAllowed 'False' and an empty IsDownloadAllowed gives isStreamAllowed false
        /// and isDownloadingAllowed true.
        /// </summary>
        public bool GetOnlinePackageStreamingOrDownloadAllowed(string package_Name, out bool isStreamAllowed, out bool isDownloadingAllowed)
        {
            bool retVal = false;
            isStreamAllowed = true;
            isDownloadingAllowed = true;
            SQLiteConnection con = null;
            SQLiteCommand cmd = null;
            try
            {
                con = new SQLiteConnection(ConnectionString2);
                con.Open();
                string getCommandText = @"SELECT * FROM " + sTBL_ONLINE_PACKAGES +
                                    @" WHERE " + TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + @"='" + EscapeSqlValue(package_Name) + @"';";
                cmd = con.CreateCommand();
                cmd.CommandText = getCommandText;
                SQLiteDataReader reader = cmd.ExecuteReader();
                // The loop has no break, so if several rows share the name, the flags and the
                // result reflect the last row read.
                while (reader.Read())
                {
                    var isDownloadAllowed = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed])?.ToString();
                    if (!string.IsNullOrWhiteSpace(isDownloadAllowed))
                    {
                        isDownloadingAllowed = Convert.ToBoolean(isDownloadAllowed);
                    }
                    var isstreamallowed = (reader[TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed])?.ToString();
                    if (!string.IsNullOrWhiteSpace(isstreamallowed))
                    {
                        isStreamAllowed = Convert.ToBoolean(isstreamallowed);
                    }
                    // retVal is set only after both flags parse. If the stream flag throws after
                    // the download flag was parsed, the method returns false, yet
                    // isDownloadingAllowed already holds the stored value.
                    retVal = true;
                }
                reader.Close();
            }
            catch (Exception e)
            {
            }
            finally
            {
                con.Close();
                con = null;
                cmd = null;
            }
            return retVal;
        }

        #endregion

    }

}
