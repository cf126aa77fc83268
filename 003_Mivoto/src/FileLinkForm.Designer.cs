namespace Mivoto
{
    partial class FileLinkForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileLinkForm));
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.optionLabel = new System.Windows.Forms.Label();
            this.setExpired = new System.Windows.Forms.CheckBox();
            this.expired = new System.Windows.Forms.DateTimePicker();
            this.setPassword = new System.Windows.Forms.CheckBox();
            this.password = new System.Windows.Forms.TextBox();
            this.optionPanel = new System.Windows.Forms.Panel();
            this.labelLimitSetByAdmin = new System.Windows.Forms.Label();
            this.setNotify = new System.Windows.Forms.CheckBox();
            this.actionButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.enterpriseFetchRequestWorker = new System.ComponentModel.BackgroundWorker();
            this.enterpriseFetchRequestTimer = new System.Windows.Forms.Timer(this.components);
            this.addLinkButon = new System.Windows.Forms.Button();
            this.processingPictureBox = new System.Windows.Forms.PictureBox();
            this.table = new System.Windows.Forms.TableLayoutPanel();
            this.downloadLimitLabel = new System.Windows.Forms.Label();
            this.linkNameLabel = new System.Windows.Forms.Label();
            this.fileLinkLabel = new System.Windows.Forms.Label();
            this.defaultPanel = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.informationPanel = new System.Windows.Forms.Panel();
            this.fileIconBox = new System.Windows.Forms.PictureBox();
            this.fileName = new System.Windows.Forms.Label();
            this.fileCount = new System.Windows.Forms.Label();
            this.showList = new System.Windows.Forms.Button();
            this.processingPanel = new System.Windows.Forms.Panel();
            this.notifyToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.autoDisposer = new Mivoto.Components.AutoDisposer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.optionPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.processingPictureBox)).BeginInit();
            this.table.SuspendLayout();
            this.defaultPanel.SuspendLayout();
            this.informationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fileIconBox)).BeginInit();
            this.processingPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // descriptionLabel
            // 
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";
            // 
            // optionLabel
            // 
            resources.ApplyResources(this.optionLabel, "optionLabel");
            this.optionLabel.Name = "optionLabel";
            // 
            // setExpired
            // 
            resources.ApplyResources(this.setExpired, "setExpired");
            this.setExpired.Name = "setExpired";
            this.setExpired.UseVisualStyleBackColor = true;
            // 
            // expired
            // 
            resources.ApplyResources(this.expired, "expired");
            this.expired.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.expired.Name = "expired";
            // 
            // setPassword
            // 
            resources.ApplyResources(this.setPassword, "setPassword");
            this.setPassword.Name = "setPassword";
            this.setPassword.UseVisualStyleBackColor = true;
            this.setPassword.CheckedChanged += new System.EventHandler(this.setPassword_CheckedChanged);
            // 
            // password
            // 
            resources.ApplyResources(this.password, "password");
            this.password.Name = "password";
            // 
            // optionPanel
            // 
            resources.ApplyResources(this.optionPanel, "optionPanel");
            this.optionPanel.Controls.Add(this.panel1);
            this.optionPanel.Controls.Add(this.setPassword);
            this.optionPanel.Controls.Add(this.setNotify);
            this.optionPanel.Controls.Add(this.password);
            this.optionPanel.Controls.Add(this.expired);
            this.optionPanel.Controls.Add(this.setExpired);
            this.optionPanel.Name = "optionPanel";
            // 
            // labelLimitSetByAdmin
            // 
            resources.ApplyResources(this.labelLimitSetByAdmin, "labelLimitSetByAdmin");
            this.labelLimitSetByAdmin.Name = "labelLimitSetByAdmin";
            // 
            // setNotify
            // 
            resources.ApplyResources(this.setNotify, "setNotify");
            this.setNotify.Name = "setNotify";
            this.setNotify.UseVisualStyleBackColor = true;
            // 
            // actionButton
            // 
            resources.ApplyResources(this.actionButton, "actionButton");
            this.actionButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.actionButton.Name = "actionButton";
            this.actionButton.UseVisualStyleBackColor = true;
            this.actionButton.Click += new System.EventHandler(this.actionButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenu.Name = "cmsFiles";
            resources.ApplyResources(this.contextMenu, "contextMenu");
            // 
            // enterpriseFetchRequestWorker
            // 
            this.enterpriseFetchRequestWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.enterpriseFetchRequestWorker_DoWork);
            this.enterpriseFetchRequestWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.enterpriseFetchRequestWorker_RunWorkerCompleted);
            // 
            // enterpriseFetchRequestTimer
            // 
            this.enterpriseFetchRequestTimer.Interval = 5000;
            this.enterpriseFetchRequestTimer.Tick += new System.EventHandler(this.enterpriseFetchRequestTimer_Tick);
            // 
            // addLinkButon
            // 
            resources.ApplyResources(this.addLinkButon, "addLinkButon");
            this.addLinkButon.Name = "addLinkButon";
            this.addLinkButon.UseVisualStyleBackColor = true;
            this.addLinkButon.Click += new System.EventHandler(this.addLinkButon_Click);
            // 
            // processingPictureBox
            // 
            resources.ApplyResources(this.processingPictureBox, "processingPictureBox");
            this.processingPictureBox.Image = global::Mivoto.Properties.Resources.Processing;
            this.processingPictureBox.Name = "processingPictureBox";
            this.processingPictureBox.TabStop = false;
            // 
            // table
            // 
            resources.ApplyResources(this.table, "table");
            this.table.Controls.Add(this.downloadLimitLabel, 0, 0);
            this.table.Controls.Add(this.linkNameLabel, 1, 0);
            this.table.Name = "table";
            // The header row and the last row, before which the link rows go (kept here: Mono
            // cannot apply a resx's LayoutSettings).
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.table.RowStyles.Add(new System.Windows.Forms.RowStyle());
            // 
            // downloadLimitLabel
            // 
            resources.ApplyResources(this.downloadLimitLabel, "downloadLimitLabel");
            this.downloadLimitLabel.Name = "downloadLimitLabel";
            // 
            // linkNameLabel
            // 
            resources.ApplyResources(this.linkNameLabel, "linkNameLabel");
            this.linkNameLabel.Name = "linkNameLabel";
            // 
            // fileLinkLabel
            // 
            resources.ApplyResources(this.fileLinkLabel, "fileLinkLabel");
            this.fileLinkLabel.Name = "fileLinkLabel";
            // 
            // defaultPanel
            // 
            resources.ApplyResources(this.defaultPanel, "defaultPanel");
            this.defaultPanel.Controls.Add(this.label5);
            this.defaultPanel.Controls.Add(this.label4);
            this.defaultPanel.Controls.Add(this.label3);
            this.defaultPanel.Controls.Add(this.fileLinkLabel);
            this.defaultPanel.Controls.Add(this.informationPanel);
            this.defaultPanel.Controls.Add(this.addLinkButon);
            this.defaultPanel.Controls.Add(this.table);
            this.defaultPanel.Controls.Add(this.optionPanel);
            this.defaultPanel.Controls.Add(this.optionLabel);
            this.defaultPanel.Controls.Add(this.descriptionLabel);
            this.defaultPanel.Name = "defaultPanel";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label3.Name = "label3";
            // 
            // informationPanel
            // 
            resources.ApplyResources(this.informationPanel, "informationPanel");
            this.informationPanel.Controls.Add(this.fileIconBox);
            this.informationPanel.Controls.Add(this.fileName);
            this.informationPanel.Controls.Add(this.fileCount);
            this.informationPanel.Controls.Add(this.showList);
            this.informationPanel.Name = "informationPanel";
            // 
            // fileIconBox
            // 
            resources.ApplyResources(this.fileIconBox, "fileIconBox");
            this.fileIconBox.Name = "fileIconBox";
            this.fileIconBox.TabStop = false;
            // 
            // fileName
            // 
            this.fileName.AutoEllipsis = true;
            resources.ApplyResources(this.fileName, "fileName");
            this.fileName.Name = "fileName";
            // 
            // fileCount
            // 
            resources.ApplyResources(this.fileCount, "fileCount");
            this.fileCount.Name = "fileCount";
            // 
            // showList
            // 
            resources.ApplyResources(this.showList, "showList");
            this.showList.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.showList.Name = "showList";
            this.showList.UseVisualStyleBackColor = true;
            this.showList.Click += new System.EventHandler(this.showList_Click);
            // 
            // processingPanel
            // 
            resources.ApplyResources(this.processingPanel, "processingPanel");
            this.processingPanel.Controls.Add(this.processingPictureBox);
            this.processingPanel.Name = "processingPanel";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.labelLimitSetByAdmin);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // FileLinkForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.actionButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.defaultPanel);
            this.Controls.Add(this.processingPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.Name = "FileLinkForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FileLinkForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FileLinkForm_FormClosed);
            this.Load += new System.EventHandler(this.FileLinkForm_Load);
            this.optionPanel.ResumeLayout(false);
            this.optionPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.processingPictureBox)).EndInit();
            this.table.ResumeLayout(false);
            this.table.PerformLayout();
            this.defaultPanel.ResumeLayout(false);
            this.defaultPanel.PerformLayout();
            this.informationPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.fileIconBox)).EndInit();
            this.processingPanel.ResumeLayout(false);
            this.processingPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.Label optionLabel;
        private System.Windows.Forms.CheckBox setExpired;
        private System.Windows.Forms.DateTimePicker expired;
        private System.Windows.Forms.CheckBox setPassword;
        private System.Windows.Forms.TextBox password;
        private System.Windows.Forms.Panel optionPanel;
        private System.Windows.Forms.CheckBox setNotify;
        private System.Windows.Forms.Button actionButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.ComponentModel.BackgroundWorker enterpriseFetchRequestWorker;
        private System.Windows.Forms.Timer enterpriseFetchRequestTimer;
        private System.Windows.Forms.Button addLinkButon;
        private System.Windows.Forms.PictureBox processingPictureBox;
        private System.Windows.Forms.TableLayoutPanel table;
        private System.Windows.Forms.Label downloadLimitLabel;
        private System.Windows.Forms.Label linkNameLabel;
        private System.Windows.Forms.Label fileLinkLabel;
        private System.Windows.Forms.Panel defaultPanel;
        private System.Windows.Forms.Panel informationPanel;
        private System.Windows.Forms.PictureBox fileIconBox;
        private System.Windows.Forms.Label fileName;
        private System.Windows.Forms.Label fileCount;
        private System.Windows.Forms.Button showList;
        private System.Windows.Forms.Panel processingPanel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolTip notifyToolTip;
        private Mivoto.Components.AutoDisposer autoDisposer;
        private System.Windows.Forms.Label labelLimitSetByAdmin;
        private System.Windows.Forms.Panel panel1;
    }
}
