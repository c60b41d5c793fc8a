/*
 * Imports a package folder into the media library on a BackgroundWorker, then finishes on the UI
 * side. startImportingPackage checks the license, re-encrypts each file, records it in the
 * database and sets e.Result to an error code when it stops early. updateImportingProgress moves
 * the popup's progress bar. doneImportingPackage reports those codes, or starts a second worker
 * that saves question bank files and then shows a message based on the counters. The steps share
 * filesImportedCount, filesNotImportedCount, the VERIFIED_* fields, popup and the Current package
 * fields, so the three handlers must run in this order for one import at a time.
 */
#region NAMESPACE IMPORTS

using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using System.IO.Compression;
using zenmelor.decrypter;
using zenmelor.decrypter.utils;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using AxShockwaveFlashObjects;
using System.Text.RegularExpressions;
using Control = System.Windows.Controls.Control;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;
using System.Windows.Media.TextFormatting;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using CheckBox = System.Windows.Controls.CheckBox;
using SHIELD.Helpers;

#endregion
#region CLASS

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Adapter.xaml
    /// </summary>
    public partial class Adapter : Window, INotifyPropertyChanged
    {
        #region BACKGROUND_WORKER_EVENT_HANDLERS
        /// <summary>
        /// This method imports the media files located in the Package into the library.
        /// </summary>
        private void startImportingPackage(object sender, DoWorkEventArgs e)
        {
            try
            {
                // e.Argument holds the package folder path; a null argument throws here and ends
                // up in the outer catch, leaving e.Result null.
                string path = e.Argument.ToString();
                if (path != null && path != "" && path.Trim().Length > 0)
                {
                    
                    string loginID = DB_Helper.getInstance().getStudentLoginID();
                    string password = DB_Helper.getInstance().getStudentLoginPassword();
                    SHIELD.ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                    // Without server settings the import stops before touching any file;
                    // doneImportingPackage reads -8 as "Invalid Server Settings".
                    if (serverSettings == null)
                    {
                        e.Result = -8;
                        return;

                    }

                    // The one ConvertAndAdd instance is kept in a field and reused for every
                    // re-encryption, license read and open-limit read below, so it must be built
                    // before the loop.
                    convertAndAdd = new ConvertAndAdd(path, loginID, password, serverSettings.getIP(), serverSettings.getPort(), "Windows", "Windows-Build");


                    List<FileInfo_Class> li = new List<FileInfo_Class>();
                    // getFilesList fills li; li's order drives both the import order and the
                    // progress percentage.
                    getFilesList(path, li);
                    filepkgpath = path;
                    // The MAC-address string acts as the device key: it is passed to every
                    // verification and re-encryption and stored as the key of deferred records.
                    String STRsrno = Utils.GetMACAddress(null);
                    String masterToken = "";
                    
                    // An optional "stream" file in the package supplies the master token; when it
                    // is absent or decrypts to blank, the loop falls back to the Token singleton.
                    if (System.IO.File.Exists(Path.Combine(path, "stream")))
                    {
                        masterToken = zenmelor.decrypter.utils.Utils.commonDecryptionFromBytes(File.ReadAllBytes(Path.Combine(path, "stream")));
                    }
                    List<FileInfo_Class> FCliList = new List<FileInfo_Class>();
                    int result = 0;
                    int ret = 0;
                    // Each file is either deferred to FCliList or verified and re-encrypted here;
                    // an unverified file ends the whole import, but records already written stay
                    // in the database.
                    foreach (FileInfo_Class FCli in li)
                    {
                        // Entries with the mp4 extension that are directories, and zero-length
                        // files, never go to re-encryption; they are deferred and registered as-is
                        // after the loop.
                        if (FCli.Extension == FileTypesExtension.mp4 && File.GetAttributes(FCli.FullName).HasFlag(FileAttributes.Directory))
                        {
                            FCliList.Add(FCli);
                        }
                        else if (new FileInfo(FCli.FullName).Length == 0)
                        {
                            FCliList.Add(FCli);
                        }
                        else
                        {
                            // Verification runs only while VERIFIED_TOKEN is blank; otherwise this
                            // block is skipped and result keeps its value from the previous file
                            // (0 before the first), so a file is imported only when that earlier
                            // result was 2.
                            if (String.IsNullOrEmpty(VERIFIED_TOKEN.Trim()))
                            {
                                // This first four-argument call acts as a probe: its return is
                                // kept as result, and only -15 leads to the license-key lookup
                                // below.
                                result = convertAndAdd.startReEncryption(STRsrno, FCli.FullName, VERIFIED_TOKEN, VERIFIED_ACTIVATION_CODE);
                                
                                if (string.IsNullOrWhiteSpace(masterToken))
                                    masterToken = zenmelor.decrypter.Token.getInstance().getToken();
                                if (result == -15)
                                {
                                    string proKey = "";
                                    // A key comes from the package's "license" file first;
                                    // otherwise the online-package row stored under
                                    // CurrentPackageName supplies it, and if neither has a key the
                                    // verifyToken path below is used.
                                    if (System.IO.File.Exists(Path.Combine(path, "license")))
                                    {
                                        proKey = convertAndAdd.getLicense(Path.Combine(path, "license"));
                                    }
                                    else
                                    {
                                        //If license file is not there in package (If it is only single pkg), fetch it from local DB
                                        SHIELD.Helpers.TBL_ONLINE_PACKAGE package = DB_Helper.getInstance().getOnlinePackageByName(CurrentPackageName);
                                        if (package != null)
                                        {
                                            if (!string.IsNullOrWhiteSpace(package.LicenseKey))
                                                proKey = package.LicenseKey;
                                        }
                                        
                                    }
                                    if (!string.IsNullOrWhiteSpace(proKey))
                                    {
                                        string proKeyFinal = proKey;
                                        result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", proKeyFinal);



                                        // -3 from VerifyToken means the key was rejected, so the
                                        // user is asked for another one.
                                        if (result == -3)
                                        {
                                            // Dispatcher.Invoke is synchronous, so the worker
                                            // waits here while the dialog runs on the UI thread;
                                            // it can read the updated result once the lambda
                                            // returns.
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                string proKey1 = "";
                                                ProductKeyBox.ProductKeyBox f2 = new ProductKeyBox.ProductKeyBox(4, null, "");
                                                // The dialog repeats until a key verifies with 2.
                                                // Cancelling returns from the lambda with result
                                                // still not 2, so the file below takes the -3 path.
                                                while (result != 2)
                                                {
                                                    // The progress popup is hidden while the modal key
                                                    // dialog is open and shown again before the next
                                                    // verification.
                                                    popup.Hide();
                                                    // The entered key is the four KeyParts joined with
                                                    // dashes, for example "AAAA-BBBB-CCCC-DDDD".
                                                    if (f2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                                        proKey1 = f2.KeyParts[0] + "-" + f2.KeyParts[1] + "-" + f2.KeyParts[2] + "-" + f2.KeyParts[3];
                                                    else
                                                        return;
                                                    popup.Show();
                                                    result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", proKey1);

                                                    if (result != 2)
                                                    {
                                                        // After a failed attempt the errorMessage field is
                                                        // shown in the dialog before it opens again.
                                                        f2.ErrorMessage = errorMessage;
                                                    }
                                                }
                                            }
                                               ));
                                        }
                                    }
                                    else
                                    {
                                        // With no key available the plain verifyToken runs first;
                                        // a non-empty UNIQUE_PKG_NAME_ACT_CODE then overrides its
                                        // result with a keyed verification.
                                        result = verifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build");

                                        if (Convert.ToString(UNIQUE_PKG_NAME_ACT_CODE) != "")
                                            result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", UNIQUE_PKG_NAME_ACT_CODE);
                                    }

                                }

                            }

                            // 2 is the only result that lets a file be re-encrypted; any other
                            // value aborts with -3.
                            if (result == 2)
                            {
                                // This three-argument call re-encrypts the file under
                                // VERIFIED_TOKEN; 1 means success, and getMediaRecord then holds
                                // the converted file's details.
                                ret = convertAndAdd.startReEncryption(STRsrno, FCli.FullName, VERIFIED_TOKEN);

                                if (ret == 1)
                                {
                                    zenmelor.decrypter.MediaRecord record = convertAndAdd.getMediaRecord();
                                    // Stored paths are relative: the package root is stripped, so
                                    // "C:\Pkgs\Pkg\Ch1\intro.mp4" with CurrentPackagePath
                                    // "C:\Pkgs" becomes "\Pkg\Ch1\intro.mp4".
                                    string file = record.getFilePath().Replace(CurrentPackagePath, "");
                                    string thumbName = "";
                                    // Failures while building the thumbnail name are swallowed,
                                    // leaving thumbName empty so the record is still added.
                                    try
                                    {
                                        string pathToThumb = ConfigurationManager.AppSettings.Get("thumbsFolder");
                                        string TestsFolder = ConfigurationManager.AppSettings.Get("TestsFolder");
                                        if (record.getThumbname() != null)
                                        {
                                            // The first occurrence of the tests folder (for test
                                            // files) or the package name is replaced with the
                                            // thumbs folder; for example "\Pkg\Ch1\intro.mp4" with
                                            // thumbsFolder "thumbs" becomes
                                            // "\thumbs\Ch1\intro.mp4".
                                            Regex middlePath = new Regex(Regex.Escape(file.Contains(TestsFolder) ? TestsFolder : CurrentPackageName));
                                            string tempThumb = middlePath.Replace(file, pathToThumb, 1);
                                            // The last dot becomes an underscore and ".png" is
                                            // appended, so "\thumbs\Ch1\intro.mp4" turns into
                                            // "\thumbs\Ch1\intro_mp4.png".
                                            var pos = tempThumb.LastIndexOf('.');
                                            if (pos >= 0)
                                                tempThumb = tempThumb.Substring(0, pos) + "_" + tempThumb.Substring(pos + 1);
                                            thumbName = tempThumb + ".png";
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    MediaRecord mr = new MediaRecord();
                                    mr.filePath = file;
                                    mr.title = record.getTitle();
                                    // Only the part after the last backslash is kept as the title,
                                    // so "Ch1\Intro" becomes "Intro".
                                    var arr = record.getTitle().Split(new char[] { '\\' });

                                    mr.title = arr.Last();

                                    // A title containing "???" is replaced by the file name
                                    // without its extension.
                                    if (mr.title.Contains("???"))
                                        mr.title = Path.GetFileNameWithoutExtension(file);
                                    mr.thumbname = thumbName.Replace("/", @"\");
                                    mr.key = record.getKey();
                                    mr.token = record.getToken();
                                    mr.enabled = true;
                                    // -1 marks the record as not yet linked to a package;
                                    // update_media_PackageID_By_token sets the real id once the
                                    // package row exists.
                                    mr.PackageID = -1;

                                    DB_Helper.getInstance().addMediaItemToDB(mr);
                                    // These counters choose the completion message in
                                    // doneImportingPackage and must be reset there for the next
                                    // import.
                                    filesImportedCount++;
                                }
                                else
                                    filesNotImportedCount++;
                            }
                            else
                            {
                                // One unverified file stops the whole import; doneImportingPackage
                                // reads -3 as an invalid license and clears the verified state.
                                e.Result = -3;
                                return;
                            }
                            // Progress is this file's position over the total, truncated; the
                            // third of eight files gives 3/8*100 = 37.5, reported as 37.
                            double t = li.IndexOf(FCli) + 1;
                            double t1 = li.Count;
                            int percentage = (int)((t / t1) * 100);
                            (sender as BackgroundWorker).ReportProgress(percentage);
                        }
                    }


                    // Deferred entries are recorded without re-encryption, keyed by the device
                    // string and VERIFIED_TOKEN.
                    if (FCliList.Count > 0)
                    {
                        if (!String.IsNullOrWhiteSpace(VERIFIED_TOKEN))
                        {
                            // The security key comes from the Token singleton when it holds a
                            // non-blank token equal to VERIFIED_TOKEN and a non-blank security
                            // key; otherwise it is looked up in the database by VERIFIED_TOKEN.
                            Token token = Token.getInstance();
                            String skey = "";
                            if (token == null || token.token == null || token.token.Trim().Length == 0 || token.securityKey == null || token.securityKey.Trim().Length == 0)
                            {
                                skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            }
                            else
                            {
                                if (token.token.Equals(VERIFIED_TOKEN))
                                    skey = token.securityKey;
                                else
                                    skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            }

                            foreach (FileInfo_Class FCli in FCliList)
                            {
                                MediaRecord mr = new MediaRecord();
                                string file = FCli.FullName.Replace(CurrentPackagePath, "");
                                mr.filePath = file;
                                mr.title = Path.GetFileNameWithoutExtension(FCli.FullName);
                                mr.thumbname = "";
                                mr.key = STRsrno;
                                mr.token = VERIFIED_TOKEN;
                                mr.enabled = true;
                                mr.PackageID = -1;

                                DB_Helper.getInstance().addMediaItemToDB(mr);
                                filesImportedCount++;
                            }
                        }
                        else
                        {
                            // With no verified token yet, each deferred entry is verified using
                            // only the package's "license" file, with no fallback to the database
                            // key.
                            foreach (FileInfo_Class FCli in FCliList)
                            {
                                // VERIFIED_TOKEN is blank in this branch, so every deferred entry
                                // goes through verification.
                                if (String.IsNullOrEmpty(VERIFIED_TOKEN.Trim()))
                                {
                                    if (System.IO.File.Exists(Path.Combine(path, "license")))
                                    {
                                        string proKey = convertAndAdd.getLicense(Path.Combine(path, "license"));
                                        result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", proKey);



                                        if (result == -3)
                                        {
                                            this.Dispatcher.Invoke(new Action(() =>
                                            {
                                                string proKey1 = "";
                                                ProductKeyBox.ProductKeyBox f2 = new ProductKeyBox.ProductKeyBox(4, null, "");
                                                while (result != 2)
                                                {
                                                    popup.Hide();
                                                    if (f2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                                        proKey1 = f2.KeyParts[0] + "-" + f2.KeyParts[1] + "-" + f2.KeyParts[2] + "-" + f2.KeyParts[3];
                                                    else
                                                        return;
                                                    popup.Show();
                                                    result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", proKey1);

                                                    if (result != 2)
                                                    {
                                                        f2.ErrorMessage = errorMessage;
                                                    }
                                                }
                                            }));

                                        }
                                    }
                                    else
                                    {
                                        result = verifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build");
                                        if (Convert.ToString(UNIQUE_PKG_NAME_ACT_CODE) != "")
                                            result = VerifyToken(masterToken, STRsrno, loginID, password, "Windows", "Windows-Build", UNIQUE_PKG_NAME_ACT_CODE);
                                    }

                                }

                                // As in the main loop, any result other than 2 aborts the import
                                // with -3.
                                if (result == 2)
                                {
                                    Token token = Token.getInstance();
                                    String skey = "";
                                    if (token == null || token.token == null || token.token.Trim().Length == 0 || token.securityKey == null || token.securityKey.Trim().Length == 0)
                                    {
                                        skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                                    }
                                    else
                                    {
                                        if (token.token.Equals(VERIFIED_TOKEN))
                                            skey = token.securityKey;
                                        else
                                            skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                                    }
                                    MediaRecord mr = new MediaRecord();
                                    string file = FCli.FullName.Replace(CurrentPackagePath, "");
                                    mr.filePath = file;
                                    mr.title = Path.GetFileNameWithoutExtension(FCli.FullName);
                                    mr.thumbname = "";
                                    mr.key = STRsrno;
                                    mr.token = VERIFIED_TOKEN;
                                    mr.enabled = true;
                                    mr.PackageID = -1;

                                    DB_Helper.getInstance().addMediaItemToDB(mr);
                                    filesImportedCount++;
                                }
                                else
                                {
                                    e.Result = -3;
                                    return;
                                }
                                // li.IndexOf is used because deferred entries keep their position
                                // in the full list, so progress can jump forward here.
                                double t = li.IndexOf(FCli) + 1;
                                double t1 = li.Count;
                                int percentage = (int)((t / t1) * 100);
                                (sender as BackgroundWorker).ReportProgress(percentage);
                            }

                        }

                    }

                    // The package row is created only when at least one file was recorded and a
                    // package path is known.
                    if (filesImportedCount > 0)
                    {
                        if (CurrentPackagePath != null && CurrentPackagePath.Trim().Length > 0)
                        {
                            Token token = Token.getInstance();
                            String skey = "";
                            if (token == null || token.token == null || token.token.Trim().Length == 0 || token.securityKey == null || token.securityKey.Trim().Length == 0)
                            {
                                skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            }
                            else
                            {
                                if (token.token.Equals(VERIFIED_TOKEN))
                                    skey = token.securityKey;
                                else
                                    skey = DB_Helper.getInstance().getSecurityKey(VERIFIED_TOKEN);
                            }
                            // setPkgValidity is given the security key chosen above; when it
                            // returns false, the start and expiry dates come from the VERIFIED_*
                            // fields instead of ConvertAndAdd.
                            bool dateflag = ConvertAndAdd.setPkgValidity(CurrentPackagePath, skey);

                            string startDate = ConvertAndAdd.getStartDate();
                            string expDate = ConvertAndAdd.getExpiryDate();
                            if (!dateflag)
                            {
                                startDate = VERIFIED_START_DATE;
                                expDate = VERIFIED_EXPIRY_DATE;
                            }
                            // "-1" stands for "no limit found"; a missing "openlimit" file or a
                            // negative value falls back to OpenLimit in App2.config, and a parse
                            // error leaves the value unchanged.
                            string openLimit = "-1";
                            if (File.Exists(Path.Combine(path, "openlimit")))
                            {
                                openLimit = convertAndAdd.getOpenLimit(Path.Combine(path, "openlimit"));
                            }
                            try
                            {
                                if (Convert.ToInt32(openLimit) < 0)
                                    openLimit = Convert.ToString(AppSettings.GetValueForKey("App2.config", "OpenLimit"));
                            }
                            catch (Exception)
                            {

                            }
                            // The timestamp from Utils.Millis goes into the package row next to
                            // the name, path and the chosen dates.
                            Package pck = new Package(CurrentPackageName, CurrentPackagePath, Utils.Millis.ToString() ?? "", true, "YetToBeDecided", startDate, expDate);
                            try
                            {
                                // An empty, null or unparsable open limit is stored as 0.
                                pck.OpenLimit = Convert.ToInt32((openLimit == "" || openLimit == null) ? "0" : openLimit);
                            }
                            catch (Exception)
                            {
                                pck.OpenLimit = 0;
                                
                            }

                            try
                            {
                               // An insert failure is only logged; the lookup below then decides
                               // whether the import counts as failed.
                               DB_Helper.getInstance().addPackagetoDB(pck);
                            }
                            catch (Exception ex)
                            {
                                Utils.LogFile(ex.Message, ex.ToString(), "");
                            }
                            Package tp = null;
                            try
                            {
                                // The stored row is read back to get its id, and the most recent
                                // tokens-table row is linked to it.
                                tp = DB_Helper.getInstance().getPackageFromDB(CurrentPackageName, CurrentPackagePath);
                                int last_token_ID = DB_Helper.getInstance().getLastTokenID();
                                DB_Helper.getInstance().update_TOKENS_TABLE_PackageID_ByID(last_token_ID, tp.getId());
                            }
                            catch (Exception ex)
                            {
                                Utils.LogFile(ex.Message, ex.ToString(), "");
                                // Setting the count to 0 makes doneImportingPackage report "Can't
                                // add Package to the library".
                                filesImportedCount = 0; //package not in the library: report the import as failed
                            }
                            
                            try{
                             // This replaces the -1 PackageID on every media row carrying
                             // VERIFIED_TOKEN; if tp is null the exception is swallowed and the
                             // rows stay at -1.
                             DB_Helper.getInstance().update_media_PackageID_By_token(VERIFIED_TOKEN, Convert.ToString(tp.getId()));
                            }
                            catch (Exception) { }
                            // Clearing the token makes the next import verify again.
                            VERIFIED_TOKEN = null;
                        }
                    }
                }
               
               
            }
            catch (Exception exc)
            {
                // Any unexpected exception is logged and leaves e.Result null, so
                // doneImportingPackage judges the outcome by the file counters alone.
                Utils.LogFile(exc.Message, exc.ToString(),"");
            }
        }


        /// <summary>
        /// This method Handle updating importing progress
        /// </summary>
        private void updateImportingProgress(object sender, ProgressChangedEventArgs e)
        {
            try
            {
                // BackgroundWorker raises ProgressChanged on the context that called
                // RunWorkerAsync, which lets the popup's progress bar be set here.
                Console.WriteLine("Progress: " + e.ProgressPercentage);
                popup.prgTest.Value = e.ProgressPercentage;
            }
            catch (Exception exc)
            {
                Utils.LogFile(exc.Message, exc.ToString(),"");
            }
        }

        private void doneImportingPackage(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The first popup is always closed, whatever the outcome.
                enableCloseWindow = true;
                popup.Close();
                popup = null;
                isPopUpActive = false;
                // startImportingPackage catches its own exceptions, so e.Result is either null or
                // one of the ints it set; null means no early stop.
                if (e.Result != null)
                {
                    int result = (int)e.Result;
                    //Invalid Server Settings
                    if (result == -8)
                    {
                        // Each error path clears the token, activation code and dates, so a later
                        // import starts unverified.
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;

                        System.Windows.MessageBox.Show("Please verify server settings and try again. \nFor more information, please contact concerneed representatice.", "Invalid Server Settings");

                        return;
                    }
                    //Invalid Token
                    if (result == -3)
                    {
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;

                        System.Windows.MessageBox.Show("Enter activation key to make the package accessible.", "Invalid License");

                        return;
                    }
                    //Package size limit exceeded
                    if (result == Constant.DIR_SIZE_EXCEEDED)
                    {
                        VERIFIED_TOKEN = null;
                        VERIFIED_ACTIVATION_CODE = null;
                        VERIFIED_START_DATE = null;
                        VERIFIED_EXPIRY_DATE = null;

                        System.Windows.MessageBox.Show("Package size limit exceeded.", "Can't import package");

                        return;
                    }
                }

                // After the import, a second popup and worker save the hierarchy and question bank
                // files before the final result is shown.
                popup = new PopUp();
                popup.ProgressLable.Text = "Importing Question Bank files for first time, \nthis may take few seconds/minutes depending on your system configuration.";
                if (!popup.IsActive)
                {
                    popup.Owner = this;
                    enableCloseWindow = false;
                    popup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    popup.Show();
                    isPopUpActive = true;
                }
                BackgroundWorker worker1 = new BackgroundWorker();
                worker1.WorkerReportsProgress = true;
                worker1.DoWork += (a,b) =>
                {
                    // The comparison ignores case, so "True" in App2.config also turns on the
                    // save.
                    if(AppSettings.GetValueForKey("App2.config", "DynamicTestPaper").ToLower()=="true")
                    {
                       SaveHierarchyFiles(true);
                       SaveQuestionBankFiles(true);
                    }
                };
                worker1.WorkerReportsProgress = true;
                worker1.RunWorkerCompleted += (a,b) =>
                {
                    enableCloseWindow = true;
                    // The second popup is closed on completion, which BackgroundWorker raises on
                    // the UI context that started it.
                    popup.Close();
                    popup = null;
                    isPopUpActive = false;
                    // These sync calls are queued on the UI dispatcher after the popup closes, so
                    // the message below is not held up by them.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {

                        SHIELD.Helpers.SyncData.GetServerMacAddressUpdateStatus();
                        SHIELD.Helpers.SyncData.GetIsStreamingAndDownlaodingAllowed(true);
                        SHIELD.Helpers.SyncData.GetPlayerParameters(false);
                        SHIELD.Helpers.SyncData.GetLiveStreamDetailsForPlayer(true);
                        SHIELD.Helpers.SyncData.GetScreenCaptureApps(true, false);

                    }));
                    // No imported files means failure; otherwise it is a full success when nothing
                    // failed and a partial success when some files were not added.
                    if (filesImportedCount == 0)
                        System.Windows.MessageBox.Show("Can't add Package to the library,", "Failed");
                    else if (filesNotImportedCount == 0)
                    {
                        System.Windows.MessageBox.Show("Successfully added Package to the library,\nyou can start browsing through the package.", "Success");
                        atleastOnePackageActivated = true;
                    }
                    else if (filesNotImportedCount > 0 && filesImportedCount > 0)
                    {
                        System.Windows.MessageBox.Show("Successfully added Package to the library,\nbut some files are not added.\nyou can start browsing through the package.", "Success");
                        atleastOnePackageActivated = true;
                    }
                    VERIFIED_ACTIVATION_CODE = null;
                    VERIFIED_TOKEN = null;
                    VERIFIED_START_DATE = null;
                    VERIFIED_EXPIRY_DATE = null;

                    // Resetting the counters and the verified state keeps the next import from
                    // inheriting this import's totals or token.
                    filesNotImportedCount = 0;
                    filesImportedCount = 0;
                    // miRefresh_Click is called directly to reload the library view.
                    miRefresh_Click(null, null);
                    importCount++;
                };
                // The second worker starts only after the first import's errors have been ruled
                // out.
                worker1.RunWorkerAsync();
            }
            catch (Exception exc )
            {
                // Exceptions while reporting or starting the second worker are only logged.
                Utils.LogFile(exc.Message, exc.ToString(),"");
            }
        }

        #endregion
    }

    #endregion
}
