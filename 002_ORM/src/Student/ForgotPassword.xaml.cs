/*
 * A window that runs a two-step password reset against the configured web service. First,
 * btnReset_Click checks the email and requests a reset with RESET_PASSWORD. If the reply status is
 * "success", worker_ResetPasswordCompleted swaps the panels so the user can enter the code and a
 * new password. Next, BtnResetPassword_Click checks those inputs and calls
 * SetStudentForgotPassword. On success, worker_SetStudentForgotPassword writes the new password
 * into the locally stored profile and closes the window. Each request runs Utils.callWebService on
 * a BackgroundWorker and expects a Dictionary<string,string> with "status" and "message" keys. The
 * shared pb progress window is shown before each request and closed in the matching completion
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using SHIELD;

namespace PELRARA
{
     /// <summary>
     /// Interaction logic for ForgotPassword.xaml
     /// </summary>
     public partial class ForgotPassword : Window
     {
          /// <summary>
          /// Progress window shared by both requests: created just before a worker starts and
          /// closed in that worker's completion handler.
          /// </summary>
          ProgressBar pb;

          public ForgotPassword()
          {
               InitializeComponent();
               // When a student profile is stored, its email is filled in and locked, so the reset
               // targets that account.
               StudentProfile profile = DB_Helper.getInstance().getStudentProfile();
               if (profile != null)
               {
                    txtEmailId.Text = profile.getEmailID();
                    txtEmailId.IsEnabled = false;
               }
          }

          private void btnCancel_Click(object sender, RoutedEventArgs e)
          {
               this.Close();
          }

          private void btnReset_Click(object sender, RoutedEventArgs e)
          {
               if (txtEmailId.Text.Equals(""))
               {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
               }
               else if (!System.Text.RegularExpressions.Regex.IsMatch(txtEmailId.Text, @"^((([\w]+\.[\w]+)+)|([\w]+))@(([\w-]+\.)+)([A-Za-z]+)$"))
               {
                    Utils.ErrorDialog("Invalid", "Please input a valid email address.");
                    return;
               }

               String email = txtEmailId.Text;

               // The email is appended without encoding. The regex above has already limited it to
               // word characters, dots, hyphens and one @.
               String queryString = "StudentEmailId=" + email;

               Utils utils = new Utils();

               ServerSettings ss = DB_Helper.getInstance().getServerSettings();
               String url;
               if (ss == null)
               {
                    MessageBoxResult messageBoxResult = MessageBox.Show("Please enter server details, then proceed.", "Server Configuration");
                    // With no server settings the window closes; the else branch is skipped, so no
                    // request is sent.
                    this.Close();
               }
               else
               {
                    url = "http://" + ss.getIP() + ":" + ss.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.RESET_PASSWORD + "?" + queryString;

                    // If this check fails, no worker starts and no progress window appears.
                    if (Utils.CheckNetworkConnectivity(true))
                    {
                         pb = new ProgressBar();
                         pb.Owner = this;
                         pb.Show();

                         BackgroundWorker worker = new BackgroundWorker();
                         worker.WorkerReportsProgress = true;
                         // callWebService receives the URL as the worker argument. Its return
                         // value arrives as e.Result in the completion handler, which runs on the
                         // UI thread because the worker was started there.
                         worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                         worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_ResetPasswordCompleted);
                         worker.RunWorkerAsync(url);
                    }
               }
          }

          /// <summary>
          /// If callWebService threw, reading e.Result rethrows. That exception, a failed cast or a
          /// missing key all land in the catch block and show the generic message.
          /// </summary>
          void worker_ResetPasswordCompleted(object sender, RunWorkerCompletedEventArgs e)
          {
               try
               {
                    pb.Close();
                    Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                    if (result != null)
                    {
                         MessageBox.Show(result["message"], result["status"]);

                         // The comparison is exact and case-sensitive; only "success" reveals the
                         // second step.
                         if (result["status"].Equals("success"))
                         {
                              spInitiateResetPassword.Visibility = Visibility.Collapsed;
                              spResetPassword.Visibility = Visibility.Visible;
                         }
                         else
                         {
                              // On any other status, the email box is cleared for another try and
                              // the reset-code panel stays hidden.
                              txtEmailId.Text = string.Empty;
                              txtEmailId.Focus();
                         }
                    }
                    else
                    {
                         MessageBox.Show("Something is gone wrong");
                    }
               }
               catch (Exception)
               {
                    MessageBox.Show("Something is gone wrong");
               }
          }

          private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
          {
               // Any exception raised while validating or starting the request is caught at the
               // end and dropped without a message.
               try
               {
                    // Whitespace-only input counts as empty. The checks run in order, so only the
                    // first problem is reported.
                    if (string.IsNullOrWhiteSpace(txtResetCode.Text))
                    {
                         MessageBox.Show("Reset Code can't be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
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

                    if (!txtConfirmPassword.Password.Equals(txtNewPassword.Password))
                    {
                         MessageBox.Show("New Password not matching with Confirm Password.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                         return;
                    }


                    Utils utils = new Utils();

                    ServerSettings ss = DB_Helper.getInstance().getServerSettings();
                    String queryString;
                    String url;
                    if (ss == null)
                    {
                         MessageBoxResult messageBoxResult = MessageBox.Show("Please enter server details, then proceed.", "Server Configuration");
                         this.Close();
                         // This return is required because the code below would call methods on
                         // the null settings.
                         return;
                    }

                    // The reset code and new password are form-encoded as UTF-8, so characters
                    // such as & or = cannot split the query string. The email is sent as entered,
                    // since it already passed the first step's check.
                    queryString = "student_email=" + txtEmailId.Text + "&reset_code=" + java.net.URLEncoder.encode(txtResetCode.Text, "UTF-8") + "&new_password=" + java.net.URLEncoder.encode(txtNewPassword.Password, "UTF-8");;
                    url = "http://" + ss.getIP() + ":" + ss.getPort().ToString() + "/Service.asmx/" + Utils.WebServiceMethods.SetStudentForgotPassword + "?" + queryString;

                    if (Utils.CheckNetworkConnectivity(true))
                    {
                         pb = new ProgressBar();
                         pb.Owner = this;
                         pb.Show();

                         BackgroundWorker worker = new BackgroundWorker();
                         worker.WorkerReportsProgress = true;
                         worker.DoWork += new DoWorkEventHandler(utils.callWebService);
                         worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_SetStudentForgotPassword);
                         worker.RunWorkerAsync(url);
                    }
               }
               catch (Exception)
               { }
          }

          /// <summary>
          /// The server's status decides the outcome. On "success", the local profile is updated
          /// only if one is stored. After the confirmation message the window closes; on failure it
          /// stays open so the user can retry.
          /// </summary>
          void worker_SetStudentForgotPassword(object sender, RunWorkerCompletedEventArgs e)
          {
               try
               {
                    pb.Close();
                    Dictionary<string, string> result = (Dictionary<string, string>)e.Result;
                    if (result != null)
                    {
                         if (result["status"].Equals("success"))
                         {
                              StudentProfile sp = DB_Helper.getInstance().getStudentProfile();
                              if (sp != null)
                              {
                                   sp.setPassword(txtNewPassword.Password);
                                   // Saves the new password to local storage so the stored
                                   // credentials match what the server now expects.
                                   DB_Helper.getInstance().changeStudentPassword(sp);
                              }
                              MessageBox.Show("Password has been changed.\nIf you've used this login id in some other device,\nplease do logout and login with updated credentials.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                              this.Close();
                         }
                         else
                         {
                              // Shows the server's message with its status as the caption, and
                              // leaves the inputs as they are.
                              MessageBox.Show(result["message"], result["status"], MessageBoxButton.OK, MessageBoxImage.Error);
                         }
                    }
                    else
                    {
                         MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
               }
               catch (Exception)
               {
                    MessageBox.Show("Something is gone wrong", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
               }
          }
     }
}
