namespace Mivoto.Forms
{
    partial class ErrorDetailsForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorDetailsForm));
            this._bottom = new System.Windows.Forms.TableLayoutPanel();
            this._tshoot = new System.Windows.Forms.Button();
            this._syncAgain = new System.Windows.Forms.Button();
            this._close = new System.Windows.Forms.Button();
            this._header = new System.Windows.Forms.TableLayoutPanel();
            this._errorWithCount = new System.Windows.Forms.Label();
            this._body = new System.Windows.Forms.TableLayoutPanel();
            this._report = new System.Windows.Forms.ListView();
            this._nameCol = new System.Windows.Forms.ColumnHeader();
            this._actionCol = new System.Windows.Forms.ColumnHeader();
            this._errorCol = new System.Windows.Forms.ColumnHeader();
            this._resolutionCol = new System.Windows.Forms.ColumnHeader();
            this._tshootMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._saveToCsv = new System.Windows.Forms.ToolStripMenuItem();
            this._saveCsvTo = new System.Windows.Forms.SaveFileDialog();
            this._bottom.SuspendLayout();
            this._header.SuspendLayout();
            this._body.SuspendLayout();
            this._tshootMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // _bottom
            // 
            resources.ApplyResources(this._bottom, "_bottom");
            this._bottom.Controls.Add(this._tshoot, 0, 0);
            this._bottom.Controls.Add(this._syncAgain, 0, 0);
            this._bottom.Controls.Add(this._close, 3, 0);
            this._bottom.Name = "_bottom";
            // 
            // _tshoot
            // 
            resources.ApplyResources(this._tshoot, "_tshoot");
            this._tshoot.Name = "_tshoot";
            this._tshoot.UseVisualStyleBackColor = true;
            this._tshoot.Click += new System.EventHandler(this._tshoot_Click);
            // 
            // _syncAgain
            // 
            resources.ApplyResources(this._syncAgain, "_syncAgain");
            this._syncAgain.Name = "_syncAgain";
            this._syncAgain.UseVisualStyleBackColor = true;
            this._syncAgain.Click += new System.EventHandler(this._syncAgain_Click);
            // 
            // _close
            // 
            resources.ApplyResources(this._close, "_close");
            this._close.Name = "_close";
            this._close.UseVisualStyleBackColor = true;
            this._close.Click += new System.EventHandler(this._close_Click);
            // 
            // _header
            // 
            resources.ApplyResources(this._header, "_header");
            this._header.Controls.Add(this._errorWithCount, 0, 0);
            this._header.Name = "_header";
            // 
            // _errorWithCount
            // 
            resources.ApplyResources(this._errorWithCount, "_errorWithCount");
            this._errorWithCount.Name = "_errorWithCount";
            // 
            // _body
            // 
            resources.ApplyResources(this._body, "_body");
            this._body.Controls.Add(this._report, 0, 0);
            this._body.Name = "_body";
            // 
            // _report
            // 
            resources.ApplyResources(this._report, "_report");
            this._report.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this._nameCol,
            this._actionCol,
            this._errorCol,
            this._resolutionCol});
            this._report.FullRowSelect = true;
            this._report.GridLines = true;
            this._report.HideSelection = false;
            this._report.Name = "_report";
            this._report.UseCompatibleStateImageBehavior = false;
            this._report.View = System.Windows.Forms.View.Details;
            this._report.SelectedIndexChanged += new System.EventHandler(this._report_SelectedIndexChanged);
            // 
            // _nameCol
            // 
            resources.ApplyResources(this._nameCol, "_nameCol");
            // 
            // _actionCol
            // 
            resources.ApplyResources(this._actionCol, "_actionCol");
            // 
            // _errorCol
            // 
            resources.ApplyResources(this._errorCol, "_errorCol");
            // 
            // _resolutionCol
            // 
            resources.ApplyResources(this._resolutionCol, "_resolutionCol");
            // 
            // _tshootMenu
            // 
            resources.ApplyResources(this._tshootMenu, "_tshootMenu");
            this._tshootMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToCsv});
            this._tshootMenu.Name = "_tshootMenu";
            // 
            // _saveToCsv
            // 
            resources.ApplyResources(this._saveToCsv, "_saveToCsv");
            this._saveToCsv.Name = "_saveToCsv";
            this._saveToCsv.Click += new System.EventHandler(this._saveToCsv_Click);
            // 
            // _saveCsvTo
            // 
            this._saveCsvTo.DefaultExt = "csv";
            this._saveCsvTo.FileName = "同期エラーリスト.csv";
            resources.ApplyResources(this._saveCsvTo, "_saveCsvTo");
            // 
            // ErrorDetailsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._body);
            this.Controls.Add(this._header);
            this.Controls.Add(this._bottom);
            this.Name = "ErrorDetailsForm";
            this.Load += new System.EventHandler(this.ErrorDetailsForm_Load);
            this._bottom.ResumeLayout(false);
            this._bottom.PerformLayout();
            this._header.ResumeLayout(false);
            this._header.PerformLayout();
            this._body.ResumeLayout(false);
            this._tshootMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel _bottom;
        private System.Windows.Forms.Button _close;
        private System.Windows.Forms.Button _syncAgain;
        private System.Windows.Forms.TableLayoutPanel _header;
        private System.Windows.Forms.Label _errorWithCount;
        private System.Windows.Forms.TableLayoutPanel _body;
        private System.Windows.Forms.ListView _report;
        private System.Windows.Forms.ColumnHeader _nameCol;
        private System.Windows.Forms.ColumnHeader _errorCol;
        private System.Windows.Forms.ColumnHeader _resolutionCol;
        private System.Windows.Forms.Button _tshoot;
        private System.Windows.Forms.ContextMenuStrip _tshootMenu;
        private System.Windows.Forms.ToolStripMenuItem _saveToCsv;
        private System.Windows.Forms.ColumnHeader _actionCol;
        private System.Windows.Forms.SaveFileDialog _saveCsvTo;
    }
}
