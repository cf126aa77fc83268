/*
 * Fixed-size dialog hosting a single update-error page; after the designer setup, the constructor
 * replaces the page's image with the form icon as a bitmap.
 */
using System.Windows.Forms;

namespace Mivoto.Forms.Sparkle
{
	public class UpdateErrorForm : Form
	{
		System.ComponentModel.IContainer components = null;
		private UIParts.SparklePages.UpdateErrorPage _page;

		public UpdateErrorForm()
		{
			InitializeComponent();

			_page.Image = Properties.Resources.FormIco.ToBitmap();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		#region 自動生成されたコード

		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateErrorForm));
            this._page = new UIParts.SparklePages.UpdateErrorPage();
            this.SuspendLayout();
            // 
            // _page
            // 
            resources.ApplyResources(this._page, "_page");
            this._page.Image = ((System.Drawing.Image)(resources.GetObject("_page.Image")));
            this._page.Name = "_page";
            // 
            // UpdateErrorForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._page);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateErrorForm";
            this.ShowIcon = false;
            this.ResumeLayout(false);

        }

		#endregion
	}
}
