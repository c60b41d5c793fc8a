/*
 * Upgrades an installed content package from a separate upgrade folder on a background worker,
 * reports the outcome when the worker completes, and separately checks an activation token with
 * the server. startUpgradingPackage reads folder names from app settings and confirms the folder
 * is marked as an upgrade. It merges optional per-category overwrite flags into its arguments. It
 * then walks the test and media files, the hierarchy files and the question bank files in that
 * order, copying each new or overwritable file into the package, adding a media row to the
 * database and recording an UpgradeFile result. The shared upgradeFiles list carries those results
 * to doneUpgradingPackage, and the convertAndAdd and filepkgpath fields set during the upgrade are
 * reused by VerifyToken.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using SHIELD;
using SHIELD.Helpers;
using zenmelor.decrypter;
using System.Web;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Json;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for RALRONEX ADAPTER.xaml
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        #region Events Methods
        /// <summary>
        /// For Upgrading the Package
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void startUpgradingPackage(object sender, DoWorkEventArgs e)
        {
            // Every exception that escapes the inner blocks lands in the outer catch and is only
            // logged, so the worker completes with e.Result still null and doneUpgradingPackage
            // reports from whatever upgradeFiles already holds.
            try
            {
                // The list is a field shared with doneUpgradingPackage, so it is emptied before
                // each run; otherwise results from an earlier upgrade would be counted again in
                // the message and in the history row.
                upgradeFiles.Clear();
                // These settings are folder names, not full paths; they are compared with the
                // first folder below the upgrade root and joined onto the upgrade and package
                // roots below.
                String QuestionBank = ConfigurationManager.AppSettings.Get("QuestionBankFolder");
                String Hierarchy = ConfigurationManager.AppSettings.Get("HierarchyFolder");
                String thumbsFolder = ConfigurationManager.AppSettings.Get("thumbsFolder");
                String assessments = ConfigurationManager.AppSettings.Get("TestsFolder");
                // These two names are marker files looked for at the upgrade root: the upgrade
                // file decides whether the folder is an upgrade at all, and the overwrite file
                // holds the optional per-category overwrite flags.
                String strOverWriteFile = ConfigurationManager.AppSettings.Get("OverwriteFile");
                String strUpgradeFile = ConfigurationManager.AppSettings.Get("UpgradeFile");
                // The worker argument must be a string dictionary holding upgradePkgPath, pkgPath,
                // pkgName and TOKEN; any other argument or a missing key throws here and ends the
                // run in the outer catch with nothing recorded.
                Dictionary<string, string> InputArray = e.Argument as Dictionary<string, string>;
                String strUpgradePkgPath = InputArray["upgradePkgPath"];
                String strPackagePath = InputArray["pkgPath"];
                String strPackageName = InputArray["pkgName"];
                String strToken = InputArray["TOKEN"];
                // The package row is looked up by name and folder; its id becomes PackageID on
                // every media row and identifies the package in the history row at the end.
                Package package = DB_Helper.getInstance().getPackageFromDB(strPackageName, strPackagePath);

                // A null, empty or all-whitespace upgrade path skips the whole upgrade silently,
                // leaving e.Result null and upgradeFiles empty, so the completion handler shows no
                // message.
                if (strUpgradePkgPath != null && strUpgradePkgPath != "" && strUpgradePkgPath.Trim().Length > 0)
                {
                    string strUserID = DB_Helper.getInstance().getStudentLoginID();
                    string strPassword = DB_Helper.getInstance().getStudentLoginPassword();
                    ServerSettings server = DB_Helper.getInstance().getServerSettings();
                    // Exit code -8 is the one value doneUpgradingPackage turns into the
                    // server-settings message.
                    if (server == null)
                    {
                        e.Result = -8; //SERVER SETTINGS NULL
                        return;
                    }
                    // The converter is kept in a field rather than a local because VerifyToken
                    // later calls writePackageConfiguration and writeLicense on it; filepkgpath is
                    // likewise read and extended there.
                    convertAndAdd = new ConvertAndAdd(strUpgradePkgPath, strUserID, strPassword, server.getIP(), server.getPort(), "Windows", "Windows-Build");
                    filepkgpath = strUpgradePkgPath;
                    bool isUpgradePackage = false;
                    // A missing marker file leaves isUpgradePackage false, so such a folder is
                    // rejected in the same way as one whose marker reads false.
                    if (File.Exists(Path.Combine(strUpgradePkgPath, strUpgradeFile)))
                    {
                        // Whatever getUpgrade returns is passed through Convert.ToBoolean; a value
                        // it cannot convert throws, and the outer catch logs it.
                        isUpgradePackage = Convert.ToBoolean(convertAndAdd.getUpgrade(Path.Combine(strUpgradePkgPath, strUpgradeFile)));
                    }
                    if (!isUpgradePackage)
                    {
                        // Returning Constant.UPGRADE_FALSE makes e.Result non-null, so the
                        // completion handler skips its success message for a folder that is not an
                        // upgrade.
                        e.Result = Constant.UPGRADE_FALSE;
                        return;
                    }
                    var overwriteSettings = "";
                    if (File.Exists(Path.Combine(strUpgradePkgPath, strOverWriteFile)))
                    {
                        overwriteSettings = convertAndAdd.getOverWrite(Path.Combine(strUpgradePkgPath, strOverWriteFile));
                    }
                    // Example: the setting ".Tests=true, media=false" splits on commas, each part
                    // is trimmed and split on '=', giving ".Tests" to "true" and "media" to
                    // "false". A part with no '=' makes a[1] throw, and a key listed twice makes
                    // ToDictionary throw; either ends the run through the outer catch.
                    if (overwriteSettings != "")
                    {
                        Dictionary<string, string> overWrite = overwriteSettings
                           .Split(',')
                           .Select(s => s.Trim().Split('='))
                           .ToDictionary(a => a[0], a => a[1]);
                        // Union drops only pairs that match in both key and value, so a flag that
                        // repeats an argument with the same value is harmless, but a key already
                        // present with another value yields two pairs for that key and
                        // ToDictionary throws.
                        InputArray = InputArray.Union(overWrite)
                                  .ToDictionary(a => a.Key, b => b.Value);
                    }

                    // The MAC address is the key handed to startReEncryption for every
                    // re-encrypted file and is stored directly as the key of streaming-format
                    // media rows.
                    string key = Utils.GetMACAddress();

                    // A failure in the test and media pass, or in the thumbnail folder copy after
                    // it, is logged here, and the hierarchy and question bank passes still run.
                    try
                    {
                        /*****Get Assessments Extensions Files*****/
                        List<FileInfo_Class> files_Assessments = new List<FileInfo_Class>();
                        // The whole upgrade tree counts as streaming format if any folder anywhere
                        // below it has a name ending in .eub; one such folder switches every test
                        // and media file to the copy-only branch below.
                        bool isStreamingFormat = Directory.GetDirectories(strUpgradePkgPath, "*.eub", SearchOption.AllDirectories).Length > 0;
                        // The question bank and hierarchy folders are passed to getFilesList
                        // together with the false flag; those folders are handled by their own
                        // passes further down.
                        getFilesList(strUpgradePkgPath, files_Assessments, new List<string> { Path.GetFullPath(strUpgradePkgPath + @"\" + QuestionBank), Path.GetFullPath(strUpgradePkgPath + @"\" + Hierarchy) }, false, isStreamingFormat);
                        // The non-streaming branch re-encrypts each file and takes its output
                        // path, title, thumbnail, token and key from the converter; the streaming
                        // branch copies the files as they are.
                        if (!isStreamingFormat)
                        {
                            foreach (FileInfo_Class file in files_Assessments)
                            {
                                String category = "";
                                try
                                {
                                    bool overwrite = false;
                                    // IndexOf starts at index 1, so the leading dot is skipped and
                                    // ".eml" matches at 1. Because it is a substring test, any
                                    // extension containing "eml" counts as a test. An empty
                                    // extension makes IndexOf throw before category is set, so the
                                    // file is recorded as failed with an empty category.
                                    if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        // Overwrite flags come only from the merged overwrite
                                        // settings or the worker argument; a missing key means
                                        // files already in the package are kept.
                                        overwrite = InputArray.ContainsKey(".Tests") ? Convert.ToBoolean(InputArray[".Tests"]) : false;
                                        category = ".Tests";
                                    }
                                    else
                                    {
                                        overwrite = InputArray.ContainsKey("media") ? Convert.ToBoolean(InputArray["media"]) : false;
                                        category = "media";
                                    }
                                    bool fileExists = false;
                                    // FolderName is the first folder below the upgrade root.
                                    // Example: root D:\Up and file D:\Up\Tests\t1.eml give
                                    // "\Tests\t1.eml", which splits into "", "Tests" and "t1.eml",
                                    // so index 1 is "Tests". The root must be given without a
                                    // trailing backslash, or index 1 would be the next segment
                                    // down.
                                    String FolderName = file.FullName.Replace(strUpgradePkgPath, "").Split('\\')[1];
                                    // Files in the assessments folder keep their relative path
                                    // under pkgPath; files in any other top folder go under
                                    // pkgPath\pkgName with that top folder dropped. Example with
                                    // pkgPath C:\Pk and pkgName Bio: D:\Up\Tests\t1.eml maps to
                                    // C:\Pk\Tests\t1.eml, and D:\Up\Videos\x.mp4 maps to
                                    // C:\Pk\Bio\x.mp4.
                                    if (FolderName == assessments)
                                    {
                                        if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath, strPackagePath)))
                                            fileExists = true;
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName)))
                                            fileExists = true;
                                    }
                                    // A file is processed only when it is new to the package or
                                    // its category allows overwriting; skipped files add no
                                    // UpgradeFile entry, so they appear in neither the completion
                                    // message nor the history counts.
                                    if (!fileExists || overwrite)
                                    {
                                        // A result of 1 is treated as success; any other value
                                        // records the file as failed without copying it.
                                        int result = convertAndAdd.startReEncryption(key, file.FullName, strToken);
                                        if (result == 1)
                                        {
                                            // The converter's record for the file just
                                            // re-encrypted supplies the copy source, title,
                                            // thumbnail, token and key for the new database row.
                                            zenmelor.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();

                                            string strSourcePathForTest = "";
                                            string albumarts = "";

                                            // mr.getFilePath() is the copy source; albumartsPath
                                            // is then remapped to the package location by the same
                                            // rule used for the existence check.
                                            string albumartsPath = mr.getFilePath();
                                            strSourcePathForTest = albumartsPath;

                                            if (FolderName == assessments)
                                            {
                                                albumartsPath = albumartsPath.Replace(strUpgradePkgPath, strPackagePath);
                                            }
                                            else
                                            {
                                                albumartsPath = albumartsPath.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName);
                                            }
                                            // albumarts keeps the absolute destination for the
                                            // copy, while albumartsPath drops pkgPath to become
                                            // the relative path stored in the database, such as
                                            // \Bio\x.mp4.
                                            albumarts = albumartsPath;
                                            albumartsPath = albumartsPath.Replace(strPackagePath, "");
                                            string albumarts1 = "";
                                            try
                                            {
                                                if (mr.getThumbname() != null)
                                                {
                                                    // The first occurrence of the assessments name, or
                                                    // of CurrentPackageName for other files, is replaced
                                                    // by the thumbs folder name, then the last dot
                                                    // becomes an underscore and .png is appended.
                                                    // Example: \Bio\x.mp4 with CurrentPackageName Bio
                                                    // and thumbs folder thumbs becomes \thumbs\x.mp4,
                                                    // then \thumbs\x_mp4, then \thumbs\x_mp4.png.
                                                    Regex rg = new Regex(Regex.Escape(FolderName == assessments ? assessments : CurrentPackageName));
                                                    var toDir = rg.Replace(albumartsPath, thumbsFolder, 1);

                                                    int lastDot = toDir.LastIndexOf('.');
                                                    if (lastDot >= 0)
                                                        toDir = toDir.Substring(0, lastDot) + "_" + toDir.Substring(lastDot + 1);

                                                    albumarts1 = toDir + ".png";
                                                }
                                            }
                                            catch (Exception ex) { }
                                            // For files outside the assessments folder a non-empty
                                            // thumbnail path gets a leading "/", and every "/" is
                                            // turned into a backslash when the thumbnail is
                                            // stored.
                                            if (FolderName != assessments)
                                                albumarts1 = (albumarts1 != "" ? "/" + albumarts1 : "");
                                            MediaRecord mediaRecord = new MediaRecord();
                                            mediaRecord.filePath = albumartsPath;
                                            mediaRecord.thumbname = albumarts1.Replace("/", @"\");
                                            // Only the last backslash-separated segment of the
                                            // converter's title is stored as the row title.
                                            String[] str = mr.getTitle().Split('\\');
                                            mediaRecord.title = str.Last();
                                            mediaRecord.token = mr.getToken();
                                            mediaRecord.key = mr.getKey();
                                            mediaRecord.enabled = true;
                                            mediaRecord.PackageID = package.getId();
                                            // The row is written before any file is copied, so a
                                            // copy failure further down still leaves this row in
                                            // the database while the file is recorded as failed.
                                            DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                                            // CreateFile is called on the destination before
                                            // File.Copy, whose third argument true overwrites a
                                            // file already there.
                                            CreateFile(albumarts, true);
                                            File.Copy(strSourcePathForTest, albumarts, true);
                                            try
                                            {
                                                // For test files, the files getFilesList returns for
                                                // the test's folder and extension are copied to the
                                                // package by the same path rule, with CreateFile
                                                // called first when their folder does not yet exist
                                                // there.
                                                if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                                {
                                                    List<FileInfo_Class> testProperties = getFilesList(file.DirectoryName, new List<string> { file.Extension});
                                                    foreach (FileInfo_Class FileD in testProperties)
                                                    {
                                                        bool directoryExists = false;
                                                        if (FolderName == assessments)
                                                            directoryExists = Directory.Exists(FileD.DirectoryName.Replace(strUpgradePkgPath, strPackagePath));
                                                        else
                                                            directoryExists = Directory.Exists(FileD.DirectoryName.Replace(strUpgradePkgPath + "\\" + FolderName , strPackagePath + "\\" + strPackageName));
                                                        if (FolderName == assessments)
                                                        {
                                                            if (!directoryExists) CreateFile(FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);

                                                            File.Copy(FileD.FullName, FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);

                                                        }
                                                        else
                                                        {
                                                            if (!directoryExists) CreateFile(FileD.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName), true);

                                                            File.Copy(FileD.FullName, FileD.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName), true);

                                                        }
                                                    }
                                                }

                                            }
                                            catch (Exception e1)
                                            {
                                                Utils.LogFile(e1.Message, e1.ToString(), "");
                                                // The error is logged and rethrown so the per-file
                                                // catch records the test as failed instead of
                                                // reaching the success entry below.
                                                throw;
                                            }
                                            // Category is either ".Tests" or "media" here; these
                                            // are the strings the history counts at the end filter
                                            // on.
                                            upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = true });
                                        }
                                        else
                                        {
                                            upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // An exception for one file becomes a failed entry and the
                                    // loop moves on to the next file.
                                    upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                }
                            }
                        }
                        else
                        {
                            foreach (FileInfo_Class file in files_Assessments)
                            {
                                String category = "";
                                try
                                {
                                    bool overwrite = false;
                                    if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                    {
                                        overwrite = InputArray.ContainsKey(".Tests") ? Convert.ToBoolean(InputArray[".Tests"]) : false;
                                        category = ".Tests";
                                    }
                                    else
                                    {
                                        overwrite = InputArray.ContainsKey("media") ? Convert.ToBoolean(InputArray["media"]) : false;
                                        category = "media";
                                    }
                                    bool fileExists = false;
                                    String FolderName = file.FullName.Replace(strUpgradePkgPath, "").Split('\\')[1];
                                    if (FolderName == assessments)
                                    {
                                        if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath, strPackagePath)))
                                            fileExists = true;
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName)))
                                            fileExists = true;
                                    }
                                    if (!fileExists || overwrite)
                                    {
                                        // The streaming branch does no re-encryption, so the
                                        // result is fixed at 1 and every file that passes the
                                        // existence and overwrite check takes the success path.
                                        int result = 1;
                                        if (result == 1)
                                        {

                                            zenmelor.decrypter.MediaRecord mr = new zenmelor.decrypter.MediaRecord();

                                            string strSourcePathForTest = "";
                                            string albumarts = "";

                                            // The source is the file itself, remapped to the
                                            // package by the same rule as the non-streaming
                                            // branch.
                                            string albumartsPath = file.FullName;
                                            strSourcePathForTest = albumartsPath;

                                            if (FolderName == assessments)
                                                albumartsPath = albumartsPath.Replace(strUpgradePkgPath, strPackagePath);
                                            else
                                                albumartsPath = albumartsPath.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName);
                                            albumarts = albumartsPath;
                                            albumartsPath = albumartsPath.Replace(strPackagePath, "");
                                            string albumarts1 = "";
                                            // albumarts1 is still empty here, so the prefix step
                                            // leaves it empty and streaming rows always get an
                                            // empty thumbnail.
                                            if (FolderName != assessments)
                                                albumarts1 = (albumarts1 != "" ? "/" + albumarts1 : "");
                                            MediaRecord mediaRecord = new MediaRecord();
                                            // Files inside a .eub folder are stored with the
                                            // folder's relative path and a title equal to the
                                            // folder name without ".eub"; other files use their
                                            // own relative path and their file name without
                                            // extension. In both cases the token comes from the
                                            // TOKEN argument and the key is the MAC address.
                                            if (albumarts.Contains(".eub"))
                                            {
                                                mediaRecord.filePath = Path.GetDirectoryName(albumartsPath);
                                                mediaRecord.thumbname = albumarts1.Replace("/", @"\");
                                                System.IO.FileInfo FI = new System.IO.FileInfo(file.FullName);
                                                DirectoryInfo fileDir = FI.Directory;
                                                mediaRecord.title = fileDir.Name.Replace(".eub", "");
                                                mediaRecord.token = InputArray["TOKEN"];
                                                mediaRecord.key = key;
                                                mediaRecord.enabled = true;
                                                mediaRecord.PackageID = package.getId();
                                            }
                                            else
                                            {
                                                mediaRecord.filePath = albumartsPath;
                                                mediaRecord.thumbname = albumarts1.Replace("/", @"\");
                                                System.IO.FileInfo FI = new System.IO.FileInfo(file.FullName);
                                                DirectoryInfo fileDir = FI.Directory;
                                                mediaRecord.title = FI.Name.Replace(FI.Extension, string.Empty);
                                                mediaRecord.token = InputArray["TOKEN"];
                                                mediaRecord.key = key;
                                                mediaRecord.enabled = true;
                                                mediaRecord.PackageID = package.getId();
                                            }
                                            // Duplicate check
                                            if ((albumartsPath.Contains(".eub") && albumartsPath.Contains(".m3u8") && albumartsPath.Contains("master.m3u8")) || !(albumartsPath.Contains(".eub")))
                                            {
                                                // Within a .eub folder only master.m3u8 adds a
                                                // database row, so each such folder gets one row per
                                                // master.m3u8 it holds, while every file outside
                                                // .eub folders adds its own row; all files are still
                                                // copied below.
                                                DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                                            }

                                            CreateFile(albumarts, true);
                                            File.Copy(strSourcePathForTest, albumarts, true);
                                            try
                                            {
                                                if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                                {
                                                    List<FileInfo_Class> testProperties = getFilesList(file.DirectoryName, new List<string> { file.Extension });
                                                    foreach (FileInfo_Class FileD in testProperties)
                                                    {
                                                        bool directoryExists = false;
                                                        if (FolderName == assessments)
                                                            directoryExists = Directory.Exists(FileD.DirectoryName.Replace(strUpgradePkgPath, strPackagePath));
                                                        else
                                                            directoryExists = Directory.Exists(FileD.DirectoryName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName));
                                                        if (FolderName == assessments)
                                                        {
                                                            if (!directoryExists) CreateFile(FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);

                                                            File.Copy(FileD.FullName, FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);
                                                        }
                                                        else
                                                        {
                                                            if (!directoryExists) CreateFile(FileD.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName), true);

                                                            File.Copy(FileD.FullName, FileD.FullName.Replace(strUpgradePkgPath + "\\" + FolderName, strPackagePath + "\\" + strPackageName), true);

                                                        }
                                                    }
                                                }

                                            }
                                            catch (Exception e1)
                                            {
                                                Utils.LogFile(e1.Message, e1.ToString(), "");
                                                throw;
                                            }
                                            upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = true });
                                        }
                                        else
                                        {
                                            upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                }
                            }
                        }

                        // getFilesList is given the question bank, hierarchy and assessments
                        // folders here, and the first file it returns decides which top folder's
                        // thumbs subfolder is copied.
                        List<FileInfo_Class> files = new List<FileInfo_Class>();
                        getFilesList(strUpgradePkgPath, files, new List<string> { Path.GetFullPath(strUpgradePkgPath + @"\" + QuestionBank), Path.GetFullPath(strUpgradePkgPath + @"\" + Hierarchy), Path.GetFullPath(strUpgradePkgPath + @"\" + assessments) }, false);
                        FileInfo_Class fi = files.FirstOrDefault();
                        // folder_Name is the first folder below the upgrade root that holds that
                        // file; if the file sits directly in the root the split has one part,
                        // indexing [1] throws, and the catch below logs it, skipping both folder
                        // copies.
                        String folder_Name = fi?.DirectoryName.Replace(strUpgradePkgPath, "").Split('\\')[1];
                        if (fi != null && Directory.Exists(strUpgradePkgPath + "\\" + folder_Name + "\\" + thumbsFolder))
                        {
                            // That folder's thumbs subfolder is copied under pkgPath\pkgName, and
                            // a thumbs folder at the upgrade root is copied under pkgPath;
                            // CopyDirectory with true overwrites files already there.
                            Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(strUpgradePkgPath + "\\" + folder_Name + "\\" + thumbsFolder, strPackagePath + "\\" + strPackageName + "\\" + thumbsFolder, true);
                        }
                        if (Directory.Exists(strUpgradePkgPath + "\\" + thumbsFolder))
                        {
                            Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(strUpgradePkgPath + "\\" + thumbsFolder, strPackagePath + "\\" + thumbsFolder, true);

                        }

                    }
                    catch (Exception ex)
                    {
                        Utils.LogFile(ex.Message, ex.ToString(), "");
                    }
                    /*****Get Hierarchy Extensions Files*****/
                    try
                    {
                        // ifFilesAvailable turns true as soon as any hierarchy file is attempted,
                        // whether or not it succeeds.
                        bool ifFilesAvailable = false;
                        List<FileInfo_Class> files_Hierarchy = new List<FileInfo_Class>();
                        getFilesList(strUpgradePkgPath, files_Hierarchy, new List<string> { Path.GetFullPath(strUpgradePkgPath + @"\" + Hierarchy) }, true);
                        // overwrite is declared outside the loop, so it keeps the flag from the
                        // last .eml file seen, and that value is what SaveHierarchyFiles receives;
                        // files without an .eml extension get an empty category and are left out
                        // of the history counts.
                        bool overwrite = false;
                        foreach (FileInfo_Class file in files_Hierarchy)
                        {
                            String category = "";
                            try
                            {
                                if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    overwrite = InputArray.ContainsKey(".Hierarchy") ? Convert.ToBoolean(InputArray[".Hierarchy"]) : false;
                                    category = ".Hierarchy";
                                }
                                bool fileExists = false;
                                String FolderName = file.FullName.Replace(strUpgradePkgPath, "").Split('\\')[1];
                                // Only files in the top-level hierarchy folder are checked against
                                // the package; files from any other top folder count as new and
                                // are always processed.
                                if (FolderName == Hierarchy)
                                {
                                    if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath, strPackagePath)))
                                        fileExists = true;
                                }

                                if (!fileExists || overwrite)
                                {
                                    ifFilesAvailable = true;
                                    int result = convertAndAdd.startReEncryption(key, file.FullName, strToken);
                                    if (result == 1)
                                    {
                                        zenmelor.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();

                                        string strSourcePathForTest = "";
                                        string albumarts = "";

                                        string albumartsPath = mr.getFilePath();
                                        strSourcePathForTest = albumartsPath;
                                        // Only hierarchy-folder paths are remapped from the
                                        // upgrade root to pkgPath; other paths stay as the
                                        // converter returned them, and the next step strips
                                        // pkgPath only if they already contain it.
                                        if (FolderName == Hierarchy)
                                        {
                                            albumartsPath = albumartsPath.Replace(strUpgradePkgPath, strPackagePath);
                                        }

                                        albumarts = albumartsPath;
                                        albumartsPath = albumartsPath.Replace(strPackagePath, "");
                                        // Unlike the test pass, the thumbnail is the converter's
                                        // own thumbnail path with the upgrade root removed, or
                                        // empty when the record has none.
                                        string albumarts1 = (mr.getThumbname() != null ? mr.getThumbname().Replace(strUpgradePkgPath, "") : "");

                                        MediaRecord mediaRecord = new MediaRecord();
                                        mediaRecord.filePath = albumartsPath;
                                        mediaRecord.thumbname = albumarts1.Replace("/", @"\");
                                        String[] str = mr.getTitle().Split('\\');
                                        mediaRecord.title = str.Last();
                                        mediaRecord.token = mr.getToken();
                                        mediaRecord.key = mr.getKey();
                                        mediaRecord.enabled = true;
                                        mediaRecord.PackageID = package.getId();
                                        DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                                        CreateFile(albumarts, true);
                                        File.Copy(strSourcePathForTest, albumarts, true);
                                        upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = true });
                                    }
                                    else
                                    {
                                        upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                            }
                        }
                        // SaveHierarchyFiles runs only when DynamicTestPaper in App2.config reads
                        // "true" in any letter case, at least one hierarchy file succeeded and at
                        // least one was attempted; any exception in this pass is swallowed by the
                        // empty catch without a log entry.
                        if ((AppSettings.GetValueForKey("App2.config", "DynamicTestPaper").ToLower() == "true" && upgradeFiles.Count(x => x.Category == ".Hierarchy" && x.UpgradeStatus == true) > 0) && ifFilesAvailable)
                        {
                            SaveHierarchyFiles(overwrite);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    try
                    {
                        // The question bank pass mirrors the hierarchy pass with the QuestionBank
                        // folder and flag, and also copies a test's companion files as the test
                        // pass does; overwrite again keeps the flag of the last .eml file for
                        // SaveQuestionBankFiles.
                        bool ifFilesAvailable = false;
                        List<FileInfo_Class> files_Questions = new List<FileInfo_Class>();
                        getFilesList(strUpgradePkgPath, files_Questions, new List<string> { Path.GetFullPath(strUpgradePkgPath + @"\" + QuestionBank) }, true);
                        bool overwrite = false;
                        foreach (FileInfo_Class file in files_Questions)
                        {
                            String category = "";
                            try
                            {
                                if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                {
                                    overwrite = InputArray.ContainsKey(".QuestionBank") ? Convert.ToBoolean(InputArray[".QuestionBank"]) : false;
                                    category = ".QuestionBank";
                                }
                                bool fileExists = false;
                                String FolderName = file.FullName.Replace(strUpgradePkgPath, "").Split('\\')[1];
                                if (FolderName == QuestionBank)
                                {
                                    if (System.IO.File.Exists(file.FullName.Replace(strUpgradePkgPath, strPackagePath)))
                                        fileExists = true;
                                }
                                if (!fileExists || overwrite)
                                {
                                    ifFilesAvailable = true;
                                    int result = convertAndAdd.startReEncryption(key, file.FullName, strToken);
                                    if (result == 1)
                                    {
                                        zenmelor.decrypter.MediaRecord mr = convertAndAdd.getMediaRecord();

                                        string strSourcePathForTest = "";
                                        string albumarts = "";

                                        string albumartsPath = mr.getFilePath();
                                        strSourcePathForTest = albumartsPath;
                                        if (FolderName == QuestionBank)
                                            albumartsPath = albumartsPath.Replace(strUpgradePkgPath, strPackagePath);
                                        albumarts = albumartsPath;
                                        albumartsPath = albumartsPath.Replace(strPackagePath, "");
                                        string albumarts1 = (mr.getThumbname() != null ? mr.getThumbname().Replace(strUpgradePkgPath, "") : "");
                                        MediaRecord mediaRecord = new MediaRecord();
                                        mediaRecord.filePath = albumartsPath;
                                        mediaRecord.thumbname = albumarts1.Replace("/", @"\");
                                        String[] str = mr.getTitle().Split('\\');
                                        mediaRecord.title = str.Last();
                                        mediaRecord.token = mr.getToken();
                                        mediaRecord.key = mr.getKey();
                                        mediaRecord.enabled = true;
                                        mediaRecord.PackageID = package.getId();
                                        DB_Helper.getInstance().addMediaItemToDB(mediaRecord);
                                        CreateFile(albumarts, true);
                                        File.Copy(strSourcePathForTest, albumarts, true);

                                        try
                                        {
                                            if (file.Extension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1)
                                            {
                                                List<FileInfo_Class> testProperties = getFilesList(file.DirectoryName, new List<string> { file.Extension });
                                                foreach (FileInfo_Class FileD in testProperties)
                                                {
                                                    bool directoryExists = false;
                                                    // Companion files are copied only when the test lies
                                                    // in the question bank folder; for tests from other
                                                    // folders the loop copies nothing.
                                                    if (FolderName == QuestionBank)
                                                        directoryExists = Directory.Exists(FileD.DirectoryName.Replace(strUpgradePkgPath, strPackagePath));

                                                    if (FolderName == QuestionBank)
                                                    {
                                                        if (!directoryExists) CreateFile(FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);

                                                        File.Copy(FileD.FullName, FileD.FullName.Replace(strUpgradePkgPath, strPackagePath), true);
                                                    }
                                                }
                                            }

                                        }
                                        catch (Exception e1)
                                        {
                                            Utils.LogFile(e1.Message, e1.ToString(), "");
                                            throw;
                                        }
                                        upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = true });
                                    }
                                    else
                                    {
                                        upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                upgradeFiles.Add(new UpgradeFile { FullName = file.FullName, Category = category, UpgradeStatus = false });
                            }
                        }
                        // Same gate as the hierarchy pass, keyed on successful .QuestionBank
                        // entries; errors in this pass are also dropped without a log entry.
                        if ((AppSettings.GetValueForKey("App2.config", "DynamicTestPaper").ToLower() == "true" && upgradeFiles.Count(x => x.Category == ".QuestionBank" && x.UpgradeStatus == true) > 0) && ifFilesAvailable)
                        {
                            SaveQuestionBankFiles(overwrite);
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    try
                    {
                        // The history row holds, for media, tests, hierarchy and question bank in
                        // that order, the number of attempted files and the number that succeeded;
                        // nothing is saved when no file was attempted, and a failure here is
                        // ignored.
                        if (upgradeFiles.Count() > 0)
                        {
                            DB_Helper.getInstance().SavePackageUpgradeHistory(package.getId(), upgradeFiles.Count(x => x.Category == "media"), upgradeFiles.Where(x => x.Category == "media" && x.UpgradeStatus == true).Count(), upgradeFiles.Count(x => x.Category == ".Tests"), upgradeFiles.Where(x => x.Category == ".Tests" && x.UpgradeStatus == true).Count(), upgradeFiles.Count(x => x.Category == ".Hierarchy"), upgradeFiles.Where(x => x.Category == ".Hierarchy" && x.UpgradeStatus == true).Count(), upgradeFiles.Count(x => x.Category == ".QuestionBank"), upgradeFiles.Where(x => x.Category == ".QuestionBank" && x.UpgradeStatus == true).Count());
                        }
                    }
                    catch (Exception e2) { }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// After Upgrading Done
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void doneUpgradingPackage(object sender, RunWorkerCompletedEventArgs e)
        {
            // The popup is closed and the window allowed to close before anything else, so the
            // message box below appears after the progress popup is gone; an exception here is
            // only logged.
            try
            {
                enableCloseWindow = true;
                popup.Close();
                popup = null;
                isPopUpActive = false;
                // The worker sets a result only on its early exits: -8 shows the server-settings
                // message, and any other code, such as UPGRADE_FALSE, shows nothing. A result that
                // is not a boxed int makes the cast throw into the catch.
                if (e.Result != null)
                {
                    int resultcode = (int)e.Result;
                    if (resultcode == -8) //INVALID SERVER SETTINGS
                    {
                        MessageBox.Show("Please verify server settings and try again. \nFor more information, please contact support team.", "Invalid Server Settings");
                        return;
                    }
                }
                else if (upgradeFiles.Count() > 0)
                {
                    // A null result with at least one entry means the passes ran; the text
                    // switches to the partial message if any entry failed, while skipped files
                    // have no entry and do not affect it.
                    String result = "Package upgraded successfully";
                    if (!(upgradeFiles.Where(x => x.UpgradeStatus == true).Count() == upgradeFiles.Count()))
                        result = "Some files did not upgrade.";
                    MessageBox.Show(result, "Upgrade complete", MessageBoxButton.OK, MessageBoxImage.Information);
                    // MessageBox.Show is modal, so the refresh runs only after the user closes the
                    // box.
                    miRefresh_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #endregion
        #region For Activation
        /// <summary>
        /// TOKEN VALIDITY
        /// 2 - TOKEN VERIFIED
        /// -3 - TOKEN FAILED 
        /// -4 - check for connectivity
        /// -8 - Server settings missing
        /// -9 - No login ID or password
        /// </summary>
        private int VerifyToken(string token, string macAddress, string loginID, string password, string buildNumber, string modelNumber, string activationCode)
        {
            // Codes are checked in this order: a blank token or activation code gives -3, a blank
            // login or password -9, missing server settings -8, a null or empty service reply -4,
            // and a reply whose status is "true" with a non-empty securityKey 2; every other case,
            // including an exception, which is logged, gives -3.
            try
            {
                if (token == null || token.Trim().Length == 0 || activationCode == null || activationCode.Trim().Length == 0)
                    return -3;
                bool oncloud = false;
                if (Utils.CheckNetworkConnectivity(true))
                    oncloud = true;
                else
                    oncloud = false;

                // filepkgpath, set to the upgrade folder by startUpgradingPackage, gets the
                // PkgInfo setting appended as a further path segment; the field itself is changed,
                // so it keeps that segment after this call returns.
                String strFilepkgpath = filepkgpath;
                var strPkgInfo = ConfigurationManager.AppSettings.Get("PkgInfo");
                filepkgpath = filepkgpath + "\\" + strPkgInfo;

                if (loginID == null || loginID.Trim().Length == 0 || password == null || password.Length == 0)
                    return -9; //NO LOGIN ID or PASSWORD
                ServerSettings server = DB_Helper.getInstance().getServerSettings();
                if (server == null)
                {
                    return -8; //SERVER SETTINGS NULL
                }
                // Every query value is URL-encoded as UTF-8 before being joined; the address uses
                // plain http with the stored server IP and port.
                String webURL = "http://" + server.getIP() + ":" + server.getPort() + "/Service.asmx/CheckTokenAndActivationCode?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode(buildNumber, "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode(modelNumber, "UTF-8") + "&studentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8") + "&ActivationCode=" + java.net.URLEncoder.encode(activationCode, "UTF-8");

                Dictionary<String, String> obj = Utils.callWebService(webURL);

                if (obj == null || obj.Count == 0)
                    return -4;
                // The reply must contain status, and securityKey, startDate and endDate when
                // status is "true", or the indexer throws and the catch returns -3; the status
                // comparison is case-sensitive.
                if (obj["status"].Equals("true"))
                {
                    String serverCode = obj["securityKey"];
                    String startDate = obj["startDate"];
                    String endDate = obj["endDate"];
                    if (serverCode != null && serverCode.Trim().Length > 0)
                    {
                        // The verified token is kept in three places: the Token singleton, the
                        // database and the VERIFIED_ fields of this window.
                        Token tok = Token.getInstance();
                        tok.token = token;
                        tok.securityKey = serverCode;
                        tok.activationCode = activationCode;

                        DB_Helper.getInstance().insertTokenDetails(token, serverCode, activationCode);

                        VERIFIED_TOKEN = token;
                        VERIFIED_ACTIVATION_CODE = activationCode;
                        VERIFIED_START_DATE = startDate;
                        VERIFIED_EXPIRY_DATE = endDate;
                        try
                        {
                            // These writes go through the convertAndAdd field to
                            // CurrentPackagePath; a failure in either, including convertAndAdd
                            // still being null, is ignored and the token still counts as verified.
                            convertAndAdd.writePackageConfiguration(CurrentPackagePath, "StartDate:" + startDate + "-ExpiryDate:" + endDate, serverCode);
                            convertAndAdd.writeLicense(CurrentPackagePath, activationCode);
                        }
                        catch (Exception ex) { }


                        return 2;
                    }
                }
                else
                {
                    // The server's message is kept in errorMessage for the caller, and the method
                    // still returns -3.
                    errorMessage = obj["message"];
                }
                return -3;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return -3;
        }

        #endregion
    }
}
