using System;
using System.Windows.Forms;
using AxWMPLib;

namespace PELRARA
{
    // Plays a decrypted video or audio file (mp4 / mp3) in a Windows Media Player control; the
    // reading status saved on close is the duration and the position reached, in seconds.
    public class VideoPlayerForm : ProtectedPlayerForm
    {
        private static VideoPlayerForm instance;

        private AxWindowsMediaPlayer mediaPlayer;
        private int secondsReached;

        // A new player for each file (callers add their Closed handler to each one they get).
        public static VideoPlayerForm getInstance(string fp)
        {
            try
            {
                if (instance != null && !instance.IsDisposed)
                {
                    if (instance.Visible)
                        instance.Close();
                    instance.Dispose();
                }
            }
            catch
            {
            }
            instance = new VideoPlayerForm(fp);
            return instance;
        }

        private VideoPlayerForm(string fp) : base(fp)
        {
            Text = "Shield - Video Player";
            mediaPlayer = new AxWindowsMediaPlayer();
            mediaPlayer.Dock = DockStyle.Fill;
            Controls.Add(mediaPlayer);
        }

        protected override void ShowFile()
        {
            mediaPlayer.enableContextMenu = false;
            mediaPlayer.URL = filepath;
            mediaPlayer.Ctlcontrols.play();
        }

        protected override void ShowContent(bool show)
        {
            if (show)
            {
                mediaPlayer.Visible = true;
                mediaPlayer.Ctlcontrols.play();
            }
            else
            {
                NotePosition();
                mediaPlayer.Ctlcontrols.pause();
                mediaPlayer.Visible = false;
            }
        }

        // the player goes back to 0 when the file ends: the position reached is noted every second
        protected override void OnGuardTick()
        {
            NotePosition();
        }

        private void NotePosition()
        {
            secondsReached = Math.Max(secondsReached, (int)mediaPlayer.Ctlcontrols.currentPosition);
        }

        protected override void GetReadingStatus(out int total, out int current)
        {
            NotePosition();
            total = mediaPlayer.currentMedia == null ? 0 : (int)mediaPlayer.currentMedia.duration;
            current = secondsReached;
            if (total > 0 && current >= total - 1)
                current = total;                    // positions are whole seconds: the end counts as finished
        }

        protected override void CloseFile()
        {
            mediaPlayer.Ctlcontrols.stop();
            mediaPlayer.URL = null;
            mediaPlayer.Dispose();
        }
    }
}
