namespace Mivoto.Forms
{
    partial class SuggestPlanUpgradeForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SuggestPlanUpgradeForm));
            this._help = new System.Windows.Forms.Label();
            System.Windows.Forms.PictureBox _logo = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.Label _title = new System.Windows.Forms.Label();
            this._root = new System.Windows.Forms.TableLayoutPanel();
            this._close = new System.Windows.Forms.Button();
            this._neverAsk = new System.Windows.Forms.CheckBox();
            this._buttons = new System.Windows.Forms.TableLayoutPanel();
            this._upgrade = new System.Windows.Forms.Button();
            this._visit = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(_logo)).BeginInit();
            this._root.SuspendLayout();
            this._buttons.SuspendLayout();
            this.SuspendLayout();
            // 
            // _logo
            // 
            resources.ApplyResources(_logo, "_logo");
            _logo.Image = global::Mivoto.Properties.Resources.upgrade_3x;
            _logo.Name = "_logo";
            _logo.TabStop = false;
            // 
            // _title
            // 
            resources.ApplyResources(_title, "_title");
            _title.Name = "_title";
            // 
            // _help
            // 
            resources.ApplyResources(this._help, "_help");
            this._help.Name = "_help";
            // 
            // _root
            // 
            resources.ApplyResources(this._root, "_root");
            this._root.Controls.Add(this._close, 0, 3);
            this._root.Controls.Add(_logo, 0, 0);
            this._root.Controls.Add(_title, 0, 1);
            this._root.Controls.Add(this._help, 0, 4);
            this._root.Controls.Add(this._neverAsk, 0, 5);
            this._root.Controls.Add(this._buttons, 0, 2);
            this._root.Name = "_root";
            // 
            // _close
            // 
            resources.ApplyResources(this._close, "_close");
            this._close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._close.FlatAppearance.BorderSize = 0;
            this._close.Name = "_close";
            this._close.UseVisualStyleBackColor = true;
            // 
            // _neverAsk
            // 
            resources.ApplyResources(this._neverAsk, "_neverAsk");
            this._neverAsk.Name = "_neverAsk";
            this._neverAsk.UseVisualStyleBackColor = true;
            // 
            // _buttons
            // 
            resources.ApplyResources(this._buttons, "_buttons");
            this._buttons.Controls.Add(this._upgrade, 0, 0);
            this._buttons.Controls.Add(this._visit, 1, 0);
            this._buttons.Name = "_buttons";
            // 
            // _upgrade
            // 
            resources.ApplyResources(this._upgrade, "_upgrade");
            this._upgrade.Name = "_upgrade";
            this._upgrade.UseVisualStyleBackColor = true;
            // 
            // _visit
            // 
            resources.ApplyResources(this._visit, "_visit");
            this._visit.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this._visit.Name = "_visit";
            this._visit.UseVisualStyleBackColor = true;
            // 
            // SuggestPlanUpgradeForm
            // 
            this.AcceptButton = this._upgrade;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(48)))), ((int)(((byte)(49)))), ((int)(((byte)(82)))));
            this.CancelButton = this._close;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._root);
            this.ForeColor = System.Drawing.Color.White;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SuggestPlanUpgradeForm";
            ((System.ComponentModel.ISupportInitialize)(_logo)).EndInit();
            this._root.ResumeLayout(false);
            this._root.PerformLayout();
            this._buttons.ResumeLayout(false);
            this._buttons.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Label _help;
        private System.Windows.Forms.TableLayoutPanel _root;
        internal System.Windows.Forms.Button _visit;
        internal System.Windows.Forms.Button _close;
        private System.Windows.Forms.TableLayoutPanel _buttons;
        internal System.Windows.Forms.Button _upgrade;
        internal System.Windows.Forms.CheckBox _neverAsk;
    }
}
