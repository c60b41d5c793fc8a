using System;
using System.Linq;
using System.Windows;
using FluentScheduler;
using PELRARA;
using SHIELD.Helpers;
using SHIELD.SingleWindow;

namespace SHIELD
{
    /// <summary>
    /// The start. A file given on the command line (.epd .eub .ewf .epb .eml .eum) opens in the single-file mode (Bridge);
    /// otherwise the login flow starts (the server settings are asked first when none are stored).
    /// It also starts the hourly sync (ScheduleSetup) and the network-change listener (AppNetworkListUser).
    /// </summary>
    public partial class App : Application
    {
        private AppNetworkListUser networkListUser = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                if (e.Args.Length > 0)
                {
                    Utils.FilePath = e.Args[0];
                    Bridge bridge = new Bridge();
                    bridge.Show();
                }
                else
                {
                    if (DB_Helper.getInstance().getServerSettings() == null)
                    {
                        // no window is open yet: closing the settings window must not end the application
                        ShutdownMode = ShutdownMode.OnExplicitShutdown;
                        MessageBox.Show("Please enter server details, before log-in.", "Server Configuration");
                        ServerSettingsWindow serverSettings = new ServerSettingsWindow();
                        serverSettings.ShowDialog();
                        ShutdownMode = ShutdownMode.OnLastWindowClose;

                        if (DB_Helper.getInstance().getServerSettings() == null)
                        {
                            Shutdown();
                            return;
                        }
                    }

                    // the dashboard uploads unsynced scores and downloads the rank once when it first opens
                    Resources["App_Flag_DataUploadRequired"] = true;
                    Resources["App_Flag_DataDownloadRequired"] = true;

                    // Login shows itself; it leads to UpdateProfile(loginID, password, true), which opens Adapter or OnlinePlayer
                    new Login();
                }

                JobManager.Initialize(new ScheduleSetup());
                networkListUser = new AppNetworkListUser();
                networkListUser.AdviseforNetworklistManager();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                // no window is shown: nothing would close the application
                if (!Windows.Cast<Window>().Any(w => w.IsVisible))
                    Shutdown();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (networkListUser != null)
                networkListUser.UnAdviseforNetworklistManager();
            base.OnExit(e);
        }
    }
}
