/*
 * Gathers the login inputs and turns clicks on its buttons and links into its own events, so the
 * owner reads the trimmed fields after OnLoginClick. The team-account row starts hidden and
 * appears only through ShowTeamInput, which EnableInputTeamAccount can refuse. TeamAccount stays
 * empty while the row is hidden. SetErrorMessage swaps the instruction line for an error in red.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Mivoto.Pages
{
    /// <summary>
    /// LoginForm's first page: domain, account, password and, when the service asks for it, the
    /// team account. Its top line shows what to do, or the last error.
    /// </summary>
    public class LoginPage : UserControl
    {
        /// <summary>
        /// Only ShowTeamInput sets this, and nothing in the class clears it, so once shown the team
        /// row stays for the page's life.
        /// </summary>
        private bool teamShown;

        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each of these four is raised with the page, not the clicked control, as sender.
        /// </summary>
        public event EventHandler OnLoginClick;
        public event EventHandler OnCancelClick;
        public event EventHandler OnPasswordReset;
        public event EventHandler OnTrialClick;

        public string Domain
        {
            // Trimmed on read but stored as given, so " d " reads back as "d".
            get => tbDomain.Text.Trim();
            set => tbDomain.Text = value;
        }

        public bool DomainEditable
        {
            get => !tbDomain.ReadOnly;
            set => tbDomain.ReadOnly = !value;
        }

        /// <summary>
        /// Whether ShowTeamInput may show the team account.
        /// </summary>
        public bool EnableInputTeamAccount { get; set; } = true;

        public bool TrialVisible
        {
            get => llTrial.Visible;
            set => llTrial.Visible = value;
        }

        public string Account => tbAccount.Text.Trim();
        /// <summary>
        /// Unlike the other fields this is not trimmed, so leading and trailing spaces are part of
        /// the password.
        /// </summary>
        public string Password => tbPassword.Text;
        /// <summary>
        /// Text typed into a hidden box is ignored here. Reading the value before ShowTeamInput
        /// always gives "".
        /// </summary>
        public string TeamAccount => teamShown ? tbTeam.Text.Trim() : "";

        public void SetAccountPassword(string account, string password)
        {
            tbAccount.Text = account;
            tbPassword.Text = password;
        }

        public void ShowTeamInput()
        {
            // When disabled, the call does nothing: the row stays hidden and TeamAccount stays
            // empty.
            if (!EnableInputTeamAccount) return;
            teamShown = true;
            lTeam.Visible = tbTeam.Visible = true;
        }

        public void SetErrorMessage(string message)
        {
            lMessage.Text = message;
            // Nothing in the class sets the colour back, so later text on this line also shows in
            // red.
            lMessage.ForeColor = Color.Firebrick;
        }

        private void InitializeComponent()
        {
            table = new TableLayoutPanel();
            lMessage = new Label();
            lDomain = new Label();
            tbDomain = new TextBox();
            lAccount = new Label();
            tbAccount = new TextBox();
            lPassword = new Label();
            tbPassword = new TextBox();
            lTeam = new Label();
            tbTeam = new TextBox();
            links = new FlowLayoutPanel();
            llPasswordReset = new LinkLabel();
            llTrial = new LinkLabel();
            buttons = new FlowLayoutPanel();
            bCancel = new Button();
            bLogin = new Button();
            SuspendLayout();
            lMessage.AutoSize = true;
            lMessage.MaximumSize = new Size(320, 0);
            lMessage.Margin = new Padding(3, 3, 3, 9);
            lMessage.Name = "lMessage";
            lMessage.Text = "ドメイン、アカウントとパスワードを入力してください。";
            lDomain.AutoSize = true;
            lDomain.Anchor = AnchorStyles.Left;
            lDomain.Text = "ドメイン";
            tbDomain.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tbDomain.Name = "tbDomain";
            lAccount.AutoSize = true;
            lAccount.Anchor = AnchorStyles.Left;
            lAccount.Text = "アカウント";
            tbAccount.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tbAccount.Name = "tbAccount";
            lPassword.AutoSize = true;
            lPassword.Anchor = AnchorStyles.Left;
            lPassword.Text = "パスワード";
            tbPassword.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tbPassword.Name = "tbPassword";
            tbPassword.UseSystemPasswordChar = true;
            lTeam.AutoSize = true;
            lTeam.Anchor = AnchorStyles.Left;
            lTeam.Text = "チーム アカウント";
            lTeam.Visible = false;
            tbTeam.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            tbTeam.Name = "tbTeam";
            tbTeam.Visible = false;
            llPasswordReset.AutoSize = true;
            llPasswordReset.Text = "パスワードを忘れた場合";
            llPasswordReset.LinkClicked += (s, e) => OnPasswordReset?.Invoke(this, e);
            llTrial.AutoSize = true;
            llTrial.Text = "無料で試す";
            llTrial.LinkClicked += (s, e) => OnTrialClick?.Invoke(this, e);
            links.AutoSize = true;
            links.Controls.AddRange(new Control[] { llPasswordReset, llTrial });
            bLogin.DialogResult = DialogResult.OK;
            bLogin.Name = "bLogin";
            bLogin.Text = "ログイン";
            bLogin.Click += (s, e) => OnLoginClick?.Invoke(this, e);
            bCancel.Name = "bCancel";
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
            table.Controls.Add(lDomain, 0, 1);
            table.Controls.Add(tbDomain, 1, 1);
            table.Controls.Add(lAccount, 0, 2);
            table.Controls.Add(tbAccount, 1, 2);
            table.Controls.Add(lPassword, 0, 3);
            table.Controls.Add(tbPassword, 1, 3);
            table.Controls.Add(lTeam, 0, 4);
            table.Controls.Add(tbTeam, 1, 4);
            table.Controls.Add(links, 0, 5);
            table.SetColumnSpan(links, 2);
            table.Controls.Add(buttons, 0, 6);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            Name = "LoginPage";
            ResumeLayout(false);
        }

        private TableLayoutPanel table;
        private Label lMessage;
        private Label lDomain;
        private TextBox tbDomain;
        private Label lAccount;
        private TextBox tbAccount;
        private Label lPassword;
        private TextBox tbPassword;
        private Label lTeam;
        private TextBox tbTeam;
        private FlowLayoutPanel links;
        private LinkLabel llPasswordReset;
        private LinkLabel llTrial;
        private FlowLayoutPanel buttons;
        private Button bCancel;
        private Button bLogin;
    }
}
