// Stand-in for PdfiumViewer.PdfViewer / PdfRenderer (no PDF renderer): a WinForms control that holds the document and shows the file name.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfViewer : UserControl
    {
        private IPdfDocument document;

        public PdfViewer()
        {
            Renderer = new PdfRenderer { Dock = DockStyle.Fill };
            Controls.Add(Renderer);
        }

        public IPdfDocument Document
        {
            get => document;
            set
            {
                document = value;
                Renderer.Page = 0;
                Renderer.Text = (value as PdfDocument)?.FilePath is string path ? Path.GetFileName(path) : "";
                Renderer.Invalidate();
            }
        }

        public bool ShowToolbar { get; set; } = true;

        public PdfRenderer Renderer { get; }
    }

    public class PdfRenderer : Control
    {
        public int Page { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
