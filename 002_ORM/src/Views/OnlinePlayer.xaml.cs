/*
 * Hosts an embedded CefSharp browser that shows the page at a given URL, and guards the display
 * while it plays. Two dispatcher timers cooperate through shared static flags. The screen detector
 * measures the monitors every few seconds and sets the flags. The one-second playback timer reads
 * those flags, checks the Aero state and scans for capturing processes; it hides the browser and
 * its popups, or closes the window. The window also registers hotkeys and a low-level keyboard
 * hook to swallow key 44. Its menu starts update, sync, profile and logout flows on background
 * workers and reports back through completion handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using SHIELD;
using System.Windows.Controls;
using System.Dynamic;
using SHIELD.Helpers;
using System.IO;
using CefSharp;
using CefSharp.Wpf;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Reflection;
using System.Configuration;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for OnlinePlayer.xaml
    /// </summary>
    public partial class OnlinePlayer : Window
    {
        #region Variable declaration
        /// <summary>
        /// The one-second playback check timer is static, so every OnlinePlayer instance shares it;
        /// Window_Loaded creates it and Window_Closing stops it and nulls it.
        /// </summary>
        static DispatcherTimer timer;
        HwndSource _source;

        /// <summary>
        /// Holds the start address given to the constructor; the download-complete handler declares
        /// a local of the same name that hides it.
        /// </summary>
        String url = "";
        bool enableCloseWindow = true;

        /// <summary>
        /// Both the update download and the data sync assign this field, so whichever flow ran last
        /// owns the popup that gets closed.
        /// </summary>
        PopUp popup;
        ProgressBar pb;
        /// <summary>
        /// Public static flag raised while the update-check progress bar or the download popup is
        /// shown, and lowered in the completion handlers.
        /// </summary>
        public static bool isPopUpActive;
        #endregion

        #region exit app variable
        /// <summary>
        /// These are written by timerForScreenDetector_Tick and read by timer_Tick; they are
        /// static, so their values outlive a single window until Window_Closing resets them.
        /// </summary>
        static bool IsMultiMonitorsFound = false;
        static bool IsLargeMonitorFound = false;

        /// <summary>
        /// Created in Window_Loaded; it stays null if the window never loads, which is why the
        /// closing code wraps every use in its own try.
        /// </summary>
        DispatcherTimer timerForScreenDetector = null;

        /// <summary>
        /// Both limits stay 0 until the dispatcher runs the work queued in the constructor; the
        /// detector compares monitor count and size in inches against them.
        /// </summary>
        static int iMaxAllowedScreens = 0;
        static int iMaxScreenSize = 0;
        #endregion

        #region flag which device is enabled
        bool _IsDeviceEnabled = true;
        public bool IsDeviceEnabled
        {
            get
            {
                return _IsDeviceEnabled;
            }

            // Assigning false calls Utils.ExitApp(true) at once; the sync completion handler
            // assigns this from the database after each sync.
            set // Property Procedure
            {
                _IsDeviceEnabled = value;
                if (!_IsDeviceEnabled)
                {
                    Utils.ExitApp(true);
                }
            }
        }
        #endregion
        /// <summary>
        /// Handle returned by SetWindowsHookEx; UnHookKeyboard releases it only when it is
        /// non-zero.
        /// </summary>
        IntPtr kbh_Handle = IntPtr.Zero;
        /// <summary>
        /// Holds the hook delegate in a field so the garbage collector cannot reclaim it while
        /// native code still keeps a pointer to it.
        /// </summary>
        KeyboardHook.HookProc kbh_HookProc;
        #region Constructor
        /// <summary>
        /// Sets the browser address and handlers, then queues the screen limits to be loaded; the
        /// screen checks themselves only start in Window_Loaded.
        /// </summary>
        public OnlinePlayer(String url)
        {
            InitializeComponent();
            // The notch that toggles the menu bar is shown only when the OnlinePlayerAfterLogin
            // setting is "true", compared case-insensitively; otherwise the menu has no visible
            // toggle here.
            if(AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin").ToLower()=="true")
                canMenuBarNotch.Visibility = Visibility.Visible;
            this.url = url;
            webBrowser1.Address = this.url;

            // The life-span handler keeps the popup windows in its listPopups collection, which
            // the closing and playback checks later walk to hide, show or close them.
            webBrowser1.LifeSpanHandler = new BrowserLifeSpanHandler();
            webBrowser1.MenuHandler = new CustomMenuHandler();
            webBrowser1.KeyboardHandler = new CustomKeyboardHandler();
            webBrowser1.RenderProcessMessageHandler = new CustomRenderProcessMessageHandler();
            webBrowser1.RequestHandler = new ChromeBrowserRequestHandler(); //to ensure link clicks happens in the same popup.
            try
            {
                // BeginInvoke only queues this lambda, so the surrounding try covers the queuing
                // and not a failing Convert.ToInt32 or database read that runs later.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // storing max allowed screens in global var
                    iMaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                    // storing max screen size
                    iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                }), null);     
                
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region For actions when the window is resized

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Window Closing and all Events fired before
        /// <summary>
        /// Each teardown step has its own try, so a null timer left by a failed load does not stop
        /// the later steps.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Clearing the static flags keeps a later OnlinePlayer from starting with the
                // previous window's monitor verdict.
                try
                {
                    IsMultiMonitorsFound = false;
                    IsLargeMonitorFound = false;
                }
                catch
                {

                }
                // The detector timer is stopped before it is nulled, so no tick runs against a
                // closing window.
                try
                {
                    timerForScreenDetector.Stop();
                }
                catch
                {

                }
                try
                {
                    timerForScreenDetector = null;
                }
                catch
                {

                }
                try
                {

                    timer.Stop();
                }
                catch
                {

                }
                try
                {

                    timer = null;
                }
                catch
                {

                }

                // Sends WM_CLOSE to every popup the browser opened, so none outlives the player.
                try
                {
                    foreach (var item in ((BrowserLifeSpanHandler)webBrowser1.LifeSpanHandler).listPopups)
                    {
                        CloseWindow(item);
                    }
                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Starts the two checks only once the window exists, so the handle passed to
        /// PreventScreenCapture is a real one.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Utils.PreventScreenCapture(new WindowInteropHelper(this).Handle, true);

                // The first tick comes after 5 seconds; the tick handler then widens the interval
                // to 10 seconds, so monitor checks run at 5 s, 15 s, 25 s and so on.
                timerForScreenDetector = new DispatcherTimer();
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(5);
                timerForScreenDetector.Tick += new EventHandler(timerForScreenDetector_Tick);
                timerForScreenDetector.Start();


                // Every second this timer acts on whatever the detector last found; it may fire up
                // to four times before the first detector result exists.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// The HwndSource and a valid handle exist only from this point, which is why the message
        /// hook, keyboard hook and hotkeys are installed here and not in the constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) // event when the application is initialized
        {
            base.OnSourceInitialized(e);
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                // The message hook lets HwndHook see WM_HOTKEY before WPF processes it.
                _source = HwndSource.FromHwnd(helper.Handle);
                _source.AddHook(HwndHook);
                kbh_HookProc = new KeyboardHook.HookProc(LowLevelKeyboardProc);
                // The hook has thread id 0, so it covers the whole desktop and not just this
                // window; it needs the module instance of this assembly.
                kbh_Handle = KeyboardHook.SetWindowsHookEx(KeyboardHook.WH_KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]), 0);
                // Registration uses the same handle and ids 0 to 5 that UnregisterHotKey later
                // frees.
                RegisterHotKey();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes the message hook first, then unregisters the hotkeys, which also releases the
        /// keyboard hook, and calls base last so teardown runs before WPF finishes closing.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                _source.RemoveHook(HwndHook);
                _source = null;
                UnregisterHotKey();
            }
            catch (Exception ex)
            {
            }
            base.OnClosed(e);
        }
        #endregion

        #region Menu Actions

        /// <summary>
        /// Menu action for application update in player
        /// </summary>
        private void miUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each menu action that touches the account starts with this device check; ExitApp
                // is called, but the method then carries on.
                if (!Utils.IsDeviceEnabled_gbl) { Utils.ExitApp(true); }
                string appversion = AppSettings.GetValueForKey("App2.config", "AppVersion");
                string strClientCode = AppSettings.GetValueForKey("App2.config", "ClientCode");

                string sGuestMode = AppSettings.GetValueForKey("App2.config", "GuestMode");
                string sAllowOnlyCDPackages = AppSettings.GetValueForKey("App2.config", "AllowOnlyCDPackages");
                string macAddress = Utils.GetMACAddress(null);

                string ssBuildNumber = "Windows-Build";
                string sModelNumber = "Windows";
                // For example, GuestMode "1" and AllowOnlyCDPackages "true" give
                // "os=windows&guestmode=1&cd=1". Any value Convert.ToBoolean cannot parse throws,
                // and the outer catch logs it.
                string sQSParams = $"os=windows&guestmode={sGuestMode}&cd={(Convert.ToBoolean(sAllowOnlyCDPackages) ? "1" : "0")}";

                // QSParams is URL-encoded so that its own '&' and '=' stay inside one parameter
                // and do not split the outer query.
                string strData = $"BuildNumber={ssBuildNumber}&ModelNumber={sModelNumber}&MacAddress={macAddress}&ApplicationVersion={appversion}&ClientCode={strClientCode}&QSParams={java.net.URLEncoder.encode(sQSParams)}";
                Utils utils = new Utils();
                ServerSettings objServerSetting = DB_Helper.getInstance().getServerSettings();
                // Without stored server settings no URL can be built, so the user is told and
                // nothing is sent.
                if (objServerSetting == null)
                {
                    var result = MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    return;
                }
                string strWebServiceUrl = "http://" + objServerSetting.getIP() + ":" + objServerSetting.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.CHECK_WINDOWS_APP_VERSION + "?" + strData;
                // When the connectivity check fails, nothing happens here; no progress bar is
                // shown and no worker starts.
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new ProgressBar();
                    pb.pbText.Content = "Checking for available updates.. Please wait..";
                    pb.Show();
                    isPopUpActive = true;
                    // Checking for app version
                    BackgroundWorker worker = new BackgroundWorker();

                    // what to do in the background thread
                    worker.WorkerReportsProgress = true;
                    // utils.callWebService runs on a pool thread with the URL as its argument; its
                    // Dictionary result reaches worker_CHeckWindowsAppversionComplete back on the
                    // UI thread.
                    worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                    worker.RunWorkerCompleted += worker_CHeckWindowsAppversionComplete;
                    worker.RunWorkerAsync(strWebServiceUrl);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Closes the progress bar and reads the server reply. When "status" is "true" and the user
        /// agrees, it downloads the file named by "URL"; otherwise it shows "message".
        /// </summary>
        private void worker_CHeckWindowsAppversionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A reply missing "status", "URL" or "message" throws KeyNotFoundException, and
                // the catch logs it.
                Dictionary<String, String> result = (Dictionary<String, String>)e.Result;
                pb.Close();
                isPopUpActive = false;
                if (result != null)
                {
                    if (result["status"].Equals("true"))
                    {
                        MessageBoxResult resultQueryToDownloadApp = MessageBox.Show("There is an update available for this version. Do you want to download it now?", "Update Available", MessageBoxButton.YesNo);
                        if (resultQueryToDownloadApp == MessageBoxResult.Yes)
                        {

                            String file = ConfigurationManager.AppSettings.Get("SetupFile");
                            String setupFilename = ConfigurationManager.AppSettings.Get("SetupApplicationFile");
                            String downloadfile = ConfigurationManager.AppSettings.Get("Downloadfile");
                            // Clears the directory named by the SetupFile setting recursively
                            // before a new download starts.
                            if (Directory.Exists(file))
                            {
                                RemoveDirectories(file);
                            }
                            String sPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                            Utils.Download dFiles = new Utils.Download();
                            dFiles.url = result["URL"];
                            // The download goes into the user's Documents folder under the URL's
                            // last segment; for example, ".../setup.exe" is saved as
                            // "<Documents>\setup.exe".
                            String strFileName = System.IO.Path.GetFileName(result["URL"]);
                            dFiles.destination = sPath + "\\" + strFileName;
                            popup = new PopUp();
                            popup.ProgressLable.Text = "Update is being downloaded, this may take few minutes.";
                            // A popup that was just created is not active yet, so this branch
                            // gives it an owner and shows it.
                            if (!popup.IsActive)
                            {
                                popup.Owner = this;
                                popup.Show();
                                isPopUpActive = true;
                            }


                            // Utils.downloadFile gets the Download object; its result is read as
                            // the saved path in worker_UpdateDownloadCompleteds.
                            BackgroundWorker worker2 = new BackgroundWorker();
                            worker2.WorkerReportsProgress = true;
                            worker2.DoWork += new DoWorkEventHandler(Utils.downloadFile);
                            worker2.RunWorkerCompleted += worker_UpdateDownloadCompleteds;
                            worker2.RunWorkerAsync(dFiles);
                        }
                    }
                    else
                    {
                        MessageBoxResult result1 = MessageBox.Show(result["message"], "App update", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());

            }
        }

        /// <summary>
        /// Closes the download popup and then reads e.Result as the downloaded file path. A
        /// non-blank path offers to run the installer; a blank one asks the user to try another
        /// directory.
        /// </summary>
        private void worker_UpdateDownloadCompleteds(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                isPopUpActive = false;
                enableCloseWindow = true;
                if (popup != null)
                {
                    if (popup.IsVisible)
                    {
                        popup.Close();
                        popup = null;
                        isPopUpActive = false;
                    }
                }
                // ToString is called before the null check, so a null result throws here and goes
                // to the catch, not to the null branch.
                String downloadedFilePath = e.Result.ToString();
                if (downloadedFilePath != null)
                {
                    // A result that is only whitespace counts as a failed download.
                    if (downloadedFilePath.Trim().Length > 0)
                    {
                        MessageBoxResult result = MessageBox.Show("Download Completed, Please click OK to Update the Application..", "Update", MessageBoxButton.OK);

                        String url = System.IO.Path.GetFileName(downloadedFilePath);
                        String str = downloadedFilePath;

                        if (result == MessageBoxResult.OK)
                        {
                            // Path.Combine with one element returns that element unchanged, so
                            // path equals downloadedFilePath.
                            String path = System.IO.Path.Combine(new string[] { downloadedFilePath });
                            // The installer starts with fixed switches, then the whole application
                            // shuts down so the installer can replace it.
                            System.Diagnostics.Process.Start(path, "-s -v -qn");
                            System.Windows.Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        MessageBox.Show("Please select another directory location and try again.", "Unable to Complete");
                    }
                }
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for changing server setting in player
        /// </summary>
        private void miServerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The player hides while the settings window is open and shows again from its
                // Closed event.
                ServerSettingsWindow win = new ServerSettingsWindow();
                win.Owner = this;
                this.Hide();
                win.Show();
                win.Closed += (a, b) => { this.Show(); }; // For making Server Config window modal

            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for about app in player
        /// </summary>
        private void miAboutApp_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                String client_name = AppSettings.GetValueForKey("App2.config", "ClientName");
                String version = AppSettings.GetValueForKey("App2.config", "AppVersion");
                String support_mail = AppSettings.GetValueForKey("App2.config", "SupportMail");
                String mobile_no = AppSettings.GetValueForKey("App2.config", "MobileNo");
                String timings = AppSettings.GetValueForKey("App2.config", "Timings");
                String poweredBy = AppSettings.GetValueForKey("App2.config", "PoweredBy");

                // If no server settings are stored, getIP throws on the null object and the catch
                // logs it; the About box is not shown.
                ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                String ip = serverSettings.getIP();
                String port = serverSettings.getPort().ToString() ?? "";

                About about = new About();
                about.lblClientName.Text = client_name;
                about.lblcurrentVersion.Text = "v " + version;
                about.lblnContactus.Text = "Contact us:";
                about.lblEmail.Text = "Email: " + support_mail;
                about.lblMobile.Text = "Mobile: " + mobile_no;
                about.lblTimings.Text = timings;
                about.lblPoweredBy.Text = poweredBy;
                about.lblCopyright.Text = "© Copyright Northwind Labs 2018";
                about.Owner = this;
                about.ShowDialog();
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for Exit app in player
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Close runs through Window_Closing, which stops the timers and closes the browser
            // popups.
            try
            {
                Close();
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }

        }

        /// <summary>
        /// Menu action for update profile in player
        /// </summary>
        private void miUpdateProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) { Utils.ExitApp(true); }
                // The stored login id and password are passed to the profile window along with
                // isauto set to false.
                String loginId = DB_Helper.getInstance().getStudentLoginID();
                String password = DB_Helper.getInstance().getStudentLoginPassword();
                bool isauto = false;
                UpdateProfile updateProfileWin = new UpdateProfile(loginId, password, isauto);
                this.Hide();
                updateProfileWin.Show();
                // The re-show is wrapped in its own try because the player may already be closed
                // by the time the profile window closes.
                updateProfileWin.Closed += (a, b) => { try { this.Show(); } catch (Exception ex) { } }; // For making login window modal
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for change password in player
        /// </summary>
        private void miChangePassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) { Utils.ExitApp(true); }
                ChangePassword cp = new ChangePassword();
                this.Hide();
                cp.Show();
                cp.Closed += (a, b) => { this.Show(); }; // For making login window modal
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for forgot password in player
        /// </summary>
        private void miForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) { Utils.ExitApp(true); }

                ForgotPassword fp = new ForgotPassword();
                this.Hide();
                fp.Show();
                fp.Closed += (a, b) => { this.Show(); }; // For making login window modal
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Menu action for logout from app in player
        /// </summary>
        private void MenuItemLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Guest mode counts as on only when the trimmed, lower-cased setting is exactly
                // "1".
                string guestMode = AppSettings.GetValueForKey("App2.config", "GuestMode").Trim().ToLower();
                // The auto-login note is added to the prompt only in guest mode.
                MessageBoxResult resultQueryToLogout = MessageBox.Show("You are about to logout from the App. \nIf you have imported packages already, \nstill you are going to access them once you login again. " + (guestMode == "1" ? "\n\nNote : As Auto login is enabled, please try to login to the app without app restart." : "") + "\n\nClick 'Yes' to continue..", "Are you sure to logout from the App ?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (resultQueryToLogout != MessageBoxResult.Yes)
                {
                    return;
                }
                else
                {
                    // The ranks are deleted only after the profile delete succeeds; a failed
                    // delete shows an error and keeps the user logged in.
                    if (DB_Helper.getInstance().deleteStudentProfile())
                    {
                        DB_Helper.getInstance().delete_CurrentUser_COMPETITION_RANKS();
                        // In guest mode the application-wide resource flag is set so the next
                        // login does not sign in on its own.
                        if (guestMode == "1")
                            Application.Current.Resources["App_Flag_FORCED_LOGIN"] = true;
                        Login loginWin = new Login();
                        // The player closes only when the new Login window raises Loaded, so the
                        // app always has a window open during the handover.
                        loginWin.Loaded += (a, b) => { this.Close(); };
                    }
                    else
                    {
                        MessageBox.Show("Can't logout from the App, some internal app error occurred while processing your request.", "Logout failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
        /// <summary>
        /// Menu action for Data Sync in player
        /// </summary>
        private void miSyncData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) { Utils.ExitApp(true); }
                // The close button lets the user dismiss the progress popup without stopping the
                // sync, which carries on in the queued dispatcher work.
                popup = new PopUp();
                popup.ProgressLable.Text = "Syncing data..";
                popup.BtnClose.Visibility = Visibility.Visible;

                popup.BtnClose.Click += (a, b) =>
                {
                    popup.Close();
                    popup = null;
                };
                    popup.Show();
            // what to do in the background thread
            BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;

                // DoWork runs on a pool thread but hands all its work to the UI thread through
                // Invoke; the lambda only queues further dispatcher operations, so Invoke returns
                // quickly.
                worker.DoWork += (a, b) => {
                    Application.Current.Dispatcher.Invoke(new Action(() => {
                        fnSyncData();

                        // Same-priority dispatcher operations run in the order queued:
                        // fnSyncData's upload and download first, then these server lookups, then
                        // the device and license checks.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            SyncData.GetServerMacAddressUpdateStatus();
                            SyncData.GetIsStreamingAndDownlaodingAllowed(true);
                            SyncData.GetLiveStreamDetailsForPlayer(true);
                            SyncData.GetPlayerParameters(true);
                            SyncData.GetScreenCaptureApps(true, true);
                        }), null);
                        
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            SyncData.CheckStudentDeviceEnabled(); // Calling at end since logout can happen inside
                            SyncData.CheckStudentLicenseEnabled(); // Calling at end since logout can happen inside
                        }), null);
                        
                    }));
                };
                // Closes the popup if the user has not already done so, reports success, then
                // reloads the device flag; a disabled device triggers ExitApp through the
                // IsDeviceEnabled setter.
                worker.RunWorkerCompleted += (a, b) => {
                    popup?.Close();
                    popup = null;
                    MessageBox.Show("Data synced successfully.", "Sync data", MessageBoxButton.OK, MessageBoxImage.Information);
                    IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
            };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {

                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
        #endregion

        private void CanMenuBarNotch_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Each click on the notch flips the menu bar between Visible and Collapsed.
                menuBar.Visibility = menuBar.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
            catch (Exception ex)
            {

            }
        }

        #region Data Sync Function
        /// <summary>
        /// Queues the upload and then the download on the dispatcher, so the upload step always
        /// runs first; exceptions thrown inside the queued work are outside this try.
        /// </summary>
        private void fnSyncData()
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    SyncData objSync = new SyncData();
                    objSync.fnUploadData(true);
                    objSync.fnDownloadData(true);
                }), null);
                
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Other Functions
        /// <summary>
        /// Deletes a directory tree depth-first: the files come first, then each subdirectory
        /// recursively, and then the directory once it is empty. Directory.Delete without the
        /// recursive flag needs that order.
        /// </summary>
        private void RemoveDirectories(string strpath)
        {
            try
            {
                string[] files = Directory.GetFiles(strpath);
                foreach (string file in files)
                {
                    File.Delete(file);
                }
                string[] subdirs = Directory.GetDirectories(strpath);
                foreach (string subdir in subdirs)
                {
                    RemoveDirectories(subdir);
                }
                // A failure at any level is logged and stops that level only; the caller's loop
                // goes on with the next subdirectory.
                Directory.Delete(strpath);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }


        }
        #endregion
        /// <summary>
        /// Runs every second. It stops playback when Aero is off or a monitor flag is set; it also
        /// stops playback when capturing processes are found and the user won't or can't end them.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The flags come from the last detector tick, so a monitor change is acted on
                // within one detector interval plus one second.
                if (!Utils.checkAeroEnabled() || IsMultiMonitorsFound || IsLargeMonitorFound) // last condition is to check if app is closed because of large monitor
                {
                    timerForScreenDetector.Stop();
                    timer.Stop();
                    // The browser and every popup are hidden before any message box opens, so
                    // nothing plays while the dialog waits.
                    webBrowser1.Visibility = Visibility.Collapsed;
                    foreach (var handle in ((BrowserLifeSpanHandler)webBrowser1.LifeSpanHandler).listPopups)
                    {
                        ShowWindow(handle.ToInt32(), 0);
                    }
                    // More than one condition can hold at once, so each check shows its own
                    // message before the single Close.
                    if (!Utils.checkAeroEnabled())
                    {
                        var mssgResult = MessageBox.Show("Windows Aero theme has to be enabled for content playback." +
                        "\nTo enable it, follow steps as below.\n" +
                        "1. Right click on 'desktop'\n" +
                        "2. Select 'Personalize'\n" +
                        "3. select 'Theme settings'\n" +
                        "4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'"
                        , "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    if (IsMultiMonitorsFound)
                    {
                        MessageBox.Show(
                         "You are running app in multiple monitor(s)\nMaximum " + iMaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\n" +
                        "Player exiting now.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    if(IsLargeMonitorFound)
                    {
                        MessageBox.Show(
                        "You are running app in large monitor(s)\nMaximum " + iMaxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\n" +
                        "Player exiting now.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    // Returning right after Close keeps the capture scan from running on a closing
                    // window.
                    Close();
                    return;
                }

                // The result maps process names to processes; its keys are listed to the user and
                // the whole map goes to the kill routine.
                Dictionary<string, System.Diagnostics.Process> capturingApps = CheckvideoForCapturingApps.checkVideoRecorders();
                if (capturingApps.Count > 0)
                {
                    string software_capturing_proc_names = string.Join(",\n", capturingApps.Select(x => x.Key));
                    timerForScreenDetector.Stop();
                    timer.Stop();
                    webBrowser1.Visibility = Visibility.Collapsed;
                    // This dialog uses the WinForms MessageBox, unlike the WPF message boxes used
                    // elsewhere in this window.
                    System.Windows.Forms.DialogResult closeCapturingAppsAnswer;
                    foreach (var handle in ((BrowserLifeSpanHandler)webBrowser1.LifeSpanHandler).listPopups)
                    {
                        ShowWindow(handle.ToInt32(), 0);
                    }
                    closeCapturingAppsAnswer = System.Windows.Forms.MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + software_capturing_proc_names + "\nThis needs to be closed while running SHIELD. Do you want to close it ?",
                    "Active Video Recorder", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                    if (closeCapturingAppsAnswer == System.Windows.Forms.DialogResult.Yes)
                    {

                        // The kill routine returns the names of the processes it could not end; an
                        // empty list means playback may resume.
                        List<string> unclosedApps = CheckvideoForCapturingApps.KillVideoRecordersProcess(capturingApps);

                        if (unclosedApps.Count > 0)
                        {
                            string unclosedAppsStr = string.Join(",\n", unclosedApps.Select(x => x));
                            MessageBox.Show("SHIELD can't close following video capturing applications\n" + unclosedAppsStr +
                                 "\nThis needs to be closed while running SHIELD.\n" +
                                 "Please close manually, SHIELD player is exiting.", "Video Recorders not closed");
                            Close();
                            return;
                        }
                        else
                        {
                            // Resuming undoes the hiding step by step: the browser is shown,
                            // popups get ShowWindow command 1, and both timers restart.
                            webBrowser1.Visibility = Visibility.Visible;
                            foreach (var handle in ((BrowserLifeSpanHandler)webBrowser1.LifeSpanHandler).listPopups)
                            {
                                ShowWindow(handle.ToInt32(), 1);
                            }
                            timerForScreenDetector.Start();
                            timer.Start();
                        }

                    }
                    else
                    {
                        Close();
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any error during a check is logged and the window closes, so an exception never
                // leaves playback running unchecked.
                try
                {
                    Utils.LogFile(ex.Message, ex.ToString());
                    Close();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Measures the monitors and records the result in the static flags for timer_Tick to act
        /// on.
        /// </summary>
        private void timerForScreenDetector_Tick(object sender, EventArgs e)
        {
            try
            {
                // The first tick widens the interval from 5 to 10 seconds; every later tick sets
                // the same value again.
                timerForScreenDetector.Interval = TimeSpan.FromSeconds(10);
                IsMultiMonitorsFound = false;
                // For example, with MaxAllowedScreens 1 and two monitors, 2 > 1 sets the flag.
                if (ScreenDetector.GetDesktopMonitorsCount() > iMaxAllowedScreens)
                {
                    IsMultiMonitorsFound = true;
                    // The early return skips the size check, so IsLargeMonitorFound keeps its
                    // value from an earlier tick.
                    return;
                }
                IsLargeMonitorFound = false;
                List<System.Drawing.PointF> pointsMonitorSize = ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach(System.Drawing.PointF pointMonitorSet in pointsMonitorSize)
                {
                    // The first monitor whose physical size converts to more inches than
                    // iMaxScreenSize sets the flag, and the loop stops there.
                    if (ScreenDetector.GetMonitorSizeInMMToInches(pointMonitorSet)> iMaxScreenSize)
                    {
                        IsLargeMonitorFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex) { }
        }

        #region Application Level KeyDown events - (Alt+Key) - 
        /// <summary>
        /// Registers key 44 under ids 0 to 5, each with a different modifier value, so the system
        /// delivers those combinations to this window as WM_HOTKEY.
        /// </summary>
        private void RegisterHotKey()
        {
            try
            {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                RegisterHotKey(helper.Handle, 0, 0, 44);
                RegisterHotKey(helper.Handle, 1, 1, 44);
                RegisterHotKey(helper.Handle, 2, 2, 44);
                RegisterHotKey(helper.Handle, 3, 16384, 44);
                RegisterHotKey(helper.Handle, 4, 4, 44);
                RegisterHotKey(helper.Handle, 5, 8, 44);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Releases the low-level hook first, then frees the same six ids that RegisterHotKey used
        /// on this window's handle.
        /// </summary>
        private void UnregisterHotKey()
        {
            try
            {
                UnHookKeyboard();
                WindowInteropHelper helper = new WindowInteropHelper(this);
                UnregisterHotKey(helper.Handle, 0);
                UnregisterHotKey(helper.Handle, 1);
                UnregisterHotKey(helper.Handle, 2);
                UnregisterHotKey(helper.Handle, 3);
                UnregisterHotKey(helper.Handle, 4);
                UnregisterHotKey(helper.Handle, 5);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Marks WM_HOTKEY as handled, so the registered combinations stop here and reach no other
        /// handler.
        /// </summary>
        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0312: // WM_HOTKEY
                    handled = true;
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Low-level keyboard hook procedure. It drops key-down events for key 44 and passes every
        /// other event on to the next hook.
        /// </summary>
        private int LowLevelKeyboardProc(int nCode, int wParam, IntPtr lParam)
        {
            try
            {
                // A negative code must go straight to the next hook without being processed; this
                // branch forwards it and returns 0.
                if (nCode < 0)
                {
                    KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
                    return 0;

                }
                else if (wParam == KeyboardHook.KEY_DOWN) // Only break if key down is detected, key up will be handled normally
                {
                    //Convert IntegerPtr to KBDLLHOOKSTRUCT
                    KeyboardHook.KBDLLHOOKSTRUCT keyInfo = (KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KeyboardHook.KBDLLHOOKSTRUCT));
                    // Returning a non-zero value keeps the key from the rest of the hook chain and
                    // from the target window; its key-up still passes through.
                    if (keyInfo.vkCode == 44) return -1; // VK_SNAPSHOT
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
            // Every event that is not blocked, including failed reads, is passed on through the
            // chain.
            return KeyboardHook.CallNextHookEx(kbh_Handle, nCode, wParam, lParam);
        }

        /// <summary>
        /// Installs the same global hook as OnSourceInitialized; calling it again replaces
        /// kbh_Handle with a new handle.
        /// </summary>
        public void HookKeyboard()
        {
            try
            {
                kbh_HookProc = new KeyboardHook.HookProc(LowLevelKeyboardProc);
                kbh_Handle = KeyboardHook.SetWindowsHookEx(KeyboardHook.WH_KEYBOARD_LL, kbh_HookProc, Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]), 0);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// UnregisterHotKey calls this during OnClosed.
        /// </summary>
        public void UnHookKeyboard()
        {
            try
            {
                if (kbh_Handle != IntPtr.Zero)
                {
                    KeyboardHook.UnhookWindowsHookEx(kbh_Handle);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
        #endregion

        #region Native methods
        /// <summary>
        /// Win32 hotkey imports; the id passed must match between register and unregister for the
        /// same window handle.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool RegisterHotKey([In] IntPtr hWnd, [In] int id, [In] uint fsModifiers, [In] uint vk);

        [DllImport("User32.dll")]
        private static extern bool UnregisterHotKey([In] IntPtr hWnd, [In] int id);

        /// <summary>
        /// SendMessage blocks until the target window has processed the message, so CloseWindow
        /// returns after the popup has handled WM_CLOSE.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Takes the handle as an int; callers convert each popup IntPtr with ToInt32.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int ShowWindow(int hwnd, int nCmdShow);

        private const uint WM_CLOSE = 0x0010;
        /// <summary>
        /// Asks one popup window to close by sending WM_CLOSE; Window_Closing calls this for each
        /// handle in listPopups.
        /// </summary>
        private void CloseWindow(IntPtr hwnd)
        {
            SendMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }
        #endregion
    }
}
