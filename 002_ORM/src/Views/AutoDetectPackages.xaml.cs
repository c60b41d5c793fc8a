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
    /// Interaction logic for AutoDetectPackages.xaml: looks for package folders below the root of
    /// the drives (the dashboard already finds those at a drive's root) and adds the locations the
    /// student selects to the package paths (DB_Helper.addPackagePath), so that the dashboard lists
    /// their packages for import. When it added one it sets the Application resource
    /// "Adapter.fnRefresh", which makes the dashboard refresh when this dialog closes.
    /// </summary>
    public partial class AutoDetectPackages : Window
    {
        // How deep below a drive's root the folder holding the package folder may be.
        private const int MaxSearchDepth = 4;

        private static readonly string[] skippedFolderNames = { "Windows", "Program Files", "Program Files (x86)", "ProgramData" };

        public class FoundLocation
        {
            public string Path { get; set; }
            public string Packages { get; set; }
            public bool IsSelected { get; set; }
        }

        private BackgroundWorker searchWorker;

        public AutoDetectPackages()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                searchWorker = new BackgroundWorker();
                searchWorker.WorkerSupportsCancellation = true;
                searchWorker.DoWork += (a, b) => b.Result = FindPackageLocations(searchWorker);
                searchWorker.RunWorkerCompleted += searchWorker_RunWorkerCompleted;
                searchWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void searchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                searchWorker = null;
                pbSearching.Visibility = Visibility.Collapsed;
                if (e.Error != null)
                {
                    Utils.LogFile(e.Error.Message, e.Error.ToString(), "");
                    lblStatus.Text = "Some error occurred while searching the drives for packages.";
                    return;
                }
                if (e.Cancelled || e.Result == null)
                    return;

                List<FoundLocation> found = (List<FoundLocation>)e.Result;
                lbFoundLocations.ItemsSource = found;
                btnAdd.IsEnabled = found.Count > 0;
                lblStatus.Text = found.Count > 0
                    ? "Packages found at " + found.Count + " location(s). Select the ones to add and click 'Add Selected'."
                    : "No new packages found on the drives. Select a package using 'Browse Main Package' and pointing to shield_content(DND) directory.";
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        // Folders that hold the package parent folder (App.config MediaPathParentNew with
        // MediaPathNew folders in it, or MediaPathParent with media* folders), the form in which
        // the dashboard reads the package paths.
        private static List<FoundLocation> FindPackageLocations(BackgroundWorker worker)
        {
            string mediaPathParent = ConfigurationManager.AppSettings.Get("MediaPathParent");
            string mediaPathParentNew = ConfigurationManager.AppSettings.Get("MediaPathParentNew");
            string mediaPathNew = ConfigurationManager.AppSettings.Get("MediaPathNew");

            HashSet<string> knownPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            List<TBL_PACKAGE_PATHS> packagePaths = DB_Helper.getInstance().getPackagePaths();
            if (packagePaths != null)
                foreach (TBL_PACKAGE_PATHS p in packagePaths)
                    knownPaths.Add(NormalizePath(p.Path));

            List<FoundLocation> found = new List<FoundLocation>();
            IEnumerable<DriveInfo> drives = DriveInfo.GetDrives().Where(d => d.IsReady
                && (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable || d.DriveType == DriveType.CDRom));

            foreach (DriveInfo drive in drives)
            {
                Queue<KeyValuePair<string, int>> folders = new Queue<KeyValuePair<string, int>>();
                foreach (string sub in SubFolders(drive.RootDirectory.FullName))
                    folders.Enqueue(new KeyValuePair<string, int>(sub, 1));

                while (folders.Count > 0)
                {
                    if (worker.CancellationPending)
                        return null;

                    KeyValuePair<string, int> folder = folders.Dequeue();
                    List<string> mediaFolders = new List<string>();
                    AddMediaFolders(mediaFolders, folder.Key, mediaPathParentNew, mediaPathNew);
                    AddMediaFolders(mediaFolders, folder.Key, mediaPathParent, "media*");

                    if (mediaFolders.Count > 0)
                    {
                        List<string> packages = new List<string>();
                        foreach (string mediaFolder in mediaFolders)
                            foreach (string package in SubFolders(mediaFolder))
                                packages.Add(Path.GetFileName(package));

                        if (packages.Count > 0 && !knownPaths.Contains(NormalizePath(folder.Key)))
                        {
                            found.Add(new FoundLocation
                            {
                                Path = folder.Key,
                                Packages = string.Join(", ", packages.Distinct(StringComparer.OrdinalIgnoreCase)),
                                IsSelected = true,
                            });
                        }
                        continue;   // no packages inside packages
                    }

                    if (folder.Value < MaxSearchDepth)
                        foreach (string sub in SubFolders(folder.Key))
                            folders.Enqueue(new KeyValuePair<string, int>(sub, folder.Value + 1));
                }
            }
            return found;
        }

        private static void AddMediaFolders(List<string> mediaFolders, string folder, string parentName, string mediaPattern)
        {
            if (string.IsNullOrEmpty(mediaPattern))
                return;
            try
            {
                string parent = Path.Combine(folder, parentName ?? "");   // an empty parent: the folder itself, as PopulatePackages reads it
                if (Directory.Exists(parent))
                    mediaFolders.AddRange(Directory.GetDirectories(parent, mediaPattern));
            }
            catch (Exception)
            {
                // unreadable folder
            }
        }

        // Sub-folders worth searching: not hidden or system ones, not dot-folders, not Windows' own.
        private static IEnumerable<string> SubFolders(string folder)
        {
            DirectoryInfo[] subs;
            try
            {
                subs = new DirectoryInfo(folder).GetDirectories();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
            return subs
                .Where(d => (d.Attributes & (FileAttributes.Hidden | FileAttributes.System | FileAttributes.ReparsePoint)) == 0
                    && !d.Name.StartsWith(".")
                    && !d.Name.StartsWith("$")
                    && !skippedFolderNames.Contains(d.Name, StringComparer.OrdinalIgnoreCase))
                .Select(d => d.FullName)
                .ToList();
        }

        private static string NormalizePath(string path)
        {
            try
            {
                return Path.GetFullPath(path ?? "").TrimEnd('\\', '/');
            }
            catch (Exception)
            {
                return (path ?? "").TrimEnd('\\', '/');
            }
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<FoundLocation> found = lbFoundLocations.ItemsSource as List<FoundLocation>;
                if (found == null)
                    return;
                int added = 0;
                foreach (FoundLocation location in found.Where(l => l.IsSelected))
                {
                    if (DB_Helper.getInstance().addPackagePath(location.Path))
                        added++;
                }
                if (added > 0)
                    Application.Current.Resources["Adapter.fnRefresh"] = true;
                Close();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (searchWorker != null && searchWorker.IsBusy)
                searchWorker.CancelAsync();
        }
    }
}
