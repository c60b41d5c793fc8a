using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Completion handler for the update-check worker: expects a dictionary with "status",
        /// "URL" and "message" keys, or null when the check produced nothing.
        /// </summary>
        void worker_CheckWindowsAppVersionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                // The check's progress window is closed before any dialog so that it does not sit
                // over the message boxes that follow.
                pb.Close();
                isPopUpActive = false;
                if (result != null)
                {
                    // Status is compared as the exact string "true", so any other value, including
                    // "True", shows the server's message instead.
                    if (result["status"].Equals("true"))
                    {
                        MessageBoxResult dlgResult = MessageBox.Show("There is an update available for this version. Do you want to download it now?", "Update Available", MessageBoxButton.YesNo);
                        if (dlgResult == MessageBoxResult.Yes)
                        {
                            // A WinForms folder picker is used; cancelling it ends the flow
                            // without downloading or writing anything.
                            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                            System.Windows.Forms.DialogResult dialogResult = folderBrowserDialog.ShowDialog();
                            if (!(dialogResult == System.Windows.Forms.DialogResult.Cancel))
                            {
                                string path = folderBrowserDialog.SelectedPath;
                                // Downloads always go into an SMP subfolder of the chosen folder,
                                // which is created if missing.
                                path = Path.Combine(path, "SMP");
                                if (!Directory.Exists(path))
                                {
                                    Directory.CreateDirectory(path);
                                }

                                Utils.Download utilDownload = new Utils.Download();
                                utilDownload.url = result["URL"];

                                // Path.GetFileName takes the last segment of the URL, so a URL
                                // ending in "/x/setup.msi" gives a destination of
                                // "<chosen>\SMP\setup.msi".
                                string Utilfilename = Path.GetFileName(result["URL"]);
                                utilDownload.destination = path + @"\" + Utilfilename;

                                // The popup is kept in a field so that the download completion
                                // handler can close it later.
                                popup = new PopUp();
                                popup.ProgressLable.Text = "Updates is being downloaded, This may take few minutes.";

                                if (!popup.IsActive)
                                {
                                    // Setting Owner before Show keeps the popup above this window
                                    // and ties it to this window's lifetime.
                                    popup.Owner = this;
                                    popup.Show();
                                    isPopUpActive = true;
                                }

                                // Create a background worker thread that ReportsProgress
                                // Hook up the Do and RunWorkerCompleted events
                                System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
                                worker.WorkerReportsProgress = true;
                                // RunWorkerAsync passes utilDownload to Utils.downloadFile as
                                // DoWorkEventArgs.Argument, which carries both the URL and the
                                // destination path.
                                worker.DoWork += new DoWorkEventHandler(Utils.downloadFile);
                                // Completion goes to worker_UpdateDownloadCompleted, which closes
                                // the popup, reports the result and shuts the application down.
                                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_UpdateDownloadCompleted);
                                // Start the background worker thread
                                worker.RunWorkerAsync(utilDownload);

                                // The install steps are written and shown while the download is
                                // still running on the worker thread.
                                string readmeText = "1. Once the download is finished, please exit from this application." + "\n"
                                               + "2. Open 'Control Panel' on you PC, select 'Programs' then 'Programs and Features'" + "\n" +
                                               "3. Select application 'SMP' and 'Uninstall'" + "\n" +
                                               "4. Once the application is completely uninstalled, install SMP (*.msi file) from given download location" + "\n\n" +
                                               "Note: You may need to login into the applcation, after update is done.";
                                string readmeFilename = Path.Combine(path, "ReadMe.txt");
                                if (!File.Exists(readmeFilename))
                                {
                                    File.Delete(readmeFilename);
                                }
                                // File.Create creates the file or truncates an existing one, and
                                // disposing the writer flushes and closes it.
                                using (StreamWriter write = new StreamWriter(File.Create(readmeFilename))) {
                                    write.WriteLine(readmeText);
                                }
                                MessageBox.Show(readmeText, "Update Procedure");
                            }
                        }
                    }
                    else
                    {
                        // Any status other than "true" shows the server-supplied "message" text as
                        // the dialog body.
                        MessageBoxResult dlgResult = MessageBox.Show(result["message"], "Update Not Available.");
                    }
                }
                else
                {
                    // A null result is the only case that produces this generic server-settings
                    // message.
                    MessageBox.Show("Something is gone wrong. Please check server settings and try again.", "Oops...");
                }
            }
            catch (Exception e1)
            {
                // Exceptions here, such as a missing dictionary key or a failure to create the
                // folder, are only logged and the user sees no dialog.
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }
        }


        /// <summary>
        /// Alternative download completion handler: instead of asking the user to reinstall by
        /// hand, it launches the downloaded file with the arguments "-s -v -qn" and then shuts the
        /// application down.
        /// </summary>
        void worker_UpdateDownloadCompleteds(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                isPopUpActive = false;
                // Setting enableCloseWindow allows the window to close again once the download has
                // finished.
                enableCloseWindow = true;
                if (popup != null && popup.IsActive)
                {
                    popup.Close();
                    popup = null;
                    isPopUpActive = false;
                }

                // The worker result is treated as the downloaded file's path; a null Result makes
                // ToString throw, and the catch below logs it.
                string result = e.Result.ToString();
                if (result != null && result.Trim().Length > 0)
                {
                    MessageBoxResult dlgResult = MessageBox.Show("Download Completed, Please click OK to Update the Application..", "Update", MessageBoxButton.OK);
                    string filename = Path.GetFileName(result);
                    string destination = result;
                    if (dlgResult == MessageBoxResult.OK)
                    {
                        // Path.Combine with a single element returns that element unchanged, so
                        // the process is started directly from the downloaded path.
                        string str = Path.Combine(new string[] { result });
                        Process.Start(str, "-s -v -qn");
                        // The application shuts down right after the launch so that the launched
                        // file runs without this process still open.
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    MessageBox.Show("Please select another directory location and try again.", "Unable to Complete");
                }
            }
            catch (Exception e1)
            {
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }
        }

        /// <summary>
        /// Handler wired up in worker_CheckWindowsAppVersionCompleted: it reports where the
        /// download landed, or asks for another folder, and shuts the application down in both
        /// cases.
        /// </summary>
        void worker_UpdateDownloadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                enableCloseWindow = true;
                if (popup != null && popup.IsActive)
                {
                    popup.Close();
                    popup = null;
                    isPopUpActive = false;
                }

                // A whitespace-only or empty result is treated as a failed download and leads to
                // the "select another directory" message.
                string result = e.Result.ToString();
                if (result != null && result.Trim().Length > 0)
                {
                    MessageBox.Show("Please start update procedure as displayed in 'ReadMe.txt' file. Download location is: " + result, "Download Complete");
                }
                else
                {
                    MessageBox.Show("Please select another directory location and try again.", "Unable to Complete");
                }
                // Shutdown is reached on success and on failure alike, so the user restarts the
                // application before retrying or installing.
                Application.Current.Shutdown();
            }
            catch (Exception e1)
            {
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }
        }

        /// <summary>
        /// Entry point for package copying: when DB_Helper holds unsuccessful copy records, it
        /// offers to resume them; otherwise it falls through to CopyPackage.
        /// </summary>
        public void MovePackage()
        {
            try
            {
                List<CopyStatus> copyPackages = new List<CopyStatus>();
                // The table check means a database without the copy status table yields an empty
                // list, and control then goes straight to CopyPackage.
                if (DB_Helper.getInstance().isTableExists(DB_Helper.TBL_COPY_STATUS)) {
                    copyPackages = DB_Helper.getInstance().GetUnsuccessfulCopyPackages(); 
                }
                List<string> availablePackages = new List<string>();

                if (copyPackages.Count > 0)
                {
                    string msg = "";
                    // Joins the package names with ", ", so the records A and B give the text "A,
                    // B".
                    for (int i = 0; i < copyPackages.Count; i++)
                    {
                        if (i == 0)
                        {
                            msg += copyPackages.ElementAt(i).packageName;
                        }
                        else
                        {
                            msg = msg + ", " + copyPackages.ElementAt(i).packageName;
                        }
                    }

                    // Yes resumes the copies, No opens CopyStatusDialog, and Cancel or closing the
                    // box runs the normal CopyPackage prompt.
                    MessageBoxResult result = MessageBox.Show(msg + " packages was/were not copied properly due to some reason, do you want to complete the copy operation.", "Complete Copy Progress", MessageBoxButton.YesNoCancel);
                    if (result == MessageBoxResult.Yes)
                    {
                        // DriveInfo.ToString returns the drive root, such as "E:\", so the
                        // MediaPath setting is appended to each removable drive's root.
                        var drives = System.IO.DriveInfo.GetDrives().Where(drive => drive.DriveType == System.IO.DriveType.Removable);
                        foreach (var item in drives)
                        {
                            DrivesClass dc = new DrivesClass();
                            dc.hasIt = System.IO.Directory.Exists(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath"));
                            if (dc.hasIt)
                            {
                                System.IO.DirectoryInfo rootDir = new System.IO.DirectoryInfo(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath"));
                                System.IO.DirectoryInfo[] dirs = rootDir.GetDirectories();
                                for (int j = 0; j < dirs.Length; j++)
                                {
                                    string packageDir = dirs[j].Name.ToString();
                                    // Folders whose names start with a dot are not treated as
                                    // packages.
                                    if (packageDir.StartsWith("."))
                                    {
                                        continue;
                                    }
                                    dc.name = dirs[j].Name.ToString();
                                    // The names from all removable drives go into one list, so a
                                    // package counts as available whichever drive holds it.
                                    availablePackages.Add(dc.name);
                                }
                            }
                        }

                        // Each recorded package is handled on its own, so several missing packages
                        // produce one "not available" message each.
                        foreach (CopyStatus cs in copyPackages)
                        {
                            if (availablePackages.Contains(cs.packageName))
                            {
                                // Drives are searched again to find the specific removable drive
                                // holding this package's folder.
                                var removableDrives = System.IO.DriveInfo.GetDrives().Where(drive => drive.DriveType == System.IO.DriveType.Removable);
                                foreach (var item1 in removableDrives)
                                {
                                    DrivesClass dc = new DrivesClass();
                                    dc.hasIt = System.IO.Directory.Exists(item1.ToString() + ConfigurationManager.AppSettings.Get("MediaPath") + "\\" + cs.packageName);
                                    if (dc.hasIt)
                                    {
                                        // The copy status record is removed before the copy is
                                        // attempted, so this package is not offered again on the
                                        // next start.
                                        DB_Helper.getInstance().DeleteCopyStatus(cs.packageName);

                                        dc.name = cs.packageName;

                                        // CheckIfPackageExists returns the fixed-drive parent
                                        // folder that already holds a package of this name, or ""
                                        // when none does.
                                        String tempInternalDriveName = CheckIfPackageExists(dc.name);
                                        if (tempInternalDriveName != "")
                                        {

                                            // Matching creation times of the removable and
                                            // internal folders are taken to mean the same package
                                            // is already copied; different times mean a different
                                            // package with the same name.
                                            DateTime removableDriveCreationDay = Directory.GetCreationTime(item1.ToString() + ConfigurationManager.AppSettings.Get("MediaPath") + "\\" + dc.name);
                                            DateTime internalDriveCreationDay = Directory.GetCreationTime(tempInternalDriveName + @"\" + dc.name);
                                            if (removableDriveCreationDay.Equals(internalDriveCreationDay))
                                            {
                                                MessageBox.Show("Package with " + dc.name + " name exists", "Package Exists");
                                            }
                                            else
                                            {
                                                MessageBoxResult Packageresult = MessageBox.Show("Since package with same name is already available in this drive, package cannot copied.", "Package Cannot be Copied", MessageBoxButton.YesNo, MessageBoxImage.Error);
                                            }
                                        }
                                        else
                                        {
                                            // DrivesWindow is opened modally with the removable
                                            // drive root; after it closes, the window is closed
                                            // and the application is shut down so the drive can be
                                            // unmounted.
                                            DrivesWindow detachWindow = new DrivesWindow(item1.ToString());
                                            detachWindow.Owner = this;
                                            if (detachWindow != null)
                                            {
                                                detachWindow.ShowDialog();
                                            }

                                            MessageBox.Show("Unmount the removable drive and start the application.\n\nNote: If copy is unsuccessful, please mount the media and try to copy the package again.", "Done");
                                            this.Close();
                                            Application.Current.Shutdown();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Package(s) not available to complete copy operation, please mount the media and restart the application.", "Package Not Available");
                            }
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        // No shows the CopyStatusDialog modally instead of copying.
                        CopyStatusDialog copyStatus = new CopyStatusDialog();
                        copyStatus.Owner = this;
                        copyStatus.ShowDialog();
                    }
                    else
                    {
                        CopyPackage();
                    }
                }
                else
                {
                    // With no unfinished copies recorded, the normal first-time copy prompt runs.
                    CopyPackage();
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }


        /// <summary>
        /// Offers to copy the package on each removable drive that has the MediaPath folder to a
        /// fixed drive, asking only while Count equals 1.
        /// </summary>
        void CopyPackage()
        {
            try
            {
                var drives = System.IO.DriveInfo.GetDrives().Where(drive => drive.DriveType == System.IO.DriveType.Removable);
                foreach (var item in drives)
                {
                    DrivesClass dc = new DrivesClass();
                    dc.hasIt = System.IO.Directory.Exists(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath"));
                    if (dc.hasIt)                     {
                        // The size of all files under the media folder is shown as the required
                        // space; for example, 1536 bytes is displayed as "1.5KB".
                        string displaySize = BytesToString(GetDirectorySize(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath")));
                        System.IO.DirectoryInfo rootDir = new System.IO.DirectoryInfo(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath"));
                        System.IO.DirectoryInfo[] dirs = rootDir.GetDirectories();
                        // The loop overwrites dc.name, so when several non-dot folders exist, the
                        // last one returned by GetDirectories is the package named in the prompt.
                        for (int i = 0; i < dirs.Length; i++)
                        {
                            string packageDir = dirs[i].Name.ToString();
                            if (packageDir.StartsWith("."))
                            {
                                continue;
                            }
                            dc.name = dirs[i].Name.ToString();
                        }
                        //checking CountIndicator if only once the MessageBox should be prompted
                        if (Count == 1)
                        {
                            // This prompt appears only while Count is 1; the Count++ after a Yes
                            // answer stops it for later drives and later calls.
                            MessageBoxResult result = MessageBox.Show("Performance will be improved drastically if the package is copied to internal drive from removable drive, do you want to copy it now?" + "\n\n" +
                                "Package Name :" + dc.name + "\n" +
                                "Required space on drive is " + displaySize, "Improve Performance",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                            {
                                // The same existence and creation-time logic as in MovePackage
                                // decides between the "exists" message, the "cannot copy" message
                                // and opening DrivesWindow.
                                string tempInternalDriveName = CheckIfPackageExists(dc.name);
                                if (tempInternalDriveName != "")
                                {
                                    DateTime removableDriveCreationDay = Directory.GetCreationTime(item.ToString() + ConfigurationManager.AppSettings.Get("MediaPath") + "\\" + dc.name);
                                    DateTime internalDriveCreationDay = Directory.GetCreationTime(tempInternalDriveName + @"\" + dc.name);
                                    if (removableDriveCreationDay.Equals(internalDriveCreationDay))
                                    {
                                        MessageBox.Show("Package with " + dc.name + " name exists", "Package Exists");
                                    }
                                    else
                                    {
                                        MessageBoxResult Packageresult = MessageBox.Show("Since package with same name is already available in this drive, package cannot copied.", "Package Cannot be Copied", MessageBoxButton.YesNo, MessageBoxImage.Error);
                                    }
                                }
                                else
                                {
                                    // For a package not found on any fixed drive, the copy is
                                    // handed to DrivesWindow for this drive's root, and the
                                    // application is then closed.
                                    DrivesWindow detachWindow = new DrivesWindow(item.ToString());
                                    detachWindow.Owner = this;
                                    if (detachWindow != null)
                                    {
                                        detachWindow.ShowDialog();
                                    }

                                    MessageBox.Show("Unmount the removable drive and start the application.\n\nNote: If copy is unsuccessful, please mount the media and try to copy the package again.", "Done");
                                    this.Close();
                                    Application.Current.Shutdown();
                                }
                                // Count is raised after any Yes answer, including the "already
                                // exists" branches.
                                Count++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }

        /// <summary>
        /// Progress handler for the copy worker: it mirrors ProgressPercentage (0–100) into the
        /// popup's progress bar, and an exception, for example from a null popup, is only logged.
        /// </summary>
        void updateCopyingProgress(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                popup.prgTest.Value = (double)e.ProgressPercentage;
            }
            catch (Exception e1)
            {
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }

        }

        /// <summary>
        /// Copy worker completion handler: it clears the progress flags, tells the user to unmount
        /// the drive, and closes both the window and the application.
        /// </summary>
        void Bgw_CopyPackageToInternalDrive_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                pb.Close();
                isPopUpActive = false;
                IsProgressbarActive = false;
                MessageBox.Show("Unmount the removable drive and start the application.\n\nNote: If copy is unsuccessful, please mount the media and try to copy the package again.", "Done");
                this.Close();
                Application.Current.Shutdown();
            }
            catch (Exception e1)
            {
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }
        }

        /// <summary>
        /// Returns the total byte size of every file under folderPath, subfolders included; an
        /// empty tree gives 0.
        /// </summary>
        static long GetDirectorySize(string folderPath)
        {
            DirectoryInfo di = new DirectoryInfo(folderPath);
            // EnumerateFiles streams the files lazily while Sum adds up their Length values as
            // long integers.
            return di.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);
        }

        /// <summary>
        /// Searches each ready fixed drive for MediaPathParent and returns the first subfolder of
        /// it that contains a folder with the given name, or "" when there is no match or an error
        /// occurs.
        /// </summary>
        private string CheckIfPackageExists(string name)
        {
            try
            {
                // Drives that are not ready are filtered out before any directory call is made on
                // them.
                var internalDrives = System.IO.DriveInfo.GetDrives().Where(drives1 => drives1.IsReady && drives1.DriveType == System.IO.DriveType.Fixed);
                foreach (var item in internalDrives)
                {
                    String packageParentFolder = ConfigurationManager.AppSettings.Get("MediaPathParent");
                    if (System.IO.Directory.Exists(item.ToString() + packageParentFolder))
                    {
                        var packageSubFolders = Directory.GetDirectories(item.ToString() + packageParentFolder);
                        foreach (var package in packageSubFolders)
                        {
                            // The returned value is the parent subfolder, not the package folder
                            // itself, so callers append "\" + name to reach the package.
                            if (Directory.Exists(package + @"\" + name))
                            {
                                return package;
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
            // Reached only after an exception has been logged, so callers cannot tell a failure
            // from a missing package.
            return "";
        }

        /// <summary>
        /// Counts clock-mismatch warnings in the registry value "c" under RegSubkey: the first call
        /// stores 1, the second stores 2, and from the third call on the application is shown as
        /// locked and miUnlockApp is enabled.
        /// </summary>
        private void Warning()
        {
            try
            {
                //warning for user as System Clock is changed.
                string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                // OpenSubKey with write access returns the existing key; CreateSubKey below opens
                // the same subkey, creating it when needed, and is used for writing.
                RegistryKey currentUserRegSubkey = Registry.CurrentUser.OpenSubKey(regSubkey, true);
                int count = 0;
                RegistryKey rKey = Registry.CurrentUser.CreateSubKey(regSubkey);
                string val = "c";
                // Registry.GetValue takes the full key name, which RegistryKey.ToString supplies
                // as "HKEY_CURRENT_USER\...", and returns null when the value "c" is absent.
                if (Registry.GetValue(currentUserRegSubkey.ToString(), val, null) == null)
                {
                    // First warning: the counter starts at 1.
                    rKey.SetValue(val, 1);
                    rKey.Close();
                    string msg = "Seems your system date & time is not set correctly." + "\n" + "To resolve this, please follow as below - " + "\n\n" +
                        "1. Close this app " + "\n" + "2. Set Correct Time Zone, Date & Time in Windows.  " + "\n" + "3. Ensure that Day light Saving is enable in case it is applicable " + "\n" + "4. Restart the app and click on package to access it." + "\n\n" +
                        "Note: You will have only 2 chances to correctly set it, after that" + "\n" + "application will be locked";
                    MessageBoxResult Packageresult = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    if (Packageresult == MessageBoxResult.OK)
                    {
                        return;
                    }
                }
                else
                {
                    // The counter is read back as a number; a stored value of 2 or more means the
                    // warnings have been used up.
                    count = Convert.ToInt16(rKey.GetValue("c"));
                    if (count > 1)
                    {
                        // Enabling miUnlockApp lets the user start the server-time unlock, whose
                        // handler deletes "c" on success.
                        miUnlockApp.IsEnabled = true;
                        string msg = "Your application is locked as we could not verify your system date time. " + "\n" + "To resolve this, please follow as below - " + "\n\n" +
                        "1. Make sure your device is connected to internet " + "\n" + "2. Set Correct Time Zone, Date & Time in Windows." +
                        "  " + "\n" + "3. Ensure that Day light Saving is enable in case it is applicable " + "\n" +
                        "4. Select 'App' menu and click on Unlock app " + "\n" + "5. Click on package." + "\n\n" + "If still the same problem persists, to resolve it " + "\n" +
                        "1. Repeat above steps with 'Time Zone' temporarily set to" + "\n" + "'UTC+5:30 Chennai, Kolkata, Mumbai, New Delhi' and contact us";
                        MessageBoxResult Packageresult = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                        if (Packageresult == MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    else
                    {
                        count++;
                        // Trace: a stored 1 is read as count 1, the pre-increment makes it 2, and
                        // the post-increment writes that 2, so the next call takes the locked
                        // branch.
                        rKey.SetValue(val, count++);
                        rKey.Close();
                        string msg = "Seems your system date & time is not set correctly." + "\n" + "To resolve this, please follow as below - " + "\n\n" +
                        "1. Close this app " + "\n" + "2. Set Correct Time Zone, Date & Time in Windows.  " + "\n" + "3. Ensure that Day light Saving is enable in case it is applicable " + "\n" + "4. Restart the app and click on package to access it." + "\n\n" +
                        "Note: You will have only 2 chances to correctly set it, after that" + "\n" + "application will be locked";
                        MessageBoxResult Packageresult = MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        if (Packageresult == MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString(), "");
            }
        }

        /// <summary>
        /// Formats a byte count with a 1024-based unit suffix rounded to one decimal place, keeping
        /// the sign of the input.
        /// </summary>
        static string BytesToString(long byteCount)
        {
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB" }; //Longs run out around EB
            // Zero is handled first because Math.Log(0) is negative infinity and would give an
            // invalid index.
            if (byteCount == 0)
                return "0" + suf[0];
            long bytes = Math.Abs(byteCount);
            // The floor of log base 1024 selects the unit; for 1536 this is floor(1.058) = 1,
            // which is KB.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            // Trace: 1536 / 1024 = 1.5, and multiplying by the sign gives "1.5KB"; for -2048 it
            // gives "-2KB".
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * num).ToString() + suf[place];
        }

        /// <summary>
        /// Completion handler for unlocking: if the server's date matches today's UTC date, it
        /// refreshes the stored timestamps, deletes the warning counter and disables miUnlockApp;
        /// otherwise the lock stays.
        /// </summary>
        void worker_GetServerDateTimeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                pb.Close();
                isPopUpActive = false;
                if (result != null)
                {
                    try
                    {
                        string serverDateTime = result["dateTime"].ToString();
                        // The server string is parsed with the invariant culture in the exact form
                        // of month and day without leading zeros, a 12-hour clock and an AM/PM
                        // designator, whatever the local culture is.
                        DateTime dateTime = DateTime.ParseExact(serverDateTime, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                        // The parsed time is treated as India Standard Time and converted to the
                        // machine's local zone before any comparison.
                        dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                        // Only calendar dates in UTC are compared, so a clock that is off by hours
                        // within the same UTC day still passes.
                        if (TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date == DateTime.UtcNow.Date)
                        {
                            string regSubkey = ConfigurationManager.AppSettings.Get("RegSubkey");
                            RegistryKey currentUserRegSubkey = Registry.CurrentUser.OpenSubKey(regSubkey, true);

                            RegistryKey rKey = Registry.CurrentUser.CreateSubKey(regSubkey);
                            String val = "ApExdt";
                            // When ApExdt is absent, both IntAcessDt and ApExdt are set to the
                            // server time; otherwise ApExdt is replaced with the local time now.
                            if (Registry.GetValue(currentUserRegSubkey.ToString(), val, null) == null)
                            {
                                string regSubkeyKeyVal = ConfigurationManager.AppSettings.Get("RegSubkey");
                                RegistryKey rSubkeyVal = Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);

                                // In a custom format, "/" becomes the current culture's date
                                // separator, so replacing "-" with "/" normalises the text to the
                                // form that ParseExact reads back.
                                rSubkeyVal.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                rSubkeyVal.Close();
                                Microsoft.Win32.RegistryKey rKeyValave = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);
                                rKeyValave.SetValue("ApExdt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                rKeyValave.Close();
                            }
                            else
                            {
                                rKey.DeleteValue("ApExdt");
                                rKey.SetValue("ApExdt", Utils.Encrypt(System.DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                                rKey.Close();
                            }

                            RegistryKey mRegkey = Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                            string keyVal = "c";
                            // Deleting "c" resets the Warning counter, so a later mismatch starts
                            // again with two warnings.
                            if (Registry.GetValue(currentUserRegSubkey.ToString(), keyVal, null) == null)
                            {

                            }
                            else
                            {
                                mRegkey.DeleteValue("c");
                                mRegkey.Close();
                            }
                            System.Windows.MessageBox.Show("Application is unlocked, please do not change the system date as the application is dependent on system date time." + "\n\n" + "You can disconnect internet.", "Application UnLocked", MessageBoxButton.OK, MessageBoxImage.Information);
                            miUnlockApp.IsEnabled = false;
                        }
                        else
                        {
                            MessageBoxResult result1 = MessageBox.Show("Application is still locked, change the system date to current and try to unlock the application or contact the concerned representative.", "Application Locked", MessageBoxButton.OK, MessageBoxImage.Error);
                            if (result1 == MessageBoxResult.OK)
                            {
                                return;
                            }
                        }
                    }
                    catch (FormatException p)
                    {
                        // A server time that does not match the expected format is reported to the
                        // user here, and no registry value is changed.
                        System.Windows.MessageBox.Show("Please change the system date format to (d/M/MM/dd/yyyy)/(M/MM/dd)/(yyyy/d/M/dd/MM) and relaunch the application.");
                        return;

                    }
                }
            }
            catch (Exception e1)
            {
                Utils.LogFile(e1.Message, e1.ToString(), "");
            }
        }

        /// <summary>
        /// Server-time completion handler that always records the timestamps and continues with
        /// CheckDateAndProceed, with no date comparison; only a FormatException is caught, and
        /// other exceptions leave the handler.
        /// </summary>
        void worker_GetServerDateTimeCompleted1(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
            pb.Close();
            isPopUpActive = false;
            if (result != null)
            {
                try
                {
                    string serverDateTime = result["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(serverDateTime, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);                  

                    string regSubkeyKeyVal = ConfigurationManager.AppSettings.Get("RegSubkey");
                    RegistryKey rSubkeyVal = Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);

                    rSubkeyVal.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    rSubkeyVal.Close();
                    Microsoft.Win32.RegistryKey rKeyValave = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);
                    // ApExdt receives the local clock time, while IntAcessDt receives the
                    // converted server time.
                    rKeyValave.SetValue("ApExdt", Utils.Encrypt(System.DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    rKeyValave.Close();

                    // Receives the server time, the local time now and the current package name.
                    CheckDateAndProceed(dateTime, System.DateTime.Now, CurrentPackageName);
                }
                catch (FormatException p)
                {
                    // A parse failure is only logged, so no package is opened and no dialog is
                    // shown.
                    Utils.LogFile("System.FormatException", "worker_GetServerDateTimeCompleted1", "");
                }
            }
        }

        /// <summary>
        /// Server-time completion handler that records IntAcessDt and proceeds only when the
        /// server's UTC date equals the machine's UTC date; otherwise Warning counts another
        /// attempt.
        /// </summary>
        void worker_GetServerDateTimeCompleted2(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
            pb.Close();
            isPopUpActive = false;
            if (result != null)
            {
                try
                {
                    string serverDateTime = result["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(serverDateTime, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                    string regSubkeyKeyVal = ConfigurationManager.AppSettings.Get("RegSubkey");
                    RegistryKey rSubkeyVal = Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);

                    rSubkeyVal.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    rSubkeyVal.Close();
                    //validating if date is equal or not
                    if (TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date == DateTime.UtcNow.Date)
                    {
                        // ApExdt is not written in this handler; only IntAcessDt is updated before
                        // proceeding.
                        CheckDateAndProceed(dateTime, System.DateTime.Now, CurrentPackageName);
                    }
                    else
                    {
                        //calling warning method 
                        Warning();
                    }
                }
                catch (FormatException p)
                {
                    Utils.LogFile("System.FormatException", "worker_GetServerDateTimeCompleted2", "");
                }
            }
        }

        /// <summary>
        /// Server-time completion handler that checks the stored ApExdt against the server time,
        /// moves ApExdt forward when the UTC day has advanced, and passes the previously stored
        /// ApExdt to CheckDateAndProceed.
        /// </summary>
        void worker_GetServerDateTimeCompleted3(object sender, RunWorkerCompletedEventArgs e)
        {
            Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
            pb.Close();
            isPopUpActive = false;
            if (result != null)
            {
                try
                {
                    string serverDateTime = result["dateTime"].ToString();
                    DateTime dateTime = DateTime.ParseExact(serverDateTime, "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    dateTime = TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.FindSystemTimeZoneById("India Standard Time"), TimeZoneInfo.Local);

                    string regSubkeyKeyVal = ConfigurationManager.AppSettings.Get("RegSubkey");
                    RegistryKey rSubkeyVal = Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);

                    rSubkeyVal.SetValue("IntAcessDt", Utils.Encrypt(dateTime.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                    rSubkeyVal.Close();
                    // The subkey is reopened because the previous handle was closed after
                    // IntAcessDt was written.
                    rSubkeyVal = Registry.CurrentUser.CreateSubKey(regSubkeyKeyVal);
                    // added to rectify the UTC time mishmash, client machine date is greater than UTC time
                    System.DateTime RegDate = System.DateTime.ParseExact(Utils.Decrypt(rSubkeyVal.GetValue("ApExdt").ToString().Replace("-", "/").Trim()), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    // If the server's UTC date is later than the stored ApExdt date, the stale
                    // ApExdt value is deleted.
                    if (TimeZoneInfo.ConvertTimeToUtc(dateTime, TimeZoneInfo.Local).Date > TimeZoneInfo.ConvertTimeToUtc(RegDate, TimeZoneInfo.Local).Date)
                    {
                        rSubkeyVal.DeleteValue("ApExdt");
                        rSubkeyVal.Close();
                    }

                    RegistryKey rKey = Registry.CurrentUser.CreateSubKey(ConfigurationManager.AppSettings.Get("RegSubkey"));
                    // ApExdt is read through a fresh handle; RegApExdt keeps this value even when
                    // the registry is updated just below.
                    System.DateTime RegApExdt = System.DateTime.ParseExact(Utils.Decrypt(rKey.GetValue("ApExdt").ToString().Replace("-", "/").Trim()), "M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
                    // ApExdt is overwritten with the local time now only when today's UTC date is
                    // later than the stored date, so it never moves backwards here.
                    if (DateTime.UtcNow.Date > TimeZoneInfo.ConvertTimeToUtc(RegApExdt, TimeZoneInfo.Local).Date)
                    {
                        rKey.SetValue("ApExdt", Utils.Encrypt(System.DateTime.Now.ToString("M/d/yyyy h:mm:ss tt").Replace("-", "/").Trim()));
                        rKey.Close();

                    }
                    // The value passed is the ApExdt read before any update in this handler, not
                    // the newly written time.
                    CheckDateAndProceed(dateTime, RegApExdt, CurrentPackageName);
                }
                catch (FormatException p)
                {
                    Utils.LogFile("System.FormatException", "worker_GetServerDateTimeCompleted3", "");
                }
            }
        }

        /// <summary>
        /// Walks a backslash-separated path and creates each missing folder; the last segment is a
        /// file when isFile is set, created empty only if isCreateFile is also set. It returns
        /// false on any exception.
        /// </summary>
        private bool CreateFile(string filPath, bool isFile, bool isCreateFile = false)
        {
            try
            {
                // For "C:\A\b.txt" with isFile set, the segments are "C:", "A" and "b.txt", and
                // the path is built up as "C:", "C:\A" and "C:\A\b.txt".
                string[] arrayFolders = filPath.Split('\\');
                string CurrFolder = "";
                int i = 0;
                for (; i < arrayFolders.Count(); i++)
                {
                    CurrFolder += (i == 0 ? "" : "\\") + arrayFolders[i];
                    if (isFile && i == arrayFolders.Count() - 1)
                    {
                        // File.Create returns an open stream, so it is disposed at once to release
                        // the new file.
                        if (!File.Exists(CurrFolder) & isCreateFile) File.Create(CurrFolder).Dispose();
                    }
                    else
                    {
                        // Each prefix, including the drive segment, is checked with
                        // Directory.Exists before CreateDirectory is called.
                        if (!Directory.Exists(CurrFolder)) Directory.CreateDirectory(CurrFolder);
                    }

                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure while creating folders or the file gives false, and no exception
                // reaches the caller.
                return false;
            }
        }
    }
}
