namespace Mivoto.Forms.Sparkle
{
    partial class DownloadingUpdateForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DownloadingUpdateForm));
            this._errorPage = new UIParts.SparklePages.UpdateErrorPage();
            this._page = new UIParts.SparklePages.DownloadingUpdatePage();
            this._readyPage = new UIParts.SparklePages.ReadyToInstallPage();
            this.SuspendLayout();
            // 
            // _errorPage
            // 
            resources.ApplyResources(this._errorPage, "_errorPage");
            this._errorPage.Image = ((System.Drawing.Image)(resources.GetObject("_errorPage.Image")));
            this._errorPage.Name = "_errorPage";
            this._errorPage.CloseClick += new System.EventHandler(this._errorPage_CloseClick);
            // 
            // _page
            // 
            resources.ApplyResources(this._page, "_page");
            this._page.Image = ((System.Drawing.Image)(resources.GetObject("_page.Image")));
            this._page.Name = "_page";
            this._page.Percent = 0;
            this._page.Cancel += new System.EventHandler(this._page_Cancel);
            // 
            // _readyPage
            // 
            resources.ApplyResources(this._readyPage, "_readyPage");
            this._readyPage.Image = ((System.Drawing.Image)(resources.GetObject("_readyPage.Image")));
            this._readyPage.InstallEnabled = true;
            this._readyPage.Name = "_readyPage";
            this._readyPage.Install += new System.EventHandler(this._readyPage_Install);
            // 
            // DownloadingUpdateForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._readyPage);
            this.Controls.Add(this._errorPage);
            this.Controls.Add(this._page);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DownloadingUpdateForm";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DownloadingUpdateForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private UIParts.SparklePages.DownloadingUpdatePage _page;
        private UIParts.SparklePages.ReadyToInstallPage _readyPage;
        private UIParts.SparklePages.UpdateErrorPage _errorPage;
    }
}
