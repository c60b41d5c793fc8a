/*
 * Plays a Flash file in a maximized window and keeps checking, while it plays, whether the
 * conditions for showing it still hold. On load it installs a low-level keyboard hook and Print
 * Screen hot keys, hosts the Flash control in a panel and starts two dispatcher timers. The slower
 * timer only records monitor count and size violations in static flags. The one-second timer acts
 * on those flags, the Aero check and the capture-application scan by blanking the movie and
 * closing. Closing saves a reading status, deletes the played file and releases timers, hooks and
 * hot keys, each step guarded on its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using SHIELD;
using SHIELD.Helpers;
using Size = System.Drawing.Size;

namespace PELRARA
{
    /// <summary>
    /// Its constructor needs a running WPF Application, since it uses Application.Current for its
    /// dispatcher and resources.
    /// </summary>
    public class FlashPlayer : Form
    {
        #region Vars

        /// <summary>
        /// Created in FlashPlayer_Load rather than in InitializeComponent, so it is null until the
        /// form loads.
        /// </summary>
        private AxShockwaveFlashPlayer axShockwaveFlash1;

        private string stuLoginId;

        private static bool screenRecorderWarningDisplayed = false;
        /// <summary>
        /// Static, so it is shared by every FlashPlayer instance; closing any instance stops it and
        /// sets it to null.
        /// </summary>
        private static System.Windows.Threading.DispatcherTimer timer;
        private int fWidth;
        private int fHeight;

        /// <summary>
        /// Used with currentPkgPath when the form closes: the package prefix is removed to get the
        /// key saved with the reading status.
        /// </summary>
        public string fullName { get; set; }

        public string currentPkgPath { get; set; }

        /// <summary>
        /// Written by the screen detector tick and read by the one-second tick; both flags are
        /// static and are reset in FormClosing so the next player does not inherit a stale result.
        /// </summary>
        private static bool IsMultiMonitorsFound = false;
        private static bool IsLargeMonitorFound = false;
        /// <summary>
        /// Loaded asynchronously in the constructor, so it stays 0 on first use until the queued
        /// dispatcher work has run.
        /// </summary>
        private static int iMaxAllowedScreens;
        private static int iMaxScreenSize;     // inches
        #endregion

        #region Key hook block

        private IntPtr kbh_Handle;
        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable for as long as the
        /// hook is installed; a delegate held only as a local could be garbage-collected while
        /// Windows still calls it.
        /// </summary>
        private KeyboardHook.HookProc kbh_HookProc;

        //Register Keys

        [DllImport("user32", EntryPoint = "RegisterHotKey",
            ExactSpelling = true,
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern bool RegisterHotKey(
            IntPtr hWnd,
            int id,
            int fsModifiers,
            int vk);

        //Un Register Keys

        [DllImport("user32", EntryPoint = "UnregisterHotKey",
            ExactSpelling = true,
            CharSet = CharSet.Ansi,
            SetLastError = true)]
        private static extern bool UnregisterHotKey(
            IntPtr hWnd,
            int id);

        // Predifined Keys
        private enum HotKeyModifiers
        {
            None = 0,
            Alt = 1,
            Control = 2,
            /// <summary>
            /// Win32 MOD_NOREPEAT (0x4000); registered on its own it stands for the plain key with
            /// auto-repeat suppressed.
            /// </summary>
            NOREPEAT = 16384,
            Shift = 4,
            Windows = 8
        }
        #endregion

        private string filepath = "";

        private System.Windows.Threading.DispatcherTimer timerForScreenDetector = null;

        Panel panel1;
       
        

        #region InitComp

        private System.ComponentModel.IContainer components = null;

        public FlashPlayer(string fp)
        {
            
            
            InitializeComponent();
            try
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon("ic_launcher.ico");
            }
            catch
            {
            }
            filepath = fp;
            // The message box blocks the constructor; Close is only called when the user confirms
            // with OK.
            if (filepath == null || filepath.Trim().Length == 0)
            {
                if (System.Windows.MessageBox.Show("Unable to play this video file. For more information, please contact concerned representative.", "Invalid File") == MessageBoxResult.OK)
                {
                    Close();
                }
            }
            try
            {
                // The limits are read later on the WPF dispatcher, so this try only guards queuing
                // the work; the first reader is the screen detector tick about five seconds after
                // load.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    iMaxAllowedScreens = Convert.ToInt32(AppSettings.GetValueForKey("App2.config", "MaxAllowedScreens"));
                    iMaxScreenSize = DB_Helper.getInstance().getMetaData().Max_Screen_Size;

                }));
            }
            catch (Exception ex)
            {

            }
            System.Windows.Application.Current.Resources["App_Flag_Reading"] = true;
           
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// The first tick comes after the 5-second interval set in Load; from then on it runs every
        /// 10 seconds.
        /// </summary>
        private void timerForScreenDetector_Tick(object sender, EventArgs e)
        {
            try
            {
                timerForScreenDetector.Interval = new TimeSpan(0, 0, 10);

                IsMultiMonitorsFound = false;
                int monitorCount = ScreenDetector.GetDesktopMonitorsCount();
                
                // Example: a limit of 1 with two monitors attached sets the multi-monitor flag and
                // returns, so IsLargeMonitorFound keeps whatever the previous tick left in it.
                if (monitorCount > iMaxAllowedScreens)
                {
                    IsMultiMonitorsFound = true;
                    return;
                }
                IsLargeMonitorFound = false;
                List<System.Drawing.PointF> sizes = ScreenDetector.GetDesktopMonitorsPhysicalSize();
                foreach (System.Drawing.PointF size in sizes)
                {
                    double inches = ScreenDetector.GetMonitorSizeInMMToInches(size);
                    // Each physical size is converted to inches and compared strictly: with a
                    // limit of 24, a 27-inch monitor sets the flag and a 24-inch one does not.
                    if (inches > iMaxScreenSize)
                    {
                        IsLargeMonitorFound = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs every second and is the only place that acts on the detector's flags; the detector
        /// tick just records them.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (axShockwaveFlash1.Movie != null || axShockwaveFlash1.Movie != "")
                {
                    // Any one of three conditions ends playback: Aero off, too many monitors or a
                    // monitor that is too large.
                    if ((!Utils.checkAeroEnabled() || IsMultiMonitorsFound) || IsLargeMonitorFound)
                    {
                        timerForScreenDetector.Stop();
                        timer.Stop();
                        axShockwaveFlash1.Playing = false;
                        // Blanks the control before the message boxes appear, so nothing plays
                        // behind them; the boxes that follow are shown one after another for each
                        // condition that holds.
                        axShockwaveFlash1.Movie = "nothing";
                        axShockwaveFlash1.Visible = false;
                        axShockwaveFlash1.AllowFullScreen = "True";
                        if (!Utils.checkAeroEnabled())
                        {
                            MessageBoxResult mbr = System.Windows.MessageBox.Show("Windows Aero theme has to be enabled for content playback.\nTo enable it, follow steps as below.\n1. Right click on 'desktop'\n2. Select 'Personalize'\n3. select 'Theme settings'\n4. Select any of theme under 'Windows Default Themes' / 'Aero Themes'", "Windows Aero theme disabled!", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        if (IsMultiMonitorsFound)
                        {
                            System.Windows.MessageBox.Show("You are running app in multiple monitor(s)\nMaximum " + iMaxAllowedScreens + " monitor(s) are allolwed\nPlease disconnect others and try again.\nPlayer exiting now.", "multiple monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        if (IsLargeMonitorFound)
                        {
                            System.Windows.MessageBox.Show("You are running app in large monitor(s)\nMaximum " + iMaxScreenSize + " inches monitor(s) are allolwed\nPlease connect to monitor(s) with allowed size and try again.\nPlayer exiting now.", "Large monitor(s) detected", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        Close();
                        return;
                    }
                    // Each key in the returned dictionary is shown to the user as an application
                    // name, and the dictionary is passed back unchanged for the kill attempt.
                    Dictionary<string, Process> recorders = CheckvideoForCapturingApps.checkVideoRecorders();
                    if (recorders.Count > 0)
                    {
                        string videoCapturingApps = String.Join(",\n", recorders.Select(x => x.Key));

                        // Only the one-second timer is stopped here, so the screen detector keeps
                        // updating its flags while the dialog is open.
                        timer.Stop();
                        axShockwaveFlash1.Playing = false;
                        axShockwaveFlash1.Movie = "nothing";
                        axShockwaveFlash1.Visible = false;
                        axShockwaveFlash1.AllowFullScreen = "True";
                        DialogResult res = System.Windows.Forms.MessageBox.Show("SHIELD detected a screen recording / video capturing application by name\n" + videoCapturingApps + "\nThis needs to be closed while running SHIELD. Do you want to close it ?", "Active Video Recorder", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (res == DialogResult.Yes)
                        {
                            // The names of the applications that could not be closed come back as
                            // a list; an empty list means playback may resume.
                            List<string> notClosedApps = CheckvideoForCapturingApps.KillVideoRecordersProcess(recorders);

                            if (notClosedApps.Count > 0)
                            {
                                string notClosedAppNames = String.Join(",\n", notClosedApps.Select(x => x));

                                System.Windows.MessageBox.Show("SHIELD can't close following video capturing applications\n" + notClosedAppNames + "\nThis needs to be closed while running SHIELD.\nPlease close manually, SHIELD player is exiting.", "Video Recorders not closed");
                                Close();
                                return;
                            }
                            else
                            {
                                // Restarting the timer means the next tick scans again, so a
                                // recorder that comes back triggers the same prompt.
                                timer.Start();
                                axShockwaveFlash1.Playing = true;
                                axShockwaveFlash1.Movie = filepath;
                                axShockwaveFlash1.Visible = true;
                            }
                        }
                        else
                        {
                            Close();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in a tick is logged and closes the player, so a failing check
                // cannot leave the movie playing.
                try
                {
                    Utils.LogFile(ex.Message, ex.ToString(), "");
                    Close();
                }
                catch { }
            }
        }

        private void FlashPlayer_Load(object sender, EventArgs e)
        {
            try
            {
                // Called first, with the window handle and true, before the movie is loaded.
                Utils.PreventScreenCapture(this.Handle, true);
                kbh_HookProc = new KeyboardHook.HookProc(this.LowLevelKeyboardProc);
                // WH_KEYBOARD_LL is a global low-level hook; thread id 0 makes it cover keyboard
                // input from every thread, so LowLevelKeyboardProc sees keys even when this window
                // is not focused.
                kbh_Handle = KeyboardHook.SetWindowsHookEx(
                    KeyboardHook.idHook.WH_KEYBOARD_LL,
                    kbh_HookProc,
                    Marshal.GetHINSTANCE(
                    Assembly.GetExecutingAssembly().GetModules()[0]),
                    0);
                RegisterHotKey();

                // Creating and loading the Flash control sits inside this try, so a missing or
                // broken Flash install ends in the warning below instead of an unhandled
                // exception.
                axShockwaveFlash1 = new AxShockwaveFlashPlayer();
                axShockwaveFlash1.Dock = DockStyle.Fill;
                panel1.Controls.Add(axShockwaveFlash1);

                axShockwaveFlash1.Movie = filepath;
                axShockwaveFlash1.Loop = false;
                axShockwaveFlash1.Playing = true;

                timerForScreenDetector = new System.Windows.Threading.DispatcherTimer();
                timerForScreenDetector.Interval = new TimeSpan(0, 0, 0, 5);
                timerForScreenDetector.Tick += new EventHandler(timerForScreenDetector_Tick);
                timerForScreenDetector.Start();

                // Started after the screen detector, but its first tick (one second) still comes
                // before the detector's first tick (five seconds), so the early ticks read flags
                // that are still false.
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 1);
                timer.Tick += new EventHandler(timer_Tick);
                timer.Start();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Install latest flash player by clicking on Help button",
                    "Warning",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button1,
                    0,
                    "https://get.adobe.com/flashplayer/",
                    HelpNavigator.KeywordIndex,
                    "ovals");

                // The timers are set to null here; FormClosing later calls Stop on them inside its
                // own try blocks, so the resulting exceptions are swallowed.
                axShockwaveFlash1 = null;
                timer = null;
                Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {

        }

        private void button2_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The first click finds Tag unset and takes the else branch: it starts playback and sets
        /// Tag to "Play". The next click pauses and sets it to "Pause".
        /// </summary>
        private void button1_Click_1(object sender, EventArgs e)
        {
            if (axShockwaveFlash1.Tag == "Play")
            {
                axShockwaveFlash1.Playing = false;
                axShockwaveFlash1.Tag = "Pause";
            }
            else
            {
                axShockwaveFlash1.Playing = true;
                axShockwaveFlash1.Tag = "Play";
            }
        }

        /// <summary>
        /// Each cleanup step has its own try, so a failure in one, such as a missing file, does not
        /// skip the steps after it.
        /// </summary>
        private void FlashPlayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                int pages = 1;
                int status = 1;
                // Example: with fullName "C:\pkg\a\b.swf" and currentPkgPath "C:\pkg\", the key
                // "a\b.swf" is saved with status 1 and page count 1.
                DB_Helper.getInstance().saveFileReadingStatus(fullName.Replace(currentPkgPath, ""), status, pages);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            try
            {
                IsMultiMonitorsFound = false;
                IsLargeMonitorFound = false;
            }
            catch
            {
            }
            try
            {
                // The played file is deleted on every close, whatever the reason for closing.
                File.Delete(filepath);
                FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
            }
            catch
            {
            }
            try
            {
                axShockwaveFlash1.Dispose();
            }
            catch
            {
            }
            try
            {
                timer.Stop();
            }
            catch
            {
            }
            try
            {
                timer = null;
            }
            catch
            {
            }
            try
            {
                timerForScreenDetector.Stop();
            }
            catch
            {
            }
            try
            {
                timerForScreenDetector = null;
            }
            catch
            {
            }
            try
            {
                // Also removes the low-level keyboard hook, because UnregisterHotKey calls
                // UnHookKeyboard first.
                this.UnregisterHotKey();
            }
            catch (Exception ex)
            {
            }
        }

        private void FlashPlayer_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        #region register / unregister ShortKeys
        /// <summary>
        /// Register Keys
        /// </summary>
        private void RegisterHotKey()
        {
            try
            {
                // Ids 0 to 5 register Snapshot with each modifier, so the system sends WM_HOTKEY
                // to this window for those combinations; the ids must match the ones released in
                // UnregisterHotKey, and the return values are ignored.
                RegisterHotKey(this.Handle, 0, Convert.ToInt32(HotKeyModifiers.None),
                    Convert.ToInt32(Keys.Snapshot));
                RegisterHotKey(this.Handle, 1, Convert.ToInt32(HotKeyModifiers.Alt),
                    Convert.ToInt32(Keys.Snapshot));
                RegisterHotKey(this.Handle, 2, Convert.ToInt32(HotKeyModifiers.Control),
                    Convert.ToInt32(Keys.Snapshot));
                RegisterHotKey(this.Handle, 3, Convert.ToInt32(HotKeyModifiers.NOREPEAT),
                    Convert.ToInt32(Keys.Snapshot));
                RegisterHotKey(this.Handle, 4, Convert.ToInt32(HotKeyModifiers.Shift),
                    Convert.ToInt32(Keys.Snapshot));
                RegisterHotKey(this.Handle, 5, Convert.ToInt32(HotKeyModifiers.Windows),
                    Convert.ToInt32(Keys.Snapshot));
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Un Register Keys
        /// </summary>
        private void UnregisterHotKey()
        {
            try
            {
                // The hook is removed before the hot keys are released, so SizeChanged can install
                // it again when the window is restored.
                UnHookKeyboard();
                UnregisterHotKey(this.Handle, 0);
                UnregisterHotKey(this.Handle, 1);
                UnregisterHotKey(this.Handle, 2);
                UnregisterHotKey(this.Handle, 3);
                UnregisterHotKey(this.Handle, 4);
                UnregisterHotKey(this.Handle, 5);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region WProc to handle Key events
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // 786 is 0x0312, the Win32 WM_HOTKEY message.
            const int WM_HOTKEY = 786;

            switch (m.Msg)
            {
                case WM_HOTKEY:
                    // WParam carries the id given at registration (0 to 5); base.WndProc still
                    // runs for every message.
                    hotKeyPressed(m.WParam.ToInt32());
                    break;
            }
            base.WndProc(ref m);
        }
        #endregion

        private void FlashPlayer_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (WindowState == FormWindowState.Minimized)
                {
                    UnregisterHotKey();
                }
                else
                {
                    // The hook is reinstalled only after an earlier unhook has zeroed the handle,
                    // so restoring a window that is already hooked does not add a second hook.
                    if (kbh_HookProc != null && kbh_Handle == System.IntPtr.Zero) HookKeyboard();
                    RegisterHotKey();
                }
            }
            catch (Exception ex)
            {
            }
        }

        #region HotKeyPressed
        /// <summary>
        /// On Key press events
        /// </summary>
        /// <param name="id"></param>
        private void hotKeyPressed(int id)
        {
            // No case matches, so the hot key press is consumed and nothing else happens.
            switch (id)
            {
            }
        }
        #endregion

        #endregion

        #region Key hooks

        private int LowLevelKeyboardProc(int nCode, int wParam, IntPtr lParam)
        {
            try
            {
                // Under the Windows hook rules a negative code must be passed on without
                // processing.
                if (nCode < 0)
                {
                    KeyboardHook.CallNextHookEx(this.kbh_Handle, nCode, wParam, lParam);

                    return 0;
                }
                else
                {
                    if (wParam == KeyboardHook.KEY_DOWN) // If it is WM_KEYDOWN
                    {
                        KeyboardHook.KBDLLHOOKSTRUCT MyKeyboardHookStruct =
                            (KeyboardHook.KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam,
                            typeof(KeyboardHook.KBDLLHOOKSTRUCT));

                        // Only key-down messages are checked; key-up of the same key is passed to
                        // the next hook.
                        if ((MyKeyboardHookStruct.vkCode == 44))  //Print Screen key
                        {
                            // A nonzero return from a low-level keyboard hook stops the key from
                            // reaching other hooks and applications.
                            return -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }

            // Every other key, and any key whose processing threw, is passed on to the next hook.
            return KeyboardHook.CallNextHookEx(this.kbh_Handle, nCode, wParam, lParam);
        }

        public void HookKeyboard()
        {
            try
            {
                // A new delegate replaces the stored one, so the field always holds the callback
                // that is currently installed.
                kbh_HookProc = new KeyboardHook.HookProc(this.LowLevelKeyboardProc);

                kbh_Handle = KeyboardHook.SetWindowsHookEx(
                    KeyboardHook.idHook.WH_KEYBOARD_LL,
                    kbh_HookProc,
                    Marshal.GetHINSTANCE(
                    Assembly.GetExecutingAssembly().GetModules()[0]),
                    0);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }

        public void UnHookKeyboard()
        {
            try
            {
                if (kbh_Handle != System.IntPtr.Zero)
                {
                    KeyboardHook.UnhookWindowsHookEx(kbh_Handle);
                    // Zeroing the handle lets SizeChanged tell that the keyboard is unhooked, and
                    // it keeps a second call from unhooking again.
                    kbh_Handle = System.IntPtr.Zero;
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
        }
        #region Clean up any resources being used.

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        /// <summary>
        /// The panel fills the form, and the form opens maximized; the three handlers wired here
        /// are the only events this code subscribes to.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FlashPlayer));
            this.panel1 = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(321, 195);
            this.panel1.TabIndex = 2;
            // 
            // FlashPlayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(321, 195);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FlashPlayer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Flash Player";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FlashPlayer_FormClosing);
            this.Load += new System.EventHandler(this.FlashPlayer_Load);
            this.SizeChanged += new System.EventHandler(this.FlashPlayer_SizeChanged);
            this.ResumeLayout(false);
            
        }

        #endregion
    }

    #region Custom Ctrl
    /// <summary>
    /// Flash control host that filters mouse input before the control sees it.
    /// </summary>
    public class AxShockwaveFlashPlayer : AxShockwaveFlashObjects.AxShockwaveFlash
    {
        private const int WM_RBUTTONDOWN = 0x0204;

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // 0x0204 is WM_RBUTTONDOWN; skipping base.WndProc means the Flash control never
            // handles a right-button press.
            if (m.Msg == WM_RBUTTONDOWN)
            {
                m.Result = (IntPtr)0;
            }
            else
                base.WndProc(ref m);
        }
    }
    #endregion
}
