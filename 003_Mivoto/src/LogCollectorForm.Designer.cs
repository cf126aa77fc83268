namespace Mivoto {
    partial class LogCollectorForm {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(LogCollectorForm));
            this.listGroup = new System.Windows.Forms.GroupBox();
            this.logs = new System.Windows.Forms.ListView();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.actionGroup = new System.Windows.Forms.GroupBox();
            this.mailAes = new System.Windows.Forms.Button();
            this.makeAes = new System.Windows.Forms.Button();
            this.mailZip = new System.Windows.Forms.Button();
            this.makeZip = new System.Windows.Forms.Button();
            this.copyToDesktop = new System.Windows.Forms.Button();
            this.saveFileDialogZip = new System.Windows.Forms.SaveFileDialog();
            this.saveFileDialogAes = new System.Windows.Forms.SaveFileDialog();
            this.listGroup.SuspendLayout();
            this.actionGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // listGroup
            // 
            resources.ApplyResources(this.listGroup, "listGroup");
            this.listGroup.Controls.Add(this.logs);
            this.listGroup.Name = "listGroup";
            this.listGroup.TabStop = false;
            // 
            // logs
            // 
            this.logs.CheckBoxes = true;
            this.logs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.nameColumn});
            resources.ApplyResources(this.logs, "logs");
            this.logs.FullRowSelect = true;
            this.logs.Name = "logs";
            this.logs.UseCompatibleStateImageBehavior = false;
            this.logs.View = System.Windows.Forms.View.Details;
            // 
            // nameColumn
            // 
            resources.ApplyResources(this.nameColumn, "nameColumn");
            // 
            // actionGroup
            // 
            resources.ApplyResources(this.actionGroup, "actionGroup");
            this.actionGroup.Controls.Add(this.mailAes);
            this.actionGroup.Controls.Add(this.makeAes);
            this.actionGroup.Controls.Add(this.mailZip);
            this.actionGroup.Controls.Add(this.makeZip);
            this.actionGroup.Controls.Add(this.copyToDesktop);
            this.actionGroup.Name = "actionGroup";
            this.actionGroup.TabStop = false;
            // 
            // mailAes
            // 
            resources.ApplyResources(this.mailAes, "mailAes");
            this.mailAes.Name = "mailAes";
            this.mailAes.UseVisualStyleBackColor = true;
            this.mailAes.Click += new System.EventHandler(this.copyToDesktop_Click);
            // 
            // makeAes
            // 
            resources.ApplyResources(this.makeAes, "makeAes");
            this.makeAes.Name = "makeAes";
            this.makeAes.UseVisualStyleBackColor = true;
            this.makeAes.Click += new System.EventHandler(this.copyToDesktop_Click);
            // 
            // mailZip
            // 
            resources.ApplyResources(this.mailZip, "mailZip");
            this.mailZip.Name = "mailZip";
            this.mailZip.UseVisualStyleBackColor = true;
            this.mailZip.Click += new System.EventHandler(this.copyToDesktop_Click);
            // 
            // makeZip
            // 
            resources.ApplyResources(this.makeZip, "makeZip");
            this.makeZip.Name = "makeZip";
            this.makeZip.UseVisualStyleBackColor = true;
            this.makeZip.Click += new System.EventHandler(this.copyToDesktop_Click);
            // 
            // copyToDesktop
            // 
            resources.ApplyResources(this.copyToDesktop, "copyToDesktop");
            this.copyToDesktop.Name = "copyToDesktop";
            this.copyToDesktop.UseVisualStyleBackColor = true;
            this.copyToDesktop.Click += new System.EventHandler(this.copyToDesktop_Click);
            // 
            // saveFileDialogZip
            // 
            this.saveFileDialogZip.DefaultExt = "zip";
            resources.ApplyResources(this.saveFileDialogZip, "saveFileDialogZip");
            // 
            // saveFileDialogAes
            // 
            this.saveFileDialogAes.DefaultExt = "aes";
            resources.ApplyResources(this.saveFileDialogAes, "saveFileDialogAes");
            // 
            // LogCollectorForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.actionGroup);
            this.Controls.Add(this.listGroup);
            this.Name = "LogCollectorForm";
            this.Load += new System.EventHandler(this.LogCollectorForm_Load);
            this.listGroup.ResumeLayout(false);
            this.actionGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox listGroup;
        private System.Windows.Forms.GroupBox actionGroup;
        private System.Windows.Forms.Button copyToDesktop;
        private System.Windows.Forms.Button makeZip;
        private System.Windows.Forms.Button mailZip;
        private System.Windows.Forms.ListView logs;
        private System.Windows.Forms.ColumnHeader nameColumn;
        private System.Windows.Forms.SaveFileDialog saveFileDialogZip;
        private System.Windows.Forms.Button makeAes;
        private System.Windows.Forms.Button mailAes;
        private System.Windows.Forms.SaveFileDialog saveFileDialogAes;
    }
}
