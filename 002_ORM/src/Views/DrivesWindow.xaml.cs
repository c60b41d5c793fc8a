using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for DrivesWindow.xaml: copies the packages of a removable drive (its
    /// App.config MediaPath folder) to the same place on the internal drive the student picks, so
    /// that they play faster (Adapter.MovePackage). While a package is being copied it is recorded
    /// in the copy status table; a copy that does not finish stays there, and MovePackage offers to
    /// complete it on the next start.
    /// </summary>
    public partial class DrivesWindow : Window
    {
        public class DriveItem
        {
            public string Root { get; set; }
            public long FreeSpace { get; set; }
            public string Description { get; set; }
        }

        private readonly string sourceMediaPath;
        private readonly string mediaPath;
        private long requiredSpace;
        private bool copying;

        public DrivesWindow(string removableDrive)
        {
            InitializeComponent();
            try
            {
                mediaPath = ConfigurationManager.AppSettings.Get("MediaPath");
                sourceMediaPath = Path.Combine(removableDrive, mediaPath);
                requiredSpace = Directory.Exists(sourceMediaPath)
                    ? new DirectoryInfo(sourceMediaPath).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
                    : 0;

                lblSource.Text = "Select the internal drive to copy the package(s) of " + removableDrive
                    + " to.\nRequired space on drive is " + SizeText(requiredSpace) + ".";

                List<DriveItem> drives = DriveInfo.GetDrives()
                    .Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                    .Select(d => new DriveItem
                    {
                        Root = d.RootDirectory.FullName,
                        FreeSpace = d.AvailableFreeSpace,
                        Description = d.Name + "  (" + SizeText(d.AvailableFreeSpace) + " free)",
                    })
                    .ToList();
                lbDrives.ItemsSource = drives;
                if (drives.Count > 0)
                    lbDrives.SelectedIndex = 0;
                else
                {
                    lblStatus.Text = "No internal drive found.";
                    btnCopy.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private static string SizeText(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return Math.Round(size, 1) + " " + units[unit];
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DriveItem drive = lbDrives.SelectedItem as DriveItem;
                if (drive == null)
                {
                    MessageBox.Show("Please select a drive.", "Copy Package");
                    return;
                }
                if (!Directory.Exists(sourceMediaPath))
                {
                    MessageBox.Show("Package(s) not available to copy, please mount the media and try again.", "Package Not Available");
                    return;
                }
                // the packages already in place on the drive are kept, not copied again
                long neededSpace = requiredSpace - new DirectoryInfo(sourceMediaPath).GetDirectories()
                    .Where(d => !d.Name.StartsWith(".") && Directory.Exists(Path.Combine(drive.Root, mediaPath, d.Name)))
                    .Sum(d => d.EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length));
                if (drive.FreeSpace <= neededSpace)
                {
                    MessageBox.Show("There is not enough space on drive " + drive.Root + ".\nRequired space on drive is " + SizeText(neededSpace) + ".", "Not Enough Space");
                    return;
                }

                string destinationMediaPath = Path.Combine(drive.Root, mediaPath);
                copying = true;
                btnCopy.IsEnabled = false;
                btnCancel.IsEnabled = false;
                lbDrives.IsEnabled = false;
                pbCopy.Visibility = Visibility.Visible;
                lblStatus.Text = "Copying package(s).. Please wait..";

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.DoWork += (a, b) => CopyPackages(worker, sourceMediaPath, destinationMediaPath, neededSpace);
                worker.ProgressChanged += (a, b) => pbCopy.Value = b.ProgressPercentage;
                worker.RunWorkerCompleted += (a, b) =>
                {
                    copying = false;
                    if (b.Error != null)
                    {
                        Utils.LogFile(b.Error.Message, b.Error.ToString(), "");
                        MessageBox.Show("Package(s) could not be copied completely.\n" + b.Error.Message, "Copy Failed");
                    }
                    Close();
                };
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                copying = false;
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        // Copies the media folder: each package folder under a copy status record that is removed
        // once the folder is copied, then the package's other files and dot-folders. A package is
        // copied into a dot-folder beside its place and moved there when complete, with the source
        // folder's creation time (the start compares the two); one already in place is kept.
        private static void CopyPackages(BackgroundWorker worker, string source, string destination, long totalBytes)
        {
            long copiedBytes = 0;
            Directory.CreateDirectory(destination);
            DirectoryInfo sourceDir = new DirectoryInfo(source);

            foreach (DirectoryInfo folder in sourceDir.GetDirectories())
            {
                bool isPackage = !folder.Name.StartsWith(".");
                string target = Path.Combine(destination, folder.Name);
                string copyTarget = isPackage ? Path.Combine(destination, ".copying_" + folder.Name) : target;
                if (isPackage && Directory.Exists(target))
                    continue;
                if (isPackage && !DB_Helper.getInstance().isPackageNameExistsUnSuccessfulCopy(folder.Name))
                    DB_Helper.getInstance().AddCopyStatus(new CopyStatus(folder.Name, destination, 0));
                if (isPackage && Directory.Exists(copyTarget))
                    Directory.Delete(copyTarget, true);

                CopyFolder(worker, folder, copyTarget, ref copiedBytes, totalBytes);

                if (isPackage)
                {
                    Directory.Move(copyTarget, target);
                    Directory.SetCreationTime(target, folder.CreationTime);
                    DB_Helper.getInstance().DeleteCopyStatus(folder.Name);
                }
            }
            foreach (FileInfo file in sourceDir.GetFiles())
                CopyFile(worker, file, Path.Combine(destination, file.Name), ref copiedBytes, totalBytes);
        }

        private static void CopyFolder(BackgroundWorker worker, DirectoryInfo source, string destination, ref long copiedBytes, long totalBytes)
        {
            Directory.CreateDirectory(destination);
            foreach (FileInfo file in source.GetFiles())
                CopyFile(worker, file, Path.Combine(destination, file.Name), ref copiedBytes, totalBytes);
            foreach (DirectoryInfo sub in source.GetDirectories())
                CopyFolder(worker, sub, Path.Combine(destination, sub.Name), ref copiedBytes, totalBytes);
        }

        private static void CopyFile(BackgroundWorker worker, FileInfo file, string destination, ref long copiedBytes, long totalBytes)
        {
            file.CopyTo(destination, true);
            copiedBytes += file.Length;
            if (totalBytes > 0)
                worker.ReportProgress((int)Math.Min(100, copiedBytes * 100 / totalBytes));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (copying)
            {
                e.Cancel = true;
                MessageBox.Show("Please wait until the package(s) are copied.", "Copying Package");
            }
        }
    }
}
