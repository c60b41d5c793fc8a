/*
 * Keeps a SQLite database in shape through one shared helper instance: it deletes a package
 * together with its media and tokens, empties whole tables, tests for a table or column by running
 * a query and treating any exception as absence, and creates tables or alters definitions in steps
 * whose names carry numbers. Methods that touch the database open a connection from
 * ConnectionString2 themselves and close it in finally, so no connection is shared between calls.
 * The create and add-column steps probe first, so calling them again skips work already done,
 * while several other update steps have no probe and run their statements on every call. Steps
 * that alter or update run their statement inside a transaction that is rolled back on failure,
 * and failures from the statements are logged rather than passed to the caller. The rehash step
 * reads four tables, rewrites their rows with new and old MAC values, and records a flag so it
 * runs only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finisar.SQLite;
using SHIELD.Helpers;

namespace PELRARA
{
    internal partial class DB_Helper
    {
        /// <summary>
        /// The finalizer body is empty, so collecting an instance releases nothing here;
        /// connections are closed in the finally block of the method that opened them.
        /// </summary>
        ~DB_Helper()
        { 

        }

        /// <summary>
        /// Builds the static dbHelper on the first call and returns that same object on every later
        /// call.
        /// </summary>
        public static DB_Helper getInstance()
        {
            if (dbHelper == null)
                dbHelper = new DB_Helper();
            return dbHelper;
        }

        /// <summary>
        /// Removes one package identified by both name and path, together with its tokens and its
        /// media rows, and returns true only when all three statements run without an exception.
        /// There is no transaction, so if the second or third statement fails, the deletions
        /// already made stay in place and the method returns false.
        /// </summary>
        public bool deletePackageAndMedia(string name, string pkgPath)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {

                // Media rows are matched by a file name prefix built from the name alone, not the
                // path: a LIKE pattern of backslash, name, backslash and %, with ! as the escape
                // character. Single quotes are doubled, and !, % and _ each get a ! before them so
                // they match themselves; ! is replaced first so the marks added for % and _ are
                // not doubled again. Example: name a_b gives \a!_b\%, which matches \a_b\clip.mp4
                // but not \aXb\clip.mp4.
                string sql1 = "DELETE FROM " + MEDIA_TABLE_NAME + " WHERE " + MediaRecord.FILENAME + " LIKE '\\" + name.Replace("'", "''").Replace("!", "!!").Replace("%", "!%").Replace("_", "!_") + "\\%' ESCAPE '!';";
                // Tokens are found through a subquery that reads package IDs from the package
                // table by name and path.
                string sql1_ = "DELETE FROM " + TOKENS_TABLE_NAME + " where packageId in (select ID from "+IMPORTED_PACKAGES_TABLE_NAME+" where "+Package.COLUMN_NAMES.NAME+" = '" + name.Replace("'", "''") + "' and "+Package.COLUMN_NAMES.PATH+" = '"+pkgPath.Replace("'", "''")+"')";
                string sql2 = "DELETE FROM " + IMPORTED_PACKAGES_TABLE_NAME + " WHERE " + Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "' AND "+Package.COLUMN_NAMES.PATH+"='"+pkgPath.Replace("'", "''")+"'";


                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open(); 
                
                command = m_dbConnection.CreateCommand();
                command.CommandTimeout = 0;

                // The token delete runs first because its subquery needs the package row that sql2
                // removes; if sql2 ran first, the subquery would match nothing and the tokens
                // would remain.
                command.CommandText = sql1_;
                command.ExecuteNonQuery();

                command.CommandText = sql1;
                command.ExecuteNonQuery();

                command.CommandText = sql2;
                command.ExecuteNonQuery();

                return true;
            }
            catch (Exception)
            {
                // Any exception, from opening the file to any of the DELETEs, ends here as false
                // and is not logged.
                return false;

            }
            finally
            {
                // Close runs whether the statements succeeded or threw.
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
                
            }
        }


        /// <summary>
        /// A narrower delete than deletePackageAndMedia. Media rows must have a file name exactly
        /// equal to name, and package rows are matched on name only, so every package with that
        /// name is removed whatever its path. Tokens are not touched.
        /// </summary>
        public bool fnDeletePackage(string name , string pkgPath)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                // Only single quotes are escaped here; there is no LIKE, so %, _ and ! are
                // ordinary characters in the comparison.
                string sql1 = "delete from " + MEDIA_TABLE_NAME + " where " + MediaRecord.FILENAME + " = '" + name.Replace("'", "''") + "';";
                string sql2 = "delete from " + IMPORTED_PACKAGES_TABLE_NAME + " where " + Package.COLUMN_NAMES.NAME + " = '" + name.Replace("'", "''") + "';";
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open(); 
                
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql1;
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();

                command.CommandText = sql2;
                command.ExecuteNonQuery();

                // Returns true when both deletes ran. A failure in the second delete leaves the
                // media rows already removed.
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
                
            }
        }

        /// <summary>
        /// Empties the profile table but keeps the table itself. Returns false if opening the
        /// connection or the DELETE throws.
        /// </summary>
        public bool deleteStudentProfile()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {

                m_dbConnection = new SQLiteConnection(ConnectionString2); 
                 m_dbConnection.Open();
                string sql = "DELETE  FROM " + PROFILE_TABLE_NAME + ";";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;
                
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }


        /// <summary>
        /// Same pattern for the server settings table: all rows are removed, the table is kept, and
        /// the result is true unless an exception occurs.
        /// </summary>
        public bool deleteServerSettings()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {

                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                string sql = "DELETE  FROM " + SERVER_SETTINGS_TABLE_NAME + ";";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }

        /// <summary>
        /// The statement has no WHERE clause, so it removes every row in sCOMPETITION_RANKS_TABLE.
        /// </summary>
        public bool delete_CurrentUser_COMPETITION_RANKS()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {

                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                string sql = "DELETE  FROM " + sCOMPETITION_RANKS_TABLE + ";";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }
        



        /// <summary>
        /// Probes for a table by running SELECT * on it: if the command executes, the result is
        /// true, and any exception yields false. A file that cannot be opened or a lock also yields
        /// false, which callers treat as a missing table. The name is pasted into the SQL unquoted,
        /// so it must be a plain identifier.
        /// </summary>
        public bool isTableExists(string table)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {

                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                string sql = "SELECT * FROM " + table + ";";
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                // Executing the reader is the step that fails for an unknown table. FieldCount is
                // read and the reader is closed without fetching any row.
                SQLiteDataReader reader = command.ExecuteReader();
                var cntt = reader.FieldCount;
                reader.Close();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }

        

        /// <summary>
        /// Same probe for a column: SELECT column FROM table fails when either the column or the
        /// table is missing, so false can mean either case. Callers use the result to decide
        /// whether an add-column statement still needs to run.
        /// </summary>
        public bool isColumnExistsInTable(string tablename , string columnname)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                string sql = "SELECT " + columnname +" FROM " + tablename + ";";


                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open(); 
                command = m_dbConnection.CreateCommand();
                command.CommandText = sql;
                command.CommandTimeout = 0;

                // Any column name SQLite can resolve passes, so the column's type is never
                // checked.
                SQLiteDataReader reader = command.ExecuteReader();
                var cntt = reader.FieldCount;
                reader.Close();
                return true;
            }
            catch (Exception)
            {
                return false;

            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }


        /// <summary>
        /// Builds the five base tables (media, tokens, imported packages, profile, server
        /// settings), each only when isTableExists reports it missing; each probe opens a second
        /// connection while this one stays open. After the finally, createServerSettings is called
        /// with IPAddress and Port read from App2.config. That call sits outside the try, so it
        /// runs even when creation failed, and a Port value that is not a whole number makes
        /// Convert.ToInt32 throw out of this method.
        /// </summary>
        private void createTables()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open(); 
                // An existing table is left as it is, so its columns are never compared with the
                // create statement.
                if (!isTableExists(MEDIA_TABLE_NAME))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createMediaTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }

                if(!isTableExists(TOKENS_TABLE_NAME))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTokensTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if(!isTableExists(IMPORTED_PACKAGES_TABLE_NAME))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createImportedPackagesTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();

                }

                if (!isTableExists(PROFILE_TABLE_NAME))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createStudentProfileTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();

                }

                if (!isTableExists(SERVER_SETTINGS_TABLE_NAME))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createServerSettingsTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();

                }

                
            }
            catch (Exception ex)
            {
                // The exception is logged, not rethrown. Tables after the one that failed stay
                // absent until this method runs again.
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
            createServerSettings(AppSettings.GetValueForKey("App2.config", "IPAddress"), Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "Port")));
        }

        /// <summary>
        /// Adds the copy status table if it is absent. It follows the same open, probe, create, log
        /// and close shape as createTables, without the settings call.
        /// </summary>
        private void createTables_1_26()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(TBL_COPY_STATUS))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createCopyStatusTable;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

        }

        /// <summary>
        /// Creates up to thirteen tables, each guarded by its own existence probe. They run in a
        /// fixed order inside one try, so an error on one skips every table after it. Because each
        /// table is probed again on the next call, a rerun attempts only the tables still missing.
        /// </summary>
        private void createTables_1_60()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                if (!isTableExists(sCOMPANY_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createCOMPANY_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sCOMPETITION_RANKS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createCOMPETITION_RANKS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sCOMPETITION_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createCOMPETITION_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sGCM_SUBSCRIBED_TOPIC_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createGCM_SUBSCRIBED_TOPIC_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sHIERARCHY_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createHIERARCHY_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sQUESTIONS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createQUESTIONS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sQUESTION_BANK_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createQUESTION_BANK_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sQUESTION_OPTIONS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createQUESTION_OPTIONS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sSUBJECTS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createSUBJECTS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sSUB_TOPICS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createSUB_TOPICS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sTESTS_SCORES_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTESTS_SCORES_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sTESTS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTESTS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
                if (!isTableExists(sTOPICS_TABLE))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTOPICS_TABLE;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }


        }


        /// <summary>
        /// Adds the package paths table if it is not there yet.
        /// </summary>
        private void createTables_1_81()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_PACKAGE_PATHS))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTBL_PACKAGE_PATHS;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

        }




        /// <summary>
        /// Adds the metadata table if it is absent. The 1_91 and 1_94 steps add columns to this
        /// table. If it is missing when they run, their probes report the columns missing and their
        /// add statements run against a table that is not there.
        /// </summary>
        private void createTables_1_87()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_METADATA))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTBL_METADATA;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }



        /// <summary>
        /// Adds the upgrade history table when it is missing.
        /// </summary>
        private void createTables_1_89()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_UPGRADE_HISTORY))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = create_TBL_UPGRADE_HISTORY;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }







        /// <summary>
        /// Adds the live stream table when it is missing.
        /// </summary>
        private void createTables_2_2()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_LIVE_STREAM))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTBL_LIVE_STREAM;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }


        /// <summary>
        /// Adds the screen capture apps table when it is missing.
        /// </summary>
        private void createTables_2_3()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_SCREEN_CAPTURE_APPS))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTBL_SCREEN_CAPTURE_APPS;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }

        /// <summary>
        /// Adds the online packages table when it is missing.
        /// </summary>
        private void createTables_2_6()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                if (!isTableExists(sTBL_ONLINE_PACKAGES))
                {
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = createTBL_ONLINE_PACKAGES;
                    command.CommandTimeout = 0;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
        }





        /// <summary>
        /// Adds the ActivationCode column to the tokens table only when the probe says it is
        /// missing, so running this step again does nothing.
        /// </summary>
        private void UpdateTableDefinitions_1_60()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            if (!isColumnExistsInTable(TOKENS_TABLE_NAME, Token.COLUMN_NAMES.ActivationCode))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumn_ActivationCode_Token;
                    command.CommandTimeout = 0;
                    // The ALTER runs inside a transaction that is committed right after it; on
                    // failure, the catch rolls it back.
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The null-conditional chain covers a failure before the command or
                    // transaction exists. In that case there is nothing to roll back, and only the
                    // log entry is written.
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }


        }


        /// <summary>
        /// Runs five schema statements on one connection, each in its own transaction and try
        /// block. If one fails, it is rolled back and logged, and the next still runs. No probe
        /// guards them, so every call runs all five again. If opening the connection fails, the
        /// outer catch swallows the error without a log entry.
        /// </summary>
        private void UpdateTableDefinitions_1_80()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();


                try
                {
                command = m_dbConnection.CreateCommand();
                command.CommandText = changeDataTypeQUESTION_BANK_TABLE_Answer;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }

            try{
                command = m_dbConnection.CreateCommand();
                command.CommandText = removeUniqueCOMPANY_TABLE_Name;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }


            try
            {
                command = m_dbConnection.CreateCommand();
                command.CommandText = removeUniqueDataTypeCOMPETITION_TABLE_Name;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
            catch (Exception ex)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString());
            }

            try
            {
                command = m_dbConnection.CreateCommand();
                command.CommandText = removeUniqueSUBJECTS_TABLE_Name;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
            catch (Exception ex)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString());
            }

            try
            {
                command = m_dbConnection.CreateCommand();
                command.CommandText = removeUniqueSUB_TOPICS_TABLE_Name;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
            catch (Exception ex)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString());
            }



            }
            catch (Exception)
            {
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }






        }

        /// <summary>
        /// Runs the removePKTOKENS_TABLE_NAME statement in a transaction. There is no probe, so it
        /// executes on every call; a failure is rolled back and logged.
        /// </summary>
        private void UpdateTableDefinitions_1_83()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;


            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();

                command = m_dbConnection.CreateCommand();
                command.CommandText = removePKTOKENS_TABLE_NAME;
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();

            }
            catch (Exception ex)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }






        }

        /// <summary>
        /// Adds the OpenLimit column to the imported packages table when the probe finds it absent.
        /// </summary>
        private void addColumn_OpenLimit_Package_1_86()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            
            if (!isColumnExistsInTable(IMPORTED_PACKAGES_TABLE_NAME, Package.COLUMN_NAMES.OpenLimit) )
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumn_OpenLimit_Package;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }

        }



        /// <summary>
        /// Adds IsLicenseEnabled to the tokens table when it is missing, with the same transaction
        /// and rollback shape as the other add-column steps.
        /// </summary>
        private void addColumn_Token_LicenseEnabled_1_88()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            if (!isColumnExistsInTable(TOKENS_TABLE_NAME, Token.COLUMN_NAMES.IsLicenseEnabled))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumn_Token_LicenseEnabled;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }

        }

        private void addColumn_METADATA_lastSyncdates_1_91()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            
            // The single statement runs when either of the two columns is missing. If one already
            // exists, whether the statement succeeds depends on its contents; a failure is rolled
            // back and logged.
            if (!isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.LastDataUploadDate) ||  
                !isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumn_METADATA_lastSyncdates;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }
        }



        /// <summary>
        /// Replaces every negative OpenLimit in the imported packages table with the OpenLimit
        /// value from App2.config. Rows with a zero or positive limit keep theirs.
        /// </summary>
        private void updateOpenLimitFromConfig_1_93()
       {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                // The setting is pasted into the SQL as it stands, so it must be a numeric
                // literal. Example: "5" gives SET OpenLimit=5 WHERE OpenLimit<0, which turns -1
                // into 5 and leaves 3 alone. An empty or absent value yields SET OpenLimit= WHERE,
                // which fails, is rolled back and is logged.
                string iN = AppSettings.GetValueForKey("App2.config", "OpenLimit");
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                command = m_dbConnection.CreateCommand();
                command.CommandText = " UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET " + Package.COLUMN_NAMES.OpenLimit + "=" + iN + " WHERE " + Package.COLUMN_NAMES.OpenLimit + "<0";
                command.CommandTimeout = 0;
                command.Transaction = m_dbConnection.BeginTransaction();
                command.ExecuteNonQuery();
                command.Transaction.Commit();
            }
            catch (Exception ex)
            {
                command?.Transaction?.Rollback();
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }
       }
        /// <summary>
        /// Adds OriginalOpenLimit to the imported packages table when it is missing. When it is
        /// already there, the else branch copies OpenLimit into it for rows whose OriginalOpenLimit
        /// is still negative. Example: a row with OriginalOpenLimit -1 and OpenLimit 5 ends with
        /// OriginalOpenLimit 5, while a row already holding 3 is unchanged.
        /// </summary>
        private void addColumn_OriginalOpenLimit_Package_1_93()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            

            if (!isColumnExistsInTable(IMPORTED_PACKAGES_TABLE_NAME, Package.COLUMN_NAMES.OriginalOpenLimit))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumn_OriginalOpenLimit_Package;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }
            else // the column came with an earlier step's rebuild (1.86): copy the limit as the rebuild above does
                ExecuteSQLiteQuery(" UPDATE " + IMPORTED_PACKAGES_TABLE_NAME + " SET " + Package.COLUMN_NAMES.OriginalOpenLimit + "=" + Package.COLUMN_NAMES.OpenLimit + " WHERE " + Package.COLUMN_NAMES.OriginalOpenLimit + "<0");
        }






        /// <summary>
        /// Runs one statement for the two metadata columns when either is missing, with the same
        /// probe, transaction and rollback shape as addColumn_METADATA_lastSyncdates_1_91.
        /// </summary>
        private void addColumns_METADATA_IsMacAddressUpdated_1_94()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;


            if (!isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated) ||
                !isColumnExistsInTable(sTBL_METADATA, TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumns_METADATA_IsMacAddressUpdated;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }
        }




        /// <summary>
        /// Works through packages, media, profile and tokens in that order. For each, it reads all
        /// rows, passes them with the new and old MAC strings to the matching ReHash method, and
        /// writes the result back. A null list skips that table. The flag is set only after all
        /// four, so an exception anywhere is logged and leaves the flag unset, and the next call
        /// processes all four tables again.
        /// </summary>
        private void updateMacAddressOldWithNew_1_94()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            

            try
            {
                // This is an assignment, not a comparison: it stores the flag read from the
                // database into Utils.IsLocalMacAddressUpdated and returns when that value is
                // true, so a completed rewrite is not repeated.
                if (Utils.IsLocalMacAddressUpdated = getIsLocalMacAddressUpdated())
                    return;

                // The two strings come from GetMACAddress called with "true" and "false", and are
                // passed as the new and old values to every ReHash call below.
                string newMacAddress = Utils.GetMACAddress("true");
                string oldMacAddress = Utils.GetMACAddress("false");


                List<Package> lpkg = Get_IMPORTED_PACKAGES_TABLE();
                if (lpkg != null)
                {
                    lpkg = ReHash_IMPORTED_PACKAGES_TABLE(lpkg, newMacAddress, oldMacAddress);
                    update_IMPORTED_PACKAGES_TABLE(lpkg);
                }

                List<MediaRecord> lmedia = Get_media();
                if (lmedia != null)
                {
                    lmedia = ReHash_media(lmedia, newMacAddress, oldMacAddress);
                    update_media(lmedia);
                }

                List<StudentProfile> lstdProfile = Get_PROFILE_TABLE();
                if (lstdProfile != null)
                {
                    lstdProfile = ReHash_PROFILE_TABLE(lstdProfile, newMacAddress, oldMacAddress);
                    update_PROFILE_TABLE(lstdProfile);
                }

                List<Token> ltokens = Get_TOKENS_TABLE();
                if (ltokens != null)
                {
                    ltokens = ReHash_TOKENS_TABLE(ltokens, newMacAddress, oldMacAddress);
                    update_TOKENS_TABLE(ltokens);
                }

                // Set last, after all four tables have been written back, so an interrupted run is
                // retried in full.
                setIsLocalMacAddressUpdated(true);

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
            }
        }




        /// <summary>
        /// Adds the ID and PackageID columns to the tokens table with one statement when either is
        /// missing. updatePackageIDForSingularTokenPackage_1_97 reads ID and writes PackageID, so
        /// it depends on this step having succeeded.
        /// </summary>
        private void addColumns_TOKENS_TABLE_ID_PackageID_1_97()
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;

            if (!isColumnExistsInTable(TOKENS_TABLE_NAME, Token.COLUMN_NAMES.ID) ||
                !isColumnExistsInTable(TOKENS_TABLE_NAME, Token.COLUMN_NAMES.PackageID))
            {
                try
                {
                    m_dbConnection = new SQLiteConnection(ConnectionString2);
                    m_dbConnection.Open();
                    command = m_dbConnection.CreateCommand();
                    command.CommandText = addColumns_TOKENS_TABLE_ID_PackageID;
                    command.CommandTimeout = 0;
                    command.Transaction = m_dbConnection.BeginTransaction();
                    command.ExecuteNonQuery();
                    command.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    command?.Transaction?.Rollback();
                    Utils.LogFile(ex.Message, ex.ToString());
                }
                finally
                {
                    m_dbConnection.Close();
                    m_dbConnection = null;
                    command = null;
                }
            }
        }




        /// <summary>
        /// Fills PackageID on token rows. The media list and the token list come from the two
        /// GetSingular methods, and each media record is paired with the token row whose token
        /// value equals its own.
        /// </summary>
        private void updatePackageIDForSingularTokenPackage_1_97()
        {
           

            try
            {

                List<MediaRecord> lsingularMedia = GetSingular_IMPORTED_PACKAGES_TABLE_media_PackageID_token();
                // If either list is empty, the step ends without any update.
                if (lsingularMedia.Count <= 0)
                    return;

                List<Token> ltoken = GetSingularTOKENS_TABLE_ID_Token();

                if (ltoken.Count <= 0)
                    return;


                foreach (MediaRecord mr in lsingularMedia)
                {
                    try
                    {
                        // SingleOrDefault throws when two token rows share the value. The inner
                        // catch logs that and moves on to the next media record instead of
                        // abandoning the loop.
                        var tokenBytoken = ltoken.Where(x => x.token == mr.token).SingleOrDefault();

                        if (tokenBytoken != null)
                        {
                            // The media record's title is taken as the package ID. Example: a
                            // record with token X and title 12, matched to the token row with ID
                            // 4, sets PackageID 12 on row 4. A non-numeric title makes
                            // Convert.ToInt32 throw, and only that record is skipped.
                            update_TOKENS_TABLE_PackageID_ByID(tokenBytoken.ID, Convert.ToInt32(mr.title));
                        }
                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString());
                    }
                }



            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
            }
        }



        /// <summary>
        /// Sets PackageID on the tokens row with the given ID. Returns true once the UPDATE ran
        /// without an exception, even if no row had that ID, and false after logging a failure.
        /// </summary>
        public bool update_TOKENS_TABLE_PackageID_ByID(int ID, int PackageID)
        {
            SQLiteConnection m_dbConnection = null;
            SQLiteCommand command = null;
            try
            {
                m_dbConnection = new SQLiteConnection(ConnectionString2);
                m_dbConnection.Open();
                command = m_dbConnection.CreateCommand();
                // Both numbers are written as quoted literals; for ID 4 and PackageID 12 the text
                // is UPDATE, the tokens table, SET PackageID='12' WHERE ID='4', with the real
                // column names substituted.
                command.CommandText = " UPDATE " + TOKENS_TABLE_NAME + " SET " + Token.COLUMN_NAMES.PackageID + "='" + PackageID + "' WHERE " + Token.COLUMN_NAMES.ID + "='" + ID + "'";
                command.CommandTimeout = 0;
                command.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            finally
            {
                m_dbConnection.Close();
                m_dbConnection = null;
                command = null;
            }

            // Reached only after the catch ran, because the try returns true on success.
            return false;

        }

    }


}
