/*
 * Handles the licence and content side of the adapter window: it verifies a device token, decrypts
 * package files for one-time use, and imports the decrypted hierarchy and question bank XML into
 * the database. It also lists package files, removes folder trees, and reacts to an update check
 * by downloading a setup file. verifyToken stores the security key in the Token singleton and the
 * database, and DecryptFile later reads that key back through getSecurityKey, so verification must
 * succeed before decryption. The save routines call DecryptFile for each known file, deserialize
 * it, save it, and then delete the decrypted copy. The popup, filepkgpath, CurrentPackagePath and
 * CurrentPackageName fields are shared across these methods.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text;
using System.Timers;
using System.Security;
using System.Web;
using System.Windows;
using zenmelor.decrypter;
using SHIELD.TestPaper;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Controls;
using SHIELD.QuestionBankHelpers;
using Newtonsoft.Json;
using Microsoft.VisualBasic.Devices;

namespace PELRARA
{
    /// <summary>
    /// Serves as an adapter to expose necessary SHIELD functionality to smp windows user interface
    /// </summary>
    public partial class Adapter : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Verifies given token's liveliness by communicating with the server
        /// </summary>
        /// <param name="token">Token string</param>
        /// <param name="macAddress">MAC Address of the Device</param>
        /// <param name="loginID">LoginID provided by User</param>
        /// <param name="password">Password provided by user</param>
        /// <param name="buildNumber">Device Build Number</param>
        /// <param name="modelNumber">Device Model Number</param>
        private int verifyToken(String token, String macAddress, String loginID, String password, String buildNumber, String modelNumber)
        {
            
            // Any exception thrown below, including a missing key in the web service map or a null
            // member in the offline JSON, is logged by the catch and the method returns -3.
            try
            {
                //Check validation for token
                if (token == null || token.Trim().Length == 0) return -3;

                // The network check only decides whether the offline package check below is
                // forced.
                bool isOnline = false;
                // This starting value is always overwritten by the file-existence test below.
                bool exists = true;
                if (Utils.CheckNetworkConnectivity(true))
                {
                    isOnline = true;
                }
                else
                {
                    isOnline = false;
                }

                //Check offline package verification
                var Root = filepkgpath;
                // If the PkgInfo setting is missing, AppSettings.Get returns null, so the path
                // ends in a bare backslash and the existence test fails.
                String FileName = ConfigurationManager.AppSettings.Get("PkgInfo");
                // Root keeps the folder as it was before this call, and the field itself now has
                // the configured file name appended; Root is the value passed to the offline
                // verifier.
                filepkgpath = filepkgpath + "\\" + FileName;

                // here i am checking the file exit in the window drive+\smpsin, this condition is added for support offline initial login...
                if (System.IO.File.Exists(filepkgpath))
                {
                    exists = true;
                }
                else
                {
                    exists = false;
                }

                // The offline branch is taken when there is no network, or when the package info
                // file exists even though the device is online. The server path below runs only
                // when the device is online and the file is absent.
                if (!isOnline || exists)
                {
                    // The condition is constant and the loop body returns on every path, so this
                    // block runs exactly once.
                    if (true)
                    {
                        while (true)
                        {
                            OfflineTokenVerification offline = new OfflineTokenVerification();
                            // The offline verifier is given the token currently held by the Token
                            // singleton, not the token parameter.
                            var json = offline.verifyToken(Root, zenmelor.decrypter.Token.getInstance().getToken(), macAddress);

                            // A null or blank JSON result skips the checks and falls through to
                            // the -3 return below.
                            if (json != null && json.Trim().Length > 0)
                            {
                                offlinePkgInfoss offlinePackage = JsonConvert.DeserializeObject<offlinePkgInfoss>(json);
                                if (offlinePackage != null)
                                {
                                    var macaddressValue = offlinePackage.deviceInfo.macAddress;
                                    // The MAC from the package is compared without hyphens, so
                                    // "00-1A-2B" becomes "001A2B"; the macAddress argument must
                                    // already be in that form to match.
                                    var macaddresssValue = macaddressValue.Replace("-", "");

                                    // Both the package token and the de-hyphenated MAC must match;
                                    // a mismatch in either one returns -3.
                                    if ((offlinePackage.securityInfo.token.Equals(zenmelor.decrypter.Token.getInstance().getToken())) && (macaddresssValue.Equals(macAddress)))
                                    {
                                        // The parameter token and the package's secret key are
                                        // stored in the singleton and the database. DecryptFile
                                        // later fetches this key by token.
                                        Token tk = Token.getInstance();
                                        tk.token = token;
                                        tk.securityKey = offlinePackage.securityInfo.secretKey;
                                        DB_Helper.getInstance().insertTokenDetails(tk.token, tk.securityKey);

                                        // VERIFIED_TOKEN records the accepted token for the rest
                                        // of the window.
                                        VERIFIED_TOKEN = token;
                                        // 2 is the success code; the failure paths return negative
                                        // codes.
                                        return 2;
                                    }
                                    else
                                    {
                                        return -3;
                                    }
                                }

                            }
                            return -3;
                        }
                    }
                }


                //Validate Login ID and password
                if (loginID == null || loginID.Trim().Length == 0 || password == null || password.Length == 0) return -9;

                //Get Server settings from Database
                SHIELD.ServerSettings settings = DB_Helper.getInstance().getServerSettings();

                //Check for server settings
                if (settings == null) return -8;

                //Construct URL
                String url = "http://" + settings.getIP() + ":" + settings.getPort() + "/Service.asmx/CheckToken?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&Token=" + java.net.URLEncoder.encode(token, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode(buildNumber, "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode(modelNumber, "UTF-8") + "&studentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(password, "UTF-8");

                //Call web service
                System.Collections.Generic.Dictionary<string, string> map = Utils.callWebService(url);

                //Check if web service call failed or not
                if (map == null || map.Count == 0) return -4;

                // A non-negative activationStatus (for example "0") leads to the product key
                // prompt. A negative one (for example "-1") goes to the plain status check in the
                // else branch.
                if (!(Convert.ToInt32(map["activationStatus"]) < 0))
                {
                    // Starting at -3 makes the dialog loop run at least once, and this is the
                    // value returned if the user cancels on the first prompt.
                    int result = -3;
                    // Dispatcher.Invoke runs the lambda synchronously on the UI thread, so result
                    // already holds its final value when it is returned after the call.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        string productkey = "";
                        // One key box is reused for every attempt, so the error text from a failed
                        // attempt appears on the same dialog the user sees next.
                        ProductKeyBox.ProductKeyBox productKeyBox = new ProductKeyBox.ProductKeyBox(4, null, "");
                        // The prompt repeats until the key-checking overload VerifyToken returns
                        // 2, or until the user cancels.
                        while (result != 2)
                        {
                            // The progress popup is hidden while the modal key box is shown, then
                            // shown again for the verification call.
                            popup.Hide();
                            if (productKeyBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                // The four entered parts are joined with hyphens, so "AB12",
                                // "CD34", "EF56" and "GH78" give "AB12-CD34-EF56-GH78".
                                productkey = productKeyBox.KeyParts[0] + "-" + productKeyBox.KeyParts[1] + "-" + productKeyBox.KeyParts[2] + "-" + productKeyBox.KeyParts[3];
                            }
                            else
                            {
                                // This return leaves only the lambda; the outer method then
                                // returns the last result, which is -3 or the code from the
                                // previous failed attempt.
                                return;
                            }
                            popup.Show();
                            // The overload with a product key argument performs the actual server
                            // check for this attempt.
                            result = VerifyToken(token, macAddress, loginID, password, buildNumber, modelNumber, productkey);
                            if (result != 2)
                            {
                                // The errorMessage field is copied onto the box before it is shown
                                // again.
                                productKeyBox.ErrorMessage = errorMessage;
                            }
                        }
                    }));
                    // Returns 2 on success. Otherwise it returns the code left over from the
                    // cancelled loop.
                    return result;
                }
                else
                {
                    //Check for result
                    if (map["status"].Equals("true"))
                    {
                        // The server's security key must be present and non-blank, or verification
                        // fails with -3.
                        String securityKey = map["securityKey"];
                        if (securityKey == null || securityKey.Trim().Length == 0) return -3;

                        Token tk = Token.getInstance();
                        tk.token = token;
                        tk.securityKey = securityKey;
                        // As in the offline branch, the key is kept both in memory and in the
                        // database for later decryption.
                        DB_Helper.getInstance().insertTokenDetails(token, securityKey);

                        VERIFIED_TOKEN = token;
                        return 2;
                    }
                }

                //Return success else return the corresponding error code
                return -3;
            }
            catch (Exception e)
            {
                // After logging, control falls to the -3 return below.
                Utils.LogFile(e.Message, e.ToString());
            }

            //Do not change this error code, so that the Framework can explicitly call for revalidation
            return -3;
        }

        /// <summary>
        /// As name suggests, this method decrypts the passed file
        /// </summary>
        /// <param name="ActualfilePath">String</param>
        private String DecryptFile(String ActualfilePath)
        {
           
            // Declared outside the try block so the finally block can clear it.
            DecryptAndPlay obj_decryptplay = null;
            try
            {
                // Three candidate base folders: local app data, roaming app data and the temp
                // path.
                String[] srtarr = { Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Path.GetTempPath() };
                var dirRoot = "Window";
                // Next() is non-negative, so the remainder modulo 3 picks index 0, 1 or 2 at
                // random.
                String sdcardPath = srtarr[new Random().Next() % srtarr.Length];
                // A shared "Window" subfolder is created once under the chosen base and is never
                // removed by this file.
                sdcardPath = Path.Combine(sdcardPath, dirRoot);
                if (!(Directory.Exists(sdcardPath)))
                    Directory.CreateDirectory(sdcardPath);

                String dirRoot1 = sdcardPath;
                sdcardPath = Path.Combine(sdcardPath, Guid.NewGuid().ToString());
                Directory.CreateDirectory(sdcardPath);
                String dirRoot2 = sdcardPath;
                // The timestamp folder name comes from TempDirectoryName and adds a second unique
                // level below the GUID folder.
                sdcardPath = Path.Combine(sdcardPath, TempDirectoryName());
                Directory.CreateDirectory(sdcardPath);

                // A random extension made of a dot and three uppercase letters, such as ".QXF".
                String rand1 = "." + RandomString(3);
                var sdRoot = sdcardPath;

                Utils.ReadAndCreateExtension(rand1);
                // Random.Next(1, 50) excludes 50, so the base name has 1 to 49 letters before the
                // random extension.
                String ak = RandomString(new Random().Next(1, 50)) + rand1;

                String outputFilePath = Path.Combine(sdRoot, ak);

                var common = ActualfilePath;
                // The package root is stripped out to form the relative path used as the media
                // record key. With root "D:\pkg", the file "D:\pkg\.Hierarchy\Company.eml" becomes
                // "\.Hierarchy\Company.eml". Replace removes every occurrence of the root.
                String filePath = common.Replace(CurrentPackagePath, "");
                MediaRecord record = DB_Helper.getInstance().getMediaRecord(filePath);
                // Without a media record nothing is decrypted and "" is returned, but the folders
                // created above stay on disk.
                if (record == null)
                {
                    return "";
                }

                String licenceKey = record.key;
                // The record's key must equal this machine's MAC address; otherwise the file is
                // not decrypted.
                if (Utils.GetMACAddress() != licenceKey)
                {
                    return "";
                }

                // The security key is looked up by the token stored on the media record, which
                // verifyToken saved earlier.
                String securitykey = DB_Helper.getInstance().getSecurityKey(record.token);
                String filestr = SHIELD.Properties.Settings.Default.DecFilePaths;
                // The output path is added to a comma-separated list in the user settings and
                // saved. This happens before decryption, so the path is recorded even if
                // decryption fails.
                SHIELD.Properties.Settings.Default.DecFilePaths = string.IsNullOrWhiteSpace(filestr) ? outputFilePath : filestr + "," + outputFilePath;
                SHIELD.Properties.Settings.Default.Save();
                java.io.File file = null;
                try
                {
                    obj_decryptplay = new DecryptAndPlay(common);
                    // The licence key is passed in both of the last two argument positions.
                    file = obj_decryptplay.decryptFile(outputFilePath, securitykey, licenceKey, licenceKey);
                }
                catch (Exception e)
                {
                    // A decryption failure is logged here and leaves file null, which makes the
                    // method return "".
                    Utils.LogFile(e.Message, e.ToString());
                }
                if (file == null) return "";
                // Callers receive the absolute path of the decrypted copy. "" always means no file
                // was produced.
                String filepath = file.getAbsolutePath();
                return filepath;

            }
            catch (Exception e)
            {
                Utils.LogFile(e.Message, e.ToString());
            }
            finally
            {
                // Clearing the reference runs on every exit path, including the early returns.
                obj_decryptplay = null;
            }
            return "";
        }

        /// <summary>
        /// Joins the date and time parts without zero padding, so the length of the digit run
        /// varies. It then appends the process id and the 8-character random name that
        /// GetRandomFileName yields once its extension is removed.
        /// </summary>
        private String TempDirectoryName()
        {
            String timestamp = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            String processId = Process.GetCurrentProcess().Id.ToString();
            String randomSegment = System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetRandomFileName());
            return timestamp + processId + randomSegment;
        }

        private String RandomString(int size)
        {
            // The generator is seeded from the low bits of the current tick count.
            Random rand = new Random((int)DateTime.Now.Ticks);
            StringBuilder builder = new StringBuilder();
            char ch;
            for (int i = 0; i < size; i++)
            {
                // 26 × NextDouble() + 65 lies in [65, 91), so after flooring each character is 'A'
                // to 'Z'; a draw of 0.5 gives 78, which is 'N'.
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * rand.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        #region SaveHierarchyQuesFiles
        /// <summary>
        /// Saves Company, Competition, Subject, Topics, Subtopics and Hierarchy data in corresponding Database tables
        /// </summary>
        private void SaveHierarchyFiles(bool overwrite = true)
        {
            try
            {
                // Hierarchy files are expected in a ".Hierarchy" folder directly under the current
                // package path; if the folder is absent, nothing is saved.
                String hierarchyFolder = System.IO.Path.Combine(CurrentPackagePath, ".Hierarchy");
                FileInfo[] encFileInfo = null;
                DirectoryInfo hierarchyDir = null;
                if (System.IO.Directory.Exists(hierarchyFolder))
                {
                    hierarchyDir = new DirectoryInfo(hierarchyFolder);
                    // Only files whose extension equals FileTypesExtension.xml count. The named
                    // files searched for later must also pass this filter to be found.
                    encFileInfo = hierarchyDir.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                    // The import starts only when at least one matching file exists. The worker
                    // method repeats the same filtering itself.
                    if(encFileInfo.Count() > 0)
                    startSavingHierarchyFiles(hierarchyDir, overwrite);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so callers cannot tell whether anything
                // was saved.
                Utils.LogFile(ex.Message, ex.ToString());
            }

        }

        /// <summary>
        /// Saves Company, Competition, Subject, Topics, Subtopics and Hierarchy data in corresponding Database tables
        /// </summary>
        private void startSavingHierarchyFiles(DirectoryInfo dirInfo, bool overwrite = true)
        {
            // The six files are processed in a fixed order: company, competitions, subjects,
            // topics, subtopics, hierarchy. Each step has its own try block, so a failure in one
            // does not stop the later ones.
            try
            {
                // selectedPath keeps its value between blocks. When a later file is missing, the
                // finally block tries to clean up the earlier path again; the Exists checks make
                // that repeat harmless.
                String selectedPath = "";
                XmlSerializer serializer = null;
                XmlTextReader xmlReader = null;

                FileInfo fileInfo = null;
                FileInfo fInfo = null;
                DirectoryInfo dInfo = null;
                DirectoryInfo parentdInfo = null;

                // The filtered list is rebuilt from the directory passed in, not taken from the
                // caller.
                FileInfo[] encFileInfo = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();

                CompanyInfo ci = null;
                CompetitionInfo comp = null;
                Subjects sub = null;
                Topics top = null;
                Subtopics subtop = null;
                Hierarchies hier = null;

                //Save Company information
                try
                {
                    // The file name is matched exactly and case-sensitively.
                    fileInfo = encFileInfo.Where(f => f.Name == "Company.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        // If decryption fails and returns "", the XmlTextReader below throws, the
                        // catch logs the error, and the finally block skips cleanup because the
                        // path is empty.
                        selectedPath = DecryptFile(fileInfo.FullName);

                        // The root element name must be "CompanyInfo" for deserialization to
                        // succeed.
                        serializer = new XmlSerializer(typeof(CompanyInfo), new System.Xml.Serialization.XmlRootAttribute("CompanyInfo"));
                        xmlReader = new XmlTextReader(selectedPath);
                        // Setting XmlResolver to null stops the reader from fetching external
                        // resources that the document refers to.
                        xmlReader.XmlResolver = null;
                        ci = (CompanyInfo)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            // The overwrite flag from the caller is passed through to every save
                            // call in this method.
                            DB_Helper.getInstance().SaveCompany(ci.Company, overwrite);
                        }
                        catch (Exception e)
                        {
                            // Database errors are caught separately from parse errors, but both
                            // paths lead to the same cleanup.
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    // The reader is closed before the delete below, because an open reader keeps
                    // the decrypted file in use.
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    hier = null;

                    // Following DecryptFile's layout, this deletes the decrypted file, then the
                    // timestamp folder, then the GUID folder. The shared "Window" folder above
                    // them is left in place.
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }

                //save competition
                try
                {
                    // Competitions are saved after the company data, with the same decrypt, parse,
                    // save and cleanup steps.
                    fileInfo = encFileInfo.Where(f => f.Name == "Competitions.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        selectedPath = DecryptFile(fileInfo.FullName);

                        // The root element must be "CompetitionInfo".
                        serializer = new XmlSerializer(typeof(CompetitionInfo), new System.Xml.Serialization.XmlRootAttribute("CompetitionInfo"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        comp = (CompetitionInfo)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            DB_Helper.getInstance().SaveCompetition(comp.Competition, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    hier = null;
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }

                //save subject
                try
                {
                    // Subjects come next; if "Subjects.eml" is absent, the finally block below
                    // only repeats cleanup of the competitions path.
                    fileInfo = encFileInfo.Where(f => f.Name == "Subjects.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        selectedPath = DecryptFile(fileInfo.FullName);

                        serializer = new XmlSerializer(typeof(Subjects), new System.Xml.Serialization.XmlRootAttribute("Subjects"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        sub = (Subjects)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            DB_Helper.getInstance().SaveSubject(sub.Subject, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    hier = null;
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }

                //save topic
                try
                {
                    // Topics are imported after subjects, in the same pattern.
                    fileInfo = encFileInfo.Where(f => f.Name == "Topics.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        selectedPath = DecryptFile(fileInfo.FullName);

                        serializer = new XmlSerializer(typeof(Topics), new System.Xml.Serialization.XmlRootAttribute("Topics"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        top = (Topics)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            DB_Helper.getInstance().SaveTopic(top.Topic, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    hier = null;
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }

                //save subtopic
                try
                {
                    // Subtopics follow topics and use a "Subtopics" root element.
                    fileInfo = encFileInfo.Where(f => f.Name == "Subtopics.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        selectedPath = DecryptFile(fileInfo.FullName);

                        serializer = new XmlSerializer(typeof(Subtopics), new System.Xml.Serialization.XmlRootAttribute("Subtopics"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        subtop = (Subtopics)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            DB_Helper.getInstance().SaveSubtopic(subtop.Subtopic, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    hier = null;
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }

                //save hierarchy
                try
                {
                    // The hierarchy file is imported last, after all the entities it can refer to.
                    fileInfo = encFileInfo.Where(f => f.Name == "Hierarchy.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                        selectedPath = DecryptFile(fileInfo.FullName);

                        serializer = new XmlSerializer(typeof(Hierarchies), new System.Xml.Serialization.XmlRootAttribute("Hierarchies"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        hier = (Hierarchies)serializer.Deserialize(xmlReader);
                        
                        try
                        {
                            DB_Helper.getInstance().SaveHierarchy(hier.Hierarchy, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    xmlReader = null;

                    // hier is cleared here after its data has been handed to SaveHierarchy.
                    hier = null;
                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }

        /// <summary>
        /// Saves Question and Options data in corresponding Database tables.
        /// </summary>
        private void SaveQuestionBankFiles(bool overwrite = true)
        {
            try
            {
                // Question bank files are expected in a ".QuestionBank" folder under the current
                // package path, filtered the same way as the hierarchy files.
                String questionBankFolder = System.IO.Path.Combine(CurrentPackagePath, ".QuestionBank");
                FileInfo[] encFileInfo = null;
                DirectoryInfo questionBankDir = null;
                if (System.IO.Directory.Exists(questionBankFolder))
                {
                    questionBankDir = new DirectoryInfo(questionBankFolder);
                    encFileInfo = questionBankDir.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();
                    // The import runs only when at least one file passes the extension filter.
                    if (encFileInfo.Count() > 0)
                    startSavingQuestionBankFiles(questionBankDir, overwrite);
                }

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Saves Question and Options data in corresponding Database tables.
        /// </summary>
        private void startSavingQuestionBankFiles(DirectoryInfo dirInfo, bool overwrite = true)
        {try
            {
                // The same decrypt, parse, save and cleanup sequence as the hierarchy import,
                // applied to one file.
                String selectedPath = "";
                var picpath = "";
                XmlSerializer serializer = null;
                XmlTextReader xmlReader = null;

                FileInfo fileInfo = null;
                FileInfo fInfo = null;
                DirectoryInfo dInfo = null;
                DirectoryInfo parentdInfo = null;

                FileInfo[] encFileInfo = dirInfo.GetFiles().Where(f => f.Extension == FileTypesExtension.xml).ToArray();

                QuestionBank qb = null;

                //Save Question and Options information
                try
                {
                    fileInfo = encFileInfo.Where(f => f.Name == "QuestionBank.eml").FirstOrDefault();
                    if (fileInfo != null)
                    {
                    // The folder holding the encrypted file is kept so it can be passed to
                    // SaveQuestionAndOption alongside the questions.
                    picpath = fileInfo.Directory.FullName;
                        selectedPath = DecryptFile(fileInfo.FullName);

                        serializer = new XmlSerializer(typeof(QuestionBank), new System.Xml.Serialization.XmlRootAttribute("QuestionBank"));
                        xmlReader = new XmlTextReader(selectedPath);
                        xmlReader.XmlResolver = null;
                        qb = (QuestionBank)serializer.Deserialize(xmlReader);
                    // The package id stays 0 when no package with the current name and path exists
                    // in the database.
                    int packageid = 0;
                    // The package is looked up by the CurrentPackageName and CurrentPackagePath
                    // fields, so these must be set before the import runs.
                    Package pakg = DB_Helper.getInstance().getPackageFromDB(CurrentPackageName, CurrentPackagePath);
                    if (pakg != null)
                        packageid = Convert.ToInt32(pakg.getId());
                        try
                        {
                        // Questions are saved with the encrypted file's folder, the package id and
                        // the overwrite flag.
                        DB_Helper.getInstance().SaveQuestionAndOption(qb.Question, picpath, packageid, overwrite);
                        }
                        catch (Exception e)
                        {
                            Utils.LogFile(e.Message, e.ToString());
                        }
                    }
                }
                catch (Exception exc)
                {
                    Utils.LogFile(exc.Message, exc.ToString());
                }
                finally
                {
                    fileInfo = null;
                    serializer = null;
                    if (xmlReader != null) xmlReader.Close();
                    // As above, the reader must be closed before the decrypted file and its two
                    // folders are deleted.
                    xmlReader = null;
                    qb = null;

                    if (!String.IsNullOrEmpty(selectedPath))
                    {
                        fInfo = new FileInfo(selectedPath);
                        dInfo = fInfo.Directory;
                        parentdInfo = dInfo.Parent;
                        if (fInfo.Exists) fInfo.Delete();
                        if (dInfo.Exists) dInfo.Delete(true);
                        if (parentdInfo.Exists) parentdInfo.Delete(true);
                    }
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Lists down files
        /// </summary>
        /// <param name="path">string</param>
        /// <param name="filesInfo">List&lt;FileInfo_Class&gt;</param>
        private void getFilesList(string path, List<FileInfo_Class> filesInfo)
        {
            try
            {
                // The path may name a directory or, as the next check shows, an entry whose name
                // ends in the mp4 extension.
                DirectoryInfo xplatformFileDirectory = new DirectoryInfo(path);

                // When the path itself has the mp4 extension, it is recorded as a single entry
                // with length 0 and nothing below it is scanned.
                if (xplatformFileDirectory.Extension == FileTypesExtension.mp4)
                {
                    FileInfo_Class fileInfo = new FileInfo_Class();
                    fileInfo.Name = xplatformFileDirectory.Name;
                    fileInfo.length = 0;
                    // The directory name is taken from the path's parent.
                    fileInfo.DirectoryName = Directory.GetParent(path).FullName;
                    fileInfo.FullName = xplatformFileDirectory.FullName;
                    fileInfo.Extension = FileTypesExtension.mp4;
                    filesInfo.Add(fileInfo);
                    return;
                }

                FileInfo[] FilePath = xplatformFileDirectory.GetFiles("*.*");
                foreach (FileInfo f in FilePath)
                {
                    string fileExtension = f.Extension;
                    // An extension qualifies if it is longer than 3 characters and contains one of
                    // the six tags at or after index 1, ignoring case. ".eml" matches because
                    // IndexOf gives 1, while ".em" is too short to qualify.
                    if (fileExtension.Length > 3 && (fileExtension.IndexOf("eub", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("eum", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("epb", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("epd", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("ewf", 1, StringComparison.CurrentCultureIgnoreCase) != -1))
                    {
                        FileInfo_Class fileInfo = new FileInfo_Class();
                        fileInfo.Name = f.Name;
                        // Sizes are clamped to uint range, so a 5 GB file is recorded as
                        // 4294967295.
                        fileInfo.length = (uint)Math.Min(f.Length, uint.MaxValue);
                        fileInfo.DirectoryName = f.DirectoryName;
                        fileInfo.FullName = f.FullName;
                        fileInfo.Extension = fileExtension;
                        Console.WriteLine(f.Extension);
                        Console.WriteLine(f.FullName);
                        filesInfo.Add(fileInfo);
                    }
                }
                // Get The SubDirectory To The Folder.
                DirectoryInfo[] SubDirPath = xplatformFileDirectory.GetDirectories();
                // Search In The Desire Folder Located what we want to find.
                foreach (DirectoryInfo _Dir in SubDirPath)
                {
                    // Every subdirectory is searched recursively into the same list. Each
                    // recursive call has its own try block, so an unreadable folder is logged and
                    // its siblings are still scanned.
                    getFilesList(_Dir.FullName, filesInfo);
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }


        /// <summary>
        /// Lists down files
        /// </summary>
        /// <param name="path">string</param>
        /// <param name="filesInfo">List&lt;FileInfo_Class&gt;</param>
        private void getFilesList(string path, List<FileInfo_Class> filesInfo, List<string> dir, bool isInclude, bool isStreaming = false)
        {
            // When isStreaming is false, only files with a qualifying extension directly in this
            // folder are listed. When it is true, every file inside any "*.eub" directory at any
            // depth is listed regardless of extension.
            try
            {
                DirectoryInfo xplatformFileDirectory = new DirectoryInfo(path);
                FileInfo_Class fileInfo;
                FileInfo[] FilePath = xplatformFileDirectory.GetFiles("*.*");

                if (isStreaming == false)
                {
                    foreach (FileInfo f in FilePath)
                    {
                        string fileExtension = f.Extension;
                        // Same extension rule as the simpler overload: longer than 3 characters,
                        // with one of the six tags found from index 1 onward.
                        if (fileExtension.Length > 3 && (fileExtension.IndexOf("eub", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("eum", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("eml", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("epb", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("epd", 1, StringComparison.CurrentCultureIgnoreCase) != -1 || fileExtension.IndexOf("ewf", 1, StringComparison.CurrentCultureIgnoreCase) != -1))
                        {
                            fileInfo = new FileInfo_Class();
                            fileInfo.Name = f.Name;
                            fileInfo.length = (uint)Math.Min(f.Length, uint.MaxValue);
                            fileInfo.DirectoryName = f.DirectoryName;
                            fileInfo.FullName = f.FullName;
                            fileInfo.Extension = fileExtension;
                            filesInfo.Add(fileInfo);
                        }
                    }
                }
                else
                {
                    // The streaming search works on the directory name pattern "*.eub" over the
                    // whole tree, not on file extensions.
                    string[] dirList = System.IO.Directory.GetDirectories(path, "*.eub", System.IO.SearchOption.AllDirectories);
                    foreach (string dirPath in dirList)
                    {
                        DirectoryInfo xplatformFileDirectory1 = new DirectoryInfo(dirPath);
                        FileInfo[] FilePath1 = xplatformFileDirectory1.GetFiles("*.*", System.IO.SearchOption.AllDirectories);
                        foreach (FileInfo f in FilePath1)
                        {
                            fileInfo = new FileInfo_Class();
                            fileInfo.Name = f.Name;
                            fileInfo.length = (uint)Math.Min(f.Length, uint.MaxValue);
                            fileInfo.DirectoryName = f.DirectoryName;
                            fileInfo.FullName = f.FullName;
                            fileInfo.Extension = f.Extension;
                            filesInfo.Add(fileInfo);
                        }
                    }
                }

                // Get The SubDirectory To The Folder.
                DirectoryInfo[] SubDirPath = xplatformFileDirectory.GetDirectories();
                // Search In The Desire Folder Located what we want to find.
                foreach (DirectoryInfo _Dir in SubDirPath)
                {
                    // With isInclude false, subfolders whose full path is in dir are skipped. With
                    // isInclude true, only those subfolders are entered. The test is repeated at
                    // each level, so with isInclude true, nested folders must also be listed to be
                    // reached.
                    if (dir.Contains(_Dir.FullName) && !isInclude)
                    {
                        continue;
                    }
                    else if (!dir.Contains(_Dir.FullName) && isInclude)
                    {
                        continue;
                    }
                    // Recursive calls always pass isStreaming as false, so the "*.eub" search runs
                    // only at the top level.
                    getFilesList(_Dir.FullName, filesInfo, dir, isInclude, false);
                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }

        /// <summary>
        /// Lists down files excluding specified extensions
        /// </summary>
        /// <param name="path">string</param>
        /// <param name="excludeFileExtension">List&lt;string&gt;</param>
        /// <returns>List&lt;FileInfo_Class&gt;</returns>
        private List<FileInfo_Class> getFilesList(string path, List<string> excludeFileExtension)
        {
            // Unlike the other overloads, this one builds and returns its own list.
            List<FileInfo_Class> filesInfo = new List<FileInfo_Class>();

            try
            {
                DirectoryInfo xplatformFileDirectory = new DirectoryInfo(path);
                FileInfo_Class fileInfo;
                FileInfo[] FilePath = xplatformFileDirectory.GetFiles("*.*");
                foreach (FileInfo f in FilePath)
                {
                    string fileExtension = f.Extension;

                    // Exclusion compares the whole extension, including the dot, with
                    // List.Contains, which uses ordinal and case-sensitive string equality.
                    if (excludeFileExtension.Contains(fileExtension))
                    {
                        continue;
                    }

                    fileInfo = new FileInfo_Class();
                    fileInfo.Name = f.Name;
                    fileInfo.length = (uint)Math.Min(f.Length, uint.MaxValue);
                    fileInfo.DirectoryName = f.DirectoryName;
                    fileInfo.FullName = f.FullName;
                    fileInfo.Extension = fileExtension;

                    filesInfo.Add(fileInfo);
                }
                // Get The SubDirectory To The Folder.
                DirectoryInfo[] SubDirPath = xplatformFileDirectory.GetDirectories();
                // Search In The Desire Folder Located what we want to find.
                foreach (DirectoryInfo _Dir in SubDirPath)
                {
                    // Each subdirectory is scanned recursively with the same exclusions.
                    List<FileInfo_Class> subFilesInfo = getFilesList(_Dir.FullName, excludeFileExtension);
                    // Union appends the subdirectory results but drops entries that equal an
                    // earlier one under FileInfo_Class's equality.
                    filesInfo = filesInfo.Union(subFilesInfo).ToList();
                }
            }
            catch (Exception exception)
            {
                // On an error, the files collected so far are still returned.
                Utils.LogFile(exception.Message, exception.ToString());
            }

            return filesInfo;
        }

        /// <summary>
        /// Removes Files
        /// </summary>
        /// <param name="strpath">string</param>
        private void RemoveDirectories(string strpath)
        {
            try
            {
                // Files are deleted first, then subfolders recursively, so the non-recursive
                // Directory.Delete runs on an empty folder.
                foreach (string path in System.IO.Directory.GetFiles(strpath))
                {
                    System.IO.File.Delete(path);
                }
                foreach (string path in System.IO.Directory.GetDirectories(strpath))
                {
                    RemoveDirectories(path);
                }
                // If a child folder could not be removed, this delete also fails and is logged,
                // leaving the tree partly deleted.
                System.IO.Directory.Delete(strpath);
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }

        /// <summary>
        /// Handle Worker completed Event for Check for Updates.
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">RunWorkerCompletedEventArgs</param>
        private void worker_CHeckWindowsAppversionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result rethrows any error from the worker, and the catch below then
                // logs it.
                System.Collections.Generic.Dictionary<string, string> result = (System.Collections.Generic.Dictionary<string, string>)e.Result;
                // The check-progress window is closed before any prompt is shown.
                pb.Close();
                isPopUpActive = false;
                if (result != null)
                {
                    // Only the status string "true" means an update exists. In any other case, the
                    // server's message is shown.
                    if (result["status"].Equals("true"))
                    {
                        MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show("There is an update available for this version. Do you want to download it now?", "Update Available", System.Windows.MessageBoxButton.YesNo);
                        if (messageBoxResult == MessageBoxResult.Yes)
                        {
                            var setupdir = ConfigurationManager.AppSettings.Get("SetupFile");
                            var setupappdir = ConfigurationManager.AppSettings.Get("SetupApplicationFile");
                            var Downloaddir = ConfigurationManager.AppSettings.Get("Downloadfile");
                            // Any existing setup folder is removed entirely before the new
                            // download starts.
                            if (System.IO.Directory.Exists(setupdir))
                            {
                                RemoveDirectories(setupdir);
                            }

                            // The update is saved in the user's Documents folder under the last
                            // segment of the URL, so ".../Setup.zip" becomes Documents\Setup.zip.
                            string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            Utils.Download download = new Utils.Download();
                            download.url = result["URL"];

                            string Filename = System.IO.Path.GetFileName(result["URL"]);
                            download.destination = documentsFolder + "\\" + Filename;

                            // This replaces the shared popup field, which is the same window that
                            // verifyToken hides and shows around the product key dialog.
                            popup = new PopUp();
                            popup.ProgressLable.Text = "Update is being downloaded, this may take few minutes.";
                            // A newly created popup is not active yet, so it is always shown here,
                            // owned by this window.
                            if (!popup.IsActive)
                            {
                                popup.Owner = this;
                                popup.Show();
                                isPopUpActive = true;
                            }
                            // The download runs on a background worker with the Download object as
                            // its argument. worker_UpdateDownloadCompleteds handles completion.
                            BackgroundWorker workers = new BackgroundWorker();
                            workers.WorkerReportsProgress = true;
                            workers.DoWork += Utils.downloadFile;
                            workers.RunWorkerCompleted += worker_UpdateDownloadCompleteds;
                            workers.RunWorkerAsync(download);
                        }

                    }
                    else
                    {
                        MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show(result["message"], "App update", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                }
            }
            catch (Exception exception)
            {
                Utils.LogFile(exception.Message, exception.ToString());
            }
        }


    }
}
