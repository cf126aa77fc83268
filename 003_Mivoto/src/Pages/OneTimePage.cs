/*
 * Asks for a one-time code. The owner calls ResetPage before each use to choose the mailed-code
 * wording or the app wording and whether the resend link shows. The page only raises events for
 * its link and buttons and hands back the trimmed code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's page for the one-time code: the code sent by mail (HOTP, which can be sent
    /// again) or shown by the authenticator app.
    /// </summary>
    public class OneTimePage : UserControl
    {
        private const string TotpMessage = "認証アプリに表示された確認コードを入力してください。";

        public OneTimePage()
        {
            InitializeComponent();
        }

        public event EventHandler OnRequestAuthCodeAgain;
        public event EventHandler OnCancelClick;
        public event EventHandler OnLoginClick;

        /// <summary>
        /// Read only inside ResetPage, so it must be set before that call to take effect. It is
        /// false by default, which keeps the resend link hidden.
        /// </summary>
        public bool RequestAuthCodeAgainEnabled { get; set; }

        public string AuthCode => tbAuthCode.Text.Trim();

        /// <summary>
        /// Clears the code and shows the message (or what to do) and, for a mailed code, the
        /// link that sends it again.
        /// </summary>
        public void ResetPage(bool hotp, string message)
        {
            tbAuthCode.Text = "";
            // A null message falls back to the app wording; for example, ResetPage(false, null)
            // shows TotpMessage with no resend link.
            lMessage.Text = message ?? TotpMessage;
            // The link needs both a mailed code and the flag; either one false hides it.
            llRequestAgain.Visible = hotp && RequestAuthCodeAgainEnabled;
        }

        private void InitializeComponent()
        {
            table = new TableLayoutPanel();
            lMessage = new Label();
            lAuthCode = new Label();
            tbAuthCode = new TextBox();
            llRequestAgain = new LinkLabel();
            buttons = new FlowLayoutPanel();
            bCancel = new Button();
            bLogin = new Button();
            SuspendLayout();
            lMessage.AutoSize = true;
            lMessage.MaximumSize = new Size(320, 0);
            lMessage.Margin = new Padding(3, 3, 3, 9);
            lMessage.Name = "lMessage";
            lMessage.Text = TotpMessage;
            lAuthCode.AutoSize = true;
            lAuthCode.Anchor = AnchorStyles.Left;
            lAuthCode.Text = "確認コード";
            tbAuthCode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tbAuthCode.Name = "tbAuthCode";
            llRequestAgain.AutoSize = true;
            llRequestAgain.Text = "確認コードをもう一度送る";
            llRequestAgain.LinkClicked += (s, e) => OnRequestAuthCodeAgain?.Invoke(this, e);
            bLogin.DialogResult = DialogResult.OK;
            bLogin.Name = "bLogin";
            bLogin.Text = "ログイン";
            bLogin.Click += (s, e) => OnLoginClick?.Invoke(this, e);
            bCancel.Text = "キャンセル";
            bCancel.Click += (s, e) => OnCancelClick?.Invoke(this, e);
            buttons.AutoSize = true;
            buttons.Anchor = AnchorStyles.Right;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Controls.AddRange(new Control[] { bCancel, bLogin });
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            table.Dock = DockStyle.Fill;
            table.Padding = new Padding(9);
            table.Controls.Add(lMessage, 0, 0);
            table.SetColumnSpan(lMessage, 2);
            table.Controls.Add(lAuthCode, 0, 1);
            table.Controls.Add(tbAuthCode, 1, 1);
            table.Controls.Add(llRequestAgain, 1, 2);
            table.Controls.Add(buttons, 0, 3);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            Name = "OneTimePage";
            ResumeLayout(false);
        }

        private TableLayoutPanel table;
        private Label lMessage;
        private Label lAuthCode;
        private TextBox tbAuthCode;
        private LinkLabel llRequestAgain;
        private FlowLayoutPanel buttons;
        private Button bCancel;
        private Button bLogin;
    }
}
