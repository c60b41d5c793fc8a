using System;
using SHIELD.Helpers;

namespace PELRARA
{
    // DB_Helper's singleton, database file locations, table names and the CREATE TABLE
    // statements (newest column set: the upgrade steps rebuild tables from these strings).
    partial class DB_Helper
    {
        #region Singleton and database files

        private static DB_Helper dbHelper;

        // LocalApplicationData folder of the user; the database and the "ispw_backups" folder live here.
        static readonly string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        // App2.config AppDisplayName: each branded build keeps its own database.
        static readonly string AppDisplayName = AppSettings.GetValueForKey("App2.config", "AppDisplayName");

        // The current database; upgrade backups are named "ispw_" + AppDisplayName + version + ".db".
        public static readonly string DB_NAME = System.IO.Path.Combine(localAppData, "ispw_" + AppDisplayName + ".db");

        // Older databases: the one shared by all builds ("ispw"), and the first one ("SHIELD_METADATA").
        // When DB_NAME is missing, the constructor backs one of them up and moves it to DB_NAME.
        static readonly string ispw_DB = System.IO.Path.Combine(localAppData, "ispw.db");
        static readonly string SHIELD_METADATA_DB = System.IO.Path.Combine(localAppData, "SHIELD_METADATA.db");

        #endregion

        #region Table names

        public const string MEDIA_TABLE_NAME = "MEDIA_TABLE";
        public const string TOKENS_TABLE_NAME = "TOKENS_TABLE";
        public const string IMPORTED_PACKAGES_TABLE_NAME = "IMPORTED_PACKAGES_TABLE";
        public const string PROFILE_TABLE_NAME = "PROFILE_TABLE";
        public const string SERVER_SETTINGS_TABLE_NAME = "SERVER_SETTINGS_TABLE";
        public const string TBL_COPY_STATUS = "TBL_COPY_STATUS";

        public const string sCOMPANY_TABLE = "COMPANY_TABLE";
        public const string sCOMPETITION_TABLE = "COMPETITION_TABLE";
        public const string sCOMPETITION_RANKS_TABLE = "COMPETITION_RANKS_TABLE";
        public const string sSUBJECTS_TABLE = "SUBJECTS_TABLE";
        public const string sTOPICS_TABLE = "TOPICS_TABLE";
        public const string sSUB_TOPICS_TABLE = "SUB_TOPICS_TABLE";
        public const string sHIERARCHY_TABLE = "HIERARCHY_TABLE";
        public const string sQUESTION_BANK_TABLE = "QUESTION_BANK_TABLE";
        public const string sQUESTION_OPTIONS_TABLE = "QUESTION_OPTIONS_TABLE";
        public const string sQUESTIONS_TABLE = "QUESTIONS_TABLE";
        public const string sTESTS_TABLE = "TESTS_TABLE";
        public const string sTESTS_SCORES_TABLE = "TESTS_SCORES_TABLE";
        public const string sGCM_SUBSCRIBED_TOPIC_TABLE = "GCM_SUBSCRIBED_TOPIC_TABLE";
        public const string sTBL_METADATA = "TBL_METADATA";
        public const string sTBL_PACKAGE_PATHS = "TBL_PACKAGE_PATHS";
        public const string sTBL_UPGRADE_HISTORY = "TBL_UPGRADE_HISTORY";
        public const string sTBL_LIVE_STREAM = "TBL_LIVE_STREAM";
        public const string sTBL_SCREEN_CAPTURE_APPS = "TBL_SCREEN_CAPTURE_APPS";
        public const string sTBL_ONLINE_PACKAGES = "TBL_ONLINE_PACKAGES";

        #endregion

        #region CREATE TABLE statements

        // filename is no longer the primary key (3.1); ReviewCount -1 = never read to the end.
        static readonly string createMediaTable = "CREATE TABLE " + MEDIA_TABLE_NAME + " ( " +
                MediaRecord.ID + " INTEGER PRIMARY KEY, " +
                MediaRecord.FILENAME + " TEXT, " +
                MediaRecord.NAME + " TEXT, " +
                MediaRecord.THUMBNAME + " TEXT, " +
                MediaRecord.KEY + " TEXT, " +
                MediaRecord.TOKEN + " TEXT, " +
                MediaRecord.ENABLED + " INTEGER, " +
                MediaRecord.TOTAL_DURATION + " INTEGER, " +
                MediaRecord.COMPLETED_DURATION + " INTEGER, " +
                MediaRecord.REVIEW_COUNT + " INTEGER DEFAULT -1, " +
                MediaRecord.Package_ID + " INTEGER )";

