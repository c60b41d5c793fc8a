/*
 * Prepares the local SQLite database when DB_Helper is constructed. If no current database file
 * exists, it adopts a legacy one. It then either creates every table for a new database or
 * upgrades an older schema step by step, and records the new version. The private constructor
 * drives all of this: it reads the target version from App2.config, compares it with the version
 * stored in the database, and calls version-named create, alter and update methods in ascending
 * order. The string fields hold the SQL: plain CREATE TABLE statements, and rebuild scripts that
 * copy a table to a _TEMP table, drop it, recreate it and copy the listed columns back. Most steps
 * catch their own errors; file operations fail silently and schema failures are logged through
 * Utils.LogFile.
 */
using Finisar.SQLite;
using SHIELD;
using SHIELD.Helpers;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Text;
using System.Configuration;
using System.Management;

namespace PELRARA
{
    partial class DB_Helper
    {
        #region Initialize DB
        /// <summary>
        /// Because it is private, the constructor can only run from inside DB_Helper. Field
        /// initializers such as ConnectionString and appVersion run before this body, so they are
        /// already set when the steps below use them. The body has three phases in a fixed order.
        /// First it places a database file at DB_NAME, adopting a legacy file if needed. Then it
        /// creates or upgrades the schema, depending on whether that file existed. Finally it loads
        /// the MAC-address flag into Utils and calls LockDb.
        /// </summary>
        private DB_Helper()
        {
            // Backups go into an ispw_backups folder under localAppData. The same path is reused
            // for the legacy-file backups and for the copy taken before an upgrade.
            string backupsDirPath = System.IO.Path.Combine(localAppData, "ispw_backups");

            /**
             * Create backups directory if it does not exists
             */
            try
            {
                // Failures to create the folder are ignored. If the folder is missing, each later
                // File.Copy into it throws and is swallowed by its own catch, so backups are
                // skipped rather than blocking startup.
                if (!System.IO.Directory.Exists(backupsDirPath))
                    System.IO.Directory.CreateDirectory(backupsDirPath);
            }
            catch (Exception)
            {

            }

            // An existing file at DB_NAME wins: the empty branch means neither legacy file is
            // touched, even if one is also present. Only when DB_NAME is absent is ispw_DB tried
            // first, then SHIELD_METADATA_DB.
            if (System.IO.File.Exists(DB_NAME))
            {
            }
            /**
             * Back up ispw if present to ispw_backups folder and move it to the current database
             */
            else if (System.IO.File.Exists(ispw_DB))
            {
                // The legacy file is copied before it is moved, so a copy survives in the backup
                // folder after the move takes the file away from its old location.
                try
                {
                    // With AppDisplayName "X" the backup is ispw_backups\ispw_before_X.db.
                    // Overwrite is true, so a later run replaces an earlier backup of the same
                    // name.
                    string oldFile = System.IO.Path.Combine(backupsDirPath, "ispw_before_" + AppDisplayName + ".db");
                    System.IO.File.Copy(ispw_DB, oldFile, true);
                    // The move renames the legacy file to DB_NAME, so it becomes the current
                    // database. If the backup copy above threw, the move never happens and the
                    // catch below takes over.
                    System.IO.File.Move(ispw_DB, DB_NAME);
                }
                catch (Exception e)
                {
                    // This is the fallback when the backup copy or the move threw. The legacy file
                    // is copied into place, and the original stays where it was. A failure here is
                    // ignored too; the existence check further down then finds no database, and a
                    // fresh one is built.
                    try
                    {
                        // Copies only when DB_NAME is still absent, so an existing file there is
                        // never overwritten.
                        if (!System.IO.File.Exists(DB_NAME))
                            System.IO.File.Copy(ispw_DB, DB_NAME, true);
                    }
                    catch (Exception)
                    {

                    }
                }

            }
            /**
             * Back up SHIELD_METADATA if present to ispw_backups folder and move it to the current database
             */
            else if (System.IO.File.Exists(SHIELD_METADATA_DB))
            {
                // Same adopt-and-back-up sequence as for ispw_DB, reached only when neither
                // DB_NAME nor ispw_DB exists.
                try
                {
                    // The backup name follows the same pattern with a SHIELD_METADATA_before_
                    // prefix, and an earlier backup of that name is overwritten.
                    string oldFile = System.IO.Path.Combine(backupsDirPath, "SHIELD_METADATA_before_" + AppDisplayName + ".db");
                    System.IO.File.Copy(SHIELD_METADATA_DB, oldFile, true);
                    System.IO.File.Move(SHIELD_METADATA_DB, DB_NAME);
                }
                catch (Exception)
                {
                    // Same fallback as above: if the backup or the move failed, the legacy file is
                    // copied to DB_NAME and left in place.
                    try
                    {
                        // The existence check keeps an existing DB_NAME from being overwritten by
                        // the fallback copy.
                        if (!System.IO.File.Exists(DB_NAME))
                            System.IO.File.Copy(SHIELD_METADATA_DB, DB_NAME, true);
                    }
                    catch (Exception)
                    {

                    }
                }
            }

            // The file is checked again after the adoption attempts. An adopted legacy file
            // therefore counts as an existing database and goes through the upgrade path instead
            // of fresh creation.
            bool isDBExists = System.IO.File.Exists(DB_NAME);

            // The target version comes from the AppVersion key of App2.config and is parsed with
            // the invariant culture, so "2.6" reads as 2.6 even where a comma is the decimal
            // separator. This line is outside any try, so a value that cannot be parsed as a
            // number throws out of the constructor before any schema work.
            appVersion = (float)Convert.ToDouble(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AppVersion"), CultureInfo.InvariantCulture);

            // For a new database: create the empty file, then run every createTables_* step in
            // version order, seeding the metadata along the way.
            if (!isDBExists)
            {
                try
                {
                    // Opening a connection with ConnectionString, which sets New=True, makes the
                    // provider create the database file. The connection is closed straight away
                    // and used for nothing else.
                    SQLiteConnection m_dbConnection = null;
                    try
                    {
                        // A failure to open is swallowed here, and the finally block below still
                        // runs.
                        try
                        {
                            m_dbConnection = new SQLiteConnection(ConnectionString);
                            // No further work is done on this connection; opening it is enough to
                            // bring the file into existence.
                            m_dbConnection.Open();
                        }
                        catch (Exception)
                        {

                        }
                    }
                    finally
                    {
                        // Closed in the finally whether or not the open succeeded, and the local
                        // reference is cleared.
                        m_dbConnection.Close();
                        m_dbConnection = null;
                    }
                    // The create steps run in the same ascending version order as the upgrade
                    // branch below.
                    createTables();
                    createTables_1_26();
                    
                    createTables_1_60();

                    createTables_1_81();

                    createTables_1_87();
                    // Seeded right after createTables_1_87, the same position the upgrade branch
                    // uses in its 1.87 block. The row records the current appVersion, marks the
                    // device enabled and leaves DeviceConnectedToServerOn null.
                    SeedMetaData(new TBL_METADATA() { AppVersion = appVersion, IsDeviceEnabled = true, DeviceConnectedToServerOn = null });
                    createTables_1_89();
                    // A new database starts with the local MAC-address flag set to true, whereas
                    // the upgrade branch runs updateMacAddressOldWithNew_1_94 when it passes 1.94.
                    // The flag is read back into Utils at the end of the constructor.
                    this.setIsLocalMacAddressUpdated(true);
                    createTables_2_2();
                    createTables_2_3();
                    createTables_2_6();
                    // The fresh path calls none of the UpdateTableDefinitions_* or addColumn_*
                    // steps. Of the upgrade-only helpers, only this online-package step also runs
                    // here, as it does in the 3.1 upgrade block.
                    fnOnlinePackage_AddColumn_DownloadAndStreamAllowed();
                }
                catch (Exception e)
                {
                    // An exception from any create step stops the remaining steps and is logged,
                    // which can leave a partly built schema. The constructor then carries on to
                    // its final steps.
                    Utils.LogFile(e.Message, e.ToString(), "");
                }
            }
            else
            {
                // For an existing database: read the stored version, back the file up, then apply
                // only the steps newer than that version.
                try
                {
                    // The stored version stays 0 if reading it throws. With 0, every threshold
                    // check below is true, so every upgrade step runs against the existing
                    // database, from createTables_1_26 through the 3.1 block.
                    float dbVersion = 0;
                    try
                    {
                        // The stored version comes from GetAppVersion, and any exception from it
                        // is discarded.
                        dbVersion = GetAppVersion();
                    }
                    catch (Exception e)
                    {

                    }

                    // The upgrade runs only when the stored version is older than the configured
                    // one. An equal or newer stored version skips everything, including
                    // UpdateAppVersion.
                    if (dbVersion < appVersion)
                    {
                        try
                        {
                            // The backup is taken before any schema change and named with the old
                            // version. With AppDisplayName "X" and dbVersion 1.94 it is
                            // ispw_X1.94.db, because float ToString uses the current culture. A
                            // failed copy is ignored and the upgrade continues without a backup.
                            string oldFile = System.IO.Path.Combine(backupsDirPath, "ispw_" + AppDisplayName + dbVersion.ToString() + ".db");
                            // Overwrite is allowed, so upgrading twice from the same stored
                            // version keeps only the latest copy.
                            System.IO.File.Copy(DB_NAME, oldFile, true);
                        }
                        catch (Exception) { }

                        // Each block runs when the stored version is below its threshold, and the
                        // blocks are checked in ascending order, so an old database passes through
                        // every later step. For example, a dbVersion of 1.85 skips the blocks up
                        // to 1.83 and runs every block from 1.86 through 3.1. That adds OpenLimit
                        // before the 1.93 step copies it into OriginalOpenLimit.
                        if (1.26f > dbVersion)
                        {
                            createTables_1_26();
                        }

                        // The literal 1.6f equals 1.60. A stored 1.6 skips this block, while a
                        // stored 1.5 runs both calls, the definition update first and then
                        // createTables_1_60.
                        if (1.6f > dbVersion)
                        {
                            UpdateTableDefinitions_1_60();
                            createTables_1_60();
                        }

                        if (1.8f > dbVersion)
                        {
                            UpdateTableDefinitions_1_80();
                        }

                        if (1.81f > dbVersion)
                        {
                            createTables_1_81();
                        }

                        if (1.83f > dbVersion)
                        {
                            UpdateTableDefinitions_1_83();
                        }
                        if (1.86f > dbVersion)
                        {
                            addColumn_OpenLimit_Package_1_86();
                        }
                        if (1.87f > dbVersion)
                        {
                            createTables_1_87();
                            // The metadata row is seeded when crossing 1.87, right after
                            // createTables_1_87, with the same values a new database receives.
                            SeedMetaData(new TBL_METADATA() { AppVersion = appVersion, IsDeviceEnabled = true, DeviceConnectedToServerOn = null });
                        }
                        if (1.88f > dbVersion)
                        {
                            addColumn_Token_LicenseEnabled_1_88();
                        }
                        if (1.89f > dbVersion)
                        {
                            createTables_1_89();
                        }
                        if (1.91f > dbVersion)
                        {
                            addColumn_METADATA_lastSyncdates_1_91();
                        }

                        if (1.93f > dbVersion)
                        {
                            // updateOpenLimitFromConfig_1_93 runs before the OriginalOpenLimit
                            // rebuild. That rebuild's insert copies OpenLimit into both OpenLimit
                            // and OriginalOpenLimit, so the new column starts with the values just
                            // set.
                            updateOpenLimitFromConfig_1_93();
                            addColumn_OriginalOpenLimit_Package_1_93();
                        }
                        if (1.94f > dbVersion)
                        {
                            // The IsMacAddressUpdated column is added before
                            // updateMacAddressOldWithNew_1_94 runs, since that update comes second
                            // in the block.
                            addColumns_METADATA_IsMacAddressUpdated_1_94();
                            updateMacAddressOldWithNew_1_94();
                        }
                        if (1.96f > dbVersion)
                        {
                            // The server address and port come from App2.config. Convert.ToInt32
                            // throws on a non-numeric port; the outer catch logs it, and the
                            // upgrade ends there, before UpdateAppVersion.
                            createServerSettings(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "IPAddress"), Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "Port")));
                        }
                        if (1.97f > dbVersion)
                        {
                            // The token table is rebuilt first, then
                            // updatePackageIDForSingularTokenPackage_1_97 fills the package IDs
                            // that the rebuild leaves at their defaults.
                            addColumns_TOKENS_TABLE_ID_PackageID_1_97();
                            updatePackageIDForSingularTokenPackage_1_97();
                        }

                        if (2f > dbVersion)
                        {
                            addColumns_METADATA_HDMI_VGA_Enabled_Max_Screen_Size_2_0();
                        }
                        if (2.1f > dbVersion)
                        {
                            // Version 2.1 changes no tables; it rewrites values under the app's
                            // registry key instead. Every failure inside is swallowed, so the
                            // later blocks still run.
                            try
                            {
                                // test mode attempted count resetting since it is assumed to be very low
                                // ApExdt and IntAcessDt date format is changed
                                string registryKeyName = ConfigurationManager.AppSettings.Get("RegSubkey");
                                // The subkey name comes from the RegSubkey app setting and is
                                // opened under HKEY_CURRENT_USER with write access. OpenSubKey
                                // returns null when the key does not exist.
                                var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKeyName, true);
                                if (key != null)
                                {
                                    try
                                    {
                                        // The value named c is reset to 0 only when it already
                                        // exists; it is never created here.
                                        if (key.GetValue("c") != null)
                                            key.SetValue("c", 0);
                                    }
                                    catch (Exception) { }
                                    // Each value has its own try, so one that fails to decrypt or
                                    // parse keeps its old content while the others are still
                                    // converted.
                                    try
                                    {
                                        if (key.GetValue("ApExdt") != null)
                                        {
                                            // The stored value is decrypted with Utils.Decrypt and
                                            // must match yyyy-MM-dd exactly, read with the
                                            // invariant culture. Anything else throws into the
                                            // catch, and the value is left as it was.
                                            var dtApExDate = DateTime.ParseExact(Utils.Decrypt(key.GetValue("ApExdt").ToString().Trim()), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                            // The date is re-encoded as month/day/year with a
                                            // 12-hour time, so a parsed date with no time renders
                                            // as 12:00:00 followed by the culture's AM designator.
                                            // In a custom format string "/" stands for the current
                                            // culture's date separator, so the Replace turns a
                                            // dash separator back into slashes before
                                            // Utils.Encrypt runs.
                                            key.SetValue("ApExdt", Utils.Encrypt(dtApExDate.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                        }
                                    }
                                    catch (Exception) { }
                                    try
                                    {
                                        // Same decrypt, parse and re-encode sequence as for
                                        // ApExdt, applied to IntAcessDt.
                                        if (key.GetValue("IntAcessDt") != null)
                                        {
                                            var dtIntAccess = DateTime.ParseExact(Utils.Decrypt(key.GetValue("IntAcessDt").ToString().Trim()), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                                            // As above: month/day/year with a 12-hour time, with
                                            // dashes turned back into slashes, then encrypted and
                                            // written under the same name.
                                            key.SetValue("IntAcessDt", Utils.Encrypt(dtIntAccess.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                // Close runs for a key that was found. When OpenSubKey returned
                                // null, this call throws and the catch below absorbs it, so the
                                // 2.1 block does nothing.
                                key.Close();
                            }
                            catch (Exception) { }
                        }
                        if (2.2f > dbVersion)
                        {
                            // Each metadata rebuild copies the columns added by the steps before
                            // it. The 2.2 script selects the HDMI_VGA_Enabled and Max_Screen_Size
                            // columns, which the 2.0 block adds.
                            addColumns_METADATA_Last_PlayerParams_LiveStream_SyncedOn_2_2();
                            createTables_2_2();
                        }
                        if (2.3f > dbVersion)
                        {
                            addColumns_METADATA_Last_ScreenCaptureApps_SyncedOn_2_3();
                            createTables_2_3();
                        }
                        if (2.6f > dbVersion)
                        {
                            createTables_2_6();
                        }
                        if (3.1f > dbVersion)
                        {
                            // The media rebuild inserts 0 as the package ID of every copied row,
                            // so updatePackageIDForMediaBasedOnToken_3_1 must follow it to fill in
                            // the real IDs.
                            fnMedia_removePK_filename_addColumn_PackageID();
                            updatePackageIDForMediaBasedOnToken_3_1();
                            fnOnlinePackage_AddColumn_DownloadAndStreamAllowed();
                        }

                        // Reached only if no exception escaped a step above. It writes the
                        // configured version so the next start skips the upgrade. After an escaped
                        // exception the stored version stays old, so the next start reruns every
                        // block above that version, including blocks already applied.
                        UpdateAppVersion(new TBL_METADATA() { AppVersion = appVersion });
                    }
                }
                catch (Exception e)
                {
                    // Upgrade failures are logged with the message and the full exception text;
                    // the constructor then goes on to the final steps.
                    Utils.LogFile(e.Message, e.ToString(), "");
                }
            }

            try
            {
                // Refreshes the shared Utils.IsLocalMacAddressUpdated flag from the database after
                // either path. If the read fails, the flag keeps the value it already had.
                Utils.IsLocalMacAddressUpdated = getIsLocalMacAddressUpdated();
            }
            catch (Exception) { }

            // Runs last on every path that gets this far, after the schema work has either
            // finished or failed and been logged.
            SHIELD.Helpers.AppSettings.LockDb(DB_NAME);

        }


        /// <summary>
        /// The configured version, parsed in the constructor. It is 0 until then; afterwards it is
        /// compared with the stored version and written by SeedMetaData and UpdateAppVersion.
        /// </summary>
        private float appVersion = 0;



        #endregion

        #region Metadata Table definition
        #region createTable

        /// <summary>
        /// Used for the first open of a new database, where New=True makes the provider create the
        /// file. UTF8Encoding=True selects UTF-8 for stored text.
        /// </summary>
        string ConnectionString = "Data Source = " + DB_NAME + "; New=True;Version=1;UTF8Encoding=True;";
        /// <summary>
        /// Same settings with New=false, for opening a database file that already exists.
        /// </summary>
        string ConnectionString2 = "Data Source = " + DB_NAME + ";New=false;Version=1;UTF8Encoding=True;";


        /// <summary>
        /// The IP address is the primary key, so the table holds at most one row per address and a
        /// second insert of the same address fails. createServerSettings fills it from App2.config
        /// in the 1.96 upgrade.
        /// </summary>
        string createServerSettingsTable = "create table " + SERVER_SETTINGS_TABLE_NAME + " ( " + SHIELD.ServerSettings.COLUMN_NAMES.IP_ADDRESS + " TEXT PRIMARY KEY, " + SHIELD.ServerSettings.COLUMN_NAMES.PORT + " INTEGER)";

        /// <summary>
        /// ID is an INTEGER PRIMARY KEY, which SQLite treats as the rowid and fills automatically
        /// when it is omitted. Email and mobile number are UNIQUE, but SQLite still allows several
        /// rows where they are NULL.
        /// </summary>
        string createStudentProfileTable = "create table " + PROFILE_TABLE_NAME + "(" + StudentProfile.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " + StudentProfile.COLUMN_NAMES.LOGIN_ID + " TEXT, " + StudentProfile.COLUMN_NAMES.NAME + " TEXT, " + StudentProfile.COLUMN_NAMES.EMAIL_ID + " TEXT UNIQUE, " + StudentProfile.COLUMN_NAMES.MOBILE_NUM + " TEXT UNIQUE, " + StudentProfile.COLUMN_NAMES.PICTURE_PATH + " TEXT, " + StudentProfile.COLUMN_NAMES.PASSWORD + " TEXT)";

        /// <summary>
        /// Keyed by package name, so each package has a single copy-status row, and inserting the
        /// same name twice fails.
        /// </summary>
        string createCopyStatusTable = "create table " + TBL_COPY_STATUS + " ( "
                                                                                       + CopyStatus.COLUMN_NAMES.PKG_NAME + " TEXT PRIMARY KEY, "
                                                                                       + CopyStatus.COLUMN_NAMES.PKG_PATH + " TEXT, "
                                                                                       + CopyStatus.COLUMN_NAMES.STATUS + " INTEGER)";


        #region create tables 1.26

        /// <summary>
        /// Ranks per competition. UpdatedOn is a REAL with a fixed numeric default, applied to any
        /// row inserted without it.
        /// </summary>
        string createCOMPETITION_RANKS_TABLE = "CREATE TABLE " + sCOMPETITION_RANKS_TABLE + " ( " +
                COMPETITION_RANKS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                COMPETITION_RANKS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                COMPETITION_RANKS_TABLE.COLUMN_NAMES.NumOfParticipants + " INTEGER, " +
                COMPETITION_RANKS_TABLE.COLUMN_NAMES.Rank + " INTEGER, " +
                COMPETITION_RANKS_TABLE.COLUMN_NAMES.UpdatedOn + " REAL DEFAULT 1501659534751 )";


        /// <summary>
        /// Id is NOT NULL but not a key, so duplicate option ids are allowed. The Value column is
        /// written as a literal rather than taken from COLUMN_NAMES. SQLite enforces the foreign
        /// key to the question bank only when foreign_keys is switched on for the connection.
        /// </summary>
        string createQUESTION_OPTIONS_TABLE = "CREATE TABLE " + sQUESTION_OPTIONS_TABLE + " ( " +
                QUESTION_OPTIONS_TABLE.COLUMN_NAMES.Id + " INTEGER NOT NULL, " +
                QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + " INTEGER, Value TEXT, " +
                QUESTION_OPTIONS_TABLE.COLUMN_NAMES.IsOptionImage + " BOOLEAN, " +
                QUESTION_OPTIONS_TABLE.COLUMN_NAMES.ImagePath + " TEXT, FOREIGN KEY(" + QUESTION_OPTIONS_TABLE.COLUMN_NAMES.QuestionID + ") REFERENCES " +
                sQUESTION_BANK_TABLE + "(" + QUESTION_BANK_TABLE.COLUMN_NAMES.ID + ")  )";

        #region "GCM_SUBSCRIBED_TOPIC"

        /// <summary>
        /// Topic names must be present and distinct, so subscribing the same topic twice fails on
        /// the UNIQUE constraint.
        /// </summary>
        string createGCM_SUBSCRIBED_TOPIC_TABLE = "CREATE TABLE " + sGCM_SUBSCRIBED_TOPIC_TABLE + " (" +
                GCM_SUBSCRIBED_TOPIC_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                GCM_SUBSCRIBED_TOPIC_TABLE.COLUMN_NAMES.Topic + " TEXT UNIQUE NOT NULL)";
        #endregion

        /// <summary>
        /// The mark columns are TEXT defaulting to the string '0', so readers must convert them to
        /// use them as numbers. Each topic can reference both a competition and a subject.
        /// </summary>
        string createTOPICS_TABLE = "CREATE TABLE " + sTOPICS_TABLE + "(" +
                TOPICS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                TOPICS_TABLE.COLUMN_NAMES.Name + " TEXT NOT NULL, " +
                TOPICS_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                TOPICS_TABLE.COLUMN_NAMES.SubjectID + " INTEGER, " +
                TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                TOPICS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0', FOREIGN KEY(" +
                TOPICS_TABLE.COLUMN_NAMES.CompetitionID + ") REFERENCES " +
                sCOMPETITION_TABLE + "(" + COMPETITION_TABLE.COLUMN_NAMES.ID + "), FOREIGN KEY(" +
                TOPICS_TABLE.COLUMN_NAMES.SubjectID + ") REFERENCES " +
                sSUBJECTS_TABLE + "(" + SUBJECTS_TABLE.COLUMN_NAMES.ID + ") )";

        /// <summary>
        /// Places a question within a company, competition, subject, topic and subtopic. Only the
        /// question, company and competition columns carry foreign keys; the subject, topic and
        /// subtopic ids are plain integers.
        /// </summary>
        string createHIERARCHY_TABLE = "CREATE TABLE " + sHIERARCHY_TABLE + "(" +
                HIERARCHY_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + " INTEGER, " +
                HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + " INTEGER, " +
                HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                HIERARCHY_TABLE.COLUMN_NAMES.SubjectID + " INTEGER, " +
                HIERARCHY_TABLE.COLUMN_NAMES.TopicID + " INTEGER, " +
                HIERARCHY_TABLE.COLUMN_NAMES.SubTopicID + " INTEGER, FOREIGN KEY(" +
                HIERARCHY_TABLE.COLUMN_NAMES.QuestionID + ") REFERENCES " +
                sQUESTION_BANK_TABLE + "(" + QUESTION_BANK_TABLE.COLUMN_NAMES.ID + "), FOREIGN KEY(" +
                HIERARCHY_TABLE.COLUMN_NAMES.CompanyID + ") REFERENCES " +
                sCOMPANY_TABLE + "(" + COMPANY_TABLE.COLUMN_NAMES.ID + "), FOREIGN KEY(" +
                HIERARCHY_TABLE.COLUMN_NAMES.CompetitionID + ") REFERENCES " +
                sCOMPETITION_TABLE + "(" + COMPETITION_TABLE.COLUMN_NAMES.ID + ")  )";

        /// <summary>
        /// Path is NOT NULL and UNIQUE, so there is one row per test path and a second insert of
        /// the same path fails. Status and PausedState default to 1, and the score and counts
        /// default to 0. RemainingTime has no default and stays NULL until it is set.
        /// </summary>
        string createTESTS_TABLE = "CREATE TABLE " + sTESTS_TABLE + " ( " +
               TESTS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
               TESTS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
               TESTS_TABLE.COLUMN_NAMES.Path + " TEXT NOT NULL UNIQUE, " +
               TESTS_TABLE.COLUMN_NAMES.Status + " INTEGER DEFAULT 1, " +
               TESTS_TABLE.COLUMN_NAMES.PausedState + " INTEGER DEFAULT 1, " +
               TESTS_TABLE.COLUMN_NAMES.RemainingTime + " INTEGER, " +
               TESTS_TABLE.COLUMN_NAMES.Score + "  REAL DEFAULT 0, " +
               TESTS_TABLE.COLUMN_NAMES.TotalMarks + " INTEGER DEFAULT 0, " +
               TESTS_TABLE.COLUMN_NAMES.AttemptedCount + " INTEGER DEFAULT 0 )";

        /// <summary>
        /// Holds each question of a test with the user's answer. Rows point to their test through
        /// TestID, and Status defaults to 1.
        /// </summary>
        string createQUESTIONS_TABLE = "CREATE TABLE " + sQUESTIONS_TABLE + " ( " +
            QUESTIONS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY , " +
            QUESTIONS_TABLE.COLUMN_NAMES.Question + " TEXT, " +
            QUESTIONS_TABLE.COLUMN_NAMES.QuestionNumber + " INTEGER, " +
            QUESTIONS_TABLE.COLUMN_NAMES.UserAnswer + " TEXT, " +
            QUESTIONS_TABLE.COLUMN_NAMES.UserAnswerValue + " TEXT, " +
            QUESTIONS_TABLE.COLUMN_NAMES.Status + " INTEGER DEFAULT 1, " +
            QUESTIONS_TABLE.COLUMN_NAMES.TestID + " INTEGER, FOREIGN KEY(" + QUESTIONS_TABLE.COLUMN_NAMES.TestID +
            ") REFERENCES " + sTESTS_TABLE + "(" + TESTS_TABLE.COLUMN_NAMES.ID + ") )";

        /// <summary>
        /// One row per recorded attempt. Every column except IsSubmittedToServer is required, and
        /// that flag starts at 0. The date and time of the attempt are stored as TEXT.
        /// </summary>
        string createTESTS_SCORES_TABLE = "CREATE TABLE " + sTESTS_SCORES_TABLE + " ( " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY , " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.TestID + " INTEGER NOT NULL, " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.StudentLoginID + " TEXT NOT NULL, " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.Score + " REAL NOT NULL, " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.TEST_MODE + " INTEGER NOT NULL, " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.TestTakenDateTime + " TEXT NOT NULL, " +
            TESTS_SCORES_TABLE.COLUMN_NAMES.IsSubmittedToServer + " INTEGER DEFAULT 0, FOREIGN KEY(" + TESTS_SCORES_TABLE.COLUMN_NAMES.TestID +
            ") REFERENCES " + sTESTS_TABLE + "(" + TESTS_TABLE.COLUMN_NAMES.ID + ") )";



        /// <summary>
        /// PackageID is required, and each count and upgrade column for media, tests, hierarchy and
        /// question bank defaults to 0. The foreign key is declared on the ID column and points at
        /// the imported-packages ID.
        /// </summary>
        string create_TBL_UPGRADE_HISTORY = "CREATE TABLE " + sTBL_UPGRADE_HISTORY + " ( " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY , " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.PackageID + " INTEGER NOT NULL, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.UpgradedOn + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.media + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.mediaUpgrade + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.Tests + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.TestsUpgrade + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.Hierarchy + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.HierarchyUpgrade + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.QuestionBank + " INTEGER DEFAULT 0, " +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.QuestionBankUpgrade + " INTEGER DEFAULT 0, FOREIGN KEY(" +
                SHIELD.Helpers.TBL_UPGRADE_HISTORY.COLUMN_NAMES.ID + ") REFERENCES " +
                IMPORTED_PACKAGES_TABLE_NAME + "(" + Package.COLUMN_NAMES.ID + ") )";

        #endregion

        #region alter_tables_1.6

        /// <summary>
        /// Every script below follows this rebuild pattern. It copies the table to
        /// &lt;name&gt;_TEMP with CREATE TABLE AS SELECT, drops the original, recreates it from the
        /// shared create statement (here createTokensTable), inserts the listed columns back and
        /// drops the temp table. SQLite's ALTER TABLE cannot drop constraints or change column
        /// types, hence the full rebuild. Columns that are not listed take the new definition's
        /// defaults, and a leftover _TEMP table makes the first statement fail. This script keeps
        /// only the token and security key.
        /// </summary>
        string addColumn_ActivationCode_Token = "CREATE TABLE " + TOKENS_TABLE_NAME + "_TEMP AS SELECT * FROM " + TOKENS_TABLE_NAME + "; DROP TABLE " + TOKENS_TABLE_NAME +
                    "; " + createTokensTable + ";INSERT INTO " + TOKENS_TABLE_NAME +
                    " (" + Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + ") SELECT " +
                    Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + " FROM " + TOKENS_TABLE_NAME + "_TEMP; DROP TABLE " + TOKENS_TABLE_NAME + "_TEMP;";

        #endregion
        #endregion

        #region upgrade functions        
        /// <summary>
        /// Recreates the question bank from createQUESTION_BANK_TABLE, taking on whatever column
        /// types that statement declares, and copies all 17 named columns by position. The insert
        /// and select lists must stay in the same order, or values land in the wrong columns.
        /// </summary>
        string changeDataTypeQUESTION_BANK_TABLE_Answer = "CREATE TABLE " + sQUESTION_BANK_TABLE + "_TEMP AS SELECT * FROM " + sQUESTION_BANK_TABLE + "; DROP TABLE " + sQUESTION_BANK_TABLE +
                                                           "; " + createQUESTION_BANK_TABLE + ";INSERT INTO " + sQUESTION_BANK_TABLE +
                                                           " (" + QUESTION_BANK_TABLE.COLUMN_NAMES.ID + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Question + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Type + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Year + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + "," +
                                                                  QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID +
                                                                  ") SELECT " + QUESTION_BANK_TABLE.COLUMN_NAMES.ID + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Question + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Type + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Year + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + "," +
                                                                                QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID +
                                                                                " FROM " + sQUESTION_BANK_TABLE + "_TEMP; DROP TABLE " + sQUESTION_BANK_TABLE + "_TEMP;";


        // removed unique case sensitive in the column Name for company,competition,subject and subtopic

        string removeUniqueCOMPANY_TABLE_Name = "CREATE TABLE " + sCOMPANY_TABLE + "_TEMP AS SELECT * FROM " + sCOMPANY_TABLE + "; DROP TABLE " + sCOMPANY_TABLE +
                                                           "; " + createCOMPANY_TABLE + ";INSERT INTO " + sCOMPANY_TABLE +
                                                           " (" + COMPANY_TABLE.COLUMN_NAMES.ID + "," +
                                                                  COMPANY_TABLE.COLUMN_NAMES.Name +
                                                                  ") SELECT " + COMPANY_TABLE.COLUMN_NAMES.ID + "," +
                                                                        COMPANY_TABLE.COLUMN_NAMES.Name +
                                                                                " FROM " + sCOMPANY_TABLE + "_TEMP; DROP TABLE " + sCOMPANY_TABLE + "_TEMP;";


        /// <summary>
        /// Same rebuild for competitions, copying five columns: ID, Name, CompanyID, AttemptedMarks
        /// and MarksGained. The constraints afterwards are whatever createCOMPETITION_TABLE
        /// declares, and copied rows that break them make the insert fail.
        /// </summary>
        string removeUniqueDataTypeCOMPETITION_TABLE_Name = "CREATE TABLE " + sCOMPETITION_TABLE + "_TEMP AS SELECT * FROM " + sCOMPETITION_TABLE + "; DROP TABLE " + sCOMPETITION_TABLE +
                                                           "; " + createCOMPETITION_TABLE + ";INSERT INTO " + sCOMPETITION_TABLE +
                                                           " (" + COMPETITION_TABLE.COLUMN_NAMES.ID + "," +
                                                                  COMPETITION_TABLE.COLUMN_NAMES.Name + "," +
                                                                  COMPETITION_TABLE.COLUMN_NAMES.CompanyID + "," +
                                                                    COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                  COMPETITION_TABLE.COLUMN_NAMES.MarksGained +
                                                                  ") SELECT " + COMPETITION_TABLE.COLUMN_NAMES.ID + "," +
                                                                            COMPETITION_TABLE.COLUMN_NAMES.Name + "," +
                                                                                COMPETITION_TABLE.COLUMN_NAMES.CompanyID + "," +
                                                                                COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                                COMPETITION_TABLE.COLUMN_NAMES.MarksGained +
                                                                                " FROM " + sCOMPETITION_TABLE + "_TEMP; DROP TABLE " + sCOMPETITION_TABLE + "_TEMP;";


        /// <summary>
        /// Subjects rebuild with the same five-column shape, with CompetitionID in place of
        /// CompanyID.
        /// </summary>
        string removeUniqueSUBJECTS_TABLE_Name = "CREATE TABLE " + sSUBJECTS_TABLE + "_TEMP AS SELECT * FROM " + sSUBJECTS_TABLE + "; DROP TABLE " + sSUBJECTS_TABLE +
                                                           "; " + createSUBJECTS_TABLE + ";INSERT INTO " + sSUBJECTS_TABLE +
                                                           " (" + SUBJECTS_TABLE.COLUMN_NAMES.ID + "," +
                                                                  SUBJECTS_TABLE.COLUMN_NAMES.Name + "," +
                                                                  SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + "," +
                                                                    SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                  SUBJECTS_TABLE.COLUMN_NAMES.MarksGained +
                                                                  ") SELECT " + SUBJECTS_TABLE.COLUMN_NAMES.ID + "," +
                                                                            SUBJECTS_TABLE.COLUMN_NAMES.Name + "," +
                                                                                SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + "," +
                                                                                SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                                SUBJECTS_TABLE.COLUMN_NAMES.MarksGained +
                                                                                " FROM " + sSUBJECTS_TABLE + "_TEMP; DROP TABLE " + sSUBJECTS_TABLE + "_TEMP;";



        /// <summary>
        /// Subtopics rebuild, linked to a topic through TopicID, again copying five columns in the
        /// same order on both sides.
        /// </summary>
        string removeUniqueSUB_TOPICS_TABLE_Name = "CREATE TABLE " + sSUB_TOPICS_TABLE + "_TEMP AS SELECT * FROM " + sSUB_TOPICS_TABLE + "; DROP TABLE " + sSUB_TOPICS_TABLE +
                                                           "; " + createSUB_TOPICS_TABLE + ";INSERT INTO " + sSUB_TOPICS_TABLE +
                                                           " (" + SUB_TOPICS_TABLE.COLUMN_NAMES.ID + "," +
                                                                  SUB_TOPICS_TABLE.COLUMN_NAMES.Name + "," +
                                                                  SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + "," +
                                                                  SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                  SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained +
                                                                  ") SELECT " + SUB_TOPICS_TABLE.COLUMN_NAMES.ID + "," +
                                                                            SUB_TOPICS_TABLE.COLUMN_NAMES.Name + "," +
                                                                            SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + "," +
                                                                            SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + "," +
                                                                            SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained +
                                                                                " FROM " + sSUB_TOPICS_TABLE + "_TEMP; DROP TABLE " + sSUB_TOPICS_TABLE + "_TEMP;";



        /// <summary>
        /// Token rebuild copying the token, security key and activation code, so the activation
        /// code added by the 1.6 script carries over. The 1.86 package and 1.88 token scripts that
        /// follow use the same pattern. The 1.88 script copies these same three columns, so the
        /// license-enabled column starts from its default.
        /// </summary>
        string removePKTOKENS_TABLE_NAME = "CREATE TABLE " + TOKENS_TABLE_NAME + "_TEMP AS SELECT * FROM " + TOKENS_TABLE_NAME + "; DROP TABLE " + TOKENS_TABLE_NAME +
                    "; " + createTokensTable + ";INSERT INTO " + TOKENS_TABLE_NAME +
                    " (" + Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + ") SELECT " +
                    Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + "_TEMP; DROP TABLE " + TOKENS_TABLE_NAME + "_TEMP;";


        //1.86 add column Openlimit to limit the attempts for the tests
        string addColumn_OpenLimit_Package = "CREATE TABLE " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP AS SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + "; DROP TABLE " + IMPORTED_PACKAGES_TABLE_NAME +
                    "; " + createImportedPackagesTable + ";INSERT INTO " + IMPORTED_PACKAGES_TABLE_NAME +
                    " (" + Package.COLUMN_NAMES.ID + "," +
                    Package.COLUMN_NAMES.NAME + "," +
                    Package.COLUMN_NAMES.PATH + "," +
                    Package.COLUMN_NAMES.ADDED_ON + "," +
                    Package.COLUMN_NAMES.CID + "," +
                    Package.COLUMN_NAMES.START_DATE + "," +
                    Package.COLUMN_NAMES.EXPIRY_DATE + "," +
                    Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + "," +
                    Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + ") SELECT " +
                    Package.COLUMN_NAMES.ID + "," +
                    Package.COLUMN_NAMES.NAME + "," +
                    Package.COLUMN_NAMES.PATH + "," +
                    Package.COLUMN_NAMES.ADDED_ON + "," +
                    Package.COLUMN_NAMES.CID + "," +
                    Package.COLUMN_NAMES.START_DATE + "," +
                    Package.COLUMN_NAMES.EXPIRY_DATE + "," +
                    Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + "," +
                    Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP; DROP TABLE " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP;";

        //1.88 add column License enabled in table Token
        string addColumn_Token_LicenseEnabled = "CREATE TABLE " + TOKENS_TABLE_NAME + "_TEMP AS SELECT * FROM " + TOKENS_TABLE_NAME + "; DROP TABLE " + TOKENS_TABLE_NAME +
                    "; " + createTokensTable + ";INSERT INTO " + TOKENS_TABLE_NAME +
                    " (" + Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + ") SELECT " +
                    Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + " FROM " + TOKENS_TABLE_NAME + "_TEMP; DROP TABLE " + TOKENS_TABLE_NAME + "_TEMP;";

        //1.91 add lastUploadDate and lastDownload Date columns in metadata
        string addColumn_METADATA_lastSyncdates = "CREATE TABLE " + sTBL_METADATA + "_TEMP AS SELECT * FROM " + sTBL_METADATA + "; DROP TABLE " + sTBL_METADATA +
                    "; " + createTBL_METADATA + ";INSERT INTO " + sTBL_METADATA +
                    " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + ") SELECT " +
                    TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " FROM " +
                    sTBL_METADATA + "_TEMP; DROP TABLE " + sTBL_METADATA + "_TEMP;";

        //1.93
        //add new column originalopenlimit and copy the data from openlimit to originalopenlimit column
        string addColumn_OriginalOpenLimit_Package = "CREATE TABLE " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP AS SELECT * FROM " + IMPORTED_PACKAGES_TABLE_NAME + "; DROP TABLE " + IMPORTED_PACKAGES_TABLE_NAME +
                    "; " + createImportedPackagesTable + ";INSERT INTO " + IMPORTED_PACKAGES_TABLE_NAME +
                    " (" + Package.COLUMN_NAMES.ID + "," +
                    Package.COLUMN_NAMES.NAME + "," +
                    Package.COLUMN_NAMES.PATH + "," +
                    Package.COLUMN_NAMES.ADDED_ON + "," +
                    Package.COLUMN_NAMES.CID + "," +
                    Package.COLUMN_NAMES.START_DATE + "," +
                    Package.COLUMN_NAMES.EXPIRY_DATE + "," +
                    Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + "," +
                    Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + "," +
                    Package.COLUMN_NAMES.OpenLimit + "," +
                     Package.COLUMN_NAMES.OriginalOpenLimit + ") SELECT " +
                    Package.COLUMN_NAMES.ID + "," +
                    Package.COLUMN_NAMES.NAME + "," +
                    Package.COLUMN_NAMES.PATH + "," +
                    Package.COLUMN_NAMES.ADDED_ON + "," +
                    Package.COLUMN_NAMES.CID + "," +
                    Package.COLUMN_NAMES.START_DATE + "," +
                    Package.COLUMN_NAMES.EXPIRY_DATE + "," +
                    Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + "," +
                    Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + "," +
                    Package.COLUMN_NAMES.OpenLimit + "," +
                    Package.COLUMN_NAMES.OpenLimit + " FROM " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP; DROP TABLE " + IMPORTED_PACKAGES_TABLE_NAME + "_TEMP;";

        //1.94
        string addColumns_METADATA_IsMacAddressUpdated = "CREATE TABLE " + sTBL_METADATA + "_TEMP AS SELECT * FROM " + sTBL_METADATA + "; DROP TABLE " + sTBL_METADATA +
                    "; " + createTBL_METADATA + ";INSERT INTO " + sTBL_METADATA +
                    " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                            TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                            TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + ") SELECT " +
                    TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " FROM " +
                    sTBL_METADATA + "_TEMP; DROP TABLE " + sTBL_METADATA + "_TEMP;";

        /// <summary>
        /// Copies five token columns; any ID and PackageID columns in createTokensTable start from
        /// their defaults. The 1.97 block therefore runs
        /// updatePackageIDForSingularTokenPackage_1_97 right after this rebuild. The metadata
        /// scripts above grow the same way, copying three columns for 1.91 and five for 1.94. The
        /// 1.93 package script selects OpenLimit twice, so OriginalOpenLimit starts as a copy of
        /// it.
        /// </summary>
        string addColumns_TOKENS_TABLE_ID_PackageID = "CREATE TABLE " + TOKENS_TABLE_NAME + "_TEMP AS SELECT * FROM " + TOKENS_TABLE_NAME + "; DROP TABLE " + TOKENS_TABLE_NAME +
                    "; " + createTokensTable + ";INSERT INTO " + TOKENS_TABLE_NAME +
                    " (" + Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + "," +
                    Token.COLUMN_NAMES.IsLicenseEnabled + "," +
                    Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + ") SELECT " +
                    Token.COLUMN_NAMES.TOKEN + "," +
                    Token.COLUMN_NAMES.SECURITY_KEY + "," +
                    Token.COLUMN_NAMES.ActivationCode + "," +
                    Token.COLUMN_NAMES.IsLicenseEnabled + "," +
                    Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " FROM " + TOKENS_TABLE_NAME + "_TEMP; DROP TABLE " + TOKENS_TABLE_NAME + "_TEMP;";

        //version 2.0
        string addColumns_METADATA_HDMI_VGA_Enabled_Max_Screen_Size = "CREATE TABLE " + sTBL_METADATA + "_TEMP AS SELECT * FROM " + sTBL_METADATA + "; DROP TABLE " + sTBL_METADATA +
                    "; " + createTBL_METADATA + ";INSERT INTO " + sTBL_METADATA +
                    " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                            TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                            TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                            TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + ") SELECT " +
                    TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                    TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + " FROM " +
                    sTBL_METADATA + "_TEMP; DROP TABLE " + sTBL_METADATA + "_TEMP;";

        //2.2
        string addColumns_METADATA_Last_PlayerParams_LiveStream_SyncedOn = "CREATE TABLE " + sTBL_METADATA + "_TEMP AS SELECT * FROM " + sTBL_METADATA + "; DROP TABLE " + sTBL_METADATA +
                    "; " + createTBL_METADATA + ";INSERT INTO " + sTBL_METADATA +
                    " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                            TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                            TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                            TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + "," +
                            TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + "," +
                            TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + ") SELECT " +
                    TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                    TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + "," +
                    TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + "," +
                    TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + " FROM " +
                    sTBL_METADATA + "_TEMP; DROP TABLE " + sTBL_METADATA + "_TEMP;";

        //2.3
        string addColumns_METADATA_Last_ScreenCaptureApps_SyncedOn = "CREATE TABLE " + sTBL_METADATA + "_TEMP AS SELECT * FROM " + sTBL_METADATA + "; DROP TABLE " + sTBL_METADATA +
                    "; " + createTBL_METADATA + ";INSERT INTO " + sTBL_METADATA +
                    " (" + TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                            TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                            TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                            TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                            TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + "," +
                            TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + "," +
                            TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + "," +
                            TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + "," +
                            TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + ") SELECT " +
                    TBL_METADATA.COLUMN_NAMES.AppVersion + "," +
                    TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + "," +
                    TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + "," +
                    TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + "," +
                    TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + "," +
                    TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + "," +
                    TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + "," +
                    TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + "," +
                    TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + " FROM " +
                    sTBL_METADATA + "_TEMP; DROP TABLE " + sTBL_METADATA + "_TEMP;";

        //3.1
        string Media_removePK_filename_addColumn_PackageID = "CREATE TABLE " + MEDIA_TABLE_NAME + "_TEMP AS SELECT * FROM " + MEDIA_TABLE_NAME + "; DROP TABLE " + MEDIA_TABLE_NAME +
                    "; " + createMediaTable + ";INSERT INTO " + MEDIA_TABLE_NAME + " (" +
                                                                 MediaRecord.FILENAME + "," +
                                                                 MediaRecord.KEY + "," +
                                                                 MediaRecord.THUMBNAME + "," +
                                                                 MediaRecord.TOTAL_DURATION + "," +
                                                                 MediaRecord.COMPLETED_DURATION + "," +
                                                                 MediaRecord.REVIEW_COUNT + "," +
                                                                 MediaRecord.NAME + "," +
                                                                 MediaRecord.TOKEN + "," +
                                                                 MediaRecord.ENABLED + "," +
                                                                 MediaRecord.Package_ID + ") SELECT " +
                                                                 MediaRecord.FILENAME + "," +
                                                                 MediaRecord.KEY + "," +
                                                                 MediaRecord.THUMBNAME + "," +
                                                                 MediaRecord.TOTAL_DURATION + "," +
                                                                 MediaRecord.COMPLETED_DURATION + "," +
                                                                 MediaRecord.REVIEW_COUNT + "," +
                                                                 MediaRecord.NAME + "," +
                                                                 MediaRecord.TOKEN + "," +
                                                                 MediaRecord.ENABLED + ",0" + " FROM " +
                    MEDIA_TABLE_NAME + "_TEMP;  DROP TABLE " + MEDIA_TABLE_NAME + "_TEMP;";

        /// <summary>
        /// Unlike the other rebuilds, this one writes the new online-packages definition inline: an
        /// integer Id key followed by fifteen nullable TEXT columns. Only the first fourteen
        /// columns, Id included, are copied back, so IsDownloadAllowed and IsStreamingAllowed are
        /// NULL on every existing row. Of the scripts just above, the metadata rebuilds copy seven,
        /// nine and eleven columns for 2.0, 2.2 and 2.3, and the 3.1 media script inserts 0 as the
        /// Package_ID of every row.
        /// </summary>
        string TBL_ONLINE_PACKAGES_AddColumn_IsStreamAndIsDownload = "Create Table " + sTBL_ONLINE_PACKAGES + "_TEMP AS SELECT * FROM " + sTBL_ONLINE_PACKAGES + "; DROP TABLE " + sTBL_ONLINE_PACKAGES +
                    "; CREATE TABLE " + sTBL_ONLINE_PACKAGES + "(" +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + " INTEGER PRIMARY KEY , " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " TEXT NULL, " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " TEXT NULL , " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed + " TEXT NULL , " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed + " TEXT NULL ); Insert INTO " + sTBL_ONLINE_PACKAGES +
                    "(" + SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + ") Select " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + ", " +
                    SHIELD.Helpers.TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " FROM " + sTBL_ONLINE_PACKAGES + "_TEMP ; DROP TABLE " + sTBL_ONLINE_PACKAGES + "_TEMP";

        #endregion
        #endregion
    }
}
