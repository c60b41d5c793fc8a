/*
 * Lists the contents of a package folder, opens each supported item in the right viewer, and
 * fetches items that are only present as empty files. The constructor fills the bound list through
 * GetFolderOrFileInfoNDisplay, then loads live events and the per-package download and streaming
 * permissions. A click on a list item either moves into a subfolder, adding a breadcrumb button to
 * spDirectoriesPath, or tries to open the item. Video folders go to fnPrepareForVideoStream, which
 * can start two local EmbedIO servers. Other files are decrypted to a random temporary path on a
 * BackgroundWorker and then shown by doneDecryptingFile. The static flags isPlayerOrReaderOpened
 * and isPopUpActive, together with the fields filePath, currentFileType and popup, carry state
 * between these handlers.
 */
using Downloader;
using zenmelor.decrypter;
using epub_reader;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Unosquare.Labs.EmbedIO;
using Unosquare.Labs.EmbedIO.Constants;
using Unosquare.Labs.EmbedIO.Modules;
using SHIELD;
using SHIELD.Helpers;
using SHIELD.hls;
using SHIELD.Properties;
using SHIELD.TestPaper;
using System.Windows.Input;
using System.Web;
using Task = System.Threading.Tasks.Task;
using System.Runtime.InteropServices;
using ActivityOverlay;
using System.Collections.Concurrent;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows.Documents;
using System.IO.Compression;
using System.Windows.Interop;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for FoldersNFilesAdapter.xaml
    /// </summary>
    public partial class FoldersNFilesAdapter : Window
    {
        #region public variables
        /// <summary>
        /// Read once in the constructor from App2.config. When true, GetFolderOrFileInfoNDisplay
        /// shows the folder's reading-progress bar for folders outside ".tests".
        /// </summary>
        bool IsReadingProgressRequiredAtExplorer { get; set; }
        /// <summary>
        /// Bound to icFileInfoList. GetFolderOrFileInfoNDisplay clears and refills it on every
        /// navigation, so rows never carry over between folders.
        /// </summary>
        public ObservableCollection<FileOrFolderInfo> lsFilesOrFolders { get; set; }
        /// <summary>
        /// Static, so every instance of this window shares the last folder shown.
        /// GetFolderOrFileInfoNDisplay sets it and GetReadingStatus reads it. startDecryptingFile
        /// declares a local variable with the same name, which hides this field inside that method.
        /// </summary>
        private static string parentPath = "";
        /// <summary>
        /// rootPath is the folder given to the constructor, and the Back and breadcrumb logic
        /// returns to it. currentPkgPath is the prefix cut off full paths to get the relative keys
        /// used in database lookups and remote URLs.
        /// </summary>
        private string rootPath, currentPkgPath;
        /// <summary>
        /// Static flags checked at the top of btnFileOrFolder_Click and ImportFile, so no second
        /// item can open while a viewer or progress popup is up. Because they are static, every
        /// window of this type sees the same values.
        /// </summary>
        public static bool isPlayerOrReaderOpened = false, isPopUpActive = false;
        #endregion

        #region Private variables
        /// <summary>
        /// Start as true and are overwritten from the database by GetDownloadOrStreamAllowed. The
        /// first listing, built in the constructor, therefore uses the value true.
        /// </summary>
        private bool isStreamingAllowed = true, isDownloadingAllowed = true;
        /// <summary>
        /// Paths of decrypted output files produced by doneDecryptingFile. Window_Closing deletes
        /// each one that still exists when the window is allowed to close.
        /// </summary>
        private List<string> decrptedFilePathsList = new List<string>();
        /// <summary>
        /// Full path of the item clicked last. The decrypt and import workers receive it as their
        /// argument, and the completion handlers and viewers read it again after the worker
        /// finishes.
        /// </summary>
        private String filePath = "";
        /// <summary>
        /// Holds one of the FileTypes values chosen from the extension in btnFileOrFolder_Click,
        /// and decides which viewer doneDecryptingFile opens. -1 means no type is selected.
        /// </summary>
        private int currentFileType = -1;
        /// <summary>
        /// Either "normal" or "testhistory". For XML files the second value opens TestPlayer in
        /// review mode instead of showing the test instructions.
        /// </summary>
        private string currentFilePlayerMode = "normal";
        /// <summary>
        /// Holds the progress window of the current operation. A new one is created for each
        /// operation, and the download close handler sets the field to null, so code that runs
        /// later checks for null before touching it.
        /// </summary>
        private PopUp popup;
        /// <summary>
        /// Cleared while a decrypt or import popup is up. Window_Closing cancels any close request
        /// until doneDecryptingFile or doneImportingFile sets it back to true.
        /// </summary>
        private bool enableCloseWindow = true;
        /// <summary>
        /// Assigned inside startDecryptingFile. The popup's Cancel handler calls cancelDecryption
        /// on it, and doneDecryptingFile reads its error code when decryption returns no file.
        /// </summary>
        private DecryptAndPlay decryptAndPlay = null;
        /// <summary>
        /// Created in startImportingFile for each re-import, and read there for the media record
        /// built after a successful re-encryption.
        /// </summary>
        private ConvertAndAdd convertAndAdd = null;
        private string currentPkgName;
        private double fWidth, fHeight;
        private object path;
        private DispatcherTimer timer;
        /// <summary>
        /// Task returned by RunAsync of the local file server.
        /// fnCloseServiceWorkersForOfflineStream cancels its token source and waits on it.
        /// </summary>
        private Task task_fileServeSite;
        private CancellationTokenSource tokenSource_fileServeSite;
        private BackgroundWorker serverWorkerForFileServe;
        /// <summary>
        /// The same pair as above for the local player site. Both are assigned from the server
        /// workers' DoWork threads.
        /// </summary>
        private Task task_hlsPlayerSite;
        private CancellationTokenSource tokenSource_hlsPlayerSite;
        private BackgroundWorker serverWorkerForHlsPlayer;
        private BackgroundWorker worker;
        /// <summary>
        /// WebClient of the download in progress. The download popup's close button calls
        /// CancelAsync on it while isDownloadInprogress is true.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Filled by GetLiveStreamDetails and used as the ItemsSource of icLiveEvents.
        /// hlLiveEvent_Click searches it by liveId.
        /// </summary>
        private List<LiveStreamDetailsViewModel> listLiveStreamDetailsViewModel = null;
        /// <summary>
        /// Fixed local addresses: the first serves the downloaded video folder and the second
        /// serves the player page and web API. Two different ports make them separate origins,
        /// which is why both servers enable CORS.
        /// </summary>
        string fileServeSiteUrl = "http://localhost:9696";
        string hlsPlayerSiteUrl = "http://localhost:6969";
        /// <summary>
        /// True only while one DownloadFileAsync call is awaited. The finally block in
        /// btnDownloadFile_Click resets it.
        /// </summary>
        bool isDownloadInprogress = false;
        /// <summary>
        /// One row in icLiveEvents. The two Visibility properties are set opposite to each other,
        /// so the row template shows either the normal layout or the today layout.
        /// </summary>
        public class LiveStreamDetailsViewModel
        {
            public int liveId { get; set; }
            public string subject { get; set; }
            public string description { get; set; }
            public string date { get; set; }
            public string time { get; set; }
            public string liveUrl { get; set; }
            public string playerUrl { get; set; }
            /// <summary>
            /// By default an event is shown as not today. GetLiveStreamDetails swaps both values
            /// when the adjusted date equals the current date.
            /// </summary>
            public Visibility isNotTodayEvent { get; set; } = Visibility.Visible;
            public Visibility isTodayEvent { get; set; } = Visibility.Collapsed;
        }
        #endregion

        #region Events
        /// <summary>
        /// Builds the listing before reading the download and streaming permissions.
        /// GetDownloadOrStreamAllowed can then collapse download buttons on rows that already
        /// exist.
        /// </summary>
        public FoldersNFilesAdapter(string path, string currentPkgPath, string currentPkgName)
        {
            InitializeComponent();
            DataContext = this;

            lsFilesOrFolders = new ObservableCollection<FileOrFolderInfo>();
            // Convert.ToBoolean returns false for a null setting and throws FormatException for
            // text other than "true" or "false", which would stop the window from being built.
            IsReadingProgressRequiredAtExplorer = Convert.ToBoolean(AppSettings.GetValueForKey("App2.config", "IsReadingProgressRequiredAtExplorer"));
            rootPath = path;
            this.currentPkgPath = currentPkgPath;
            this.currentPkgName = currentPkgName;

            // Called while isDownloadingAllowed still has its default true value, so rows get
            // download buttons here that GetDownloadOrStreamAllowed may hide again.
            GetFolderOrFileInfoNDisplay(rootPath);
            GetLiveStreamDetails();
            GetDownloadOrStreamAllowed();

            Loaded += (a, b) =>
            {

            };

            SizeChanged += (a, b) =>
            {
            };
            // The Home breadcrumb shows the package name and holds the root path as a string.
            // Crumbs added later hold DirectoryInfo objects; btnFolderPathClick calls ToString on
            // both kinds.
            bntPackageHome.Content = currentPkgName;
            bntPackageHome.Tag = path;
        }

        void GetDownloadOrStreamAllowed()
        {
            // Fills isStreamingAllowed and isDownloadingAllowed through out parameters. The
            // returned bool is not checked, so the flags take whatever values the helper writes.
            bool retval = DB_Helper.getInstance().GetOnlinePackageStreamingOrDownloadAllowed
                (
                currentPkgName, out isStreamingAllowed, out isDownloadingAllowed
                );
            // Hides the download button only on rows whose icon is still the default video image.
            // Rows whose icon was replaced by a thumbnail path do not match this test.
            if (!isDownloadingAllowed && lsFilesOrFolders?.Count > 0)
            {
                //hide all download buttons
                foreach (var f in lsFilesOrFolders)
                {
                    if (f.imageSource?.Trim() == "/Images/video.png")
                    {
                        f.IsFileDownloadRequired = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the item context menu. CommandParameter picks the action: "ReDownload" runs
        /// the download handler, and "ShowFolder" opens Explorer on the item's containing folder.
        /// </summary>
        private void btnFileOrFolder_RightClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo ffi = null;
                MenuItem menuitem = ((MenuItem)sender);
                if (menuitem.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)menuitem.DataContext;
                }
                // If DataContext is not a FileOrFolderInfo, ffi stays null. The later ffi.fullName
                // access then throws, and the outer catch ignores the exception.
                if (menuitem.CommandParameter.ToString() == "ReDownload")
                {
                    // btnDownloadFile_Click reads DataContext from its sender, and on success
                    // passes the same sender to btnFileOrFolder_Click, which reads Tag. A
                    // temporary Button carrying both lets the menu reuse that path.
                    Button btn = new Button();
                    btn.DataContext = menuitem.DataContext;
                    btn.Tag = ffi.fullName;
                    btnDownloadFile_Click(btn, e);
                    return;
                }
                if (menuitem.CommandParameter.ToString() == "ShowFolder")
                {
                    if (Directory.Exists(Path.GetDirectoryName(ffi.fullName)))
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo();
                        {
                            // Opens the folder that contains the item. For a video folder this is
                            // its parent folder, not the video folder itself.
                            processStartInfo.Arguments = Path.GetDirectoryName(ffi.fullName);
                            processStartInfo.FileName = "explorer.exe";
                        }
                        Process.Start(processStartInfo);
                    }
                    else
                    {
                        MessageBox.Show("Directory not found!", "Warning", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs the action up to three times and waits two seconds after each failure. Trace: count
        /// starts at 3; the first failure leaves 2 and sleeps, the second leaves 1 and sleeps, and
        /// the third reaches 0 and rethrows that exception. Thread.Sleep blocks the calling thread,
        /// which is the UI thread when the download handler calls this.
        /// </summary>
        public void TryThreeTimes(Action action)
        {
            int count = 3;

            while (true)
                try
                {
                    action();
                    return;
                }
                catch
                {
                    if (--count == 0) throw;
                    Thread.Sleep(2000);
                }
        }
        /// <summary>
        /// Clears a downloaded item by replacing each of its files with an empty file rather than
        /// removing it. The listing and the click handler treat a zero-length file as "not
        /// available offline", so the row stays visible and offers the download again.
        /// </summary>
        private void btnDeleteFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo ffi = null;
                MenuItem menuitem = ((MenuItem)sender);
                if (menuitem.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)menuitem.DataContext;
                }
                string fileParentDir = "";
                string tempDirName = @"\.temp_" + DateTime.Now.Ticks.ToString();
                // A directory with the extension ".eub" is handled as a folder of stream files:
                // its playlist and segment files below it are the targets, and the folder itself
                // is the parent folder. Any other item is a single file whose directory is the
                // parent.
                if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                    fileParentDir = ffi.fullName;
                else
                    fileParentDir = ffi.directoryName;
                List<string> insideFiles = new List<string>();
                if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                {
                    string supportedExtensions = "*.m3u8,*.ts";
                    // The filter is a substring test on "*.m3u8,*.ts", so ".m3u8" and ".ts" match.
                    // An empty extension also matches, because every string contains the empty
                    // string, so files without an extension are included too.
                    insideFiles.AddRange(Directory.GetFiles(ffi.fullName, "*.*", SearchOption.AllDirectories).Where(s => supportedExtensions.Contains(Path.GetExtension(s).ToLower())));
                }
                else
                {
                    insideFiles.Add(ffi.fullName);
                }

                //remove possible temp folders
                string[] dirs = Directory.GetDirectories(fileParentDir, "*.temp_*", SearchOption.AllDirectories);
                // Removes leftover ".temp_" download folders below the parent folder, such as
                // those left by an interrupted download. A folder that cannot be deleted is
                // skipped.
                foreach (string dir in dirs)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                    }
                    catch (Exception dex)
                    {

                    }
                }
                //new logic to delete file
                foreach (string inf in insideFiles)
                {
                    try
                    {
                        // Deletes the file and creates an empty one with the same name, so later
                        // checks see a zero-length file. Each target is handled on its own, so one
                        // locked file does not stop the others.
                        File.Delete(inf);
                        File.Create(inf).Close();
                    }
                    catch (Exception exx)
                    {

                    }
                }
                // Updates only this row's buttons and does not reload the list: the download
                // button is shown again and the re-download entry is hidden.
                ffi.IsFileDownloadRequired = Visibility.Visible;
                ffi.reDownloadRequired = Visibility.Collapsed;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Creates the target folder, replaces any existing target with an empty file, and
        /// downloads over it with a new WebClient that is stored in the shared client field. Any
        /// exception, including the one raised when CancelAsync stops the transfer, returns false.
        /// A finished transfer returns true.
        /// </summary>
        async Task<bool> DownloadFileAsync(string url, string fileLocation)
        {
            try
            {
                string dir = Path.GetDirectoryName(fileLocation);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                if (File.Exists(fileLocation))
                {
                    File.Delete(fileLocation);
                }
                // Makes sure the target exists at zero length before the transfer starts, so a
                // half-finished download never leaves the previous contents in place.
                FileStream fs = File.Create(fileLocation);
                fs.Flush();
                fs.Close();
                fs.Dispose();
                client = new WebClient();
                client.DownloadProgressChanged += (ss, ee) =>
                {
                    // Progress events are marshalled to the UI thread. The popup is checked for
                    // null because its close button sets the field to null while events can still
                    // arrive.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (popup != null)
                        {
                            popup.ProgressLable.Text = $"Downloading file(s).Don't close until finished. \n{ee.ProgressPercentage}% Downloaded.\nIncase video does not play after download, " +
                       $"Right click on file and Re download.";
                        }
                    }), DispatcherPriority.Background);

                };
                await client.DownloadFileTaskAsync(url, fileLocation);
                return true;
            }
            catch (Exception exx)
            {
                return false;
            }
        }
        /// <summary>
        /// Downloads every target file of an item into a timestamped ".temp_" copy of its folder
        /// tree, one file at a time. Only when all files succeed are they moved over the originals
        /// with File.Replace. If one transfer is cancelled or fails, the item is reset through
        /// btnDeleteFile_Click. On success the row switches to re-download mode and the item is
        /// opened through the normal click path.
        /// </summary>
        private async void btnDownloadFile_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            try
            {
                FileOrFolderInfo ffi = null;
                Button btn = ((Button)sender);
                if (btn.DataContext is FileOrFolderInfo)
                {
                    ffi = (FileOrFolderInfo)btn.DataContext;
                }
                try
                {
                    DownloadService downloader = null;
                    popup = new PopUp();
                    popup.Owner = this;
                    popup.ProgressLable.Text = $"Downloading file(s)..Don't close until finished. \n Incase video does not pay, " +
                        $"Right click on file and Re download.";
                    popup.BtnClose.Visibility = Visibility.Visible;
                    // Closing the popup stops the current WebClient transfer. The awaited
                    // DownloadFileAsync then returns false, which starts the reset path in the
                    // loop below.
                    popup.BtnClose.Click += (ses, sss) =>
                    {
                        if (isDownloadInprogress)
                        {
                            client.CancelAsync();
                        }
                        popup.Close();
                        popup = null;
                    };
                    popup.Show();

                    bool allDownloaded = false;
                    if (Utils.CheckNetworkConnectivity(false))
                    {

                    }
                    string fileParentDir = "";
                    string tempDirName = @"\.temp_" + DateTime.Now.Ticks.ToString();
                    // Uses the same ".eub" directory test as btnDeleteFile_Click, so downloading
                    // and clearing work on the same file set.
                    if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                        fileParentDir = ffi.fullName;
                    else
                        fileParentDir = ffi.directoryName;
                    // The temporary folder sits inside the parent folder, for example
                    // "C:\pkgs\Bio\lesson.eub\.temp_" followed by the tick count. Removing
                    // tempDirName from a downloaded path later gives the final location.
                    string tempDir = fileParentDir + tempDirName;
                    //remove possible temp folders
                    string[] dirs = Directory.GetDirectories(fileParentDir, "*.temp_*", SearchOption.AllDirectories);
                    foreach (string dir in dirs)
                    {
                        try
                        {
                            Directory.Delete(dir, true);
                        }
                        catch (Exception dex)
                        {

                        }
                        }
                    Directory.CreateDirectory(tempDir);
                    List<string> insideFiles = new List<string>();
                    if (ffi.extension == ".eub" && File.GetAttributes(ffi.fullName).HasFlag(FileAttributes.Directory))
                    {
                        string supportedExtensions = "*.m3u8,*.ts";
                        insideFiles.AddRange(Directory.GetFiles(ffi.fullName, "*.*", SearchOption.AllDirectories).Where(s => supportedExtensions.Contains(Path.GetExtension(s).ToLower())));
                    }
                    else
                    {
                        insideFiles.Add(ffi.fullName);
                    }
                    // Online package record whose package_base_url starts every file URL. If it is
                    // null, the first property access in the loop throws, is caught per file, and
                    // marks the download as failed.
                    TBL_ONLINE_PACKAGE objOnPkg = DB_Helper.getInstance().getOnlinePackageByName(currentPkgName);
                    int filesDownloadCount = 0;
                    bool anyErrors = false;
                    foreach (string inf in insideFiles)
                    {
                        string fileUrl = "";
                        string downloadDir = "";
                        try
                        {
                            string relFileParentDir = "";
                            string relFilePath = "";
                            // Files under ".tests" map to the remote ".tests" folder, and all
                            // other files map under the package name. Example with currentPkgPath
                            // "C:\pkgs", package "Bio" and inf "C:\pkgs\Bio\ch1\a.pdf":
                            // relFilePath is "\ch1\a.pdf", backslashes become "/", and "//"
                            // collapses to "/", giving base + the content segment +
                            // "/Bio/ch1/a.pdf".
                            if (inf.Contains(".tests"))
                            {
                                // Relative folder of the file inside the item, for example "\720"
                                // for "C:\pkgs\Bio\v.eub\720\s1.ts" with parent
                                // "C:\pkgs\Bio\v.eub". The temporary copy keeps the same subfolder
                                // layout.
                                relFileParentDir = Path.GetDirectoryName(inf).Replace(fileParentDir, "");
                                relFilePath = inf.Replace(currentPkgPath + "\\.tests", "");
                                // The replacements apply only to the part in parentheses, so the
                                // "//" after the scheme in package_base_url is left as it is.
                                fileUrl = objOnPkg.package_base_url + ("/Shield_Content(DND)/.tests/" + relFilePath).Replace("\\", "/").Replace("//", "/");
                            }
                            else
                            {
                                relFileParentDir = Path.GetDirectoryName(inf).Replace(fileParentDir, "");
                                relFilePath = inf.Replace(currentPkgPath + "\\" + currentPkgName, "");
                                fileUrl = objOnPkg.package_base_url + ("/Shield_Content(DND)/" + objOnPkg.package_name + "/" + relFilePath).Replace("\\", "/").Replace("//", "/");
                            }
                            downloadDir = tempDir + "\\" + relFileParentDir;
                            DownloadConfiguration downloadOpt = new DownloadConfiguration() { ParallelDownload = false };
                            try
                            {
                                isDownloadInprogress = true;
                                // Downloads are awaited one after another. The shared client and
                                // isDownloadInprogress only ever refer to a single transfer.
                                bool retval = await DownloadFileAsync(fileUrl, downloadDir + "\\" + Path.GetFileName(inf));
                                if (!retval)
                                {
                                    if (popup != null)
                                    {
                                        popup.Close();
                                    }
                                    MessageBox.Show("Download cancelled. Please try again.", "File Downloader", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    MenuItem menuItem = new MenuItem();
                                    menuItem.DataContext = ffi;
                                    // Resets the item through btnDeleteFile_Click, using a
                                    // temporary MenuItem that carries the data context. Its
                                    // targets become empty files again and the ".temp_" folder is
                                    // removed, then the handler returns.
                                    btnDeleteFile_Click(menuItem, e);
                                    return;
                                }
                            }
                            catch (Exception dex)
                            {
                                anyErrors = true;
                            }
                            finally
                            {
                                isDownloadInprogress = false;
                            }

                            // Counted even when the inner catch set anyErrors. The commit test
                            // below needs both a full count and no error.
                            filesDownloadCount++;
                        }
                        catch (Exception ex1)
                        {
                            anyErrors = true;
                        }
                    }
                    // Commit step: runs only when every target was downloaded without a recorded
                    // error. Otherwise the originals stay as they were.
                    if (filesDownloadCount == insideFiles.Count && !anyErrors)
                    {
                        string[] sourceFiles = Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories);
                        for (int k = 0; k < sourceFiles.Length; k++)
                        {
                            string sourceFile = sourceFiles[k];
                            try
                            {
                                TryThreeTimes(() =>
                                {
                                    // Moves each downloaded file over its original by removing the
                                    // temp segment from the path, for example
                                    // "...\v.eub\.temp_N\720\s1.ts" becomes "...\v.eub\720\s1.ts".
                                    // File.Replace needs the destination to exist, and the empty
                                    // files kept by the listing provide it. The retries cover
                                    // short-lived file locks.
                                    File.Replace(sourceFile, sourceFile.Replace(tempDirName, ""), null);
                                });
                            }
                            catch (Exception exx)
                            {
                                anyErrors = true;
                            }
                        }
                        //remove empty temp dir
                        try
                        {
                            if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
                        }
                        catch (Exception exx)
                        {

                        }
                        // Set even if a move failed. The success branch below also checks
                        // anyErrors, so a failed move still shows "Download failed".
                        allDownloaded = true;
                    }
                    if (popup != null) popup.Close();
                    popup = null;
                    if (allDownloaded && !anyErrors)
                    {
                        ffi.IsFileDownloadRequired = Visibility.Collapsed;
                        ffi.reDownloadRequired = Visibility.Visible;
                        // Opens the newly downloaded item through the normal click path, which
                        // reads the path from the sender's Tag.
                        btnFileOrFolder_Click(sender, e);
                    }
                    else
                    {
                        MessageBox.Show("Download failed", "File Downloader", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
                catch (Exception exx)
                {
                    Utils.LogFile(exx.Message, exx.ToString());
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The test history button goes through the normal click path. There its ToolTip "Test
        /// History" switches an XML file to review mode.
        /// </summary>
        private void btntTestHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btnFileOrFolder_Click(sender, e);
                e.Handled = true;
                return;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Main handler for list items, breadcrumb-style folder buttons and the test paper button.
        /// A folder is opened in place and gets a new breadcrumb. A video folder goes to stream
        /// preparation. A supported file passes the device, recorder and open-limit checks and is
        /// then decrypted on a worker.
        /// </summary>
        private void btnFileOrFolder_Click(object sender, RoutedEventArgs e)
        {
            FileOrFolderInfo ffi = null;
            Button btn = ((Button)sender);
            if (btn.DataContext is FileOrFolderInfo)
            {
                ffi = (FileOrFolderInfo)btn.DataContext;
            }
            // Stops a second open while a viewer or progress popup is active. Both flags are
            // static, so this also covers other windows of this type.
            if (isPlayerOrReaderOpened) return;
            if (isPopUpActive) return;
            // When streaming is not allowed, a video row that is still marked for download must be
            // downloaded first. The btn.Name test limits this to list item buttons, so the test
            // paper and history buttons skip it.
            if ((!isStreamingAllowed) &&
                btn.Name == "btnFileOrFolder" &&
                ffi.imageSource?.Trim() == "/Images/video.png"
                && ffi.IsFileDownloadRequired != Visibility.Collapsed)
            {
                string msg = "Please Download the file from the download Button.";
                MessageBoxResult response = MessageBox.Show("This file needs to be downladed before playing.\nDo you want to continue download & play?", "Download & Play", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                if (response == MessageBoxResult.OK)
                {
                    btnDownloadFile_Click(btn, e);
                }
            }
            else
            {
                // List item buttons and bntTestPaper keep the full path of their target in Tag.
                this.filePath = ((Button)sender).Tag.ToString();
                Utils.LogFile("", "File click", filePath);
                string fileType = System.IO.Path.GetExtension(filePath);
                // A directory whose extension is the mp4 value is a video folder and is played
                // rather than opened as a folder.
                if (File.GetAttributes(filePath).HasFlag(FileAttributes.Directory) && fileType != FileTypesExtension.mp4)
                {
                    this.lsFilesOrFolders.Clear();
                    GetFolderOrFileInfoNDisplay(this.filePath);
                    TextBlock tb = new TextBlock();
                    Button bntSubPath = new Button();
                    bntSubPath.Foreground = new SolidColorBrush(Colors.SteelBlue);
                    bntSubPath.FontWeight = FontWeights.Heavy;
                    bntSubPath.Height = 30;
                    bntSubPath.BorderBrush = new SolidColorBrush(Colors.Transparent);
                    bntSubPath.Background = new SolidColorBrush(Colors.SeaShell);

                    DirectoryInfo d1 = new DirectoryInfo(filePath);
                    // The name uses the number of crumbs already present, so each new crumb gets a
                    // distinct name.
                    bntSubPath.Name = "btn" + spDirectoriesPath.Children.Count.ToString();
                    bntSubPath.ToolTip = d1.Name;

                    // The crumb keeps a DirectoryInfo, whose ToString returns the path it was
                    // created with. btnFolderPathClick reads that path back.
                    bntSubPath.Tag = d1;
                    // The hidden ".tests" folder is shown as "Tests".
                    bntSubPath.Content = d1.Name.Replace(".tests", "Tests");
                    bntSubPath.Style = FindResource("InformButton") as Style;
                    spDirectoriesPath.Children.Add(bntSubPath);

                    // Wires the click handler only on the crumb before the new one, so the newest
                    // crumb, which is the current folder, is not clickable. This needs at least
                    // two crumbs, meaning the Home crumb must already be in the panel.
                    Button lastButton = spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2] as Button;
                    lastButton.Click += btnFolderPathClick;
                }
                else
                {
                    // A true result means a blocking condition was found and a message was shown,
                    // so nothing is opened.
                    if (fnCheckRecordersAndMonitors()) return;
                    // Records the type used by doneDecryptingFile to choose a viewer. An extension
                    // outside these six leaves the previous value and falls through to the "not
                    // supported" message below.
                    if (fileType.EndsWith(FileTypesExtension.pdf)) currentFileType = FileTypes.pdf;
                    else if (fileType.EndsWith(FileTypesExtension.mp4)) currentFileType = FileTypes.mp4;
                    else if (fileType.EndsWith(FileTypesExtension.swf)) currentFileType = FileTypes.swf;
                    else if (fileType.EndsWith(FileTypesExtension.epub)) currentFileType = FileTypes.epub;
                    else if (fileType.EndsWith(FileTypesExtension.xml)) currentFileType = FileTypes.xml;
                    else if (fileType.EndsWith(FileTypesExtension.mp3)) currentFileType = FileTypes.mp3;
                    if ((fileType.EndsWith(FileTypesExtension.pdf) || fileType.EndsWith(FileTypesExtension.mp4) || fileType.EndsWith(FileTypesExtension.swf) || fileType.EndsWith(FileTypesExtension.epub) || fileType.EndsWith(FileTypesExtension.xml)) || fileType.EndsWith(FileTypesExtension.mp3))
                    {
                        //@mod
                        if (!Utils.IsDeviceEnabled_gbl) Utils.ExitApp(true);
                        //@mod
                        if (fileType.EndsWith(FileTypesExtension.pdf) || fileType.EndsWith(FileTypesExtension.mp4) || fileType.EndsWith(FileTypesExtension.swf) || fileType.EndsWith(FileTypesExtension.epub) || fileType.EndsWith(FileTypesExtension.mp3))
                        {
                            if (!fnValidateFileOpen()) return;
                        }
                        currentFilePlayerMode = "normal";
                        if (((Button)sender).ToolTip != null)
                        {
                            // Review mode applies only to XML files opened from a button whose
                            // ToolTip is exactly "Test History".
                            if (((Button)sender).ToolTip.ToString() == "Test History" && fileType.EndsWith(FileTypesExtension.xml)) currentFilePlayerMode = "testhistory";
                        }
                        // For a video folder, the size of master.m3u8 decides the source: a
                        // non-empty playlist was downloaded and is served locally ("offline"), and
                        // an empty one means the stream comes from the remote URL ("online"). A
                        // missing playlist stops with a message.
                        if (fileType.EndsWith(FileTypesExtension.mp4) && File.GetAttributes(filePath).HasFlag(FileAttributes.Directory))
                        {
                            if (File.Exists(filePath + @"\master.m3u8"))
                            {
                                if (new FileInfo(filePath + @"\master.m3u8").Length > 0)
                                {
                                    fnPrepareForVideoStream(filePath, "offline");
                                }
                                else
                                {
                                    fnPrepareForVideoStream(filePath, "online");
                                }
                            }
                            else
                            {
                                MessageBox.Show("Requested file doesn't have required supporting file(s).\nPlease try again or contact support team.", "Invalid request");
                            }

                            return;
                        }
                        // A zero-length file was never downloaded. The return on the same line as
                        // the if runs whatever the answer is, so after a Yes the download handler
                        // runs and this open attempt ends.
                        if (!(new FileInfo(filePath).Length > 0))
                        {
                            MessageBoxResult response = MessageBox.Show("File not available offline.\nDo you want to continue download & play?", "Download file(s)", MessageBoxButton.YesNo);
                            if (response == MessageBoxResult.Yes) btnDownloadFile_Click(btn, e); return;
                        }

                        // The popup stays up during decryption. Turning off enableCloseWindow
                        // makes Window_Closing refuse to close until doneDecryptingFile turns it
                        // back on.
                        popup = new PopUp();
                        popup.Owner = this;
                        popup.ProgressLable.Text = "Preparing the file..";
                        popup.BtnCancel.Visibility = Visibility.Visible;
                        if (!popup.IsActive)
                        {
                            enableCloseWindow = false;
                            isPopUpActive = true;
                            popup.Show();
                        }

                        // This local worker hides the worker field. The Cancel lambda below
                        // captures the local instance, which is the one running.
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.WorkerReportsProgress = true;
                        worker.WorkerSupportsCancellation = true;

                        // startDecryptingFile runs on a thread-pool thread with filePath as its
                        // argument. doneDecryptingFile runs back on the UI thread with the result.
                        worker.DoWork += new DoWorkEventHandler(startDecryptingFile);
                        worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneDecryptingFile);
                        worker.RunWorkerAsync(filePath);

                        // Cancel first asks the decryptor to stop and then requests worker
                        // cancellation. startDecryptingFile checks CancellationPending between its
                        // steps. If decryptAndPlay is not assigned yet, the call throws and the
                        // exception is ignored.
                        popup.BtnCancel.Click += (a, b) =>
                        {

                            try
                            {

                                decryptAndPlay.cancelDecryption();
                            }
                            catch (Exception exx)
                            {

                            }
                            popup.ProgressLable.Text = "Cancelling..";
                            worker.CancelAsync();
                        };

                    }
                    else
                    {
                        MessageBox.Show("This file format is not supported on this application. \nFor more information, \nplease contact concerened representative.", "Not supported");
                    }
                }
            }
        }

        private void btnFolderPathClick(object sender, RoutedEventArgs e)
        {
            // The crumb that was clicked. The crumb after it holds the folder being left, and the
            // folder to show is the parent of that folder. Example: crumbs [Home "C:\r", btn1
            // "C:\r\A", btn2 "C:\r\A\B"], clicking Home gives lastButton btn1 and shows "C:\r".
            int index = spDirectoriesPath.Children.IndexOf(sender as Button);
            Button lastButton = (Button)spDirectoriesPath.Children[index + 1];
            string lastPath = lastButton.Tag.ToString();

            // The test paper button jumps straight to currentPkgPath\.tests, which is not under
            // rootPath, so going back from it returns to rootPath rather than to the parent of
            // ".tests".
            if (lastPath == Path.Combine(currentPkgPath, ".tests"))
            {
                lastPath = rootPath;
                GetFolderOrFileInfoNDisplay(lastPath);
            }
            else
            {
                int lastIndex = lastPath.LastIndexOf("\\");
                GetFolderOrFileInfoNDisplay(lastPath.Substring(0, lastIndex));
            }

            // Number of crumbs from lastButton to the end. In the example, clicking Home gives 3 -
            // 1 = 2, and the loop removes index 2 and then index 1, leaving only Home. Clicking
            // btn1 gives 3 - 2 = 1, so only btn2 is removed.
            int removeLength = spDirectoriesPath.Children.Count - spDirectoriesPath.Children.IndexOf(lastButton);

            if (removeLength > 1)
            {
                for (int i = index + removeLength; i > index; i--)
                {
                    spDirectoriesPath.Children.RemoveAt(i);
                }
            }
            else
                spDirectoriesPath.Children.Remove(lastButton);

            (sender as Button).Click -= new RoutedEventHandler(btnFolderPathClick);

        }

        /// <summary>
        /// The Home button closes this window. Window_Closing may still cancel the close.
        /// </summary>
        private void bntHome_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Backspace acts like clicking the second-to-last crumb, which moves up one level. When
        /// only one crumb exists, it closes the window. A null event argument is passed because
        /// btnFolderPathClick does not read it.
        /// </summary>
        void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            try
            {
                if (e.Key == Key.Back)
                {
                    if (spDirectoriesPath.Children.Count > 1)
                    {
                        Button lastButton = (Button)spDirectoriesPath.Children[spDirectoriesPath.Children.Count - 2];
                        btnFolderPathClick(lastButton, null);
                    }
                    else
                        bntHome_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Refuses to close while a viewer is open or a decrypt or import is in progress. Otherwise
        /// it deletes each decrypted output file recorded in this window before the window goes
        /// away.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (isPlayerOrReaderOpened)
                {
                    e.Cancel = true;
                }
                else if (!enableCloseWindow)
                {
                    e.Cancel = true;
                }
                else
                {
                    foreach (string path in decrptedFilePathsList)
                    {
                        if (File.Exists(path))
                        {
                            File.Delete(path);
                        }
                    }
                }
                // Adapter.isPopUpActive is reset even when the close was cancelled above.
                Adapter.isPopUpActive = false;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }
        #region Start Live streaming hyperlink one click
        /// <summary>
        /// This is event hadler for live stream details events subject headlines
        /// The live player is opened for the clicked event and this window is shown again when it closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hlLiveEvent_Click(object sender, RoutedEventArgs e)
        {
            //***[perform live streaming]
            try
            {
                //check for recoders
                if (fnCheckRecordersAndMonitors()) return;
                // Finds the event whose liveId, as text, equals the Hyperlink's Tag. With no match
                // FirstOrDefault returns null and nothing opens.
                LiveStreamDetailsViewModel streamItem = listLiveStreamDetailsViewModel.Where(x => x.liveId.ToString() == ((Hyperlink)sender).Tag.ToString()).FirstOrDefault();
                if (streamItem != null)
                {
                    LivePlayer lp = new LivePlayer(streamItem.liveUrl, streamItem.playerUrl);
                    // This window is hidden while the live player is open and shown again when the
                    // player closes.
                    lp.Closed += (a, b) =>
                    {
                        this.Show();
                    };
                    this.Hide();
                    lp.Show();
                }

            }
            catch (Exception exx)
            {

            }
        }

        /// <summary>
        /// This helper function can be called to close webservices and player web site
        /// </summary>
        private void fnCloseServiceWorkersForOfflineStream()
        {
            // Stops both local servers. Cancelling a token ends that server's RunAsync task, Wait
            // blocks until the task ends, and CancelAsync ends the worker's polling loop, which
            // leaves its using block and disposes the WebServer. Any exception ends the method at
            // that point without further steps.
            try
            {
                //kill previous webservices
                if (tokenSource_fileServeSite != null) tokenSource_fileServeSite.Cancel();
                if (task_fileServeSite != null) task_fileServeSite.Wait();
                if (serverWorkerForFileServe != null)
                {
                    serverWorkerForFileServe.CancelAsync();
                    serverWorkerForFileServe.Dispose();
                    serverWorkerForFileServe = null;
                }
                if (tokenSource_hlsPlayerSite != null)
                {
                    tokenSource_hlsPlayerSite.Cancel();
                    task_hlsPlayerSite.Wait();
                }
                if (serverWorkerForHlsPlayer != null)
                {
                    serverWorkerForHlsPlayer.CancelAsync();
                    serverWorkerForHlsPlayer.Dispose();
                    serverWorkerForHlsPlayer = null;
                }
            }
            catch (Exception exx)
            {

            }
        }
        /// <summary>
        /// In case of offline stream, host player site
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="streamType"></param>
        private void fnPrepareForVideoStream(string filePath, string streamType)
        {

            // Works out a player page URL and a stream URL and then opens hlsPlayer with a query
            // string. "online" uses a configured player URL and the package's remote URL.
            // "offline" first starts a local file server for the folder and a local player site,
            // then waits on the UI thread until both report that they are running.
            bool stopPreparingStream = false;
            string playerUrl = "", fileUrl = "";
            bool IsFileServerRunning = false, IsPlayerSiteRunning = false;
            try
            {
                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Preparing..";
                popup.BtnCancel.Visibility = Visibility.Visible;
                // Cancel only sets a flag. The completion handler's wait loop checks it, then
                // closes the servers and returns.
                popup.BtnCancel.Click += (a, b) => { stopPreparingStream = true; };
                if (!popup.IsActive)
                {
                    isPopUpActive = true;
                    popup.Show();
                }
                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;
                // Runs on a thread-pool thread. For "offline" it only starts the two server
                // workers and fills in the URLs, without waiting for the servers.
                worker.DoWork += (sender, e) =>
                {
                    //prepare for online / offline strea.
                    if (streamType == "online")
                    {
                        playerUrl = AppSettings.GetValueForKey("App2.config", "hlsPlayerUrl");
                        TBL_ONLINE_PACKAGE objPkg = DB_Helper.getInstance().getOnlinePackageByName(this.currentPkgName);
                        if (objPkg != null)
                        {
                            // Example: filePath "C:\pkgs\Bio\v.eub" with currentPkgPath "C:\pkgs"
                            // gives "\Bio\v.eub", which is appended after the content segment with
                            // slashes normalized to "/".
                            fileUrl = objPkg.package_url + ("/Shield_Content(DND)/" + filePath.Replace(this.currentPkgPath, "")).Replace("\\", "/").Replace("//", "/");
                        }
                    }
                    else if (streamType == "offline")
                    {
                        //run file serve site
                        fnCloseServiceWorkersForOfflineStream();
                        this.serverWorkerForFileServe = new BackgroundWorker();
                        this.serverWorkerForFileServe.WorkerReportsProgress = true;
                        this.serverWorkerForFileServe.WorkerSupportsCancellation = true;
                        // Progress 100 is the "server started" signal. The completion handler's
                        // wait loop reads the flag it sets.
                        this.serverWorkerForFileServe.ProgressChanged += (se, ev) =>
                       {
                           if (ev.ProgressPercentage == 100) IsFileServerRunning = true;
                       };
                        this.serverWorkerForFileServe.DoWork += (se, ev) =>
                        {
                            try
                            {
                                // Headers that tell the player not to reuse a cached playlist or
                                // segment.
                                var headers = new Dictionary<string, string>
                            {
                                { "Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0" },
                                { "Pragma", "no-cache" },
                                { "Expires", "0" }
                            };
                                // Our web server is disposable.
                                using (var server = new WebServer(fileServeSiteUrl, RoutingStrategy.Regex))
                                {
                                    // The player page is served from the other port, which is a
                                    // different origin, so the file server must allow cross-origin
                                    // requests.
                                    server.EnableCors("*", "*", "*");

                                    // Uses the video folder as the server root, so master.m3u8 is
                                    // at the root URL. The query string appends "/master.m3u8" to
                                    // fileUrl.
                                    server.RegisterModule(
     new StaticFilesModule(filePath,
         headers: headers,
         customMimeTypes: null,
         useGzip: false)
 );
                                    tokenSource_fileServeSite = new CancellationTokenSource();
                                    task_fileServeSite = server.RunAsync(tokenSource_fileServeSite.Token);
                                    if (serverWorkerForFileServe != null)
                                    {
                                        // Reports readiness and then keeps this worker inside the
                                        // using block, checking every 100 ms, until CancelAsync is
                                        // called. Returning would dispose the server.
                                        serverWorkerForFileServe.ReportProgress(100);
                                        while (serverWorkerForFileServe?.CancellationPending == false)
                                        {
                                            Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        };
                        this.serverWorkerForFileServe.RunWorkerAsync();
                        // Set right away, before the server is running. The completion handler's
                        // wait loop covers the gap.
                        fileUrl = fileServeSiteUrl;

                        this.serverWorkerForHlsPlayer = new BackgroundWorker();
                        this.serverWorkerForHlsPlayer.WorkerReportsProgress = true;
                        this.serverWorkerForHlsPlayer.WorkerSupportsCancellation = true;
                        this.serverWorkerForHlsPlayer.ProgressChanged += (se, ev) =>
                        {
                            if (ev.ProgressPercentage == 100)
                            {
                                if (ev.ProgressPercentage == 100) IsPlayerSiteRunning = true;
                            }
                        };
                        this.serverWorkerForHlsPlayer.DoWork += (se, ev) =>
                        {
                            try
                            {
                                var headers = new Dictionary<string, string>
                            {
                                { "Cache-Control", "no-cache, no-store, must-revalidate, pre-check=0, post-check=0, max-age=0, s-maxage=0" },
                                { "Pragma", "no-cache" },
                                { "Expires", "0" }
                            };

                                // Our web server is disposable.
                                using (var server = new WebServer(hlsPlayerSiteUrl, RoutingStrategy.Regex))
                                {
                                    server.EnableCors("*", "*", "*");

                                    // The player site serves the application's "hls" folder and
                                    // also registers WebServicesController as a Web API
                                    // controller.
                                    server.RegisterModule(
                            new StaticFilesModule(
                                System.Windows.Forms.Application.StartupPath + @"\hls\",
                                headers: headers,
                                customMimeTypes: null,
                                useGzip: false)
                                    );
                                    server.WithWebApiController<WebServicesController>();
                                    tokenSource_hlsPlayerSite = new CancellationTokenSource();
                                    task_hlsPlayerSite = server.RunAsync(tokenSource_hlsPlayerSite.Token);
                                    if (serverWorkerForHlsPlayer != null)
                                    {
                                        serverWorkerForHlsPlayer.ReportProgress(100);
                                        while (serverWorkerForHlsPlayer?.CancellationPending == false)
                                        {
                                            Thread.Sleep(100);
                                        }
                                    }
                                }
                            }
                            catch (Exception exx)
                            {
                            }
                        };
                        this.serverWorkerForHlsPlayer.RunWorkerAsync();
                        playerUrl = hlsPlayerSiteUrl + "/index.html";
                    }
                };
                // Runs on the UI thread. For "offline" it repeatedly processes queued dispatcher
                // work, so the Cancel click can still run, and sleeps 50 ms until both servers are
                // up or the user cancels. If a server fails to start, its exception is ignored and
                // only Cancel ends the loop.
                worker.RunWorkerCompleted += (sender, e) =>
                {
                    if (streamType == "offline")
                    {
                        while (!((IsPlayerSiteRunning && IsFileServerRunning) || stopPreparingStream))
                        {
                            //wait for both servers to be initialized.
                            Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.Background);
                            Thread.Sleep(50);
                        }
                    }
                    popup.Close();
                    isPopUpActive = false;
                    if (stopPreparingStream)
                    {
                        fnCloseServiceWorkersForOfflineStream();
                        return;
                    }
                    // An empty URL ends here, for example "online" with no package record. Any
                    // started servers are closed first.
                    if (string.IsNullOrWhiteSpace(playerUrl) || string.IsNullOrWhiteSpace(fileUrl))
                    {
                        fnCloseServiceWorkersForOfflineStream();
                        MessageBox.Show("Can't play file.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                        return;
                    }
                    // Each value stays empty, and isStudentLite stays "false", when no student
                    // profile is stored.
                    string loginId = "", studentName = "", password = "", isStudentLite = "false";
                    StudentProfile sp = DB_Helper.getInstance().getStudentProfile();
                    if (sp != null)
                    {
                        loginId = sp.getLoginID();
                        studentName = sp.getName();
                        password = sp.getPassword();
                        // The lite flag is set when the profile name equals "STU_lite", ignoring
                        // case.
                        if (sp.getName().ToLower() == "STU_lite".ToLower()) isStudentLite = "true";
                    }
                    string licenseKey = DB_Helper.getInstance().GetPackageLicenseByPackageID(currentPkgName, currentPkgPath);
                    string peerIpApiIFC = ConfigurationManager.AppSettings.Get("PublicIpProviderUrl");
                    string clientCode = AppSettings.GetValueForKey("App2.config", "ClientCode");
                    // The saved playback position, converted to an int, becomes the seektime
                    // parameter so the player resumes.
                    MediaRecord readingStatus = DB_Helper.getInstance().getFileReadingStatus(filePath.Replace(currentPkgPath, ""));
                    int seekTime = Convert.ToInt32(readingStatus.completedDuration);
                    string qString = "fileUrl=" + fileUrl + "/master.m3u8&ac=" + licenseKey + "&si=" + loginId + "&sn=" + studentName + "&ppip=" + peerIpApiIFC + "&sp=" + password + "&sl=" + isStudentLite + "&cc=" + clientCode + "&did=" + Utils.GetMACAddress(null) + "&seektime=" + seekTime.ToString();
                    hlsPlayer objhlsPlayer = new hlsPlayer(playerUrl, qString, filePath, currentPkgPath);
                    // Closing the player stops both local servers and shows this window again.
                    objhlsPlayer.Closed += (a, b) =>
                    {
                        fnCloseServiceWorkersForOfflineStream();
                        this.Show();
                    };

                    this.Hide();
                    objhlsPlayer.Show();

                };
                worker.RunWorkerAsync();


            }
            catch (Exception exx)
            {
            }
        }


        #endregion End Live streaming hyperlink one click


        #region Content playback helper methods
        /// <summary>
        /// DONT't allow to play content if any recorders and monitors connected.
        /// </summary>
        /// <returns></returns>
        private bool fnCheckRecordersAndMonitors()
        {
            // Returns true when playback must be blocked, after showing the reason. The checks run
            // in this order: Aero theme, number of monitors, physical monitor size, capture
            // programs. Any exception returns false, which allows playback.
            MessageBoxResult mbr;

            try
            {
                // When the check reports Aero off, it calls Utils.DisableAero and checks again.
                // The instructions message is shown only if the second check still fails.
                if (!Utils.checkAeroEnabled())
                {
                    Utils.DisableAero();
                    if (!Utils.checkAeroEnabled())
                    {
                        mbr = MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n" +
                            "1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'",
                            "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return true;
                    }
                }
                // Playback is blocked when the number of attached monitors is greater than
                // MaxAllowedScreens from App2.config.
                int maxAllowedScreenCount = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));

                if (ScreenDetector.GetDesktopMonitorsCount() > maxAllowedScreenCount)
                {
                    MessageBox.Show("You are running app in multiple monitor(s)\nMaximum " +
                        maxAllowedScreenCount.ToString() + " monitor(s) are allolwed\nPlease disconnect others and try again.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return true;
                }
                bool isAnyLargeDisplays = false;
                // Each monitor's physical size, measured in millimetres, is converted to inches
                // and compared with Max_Screen_Size. Example: with a limit of 24, a 27-inch
                // monitor blocks playback, and the loop stops at the first monitor over the limit.
                int maxDisplaySize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                foreach (PointF p in ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    double isize = ScreenDetector.GetMonitorSizeInMMToInches(p);
                    if (isize > maxDisplaySize)
                    {
                        isAnyLargeDisplays = true;
                        break;
                    }
                }
                if (isAnyLargeDisplays)
                {
                    MessageBox.Show("You are running app in large monitor(s)\nMaximum " +
                       maxDisplaySize.ToString() + " inches monitor(s) are allolwed" +
                       "\nPlease connect to monitor(s) with allowed size and try again.",
                       "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Stop); return true;
                }
                // The detector's list is cleared before each scan. Every program found is named in
                // the message, one per line.
                CheckvideoForCapturingApps.clearApps();
                var capturingApps = CheckvideoForCapturingApps.checkVideoRecorders();
                if (capturingApps.Count > 0)
                {
                    string capturingAppNames = string.Join(",\n", capturingApps.Select(x => x.Key));
                    MessageBoxResult mr = MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + capturingAppNames + "\nThis needs to be closed while running SHIELD."
                        , "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return true;
                }
            }
            catch (Exception exx)
            {

            }
            return false;
        }
        /// <summary>
        /// Helper funtion to validate file open count
        /// </summary>
        /// <returns></returns>
        private bool fnValidateFileOpen()
        {
            // Returns false when this open would reach the file's open limit. The package limit
            // comes from the database, and -1 falls back to OpenLimit in App2.config. A limit of 0
            // means unlimited. Any exception returns true.
            try
            {
                int packageOpenLimit = DB_Helper.getInstance().getPackageOpenLimit(currentPkgName, currentPkgPath);
                if (packageOpenLimit == -1)
                {
                    packageOpenLimit = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                }
                int fileOpenCount = DB_Helper.getInstance().getFileReviewCount(filePath.Replace(currentPkgPath, ""));
                if (packageOpenLimit == 0)
                {
                    //unlimited
                    return true;
                }
                // Blocks when count + 1 >= limit. With a limit of 3, counts 0 and 1 are allowed
                // and count 2 is refused, so two opens succeed.
                if (fileOpenCount + 1 >= packageOpenLimit)
                {
                    MessageBox.Show("Your reading limit for this file has been reached.", "File reading limit", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return false;
                }
            }
            catch (Exception alex)
            {
                //eat it all
            }
            return true;
        }

        private string TempDirectoryName()
        {
            // Date and time parts are joined without zero padding, so the length varies. The
            // process id and a random file-name stem follow.
            string date = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString()
                                 + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString()
                                 + DateTime.Now.Millisecond.ToString();
            string processId = Process.GetCurrentProcess().Id.ToString();
            string random = Path.GetFileNameWithoutExtension(Path.GetRandomFileName());
            return date + processId + random;
        }

        private string RandomString(int size)
        {
            // Seeded from the current tick count cast to int.
            Random random = new Random((int)DateTime.Now.Ticks);
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // 26 * NextDouble() lies in [0, 26), so after Floor and + 65 the code is 65 to 90,
                // which are the letters 'A' to 'Z'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }
        /// <summary>
        /// Search if any .tests folder is present in media root folder.
        /// </summary>
        /// <param name="path"></param>
        private void CheckTestsFolderInMedia(string path)
        {
            // Shows the test paper button only when the folder shown is the root and
            // currentPkgPath has a ".tests" folder. Otherwise the button is hidden. The handler is
            // removed before it is added, so repeated visits to the root do not attach it twice.
            try
            {
                if (Path.GetFullPath(path) == Path.GetFullPath(rootPath))
                {
                    if (Directory.Exists(Path.Combine(currentPkgPath, ".tests")))
                    {
                        bntTestPaper.Tag = Path.Combine(currentPkgPath, ".tests");
                        bntTestPaper.Click -= new RoutedEventHandler(btnFileOrFolder_Click);
                        bntTestPaper.Click += new RoutedEventHandler(btnFileOrFolder_Click);
                        bntTestPaper.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    bntTestPaper.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs on the worker thread. It makes a new "Window\&lt;guid&gt;" folder under a randomly
        /// chosen user or temp folder, registers a random extension through Utils, and checks that
        /// the media record's key equals this machine's MAC address. It then records the output
        /// path in settings and decrypts into that folder. After each step it checks for
        /// cancellation and deletes what it has created so far.
        /// </summary>
        private void startDecryptingFile(object sender, DoWorkEventArgs e)
        {
            //Provide support to fixed paths
            string[] paths = new string[] { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetTempPath() };
            string subKey = "Window";
            // Next() is non-negative, so the remainder is 0, 1 or 2 and always indexes one of the
            // three base folders.
            string parentPath = paths[new Random().Next() % paths.Length];

            //Get path to the local window folder
            parentPath = Path.Combine(parentPath, subKey);

            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
                return;
            }

            //Create directory if Local window folder is not exists
            if (!Directory.Exists(parentPath)) Directory.CreateDirectory(parentPath);

            //Create GUID folder to make folder unique
            string parentDir = parentPath;

            if (((BackgroundWorker)sender).CancellationPending)
            {

                e.Cancel = true;

                return;
            }
            // A new GUID folder for every open, so two decrypted outputs never share a folder.
            parentPath = Path.Combine(parentPath, Guid.NewGuid().ToString());
            Directory.CreateDirectory(parentPath);
            string guidPath = parentPath;

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }

            //Generate random extension
            String randomExt = "." + RandomString(3);

            String cacheDir = parentPath;

            if (((BackgroundWorker)sender).CancellationPending)
            {

                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }

            try
            {
                // The random three-letter extension is registered through Utils before the output
                // name that uses it exists. A failure here is ignored.
                Utils.ReadAndCreateExtension(randomExt);
            }
            catch (Exception ex)
            {
            }
            //Now, File and License (DLL) both are replaced with a new extension.

            //Generate random file name to dump decrypted content
            String outPut = RandomString(new Random().Next(1, 50)) + randomExt;

            // Output path such as "<base>\Window\<guid>\QWERT.XYZ". The name is 1 to 49 random
            // capital letters, because Next(1, 50) excludes 50.
            String disPath = Path.Combine(parentPath, outPut);
            string inputFile = e.Argument.ToString();

            // Database key for the file, for example "\Bio\a.pdf" when currentPkgPath is "C:\pkgs"
            // and the input is "C:\pkgs\Bio\a.pdf".
            string relfilePath = inputFile.Replace(currentPkgPath, "");

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }

            MediaRecord objM = DB_Helper.getInstance().getMediaRecord(relfilePath);
            // An unknown file gives ERR_FILE_DECRYPTION_FAILED, which doneDecryptingFile turns
            // into the clear-data or import prompt.
            if (objM == null)
            {
                e.Result = (int)ExceptionCodes.ERR_FILE_DECRYPTION_FAILED;
                return;
            }
            string key = objM.key;

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }
            // The media record's key must equal this machine's MAC address. A mismatch gives
            // ERR_MAC_ADDRESS_VERIFICATION, shown as "already used in another device".
            if (Utils.GetMACAddress() != key)
            {
                e.Result = (int)ExceptionCodes.ERR_MAC_ADDRESS_VERIFICATION;
                return;
            }

            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }
            string secretKey = DB_Helper.getInstance().getSecurityKey(objM.token);
            string dirToDel = Settings.Default.DecFilePaths;
            // Appends the output path to the comma-separated DecFilePaths setting. The setting is
            // saved before decryption starts, so the path is on record before any decrypted data
            // is written.
            Settings.Default.DecFilePaths = string.IsNullOrWhiteSpace(dirToDel) ? disPath : dirToDel + "," + disPath;
            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }

            Settings.Default.Save();
            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }

            java.io.File retval = null;
            try
            {
                decryptAndPlay = new DecryptAndPlay(inputFile);
                // The media key is passed as both of the last two arguments.
                retval = decryptAndPlay.decryptFile(disPath, secretKey, key, key);
            }
            catch (Exception exxx)
            {

            }
            // When no file comes back, the DecryptAndPlay instance itself becomes the result, so
            // doneDecryptingFile can read its error code with getError.
            if (retval != null)
                e.Result = retval;
            else
                e.Result = decryptAndPlay;

            // A non-empty activation code for the media token is stored in the application's
            // resources.
            String activationCode = DB_Helper.getInstance().getActivationCode(objM.token);
            if (activationCode != null)
                if (activationCode != "")
                    Application.Current.Resources["ActivationCode"] = activationCode;

            // A cancel after decryption also deletes the decrypted output, along with the
            // extension and folders.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                try
                {
                    File.Delete(disPath);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Utils.DeleteExtension(randomExt);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(cacheDir);
                }
                catch (Exception ex)
                {
                }
                try
                {
                    Directory.Delete(guidPath);
                }
                catch (Exception ex)
                {
                }
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Runs on the UI thread and first re-enables window closing. e.Result is handled by type:
        /// a DecryptAndPlay means decryption failed and carries an error code, a java.io.File is
        /// the decrypted output to open, and an int is an error code from the checks in
        /// startDecryptingFile.
        /// </summary>
        private void doneDecryptingFile(object sender, RunWorkerCompletedEventArgs e)
        {

            enableCloseWindow = true;
            popup.Close();
            isPopUpActive = false;

            // The popup is already closed, so a cancelled run just ends.
            if (e.Cancelled) return;

            var r = e;

            if (e.Result is DecryptAndPlay)
            {
                //You can directly show it..
                DecryptAndPlay failedDecryption = (DecryptAndPlay)e.Result;
                int errorCode = failedDecryption.getError();
                switch (errorCode)
                {
                    case (int)ExceptionCodes.ERR_INVALID_ARG:
                        MessageBox.Show("This file is not supported. For more information, \nplease contact concerned representative.", "Incomapatible File");
                        break;

                    case (int)ExceptionCodes.ERR_INVALID_DEPS:
                        MessageBox.Show("System could not play this file. \nPlease try again after some time.", "Error");
                        break;

                    case (int)ExceptionCodes.ERR_MEDIA_NOT_FOUND:


                        // The lookup key is "\" + package name + the path after currentPkgPath. If
                        // the media is known, the user is offered to clear the package; otherwise
                        // a re-import is offered.
                        String relFilePath = "\\" + currentPkgName + filePath.Replace(currentPkgPath, "");
                        if (DB_Helper.getInstance().isMediaExists(relFilePath))
                        {
                            MessageBoxResult confirmResult = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?",
                                     "Error", MessageBoxButton.YesNo);
                            switch (confirmResult)
                            {
                                // Yes deletes the package and its media from the database and, if
                                // that succeeds, closes this window.
                                case MessageBoxResult.Yes:
                                    //might be corrupted, let clear that media from db
                                    if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                    {
                                        MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                        this.Close();
                                    }
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        else
                        {
                            MessageBoxResult confirmResult = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?",
                                             "Error", MessageBoxButton.YesNo);
                            switch (confirmResult)
                            {
                                case MessageBoxResult.Yes:
                                    // Re-imports this.filePath on a background worker. ImportFile
                                    // returns early if a viewer or popup flag is still set.
                                    ImportFile();
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }

                        break;
                    default:
                        MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
                        break;
                }
            }
            else if (e.Result is java.io.File)
            {
                //You'll have to take care of player initialization
                java.io.File finalFile = (java.io.File)e.Result;
                String filePath = finalFile.getAbsolutePath();
                // Recorded so Window_Closing deletes this decrypted copy.
                decrptedFilePathsList.Add(filePath);
                if (currentFileType == FileTypes.mp4 || currentFileType == FileTypes.mp3)
                {

                    // The player is obtained through getInstance, and ShowDialog blocks here until
                    // it closes. This branch does not set isPlayerOrReaderOpened.
                    VideoPlayerForm videoPlayer = VideoPlayerForm.getInstance(filePath);

                    if (currentFileType == FileTypes.mp3) videoPlayer.Text = "Shield - Audio Player";
                    videoPlayer.fullName = this.filePath;
                    videoPlayer.currentPkgPath = currentPkgPath;
                    videoPlayer.Closed += (a, b) =>
                    {
                        // Each viewer's close handler refreshes the folder progress bar before
                        // showing this window again.
                        pbReadingStatus.Value = GetReadingStatus();
                        try
                        {
                            this.Show();

                        }
                        catch (Exception exx)
                        {
                        }
                    };
                    this.Hide();

                    videoPlayer.ShowDialog();

                }
                else if (currentFileType == FileTypes.pdf)
                {

                    MainForm pdfmainform = new MainForm(filePath);
                    pdfmainform.fullName = this.filePath;
                    pdfmainform.currentPkgPath = currentPkgPath;
                    FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                    pdfmainform.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = GetReadingStatus();
                        try
                        {

                            this.Show();

                        }
                        catch (Exception exx)
                        {
                        }
                    };
                    this.Hide();
                    // Application.Run runs a Windows Forms message loop on this thread for the
                    // form and returns when the form closes.
                    System.Windows.Forms.Application.Run(pdfmainform);
                }
                else if (currentFileType == FileTypes.swf)
                {

                    FlashPlayer flashPlayer = new FlashPlayer(filePath);
                    flashPlayer.fullName = this.filePath;
                    flashPlayer.currentPkgPath = currentPkgPath;
                    FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                    flashPlayer.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = GetReadingStatus();
                        try
                        {
                            this.Show();

                        }
                        catch (Exception exx)
                        {
                        }
                    };
                    this.Hide();

                    System.Windows.Forms.Application.Run(flashPlayer);
                }
                else if (currentFileType == FileTypes.epub)
                {

                    epub_reader.MainForm epubMainForm = new epub_reader.MainForm(filePath);
                    epubMainForm.fullName = this.filePath;
                    epubMainForm.currentPkgPath = currentPkgPath;
                    FoldersNFilesAdapter.isPlayerOrReaderOpened = true;
                    epubMainForm.Closed += (a, b) =>
                    {
                        pbReadingStatus.Value = GetReadingStatus();
                        try
                        {
                            this.Show();

                        }
                        catch (Exception exx)
                        {
                        }
                    };
                    this.Hide();
                    System.Windows.Forms.Application.Run(epubMainForm);
                }
                else if (currentFileType == FileTypes.xml)
                {
                    // Review mode opens TestPlayer with IsReviewOn set, skipping the expiry and
                    // attempt checks.
                    if (currentFilePlayerMode == "testhistory")
                    {
                        TestPlayer testPlayer = new TestPlayer(filePath, this.filePath);
                        testPlayer.IsReviewOn = true;
                        testPlayer.Closed += (a, b) =>
                       {
                           FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                           this.Show();
                       };
                        testPlayer.Show();
                        this.Hide();
                        isPlayerOrReaderOpened = true;
                    }
                    else
                    {
                        try
                        {
                            // Reads the test XML to check the expiry date and remaining attempts
                            // before showing the instructions. Any parse error is ignored and the
                            // instructions window still opens.
                            XmlSerializer ser = new XmlSerializer(typeof(Test), new XmlRootAttribute("Test"));
                            Test test = (Test)ser.Deserialize(new XmlTextReader(filePath));
                            if (test != null)
                            {
                                // The format "M/d/yyyy" accepts one- or two-digit month and day
                                // and a four-digit year.
                                DateTime expiryDate = DateTime.ParseExact(test.Tests.TestPaper.ExpiryDate, "M/d/yyyy", CultureInfo.InvariantCulture);
                                int remainingAttempts = 0;
                                TESTS_TABLE objTT = DB_Helper.getInstance().getTEST(test.Tests.TestPaper.Id);
                                // Remaining attempts = ExpiryCount minus the stored
                                // AttemptedCount. Example: 3 allowed and 1 attempted gives 2. With
                                // no stored row, the full ExpiryCount is used.
                                if (objTT != null)
                                    remainingAttempts = Convert.ToInt32(test.Tests.TestPaper.ExpiryCount) - Convert.ToInt32(objTT.AttemptedCount);
                                else
                                    remainingAttempts = Convert.ToInt32(test.Tests.TestPaper.ExpiryCount);
                                if (expiryDate < DateTime.Now)
                                {
                                    MessageBox.Show("Test expired date is elapsed.\nTest cannot be attempted.",
                                                    "Test expired",
                                                    MessageBoxButton.OK, MessageBoxImage.Information);
                                    // Returning here, or at the attempt check below, skips the
                                    // reset of currentFileType at the end of this branch.
                                    return;
                                }

                                if (remainingAttempts <= 0)
                                {
                                    MessageBox.Show("Number of attempts for taking test is elapsed.\nTest cannot be attempted.",
                                                    "Test expired",
                                                    MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                            }

                        }
                        catch (Exception exx)
                        {
                        }
                        // Start and Resume both open TestPlayer after the device check. When
                        // TestPlayer closes, the folder is listed again so the test's status icon
                        // is updated.
                        TestPlayerInstructions objTestPlayerInstructions =
                            new TestPlayerInstructions(filePath);

                        objTestPlayerInstructions.btnCancel.Click += (a, b) =>
                         {
                             objTestPlayerInstructions.Close();
                         };
                        objTestPlayerInstructions.btnStartTest.Click += (a, b) =>
                        {
                            //@mod
                            if (Utils.IsDeviceEnabled_gbl == false)
                            {
                                Utils.ExitApp(true);

                            }
                            else
                            {
                                TestPlayer testPlayer = new TestPlayer(filePath, this.filePath);
                                testPlayer.Closed += (d, ce) =>
                                {
                                    FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                                    GetFolderOrFileInfoNDisplay(Path.GetDirectoryName(this.filePath));
                                    this.Show();
                                };
                                testPlayer.Show();
                                this.Hide();
                                isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                            //@mod
                        };
                        objTestPlayerInstructions.btnResumeTest.Click += (a, b) =>
                        {
                            //@mod
                            if (Utils.IsDeviceEnabled_gbl == false)
                            {
                                Utils.ExitApp(true);

                            }
                            else
                            {
                                TestPlayer testPlayer = new TestPlayer(filePath, this.filePath);
                                testPlayer.Closed += (d, ce) =>
                                {
                                    FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
                                    GetFolderOrFileInfoNDisplay(Path.GetDirectoryName(this.filePath));
                                    this.Show();
                                };
                                testPlayer.Show();
                                this.Hide();
                                isPlayerOrReaderOpened = true;
                                objTestPlayerInstructions.Close();
                            }
                            //@mod
                        };

                        // "ParseFailed" is the marker set by TestPlayerInstructions when the paper
                        // could not be read. In that case only a message is shown.
                        if (objTestPlayerInstructions.TestPaperParseXml != "ParseFailed")
                        {
                            objTestPlayerInstructions.Owner = this;
                            objTestPlayerInstructions.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Can't open test paper, ", "Invalid test paper", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }

                }
                // Resets the type so the next click starts with no type selected.
                currentFileType = -1;
            }
            else if (e.Result is int)
            {
                int errorCode = (int)e.Result;
                switch (errorCode)
                {
                    case (int)ExceptionCodes.ERR_MAC_ADDRESS_VERIFICATION:
                        MessageBox.Show("This file cannot be used, \n" +
                            "since it is already used in another device");

                        break;
                    case (int)ExceptionCodes.ERR_FILE_DECRYPTION_FAILED:


                        // Same key and prompts as the ERR_MEDIA_NOT_FOUND case, built from
                        // this.filePath because the local name hides the field.
                        String filePath = "\\" + currentPkgName + this.filePath.Replace(currentPkgPath, "");
                        if (DB_Helper.getInstance().isMediaExists(filePath))
                        {
                            MessageBoxResult confirmResult = MessageBox.Show("System could not play this file. \nPlease try clearing this related data from libary. \nDo you want to clear now?",
                                     "Error", MessageBoxButton.YesNo);
                            switch (confirmResult)
                            {
                                case MessageBoxResult.Yes:
                                    //might be corrupted, let clear that media from db
                                    if (DB_Helper.getInstance().deletePackageAndMedia(currentPkgName, currentPkgPath))
                                    {
                                        MessageBox.Show("Data has been cleared and window will exit now.", "Success");
                                        this.Close();
                                    }
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }
                        else
                        {
                            MessageBoxResult confirmResult = MessageBox.Show("System could not play this file.\nIt might work if you import it again.\nDo you want to import it?",
                                             "Error", MessageBoxButton.YesNo);
                            switch (confirmResult)
                            {
                                case MessageBoxResult.Yes:
                                    ImportFile();
                                    break;
                                case MessageBoxResult.No:
                                    break;
                            }
                        }

                        break;
                }
            }
        }

        #endregion Content playback helper methods


        #endregion End Events

        #region Helper methods

        /// <summary>
        /// Reading progress for the folder last shown, read from the database with a key relative
        /// to the package. Example: parentPath "C:\pkgs\Bio\ch1" with currentPkgPath "C:\pkgs"
        /// gives "\Bio\ch1\". Doubled backslashes are collapsed. Any exception gives 0.
        /// </summary>
        private int GetReadingStatus()
        {
            int status = 0;
            try
            {
                string folderPath = parentPath.Replace(currentPkgPath, "") + "\\";
                folderPath = folderPath.Replace("\\\\", "\\");
                status = DB_Helper.getInstance().getReadingProgressForFolderPath(folderPath);
            }
            catch (Exception ex)
            {
                status = 0;
            }
            return status;
        }

        /// <summary>
        /// Rebuilds the bound list for a folder, in this order: ordinary subfolders, then video
        /// folders, then supported files, each group in natural name order. For each row it sets
        /// the icon or thumbnail, the download or re-download buttons, and the test status. It also
        /// updates the test paper button and the progress bar.
        /// </summary>
        private void GetFolderOrFileInfoNDisplay(string path)
        {
            CheckTestsFolderInMedia(path);
            parentPath = path;

            string parentDirPath = path;
            DirectoryInfo parentDirInfo = new DirectoryInfo(parentDirPath);
            // DirectoryInfo.GetDirectories throws for a missing folder. The exception reaches the
            // caller, including the constructor.
            DirectoryInfo[] directories = parentDirInfo.GetDirectories();

            FileInfo[] files = null;

            // Extensions are compared with ==, so a file is listed only when its extension matches
            // the FileTypesExtension value exactly, including letter case.
            files = parentDirInfo.GetFiles().Where(f =>
                                             f.Extension == FileTypesExtension.pdf
                                             || f.Extension == FileTypesExtension.mp4
                                             || f.Extension == FileTypesExtension.swf
                                             || f.Extension == FileTypesExtension.epub
                                             || f.Extension == FileTypesExtension.xml
                                             || f.Extension == FileTypesExtension.mp3
                                             ).ToArray();


            string parent = "";
            string extension = "";
            string fullName = "";
            string name = "";
            bool isParent = false;
            string imageSource = "";
            Boolean isSizeInfoAvailable = false;
            lsFilesOrFolders.Clear();
            List<FileOrFolderInfo> fList = new List<FileOrFolderInfo>();
            directories = directories.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();

            for (int i = 0; i < directories.Length; i++)
            {
                // Folders whose name starts with "." are skipped, which hides ".tests" and
                // ".temp_" download folders.
                if (directories[i].Name.Substring(0, 1) == ".") continue;
                if (directories[i].Name.Length > 4)
                {
                    if (directories[i].Extension == FileTypesExtension.mp4
                        && File.GetAttributes(directories[i].FullName).HasFlag(FileAttributes.Directory))
                    {
                        parent = directories[i].Parent.ToString();
                        extension = directories[i].Extension;
                        fullName = directories[i].FullName;
                        name = directories[i].Name;
                        isParent = false;
                        imageSource = "/Images/video.png";
                        // The display name drops the last four characters, for example
                        // "Lesson1.abc" becomes "Lesson1".
                        FileOrFolderInfo ffi = new FileOrFolderInfo(parent, extension, fullName, name.Substring(0, name.Length - 4), isParent, imageSource, isSizeInfoAvailable);
                        // Download buttons appear only when the folder has master.m3u8 and
                        // downloading is allowed. An empty playlist shows the download button, a
                        // non-empty one shows the re-download entry, and the delete entry is shown
                        // in both cases.
                        if (File.Exists(ffi.fullName + @"\master.m3u8") && isDownloadingAllowed)
                        {
                            if (!(new FileInfo(ffi.fullName + @"\master.m3u8").Length > 0)) ffi.IsFileDownloadRequired = Visibility.Visible;
                            else ffi.reDownloadRequired = Visibility.Visible;
                            ffi.ShowDeleteVsiability = Visibility.Visible;
                        }

                        // Video folders are held back and appended after all ordinary folders.
                        fList.Add(ffi);
                        continue;
                    }
                }
                parent = directories[i].Parent.ToString();
                extension = "";
                fullName = directories[i].FullName;
                name = directories[i].Name;
                isParent = true;
                imageSource = "/Images/folder.png";
                FileOrFolderInfo f = new FileOrFolderInfo(parent, extension, fullName, name, isParent, imageSource, isSizeInfoAvailable);
                lsFilesOrFolders.Add(f);
            }
            foreach (var item in fList)
            {
                lsFilesOrFolders.Add(item);
            }

            files = files.OrderBy(item => item.Name, new SHIELD.Helpers.NaturalSortComparer<string>(true)).ToArray();

            for (int i = 0; i < files.Length; i++)
            {
                parent = files[i].DirectoryName;
                extension = files[i].Extension;
                fullName = files[i].FullName;
                name = files[i].Name;
                isParent = false;
                string imageSourcePath = "";
                string tempRelPath = fullName.Replace(currentPkgPath, "");
                // The stored thumbnail path is only checked for being non-empty. The image file's
                // location is derived from the file's own relative path below.
                string thumbPath = DB_Helper.getInstance().getThumbnailsPathForPackagedFile(tempRelPath);
                if (thumbPath.Trim() != "")
                {
                    string thumbsFolderName = ConfigurationManager.AppSettings.Get("thumbsFolder");
                    string testsFolderName = ConfigurationManager.AppSettings.Get("TestsFolder");
                    Regex rgx = new Regex("");
                    string relFilePath = "";
                    string relFilePathIfPresentInTests = "";

                    // Example with tempRelPath "\Bio\ch1\a.pdf" and the thumbs folder name T: the
                    // first "Bio" becomes "Bio\T", giving "\Bio\T\ch1\a.pdf". The last "." becomes
                    // "_", giving "\Bio\T\ch1\a_pdf", and the path is currentPkgPath + that +
                    // ".png". Paths under the tests folder swap the tests folder name for T
                    // instead.
                    if (tempRelPath.Contains(testsFolderName))
                    {
                        rgx = new Regex(Regex.Escape(testsFolderName));
                        relFilePath = rgx.Replace(tempRelPath, thumbsFolderName, 1);
                    }
                    else
                    {
                        rgx = new Regex(Regex.Escape(currentPkgName));
                        relFilePath = rgx.Replace(tempRelPath, currentPkgName + "\\" + thumbsFolderName, 1);
                    }


                    int index = relFilePath.LastIndexOf('.');
                    if (index >= 0) relFilePath = relFilePath.Substring(0, index) + "_" + relFilePath.Substring(index + 1);
                    imageSourcePath = System.IO.Path.GetFullPath(currentPkgPath + "\\" + relFilePath + ".png");
                    if (!File.Exists(imageSourcePath))
                    {
                        // Fallback that cuts the name at the position of the old dot and adds
                        // ".png", for example "\Bio\T\ch1\a.png". If the name had no dot, the path
                        // is just currentPkgPath plus a backslash.
                        if (index >= 0) relFilePathIfPresentInTests = relFilePath.Substring(0, index) + ".png";
                        imageSourcePath = System.IO.Path.GetFullPath(currentPkgPath + "\\" + relFilePathIfPresentInTests);
                    }
                }

                // The default icon comes from the extension, and an existing thumbnail file
                // replaces it on the next line.
                if (extension == FileTypesExtension.pdf) imageSource = "/Images/pdf.png";
                else if (extension == FileTypesExtension.mp4) imageSource = "/Images/video.png";
                else if (extension == FileTypesExtension.swf) imageSource = "/Images/swf.png";
                else if (extension == FileTypesExtension.epub) imageSource = "/Images/epub.png";
                else if (extension == FileTypesExtension.xml) imageSource = "/Images/ic_test_default.png";
                else if (extension == FileTypesExtension.mp3) imageSource = "/Images/audio.png";
                else imageSource = "/Images/unknown_file.png";

                if (File.Exists(imageSourcePath)) imageSource = imageSourcePath;

                if (extension == FileTypesExtension.xml)
                {
                    Utils.LogFile("imageSourcePath", imageSourcePath);
                    Utils.LogFile("fullName", imageSourcePath);
                    if (File.Exists(imageSourcePath.Replace(currentPkgName, "")) && fullName.Contains(".tests")) imageSource = imageSourcePath.Replace(currentPkgName, "");


                    Utils.LogFile("imageSource", imageSource);
                    // The test status from the database sets the row flag: 0 or 1 give false, any
                    // other value gives true. Status 1 shows the paused icon and 3 shows the
                    // finished icon.
                    int testStatus = DB_Helper.getInstance().CheckForTestHistory(name.Substring(0, name.Length - 4), fullName);
                    if (testStatus == 0 || testStatus == 1) isSizeInfoAvailable = false;
                    else isSizeInfoAvailable = true;

                    if (testStatus == 1) imageSource = "/Images/ic_test_paused.png";
                    else if (testStatus == 3) imageSource = "/Images/ic_test_finished.png";


                }


                FileOrFolderInfo f = new FileOrFolderInfo(parent, extension, fullName, name.Substring(0, name.Length - 4), isParent, imageSource, isSizeInfoAvailable);
                if (File.Exists(f.fullName))
                {
                    // A zero-length file gets the download button when downloading is allowed.
                    // Every other existing file, including a zero-length one when downloads are
                    // not allowed, gets the re-download entry.
                    if (!(new FileInfo(f.fullName).Length > 0) && isDownloadingAllowed) f.IsFileDownloadRequired = Visibility.Visible;
                    else f.reDownloadRequired = Visibility.Visible;
                }
                lsFilesOrFolders.Add(f);
            }

            icFileInfoList.ItemsSource = lsFilesOrFolders;
            pbReadingStatus.Visibility = Visibility.Hidden;
            // The progress bar is hidden first and shown only outside ".tests" when the
            // App2.config setting is on.
            if (!path.Contains(".tests") && IsReadingProgressRequiredAtExplorer)
            {
                pbReadingStatus.Value = GetReadingStatus();
                pbReadingStatus.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Starts re-importing this.filePath on a background worker behind a popup. It is skipped
        /// while a viewer or popup is active, and window closing is blocked until doneImportingFile
        /// runs.
        /// </summary>
        private void ImportFile()
        {

            try
            {
                if (isPlayerOrReaderOpened) return;
                if (isPopUpActive) return;

                popup = new PopUp();
                popup.Owner = this;
                popup.ProgressLable.Text = "Importing the file..";

                if (!popup.IsActive)
                {
                    enableCloseWindow = false;
                    isPopUpActive = true;
                    popup.Show();
                }

                BackgroundWorker worker = new BackgroundWorker();
                worker.WorkerReportsProgress = true;
                worker.WorkerSupportsCancellation = true;

                worker.DoWork += new DoWorkEventHandler(startImportingFile);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(doneImportingFile);
                worker.RunWorkerAsync(filePath);
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Runs on the worker thread. Loads the student credentials, server settings and package
        /// values, then asks ConvertAndAdd to re-encrypt the file for this machine's MAC address.
        /// On success it stores a new media record. The result is 1 on success, a DecErrorCodes
        /// value for missing settings or a failed response, or ERR_CONNECTION_FAILED for any
        /// exception.
        /// </summary>
        private void startImportingFile(object sender, DoWorkEventArgs e)
        {
            try
            {

                string studentLoginID = DB_Helper.getInstance().getStudentLoginID();
                string studentLoginPassword = DB_Helper.getInstance().getStudentLoginPassword();
                ServerSettings objS = DB_Helper.getInstance().getServerSettings();
                string Mid = Utils.GetMACAddress();
                if (objS == null)
                {
                    e.Result = (int)SHIELD.DecErrorCodes.ERR_INVALID_SERVER_SETTINGS;
                    return;
                }
                // A missing "TOKEN" entry throws KeyNotFoundException, which ends as
                // ERR_CONNECTION_FAILED.
                Dictionary<string, string> SK_TK = DB_Helper.getInstance().GetPackageSKAndToken(currentPkgName, currentPkgPath);
                Package pkg = DB_Helper.getInstance().getPackageFromDB(currentPkgName, currentPkgPath);
                convertAndAdd = new ConvertAndAdd(
                currentPkgPath,
                    studentLoginID,
                    studentLoginPassword,
                    objS.getIP(),
                    objS.getPort(),
                    "Windows",
            "Windows-Build");
                int errorCode = convertAndAdd.startReEncryption(Mid, filePath, SK_TK["TOKEN"]);
                if (errorCode == (int)DecErrorCodes.SUCCESS)
                {

                    zenmelor.decrypter.MediaRecord objM = convertAndAdd.getMediaRecord();
                    string filePath = objM.getFilePath().Replace(currentPkgPath, "");
                    String thumbName = "";
                    try
                    {
                        string thumbsFolderName = ConfigurationManager.AppSettings.Get("thumbsFolder");
                        string testsFolderName = ConfigurationManager.AppSettings.Get("TestsFolder");
                        if (objM.getThumbname() != null)
                        {
                            // Replaces the first occurrence of the tests folder name, or else of
                            // the package name, with the thumbs folder name. The last "." becomes
                            // "_" and ".png" is added, so "\Bio\ch1\a.pdf" becomes
                            // "\T\ch1\a_pdf.png".
                            Regex rgx = new Regex(Regex.Escape(filePath.Contains(testsFolderName) ? testsFolderName : currentPkgName));
                            String thumbPath = rgx.Replace(filePath, thumbsFolderName, 1);
                            int index = thumbPath.LastIndexOf('.');
                            if (index >= 0) thumbPath = thumbPath.Substring(0, index) + "_" + thumbPath.Substring(index + 1);
                            thumbName = thumbPath + ".png";
                        }
                    }
                    catch (Exception exx)
                    {

                    }
                    MediaRecord m = new MediaRecord();
                    m.filePath = filePath;
                    // The title keeps only the text after the last backslash.
                    string[] titleParts = objM.getTitle().Split(new char[] { '\\' });
                    m.title = titleParts.Last();
                    m.thumbname = thumbName.Replace("/", "\\");
                    m.key = objM.getKey();
                    m.token = objM.getToken();
                    m.enabled = true;
                    m.PackageID = pkg.getId();
                    DB_Helper.getInstance().addMediaItemToDB(m);
                    // 1 is the success code that doneImportingFile checks for.
                    e.Result = 1;
                    return;
                }
                e.Result = (int)SHIELD.DecErrorCodes.ERR_INVALID_RESPONSE;
                return;
            }
            catch (Exception exx)
            {

            }
            e.Result = (int)ExceptionCodes.ERR_CONNECTION_FAILED;
        }


        /// <summary>
        /// Runs on the UI thread. Re-enables closing, closes the popup and maps the worker's int
        /// result to a message. ERR_CONNECTION_FAILED and any other value fall to the default
        /// message.
        /// </summary>
        private void doneImportingFile(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                enableCloseWindow = true;
                popup.Close();
                isPopUpActive = false;
                var r = e;

                if (e.Result is int)
                {
                    int errorCode = (int)e.Result;
                    switch (errorCode)
                    {
                        case (int)DecErrorCodes.ERR_INVALID_SERVER_SETTINGS:
                            MessageBox.Show(this, "Please verify server settings and try again. \nFor more information, \nplease contact support team.", "Invalid Server Settings");
                            break;
                        case (int)DecErrorCodes.ERR_INVALID_RESPONSE:
                            MessageBox.Show(this, "Can't import the file", "Invalid file", MessageBoxButton.YesNo);
                            break;
                        case 1:
                            MessageBox.Show(this, "The file import successful,\nyou can play file now.", "Success");
                            break;
                        default:
                            MessageBox.Show(this, "Some error occurred. \nFor more information, \nplease contact support team.", "Error");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion Helper methods
        /// <summary>
        /// Loads the package's live events sorted by their stored date and builds view models with
        /// a displayed date and a today flag. The events column gets 0.4 star width when there are
        /// events, and 0 when there are none.
        /// </summary>
        void GetLiveStreamDetails()
        {
            //fill live stream details for the current package
            try
            {
                // The package id is looked up by name and path and passed as text to the live
                // stream query.
                List<LiveStreamDetails> liveDetailsList = DB_Helper.getInstance().getLiveStreamDetailsForPackage(DB_Helper.getInstance().getPackageID(currentPkgName, currentPkgPath).ToString());
                liveDetailsList = liveDetailsList.OrderBy(x => x.date).ToList();
                listLiveStreamDetailsViewModel = new List<LiveStreamDetailsViewModel>();
                LiveStreamDetailsViewModel modelItem = null;
                foreach (var det in liveDetailsList)
                {
                    try
                    {
                        modelItem = new LiveStreamDetailsViewModel();
                        modelItem.liveId = det.liveId;
                        modelItem.subject = det.subject;
                        modelItem.description = det.description;
                        modelItem.time = det.timeFrom + " - " + det.timeTo;
                        modelItem.liveUrl = det.liveUrl;
                        modelItem.playerUrl = det.playerUrl;

                        // Converts the stored millisecond value to a DateTime and adds one day.
                        // Both the displayed date and the today test use the adjusted value.
                        DateTime dt = Utils.getDateTimeFromMills(det.date.ToString());

                        dt = dt.AddDays(1);

                        // Displayed as a short month name, a two-digit day and a four-digit year.
                        modelItem.date = dt.ToString("MMM dd, yyyy");

                        // Swaps the two visibilities so the row uses the today layout.
                        if (DateTime.Now.Date == dt.Date)
                        {
                            modelItem.isNotTodayEvent = Visibility.Collapsed;
                            modelItem.isTodayEvent = Visibility.Visible;
                        }

                        // An item that throws while being converted is left out, and the rest of
                        // the list is still built.
                        listLiveStreamDetailsViewModel.Add(modelItem);
                    }
                    catch (Exception exx)
                    {
                    }
                }
                icLiveEvents.ItemsSource = listLiveStreamDetailsViewModel;
                if (listLiveStreamDetailsViewModel.Count > 0)
                {
                    icLiveEvents.Visibility = Visibility.Visible;
                    // Gives the events column 0.4 of the star space. A width of 0 star below hides
                    // the column completely.
                    colLiveStreamGrdContents.Width = new GridLength(0.4, GridUnitType.Star);
                }
                else
                {
                    icLiveEvents.Visibility = Visibility.Hidden;
                    colLiveStreamGrdContents.Width = new GridLength(0, GridUnitType.Star);
                }
            }
            catch (Exception exx)
            {

            }
        }
    }

}
