namespace Mivoto
{
    partial class FileSendForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TableLayoutPanel leftParams;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileSendForm));
            this.labelLimitSetByAdmin = new System.Windows.Forms.Label();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.labelHintNotSend = new System.Windows.Forms.Label();
            this.cbAutoSend = new System.Windows.Forms.CheckBox();
            this.labelSetPassword = new System.Windows.Forms.Label();
            this.isNotifyCheckBox = new System.Windows.Forms.CheckBox();
            this.cbSetPassword = new System.Windows.Forms.CheckBox();
            this.cbSetLimit = new System.Windows.Forms.CheckBox();
            this.tbTitle = new System.Windows.Forms.TextBox();
            this.dtpLimit = new System.Windows.Forms.DateTimePicker();
            this.label9 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.tbMessage = new System.Windows.Forms.TextBox();
            this.bClose = new System.Windows.Forms.Button();
            this.bSend = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.lFiles = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pbWip = new System.Windows.Forms.ProgressBar();
            this.lCount = new System.Windows.Forms.Label();
            this.bList = new System.Windows.Forms.Button();
            this.cmsFiles = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.il32 = new System.Windows.Forms.ImageList(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.lPercent = new System.Windows.Forms.Label();
            this.panelInput = new System.Windows.Forms.Panel();
            this.destinations = new System.Windows.Forms.DataGridView();
            this.姓DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.名DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.メールアドレスDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.所属DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.要約DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.langDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.downloadLimitByTextDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.addressEntryBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.addThisEmail = new System.Windows.Forms.Button();
            this.openAddressBook = new System.Windows.Forms.Button();
            this.newEmail = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.panelProcessing = new System.Windows.Forms.TableLayoutPanel();
            this.label6 = new System.Windows.Forms.Label();
            this.flowLayoutPanelProcessing = new System.Windows.Forms.FlowLayoutPanel();
            this.bwInitial = new System.ComponentModel.BackgroundWorker();
            this.timerRetryInitial = new System.Windows.Forms.Timer(this.components);
            this.autoDisposer = new Mivoto.Components.AutoDisposer(this.components);
            leftParams = new System.Windows.Forms.TableLayoutPanel();
            leftParams.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelInput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.destinations)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.addressEntryBindingSource)).BeginInit();
            this.panelProcessing.SuspendLayout();
            this.flowLayoutPanelProcessing.SuspendLayout();
            this.SuspendLayout();
            // 
            // leftParams
            // 
            resources.ApplyResources(leftParams, "leftParams");
            leftParams.Controls.Add(this.labelLimitSetByAdmin, 0, 9);
            leftParams.Controls.Add(this.tbPassword, 0, 3);
            leftParams.Controls.Add(this.labelHintNotSend, 0, 5);
            leftParams.Controls.Add(this.cbAutoSend, 0, 4);
            leftParams.Controls.Add(this.labelSetPassword, 0, 1);
            leftParams.Controls.Add(this.isNotifyCheckBox, 0, 0);
            leftParams.Controls.Add(this.cbSetPassword, 0, 2);
            leftParams.Controls.Add(this.cbSetLimit, 0, 7);
            leftParams.Controls.Add(this.tbTitle, 0, 11);
            leftParams.Controls.Add(this.dtpLimit, 0, 8);
            leftParams.Controls.Add(this.label9, 0, 10);
            leftParams.Controls.Add(this.label7, 0, 12);
            leftParams.Controls.Add(this.tbMessage, 0, 13);
            leftParams.Name = "leftParams";
            // 
            // labelLimitSetByAdmin
            // 
            resources.ApplyResources(this.labelLimitSetByAdmin, "labelLimitSetByAdmin");
            this.labelLimitSetByAdmin.Name = "labelLimitSetByAdmin";
            // 
            // tbPassword
            // 
            resources.ApplyResources(this.tbPassword, "tbPassword");
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.TextChanged += new System.EventHandler(this.tbPassword_TextChanged);
            // 
            // labelHintNotSend
            // 
            resources.ApplyResources(this.labelHintNotSend, "labelHintNotSend");
            this.labelHintNotSend.Name = "labelHintNotSend";
            // 
            // cbAutoSend
            // 
            resources.ApplyResources(this.cbAutoSend, "cbAutoSend");
            this.cbAutoSend.Name = "cbAutoSend";
            this.cbAutoSend.UseVisualStyleBackColor = true;
            this.cbAutoSend.CheckedChanged += new System.EventHandler(this.cbAutoSend_CheckedChanged);
            // 
            // labelSetPassword
            // 
            resources.ApplyResources(this.labelSetPassword, "labelSetPassword");
            this.labelSetPassword.Name = "labelSetPassword";
            // 
            // isNotifyCheckBox
            // 
            resources.ApplyResources(this.isNotifyCheckBox, "isNotifyCheckBox");
            this.isNotifyCheckBox.Name = "isNotifyCheckBox";
            this.isNotifyCheckBox.UseVisualStyleBackColor = true;
            // 
            // cbSetPassword
            // 
            resources.ApplyResources(this.cbSetPassword, "cbSetPassword");
            this.cbSetPassword.Name = "cbSetPassword";
            this.cbSetPassword.UseVisualStyleBackColor = true;
            this.cbSetPassword.CheckedChanged += new System.EventHandler(this.cbSetPassword_CheckedChanged);
            // 
            // cbSetLimit
            // 
            resources.ApplyResources(this.cbSetLimit, "cbSetLimit");
            this.cbSetLimit.Checked = true;
            this.cbSetLimit.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSetLimit.Name = "cbSetLimit";
            this.cbSetLimit.UseVisualStyleBackColor = true;
            this.cbSetLimit.CheckedChanged += new System.EventHandler(this.cbSetLimit_CheckedChanged);
            // 
            // tbTitle
            // 
            resources.ApplyResources(this.tbTitle, "tbTitle");
            this.tbTitle.Name = "tbTitle";
            // 
            // dtpLimit
            // 
            resources.ApplyResources(this.dtpLimit, "dtpLimit");
            this.dtpLimit.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpLimit.Name = "dtpLimit";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // tbMessage
            // 
            this.tbMessage.AcceptsReturn = true;
            resources.ApplyResources(this.tbMessage, "tbMessage");
            this.tbMessage.Name = "tbMessage";
            // 
            // bClose
            // 
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.bClose, "bClose");
            this.bClose.Name = "bClose";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // bSend
            // 
            this.bSend.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.bSend, "bSend");
            this.bSend.Name = "bSend";
            this.bSend.UseVisualStyleBackColor = true;
            this.bSend.Click += new System.EventHandler(this.bSend_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lFiles
            // 
            this.lFiles.AutoEllipsis = true;
            resources.ApplyResources(this.lFiles, "lFiles");
            this.lFiles.Name = "lFiles";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // pbWip
            // 
            resources.ApplyResources(this.pbWip, "pbWip");
            this.pbWip.Name = "pbWip";
            this.pbWip.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // lCount
            // 
            resources.ApplyResources(this.lCount, "lCount");
            this.lCount.Name = "lCount";
            // 
            // bList
            // 
            this.bList.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.bList, "bList");
            this.bList.Name = "bList";
            this.bList.UseVisualStyleBackColor = true;
            this.bList.Click += new System.EventHandler(this.bList_Click);
            // 
            // cmsFiles
            // 
            this.cmsFiles.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.cmsFiles.Name = "cmsFiles";
            resources.ApplyResources(this.cmsFiles, "cmsFiles");
            // 
            // il32
            // 
            this.il32.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.il32, "il32");
            this.il32.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // label1
            // 
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label8
            // 
            this.label8.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // lPercent
            // 
            resources.ApplyResources(this.lPercent, "lPercent");
            this.lPercent.Name = "lPercent";
            // 
            // panelInput
            // 
            resources.ApplyResources(this.panelInput, "panelInput");
            this.panelInput.Controls.Add(this.destinations);
            this.panelInput.Controls.Add(this.addThisEmail);
            this.panelInput.Controls.Add(this.openAddressBook);
            this.panelInput.Controls.Add(this.newEmail);
            this.panelInput.Controls.Add(leftParams);
            this.panelInput.Controls.Add(this.pictureBox1);
            this.panelInput.Controls.Add(this.lFiles);
            this.panelInput.Controls.Add(this.lCount);
            this.panelInput.Controls.Add(this.label5);
            this.panelInput.Controls.Add(this.bList);
            this.panelInput.Controls.Add(this.label8);
            this.panelInput.Controls.Add(this.label1);
            this.panelInput.Controls.Add(this.label2);
            this.panelInput.Name = "panelInput";
            // 
            // destinations
            // 
            this.destinations.AllowUserToAddRows = false;
            this.destinations.AllowUserToDeleteRows = false;
            this.destinations.AllowUserToResizeRows = false;
            this.destinations.AutoGenerateColumns = false;
            this.destinations.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.destinations.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.destinations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.destinations.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.姓DataGridViewTextBoxColumn,
            this.名DataGridViewTextBoxColumn,
            this.メールアドレスDataGridViewTextBoxColumn,
            this.所属DataGridViewTextBoxColumn,
            this.要約DataGridViewTextBoxColumn,
            this.langDataGridViewTextBoxColumn,
            this.downloadLimitByTextDataGridViewTextBoxColumn});
            this.destinations.DataSource = this.addressEntryBindingSource;
            resources.ApplyResources(this.destinations, "destinations");
            this.destinations.MultiSelect = false;
            this.destinations.Name = "destinations";
            this.destinations.RowHeadersVisible = false;
            this.destinations.RowTemplate.Height = 21;
            this.destinations.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.destinations.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.destinations_CellClick);
            this.destinations.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.destinations_CellDoubleClick);
            // 
            // 姓DataGridViewTextBoxColumn
            // 
            this.姓DataGridViewTextBoxColumn.DataPropertyName = "姓";
            resources.ApplyResources(this.姓DataGridViewTextBoxColumn, "姓DataGridViewTextBoxColumn");
            this.姓DataGridViewTextBoxColumn.Name = "姓DataGridViewTextBoxColumn";
            // 
            // 名DataGridViewTextBoxColumn
            // 
            this.名DataGridViewTextBoxColumn.DataPropertyName = "名";
            resources.ApplyResources(this.名DataGridViewTextBoxColumn, "名DataGridViewTextBoxColumn");
            this.名DataGridViewTextBoxColumn.Name = "名DataGridViewTextBoxColumn";
            // 
            // メールアドレスDataGridViewTextBoxColumn
            // 
            this.メールアドレスDataGridViewTextBoxColumn.DataPropertyName = "メールアドレス";
            resources.ApplyResources(this.メールアドレスDataGridViewTextBoxColumn, "メールアドレスDataGridViewTextBoxColumn");
            this.メールアドレスDataGridViewTextBoxColumn.Name = "メールアドレスDataGridViewTextBoxColumn";
            // 
            // 所属DataGridViewTextBoxColumn
            // 
            this.所属DataGridViewTextBoxColumn.DataPropertyName = "所属";
            resources.ApplyResources(this.所属DataGridViewTextBoxColumn, "所属DataGridViewTextBoxColumn");
            this.所属DataGridViewTextBoxColumn.Name = "所属DataGridViewTextBoxColumn";
            // 
            // 要約DataGridViewTextBoxColumn
            // 
            this.要約DataGridViewTextBoxColumn.DataPropertyName = "要約";
            resources.ApplyResources(this.要約DataGridViewTextBoxColumn, "要約DataGridViewTextBoxColumn");
            this.要約DataGridViewTextBoxColumn.Name = "要約DataGridViewTextBoxColumn";
            this.要約DataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // langDataGridViewTextBoxColumn
            // 
            this.langDataGridViewTextBoxColumn.DataPropertyName = "Lang";
            resources.ApplyResources(this.langDataGridViewTextBoxColumn, "langDataGridViewTextBoxColumn");
            this.langDataGridViewTextBoxColumn.Name = "langDataGridViewTextBoxColumn";
            // 
            // downloadLimitByTextDataGridViewTextBoxColumn
            // 
            this.downloadLimitByTextDataGridViewTextBoxColumn.DataPropertyName = "DownloadLimitByText";
            resources.ApplyResources(this.downloadLimitByTextDataGridViewTextBoxColumn, "downloadLimitByTextDataGridViewTextBoxColumn");
            this.downloadLimitByTextDataGridViewTextBoxColumn.Name = "downloadLimitByTextDataGridViewTextBoxColumn";
            // 
            // addressEntryBindingSource
            // 
            this.addressEntryBindingSource.AllowNew = false;
            this.addressEntryBindingSource.DataSource = typeof(Mivoto.Models.AddressEntry);
            this.addressEntryBindingSource.ListChanged += new System.ComponentModel.ListChangedEventHandler(this.addressEntryBindingSource_ListChanged);
            // 
            // addThisEmail
            // 
            resources.ApplyResources(this.addThisEmail, "addThisEmail");
            this.addThisEmail.Name = "addThisEmail";
            this.addThisEmail.UseVisualStyleBackColor = true;
            this.addThisEmail.Click += new System.EventHandler(this.addThisEmail_Click);
            // 
            // openAddressBook
            // 
            this.openAddressBook.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.openAddressBook, "openAddressBook");
            this.openAddressBook.Image = global::Mivoto.Properties.Resources.AddrBtn;
            this.openAddressBook.Name = "openAddressBook";
            this.openAddressBook.UseVisualStyleBackColor = true;
            this.openAddressBook.Click += new System.EventHandler(this.openAddressBook_Click);
            // 
            // newEmail
            // 
            resources.ApplyResources(this.newEmail, "newEmail");
            this.newEmail.Name = "newEmail";
            this.newEmail.TextChanged += new System.EventHandler(this.newEmail_TextChanged);
            // 
            // label5
            // 
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // panelProcessing
            // 
            resources.ApplyResources(this.panelProcessing, "panelProcessing");
            this.panelProcessing.Controls.Add(this.label6, 0, 2);
            this.panelProcessing.Controls.Add(this.flowLayoutPanelProcessing, 0, 1);
            this.panelProcessing.Name = "panelProcessing";
            // 
            // label6
            // 
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // flowLayoutPanelProcessing
            // 
            resources.ApplyResources(this.flowLayoutPanelProcessing, "flowLayoutPanelProcessing");
            this.flowLayoutPanelProcessing.Controls.Add(this.pbWip);
            this.flowLayoutPanelProcessing.Controls.Add(this.lPercent);
            this.flowLayoutPanelProcessing.Name = "flowLayoutPanelProcessing";
            // 
            // bwInitial
            // 
            this.bwInitial.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwInitial_DoWork);
            this.bwInitial.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwInitial_RunWorkerCompleted);
            // 
            // timerRetryInitial
            // 
            this.timerRetryInitial.Interval = 5000;
            this.timerRetryInitial.Tick += new System.EventHandler(this.timerRetryInitial_Tick);
            // 
            // FileSendForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.bClose;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.bSend);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.panelInput);
            this.Controls.Add(this.panelProcessing);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FileSendForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FileSendForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FileSendForm_FormClosed);
            this.Load += new System.EventHandler(this.FileSendForm_Load);
            leftParams.ResumeLayout(false);
            leftParams.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelInput.ResumeLayout(false);
            this.panelInput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.destinations)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.addressEntryBindingSource)).EndInit();
            this.panelProcessing.ResumeLayout(false);
            this.panelProcessing.PerformLayout();
            this.flowLayoutPanelProcessing.ResumeLayout(false);
            this.flowLayoutPanelProcessing.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.Button bSend;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox cbSetLimit;
        private System.Windows.Forms.DateTimePicker dtpLimit;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbMessage;
        private System.Windows.Forms.Label lFiles;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ProgressBar pbWip;
        private System.Windows.Forms.CheckBox cbSetPassword;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label lCount;
        private System.Windows.Forms.Button bList;
        private System.Windows.Forms.ContextMenuStrip cmsFiles;
        private System.Windows.Forms.ImageList il32;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label lPercent;
        private System.Windows.Forms.Panel panelInput;
        private System.Windows.Forms.TableLayoutPanel panelProcessing;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelProcessing;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbTitle;
        private System.Windows.Forms.Label label9;
        private System.ComponentModel.BackgroundWorker bwInitial;
        private System.Windows.Forms.Timer timerRetryInitial;
        private System.Windows.Forms.CheckBox isNotifyCheckBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label labelSetPassword;
        private System.Windows.Forms.Label labelHintNotSend;
        private System.Windows.Forms.CheckBox cbAutoSend;
        private System.Windows.Forms.TextBox newEmail;
        private System.Windows.Forms.Button openAddressBook;
        private System.Windows.Forms.Button addThisEmail;
        private System.Windows.Forms.DataGridView destinations;
        private System.Windows.Forms.BindingSource addressEntryBindingSource;
        private System.Windows.Forms.DataGridViewComboBoxColumn gcDownloadLimit;
        private Mivoto.Components.AutoDisposer autoDisposer;
        private System.Windows.Forms.DataGridViewTextBoxColumn 姓DataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn 名DataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn メールアドレスDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn 所属DataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn 要約DataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn langDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn downloadLimitByTextDataGridViewTextBoxColumn;
        private System.Windows.Forms.Label labelLimitSetByAdmin;
    }
}
