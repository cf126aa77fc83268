/*
 * Builds a fixed dialog in code and fills its read-only text box when the dialog loads, from
 * Result and Password, which the caller sets before showing it. Each button closes the dialog with
 * its own DialogResult, and Enter chooses Close.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Libms2.Model;

namespace Mivoto
{
    /// <summary>
    /// The links that FileLinkForm made: each link's name and key, and the password when one was
    /// set, in a text box to copy them from. Close answers Yes (FileLinkForm closes); the update
    /// button answers No (FileLinkForm stays open to change the links).
    /// </summary>
    public class FileLinkResultForm : Form
    {
        /// <summary>
        /// Kept as a field because OnLoad fills it; the buttons need none, since their DialogResult
        /// closes the form.
        /// </summary>
        private readonly TextBox tbLinks;

        /// <summary>
        /// Read only in OnLoad, so a value set after the form has loaded is never shown.
        /// </summary>
        public ItemMail Result { get; set; }

        /// <summary>
        /// Null leaves out the password line; an empty string still adds it.
        /// </summary>
        public string Password { get; set; }

        public FileLinkResultForm()
        {
            ClientSize = new Size(444, 209);
            tbLinks = new TextBox
            {
                Name = "tbLinks",
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                Bounds = new Rectangle(12, 12, 420, 150),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            };
            var bUpdate = new Button
            {
                Name = "bUpdate",
                Text = strings.share_link_window_button_update_title,
                DialogResult = DialogResult.No,
                Bounds = new Rectangle(276, 174, 75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            var bClose = new Button
            {
                Name = "bClose",
                Text = strings.Close,
                DialogResult = DialogResult.Yes,
                Bounds = new Rectangle(357, 174, 75, 23),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
            };
            Controls.AddRange(new Control[] { tbLinks, bUpdate, bClose });
            AcceptButton = bClose;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = strings.share_link_result_title;
            Icon = Properties.Resources.FormIco;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // A null Result or null destinations gives no link lines; otherwise each destination
            // gives one line, "identifier: access key".
            var lines = (Result?.destinations ?? new Destination[0])
                .Select(destination => destination.identifier + ": " + destination.access_key);
            // The empty string puts a blank line between the links and the password line.
            if (Password != null)
                lines = lines.Concat(new[] { "", string.Format(strings.share_link_result_password, Password) });
            // A multiline TextBox breaks lines on CRLF.
            tbLinks.Text = string.Join("\r\n", lines);
        }
    }
}
