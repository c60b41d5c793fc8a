/*
 * A dialog that changes the stored student's password, first on the server and then locally. The
 * constructor loads the profile and disables the change button when there is none. The click
 * handler validates the three password boxes, reads the server settings and builds a GET URL with
 * URL-encoded values. It then runs Utils.callWebService on a BackgroundWorker while a progress
 * window is shown. The completion handler closes that window and reads the returned dictionary. On
 * "success" it saves the new password through DB_Helper and closes the dialog.
 */
using PELRARA.CircularProgressBar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for changePassword.xaml
    /// </summary>
    public partial class ChangePassword : Window
    {
        /// <summary>
        /// A new progress window is created for each request, and the completion handler closes it.
        /// </summary>
        private ProgressBar pb;
        /// <summary>
        /// Stays null when no profile is stored; the constructor then disables the button, which
        /// keeps the click handler from using a null profile.
        /// </summary>
        StudentProfile objProfile = null;
        public ChangePassword()
        {
            InitializeComponent();
            objProfile = DB_Helper.getInstance().getStudentProfile();
            if (objProfile == null)
                btnChangePassword.IsEnabled = false;

        }

        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty checks run before the match check; IsNullOrWhiteSpace also rejects a
                // password made only of spaces.
                if (string.IsNullOrWhiteSpace(txtCurrentPassword.Password))
                {
                    MessageBox.Show("Current Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtNewPassword.Password))
                {
                    MessageBox.Show("New Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtConfirmPassword.Password))
                {
                    MessageBox.Show("Confirm Password can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // String.Equals is ordinal and case-sensitive, so "Abc" and "abc" count as a
                // mismatch.
                if (!txtConfirmPassword.Password.Equals(txtNewPassword.Password))
                {
                    MessageBox.Show("New Password not matching with Confirm Password.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Utils objUtils = new Utils();
                SHIELD.ServerSettings setting = DB_Helper.getInstance().getServerSettings();
                // Without server settings no request is sent: the user sees a message and the
                // dialog closes.
                if (setting == null)
                {
                    MessageBoxResult result = MessageBox.Show("Please enter server details, then proceed.", "Server Configuration");
                    Close();
                    return;
                }
                // URLEncoder.encode escapes reserved characters with UTF-8 percent-encoding and
                // turns spaces into "+", so a password such as "a&b c" is sent as "a%26b+c" and
                // cannot split the query string.
                string param = "StudentLoginId=" + java.net.URLEncoder.encode(objProfile.getLoginID(), "UTF-8") + "&oldpassword=" + java.net.URLEncoder.encode(txtCurrentPassword.Password, "UTF-8") + "&newpassword=" + java.net.URLEncoder.encode(txtNewPassword.Password, "UTF-8");
                string commandString = "http://" + setting.getIP() + ":" + setting.getPort() + "/Service.asmx/" + Utils.WebServiceMethods.changeStudentPassword + "?" + param;
                // When the check returns false, the handler ends here with no progress window and
                // no request.
                if (Utils.CheckNetworkConnectivity(true))
                {
                    pb = new ProgressBar();
                    // Making this dialog the owner keeps the progress window above it.
                    pb.Owner = this;
                    pb.Show();
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.WorkerReportsProgress = true;
                    // callWebService receives commandString as its argument on a worker thread.
                    // Its result reaches worker_ChangeStudentPassword on the UI thread, because
                    // the worker was started from that thread.
                    worker.DoWork += objUtils.callWebService;
                    worker.RunWorkerCompleted += worker_ChangeStudentPassword;
                    worker.RunWorkerAsync(commandString);
                }
            }
            catch (Exception ex)
            {
    
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }catch(Exception ex)
            {
     
            }
        }

        /// <summary>
        /// Closes the progress window first, so it goes away on every path, including the error
        /// paths below.
        /// </summary>
        private void worker_ChangeStudentPassword(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {

                pb.Close();
                // If callWebService threw an exception, reading e.Result rethrows it; that, or a
                // result that is not a dictionary, ends in the catch below with the generic
                // message.
                Dictionary<string, string> resultObj = (Dictionary<string, string>)e.Result;
                if (resultObj != null)
                {
                    // A result dictionary without a "status" key throws KeyNotFoundException,
                    // which the catch below also handles.
                    if (resultObj["status"].Equals("success"))
                    {
                        // The local password changes only after the server reports success, so a
                        // failed request leaves the stored profile as it was.
                        this.objProfile.setPassword(txtNewPassword.Password);
                        DB_Helper.getInstance().changeStudentPassword(this.objProfile);
                        MessageBox.Show("Password has been changed.\nIf you've used this login id in some other device,\nplease do logout and login with updated credentials.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);

                        this.Close();

                    }
                    else
                    {
                        // Prefixing with "" turns a null message or status into an empty string
                        // before it is shown.
                        MessageBox.Show("" + resultObj["message"], "" + resultObj["status"], MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
