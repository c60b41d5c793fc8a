using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;

namespace PELRARA
{
    /// <summary>
    /// The program's helpers: log file, messages and exit, this device's MAC address, network checks,
    /// calls to the vendor's server (http://IP:PORT/Service.asmx/method, XML answers read into tag -> text
    /// dictionaries), downloads, the registry-date cipher, Unix-millisecond dates, screen-capture and
    /// Aero protection, the media-player extension entries of decrypted files, package and image helpers,
    /// and the session flags the windows share.
    /// In namespace PELRARA so that, in files that also import zenmelor.decrypter.utils, the name Utils
    /// means this class (zenmelor's Utils is always called fully qualified).
    /// WPF types appear only inside the bodies of the methods that show something (kept apart, not
    /// inlined), so the rest of the class also runs where WPF is missing (the tests under Mono).
    /// </summary>
    public class Utils
    {
        #region Session state

        /// <summary>The file given on the command line (a package file: .epd .eub .ewf .epb .eml .eum); Bridge opens it.</summary>
        public static string FilePath;

        /// <summary>
        /// The device-enabled flag of the last device check (SyncData.fnCheckStudentDeviceLicenseStatus sets it
        /// from the database after CheckStudentDeviceEnabled); the windows exit the application when it is false.
        /// Until a check has run it is true; the dashboard also checks the stored flag (Adapter.IsDeviceEnabled).
        /// </summary>
        public static bool IsDeviceEnabled_gbl = true;

        /// <summary>
        /// The stored result of updateMacAddress (a ServerMacAddressUpdateStatusCode as int; -1 = not asked yet),
        /// read and set by SyncData.GetServerMacAddressUpdateStatus.
        /// </summary>
        public static int ServerMacAddressUpdateStatus = -1;

        /// <summary>True once the database's values are hashed with the new MAC address (upgrade 1.94).</summary>
        public static bool IsLocalMacAddressUpdated = false;

        private static bool _justLogin = false;

        /// <summary>Set by Login before the dashboard opens; the dashboard reads and clears it (first sync after a login).</summary>
        public static void justLogin(bool value)
        {
            _justLogin = value;
        }

        public static bool isJustLogin()
        {
            return _justLogin;
        }

        /// <summary>Status of a test question (TestPaper Question.QuestionAttemptStatus; the database keeps it as int).</summary>
        public enum StQuestionStatus
        {
            UnAnswered,
            MarkedForReview,
            Answered,
            UnAttempted
        }

        #endregion

        #region Log file

        private static readonly object logLock = new object();

