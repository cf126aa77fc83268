namespace Mivoto.Forms
{
    partial class ConfirmToUseMivotoSyncForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfirmToUseMivotoSyncForm));
            this._bottom = new System.Windows.Forms.TableLayoutPanel();
            this._left = new System.Windows.Forms.TableLayoutPanel();
            this._yes = new System.Windows.Forms.Button();
            this._remember = new System.Windows.Forms.CheckBox();
            this._no = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this._main = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            System.Windows.Forms.PictureBox _logo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(_logo)).BeginInit();
            this._bottom.SuspendLayout();
            this._left.SuspendLayout();
            this._main.SuspendLayout();
            this.SuspendLayout();
            // 
            // _logo
            // 
            resources.ApplyResources(_logo, "_logo");
            _logo.Image = global::Mivoto.Properties.Resources.Mivoto64;
            _logo.Name = "_logo";
            _logo.TabStop = false;
            // 
            // _bottom
            // 
            resources.ApplyResources(this._bottom, "_bottom");
            this._bottom.Controls.Add(this._left, 0, 0);
            this._bottom.Controls.Add(this._no, 1, 0);
            this._bottom.Name = "_bottom";
            // 
            // _left
            // 
            resources.ApplyResources(this._left, "_left");
            this._left.Controls.Add(this._yes, 1, 0);
            this._left.Controls.Add(this._remember, 0, 0);
            this._left.Name = "_left";
            // 
            // _yes
            // 
            resources.ApplyResources(this._yes, "_yes");
            this._yes.Name = "_yes";
            this._yes.UseVisualStyleBackColor = true;
            // 
            // _remember
            // 
            resources.ApplyResources(this._remember, "_remember");
            this._remember.Name = "_remember";
            this._remember.UseVisualStyleBackColor = true;
            // 
            // _no
            // 
            resources.ApplyResources(this._no, "_no");
            this._no.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._no.Name = "_no";
            this._no.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // _main
            // 
            resources.ApplyResources(this._main, "_main");
            this._main.Controls.Add(_logo, 0, 0);
            this._main.Controls.Add(this.label1, 0, 1);
            this._main.Controls.Add(this.label2, 0, 2);
            this._main.Name = "_main";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // ConfirmToUseMivotoSyncForm
            // 
            this.AcceptButton = this._yes;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this._no;
            this.Controls.Add(this._main);
            this.Controls.Add(this._bottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfirmToUseMivotoSyncForm";
            ((System.ComponentModel.ISupportInitialize)(_logo)).EndInit();
            this._bottom.ResumeLayout(false);
            this._bottom.PerformLayout();
            this._left.ResumeLayout(false);
            this._left.PerformLayout();
            this._main.ResumeLayout(false);
            this._main.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel _bottom;
        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.CheckBox _remember;
        private System.Windows.Forms.TableLayoutPanel _main;
        private System.Windows.Forms.TableLayoutPanel _left;
        internal System.Windows.Forms.Button _yes;
        internal System.Windows.Forms.Button _no;
        private System.Windows.Forms.Label label2;
    }
}
