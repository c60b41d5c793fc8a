namespace System.Windows.Forms
{
    // A message box (text, caption, OK) that closes itself after a given time.
    public static class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (Form box = new Form())
            using (Timer timer = new Timer())
            {
                box.Text = caption ?? "";
                box.FormBorderStyle = FormBorderStyle.FixedDialog;
                box.StartPosition = FormStartPosition.CenterScreen;
                box.MinimizeBox = false;
                box.MaximizeBox = false;
                box.ShowInTaskbar = false;
                box.TopMost = true;
                box.AutoSize = true;
                box.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                box.Padding = new Padding(12);

                FlowLayoutPanel panel = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.TopDown,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink
                };
                Label label = new Label { Text = text ?? "", AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0), Margin = new Padding(3, 3, 3, 12) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
                panel.Controls.Add(label);
                panel.Controls.Add(ok);
                box.Controls.Add(panel);
                box.AcceptButton = ok;
                box.CancelButton = ok;

                timer.Interval = timeout > 0 ? timeout : 1;
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    box.Close();
                };
                box.Shown += (sender, e) => timer.Start();
                box.ShowDialog();
            }
        }
    }
}
