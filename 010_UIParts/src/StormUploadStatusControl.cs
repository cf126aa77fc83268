/*
 * Shows one transfer in a 400 by 64 row. CurrentMode, FilePosition, FileSize and ErrorDetail each
 * rerun ShowMode, which rebuilds the state line from the mode and those strings and chooses which
 * button is visible. Title, Icon and Percent are set directly. The buttons only raise CancelClick
 * or TrashClick with the row as sender, and moving the mode on is up to the owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UIParts
{
    /// <summary>
    /// One row of the STORM transfer lists: icon, title, progress bar and a state line, with a
    /// cancel button while the transfer can still stop and a delete button once it is over. The
    /// lists bind these properties to their jobs.
    /// </summary>
    public class StormUploadStatusControl : UserControl
    {
        /// <summary>
        /// An upload goes through Running .. ResumeFailed, a download through Standby ..
        /// TransientError. Standby is the default: a restored download waits to be started.
        /// </summary>
        public enum Mode
        {
            Standby,
            Prepare,
            Progress,
            CanceledPending,
            Canceled,
            PostProcessing,
            Completed,
            Failed,
            FailedKeepRetry,
            TransientError,
            Running,
            Suspending,
            Cancelling,
            UserCancel,
            Postprocess,
            Success,
            Error,
            ResumeFailed,
        }

        private readonly PictureBox icon = new PictureBox { Location = new Point(8, 16), Size = new Size(32, 32), SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label title = new Label { Location = new Point(48, 4), AutoEllipsis = true, Text = " " };
        private readonly ProgressBar bar = new ProgressBar { Location = new Point(48, 24), Height = 14 };
        private readonly Label state = new Label { Location = new Point(48, 42), AutoEllipsis = true, Text = " " };
        private readonly Button cancel = new Button { Text = "×", Size = new Size(28, 28) };
        private readonly Button trash = new Button { Text = strings.DeleteButton, Size = new Size(48, 28), Visible = false };
        private Mode mode;
        private string filePosition;
        private string fileSize;
        private string errorDetail;

        public event EventHandler CancelClick;
        public event EventHandler TrashClick;

        public StormUploadStatusControl()
        {
            Size = new Size(400, 64);
            // All three get 400 - 48 - 64 = 288 pixels, leaving the right 64 for a button; here
            // they take the bar's 14 px height, and the labels then grow to 18.
            title.Size = state.Size = bar.Size = new Size(400 - 48 - 64, bar.Height);
            title.Height = state.Height = 18;
            title.Anchor = bar.Anchor = state.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            // Cancel sits at x 364 and trash at x 344, so the two overlap; ShowMode keeps only one
            // of them visible.
            cancel.Location = new Point(400 - 8 - cancel.Width, 18);
            trash.Location = new Point(400 - 8 - trash.Width, 18);
            cancel.Anchor = trash.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            cancel.Click += (_, e) => CancelClick?.Invoke(this, e);
            trash.Click += (_, e) => TrashClick?.Invoke(this, e);
            Controls.AddRange(new Control[] { icon, title, bar, state, cancel, trash });
            // A new row therefore shows the Standby line and the cancel button at once.
            ShowMode();
        }

        public int IconSize => icon.Width;

        public Mode CurrentMode
        {
            get => mode;
            set { mode = value; ShowMode(); }
        }

        public string Title
        {
            get => title.Text;
            set => title.Text = value;
        }

        public int Percent
        {
            get => bar.Value;
            // Kept in the bar's range, so with the default 0..100, 150 shows as 100 and -5 as 0.
            set => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));
        }

        public string FilePosition
        {
            get => filePosition;
            // The state line is built from these strings, so each set redraws it; Title, Percent
            // and Icon skip ShowMode.
            set { filePosition = value; ShowMode(); }
        }

        public string FileSize
        {
            get => fileSize;
            set { fileSize = value; ShowMode(); }
        }

        public string ErrorDetail
        {
            get => errorDetail;
            set { errorDetail = value; ShowMode(); }
        }

        public Image Icon
        {
            get => icon.Image;
            set => icon.Image = value;
        }

        private void ShowMode()
        {
            string text;
            // Starts true, and the cases where the transfer can still be stopped clear it, which
            // picks cancel or delete below.
            var over = true;
            switch (mode)
            {
                case Mode.Standby: text = "待機中"; over = false; break;
                case Mode.Prepare: text = "準備中 " + filePosition; over = false; break;
                case Mode.Progress:
                case Mode.Running: text = filePosition; over = false; break;
                case Mode.Suspending: text = "中断しました"; over = false; break;
                case Mode.CanceledPending:
                case Mode.Cancelling: text = "キャンセルしています"; over = false; break;
                case Mode.Canceled:
                case Mode.UserCancel: text = "キャンセルしました"; break;
                case Mode.PostProcessing:
                case Mode.Postprocess: text = "処理中"; break;
                case Mode.Completed:
                case Mode.Success: text = "完了 " + fileSize; break;
                case Mode.ResumeFailed: text = "再開できませんでした"; break;
                // Keeps the cancel button, since the transfer is still going to be retried.
                case Mode.TransientError: text = "再試行します: " + errorDetail; over = false; break;
                // Failed, FailedKeepRetry, Error and any value outside the enum land here and
                // count as over.
                default: text = "エラー: " + errorDetail; break;
            }
            // Empty or null text, such as Running with no FilePosition yet, becomes one space,
            // like the labels' first text.
            state.Text = string.IsNullOrEmpty(text) ? " " : text;
            cancel.Visible = !over;
            trash.Visible = over;
        }
    }
}
