using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SHIELD;
using SHIELD.Helpers;

namespace PELRARA
{
    /// <summary>
    /// Handlers of the main window's menu, buttons, package context menus and tiles.
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        #region Packages
        /// <summary>
        /// Online packages are the ones the database holds; opening one goes through the same checks as a click on a package.
        /// </summary>
        private void miOnlinePackages_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                if ((popup != null && popup.IsActive) || isPopUpActive) return;

                List<TBL_ONLINE_PACKAGE> onlinePackages = DB_Helper.getInstance().getOnlinePackages();
                if (onlinePackages == null || onlinePackages.Count == 0)
                {
                    if (sender != null)
                        MessageBox.Show("No online packages found.", "Online Packages", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                Window onlinePackagesWindow = new Window
                {
                    Title = "Online Packages",
                    Width = 400,
                    Height = 300,
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                DockPanel dpOnline = new DockPanel { Margin = new Thickness(10) };
                StackPanel spOnlineButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                Button btnCancelOnline = new Button { Content = "Cancel", Width = 80, Margin = new Thickness(5) };
                Button btnOpenOnline = new Button { Content = "Open", Width = 80, Margin = new Thickness(5) };
                spOnlineButtons.Children.Add(btnCancelOnline);
                spOnlineButtons.Children.Add(btnOpenOnline);
                DockPanel.SetDock(spOnlineButtons, Dock.Bottom);
                dpOnline.Children.Add(spOnlineButtons);
                ListBox lbOnlinePackages = new ListBox { ItemsSource = onlinePackages, DisplayMemberPath = "package_name" };
                dpOnline.Children.Add(lbOnlinePackages);
                onlinePackagesWindow.Content = dpOnline;

                TBL_ONLINE_PACKAGE selectedPackage = null;
                btnCancelOnline.Click += (a, b) => onlinePackagesWindow.Close();
                btnOpenOnline.Click += (a, b) =>
                {
                    selectedPackage = lbOnlinePackages.SelectedItem as TBL_ONLINE_PACKAGE;
                    if (selectedPackage != null) onlinePackagesWindow.Close();
                };
                lbOnlinePackages.MouseDoubleClick += (a, b) =>
                {
                    selectedPackage = lbOnlinePackages.SelectedItem as TBL_ONLINE_PACKAGE;
                    if (selectedPackage != null) onlinePackagesWindow.Close();
                };
                onlinePackagesWindow.ShowDialog();

                if (selectedPackage == null) return;

                // PackageLocalPath is the folder that holds the package folder (as a package's path); a path to the package folder itself is accepted too.
                string pkgName = selectedPackage.package_name;
                string pkgPath = selectedPackage.PackageLocalPath;
                if (!string.IsNullOrWhiteSpace(pkgPath) && !Directory.Exists(Path.Combine(pkgPath, pkgName))
                    && string.Equals(Path.GetFileName(pkgPath.TrimEnd('\\')), pkgName, StringComparison.OrdinalIgnoreCase))
                    pkgPath = Path.GetDirectoryName(pkgPath.TrimEnd('\\'));

                if (string.IsNullOrWhiteSpace(pkgPath) || !Directory.Exists(Path.Combine(pkgPath, pkgName)))
                {
                    MessageBox.Show("Package '" + pkgName + "' is not available on this computer.", "Online Packages", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Button btn = new Button();
                btn.Tag = pkgName;
                FilePathClass.SetFilePath(btn, pkgPath);
                Button_Click(btn, new RoutedEventArgs());
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Adds the folder of a package (its shield_content(DND) folder) to the package paths and lists its packages.
        /// </summary>
        private void btnBrowsePackageForImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((popup != null && popup.IsActive) || isPopUpActive) return;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.Description = "Select the shield_content(DND) folder of the package.";
                if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                string selectedPath = folderBrowserDialog.SelectedPath;

                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
                mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");

                string packagePath = "";
                string packageParentPath = "";
                foreach (string mediaFolder in new string[] { mediaPathNew, mediaPath })
                {
                    if (string.IsNullOrEmpty(mediaFolder)) continue;
                    int index = selectedPath.IndexOf("\\" + mediaFolder, StringComparison.OrdinalIgnoreCase);
                    if (index < 0) continue;
                    packagePath = selectedPath.Substring(0, index + 1 + mediaFolder.Length);
                    packageParentPath = selectedPath.Substring(0, index).TrimEnd('\\');
                    break;
                }

                if (packagePath == "" || packageParentPath == "" || !Directory.Exists(packagePath))
                {
                    MessageBox.Show("Selected folder is not a package folder.\nPlease select the shield_content(DND) folder where the package content is available.", "Package not found", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                DB_Helper.getInstance().addPackagePath(packageParentPath);
                fnSetFlagsForDashboardUpdate(false, false, false, false);
                fnRefresh();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private static Button GetPackageButton(object sender)
        {
            MenuItem menuItem = sender as MenuItem;
            ContextMenu contextMenu = menuItem == null ? null : menuItem.Parent as ContextMenu;
            return contextMenu == null ? null : contextMenu.PlacementTarget as Button;
        }

        /// <summary>
        /// "Open" in a package's context menu: the same as a click on the package.
        /// </summary>
        private void btnPackage_RightClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btnPackage = GetPackageButton(sender);
                if (btnPackage != null)
                    Button_Click(btnPackage, e);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Context menu of an imported package: Details / Open Location / Remove.
        /// </summary>
        private void btnImportedPackage_RightClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((popup != null && popup.IsActive) || isPopUpActive) return;

                Button btnPackage = GetPackageButton(sender);
                if (btnPackage == null) return;
                string pkgPath = FilePathClass.GetFilePath(btnPackage);
                string pkgName = btnPackage.Tag as string;
                if (string.IsNullOrWhiteSpace(pkgPath) || string.IsNullOrWhiteSpace(pkgName)) return;
                DrivesClass package = btnPackage.DataContext as DrivesClass;

                switch (((MenuItem)sender).Header as string)
                {
                    case "Details":
                        MessageBox.Show("Package : " + pkgName + "\n"
                            + "Location : " + Path.Combine(pkgPath, pkgName) + "\n"
                            + (package != null && package.validityVisibility ? package.Expiresin + " : " + package.validity : ""),
                            "Package Details", MessageBoxButton.OK, MessageBoxImage.Information);
                        break;

                    case "Open Location":
                        if (Directory.Exists(Path.Combine(pkgPath, pkgName)))
                        {
                            ProcessStartInfo processStartInfo = new ProcessStartInfo();
                            processStartInfo.Arguments = Path.Combine(pkgPath, pkgName);
                            processStartInfo.FileName = "explorer.exe";
                            Process.Start(processStartInfo);
                        }
                        else
                        {
                            MessageBox.Show("Directory not found!", "Warning", MessageBoxButton.OK);
                        }
                        break;

                    case "Remove":
                        MessageBoxResult result = MessageBox.Show("Do you want to remove the package '" + pkgName + "' from the library?\nThe package files are not deleted, you can import the package again.", "Remove Package", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (result != MessageBoxResult.Yes) return;
                        if (DB_Helper.getInstance().deletePackageAndMedia(pkgName, pkgPath))
                        {
                            MessageBox.Show("Package has been removed from the library.", "Remove Package", MessageBoxButton.OK, MessageBoxImage.Information);
                            fnSetFlagsForDashboardUpdate(false, false, false, true);
                            fnRefresh();
                        }
                        else
                        {
                            MessageBox.Show("Can't remove the package, some internal app error occurred while processing your request.", "Remove Package", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Upgrades an imported package from an upgrade package (its shield_content(DND) folder) chosen by the user.
        /// </summary>
        private void btnUpgradePackage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((popup != null && popup.IsActive) || isPopUpActive) return;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string pkgPath = FilePathClass.GetFilePath((UIElement)sender);
                string pkgName = ((FrameworkElement)sender).Tag as string;
                if (string.IsNullOrWhiteSpace(pkgPath) || string.IsNullOrWhiteSpace(pkgName)) return;

                if (!Utils.isPackageImported(pkgPath, pkgName))
                {
                    MessageBox.Show("Please import the package before upgrading it.", "Upgrade Package");
                    return;
                }
                if (!Directory.Exists(Path.Combine(pkgPath, pkgName)))
                {
                    MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                    return;
                }

                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.Description = "Select the shield_content(DND) folder of the upgrade package.";
                if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                string upgradePkgPath = folderBrowserDialog.SelectedPath.TrimEnd('\\');

                if (string.Equals(Path.GetFullPath(upgradePkgPath), Path.GetFullPath(Path.Combine(pkgPath, pkgName)).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("Please select the folder of the upgrade package, not of the package itself.", "Upgrade Package");
                    return;
                }
                string upgradeFile = ConfigurationManager.AppSettings.Get("UpgradeFile");
                if (string.IsNullOrEmpty(upgradeFile) || !File.Exists(Path.Combine(upgradePkgPath, upgradeFile)))
                {
                    MessageBox.Show("Upgrade package not found in the selected folder.", "Upgrade Package");
                    return;
                }

                CurrentPackagePath = pkgPath;
                CurrentPackageName = pkgName;
                Dictionary<string, string> inputArray = new Dictionary<string, string>();
                inputArray["upgradePkgPath"] = upgradePkgPath;
                inputArray["pkgPath"] = pkgPath;
                inputArray["pkgName"] = pkgName;
                inputArray["TOKEN"] = DB_Helper.getInstance().GetPackageToken(pkgName, pkgPath);

                popup = new PopUp();
                popup.ProgressLable.Text = "Upgrading the package, this may take few seconds/minutes depending on your system configuration.";
                if (!popup.IsActive)
                {
                    popup.Owner = this;
                    enableCloseWindow = false;
                    popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    popup.Show();
                    isPopUpActive = true;
                }
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(startUpgradingPackage);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneUpgradingPackage);
                worker.RunWorkerAsync(inputArray);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Renews the licence of a package with a new activation code (as Bridge.RenewLicense does in the single-file mode).
        /// The sender carries the package name in Tag and the package path in FilePathClass.FilePath.
        /// </summary>
        private void btnRenewLicense_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((popup != null && popup.IsActive) || isPopUpActive) return;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);

                string pkgPath = FilePathClass.GetFilePath((UIElement)sender);
                string pkgName = ((FrameworkElement)sender).Tag as string;
                if (string.IsNullOrWhiteSpace(pkgPath) || string.IsNullOrWhiteSpace(pkgName)) return;

                ServerSettings settings = DB_Helper.getInstance().getServerSettings();
                if (settings == null)
                {
                    MessageBox.Show("Please enter valid server details, and try again.", "Server Configuration");
                    return;
                }
                if (!Utils.CheckNetworkConnectivity(true)) return;

                // Verify renewed token on server and update before license renewal date is expire
                string loginID = DB_Helper.getInstance().getStudentLoginID();
                string password = DB_Helper.getInstance().getStudentLoginPassword();
                string token = DB_Helper.getInstance().GetPackageToken(pkgName, pkgPath);
                string old_ActivationCode = DB_Helper.getInstance().getActivationCode(token);
                string new_ActivationCode = "";
                string macAddress = Utils.GetMACAddress(null);
                ProductKeyBox.ProductKeyBox productKeyBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                SHIELD.SingleWindow.Bridge.SetOwner(productKeyBox, this);

                while (true)
                {
                    if (productKeyBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        new_ActivationCode = productKeyBox.KeyParts[0] + "-" + productKeyBox.KeyParts[1] + "-" + productKeyBox.KeyParts[2] + "-" + productKeyBox.KeyParts[3];
                    else
                        return;

                    if (new_ActivationCode == old_ActivationCode)
                    {
                        productKeyBox.ErrorMessage = "You've entered old activation code, \nplease enter new activation code.";
                        continue;
                    }

                    // get server date time and compare it with the system date
                    string dateURL = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;
                    Dictionary<string, string> serverDateTimeDic = Utils.callWebService(dateURL);
                    if (serverDateTimeDic == null || serverDateTimeDic.Count == 0)
                    {
                        MessageBox.Show("Some error occurred!, please try again or \n contact support team.", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    DateTime dateTime = DateTime.ParseExact(serverDateTimeDic["dateTime"].ToString(), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);
                    if (DateTime.UtcNow.Date != TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date)
                    {
                        MessageBox.Show("Can't proceed as system date has been modified!", "License renewal failed!", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // get token verification
                    string tokenURL = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/" + "CheckTokenAndActivationCode?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8")
                                    + "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8")
                                    + "&studentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8")
                                    + "&ActivationCode=" + java.net.URLEncoder.encode(new_ActivationCode, "UTF-8");
                    Dictionary<string, string> tokenVerificationDic = Utils.callWebService(tokenURL);
                    if (tokenVerificationDic == null || tokenVerificationDic.Count == 0)
                    {
                        productKeyBox.ErrorMessage = "Some error occurred!, please try again or \n contact support team.";
                        continue;
                    }

                    if (!tokenVerificationDic["status"].Equals("true"))
                    {
                        productKeyBox.ErrorMessage = tokenVerificationDic["message"];
                        continue;
                    }

                    string securityKey = tokenVerificationDic["securityKey"];
                    string startDate = tokenVerificationDic["startDate"];
                    string endDate = tokenVerificationDic["endDate"];
                    if (securityKey == null || securityKey.Trim().Length == 0)
                        continue;

                    // the renewed package must be accessible today
                    if (startDate != null && !startDate.Trim().Equals("") && endDate != null && !endDate.Trim().Equals(""))
                    {
                        if (!(TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date <= DateTime.UtcNow.Date
                              && DateTime.UtcNow.Date < TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date))
                        {
                            productKeyBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + " to " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                            continue;
                        }
                    }
                    else if (startDate != null && !startDate.Trim().Equals(""))
                    {
                        if (TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(startDate), TimeZoneInfo.Local).Date > DateTime.UtcNow.Date)
                        {
                            productKeyBox.ErrorMessage = "This package is accessible from " + Utils.getDateTimeFromMills(startDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                            continue;
                        }
                    }
                    else if (endDate != null && !endDate.Trim().Equals(""))
                    {
                        if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(Utils.getDateTimeFromMills(endDate), TimeZoneInfo.Local).Date)
                        {
                            productKeyBox.ErrorMessage = "This package is expired on " + Utils.getDateTimeFromMills(endDate).Date.ToString("dd-MMM-yyyy") + ".\nPlease activate package with valid license key or contact support team.";
                            continue;
                        }
                    }

                    convertAndAdd = new zenmelor.decrypter.ConvertAndAdd(pkgPath, loginID, password, settings.getIP(), settings.getPort(), "Windows", "Windows-Build");
                    convertAndAdd.writePackageConfiguration(pkgPath, ("StartDate:" + startDate + "-ExpiryDate:" + endDate), securityKey);
                    convertAndAdd.writeLicense(pkgPath, new_ActivationCode);
                    DB_Helper.getInstance().updatePackageStartNExpiryDate(new Package(pkgName, pkgPath, Utils.Millis.ToString(), true, "YetToBeDecided", startDate, endDate));
                    DB_Helper.getInstance().UpdatePackageOpenLimit(pkgName, pkgPath);
                    DB_Helper.getInstance().updateActivationKeyForLicenseRenewal(token, securityKey, old_ActivationCode, new_ActivationCode);

                    MessageBox.Show("License has been renewed successfully.", "License renewal", MessageBoxButton.OK, MessageBoxImage.Information);
                    fnSetFlagsForDashboardUpdate(false, false, false, false);
                    fnRefresh();
                    return;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show("Error while processing your request.\nPlease contact support team", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Online player and tiles
        private void btnTestOnline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if ((popup != null && popup.IsActive) || isPopUpActive) return;
                if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                if (fnCheckRecordersAndMonitors()) return;

                string url = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                OnlinePlayer onlinePlayer = new OnlinePlayer(url);
                onlinePlayer.Closed += (a, b) =>
                {
                    try
                    {
                        fnShowStudentProgress();
                        Show();
                    }
                    catch (Exception) { }
                };
                Hide();
                onlinePlayer.Show();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// A click on the score or the reading tile opens the learning or the reading progress, then updates that tile.
        /// </summary>
        private void Tile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Border tile = sender as Border;
                if (tile == null) return;
                new Dashboard(tile.Child == grdReading) { Owner = this }.ShowDialog();
                fnSetFlagsForDashboardUpdate(false, tile.Child == grdScore, false, tile.Child == grdReading);
                fnShowStudentProgress();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #endregion
    }
}
