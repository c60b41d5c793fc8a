using System;
using System.Collections.Generic;
using System.Windows;
using SHIELD;
using SHIELD.Helpers;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for Login.xaml: asks the student's login ID and password and hands them
    /// to UpdateProfile, which fetches the profile from the server and then opens the dashboard.
    /// It shows itself (callers only hook Loaded to close the window they come from). When a
    /// profile is stored (logged in before) it opens the dashboard instead; in guest mode (App2
    /// GuestMode "1") it logs in as the guest without asking, unless a logout asked for the form
    /// (Application resource App_Flag_FORCED_LOGIN).
    /// </summary>
    public partial class Login : Window
    {
        public Login()
        {
            try
            {
                InitializeComponent();

                // Already logged in (a profile is stored until logout): straight to the dashboard.
                if (DB_Helper.getInstance().getStudentProfile() != null)
                {
                    LaunchDashboard();
                    return;
                }

                string guestMode = (AppSettings.GetValueForKey("App2.config", "GuestMode") ?? "").Trim();
                bool forcedLogin = Application.Current != null
                    && Application.Current.Resources["App_Flag_FORCED_LOGIN"] != null
                    && Convert.ToBoolean(Application.Current.Resources["App_Flag_FORCED_LOGIN"]);
                if (guestMode == "1" && !forcedLogin && LoginAsGuest())
                    return;

                Show();
                txtLoginId.Focus();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        // The guest profile that single-file mode (Bridge) creates too; then the dashboard.
        private bool LoginAsGuest()
        {
            StudentProfile guest = new StudentProfile("STU_lite", "STU Lite", "support@vendor.example", "5550000000", "", "asd");
            if (!DB_Helper.getInstance().createStudentProfile(guest))
                return false;
            LaunchDashboard();
            return true;
        }

        // As UpdateProfile does after a login: OnlinePlayer when App2 OnlinePlayerAfterLogin is
        // "true", else the dashboard (Adapter shows itself); this window closes unshown.
        private void LaunchDashboard()
        {
            // the dashboard's offline-days check reads the device's last server contact (synced at most every MaxSyncHours)
            SyncData.fnCheckStudentDeviceLicenseStatus(false);
            if ((AppSettings.GetValueForKey("App2.config", "OnlinePlayerAfterLogin") ?? "").ToLower() == "true")
            {
                string url = AppSettings.GetValueForKey("App2.config", "OnlinePlayerUrl");
                OnlinePlayer onlinePlayer = new OnlinePlayer(url);
                onlinePlayer.Show();
            }
            else
            {
                Adapter adapter = new Adapter();
            }
            Close();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string loginID = txtLoginId.Text.Trim();
                string password = txtPassword.Password;
                if (loginID == string.Empty || password == string.Empty)
                {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
                }

                ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                if (serverSettings == null)
                {
                    MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                    hlServerSettings_Click(null, null);
                    return;
                }

                if (!Utils.CheckNetworkConnectivity(true))
                    return;

                // a login ID the server doesn't know: the server's message, and this window stays open
                Dictionary<string, string> profile = Utils.callWebService("http://" + serverSettings.getIP() + ":" + serverSettings.getPort()
                    + "/Service.asmx/" + Utils.WebServiceMethods.GET_PROFILE + "?StudentLoginId=" + Uri.EscapeDataString(loginID));
                if (profile == null || !profile.ContainsKey("Status") || !profile["Status"].Equals("success"))
                {
                    MessageBox.Show(profile != null && profile.ContainsKey("Message") ? profile["Message"] : "Service unavailable\nPlease try again later.", "Login");
                    return;
                }

                Utils.justLogin(true);
                // the dashboard's offline-days check reads the device's last server contact
                SyncData.fnCheckStudentDeviceLicenseStatus(true);
                UpdateProfile updateProfile = new UpdateProfile(loginID, password, true);
                updateProfile.Show();
                Close();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void hlForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ForgotPassword forgotPassword = new ForgotPassword();
                forgotPassword.Owner = this;
                forgotPassword.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        private void hlServerSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ServerSettingsWindow serverSettings = new ServerSettingsWindow();
                serverSettings.Owner = this;
                serverSettings.ShowDialog();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
    }
}
