using System;
using System.IO;
using System.Windows.Forms;
using SHIELD.Helpers;

namespace PELRARA
{
    // Base of the Windows Forms players (VideoPlayerForm, the PDF MainForm, epub_reader.MainForm).
    // It does what FlashPlayer does around its player: shows the decrypted file it is given, keeps
    // the window out of screen captures, swallows Print Screen, checks every second for Aero,
    // monitors and screen recorders (PlaybackGuard), and when it closes saves the reading status of
    // the package file (fullName) and deletes the decrypted file.
    public abstract class ProtectedPlayerForm : Form
    {
        protected readonly string filepath;         // the decrypted file shown

        public string fullName { get; set; }        // the package file it was decrypted from

        public string currentPkgPath { get; set; }

        private Timer guardTimer;
        private IntPtr kbh_Handle = IntPtr.Zero;
        private KeyboardHook.HookProc kbh_HookProc;

        protected ProtectedPlayerForm(string fp)
        {
            filepath = fp;
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            ClientSize = new System.Drawing.Size(800, 600);
            try
            {
                Icon = System.Drawing.Icon.ExtractAssociatedIcon("ic_launcher.ico");
            }
            catch
            {
            }
            try
            {
                if (System.Windows.Application.Current != null)
                    System.Windows.Application.Current.Resources["App_Flag_Reading"] = true;
            }
            catch
            {
            }
        }

        // Opens the decrypted file in the form's view.
        protected abstract void ShowFile();

        // Hides (and pauses) or shows again what the form shows, around a guard message.
        protected virtual void ShowContent(bool show)
        {
        }

        // Reading status saved on close: total and reached (pages, seconds, chapters).
        protected abstract void GetReadingStatus(out int total, out int current);

        // Releases the decrypted file before it is deleted.
        protected virtual void CloseFile()
        {
        }

        // Called every second while the file is shown.
        protected virtual void OnGuardTick()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (filepath == null || filepath.Trim().Length == 0 || !File.Exists(filepath))
            {
                System.Windows.MessageBox.Show("Unable to play this file. For more information, please contact concerned representative.", "Invalid File");
                Close();
                return;
            }
            kbh_Handle = PlaybackGuard.Protect(Handle, out kbh_HookProc);

            try
            {
                ShowFile();
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                System.Windows.MessageBox.Show("Unable to load file. \nPlease try again after some time.", "Error");
                Close();
                return;
            }

            guardTimer = new Timer();
            guardTimer.Interval = 1000;
            guardTimer.Tick += guardTimer_Tick;
            guardTimer.Start();
        }

        private void guardTimer_Tick(object sender, EventArgs e)
        {
            guardTimer.Stop();
            bool mayPlay;
            try
            {
                OnGuardTick();
                mayPlay = PlaybackGuard.MayPlay(ShowContent);
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
                mayPlay = false;
            }
            if (mayPlay)
                guardTimer.Start();
            else
                Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel)
                return;

            try
            {
                if (guardTimer != null)
                {
                    guardTimer.Stop();
                    guardTimer.Dispose();
                    guardTimer = null;
                }
            }
            catch
            {
            }
            try
            {
                if (fullName != null && currentPkgPath != null)
                {
                    int total, current;
                    GetReadingStatus(out total, out current);
                    if (total <= 0)
                    {
                        total = 1;
                        current = 1;
                    }
                    DB_Helper.getInstance().saveFileReadingStatus(fullName.Replace(currentPkgPath, ""), total, Math.Min(Math.Max(current, 0), total));
                }
            }
            catch (Exception ex)
            {
                Utils.LogFile(ex.Message, ex.ToString(), "");
            }
            try
            {
                CloseFile();
            }
            catch
            {
            }
            try
            {
                if (filepath != null)
                    File.Delete(filepath);
            }
            catch
            {
            }
            FoldersNFilesAdapter.isPlayerOrReaderOpened = false;
            PlaybackGuard.Unhook(kbh_Handle);
            kbh_Handle = IntPtr.Zero;
        }
    }
}
