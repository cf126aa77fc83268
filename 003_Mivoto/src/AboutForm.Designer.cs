namespace Mivoto
{
    partial class AboutForm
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

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm));
            System.Windows.Forms.PictureBox _logo = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label _product = new System.Windows.Forms.Label();
            this._version = new System.Windows.Forms.Label();
            this._root = new System.Windows.Forms.TableLayoutPanel();
            this._close = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(_logo)).BeginInit();
            this._root.SuspendLayout();
            this.SuspendLayout();
            // 
            // _logo
            // 
            resources.ApplyResources(_logo, "_logo");
            _logo.Image = global::Mivoto.Properties.Resources.Mivoto64;
            _logo.Name = "_logo";
            _logo.TabStop = false;
            // 
            // _product
            // 
            resources.ApplyResources(_product, "_product");
            _product.Name = "_product";
            // 
            // _version
            // 
            resources.ApplyResources(this._version, "_version");
            this._version.Name = "_version";
            // 
            // _root
            // 
            resources.ApplyResources(this._root, "_root");
            this._root.Controls.Add(_logo, 0, 0);
            this._root.Controls.Add(_product, 0, 1);
            this._root.Controls.Add(this._version, 0, 2);
            this._root.Controls.Add(this._close, 0, 3);
            this._root.Name = "_root";
            // 
            // _close
            // 
            resources.ApplyResources(this._close, "_close");
            this._close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._close.Name = "_close";
            this._close.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._close;
            this.Controls.Add(this._root);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            ((System.ComponentModel.ISupportInitialize)(_logo)).EndInit();
            this._root.ResumeLayout(false);
            this._root.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label _version;
        private System.Windows.Forms.TableLayoutPanel _root;
        private System.Windows.Forms.Button _close;
    }
}
