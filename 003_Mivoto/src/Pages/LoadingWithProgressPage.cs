/*
 * Shows a message above a progress bar. SetProgress moves the bar and clamps any number into
 * 0..100 first, because a ProgressBar rejects a Value outside its range and this bar keeps the
 * default 0..100.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's page while the connection is made, with its progress.
    /// </summary>
    public class LoadingWithProgressPage : UserControl
    {
        public LoadingWithProgressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The progress in percent.
        /// </summary>
        public void SetProgress(int progress)
        {
            // For example, 130 becomes 100 and -5 becomes 0.
            progressBar.Value = Math.Max(0, Math.Min(100, progress));
        }

        private void InitializeComponent()
        {
            table = new TableLayoutPanel();
            lMessage = new Label();
            progressBar = new ProgressBar();
            SuspendLayout();
            lMessage.AutoSize = true;
            lMessage.Anchor = AnchorStyles.Bottom;
            lMessage.Name = "lMessage";
            lMessage.Text = "接続しています...";
            progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Name = "progressBar";
            table.ColumnCount = 1;
            table.RowCount = 2;
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(24);
            table.Controls.Add(lMessage, 0, 0);
            table.Controls.Add(progressBar, 0, 1);
            Controls.Add(table);
            Name = "LoadingWithProgressPage";
            ResumeLayout(false);
        }

        private TableLayoutPanel table;
        private Label lMessage;
        private ProgressBar progressBar;
    }
}
