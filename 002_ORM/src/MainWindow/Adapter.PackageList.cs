/*
 * Builds the two package lists shown on the Adapter window and decides what happens when a package
 * is opened. PopulatePackages collects candidate package folders from ready fixed drives,
 * removable and CD-ROM drives, and package paths stored in the database. It merges them with the
 * packages recorded in the database, sorts them into imported and not-imported lists by their
 * stored start and expiry dates, and binds each list to its own item control. selectfolders and
 * GetFileInfo walk a directory tree and add file details to folderFiles from thread-pool threads,
 * and GetServerDateAndContinue starts a background request for the server date and time.
 * CheckDateAndProceed checks the current date against two supplied dates, then opens an imported
 * package, offers renewal or a rename, or starts a background import. The methods share the
 * window's fields, chiefly CurrentPackagePath, CurrentPackageName, popup, isPopUpActive and
 * importCount.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using PELRARA;
using Image = System.Windows.Controls.Image;
using System.Collections.Concurrent;
using Window = System.Windows.Window;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using SHIELD.Helpers;
using SHIELD;

namespace PELRARA
{
    public partial class Adapter : Window
    {
        /// <summary>
        /// Rebuilds both lists from scratch on every call. Any exception is only logged by the
        /// catch at the end. If it is thrown before the ItemsSource assignments, the controls keep
        /// whatever lists they were last bound to and the user sees no message.
        /// </summary>
        public void PopulatePackages()
        {
            try
            {
                Utils.deleteIfAnyDecFileLeftAlive();

                // Deletes a leftover file named by the Downloadfile setting from the user's
                // Documents (Personal) folder, so each refresh starts without it.
                string tempDownloadPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string downloadpath = tempDownloadPath + "\\" + ConfigurationManager.AppSettings.Get("Downloadfile");
                if (File.Exists(downloadpath))
                    File.Delete(downloadpath);

                // The filter is lazy and runs when the loop below enumerates it. Fixed drives must
                // report IsReady, while removable and CD-ROM drives pass even when not ready. A
                // not-ready drive adds nothing, because Directory.Exists returns false for its
                // paths.
                var allDrives = DriveInfo.GetDrives().Where(drives1 =>
                {
                    if ((drives1.IsReady == true && drives1.DriveType == DriveType.Fixed)
                        || (drives1.DriveType == DriveType.Removable)
                        || (drives1.DriveType == DriveType.CDRom)
                        )
                        return true;
                    return false;
                });

                List<DrivesClass> importedPackages = new List<DrivesClass>();
                List<DrivesClass> notImportedPackages = new List<DrivesClass>();

                // These fields are reset from the application settings on every refresh. The scan
                // below appends the two parent settings straight onto each root.
                mediaPathParent = ConfigurationManager.AppSettings.Get("MediaPathParent");
                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");

                mediaPathParentNew = ConfigurationManager.AppSettings.Get("MediaPathParentNew");
                mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");

                string[] mediaFolderPaths;
                List<string> mediaFolderPaths1 = new List<string>();
                List<string> mediaFolderPaths2 = new List<string>();

                // drive.ToString() gives the root name, so a root of "D:\" with a parent setting
                // of "content" probes "D:\content".
                foreach (var drive in allDrives)
                {
                    Utils.LogFile("Checking Package in Drive", drive.ToString(), "");

                    // Two folder layouts are searched. This one takes its child-folder search
                    // pattern from MediaPathNew, and the next one matches any child whose name
                    // starts with "media".
                    if (Directory.Exists(drive.ToString() + mediaPathParentNew))
                    {
                        mediaFolderPaths1.AddRange(Directory.GetDirectories(drive.ToString() + mediaPathParentNew, mediaPathNew));//media
                    }

                    if (Directory.Exists(drive.ToString() + mediaPathParent))
                    {
                        mediaFolderPaths1.AddRange(Directory.GetDirectories(drive.ToString() + mediaPathParent, "media*"));//media
                    }
                }
                // Package locations stored in the database are probed with the same two layouts.
                // The trailing backslash lets the relative settings be appended exactly as they
                // are to a drive root.
                var pkgPaths = DB_Helper.getInstance().getPackagePaths();
                foreach (var path in pkgPaths)
                {
                    string p = path.Path + "\\";

                    if (Directory.Exists(p.ToString() + mediaPathParentNew))
                    {

                        mediaFolderPaths1.AddRange(Directory.GetDirectories(p.ToString() + mediaPathParentNew, mediaPathNew)); //media

                    }

                    if (Directory.Exists(p.ToString() + mediaPathParent))
                    {
                        mediaFolderPaths1.AddRange(Directory.GetDirectories(p.ToString() + mediaPathParent, "media*")); //media
                    }
                }
                // Normalising each path makes the same folder compare equal whether it came from a
                // drive root or a stored path. For example, "D:\pkgs\\content\media1" and
                // "D:\pkgs\content\media1" both become the second form. The comparison that
                // follows is case-sensitive, so paths that differ only in letter case stay
                // separate.
                for (int i = 0; i < mediaFolderPaths1.Count; i++)
                    mediaFolderPaths1[i] = Path.GetFullPath(mediaFolderPaths1[i]);

                // Grouping by the full path and keeping the first entry of each group removes
                // duplicates and keeps the order in which paths were first found.
                mediaFolderPaths2 = mediaFolderPaths1.GroupBy(p => p).Select(g => g.FirstOrDefault()).ToList();

                mediaFolderPaths = (mediaFolderPaths2.ToArray());

                //Getting Packages from Root Of Drives

                DrivesClass objFolder = null;
                List<DrivesClass> inPackagesFolders = new List<DrivesClass>();
                // Every subfolder of a media folder becomes a candidate package, with path set to
                // the media folder and name set to the subfolder's name.
                foreach (var dir in mediaFolderPaths)
                {
                    string processDir = dir;
                    DirectoryInfo myinfodirec1 = new DirectoryInfo(processDir);

                    // GetDirectories throws if a folder cannot be read. That ends the whole
                    // refresh in the catch block.
                    DirectoryInfo[] direc1 = myinfodirec1.GetDirectories();

                    for (int i = 0; i < direc1.Length; i++)
                    {
                        // Folders whose names begin with a dot are never listed as packages.
                        if (direc1[i].Name.ToString().StartsWith("."))
                        {
                            continue;
                        }
                        objFolder = new DrivesClass();
                        objFolder.path = processDir;
                        objFolder.name = direc1[i].Name.ToString();
                        inPackagesFolders.Add(objFolder);
                    }
                }

                // Packages recorded in the database are added even when no scanned folder matched
                // them. An unplugged drive therefore still shows its packages, with the light icon
                // chosen further down.
                var packagesList = DB_Helper.getInstance().getImportedPackagesList();

                inPackagesFolders.AddRange(packagesList
                    .Select(a => new DrivesClass() { name = a.getName(), path = a.getPath() })
                    .ToList());

                // Entries count as duplicates only when both name and path match exactly. The
                // scanned entry is kept over the database entry because it was added first.
                var uniquePackages = inPackagesFolders
                                    .GroupBy(p => new { p.name, p.path })
                                    .Select(g => g.FirstOrDefault())
                                    .ToList();


                foreach (var package in uniquePackages)
                {
                    // The lookup must return at least two strings, start date then expiry date. A
                    // shorter list makes ElementAt throw and ends the refresh. Which of the two
                    // strings are empty decides the branch below.
                    List<string> packageDates = DB_Helper.getInstance().getStartNExpiryDate(package.name, package.path);
                    string tempStartDate = packageDates.ElementAt(0);
                    string tempExpDate = packageDates.ElementAt(1);

                    package.ShortPath = package.path + '\\' + package.name.ToString().Trim();
                    string thumbsFolder = ConfigurationManager.AppSettings.Get("thumbsFolder");
                    // Thumbnails are looked up as PNG first, then JPG, then the bundled book icon.
                    // For path "D:\content\media1", thumbs folder "thumbs" and name "Physics", the
                    // first probe is "D:\content\media1\thumbs\Physics.png".
                    string thumbnailPath = Path.Combine(package.path, thumbsFolder, package.name + ".png");
                    string thumbnailPath1 = Path.Combine(package.path, thumbsFolder, package.name + ".jpg");

                    package.thumbnailPath = File.Exists(thumbnailPath) ? thumbnailPath : File.Exists(thumbnailPath1) ? thumbnailPath1 : ".\\Images\\book.png";
                    // When both dates are empty the package has not been imported, and it goes
                    // only to the second list with no validity text.
                    if (tempStartDate.Equals(String.Empty) && tempExpDate.Equals(String.Empty))
                    {
                        notImportedPackages.Add(package);
                    }
                    else if (!tempStartDate.Equals(String.Empty) && !tempExpDate.Equals(String.Empty))
                    {
                        // An imported package whose folder is missing gets the light icon, even if
                        // a thumbnail file was found.
                        if (!Directory.Exists(package.ShortPath))
                        {
                            package.thumbnailPath = ".\\Images\\book-light.png";
                        }

                        DateTime csvStartDate;
                        // The dates must be in "dd-MM-yyyy" format. The result of TryParseExact is
                        // ignored, so an expiry string that fails to parse becomes
                        // DateTime.MinValue, gives a large negative span and shows as Expired.
                        DateTime.TryParseExact(tempStartDate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out csvStartDate);
                        DateTime csvExpDate;
                        DateTime.TryParseExact(tempExpDate, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out csvExpDate);

                        // Both values are midnight dates, so TotalDays is a whole number. An
                        // expiry five days ahead gives 5 and "Valid For 5 Days", today gives 0 and
                        // "Expires Today", and yesterday gives -1 and "Package Expired".
                        TimeSpan expiresIn = csvExpDate - DateTime.Today;

                        if (Math.Floor(expiresIn.TotalDays) > 0)
                        {
                            package.Expiresin = "Valid For";
                            package.Expiresinvalidity = true;
                            package.validity = Math.Floor(expiresIn.TotalDays).ToString() + " Days";
                            package.validityVisibility = true;

                        }
                        else if (Math.Floor(expiresIn.TotalDays) == 0)
                        {
                            package.Expiresin = "Expires";
                            package.Expiresinvalidity = true;
                            package.validity = "Today";
                            package.validityVisibility = true;
                        }
                        else
                        {
                            package.Expiresin = "Package";
                            package.Expiresinvalidity = true;
                            package.validity = "Expired";
                            package.validityVisibility = true;
                            package.IsPackageExpired = true;
                        }

                        importedPackages.Add(package);


                    }
                    else
                    {
                        // Exactly one of the two dates is stored. The stored string is shown as it
                        // is, without parsing, and IsPackageExpired is not set in this branch.
                        if (!Directory.Exists(package.ShortPath))
                        {
                            package.thumbnailPath = ".\\Images\\book-light.png";
                        }

                        if (tempStartDate.Equals(String.Empty))
                        {
                            package.Expiresin = "Valid Till";
                            package.Expiresinvalidity = true;
                            package.validity = tempExpDate;
                            package.validityVisibility = true;
                        }
                        else
                        {
                            package.Expiresin = "Valid From";
                            package.Expiresinvalidity = true;
                            package.validity = tempStartDate;
                            package.validityVisibility = true;

                        }

                        importedPackages.Add(package);
                    }
                }

                // Natural ordering puts a name such as "Pkg 2" before "Pkg 10", where plain string
                // order would put it after.
                importedPackages = importedPackages
                   .OrderBy(item => item.name, new SHIELD.Helpers.NaturalSortComparer<string>(true))
                   .ToList();

                notImportedPackages = notImportedPackages
                    .OrderBy(item => item.name, new SHIELD.Helpers.NaturalSortComparer<string>(true))
                    .ToList();

                // New list objects are assigned on every call, so the controls pick up the full
                // new contents without needing change notifications.
                icPackagesList.ItemsSource = importedPackages;
                icPackagesList1.ItemsSource = notImportedPackages;

                if (importedPackages.Count == 0)
                {
                    // Hidden keeps the control's layout space. The label set next is shown exactly
                    // when the list is not visible.
                    icPackagesList.Visibility = Visibility.Hidden;
                }
                else
                {
                    icPackagesList.Visibility = Visibility.Visible;
                }

                lblNoImportedPackagesFound.Visibility = icPackagesList.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

                if (notImportedPackages.Count == 0)
                {
                    icPackagesList1.Visibility = Visibility.Hidden;
                }
                else
                {
                    icPackagesList1.Visibility = Visibility.Visible;
                }
                lblNoPackagesFoundForImporting.Visibility = icPackagesList1.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;


                // When both lists are empty, the popup is hidden and one follow-up runs. Online
                // packages come first if enabled, then an auto-detect prompt, and otherwise an
                // instruction message. The early return leaves the create-test button as it was.
                if (importedPackages.Count == 0 && notImportedPackages.Count == 0)
                {
                    MessageBoxResult mr;
                    // Convert.ToBoolean gives false for a missing (null) value and throws
                    // FormatException for text that is not a boolean. That exception is caught at
                    // the end of the method.
                    bool launchPackageDetect = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "LaunchAutoDetectPackagesAfterLogin"));
                    bool launchOnline = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "LaunchOnlinePackageAfterLogin"));
                    if (popup != null) popup.Hide();
                    if (launchOnline)
                    {
                        miOnlinePackages_Click(null, null);
                    }
                    else if (launchPackageDetect)
                    {
                        // Blocks the calling thread for 250 ms before the prompt is shown.
                        Thread.Sleep(250);
                        mr = MessageBox.Show("No Packages found directly in Root drives, Proceed with Auto Detection of Packages.", "No Packages Availbale", MessageBoxButton.YesNo);
                        if (mr == MessageBoxResult.Yes)
                            miAutoDetectPackage_Click(null, null);
                    }
                    else
                    {
                        mr = MessageBox.Show("No Packages found directly in Root drives, Select a new package using Browse Main Package and pointing to shield_content(DND) directory.For more information please contact your institue.", "No Packages Availbale", MessageBoxButton.OK);
                    }
                    return;
                }
                else
                {
                    //Packages Are Present
                    btnCreateTest.Visibility = Visibility.Hidden;
                    // The button was hidden just above. It reappears only when DynamicTestPaper is
                    // "true" in any letter case and the database reports that questions exist.
                    if (SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "DynamicTestPaper").ToLower() == "true")
                    {
                        if (DB_Helper.getInstance().CheckQuestionExists())
                            btnCreateTest.Visibility = Visibility.Visible;
                    }


                }
            }
            catch (Exception ed)
            {
                // Errors are logged and not shown to the user.
                Utils.LogFile(ed.Message, ed.ToString(), "");
            }
        }
        /// <summary>
        /// Walks the tree depth-first and queues one work item for each file. It returns before
        /// those items finish, so folderFiles may still be filling after the call returns. Each
        /// level has its own catch, so an unreadable subfolder skips only its own subtree and its
        /// siblings are still visited.
        /// </summary>
        public void selectfolders(string filename)
        {
            try
            {
                DirectoryInfo myinfodirec = new DirectoryInfo(filename);

                FileInfo[] myfilesAre = myinfodirec.GetFiles("*.*");

                foreach (FileInfo f in myfilesAre)
                {
                    // Since C# 5 each foreach iteration has its own f, so every queued lambda gets
                    // a different file.
                    ThreadPool.QueueUserWorkItem((o) => GetFileInfo(f));

                }

                DirectoryInfo[] direc1;
                direc1 = myinfodirec.GetDirectories();

                foreach (DirectoryInfo myinfodirec1 in direc1)
                {
                    selectfolders(myinfodirec1.FullName);
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }

        }

        /// <summary>
        /// Runs on thread-pool threads, several at once, each adding one entry to the shared
        /// folderFiles collection.
        /// </summary>
        public void GetFileInfo(FileInfo f)
        {
            try
            {
                FileInfo_Class fileInfo = new FileInfo_Class();
                fileInfo.Name = f.Name;
                // Lengths are clamped to fit in a uint, so any file of 4 GiB or more is recorded
                // as 4294967295 bytes.
                fileInfo.length = (uint)Math.Min(f.Length, uint.MaxValue);
                fileInfo.DirectoryName = f.DirectoryName;
                fileInfo.FullName = f.FullName;
                fileInfo.Extension = f.Extension;
                folderFiles.Add(fileInfo);
            }
            catch (Exception e)
            {
                // A file removed between listing and processing makes reading its length throw. It
                // is logged and left out of folderFiles.
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }

        /// <summary>
        /// Shows a progress window, marks a popup as active, and runs u.callWebService on a
        /// background worker with the URL as its argument. The method returns at once, and
        /// processing continues in worker_GetServerDateTimeCompleted2 when the worker completes.
        /// </summary>
        private void GetServerDateAndContinue()
        {
            try
            {
                Utils u = new Utils();
                var serverSettings = DB_Helper.getInstance().getServerSettings();

                pb = new ProgressBar();
                pb.Show();
                isPopUpActive = true;

                string url = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GET_SERVER_DATETIME;

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += new DoWorkEventHandler(u.callWebService);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_GetServerDateTimeCompleted2);
                worker.RunWorkerAsync(url);

            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }

        /// <summary>
        /// Opening goes ahead only if today's UTC date is on or after both supplied dates, each
        /// read as local time and converted to UTC. Otherwise Warning runs. A value whose Kind is
        /// Utc makes ConvertTimeToUtc throw ArgumentException, and that is logged by the catch
        /// below.
        /// </summary>
        private void CheckDateAndProceed(DateTime internetDate, DateTime appExitDate, string curPkgName)
        {
            try
            {

                if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(internetDate, TimeZoneInfo.Local).Date)
                {
                    if (DateTime.UtcNow.Date >= TimeZoneInfo.ConvertTimeToUtc(appExitDate, TimeZoneInfo.Local).Date)
                    {
                        //Package found and date also validated.
                        CurrentPackageName = curPkgName;
                        // An imported package passes three checks before it opens: resultCode 1
                        // from the validity lookup, the enabled flag, and its folder being
                        // present.
                        if (Utils.isPackageImported(CurrentPackagePath, CurrentPackageName))
                        {
                            Result result;
                            if ((result = DB_Helper.getInstance().isPackageValidToOpenNew(CurrentPackageName, CurrentPackagePath)).resultCode == 1)
                            {
                                if (DB_Helper.getInstance().isPackageEnabled(CurrentPackageName, CurrentPackagePath))
                                {
                                    if (Directory.Exists(Path.Combine(CurrentPackagePath, CurrentPackageName)))
                                    {
                                        // The current window hides while the package window is
                                        // open. When that window closes, student progress is
                                        // refreshed and this window is shown again, and exceptions
                                        // from that step are dropped.
                                        FoldersNFilesAdapter fnfAdapter = new FoldersNFilesAdapter(Path.Combine(CurrentPackagePath, CurrentPackageName), CurrentPackagePath, CurrentPackageName);
                                        fnfAdapter.Closed += (a, b) =>
                                        {
                                            try
                                            {
                                                fnShowStudentProgress();
                                                this.Show();
                                            }
                                            catch (Exception)
                                            {
                                                //Ignore exceptions here like thread issues.
                                            }
                                        };
                                        this.Hide();
                                        fnfAdapter.Show();
                                    }
                                    else
                                    {
                                        MessageBoxResult result1 = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                    }
                                }
                                else
                                {
                                    MessageBox.Show("Package has been disabled.\nSo, you can't access the package contents.\nPlease contact SHIELD support team.", "Package disabled", MessageBoxButton.OK);
                                }
                            }
                            else
                            {
                                // The SpecialTag is compared after trimming and lower-casing, so
                                // "Expired" in any letter case offers renewal. Any other failure
                                // just shows the result's message and caption.
                                if (result.SpecialTag != null && string.Equals(result.SpecialTag.ToLower().Trim(), "expired"))
                                {
                                    MessageBoxResult ywr = MessageBox.Show($"{result.Message}\nDo you want to continue?", result.Caption, MessageBoxButton.YesNo);
                                    if (ywr == MessageBoxResult.Yes)
                                    {
                                        // A new Button is given the package name as Tag and the
                                        // path through FilePathClass. It is then passed as the
                                        // sender to btnRenewLicense_Click in place of a clicked
                                        // button.
                                        Button btn = new Button();
                                        btn.Tag = CurrentPackageName;
                                        FilePathClass.SetFilePath(btn, CurrentPackagePath);
                                        btnRenewLicense_Click(btn, new RoutedEventArgs());
                                    }
                                }
                                else
                                {
                                    MessageBox.Show(result.Message, result.Caption);
                                }
                            }

                        }
                        else
                        {
                            // A package that is not imported but whose name already exists in the
                            // database is not imported. The user is only offered the rename window
                            // instead.
                            if (DB_Helper.getInstance().isPackageNameExists(CurrentPackageName))
                            {
                                MessageBoxResult msgBoxResult = MessageBox.Show("A package with same name is already exists, it is recommended to rename the current package. Do you want to rename it?", "Package Name Conflict", MessageBoxButton.YesNo);
                                if (msgBoxResult == MessageBoxResult.Yes)
                                {
                                    Window1 W1 = new Window1(this, CurrentPackagePath, CurrentPackageName);
                                }
                            }
                            else
                            {
                                // Importing needs network connectivity. If the check fails,
                                // nothing else happens.
                                if (!Utils.CheckNetworkConnectivity(tMessage: true))
                                {
                                    return;
                                }
                                // The two branches below differ only in that this one centres the
                                // preparation popup over the window. Both repeat the connectivity
                                // check, require the package folder, and then prompt for
                                // first-time preparation.
                                string temppkgInfoPath = ConfigurationManager.AppSettings.Get("PkgInfo");
                                string pkgInfoPath = CurrentPackagePath + "\\" + temppkgInfoPath;

                                if (File.Exists(pkgInfoPath))
                                {
                                    if (Utils.CheckNetworkConnectivity(tMessage: true))
                                    {
                                        if (Directory.Exists(CurrentPackagePath + "\\" + CurrentPackageName))
                                        {
                                            // When importCount is positive and the package is
                                            // still not imported, the lists are rebuilt with
                                            // PopulatePackages before the preparation check.
                                            if (importCount > 0)
                                            {
                                                if (!Utils.isPackageImported(CurrentPackagePath, CurrentPackageName))
                                                {
                                                    if (DB_Helper.getInstance().isPackageValidToOpen(CurrentPackageName, CurrentPackagePath))
                                                    {
                                                        if (Directory.Exists(Path.Combine(CurrentPackagePath, CurrentPackageName)))
                                                        {
                                                        }
                                                    }
                                                    isPopUpActive = false;
                                                    PopulatePackages();
                                                }
                                                else
                                                {
                                                    isPopUpActive = false;
                                                }
                                            }
                                            // The preparation prompt appears only while the
                                            // database does not yet consider the package valid to
                                            // open. Answering No leaves it unprepared.
                                            if (!DB_Helper.getInstance().isPackageValidToOpen(CurrentPackageName, CurrentPackagePath))
                                            {
                                                MessageBoxResult result = MessageBox.Show("Preparing application for the first time usage of '" + CurrentPackageName + "' package.\nIt may take few seconds/minutes and it cannot be cancelled.\n"
                                                    + "\nNote: If cancelled, The application may not behave properly.\nDo you want it to start now?", "Preparing Package", MessageBoxButton.YesNo);

                                                if (result == MessageBoxResult.Yes)
                                                {
                                                    popup = new PopUp();
                                                    popup.ProgressLable.Text = "Preparing the package for first time usage, this may take few seconds/minutes depending on your system configuration.";

                                                    // A window that has just been created has not been
                                                    // activated yet, so this block runs and shows the
                                                    // popup.
                                                    if (!popup.IsActive)
                                                    {
                                                        popup.Owner = this;
                                                        // Window closing is disabled for the duration of the
                                                        // import.
                                                        enableCloseWindow = false;
                                                        popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                                        popup.Show();
                                                        isPopUpActive = true;
                                                    }
                                                    // startImportingPackage does the work on the
                                                    // background thread, updateImportingProgress handles
                                                    // reported progress, and doneImportingPackage runs
                                                    // on completion.
                                                    BackgroundWorker worker = new BackgroundWorker();
                                                    worker.WorkerReportsProgress = true;
                                                    worker.DoWork += new DoWorkEventHandler(startImportingPackage);
                                                    worker.ProgressChanged += new ProgressChangedEventHandler(updateImportingProgress);
                                                    worker.WorkerReportsProgress = true;
                                                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneImportingPackage);

                                                    // The package's parent path reaches
                                                    // startImportingPackage as the DoWork argument.
                                                    worker.RunWorkerAsync(CurrentPackagePath);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The package folder was not found, typically because
                                            // its removable drive is not connected.
                                            MessageBoxResult result = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                        }
                                    }
                                }
                                else
                                {
                                    // Same flow as the PkgInfo branch above, used when no PkgInfo
                                    // file exists under the package path.
                                    if (Utils.CheckNetworkConnectivity(tMessage: true))
                                    {
                                        if (Directory.Exists(CurrentPackagePath + "\\" + CurrentPackageName))
                                        {
                                            if (importCount > 0)
                                            {
                                                if (!Utils.isPackageImported(CurrentPackagePath, CurrentPackageName))
                                                {
                                                    if (DB_Helper.getInstance().isPackageValidToOpen(CurrentPackageName, CurrentPackagePath))
                                                    {
                                                        if (Directory.Exists(Path.Combine(CurrentPackagePath, CurrentPackageName)))
                                                        {
                                                        }
                                                    }
                                                    isPopUpActive = false;
                                                    PopulatePackages();
                                                }
                                                else
                                                {
                                                    isPopUpActive = false;
                                                }
                                            }
                                            if (!DB_Helper.getInstance().isPackageValidToOpen(CurrentPackageName, CurrentPackagePath))
                                            {
                                                MessageBoxResult result = MessageBox.Show("Preparing application for the first time usage of '" + CurrentPackageName + "' package.\nIt may take few seconds/minutes and it cannot be cancelled.\n"
                                                    + "\nNote: If cancelled, The application may not behave properly.\nDo you want it to start now?", "Preparing Package", MessageBoxButton.YesNo);

                                                if (result == MessageBoxResult.Yes)
                                                {
                                                    popup = new PopUp();
                                                    popup.ProgressLable.Text = "Preparing the package for first time usage, this may take few seconds/minutes depending on your system configuration.";

                                                    if (!popup.IsActive)
                                                    {
                                                        popup.Owner = this;
                                                        enableCloseWindow = false;
                                                        popup.Show();
                                                        isPopUpActive = true;
                                                    }
                                                    BackgroundWorker worker = new BackgroundWorker();
                                                    worker.WorkerReportsProgress = true;
                                                    worker.DoWork += new DoWorkEventHandler(startImportingPackage);
                                                    worker.ProgressChanged += new ProgressChangedEventHandler(updateImportingProgress);
                                                    worker.WorkerReportsProgress = true;
                                                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneImportingPackage);

                                                    // As above, the parent path is the worker argument.
                                                    worker.RunWorkerAsync(CurrentPackagePath);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            MessageBoxResult result = MessageBox.Show("Please mount the drive and try again.", "Removable drive not found");
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Runs when today's UTC date is earlier than the app exit date.
                        Warning();
                    }
                }
            }
            catch (Exception ed)
            {
                // Any failure in the checks, dialogs or worker setup is logged and the window
                // stays as it is.
                Utils.LogFile(ed.Message, ed.ToString(), "");
            }
        }
    }
}
