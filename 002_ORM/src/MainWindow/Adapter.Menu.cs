/*
 * Handles the main window's package button and menu commands: opening a package, signing out,
 * account pages, checking for updates, unlocking, syncing, refreshing and resetting the app.
 * Opening a package runs a chain of checks (package folder present, optional CD-only source,
 * server MAC status, one package per folder, a registry counter, stored dates) before it hands off
 * to a date check or a background web call whose completion handler carries on. Network calls
 * share one pattern: build a Service.asmx URL from the stored server settings, show the shared
 * `pb` progress window, set `isPopUpActive`, and run `Utils.callWebService` on a
 * `BackgroundWorker`. Refresh and sync instead marshal their work back onto the UI thread while
 * the shared `popup` is shown. Most handlers catch and log every exception through
 * `Utils.LogFile`.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using SHIELD;
using System.Configuration;
using System.Globalization;
using System.Net.NetworkInformation;
using MessageBox = System.Windows.MessageBox;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml
    /// </summary>
    public partial class Adapter : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the package behind the clicked button. Each failed check shows a message and
        /// returns. When all checks pass, the flow continues in `GetServerDateAndContinue`, in a
        /// server-date worker callback, or in `CheckDateAndProceed`.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ignores the click while a refresh/sync popup or a web-call progress window is
                // active, so a second check chain cannot start on top of one already running.
                if ((popup != null && popup.IsActive) || isPopUpActive) return;

                #region Moved from LICENSE WINDOW Class
                // Clears the verification fields before each attempt, so values left from a
                // previously opened package cannot carry over to this one.
                VERIFIED_TOKEN = "";
                VERIFIED_ACTIVATION_CODE = "";
                UNIQUE_PKG_NAME_ACT_CODE = "";
                VERIFIED_START_DATE = "";
                VERIFIED_EXPIRY_DATE = "";
                #endregion

                // A disabled device ends the app here before any package data is read.
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                
                // The button supplies both parts of the package location: the containing folder
                // comes from `FilePathClass` and the package folder name from the button's `Tag`.
                CurrentPackagePath = FilePathClass.GetFilePath((Button)sender);
                CurrentPackageName = ((Button)sender).Tag as string;

                // The package is expected at folder\name, for example a path of "D:\Content" and a
                // tag of "Physics" must give an existing "D:\Content\Physics".
                if (!Directory.Exists(Path.Combine(CurrentPackagePath, CurrentPackageName)))
                {
                    MessageBox.Show("Either Package folder has been renamed or moved.\nEnsure that Folder and files are available in the directory \nwhich you can see when you hover the mouse over package\nOR\nRight click -> Un Import the package and then Browse new package\nto shield_content(DND) folder where content is available\n\nFor more details look at Troubleshooting Document/Video.", "Package folder not found!", MessageBoxButton.OK);
                    return;
                }

                // With CD-only mode on, the package folder must lie on an optical drive.
                if (AllowOnlyCDPackages)
                {
                    DirectoryInfo d = new DirectoryInfo(CurrentPackagePath);
                    // `GetPathRoot` gives the drive root, for example "E:\" for "E:\Content".
                    string root = Path.GetPathRoot(d.FullName);

                    var query1 = from drives1 in DriveInfo.GetDrives()
                                where drives1.DriveType == DriveType.CDRom
                                select drives1;

                    bool PackagePathIsFrmCD = false;
                    foreach (DriveInfo drive in query1)
                    {
                        // `DriveInfo.ToString()` returns the drive name such as "E:\", so it
                        // matches the root string exactly when the package sits on that CD drive.
                        if (drive.ToString() == root) { PackagePathIsFrmCD = true; break; }
                    }

                    if (!PackagePathIsFrmCD)
                    {
                        MessageBox.Show("Can't find package content." + "\nPlease contact support team for help.", "Source not found!", MessageBoxButton.OK);
                        return;
                    }
                    
                }

                //server MAC address has updated on last sync, latest data will me updated after resync.
                if ((Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound) || Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound)) && Utils.isPackageImported(CurrentPackagePath, CurrentPackageName))
                {
                    // The prompt is shown only when the last sync reported one of the two
                    // MAC-not-found statuses and this package was imported. Choosing Yes runs the
                    // renewal handler. Both answers stop the opening.
                    MessageBoxResult result = MessageBox.Show("iSPW detected invalid license usage,\nplease renew the license by clicking on 'Yes'.\nor go to Menu, select 'Sync Data'.\nif problem still exists, please contact support team for help.", "Invalid license", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                        btnRenewLicense_Click(sender, e);
                    return;
                }

                // Counts the sub-folders that are not one of the four helper folders, compared
                // case-insensitively through `ToLower`. A folder holding "Physics" and ".thumbs"
                // gives 1. One holding "Physics" and "Chemistry" gives 2.
                var noofPackagesInfolder = Directory.GetDirectories(CurrentPackagePath).Count(x => new DirectoryInfo(x).Name.ToLower() != ".hierarchy" && new DirectoryInfo(x).Name.ToLower() != ".tests" && new DirectoryInfo(x).Name.ToLower() != ".thumbs" && new DirectoryInfo(x).Name.ToLower() != ".questionbank");
                // More than one real package folder in the same location blocks opening.
                if (noofPackagesInfolder > 1)
                {
                    MessageBox.Show("It seems that other(s) package exists along with this package." + "\nPlease remove or contact support team.", "Multiple package(s) found!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The registry sub-key path comes from the "RegSubkey" app setting, and the same
                // key is used for every stored value below.
                string PackageSubKey = ConfigurationManager.AppSettings.Get("RegSubkey");
                // Opened writable and checked for null further down. This tells whether the key
                // existed before the `CreateSubKey` call that follows creates it.
                RegistryKey thePackageKey1 = Registry.CurrentUser.OpenSubKey(PackageSubKey, true);
                int IsMalform = 0;
                // `CreateSubKey` opens the key or creates it, so `profileKey` is never null even
                // on a first run.
                RegistryKey profileKey = Registry.CurrentUser.CreateSubKey(PackageSubKey);
                string theKeyToActivate = "c";
                // On a first run with no key, an encrypted current local time is stored as
                // "ApExdt" in "M/d/yyyy h:mm:ss tt" form, and the checks go on.
                if (thePackageKey1 == null)
                {
                    RegistryKey PackageRegiKeyApex = Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                    PackageRegiKeyApex.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    PackageRegiKeyApex.Close();
                }
                else
                {
                    // `RegistryKey.ToString()` gives the full key name, including the
                    // HKEY_CURRENT_USER root, which is the form `Registry.GetValue` expects. A
                    // missing "c" value returns null and leaves this check passed.
                    if (Registry.GetValue(thePackageKey1.ToString(), theKeyToActivate, null) == null)
                    {
                        //no value upto now
                    }
                    else
                    {
                        // The "c" value is read as a 16-bit number. Any value above 1 calls
                        // `Warning()` and stops the opening. A value that is not numeric throws
                        // and is logged by the outer catch.
                        IsMalform = (Int16)Convert.ToInt16(profileKey.GetValue("c"));
                        if (IsMalform > 1)
                        {
                            Warning();
                            return;
                        }
                    }
                }
                // With a network available, the rest of the opening is handed to
                // `GetServerDateAndContinue`. The branch below works from the dates stored in the
                // registry.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    GetServerDateAndContinue();
                }
                else
                {
                    // Re-reads the same "RegSubkey" setting and re-opens the key as of this
                    // moment. By now the earlier `CreateSubKey` calls may have created it.
                    string PackageSubKeyApex = ConfigurationManager.AppSettings.Get("RegSubkey");
                    RegistryKey thePackageKey2 = Registry.CurrentUser.OpenSubKey(PackageSubKeyApex, true);

                    // With no key, the server time is requested.
                    // `worker_GetServerDateTimeCompleted1` receives the result once the worker
                    // finishes.
                    if (thePackageKey2 == null)
                    {
                        Utils utilGetServerDT = new Utils();
                        ServerSettings serversettings = DB_Helper.getInstance().getServerSettings();
                        if (serversettings == null)
                        {
                            MessageBoxResult result = MessageBox.Show("Please enter valid server details, and try again.", "Server Configuration");
                            return;
                        }

                        if (NetworkInterface.GetIsNetworkAvailable())
                        {
                            pb = new ProgressBar();
                            pb.pbText.Content = "Verifying system date time, please wait...";
                            pb.Show();
                            isPopUpActive = true;
                            string Url1 = "http://" + serversettings.getIP() + ":" + serversettings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                            BackgroundWorker bgWorker = new BackgroundWorker();
                            bgWorker.WorkerReportsProgress = true;
                            // `callWebService` runs on the worker thread. The completion handler
                            // runs back on the UI thread and is left to close `pb` and clear
                            // `isPopUpActive`.
                            bgWorker.DoWork += new DoWorkEventHandler(utilGetServerDT.callWebService);
                            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted1);
                            bgWorker.RunWorkerAsync(Url1);
                        }
                        else
                        {
                            MessageBox.Show("Please connect to internet and verify system date time and proceed with the application.", "No Internet Connection", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        // The key exists at this point. The next step makes sure the "ApExdt"
                        // value does too.
                        RegistryKey profileKey1 = Registry.CurrentUser.CreateSubKey(PackageSubKeyApex);
                        string KeyVal1 = "ApExdt";
                        // A missing "ApExdt" is written with the current local time, and the click
                        // ends there. The next click finds the value and carries on past this
                        // point.
                        if (Registry.GetValue(thePackageKey2.ToString(), KeyVal1, null) == null)
                        {
                            RegistryKey profileKey2 = Registry.CurrentUser.CreateSubKey(PackageSubKeyApex);
                            profileKey2.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                            profileKey2.Close();

                            return;
                        }

                        RegistryKey PackageRegiKeyApex1 = Registry.CurrentUser.CreateSubKey(PackageSubKeyApex);

                        string accessedDt_key = "IntAcessDt";
                        // "IntAcessDt" missing means the one-time server date check has not run
                        // yet. It is started with `worker_GetServerDateTimeCompleted3` as its
                        // completion handler.
                        if (Registry.GetValue(thePackageKey2.ToString(), accessedDt_key, null) == null)
                        {
                            //no value upto now
                            Utils utilGetServerDT = new Utils();
                            ServerSettings serversettings = DB_Helper.getInstance().getServerSettings();
                            if (serversettings == null)
                            {
                                MessageBoxResult result = MessageBox.Show("Please enter valid server details, and try again.", "Server Configuration");
                                return;
                            }

                            // `CheckNetworkConnectivity(true)` decides here, while the outer
                            // branch used `NetworkInterface.GetIsNetworkAvailable`.
                            if (Utils.CheckNetworkConnectivity(true))
                            {
                                pb = new ProgressBar();
                                pb.pbText.Content = "Verifying system date time, please wait...";
                                pb.Show();
                                isPopUpActive = true;
                                string Url1 = "http://" + serversettings.getIP() + ":" + serversettings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                                BackgroundWorker bgWorker = new BackgroundWorker();
                                bgWorker.WorkerReportsProgress = true;
                                bgWorker.DoWork += new DoWorkEventHandler(utilGetServerDT.callWebService);
                                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted3);
                                bgWorker.RunWorkerAsync(Url1);
                            }
                            else
                            {
                                MessageBox.Show("Please connect to inernet, and try again. This is a one time system date verification process.", "System Date Verifiction");
                            }
                            // Returns whether or not the request started. Opening goes on only in
                            // the completion handler or on a later click.
                            return;
                        }

                        RegistryKey profileKey4 = Registry.CurrentUser.CreateSubKey(PackageSubKeyApex);
                        // Both stored values are decrypted and parsed with the invariant culture
                        // in "M/d/yyyy h:mm:ss tt" form. Any hyphens are turned into slashes
                        // first, so a value written with hyphen separators still parses. A value
                        // in any other form throws and is logged.
                        DateTime serverDateTime = DateTime.ParseExact(Utils.Decrypt(profileKey4.GetValue("IntAcessDt").ToString().Replace("-", "/").Trim()), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);

                        RegistryKey profileKey5 = Registry.CurrentUser.CreateSubKey(PackageSubKeyApex);
                        // Reads "ApExdt" the same way through `profileKey4`, which points at the
                        // same sub-key.
                        DateTime serverDateTime1 = DateTime.ParseExact(Utils.Decrypt(profileKey4.GetValue("ApExdt").ToString().Replace("-", "/").Trim()), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                        
                        // Moves "ApExdt" forward to the current time only when today's UTC date is
                        // on or after its stored UTC date. A stored date later than today is left
                        // unchanged and goes to `CheckDateAndProceed` as stored.
                        if (DateTime.UtcNow.Date >=  TimeZoneInfo.ConvertTimeToUtc(serverDateTime1, TimeZoneInfo.Local).Date)
                        {
                            PackageRegiKeyApex1.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                            PackageRegiKeyApex1.Close();
                        }

                        // Receives the decrypted "IntAcessDt" value and the "ApExdt" value as read
                        // before any update just above, plus the package name.
                        CheckDateAndProceed(serverDateTime, serverDateTime1, CurrentPackageName);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the chain, registry and parsing errors included, is logged only.
                // The package stays unopened and no message is shown.
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Signs out after confirmation by deleting the stored student profile and switching to a
        /// new Login window.
        /// </summary>
        private void MenuItemLogOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The GuestMode setting is trimmed and lower-cased. Only the exact string "1"
                // counts as guest mode below.
                string GuestMode = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "GuestMode").Trim().ToLower();

                // In guest mode the prompt adds a note about logging in without restarting the
                // app.
                MessageBoxResult result = MessageBox.Show("You are about to logout from the App. \nIf you have imported packages already, \nstill you are going to access them once you login again. " + (GuestMode == "1" ? "\n\nNote : As Auto login is enabled, please try to login to the app without app restart." : "") + "\n\nClick 'Yes' to continue..", "Are you sure to logout from the App ?", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes) return;

                // `deleteStudentProfile` reports success as a bool. Only on success are the user's
                // competition ranks removed and the login window created.
                if (DB_Helper.getInstance().deleteStudentProfile())
                {
                    DB_Helper.getInstance().delete_CurrentUser_COMPETITION_RANKS();
                    // The forced-login flag is stored in the application-wide resources, where the
                    // Login window can read it.
                    if (GuestMode == "1") Application.Current.Resources["App_Flag_FORCED_LOGIN"] = true;
                    Login Login = new PELRARA.Login();
                    // This window closes only when the new Login window raises `Loaded`. If it
                    // never loads, this window stays open.
                    Login.Loaded += (a, b) =>
                    {
                        Close();
                    };
                }
                else
                {
                    MessageBox.Show("Can't logout from the App, some internal app error occurred while processing your request.", "Logout failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Hides this window while the change-password window is open and shows it again when that
        /// window closes. The forgot-password and update-profile handlers follow the same pattern.
        /// </summary>
        private void miChangePassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                ChangePassword ChangePassword = new ChangePassword();
                // `Show` is non-modal and returns at once, so `Closed` can still be subscribed
                // after it and fires later.
                Hide();
                ChangePassword.Show();
                ChangePassword.Closed += (a, b) =>
                {
                    Show();
                };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void miForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                ForgotPassword ForgotPassword = new ForgotPassword();
                Hide();
                ForgotPassword.Show();
                ForgotPassword.Closed += (a, b) =>
                {
                    Show();
                };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Opens the profile editor with the stored login id and password, with `isPasswordNeeded`
        /// set to false.
        /// </summary>
        private void miUpdateProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                // Both values come from the local database, not from user input.
                string studentLoginId = DB_Helper.getInstance().getStudentLoginID();
                string studentLoginPassword = DB_Helper.getInstance().getStudentLoginPassword();
                bool isPasswordNeeded = false;
                UpdateProfile updateProfile = new UpdateProfile(studentLoginId, studentLoginPassword, isPasswordNeeded);

                Hide();
                updateProfile.Show();
                // Any error while re-showing this window after the editor closes is swallowed and
                // not logged.
                updateProfile.Closed += (a, b) =>
                {
                    try
                    {
                        Show();
                    }
                    catch (Exception ex) { }
                };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Asks the server whether a newer Windows build exists. It sends app and device details as
        /// query parameters, and `worker_CHeckWindowsAppversionComplete` receives the answer.
        /// </summary>
        private void miUpdateApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string appVersion = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AppVersion");
                string ClientCode = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ClientCode");
                string AllowOnlyCDPackages = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AllowOnlyCDPackages");
                string GuestMode = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "GuestMode");
                
                string macAdress = Utils.GetMACAddress(null);
                string buildNumber = "Windows-Build";
                string modelNum = "Windows";

                // `Convert.ToBoolean` accepts only "true" or "false" in any case. Any other value
                // of AllowOnlyCDPackages throws and is logged. With GuestMode "1" and "true", this
                // builds "os=windows&guestmode=1&cd=1".
                string qsParams = "os=windows"
                    + "&guestmode=" + GuestMode
                    + "&cd=" + (Convert.ToBoolean(AllowOnlyCDPackages) ? "1" : "0");

                // `qsParams` is URL-encoded, so its own '&' and '=' become %26 and %3D. The whole
                // string then travels as the single QSParams value instead of splitting into
                // separate parameters.
                string _data = "BuildNumber=" + buildNumber
                    + "&ModelNumber=" + modelNum
                    + "&MacAddress=" + macAdress
                    + "&ApplicationVersion=" + appVersion
                    + "&ClientCode=" + ClientCode
                    + "&QSParams=" + java.net.URLEncoder.encode(qsParams);

                Utils utils = new Utils();
                ServerSettings serversettings = DB_Helper.getInstance().getServerSettings();
                if (serversettings == null)
                {
                    MessageBoxResult result = MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    return;
                }
                // The data string is appended after '?', so the version check goes out as a
                // GET-style query on the service method URL.
                string Url = "http://" + serversettings.getIP() + ":" + serversettings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.CHECK_WINDOWS_APP_VERSION + "?" + _data;
                // When connectivity is missing, nothing further happens in this handler.
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new ProgressBar();
                    pb.pbText.Content = "Checking for available updates.. Please wait..";
                    pb.Show();
                    isPopUpActive = true;
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.WorkerReportsProgress = true;
                    bgWorker.DoWork += new DoWorkEventHandler(utils.callWebService);
                    bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_CHeckWindowsAppversionComplete);
                    bgWorker.RunWorkerAsync(Url);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// F5 anywhere in the window does the same as the Refresh menu item. Passing nulls works
        /// because `miRefresh_Click` never reads its arguments.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.F5)
                    miRefresh_Click(null, null);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Blocks closing while `enableCloseWindow` is false. Otherwise it stops and drops `_timer`
        /// so it cannot tick after the window is gone.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Setting `e.Cancel` keeps the window open, and the message tells the user why.
                if (!enableCloseWindow)
                {
                    e.Cancel = true;
                    MessageBox.Show("This window cannot be closed while opening a package.", "Importing Package");
                    return;
                }
                else
                {
                    try
                    {
                        // Errors from stopping the timer are ignored, so closing still goes ahead.
                        if (_timer != null)
                            _timer.Stop();
                        _timer = null;
                    }
                    catch (Exception x)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return;
        }

        /// <summary>
        /// The exit menu item closes the window, which runs `Window_Closing` and so can be refused
        /// while `enableCloseWindow` is false.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// On load, sets up the menu items from connectivity and the registry counter, then calls
        /// `MovePackage`.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string PackageSubKey = ConfigurationManager.AppSettings.Get("RegSubkey");
                RegistryKey thePackageKey1 = Registry.CurrentUser.OpenSubKey(PackageSubKey, true);
                int IsMalform = 0;
                RegistryKey profileKey = Registry.CurrentUser.CreateSubKey(PackageSubKey);
                string theKeyToActivate = "c";

                // Update Profile stays usable only with connectivity at load time, and it is not
                // re-checked later in this code.
                if (Utils.CheckNetworkConnectivity(true))
                {
                    miUpdateProfile.Visibility = Visibility.Visible;
                    miUpdateProfile.IsEnabled = true;
                }
                else
                {
                    miUpdateProfile.IsEnabled = false;
                }

                // Same first-run write of "ApExdt" as in `Button_Click`, so the value exists
                // before any package is opened.
                if (thePackageKey1 == null)
                {
                    RegistryKey PackageRegiKeyApex = Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                    PackageRegiKeyApex.SetValue("ApExdt", Utils.Encrypt(DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    PackageRegiKeyApex.Close();
                }
                else
                {
                    if (Registry.GetValue(thePackageKey1.ToString(), theKeyToActivate, null) == null)
                    {
                        //no value upto now
                    }
                    else
                    {
                        // The counter that blocks package opening above 1 also decides the Unlock
                        // menu item here. Above 1 enables it, 0 or 1 disables it, and with no
                        // value its XAML state stays as it is.
                        IsMalform = (Int16)Convert.ToInt16(profileKey.GetValue("c"));
                        if (IsMalform > 1)
                        {
                            miUnlockApp.IsEnabled = true;
                        }
                        else
                        {
                            miUnlockApp.IsEnabled = false;
                        }
                    }
                }
                // Runs after the registry setup and also when the key was just created.
                MovePackage();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Fills the About dialog from the App2.config settings and shows it modally, owned by this
        /// window.
        /// </summary>
        private void miAboutApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ClientName = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "ClientName");
                string appVersion = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AppVersion");
                string SupportMail = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "SupportMail");
                string MobileNo = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MobileNo");
                string Timings = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "Timings");
                string PoweredBy = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "PoweredBy");

                ServerSettings serversettings = DB_Helper.getInstance().getServerSettings();
                string IP = serversettings.getIP();
                string Port = serversettings.getPort().ToString() ?? "";

                About about = new About();
                about.lblClientName.Text = ClientName;
                about.lblcurrentVersion.Text = "v " + appVersion;
                about.lblnContactus.Text = "Contact us:";
                about.lblEmail.Text = "Email: " + SupportMail;
                about.lblMobile.Text = "Mobile: " + MobileNo;
                about.lblTimings.Text =  Timings ;
                about.lblPoweredBy.Text = PoweredBy;
                about.lblCopyright.Text = "© Copyright Northwind Learning " + DateTime.Now.Year.ToString();
                about.Owner = this;
                // `ShowDialog` blocks this handler until the dialog closes.
                about.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Starts the unlock flow by fetching the server date. `worker_GetServerDateTimeCompleted`
        /// decides the outcome.
        /// </summary>
        private void miUnlockApp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                Utils utils = new Utils();
                ServerSettings serversettings = DB_Helper.getInstance().getServerSettings();
                if (serversettings == null)
                {
                    MessageBoxResult result = MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    return;
                }
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new ProgressBar();
                    pb.Show();
                    isPopUpActive = true;
                    string Url1 = "http://" + serversettings.getIP() + ":" + serversettings.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                    BackgroundWorker bgWorker = new BackgroundWorker();
                    bgWorker.WorkerReportsProgress = true;
                    bgWorker.DoWork += new DoWorkEventHandler(utils.callWebService);
                    // The request is the same server-datetime call as in package opening, but it
                    // uses a different completion handler, and the progress text keeps its
                    // default.
                    bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted);
                    bgWorker.RunWorkerAsync(Url1);
                }
                else
                {
                    MessageBox.Show("Please connect to internet and try to unlock the application.", "No Internet Connection", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Hides this window while the server settings window is open and shows it again when that
        /// window closes.
        /// </summary>
        private void miServerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ServerSettingsWindow serverSettings = new ServerSettingsWindow();
                serverSettings.Owner = this;
                Hide();
                serverSettings.Show();
                serverSettings.Closed += (a, b) =>
                {
                    Show();
                };
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Shows package auto-detection modally. When it closes, the dashboard flags are all set to
        /// false and a refresh runs whatever was detected.
        /// </summary>
        private void AutoDetect()
        {
            try
            {
                AutoDetectPackages autoDetectedPkg = new AutoDetectPackages();
                autoDetectedPkg.Closed += (a, b) =>
                {
                    // The flags are set before `fnRefresh`, so the refresh works under those
                    // settings.
                    fnSetFlagsForDashboardUpdate(false, false, false, false);
                    fnRefresh();
                };
                autoDetectedPkg.Owner = this;
                autoDetectedPkg.ShowDialog();
                
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        //TROUBLE SHOOT
        private void miTroubleShoot_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, shuts the application down and then launches the external delete
            // helper. `restart` and `currentThread` are recorded for code that runs during
            // shutdown.
            MessageBoxResult result = MessageBox.Show("This will reset your software and you need to login again.", "Warning", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    restart = true;
                    currentThread = Thread.CurrentThread;
                    // `Shutdown` called on the UI thread starts the shutdown and returns, so the
                    // line after it still runs.
                    Application.Current.Shutdown();
                    // The deletion runs in a separate process, so it is not tied to this process
                    // ending.
                    DeleteDatabase();
                }
                catch (Exception excep) { Utils.LogFile(excep.Message, excep.ToString(), ""); }
            }
        }

        //CLEAR ONLINE PACKAGES
        private void miClearOnlinePkg_Click(object sender, RoutedEventArgs e)
        {
            // After confirmation, deletes the downloaded online packages folder under the user's
            // local application data, with all its contents.
            MessageBoxResult result = MessageBox.Show("Use this only if you have downloaded online packages using this software and unable to Play." +
                "It will delete those packages and You will need to re-download Online Packages again", "Warinig", MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                string localappdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                try
                {
                    // A missing folder is not an error, and nothing is deleted then. Failures such
                    // as locked files are logged.
                    string url = localappdata + "\\iSPW_OnlinePackages";
                    if (Directory.Exists(url))
                    {
                        Directory.Delete(url, true);
                    }
                }
                catch (Exception ex) { Utils.LogFile(ex.Message, ex.ToString(), ""); }
            }
        }

        /// <summary>
        /// Starts DeleteFile.exe with the AppDisplayName setting as its only argument, without
        /// waiting for it to finish.
        /// </summary>
        private void DeleteDatabase()
        {
            string AppCode = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "AppDisplayName");
            Process prc = new Process();
            prc.StartInfo.UseShellExecute = false;
            // With `UseShellExecute` false and a bare file name, the executable is looked up from
            // the working directory or the system path.
            prc.StartInfo.FileName = "DeleteFile.exe";
            prc.StartInfo.Arguments = AppCode;
            prc.Start();
        }

        /// <summary>
        /// Like `AutoDetect`, but the refresh after closing runs only if the dialog set the
        /// application resource "Adapter.fnRefresh" to true.
        /// </summary>
        private void miAutoDetectPackage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AutoDetectPackages autoDetectedPkg = new AutoDetectPackages();
                autoDetectedPkg.Closed += (a, b) =>
                {
                    fnSetFlagsForDashboardUpdate(false, false, false, false);
                    // The null check comes first because `Convert.ToBoolean` of null is false
                    // while a missing resource would throw. A string value must read "true" or
                    // "false".
                    if (System.Windows.Application.Current.Resources["Adapter.fnRefresh"] != null)
                        if (Convert.ToBoolean(System.Windows.Application.Current.Resources["Adapter.fnRefresh"]))
                        {
                            // The flag is cleared before refreshing, so a later close of another
                            // auto-detect dialog refreshes again only if that dialog sets it anew.
                            System.Windows.Application.Current.Resources["Adapter.fnRefresh"] = null;
                            fnRefresh();
                        }
                };
                autoDetectedPkg.Owner = this;
                autoDetectedPkg.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        
        /// <summary>
        /// Reloads the package list and student progress while a closable popup shows. Exceptions
        /// here are dropped without being logged.
        /// </summary>
        private void fnRefresh()
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                // The popup can be closed early with its button. That clears `popup`, which also
                // re-enables package clicks guarded by `popup.IsActive`.
                popup = new PopUp();
                popup.ProgressLable.Text = "Refreshing package contents..";
                popup.BtnClose.Visibility = Visibility.Visible;
                popup.BtnClose.Click += (a, b) =>
                {
                    popup.Close();
                    popup = null;
                };
                popup.Show();
                // The online test button is only ever made visible here, and only when the
                // OnlinePlayerLinkRequired setting is "true" and a package has been activated.
                if (SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerLinkRequired").ToLower() == "true")
                    if (atleastOnePackageActivated)
                        btnTestOnline.Visibility = Visibility.Visible;

                BackgroundWorker MyBackgroundWorker = new BackgroundWorker();
                MyBackgroundWorker.WorkerReportsProgress = true;
                // The worker only hands the work back to the UI thread. `Invoke` blocks the worker
                // until `PopulatePackages` and `fnShowStudentProgress` finish on the dispatcher.
                MyBackgroundWorker.DoWork += (a, b) =>
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            PopulatePackages();
                            fnShowStudentProgress();
                        }));
                    };
                // Runs on the UI thread after the reload. It keeps the popup up for two more
                // seconds and then closes it if the user has not already done so.
                MyBackgroundWorker.RunWorkerCompleted += (a, b) =>
                    {
                        Thread.Sleep(2000);
                        if (popup != null)
                        {
                            popup?.Close();
                            popup = null;
                        }
                    };
                MyBackgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }
        
        /// <summary>
        /// Sets all four dashboard-update flags to true before refreshing, unlike auto-detection,
        /// which sets them all to false.
        /// </summary>
        private void miRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                fnSetFlagsForDashboardUpdate(true, true, true, true);
                fnRefresh();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Syncs data with the server while a closable popup shows. After the DB sync it queues a
        /// set of follow-up server queries, then reports success and re-reads the device-enabled
        /// state.
        /// </summary>
        private void miSyncData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                popup = new PopUp();
                popup.ProgressLable.Text = "Syncing data..";
                popup.BtnClose.Visibility = Visibility.Visible;
                popup.BtnClose.Click += (a, b) =>
                {
                    popup.Close();
                    popup = null;
                };
                popup.Show();

                BackgroundWorker MyBackgroundWorker = new BackgroundWorker();
                MyBackgroundWorker.WorkerReportsProgress = true;
                // As in `fnRefresh`, the worker only marshals everything onto the UI thread
                // through a blocking `Invoke`.
                MyBackgroundWorker.DoWork += (a, b) =>
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        fnSyncData();
                        fnSetFlagsForDashboardUpdate(true, false, false, false);
                        fnShowStudentProgress();
                        // `BeginInvoke` queues these calls rather than running them inline, so
                        // they start only after the outer delegate returns. The two batches run in
                        // the order they were queued.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SHIELD.Helpers.SyncData.GetServerMacAddressUpdateStatus();
                            SHIELD.Helpers.SyncData.GetIsStreamingAndDownlaodingAllowed(true);
                            SHIELD.Helpers.SyncData.GetPlayerParameters(true);
                            SHIELD.Helpers.SyncData.GetLiveStreamDetailsForPlayer(true);
                            SHIELD.Helpers.SyncData.GetScreenCaptureApps(true, true);
                        }));
                        // The device and license checks are queued after the first batch of sync
                        // queries.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SHIELD.Helpers.SyncData.CheckStudentDeviceEnabled();
                            SHIELD.Helpers.SyncData.CheckStudentLicenseEnabled();
                        }));
                    }));
                };
                // The success message is shown no matter what the sync calls returned, because
                // DoWork reports no result.
                MyBackgroundWorker.RunWorkerCompleted += (a, b) =>
                {
                    popup?.Close();
                    popup = null;
                    MessageBox.Show("Data synced successfully.", "Sync data", MessageBoxButton.OK, MessageBoxImage.Information);
                    // `IsDeviceEnabled` is refreshed from the local database after the sync.
                    IsDeviceEnabled = DB_Helper.getInstance().IsDeviceEnabled();
                };
                MyBackgroundWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        /// <summary>
        /// Opens the dynamic test paper and hides this window. When the paper closes, student
        /// progress is refreshed and this window is shown again, with every exception swallowed.
        /// </summary>
        private void btnCreateTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                DynamicTestPaper DynamicTestPaper = new DynamicTestPaper();
                // `Closed` is subscribed before `Show`, so the handler is in place before the
                // paper window can be closed.
                DynamicTestPaper.Closed += (a, b) =>
                {
                    try
                    {
                        fnShowStudentProgress();
                        Show();
                    }
                    catch (InvalidOperationException) { return; }
                    catch (Exception) { return; }
                }; DynamicTestPaper.Show();
                // The hide happens after the test window is shown, so at no point is neither
                // window visible.
                Hide();
            }
            catch (Exception) { return; }
        }

    }
}
