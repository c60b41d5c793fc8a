using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using PELRARA;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using SHIELD.Helpers;
using System.Xml;
using System.Windows;

namespace SHIELD.Helpers
{
    /// <summary>
    /// Score upload and rank download are instance methods, while the device, license, MAC, player,
    /// stream, app and package checks are static, so callers need both an instance and the type
    /// itself.
    /// </summary>
    public class SyncData
    {
        /// <summary>
        /// Uploads unsent scores only when the configured number of days has passed since the last
        /// successful upload, or when IsForcedSync is true. It returns at once, and the upload
        /// itself runs later on a thread-pool task.
        /// </summary>
        public void fnUploadData(Boolean IsForcedSync)
        {
            try
            {
                // This time is taken before the task starts, so the stored upload date is the
                // moment of the check, not the moment the upload finished.
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                double lastDataUpLoadDateInmSec = DB_Helper.getInstance().getLastDataUploadDate_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - lastDataUpLoadDateInmSec;

                // Example: a last upload 8 days ago gives diff = 691,200,000 ms, which is
                // TotalDays 8.0; with AutoDataUploadMaxDays set to 7, the test below passes.
                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                // A value that does not convert to an integer throws here, and the outer catch
                // ends the call without uploading.
                int dataUploadMaxDays = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "AutoDataUploadMaxDays"));

