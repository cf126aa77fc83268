/*
 * Passes each button's click on as its own event, sent by the page, under a fixed message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's page when the team lets only permitted devices in and this one is not yet
    /// known: request access for it, or log out.
    /// </summary>
    public class AccessRequestPage : UserControl
    {
        public AccessRequestPage()
        {
            InitializeComponent();
        }

        public event EventHandler OnRequestClick;
        public event EventHandler OnLogoutClick;

        /// <summary>
        /// bRequest's click also sets its form's DialogResult to OK; RightToLeft flow puts bLogout,
        /// added first, at the right.
        /// </summary>
        private void InitializeComponent()
        {
            table = new TableLayoutPanel();
            lMessage = new Label();
            buttons = new FlowLayoutPanel();
            bLogout = new Button();
            bRequest = new Button();
            SuspendLayout();
            lMessage.AutoSize = true;
            lMessage.MaximumSize = new Size(320, 0);
            lMessage.Name = "lMessage";
            lMessage.Text = "この端末からログインするには、管理者の許可が必要です。アクセスを申請してください。";
            bRequest.AutoSize = true;
            bRequest.DialogResult = DialogResult.OK;
            bRequest.Name = "bRequest";
            bRequest.Text = "アクセスを申請";
            bRequest.Click += (s, e) => OnRequestClick?.Invoke(this, e);
            bLogout.AutoSize = true;
            bLogout.Text = "ログアウト";
            bLogout.Click += (s, e) => OnLogoutClick?.Invoke(this, e);
            buttons.AutoSize = true;
            buttons.Anchor = AnchorStyles.Right;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Controls.AddRange(new Control[] { bLogout, bRequest });
            table.ColumnCount = 1;
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(9);
            table.Controls.Add(lMessage, 0, 0);
            table.Controls.Add(buttons, 0, 1);
            Controls.Add(table);
            Name = "AccessRequestPage";
            ResumeLayout(false);
        }

        private TableLayoutPanel table;
        private Label lMessage;
        private FlowLayoutPanel buttons;
        private Button bLogout;
        private Button bRequest;
    }
}
