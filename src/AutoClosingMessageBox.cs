using System.Windows.Forms;

namespace HiddenMessageCheck
{
    /// <summary>
    /// A message box with an OK button that closes by itself when its timeout runs out. Show
    /// returns when OK is pressed or when the timeout has passed, whichever comes first.
    /// </summary>
    public class AutoClosingMessageBox
    {
        public static void Show(string text, string caption, int timeout)
        {
            using (Form form = new Form())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                Button okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Text = caption;
                form.ClientSize = new System.Drawing.Size(420, 160);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MaximizeBox = false;
                form.MinimizeBox = false;
                // The label fills what the button at the bottom leaves, and wraps the text.
                form.Controls.Add(new Label { Text = text, Dock = DockStyle.Fill, Padding = new Padding(10) });
                form.Controls.Add(okButton);
                form.AcceptButton = okButton;
                // The timer ticks inside the dialog's own loop, so no other thread touches the form.
                timer.Interval = timeout;
                timer.Tick += (sender, e) => form.Close();
                timer.Start();
                form.ShowDialog();
            }
        }
    }
}
