namespace Mivoto.Forms
{
    partial class NoDirectFileBinForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoDirectFileBinForm));
            this._thisIsNotSupported = new System.Windows.Forms.Label();
            System.Windows.Forms.PictureBox _logo = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label _thisIsBetaFeature = new System.Windows.Forms.Label();
            this._root = new System.Windows.Forms.TableLayoutPanel();
            this._buttons = new System.Windows.Forms.TableLayoutPanel();
            this._close = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(_logo)).BeginInit();
            this._root.SuspendLayout();
            this._buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // _logo
            // 
            resources.ApplyResources(_logo, "_logo");
            _logo.Image = global::Mivoto.Properties.Resources.Mivoto64;
            _logo.Name = "_logo";
            _logo.TabStop = false;
            // 
            // _thisIsBetaFeature
            // 
            resources.ApplyResources(_thisIsBetaFeature, "_thisIsBetaFeature");
            _thisIsBetaFeature.Name = "_thisIsBetaFeature";
            // 
            // _thisIsNotSupported
            // 
            resources.ApplyResources(this._thisIsNotSupported, "_thisIsNotSupported");
            this._thisIsNotSupported.Name = "_thisIsNotSupported";
            // 
            // _root
            // 
            resources.ApplyResources(this._root, "_root");
            this._root.Controls.Add(_logo, 0, 0);
            this._root.Controls.Add(_thisIsBetaFeature, 0, 1);
            this._root.Controls.Add(this._thisIsNotSupported, 0, 2);
            this._root.Controls.Add(this._buttons, 0, 3);
            this._root.Name = "_root";
            // 
            // _buttons
            // 
            resources.ApplyResources(this._buttons, "_buttons");
            this._buttons.Controls.Add(this._close, 1, 0);
            this._buttons.Name = "_buttons";
            // 
            // _close
            // 
            resources.ApplyResources(this._close, "_close");
            this._close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._close.Name = "_close";
            this._close.UseVisualStyleBackColor = true;
            this._close.Click += new System.EventHandler(this._close_Click);
            // 
            // NoDirectFileBinForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._close;
            this.Controls.Add(this._root);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NoDirectFileBinForm";
            ((System.ComponentModel.ISupportInitialize)(_logo)).EndInit();
            this._root.ResumeLayout(false);
            this._root.PerformLayout();
            this._buttons.ResumeLayout(false);
            this._buttons.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label _thisIsNotSupported;
        private System.Windows.Forms.TableLayoutPanel _root;
        private System.Windows.Forms.TableLayoutPanel _buttons;
        private System.Windows.Forms.Button _close;
    }
}
