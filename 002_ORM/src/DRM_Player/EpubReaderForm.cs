using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PELRARA;
using VersOne.Epub;

namespace epub_reader
{
    // The EPUB reader: reads a decrypted EPUB file with VersOne.Epub and shows the text of its
    // chapters (reading order) one at a time, with Previous / Next; the reading status saved on
    // close is the chapter count and the chapter reached.
    public class MainForm : ProtectedPlayerForm
    {
        private readonly RichTextBox txtChapter;
        private readonly Button btnPrevious;
        private readonly Button btnNext;
        private readonly Label lblChapter;

        private readonly List<string> chapters = new List<string>();
        private int chapterIndex;
        private int chaptersReached;

        public MainForm(string fp) : base(fp)
        {
            Text = "Shield - EPUB Reader";

            txtChapter = new RichTextBox();
            txtChapter.Dock = DockStyle.Fill;
            txtChapter.ReadOnly = true;
            txtChapter.ShortcutsEnabled = false;      // no copying of the text
            txtChapter.BackColor = System.Drawing.Color.White;
            txtChapter.Font = new System.Drawing.Font("Segoe UI", 12F);
            txtChapter.BorderStyle = BorderStyle.None;

            btnPrevious = new Button { Text = "< Previous", AutoSize = true };
            btnNext = new Button { Text = "Next >", AutoSize = true };
            lblChapter = new Label { AutoSize = true, Padding = new Padding(10, 8, 10, 0) };
            btnPrevious.Click += (a, b) => ShowChapter(chapterIndex - 1);
            btnNext.Click += (a, b) => ShowChapter(chapterIndex + 1);

            FlowLayoutPanel navigation = new FlowLayoutPanel();
            navigation.Dock = DockStyle.Top;
            navigation.AutoSize = true;
            navigation.Controls.Add(btnPrevious);
            navigation.Controls.Add(lblChapter);
            navigation.Controls.Add(btnNext);

            Controls.Add(txtChapter);
            Controls.Add(navigation);
        }

        protected override void ShowFile()
        {
            EpubBook book;
            using (FileStream stream = File.OpenRead(filepath))
            {
                book = EpubReader.ReadBook(stream);
            }
            if (!string.IsNullOrWhiteSpace(book.Title))
                Text = "Shield - " + book.Title;
            foreach (EpubLocalTextContentFile file in book.ReadingOrder)
                chapters.Add(HtmlToText(file.Content));
            if (chapters.Count == 0)
                chapters.Add("");
            ShowChapter(0);
        }

        private void ShowChapter(int index)
        {
            if (index < 0 || index >= chapters.Count)
                return;
            chapterIndex = index;
            chaptersReached = Math.Max(chaptersReached, index + 1);
            txtChapter.Text = chapters[index];
            txtChapter.SelectionStart = 0;
            txtChapter.ScrollToCaret();
            lblChapter.Text = "Chapter " + (index + 1) + " of " + chapters.Count;
            btnPrevious.Enabled = index > 0;
            btnNext.Enabled = index < chapters.Count - 1;
        }

        protected override void ShowContent(bool show)
        {
            txtChapter.Visible = show;
        }

        protected override void GetReadingStatus(out int total, out int current)
        {
            total = chapters.Count;
            current = chaptersReached;
        }

        // The text of an XHTML chapter: blocks and line breaks become new lines, tags go.
        internal static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            string text = Regex.Replace(html, @"<(head|script|style)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<li\b[^>]*>", "\n• ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</?(p|div|h[1-6]|ul|ol|li|tr|table|blockquote|section|article|pre|hr)\b[^>]*>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"[ \t\u00A0]*\n[ \t\u00A0]*", "\n");
            text = Regex.Replace(text, @"\n{3,}", "\n\n");
            return text.Trim();
        }
    }
}
