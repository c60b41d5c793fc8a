/*
 * Shows a student's profile in a window and lets the student edit name, email, mobile number and
 * picture; changes go to a web service, then are saved locally. The constructor fills the fields
 * from the locally stored profile, or starts a background request whose reply reaches
 * worker_GetProfileCompleted. btnUpdate_Click validates the fields and starts a second request,
 * handled by worker_UpdateProfileCompleted. The static isPopUpActive flag is set while a progress
 * window waits for a reply, and it blocks updating and cancelling. Cancelling, closing and a
 * successful update all end in launchDashboardMethod, which may open the next screen and closes
 * this window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using SHIELD;
using System.Diagnostics;
using SHIELD.Helpers;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for UpdateProfile.xaml
    /// </summary>
    public partial class UpdateProfile : Window
    {
        public UpdateProfile()
        {
            try
            {
                InitializeComponent();
               
            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }
        /// <summary>
        /// Login id given by the caller. Only the profile request in the constructor uses it; the
        /// update request takes the id from profile instead.
        /// </summary>
        private string loginID;
        /// <summary>
        /// True when leaving this window should open the next screen. launchDashboardMethod clears
        /// it on first use.
        /// </summary>
        private bool launchDashboard;
        /// <summary>
        /// Password given by the caller, copied into the StudentProfile built from a server reply.
        /// </summary>
        private string password;
        /// <summary>
        /// Path of the resized picture the student chose. It stays empty until
        /// imgProfilePicture_MouseDown succeeds, and while it is empty the update request sends no
        /// picture.
        /// </summary>
        private string finalProfilPicPath = "";
        /// <summary>
        /// Profile being edited. It is built from the server reply, or loaded from local storage by
        /// btnUpdate_Click when the constructor used the saved copy.
        /// </summary>
        StudentProfile profile;
        ProgressBar pb;
        /// <summary>
        /// Static, so every UpdateProfile window shares it. It is true while a progress window
        /// waits for a reply.
        /// </summary>
        public static bool isPopUpActive = false;
        /// <summary>
        /// Builds the window for a given login. When no server settings are stored it shows a
        /// message and returns, leaving the fields empty.
        /// </summary>
        public UpdateProfile(string loginID, string password, bool launchDashboard)
        {
            try
            {
                InitializeComponent();

                this.loginID = loginID;
                this.launchDashboard = launchDashboard;
                this.password = password;

                Utils utls = new Utils();
                SHIELD.ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                if (serverSettings == null)
                {
                    MessageBoxResult res = MessageBox.Show("Please enter valid server details, and try again.", "Server Configuration");
                    return;
                }

                try
                {
                    // A locally saved profile is used when present; the server is asked only when
                    // none is stored.
                    StudentProfile savedProfile = DB_Helper.getInstance().getStudentProfile();
                    if (savedProfile == null)
                    {
                        // URLEncoder uses form encoding, so a space in the id becomes '+'. For
                        // example, 'ab c' gives StudentLoginId=ab+c.
                        string strUrlParameters = "StudentLoginId=" + java.net.URLEncoder.encode(loginID, "UTF-8");
                        string URL = "http://"
                                   + serverSettings.getIP().ToString()
                                   + ":"
                                   + serverSettings.getPort().ToString()
                                   + "/Service.asmx/"
                                   + Utils.WebServiceMethods.GET_PROFILE
                                   + "?"
                                   + strUrlParameters;

                        Console.WriteLine(URL);

                        pb = new ProgressBar();
                        // Invoke waits for the delegate to finish, so the progress window is shown
                        // and isPopUpActive is set before the request starts.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
                        {
                            pb.pbText.Content = "Retrieving your profile information.. Please wait..";
                            pb.Show();
                            isPopUpActive = true;
                        }));

                        if (Utils.CheckNetworkConnectivity(true))
                        {
                            // The worker runs utls.callWebService off the UI thread with the URL
                            // as its argument, and its result comes back to
                            // worker_GetProfileCompleted.
                            BackgroundWorker worker = new BackgroundWorker();
                            worker.WorkerReportsProgress = true;
                            worker.DoWork += utls.callWebService;
                            worker.RunWorkerCompleted += worker_GetProfileCompleted;
                            worker.RunWorkerAsync(URL);
                        }
                        else
                        {
                            // Without connectivity the progress window is closed at once and no
                            // request is sent, so the fields stay empty.
                            pb.Close();
                            isPopUpActive = false;
                        }
                    }
                    else
                    {
                        // The saved profile fills the text boxes; the profile field stays null
                        // here and is loaded later by btnUpdate_Click.
                        txtStuName.Text = savedProfile.getName();
                        txtEmail.Text = savedProfile.getEmailID();
                        txtMobNo.Text = savedProfile.getMobileNum();
                    }
                }
                catch (Exception)
                {
                }

            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }



        /// <summary>
        /// Handles the GET_PROFILE reply on the UI thread. The result is taken as a dictionary of
        /// strings, and a missing key such as Status throws and is logged by the outer catch.
        /// </summary>
        void worker_GetProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                pb.Close();
                isPopUpActive = false;
                // A null result shows only a generic message and leaves the window open.
                if (result != null)
                {
                    if (result["Status"].Equals("success"))
                    {
                        string profilePic = result["ProfilePic"];
                        // The picture path in the new profile is the one chosen so far, which is
                        // empty unless the student picked a picture before the reply arrived. The
                        // server's ProfilePic is kept separately as base64.
                        profile = new StudentProfile(result["StudentLoginId"].ToString(), result["StudentName"].ToString(), result["StudentEmail"].ToString(), result["StudentMobileNo"].ToString(), finalProfilPicPath.ToString(), password.ToString());

                        txtStuName.Text = profile.getName();
                        txtEmail.Text = profile.getEmailID();
                        txtMobNo.Text = profile.getMobileNum();
                          // The profile is stored locally here only when UpdateProfileAfterLogin
                          // is false. Otherwise it is saved later by cancelling or by a successful
                          // update.
                          bool isUpdateProfileEnabled = Convert.ToBoolean(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "UpdateProfileAfterLogin"));
                        if (!isUpdateProfileEnabled)
                        DB_Helper.getInstance().createStudentProfile(profile);

                        // A picture is shown only when finalProfilPicPath names an existing file.
                        // When that path is empty, the base64 picture from the server is not shown
                        // either.
                        if (finalProfilPicPath != null &&
                            finalProfilPicPath.Trim().Length > 0 &&
                            File.Exists(finalProfilPicPath))
                        {
                            FileStream fs = File.Open(finalProfilPicPath, FileMode.Open);
                            // An unreadable or empty file, or an IOException while loading it,
                            // falls back to the base64 picture from the reply.
                            if (File.Exists(finalProfilPicPath) && fs.CanRead && fs.Length > 0)
                            {
                                try
                                {
                                    imgProfilePicture.Source = new BitmapImage(new Uri(finalProfilPicPath));
                                }
                                catch (IOException exc)
                                {
                                    Utils.LogFile(exc.Message, exc.ToString(), "");
                                    imgProfilePicture.Source = Utils.Base64ToImage(profilePic);
                                }
                            }
                            else
                            {
                                imgProfilePicture.Source = Utils.Base64ToImage(profilePic);
                            }
                        }

                    }
                    else
                    {
                        // A failed status sends the student straight on and closes this window.
                        // The next screen is the online player when OnlinePlayerAfterLogin reads
                        // 'true' in any letter case, otherwise an Adapter is constructed.
                        MessageBox.Show("Unable display your Profile. Launching home screen", "Profile-Error");
                        if (SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin").ToLower() == "true")
                        {
                            string url = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                            OnlinePlayer ts = new OnlinePlayer(url);
                            ts.Show();
                        }
                        else
                        {
                        Adapter ts = new Adapter();
                        }

                        this.Close();
                    }
                }
                else
                {
                    MessageBox.Show("Something is gone wrong");
                }

            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }


        /// <summary>
        /// Validates the edited fields, then sends them with the login id and an optional base64
        /// picture to UPDATE_STUDENT_PROFILE. Each failed check shows an error and returns, and
        /// some checks also clear the offending box.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The profile is loaded before the popup check, so a window filled from the saved
                // copy still has a login id to send.
                if(profile==null)
                    profile = DB_Helper.getInstance().getStudentProfile();
                // While a request is pending the click does nothing.
                if (isPopUpActive)
                {
                    return;
                }
                if (txtStuName.Text == string.Empty || txtEmail.Text == string.Empty || txtMobNo.Text == string.Empty)
                {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
                }
                bool isNameHasSpecialChar = Register.HasSpecialCharacters(txtStuName.Text);
                if (isNameHasSpecialChar)
                {
                    Utils.ErrorDialog("Invalid", "Please input valid Name.");
                    txtStuName.Text = string.Empty;
                    return;
                }
                if (txtStuName.Text.Length > 100)
                {
                    Utils.ErrorDialog("Invalid", "Login Id Maximum length is 100.");
                    txtStuName.Text = string.Empty;
                    return;
                }
                // This pattern only requires the first character to be a digit. The full format is
                // left to CheckNumber and the length check below.
                if (!Regex.IsMatch(txtMobNo.Text, @"^[0-9]"))
                {
                    Utils.ErrorDialog("Invalid", "Please input a valid Mobile Number.");
                    txtMobNo.Text = string.Empty;
                    return;
                }

                bool checkNumberIsAccept = CheckNumber(txtMobNo.Text);
                if (!checkNumberIsAccept)
                {
                    Utils.ErrorDialog("Invalid", "Please input valid Mobile Number.");
                    txtMobNo.Text = string.Empty;
                    return;
                }

                // CheckNumber also accepts separators. '555-123-4567' passes it but fails here at
                // 12 characters, while '5551234567' passes both.
                if (txtMobNo.Text.Length != 10)
                {
                    Utils.ErrorDialog("Invalid", "Invalid Mobile number.");
                    return;
                }

                if (!Regex.IsMatch(txtEmail.Text, @"^((([\w]+\.[\w]+)+)|([\w]+))@(([\w-]+\.)+)([A-Za-z]+)$"))
                {
                    Utils.ErrorDialog("Invalid", "Please input valid email address.");
                    return;
                }
                // Like the mobile check, only the first character is tested, against letters,
                // digits and whitespace.
                if (!Regex.IsMatch(txtStuName.Text, @"^[a-zA-Z0-9\s]"))
                {
                    Utils.ErrorDialog("Invalid", "Please input a valid name.");
                    txtStuName.Text = string.Empty;
                    return;
                }

                string stuName = txtStuName.Text.ToString();
                string stuEmail = txtEmail.Text.ToString();
                string stuMobNo = txtMobNo.Text.ToString();
                string encodedImage = "";

                // No picture is sent when none was chosen or when the path ends with
                // /default_profile_pic.png; the ProfilePic parameter is then empty.
                if (finalProfilPicPath != null && finalProfilPicPath.Trim().Length > 0 && !(finalProfilPicPath.EndsWith("/default_profile_pic.png")))
                {
                    encodedImage = Utils.ImageToBase64(finalProfilPicPath);
                }

                // All values travel in the query string, each form-encoded, so characters such as
                // '+', '/' and '=' in the base64 picture are percent-encoded.
                string strUrlParameters = "StudentLoginId=" + java.net.URLEncoder.encode(profile.getLoginID(), "UTF-8")
                                        + "&StudentName=" + java.net.URLEncoder.encode(stuName, "UTF-8")
                                        + "&StudentEmail=" + java.net.URLEncoder.encode(stuEmail, "UTF-8")
                                        + "&StudentMobileNo=" + java.net.URLEncoder.encode(stuMobNo, "UTF-8")
                                        + "&ProfilePic=" + java.net.URLEncoder.encode(encodedImage, "UTF-8");
                Utils utls = new Utils();
                SHIELD.ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();

                if (serverSettings == null)
                {
                    MessageBoxResult res = MessageBox.Show("Please enter valid server details, and try again.", "Server Configuration");
                    return;
                }

                string URL = "http://"
                           + serverSettings.getIP().ToString()
                           + ":"
                           + serverSettings.getPort().ToString()
                           + "/Service.asmx/"
                           + Utils.WebServiceMethods.UPDATE_STUDENT_PROFILE
                           + "?"
                           + strUrlParameters;

                // Reachability of the Service.asmx address is checked first. If it fails, the
                // student is told and nothing is sent.
                if (Utils.CheckNetworkConnectivity("http://" + serverSettings.getIP().ToString() + ":" + serverSettings.getPort().ToString() + "/Service.asmx"))
                {
                    pb = new ProgressBar();
                    // BeginInvoke only queues the delegate. The progress window, its owner and
                    // isPopUpActive are therefore set after this handler returns, by which time
                    // the worker below has started.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        pb.Owner = this;
                        pb.pbText.Content = "Updating your profile information.. Please wait..";
                        pb.Show();
                        isPopUpActive = true;
                    }));
                }
                else
                {
                    MessageBox.Show("Service unavailable\nPlease try again later.");
                    return;
                }

                if (Utils.CheckNetworkConnectivity(true))
                {
                    // The reply goes to worker_UpdateProfileCompleted, which closes the progress
                    // window.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += utls.callWebService;
                    worker.RunWorkerCompleted += worker_UpdateProfileCompleted;
                    worker.RunWorkerAsync(URL);
                }
            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }

       
        /// <summary>
        /// Accepts ten digits grouped three, three and four. Parentheses around the first group are
        /// optional, as is one '-', '.' or space between groups. '(555) 123-4567' and '5551234567'
        /// match, '55-5123-4567' does not, and null gives false.
        /// </summary>
        public static bool CheckNumber(string strPhoneNumber)
        {
            var matchPhoneNumberPattern = @"^\(?([0-9]{3})\)?[-. ]?([0-9]{3})[-. ]?([0-9]{4})$";

            if (strPhoneNumber != null) return Regex.IsMatch(strPhoneNumber, matchPhoneNumberPattern);
            return false;
        }

        /// <summary>
        /// Handles the update reply. Field values are read from the text boxes when the reply
        /// arrives, and those are what get saved locally on success.
        /// </summary>
        void worker_UpdateProfileCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                string stuName = txtStuName.Text.ToString();
                string stuEmail = txtEmail.Text.ToString();
                string stuMobNo = txtMobNo.Text.ToString();

                Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                pb.Close();
                isPopUpActive = false;

                // On success the edited values are copied into profile, saved with
                // updateStudentProfile, and the window moves on through launchDashboardMethod. On
                // failure the server's Message is shown and the window stays open for another try.
                if (result["Status"].Equals("success"))
                {
                    MessageBoxResult submitResult = MessageBox.Show("Your profile has been updated successfully.", "Update Successful");
                    profile.setEmailID(stuEmail);
                    profile.setMobileNum(stuMobNo);
                    profile.setName(stuName);
                    profile.setPicturePath(finalProfilPicPath);

                    DB_Helper.getInstance().updateStudentProfile(profile);

                    launchDashboardMethod();
                }
                else
                {
                    MessageBoxResult submitResult = MessageBox.Show(result["Message"], "Update Failed");
                }

            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }



        /// <summary>
        /// Saves any profile the window holds, then leaves through launchDashboardMethod. The click
        /// is ignored while a request is pending.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (isPopUpActive)
                {
                    return;
                }

                if (profile != null)
                {
                    // Stores the profile as it is now, so a profile that
                    // worker_GetProfileCompleted fetched but did not save is kept.
                    DB_Helper.getInstance().createStudentProfile(profile);
                }
                launchDashboardMethod();
            }
            catch (Exception ex) { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }

        /// <summary>
        /// Opens the next screen at most once per window, then closes the window.
        /// </summary>
        private void launchDashboardMethod()
        {
            try
            {

                if (launchDashboard)
                {
                    // The flag must be cleared first because Close raises Window_Closing, which
                    // comes back here through btnCancel_Click; that second pass then opens no
                    // second screen.
                    launchDashboard = false;
                    
                if (SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin").ToLower() == "true")
                    {
                        string url = SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                        OnlinePlayer ts = new OnlinePlayer(url);
                        ts.Show();
                    }
                    else
                    { 
                    Adapter ts = new Adapter();
                    }

                }

                this.Close();
            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }




        /// <summary>
        /// Lets the student choose a JPEG or PNG and copies it into a ProfilePics folder beside the
        /// application. The copy is resized to 256 by 256 pixels as profile_pic.png and shown, and
        /// then the copy is deleted.
        /// </summary>
        private void imgProfilePicture_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Title = "Select a picture";
                dlg.Filter = "All supported graphics|*.jpg;*.jpeg;*.png|" +
                    "JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|" +
                    "Portable Network Graphic (*.png)|*.png";
                // The dialog result is not checked. When the student cancels, FileName is empty,
                // so File.Copy throws and the catch logs it, leaving finalProfilPicPath unchanged.
                dlg.ShowDialog();

                string appPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ProfilePics");
                string destDirName = System.IO.Path.Combine(appPath);
                if (!Directory.Exists(destDirName))
                {
                    Directory.CreateDirectory(destDirName);
                }
                string storeImgPath = System.IO.Path.Combine(destDirName, System.IO.Path.GetFileName(dlg.FileName));
                if (File.Exists(storeImgPath))
                {
                    File.Delete(storeImgPath);
                }
                File.Copy(dlg.FileName, storeImgPath);
                // The resized picture always has the fixed name profile_pic.png, so each new
                // choice replaces the previous one, which is deleted first.
                finalProfilPicPath = System.IO.Path.Combine(destDirName, "profile_pic.png");
                if (File.Exists(finalProfilPicPath))
                {
                    File.Delete(finalProfilPicPath);
                }
                Utils.ResizeImage(storeImgPath, finalProfilPicPath, 256, 256);
                imgProfilePicture.Source = new BitmapImage(new Uri(finalProfilPicPath));
                File.Delete(storeImgPath);
            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }

        private void txtMobNo_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {

                CheckIsNumeric(e);

            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }

        }

        /// <summary>
        /// Blocks typed text that does not parse as an int, except a lone '.', by setting Handled.
        /// '7' and '.' pass, while 'a' is blocked.
        /// </summary>
        private void CheckIsNumeric(TextCompositionEventArgs e)

        {
            try
            {
                int result;

                if (!int.TryParse(e.Text, out result) && e.Text != ".")
                {
                    e.Handled = true;

                }
            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }

        }

        /// <summary>
        /// Blocks input whose trailing characters are not digits. For one typed character, '5'
        /// passes and 'x' is blocked.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+$");
                e.Handled = regex.IsMatch(e.Text);

            }
            catch (Exception ex)
            { Utils.LogFile(ex.Message, ex.ToString(), ""); }
        }
        /// <summary>
        /// Applies the same check for letters and space: 'k' and ' ' pass, while '3' is blocked.
        /// </summary>
        private void TextValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^A-Za-z ]+$");
                e.Handled = regex.IsMatch(e.Text);

            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Marks as handled every key outside Key.A to Key.Z, which includes Space, the digit keys
        /// and Back.
        /// </summary>
        private void txtStuName_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key < Key.A || e.Key > Key.Z)
                    e.Handled = true;
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        /// <summary>
        /// Closing by any means goes through the cancel path, which saves any held profile and may
        /// open the next screen. While a request is pending that path returns, and the window still
        /// closes because e.Cancel is never set.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            btnCancel_Click(null, null);
        }

        /// <summary>
        /// Runs four environment checks in order: Aero enabled, monitor count, monitor size and
        /// screen-capturing programs. The first that fails shows a message and returns true. A
        /// false result means every check passed, or that one of them threw, since the catch falls
        /// through to false.
        /// </summary>
        private bool fnCheckRecordersAndMonitors()
        {
            bool result = true;
            try
            {
            
                    if (!Utils.checkAeroEnabled())
                    {
                        // DisableAero(false) is tried once and the state is read again. The
                        // message appears only if Aero is still off.
                        Utils.DisableAero(false);
                        if (!Utils.checkAeroEnabled())
                        {
                            MessageBoxResult submitResult = MessageBox.Show("Windows Aero theme has to be enabled for content playback." +
                                "\nTo enable it, follow steps as below." +
                                "\n1. Right click on 'desktop'" +
                                "\n2. Select 'Personalize'" +
                                "\n3. select 'Theme settings'" +
                                "\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'",
                                "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                            result = true;
                            return result;
                        }
                    }

                    int allowedNoOfScreens = Convert.ToInt32(SHIELD.Helpers.AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));

                    // With MaxAllowedScreens set to 1 and two monitors attached, this shows the
                    // message and returns true.
                    if (SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsCount() > allowedNoOfScreens)
                    {
                        MessageBox.Show("You are running app in multiple monitor(s)" +
                                        "\nMaximum " + allowedNoOfScreens + " monitor(s) are allolwed" +
                                        "\nPlease disconnect others and try again.",
                                        "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                        result = true;
                        return result;
                    }

                    bool isTVMonitor = false;
                    int maxAllowedMonitorSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;
                    foreach (PointF monitorSize in SHIELD.Helpers.ScreenDetector.GetDesktopMonitorsPhysicalSize())
                    {
                        // Each monitor's physical size, converted from millimetres to inches, is
                        // compared with Max_Screen_Size from stored metadata. One monitor above
                        // that limit is enough to fail.
                        if (SHIELD.Helpers.ScreenDetector.GetMonitorSizeInMMToInches(monitorSize) > maxAllowedMonitorSize)
                        {
                            isTVMonitor = true;
                            break;
                        }
                    }

                    if (isTVMonitor)
                    {
                        MessageBox.Show("You are running app in large monitor(s)" +
                                        "\nMaximum " + maxAllowedMonitorSize + " inches monitor(s) are allolwed" +
                                        "\nPlease connect to monitor(s) with allowed size and try again.",
                                        "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                        result = true;
                        return result;
                    }

                    // clearApps is called before each scan. The names listed are the keys of the
                    // returned dictionary, joined by a comma and a newline.
                    SHIELD.Helpers.CheckvideoForCapturingApps.clearApps();
                    Dictionary<string, Process> capturingApps = SHIELD.Helpers.CheckvideoForCapturingApps.checkVideoRecorders();
                    if (capturingApps.Count > 0)
                    {
                        string processesString = string.Join(",\n", capturingApps.Select(x => x.Key));
                        MessageBoxResult submitResult = MessageBox.Show("SHIELD detected a screen recording / video capturing application by name" +
                            "\n" + processesString + "\n" +
                            "This needs to be closed while running SHIELD.",
                            "Active Video Recorder", MessageBoxButton.OK, MessageBoxImage.Hand);
                        result = true;
                        return result;
                    }
                
            }
            catch (Exception) { }
            result = false;
            return result;
        }
    }
}