        // One row per activation (the token is not unique since 1.83); IsLicenseEnabled holds 'True'/'False'.
        static readonly string createTokensTable = "CREATE TABLE " + TOKENS_TABLE_NAME + " ( " +
                Token.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                Token.COLUMN_NAMES.TOKEN + " TEXT, " +
                Token.COLUMN_NAMES.SECURITY_KEY + " TEXT, " +
                Token.COLUMN_NAMES.ActivationCode + " TEXT, " +
                Token.COLUMN_NAMES.IsLicenseEnabled + " TEXT DEFAULT 'True', " +
                Token.COLUMN_NAMES.PkgDeviceConnectedToServerOn + " TEXT, " +
                Token.COLUMN_NAMES.PackageID + " INTEGER )";

        // OpenLimit below 0 = not set (1.93 replaces it with App2 OpenLimit); 0 = unlimited.
        static readonly string createImportedPackagesTable = "CREATE TABLE " + IMPORTED_PACKAGES_TABLE_NAME + " ( " +
                Package.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                Package.COLUMN_NAMES.NAME + " TEXT, " +
                Package.COLUMN_NAMES.PATH + " TEXT, " +
                Package.COLUMN_NAMES.ADDED_ON + " TEXT, " +
                Package.COLUMN_NAMES.CID + " TEXT, " +
                Package.COLUMN_NAMES.START_DATE + " TEXT, " +
                Package.COLUMN_NAMES.EXPIRY_DATE + " TEXT, " +
                Package.COLUMN_NAMES.IS_PACKAGE_EXPIRED + " INTEGER DEFAULT 0, " +
                Package.COLUMN_NAMES.IS_QUESTION_BANK_ADDED + " INTEGER DEFAULT 0, " +
                Package.COLUMN_NAMES.OpenLimit + " INTEGER DEFAULT -1, " +
                Package.COLUMN_NAMES.OriginalOpenLimit + " INTEGER DEFAULT -1 )";

        // One row. Booleans are stored as 'True'/'False'; ServerMacAddressUpdateStatus -1 = not asked yet;
        // Max_Screen_Size comes from the server (GetPlayerParameters), 0 until then.
        static readonly string createTBL_METADATA = "CREATE TABLE " + sTBL_METADATA + " ( " +
                TBL_METADATA.COLUMN_NAMES.AppVersion + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.IsDeviceEnabled + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.DeviceConnectedToServerOn + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.LastDataUploadDate + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.LastDataDownloadDate + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.IsLocalMacAddressUpdated + " TEXT DEFAULT 'False', " +
                TBL_METADATA.COLUMN_NAMES.ServerMacAddressUpdateStatus + " INTEGER DEFAULT -1, " +
                TBL_METADATA.COLUMN_NAMES.HDMI_VGA_Enabled + " TEXT DEFAULT 'False', " +
                TBL_METADATA.COLUMN_NAMES.Max_Screen_Size + " INTEGER DEFAULT 0, " +
                TBL_METADATA.COLUMN_NAMES.LastPlayerParamsSyncedOn + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.LastLiveStreamSyncedOn + " TEXT, " +
                TBL_METADATA.COLUMN_NAMES.LastScreenCaptureAppsSyncedOn + " TEXT )";

        // Answer is TEXT since 1.80; booleans are written as 'True'/'False'.
        static readonly string createQUESTION_BANK_TABLE = "CREATE TABLE " + sQUESTION_BANK_TABLE + " ( " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Question + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Type + " INTEGER, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.DifficultyLevel + " INTEGER, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Year + " INTEGER, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.MaxMarks + " REAL, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.NegativeMarks + " REAL, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Answer + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerValue + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Duration + " REAL, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.IsQuestionImage + " BOOLEAN, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.ImagePath + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationHasImage + " BOOLEAN, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanation + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.AnswerExplanationImagePath + " TEXT, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.Enabled + " BOOLEAN, " +
                QUESTION_BANK_TABLE.COLUMN_NAMES.PackageID + " INTEGER )";

