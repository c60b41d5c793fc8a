using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml.Linq;
using PELRARA;
using SHIELD;
using SHIELD.Helpers;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Sync with the vendor's server through SyncData and the windows' calls, against the server stand-in
    /// (stubs/VendorServer) run as a process on a free loopback port; its address stored as ServerSettingsWindow stores it.
    /// </summary>
    public class SyncJobTests : ProgramTestBase
    {
        const string Login = "stu1", Password = "secret", Code = "AB12-CD34-EF56-GH78", Pkg = "Physics";
        static readonly string Mac = Utils.GetMACAddress(null);
        Process server;
        int port;

        string PkgPath => Path.Combine(DataHome, Pkg);

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>The stand-in (student stu1, the data file and options given) on a free port; the client's server settings point at it.</summary>
        void StartServer(XElement data, params string[] options)
        {
            port = FreePort();
            string file = Path.Combine(DataHome, "vendor-data.xml");
            (data ?? new XElement("VendorData")).Save(file);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VendorServer.exe");
            var args = new[] { exe, port.ToString(), "--data", file, "--student", Login, Password, "Student One", "stu1@example.org", "5550100" }.Concat(options);
            server = Process.Start(new ProcessStartInfo("mono", string.Join(" ", args.Select(a => "\"" + a + "\"")))
            { UseShellExecute = false, RedirectStandardOutput = true });
            string line;
            while ((line = server.StandardOutput.ReadLine()) != null && !line.StartsWith("Vendor server stand-in on")) { }
            Assert.NotNull(line);
            server.StandardOutput.ReadToEndAsync();
            DB_Helper.getInstance().createServerSettings("127.0.0.1", port);
        }

        XElement ServerData() => XElement.Load(Path.Combine(DataHome, "vendor-data.xml"));

        /// <summary>As after a login and a package's activation and import: the profile, the token row (security key,
        /// activation code) joined to the imported package, and the package's media.</summary>
        int Activate()
        {
            DB_Helper db = DB_Helper.getInstance();
            db.createStudentProfile(new StudentProfile(Login, "Student One", "stu1@example.org", "5550100", "", Password));
            db.insertTokenDetails(DecrypterFiles.PkgToken, DecrypterFiles.SecKey, Code);
            db.addPackagetoDB(new Package(Pkg, PkgPath, Utils.Millis.ToString(), true, "YetToBeDecided", "1700000000000", "4102444800000"));
            int id = db.getPackageFromDB(Pkg, PkgPath).getId();
            db.update_TOKENS_TABLE_PackageID_ByID(db.getLastTokenID(), id);
            db.addMediaItemToDB(new MediaRecord { filePath = "\\" + Pkg + "\\Lesson1.mp4=*", title = "Lesson1", thumbname = "", key = Mac, token = DecrypterFiles.PkgToken, enabled = true, PackageID = id });
            return id;
        }

        /// <summary>Two finished attempts of test paper 7, not yet submitted, as TestPlayer stores them.</summary>
        static void AddScores()
        {
            DB_Helper.getInstance().addTestToDB(new TESTS_TABLE { ID = 7, Name = "Paper 7", Path = "p7.xml", Status = 3, PausedState = -1, Score = 6.5f, TotalMarks = 10, AttemptedCount = 2 });
            foreach (var (score, when) in new[] { (5f, "1700000001000"), (6.5f, "1700000002000") })
                DB_Helper.getInstance().addTESTSCORESToDB(new TESTS_SCORES_TABLE { TestID = 7, StudentLoginID = Login, Score = score, TEST_MODE = 0, TestTakenDateTime = when, IsSubmittedToServer = 0 });
        }

        /// <summary>
        /// Runs the body that a SyncData method hands to Application.Current.Dispatcher (WPF does not run here) or to a task,
        /// with the values it captures: the current time, clearApps and a SyncData.
        /// </summary>
        static void RunDispatched(string method, bool clearApps = false)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            long now = Utils.getCurrentDateTimeInmSec();
            object Make(Type type)
            {
                object o = Activator.CreateInstance(type, true);
                foreach (FieldInfo f in type.GetFields(all))
                    f.SetValue(o, f.FieldType == typeof(long) ? now : f.FieldType == typeof(bool) ? (object)clearApps : Make(f.FieldType));
                return o;
            }
            MethodInfo body = typeof(SyncData).GetNestedTypes(BindingFlags.NonPublic).SelectMany(t => t.GetMethods(all))
                .Single(m => m.Name.StartsWith("<" + method + ">b__"));
            body.Invoke(Make(body.DeclaringType), null);
        }

        [Fact]
        public void UnsyncedScores_AreUploadedAndMarkedSubmitted_AndTheRankIsDownloaded()
        {
            var other = new XElement("Result", new XAttribute("TestPaperId", 7), new XAttribute("StudentLoginId", "stu2"), new XAttribute("Score", 9), new XAttribute("TestMode", 0), new XAttribute("DateTime", "1600000000000"));
            StartServer(new XElement("VendorData", new XElement("Results", other)));
            Activate();
            AddScores();

            RunDispatched(nameof(SyncData.fnUploadData));
            Assert.Empty(DB_Helper.getInstance().getUnSyncedTestsScores());
            Assert.NotEqual(0, DB_Helper.getInstance().getLastDataUploadDate_mSec());
            Assert.Equal(new[] { "5", "6.5" }, ServerData().Element("Results").Elements().Where(r => (string)r.Attribute("StudentLoginId") == Login)
                .Select(r => (string)r.Attribute("Score")).OrderBy(s => s));

            RunDispatched(nameof(SyncData.fnDownloadData));
            Assert.NotEqual(0, DB_Helper.getInstance().getLastDataDownloadDate_mSec());
            COMPETITION_RANKS_TABLE rank = DB_Helper.getInstance().getCompetitionRanksByID("7");
            Assert.Equal((2, 2, "Test paper 7"), (rank.Rank, rank.NumOfParticipants, rank.Name));
        }

        [Fact]
        public void Upload_RunsOffTheUiThread()
        {
            StartServer(null);
            Activate();
            AddScores();

            new SyncData().fnUploadData(true);
            for (int i = 0; i < 100 && DB_Helper.getInstance().getLastDataUploadDate_mSec() == 0; i++)   // its last step
                System.Threading.Thread.Sleep(100);
            Assert.Empty(DB_Helper.getInstance().getUnSyncedTestsScores());
        }

        [Fact]
        public void DeviceDisabledByTheServer_AndLicenceRefused_DisableTheDeviceAndThePackage()
        {
            StartServer(null, "--device-enabled", Mac, "false");
            Activate();
            Assert.True(DB_Helper.getInstance().IsDeviceEnabled());
            Assert.True(DB_Helper.getInstance().isPackageEnabled(Pkg, PkgPath));

            SyncData.CheckStudentDeviceEnabled();
            SyncData.CheckStudentLicenseEnabled();

            Assert.False(DB_Helper.getInstance().IsDeviceEnabled());
            Assert.NotEqual("", DB_Helper.getInstance().getMetaData().DeviceConnectedToServerOn);
            Assert.False(DB_Helper.getInstance().isPackageEnabled(Pkg, PkgPath));
        }

        [Fact]
        public void PlayerParameters_LiveStreams_CaptureApps_AndTheMacAddressUpdate_AreStored()
        {
            XElement Live(string code, int id) => new XElement("LSDP", new XElement("activationCode", code), new XElement("liveId", id), new XElement("subject", "Optics"),
                new XElement("description", "Lenses"), new XElement("date", "1800000000000"), new XElement("timeFrom", "10:00"), new XElement("timeTo", "11:00"),
                new XElement("sourceProvider", 1), new XElement("liveUrl", "http://127.0.0.1/live/" + id), new XElement("status", 1), new XElement("playerUrl", "http://127.0.0.1/player"));
            StartServer(new XElement("VendorData", new XElement("LiveEvents", Live(Code, 31), Live("ZZ99-ZZ99-ZZ99-ZZ99", 32))),
                "--max-screen-size", "55", "--hdmi-vga", "true", "--device-enabled", Mac, "true");
            int pkgId = Activate();

            RunDispatched(nameof(SyncData.GetPlayerParameters));
            RunDispatched(nameof(SyncData.GetLiveStreamDetailsForPlayer));
            RunDispatched(nameof(SyncData.GetScreenCaptureApps), clearApps: true);
            SyncData.GetServerMacAddressUpdateStatus();

            TBL_METADATA meta = DB_Helper.getInstance().getMetaData();
            Assert.Equal((55, true), (meta.Max_Screen_Size, meta.HDMI_VGA_Enabled));
            Assert.Equal(31, Assert.Single(DB_Helper.getInstance().getLiveStreamDetailsForPackage(pkgId.ToString())).liveId);   // this package's event only
            List<string> apps = DB_Helper.getInstance().getScreenCaptureApps();
            Assert.Equal(14, apps.Count);
            Assert.Contains("obs64", apps);
            Assert.Equal((int)ServerMacAddressUpdateStatusCode.MacAddressUpdated, DB_Helper.getInstance().getServerMacAddressUpdateStatus());
        }

        [Fact]
        public void WhileTheServerIsDown_SyncLeavesTheDatabaseAsItWas()
        {
            Activate();
            AddScores();
            DB_Helper.getInstance().createServerSettings("127.0.0.1", FreePort());
            string dbFile = (string)typeof(DB_Helper).GetField("DB_NAME", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            byte[] Hash() { using (var sha = SHA256.Create()) return sha.ComputeHash(File.ReadAllBytes(dbFile)); }
            byte[] before = Hash();

            RunDispatched(nameof(SyncData.fnUploadData));
            RunDispatched(nameof(SyncData.fnDownloadData));
            SyncData.CheckStudentDeviceEnabled();
            SyncData.CheckStudentLicenseEnabled();
            SyncData.GetServerMacAddressUpdateStatus();
            RunDispatched(nameof(SyncData.GetPlayerParameters));
            RunDispatched(nameof(SyncData.GetLiveStreamDetailsForPlayer));
            RunDispatched(nameof(SyncData.GetScreenCaptureApps), clearApps: true);

            Assert.Equal(2, DB_Helper.getInstance().getUnSyncedTestsScores().Count);
            Assert.Equal(0, DB_Helper.getInstance().getLastDataUploadDate_mSec());   // nothing uploaded: the next sync tries again
            Assert.Equal(before, Hash());

            // a password change that fails is logged without its query
            string log = Path.Combine(Utils.LogFolder, "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;
            ServerSettings ss = DB_Helper.getInstance().getServerSettings();
            Assert.Null(Utils.callWebService("http://" + ss.getIP() + ":" + ss.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword
                + "?StudentLoginId=" + Login + "&oldpassword=" + Password + "&newpassword=n3wpass"));
            string added = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(log).Skip((int)logged).ToArray());
            Assert.Contains(Utils.WebServiceMethods.changeStudentPassword, added);
            Assert.DoesNotContain("n3wpass", added);
        }

        [Fact]
        public void Profile_Password_ServerDate_AndAppVersion_AnswersAsTheWindowsReadThem()
        {
            StartServer(null);
            ServerSettings ss = DB_Helper.getInstance().getServerSettings();
            string service = "http://" + ss.getIP() + ":" + ss.getPort() + "/Service.asmx/";
            // the windows hand the url to Utils.callWebService as a BackgroundWorker's DoWork
            Dictionary<string, string> Work(string url)
            {
                var e = new DoWorkEventArgs(url);
                new Utils().callWebService(null, e);
                return (Dictionary<string, string>)e.Result;
            }
            string ChangePassword(string oldPassword, string newPassword) => Work(service + Utils.WebServiceMethods.changeStudentPassword + "?StudentLoginId=" + Login
                + "&oldpassword=" + java.net.URLEncoder.encode(oldPassword, "UTF-8") + "&newpassword=" + java.net.URLEncoder.encode(newPassword, "UTF-8"))["status"];

            // Login
            Dictionary<string, string> profile = Utils.callWebService(service + Utils.WebServiceMethods.GET_PROFILE + "?StudentLoginId=" + Login);
            Assert.Equal(("success", Login, "Student One", "stu1@example.org", "5550100"),
                (profile["Status"], profile["StudentLoginId"], profile["StudentName"], profile["StudentEmail"], profile["StudentMobileNo"]));
            Assert.NotEqual("success", Utils.callWebService(service + Utils.WebServiceMethods.GET_PROFILE + "?StudentLoginId=nobody")["Status"]);
            // ChangePassword
            Assert.Equal("success", ChangePassword(Password, "n3w+pass word"));
            Assert.Equal("failure", ChangePassword(Password, "again"));
            Assert.Equal("success", ChangePassword("n3w+pass word", Password));
            // the dashboard's date check: the server's time in India Standard Time
            DateTime serverTime = DateTime.ParseExact(Work(service + Utils.WebServiceMethods.GET_SERVER_DATETIME)["dateTime"], "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
            Assert.InRange((serverTime - DateTime.UtcNow.AddMinutes(330)).TotalMinutes, -2, 2);
            // the update check: no update
            Dictionary<string, string> version = Work(service + Utils.WebServiceMethods.CHECK_WINDOWS_APP_VERSION + "?BuildNumber=Windows-Build&ModelNumber=Windows&MacAddress=" + Mac
                + "&ApplicationVersion=3.1&ClientCode=&QSParams=" + java.net.URLEncoder.encode("os=windows&guestmode=0&cd=0"));
            Assert.Equal("false", version["status"]);
        }

        public override void Dispose()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }
            server?.Dispose();
            base.Dispose();
        }
    }
}
