/*
 * A WinForms progress window that a caller drives on its own thread: text, label and tick change
 * the labels and the bar, and each refreshing call repaints the window and pumps pending messages.
 * The Cancel click can run and set cancelled only during those pumps, and the caller then reads
 * the flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ProdLib_Common;

namespace SolriTia.UserManager.View
{
    /// <summary>
    /// The progress window of library updates and downloads: a top label, a status text, a counter
    /// label with its bar, and a Cancel button that sets cancelled for the caller to poll.
    /// </summary>
    public class ProgressBar : Form, FormHackWrapperInterface
    {
        private readonly Label _topLabel = new Label { Dock = DockStyle.Top, Height = 24, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label _textLabel = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly Label _counterLabel = new Label { Dock = DockStyle.Top, Height = 22 };
        private readonly System.Windows.Forms.ProgressBar _bar = new System.Windows.Forms.ProgressBar { Dock = DockStyle.Top, Height = 20, Minimum = 0, Maximum = 100 };
        private readonly Button _cancelButton = new Button { Text = "Cancel", Dock = DockStyle.Bottom, Height = 28 };
        /// <summary>
        /// Set by label and used by tick as the prefix of the counter text; it is empty until label
        /// runs.
        /// </summary>
        private string _counterCaption = "";

        public bool cancelled { get; set; }

        public ProgressBar()
        {
            Text = "SolriTia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            TopMost = true;
            ClientSize = new Size(420, 130);
            Padding = new Padding(10);
            _cancelButton.Click += (s, e) => cancelled = true;
            // Top docking starts from the control added last, so this reverse order puts the top
            // label highest and the bar lowest. The Cancel button takes the bottom edge.
            Controls.Add(_bar);
            Controls.Add(_counterLabel);
            Controls.Add(_textLabel);
            Controls.Add(_topLabel);
            Controls.Add(_cancelButton);
            Show();
            Refresh(true);
        }

        public void setTopLabel(string text)
        {
            _topLabel.Text = text;
            Refresh(true);
        }

        public void text(string text, bool refresh = true)
        {
            _textLabel.Text = text;
            Refresh(refresh);
        }

        public void label(string text, bool refresh)
        {
            _counterCaption = text;
            _counterLabel.Text = text;
            Refresh(refresh);
        }

        /// <summary>
        /// done of total: files, or bytes while downloading (shown in kB).
        /// </summary>
        public void tick(long done, long total, bool downloading, bool refresh)
        {
            if (total > 0)
            {
                // A percentage clamped to 0..100; for example, 512000 of 2048000 bytes gives 25.
                // When total is 0 or less, the bar keeps its last value and no division happens.
                _bar.Value = (int)Math.Max(0, Math.Min(100, done * 100 / total));
            }
            // The kB values are truncated: 1500 of 3000 bytes shows "1 / 2 kB".
            _counterLabel.Text = downloading
                ? _counterCaption + " " + (done / 1024) + " / " + (total / 1024) + " kB"
                : _counterCaption + " " + done + " / " + total;
            Refresh(refresh);
        }

        public void close()
        {
            Close();
        }

        public void show()
        {
            Show();
        }

        private void Refresh(bool refresh)
        {
            // After close, updates to the disposed form are not painted. With refresh false, the
            // label text still changes but nothing repaints.
            if (refresh && !IsDisposed)
            {
                Refresh();
                Application.DoEvents();
            }
        }
    }
}
