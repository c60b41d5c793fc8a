/*
 * Drives a single status window that takes one content file path, checks that its package is
 * licensed and registered in the local database, and then decrypts the file and opens it in a
 * matching viewer. The steps run through four integer status properties whose setters chain them:
 * a successful license renewal starts the package import, a successful package import starts the
 * file import, and a successful file import starts file opening. Any failure value shuts the
 * application down. Clock-tampering checks keep encrypted timestamps and a counter in a
 * current-user registry subkey. Long steps run on BackgroundWorker instances whose completion
 * handlers set the next status on the UI thread.
 */
using ProductKeyBox;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using java.net;
using PELRARA;
using System.ComponentModel;
using System.Management;
using System.Xml;
using System.Runtime.InteropServices;
using SHIELD.Helpers;
using System.Globalization;
using Newtonsoft.Json;
using SHIELD.TestPaper;

namespace SHIELD.SingleWindow
{
    public partial class Bridge : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Optional overlay that the activation-key loop in startImportingPackage hides while the
        /// key dialog is open and shows again before each verification attempt. Every use goes
        /// through the null-conditional operator, so the field may stay null without breaking that
        /// loop.
        /// </summary>
        private PopUp popup = null;
        private ProgressBar pb = null;
        /// <summary>
        /// Read from App2.config at start-up. Window_Loaded compares it with the text "1"; that
        /// value makes it create a default student profile when none exists, instead of asking the
        /// user to log in.
        /// </summary>
        private string GuestMode;
        private string extension;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the four status properties. Each setter calls it before
        /// acting on the new value, so a binding already sees the new status when the next step in
        /// the chain starts.
        /// </summary>
        private void OnPropertyRaised(string propertyname)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        private int _prRenewLicense { get; set; } = 0;
        /// <summary>
        /// Status of license renewal. 1 shows the progress text, 2 shows failure and shuts the
        /// application down, and 3 shows success and calls ImportPackage, so a renewed license runs
        /// through the whole date and package check again. Any other value, such as 0, only raises
        /// the change notification.
        /// </summary>
        public int prRenewLicense
        {
            get { return _prRenewLicense; }
            set
            {
                _prRenewLicense = value; OnPropertyRaised("prRenewLicense");
                switch (_prRenewLicense)
                {
                    case 1:
                        lblMessage.Text = "Renew License";
                        break;
                    case 2:
                        lblMessage.Text = "Renew License failed";
                        // Failure ends the application here. No earlier step is retried, so every
                        // caller that sets 2 must already have shown its own message.
                        App.Current.Shutdown();
                        break;
                    case 3:
                        lblMessage.Text = "Renew License success"; // import package
                        ImportPackage();
                        break;
                }
            }
        }

        private int _prImportPackage { get; set; } = 0;
        /// <summary>
        /// Status of the package check and import. 1 while checking, 2 fails and shuts down, and 3
        /// means the package is registered, enabled and present on disk; 3 moves on to ImportFile.
        /// CheckDateAndProceed sets 0 before handing over to renewal, which changes no text and
        /// starts nothing.
        /// </summary>
        public int prImportPackage
        {
            get { return _prImportPackage; }
            set
            {
                _prImportPackage = value; OnPropertyRaised("prImportPackage");
                switch (_prImportPackage)
                {
                    case 1:
                        lblMessage.Text = "Checking package accessibilty";
                        break;
                    case 2:
                        lblMessage.Text = "Package can't be accessed";
                        App.Current.Shutdown();
                        break;
                    case 3:
                        lblMessage.Text = "Package can be accessed"; // import file
                        // The single opened file is imported only after its package is confirmed,
                        // because startImportingFile reads the package's stored token by package
                        // name and path.
                        ImportFile();
                        break;
                }
            }
        }

        private int _prImportFile { get; set; } = 0;
        /// <summary>
        /// Status of adding the opened file to the media table. 1 while importing, 2 fails and
        /// shuts down, and 3 moves on to OpenFile, so decryption always follows a completed file
        /// import.
        /// </summary>
        public int prImportFile
        {
            get { return _prImportFile; }
            set
            {
                _prImportFile = value; OnPropertyRaised("prImportFile");
                switch (_prImportFile)
                {
                    case 1:
                        lblMessage.Text = "Checking file accessibilty";
                        break;
                    case 2:
                        lblMessage.Text = "File can't be accessed";
                        App.Current.Shutdown();
                        break;
                    case 3:
                        lblMessage.Text = "File can be accessed";
                        // OpenFile starts the decryption worker. Its completion handler later sets
                        // prOpenFile, the last status in the chain.
                        OpenFile();// Open file
                        break;
                }
            }
        }

        private int _prOpenFile { get; set; } = 0;
        /// <summary>
        /// Final status of the chain. 1 while decrypting, 2 on failure with shutdown, and 3 once a
        /// viewer has been created. Nothing is chained after 3; the viewers' Closed handlers end
        /// the application themselves.
        /// </summary>
        public int prOpenFile
        {
            get { return _prOpenFile; }
            set
            {
                _prOpenFile = value; OnPropertyRaised("prOpenFile");
                switch (_prOpenFile)
                {
                    case 1:
                        lblMessage.Text = "Opening file";
                        break;
                    case 2:
                        lblMessage.Text = "File can't be opened";
                        App.Current.Shutdown();
                        break;
                    case 3:
                        lblMessage.Text = "File opened"; break;
                }
            }
        }

        public string currentPkgNameNew
        {
            get; set;
        }
        /// <summary>
        /// Name of the package folder that contains filePath, found by getPackageName. Together
        /// with currentPkgPath it is the key for every package lookup, validity check and update in
        /// the database.
        /// </summary>
        private string currentPkgName;
        private string mediaPath = "";
        private string mediaPathNew = "";
        private string mediaPathParent = "";
        private string mediaPathParentNew = "";
        /// <summary>
        /// Prefix of filePath that ends with the media folder name. It is removed from absolute
        /// file paths to get the package-relative paths stored in and looked up from media records.
        /// </summary>
        private string currentPkgPath;
        /// <summary>
        /// When true, Window_Loaded refuses any file whose drive root is not a CD-ROM drive.
        /// </summary>
        private bool AllowOnlyCDPackages = false;
        /// <summary>
        /// Re-encryption helper shared by package import, single-file import and license renewal.
        /// VerifyToken writes the package configuration and license through it, so it has to be
        /// created by startImportingPackage before verification; otherwise that write fails inside
        /// its own catch.
        /// </summary>
        zenmelor.decrypter.ConvertAndAdd convertAndAdd = null;
        /// <summary>
        /// Last rejection message from the server, set by VerifyToken when the response status is
        /// not true. The activation-key loops put it into the key dialog after a failed attempt.
        /// </summary>
        private string errorMessage = "";
        /// <summary>
        /// Values from a successful verification, read by startImportingPackage when it re-encrypts
        /// files and builds the package row. ImportPackage resets them to empty strings, and the
        /// import completion sets them to null, so they only hold values during one import run.
        /// </summary>
        private string VERIFIED_TOKEN = "";
        private string VERIFIED_ACTIVATION_CODE = "";
        private string VERIFIED_START_DATE = "";
        private string VERIFIED_EXPIRY_DATE = "";
        /// <summary>
        /// Activation code already stored for a token, set by verifyToken from the database. While
        /// it is non-empty, VerifyToken skips its local shortcut, and startImportingPackage runs a
        /// second verification with this code.
        /// </summary>
        private string UNIQUE_PKG_NAME_ACT_CODE = "";

        //vars for import package
        private int filesNotImportedCount = 0;
        /// <summary>
        /// Filled by the background import and read, then reset to zero, by the import completion.
        /// The catch in startImportingPackage sets the imported count to zero, so an import that
        /// throws is reported as a failure.
        /// </summary>
        private int filesImportedCount = 0;

        //vars for open file
        private string filePath;
        /// <summary>
        /// Decrypter used by startDecryptingFile. When decryption yields no file, this object
        /// becomes the worker result so that doneDecryptingFile can read its error code.
        /// </summary>
        zenmelor.decrypter.DecryptAndPlay decryptAndPlay = null;
        /// <summary>
        /// Absolute paths of the files decrypted in this session, appended by doneDecryptingFile
        /// when a file reaches a viewer.
        /// </summary>
        private List<string> decrptedFilePathsList = new List<string>();
        /// <summary>
        /// Viewer type chosen by OpenFile from the extension and read by doneDecryptingFile. It is
        /// reset to -1 after a decrypted file has been handed to a viewer.
        /// </summary>
        private int currentFileType;

        /// <summary>
        /// Static package path set by startImportingPackage before verification starts. Both token
        /// methods read it and then append the PkgInfo file name to it.
        /// </summary>
        internal static String filepkgpath;
        private List<FileOrFolderInfo> lsFilesOrFolders = new List<FileOrFolderInfo>();
        /// <summary>
        /// Static count of finished import attempts. Each branch of the import completion handler
        /// adds one, whether the import succeeded or failed.
        /// </summary>
        static int importCount;
        /// <summary>
        /// Builds the window, refuses to run next to another copy of this process, and loads paths
        /// and settings. The later steps start from Window_Loaded.
        /// </summary>
        public Bridge()
        {
            InitializeComponent();

            try
            {
                string processName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                System.Diagnostics.Process[] p = System.Diagnostics.Process.GetProcessesByName(processName);
                // GetProcessesByName also returns this process, so a length of 2 means exactly one
                // other copy is running; a notice that closes itself after 1000 ms is then shown
                // before shutdown. With three or more copies the shutdown happens without a
                // notice.
                if (p.Length > 1)
                {
                    if (p.Length == 2)
                    {
                        System.Windows.Forms.AutoClosingMessageBox.Show(processName +" already running", null, 1000);
                    }
                    Application.Current.Shutdown();
                }
            }
            catch (Exception)
            {
            }
            // Shutdown does not end the constructor, so InitValues still runs on the shutdown
            // path; it only reads configuration and paths.
            InitValues();
        }

        /// <summary>
        /// Loads the settings and derives the package path and name from Utils.FilePath. All reads
        /// share one try, so the first exception skips the remaining assignments and leaves those
        /// fields at their defaults, such as a null package path.
        /// </summary>
        private void InitValues()
        {
            try
            {
                GuestMode = AppSettings.GetValueForKey("App2.config", "GuestMode");
                mediaPathParent = ConfigurationManager.AppSettings.Get("MediaPathParent");
                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
                mediaPathParentNew = ConfigurationManager.AppSettings.Get("MediaPathParentNew");
                mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");
                // Convert.ToBoolean returns false for a missing value and accepts true or false in
                // any letter case; any other text throws and skips the lines below.
                AllowOnlyCDPackages = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "AllowOnlyCDPackages"));
                filePath = Utils.FilePath;

                // filePath has to be assigned before these two calls, because both derive their
                // result from it.
                currentPkgPath = getPackagePath(filePath);
                currentPkgName = getPackageName(filePath);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Returns the part of filePath up to and including the first occurrence of the media
        /// folder name. Both names are reloaded from configuration on every call. Example: with
        /// MediaPath set to media and filePath E:\data\media\Physics\ch1.pdf, IndexOf gives 8, plus
        /// the length 5 gives 13, so the result is E:\data\media.
        /// </summary>
        private string getPackagePath(string filePath)
        {
            string packagePath = string.Empty;
            try
            {
                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
                mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");

                // mediaPathNew is tried first, so a path that contains both names is cut at the
                // new-layout name. The test is a plain substring search, so the first occurrence
                // anywhere in the path decides where the cut falls.
                if (filePath.Contains(mediaPathNew))
                {
                    packagePath = filePath.Substring(0, (filePath.IndexOf(mediaPathNew, 0, filePath.Length) + mediaPathNew.Length));
                }
                else if (filePath.Contains(mediaPath))
                {
                    packagePath = filePath.Substring(0, (filePath.IndexOf(mediaPath, 0, filePath.Length) + mediaPath.Length));
                }
            }
            catch (Exception)
            { }

            // An empty string means neither name occurs or an exception was swallowed.
            // getPackageName then finds no package, and the later lookups use the empty path.
            return packagePath;
        }

