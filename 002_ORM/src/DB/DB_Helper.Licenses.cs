/*
 * Stores and checks license data for imported packages in a local SQLite database reached through
 * ConnectionString2. Tokens, security keys, activation codes, package dates and the profile
 * password are kept as Base64 text produced by commonEncryptionWithMac, keyed on the value
 * returned by Utils.GetMACAddress. Lookups therefore encrypt the caller's plain value the same way
 * and compare stored text, while reads decode Base64 before decrypting. isPackageValidToOpenNew
 * turns a package's stored start and expiry into a Result, and isPackageEnabled and
 * GetLicenseDisabledPackageList read the IsLicenseEnabled flag that UpdateLicenseStatus writes
 * from a server response. Several token checks first ask canCheckToken whether the tokens table
 * has any row, and isTokenValid records its outcome in the static Adapter.VERIFIED_TOKEN.
 */
using Finisar.SQLite;
using SHIELD.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PELRARA
{
    partial class DB_Helper
    {
        /// <summary>
        /// Decides whether the package matching both name and pkgPath may be opened: resultCode 1
        /// allows it and 0 refuses it, usually with a Caption and Message for the user. Single
        /// quotes in both inputs are doubled so they stay inside the SQL string literals. When no
        /// row matches, or both dates are blank, no branch returns, and the method ends with a bare
        /// resultCode 0 after the finally block.
        /// </summary>
        public Result isPackageValidToOpenNew(string name, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            try
            {
                // Each method in this file builds its own connection from ConnectionString2 and
                // closes it in its finally block, so no connection is shared between calls.
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String PackageStartDate = null;
                String PackageExpiryDate = null;

                String packageSelectClause = Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND " + Package.COLUMN_NAMES.PATH + " = '" + pkgPath.Replace("'", "''") + "'";

                String packageRetrievalSQL = "SELECT " + Package.COLUMN_NAMES.START_DATE + ", " + Package.COLUMN_NAMES.EXPIRY_DATE + " FROM "
                       + DB_Helper.IMPORTED_PACKAGES_TABLE_NAME + " where " + packageSelectClause;

                command = connection.CreateCommand();
                command.CommandText = packageRetrievalSQL;
                // CommandTimeout is set to 0 on every command in this file, which in ADO.NET terms
                // means no time limit.
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                // The mac value is read once so that both date columns are decrypted with the same
                // value.
                String mac = Utils.GetMACAddress();
                // If several rows match, the loop keeps overwriting, so the last row's dates are
                // used. Each column holds Base64 text that is decoded and then decrypted with the
                // mac value into a millisecond string.
                while (dr.Read())
                {
                    PackageStartDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(((object)dr[Package.COLUMN_NAMES.START_DATE]).ToString()), mac);
                    PackageExpiryDate = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(((object)dr[Package.COLUMN_NAMES.EXPIRY_DATE]).ToString()), mac);
                }
                dr.Close();

                // Grace amount added to the decrypted expiry value before any comparison. It also
                // moves the end date shown in the refusal messages, because those format the
                // adjusted value.
                long millis = 129600000L;

                // Identical non-blank start and expiry strings are accepted at once, before the
                // grace is added or any date is compared. Such a package opens regardless of
                // today's date.
                if (PackageStartDate != null && PackageExpiryDate != null
                       && !PackageStartDate.Trim().Equals("") && !PackageExpiryDate.Trim().Equals("")
                    && PackageStartDate.Trim().Equals(PackageExpiryDate.Trim()))
                {
                    return new Result() { resultCode = 1 };
                }

                if (PackageExpiryDate != null && !PackageExpiryDate.Trim().Equals(""))
                {
                    // For example, a stored expiry of 1000000 becomes 130600000. Blank expiries
                    // are left unchanged so that the branch tests below still treat them as
                    // missing.
                    PackageExpiryDate = (long.Parse(PackageExpiryDate) + millis).ToString();
                }

                try
                {
                    long currentMillis = Utils.Millis;

                    // Three cases follow: both dates present, only a start, or only an expiry. A
                    // package with neither date skips all three and ends with the bare resultCode
                    // 0.
                    if (PackageStartDate != null
                       && !PackageStartDate.Trim().Equals("") && PackageExpiryDate != null && !PackageExpiryDate.Trim().Equals(""))
                    {
                        // Each millisecond value becomes a DateTime, is treated as local time,
                        // converted to UTC, cut to its date, and compared with today's UTC date.
                        // The start day itself counts as open (<=), but the adjusted expiry day is
                        // already closed (<), so a package whose adjusted expiry date equals
                        // today's UTC date is refused.
                        DateTime sd = TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(PackageStartDate), TimeZoneInfo.Local).Date;
                        // Validates as per LocalTime
                        if ((sd.Date) <= DateTime.UtcNow.Date
                            && (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(PackageExpiryDate), TimeZoneInfo.Local).Date))
                        {
                            return new Result() { resultCode = 1 };
                        }
                        else
                        {
                            // The message formats the local DateTime straight from
                            // getDateTimeFromMills, not the UTC-converted value used in the test,
                            // and its end date includes the grace added earlier.
                            return new Result() { resultCode = 0, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(PackageStartDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(PackageExpiryDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key by Obtaining New key..\nPerform Troubleshoot from Menu and Enter New License Key." };
                        }
                    }
                    else
                        if (PackageStartDate != null && !PackageStartDate.Trim().Equals(""))
                    {
                        // With only a start date, the package is open from that UTC date onward,
                        // with no end.
                        if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(PackageStartDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date) // Validates as per LocalTime
                        {
                            return new Result() { resultCode = 1 };
                        }
                        else
                        {
                            return new Result() { resultCode = 0, Caption = "Package not accessible!", Message = "This package is accessible from " + Utils.getDateTimeFromMills(PackageStartDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key by entering new key..\nPerform Troubleshoot from Menu and Enter New License Key." };
                        }
                    }
                    else
                        if (PackageExpiryDate != null && !PackageExpiryDate.Trim().Equals(""))
                    {
                        // With only an expiry, the package is open until the day before the
                        // adjusted expiry's UTC date.
                        if (DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(PackageExpiryDate), TimeZoneInfo.Local).Date) // Validates as per LocalTime
                        {
                            return new Result() { resultCode = 1 };
                        }
                        else
                        {
                            // Only this refusal sets SpecialTag to "Expired", which lets callers
                            // tell an expired package apart from one whose start date has not yet
                            // arrived.
                            return new Result() { resultCode = 0, SpecialTag = "Expired", Caption = "Package not accessible!", Message = "This package is expired on " + Utils.getDateTimeFromMills(PackageExpiryDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key by entering new key..\nPerform Troubleshoot from Menu and Enter New License Key." };
                        }
                    }
                }
                catch (Exception e)
                {
                    //common catch block for all parsing, NPE and format specific exception
                    return new Result() { resultCode = 0, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." }; ;
                }
            }
            catch (SQLException e)
            {
                // A SQLException from opening the database or reading the package row gives the
                // same Invalid configuration result as a date parse failure in the inner block.
                return new Result() { resultCode = 0, Caption = "Invalid configuration!", Message = "Seems configuration file is invalid. Please contact support team." }; ;
            }
            finally
            {
                // This also runs after each return inside the try, so the connection is closed
                // before the Result reaches the caller.
                connection.Close();
                connection = null;
                command = null;
            }
            return new Result() { resultCode = 0 };
        }

        /// <summary>
        /// Returns the IDs, as strings, of packages that have at least one question-bank row and
        /// whose license isPackageEnabled reports as disabled. On a SQLException, the list
        /// collected so far is returned, possibly empty.
        /// </summary>
        public List<String> GetLicenseDisabledPackageList()
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            List<String> resultList = new List<String>();

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                // The inner join keeps only packages referenced by QUESTION_BANK_TABLE, and
                // DISTINCT removes the duplicates that several questions per package would
                // produce.
                string packageRetrievalSQL = "select distinct IPT.Name, IPT.ID from QUESTION_BANK_TABLE QBT inner JOIN IMPORTED_PACKAGES_TABLE IPT on IPT.ID=QBT.PackageID";

                command = connection.CreateCommand();
                command.CommandText = packageRetrievalSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                string sName = "";
                string sID = "";
                while (dr.Read())
                {
                    sName = System.Convert.ToString(dr["Name"]);
                    // A null or empty ID is replaced by -1. For example, a DBNull ID converts to
                    // "", which selects -1, which then becomes the string "-1" in the result.
                    sID = System.Convert.ToString(String.IsNullOrEmpty(System.Convert.ToString(dr["ID"])) ? -1 : dr["ID"]);
                    // isPackageEnabled opens its own connection, so a second database connection
                    // is used while this reader is still open.
                    if (!this.isPackageEnabled(sName, ""))
                    {
                        resultList.Add(sID);
                    }
                }
                dr.Close();

            }
            catch (SQLException e)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return resultList;
        }

        /// <summary>
        /// Reports whether a package's license is enabled by chaining two lookups. A media row
        /// whose file name starts with the package folder gives a token, and the tokens row with
        /// that token and a non-null activation code gives the IsLicenseEnabled text. Only that
        /// text equal to "false", ignoring case and surrounding spaces, yields false. A missing
        /// media row, missing token row, empty flag or SQLException leaves the empty string, which
        /// yields true.
        /// </summary>
        public Boolean isPackageEnabled(string name, string pkgPath)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            string isLicenseEnabled = "", activationCode = "";

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                // The LIKE pattern is backslash, name, backslash, then %. For example, name "Math"
                // matches "\Math\a.mp4" but not "\Mathematics\a.mp4".
                string packageRetrievalSQL = "SELECT DISTINCT " + MediaRecord.TOKEN + " FROM " + DB_Helper.MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " LIKE '\\" + name.Replace("'", "''") + "\\%'";

                command = connection.CreateCommand();
                command.CommandText = packageRetrievalSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                // Only the first row is read, so any further distinct tokens for the same folder
                // are ignored.
                while (dr.Read())
                {
                    activationCode = System.Convert.ToString(dr[MediaRecord.TOKEN]).Trim();
                    break;
                }
                dr.Close();

                // The token from the media table is compared exactly as stored, without being
                // encrypted again, so both tables must hold it in the same form. The command
                // object is reused with new text after the first reader is closed.
                packageRetrievalSQL = "SELECT " + Token.COLUMN_NAMES.IsLicenseEnabled + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " WHERE " +
                    Token.COLUMN_NAMES.TOKEN + "='" + activationCode.Replace("'", "''") + "' AND " + Token.COLUMN_NAMES.ActivationCode + " IS NOT NULL";

                command.CommandText = packageRetrievalSQL;
                command.CommandTimeout = 0;

                dr = command.ExecuteReader();
                while (dr.Read())
                {
                    isLicenseEnabled = System.Convert.ToString(dr[Token.COLUMN_NAMES.IsLicenseEnabled]).Trim();
                    break;
                }
                dr.Close();

            }
            catch (SQLException e)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return (isLicenseEnabled.Trim().ToLower() == "false") ? false : true;
        }

        /// <summary>
        /// Adds a tokens row holding the encrypted token and security key, leaving ActivationCode
        /// and the other columns to the table's defaults. Returns false without writing when either
        /// value is null or empty, and false on SQLException. The connection is opened before that
        /// check in either case.
        /// </summary>
        public bool insertTokenDetails(string token, string secKey)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (token != null && !token.Equals("") && secKey != null && !secKey.Equals(""))
                {
                    // Each value is encrypted with the mac value and stored as Base64. This is the
                    // same form that isTokenValid, getSecurityKey and the other lookups build from
                    // plain input in order to match it.
                    String mac = Utils.GetMACAddress();
                    //encrypt the token and security key before storing them        
                    String tokenAndSecKeyInsertionSQL = "INSERT INTO " + DB_Helper.TOKENS_TABLE_NAME + "(" + Token.COLUMN_NAMES.TOKEN + ", " + Token.COLUMN_NAMES.SECURITY_KEY + ") " +
                        "VALUES (\"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, mac)) + "\", \"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(secKey, mac)) + "\");";
                    command = connection.CreateCommand();
                    command.CommandText = tokenAndSecKeyInsertionSQL;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (SQLException e)
            {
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
        /// Works like the two-argument overload but also stores the encrypted activation code, and
        /// all three arguments must be non-empty. Unlike rows written without a code, these rows
        /// meet the ActivationCode IS NOT NULL condition that isPackageEnabled applies.
        /// </summary>
        public bool insertTokenDetails(string token, string secKey, string activationCode)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (token != null && !token.Equals("") && secKey != null && !secKey.Equals("") && activationCode != null && !activationCode.Equals(""))
                {
                    String mac = Utils.GetMACAddress();
                    //encrypt the token and security key before storing them        
                    String tokenAndSecKeyInsertionSQL = "INSERT INTO " + DB_Helper.TOKENS_TABLE_NAME + "(" + Token.COLUMN_NAMES.TOKEN + ", " + Token.COLUMN_NAMES.SECURITY_KEY + ", " + Token.COLUMN_NAMES.ActivationCode + ") " +
                        "VALUES (\"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, mac)) + "\", \"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(secKey, mac)) + "\", \"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, mac)) + "\");";
                    command = connection.CreateCommand();
                    command.CommandText = tokenAndSecKeyInsertionSQL;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (SQLException e)
            {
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
        /// Replaces the activation code on the row whose encrypted token and encrypted old
        /// activation code both match. Returns false without writing when the token or the new code
        /// is null or empty, and false on SQLException.
        /// </summary>
        public bool updateActivationKeyForLicenseRenewal(string token, string securityKey, string old_activationCode, string new_activationCode)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                if (token != null && !token.Equals("") && new_activationCode != null && !new_activationCode.Equals(""))
                {
                    String mac = Utils.GetMACAddress();

                    //encrypt the token and security key before storing them         
                    String tokenAndSecKeyInsertionSQL = "UPDATE " + DB_Helper.TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.ActivationCode + "=\"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(new_activationCode, mac)) + "\"" +
                            " WHERE " + Token.COLUMN_NAMES.TOKEN + "=\"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, mac))
                                + "\" AND " + Token.COLUMN_NAMES.ActivationCode + "=\"" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(old_activationCode, mac)) + "\"";

                    command = connection.CreateCommand();
                    command.CommandText = tokenAndSecKeyInsertionSQL;
                    command.CommandTimeout = 0;
                    // The number of rows changed is not inspected, so true means only that the
                    // statement executed, including when no row held the old code.
                    command.ExecuteNonQuery();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (SQLException e)
            {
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
        /// Counts tokens rows that match the encrypted token and the given activation code, and
        /// returns whether any exist. It does not ask canCheckToken first, and it returns false
        /// when no count row is read or a SQLException occurs.
        /// </summary>
        public bool IsTokenExists(string token, string activationCode)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            int rowCount = 0;

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();
                String mac = Utils.GetMACAddress();

                token = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, mac));

                // A null or empty activation code is left unencrypted, because
                // Convert.ToString(null) gives "". The query then compares ActivationCode with '',
                // so it matches only rows storing an empty string, not rows holding NULL.
                if (Convert.ToString(activationCode) != "")
                    activationCode = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, mac));

                String activationSelectSQL = "SELECT COUNT(*) rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME + " WHERE " + Token.COLUMN_NAMES.TOKEN + "= '"
                        + token + "' AND " + Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToString(activationCode) + "'";

                command = connection.CreateCommand();
                command.CommandText = activationSelectSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                // Execute the command and get the count number.
                while (dr.Read())
                {
                    // The reader is closed before the early return, and the finally block then
                    // closes the connection.
                    rowCount = Convert.ToInt32(dr["rowcount"]);
                    dr.Close();
                    return (rowCount > 0);
                }
            }
            catch (SQLException e)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return (rowCount > 0);
        }

        /// <summary>
        /// Returns every non-blank activation code in the tokens table, decrypted, in the order
        /// SQLite returns the rows. Blank or NULL codes (DBNull converts to "") are skipped before
        /// decoding. On SQLException, the codes read so far are returned.
        /// </summary>
        public List<String> getActivationCodes()
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            List<String> resultList = new List<string>();

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String mac = Utils.GetMACAddress();

                string ActivationCodeEnc = "", ActivationCodeDec = "";

                command = connection.CreateCommand();
                command.CommandText = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + DB_Helper.TOKENS_TABLE_NAME;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    ActivationCodeEnc = Convert.ToString(dr[Token.COLUMN_NAMES.ActivationCode]);
                    if (ActivationCodeEnc.Trim() != "")
                    {
                        ActivationCodeDec = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(ActivationCodeEnc), mac);
                        resultList.Add(ActivationCodeDec);
                    }
                }
                dr.Close();
            }
            catch (SQLException e)
            {

            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }

            return resultList;
        }

        /// <summary>
        /// Writes each response item's license flag and connection time onto the tokens row whose
        /// stored activation code matches the encrypted item.ActivationCode. All updates share one
        /// transaction, so an exception on any item rolls back the whole batch and nothing is
        /// rethrown.
        /// </summary>
        public void UpdateLicenseStatus(List<StudentLicenseEnabledResponse> objResponse)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                string nonqueryTxt = "";
                string activationCodeEnc = "";
                String mac = Utils.GetMACAddress();
                // Assign a Transaction
                command = connection.CreateCommand();
                // The transaction is attached to the single command reused for every item, so each
                // UPDATE below runs inside it.
                command.Transaction = connection.BeginTransaction();
                foreach (var item in objResponse)
                {
                    activationCodeEnc = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(item.ActivationCode, mac));
                    // Status 2 stores "True" and any other status stores "False" (from
                    // bool.ToString). isPackageEnabled later compares this text against "false",
                    // ignoring case. The connection time is trimmed and its single quotes are
                    // doubled before going into the literal.
                    nonqueryTxt = "UPDATE " + DB_Helper.TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.IsLicenseEnabled + " = '" + ((item.Status == 2) ? true : false).ToString() + "', " + Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " = '" + item.PkgDeviceConnectedToServerOn.ToString().Trim().Replace("'", "''") + "' WHERE " + Token.COLUMN_NAMES.ActivationCode + " = '" + activationCodeEnc + "'";
                    command.CommandText = nonqueryTxt;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                // Commit runs only after every item's UPDATE has succeeded. An empty list commits
                // an empty transaction.
                command.Transaction.Commit();
            }
            catch (Exception er)
            {
                command.Transaction.Rollback();
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }

        }

        /// <summary>
        /// Checks if the given token already exists in DB or nts
        /// </summary>
        /// <param name="token">The token that has to be checked</param>
        /// <returns>a boolean true- if token already exists, false - otherwise</returns>
        public bool isSecurityKeyExists(string token)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            // A null or empty token, an empty tokens table (per canCheckToken) and a SQLException
            // all fall through to the final false without a count being read.
            if (token != null && !token.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    // canCheckToken opens and closes its own separate connection. When the table
                    // is empty, no query for the token is run.
                    if (this.canCheckToken())
                    {
                        //build SQL for selecting the number of tokens related to the given token.
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";
                        // COUNT of SECURITY_KEY counts only rows whose security key is not NULL. A
                        // row that has the token but no key gives 0, and so false.
                        String tokenSelectSQL = "SELECT COUNT(" + Token.COLUMN_NAMES.SECURITY_KEY + ") AS rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;
                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        int rowCount;
                        SQLiteDataReader dr = command.ExecuteReader();
                        // Execute the command and get the count number.
                        while (dr.Read())
                        {
                            rowCount = Convert.ToInt32(dr["rowcount"]);
                            dr.Close();

                            //if given token exists already, then return true, else false.
                            //returns true when row count is greater than 0, false otherwise
                            return (rowCount > 0);
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like the one-argument overload, but the row must also match the encrypted
        /// activation code. An empty activation code returns false before the database is opened.
        /// </summary>
        public bool isSecurityKeyExists(string token, string activationCode)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals("") && activationCode != null && !activationCode.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    if (this.canCheckToken())
                    {
                        //build SQL for selecting the number of tokens related to the given token.
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "' and "
                                      + Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, Utils.GetMACAddress())) + "'";
                        String tokenSelectSQL = "SELECT COUNT(" + Token.COLUMN_NAMES.SECURITY_KEY + ") AS rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;
                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        int rowCount;
                        SQLiteDataReader dr = command.ExecuteReader();
                        // Execute the command and get the count number.
                        while (dr.Read())
                        {
                            rowCount = Convert.ToInt32(dr["rowcount"]);
                            dr.Close();

                            //if given token exists already, then return true, else false.
                            //returns true when row count is greater than 0, false otherwise
                            return (rowCount > 0);
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the db has enough tokens that can be checked at this point.
        /// </summary>
        /// <returns>a boolean</returns>
        private bool canCheckToken()
        {
            // Returns true when the tokens table has at least one row. Any exception, not only
            // SQLException, yields false. Callers use it to skip their token query when nothing
            // has been stored yet.
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String tokenSelectSQL = "SELECT COUNT(*) AS rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME;

                command = connection.CreateCommand();
                command.CommandText = tokenSelectSQL;
                command.CommandTimeout = 0;

                int rowCount = 0;
                SQLiteDataReader dr = command.ExecuteReader();
                // Execute the command and get the count number.
                while (dr.Read())
                {
                    rowCount = Convert.ToInt32(dr["rowcount"]);
                }
                dr.Close();

                return (rowCount > 0);
            }
            catch (Exception e) { }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return false;
        }

        /// <summary>
        /// Checks whether the encrypted form of the token appears in the tokens table and records
        /// the token in the static Adapter.VERIFIED_TOKEN for other code to read. Once the count
        /// row is read, the field is set to the token and the count result is returned. On paths
        /// that read no count (null or empty token, empty table, SQLException), the field is reset
        /// to null.
        /// </summary>
        public bool isTokenValid(string token)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    if (this.canCheckToken())
                    {
                        //build SQL for selecting the number of tokens related to the given token.
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + " = '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";
                        String tokenSelectSQL = "SELECT COUNT(*) AS rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;
                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        int rowCount;
                        SQLiteDataReader dr = command.ExecuteReader();
                        // Execute the command and get the count number.
                        while (dr.Read())
                        {
                            rowCount = Convert.ToInt32(dr["rowcount"]);
                            dr.Close();

                            //if given token exists already, then return true, else false.
                            //returns true when row count is greater than 0, false otherwise
                            Adapter.VERIFIED_TOKEN = token;

                            return (rowCount > 0);
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }
            // Reached only when no count row was returned from inside the try, so these paths
            // clear any token stored by an earlier call.
            Adapter.VERIFIED_TOKEN = null;
            return false;
        }

        /// <summary>
        /// Follows the same flow as the one-argument overload but matches both the token and the
        /// activation code. On the fall-through paths it clears both VERIFIED_TOKEN and
        /// VERIFIED_ACTIVATION_CODE, while the count path sets only VERIFIED_TOKEN.
        /// </summary>
        public bool isTokenValid(string token, string activationCode)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals("") && activationCode != null && !activationCode.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    if (this.canCheckToken())
                    {
                        //build SQL for selecting the number of tokens related to the given token.
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + " = '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress()))
                                  + "' and " + Token.COLUMN_NAMES.ActivationCode + " = '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(activationCode, Utils.GetMACAddress())) + "'";
                        String tokenSelectSQL = "SELECT COUNT(*) AS rowcount FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;
                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        int rowCount;
                        SQLiteDataReader dr = command.ExecuteReader();
                        // Execute the command and get the count number.
                        while (dr.Read())
                        {
                            rowCount = Convert.ToInt32(dr["rowcount"]);
                            dr.Close();

                            //if given token exists already, then return true, else false.
                            //returns true when row count is greater than 0, false otherwise
                            Adapter.VERIFIED_TOKEN = token;

                            return (rowCount > 0);
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }
            Adapter.VERIFIED_TOKEN = null;
            Adapter.VERIFIED_ACTIVATION_CODE = null;
            return false;
        }

        /// <summary>
        /// Returns the decrypted activation code of the first tokens row that matches the encrypted
        /// token. Returns null when the token is empty, the table is empty, no row matches or a
        /// SQLException occurs.
        /// </summary>
        public String getActivationCode(string token)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    if (this.canCheckToken())
                    {
                        // md5Token is built exactly like the token text in the other lookups:
                        // encrypted with the mac value, then Base64.
                        String md5Token = Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress()));
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + "= '" + md5Token + "'";
                        String tokenSelectSQL = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;

                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        SQLiteDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            String ssss = ((object)dr[Token.COLUMN_NAMES.ActivationCode]).ToString();
                            String fs = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(ssss), Utils.GetMACAddress());
                            return (fs);
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every non-blank activation code stored with this token on rows whose PackageID
        /// is NULL, decrypted; rows already tied to a package are left out. It does not consult
        /// canCheckToken, and it returns an empty list rather than null when nothing matches.
        /// </summary>
        public List<String> getActivationCodes(string token)
        {
            SQLiteConnection connection = null;
            SQLiteCommand command = null;
            List<String> activationCodes = new List<string>();

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String mac = Utils.GetMACAddress();
                String actCodeEnc = "";
                String actCodeDec = "";
                String actCodeSelectSQL = "SELECT " + Token.COLUMN_NAMES.ActivationCode + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " where "
                                      + Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, mac)) + "' AND "
                                      + Token.COLUMN_NAMES.PackageID + " IS NULL";
                command = connection.CreateCommand();
                command.CommandText = actCodeSelectSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    actCodeEnc = Convert.ToString(dr[Token.COLUMN_NAMES.ActivationCode]);
                    if (!string.IsNullOrWhiteSpace(actCodeEnc))
                    {
                        actCodeDec = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(actCodeEnc), mac);
                        activationCodes.Add(actCodeDec);
                    }
                }
                dr.Close();
            }
            catch (SQLException e)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return activationCodes;
        }

        /// <summary>
        /// Returns the decrypted security key from the first row that matches the encrypted token,
        /// or null on any path that reads no row.
        /// </summary>
        public string getSecurityKey(string token)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            if (token != null && !token.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();
                    if (this.canCheckToken())
                    {
                        String selectClauseForToken = Token.COLUMN_NAMES.TOKEN + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(token, Utils.GetMACAddress())) + "'";
                        String tokenSelectSQL = "SELECT " + Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;

                        command = connection.CreateCommand();
                        command.CommandText = tokenSelectSQL;
                        command.CommandTimeout = 0;

                        SQLiteDataReader dr = command.ExecuteReader();
                        while (dr.Read())
                        {
                            string sc = ((object)dr[Token.COLUMN_NAMES.SECURITY_KEY]).ToString();
                            string sck = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(sc), Utils.GetMACAddress());
                            return sck;
                        }
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the security key by encrypted activation code instead of by token, without
        /// consulting canCheckToken. The first matching row wins, and null is returned otherwise.
        /// </summary>
        public string getSecurityKeyByLicese(string sActivationCode)
        {
            //declare db related objects
            SQLiteConnection connection = null;
            SQLiteCommand command = null;


            if (sActivationCode != null && !sActivationCode.Equals(""))
            {
                try
                {
                    connection = new SQLiteConnection(this.ConnectionString2);
                    connection.Open();

                    // The mac value is read once and reused for both the encryption here and the
                    // decryption below.
                    String mac = Utils.GetMACAddress();

                    String selectClauseForToken = Token.COLUMN_NAMES.ActivationCode + "= '" + Convert.ToBase64String(zenmelor.decrypter.utils.Utils.commonEncryptionWithMac(sActivationCode, mac)) + "'";
                    String tokenSelectSQL = "SELECT " + Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + DB_Helper.TOKENS_TABLE_NAME + " where " + selectClauseForToken;

                    command = connection.CreateCommand();
                    command.CommandText = tokenSelectSQL;
                    command.CommandTimeout = 0;

                    SQLiteDataReader dr = command.ExecuteReader();
                    while (dr.Read())
                    {
                        string sc = ((object)dr[Token.COLUMN_NAMES.SECURITY_KEY]).ToString();
                        string sck = zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(sc), mac);
                        return sck;
                    }
                }
                catch (SQLException e)
                {
                }
                finally
                {
                    connection.Close();
                    connection = null;
                    command = null;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the login ID from the profile table as stored, or null when isProfileExists
        /// reports no profile or a SQLException occurs. If the table has several rows, the loop
        /// keeps the last one read.
        /// </summary>
        public string getStudentLoginID()
        {
            if (!this.isProfileExists())
            {
                return null;
            }

            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String loginID = null;
                String loginIDSelectSQL = "SELECT " + StudentProfile.COLUMN_NAMES.LOGIN_ID + " FROM " + DB_Helper.PROFILE_TABLE_NAME + ";";

                command = connection.CreateCommand();
                command.CommandText = loginIDSelectSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    loginID = dr[StudentProfile.COLUMN_NAMES.LOGIN_ID].ToString();
                }
                dr.Close();

                return loginID;
            }
            catch (SQLException e)
            {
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
        /// Returns the profile password after Base64 decoding and decryption with the mac value. It
        /// uses the same guard and last-row rule as getStudentLoginID, but unlike the login ID the
        /// stored value is decrypted.
        /// </summary>
        public string getStudentLoginPassword()
        {
            if (!this.isProfileExists())
            {
                return null;
            }

            SQLiteConnection connection = null;
            SQLiteCommand command = null;

            try
            {
                connection = new SQLiteConnection(this.ConnectionString2);
                connection.Open();

                String password = null;
                String passwordSelectSQL = "SELECT " + StudentProfile.COLUMN_NAMES.PASSWORD + " FROM " + DB_Helper.PROFILE_TABLE_NAME + ";";

                command = connection.CreateCommand();
                command.CommandText = passwordSelectSQL;
                command.CommandTimeout = 0;

                SQLiteDataReader dr = command.ExecuteReader();
                while (dr.Read())
                {
                    password = dr[StudentProfile.COLUMN_NAMES.PASSWORD].ToString();
                }
                dr.Close();

                // Decryption runs once, after the loop, on the last row's value only.
                return zenmelor.decrypter.utils.Utils.commonDecryptionWithMac(Convert.FromBase64String(password), Utils.GetMACAddress());
            }
            catch (SQLException e)
            {
            }
            finally
            {
                connection.Close();
                connection = null;
                command = null;
            }
            return null;
        }
    }
}
