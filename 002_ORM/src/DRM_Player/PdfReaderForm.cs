using System.Windows.Forms;
using PdfiumViewer;

namespace PELRARA
{
    // The PDF reader: shows a decrypted PDF file (no toolbar, so no saving or printing); the
    // reading status saved on close is the page count and the page reached. In PELRARA so that
    // `MainForm` in PELRARA code means this form and not epub_reader.MainForm.
    public class MainForm : ProtectedPlayerForm
    {
        private PdfViewer pdfViewer;
        private PdfDocument document;
        private int pageReached;

        public MainForm(string fp) : base(fp)
        {
            Text = "Shield - PDF Reader";
            pdfViewer = new PdfViewer();
            pdfViewer.Dock = DockStyle.Fill;
            pdfViewer.ShowToolbar = false;
            Controls.Add(pdfViewer);
        }

        protected override void ShowFile()
        {
            document = PdfDocument.Load(filepath);
            pdfViewer.Document = document;
        }

        protected override void ShowContent(bool show)
        {
            pdfViewer.Visible = show;
        }

        protected override void GetReadingStatus(out int total, out int current)
        {
            total = document == null ? 0 : document.PageCount;
            pageReached = System.Math.Max(pageReached, pdfViewer.Renderer.Page + 1);
            current = pageReached;
        }

        protected override void CloseFile()
        {
            pdfViewer.Document = null;
            if (document != null)
                document.Dispose();
            document = null;
        }
    }
}
