using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PELRARA;
using Xunit;

namespace Program.Tests
{
    public class DatabaseJobTests : ImportedPackageTestBase
    {
        [Fact]
        public void FirstStart_CreatesEveryTableWithTheServerFromApp2Config_AndAnOlderDatabaseIsUpgradedKeepingItsRows()
        {
            string[] tables = typeof(DB_Helper).GetFields(BindingFlags.Static | BindingFlags.Public).Where(f => f.IsLiteral).Select(f => (string)f.GetValue(null)).ToArray();
            Assert.Equal(25, tables.Length);
            Assert.All(tables, table => Assert.True(Db.isTableExists(table), table));
            Assert.Equal(("127.0.0.1", 8085), (Db.getServerSettings().getIP(), Db.getServerSettings().getPort()));
            Assert.Equal(3.1f, Db.GetAppVersion());
            Assert.True(Db.IsDeviceEnabled());

            // A database as version 2.2 left it: no screen-capture-apps or online-packages table, no newer columns
            Assert.True(Db.createStudentProfile(new StudentProfile("STU_3", "Asha", "asha@example.com", "5550001", "", "pwd1")));
            Assert.True(Db.insertTokenDetails(Token, DecrypterFiles.SecKey, Code));
            Assert.True(Db.addMediaItemToDB(new MediaRecord { filePath = Lesson, title = "Lesson1", thumbname = "", key = Utils.GetMACAddress(), token = Token, enabled = true, PackageID = 1 }));
            Record(Pkg, "StartDate:" + (Now - Day) + "-ExpiryDate:" + (Now + Day));
            Assert.True(Db.saveFileReadingStatus(Lesson, 100, 40));
            int id = Db.getPackageID(Pkg, Root);
            Assert.True(Db.update_TOKENS_TABLE_PackageID_ByID(Db.getLastTokenID(), id));
            const string media = "filename, name, thumbname, key, token, enabled, TotalDuration, CompletedDuration, ReviewCount";
            Sql("DROP TABLE TBL_SCREEN_CAPTURE_APPS; DROP TABLE TBL_ONLINE_PACKAGES;"
                + "CREATE TABLE M AS SELECT " + media + " FROM MEDIA_TABLE; DROP TABLE MEDIA_TABLE; CREATE TABLE MEDIA_TABLE (filename TEXT PRIMARY KEY, name TEXT,"
                + " thumbname TEXT, key TEXT, token TEXT, enabled INTEGER, TotalDuration INTEGER, CompletedDuration INTEGER, ReviewCount INTEGER DEFAULT -1);"
                + "INSERT INTO MEDIA_TABLE SELECT * FROM M; DROP TABLE M; CREATE TABLE T AS SELECT AppVersion, IsDeviceEnabled, DeviceConnectedToServerOn, LastDataUploadDate,"
                + " LastDataDownloadDate, IsLocalMacAddressUpdated, ServerMacAddressUpdateStatus, HDMI_VGA_Enabled, Max_Screen_Size, LastPlayerParamsSyncedOn, LastLiveStreamSyncedOn"
                + " FROM TBL_METADATA; DROP TABLE TBL_METADATA; ALTER TABLE T RENAME TO TBL_METADATA; UPDATE TBL_METADATA SET AppVersion = '2.2';");
            Assert.Equal(2.2f, Db.GetAppVersion());
            ResetDatabaseHelper();                       // the next start upgrades it
            Assert.Equal(3.1f, Db.GetAppVersion());
            Assert.True(File.Exists(Path.Combine(DataHome, "ispw_backups", "ispw_SHIELD2.2.db")));
            Assert.True(Db.isTableExists("TBL_SCREEN_CAPTURE_APPS") && Db.isColumnExistsInTable("TBL_ONLINE_PACKAGES", "Is_Stream_Allowed"));
            Assert.True(Db.isColumnExistsInTable("MEDIA_TABLE", "PackageID") && Db.isColumnExistsInTable("TBL_METADATA", "LastScreenCaptureAppsSyncedOn"));
            Assert.Equal(("STU_3", "pwd1"), (Db.getStudentLoginID(), Db.getStudentLoginPassword()));
            Assert.Equal(DecrypterFiles.SecKey, Db.getSecurityKey(Token));
            Assert.Equal((Token, Utils.GetMACAddress()), (Db.getMediaRecord(Lesson).token, Db.getMediaRecord(Lesson).key));
            Assert.Equal(40, Db.getFileReadingStatus(Lesson).completedDuration);
            Assert.Equal(id.ToString(), Convert.ToString(Sql("SELECT PackageID FROM MEDIA_TABLE")));   // the media rows join their package again
            Assert.Equal((Now + Day).ToString(), Db.getPackageFromDB(Pkg, Root).getExpiryDate());
            Assert.True(Db.IsDeviceEnabled());
        }

