namespace Mivoto
{
    partial class MountWayForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MountWayForm));
            System.Windows.Forms.Label _howToConnect = new System.Windows.Forms.Label();
            this._root = new System.Windows.Forms.TableLayoutPanel();
            this._close = new System.Windows.Forms.Button();
            this._root.SuspendLayout();
            this.SuspendLayout();
            // 
            // _howToConnect
            // 
            resources.ApplyResources(_howToConnect, "_howToConnect");
            _howToConnect.Name = "_howToConnect";
            // 
            // _root
            // 
            resources.ApplyResources(this._root, "_root");
            this._root.Controls.Add(_howToConnect, 0, 0);
            this._root.Controls.Add(this._close, 0, 1);
            this._root.Name = "_root";
            // 
            // _close
            // 
            resources.ApplyResources(this._close, "_close");
            this._close.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._close.Name = "_close";
            this._close.UseVisualStyleBackColor = true;
            // 
            // MountWayForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._close;
            this.Controls.Add(this._root);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MountWayForm";
            this._root.ResumeLayout(false);
            this._root.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel _root;
        private System.Windows.Forms.Button _close;
    }
}
