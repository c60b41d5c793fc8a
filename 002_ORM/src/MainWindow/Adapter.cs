/*
 * Main window that loads settings from App2.config, fills the package list and drives the home
 * dashboard tiles for rank, score, reading and recommendations. Flags kept in
 * Application.Current.Resources say which tiles need rebuilding: fnSetFlagsForDashboardUpdate
 * raises them, and fnShowStudentProgress clears each one after queuing that tile's refresh on the
 * dispatcher. On load the window also checks whether the device may keep running, either by a day
 * limit since the last server contact (fnCheckDeviceStatusHelper) or by the database flag alone.
 * Queued upload and download requests run at that point too. fnCheckRecordersAndMonitors returns
 * true when the environment should block playback.
 */
using ActivityOverlay;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// P/Invoke into the Windows Installer API; len is passed by reference so the buffer size
        /// goes in and the written length comes back.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern Int32 MsiGetProductInfo(string product, string property,
        [Out] System.Text.StringBuilder valueBuf, ref Int32 len);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        PopUp popup;
        ProgressBar pb = null;

        /// <summary>
        /// Setting this to false hands straight off to Utils.ExitApp(true), so every device check
        /// that assigns it may end the session.
        /// </summary>
        public bool IsDeviceEnabled
        {
            get
            {
                return _IsDeviceEnabled;
            }
            set
            {
                _IsDeviceEnabled = value;
                if (!_IsDeviceEnabled)
                    Utils.ExitApp(true);
            }
        }

        internal static string VERIFIED_TOKEN;
        internal static string VERIFIED_ACTIVATION_CODE;
        internal static string UNIQUE_PKG_NAME_ACT_CODE;
        internal static string VERIFIED_START_DATE;
        internal static string VERIFIED_EXPIRY_DATE;

        private bool _IsDeviceEnabled = true;

        public bool AllowOnlyCDPackages = false;

        /// <summary>
        /// Public backing store for IsTileRequiredAtHome; writing it directly skips the change
        /// notification.
        /// </summary>
        public string _IsTileRequiredAtHome { get; set; }
        /// <summary>
        /// Holds the lowercased config value, and fnShowStudentProgress returns early on the exact
        /// string "false". The setter raises PropertyChanged so bindings refresh.
        /// </summary>
        public string IsTileRequiredAtHome
        {
            get
            {
                return _IsTileRequiredAtHome;
            }
            set
            {
                _IsTileRequiredAtHome = value;
                OnPropertyRaised("IsTileRequiredAtHome");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyRaised(string propertyname)
        {
            // With no subscribers the event is null, so the check avoids a NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        List<UpgradeFile> upgradeFiles = new List<UpgradeFile>();
        List<FileInfo_Class> folderFiles = new List<FileInfo_Class>();

        internal static string filepkgpath;
        double fWidth;
        double fHeight;
        bool IsProgressbarActive = false;
        string regServerDate = "";
        string CurrentPackagePath = "";
        string CurrentPackageName = "";
        int filesNotImportedCount = 0;
        int filesImportedCount = 0;
        bool enableCloseWindow = true;
        bool atleastOnePackageActivated = false;
        bool showOnlinePlayerLinkAferPkgActivation = false;

        zenmelor.decrypter.ConvertAndAdd convertAndAdd = null;
        string errorMessage = "";

        string mediaPath = "";
        string mediaPathNew = "";
        string mediaPathParent = "";
        string mediaPathParentNew = "";

        DispatcherTimer _timer = null;
        bool restart = false;

        List<clsRecommendations> RecommendationsList = null;
        /// <summary>
        /// Index of the competition shown on the rank tile. It starts at -1 so the first fnRankTile
        /// call shows entry 0.
        /// </summary>
        int iRowCompetition = -1;

        Thread currentThread;

        public Adapter()
        {
            try
            {
                // The layout is built and the window shown before the config reads, so controls
                // such as btnTestOnline exist when they are set below.
                BuildLayout();
                this.Show();

                showOnlinePlayerLinkAferPkgActivation = Convert.ToBoolean(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ShowOnlinePlayerLinkAferPkgActivation"));

                // Only the exact text "true", in any case, shows the online player button; any
                // other value leaves its visibility as set by the layout.
                if (SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerLinkRequired").ToLower() == "true")
                    btnTestOnline.Visibility = Visibility.Visible;

                AllowOnlyCDPackages = Convert.ToBoolean(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AllowOnlyCDPackages"));

                // Lowercased so the "false" comparison in fnShowStudentProgress does not depend on
                // how the config value is cased.
                IsTileRequiredAtHome = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "IsTileRequiredAtHome").ToLower();

                PopulatePackages();

                // Everything in this handler waits until the window has loaded, so the tile
                // controls and menu items are ready.
                this.Loaded += (a, b) =>
                {
                    // Raises all four tile flags so the first fnShowStudentProgress call rebuilds
                    // every tile.
                    fnSetFlagsForDashboardUpdate(true, true, true, true);
                    fnShowStudentProgress();

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The profile with login ID "STU_lite" gets the profile, password-change
                        // and forgot-password menu items disabled.
                        if (DB_Helper.getInstance().getStudentProfile().getLoginID().Trim() == "STU_lite")
                        {
                            miUpdateProfile.IsEnabled = false;
                            miChangePassword.IsEnabled = false;
                            miForgotPassword.IsEnabled = false;
                        }
                    }));

                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string sMaxSyncDays = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MaxSyncDays");
                        // A positive MaxSyncDays turns on the day-limit check, for example 7
                        // allows seven days since the last sync. Zero or a negative value uses
                        // only the database's device-enabled flag.
                        if (Convert.ToInt32(sMaxSyncDays) > 0)
                            fnCheckDeviceStatusHelper(Convert.ToInt32(sMaxSyncDays));
                        else
                        {
                            IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                        }
                    }));

                    // These resources are requests left by other screens; a non-null value means
                    // upload or download is pending.
                    if ((Application.Current.Resources["App_Flag_DataUploadRequired"] != null) ||
                    (Application.Current.Resources["App_Flag_DataDownloadRequired"] != null))
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SHIELD.Helpers.SyncData Objsync = new SHIELD.Helpers.SyncData();

                            if (Application.Current.Resources["App_Flag_DataUploadRequired"] != null)
                            {
                                // Each flag is cleared before its sync call, so the request is
                                // consumed even if the call throws.
                                Application.Current.Resources["App_Flag_DataUploadRequired"] = null;
                                Objsync.fnUploadData(true);
                            }

                            if (Application.Current.Resources["App_Flag_DataDownloadRequired"] != null)
                            {
                                Application.Current.Resources["App_Flag_DataDownloadRequired"] = null;
                                Objsync.fnDownloadData(true);
                            }

                            // After syncing, only the rank flag is raised again; the other tiles
                            // keep what they show.
                            fnSetFlagsForDashboardUpdate(true, false, false, false);
                        }));
                    }

                    // Right after a login the flag is reset first, so the online packages view
                    // opens only once per login.
                    if (Utils.isJustLogin())
                    {
                        Utils.justLogin(false);
                        miOnlinePackages_Click(null, null);
                    }
                };

            }
            catch (Exception e)
            {
                // Any failure during construction is logged, and the window stays open in whatever
                // state it reached.
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }

        /// <summary>
        /// Checks the playback environment in a fixed order: Aero, monitor count, monitor size,
        /// then recording software. At the first failing check it shows a message box and returns
        /// true. If every check passes, or any exception is raised, it returns false.
        /// </summary>
        private bool fnCheckRecordersAndMonitors()
        {
            try
            {
                if (!Utils.checkAeroEnabled())
                {
                    // Calls Utils.DisableAero(false) and then checks again; the message appears
                    // only if Aero is still off.
                    Utils.DisableAero(false);
                    if (!Utils.checkAeroEnabled())
                    {
                        MessageBoxResult result = System.Windows.MessageBox.Show("Windows Aero theme has to be enabled for content playback.\n" +
                            "To enable it, follow steps as below.\n" +
                            "1. Right click on 'desktop'\n" +
                            "2. Select 'Personalize'\n" +
                            "3. select 'Theme settings'\n" +
                            "4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);

                        return true;
                    }
                } 
                
                // MaxAllowedScreens comes from App2.config, for example 1 means a second connected
                // monitor triggers the block.
                int Allowedscreens = Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                if (SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsCount() > Allowedscreens)
                {
                    System.Windows.MessageBox.Show("You are running app in multiple monitor(s)\n" +
                        "Maximum " + Allowedscreens.ToString() + " monitor(s) are allolwed\n" +
                        "Please disconnect others and try again.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }

                bool monitorTooLarge = false;
                // The size limit comes from database metadata, not from the config file.
                int monitorMaxAllowedSizeInches = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                var mSizes = SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (System.Drawing.PointF item in mSizes)
                {
                    // Each monitor's physical size in millimetres is converted to inches. The loop
                    // stops at the first monitor over the limit, since one such monitor is enough
                    // to block.
                    if (SHIELD.Helpers.ScreenDetector.GetMonitorSizeInMMToInches(item) > monitorMaxAllowedSizeInches)
                    {
                        monitorTooLarge = true;
                        break;
                    }
                }

                if (monitorTooLarge)
                {
                    System.Windows.MessageBox.Show("You are running app in large monitor(s)\n" +
                        "Maximum " + monitorMaxAllowedSizeInches.ToString() + " inches monitor(s) are allolwed\n" +
                        "Please connect to monitor(s) with allowed size and try again.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }

                // The helper's list of found applications is cleared before scanning, so an
                // earlier result does not carry over.
                SHIELD.Helpers.CheckvideoForCapturingApps.clearApps();
                Dictionary<string, Process> recorders = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                if (recorders.Count > 0)
                {
                    // The dictionary keys, the detected process names, are joined one per line for
                    // the message.
                    var activeProcessesInfo = string.Join(",\n", recorders.Select(x => x.Key));
                    MessageBoxResult result = System.Windows.MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" +
                        activeProcessesInfo + "\n" +
                        "This needs to be closed while running SHIELD.", "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return true;
                }    
            }
            catch (Exception)
            {
            }
            return false;
        }

        #region Flags for Dashboard update
        /// <summary>
        /// Only ever sets flags to true, never clears them. Clearing is left to
        /// fnShowStudentProgress after each tile is rebuilt, so passing false leaves that tile's
        /// current flag as it is.
        /// </summary>
        private void fnSetFlagsForDashboardUpdate(bool bRank, bool bScore, bool bRecommendations, bool bReading)
        {
            try
            {
                if (bRank)
                    Application.Current.Resources["App_Flag_Rank"] = true;
                if (bScore)
                    Application.Current.Resources["App_Flag_Score"] = true;
                if (bRecommendations)
                    Application.Current.Resources["App_Flag_Recommendations"] = true;
                if (bReading)
                    Application.Current.Resources["App_Flag_Reading"] = true;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Sync Data
        private void fnSyncData()
        {
            try
            {
                // Queued on the dispatcher, so the caller returns at once. Upload always runs
                // before download inside the queued action.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SHIELD.Helpers.SyncData Objsync = new SHIELD.Helpers.SyncData();
                    Objsync.fnUploadData(true);
                    Objsync.fnDownloadData(true);
                }));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Check Device status in DB
        /// <summary>
        /// Exits when more than sMaxSyncDays whole days have passed since the last known server
        /// contact; otherwise it applies the database's device-enabled flag. The contact date comes
        /// from the database, or from the registry when the database has none.
        /// </summary>
        private void fnCheckDeviceStatusHelper(int sMaxSyncDays)
        {
            try
            {
                string sLastSyncDt = DB_Helper.getInstance().getDeviceConnectedToServerOn();
                if (sLastSyncDt != null)
                {
                    DateTime LastSyncDt;
                    // The return value is ignored. If parsing fails, LastSyncDt stays
                    // DateTime.MinValue, so the day count becomes very large and is above any
                    // positive limit.
                    DateTime.TryParseExact(sLastSyncDt, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out LastSyncDt);

                    // Whole days only: with a limit of 7, a last sync 7 days ago passes and one 8
                    // days ago exits with "8" passed to Utils.ExitApp.
                    TimeSpan dateDifference = DateTime.Today - LastSyncDt;
                    int days = dateDifference.Days;

                    if (days > Convert.ToInt32(sMaxSyncDays))
                    {
                        Utils.ExitApp(days.ToString(), true);
                        return;
                    }
                    else
                        IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                }
                else
                {
                    //This is to handle sync problems when student data is deleted from table in database
                    //If user is deleted, we should be able to block them based on last internet access date from registry
                    //Exit SHIELD if key is not found
                    string RegSubKey = ConfigurationManager.AppSettings.Get("RegSubkey");
                    // A missing subkey means there is no fallback date, so the app exits with
                    // "many" as the day text.
                    RegistryKey regKey1 = Registry.CurrentUser.OpenSubKey(RegSubKey, true);
                    if (regKey1 == null)
                    {
                        Utils.ExitApp("many", true);
                        return;
                    }
                    RegistryKey regKey = Registry.CurrentUser.CreateSubKey(RegSubKey);
                    string keyNameInternet = "IntAcessDt";
                    // regKey1.ToString() gives the full key path, including the HKEY_CURRENT_USER
                    // root, which Registry.GetValue needs to find the value.
                    var IResult = Microsoft.Win32.Registry.GetValue(regKey1.ToString(), keyNameInternet, null);
                    if (IResult == null)
                    {
                        Utils.ExitApp("many", true);
                        return;
                    }
                    RegistryKey regKey2 = Registry.CurrentUser.CreateSubKey(RegSubKey);
                    // The stored value has dashes replaced and is trimmed, then passed to
                    // Utils.Decrypt. The result must match "M/d/yyyy h:mm:ss tt" exactly, or
                    // ParseExact throws and the outer catch ends the check without changing
                    // IsDeviceEnabled.
                    DateTime regDateInternet = DateTime.ParseExact(Utils.Decrypt(regKey2.GetValue("IntAcessDt").ToString()
                        .Replace("-", "/").Trim()), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    // The stored time is taken as local, converted to UTC, and both sides are cut
                    // to the date, so the time of day does not change the day count.
                    TimeSpan dateDifference = (DateTime.UtcNow.Date) - (TimeZoneInfo.ConvertTimeToUtc(regDateInternet, TimeZoneInfo.Local).Date);
                    int days = dateDifference.Days;
                    if (days > Convert.ToInt32(sMaxSyncDays))
                    {
                        Utils.ExitApp(days.ToString(), true);
                        return;
                    }
                    else
                        IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region adapter Dashboard Elements Operations
        /// <summary>
        /// Rotates through the dashboard competitions one per call, so the 10-second timer cycles
        /// them. With 3 entries the index goes 0, 1, 2, 0.
        /// </summary>
        private void fnRankTile()
        {
            try
            {
                string sCompName = "";
                int iCount = 0;
                int iRank = 0;

                List<COMPETITION_RANKS_TABLE> list_rank = DB_Helper.getInstance().getCompetitionRankForDashboard();
                COMPETITION_RANKS_TABLE rank = null;
                if (list_rank != null)
                {
                    if (list_rank.Count() > 0)
                    {
                        iRowCompetition++;
                        // Wraps the index back to 0, which also covers a list that has shrunk
                        // since the last call.
                        if (iRowCompetition >= list_rank.Count())
                            iRowCompetition = 0;
                        rank = list_rank[iRowCompetition];
                    }
                }

                if (rank != null)
                {
                    sCompName = rank.Name;
                    iRank = rank.Rank;
                    iCount = rank.NumOfParticipants;
                }
                // With no rank data the tile shows an empty name, "in 0" and a rank of 0.
                tbCompetitionName.Text = sCompName;
                cpbRank.Tag = "in " + iCount.ToString();
                // A new view model is created on each call, so the animation starts again from the
                // new value.
                grdRank.DataContext = new CircularProgressBar.MainViewModel();
                CircularProgressBar.MainViewModel vm = (CircularProgressBar.MainViewModel)grdRank.DataContext;
                vm.Value = iRank;
                if (vm.StartCommand.CanExecute(null))
                    vm.StartCommand.Execute(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rebuilds only the tiles whose flag in Application.Current.Resources is set, each on the
        /// dispatcher, and clears each flag after its tile is filled. It does nothing when the
        /// config value is "false".
        /// </summary>
        private void fnShowStudentProgress()
        {
            if (IsTileRequiredAtHome == "false")
                return;
            try
            {
                try
                {
                    // The _timer check stops a second rotation timer from being created. _timer is
                    // assigned only inside the queued action, so it stays null until that action
                    // runs.
                    if (Application.Current.Resources["App_Flag_Rank"] != null
                    && _timer == null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            fnRankTile();

                            // From here on the rank tile refreshes every 10 seconds on the UI
                            // dispatcher, whatever the flags say.
                            _timer = new DispatcherTimer(new TimeSpan(0, 0, 10), DispatcherPriority.Normal, (a, b) =>
                            {
                                fnRankTile();
                            }, Application.Current.Dispatcher);
                            _timer.Start();

                            // Cleared only after the timer starts. Later rank requests have no
                            // effect while _timer exists, because the check above also needs
                            // _timer to be null.
                            Application.Current.Resources["App_Flag_Rank"] = null;
                        }));
                    }

                    if (Application.Current.Resources["App_Flag_Score"] != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            int iAverageScore = 0;
                            // The score tile shows the average test score that the database helper
                            // returns for the dashboard.
                            iAverageScore = DB_Helper.getInstance().getTestScoreForDashboard();
                            grdScore.DataContext = new CircularProgressBar.MainViewModel();
                            CircularProgressBar.MainViewModel vm = (CircularProgressBar.MainViewModel)grdScore.DataContext;
                            vm.Value = iAverageScore;
                            if (vm.StartCommand.CanExecute(null))
                                vm.StartCommand.Execute(null);

                            Application.Current.Resources["App_Flag_Score"] = null;
                        }));
                    }

                    if (Application.Current.Resources["App_Flag_Reading"] != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            int iReadingProgress = DB_Helper.getInstance().getReadingProgressForDashboard();
                            grdReading.DataContext = new CircularProgressBar.MainViewModel();
                            CircularProgressBar.MainViewModel vm = (CircularProgressBar.MainViewModel)grdReading.DataContext;
                            vm.Value = iReadingProgress;
                            if (vm.StartCommand.CanExecute(null))
                                vm.StartCommand.Execute(null);

                            try
                            {
                                Application.Current.Resources["App_Flag_Reading"] = null;
                            }
                            catch (Exception)
                            {
                            }
                        }));
                    }

                    if (Application.Current.Resources["App_Flag_Recommendations"] != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            clsRecommendations rec = DB_Helper.getInstance().getRecommendationsForDashboard();
                            // Type 1 lists subjects and type 2 lists topics, both taken from
                            // rec.Text. Type 3 is a fixed encouragement, and any other value shows
                            // the empty-state text.
                            if (rec.RecommendationType == 1)
                            {
                                tbRecommendationsTitle.Text = "Recommended Subjects";
                                tbRecommendationsDesc.Text = "We recommend you to concentrate on these subjects : " + rec.Text + ".";
                            }
                            else if (rec.RecommendationType == 2)
                            {
                                tbRecommendationsTitle.Text = "Recommended Topics";
                                tbRecommendationsDesc.Text = "We recommend you to concentrate on these topics : " + rec.Text + ".";
                            }
                            else if (rec.RecommendationType == 3)
                            {
                                tbRecommendationsTitle.Text = "Good Work";
                                tbRecommendationsDesc.Text = "You are doing good. Need some more hardwork to make it big.";
                            }
                            else
                            {
                                tbRecommendationsTitle.Text = "Nothing is here";
                                tbRecommendationsDesc.Text = "Looks like you are too busy! Please read or attempt some tests.";
                            }

                            // Cleared at the end of the action, so if the lookup throws, the flag
                            // stays set and the next call tries again.
                            Application.Current.Resources["App_Flag_Recommendations"] = null;
                        }));
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