        [Fact]
        public void ServerSettings_AreSavedReadBackAndReplaced()
        {
            Assert.True(Db.createServerSettings("10.0.0.5", 9090));    // ServerSettingsWindow's Save
            Assert.Equal(("10.0.0.5", 9090), (Db.getServerSettings().getIP(), Db.getServerSettings().getPort()));
            Assert.True(Db.createServerSettings("vendor.example", 80));
            Assert.Equal(("vendor.example", 80), (Db.getServerSettings().getIP(), Db.getServerSettings().getPort()));
            Assert.Equal(1L, Sql("SELECT COUNT(*) FROM SERVER_SETTINGS_TABLE"));
        }

        [Fact]
        public void StudentProfile_IsCreatedFromGetProfile_UpdatedGivenANewPassword_AndDeletedOnLogoutWithTheRanks()
        {
            Assert.Null(Db.getStudentProfile());
            var answer = new Utils.GenericNode(XElement.Parse("<GET_PROFILEResult><Status>success</Status><StudentLoginId>STU_3</StudentLoginId><StudentName>Asha</StudentName>"
                + "<StudentEmail>asha@example.com</StudentEmail><StudentMobileNo>5550001</StudentMobileNo><ProfilePic></ProfilePic></GET_PROFILEResult>")).getResult();
            var profile = new StudentProfile(answer["StudentLoginId"], answer["StudentName"], answer["StudentEmail"], answer["StudentMobileNo"], "pic.png", "pwd1");
            Assert.True(Db.createStudentProfile(profile));
            Assert.False(Db.createStudentProfile(new StudentProfile("STU_4", "B", "b@example.com", "1", "", "x")));   // one student per device
            StudentProfile saved = Db.getStudentProfile();
            Assert.Equal(("STU_3", "Asha", "asha@example.com", "5550001", "pic.png", "pwd1"),
                (saved.getLoginID(), saved.getName(), saved.getEmailID(), saved.getMobileNum(), saved.getPicturePath(), saved.getPassword()));

            profile.setName("Asha K");
            profile.setEmailID("asha.k@example.com");
            profile.setMobileNum("5550002");
            Assert.True(Db.updateStudentProfile(profile));
            profile.setPassword("pwd2");
            Assert.True(Db.changeStudentPassword(profile));
            saved = Db.getStudentProfile();
            Assert.Equal(("Asha K", "asha.k@example.com", "5550002", "pwd2"), (saved.getName(), saved.getEmailID(), saved.getMobileNum(), Db.getStudentLoginPassword()));

            Assert.True(Db.SaveCompetitionRanks(new COMPETITION_RANKS_TABLE { ID = 10, Name = "JEE", NumOfParticipants = 120, Rank = 7, UpdatedOn = Now }));
            Assert.True(Db.deleteStudentProfile());
            Assert.True(Db.delete_CurrentUser_COMPETITION_RANKS());
            Assert.Null(Db.getStudentProfile());
            Assert.Empty(Db.getCompetitionRankForDashboard());
        }

        [Fact]
        public void OnlinePackage_Updates_ReportSuccessAndAreReadBack()
        {
            var online = new SHIELD.Helpers.TBL_ONLINE_PACKAGE { package_name = "Optics", package_base_url = "http://cdn.example/", package_url = "optics.zip", thumbnail = "o.png" };
            Assert.True(Db.AddOnlinePackage(online));
            online.thumbnail = "optics.png";
            Assert.True(Db.UpdateOnlinePackage(online));
            Assert.True(Db.updateOnlinePackageDownloadStatus("Optics", "Downloaded"));
            Assert.True(Db.updateOnlinePackageLocalPath("Optics", Root));
            Assert.True(Db.updateOnlinePackageLicenseKey("Optics", Code));
            Assert.True(Db.updateOnlinePackageStreamAndDownload("Optics", "true", "false"));
            var saved = Db.getOnlinePackageByName("Optics");
            Assert.Equal(("optics.png", Root, Code), (saved.thumbnail, saved.PackageLocalPath, saved.LicenseKey));
            Assert.True(Db.GetOnlinePackageStreamingOrDownloadAllowed("Optics", out bool stream, out bool download));
            Assert.Equal((true, false), (stream, download));
        }
    }
}
