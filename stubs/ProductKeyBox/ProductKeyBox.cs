// Replacement for ProductKeyBox: a Windows Forms dialog with one text box per key part, OK and Cancel, and an error line.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ProductKeyBox
{
    /// <summary>
    /// Asks for a key typed in parts (such as the four parts of an activation code). ShowDialog returns
    /// DialogResult.OK with KeyParts filled (each part trimmed) when the user presses OK, which is enabled
    /// once every part holds text; Cancel or closing returns DialogResult.Cancel. A whole key pasted into a
    /// box with its dashes is spread over the boxes. ErrorMessage is shown in red above the buttons; the
    /// dialog can be shown again (the parts typed stay) to let the user correct the key.
    /// </summary>
    public class ProductKeyBox : Form
    {
        private readonly TextBox[] boxes;
        private readonly Label errorLabel;
        private readonly Button okButton;
        private bool spreading;

        /// <param name="parts">How many parts the key has (one text box each).</param>
        /// <param name="keyParts">The parts shown at first, or null for empty boxes.</param>
        /// <param name="title">The window title; empty for "Product key".</param>
        public ProductKeyBox(int parts, string[] keyParts, string title)
        {
            if (parts < 1)
                throw new ArgumentOutOfRangeException(nameof(parts));

            Text = string.IsNullOrEmpty(title) ? "Product key" : title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoScaleMode = AutoScaleMode.Font;
            Font = new Font(FontFamily.GenericSansSerif, 9f);

            const int margin = 12, boxWidth = 72, dashWidth = 14;
            var prompt = new Label
            {
                Text = "Enter the key, one part in each box:",
                AutoSize = true,
                Location = new Point(margin, margin),
            };
            Controls.Add(prompt);

            boxes = new TextBox[parts];
            int x = margin, y = margin + 26;
            for (int i = 0; i < parts; i++)
            {
                if (i > 0)
                {
                    Controls.Add(new Label { Text = "-", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Location = new Point(x, y), Size = new Size(dashWidth, 23) });
                    x += dashWidth;
                }
                var box = new TextBox
                {
                    Location = new Point(x, y),
                    Width = boxWidth,
                    TextAlign = HorizontalAlignment.Center,
                    TabIndex = i,
                    Text = keyParts != null && i < keyParts.Length ? keyParts[i] ?? "" : "",
                };
                int index = i;
                box.TextChanged += (s, e) => OnPartChanged(index);
                boxes[i] = box;
                Controls.Add(box);
                x += boxWidth;
            }
            int width = Math.Max(x + margin, 300);

            errorLabel = new Label
            {
                ForeColor = Color.Red,
                AutoSize = true,
                MaximumSize = new Size(width - 2 * margin, 0),
                Location = new Point(margin, y + 34),
                Visible = false,
            };
            Controls.Add(errorLabel);

            okButton = new Button { Text = "OK", Size = new Size(80, 27), TabIndex = parts };
            var cancelButton = new Button { Text = "Cancel", Size = new Size(80, 27), TabIndex = parts + 1, DialogResult = DialogResult.Cancel };
            okButton.Click += (s, e) =>
            {
                KeyParts = boxes.Select(b => b.Text.Trim()).ToArray();
                DialogResult = DialogResult.OK;
            };
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            ClientSize = new Size(width, y + 34 + 27 + margin);
            LayoutButtons(cancelButton);
            UpdateOk();
            Load += (s, e) => LayoutButtons(cancelButton);
            Shown += (s, e) =>
            {
                var first = boxes.FirstOrDefault(b => b.Text.Trim().Length == 0) ?? boxes[0];
                first.Focus();
                first.SelectAll();
            };
        }

        /// <summary>The parts typed, set when the user presses OK.</summary>
        public string[] KeyParts { get; private set; }

        /// <summary>A message shown to the user in the dialog (empty or null hides it).</summary>
        public string ErrorMessage
        {
            get { return errorLabel.Text; }
            set
            {
                errorLabel.Text = value ?? "";
                errorLabel.Visible = !string.IsNullOrEmpty(value);
                LayoutButtons(CancelButton as Button);
            }
        }

        private void LayoutButtons(Button cancelButton)
        {
            // errorLabel.Visible reads false while the dialog is hidden, so the text decides.
            int top = errorLabel.Text.Length > 0
                ? errorLabel.Top + errorLabel.GetPreferredSize(new Size(errorLabel.MaximumSize.Width, 0)).Height + 10
                : errorLabel.Top;
            ClientSize = new Size(ClientSize.Width, top + 27 + 12);
            cancelButton.Location = new Point(ClientSize.Width - 12 - cancelButton.Width, top);
            okButton.Location = new Point(cancelButton.Left - 8 - okButton.Width, top);
        }

        private void OnPartChanged(int index)
        {
            if (!spreading && boxes[index].Text.IndexOf('-') >= 0)
            {
                // A whole key pasted with its dashes: one part per box from this one on.
                spreading = true;
                string[] pieces = boxes[index].Text.Split('-');
                for (int i = 0; i < pieces.Length && index + i < boxes.Length; i++)
                    boxes[index + i].Text = pieces[i].Trim();
                spreading = false;
                var last = boxes[Math.Min(index + pieces.Length, boxes.Length) - 1];
                last.Focus();
                last.SelectionStart = last.Text.Length;
            }
            UpdateOk();
        }

        private void UpdateOk()
        {
            okButton.Enabled = boxes.All(b => b.Text.Trim().Length > 0);
        }
    }
}
