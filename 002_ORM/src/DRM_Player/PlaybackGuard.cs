using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using SHIELD.Helpers;

namespace PELRARA
{
    // The checks that FlashPlayer makes while it plays, shared by the other players (video/audio,
    // PDF, EPUB, HLS and live streams): Windows Aero on, no more monitors than App2
    // MaxAllowedScreens, none larger than the metadata's Max_Screen_Size, no screen recorder
    // running; and the low-level keyboard hook that swallows the Print Screen key.
    internal static class PlaybackGuard
    {
        private const int VK_SNAPSHOT = 44;          // Print Screen
        private static readonly TimeSpan monitorCheckInterval = TimeSpan.FromSeconds(10);

        private static DateTime lastMonitorCheck = DateTime.MinValue;
        private static bool multiMonitorsFound;
        private static bool largeMonitorFound;
        private static int maxAllowedScreens;
        private static int maxScreenSize;            // inches

        // Called about once a second by a playing player. showContent(false) hides (and pauses) what
        // the player shows before a message; showContent(true) brings it back when playback may go
        // on. Returns false when the player must close.
        public static bool MayPlay(Action<bool> showContent)
        {
            try
            {
                return CheckPlayback(showContent);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                return false;
            }
        }

        // A WPF player's guard: every second MayPlay, hiding `content` around a message; closes the window when it may not play.
        public static DispatcherTimer Guard(Window window, UIElement content)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                if (MayPlay(show => content.Visibility = show ? Visibility.Visible : Visibility.Hidden))
                    timer.Start();
                else
                    window.Close();
            };
            timer.Start();
            return timer;
        }

        // Keeps the window out of screen captures and installs the Print Screen hook (see HookPrintScreen).
        public static IntPtr Protect(IntPtr windowHandle, out KeyboardHook.HookProc proc)
        {
            try
            {
                Utils.PreventScreenCapture(windowHandle, true);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return HookPrintScreen(out proc);
        }

        private static bool CheckPlayback(Action<bool> showContent)
        {
            if (DateTime.Now - lastMonitorCheck >= monitorCheckInterval)
                CheckMonitors();

            bool aeroEnabled = Utils.checkAeroEnabled();
            if (!aeroEnabled || multiMonitorsFound || largeMonitorFound)
            {
                showContent(false);
                if (!aeroEnabled)
                    MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                if (multiMonitorsFound)
                    MessageBox.Show("You are running app in multiple monitor(s)\nMaximum " + maxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\nPlayer exiting now.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                if (largeMonitorFound)
                    MessageBox.Show("You are running app in large monitor(s)\nMaximum " + maxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\nPlayer exiting now.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            Dictionary<string, Process> recorders = CheckvideoForCapturingApps.checkVideoRecorders();
            if (recorders.Count > 0)
            {
                showContent(false);
                string videoCapturingApps = string.Join(",\n", recorders.Select(x => x.Key));
                MessageBoxResult res = MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + videoCapturingApps + "\nThis needs to be closed while running SHIELD. Do you want to close it ?", "Active Video Recorder", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (res != MessageBoxResult.Yes)
                    return false;

                List<string> notClosedApps = CheckvideoForCapturingApps.KillVideoRecordersProcess(recorders);
                if (notClosedApps.Count > 0)
                {
                    MessageBox.Show("SHIELD can't close following video capturing applications\n" + string.Join(",\n", notClosedApps) + "\nThis needs to be closed while running SHIELD.\nPlease close manually, SHIELD player is exiting.", "Video Recorders not closed");
                    return false;
                }
                showContent(true);
            }
            return true;
        }

        private static void CheckMonitors()
        {
            lastMonitorCheck = DateTime.Now;
            try
            {
                maxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                maxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                multiMonitorsFound = ScreenDetector.GetDesktopMonitorsCount() > maxAllowedScreens;
                largeMonitorFound = false;
                if (multiMonitorsFound)
                    return;
                foreach (System.Drawing.PointF size in ScreenDetector.GetDesktopMonitorsPhysicalSize())
                {
                    if (ScreenDetector.GetMonitorSizeInMMToInches(size) > maxScreenSize)
                    {
                        largeMonitorFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                multiMonitorsFound = true;          // no limits known: as FlashPlayer, whose limits stay 0
            }
        }

        // Installs the hook that swallows Print Screen; the caller keeps `proc` alive until Unhook.
        private static IntPtr HookPrintScreen(out KeyboardHook.HookProc proc)
        {
            IntPtr handle = IntPtr.Zero;
            KeyboardHook.HookProc hookProc = null;
            hookProc = (nCode, wParam, lParam) =>
            {
                try
                {
                    if (nCode >= 0 && wParam == KeyboardHook.KEY_DOWN)
                    {
                        KeyboardHook.KBDLLHOOKSTRUCT key = (KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KeyboardHook.KBDLLHOOKSTRUCT));
                        if (key.vkCode == VK_SNAPSHOT)
                            return -1;
                    }
                }
                catch (Exception ex)
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                }
                return KeyboardHook.CallNextHookEx(handle, nCode, wParam, lParam);
            };
            proc = hookProc;
            try
            {
                handle = KeyboardHook.SetWindowsHookEx(KeyboardHook.idHook.WH_KEYBOARD_LL, hookProc,
                    Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]), 0);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            return handle;
        }

        public static void Unhook(IntPtr handle)
        {
            try
            {
                if (handle != IntPtr.Zero)
                    KeyboardHook.UnhookWindowsHookEx(handle);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
    }
}
