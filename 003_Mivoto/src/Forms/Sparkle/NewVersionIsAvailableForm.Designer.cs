namespace Mivoto.Forms.Sparkle
{
    partial class NewVersionIsAvailableForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewVersionIsAvailableForm));
            this._page = new UIParts.SparklePages.NewVersionIsAvailablePage();
            this.SuspendLayout();
            // 
            // _page
            // 
            resources.ApplyResources(this._page, "_page");
            this._page.Image = ((System.Drawing.Image)(resources.GetObject("_page.Image")));
            this._page.Name = "_page";
            this._page.Skip += new System.EventHandler(this._page_Skip);
            this._page.Later += new System.EventHandler(this._page_Later);
            this._page.Install += new System.EventHandler(this._page_Install);
            // 
            // NewVersionIsAvailableForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._page);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewVersionIsAvailableForm";
            this.ShowIcon = false;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewVersionIsAvailableForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion

        private UIParts.SparklePages.NewVersionIsAvailablePage _page;
    }
}
