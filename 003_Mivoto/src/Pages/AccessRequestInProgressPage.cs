/*
 * Shows a fixed waiting message above a right-anchored logout button, whose clicks it passes on as
 * OnLogoutClick.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's page while the device's access request waits for the administrator (LoginForm
    /// asks again every 5 seconds).
    /// </summary>
    public class AccessRequestInProgressPage : UserControl
    {
        public AccessRequestInProgressPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with this page, not the button, as sender.
        /// </summary>
        public event EventHandler OnLogoutClick;

        private void InitializeComponent()
        {
            table = new TableLayoutPanel();
            lMessage = new Label();
            bLogout = new Button();
            SuspendLayout();
            lMessage.AutoSize = true;
            lMessage.MaximumSize = new Size(320, 0);
            lMessage.Name = "lMessage";
            lMessage.Text = "アクセスを申請しました。管理者が許可すると、自動でログインします。";
            bLogout.AutoSize = true;
            bLogout.Anchor = AnchorStyles.Right;
            bLogout.Text = "ログアウト";
            bLogout.Click += (s, e) => OnLogoutClick?.Invoke(this, e);
            table.ColumnCount = 1;
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(9);
            table.Controls.Add(lMessage, 0, 0);
            table.Controls.Add(bLogout, 0, 1);
            Controls.Add(table);
            Name = "AccessRequestInProgressPage";
            ResumeLayout(false);
        }

        private TableLayoutPanel table;
        private Label lMessage;
        private Button bLogout;
    }
}
