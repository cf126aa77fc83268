using System.ComponentModel;
using System.Windows.Forms;

namespace Mivoto.Forms {
	partial class BetaFeatureOptinForm {
		private IContainer components;
		private System.Windows.Forms.Label _thisIsNotSupported;
		private System.Windows.Forms.TableLayoutPanel _root;
		private System.Windows.Forms.TableLayoutPanel _buttons;
		private System.Windows.Forms.Button _cancel;
		private System.Windows.Forms.Button _activate;

		protected override void Dispose(bool disposing) {
			if (disposing && (this.components != null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BetaFeatureOptinForm));
			this._thisIsNotSupported = new System.Windows.Forms.Label();
			this._root = new System.Windows.Forms.TableLayoutPanel();
			this._buttons = new System.Windows.Forms.TableLayoutPanel();
			this._activate = new System.Windows.Forms.Button();
			this._cancel = new System.Windows.Forms.Button();
			PictureBox pictureBox = new PictureBox();
			Label label = new Label();
			((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();
			this._root.SuspendLayout();
			this._buttons.SuspendLayout();
			this.SuspendLayout();
			// 
			// pictureBox
			// 
			resources.ApplyResources(pictureBox, "_logo");
			pictureBox.Image = global::Mivoto.Properties.Resources.Mivoto64;
			pictureBox.Name = "_logo";
			pictureBox.TabStop = false;
			// 
			// label
			// 
			resources.ApplyResources(label, "_thisIsBetaFeature");
			label.Name = "_thisIsBetaFeature";
			// 
			// _thisIsNotSupported
			// 
			resources.ApplyResources(this._thisIsNotSupported, "_thisIsNotSupported");
			this._thisIsNotSupported.Name = "_thisIsNotSupported";
			// 
			// _root
			// 
			resources.ApplyResources(this._root, "_root");
			this._root.Controls.Add(pictureBox, 0, 0);
			this._root.Controls.Add(label, 0, 1);
			this._root.Controls.Add(this._thisIsNotSupported, 0, 2);
			this._root.Controls.Add(this._buttons, 0, 3);
			this._root.Name = "_root";
			// 
			// _buttons
			// 
			resources.ApplyResources(this._buttons, "_buttons");
			this._buttons.Controls.Add(this._activate, 1, 0);
			this._buttons.Controls.Add(this._cancel, 0, 0);
			this._buttons.Name = "_buttons";
			// 
			// _activate
			// 
			resources.ApplyResources(this._activate, "_activate");
			this._activate.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this._activate.Name = "_activate";
			this._activate.UseVisualStyleBackColor = true;
			// 
			// _cancel
			// 
			resources.ApplyResources(this._cancel, "_cancel");
			this._cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancel.Name = "_cancel";
			this._cancel.UseVisualStyleBackColor = true;
			// 
			// BetaFeatureOptinForm
			// 
			this.AcceptButton = this._activate;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this._cancel;
			this.Controls.Add(this._root);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "BetaFeatureOptinForm";
			((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
			this._root.ResumeLayout(false);
			this._root.PerformLayout();
			this._buttons.ResumeLayout(false);
			this._buttons.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