        // Name is not unique since 1.80 (company, competition, subject, sub-topic).
        static readonly string createCOMPANY_TABLE = "CREATE TABLE " + sCOMPANY_TABLE + " ( " +
                COMPANY_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                COMPANY_TABLE.COLUMN_NAMES.Name + " TEXT )";

        static readonly string createCOMPETITION_TABLE = "CREATE TABLE " + sCOMPETITION_TABLE + " ( " +
                COMPETITION_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                COMPETITION_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                COMPETITION_TABLE.COLUMN_NAMES.CompanyID + " INTEGER, " +
                COMPETITION_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                COMPETITION_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0' )";

        static readonly string createSUBJECTS_TABLE = "CREATE TABLE " + sSUBJECTS_TABLE + " ( " +
                SUBJECTS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                SUBJECTS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                SUBJECTS_TABLE.COLUMN_NAMES.CompetitionID + " INTEGER, " +
                SUBJECTS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                SUBJECTS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0' )";

        static readonly string createSUB_TOPICS_TABLE = "CREATE TABLE " + sSUB_TOPICS_TABLE + " ( " +
                SUB_TOPICS_TABLE.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                SUB_TOPICS_TABLE.COLUMN_NAMES.Name + " TEXT, " +
                SUB_TOPICS_TABLE.COLUMN_NAMES.TopicID + " INTEGER, " +
                SUB_TOPICS_TABLE.COLUMN_NAMES.AttemptedMarks + " TEXT DEFAULT '0', " +
                SUB_TOPICS_TABLE.COLUMN_NAMES.MarksGained + " TEXT DEFAULT '0' )";

        static readonly string createTBL_PACKAGE_PATHS = "CREATE TABLE " + sTBL_PACKAGE_PATHS + " ( " +
                TBL_PACKAGE_PATHS.COLUMN_NAMES.ID + " INTEGER PRIMARY KEY, " +
                TBL_PACKAGE_PATHS.COLUMN_NAMES.PATH + " TEXT )";

        // liveId, sourceProvider, liveUrl and playerUrl are stored encrypted with the MAC (base64).
        static readonly string createTBL_LIVE_STREAM = "CREATE TABLE " + sTBL_LIVE_STREAM + " ( " +
                TBL_LIVE_STREAM.COLUMN_NAMES.liveId + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.subject + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.description + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.date + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.timeFrom + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.timeTo + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.sourceProvider + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.liveUrl + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.status + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.playerUrl + " TEXT, " +
                TBL_LIVE_STREAM.COLUMN_NAMES.pId + " INTEGER )";

        // Id is the server's id (the next sync asks for ids above MAX(Id)); not a key, so an
        // answer that repeats an app cannot make the rest of the list fail to insert.
        static readonly string createTBL_SCREEN_CAPTURE_APPS = "CREATE TABLE " + sTBL_SCREEN_CAPTURE_APPS + " ( " +
                TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.Id + " INTEGER, " +
                TBL_SCREEN_CAPTURE_APPS.COLUMN_NAMES.AppName + " TEXT )";

        // Same columns as the 3.1 rebuild (TBL_ONLINE_PACKAGES_AddColumn_IsStreamAndIsDownload).
        static readonly string createTBL_ONLINE_PACKAGES = "CREATE TABLE " + sTBL_ONLINE_PACKAGES + " ( " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.Id + " INTEGER PRIMARY KEY , " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_name + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_base_url + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_url + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.thumbnail + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.package_size + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.class_or_competition + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.title_or_course + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.price + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.description + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.search_tags + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.DownloadStatus + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.PackageLocalPath + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.LicenseKey + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsDownloadAllowed + " TEXT NULL, " +
                TBL_ONLINE_PACKAGE.COLUMN_NAMES.IsStreamingAllowed + " TEXT NULL )";

        #endregion
    }
}
