using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using SHIELD.Helpers;

namespace PELRARA
{
    /// <summary>
    /// Interaction logic for LivePlayer.xaml: shows a live stream event (from the server's
    /// GetLiveStreamDetailsForPlayer) in a browser control: its player page (playerUrl) given the
    /// stream as fileUrl, as the HLS player page takes it, or the stream URL itself when the event
    /// has no player page. Same protections as the other players.
    /// </summary>
    public partial class LivePlayer : Window
    {
        private readonly string liveUrl;
        private readonly string playerUrl;

        private DispatcherTimer guardTimer;
        private IntPtr kbh_Handle = IntPtr.Zero;
        private KeyboardHook.HookProc kbh_HookProc;

        public LivePlayer(string liveUrl, string playerUrl)
        {
            InitializeComponent();
            this.liveUrl = liveUrl;
            this.playerUrl = playerUrl;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            kbh_Handle = PlaybackGuard.Protect(new WindowInteropHelper(this).Handle, out kbh_HookProc);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string url;
                if (string.IsNullOrWhiteSpace(playerUrl))
                    url = liveUrl;
                else if (string.IsNullOrWhiteSpace(liveUrl))
                    url = playerUrl;
                else
                    url = playerUrl + (playerUrl.Contains("?") ? "&" : "?") + "fileUrl=" + Uri.EscapeDataString(liveUrl);

                if (string.IsNullOrWhiteSpace(url))
                {
                    MessageBox.Show("Live stream is not available.\nPlease try again or contact support team", "Live stream");
                    Close();
                    return;
                }
                webBrowser.Navigate(url);

                guardTimer = PlaybackGuard.Guard(this, webBrowser);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                MessageBox.Show("Can't play live stream.\nSome error occurred.\nPlease try again or contact support team", "Internal error");
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                if (guardTimer != null)
                    guardTimer.Stop();
                guardTimer = null;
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