        /// <summary>Folder of the log files: LocalApplicationData\SHIELD_logs.</summary>
        public static string LogFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SHIELD_logs");
            }
        }

        /// <summary>Appends a line (time | message | details [| more]) to today's log file. Never throws.</summary>
        public static void LogFile(string message, string details, string more = "")
        {
            try
            {
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " | " + (message ?? "") + " | " + (details ?? "")
                    + (string.IsNullOrEmpty(more) ? "" : " | " + more) + Environment.NewLine;
                lock (logLock)
                {
                    string folder = LogFolder;
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "log_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"), line, Encoding.UTF8);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Messages and exit

        /// <summary>An error message box (title, message).</summary>
        public static void ErrorDialog(string title, string message)
        {
            try
            {
                ShowMessage(message, title, System.Windows.MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>Ends the application because this device is disabled (with a message when showMessage).</summary>
        public static void ExitApp(bool showMessage)
        {
            ExitWithMessage(showMessage ? "This device has been disabled, so the application can't be used.\nPlease contact support team." : null,
                "Device disabled");
        }

        /// <summary>
        /// Ends the application because it has not synced with the server for too long: days is the number of
        /// days since the last sync ("many" when no sync date is known); a message when showMessage.
        /// </summary>
        public static void ExitApp(string days, bool showMessage)
        {
            ExitWithMessage(showMessage ? "The application has not connected to the server for " + days + " days.\nPlease connect to internet, sync the application and start it again." : null,
                "Sync required");
        }

        private static void ExitWithMessage(string message, string caption)
        {
            try
            {
                if (message != null)
                    ShowMessage(message, caption, System.Windows.MessageBoxImage.Stop);
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
            }
            Environment.Exit(0);
        }

        // On the UI thread of the application (when there is one): a WPF message box.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string message, string caption, System.Windows.MessageBoxImage image)
        {
            System.Windows.Application app = System.Windows.Application.Current;
            Action show = () => System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, image);
            if (app != null && !app.Dispatcher.CheckAccess())
                app.Dispatcher.Invoke(show);
            else
                show();
        }

        #endregion

        #region MAC address

        private static string newMacAddress;
        private static string oldMacAddress;

        /// <summary>This device's MAC address (the one the database and packages are bound to).</summary>
        public static string GetMACAddress()
        {
            return GetMACAddress(null);
        }

        /// <summary>
        /// This device's MAC address as 12 upper-case hex digits, "" when there is none.
        /// flag null or "false": the address used since version 1.94 (the new one): the lowest address of
        /// the physical (Ethernet / Wi-Fi) adapters, whether connected or not, so that it does not change
        /// with the network in use. flag "true": the address used before (the old one): the first adapter
        /// that is up. The 1.94 upgrade and updateMacAddress move data and server records from the old one
        /// to the new one.
        /// </summary>
        public static string GetMACAddress(string flag)
        {
            try
            {
                if (flag != null && flag.Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    if (string.IsNullOrEmpty(oldMacAddress))
                        oldMacAddress = FindOldMacAddress();
                    return oldMacAddress;
                }
                if (string.IsNullOrEmpty(newMacAddress))
                    newMacAddress = FindNewMacAddress();
                return newMacAddress;
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
                return "";
            }
        }

        private static readonly NetworkInterfaceType[] physicalTypes =
        {
            NetworkInterfaceType.Ethernet, NetworkInterfaceType.Wireless80211, NetworkInterfaceType.GigabitEthernet,
            NetworkInterfaceType.FastEthernetT, NetworkInterfaceType.FastEthernetFx, NetworkInterfaceType.Ethernet3Megabit
        };

        private static string MacOf(NetworkInterface nic)
        {
            try
            {
                byte[] bytes = nic.GetPhysicalAddress().GetAddressBytes();
                if (bytes.Length != 6 || bytes.All(b => b == 0))
                    return "";
                return string.Concat(bytes.Select(b => b.ToString("X2")));
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string FindNewMacAddress()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            string mac = nics.Where(n => physicalTypes.Contains(n.NetworkInterfaceType))
                             .Select(MacOf).Where(m => m.Length > 0)
                             .OrderBy(m => m, StringComparer.Ordinal).FirstOrDefault();
            if (string.IsNullOrEmpty(mac))
                mac = nics.Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                          .Select(MacOf).Where(m => m.Length > 0)
                          .OrderBy(m => m, StringComparer.Ordinal).FirstOrDefault();
            return mac ?? "";
        }

        private static string FindOldMacAddress()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            string mac = nics.Where(n => n.OperationalStatus == OperationalStatus.Up
                                      && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                                      && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                             .Select(MacOf).FirstOrDefault(m => m.Length > 0);
            return string.IsNullOrEmpty(mac) ? FindNewMacAddress() : mac;
        }

        #endregion

        #region Network

        /// <summary>True when a network connection is up; otherwise false, with a message when tMessage.</summary>
        public static bool CheckNetworkConnectivity(bool tMessage)
        {
            bool available = false;
            try
            {
                available = NetworkInterface.GetIsNetworkAvailable();
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
            }
            if (!available && tMessage)
            {
                try
                {
                    ShowMessage("Please check your internet connection and try again.", "No Internet Connection", System.Windows.MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    LogFile(ex.Message, ex.ToString(), "");
                }
            }
            return available;
        }

        /// <summary>True when the address answers an HTTP GET (any answer below 500) within 15 seconds.</summary>
        public static bool CheckNetworkConnectivity(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = 15000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode < 500;
                }
            }
            catch (WebException ex)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    using (response)
                        return (int)response.StatusCode < 500;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Names of the server's methods (http://IP:PORT/Service.asmx/name).</summary>
        public static class WebServiceMethods
        {
            public const string GET_SERVER_DATETIME = "GET_SERVER_DATETIME";
            public const string CHECK_WINDOWS_APP_VERSION = "CHECK_WINDOWS_APP_VERSION";
            public const string RESET_PASSWORD = "RESET_PASSWORD";
            public const string SetStudentForgotPassword = "SetStudentForgotPassword";
            public const string changeStudentPassword = "changeStudentPassword";
            public const string GET_PROFILE = "GET_PROFILE";
            public const string UPDATE_STUDENT_PROFILE = "UPDATE_STUDENT_PROFILE";
            public const string SubmitTestResults = "SubmitTestResults";
            public const string GetStudentDashboardTestDetails = "GetStudentDashboardTestDetails";
            public const string CheckStudentDeviceEnabled = "CheckStudentDeviceEnabled";
            public const string CheckStudentBulkLicenseEnabled = "CheckStudentBulkLicenseEnabled";
            public const string updateMacAddress = "updateMacAddress";
            public const string GetPlayerParameters = "GetPlayerParameters";
            public const string GetLiveStreamDetailsForPlayer = "GetLiveStreamDetailsForPlayer";
            public const string GetScreenCaptureApps = "GetScreenCaptureApps";
            public const string GetStudentAccessForDownloaAndStreaming = "GetStudentAccessForDownloaAndStreaming";
        }

        /// <summary>
        /// The answer of a server method read into a dictionary: every element without child elements
        /// (the given one included), by local name (namespaces ignored) -> its text; the first one of a name wins.
        /// </summary>
        public class GenericNode
        {
            private readonly XElement element;

            public GenericNode(XElement element)
            {
                this.element = element;
            }

            public Dictionary<string, string> getResult()
            {
                Dictionary<string, string> result = new Dictionary<string, string>();
                if (element == null)
                    return result;
                foreach (XElement e in element.DescendantsAndSelf())
                {
                    if (e.HasElements)
                        continue;
                    string name = e.Name.LocalName;
                    if (!result.ContainsKey(name))
                        result.Add(name, e.Value);
                }
                return result;
            }
        }

        /// <summary>HTTP GET of url; its XML answer as a GenericNode dictionary; null when the call or the XML fails (logged without the query, which may hold a password).</summary>
        public static Dictionary<string, string> callWebService(string url)
        {
            try
            {
                string answer;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    answer = client.DownloadString(url);
                }
                return new GenericNode(XElement.Parse(answer)).getResult();
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), url == null ? "" : url.Split('?')[0]);
                return null;
            }
        }

        /// <summary>The same as a BackgroundWorker's DoWork: e.Argument is the url, e.Result the dictionary (null on failure).</summary>
        public void callWebService(object sender, DoWorkEventArgs e)
        {
            e.Result = callWebService(Convert.ToString(e.Argument));
        }

        /// <summary>A file to download (downloadFile's argument).</summary>
        public class Download
        {
            public string url;
            public string destination;
        }

        /// <summary>BackgroundWorker DoWork: downloads e.Argument (a Download); e.Result is the destination path, "" on failure.</summary>
        public static void downloadFile(object sender, DoWorkEventArgs e)
        {
            Download download = e.Argument as Download;
            try
            {
                if (download == null || string.IsNullOrEmpty(download.url) || string.IsNullOrEmpty(download.destination))
                {
                    e.Result = "";
                    return;
                }
                string folder = Path.GetDirectoryName(Path.GetFullPath(download.destination));
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(download.url, download.destination);
                }
                e.Result = download.destination;
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), download == null ? "" : download.url);
                try
                {
                    if (download != null && File.Exists(download.destination))
                        File.Delete(download.destination);
                }
                catch (Exception)
                {
                }
                e.Result = "";
            }
        }

        #endregion

        #region Registry-date cipher

        // AES-256-CBC; key and IV derived from this program's passphrase. Output is Base64 (no '-', which
        // the callers replace by '/' before Decrypt).
        private const string cipherPassphrase = "SHIELD.Utils/registry-dates";
        private static readonly byte[] cipherSalt = Encoding.ASCII.GetBytes("PELRARA.Utils.Salt");

        private static SymmetricAlgorithm CreateCipher()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(cipherPassphrase, cipherSalt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            return aes;
        }

        /// <summary>Encrypts text (the dates the program keeps in the registry); Decrypt reverses it.</summary>
        public static string Encrypt(string clearText)
        {
            byte[] clear = Encoding.UTF8.GetBytes(clearText ?? "");
            using (SymmetricAlgorithm cipher = CreateCipher())
            using (ICryptoTransform encryptor = cipher.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(clear, 0, clear.Length));
            }
        }

        /// <summary>The text Encrypt made; FormatException when the value was not made by Encrypt.</summary>
        public static string Decrypt(string cipherText)
        {
            try
            {
                byte[] data = Convert.FromBase64String((cipherText ?? "").Trim());
                using (SymmetricAlgorithm cipher = CreateCipher())
                using (ICryptoTransform decryptor = cipher.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (FormatException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new FormatException("The value was not made by Utils.Encrypt.", ex);
            }
        }

        #endregion

        #region Dates in Unix milliseconds

        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Milliseconds since 1970-01-01 UTC, now.</summary>
        public static long Millis
        {
            get { return getCurrentDateTimeInmSec(); }
        }

        /// <summary>Milliseconds since 1970-01-01 UTC, now.</summary>
        public static long getCurrentDateTimeInmSec()
        {
            return (long)(DateTime.UtcNow - unixEpoch).TotalMilliseconds;
        }

        /// <summary>The local time (Kind Local) of a count of milliseconds since 1970-01-01 UTC (integer or decimal text).</summary>
        public static DateTime getDateTimeFromMills(string millis)
        {
            string text = (millis ?? "").Trim();
            long ms;
            if (!long.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out ms))
                ms = (long)double.Parse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            return unixEpoch.AddMilliseconds(ms).ToLocalTime();
        }

        #endregion

        #region Screen capture and Aero

        private const uint WDA_NONE = 0x0;
        private const uint WDA_MONITOR = 0x1;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowDisplayAffinity(IntPtr hWnd, uint dwAffinity);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmIsCompositionEnabled([MarshalAs(UnmanagedType.Bool)] out bool enabled);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmEnableComposition(uint uCompositionAction);

        private const uint DWM_EC_DISABLECOMPOSITION = 0;
        private const uint DWM_EC_ENABLECOMPOSITION = 1;

        /// <summary>When prevent, the window's content shows black in screen captures and recordings (WDA_MONITOR); otherwise normal.</summary>
        public static bool PreventScreenCapture(IntPtr hWnd, bool prevent)
        {
            if (hWnd == IntPtr.Zero)
                return false;
            return SetWindowDisplayAffinity(hWnd, prevent ? WDA_MONITOR : WDA_NONE);
        }

        /// <summary>True when desktop composition (Aero) is on (always on since Windows 8); false before Vista or when unknown.</summary>
        public static bool checkAeroEnabled()
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
                    return false;
                bool enabled;
                DwmIsCompositionEnabled(out enabled);
                return enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Turns desktop composition off (disable) or back on (false, the callers' use); no effect since Windows 8.</summary>
        public static void DisableAero(bool disable = false)
        {
            try
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || Environment.OSVersion.Version.Major < 6)
                    return;
                DwmEnableComposition(disable ? DWM_EC_DISABLECOMPOSITION : DWM_EC_ENABLECOMPOSITION);
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
            }
        }

        #endregion

        #region Extensions of decrypted files

        // The decrypted copy of a media file gets a random extension (".xyz"), which Windows Media Player
        // does not know: it asks before playing such a file, or refuses it. Each random extension is entered
        // for the current user as a media extension (the values WMP keeps for its own .mp4/.mp3: Permissions
        // and Runtime), and removed again when the decrypted file is gone.
        private const string wmpUserExtensionsKey = @"Software\Microsoft\MediaPlayer\Player\Extensions";
        private const string wmpMachineExtensionsKey = @"SOFTWARE\Microsoft\Multimedia\WMPlayer\Extensions";

        /// <summary>Enters the extension (".xyz") for the media player of the current user, with the values read from .mp4's entry.</summary>
        public static void ReadAndCreateExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return;
            string ext = extension.StartsWith(".") ? extension : "." + extension;

            int permissions = 15, runtime = 7;
            try
            {
                using (RegistryKey reference = Registry.LocalMachine.OpenSubKey(wmpMachineExtensionsKey + @"\.mp4"))
                {
                    if (reference != null)
                    {
                        object value = reference.GetValue("Permissions");
                        if (value is int) permissions = (int)value;
                        value = reference.GetValue("Runtime");
                        if (value is int) runtime = (int)value;
                    }
                }
            }
            catch (Exception)
            {
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(wmpUserExtensionsKey + @"\" + ext))
            {
                if (key.GetValue("Permissions") == null)
                    key.SetValue("Permissions", permissions, RegistryValueKind.DWord);
                if (key.GetValue("Runtime") == null)
                    key.SetValue("Runtime", runtime, RegistryValueKind.DWord);
            }
        }

        /// <summary>Removes the extension's entry that ReadAndCreateExtension made.</summary>
        public static void DeleteExtension(string extension)
        {
            if (string.IsNullOrWhiteSpace(extension))
                return;
            string ext = extension.StartsWith(".") ? extension : "." + extension;
            Registry.CurrentUser.DeleteSubKeyTree(wmpUserExtensionsKey + @"\" + ext, false);
        }

        /// <summary>
        /// Deletes the decrypted temporary files listed in the user setting DecFilePaths (comma-separated)
        /// and their folders when empty (the random folder and the GUID folder above it); keeps in the
        /// setting those that could not be deleted (still open).
        /// </summary>
        public static void deleteIfAnyDecFileLeftAlive()
        {
            try
            {
                string paths = SHIELD.Properties.Settings.Default.DecFilePaths;
                if (string.IsNullOrWhiteSpace(paths))
                    return;

                List<string> left = new List<string>();
                foreach (string p in paths.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string path = p.Trim();
                    if (path.Length == 0)
                        continue;
                    try
                    {
                        if (File.Exists(path))
                            File.Delete(path);
                        DirectoryInfo folder = new FileInfo(path).Directory;
                        for (int level = 0; level < 2 && folder != null && folder.Exists; level++)
                        {
                            if (folder.EnumerateFileSystemInfos().Any())
                                break;
                            DirectoryInfo parent = folder.Parent;
                            folder.Delete();
                            folder = parent;
                        }
                    }
                    catch (Exception)
                    {
                        if (File.Exists(path))
                            left.Add(path);
                    }
                }

                SHIELD.Properties.Settings.Default.DecFilePaths = string.Join(",", left);
                SHIELD.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
            }
        }

        #endregion

        #region Packages, files and images

        /// <summary>True when the package (folder name) in the package path is in the imported-packages table.</summary>
        public static bool isPackageImported(string pkgPath, string pkgName)
        {
            if (string.IsNullOrEmpty(pkgPath) || string.IsNullOrEmpty(pkgName))
                return false;
            return DB_Helper.getInstance().isPackageExists(pkgName, pkgPath);
        }

        /// <summary>A new empty file in the user's temporary folder.</summary>
        public static string GetTempFilePath()
        {
            return Path.GetTempFileName();
        }

        /// <summary>The image coded in Base64 (a profile picture); null when empty or not an image.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Windows.Media.ImageSource Base64ToImage(string base64)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(base64))
                    return null;
                byte[] bytes = Convert.FromBase64String(base64.Trim());
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    image.BeginInit();
                    image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
                return null;
            }
        }

        /// <summary>The file's bytes in Base64; "" when it can't be read.</summary>
        public static string ImageToBase64(string imagePath)
        {
            try
            {
                return Convert.ToBase64String(File.ReadAllBytes(imagePath));
            }
            catch (Exception ex)
            {
                LogFile(ex.Message, ex.ToString(), "");
                return "";
            }
        }

        /// <summary>Writes the image src scaled to width x height into dst (format from dst's extension, PNG otherwise).</summary>
        public static void ResizeImage(string src, string dst, int width, int height)
        {
            using (System.Drawing.Image source = System.Drawing.Image.FromFile(src))
            using (System.Drawing.Bitmap target = new System.Drawing.Bitmap(width, height))
            {
                target.SetResolution(source.HorizontalResolution, source.VerticalResolution);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(target))
                {
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    g.DrawImage(source, 0, 0, width, height);
                }

                string ext = (Path.GetExtension(dst) ?? "").ToLowerInvariant();
                System.Drawing.Imaging.ImageFormat format =
                    ext == ".jpg" || ext == ".jpeg" ? System.Drawing.Imaging.ImageFormat.Jpeg :
                    ext == ".bmp" ? System.Drawing.Imaging.ImageFormat.Bmp :
                    ext == ".gif" ? System.Drawing.Imaging.ImageFormat.Gif :
                    System.Drawing.Imaging.ImageFormat.Png;
                target.Save(dst, format);
            }
        }

        #endregion
    }
}