        /// <summary>
        /// Finds the package folder that holds filePath. It first cuts the media-folder prefix the
        /// same way as getPackagePath, then scans that folder's subfolders in the order the file
        /// system lists them.
        /// </summary>
        private string getPackageName(string filePath)
        {
            string packageName = string.Empty;
            string currentPackagePath = string.Empty;
            try
            {
                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
                mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");

                if (filePath.Contains(mediaPathNew))
                {
                    currentPackagePath = filePath.Substring(0, (filePath.IndexOf(mediaPathNew, 0, filePath.Length) + mediaPathNew.Length));
                }
                else if (filePath.Contains(mediaPath))
                {
                    currentPackagePath = filePath.Substring(0, (filePath.IndexOf(mediaPath, 0, filePath.Length) + mediaPath.Length));
                }

                if (currentPackagePath != string.Empty)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(currentPackagePath);
                    DirectoryInfo[] pkgDirs = dirInfo.GetDirectories();
                    for (int i = 0; i < pkgDirs.Length; i++)
                    {
                        string folderName = pkgDirs[i].Name;
                        // Folders whose names start with a dot, such as the hierarchy and
                        // question-bank folders, are skipped. The first remaining folder whose
                        // combined path occurs in filePath is the package. Example: package path
                        // E:\data\media with subfolder Physics and file
                        // E:\data\media\Physics\ch1.pdf gives Physics.
                        if (folderName.StartsWith(".") || !filePath.Contains(Path.Combine(currentPackagePath, folderName)))
                            continue;
                        else
                        {
                            packageName = folderName;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // An empty name means no matching subfolder, an empty package path, or a directory
            // error swallowed above.
            return packageName;
        }

        /// <summary>
        /// Starts the package check on the UI thread. Registry state decides the route: a tamper
        /// counter above 1 locks the application, a network connection fetches the server time, and
        /// without a network the stored encrypted timestamps are checked. Every route either ends
        /// in CheckDateAndProceed or in a status of 2.
        /// </summary>
        private void ImportPackage()
        {
            prImportPackage = 1;
            try
            {
                // Results of any earlier verification are cleared so that the import below cannot
                // reuse a previous run's token or dates.
                VERIFIED_TOKEN = "";
                VERIFIED_ACTIVATION_CODE = "";
                UNIQUE_PKG_NAME_ACT_CODE = "";
                VERIFIED_START_DATE = "";
                VERIFIED_EXPIRY_DATE = "";

                string regSubKey = ConfigurationManager.AppSettings.Get("RegSubkey");
                // The subkey is opened before CreateSubKey below creates it, so a null registryKey
                // means the subkey did not exist when this run began.
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regSubKey, true);
                int count = 0;

                Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubKey);
                string condition = "c";
                // A missing subkey means a first run, and the current local time is stored,
                // encrypted, as the exit timestamp ApExdt.
                if (registryKey == null)
                {
                    // Exit date is applicatoin excution date
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                    // The format's slash is the culture's date separator, which can be a dash, so
                    // dashes are turned into slashes. Later parsing uses the invariant culture,
                    // which expects slashes.
                    key.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    key.Close();
                }
                else
                {
                    // Registry.GetValue needs the full key name, which RegistryKey.ToString
                    // supplies, for example HKEY_CURRENT_USER followed by the subkey path. It
                    // returns null when the value is absent. The value c is the counter kept by
                    // Warning; once it is above 1, Warning shows the lock message.
                    if (Microsoft.Win32.Registry.GetValue(registryKey.ToString(), condition, null) == null)
                        ;
                    else
                    {
                        count = Convert.ToInt16(key1.GetValue("c"));
                        if (count > 1)
                        {
                            Warning();
                            return;
                        }
                    }
                }

                // With a network available, the server time is fetched and the flow continues in
                // worker_GetServerDateTimeCompleted2. Without one, the stored timestamps below are
                // used instead.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // As the internet is available
                    GetServerDateAndContinue();
                }
                else
                {
                    // Offline route: the subkey is opened again, and ApExdt and then IntAcessDt
                    // are checked in that order.
                    string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                    Microsoft.Win32.RegistryKey registryKey_2 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regSubkey, true);
                    if (registryKey_2 == null)
                    {
                        Utils utils = new Utils();
                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            lblSubMessage.Text = "Verifying system date time, please wait...";
                            // The server-time request is a GET to Service.asmx with the method
                            // name taken from Utils.WebServiceMethods. utils.callWebService runs
                            // as the DoWork handler, and its dictionary arrives as e.Result in the
                            // completion handler.
                            string _URL = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                            BackgroundWorker backgroundWorker = new BackgroundWorker();
                            backgroundWorker.WorkerReportsProgress = true;
                            backgroundWorker.DoWork += new DoWorkEventHandler(utils.callWebService);
                            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted1);
                            backgroundWorker.RunWorkerAsync(_URL);
                        }
                        else
                        {
                            MessageBox.Show("Please connect to internet \nand verify system date time \nand proceed with the application.", "No Internet Connection", MessageBoxButton.OK, MessageBoxImage.Information);
                            // Without a network the user is asked to connect, and the import fails
                            // with status 2.
                            prImportPackage = 2;
                        }
                    }
                    else
                    {
                        // Step 3:- Verifiy previous package date and exit date time
                        Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                        string condition1 = "ApExdt";
                        // Without an exit timestamp, one is written now; on this pass the method
                        // does nothing more.
                        if (Microsoft.Win32.Registry.GetValue(registryKey_2.ToString(), condition1, null) == null)
                        {
                            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                            key.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                            key.Close();
                        }
                        else
                        {
                            Microsoft.Win32.RegistryKey intAccessKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                            string condition2 = "IntAcessDt";
                            // IntAcessDt is the last server time that was saved. While it is
                            // absent, a server check is required; offline this ends in a message
                            // and status 2.
                            if (Microsoft.Win32.Registry.GetValue(registryKey_2.ToString(), condition2, null) == null)
                            {
                                Utils utils = new Utils();
                                ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                                if (NetworkInterface.GetIsNetworkAvailable())
                                {
                                    lblSubMessage.Text = "Verifying system date time, please wait...";
                                    string _URL = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                                    BackgroundWorker backgroundWorker = new BackgroundWorker();
                                    backgroundWorker.WorkerReportsProgress = true;
                                    backgroundWorker.DoWork += new DoWorkEventHandler(utils.callWebService);
                                    backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted3);
                                    backgroundWorker.RunWorkerAsync(_URL);
                                }
                                else
                                {
                                    MessageBox.Show("Please connect to inernet, and try again. \nThis is a one time system date verification process.", "System Date Verifiction");
                                    prImportPackage = 2;
                                }
                            }
                            else
                            {
                                // date registering completed now verifiy exit date

                                Microsoft.Win32.RegistryKey key3 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                                // Both stored timestamps are decrypted and parsed with the
                                // invariant culture in the same format that was used to write
                                // them, after the same dash-to-slash step.
                                DateTime IntAccessDt = DateTime.ParseExact(Utils.Decrypt((key3.GetValue("IntAcessDt").ToString().Replace("-", "/").Trim())),
                                                                        "M/d/yyyy h:mm:ss tt",
                                                                        System.Globalization.CultureInfo.InvariantCulture);

                                Microsoft.Win32.RegistryKey key4 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                                DateTime AppEx_Date = DateTime.ParseExact(Utils.Decrypt((key4.GetValue("ApExdt").ToString().Replace("-", "/").Trim())),
                                                                        "M/d/yyyy h:mm:ss tt",
                                                                        System.Globalization.CultureInfo.InvariantCulture);
                                // When today's UTC date has reached the stored exit date, the exit
                                // timestamp is moved to now. The older AppEx_Date read above is
                                // still what gets passed on.
                                if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(AppEx_Date, TimeZoneInfo.Local).Date)
                                {
                                    key4.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                    key4.Close();
                                }

                                // A system date earlier than either stored date makes
                                // CheckDateAndProceed either stop or raise the tamper warning.
                                CheckDateAndProceed(IntAccessDt, AppEx_Date, currentPkgName);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Checks the dates and the package state, then either finishes the package step or starts
        /// an import. Today's UTC date must be on or after both the server date and the stored exit
        /// date. If today is before the server date nothing happens; if only the exit date lies
        /// ahead, Warning is raised. An imported package is checked for validity, enabled flag and
        /// mounted folder. A package not yet imported is imported in the background, unless another
        /// package already uses its name.
        /// </summary>
        private void CheckDateAndProceed(DateTime internetDate, DateTime appExitDate, string curPkgName)
        {
            try
            {
                // Stored local times are converted to UTC and the time of day is dropped, so any
                // time on the same UTC day passes. Example: with a server date on the 15th and a
                // system date on the 13th, this test fails and the method returns without a status
                // change.
                if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(internetDate, TimeZoneInfo.Local).Date)
                {
                    //Check exit time has been modified or not
                    if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(appExitDate, TimeZoneInfo.Local).Date)
                    {
                        currentPkgName = curPkgName;
                        // isPackageImported decides the branch. An imported package is only
                        // validated here and is never imported again.
                        if (Utils.isPackageImported(currentPkgPath, currentPkgName))
                        {
                            Result result = DB_Helper.getInstance().isPackageValidToOpenNew(currentPkgName, currentPkgPath);
                            // resultCode 1 means the package may be opened. Any other result whose
                            // SpecialTag is expired offers renewal, and every other result is
                            // shown as a message and fails.
                            if (result.resultCode == 1)
                            {
                                if (DB_Helper.getInstance().isPackageEnabled(currentPkgName, currentPkgPath))
                                {
                                    if (Directory.Exists(Path.Combine(currentPkgPath, currentPkgName)))
                                    {
                                        // Success also needs the package folder on disk, because
                                        // the database row remains when a removable drive is not
                                        // mounted.
                                        prImportPackage = 3;
                                        return;
                                    }
                                    else
                                    {
                                        MessageBoxResult ms = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                        prImportPackage = 2;
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Package has been disabled.\nSo, you can't access the package contents.\nPlease contact SHIELD support team.", "Package disabled", MessageBoxButton.OK);
                                    prImportPackage = 2;
                                }
                            }
                            else
                            {
                                if (result.SpecialTag != null && result.SpecialTag.ToLower().Trim().Equals("expired"))
                                {
                                    MessageBoxResult msg2 = MessageBox.Show(result.Message + "\nDo you want to continue?", result.Caption, MessageBoxButton.YesNo);
                                    if (msg2 == MessageBoxResult.Yes)
                                    {
                                        // Status 0 raises only the notification, so the import is
                                        // not marked failed while RenewLicense runs. If the user
                                        // declines renewal, nothing changes and the window stays
                                        // open.
                                        prImportPackage = 0;
                                        RenewLicense();
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(result.Message, result.Caption);
                                    prImportPackage = 2;
                                }
                            }
                            return; //Step 2:- No need to import package
                        }
                        else
                        {
                            if (DB_Helper.getInstance().isPackageNameExists(currentPkgName))
                            {
                                // A name that is already in the database blocks the import. When
                                // the user agrees, Window1 receives this window, the package path
                                // and the package name so that the package can be renamed.
                                MessageBoxResult msg2 = MessageBox.Show("A package with same name is already exists, it is recommended to rename the current package. Do you want to rename it?", "Package Name Conflict", MessageBoxButton.YesNo);
                                if (msg2 == MessageBoxResult.Yes)
                                {
                                    Window1 window1 = new Window1(this, currentPkgPath, currentPkgName);
                                }
                                return;
                            }
                            else
                            {
                                // Without connectivity the method returns and no status is set.
                                if (!Utils.CheckNetworkConnectivity(true))
                                    return;
                                String pkgInfo = ConfigurationManager.AppSettings.Get("PkgInfo");
                                String fil = currentPkgPath + "\\" + pkgInfo;
                                // The two branches below run the same steps whether or not the
                                // PkgInfo file exists: they require the package folder, then start
                                // a background import when the database does not consider the
                                // package valid to open.
                                if (File.Exists(fil))
                                {
                                    if (Utils.CheckNetworkConnectivity(true))
                                    {
                                        if (Directory.Exists(currentPkgPath + "\\" + currentPkgName))
                                        {
                                            if (importCount > 0)
                                            {
                                                if (Utils.isPackageImported(currentPkgPath, currentPkgName))
                                                {
                                                }
                                                else
                                                {
                                                    if (DB_Helper.getInstance().isPackageValidToOpen(currentPkgName, currentPkgPath))
                                                    {
                                                        if (Directory.Exists(Path.Combine(currentPkgPath, currentPkgName)))
                                                        {
                                                        }
                                                    }
                                                }
                                            }

                                            // The import runs on a BackgroundWorker with the
                                            // package path as its argument. startImportingPackage
                                            // does the work, and doneImportingPackage continues on
                                            // the thread that started the worker.
                                            if (!DB_Helper.getInstance().isPackageValidToOpen(currentPkgName, currentPkgPath))
                                            {
                                                lblSubMessage.Text = "Preparing the package for first time usage, this may take few seconds/minutes depending on your system configuration.";

                                                BackgroundWorker bgw = new BackgroundWorker();
                                                bgw.WorkerReportsProgress = true;
                                                bgw.DoWork += new DoWorkEventHandler(this.startImportingPackage);
                                                bgw.WorkerReportsProgress = true;
                                                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.doneImportingPackage);
                                                bgw.RunWorkerAsync(currentPkgPath);
                                            }
                                            else
                                            {
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // A missing package folder is treated as an unmounted
                                            // removable drive, and the import fails.
                                            MessageBoxResult ms = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                            prImportPackage = 2;
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    if (Utils.CheckNetworkConnectivity(true))
                                    {
                                        if (Directory.Exists(currentPkgPath + "\\" + currentPkgName))
                                        {
                                            if (importCount > 0)
                                            {
                                                if (Utils.isPackageImported(currentPkgPath, currentPkgName))
                                                {
                                                }
                                                else
                                                {
                                                    if (DB_Helper.getInstance().isPackageValidToOpen(currentPkgName, currentPkgPath))
                                                    {
                                                        if (Directory.Exists(Path.Combine(currentPkgPath, currentPkgName)))
                                                        {
                                                        }
                                                    }
                                                }
                                            }

                                            if (!DB_Helper.getInstance().isPackageValidToOpen(currentPkgName, currentPkgPath))
                                            {
                                                lblSubMessage.Text = "Preparing the package for first time usage, this may take few seconds/minutes depending on your system configuration.";
                                                BackgroundWorker bgw = new BackgroundWorker();
                                                bgw.WorkerReportsProgress = true;
                                                bgw.DoWork += new DoWorkEventHandler(this.startImportingPackage);
                                                bgw.WorkerReportsProgress = true;
                                                bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.doneImportingPackage);
                                                bgw.RunWorkerAsync(currentPkgPath);
                                            }
                                        }
                                        else
                                        {
                                            MessageBoxResult ms = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                            prImportPackage = 2;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when today's date is before the stored exit date, which this
                        // code treats as the clock having been set back.
                        Warning();
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Collects, recursively, every file under path whose extension carries one of six markers,
        /// and appends one FileInfo_Class per file to the shared list. The list order is
        /// depth-first: a folder's files come before its subfolders.
        /// </summary>
        private void getFilesList(string path, List<FileInfo_Class> filesInfo)
        {
            try
            {
                FileInfo_Class info;
                DirectoryInfo directoryInfo = new DirectoryInfo(path);
                FileInfo[] fInfo = directoryInfo.GetFiles("*.*");
                foreach (FileInfo fileInfo in fInfo)
                {
                    string ext = fileInfo.Extension;
                    // The search starts at index 1 to skip the dot, and a marker anywhere after it
                    // counts. Length above 3 rules out extensions shorter than four characters.
                    // Example: .eml gives IndexOf 1 and is kept; .pdf gives -1 for every marker
                    // and is skipped.
                    if (ext.Length > 3 && (ext.IndexOf("eub", 1, StringComparison.CurrentCultureIgnoreCase) != -1
                                            || ext.IndexOf("eum", 1, StringComparison.CurrentCultureIgnoreCase) != -1
                                            || ext.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1
                                            || ext.IndexOf("epb", 1, StringComparison.CurrentCultureIgnoreCase) != -1
                                            || ext.IndexOf("epd", 1, StringComparison.CurrentCultureIgnoreCase) != -1
                                            || ext.IndexOf("ewf", 1, StringComparison.CurrentCultureIgnoreCase) != -1))
                    {
                        info = new FileInfo_Class();
                        info.Name = fileInfo.Name;
                        // Sizes above uint.MaxValue are clamped instead of wrapping. Example: a
                        // 5,000,000,000-byte file is stored as 4,294,967,295.
                        info.length = (uint)Math.Min(fileInfo.Length, uint.MaxValue);
                        info.DirectoryName = fileInfo.DirectoryName;
                        info.FullName = fileInfo.FullName;
                        info.Extension = ext;
                        System.Console.WriteLine(fileInfo.Extension);
                        System.Console.WriteLine(fileInfo.FullName);
                        filesInfo.Add(info);
                    }
                }

                // Every subfolder is walked, including those starting with a dot. An exception
                // ends the scan of that folder without notice, while the caller's loop goes on
                // with its remaining subfolders.
                DirectoryInfo[] dInfo = directoryInfo.GetDirectories();
                foreach (DirectoryInfo di in dInfo)
                {
                    getFilesList(di.FullName, filesInfo);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Verifies a token together with an activation code. It returns 2 when verified, -3 when
        /// not verified or on any exception, -4 when the server returns nothing and -9 when the
        /// stored login or password is empty. On success it sets the verified fields and saves the
        /// license to the package.
        /// </summary>
        private int VerifyToken(String token, String macAddress, String loginID, String password, String buildNumber, String modelNumber, String activationCode)
        {
            try
            {
                if (token == null || token.Trim().Length == 0 || activationCode == null || activationCode.Trim().Length == 0)
                {
                    return -3;
                }

                // Local shortcut: a valid token that already has a security key for this
                // activation code passes without a server call, but only while
                // UNIQUE_PKG_NAME_ACT_CODE is empty.
                if (DB_Helper.getInstance().isTokenValid(token, activationCode))
                {
                    if (DB_Helper.getInstance().isSecurityKeyExists(token, activationCode))
                    {
                        //Check package unique name and activation key responnsible
                        if (Convert.ToString(UNIQUE_PKG_NAME_ACT_CODE) == "")
                        {
                            VERIFIED_TOKEN = token;
                            VERIFIED_ACTIVATION_CODE = activationCode;
                            return 2;
                        }
                    }
                }

                Boolean isInternetAvailable = false;
                if (NetworkInterface.GetIsNetworkAvailable())
                    isInternetAvailable = true;
                else
                    isInternetAvailable = false;
                // pkgPath_1 keeps the path as it was before the PkgInfo file name is appended to
                // the static filepkgpath.
                String pkgPath_1 = filepkgpath;
                String pkgInfo = ConfigurationManager.AppSettings.Get("PkgInfo");
                filepkgpath = filepkgpath + "\\" + pkgInfo;
                if (loginID == null || loginID.Trim().Length == 0 || password == null || password.Length == 0)
                {
                    return -9;
                }

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                // Each query value is URL-encoded as UTF-8 with the Java URLEncoder, so spaces and
                // symbols in credentials or codes cannot break the query string.
                string req = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "CheckTokenAndActivationCode?MacAddress=" + URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + URLEncoder.encode(token, "UTF-8")
                                         + "&BuildNumber=" + URLEncoder.encode(buildNumber, "UTF-8") + "&ModelNumber=" + URLEncoder.encode(modelNumber, "UTF-8")
                                         + "&studentLoginId=" + URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + URLEncoder.encode(password, "UTF-8")
                                         + "&ActivationCode=" + URLEncoder.encode(activationCode, "UTF-8");
                // Utils.callWebService returns the response as a name/value dictionary. A null or
                // empty dictionary gives -4.
                Dictionary<string, string> returnedValue = Utils.callWebService(req);
                if (returnedValue == null || returnedValue.Count == 0)
                {
                    return -4;
                }


                // A response that lacks any of the keys read here throws KeyNotFoundException,
                // which the outer catch turns into -3.
                if (returnedValue["status"].Equals("true"))
                {
                    String securityKey = returnedValue["securityKey"];
                    String startDate = returnedValue["startDate"];
                    String endDate = returnedValue["endDate"];
                    if (securityKey != null && securityKey.Trim().Length > 0)
                    {
                        // The Token singleton is updated so that later code in this process uses
                        // the fresh security key. The database row is inserted only when it is not
                        // there yet.
                        Token token_1 = Token.getInstance();
                        token_1.token = token;
                        token_1.securityKey = securityKey;
                        token_1.activationCode = activationCode;
                        if (!DB_Helper.getInstance().IsTokenExists(token, activationCode))
                            DB_Helper.getInstance().insertTokenDetails(token, securityKey, activationCode);
                        VERIFIED_TOKEN = token;
                        VERIFIED_ACTIVATION_CODE = activationCode; //Set Vefified activation key
                        VERIFIED_START_DATE = startDate;
                        VERIFIED_EXPIRY_DATE = endDate;

                        // Save verified details to package configureation for license renewal
                        try
                        {
                            // The dates go into the package configuration and the activation code
                            // into the license file. startImportingPackage later reads that
                            // license file when a package needs verification. Failures here are
                            // ignored and do not change the return value.
                            convertAndAdd.writePackageConfiguration(currentPkgPath, ("StartDate:" + startDate + "-ExpiryDate:" + endDate), securityKey);
                            convertAndAdd.writeLicense(currentPkgPath, activationCode);
                        }
                        catch (Exception)
                        { }
                        return 2;
                    }
                }
                else
                    errorMessage = returnedValue["message"];

                // A false status or an empty security key ends here with -3; errorMessage is set
                // only in the false-status case.
                return -3;
            }
            catch (Exception)
            {
                return -3;
            }
        }

        /// <summary>
        /// Verifies a token without an activation code. A known token returns 2 at once. Offline,
        /// or when the PkgInfo file exists, the package's offline data decides. Otherwise the
        /// server decides, and it may require an activation code, which leads to the key dialog and
        /// VerifyToken. Return codes match VerifyToken.
        /// </summary>
        private int verifyToken(String token, String macAddress, String loginID, String password, String buildNumber, String modelNumber)
        {
            try
            {
                if (token == null || token.Trim().Length == 0)
                {
                    return -3;
                }

                // Local shortcut: a known token with a stored key returns 2 and records the
                // token's stored activation code. That makes startImportingPackage verify once
                // more with the code.
                if (DB_Helper.getInstance().isTokenValid(token))
                {
                    if (DB_Helper.getInstance().isSecurityKeyExists(token))
                    {
                        UNIQUE_PKG_NAME_ACT_CODE = DB_Helper.getInstance().getActivationCode(token);
                        VERIFIED_TOKEN = token;
                        return 2;
                    }
                }

                Boolean isInternetAvailable = false;
                Boolean isFileAvailble = false;
                if (NetworkInterface.GetIsNetworkAvailable())
                    isInternetAvailable = true;
                else
                    isInternetAvailable = false;
                String pkgPath_1 = filepkgpath;
                String pkgInfo = ConfigurationManager.AppSettings.Get("PkgInfo");
                filepkgpath = filepkgpath + "\\" + pkgInfo;
                if (File.Exists(filepkgpath))
                    isFileAvailble = true;
                else
                    isFileAvailble = false;
                // The single | evaluates both sides. The offline route is taken when the network
                // is down or the PkgInfo file exists, and every path inside it returns, so the
                // server route below runs only when online and without that file.
                if (!isInternetAvailable | isFileAvailble)
                {
                    bool packageFileCheck = true;
                    if (packageFileCheck)
                    {
                        // The offline check reads the package at pkgPath_1 with the zenmelor token
                        // and this machine's MAC address and returns JSON. It passes only when the
                        // token inside equals the current token and the stored MAC, with dashes
                        // removed, equals this machine's MAC.
                        String offlinePkgData = (new zenmelor.decrypter.OfflineTokenVerification()).verifyToken(pkgPath_1, zenmelor.decrypter.Token.getInstance().getToken(), macAddress);
                        if (offlinePkgData != null && offlinePkgData.Trim().Length > 0)
                        {
                            offlinePkgInfoss offlinePkgInfo = JsonConvert.DeserializeObject<offlinePkgInfoss>(offlinePkgData);
                            if (offlinePkgInfo != null)
                            {
                                // Example: 00-1A-2B-3C-4D-5E becomes 001A2B3C4D5E before the
                                // comparison, so the comparison assumes Utils.GetMACAddress
                                // returns the address without dashes.
                                String macAdd = offlinePkgInfo.deviceInfo.macAddress.Replace("-", "");
                                if (offlinePkgInfo.securityInfo.token.Equals(zenmelor.decrypter.Token.getInstance().getToken()) && macAdd.Equals(macAddress))
                                {
                                    Token token_1 = Token.getInstance();
                                    token_1.token = token;
                                    token_1.securityKey = offlinePkgInfo.securityInfo.secretKey;
                                    if (!DB_Helper.getInstance().IsTokenExists(token, ""))
                                        DB_Helper.getInstance().insertTokenDetails(token_1.token, token_1.securityKey);
                                    VERIFIED_TOKEN = token;
                                    return 2;
                                }
                                else
                                {
                                    return -3;
                                }
                            }
                            else
                            {
                                return -3;
                            }
                        }
                        else
                        {
                            return -3;
                        }
                    }
                }

                if (loginID == null || loginID.Trim().Length == 0 || password == null || password.Length == 0)
                {
                    return -9;
                }

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string req = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "CheckToken?MacAddress=" + URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + URLEncoder.encode(token, "UTF-8")
                                         + "&BuildNumber=" + URLEncoder.encode(buildNumber, "UTF-8") + "&ModelNumber=" + URLEncoder.encode(modelNumber, "UTF-8")
                                         + "&studentLoginId=" + URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + URLEncoder.encode(password, "UTF-8");
                Dictionary<string, string> returnedValue = Utils.callWebService(req);
                if (returnedValue == null || returnedValue.Count == 0)
                {
                    return -4;
                }

                // A non-negative activationStatus means an activation code is required. The key
                // dialog runs on the UI thread and repeats until VerifyToken returns 2. Cancel
                // leaves the lambda with the last failing code, which starts at -3.
                if (Convert.ToInt32(returnedValue["activationStatus"]) >= 0)
                {
                    int value = -3;
                    this.Dispatcher.Invoke(() =>
                    {
                        String activationCode = "";
                        ProductKeyBox.ProductKeyBox productKeyBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                        // SetOwner makes the WinForms dialog owned by this WPF window, so it stays
                        // in front of it.
                        SetOwner(productKeyBox, this);
                        while (value != 2)
                        {
                            if (productKeyBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                activationCode = productKeyBox.KeyParts[0] + "-" + productKeyBox.KeyParts[1] + "-" + productKeyBox.KeyParts[2] + "-" + productKeyBox.KeyParts[3];
                            else
                                return;
                            // Each attempt goes through VerifyToken, which also sets errorMessage
                            // for the next showing of the dialog.
                            value = VerifyToken(token, macAddress, loginID, password, buildNumber, modelNumber, activationCode);
                            //If correct, it should return 2, or it should return error code
                            if (value != 2)
                            {
                                productKeyBox.ErrorMessage = errorMessage;
                            }
                        }
                    });
                    return value;
                }

                // When no activation code is required, a true status with a non-empty security key
                // verifies the token directly.
                if (returnedValue["status"].Equals("true"))
                {
                    String securityKey = returnedValue["securityKey"];
                    if (securityKey != null && securityKey.Trim().Length > 0)
                    {
                        Token token_1 = Token.getInstance();
                        token_1.token = token;
                        token_1.securityKey = securityKey;
                        if (!DB_Helper.getInstance().IsTokenExists(token, ""))
                            DB_Helper.getInstance().insertTokenDetails(token, securityKey);
                        VERIFIED_TOKEN = token;
                        return 2;
                    }
                }

                return -3;
            }
            catch (Exception)
            {
                return -3;
            }
        }

        /// <summary>
        /// Background part of a package import. It creates the re-encryption helper, collects the
        /// protected files, and verifies the package token at the first file that needs it, asking
        /// for an activation code on the UI thread if needed. It then re-encrypts each file, adds
        /// its media record and reports progress. After at least one file has been imported it adds
        /// the package row. Any status other than 2 stops the loop with result -3.
        /// </summary>
        private void startImportingPackage(object sender, DoWorkEventArgs e)
        {
            try
            {
                String pkgFullPath = e.Argument.ToString();
                if (pkgFullPath != null && pkgFullPath != "" && pkgFullPath.Trim().Length > 0)
                {
                    String loginID = DB_Helper.getInstance().getStudentLoginID();
                    String password = DB_Helper.getInstance().getStudentLoginPassword();
                    ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                    // convertAndAdd is created before any verification because VerifyToken writes
                    // the license through it.
                    convertAndAdd = new zenmelor.decrypter.ConvertAndAdd(pkgFullPath, loginID, password, serverSettings.getIP(), serverSettings.getPort(), "Windows", "Windows-Build");

                    List<FileInfo_Class> lstfiles = new List<FileInfo_Class>();
                    getFilesList(pkgFullPath, lstfiles);
                    // filepkgpath is set here for the token methods, which read the package
                    // location from this static field.
                    filepkgpath = pkgFullPath;

                    Token token_v = null;
                    String macAddress = Utils.GetMACAddress(null);
                    int verificationStatus = 0;
                    int encryptionOutcome = 0;

                    foreach (FileInfo_Class file in lstfiles)
                    {
                        // Verification happens only while no token is verified. After one file has
                        // set VERIFIED_TOKEN, later files skip this block and keep the status 2
                        // from that pass.
                        if (string.IsNullOrEmpty(VERIFIED_TOKEN.Trim()))
                        {
                            verificationStatus = convertAndAdd.startReEncryption(macAddress, file.FullName, VERIFIED_TOKEN, VERIFIED_ACTIVATION_CODE);

                            //Architecture modification - Check hierarchy and question bank before package is verified
                            if (verificationStatus == -15)
                            {
                                // A license file in the package supplies the activation code. If
                                // that code no longer verifies, the user is asked for a new one.
                                if (File.Exists((Path.Combine(pkgFullPath, "license"))))
                                {
                                    String licenseKey = convertAndAdd.getLicense(Path.Combine(pkgFullPath, "license"));
                                    verificationStatus = VerifyToken(zenmelor.decrypter.Token.getInstance().getToken(), macAddress, loginID, password, "Windows", "Windows-Build", licenseKey);
                                    if (verificationStatus == -3)
                                    {
                                        // The dialog must run on the UI thread, so the loop is
                                        // sent there with Dispatcher.Invoke, which blocks this
                                        // worker until the loop ends. verificationStatus is
                                        // captured by the lambda, so its final value is visible
                                        // here when Invoke returns.
                                        this.Dispatcher.Invoke(() =>
                                        {
                                            String activationCode = "";

                                            ProductKeyBox.ProductKeyBox productKeyBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                                            SetOwner(productKeyBox, this);
                                            while (verificationStatus != 2)
                                            {
                                                popup?.Hide();
                                                if (productKeyBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                                    activationCode = productKeyBox.KeyParts[0] + "-" + productKeyBox.KeyParts[1] + "-" + productKeyBox.KeyParts[2] + "-" + productKeyBox.KeyParts[3];
                                                else
                                                    return;
                                                popup?.Show();
                                                verificationStatus = VerifyToken(zenmelor.decrypter.Token.getInstance().getToken(), macAddress, loginID, password, "Windows", "Windows-Build", activationCode);
                                                //If correct, it should return 2, or it should return error code
                                                if (verificationStatus != 2)
                                                {
                                                    productKeyBox.ErrorMessage = errorMessage;
                                                }
                                            }
                                        });
                                    }
                                }
                                else
                                {
                                    // Without a license file, verifyToken runs first. If it found
                                    // an activation code stored for the token, VerifyToken repeats
                                    // the check with that code, and its result replaces the first.
                                    verificationStatus = verifyToken(zenmelor.decrypter.Token.getInstance().getToken(), macAddress, loginID, password, "Windows", "Windows-Build");
                                    if (Convert.ToString(UNIQUE_PKG_NAME_ACT_CODE) != "")
                                        verificationStatus = VerifyToken(zenmelor.decrypter.Token.getInstance().getToken(), macAddress, loginID, password, "Windows", "Windows-Build", UNIQUE_PKG_NAME_ACT_CODE);
                                }
                            }
                        }

                        // Any status other than 2 stops the whole import at this file with result
                        // -3. Files already processed stay in the database.
                        if (verificationStatus == 2)
                        {
                            // Second re-encryption pass, this time with the verified token; 1
                            // means the file was re-encrypted and its media record is ready.
                            encryptionOutcome = convertAndAdd.startReEncryption(macAddress, file.FullName, VERIFIED_TOKEN);
                            if (encryptionOutcome == 1)
                            {
                                zenmelor.decrypter.MediaRecord mediaRecord = convertAndAdd.getMediaRecord();
                                string filePath = mediaRecord.getFilePath();
                                // Media records store paths relative to the package path.
                                filePath = filePath.Replace(currentPkgPath, "");
                                string thumbnailHTTPPath = "";
                                try
                                {
                                    String thumbnailPath = ConfigurationManager.AppSettings.Get("thumbsFolder");
                                    String testPath = ConfigurationManager.AppSettings.Get("TestsFolder");
                                    if (mediaRecord.getThumbname() != null)
                                    {
                                        // The thumbnail path replaces the first occurrence of the
                                        // tests folder name, or otherwise of the package name,
                                        // with the thumbnail folder, then turns the last dot into
                                        // an underscore and adds .png. Example: \Physics\intro.mp4
                                        // with thumbsFolder .thumbs gives \.thumbs\intro_mp4.png.
                                        Regex regex = new Regex(Regex.Escape(filePath.Contains(testPath) ? testPath : currentPkgName));
                                        string newFilePath = regex.Replace(filePath, thumbnailPath, 1);
                                        int lastIndex = newFilePath.LastIndexOf('.');
                                        if (lastIndex >= 0)
                                            newFilePath = newFilePath.Substring(0, lastIndex) + "_" + newFilePath.Substring(lastIndex + 1);
                                        thumbnailHTTPPath = newFilePath + ".png";
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                MediaRecord record = new MediaRecord();
                                record.filePath = filePath;
                                // The title is the last backslash-separated segment of the record
                                // title. Example: \Physics\intro.mp4 gives intro.mp4.
                                string[] splitFilePath = mediaRecord.getTitle().Split('\\');
                                record.title = splitFilePath.Last();
                                // Slashes become backslashes so the stored thumbnail path matches
                                // the Windows-style file paths.
                                record.thumbname = thumbnailHTTPPath.Replace("/", "\\");
                                record.key = mediaRecord.getKey();
                                record.token = mediaRecord.getToken();
                                record.enabled = true;

                                DB_Helper.getInstance().addMediaItemToDB(record);

                                // token_v takes the token and key from the re-encryption helper
                                // once, at the first imported file.
                                if (token_v == null)
                                {
                                    token_v = Token.getInstance();
                                    zenmelor.decrypter.Token token_1 = convertAndAdd.getTokenObject();
                                    token_v.token = token_1.getToken();
                                    token_v.securityKey = token_1.getSecurityKey();
                                }

                                filesImportedCount++;
                            }
                            else
                            {
                                filesNotImportedCount++;
                            }
                        }
                        else
                        {
                            e.Result = -3; // -3 Package token can't be verified
                            return;
                        }

                        // Progress is the one-based position of the file over the file count, as a
                        // whole percent. Example: the 3rd of 8 files gives (3 / 8) * 100 = 37.5,
                        // truncated to 37.
                        double calcValue = lstfiles.IndexOf(file) + 1;
                        double lstCount = lstfiles.Count;
                        int prog_Per = (int)((calcValue / lstCount) * 100);
                        (sender as BackgroundWorker).ReportProgress(prog_Per);
                    }

                    // The package row is written only when at least one file was imported.
                    if (filesImportedCount > 0)
                    {
                        if (currentPkgPath != null && currentPkgPath.Trim().Length > 0)
                        {
                            //while importing package, if we set security key in device, will use device key while opening file, otherwise use key in token_v object
                            Token token = Token.getInstance();
                            string securityKey;
                            // The Token singleton supplies the security key when it holds the
                            // verified token; otherwise the key is looked up in the database by
                            // VERIFIED_TOKEN.
                            if (token == null || token.token == null || token.token.Trim().Length == 0 || token.securityKey == null || token.securityKey.Trim().Length == 0)
                                securityKey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            else if (token.token.Equals(VERIFIED_TOKEN))
                                securityKey = token.securityKey;
                            else
                                securityKey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            // setPkgValidity checks the package with that key. When it returns
                            // false, the dates from the server verification replace those read
                            // back from the package.
                            bool result = zenmelor.decrypter.ConvertAndAdd.setPkgValidity(currentPkgPath, securityKey);
                            string startDate = zenmelor.decrypter.ConvertAndAdd.getStartDate();
                            string expiryDate = zenmelor.decrypter.ConvertAndAdd.getExpiryDate();

                            if (!result)
                            {
                                startDate = VERIFIED_START_DATE;
                                expiryDate = VERIFIED_EXPIRY_DATE;
                            }

                            // The limit starts at -1. The package's openlimit file can override
                            // it, and a negative value falls back to App2.config. Text that is not
                            // a number makes Convert throw, so it stays as read, and the package
                            // then gets 0.
                            string openLimit = "-1";
                            if (File.Exists(Path.Combine(pkgFullPath, "openlimit")))
                            {
                                openLimit = convertAndAdd.getOpenLimit(Path.Combine(pkgFullPath, "openlimit"));
                            }

                            try
                            {
                                if (Convert.ToInt32(openLimit) < 0)
                                    openLimit = Convert.ToString(AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                            }
                            catch (Exception)
                            {
                            }

                            // Utils.Millis is stored as text for the package, and the package is
                            // added as enabled.
                            Package package = new Package(currentPkgName, currentPkgPath, Utils.Millis.ToString(), true, "YetToBeDecided", startDate, expiryDate); //default values
                            try
                            {
                                package.OpenLimit = Convert.ToInt32((openLimit == "" || openLimit == null ? "0" : openLimit));
                            }
                            catch (Exception)
                            {
                                package.OpenLimit = 0;
                            }
                            DB_Helper.getInstance().addPackagetoDB(package);
                            // VERIFIED_TOKEN is cleared at once, so no later pass reuses it.
                            VERIFIED_TOKEN = null;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // the package was not added: the completion reports it as not imported
                Utils.LogFile(ex.Message, ex.ToString(), "");
                filesImportedCount = 0;
            }

        }
        /// <summary>
        /// Finishes a package import on the UI thread. Known failure codes end the import with a
        /// message. Otherwise a second worker may import hierarchy and question-bank data, and its
        /// completion runs the sync calls and turns the file counts into the final import status.
        /// </summary>
        private void doneImportingPackage(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    // Only -8, -3 and 103 are acted on; each clears the verified values, shows its
                    // message and fails the import. startImportingPackage itself sets only -3, and
                    // a null result goes straight on to the follow-up work below.
                    int retVal = (int)e.Result;
                    if (retVal == -8)
                    {
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;
                        MessageBox.Show("Please verify server settings and try again. \nFor more information, please contact concerneed representatice.", "Invalid Server Settings");
                        prImportPackage = 2;
                        return;
                    }
                    else if (retVal == -3)
                    {
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;
                        MessageBox.Show("Enter activation key to make the package accessible.", "Invalid License");
                        prImportPackage = 2;
                        return;
                    }
                    else if (retVal == 103)
                    {
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;
                        MessageBox.Show("Package size limit exceeded.", "Can't import package");
                        prImportPackage = 2;
                        return;
                    }
                }
                lblSubMessage.Text = "Importing Question Bank files for first time, this may take few seconds/minutes depending on your system configuration.";
                BackgroundWorker bgw = new BackgroundWorker();
                bgw.WorkerReportsProgress = true;
                // The second worker imports hierarchy and question-bank data only when the
                // DynamicTestPaper setting in App2.config is true in any letter case. Hierarchy
                // goes first and the question bank second; the question-bank step looks up the
                // package row added by the first worker to get its id.
                bgw.DoWork += (a, b) => { if (AppSettings.GetValueForKey("App2.config", "DynamicTestPaper").ToLower() == "true") { SaveHierarchyFiles(true); SaveQuestionBankFiles(true); } };
                bgw.WorkerReportsProgress = true;
                // An exception in that DoWork ends up in b.Error, which is not read, so the status
                // below is still decided from the file counts.
                bgw.RunWorkerCompleted += (a, b) =>
                {
                    // The sync calls are queued on the dispatcher and run after this handler
                    // returns, in the order listed.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SyncData.GetServerMacAddressUpdateStatus();
                        SyncData.GetIsStreamingAndDownlaodingAllowed(true);
                        SyncData.GetPlayerParameters(false);
                        SyncData.GetLiveStreamDetailsForPlayer(true);
                        SyncData.GetScreenCaptureApps(true, false); //after hierarchy and question bank for parent
                    }));                    
                    VERIFIED_ACTIVATION_CODE = null;
                    VERIFIED_TOKEN = null;
                    VERIFIED_START_DATE = null;
                    VERIFIED_EXPIRY_DATE = null;
                    // No imported files fails the import; all files imported succeeds; a mix
                    // succeeds with a note. Each branch resets both counters for the next run.
                    // Example: 5 imported and 2 skipped takes the third branch and sets status 3.
                    if (filesImportedCount == 0)
                    {
                        lblSubMessage.Text = "Can't add Package to the library.";
                        filesNotImportedCount = 0;
                        filesImportedCount = 0;
                        importCount++;
                        prImportPackage = 2;
                    }
                    else if (filesNotImportedCount == 0)
                    {
                        lblSubMessage.Text = "Successfully added Package to the library,you can start browsing through the package.";
                        filesNotImportedCount = 0;
                        filesImportedCount = 0;
                        importCount++;
                        prImportPackage = 3;
                    }
                    else if (filesNotImportedCount > 0 && filesImportedCount > 0)
                    {
                        lblSubMessage.Text = "Successfully added Package to the library,but some files are not added.you can start browsing through the package.";
                        filesNotImportedCount = 0;
                        filesImportedCount = 0;
                        importCount++;
                        prImportPackage = 3; 
                    }
                };
                bgw.RunWorkerAsync();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Imports hierarchy data from the package's .Hierarchy folder, if that folder exists and
        /// holds at least one matching file. The overwrite flag is passed on to each database save.
        /// </summary>
        private void SaveHierarchyFiles(bool overwrite = true)
        {
            try
            {
                String hierarchyPath = System.IO.Path.Combine(currentPkgPath, ".Hierarchy");
                FileInfo[] fileList = null;
                DirectoryInfo dirInfo = null;
                if (System.IO.Directory.Exists(hierarchyPath))
                {
                    dirInfo = new DirectoryInfo(hierarchyPath);
                    // Only files whose extension equals FileTypesExtension.xml are kept. The
                    // lookups in startSavingHierarchyFiles search that list for names ending in
                    // .eml, so those files are found only when the constant is that extension.
                    fileList = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                    if (fileList.Count() > 0)
                        startSavingHierarchyFiles(dirInfo, overwrite);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds a folder name from the current time, the process id and a random file name, so
        /// two decryptions in the same process and millisecond still get different folders.
        /// </summary>
        private string TempDirectoryName()
        {
            //use to get temp directory id for each file
            string date = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString()
                + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            // The time parts are not zero-padded, so the time text alone can repeat for different
            // values; month 1 with day 12 and month 11 with day 2 both give 112. The random part
            // keeps names distinct.
            string pid = System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
            string rndName = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());

            return date + pid + rndName;
        }

        /// <summary>
        /// Decrypts one package file into a new temporary folder for the hierarchy and
        /// question-bank import. It returns the absolute path of the decrypted file, or an empty
        /// string when the media record is missing, the machine key does not match or decryption
        /// fails.
        /// </summary>
        private string DecryptFile(string ActualfilePath)
        {
            zenmelor.decrypter.DecryptAndPlay decryptAndPlay = null;
            try
            {
                string[] parentFolderOptions = new String[]{ Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                        System.IO.Path.GetTempPath()};
                String tempFolderName = "Window";

                // The parent folder is chosen at random from local application data, roaming
                // application data and the temp folder, and a folder named Window is used under
                // it.
                String dirPath = parentFolderOptions[(new Random()).Next() % parentFolderOptions.Length];
                dirPath = Path.Combine(dirPath, tempFolderName);
                if (!Directory.Exists(dirPath))
                    Directory.CreateDirectory(dirPath);
                dirPath = dirPath + "";

                // A GUID folder holds the TempDirectoryName folder, which holds the file. The
                // callers delete the file's folder and its parent after use, which removes both
                // levels.
                dirPath = Path.Combine(dirPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(dirPath);

                dirPath = Path.Combine(dirPath, TempDirectoryName());
                Directory.CreateDirectory(dirPath);
                string dirName = dirPath;

                // RandomString yields capital letters only, so the extension is three capitals. It
                // is registered with Utils.ReadAndCreateExtension before the file is written.
                string ext = "." + RandomString(3);
                String fPath = dirPath;

                Utils.ReadAndCreateExtension(ext);


                // Random.Next(1, 50) gives a name length from 1 to 49 letters.
                string rndName = RandomString(new Random().Next(1, 50)) + ext;
                string desFPath = Path.Combine(dirPath, rndName);
                string actFilePath = ActualfilePath;
                string fPkgPath = actFilePath.Replace(currentPkgPath, "");
                MediaRecord mediaRecord = DB_Helper.getInstance().getMediaRecord(fPkgPath);
                // A missing media record returns an empty string. So does a record whose stored
                // key differs from Utils.GetMACAddress; that key is passed to the decrypter as
                // both MAC arguments.
                if (mediaRecord == null) { return ""; }
                String macAddress = mediaRecord.key;
                if (Utils.GetMACAddress(null) != macAddress) { return ""; }
                string secKey = DB_Helper.getInstance().getSecurityKey(mediaRecord.token);

                string str = SHIELD.Properties.Settings.Default.DecFilePaths;
                SHIELD.Properties.Settings.Default.DecFilePaths = (str == null || str.Trim().Length == 0) ? desFPath : (str + "," + desFPath); //save decrypted file paths so that can be deleted
                // Save stores the list at once, so the path is kept even if the process ends
                // before its own cleanup.
                SHIELD.Properties.Settings.Default.Save();
                java.io.File file = null;
                try
                {
                    decryptAndPlay = new zenmelor.decrypter.DecryptAndPlay(actFilePath);
                    file = decryptAndPlay.decryptFile(desFPath, secKey, macAddress, macAddress);
                }
                catch { }
                // A decryption that throws or returns null gives an empty string, which the
                // callers test with IsNullOrEmpty before they clean up.
                if (file == null) return "";
                String decryptedFilePath = file.getAbsolutePath();
                return decryptedFilePath;
            }
            catch (Exception)
            { }
            finally
            {
                // Only the local decrypter is cleared; the field of the same name is left as it
                // is.
                decryptAndPlay = null;
            }
            return "";
        }

        /// <summary>
        /// Imports six hierarchy files in a fixed order: company, competitions, subjects, topics,
        /// subtopics and hierarchy. Each is decrypted to a temporary file, deserialized with an
        /// explicit root element name, saved through DB_Helper with the overwrite flag, and then
        /// deleted together with its two temporary folders. Each file has its own try and finally,
        /// so a failure in one does not stop the next.
        /// </summary>
        private void startSavingHierarchyFiles(DirectoryInfo dirInfo, bool overwrite = true)
        {
            try
            {
                String decPath = "";
                XmlSerializer newSER = null;
                XmlTextReader reader = null;
                FileInfo hierarchyFile = null, hierarchyFileDecryptdFile = null;
                DirectoryInfo fInfoDirectory = null, folderToRemove = null;
                FileInfo[] fileList = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                CompanyInfo companyInfo = null;
                CompetitionInfo competitionInfo = null;
                Subjects subjects = null;
                Topics topics = null;
                Subtopics subtopics = null;
                Hierarchies hierarchies = null;

                try
                {
                    hierarchyFile = fileList.Where(f => f.Name == "Company.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(CompanyInfo), new XmlRootAttribute("CompanyInfo"));
                        // The reader keeps the decrypted file open until the finally block closes
                        // it; closing it there lets the delete below succeed.
                        reader = new XmlTextReader(decPath);
                        companyInfo = (CompanyInfo)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveCompany(companyInfo.Company, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    // Cleanup removes the decrypted file, its TempDirectoryName folder and the
                    // GUID folder above it, leaving the shared Window folder. When a later file is
                    // absent, decPath still holds the previous path; the Exists checks then find
                    // nothing and skip the deletes.
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }

                try
                {
                    // Competitions.eml follows the same pattern as the company file: decrypt,
                    // deserialize with the CompetitionInfo root, save, then clean up.
                    hierarchyFile = fileList.Where(f => f.Name == "Competitions.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(CompetitionInfo), new XmlRootAttribute("CompetitionInfo"));
                        reader = new XmlTextReader(decPath);
                        competitionInfo = (CompetitionInfo)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveCompetition(competitionInfo.Competition, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }

                try
                {
                    // Subjects.eml is saved through SaveSubject with the same overwrite flag.
                    hierarchyFile = fileList.Where(f => f.Name == "Subjects.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(Subjects), new XmlRootAttribute("Subjects"));
                        reader = new XmlTextReader(decPath);
                        subjects = (Subjects)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveSubject(subjects.Subject, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }

                try
                {
                    // Topics.eml is saved through SaveTopic.
                    hierarchyFile = fileList.Where(f => f.Name == "Topics.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(Topics), new XmlRootAttribute("Topics"));
                        reader = new XmlTextReader(decPath);
                        topics = (Topics)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveTopic(topics.Topic, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }

                try
                {
                    // Subtopics.eml is saved through SaveSubtopic.
                    hierarchyFile = fileList.Where(f => f.Name == "Subtopics.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(Subtopics), new XmlRootAttribute("Subtopics"));
                        reader = new XmlTextReader(decPath);
                        subtopics = (Subtopics)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveSubtopic(subtopics.Subtopic, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }

                try
                {
                    // Hierarchy.eml is handled last, after all the entity files above.
                    hierarchyFile = fileList.Where(f => f.Name == "Hierarchy.eml").FirstOrDefault();
                    if (hierarchyFile != null)
                    {
                        decPath = DecryptFile(hierarchyFile.FullName);
                        newSER = new XmlSerializer(typeof(Hierarchies), new XmlRootAttribute("Hierarchies"));
                        reader = new XmlTextReader(decPath);
                        hierarchies = (Hierarchies)newSER.Deserialize(reader);

                        try
                        {
                            DB_Helper.getInstance().SaveHierarchy(hierarchies.Hierarchy, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    hierarchyFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    hierarchies = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        hierarchyFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = hierarchyFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (hierarchyFileDecryptdFile.Exists)
                            hierarchyFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Imports question-bank data from the package's .QuestionBank folder, if that folder
        /// exists and holds at least one matching file.
        /// </summary>
        private void SaveQuestionBankFiles(bool overwrite = true)
        {
            try
            {
                String questBankPath = System.IO.Path.Combine(currentPkgPath, ".QuestionBank");
                FileInfo[] fileList = null;
                DirectoryInfo dirInfo = null;
                if (System.IO.Directory.Exists(questBankPath))
                {
                    dirInfo = new DirectoryInfo(questBankPath);
                    fileList = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                    if (fileList.Count() > 0)
                        startSavingQuestionBankFiles(dirInfo, overwrite);

                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Decrypts QuestionBank.eml, deserializes it with the QuestionBank root, and saves its
        /// questions and options for the current package. The decrypted file and its two temporary
        /// folders are deleted afterwards.
        /// </summary>
        private void startSavingQuestionBankFiles(DirectoryInfo dirInfo, bool overwrite = true)
        {
            try
            {
                String decPath = "", questionBankPath = "";
                XmlSerializer newSER = null;
                XmlTextReader reader = null;
                FileInfo questionFile = null, questionsFileDecryptdFile = null;
                DirectoryInfo fInfoDirectory = null, folderToRemove = null;
                FileInfo[] fileList = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                QuestionBankHelpers.QuestionBank questionbank = null;

                try
                {
                    questionFile = fileList.Where(f => f.Name == "QuestionBank.eml").FirstOrDefault();
                    if (questionFile != null)
                    {
                        // The folder of the question file is passed to the save, along with the
                        // package id.
                        questionBankPath = questionFile.Directory.FullName;
                        decPath = DecryptFile(questionFile.FullName);
                        newSER = new XmlSerializer(typeof(QuestionBankHelpers.QuestionBank), new XmlRootAttribute("QuestionBank"));
                        reader = new XmlTextReader(decPath);
                        questionbank = (QuestionBankHelpers.QuestionBank)newSER.Deserialize(reader);

                        int pkgId = 0;
                        // The package id is 0 when no row exists for this name and path, which
                        // happens when the package row was never added.
                        Package package = DB_Helper.getInstance().getPackageFromDB(currentPkgName, currentPkgPath);
                        if (package != null)
                            pkgId = Convert.ToInt32(package.getId());
                        try
                        {
                            DB_Helper.getInstance().SaveQuestionAndOption(questionbank.Question, questionBankPath, pkgId, overwrite);
                        }
                        catch (Exception)
                        { }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    questionFile = null;
                    newSER = null;
                    if (reader != null) reader.Close();
                    reader = null;
                    questionbank = null;
                    if (!String.IsNullOrEmpty(decPath))
                    {
                        questionsFileDecryptdFile = new FileInfo(decPath);
                        fInfoDirectory = questionsFileDecryptdFile.Directory;
                        folderToRemove = fInfoDirectory.Parent;
                        if (questionsFileDecryptdFile.Exists)
                            questionsFileDecryptdFile.Delete();
                        if (fInfoDirectory.Exists)
                            fInfoDirectory.Delete(true);
                        if (folderToRemove.Exists)
                            folderToRemove.Delete(true);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Makes a WinForms dialog owned by a WPF window by setting the owner handle directly
        /// through user32. The dialog then stays above the window. Errors are ignored.
        /// </summary>
        public static void SetOwner(System.Windows.Forms.Form form, System.Windows.Window owner)
        {
            try
            {
                System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(owner);
                // Index -8 of SetWindowLong is the owner-window slot (GWL_HWNDPARENT), and the WPF
                // window's handle goes into it.
                SetWindowLong(new System.Runtime.InteropServices.HandleRef(form, form.Handle), -8, helper.Handle.ToInt32());
            }
            catch (Exception)
            { }
        }

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Shows the clock-tampering warning and counts it in the registry value c, failing the
        /// import each time. Trace: the first call writes 1; the second reads 1, raises it to 2 and
        /// stores 2; the third reads 2, which is above 1, and shows the lock message. ImportPackage
        /// also checks this value before anything else.
        /// </summary>
        private void Warning()
        {
            try
            {
                string regSubKey = ConfigurationManager.AppSettings.Get("RegSubkey");
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regSubKey, true);
                int count = 0;
                Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubKey);
                String condition = "c";
                if (Microsoft.Win32.Registry.GetValue(registryKey.ToString(), condition, null) == null)
                {
                    // The first warning creates the counter with 1.
                    key1.SetValue(condition, 1);
                    key1.Close();
                    MessageBoxResult msg = MessageBox.Show("Application detects system time is modified, please set the proper date and time to use the application.\n\nNote:Application will be locked after two attempts if system date and time is not changed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    if (msg == MessageBoxResult.OK)
                    {
                        prImportPackage = 2;
                        return;
                    }
                }
                else
                {
                    count = Convert.ToInt16(key1.GetValue("c"));
                    if (count > 1)
                    {
                        // A counter above 1 keeps the application locked on every later run until
                        // the value is removed from the registry.
                        MessageBoxResult msg = MessageBox.Show("Application is locked as system date and time was changed more than two times, unlock the application or contact the concerned representative.", "Application Locked", MessageBoxButton.OK, MessageBoxImage.Error);
                        if (msg == MessageBoxResult.OK)
                        {
                            prImportPackage = 2;
                            return;
                        }
                    }

                    else
                    {
                        // count++ raises the counter once before SetValue; the second count++
                        // passes the raised value and only then increments the local variable, so
                        // one step is stored per call.
                        count++;
                        key1.SetValue(condition, count++);
                        key1.Close();
                        MessageBoxResult msg = MessageBox.Show("Application detects system time is modified, please set the proper date and time to use the application.\n\nNote:Application will be locked after two attempts if system date and time is not changed.", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        if (msg == MessageBoxResult.OK)
                        {
                            prImportPackage = 2;
                            return;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fetches the server time in the background when a network is available.
        /// worker_GetServerDateTimeCompleted2 compares it with the system date before going on.
        /// Exceptions while setting up the worker are logged.
        /// </summary>
        private void GetServerDateAndContinue()
        {
            try
            {
                Utils utils = new Utils();
                ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                string _URL = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerReportsProgress = true;
                // utils.callWebService has the DoWork signature, reads the URL from e.Argument and
                // sets the response dictionary as e.Result.
                backgroundWorker.DoWork += new DoWorkEventHandler(utils.callWebService);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted2);
                backgroundWorker.RunWorkerAsync(_URL);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Completion for the offline route with a missing subkey. It stores the server time and a
        /// fresh exit timestamp, then checks the dates against the server time and the current
        /// time.
        /// </summary>
        void worker_GetServerDateTimeCompleted1(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> response = (Dictionary<string, string>)e.Result;
            if (response != null)
            {
                try
                {
                    //Step 2:- Compare date received and system time
                    string dateTimeConverter = response["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(dateTimeConverter, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    // The server string is parsed as a time in the fixed zone named here and
                    // converted to local time, so it can be compared with local timestamps.
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                    // Step 3:- Save date and continue
                    string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                    // The server time is stored encrypted as IntAcessDt, which turns on the
                    // offline check in ImportPackage for later runs.
                    key.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    key.Close();
                    // Now Save Application Date
                    Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                    key1.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    key1.Close();
                    // Passing DateTime.Now as the exit date means only the server-date check can
                    // block here.
                    CheckDateAndProceed(dateTime, DateTime.Now, currentPkgName);
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Completion for the online route. The server time is always stored; the import goes on
        /// only when its UTC date equals the system's UTC date, and any difference raises the
        /// tamper warning.
        /// </summary>
        void worker_GetServerDateTimeCompleted2(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> response = (Dictionary<string, string>)e.Result;
            if (response != null)
            {
                try
                {
                    //Step 2:- Compare date received and system time
                    string dateTimeConverter = response["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(dateTimeConverter, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                    // Step 3:- Save date and continue
                    string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                    //Save date from server
                    key.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    key.Close();
                    // Example: when the system clock is one day ahead of the server, the two UTC
                    // dates differ and Warning runs instead of the date check.
                    if (TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date == DateTime.UtcNow.Date)
                    {
                        CheckDateAndProceed(dateTime, DateTime.Now, currentPkgName);
                    }
                    else
                    {
                        Warning();
                    }
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Completion for the route where no server time has been stored yet. It stores the server
        /// time, compares the server date with the stored exit date, and then calls
        /// CheckDateAndProceed with the server time and the stored exit date.
        /// </summary>
        void worker_GetServerDateTimeCompleted3(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> response = (Dictionary<string, string>)e.Result;
            if (response != null)
            {
                try
                {
                    //Step 2:- Compare date received and system time
                    string dateTimeConverter = response["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(dateTimeConverter, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                    // Step 3:- Save date and continue
                    string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                    Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkey);
                    key.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    key.Close();

                    DateTime AppEx_Date = DateTime.ParseExact(Utils.Decrypt((key.GetValue("ApExdt").ToString().Replace("-", "/").Trim())),
                                                                        "M/d/yyyy h:mm:ss tt",
                                                                        CultureInfo.InvariantCulture);
                    // Both dates are compared as UTC calendar days after conversion from local
                    // time.
                    if (TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date == TimeZoneInfo.ConvertTimeToUtc(AppEx_Date, TimeZoneInfo.Local).Date)
                    {
                        key.DeleteValue("ApExdt");
                        key.Close();
                    }
                    // Now Save Application Date if App exit date is today
                    Microsoft.Win32.RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                    DateTime AppEx_Date1 = DateTime.ParseExact(Utils.Decrypt((key1.GetValue("ApExdt").ToString().Replace("-", "/").Trim())),
                                                                "M/d/yyyy h:mm:ss tt",
                                                                CultureInfo.InvariantCulture);
                    // The exit timestamp is refreshed only when it falls on today's UTC date.
                    if (DateTime.UtcNow.Date == TimeZoneInfo.ConvertTimeToUtc(AppEx_Date1, TimeZoneInfo.Local).Date)
                    {
                        key1.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").ToString().Replace("-", "/").Trim()));
                        key1.Close();
                    }
                    CheckDateAndProceed(dateTime, AppEx_Date1, currentPkgName);
                }
                catch (FormatException)
                {
                }
            }
        }

        /// <summary>
        /// Renews an expired package license through the key dialog. It rejects the old code,
        /// requires the server date to match the system date, verifies the new code with the server
        /// and checks that today falls inside the returned date range. It then rewrites the license
        /// and configuration, updates the database and sets status 3, which restarts ImportPackage.
        /// Cancel returns and leaves the status at 1.
        /// </summary>
        private void RenewLicense()
        {
            prRenewLicense = 1;
            try
            {
                // Verify renewed token on server and update before license renewal date is expire
                string loginID = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                string token = DB_Helper.getInstance().GetPackageToken(currentPkgName, currentPkgPath);
                // The current activation code is read so that entering it again can be refused.
                string old_ActivationCode = DB_Helper.getInstance().getActivationCode(token);
                string new_ActivationCode = "";
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string macAddress = Utils.GetMACAddress(null);
                ProductKeyBox.ProductKeyBox productKeyBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                SetOwner(productKeyBox, this);
                Dictionary<string, string> tokenVerificationDic = null;
                Dictionary<string, string> serverDateTimeDic = null;

                // The dialog repeats until the user cancels, a renewal succeeds, or a date or
                // error check fails the renewal.
                while (true)
                {
                    try
                    {
                        // Both responses are cleared on each pass so that a result from an earlier
                        // attempt cannot be read again.
                        tokenVerificationDic = null; serverDateTimeDic = null;
                        if (productKeyBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            new_ActivationCode = productKeyBox.KeyParts[0] + "-" + productKeyBox.KeyParts[1] + "-" + productKeyBox.KeyParts[2] + "-" + productKeyBox.KeyParts[3];
                        }
                        else
                            return;

                        if (new_ActivationCode == old_ActivationCode)
                        {
                            productKeyBox.ErrorMessage = "You've entered old activation code, \nplease enter new activation code.";
                            continue;
                        }

                        lblSubMessage.Text = "License renewal is in progresss.It may take some time depending on your system configuration..";
                        // get server date time
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Dispatcher.Invoke blocks until the request has finished, so
                            // serverDateTimeDic is set before the next line reads it.
                            String _URL1 = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                            serverDateTimeDic = Utils.callWebService(_URL1);
                        }));
                        if (serverDateTimeDic != null)
                        {
                            //Step 2:- Compare date received and system time
                            string dateTimeConverter = serverDateTimeDic["dateTime"].ToString();
                            DateTime dateTime = DateTime.ParseExact(dateTimeConverter, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                            dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                            // Any difference between the server's UTC date and the system's UTC
                            // date stops the renewal as clock tampering.
                            if (DateTime.UtcNow.Date != TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date)
                            {
                                MessageBox.Show("Can't proceed as system date has been modified!", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                                prRenewLicense = 2;
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Some error occurred!, please try again or \n contact support team.", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                            prRenewLicense = 2;
                            return;
                        }

                        //get token verification                        
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            string _URL = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "CheckTokenAndActivationCode?MacAddress=" + URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + URLEncoder.encode(token, "UTF-8")
                                                         + "&BuildNumber=" + URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + URLEncoder.encode("Windows-Build", "UTF-8")
                                                         + "&studentLoginId=" + URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + URLEncoder.encode(password, "UTF-8")
                                                         + "&ActivationCode=" + URLEncoder.encode(new_ActivationCode, "UTF-8");
                            tokenVerificationDic = Utils.callWebService(_URL);
                        }));
                        // An empty verification response keeps the dialog open with a general
                        // error so the user can try again.
                        if (tokenVerificationDic == null || tokenVerificationDic.Count == 0)
                        {
                            productKeyBox.ErrorMessage = "Some error occurred!, please try again or \n contact support team.";
                            continue;
                        }

                        if (tokenVerificationDic["status"].Equals("true"))
                        {
                            String securityKey = tokenVerificationDic["securityKey"];
                            String startDate = tokenVerificationDic["startDate"];
                            String endDate = tokenVerificationDic["endDate"];
                            if (securityKey != null && securityKey.Trim().Length > 0)
                            {
                                //code to verify package expire date and show a message that of what renewed package access from and to dates
                                if (startDate != null && !startDate.Trim().Equals("") && endDate != null && !endDate.Trim().Equals(""))
                                {
                                    // With both dates, today must be on or after the start and
                                    // before the end, so the end date is exclusive. Example: start
                                    // on day 10 and end on day 20 accept days 10 to 19 and reject
                                    // day 20. The dates arrive as milliseconds and are turned into
                                    // DateTime values by Utils.getDateTimeFromMills.
                                    if (!(TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date
                                          && DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date))
                                    {
                                        productKeyBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                        continue;
                                    }
                                }
                                else if (startDate != null && !startDate.Trim().Equals(""))
                                {
                                    // With only a start date, a start later than today is refused.
                                    if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date > DateTime.UtcNow.Date)
                                    {
                                        productKeyBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                        continue;
                                    }
                                }
                                else if (endDate != null && !endDate.Trim().Equals(""))
                                {
                                    // With only an end date, today on or after the end date is
                                    // refused.
                                    if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                                    {
                                        productKeyBox.ErrorMessage = "This package is expired on " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                                        continue;
                                    }
                                }

                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // A new helper is created for the package path before the
                                    // configuration and license are rewritten. The dates, open
                                    // limit and activation key are updated in the database before
                                    // status 3 triggers ImportPackage.
                                    convertAndAdd = new zenmelor.decrypter.ConvertAndAdd(currentPkgPath, loginID, password, settings.getIP(), settings.getPort(), "Windows", "Windows-Build");
                                    convertAndAdd.writePackageConfiguration(currentPkgPath, ("StartDate:" + startDate + "-ExpiryDate:" + endDate), securityKey);
                                    convertAndAdd.writeLicense(currentPkgPath, new_ActivationCode);
                                    DB_Helper.getInstance().updatePackageStartNExpiryDate(new Package(currentPkgName, currentPkgPath, Utils.Millis.ToString(), true, "YetToBeDecided", startDate, endDate));
                                    DB_Helper.getInstance().UpdatePackageOpenLimit(currentPkgName, currentPkgPath);
                                    DB_Helper.getInstance().updateActivationKeyForLicenseRenewal(token, securityKey, old_ActivationCode, new_ActivationCode);
                                    prRenewLicense = 3;
                                }));
                                return;
                            }
                        }
                        else
                        {
                            // A false status shows the server's message in the dialog and asks
                            // again. A true status with an empty security key also loops back to
                            // the dialog, without a message.
                            productKeyBox.ErrorMessage = tokenVerificationDic["message"];
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception during an attempt ends the renewal with status 2 instead
                        // of asking again.
                        MessageBox.Show("Error occurred, please contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                        prRenewLicense = 2;
                        return;
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Error while processing your request.\nPlease contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                prRenewLicense = 2;
            }
        }

        /// <summary>
        /// Returns whether the file may be opened again under the package's read limit. A stored
        /// limit of -1 uses the App2.config value, and 0 means no limit. The file is refused when
        /// the review count plus this opening reaches the limit. Example: with a limit of 3, a
        /// count of 2 gives 3 &gt;= 3 and is refused, so the file opens at counts 0 and 1. Any
        /// exception allows the opening.
        /// </summary>
        private bool fnValidateFileOpen()
        {
            try
            {
                int limit = DB_Helper.getInstance().getPackageOpenLimit(currentPkgName, currentPkgPath);
                if (limit == -1)
                {
                    limit = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                }
                // The review count is looked up by the package-relative path, the same form as the
                // stored media records.
                int reviewCount = DB_Helper.getInstance().getFileReviewCount(filePath.Replace(currentPkgPath, ""));
                if (limit == 0)
                    return true;
                if (reviewCount + 1 >= limit)
                {
                    MessageBox.Show("Your reading limit for this file has been reached.", "File reading limit", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }
            catch (Exception)
            { }
            return true;
        }

        /// <summary>
        /// Returns size capital letters. floor(26 * r + 65) lies between 65 and 90 for r in [0, 1),
        /// which is A to Z. Example: r = 0.5 gives floor(78), which is N. The generator is seeded
        /// from DateTime.Now.Ticks on each call.
        /// </summary>
        private String RandomString(int size)
        {
            Random _rng = new Random((int)DateTime.Now.Ticks);
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * _rng.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Background decryption of the file being opened. It builds a temporary folder and a
        /// random extension, checks the media record and the machine key, records the output path
        /// for later deletion, and decrypts. Before each step it checks for cancellation and
        /// removes what it has already created. The result is -2 for no media record, -1 for a
        /// machine-key mismatch, a java.io.File on success, or the decrypter so its error code can
        /// be read.
        /// </summary>
        private void startDecryptingFile(object sender, DoWorkEventArgs e)
        {
            if ((sender as BackgroundWorker).CancellationPending)
            {
                e.Cancel = true;
            }
            else
            {

                string[] parentFolderOptions = new String[]{ Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                                        System.IO.Path.GetTempPath()};
                String tempFolderName = "Window";
                // Same random choice of parent folder as DecryptFile, but the file goes directly
                // into a GUID folder under Window, one level fewer than in DecryptFile.
                String dirPath = parentFolderOptions[(new Random()).Next() % parentFolderOptions.Length];
                dirPath = Path.Combine(dirPath, tempFolderName);
                if ((sender as BackgroundWorker).CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);
                    string secDirPath = dirPath;
                    if ((sender as BackgroundWorker).CancellationPending)
                    {
                        e.Cancel = true;
                    }
                    else
                    {
                        dirPath = Path.Combine(dirPath, Guid.NewGuid().ToString());
                        Directory.CreateDirectory(dirPath);
                        string dirName = dirPath;

                        string threeDirPath = dirPath;
                        if ((sender as BackgroundWorker).CancellationPending)
                        {
                            try
                            {
                                // Directory.Delete without the recursive flag removes the folder
                                // only while it is still empty.
                                Directory.Delete(threeDirPath);
                            }
                            catch (Exception) { }
                            e.Cancel = true;
                        }
                        else
                        {
                            string ext = "." + RandomString(3);
                            String fPath = dirPath;
                            if ((sender as BackgroundWorker).CancellationPending)
                            {
                                try
                                {
                                    Directory.Delete(fPath);
                                }
                                catch (Exception) { }
                                try
                                {
                                    Directory.Delete(threeDirPath);
                                }
                                catch (Exception) { }

                                e.Cancel = true;
                            }
                            else
                            {
                                try
                                {
                                    Utils.ReadAndCreateExtension(ext);
                                }
                                catch (Exception)
                                {

                                }
                                string rndName = RandomString(new Random().Next(1, 50)) + ext;
                                string desFPath = Path.Combine(dirPath, rndName);
                                string actFilePath = e.Argument.ToString();
                                // The package path is removed to get the relative path under which
                                // the media record was stored.
                                string fPkgPath = actFilePath.Replace(currentPkgPath, "");

                                if ((sender as BackgroundWorker).CancellationPending)
                                {
                                    try
                                    {
                                        // On cancellation the registered random extension is
                                        // removed as well as the folders.
                                        Utils.DeleteExtension(ext);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    try
                                    {
                                        Directory.Delete(fPath);
                                    }
                                    catch (Exception) { }

                                    try
                                    {
                                        Directory.Delete(threeDirPath);
                                    }
                                    catch (Exception) { }

                                    e.Cancel = true;
                                }
                                else
                                {
                                    MediaRecord mediaRecord = DB_Helper.getInstance().getMediaRecord(fPkgPath);
                                    // -2 tells the completion handler to offer clearing the
                                    // package data.
                                    if (mediaRecord == null) { e.Result = -2; }
                                    else
                                    {
                                        String macAddress = mediaRecord.key;
                                        if ((sender as BackgroundWorker).CancellationPending)
                                        {
                                            try
                                            {
                                                Utils.DeleteExtension(ext);
                                            }
                                            catch (Exception)
                                            {

                                            }
                                            try
                                            {
                                                Directory.Delete(fPath);
                                            }
                                            catch (Exception) { }

                                            try
                                            {
                                                Directory.Delete(threeDirPath);
                                            }
                                            catch (Exception) { }

                                            e.Cancel = true;
                                        }
                                        else if (Utils.GetMACAddress(null) != macAddress) { e.Result = -1; }
                                        else
                                        {
                                            if ((sender as BackgroundWorker).CancellationPending)
                                            {
                                                try
                                                {
                                                    Utils.DeleteExtension(ext);
                                                }
                                                catch (Exception)
                                                {

                                                }
                                                try
                                                {
                                                    Directory.Delete(fPath);
                                                }
                                                catch (Exception) { }
                                                try
                                                {
                                                    Directory.Delete(threeDirPath);
                                                }
                                                catch (Exception) { }

                                                e.Cancel = true;
                                            }
                                            else
                                            {
                                                String secretKey = DB_Helper.getInstance().getSecurityKey(mediaRecord.token);
                                                string str = SHIELD.Properties.Settings.Default.DecFilePaths;
                                                // The extension is registered before this point, and
                                                // the path is added to the list of decrypted files
                                                // that are deleted later; the list is saved only
                                                // after the next cancellation check.
                                                SHIELD.Properties.Settings.Default.DecFilePaths = (str == null || str.Trim().Length == 0) ? desFPath : (str + "," + desFPath); //save decrypted file paths so that can be deleted
                                                if ((sender as BackgroundWorker).CancellationPending)
                                                {
                                                    try
                                                    {
                                                        Utils.DeleteExtension(ext);
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                    try
                                                    {
                                                        Directory.Delete(fPath);
                                                    }
                                                    catch (Exception) { }
                                                    try
                                                    {
                                                        Directory.Delete(threeDirPath);
                                                    }
                                                    catch (Exception) { }

                                                    e.Cancel = true;
                                                }
                                                else
                                                {
                                                    SHIELD.Properties.Settings.Default.Save();
                                                    if ((sender as BackgroundWorker).CancellationPending)
                                                    {
                                                        try
                                                        {
                                                            Utils.DeleteExtension(ext);
                                                        }
                                                        catch (Exception)
                                                        {

                                                        }
                                                        try
                                                        {
                                                            Directory.Delete(fPath);
                                                        }
                                                        catch (Exception) { }

                                                        try
                                                        {
                                                            Directory.Delete(threeDirPath);
                                                        }
                                                        catch (Exception) { }

                                                        e.Cancel = true;
                                                    }
                                                    else
                                                    {
                                                        java.io.File file = null;
                                                        try
                                                        {
                                                            decryptAndPlay = new zenmelor.decrypter.DecryptAndPlay(actFilePath);
                                                            // The record's key is passed to the decrypter as
                                                            // both MAC arguments. Exceptions are absorbed so
                                                            // that a failure shows up as a null file.
                                                            file = decryptAndPlay.decryptFile(desFPath, secretKey, macAddress, macAddress);
                                                        }
                                                        catch { }
                                                        // A null file makes the decrypter the result, so
                                                        // doneDecryptingFile can read getError from it.
                                                        if (file != null)
                                                            e.Result = file;
                                                        else
                                                            e.Result = decryptAndPlay;
                                                        // The activation code stored for the record's token
                                                        // is published in application resources when it is
                                                        // not empty.
                                                        string token = DB_Helper.getInstance().getActivationCode(mediaRecord.token);
                                                        if (token != null)
                                                            if (token != "")
                                                                App.Current.Resources["ActivationCode"] = token;
                                                        if ((sender as BackgroundWorker).CancellationPending)
                                                        {
                                                            try
                                                            {
                                                                // A cancellation after decryption also deletes the
                                                                // decrypted file itself.
                                                                File.Delete(desFPath);
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                            try
                                                            {
                                                                Utils.DeleteExtension(ext);
                                                            }
                                                            catch (Exception)
                                                            {

                                                            }
                                                            try
                                                            {
                                                                Directory.Delete(fPath);
                                                            }
                                                            catch (Exception) { }

                                                            try
                                                            {
                                                                Directory.Delete(threeDirPath);
                                                            }
                                                            catch (Exception) { }

                                                            e.Cancel = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles the decryption result on the UI thread. Cancellation and a null result do
        /// nothing. A decrypter result maps its error code to a message. A decrypted file opens in
        /// the viewer for the current file type, and this window hides until the viewer closes,
        /// which ends the application. An int result covers a missing record and a wrong machine
        /// key.
        /// </summary>
        private void doneDecryptingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
                return;
            if (e.Result == null) { }
            else if (e.Result is zenmelor.decrypter.DecryptAndPlay)
            {
                zenmelor.decrypter.DecryptAndPlay failedDecryption = (zenmelor.decrypter.DecryptAndPlay)e.Result;
                int res = failedDecryption.getError();
                // -12 is reported as an unsupported file and -11 as a playback problem; both fail.
                // -2 offers to delete the package and its media. Every other code fails with a
                // general message.
                switch (res)
                {
                    case -12: MessageBox.Show("This file is not supported. \nFor more information, please contact concerned representative.", "Incomapatible File"); prOpenFile = 2; break;
                    case -11: MessageBox.Show("System could not play this file. \nPlease try again after some time.", "Error"); prOpenFile = 2; break;
                    case -2:
                        MessageBoxResult mb = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                        switch (mb)
                        {
                            case MessageBoxResult.Yes:
                                // Status 2, with shutdown, is set only when deleting the data
                                // succeeds. Choosing No, or a failed delete, leaves the window
                                // open with no status change.
                                if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                {
                                    MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                    prOpenFile = 2;
                                }
                                break;
                            case MessageBoxResult.No:
                                break;
                        }
                        break;
                    default: MessageBox.Show("Unable to load file. Please try again after some time.", "Error"); prOpenFile = 2; break;
                }
            }
            else if (e.Result is java.io.File)
            {
                java.io.File finalFile = (java.io.File)e.Result;
                string finalFilePath = finalFile.getAbsolutePath();
                decrptedFilePathsList.Add(finalFilePath);
                // mp4 and mp3 share the video player, and only its title changes for audio. Every
                // viewer gets the original file path and the package path, and its Closed handler
                // shows this window and shuts the application down.
                if (currentFileType == FileTypes.mp4 || currentFileType == FileTypes.mp3)
                {
                    VideoPlayerForm objVideoPlayerForm = VideoPlayerForm.getInstance(finalFilePath); ;
                    if (currentFileType == FileTypes.mp3)
                        objVideoPlayerForm.Text = "Shield - Audio Player";
                    objVideoPlayerForm.fullName = filePath;
                    objVideoPlayerForm.currentPkgPath = currentPkgPath;
                    objVideoPlayerForm.Closed += (a, b) =>
                    {
                        try
                        {
                            this.Show();
                            App.Current.Shutdown();
                        }
                        catch (Exception) { }
                    };
                    // Status 3 is set before ShowDialog because ShowDialog blocks until the player
                    // closes.
                    this.Hide();
                    prOpenFile = 3;
                    objVideoPlayerForm.ShowDialog();
                }
                else if (currentFileType == FileTypes.pdf)
                {
                    MainForm pdfForm = new MainForm(finalFilePath);
                    pdfForm.fullName = filePath;
                    pdfForm.currentPkgPath = currentPkgPath;
                    pdfForm.Closed += (a, b) =>
                    {
                        try
                        {
                            this.Show();
                            App.Current.Shutdown();
                        }
                        catch (Exception) { }
                    };
                    this.Hide();
                    prOpenFile = 3;
                    // Application.Run runs a WinForms message loop until the form closes, so the
                    // status is set before it. The swf and epub viewers below follow the same
                    // pattern.
                    System.Windows.Forms.Application.Run(pdfForm);
                }
                else if (currentFileType == FileTypes.swf)
                {
                    FlashPlayer swfPlayer = new FlashPlayer(finalFilePath);
                    swfPlayer.fullName = filePath;
                    swfPlayer.currentPkgPath = currentPkgPath;
                    swfPlayer.Closed += (a, b) =>
                    {
                        try
                        {
                            this.Show();
                            App.Current.Shutdown();
                        }
                        catch (Exception) { }
                    };
                    this.Hide();
                    prOpenFile = 3;
                    System.Windows.Forms.Application.Run(swfPlayer);
                }
                else if (currentFileType == FileTypes.epub)
                {

                    epub_reader.MainForm epub = new epub_reader.MainForm(finalFilePath);
                    epub.fullName = filePath;
                    epub.currentPkgPath = currentPkgPath;

                    epub.Closed += (a, b) =>
                    {
                        try
                        {
                            this.Show();
                            App.Current.Shutdown();
                        }
                        catch (Exception) { }
                    };
                    this.Hide();
                    prOpenFile = 3;
                    System.Windows.Forms.Application.Run(epub);
                }
                else if (currentFileType == FileTypes.xml)
                {

                    try
                    {
                        // Test papers are checked before the instructions window. The expiry date
                        // must not have passed, and attempts must remain. Any exception in this
                        // check is absorbed, so an unreadable paper goes on to the instructions
                        // window, which has its own parse check.
                        XmlSerializer newSER = new XmlSerializer(typeof(Test), new XmlRootAttribute("Test"));
                        Test test = (Test)newSER.Deserialize(new XmlTextReader(finalFilePath));
                        if (test != null)
                        {
                            DateTime expireDate = DateTime.ParseExact(test.Tests.TestPaper.ExpiryDate, "M/d/yyyy", CultureInfo.InvariantCulture);
                            int attemptedCount = 0;
                            TESTS_TABLE testRecord = DB_Helper.getInstance().getTEST(test.Tests.TestPaper.Id);
                            // Remaining attempts are ExpiryCount minus the recorded
                            // AttemptedCount, or ExpiryCount when there is no record. Example: 3
                            // allowed and 3 attempted leave 0, which is refused.
                            if (testRecord != null)
                                attemptedCount = (Convert.ToInt32(test.Tests.TestPaper.ExpiryCount)) - (Convert.ToInt32(testRecord.AttemptedCount));
                            else
                                attemptedCount = Convert.ToInt32(test.Tests.TestPaper.ExpiryCount);

                            // expireDate has no time part, so a test expiring on a given day is
                            // refused once any time of that day has passed.
                            if (expireDate < DateTime.Now)
                            {
                                MessageBox.Show("Test expired date is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Information);
                                prOpenFile = 2;
                                return;
                            }

                            if (attemptedCount <= 0)
                            {
                                MessageBox.Show("Number of attempts for taking test is elapsed.\nTest cannot be attempted.", "Test expired", MessageBoxButton.OK, MessageBoxImage.Information);
                                prOpenFile = 2;
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    TestPlayerInstructions objTestPlayerInstructions = new TestPlayerInstructions(finalFilePath);
                    objTestPlayerInstructions.btnCancel.Click += (a, b) =>
                    {
                        objTestPlayerInstructions.Close();
                        App.Current.Shutdown();
                    };

                    // Start and resume open the same TestPlayer and require
                    // Utils.IsDeviceEnabled_gbl; otherwise Utils.ExitApp is called.
                    objTestPlayerInstructions.btnStartTest.Click += (a, b) =>
                    {
                        if (Utils.IsDeviceEnabled_gbl)
                        {
                            TestPlayer testPlayer = new TestPlayer(finalFilePath, filePath);
                            testPlayer.Closed += (d, c) =>
                            {

                                this.Show();
                                App.Current.Shutdown();
                            };
                            testPlayer.Show();
                            this.Hide();
                            objTestPlayerInstructions.Close();
                            return;
                        }
                        else
                        {
                            Utils.ExitApp(true);
                        }


                    };

                    objTestPlayerInstructions.btnResumeTest.Click += (a, b) =>
                    {
                        if (Utils.IsDeviceEnabled_gbl)
                        {
                            TestPlayer testPlayer = new TestPlayer(finalFilePath, filePath);
                            testPlayer.Closed += (d, c) =>
                            {
                                this.Show();
                                App.Current.Shutdown();
                            };
                            testPlayer.Show();
                            this.Hide();

                            objTestPlayerInstructions.Close();
                        }
                        else
                        {
                            Utils.ExitApp(true);
                        }


                    };
                    // The instructions window marks a paper it could not parse as ParseFailed;
                    // only a parsed paper is shown, with this window as owner.
                    if (objTestPlayerInstructions.TestPaperParseXml != "ParseFailed")
                    {
                        prOpenFile = 3;
                        objTestPlayerInstructions.Owner = this;
                        objTestPlayerInstructions.ShowDialog();
                    }
                    else
                    {
                        MessageBox.Show("Can't open test paper, ", "Invalid test paper", MessageBoxButton.OK, MessageBoxImage.Information);
                        prOpenFile = 2;
                    }





                }
                // The type is reset after a file has been handed on, so a later result cannot
                // reuse it.
                currentFileType = -1;
            }
            else if (e.Result is int)
            {
                // Codes set by startDecryptingFile: -2 has no media record and offers the same
                // clearing as above; -1 means the file belongs to another device and fails.
                switch ((int)e.Result)
                {
                    case -2:
                        MessageBoxResult mb = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?", "Error", MessageBoxButton.YesNo);
                        switch (mb)
                        {
                            case MessageBoxResult.Yes:
                                if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                {
                                    MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                    prOpenFile = 2;
                                }
                                break;
                            case MessageBoxResult.No:
                                break;
                        }
                        break;
                    case -1: MessageBox.Show("This file cannot be used, \nsince it is already used in another device"); prOpenFile = 2; break;
                }
            }
        }

        /// <summary>
        /// Maps the file extension to a viewer type and, for media and documents, checks the read
        /// limit. It then starts the cancellable decryption worker with filePath. An empty
        /// extension or .tests does nothing and leaves the status at 1.
        /// </summary>
        private void OpenFile()
        {
            prOpenFile = 1;
            try
            {
                string fileExtension = Path.GetExtension(filePath);
                if (fileExtension == "" || fileExtension == ".tests")
                {

                }
                else
                {
                    // EndsWith compares with the letter case as stored in FileTypesExtension; the
                    // first matching type wins.
                    if (fileExtension.EndsWith(FileTypesExtension.pdf))
                        currentFileType = FileTypes.pdf;
                    else if (fileExtension.EndsWith(FileTypesExtension.mp4))
                        currentFileType = FileTypes.mp4;
                    else if (fileExtension.EndsWith(FileTypesExtension.swf))
                        currentFileType = FileTypes.swf;
                    else if (fileExtension.EndsWith(FileTypesExtension.epub))
                        currentFileType = FileTypes.epub;
                    else if (fileExtension.EndsWith(FileTypesExtension.xml))
                        currentFileType = FileTypes.xml;
                    else if (fileExtension.EndsWith(FileTypesExtension.mp3))
                        currentFileType = FileTypes.mp3;

                    if (fileExtension.EndsWith(FileTypesExtension.pdf) || fileExtension.EndsWith(FileTypesExtension.mp4) || fileExtension.EndsWith(FileTypesExtension.swf) || fileExtension.EndsWith(FileTypesExtension.epub) || fileExtension.EndsWith(FileTypesExtension.xml) || fileExtension.EndsWith(FileTypesExtension.mp3))
                    {
                        // Test papers (xml) skip the read-limit check, because their attempts are
                        // counted when the decrypted paper is opened.
                        if (fileExtension.EndsWith(FileTypesExtension.pdf) || fileExtension.EndsWith(FileTypesExtension.mp4) || fileExtension.EndsWith(FileTypesExtension.swf) || fileExtension.EndsWith(FileTypesExtension.epub) || fileExtension.EndsWith(FileTypesExtension.mp3))
                        {
                            //if file review limit is enabled, check whether the limit has been reached.
                            if (!fnValidateFileOpen())
                                return;
                        }
                        lblSubMessage.Text = "Preparing the file..";
                        BackgroundWorker backgroundWorker = new BackgroundWorker();
                        backgroundWorker.WorkerReportsProgress = true;
                        // Cancellation support lets startDecryptingFile stop between steps and
                        // remove its temporary folders.
                        backgroundWorker.WorkerSupportsCancellation = true;
                        backgroundWorker.DoWork += new DoWorkEventHandler(startDecryptingFile);
                        backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneDecryptingFile);
                        backgroundWorker.RunWorkerAsync(filePath);
                    }
                    else
                    {
                        MessageBox.Show("This file format is not supported on this application. \nFor more information, please contact concerened representative.", "Not supported");
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts the background import of the single opened file. The completion handler turns its
        /// result into the file-import status.
        /// </summary>
        private void ImportFile()
        {
            prImportFile = 1;
            try
            {
                lblSubMessage.Text = "Importing the file..";
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(startImportingFile);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneImportingFile);
                backgroundWorker.RunWorkerAsync(filePath);

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-encrypts the opened file with the token and key stored for its package and adds its
        /// media record the same way the package import does. The result is 1 on success, -2 when
        /// re-encryption does not return 1, and -4 on any exception, including a missing TOKEN
        /// entry.
        /// </summary>
        private void startImportingFile(object sender, DoWorkEventArgs e)
        {
            try
            {
                String loginID = DB_Helper.getInstance().getStudentLoginID();
                String password = DB_Helper.getInstance().getStudentLoginPassword();
                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                string macAddress = Utils.GetMACAddress(null);
                Dictionary<String, String> sk_token = DB_Helper.getInstance().GetPackageSKAndToken(currentPkgName, currentPkgPath);

                convertAndAdd = new zenmelor.decrypter.ConvertAndAdd(currentPkgPath, loginID, password, settings.getIP(), settings.getPort(), "Windows", "Windows-Build");
                int retVal = convertAndAdd.startReEncryption(macAddress, filePath, sk_token["TOKEN"]);
                if (retVal == 1)
                {
                    zenmelor.decrypter.MediaRecord mediaRecord = convertAndAdd.getMediaRecord();
                    // This local mediaPath hides the field of the same name inside this method.
                    string mediaPath = mediaRecord.getFilePath();
                    mediaPath = mediaPath.Replace(currentPkgPath, "");
                    string thumbnailHTTPPath = "";
                    try
                    {
                        String thumbnailPath = ConfigurationManager.AppSettings.Get("thumbsFolder");
                        String testPath = ConfigurationManager.AppSettings.Get("TestsFolder");
                        if (mediaRecord.getThumbname() != null)
                        {
                            // Same thumbnail rule as in the package import: the first occurrence
                            // of the tests folder name, or else the package name, is replaced, the
                            // last dot becomes an underscore, and .png is appended.
                            Regex regex = new Regex(Regex.Escape(mediaPath.Contains(testPath) ? testPath : currentPkgName));
                            string newFilePath = regex.Replace(mediaPath, thumbnailPath, 1);
                            int lastIndex = newFilePath.LastIndexOf('.');
                            if (lastIndex >= 0)
                                newFilePath = newFilePath.Substring(0, lastIndex) + "_" + newFilePath.Substring(lastIndex + 1);
                            thumbnailHTTPPath = newFilePath + ".png";
                        }
                    }
                    catch (Exception)
                    {
                    }


                    string[] splitFilePath = mediaRecord.getTitle().Split('\\');

                    MediaRecord record = new MediaRecord();
                    record.filePath = mediaPath;
                    record.title = splitFilePath.Last();
                    record.thumbname = thumbnailHTTPPath.Replace("/", "\\");
                    record.key = mediaRecord.getKey();
                    record.token = mediaRecord.getToken();
                    record.enabled = true;

                    DB_Helper.getInstance().addMediaItemToDB(record);
                    e.Result = 1;
                    return;
                }
                else
                    e.Result = -2;
            }
            catch (Exception)
            {
                e.Result = -4;
            }
        }

        /// <summary>
        /// Turns the file-import result into a status: 1 moves on to OpenFile, -8 and -2 fail with
        /// their own messages, and any other int fails with a general message. A null or non-int
        /// result changes nothing.
        /// </summary>
        private void doneImportingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result != null)
                {
                    if (e.Result is int)
                    {
                        switch ((int)e.Result)
                        {
                            case -8:
                                MessageBox.Show(this, "Please verify server settings and try again. \nFor more information, \nplease contact support team.", "Invalid Server Settings");
                                prImportFile = 2;
                                break;
                            case -2:
                                MessageBox.Show(this, "Can't import the file", "Invalid file");
                                prImportFile = 2;
                                break;
                            case 1:
                                prImportFile = 3;
                                break;
                            default:
                                MessageBox.Show(this, "Some error occurred. \nFor more information, \nplease contact support team.", "Error");
                                prImportFile = 2;
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Entry point of the chain once the window is shown. It checks the file type, the optional
        /// CD-only rule, server settings, the device flag and the student profile; records the
        /// package location; scans drives and stored paths for package roots; and refuses a folder
        /// that holds more than one package. It then starts either renewal or ImportPackage.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The work is queued with BeginInvoke so the window can render before the blocking
            // checks and message boxes run.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Check package is allowed or not
                    String fileExtension = Path.GetExtension(filePath).ToLower().Trim();
                    // The extension is lowercased and trimmed before it is compared, so .PDF is
                    // accepted here as .pdf.
                    if (fileExtension != FileTypesExtension.pdf && fileExtension != FileTypesExtension.mp4 && fileExtension != FileTypesExtension.swf && fileExtension != FileTypesExtension.epub && fileExtension != FileTypesExtension.xml && fileExtension != FileTypesExtension.mp3)
                    {
                        MessageBox.Show("File type is not allowed", "Warning!");
                        App.Current.Shutdown();
                        return;
                    }

                    // If package is allowed only through CD then check for the data to be CD data nor not
                    if (AllowOnlyCDPackages)
                    {
                        FileInfo fInfo = new FileInfo(filePath);
                        String pkgPathRoot = System.IO.Path.GetPathRoot(fInfo.FullName);

                        IEnumerable<DriveInfo> cdDrives = from drv in DriveInfo.GetDrives()
                                                          where drv.DriveType == DriveType.CDRom
                                                          select drv;

                        bool isCDRom = false;
                        foreach (DriveInfo driveInfo in cdDrives)
                        {
                            // DriveInfo.ToString returns the drive name, such as D:\, which has
                            // the same form as Path.GetPathRoot of a full path, so D:\pkg\a.pdf
                            // matches a CD drive named D:\.
                            if (driveInfo.ToString() == pkgPathRoot)
                            {
                                isCDRom = true;
                                break;
                            }
                        }

                        if (!isCDRom)
                        {
                            MessageBox.Show("Can't find package content.\nPlease contact support team for help.", "Source not found!", MessageBoxButton.OK);
                            App.Current.Shutdown();
                            return;
                        }
                    }



                    ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                    if (serverSettings == null)
                    {
                        MessageBox.Show("Please verify server settings and try again. \nFor more information, \nplease contact support team.", "Invalid Server Settings", MessageBoxButton.OK, MessageBoxImage.Error);
                        App.Current.Shutdown();
                    }

                    if (!Utils.IsDeviceEnabled_gbl)
                        Utils.ExitApp(true);

                    StudentProfile studentProfile = DB_Helper.getInstance().getStudentProfile();
                    if (studentProfile == null)
                    {
                        // In guest mode a default profile is created silently, and a failed
                        // creation shuts down.
                        if (GuestMode == "1")
                        {
                            studentProfile = new StudentProfile("STU_lite", "STU Lite", "support@vendor.example", "5550000000", "", "asd");
                            if (!DB_Helper.getInstance().createStudentProfile(studentProfile))
                            {
                                MessageBox.Show("Student profile not found", "Warning", MessageBoxButton.OK);
                                App.Current.Shutdown();
                            }
                        }
                        else
                        {
                            MessageBoxResult result = MessageBox.Show("Student profile not found,\n Do you want to create now?", "Warning", MessageBoxButton.YesNo);
                            if (result == MessageBoxResult.Yes)
                            {
                                Login objLoginForm = new Login(); ;
                                this.Close();
                            }
                            else
                                App.Current.Shutdown();
                        }
                    }

                    // The folder above the media folder is stored. Example: E:\data\media with
                    // MediaPath media becomes E:\data.
                    if (currentPkgPath.Contains(mediaPathNew))
                        DB_Helper.getInstance().addPackagePath(currentPkgPath.Replace("\\" + mediaPathNew, ""));
                    else
                        DB_Helper.getInstance().addPackagePath(currentPkgPath.Replace("\\" + mediaPath, ""));

                    // IsReady applies only to fixed drives; removable and CD drives are listed
                    // whether ready or not, and Directory.Exists below returns false for a drive
                    // that is not ready.
                    IEnumerable<DriveInfo> drives = from dris in DriveInfo.GetDrives()
                                                    where (dris.IsReady == true && dris.DriveType == DriveType.Fixed)
                                                            || dris.DriveType == DriveType.Removable
                                                            || dris.DriveType == DriveType.CDRom
                                                    select dris;

                    int totalPackageCount = 0;

                    string[] pkgMainPaths = new string[0];
                    List<string> pkgMainPath = new List<string>();

                    List<string> pkgMainPathList = new List<string>();

                    foreach (DriveInfo drv in drives)
                    {
                        // drv.ToString ends with a backslash, so the parent setting is appended as
                        // a relative path. The new layout looks for subfolders matching
                        // mediaPathNew as a search pattern; the old layout takes any subfolder
                        // whose name starts with media.
                        if (Directory.Exists(drv.ToString() + mediaPathParentNew))
                            pkgMainPath.AddRange(Directory.GetDirectories(drv.ToString() + mediaPathParentNew, mediaPathNew));
                        if (Directory.Exists(drv.ToString() + mediaPathParent))
                            pkgMainPath.AddRange(Directory.GetDirectories(drv.ToString() + mediaPathParent, "media*"));
                    }

                    List<TBL_PACKAGE_PATHS> packagePathCol = DB_Helper.getInstance().getPackagePaths();
                    foreach (TBL_PACKAGE_PATHS path in packagePathCol)
                    {
                        String packageFolder = path.Path + "\\";
                        if (Directory.Exists(packageFolder + mediaPathParentNew))
                            pkgMainPath.AddRange(Directory.GetDirectories(packageFolder + mediaPathParentNew, mediaPathNew));
                        if (Directory.Exists(packageFolder + mediaPathParent))
                            pkgMainPath.AddRange(Directory.GetDirectories(packageFolder + mediaPathParent, "media*"));
                    }

                    // Paths are made absolute before duplicates are removed, so the same folder
                    // found through a drive scan and through a stored path counts once. The
                    // duplicate removal compares exact text, letter case included.
                    for (int i = 0; i < pkgMainPath.Count; i++)
                        pkgMainPath[i] = Path.GetFullPath(pkgMainPath[i]);

                    // remove duplicate entries
                    pkgMainPathList = pkgMainPath.Select(p => p).GroupBy(p => p).Select(g => g.FirstOrDefault()).ToList();
                    pkgMainPaths = pkgMainPathList.ToArray();

                    // count packages with no start and expiry dates set
                    foreach (string pkgMainDir in pkgMainPaths)
                    {
                        // Each non-dot package folder whose start and expiry dates are both empty
                        // in the database adds one to totalPackageCount.
                        DirectoryInfo dirInfo = new DirectoryInfo(pkgMainDir);
                        DirectoryInfo[] pkgDirs = dirInfo.GetDirectories();
                        for (int j = 0; j < pkgDirs.Length; j++)
                        {
                            string folderName = pkgDirs[j].Name.ToString();
                            if (folderName.StartsWith("."))
                                continue;
                            List<string> dates = DB_Helper.getInstance().getStartNExpiryDate(folderName, pkgMainDir);
                            if (dates.ElementAt(0).Equals("") && dates.ElementAt(1).Equals(""))
                                totalPackageCount++;
                        }
                    }

                    // Only the .hierarchy, .tests, .thumbs and .questionbank folders are ignored,
                    // in any letter case. Example: Physics with .thumbs and .tests gives 1; adding
                    // Chemistry gives 2, which shows the warning and shuts down.
                    int packageCount = Directory.GetDirectories(currentPkgPath).Count(x => new DirectoryInfo(x).Name.ToLower() != ".hierarchy"
                                                                                        && new DirectoryInfo(x).Name.ToLower() != ".tests"
                                                                                        && new DirectoryInfo(x).Name.ToLower() != ".thumbs"
                                                                                        && new DirectoryInfo(x).Name.ToLower() != ".questionbank");
                    if (packageCount > 1)
                    {
                        MessageBox.Show("It seems that other(s) package exists along with this package.\nPlease remove or contact support team.", "Multiple package(s) found!", MessageBoxButton.OK, MessageBoxImage.Warning);
                        App.Current.Shutdown();
                    }

                    // An imported package on a device whose server MAC status is one of the two
                    // not-found codes must be renewed first; declining renewal shuts the
                    // application down.
                    if ((Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound)
                        || Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound))
                        && Utils.isPackageImported(currentPkgPath, currentPkgName))
                    {
                        MessageBoxResult msg = MessageBox.Show("iSPW detected invalid license usage,\nplease renew the license by clicking on 'Yes'.\nor go to Menu, select 'Sync Data'.\nif problem still exists, please contact support team for help."
                                                                        , "Invalid license", MessageBoxButton.YesNo);
                        if (msg == MessageBoxResult.Yes)
                        {
                            RenewLicense();
                        }
                        else
                        {
                            App.Current.Shutdown();
                        }
                    }
                    else
                    {
                        // Every other case goes through the full date and package check.
                        ImportPackage();
                    }
                }
                catch (Exception)
                {

                }
            }));
        }
    }
}