                // A forced sync skips the day limit but still needs network access and unsent rows
                // inside SubmitTestResults.
                if (span.TotalDays >= dataUploadMaxDays || IsForcedSync)
                {
                    // The outer try only covers scheduling the task; an exception thrown inside
                    // the lambda is not caught by the catch below.
                    System.Threading.Tasks.Task.Run(new System.Action(

                    () =>
                    {
                         // SubmitTestResults returns false when there is no network, no unsent
                         // row, any row is rejected, or any request throws, and in each of these
                         // cases the last upload date is left as it was.
                         if (SubmitTestResults())
                         {
                             DB_Helper.getInstance().UpdateLastDataUpload(currentDateInmSec);
                         }
                    }
                    ));
                }
            }
             catch (Exception ex)
             {

             }
        }



        /// <summary>
        /// Sends each unsent score row to the service one request at a time and marks each accepted
        /// row as submitted in the database. It returns true only when at least one row existed and
        /// every row came back with Status "success".
        /// </summary>
        public Boolean SubmitTestResults()
        {
            try
            {
                // With no network available the method skips everything and returns false from the
                // end.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                     List<TESTS_SCORES_TABLE> lstUnSyncedData = DB_Helper.getInstance().getUnSyncedTestsScores();

                        // An empty list also ends in false, so fnUploadData records no upload date
                        // when there was nothing to send.
                        if (lstUnSyncedData.Count > 0)
                        {
                            ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                            string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.SubmitTestResults + "?";

                            TESTS_SCORES_TABLE tst = null;
                            // Becomes false on any non-success reply, but the loop keeps going so
                            // that the rows after it still get sent.
                            Boolean allSubmitted = true;
                            for (int index = 0; index < lstUnSyncedData.Count; index++)
                            {
                                string strParams = "";
                                tst = lstUnSyncedData[index];
                                try
                                {
                                    // Only StudentLoginID is URL-encoded; for example, a login ID
                                    // of "a b" becomes "a+b", while TestID, Score, TEST_MODE and
                                    // TestTakenDateTime are appended as their plain string forms.
                                    strParams = "TestPaperId=" + tst.TestID + "&StudentLoginId=" + java.net.URLEncoder.encode(tst.StudentLoginID, "UTF-8") + "&Score=" + tst.Score + "&TestMode=" + tst.TEST_MODE + "&dateTime=" + tst.TestTakenDateTime;
                                    WebClient client = new WebClient();
                                    // A new WebClient is created for every row, so the rows are
                                    // sent one after another with no shared connection.
                                    Stream strm = client.OpenRead(URI + strParams);

                                    StreamReader sr = new StreamReader(strm);
                                    String res = sr.ReadToEnd();
                                    strm.Close();
                                    sr.Close();

                                    // A reply that is not well-formed XML throws here, and the
                                    // per-row catch returns false at once.
                                    XElement xmlDoc = XElement.Parse(res);

                                    Utils.GenericNode node = new Utils.GenericNode(xmlDoc);
                                    Dictionary<string, string> lstValues = node.getResult();
                                    // A reply with no Status entry throws KeyNotFoundException,
                                    // which is handled like a failed request.
                                    String status = lstValues["Status"];
                                    // The check ignores case and surrounding spaces, so " Success
                                    // " counts as accepted.
                                    if (status.Trim().ToLower().Equals("success"))
                                    {
                                        // The row is marked and saved one at a time, so rows
                                        // accepted before a later failure stay marked as submitted
                                        // and are not sent again.
                                        lstUnSyncedData[index].IsSubmittedToServer = 1;
                                        DB_Helper.getInstance().UpdateTESTSCORES(lstUnSyncedData[index]);
                                    }
                                    else
                                    {
                                        allSubmitted = false;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    return false; // no answer: not uploaded, so fnUploadData keeps the last upload date and the next sync tries again
                                }
                                
                            }
                            // Example: with three rows, if the second is rejected and the others
                            // are accepted, rows one and three are saved as submitted and the
                            // result is false.
                            return allSubmitted;
                        }
                }
            }
            catch (Exception ex)
            {

            }
            // Reached when the network is down, no rows exist, or the outer catch ran.
            return false;
        }

        /// <summary>
        /// Downloads dashboard rank data when AutoDataDownloadMaxDays days have passed since the
        /// last successful download, or when IsForcedSync is true. The download runs on a
        /// thread-pool task and the method returns before it finishes.
        /// </summary>
        public void fnDownloadData(Boolean IsForcedSync)
        {
            try
            {
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                double lastDataDownLoadDateInmSec = DB_Helper.getInstance().getLastDataDownloadDate_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - lastDataDownLoadDateInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                // Uses its own config key and stored date, so upload and download are timed apart
                // from each other.
                int dataDownloadMaxDays = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "AutoDataDownloadMaxDays"));

                if (span.TotalDays >= dataDownloadMaxDays || IsForcedSync)
                {
                    // The captured currentDateInmSec becomes the new last download date only when
                    // GetStudentDashboardTestDetails returns true.
                    System.Threading.Tasks.Task.Run(new System.Action(

                        () =>
                        {
                            if (GetStudentDashboardTestDetails())
                            {
                                DB_Helper.getInstance().UpdateLastDataDownload(currentDateInmSec);
                            }
                        }
                    ));

                  
            }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Asks the service for the stored student's competition rank and saves one
        /// COMPETITION_RANKS_TABLE row. It returns true only when the reply's Status is "success"
        /// and every field parsed.
        /// </summary>
        public Boolean GetStudentDashboardTestDetails()
        {
            try
            {
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                        // The request is made only when the stored login ID differs from "".
                        string studentLoginId = DB_Helper.getInstance().getStudentLoginID();

                        if (studentLoginId != "")
                        {

                            ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                            String URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GetStudentDashboardTestDetails + "?";
                            // The login ID is encoded with java.net.URLEncoder, so reserved
                            // characters such as '&' cannot split the query string.
                            string strParams = "StudentLoginId=" + java.net.URLEncoder.encode(studentLoginId, "UTF-8") + "&RankBy=1";

                            try
                            {
                                WebClient client = new WebClient();
                                Stream strm = client.OpenRead(URI + strParams);

                                StreamReader sr = new StreamReader(strm);
                                String res = sr.ReadToEnd();
                                strm.Close();
                                sr.Close();

                                XmlDocument xmlRes = new XmlDocument();
                                xmlRes.LoadXml(res);

                                // Only the first Status element is read. A reply without one
                                // throws, which the inner catch swallows, and the method then
                                // returns false.
                                if (xmlRes.GetElementsByTagName("Status")[0].InnerText.Trim().ToLower().Equals("success"))
                                {
                                    System.DateTime fechareferencia = new System.DateTime(1970, 1, 1, 0, 0, 0,
                                    DateTimeKind.Utc);
                                    // UpdatedOn is the local UTC time in milliseconds since the
                                    // Unix epoch, not a value sent by the server.
                                    long timeMSecint = (long)(DateTime.UtcNow - fechareferencia).TotalMilliseconds;

                                    // Only the first competitionId, competitionName,
                                    // noOfParticipants and Rank elements are used, so a reply
                                    // listing several competitions saves only the first. A
                                    // non-numeric ID, count or rank throws and nothing is saved.
                                    COMPETITION_RANKS_TABLE crank = new COMPETITION_RANKS_TABLE()
                                    {
                                        ID = Convert.ToInt32(xmlRes.GetElementsByTagName("competitionId")[0].InnerText.Trim()),
                                        Name = xmlRes.GetElementsByTagName("competitionName")[0].InnerText.Trim(),
                                        NumOfParticipants = Convert.ToInt32(xmlRes.GetElementsByTagName("noOfParticipants")[0].InnerText.Trim()),
                                        Rank = Convert.ToInt32(xmlRes.GetElementsByTagName("Rank")[0].InnerText.Trim()),
                                        UpdatedOn = timeMSecint
                                    };

                                    DB_Helper.getInstance().SaveCompetitionRanks(crank);
                                    return true;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                }
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// Sends this machine's MAC address and a fixed model name to the service and stores the
        /// returned device state. Only status 2 or 3 changes the database; any other status, or any
        /// failure, leaves the stored state as it was.
        /// </summary>
        public static void CheckStudentDeviceEnabled()
        {
            try
            {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {
                        // The null argument is passed through to Utils.GetMACAddress as it stands;
                        // GetServerMacAddressUpdateStatus calls the same helper with other
                        // arguments.
                        string macAddress = Utils.GetMACAddress(null);
                        string modelNumber = "Windows-Build";

                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                        string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.CheckStudentDeviceEnabled + "?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode(modelNumber, "UTF-8");

                        WebClient client = new WebClient();
                        Stream strm = client.OpenRead(URI);

                        StreamReader sr = new StreamReader(strm);
                        String res = sr.ReadToEnd();
                        strm.Close();
                        sr.Close();

                        XElement xmlDoc = XElement.Parse(res);

                        Utils.GenericNode node = new Utils.GenericNode(xmlDoc);
                        Dictionary<string, string> lstValues = node.getResult();
                        // A Status that is not an integer throws, and the catch below discards it
                        // with no database change.
                        int status = Convert.ToInt32(lstValues["Status"].Trim());

                        if (status == 2 || status == 3) //Device Enabled or Disabled
                        {
                            // Status 2 stores IsDeviceEnabled = false and status 3 stores true.
                            // DeviceConnectedToServerOn comes from the reply and is what
                            // fnCheckStudentDeviceLicenseStatus later reads to decide when to
                            // check again.
                            DB_Helper.getInstance().UpdateDeviceStatus(new TBL_METADATA()
                            {
                                IsDeviceEnabled = (status == 2) ? false : true,
                                DeviceConnectedToServerOn = Convert.ToString(lstValues["DeviceConnectedToServerOn"].Trim())
                            }
                            );

                        }
                    }

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Checks all stored activation codes in one request and saves the license state for each
        /// code the service reports as status 1 or 2. Nothing is sent when no code is stored.
        /// </summary>
        public static void CheckStudentLicenseEnabled()
        {
          try
            {
                    if (NetworkInterface.GetIsNetworkAvailable())
                    {

                        List<string> lstActivationCodes = DB_Helper.getInstance().getActivationCodes();

                        if(lstActivationCodes.Count > 0)
                        {
                         // Example: stored codes A1 and B2 are joined as "A1,B2" and sent as
                         // ActivationCodes=A1%2CB2.
                         string strActivationCodes = string.Join(",", lstActivationCodes);  

                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                        string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.CheckStudentBulkLicenseEnabled + "?ActivationCodes=" + java.net.URLEncoder.encode(strActivationCodes, "UTF-8");

                        WebClient client = new WebClient();
                        Stream strm = client.OpenRead(URI);

                        StreamReader sr = new StreamReader(strm);
                        String res = sr.ReadToEnd();
                        strm.Close();
                        sr.Close();
                        
                        XmlDocument xmlRes = new XmlDocument();
                        xmlRes.LoadXml(res);

                        // Each StudentLicenseEnabledResponse element in the reply describes one
                        // code and is read on its own.
                        XmlNodeList licenseEnabledResponseNodeLists = xmlRes.GetElementsByTagName("StudentLicenseEnabledResponse");

                        List<StudentLicenseEnabledResponse> lstStudentLicenseEnabledResponse = new List<StudentLicenseEnabledResponse>();

                        foreach (XmlNode priceNode in licenseEnabledResponseNodeLists)
                        {
                            // The element is re-parsed as an XElement so that Utils.GenericNode
                            // can turn its children into a name-to-value dictionary.
                            XElement xmlDoc = XElement.Parse(priceNode.OuterXml.ToString());

                            Utils.GenericNode node = new Utils.GenericNode(xmlDoc);
                            Dictionary<string, string> lstValues = node.getResult();
                            // A missing or non-integer Status on any element throws and ends the
                            // whole method, so no code in that reply is saved, including codes
                            // already added to the list.
                            int status = Convert.ToInt32(lstValues["Status"].Trim());

                            if (status == 1 || status == 2) //Active LicenseCode or Expired LicenseCode record only should be added
                            {
                                   // PkgDeviceConnectedToServerOn must parse as a 64-bit integer;
                                   // for example, "12345.5" throws and stops the batch.
                                   lstStudentLicenseEnabledResponse.Add(new StudentLicenseEnabledResponse()
                                   {
                                       Status = Convert.ToInt32(lstValues["Status"].Trim()),
                                       Message = Convert.ToString(lstValues["Message"].Trim()),
                                       PkgDeviceConnectedToServerOn = Convert.ToInt64(lstValues["PkgDeviceConnectedToServerOn"].Trim()),
                                       ActivationCode = Convert.ToString(lstValues["ActivationCode"].Trim())
                                   }
                                    );
                            }
                        }

                        // UpdateLicenseStatus is called only when at least one code was kept, so a
                        // reply with only other statuses changes nothing.
                        if (lstStudentLicenseEnabledResponse.Count() > 0)
                           DB_Helper.getInstance().UpdateLicenseStatus(lstStudentLicenseEnabledResponse);
                    }
                    }
            }
            catch (Exception ex)
            {

            }
        }
    
        /// <summary>
        /// Runs two separate time checks against the same MaxSyncHours limit. One decides whether
        /// to refresh the device state, the other whether to refresh the license state. Either one,
        /// or both, can run in a single call.
        /// </summary>
        public static void fnCheckStudentDeviceLicenseStatus(Boolean IsForcedSync)
        {
            try
            {
                // Example: with MaxSyncHours 24 and a stored DeviceConnectedToServerOn 30 hours
                // old, TotalHours is 30, which is at least 24, so the device check runs.
                int syncHours = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                double deviceSyncedInmSec = DB_Helper.getInstance().getDeviceConnectedToServerOn_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - deviceSyncedInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                // The stored time compared here is the one CheckStudentDeviceEnabled writes from
                // the server reply, so the gap is measured against the server's value.
                if (span.TotalHours >= syncHours || IsForcedSync)      
                {
                    // Invoke blocks until CheckStudentDeviceEnabled finishes on the UI thread,
                    // which makes the database hold the new device state before the next step
                    // reads it.
                    Application.Current.Dispatcher.Invoke(new System.Action(

                    () =>
                    {
                        CheckStudentDeviceEnabled();
                    }
                    ));

                    // Copies the stored device flag into the global Utils.IsDeviceEnabled_gbl;
                    // this must come after the check above or it would publish the old state.
                    Application.Current.Dispatcher.Invoke(new System.Action(

                       () =>
                       {
                           Utils.IsDeviceEnabled_gbl = DB_Helper.getInstance().IsDeviceEnabled();
                       }
                    ));
                }

                // The license check has its own stored time, so it can run even when the device
                // check above was skipped.
                double pkgDeviceSyncedInmSec = DB_Helper.getInstance().getPkgDeviceConnectedToServerOn_mSec();

                double diffPkg = Convert.ToDouble(currentDateInmSec) - pkgDeviceSyncedInmSec;

                TimeSpan spanPkg = TimeSpan.FromMilliseconds(diffPkg);

                if (spanPkg.TotalHours >= syncHours || IsForcedSync)
                {  // Validate & update available bulk license codes before updating data on UI

                    // BeginInvoke only queues the license check, so this method can return before
                    // the license state has been updated.
                    Application.Current.Dispatcher.BeginInvoke(new System.Action(

                    () =>
                    {
                        CheckStudentLicenseEnabled();
                    }
                    ));

                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reports this machine's old and new MAC addresses to the service and works out a new
        /// registration status from the status stored before and the status the server returns. The
        /// result is saved both in the database and in Utils.ServerMacAddressUpdateStatus.
        /// </summary>
        public static void GetServerMacAddressUpdateStatus()
        {
            try
            {
                // The stored status is loaded into the global first, so callers see it even when
                // there is no network or the method returns early.
                Utils.ServerMacAddressUpdateStatus = Convert.ToInt32(DB_Helper.getInstance().getServerMacAddressUpdateStatus());

                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    // Both addresses come from Utils.GetMACAddress, with different arguments, and
                    // are sent as OldMacAddress and NewMacAddress.
                    string oldMacAddres = Utils.GetMACAddress("true");
                    string newMacAddres = Utils.GetMACAddress("false");

                    // Once either updated status has been reached, no further request is made on
                    // later calls.
                    if (Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound) || Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                    {
                        return;
                    }

                    string studentLoginID = DB_Helper.getInstance().getStudentLoginID();
                    string studentLoginPassword = DB_Helper.getInstance().getStudentLoginPassword();

                    // Without a stored login ID and password the request is not sent and the
                    // stored status stays unchanged.
                    if (studentLoginID == null || studentLoginPassword == null)
                        return;


                    ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                    // Build and model numbers are fixed values; the login ID and password are
                    // URL-encoded along with both addresses.
                    string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.updateMacAddress +
                        "?OldMacAddress=" + java.net.URLEncoder.encode(oldMacAddres, "UTF-8") +
                        "&NewMacAddress=" + java.net.URLEncoder.encode(newMacAddres, "UTF-8") +
                        "&BuildNumber=" + java.net.URLEncoder.encode("Windows", "UTF-8") +
                        "&ModelNumber=" + java.net.URLEncoder.encode("Windows-Build", "UTF-8") +
                        "&studentLoginId=" + java.net.URLEncoder.encode(studentLoginID, "UTF-8") +
                        "&pwd=" + java.net.URLEncoder.encode(studentLoginPassword, "UTF-8");

                    WebClient client = new WebClient();
                    Stream strm = client.OpenRead(URI);

                    StreamReader sr = new StreamReader(strm);
                    String res = sr.ReadToEnd();
                    strm.Close();
                    sr.Close();

                    XElement xmlDoc = XElement.Parse(res);

                    Utils.GenericNode node = new Utils.GenericNode(xmlDoc);
                    Dictionary<string, string> lstValues = node.getResult();
                    // The server status is then reworked by the branches below before it is
                    // stored.
                    int status = Convert.ToInt32(lstValues["Status"].Trim());

                    // The package count is used only when the server reports MacAddressNotFound,
                    // to choose between keeping that status and treating the address as updated.
                    int packageCount = DB_Helper.getInstance().getPackageCount();
                    // When the stored status is MacAddressNotFound: a server MacAddressNotFound
                    // stays MacAddressNotFound if any package exists, otherwise it becomes
                    // MacAddressUpdated; a server MacAddressUpdated stays as it is; any other
                    // server status is stored as MacAddressNotFound.
                    if (Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                    {
                        if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            if (packageCount > 0)
                            {
                                status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                            }
                            else
                            {
                                status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                            }
                        }
                        else if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                        }

                    }
                    else if (Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                    {
                        if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                        else if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                    }
                    else if (Utils.ServerMacAddressUpdateStatus == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound))
                    {
                        if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                        else if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                        else
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated_MacAddressNotFound);
                        }
                    }
                    else
                    {

                        // For a stored status that is none of the three named ones,
                        // MacAddressNotFound and MacAddressUpdated are handled as in the first
                        // branch, and any other server status is stored exactly as received.
                        if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound))
                        {
                            if (packageCount > 0)
                            {
                                status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressNotFound);
                            }
                            else
                            {
                                status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                            }

                        }
                        else if (status == Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated))
                        {
                            status = Convert.ToInt32(ServerMacAddressUpdateStatusCode.MacAddressUpdated);
                        }
                    }

                    // The database and the in-memory global are both set, so later calls and other
                    // code read the same value.
                    DB_Helper.getInstance().setServerMacAddressUpdateStatus(status);
                    Utils.ServerMacAddressUpdateStatus = status;
                }

            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// Fetches screen-size and HDMI/VGA settings for this machine when MaxSyncHours hours have
        /// passed since the last successful fetch, or when IsForcedSync is true. The request runs
        /// on the UI thread through Dispatcher.Invoke, so the caller waits for it to finish.
        /// </summary>
        public static void GetPlayerParameters(Boolean IsForcedSync)
        {
            try
            {
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                double paramsSyncedInmSec = DB_Helper.getInstance().getLastPlayerParamsSyncedOn_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - paramsSyncedInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                // A missing dispatcher or a bad config value throws, and the outer catch ends the
                // call without a request.
                int syncHours = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));

                if (span.TotalHours >= syncHours || IsForcedSync)
                {
                    // The lambda has its own try, so a failed request is discarded inside it and
                    // the outer catch does not see it.
                    Application.Current.Dispatcher.Invoke(new System.Action(

                      () =>
                      {
                          try
                          {
                              if (NetworkInterface.GetIsNetworkAvailable())
                              {
                                  // The MAC address together with the fixed build and model names
                                  // identifies this machine to GetPlayerParameters.
                                  string macAddress = Utils.GetMACAddress(null);
                                  string buildNumber = "Windows";
                                  string modelNumber = "Windows-Build";

                                  ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                                  string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GetPlayerParameters +
                                   "?MacAddress=" + java.net.URLEncoder.encode(macAddress, "UTF-8") + "&BuildNumber=" + java.net.URLEncoder.encode(buildNumber, "UTF-8") + "&ModelNumber=" + java.net.URLEncoder.encode(modelNumber, "UTF-8");

                                  WebClient client = new WebClient();
                                  Stream strm = client.OpenRead(URI);

                                  StreamReader sr = new StreamReader(strm);
                                  String res = sr.ReadToEnd();
                                  strm.Close();
                                  sr.Close();

                                  XElement xmlDoc = XElement.Parse(res);

                                  Utils.GenericNode node = new Utils.GenericNode(xmlDoc);
                                  Dictionary<string, string> lstValues = node.getResult();
                                  int status = Convert.ToInt32(lstValues["Status"].Trim());

                                  // Only status 1 writes settings; any other status leaves both
                                  // the settings and the last-synced time as they were, so the
                                  // next call asks again.
                                  if (status == 1) //Player Params Get Success
                                  {
                                      // Max_Screen_Size must be an integer, and HDMI_VGA_Enabled
                                      // must be "true" or "false" in any letter case, because
                                      // Convert.ToBoolean throws on "1". LastPlayerParamsSyncedOn
                                      // is stored as the string form of the milliseconds captured
                                      // at the start.
                                      DB_Helper.getInstance().SetPlayerParameters(new TBL_METADATA()
                                      {
                                          Max_Screen_Size = Convert.ToInt32(lstValues["Max_Screen_Size"].Trim()),
                                          HDMI_VGA_Enabled = Convert.ToBoolean(lstValues["HDMI_VGA_Enabled"].Trim()),
                                          LastPlayerParamsSyncedOn = Convert.ToString(Convert.ToDouble(currentDateInmSec))
                                      });

                                  }
                              }
                          }
                          catch (Exception ex)
                          {

                          }
                      }
                     ));
                }
            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Replaces the stored live-stream list with the one the service returns for the stored
        /// activation codes and login. It runs when MaxSyncHours hours have passed since the last
        /// saved list, or when IsForcedSync is true, and runs on the UI thread through
        /// Dispatcher.Invoke.
        /// </summary>
        public static void GetLiveStreamDetailsForPlayer(Boolean IsForcedSync)
        {
            try
            {
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                double liveStreamSyncedInmSec = DB_Helper.getInstance().getLastLiveStreamSyncedOn_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - liveStreamSyncedInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                int syncHours = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));

                if (span.TotalHours >= syncHours || IsForcedSync)
                {
                    // The whole request and parse run synchronously on the UI thread, so the
                    // caller is blocked until the reply is handled.
                    Application.Current.Dispatcher.Invoke(new System.Action(

                        () =>
                        {
                            try
                            {
                                if (NetworkInterface.GetIsNetworkAvailable())
                                {

                                    List<string> lstActivationCodes = DB_Helper.getInstance().getActivationCodes();

                                    // With no stored activation code, no request is made and
                                    // nothing is deleted.
                                    if (lstActivationCodes.Count > 0)
                                    {
                                        string strActivationCodes = string.Join(",", lstActivationCodes);

                                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                                        string studentLoginId = DB_Helper.getInstance().getStudentLoginID();
                                        string studentLoginPassword = DB_Helper.getInstance().getStudentLoginPassword();
                                      
                                        // QSParams is sent empty; the codes are comma-joined and
                                        // encoded as in CheckStudentLicenseEnabled.
                                        string strParams = "studentLoginId=" + java.net.URLEncoder.encode(studentLoginId, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(studentLoginPassword, "UTF-8") + "&activationCodes=" + java.net.URLEncoder.encode(strActivationCodes, "UTF-8") + "&QSParams=";
                                        string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GetLiveStreamDetailsForPlayer + "?" + strParams;
                                     
                                        WebClient client = new WebClient();
                                        Stream strm = client.OpenRead(URI);

                                        StreamReader sr = new StreamReader(strm);
                                        String res = sr.ReadToEnd();
                                        strm.Close();
                                        sr.Close();

                                        XmlDocument xmlDoc = new XmlDocument();
                                        xmlDoc.LoadXml(res);

                                        // Only the first statusCode element is read; a reply
                                        // without one throws and is discarded by the surrounding
                                        // catch.
                                        int statusCode = Convert.ToInt32(xmlDoc.GetElementsByTagName("statusCode").Item(0).InnerText.Trim());
                                        //statusCode 1 = Live Stream Record are avaliable in 'streamServer.LiveStreamDetails' Table
                                        //statusCode 2 = No Live Stream Record are avaliable in 'streamServer.LiveStreamDetails' Table

                                        if (statusCode == 1 || statusCode == 2)
                                        {
                                            //delete existing live stream for the player
                                            if (statusCode == 2)
                                                DB_Helper.getInstance().deleteLiveStream();

                                            // All LSDP elements are parsed before anything is
                                            // deleted, so a malformed entry throws first and
                                            // leaves the stored streams untouched.
                                            if (statusCode == 1)
                                            {

                                                try
                                                {
                                                    List<LiveStreamDetails> lstLiveStreamDetails = new List<LiveStreamDetails>();
                                                    XmlNodeList liveStreamNodeLists = xmlDoc.GetElementsByTagName("LSDP");

                                                    foreach (XmlNode liveStreamNode in liveStreamNodeLists)
                                                    {
                                                        XElement xmlLIVE = XElement.Parse(liveStreamNode.OuterXml);

                                                        Utils.GenericNode nodeLIVE = new Utils.GenericNode(xmlLIVE);
                                                        Dictionary<string, string> lstValuesLIVE = nodeLIVE.getResult();

                                                        // date is parsed as a double and then truncated to
                                                        // long, so a value such as "12345.9" is stored as
                                                        // 12345. liveId, sourceProvider and status must be
                                                        // integers or the whole batch is dropped.
                                                        lstLiveStreamDetails.Add(new LiveStreamDetails()
                                                        {
                                                            activationCode = lstValuesLIVE["activationCode"].Trim(),
                                                            liveId = Convert.ToInt32(lstValuesLIVE["liveId"].Trim()),
                                                            subject = lstValuesLIVE["subject"].Trim(),
                                                            description = lstValuesLIVE["description"].Trim(),
                                                            date = (long)Convert.ToDouble(lstValuesLIVE["date"].Trim()),
                                                            timeFrom = lstValuesLIVE["timeFrom"].Trim(),
                                                            timeTo = lstValuesLIVE["timeTo"].Trim(),
                                                            sourceProvider = Convert.ToInt32(lstValuesLIVE["sourceProvider"].Trim()),
                                                            liveUrl = lstValuesLIVE["liveUrl"].Trim(),
                                                            status = Convert.ToInt32(lstValuesLIVE["status"].Trim()),
                                                            playerUrl = lstValuesLIVE["playerUrl"].Trim()
                                                        });
                                                    }

                                                    //delete existing live stream for the player, once the new ones are read
                                                    DB_Helper.getInstance().deleteLiveStream();
                                                    // The last-synced time is written only when at least
                                                    // one stream was saved. A status-2 reply, or a
                                                    // status-1 reply with no LSDP elements, clears the
                                                    // streams but leaves the time unchanged, so the next
                                                    // call checks again.
                                                    if (lstLiveStreamDetails.Count() > 0)
                                                    {
                                                        //save new live stream
                                                        DB_Helper.getInstance().SaveLiveStreamDetails(lstLiveStreamDetails);

                                                        //Update LastLiveStreamSyncedOn
                                                        DB_Helper.getInstance().setLastLiveStreamSyncedOn(new TBL_METADATA()
                                                        {
                                                            LastLiveStreamSyncedOn = Convert.ToString(Convert.ToDouble(currentDateInmSec))
                                                        }
                                                        );
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                 ));
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Fetches the list of screen-capture apps for Windows when MaxSyncHours hours have passed
        /// since the last saved list, or when IsForcedSync is true. With clearApps set, it asks
        /// with Max_Id 0 and replaces the stored list instead of adding to it.
        /// </summary>
        public static void GetScreenCaptureApps(Boolean IsForcedSync, Boolean clearApps = false)
        {
            try
            {
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();

                double appsSyncedInmSec = DB_Helper.getInstance().getLastScreenCaptureAppsSyncedOn_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - appsSyncedInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                int syncHours = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));

                if (span.TotalHours >= syncHours || IsForcedSync)
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(

                        () =>
                        {
                            try
                            {
                                if (NetworkInterface.GetIsNetworkAvailable())
                                {
                                    int maxId = 0;
                                    // Normally the highest stored app Id is sent, so the stored
                                    // list grows from what the service returns for that Id; with
                                    // clearApps the value stays 0.
                                    if (!clearApps) maxId = DB_Helper.getInstance().getMaxScreenCaptureAppId();

                                        ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                                        // Example: a highest stored Id of 42 with clearApps false
                                        // sends Max_Id=42&OS=Windows&QSParams=.
                                        string strParams = "Max_Id=" + java.net.URLEncoder.encode(maxId.ToString(), "UTF-8") + "&OS=" + java.net.URLEncoder.encode("Windows", "UTF-8") + "&QSParams=";
                                        string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GetScreenCaptureApps + "?" + strParams;

                                        WebClient client = new WebClient();
                                        Stream strm = client.OpenRead(URI);

                                        StreamReader sr = new StreamReader(strm);
                                        String res = sr.ReadToEnd();
                                        strm.Close();
                                        sr.Close();

                                        XmlDocument xmlDoc = new XmlDocument();
                                        xmlDoc.LoadXml(res);

                                        // Only statusCode 1 is acted on; any other value leaves
                                        // the stored apps and the last-synced time unchanged.
                                        int statusCode = Convert.ToInt32(xmlDoc.GetElementsByTagName("statusCode").Item(0).InnerText.Trim());
                                        //statusCode 1 = exiting screen capture apps

                                        if (statusCode == 1)
                                        {
                                            try
                                            {
                                                List<ScreenCaptureAppsResponse> lstScApps = new List<ScreenCaptureAppsResponse>();
                                                // Each SCA element becomes one entry; a non-integer
                                                // Id throws and nothing from this reply is stored.
                                                XmlNodeList scNodeLists = xmlDoc.GetElementsByTagName("SCA");

                                                foreach (XmlNode appNode in scNodeLists)
                                                {
                                                    XElement xmlSC = XElement.Parse(appNode.OuterXml);

                                                    Utils.GenericNode nodeSC = new Utils.GenericNode(xmlSC);
                                                    Dictionary<string, string> lstValuesSC = nodeSC.getResult();

                                                    lstScApps.Add(new ScreenCaptureAppsResponse()
                                                    {
                                                        Id = Convert.ToInt32(lstValuesSC["Id"].Trim()),
                                                        AppName = lstValuesSC["AppName"].Trim()
                                                    });
                                                }

                                                // Existing apps are deleted only when the new list
                                                // is non-empty, so an empty reply with clearApps set
                                                // does not wipe the stored list.
                                                if (lstScApps.Count() > 0)
                                                {
                                                    if (clearApps) DB_Helper.getInstance().deleteScreenCaptureApps();
                                                    DB_Helper.getInstance().AddScreenCaptureApps(lstScApps);
                                                    // The last-synced time moves forward only after apps
                                                    // were added, so a reply with no SCA element lets
                                                    // the next call try again.
                                                    DB_Helper.getInstance().setLastScreenCaptureAppsSyncedOn(new TBL_METADATA()
                                                    {
                                                        LastScreenCaptureAppsSyncedOn = Convert.ToString(Convert.ToDouble(currentDateInmSec))
                                                    }
                                                    );
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }

                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                 ));
                }
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// For each stored online package, fetches an encrypted token from the package's base URL,
        /// sends it with the stored login to the service, and updates the package's streaming and
        /// download flags from the reply.
        /// </summary>
        public static void GetIsStreamingAndDownlaodingAllowed(Boolean IsForcedSync)
        {
            try
            {
                long currentDateInmSec = Utils.getCurrentDateTimeInmSec();
                // The time tested here is the stored last screen-capture-apps sync time, which
                // GetScreenCaptureApps also writes, so a recent app sync can hold this check back
                // until the hour limit passes.
                double lastDataDownLoadDateInmSec = DB_Helper.getInstance().getLastScreenCaptureAppsSyncedOn_mSec();

                double diff = Convert.ToDouble(currentDateInmSec) - lastDataDownLoadDateInmSec;

                TimeSpan span = TimeSpan.FromMilliseconds(diff);

                int syncHours = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxSyncHours"));

                if (span.TotalHours >= syncHours || IsForcedSync)
                {
                    // All packages are handled in sequence on the UI thread, with one token
                    // download and one service request each.
                    Application.Current.Dispatcher.Invoke(new System.Action(

                        () =>
                        {
                            try
                            {
                                if (NetworkInterface.GetIsNetworkAvailable())
                                {
                                    // The try wraps the whole loop, so an exception for one
                                    // package stops every package after it in that call.
                                    List<TBL_ONLINE_PACKAGE> lstOnlinePackages = DB_Helper.getInstance().getOnlinePackages();
                                    foreach (TBL_ONLINE_PACKAGE OLPkgage in lstOnlinePackages)
                                    {
                                        // Packages without a name or base URL, or with a blank
                                        // local path, are skipped without any request.
                                        if (OLPkgage.package_name != null && OLPkgage.package_base_url != null && !String.IsNullOrWhiteSpace(OLPkgage.PackageLocalPath))
                                        {
                                            // The token is the decrypted content of the stream
                                            // file under the package's base URL; a failed download
                                            // or decrypt throws and ends the loop.
                                            string TokenIdContents = zenmelor.decrypter.utils.Utils.commonDecryptionFromBytes(new WebClient().DownloadData(OLPkgage.package_base_url + "/Shield_Content(DND)/stream"));

                                            ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                                            string studentLoginId = DB_Helper.getInstance().getStudentLoginID();
                                            string studentLoginPassword = DB_Helper.getInstance().getStudentLoginPassword();
                                            string macAddress = Utils.GetMACAddress(null);

                                       
                                        // The login ID, password and decrypted token are all
                                        // URL-encoded.
                                        string strParams = "&studentLoginId=" + java.net.URLEncoder.encode(studentLoginId, "UTF-8") + "&pwd=" + java.net.URLEncoder.encode(studentLoginPassword, "UTF-8") +  "&tokenID=" + java.net.URLEncoder.encode(TokenIdContents, "UTF-8");
                                        string URI = "http://" + serverSettings.getIP() + ":" + serverSettings.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.GetStudentAccessForDownloaAndStreaming + "?" + strParams;

                                       Dictionary<string, string> result = Utils.callWebService(URI);

                                       WebClient client = new WebClient();
                                       Stream strm = client.OpenRead(URI);

                                       StreamReader sr = new StreamReader(strm);
                                       String res = sr.ReadToEnd();
                                       strm.Close();
                                       sr.Close();

                                       XmlDocument xmlDoc = new XmlDocument();
                                       xmlDoc.LoadXml(res);

                                       // Only the first Status element is read; values other than
                                       // 1 and 2 leave the package flags unchanged.
                                       int Status = Convert.ToInt32(xmlDoc.GetElementsByTagName("Status").Item(0).InnerText.Trim());
                                       if (Status == 2)
                                       {
                                           string isStreamingAllowed = xmlDoc.GetElementsByTagName("isStreamingAllowed").Item(0).InnerText.Trim(); 
                                           string isDownloadAllowed = xmlDoc.GetElementsByTagName("isDownloadAllowed").Item(0).InnerText.Trim();

                                           // The server's strings are compared in lower case with
                                           // the stored nullable flags, and a null flag never
                                           // matches. For example, a server "True" against a
                                           // stored true gives "true" == "true", so there is no
                                           // write, while a stored null makes the update run.
                                           if (isStreamingAllowed.ToLower() != (OLPkgage.IsStreamAllowed.HasValue ? OLPkgage.IsStreamAllowed.Value.ToString().ToLower() : null) || isDownloadAllowed.ToLower() != (OLPkgage.IsDownloadAllowed.HasValue ? OLPkgage.IsDownloadAllowed.Value.ToString().ToLower() : null))
                                           {
                                               DB_Helper.getInstance().updateOnlinePackageStreamAndDownload(OLPkgage.package_name, isStreamingAllowed, isDownloadAllowed);
                                           }
                                       }
                                       else if (Status == 1)
                                       {
                                           // Status 1 turns both streaming and download off for
                                           // this package, whatever was stored before.
                                           DB_Helper.getInstance().updateOnlinePackageStreamAndDownload(OLPkgage.package_name, "false", "false");
                                       }
                                       }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                 ));
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
