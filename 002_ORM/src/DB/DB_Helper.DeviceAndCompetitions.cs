/*
 * Reads and writes a local SQLite database through the Finisar wrapper. It covers a metadata table
 * treated as a single row (app version, device status, sync times), encrypted package tokens and
 * keys, and company, competition and subject records. Every method opens its own connection from
 * ConnectionString2, builds its SQL as concatenated text, runs it and closes the connection in
 * finally, so no connection or state carries over between calls. Most methods log exceptions
 * through Utils.LogFile and return a default (0, true, empty, null or false); several readers
 * catch only SQLException and drop it without logging. Batch saves run inside one transaction and
 * roll back entirely when any item fails.
 */
using zenmelor.decrypter.utils;
using Finisar.SQLite;
using SHIELD.TestPaper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELRARA
{
    partial class DB_Helper
    {
        public float GetAppVersion()
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            float version = 0;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                // Has no WHERE clause; the loop below keeps only the first row returned, which
                // matches the single-row use of the metadata table elsewhere in this class.
                string query2 = "SELECT " + TBL_METADATA.COLUMN_NAMES.AppVersion + " FROM " + sTBL_METADATA + ";";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();

                // The break limits this to one row; with no rows, version keeps its initial 0.
                while (reader2.Read())
                {
                    version = (float)Convert.ToDouble((reader2[TBL_METADATA.COLUMN_NAMES.AppVersion]).ToString());
                    break;
                }
                reader2.Close();
            }
            catch (SQLException exC)
            {
            }
            finally
            {
                // Runs on success and on failure, so each call closes the connection it opened
                // before returning or rethrowing.
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return version;
        }

        /// <summary>
        /// Writes the device's enabled flag and its last server contact time. The UPDATE has no
        /// WHERE clause, so every metadata row is overwritten, which fits the first-row reads in
        /// GetAppVersion and IsDeviceEnabled. Exceptions are logged and swallowed, so the caller
        /// gets no sign that the write failed.
        /// </summary>
        public void UpdateDeviceStatus(TBL_METADATA obj)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                mycommand2 = m_dbConnection2.CreateCommand();

                // Both values pass through Convert.ToString and are quoted, so they are stored as
                // text. IsDeviceEnabled reads the flag back with Convert.ToBoolean, so the stored
                // text has to be a form it accepts, such as "True" or "False".
                string query2 = "UPDATE " + sTBL_METADATA +
                                " SET " + TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + " = '" + Convert.ToString(obj.IsDeviceEnabled) + "'," +
                                TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " = '" + Convert.ToString(obj.DeviceConnectedToServerOn) + "'";

                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
            }
            catch (Exception exC)
            {
                // Logging replaces rethrowing, so a failed update looks the same to the caller as
                // a successful one.
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Stores the player display settings and the time they were last synced into every
        /// metadata row. Any exception is logged and swallowed.
        /// </summary>
        public void SetPlayerParameters(TBL_METADATA obj)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                mycommand2 = m_dbConnection2.CreateCommand();

                // Each value is written as quoted text from its ToString form;
                // LastPlayerParamsSyncedOn is concatenated directly, so its own string form is
                // what gets stored.
                string query2 = "UPDATE " + sTBL_METADATA +
                                " SET " + TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + " = '" + obj.HDMI_VGA_Enabled.ToString() + "'," +
                                TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + " = '" + obj.Max_Screen_Size.ToString() + "'," +
                                TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " = '" + obj.LastPlayerParamsSyncedOn + "'";

                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Records the last data upload time, given in milliseconds, in every metadata row. The
        /// number is stored as quoted text, so 1500 becomes '1500'. Errors are logged and
        /// swallowed.
        /// </summary>
        public void UpdateLastDataUpload(long time_mSec)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                mycommand2 = m_dbConnection2.CreateCommand();

                string query2 = "UPDATE " + sTBL_METADATA +
                                " SET " + TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " = '" + Convert.ToString(time_mSec) + "'";

                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Works the same way as UpdateLastDataUpload; the only difference is that it sets the
        /// download-date column.
        /// </summary>
        public void UpdateLastDataDownload(long time_mSec)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                mycommand2 = m_dbConnection2.CreateCommand();

                string query2 = "UPDATE " + sTBL_METADATA +
                                " SET " + TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " = '" + Convert.ToString(time_mSec) + "'";

                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Reports whether the device is enabled, reading the flag from the first metadata row. The
        /// result starts as true, so an empty table or a swallowed SQLException leaves the device
        /// treated as enabled. Stored text that Convert.ToBoolean cannot parse, for example "1",
        /// raises a FormatException that is not caught here.
        /// </summary>
        public bool IsDeviceEnabled()
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            bool isEnabled = true;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                string query2 = "SELECT " + TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + " FROM " + sTBL_METADATA + ";";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();

                while (reader2.Read())
                {
                    // Convert.ToBoolean on a string accepts "True" or "False" in any letter case
                    // and nothing else.
                    isEnabled = Convert.ToBoolean((reader2[TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled]).ToString());
                    break;
                }
                reader2.Close();
            }
            catch (SQLException exC)
            {
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return isEnabled;
        }

        /// <summary>
        /// Looks up a package's token and security key in two queries. The first takes the token
        /// from media rows whose FILENAME starts with \name\. The second finds the tokens-table row
        /// holding that token and decrypts both of its columns. The result has the keys "TOKEN" and
        /// "SECURITY_KEY" when a match is found, and is empty otherwise, including after a
        /// swallowed SQLException.
        /// </summary>
        public Dictionary<string, string> GetPackageSKAndToken(string name, string pkgPath)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            Dictionary<string, string> dictSKAndToken = new Dictionary<string, string>();

            try
            {
                // Read once before the connection opens and passed to both commonDecryptionWithMac
                // calls below.
                String MAC = Utils.GetMACAddress(null);

                string token = "";
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                // Retreive Token using Filename
                string query2 = "SELECT DISTINCT " + MediaRecord.TOKEN
                + " FROM " + MEDIA_TABLE_NAME
                + " WHERE " + MediaRecord.FILENAME
                + " LIKE '\\" + name.Replace("'", "''") + "\\%'";
                // The pattern is a backslash, then the name with single quotes doubled, then a
                // backslash and the % wildcard, so the name pkgA matches FILENAME values such as
                // \pkgA\clip.mp4. name is dereferenced directly here, so it must not be null;
                // other lookups in this file coalesce with ?? instead.
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                // Only the first token returned is used; when nothing matches, token stays empty
                // and the second query searches for an empty token.
                while (reader2.Read())
                {
                    // Trimmed so that surrounding whitespace in the media row does not stop the
                    // exact match in the tokens query.
                    token = Convert.ToString((reader2[MediaRecord.TOKEN])).Trim();
                    break;
                }
                reader2.Close();

                // Get Security Key using the token
                query2 = "SELECT " + Token.COLUMN_NAMES.TOKEN
                + "," + Token.COLUMN_NAMES.SECURITY_KEY
                    + " FROM " + TOKENS_TABLE_NAME
                + " WHERE " + Token.COLUMN_NAMES.TOKEN + "='" + token.Replace("'", "''") + "'";
                // The first reader is already closed, and the same command object is reused for
                // the tokens query.
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    // Token
                    string to = Convert.ToString((reader2[Token.COLUMN_NAMES.TOKEN])).Trim();
                    // The stored text is base64, decoded to bytes before decryption. Text that is
                    // not valid base64 throws a FormatException, which is not a SQLException and
                    // so propagates out of the method.
                    to = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(to), MAC);
                    // Security Key
                    string sk = Convert.ToString((reader2[Token.COLUMN_NAMES.SECURITY_KEY])).Trim();
                    sk = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(sk), MAC);

                    // Dictionary.Add throws on a duplicate key, but the break right after means
                    // these two calls run at most once.
                    dictSKAndToken.Add("TOKEN", to);
                    dictSKAndToken.Add("SECURITY_KEY", sk);
                    break;
                }
                reader2.Close();
            }
            catch (SQLException exC)
            {
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return dictSKAndToken;
        }

        /// <summary>
        /// Returns the decrypted activation code for the package identified by name and path. It is
        /// found through tokens whose packageId is the ID of a matching imported-packages row.
        /// There are three outcomes: "NoPID" when no token row matches or a SQLException is
        /// swallowed, "PIDButNoKey" when a row exists but its code is empty, and otherwise the
        /// decrypted code.
        /// </summary>
        public string GetPackageLicenseByPackageID(string name, string pkgPath)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            // For no entry in the Tokens table with Package ID 
            string pid = "NoPID";

            try
            {
                String MAC = Utils.GetMACAddress(null);

                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                // A null name or path becomes an empty string, and single quotes are doubled so
                // that O'Neil is sent as O''Neil and stays inside the literal.
                string query2 = "select DISTINCT " + Token.COLUMN_NAMES.ActivationCode
                    + " from " + TOKENS_TABLE_NAME
                    + " where packageId in (select ID from " + IMPORTED_PACKAGES_TABLE_NAME
                    + " where " + Package.COLUMN_NAMES.NAME + " = '" + (name ?? "").Replace("'", "''") + "'"
                    + " and " + Package.COLUMN_NAMES.PATH + " = '" + (pkgPath ?? "").Replace("'", "''") + "')";

                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    // Set before the check so that a matched row with an empty code can be told
                    // apart from having no row at all. Only a non-empty code is base64-decoded and
                    // decrypted.
                    pid = "PIDButNoKey";
                    string id = Convert.ToString((reader2[Token.COLUMN_NAMES.ActivationCode])).Trim();
                    if (!string.IsNullOrEmpty(id))
                        pid = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(id), MAC);
                    break;
                }
                reader2.Close();
            }
            catch (SQLException exC)
            {
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return pid;
        }

        /// <summary>
        /// Returns the decrypted token of the first media row whose FILENAME starts with \name\, or
        /// an empty string when none matches or a SQLException is swallowed. Unlike
        /// GetPackageSKAndToken, it does not query the tokens table. name must be non-null because
        /// it is dereferenced directly.
        /// </summary>
        public string GetPackageToken(string name, string pkgPath)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            string token = "";

            try
            {
                String MAC = Utils.GetMACAddress(null);

                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                // Retreive Token using Filename
                string query2 = "SELECT DISTINCT " + MediaRecord.TOKEN
                    + " FROM " + MEDIA_TABLE_NAME
                    + " WHERE " + MediaRecord.FILENAME
                    + " LIKE '\\" + name.Replace("'", "''") + "\\%'";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    string to = Convert.ToString((reader2[Token.COLUMN_NAMES.TOKEN])).Trim();
                    // Base64 decoding happens first, so a malformed value throws a FormatException
                    // that escapes the SQLException handler.
                    token = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(to), MAC);
                    break;
                }
                reader2.Close();
            }
            catch (SQLException exC)
            {
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return token;
        }

        /// <summary>
        /// Loads one company by ID. It returns null when no row matches, and also returns null
        /// after logging any exception. ID is compared as quoted text, with null treated as "" and
        /// single quotes doubled.
        /// </summary>
        public COMPANY_TABLE getCompany(string ID)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                COMPANY_TABLE obj = null;
                string query2 = string.Format("SELECT * FROM " + sCOMPANY_TABLE + " WHERE ID='{0}';", (ID ?? "").Replace("'", "''"));
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                // The loop has no break, so if several rows shared the ID, the last one read would
                // be the one returned.
                while (reader2.Read())
                {
                    obj = new COMPANY_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[COMPANY_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[COMPANY_TABLE.COLUMN_NAMES.Name])
                    };
                }
                reader2.Close();
                // Returning inside try still runs the finally block, so the connection is closed
                // before the caller receives obj.
                return obj;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Returns every company row as ID and Name. An empty table gives an empty list, while an
        /// exception gives null after logging, so callers have to handle both cases.
        /// </summary>
        public List<COMPANY_TABLE> getCompanies()
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                List<COMPANY_TABLE> oList = new List<COMPANY_TABLE>();
                string query2 = string.Format("SELECT * FROM " + sCOMPANY_TABLE);
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    oList.Add(new COMPANY_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[COMPANY_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[COMPANY_TABLE.COLUMN_NAMES.Name])
                    });
                }
                reader2.Close();
                return oList;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts one company and returns true, or logs and returns false on any failure, such as
        /// the database rejecting the insert. It does not check for an existing row; SaveCompany
        /// does that.
        /// </summary>
        public bool AddCompany(COMPANY_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {

                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                string query2 = "INSERT INTO " + sCOMPANY_TABLE + " (" + COMPANY_TABLE.COLUMN_NAMES.ID + ", " + COMPANY_TABLE.COLUMN_NAMES.Name + ") VALUES ( '" + tt.ID.ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "' )";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Upserts a single company: a COUNT(*) on the ID decides between updating the name and
        /// inserting both columns. The count and the write run on one connection without a
        /// transaction. Returns true on success and false after logging any exception.
        /// </summary>
        public bool SaveCompany(COMPANY_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                string query2 = string.Format("SELECT COUNT(*) FROM " + sCOMPANY_TABLE + " WHERE ID='{0}';", tt.ID);
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                // The scalar is converted through ToString to an int; a result of 1 means the ID
                // exists, so count > 0 chooses the UPDATE.
                int count = Convert.ToInt32((mycommand2.ExecuteScalar()).ToString());
                if (count > 0)
                {
                    query2 = "UPDATE " + sCOMPANY_TABLE + " SET " + COMPANY_TABLE.COLUMN_NAMES.Name + " = '" + (tt.Name ?? "").Replace("'", "''") + "' WHERE " + COMPANY_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "'";
                }
                else
                {
                    query2 = "INSERT INTO " + sCOMPANY_TABLE + " (" + COMPANY_TABLE.COLUMN_NAMES.ID + ", " + COMPANY_TABLE.COLUMN_NAMES.Name + ") VALUES ( '" + tt.ID.ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "' )";
                }
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Saves a batch of companies in one transaction. For each item, a count on its ID chooses
        /// an insert; an existing row is updated only when overwrite is true. A failure on any item
        /// rolls back the whole batch, logs, and returns false. An empty list commits nothing and
        /// returns true.
        /// </summary>
        public bool SaveCompany(List<Company> objCompany, bool overwrite = true)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand mycommand = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                string query2 = "";
                mycommand = m_dbConnection.CreateCommand();
                // The transaction is attached to the command, so every count, insert and update in
                // the loop runs inside it until Commit or Rollback.
                mycommand.Transaction = m_dbConnection.BeginTransaction();

                foreach (var tt in objCompany)
                {
                    try
                    {
                        // Convert.ToInt32 normalizes tt.Id, and the same converted value is used
                        // in both the count and the write, so both statements refer to the same
                        // row. A value that cannot be converted throws and aborts the batch.
                        query2 = string.Format("SELECT COUNT(*) FROM " + sCOMPANY_TABLE + " WHERE ID='{0}';", Convert.ToInt32(tt.Id));
                        mycommand.CommandText = query2;
                        mycommand.CommandTimeout = 0;
                        // Unlike the single-item overload, the scalar goes straight to
                        // Convert.ToInt32 without a ToString step.
                        int count = Convert.ToInt32((mycommand.ExecuteScalar()));
                        if (count == 0)
                        {
                            query2 = "INSERT INTO " + sCOMPANY_TABLE + " (" + COMPANY_TABLE.COLUMN_NAMES.ID + ", " + COMPANY_TABLE.COLUMN_NAMES.Name + ") VALUES ( '" + Convert.ToInt32(tt.Id).ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "' )";
                        }
                        else
                        {
                            if (overwrite)
                            {
                                query2 = "update " + sCOMPANY_TABLE + " SET " + COMPANY_TABLE.COLUMN_NAMES.Name + "='" + (tt.Name ?? "").Replace("'", "''") + "' WHERE ID='" + Convert.ToInt32(tt.Id).ToString() + "'";
                            }
                            else
                            {
                                // "select 1" changes nothing, so when overwrite is false the
                                // shared ExecuteNonQuery below still runs but leaves the existing
                                // row as it was.
                                query2 = "select 1";
                            }
                        }
                        mycommand.CommandText = query2;
                        mycommand.CommandTimeout = 0;
                        mycommand.ExecuteNonQuery();
                    }
                    catch (Exception exC)
                    {
                        // Rethrowing passes the failure to the outer catch, which rolls back the
                        // whole transaction rather than skipping the failed item.
                        throw;
                    }
                }
                // Commit is reached only after every item has succeeded, so the caller sees either
                // the whole batch applied or none of it.
                mycommand.Transaction.Commit();
                return true;
            }
            catch (Exception exC)
            {
                // The null-conditional calls cover failures that happen before the command or its
                // transaction exists, for example when Open throws.
                mycommand?.Transaction?.Rollback();
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                mycommand = null;
            }
            return false;
        }

        /// <summary>
        /// Loads one competition by ID with its name and company ID. It returns null when no row
        /// matches or after a logged exception. If several rows match, the last one read is kept.
        /// </summary>
        public COMPETITION_TABLE getCompetition(string ID)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                COMPETITION_TABLE obj = null;
                string query2 = string.Format("SELECT * FROM " + sCOMPETITION_TABLE + " WHERE ID='{0}';", (ID ?? "").Replace("'", "''"));
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    obj = new COMPETITION_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[COMPETITION_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[COMPETITION_TABLE.COLUMN_NAMES.Name]),
                        CompanyID = Convert.ToInt32(reader2[COMPETITION_TABLE.COLUMN_NAMES.CompanyID])
                    };
                }
                reader2.Close();
                return obj;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Lists the competitions whose CompanyID equals the given text, with null treated as "".
        /// Only ID and Name are read into each item. The result is an empty list when nothing
        /// matches and null after a logged exception.
        /// </summary>
        public List<COMPETITION_TABLE> getCompetitions(string CompanyID)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                List<COMPETITION_TABLE> oList = new List<COMPETITION_TABLE>();
                string query2 = string.Format("SELECT * FROM " + sCOMPETITION_TABLE + " WHERE CompanyID='{0}';", (CompanyID ?? "").Replace("'", "''"));
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    oList.Add(new COMPETITION_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[COMPETITION_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[COMPETITION_TABLE.COLUMN_NAMES.Name])
                    });
                }
                reader2.Close();
                return oList;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts one competition with its ID, name and company ID, all quoted. Returns true on
        /// success and false after logging any failure.
        /// </summary>
        public bool AddCompetition(COMPETITION_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                string query2 = "INSERT INTO " + sCOMPETITION_TABLE + " (" + COMPETITION_TABLE.COLUMN_NAMES.ID + ", " + COMPETITION_TABLE.COLUMN_NAMES.Name + ", " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + ") VALUES ( '" + tt.ID.ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "','" + tt.CompanyID.ToString() + "' )";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Upserts a single competition: a COUNT(*) on the ID chooses either an UPDATE of the name
        /// and company ID or an INSERT of all three columns. There is no transaction, and any
        /// exception is logged and gives false.
        /// </summary>
        public bool SaveCompetition(COMPETITION_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                string query2 = string.Format("SELECT COUNT(*) FROM " + sCOMPETITION_TABLE + " WHERE ID='{0}';", tt.ID);
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                int count = Convert.ToInt32((mycommand2.ExecuteScalar()).ToString());
                if (count > 0)
                {
                    query2 = "UPDATE " + sCOMPETITION_TABLE + " SET " + COMPETITION_TABLE.COLUMN_NAMES.Name + " = '" + (tt.Name ?? "").Replace("'", "''") + "' , " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " = '" + tt.CompanyID.ToString() + "' WHERE " + COMPETITION_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "'";
                }
                else
                {
                    query2 = "INSERT INTO " + sCOMPETITION_TABLE + " (" + COMPETITION_TABLE.COLUMN_NAMES.ID + ", " + COMPETITION_TABLE.COLUMN_NAMES.Name + ", " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + ") VALUES ( '" + tt.ID.ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "','" + tt.CompanyID.ToString() + "' )";
                }
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Batch version of SaveCompetition, following the company batch. It uses one transaction,
        /// inserts when the ID is absent, updates when the ID is present and overwrite is true, and
        /// otherwise does nothing. Any failure rolls back the whole batch and returns false.
        /// </summary>
        public bool SaveCompetition(List<Competition> objCompetition, bool overwrite = true)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand mycommand = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                string query2 = "";
                mycommand = m_dbConnection.CreateCommand();
                mycommand.Transaction = m_dbConnection.BeginTransaction();

                foreach (var tt in objCompetition)
                {
                    try
                    {
                        query2 = string.Format("SELECT COUNT(*) FROM " + sCOMPETITION_TABLE + " WHERE ID='{0}';", Convert.ToInt32(tt.Id));
                        mycommand.CommandText = query2;
                        mycommand.CommandTimeout = 0;
                        int count = Convert.ToInt32((mycommand.ExecuteScalar()));
                        if (count == 0)
                        {
                            // On insert, Company_id goes through Convert.ToInt32, so a null
                            // becomes 0 and "7" becomes 7. Non-numeric text throws and rolls back
                            // the batch.
                            query2 = "INSERT INTO " + sCOMPETITION_TABLE + " (" + COMPETITION_TABLE.COLUMN_NAMES.ID + ", " + COMPETITION_TABLE.COLUMN_NAMES.Name + ", " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + ") VALUES ( '" + Convert.ToInt32(tt.Id).ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "','" + Convert.ToInt32(tt.Company_id).ToString() + "' )";
                        }
                        else
                        {
                            if (overwrite)
                            {
                                // On update, Company_id is written as given, with single quotes
                                // doubled and null turned into "", rather than converted to an
                                // int.
                                query2 = "UPDATE " + sCOMPETITION_TABLE + " SET " + COMPETITION_TABLE.COLUMN_NAMES.Name + "='" + (tt.Name ?? "").Replace("'", "''") + "'," + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + "='" + (tt.Company_id ?? "").Replace("'", "''") + "' WHERE ID='" + Convert.ToInt32(tt.Id).ToString() + "'";
                            }
                            else
                            {
                                // A statement with no effect, so an existing competition is kept
                                // as it is when overwrite is false.
                                query2 = "select 1";
                            }
                        }
                        mycommand.CommandText = query2;
                        mycommand.CommandTimeout = 0;
                        mycommand.ExecuteNonQuery();
                    }
                    catch (Exception exC)
                    {
                        throw;
                    }
                }
                mycommand.Transaction.Commit();
                return true;
            }
            catch (Exception exC)
            {
                mycommand?.Transaction?.Rollback();
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                mycommand = null;
            }
            return false;
        }

        /// <summary>
        /// Adds the given attempted and gained marks to the stored totals of the competition row
        /// that matches both ID and CompanyID, instead of overwriting them. For example, stored
        /// AttemptedMarks 10 plus tt.AttemptedMarks 5 gives 15. If no row matches, nothing changes
        /// and the method still returns true. Exceptions are logged and give false.
        /// </summary>
        public bool SaveCompetitionMarks(COMPETITION_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                // The increments are quoted and reach SQLite as text; the + operator converts them
                // to numbers before adding them to the column values.
                string query2 = "UPDATE " + sCOMPETITION_TABLE + " SET " + COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + " = " + COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + "+'" + tt.AttemptedMarks + "'," + COMPETITION_TABLE.COLUMN_NAMES.MarksGained + " = " + COMPETITION_TABLE.COLUMN_NAMES.MarksGained + "+'" + tt.MarksGained + "' WHERE " + COMPETITION_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "' AND " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " = '" + tt.CompanyID.ToString() + "'";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.CommandText = query2;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Applies the same increment for every item inside one transaction, so on any failure no
        /// totals change and false is returned after rollback and logging. Because the method adds
        /// rather than sets, calling it twice with the same list adds the marks twice.
        /// </summary>
        public bool SaveCompetitionMarks(List<COMPETITION_TABLE> ttList)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;

            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();

                mycommand2 = m_dbConnection2.CreateCommand();
                // Set once outside the loop because the same command object runs every UPDATE in
                // the batch.
                mycommand2.CommandTimeout = 0;
                mycommand2.Transaction = m_dbConnection2.BeginTransaction();
                string query;
                foreach (var tt in ttList)
                {
                    try
                    {
                        query = "UPDATE " + sCOMPETITION_TABLE + " SET " + COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + " = " + COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + "+'" + tt.AttemptedMarks + "'," + COMPETITION_TABLE.COLUMN_NAMES.MarksGained + " = " + COMPETITION_TABLE.COLUMN_NAMES.MarksGained + "+'" + tt.MarksGained + "' WHERE " + COMPETITION_TABLE.COLUMN_NAMES.ID + " = '" + tt.ID.ToString() + "' AND " + COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " = '" + tt.CompanyID.ToString() + "'";
                        mycommand2.CommandText = query;
                        mycommand2.ExecuteNonQuery();
                    }
                    catch (Exception exC)
                    {
                        throw;
                    }
                }
                // Committing after the loop makes the increments for all items visible together.
                mycommand2.Transaction.Commit();
                return true;
            }
            catch (Exception exC)
            {
                mycommand2?.Transaction?.Rollback();
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }

        /// <summary>
        /// Loads one subject by ID with its name and competition ID. It returns null when no row
        /// matches or after a logged exception. If several rows share the ID, the last one read is
        /// kept.
        /// </summary>
        public SUBJECTS_TABLE getSubject(string ID)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                SUBJECTS_TABLE obj = null;
                string query2 = string.Format("SELECT * FROM " + sSUBJECTS_TABLE + " WHERE ID='{0}';", (ID ?? "").Replace("'", "''"));
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    obj = new SUBJECTS_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[SUBJECTS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[SUBJECTS_TABLE.COLUMN_NAMES.Name]),
                        CompetitionID = Convert.ToInt32(reader2[SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID])
                    };
                }
                reader2.Close();
                return obj;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Lists the subjects whose CompetitionID equals the given text, with null treated as ""
        /// and single quotes doubled. Each item gets ID and Name. The result is an empty list when
        /// nothing matches and null after a logged exception.
        /// </summary>
        public List<SUBJECTS_TABLE> getSubjects(string CompetitionID)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                List<SUBJECTS_TABLE> oList = new List<SUBJECTS_TABLE>();
                string query2 = string.Format("SELECT * FROM " + sSUBJECTS_TABLE + " WHERE CompetitionID='{0}';", (CompetitionID ?? "").Replace("'", "''"));
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                SQLiteDataReader reader2 = mycommand2.ExecuteReader();
                while (reader2.Read())
                {
                    oList.Add(new SUBJECTS_TABLE()
                    {
                        ID = Convert.ToInt32(reader2[SUBJECTS_TABLE.COLUMN_NAMES.ID]),
                        Name = Convert.ToString(reader2[SUBJECTS_TABLE.COLUMN_NAMES.Name])
                    });
                }
                reader2.Close();
                return oList;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
            return null;
        }

        /// <summary>
        /// Inserts one subject with its ID, name and competition ID, all as quoted text. It does
        /// not check for an existing row. Returns true on success and false after logging any
        /// failure.
        /// </summary>
        public bool AddSubject(SUBJECTS_TABLE tt)
        {
            SQLiteConnection m_dbConnection2 = null;
            SQLiteCommand mycommand2 = null;
            try
            {
                m_dbConnection2 = new SQLiteConnection(ConnectionString2);
                m_dbConnection2.Open();
                string query2 = "INSERT INTO " + sSUBJECTS_TABLE + " (" + SUBJECTS_TABLE.COLUMN_NAMES.ID + ", " + SUBJECTS_TABLE.COLUMN_NAMES.Name + ", " + SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + ") VALUES ( '" + tt.ID.ToString() + "','" + (tt.Name ?? "").Replace("'", "''") + "','" + tt.CompetitionID.ToString() + "' )";
                mycommand2 = m_dbConnection2.CreateCommand();
                mycommand2.CommandText = query2;
                mycommand2.CommandTimeout = 0;
                mycommand2.ExecuteNonQuery();
                return true;
            }
            catch (Exception exC)
            {
                Utils.LogFile(exC.Message, exC.ToString(), "");
                return false;
            }
            finally
            {
                m_dbConnection2.Close();
                m_dbConnection2 = null;
                mycommand2 = null;
            }
        }
    }
}
