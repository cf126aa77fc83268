namespace Mivoto.Forms.Sparkle
{
    partial class VersionIsUpToDateForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VersionIsUpToDateForm));
            this._page = new UIParts.SparklePages.VersionIsUpToDatePage();
            this.SuspendLayout();
            // 
            // _page
            // 
            resources.ApplyResources(this._page, "_page");
            this._page.Image = ((System.Drawing.Image)(resources.GetObject("_page.Image")));
            this._page.Name = "_page";
            // 
            // VersionIsUpToDateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._page);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VersionIsUpToDateForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);

        }

        #endregion

        private UIParts.SparklePages.VersionIsUpToDatePage _page;
    }
}
