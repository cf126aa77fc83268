namespace Mivoto.Util.Resume2.DL
{
    partial class DownFolderForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.adapterList = new LibAdapterListBox.AdapterListBox();
            this.SuspendLayout();
            // 
            // adapterList
            // 
            this.adapterList.Adapter = null;
            this.adapterList.AutoScroll = true;
            this.adapterList.AutoScrollMinSize = new System.Drawing.Size(1, 0);
            this.adapterList.BackColor = System.Drawing.Color.White;
            this.adapterList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.adapterList.ForeColor = System.Drawing.Color.Black;
            this.adapterList.ItemHeight = 64;
            this.adapterList.Location = new System.Drawing.Point(0, 0);
            this.adapterList.Name = "adapterList";
            this.adapterList.Size = new System.Drawing.Size(415, 535);
            this.adapterList.TabIndex = 6;
            // 
            // DownFolderForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(415, 535);
            this.Controls.Add(this.adapterList);
            this.Name = "DownFolderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mivoto - ダウンロード一覧";
            this.ResumeLayout(false);

        }

        #endregion

        private LibAdapterListBox.AdapterListBox adapterList;
    }
}
