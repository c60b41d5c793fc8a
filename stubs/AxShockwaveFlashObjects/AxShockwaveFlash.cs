// Stand-in for AxShockwaveFlashObjects.AxShockwaveFlash (no Flash renderer): a WinForms control that holds the Flash properties and shows the movie name.
using System.Drawing;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        private string movie;

        public string Movie
        {
            get => movie;
            set { movie = value; Invalidate(); }
        }

        public bool Playing { get; set; }
        public bool Loop { get; set; }
        public string AllowFullScreen { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, movie ?? "", Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
