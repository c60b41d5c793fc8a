/*
 * Stores and reads the single student profile, the server address settings and the records of
 * imported packages in a local SQLite database, and decides whether a package may be opened on the
 * current date. Every public method opens its own connection from ConnectionString2 and closes it
 * in a finally block. Most methods swallow exceptions and report failure as false, null, -1 or an
 * empty string. Nested checks such as isProfileExists and isPackageExists open a second, separate
 * connection while the caller's is still open. Passwords and package start and expiry dates are
 * encrypted with the value from Utils.GetMACAddress(null) and stored as Base64 text, and the read
 * methods reverse this with the same call.
 */
namespace PELRARA
{
    using Finisar.SQLite;
    using SHIELD;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;

    internal partial class DB_Helper
    {
        /// <summary>
        /// Reports whether the server settings table holds at least one row, using COUNT(*). It
        /// returns false both for an empty table and for any error while opening or querying, so
        /// callers cannot tell the two apart.
        /// </summary>
        public bool areServerSettingsAvailable()
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string query = "SELECT COUNT(*) AS rowcount FROM " + SERVER_SETTINGS_TABLE_NAME;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                int intCount = 0;
                // COUNT(*) always yields exactly one row, so this loop body runs once and intCount
                // ends up as the table's row count.
                while (dataReader.Read())
                {
                    intCount = Convert.ToInt32(dataReader["rowcount"]);
                }
                dataReader.Close();
                return (intCount > 0);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // This runs on every exit path, including the return inside try, so the connection
                // is closed whether the query succeeded or threw.
                connection.Close();
                connection = null;
                cmd = null;
            }
            // Reached only when the try block threw and the empty catch swallowed the exception.
            return false;
        }

        /// <summary>
        /// Replaces the stored server address with the given ip and port, and returns false only if
        /// an exception is thrown.
        /// </summary>
        public bool createServerSettings(string ip, int port)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // A null ip or a port of -1 skips the write entirely, yet the method still returns
                // true below. Callers therefore cannot use the result to learn whether anything
                // was stored.
                if ((ip != null) && (port != -1))
                {
                    // deleteServerSettings is called ahead of the insert so the new address is not
                    // added next to an older one. It runs on its own, outside this method's
                    // connection.
                    this.deleteServerSettings();
                    // The ip is placed between double quotes, so EscapeSqlValue doubles any double
                    // quote inside it. The port is an int and is written unquoted as a number.
                    string query = "INSERT INTO " + SERVER_SETTINGS_TABLE_NAME + "(" + ServerSettings.COLUMN_NAMES.IP_ADDRESS + ", " + ServerSettings.COLUMN_NAMES.PORT + ") VALUES (\"" + EscapeSqlValue(ip, "\"") + "\", " + port + ");";
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Inserts the profile only when the profile table is still empty. It returns true after
        /// the insert, false when a profile already exists, and false on any exception.
        /// </summary>
        public bool createStudentProfile(StudentProfile profile)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // isProfileExists opens its own connection while this one is already open.
                if (!this.isProfileExists())
                {
                    string macAddress = Utils.GetMACAddress(null);
                    // The plain password from profile.getPassword() is encrypted with the
                    // GetMACAddress value and Base64-encoded before it is stored.
                    // getStudentProfile reverses this with the value GetMACAddress returns at read
                    // time. All other fields are text, wrapped in double quotes and escaped.
                    string query = string.Concat(new object[] { "INSERT INTO ", PROFILE_TABLE_NAME, "(", StudentProfile.COLUMN_NAMES.LOGIN_ID, ", ", StudentProfile.COLUMN_NAMES.NAME, ", ", StudentProfile.COLUMN_NAMES.EMAIL_ID, ", ", StudentProfile.COLUMN_NAMES.MOBILE_NUM, ", ", StudentProfile.COLUMN_NAMES.PICTURE_PATH, ", ", StudentProfile.COLUMN_NAMES.PASSWORD, ") VALUES (\"", EscapeSqlValue(profile.getLoginID(), "\""), "\", \"", EscapeSqlValue(profile.getName(), "\""), "\", \"", EscapeSqlValue(profile.getEmailID(), "\""), "\", \"", EscapeSqlValue(profile.getMobileNum(), "\""), "\", \"", EscapeSqlValue(profile.getPicturePath(), "\""), "\", \"", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(profile.getPassword(), macAddress)), "\");" });
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Writes name, email, mobile number and picture path over the stored profile row whose
        /// login ID matches. When no profile exists yet, it creates one instead.
        /// </summary>
        public bool updateStudentProfile(StudentProfile profile)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (this.isProfileExists())
                {
                    // The password column is left out, so it keeps its stored value;
                    // changeStudentPassword handles passwords. If a profile exists but under a
                    // different login ID, the WHERE clause matches no row and the method still
                    // returns true.
                    string query = string.Concat(new object[] { "UPDATE ", PROFILE_TABLE_NAME, " set ", StudentProfile.COLUMN_NAMES.NAME, " = \"", EscapeSqlValue(profile.getName(), "\""), "\", ", StudentProfile.COLUMN_NAMES.EMAIL_ID, " = \"", EscapeSqlValue(profile.getEmailID(), "\""), "\", ", StudentProfile.COLUMN_NAMES.MOBILE_NUM, " = \"", EscapeSqlValue(profile.getMobileNum(), "\""), "\", ", StudentProfile.COLUMN_NAMES.PICTURE_PATH, " = \"", EscapeSqlValue(profile.getPicturePath(), "\""), "\" where ", StudentProfile.COLUMN_NAMES.LOGIN_ID, " = \"", EscapeSqlValue(profile.getLoginID(), "\""), "\";" });
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                // This fallback goes through createStudentProfile, so the password is encrypted
                // and stored only on this path.
                return this.createStudentProfile(profile);
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Returns the stored profile with its password decrypted. It returns null when the table
        /// is empty or when reading or decrypting fails.
        /// </summary>
        public StudentProfile getStudentProfile()
        {
            // The existence check runs on its own connection before this method opens one. An
            // empty table therefore returns null without running the SELECT.
            if (!this.isProfileExists())
            {
                return null;
            }
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                StudentProfile profile = null;
                string query = "SELECT * FROM " + PROFILE_TABLE_NAME + ";";
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                // Every row is read, and each overwrites profile, so if several rows existed the
                // last one returned by the query wins.
                while (dataReader.Read())
                {
                    int Id = Convert.ToInt32(dataReader[StudentProfile.COLUMN_NAMES.ID]);
                    string loginId = dataReader[StudentProfile.COLUMN_NAMES.LOGIN_ID].ToString();
                    string name = dataReader[StudentProfile.COLUMN_NAMES.NAME].ToString();
                    string emailId = dataReader[StudentProfile.COLUMN_NAMES.EMAIL_ID].ToString();
                    string mobileNum = dataReader[StudentProfile.COLUMN_NAMES.MOBILE_NUM].ToString();
                    string picturePath = dataReader[StudentProfile.COLUMN_NAMES.PICTURE_PATH].ToString();
                    // The stored Base64 text is decoded and decrypted with the GetMACAddress
                    // value. A Base64 or decryption failure lands in the catch, and the method
                    // returns null.
                    string password = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[StudentProfile.COLUMN_NAMES.PASSWORD].ToString()), Utils.GetMACAddress(null));
                    profile = StudentProfile.getInstance(Id, loginId, name, emailId, mobileNum, picturePath, password);
                }
                dataReader.Close();
                return profile;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Overwrites only the password column of the row whose login ID matches, storing the new
        /// password encrypted and Base64-encoded.
        /// </summary>
        public bool changeStudentPassword(StudentProfile objStudentProfile)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string macAddress = Utils.GetMACAddress(null);
                // This statement uses single-quote delimiters, so the login ID is escaped with
                // "'". The Base64 output only uses letters, digits, '+', '/' and '=', so it
                // contains no quote and is inserted as is.
                string query = string.Concat(new object[] { "UPDATE ", PROFILE_TABLE_NAME, " set ", StudentProfile.COLUMN_NAMES.PASSWORD, "='", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(objStudentProfile.getPassword(), macAddress)), "' where ", StudentProfile.COLUMN_NAMES.LOGIN_ID, "='", EscapeSqlValue(objStudentProfile.getLoginID(), "'"), "';" });
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                // Returns true once the statement runs, even if no row had that login ID.
                return true;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Reports whether the profile table holds any row. Errors are reported as false, which
        /// makes createStudentProfile proceed with an insert and updateStudentProfile fall back to
        /// create.
        /// </summary>
        public bool isProfileExists()
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                string query = "SELECT COUNT(*) AS rowcount FROM " + PROFILE_TABLE_NAME;
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                int intCount = 0;
                while (dataReader.Read())
                {
                    intCount = Convert.ToInt32(dataReader["rowcount"]);
                }
                dataReader.Close();
                return (intCount > 0);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Inserts a package record unless a row with the same name and the same full path already
        /// exists. Returns true on insert, false for a duplicate or an exception.
        /// </summary>
        public bool addPackagetoDB(Package pkg)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // The duplicate test compares full paths through isPackageExists, so a relative
                // and an absolute form of the same file count as one package.
                if (!this.isPackageExists(pkg.getName(), pkg.getPath()))
                {
                    string macAddress = Utils.GetMACAddress(null);
                    // pkg.OpenLimit is written to both the OpenLimit and OriginalOpenLimit
                    // columns, so a new package starts with equal values. UpdatePackageOpenLimit
                    // later grows OpenLimit in steps of OriginalOpenLimit. Start and expiry dates
                    // are encrypted and Base64-encoded, and the question-bank flag is stored as 1
                    // or 0.
                    string query = string.Concat(new object[] { 
                        "INSERT INTO ", IMPORTED_PACKAGES_TABLE_NAME, "(", Package.COLUMN_NAMES.NAME, ", ", Package.COLUMN_NAMES.PATH, ", ", Package.COLUMN_NAMES.ADDED_ON, ", ", Package.COLUMN_NAMES.CID, ", ", Package.COLUMN_NAMES.START_DATE, ", ", Package.COLUMN_NAMES.EXPIRY_DATE, ", ", Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED, ", ", 
                        Package.COLUMN_NAMES.OpenLimit, ", ", Package.COLUMN_NAMES.OriginalOpenLimit, ") VALUES (\"", EscapeSqlValue(pkg.getName(), "\""), "\", \"", EscapeSqlValue(pkg.getPath(), "\""), "\", \"", EscapeSqlValue(pkg.getAddedDate(), "\""), "\", \"", EscapeSqlValue(pkg.getCID(), "\""), "\", \"", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(pkg.getStartDate(), macAddress)), "\", \"", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(pkg.getExpiryDate(), macAddress)), "\", ", 
                        pkg.isQuestionBankAdded ? "1" : "0", ",", pkg.OpenLimit.ToString(), ",", pkg.OpenLimit.ToString(), ");"
                     });
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Re-encrypts and stores new start and expiry dates for the row matching the package's
        /// name and path, leaving the other columns as they are.
        /// </summary>
        public bool updatePackageStartNExpiryDate(Package pkg)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (this.isPackageExists(pkg.getName(), pkg.getPath()))
                {
                    string macAddress = Utils.GetMACAddress(null);
                    // The WHERE clause compares the path as stored text, while the isPackageExists
                    // check above compares full paths. A path given in another form can therefore
                    // pass the check but update no row, and the method still returns true.
                    string query = string.Concat(new object[] { 
                        "UPDATE ", IMPORTED_PACKAGES_TABLE_NAME, " SET ", Package.COLUMN_NAMES.START_DATE, "=\"", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(pkg.getStartDate(), macAddress)), "\",", Package.COLUMN_NAMES.EXPIRY_DATE, "=\"", Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(pkg.getExpiryDate(), macAddress)), "\"", 
                        " WHERE ", Package.COLUMN_NAMES.NAME, "=\"", EscapeSqlValue(pkg.getName(), "\""), "\" AND ", Package.COLUMN_NAMES.PATH, "=\"", EscapeSqlValue(pkg.getPath(), "\""), "\""
                     });
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            // Reached when the package is not found or an exception was swallowed.
            return false;
        }

        /// <summary>
        /// Raises a package's OpenLimit to the next multiple of its OriginalOpenLimit. It returns
        /// false when no row has that name or an exception is thrown.
        /// </summary>
        public bool UpdatePackageOpenLimit(string pkgName, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // Only the name is checked here, but the UPDATE below filters on both name and
                // path.
                if (!this.isPackageNameExists(pkgName))
                {
                    return false;
                }
                // Both limits are read through separate helper calls, each outside this method's
                // connection.
                int currentOpenLimit = this.getPackageOpenLimit(pkgName, pkgPath);
                int originalOpenLimit = this.getPackageOriginalOpenLimit(pkgName, pkgPath);
                int newUpdatedLimit = 0;
                //New Open Limit will be Original Open Limit + 1sth multiple which is after Current Open Limit.
                if (originalOpenLimit <= 0)
                    newUpdatedLimit = 0;
                else if (currentOpenLimit >= originalOpenLimit)
                {
                    // currentOpenLimit / originalOpenLimit divides two ints, so the quotient is
                    // already whole and Floor leaves it unchanged. For example, original 5 and
                    // current 12 give 12 / 5 = 2, so the multiplier is 2.
                    int multiplier = (int)Math.Floor(Convert.ToDecimal(currentOpenLimit / originalOpenLimit));
                    // Continuing the example: 5 * (2 + 1) = 15. A current value of exactly 10
                    // gives 10 / 5 = 2 and also 15. A current value below the original, such as 3,
                    // takes the else branch and gives 5 * 2 = 10. An original of 0 or less sets
                    // the limit to 0.
                    newUpdatedLimit = originalOpenLimit * (multiplier + 1);
                }
                else
                    newUpdatedLimit = originalOpenLimit * 2;

                // newUpdatedLimit is an int and is written unquoted; name and path are
                // double-quoted and escaped.
                string query = "UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET " + Package.COLUMN_NAMES.OpenLimit + " = " + newUpdatedLimit + " WHERE " + Package.COLUMN_NAMES.NAME + "=\"" + EscapeSqlValue(pkgName, "\"") + "\" AND " + Package.COLUMN_NAMES.PATH + "=\"" + EscapeSqlValue(pkgPath, "\"") + "\";";
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
                // Returns true after the statement runs, even when no row matched both name and
                // path.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Sets a new path for the package with the given name. Returns false when no row has that
        /// name or an exception is thrown.
        /// </summary>
        public bool UpdatePackagePathDB(string pkgName, string path)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (this.isPackageNameExists(pkgName))
                {
                    // The WHERE clause filters on name alone, so every row sharing that name
                    // receives the new path.
                    string query = "UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET " + Package.COLUMN_NAMES.PATH + " = \"" + EscapeSqlValue(path.ToString(), "\"") + "\" WHERE " + Package.COLUMN_NAMES.NAME + "=\"" + EscapeSqlValue(pkgName, "\"") + "\";";
                    cmd = connection.CreateCommand();
                    cmd.CommandText = query;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
        }

        /// <summary>
        /// Looks up a package by name only and returns null when nothing matches or reading fails.
        /// </summary>
        public Package getPackageFromDB(string name)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // The name is placed between single quotes here, so EscapeSqlValue is told to
                // double "'".
                string query = "SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.NAME + "='" + EscapeSqlValue(name, "'") + "';";
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                Package pkg = null;
                // All matching rows are read, and pkg is replaced each time, so the last row
                // returned wins when several share the name.
                while (dataReader.Read())
                {
                    int id = Convert.ToInt32(dataReader[Package.COLUMN_NAMES.ID].ToString());
                    // The parameter is overwritten with the stored name before it is passed to the
                    // Package constructor.
                    name = dataReader[Package.COLUMN_NAMES.NAME].ToString();
                    string path = dataReader[Package.COLUMN_NAMES.PATH].ToString();
                    string cid = dataReader[Package.COLUMN_NAMES.CID].ToString();
                    string addedDate = dataReader[Package.COLUMN_NAMES.ADDED_ON].ToString();
                    string macAddress = Utils.GetMACAddress(null);
                    string startDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);
                    string expiryDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);
                    // The isQuestionBankAdded argument is always true here, unlike
                    // getImportedPackagesList, which checks whether the file exists.
                    pkg = new Package(id, name, path, addedDate, true, cid, startDate, expiryDate);
                }
                dataReader.Close();
                return pkg;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Looks up a package by both name and path, matching the stored text exactly rather than
        /// the full path.
        /// </summary>
        public Package getPackageFromDB(string pkgName, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // Quotes are doubled with Replace directly. A null pkgName or pkgPath throws
                // inside try, and the method returns null.
                string where = Package.COLUMN_NAMES.NAME + " = '" + pkgName.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";
                string query = "SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + where;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                Package pkg = null;
                while (dataReader.Read())
                {
                    int id = Convert.ToInt32(dataReader[Package.COLUMN_NAMES.ID].ToString());
                    string name = dataReader[Package.COLUMN_NAMES.NAME].ToString();
                    string path = dataReader[Package.COLUMN_NAMES.PATH].ToString();
                    string cid = dataReader[Package.COLUMN_NAMES.CID].ToString();
                    string addedDate = dataReader[Package.COLUMN_NAMES.ADDED_ON].ToString();
                    string macAddress = Utils.GetMACAddress(null);
                    string startDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);
                    string expiryDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);
                    pkg = new Package(id, name, path, addedDate, true, cid, startDate, expiryDate);
                    // The loop stops after the first row, so only one package is built even if
                    // duplicates exist.
                    break;
                }
                dataReader.Close();
                return pkg;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return null;
        }

        /// <summary>
        /// Returns the highest ID in the tokens table, or -1 when the table is empty or the query
        /// fails.
        /// </summary>
        public int getLastTokenID()
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            int id = -1;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // ORDER BY ... DESC LIMIT 1 returns at most the single largest ID, so the loop
                // reads at most one row.
                string query = "SELECT " + Token.COLUMN_NAMES.ID + " FROM " + TOKENS_TABLE_NAME + " order by " + Token.COLUMN_NAMES.ID + " DESC LIMIT 1 ";
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    id = Convert.ToInt32(dataReader[Token.COLUMN_NAMES.ID].ToString());
                    break;
                }
                dataReader.Close();
                return id;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return id;
        }

        /// <summary>
        /// Reports whether any stored package has this name and resolves to the same full path. It
        /// returns false on no match or on any exception.
        /// </summary>
        public bool isPackageExists(string name, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                // All rows are loaded and compared in C#, because the path comparison needs
                // Path.GetFullPath, which SQL cannot apply.
                string query = "SELECT Path, Name FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                int intCount = 0;
                while (dataReader.Read())
                {
                    // GetFullPath resolves relative parts against the current directory, so
                    // "pkgs\\a.zip" and its absolute form compare equal. An empty or invalid
                    // stored or given path makes GetFullPath throw, and the catch turns that into
                    // false for the whole check.
                    if (Path.GetFullPath(dataReader["Path"].ToString()) == Path.GetFullPath(pkgPath))
                    {
                        // The name comparison uses ==, which is case-sensitive, so "Maths" and
                        // "maths" are different packages here.
                        if (dataReader["Name"].ToString() == name)
                        {
                            intCount++;
                            break;
                        }
                    }
                }
                dataReader.Close();
                return (intCount > 0);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Counts rows with this exact name and reports whether there is at least one. A null name
        /// throws inside try, and the method returns false.
        /// </summary>
        public bool isPackageNameExists(string name)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string where = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "'";
                string query = "SELECT COUNT(*) AS rowcount FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + where;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                int intCount = 0;
                while (dataReader.Read())
                {
                    intCount = Convert.ToInt32(dataReader["rowcount"]);
                }
                dataReader.Close();
                return (intCount > 0);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return false;
        }

        /// <summary>
        /// Returns the stored path for the package with this name, or an empty string when there is
        /// no match or an error occurs.
        /// </summary>
        public string getPackagePathFromDB(string name)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string where = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "'";
                string path = "";
                string query = "SELECT " + Package.COLUMN_NAMES.PATH + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + where;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    // Each matching row overwrites path, so with several rows of the same name the
                    // last one read is returned.
                    path = dataReader[Package.COLUMN_NAMES.PATH].ToString();
                }
                dataReader.Close();
                return path;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return "";
        }

        /// <summary>
        /// Builds a Package for every row in the imported packages table, decrypting each start and
        /// expiry date.
        /// </summary>
        public List<Package> getImportedPackagesList()
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                List<Package> list = new List<Package>();
                string query = "SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                while (dataReader.Read())
                {
                    int id = Convert.ToInt32(dataReader[Package.COLUMN_NAMES.ID]);
                    string name = dataReader[Package.COLUMN_NAMES.NAME].ToString();
                    string path = dataReader[Package.COLUMN_NAMES.PATH].ToString();
                    string addedDate = dataReader[Package.COLUMN_NAMES.ADDED_ON].ToString();
                    string cid = dataReader[Package.COLUMN_NAMES.CID].ToString();
                    string macAddress = Utils.GetMACAddress(null);
                    string startDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);
                    string expiryDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);
                    bool isQuestionBankAdded = false;
                    // Here the question-bank flag is derived from whether a file exists at the
                    // stored path, not from the stored column. A null or blank path leaves it
                    // false without touching the file system.
                    if ((path != null) && !path.Trim().Equals(""))
                    {
                        isQuestionBankAdded = File.Exists(path);
                    }
                    Package pkg = new Package(id, name, path, addedDate, isQuestionBankAdded, cid, startDate, expiryDate);
                    list.Add(pkg);
                }
                dataReader.Close();
                return list;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            // Any exception, including a single row whose dates fail to decrypt, makes the whole
            // result null. An empty table instead yields an empty list.
            return null;
        }

        /// <summary>
        /// Returns the ID of the row matching name and path exactly, or -1 when none matches or the
        /// query fails.
        /// </summary>
        public int getPackageID(string name, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            int id = -1;
            // The filter is built before the try block, so a null name or pkgPath throws
            // NullReferenceException to the caller instead of returning -1.
            string where = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string query = "SELECT " + Package.COLUMN_NAMES.ID + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + where;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                // Only the first matching row is read.
                if (dataReader.Read())
                {
                    id = Convert.ToInt32(dataReader[Package.COLUMN_NAMES.ID]);
                }
                dataReader.Close();
                return id;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            return id;
        }

        /// <summary>
        /// Decides from the stored start and expiry dates whether the package may open today, and
        /// shows a message box explaining why when it may not.
        /// </summary>
        public bool isPackageValidToOpen(string name, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand cmd = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                string startDate = null;
                string expiryDate = null;
                string where = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";
                string query = "SELECT " + Package.COLUMN_NAMES.START_DATE + ", " + Package.COLUMN_NAMES.EXPIRY_DATE + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + " where " + where;
                cmd = connection.CreateCommand();
                cmd.CommandText = query;
                cmd.CommandTimeout = 0;
                SQLiteDataReader dataReader = cmd.ExecuteReader();
                string macAddress = Utils.GetMACAddress(null);
                // If several rows match, the dates from the last row read are used. If none match,
                // both dates stay null.
                while (dataReader.Read())
                {
                    startDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.START_DATE].ToString()), macAddress);
                    expiryDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(dataReader[Package.COLUMN_NAMES.EXPIRY_DATE].ToString()), macAddress);
                }
                dataReader.Close();
                // Equal non-blank start and expiry dates are treated as having no access window at
                // all, so the package always opens.
                if (((((startDate != null) && (expiryDate != null)) && !startDate.Trim().Equals("")) && !expiryDate.Trim().Equals("")) && startDate.Trim().Equals(expiryDate.Trim()))
                {
                    return true;
                }
                try
                {
                    long millis = Utils.Millis;
                    if (((startDate != null) && !startDate.Trim().Equals("")) && ((expiryDate != null) && !expiryDate.Trim().Equals("")))
                    {
                        // Both dates are read as local times, converted to UTC, and compared by
                        // calendar date with today's UTC date. The start day counts and the expiry
                        // day does not. For example, with start 1 March and expiry 31 March, the
                        // package opens from 1 March through 30 March and is refused on 31 March.
                        if ((TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date) && (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(expiryDate), TimeZoneInfo.Local).Date))
                        {
                            return true;
                        }
                        MessageBox.Show("This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(expiryDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.", "Package not accessible!");
                        return false;
                    }
                    // With only a start date, the package opens from that day on with no end.
                    if ((startDate != null) && !startDate.Trim().Equals(""))
                    {
                        if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date)
                        {
                            return true;
                        }
                        MessageBox.Show("This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.", "Package not accessible!");
                        return false;
                    }
                    // With only an expiry date, the package opens on every day before that date.
                    if ((expiryDate != null) && !expiryDate.Trim().Equals(""))
                    {
                        if (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(expiryDate), TimeZoneInfo.Local).Date)
                        {
                            return true;
                        }
                        MessageBox.Show("This package is expired on " + Utils.getDateTimeFromMills(expiryDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.", "Package not accessible!");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    // A date that Utils.getDateTimeFromMills cannot handle, or a failed time
                    // conversion, ends up here and is logged.
                    MessageBox.Show("Seems configuration file is invalid. Please contact support team.", "Invalid configuration!");
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                    return false;
                }
            }
            catch (SQLException)
            {
                // Only SQLException is caught here. Other exceptions thrown while reading or
                // decrypting rows, such as malformed Base64, pass to the caller after the finally
                // block closes the connection.
                MessageBox.Show("Seems configuration file is invalid. Please contact customer support.", "Invalid Configuration!");
            }
            finally
            {
                connection.Close();
                connection = null;
                cmd = null;
            }
            // Also reached when neither date is set or no row matched. In that case the method
            // returns false without showing any message.
            return false;
        }

        /// <summary>
        /// Doubles every occurrence of the given quote so the value can sit inside a literal
        /// delimited by that same quote. For example, it's with "'" becomes it''s. A null value
        /// becomes an empty string through Convert.ToString(object). The quote passed must match
        /// the delimiter the calling statement uses around the value.
        /// </summary>
        private static string EscapeSqlValue(object value, string quote)
        {
            string text = Convert.ToString(value);
            return text == null ? null : text.Replace(quote, quote + quote);
        }
    }
}
