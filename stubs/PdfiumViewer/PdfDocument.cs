// Stand-in for PdfiumViewer.PdfDocument / IPdfDocument (no PDF renderer): a loaded document that knows its file.
using System;
using System.IO;

namespace PdfiumViewer
{
    public interface IPdfDocument : IDisposable
    {
        int PageCount { get; }
    }

    public class PdfDocument : IPdfDocument
    {
        private PdfDocument(string path)
        {
            FilePath = path;
        }

        internal string FilePath { get; }

        // Pages are not counted without a renderer: one page.
        public int PageCount => 1;

        public static PdfDocument Load(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("PDF file not found", path);
            return new PdfDocument(path);
        }

        public void Dispose()
        {
        }
    }
}
