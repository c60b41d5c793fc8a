using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using PELRARA;
using SHIELD.Helpers;

namespace SHIELD.hls
{
    /// <summary>
    /// Interaction logic for hlsPlayer.xaml: plays an HLS video folder in a browser control. The
    /// page is the player URL with the query the caller builds (fileUrl, ac, seektime, ...): offline,
    /// http://localhost:6969/index.html (the exe's hls\index.html, served with the key at
    /// /getkey/{ac}); online, App2 hlsPlayerUrl. On close it saves the reading status of the video
    /// folder in seconds, which the next playback passes back as seektime.
    /// </summary>
    public partial class hlsPlayer : Window
    {
        private readonly string playerUrl;
        private readonly string queryString;
        private readonly string filePath;
        private readonly string currentPkgPath;

        private DispatcherTimer guardTimer;
        private IntPtr kbh_Handle = IntPtr.Zero;
        private KeyboardHook.HookProc kbh_HookProc;

        public hlsPlayer(string playerUrl, string queryString, string filePath, string currentPkgPath)
        {
            InitializeComponent();
            this.playerUrl = playerUrl;
            this.queryString = queryString;
            this.filePath = filePath;
            this.currentPkgPath = currentPkgPath;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            kbh_Handle = PlaybackGuard.Protect(new WindowInteropHelper(this).Handle, out kbh_HookProc);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = playerUrl;
                if (!string.IsNullOrEmpty(queryString))
                    url += (playerUrl.Contains("?") ? "&" : "?") + queryString;
                webBrowser.Navigate(url);

                guardTimer = PlaybackGuard.Guard(this, webBrowser);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show("Can't play file.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                Close();
            }
        }

        // The page's getPlaybackState() answers "seconds played|duration in seconds".
        private void SaveReadingStatus()
        {
            object state = webBrowser.InvokeScript("getPlaybackState");
            string[] parts = Convert.ToString(state).Split('|');
            int current, total;
            if (parts.Length == 2 && int.TryParse(parts[0], out current) && int.TryParse(parts[1], out total) && total > 0)
                DB_Helper.getInstance().saveFileReadingStatus(filePath.Replace(currentPkgPath, ""), total, Math.Min(Math.Max(current, 0), total));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (guardTimer != null)
                    guardTimer.Stop();
                guardTimer = null;
            }
            catch
            {
            }
            try
            {
                SaveReadingStatus();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            try
            {
                Application.Current.Resources["App_Flag_Reading"] = true;
                webBrowser.Dispose();
            }
            catch
            {
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            PlaybackGuard.Unhook(kbh_Handle);
            kbh_Handle = IntPtr.Zero;
        }
    }
}
