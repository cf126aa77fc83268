namespace Mivoto
{
    partial class DEBUGForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button bSaveLog;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbNo;
        private System.Windows.Forms.RadioButton rbYes;
        private System.Windows.Forms.Button bLogCollect;
        private System.Windows.Forms.CheckBox recordRestAPIAccessCheck;
        private System.Windows.Forms.Button bClearDigests;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DEBUGForm));
            this.bSaveLog = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbYes = new System.Windows.Forms.RadioButton();
            this.rbNo = new System.Windows.Forms.RadioButton();
            this.bLogCollect = new System.Windows.Forms.Button();
            this.recordRestAPIAccessCheck = new System.Windows.Forms.CheckBox();
            this.bClearDigests = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // bSaveLog
            // 
            resources.ApplyResources(this.bSaveLog, "bSaveLog");
            this.bSaveLog.Name = "bSaveLog";
            this.bSaveLog.UseVisualStyleBackColor = true;
            this.bSaveLog.Click += new System.EventHandler(this.bSaveLog_Click);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.rbYes);
            this.groupBox1.Controls.Add(this.rbNo);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbYes
            // 
            resources.ApplyResources(this.rbYes, "rbYes");
            this.rbYes.Name = "rbYes";
            this.rbYes.TabStop = true;
            this.rbYes.UseVisualStyleBackColor = true;
            this.rbYes.CheckedChanged += new System.EventHandler(this.rbYes_CheckedChanged);
            this.rbYes.Click += new System.EventHandler(this.rbYes_Click);
            // 
            // rbNo
            // 
            resources.ApplyResources(this.rbNo, "rbNo");
            this.rbNo.Name = "rbNo";
            this.rbNo.TabStop = true;
            this.rbNo.UseVisualStyleBackColor = true;
            // 
            // bLogCollect
            // 
            resources.ApplyResources(this.bLogCollect, "bLogCollect");
            this.bLogCollect.Name = "bLogCollect";
            this.bLogCollect.UseVisualStyleBackColor = true;
            this.bLogCollect.Click += new System.EventHandler(this.bLogCollect_Click);
            // 
            // recordRestAPIAccessCheck
            // 
            resources.ApplyResources(this.recordRestAPIAccessCheck, "recordRestAPIAccessCheck");
            this.recordRestAPIAccessCheck.Name = "recordRestAPIAccessCheck";
            this.recordRestAPIAccessCheck.UseVisualStyleBackColor = true;
            this.recordRestAPIAccessCheck.CheckedChanged += new System.EventHandler(this.recordRestAPIAccessCheck_CheckedChanged);
            // 
            // bClearDigests
            // 
            resources.ApplyResources(this.bClearDigests, "bClearDigests");
            this.bClearDigests.Name = "bClearDigests";
            this.bClearDigests.UseVisualStyleBackColor = true;
            this.bClearDigests.Click += new System.EventHandler(this.bClearDigests_Click);
            // 
            // DEBUGForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.recordRestAPIAccessCheck);
            this.Controls.Add(this.bClearDigests);
            this.Controls.Add(this.bLogCollect);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.bSaveLog);
            this.Name = "DEBUGForm";
            this.Load += new System.EventHandler(this.DEBUGForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
