// Stand-in for the vendor's server: the methods the client calls, answered from the kept data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using static VendorServer.Store;
using Q = System.Collections.Specialized.NameValueCollection;

namespace VendorServer;

class Methods
{
    readonly Store db;
    public readonly Dictionary<string, Func<Q, object[]>> Map;

    // Process names of common screen recorders; an app's Id is its place in the list.
    static readonly string[] Recorders = { "obs64", "obs32", "obs", "CamtasiaStudio", "CamRecorder", "bdcam", "ShareX",
        "SnagitCapture", "fraps", "ScreenRec", "XSplit.Core", "FlashBackRecorder", "ActivePresenter", "recordit" };

    public Methods(Store store)
    {
        db = store;
        Map = new()
        {
            ["GET_SERVER_DATETIME"] = q => L(E("dateTime", TimeZoneInfo.ConvertTime(DateTime.UtcNow, Ist()).ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture))),
            ["CHECK_WINDOWS_APP_VERSION"] = q => L(E("status", "false"), E("URL", ""), E("message", "You have the latest version.")),
            // The licence methods always refuse: no security key, no activation.
            ["CheckToken"] = q => L(E("activationStatus", -1), E("status", "false"), E("securityKey", ""), E("message", "This token can't be activated.")),
            ["CheckTokenAndActivationCode"] = q => L(E("status", "false"), E("securityKey", ""), E("startDate", ""), E("endDate", ""), E("message", "This activation code is not valid.")),
            ["CheckStudentBulkLicenseEnabled"] = q => List(q, "ActivationCodes").Select(c => (object)new XElement("StudentLicenseEnabledResponse",
                E("Status", 1), E("Message", "Licence is not enabled."), E("PkgDeviceConnectedToServerOn", NowMs()), E("ActivationCode", c))).ToArray(),
            ["GetStudentAccessForDownloaAndStreaming"] = q => L(E("Status", 1), E("isStreamingAllowed", "false"), E("isDownloadAllowed", "false"), E("Message", "Access not granted.")),
            ["RESET_PASSWORD"] = ResetPassword,
            ["SetStudentForgotPassword"] = q => SetPassword(db.StudentByEmail(Arg(q, "student_email")), Arg(q, "reset_code"), Arg(q, "new_password")),
            ["changeStudentPassword"] = q => SetPassword(db.Login(Arg(q, "StudentLoginId"), Arg(q, "oldpassword")), null, Arg(q, "newpassword")),
            ["GET_PROFILE"] = GetProfile,
            ["UPDATE_STUDENT_PROFILE"] = UpdateProfile,
            ["SubmitTestResults"] = SubmitTestResults,
            ["GetStudentDashboardTestDetails"] = Dashboard,
            ["CheckStudentDeviceEnabled"] = DeviceEnabled,
            ["updateMacAddress"] = UpdateMac,
            ["GetPlayerParameters"] = q => L(E("Status", 1), E("Max_Screen_Size", A(db.Settings, "Max_Screen_Size")), E("HDMI_VGA_Enabled", A(db.Settings, "HDMI_VGA_Enabled"))),
            ["GetLiveStreamDetailsForPlayer"] = LiveStreams,
            ["GetScreenCaptureApps"] = q =>
            {
                int.TryParse(Arg(q, "Max_Id"), out int max);
                var apps = Recorders.Select((n, i) => new XElement("SCA", E("Id", i + 1), E("AppName", n))).Skip(Math.Max(0, max)).ToList();
                return L(E("statusCode", apps.Count > 0 ? 1 : 2), apps);
            },
        };
    }

    static object[] L(params object[] content) => content;
    static XElement E(string name, object value) => new(name, value);
    static object[] Low(string status, string message) => L(E("status", status), E("message", message));
    static object[] Cap(string status, string message) => L(E("Status", status), E("Message", message));
    static string Arg(Q q, string name) => (q[name] ?? "").Trim();
    static IEnumerable<string> List(Q q, string name) => Arg(q, name).Split(',').Select(c => c.Trim()).Where(c => c != "");
    static long NowMs() => (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
    static double Num(string text) => double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : double.NaN;

    static TimeZoneInfo Ist()
    {
        foreach (string id in new[] { "India Standard Time", "Asia/Kolkata" })
            try { return TimeZoneInfo.FindSystemTimeZoneById(id); } catch (Exception) { }
        return TimeZoneInfo.CreateCustomTimeZone("IST", TimeSpan.FromMinutes(330), "IST", "IST");
    }

    // A reset code is made, kept and shown here (the vendor would email it).
    object[] ResetPassword(Q q)
    {
        XElement s = db.StudentByEmail(Arg(q, "StudentEmailId"));
        if (s == null) return Low("failure", "No student is registered with this email id.");
        byte[] b = new byte[4];
        using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
        s.SetAttributeValue("ResetCode", (BitConverter.ToUInt32(b, 0) % 1000000).ToString("D6"));
        db.Save();
        Console.WriteLine("  reset code for " + A(s, "Email") + " (" + A(s, "LoginId") + "): " + A(s, "ResetCode"));
        return Low("success", "A reset code has been sent to " + A(s, "Email") + ".");
    }

    // s: the student found by email (code given) or by login id and old password (code null).
    object[] SetPassword(XElement s, string code, string password)
    {
        if (s == null || code != null && (code == "" || A(s, "ResetCode") != code))
            return Low("failure", code == null ? "The current password is not correct." : "The reset code is not valid.");
        if (password == "") return Low("failure", "The new password can't be empty.");
        s.SetAttributeValue("Password", password);
        if (code != null) s.SetAttributeValue("ResetCode", null);
        db.Save();
        return Low("success", "Password has been changed.");
    }

    object[] GetProfile(Q q)
    {
        XElement s = db.Student(Arg(q, "StudentLoginId"));
        return s == null ? Cap("failure", "No such student.") : L(E("Status", "success"), E("StudentLoginId", A(s, "LoginId")), E("StudentName", A(s, "Name")),
            E("StudentEmail", A(s, "Email")), E("StudentMobileNo", A(s, "Mobile")), E("ProfilePic", A(s, "ProfilePic")));
    }

    object[] UpdateProfile(Q q)
    {
        XElement s = db.Student(Arg(q, "StudentLoginId"));
        if (s == null || Arg(q, "StudentName") == "" || Arg(q, "StudentEmail") == "") return Cap("failure", s == null ? "No such student." : "Name and email are needed.");
        s.SetAttributeValue("Name", Arg(q, "StudentName"));
        s.SetAttributeValue("Email", Arg(q, "StudentEmail"));
        s.SetAttributeValue("Mobile", Arg(q, "StudentMobileNo"));
        s.SetAttributeValue("ProfilePic", Arg(q, "ProfilePic").Replace(' ', '+'));   // sent unencoded: its '+' came as ' '
        db.Save();
        return Cap("success", "Profile updated.");
    }

    // One result per student, test paper and dateTime (a resubmission replaces it).
    object[] SubmitTestResults(Q q)
    {
        string id = Arg(q, "StudentLoginId"), when = Arg(q, "dateTime");
        double score = Num(Arg(q, "Score"));
        if (!int.TryParse(Arg(q, "TestPaperId"), out int paper) || double.IsNaN(score)) return Cap("failure", "TestPaperId and Score must be numbers.");
        if (db.Student(id) == null) return Cap("failure", "No such student.");
        XElement r = db.Results.FirstOrDefault(x => A(x, "TestPaperId") == paper.ToString() && A(x, "DateTime") == when && Is(x, "StudentLoginId", id));
        if (r == null) db.Root.Element("Results").Add(r = new XElement("Result"));
        r.ReplaceAttributes(new XAttribute("TestPaperId", paper), new XAttribute("StudentLoginId", id),
            new XAttribute("Score", score.ToString(CultureInfo.InvariantCulture)), new XAttribute("TestMode", Arg(q, "TestMode")), new XAttribute("DateTime", when));
        db.Save();
        return Cap("success", "Result stored.");
    }

    // The competition is the test paper of the student's latest result; rank by each student's best score.
    object[] Dashboard(Q q)
    {
        string id = Arg(q, "StudentLoginId");
        XElement last = db.Results.Where(r => Is(r, "StudentLoginId", id)).OrderBy(r => Num(A(r, "DateTime"))).LastOrDefault();
        if (last == null) return Cap("failure", "No test results for this student.");
        string paper = A(last, "TestPaperId");
        var best = db.Results.Where(r => A(r, "TestPaperId") == paper).GroupBy(r => A(r, "StudentLoginId").ToLowerInvariant())
            .ToDictionary(g => g.Key, g => g.Max(r => Num(A(r, "Score"))));
        double mine = best[id.ToLowerInvariant()];
        return L(E("Status", "success"), E("competitionId", paper), E("competitionName", "Test paper " + paper),
            E("noOfParticipants", best.Count), E("Rank", 1 + best.Values.Count(v => v > mine)));
    }

    // A device is known from its first call; Status 3 enabled, 2 disabled (--device-enabled).
    object[] DeviceEnabled(Q q)
    {
        if (Arg(q, "MacAddress") == "") return Cap("1", "MacAddress is needed.");
        XElement d = db.Device(Arg(q, "MacAddress"), Arg(q, "ModelNumber"));
        d.SetAttributeValue("LastSeen", NowMs());
        db.Save();
        return L(E("Status", A(d, "Enabled") == "false" ? 2 : 3), E("DeviceConnectedToServerOn", A(d, "LastSeen")));
    }

    // Status 1: the device is known under the new MAC address; 0: not found (or login refused).
    object[] UpdateMac(Q q)
    {
        if (db.Login(Arg(q, "studentLoginId"), Arg(q, "pwd")) == null) return Cap("0", "Login id or password is not correct.");
        string mac = Arg(q, "NewMacAddress");
        XElement old = db.FindDevice(Arg(q, "OldMacAddress"));
        if (mac == "" || old == null && db.FindDevice(mac) == null) return Cap("0", "MAC address not found.");
        if (db.FindDevice(mac) == null) old.SetAttributeValue("Mac", mac);
        db.Save();
        return Cap("1", "MAC address updated.");
    }

    // statusCode 1: the events of the given activation codes follow (LSDP); 2: none; 3: login refused.
    object[] LiveStreams(Q q)
    {
        if (db.Login(Arg(q, "studentLoginId"), Arg(q, "pwd")) == null) return L(E("statusCode", 3), E("message", "Login id or password is not correct."));
        var codes = new HashSet<string>(List(q, "activationCodes"), StringComparer.OrdinalIgnoreCase);
        var events = db.LiveEvents.Where(e => codes.Contains(((string)e.Element("activationCode") ?? "").Trim())).Select(e => new XElement(e)).ToList();
        return L(E("statusCode", events.Count > 0 ? 1 : 2), events);
    }
}
