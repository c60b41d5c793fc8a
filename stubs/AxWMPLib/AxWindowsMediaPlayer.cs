// Stand-in for AxWMPLib.AxWindowsMediaPlayer (no media renderer): a WinForms control that holds the player properties and shows the file name.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Control
    {
        private string url;
        private readonly Controls controls = new Controls();
        private readonly Media media = new Media();

        public string URL
        {
            get => url;
            set { url = value; controls.currentPosition = 0; Invalidate(); }
        }

        public bool enableContextMenu { get; set; } = true;

        public WMPLib.IWMPControls Ctlcontrols => controls;

        public WMPLib.IWMPMedia currentMedia => url == null ? null : media;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, url == null ? "" : Path.GetFileName(url), Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }

        private class Controls : WMPLib.IWMPControls
        {
            public double currentPosition { get; set; }
            public void play() { }
            public void pause() { }
            public void stop() { currentPosition = 0; }
        }

        private class Media : WMPLib.IWMPMedia
        {
            public double duration => 0;
        }
    }
}
