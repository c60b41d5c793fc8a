/*
 * A WPF dialog for editing the server IP address and port. When it opens, it fills both boxes from
 * the settings that DB_Helper returns, if there are any. Save checks the input step by step and
 * stops at the first failure with an error dialog. It closes the window only after
 * createServerSettings reports success, and Cancel just closes. Typing in the port box is limited
 * to digits, and exceptions are logged through Utils.LogFile.
 */
using SHIELD;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for ServerSettingsWindow.xaml
    /// </summary>
    public partial class ServerSettingsWindow : Window
    {
        public ServerSettingsWindow()
        {
            try
            {
                InitializeComponent();
                ServerSettings serverSettings = DB_Helper.getInstance().getServerSettings();
                if (serverSettings != null)
                {
                    txtIp.Text = serverSettings.getIP();
                    txtPort.Text = serverSettings.getPort().ToString() ?? "";
                }
            }
            catch (Exception x)
            {
                Utils.LogFile(x.Message, x.ToString(), "");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception x)
            {
                Utils.LogFile(x.Message, x.ToString(), "");
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order: empty fields, IP format, port length, then port range.
                // Only the first failure is reported.
                if (txtIp.Text == string.Empty || txtPort.Text == string.Empty)
                {
                    Utils.ErrorDialog("Invalid", "Please fill in the details.");
                    return;
                }
                else if (!Regex.IsMatch(txtIp.Text, @"^(([01]?\d\d?|2[0-4]\d|25[0-5])\.){3}([01]?\d\d?|25[0-5]|2[0-4]\d)$"))
                {
                    Utils.ErrorDialog("Invalid", "Please input valid ip address.");
                    return;
                }
                else if (txtPort.Text.Length > 5)
                {
                    Utils.ErrorDialog("Invalid", "Maximum port number length is 5.");
                    return;
                }

                string ip = txtIp.Text;
                int port = Convert.ToInt32(txtPort.Text);
                // Port numbers must be 1–65535, so values such as 0 or 70000 are rejected here.
                if (port < 1 || port > 65535)
                {
                    Utils.ErrorDialog("Invalid", "Please input valid port number.");
                    return;
                }

                // If saving fails, the window stays open so the user can try again.
                if (!DB_Helper.getInstance().createServerSettings(ip, port))
                {
                    Utils.ErrorDialog("Error", "Unable to save the server details, please try again.");
                    return;
                }
                this.Close();
            }
            catch (Exception x)
            {
                // Unexpected errors during save are both logged and shown, unlike the other
                // handlers, which only log.
                Utils.LogFile(x.Message, x.ToString(), "");
                Utils.ErrorDialog("Error", "Unable to save the server details, please try again.");
            }
        }

        private void txtPort_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                CheckIsNumeric(e);
            }
            catch (Exception x)
            {
                Utils.LogFile(x.Message, x.ToString(), "");
            }
        }
        
        /// <summary>
        /// Each typed chunk is tested on its own. A digit parses and passes, while a letter, sign
        /// or space fails TryParse and is marked handled, so it never reaches the box.
        /// </summary>
        private void CheckIsNumeric(TextCompositionEventArgs e)
        {
            try
            {
                int n;
                if (!int.TryParse(e.Text, out n))
                {
                    e.Handled = true;
                }
            }
            catch (Exception x)
            {
                Utils.LogFile(x.Message, x.ToString(), "");
            }
        }
    }
}
