namespace Mivoto
{
	partial class AddrForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddrForm));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tlpB = new System.Windows.Forms.TableLayoutPanel();
			this.bOk = new System.Windows.Forms.Button();
			this.bClose = new System.Windows.Forms.Button();
			this.tlpLeftRight = new System.Windows.Forms.TableLayoutPanel();
			this.gvEnt = new System.Windows.Forms.DataGridView();
			this.姓DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.名DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.メールアドレスDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.所属DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.entBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.gvCat = new System.Windows.Forms.DataGridView();
			this.アイコン = new System.Windows.Forms.DataGridViewImageColumn();
			this.categoryNameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.catBindingSource = new System.Windows.Forms.BindingSource(this.components);
			this.tlpU = new System.Windows.Forms.TableLayoutPanel();
			this.bRefr = new System.Windows.Forms.Button();
			this.tbFilter = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pbWip = new System.Windows.Forms.ProgressBar();
			this.bwAddr = new System.ComponentModel.BackgroundWorker();
			this.panelWorkInProgress = new System.Windows.Forms.TableLayoutPanel();
			this.label2 = new System.Windows.Forms.Label();
			this.autoDisposer = new Mivoto.Components.AutoDisposer();
			this.tableLayoutPanel1.SuspendLayout();
			this.tlpB.SuspendLayout();
			this.tlpLeftRight.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gvEnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.entBindingSource)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gvCat)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.catBindingSource)).BeginInit();
			this.tlpU.SuspendLayout();
			this.panelWorkInProgress.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.tlpB, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.tlpLeftRight, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.tlpU, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// tlpB
			// 
			resources.ApplyResources(this.tlpB, "tlpB");
			this.tlpB.Controls.Add(this.bOk, 2, 0);
			this.tlpB.Controls.Add(this.bClose, 1, 0);
			this.tlpB.Name = "tlpB";
			// 
			// bOk
			// 
			resources.ApplyResources(this.bOk, "bOk");
			this.bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOk.Name = "bOk";
			this.bOk.UseVisualStyleBackColor = true;
			this.bOk.Click += new System.EventHandler(this.bOk_Click);
			// 
			// bClose
			// 
			resources.ApplyResources(this.bClose, "bClose");
			this.bClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bClose.Name = "bClose";
			this.bClose.UseVisualStyleBackColor = true;
			// 
			// tlpLeftRight
			// 
			resources.ApplyResources(this.tlpLeftRight, "tlpLeftRight");
			this.tlpLeftRight.Controls.Add(this.gvEnt, 1, 0);
			this.tlpLeftRight.Controls.Add(this.gvCat, 0, 0);
			this.tlpLeftRight.Name = "tlpLeftRight";
			this.tlpLeftRight.Paint += new System.Windows.Forms.PaintEventHandler(this.tlpC_Paint);
			// 
			// gvEnt
			// 
			resources.ApplyResources(this.gvEnt, "gvEnt");
			this.gvEnt.AllowUserToAddRows = false;
			this.gvEnt.AllowUserToDeleteRows = false;
			this.gvEnt.AllowUserToResizeColumns = false;
			this.gvEnt.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			this.gvEnt.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.gvEnt.AutoGenerateColumns = false;
			this.gvEnt.BackgroundColor = System.Drawing.SystemColors.Window;
			this.gvEnt.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.gvEnt.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.gvEnt.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gvEnt.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.姓DataGridViewTextBoxColumn,
			this.名DataGridViewTextBoxColumn,
			this.メールアドレスDataGridViewTextBoxColumn,
			this.所属DataGridViewTextBoxColumn});
			this.gvEnt.DataSource = this.entBindingSource;
			this.gvEnt.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.gvEnt.MultiSelect = false;
			this.gvEnt.Name = "gvEnt";
			this.gvEnt.ReadOnly = true;
			this.gvEnt.RowHeadersVisible = false;
			this.gvEnt.RowTemplate.Height = 21;
			this.gvEnt.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.gvEnt.StandardTab = true;
			this.gvEnt.SelectionChanged += new System.EventHandler(this.gvEnt_SelectionChanged);
			this.gvEnt.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gvEnt_KeyDown);
			this.gvEnt.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.gvEnt_MouseDoubleClick);
			// 
			// 姓DataGridViewTextBoxColumn
			// 
			this.姓DataGridViewTextBoxColumn.DataPropertyName = "姓";
			resources.ApplyResources(this.姓DataGridViewTextBoxColumn, "姓DataGridViewTextBoxColumn");
			this.姓DataGridViewTextBoxColumn.Name = "姓DataGridViewTextBoxColumn";
			this.姓DataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// 名DataGridViewTextBoxColumn
			// 
			this.名DataGridViewTextBoxColumn.DataPropertyName = "名";
			resources.ApplyResources(this.名DataGridViewTextBoxColumn, "名DataGridViewTextBoxColumn");
			this.名DataGridViewTextBoxColumn.Name = "名DataGridViewTextBoxColumn";
			this.名DataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// メールアドレスDataGridViewTextBoxColumn
			// 
			this.メールアドレスDataGridViewTextBoxColumn.DataPropertyName = "メールアドレス";
			resources.ApplyResources(this.メールアドレスDataGridViewTextBoxColumn, "メールアドレスDataGridViewTextBoxColumn");
			this.メールアドレスDataGridViewTextBoxColumn.Name = "メールアドレスDataGridViewTextBoxColumn";
			this.メールアドレスDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// 所属DataGridViewTextBoxColumn
			// 
			this.所属DataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.所属DataGridViewTextBoxColumn.DataPropertyName = "所属";
			resources.ApplyResources(this.所属DataGridViewTextBoxColumn, "所属DataGridViewTextBoxColumn");
			this.所属DataGridViewTextBoxColumn.Name = "所属DataGridViewTextBoxColumn";
			this.所属DataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// entBindingSource
			// 
			this.entBindingSource.DataSource = typeof(Mivoto.Models.AddressEntry);
			// 
			// gvCat
			// 
			resources.ApplyResources(this.gvCat, "gvCat");
			this.gvCat.AllowUserToAddRows = false;
			this.gvCat.AllowUserToDeleteRows = false;
			this.gvCat.AllowUserToResizeColumns = false;
			this.gvCat.AllowUserToResizeRows = false;
			this.gvCat.AutoGenerateColumns = false;
			this.gvCat.BackgroundColor = System.Drawing.SystemColors.Window;
			this.gvCat.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
			this.gvCat.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
			this.gvCat.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.gvCat.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.アイコン,
			this.categoryNameDataGridViewTextBoxColumn});
			this.gvCat.DataSource = this.catBindingSource;
			this.gvCat.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.gvCat.MultiSelect = false;
			this.gvCat.Name = "gvCat";
			this.gvCat.ReadOnly = true;
			this.gvCat.RowHeadersVisible = false;
			this.gvCat.RowTemplate.Height = 21;
			this.gvCat.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.gvCat.SelectionChanged += new System.EventHandler(this.gvCat_SelectionChanged);
			this.gvCat.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gvCat_KeyDown);
			// 
			// アイコン
			// 
			this.アイコン.DataPropertyName = "categoryIcon";
			this.アイコン.Frozen = true;
			resources.ApplyResources(this.アイコン, "アイコン");
			this.アイコン.Name = "アイコン";
			this.アイコン.ReadOnly = true;
			// 
			// categoryNameDataGridViewTextBoxColumn
			// 
			this.categoryNameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.categoryNameDataGridViewTextBoxColumn.DataPropertyName = "categoryName";
			resources.ApplyResources(this.categoryNameDataGridViewTextBoxColumn, "categoryNameDataGridViewTextBoxColumn");
			this.categoryNameDataGridViewTextBoxColumn.Name = "categoryNameDataGridViewTextBoxColumn";
			this.categoryNameDataGridViewTextBoxColumn.ReadOnly = true;
			// 
			// catBindingSource
			// 
			this.catBindingSource.DataSource = typeof(Mivoto.Models.AddressCategory);
			// 
			// tlpU
			// 
			resources.ApplyResources(this.tlpU, "tlpU");
			this.tlpU.Controls.Add(this.bRefr, 0, 0);
			this.tlpU.Controls.Add(this.tbFilter, 4, 0);
			this.tlpU.Controls.Add(this.label1, 3, 0);
			this.tlpU.Controls.Add(this.pbWip, 1, 0);
			this.tlpU.Name = "tlpU";
			// 
			// bRefr
			// 
			resources.ApplyResources(this.bRefr, "bRefr");
			this.bRefr.Name = "bRefr";
			this.bRefr.UseVisualStyleBackColor = true;
			this.bRefr.Click += new System.EventHandler(this.bRefr_Click);
			// 
			// tbFilter
			// 
			resources.ApplyResources(this.tbFilter, "tbFilter");
			this.tbFilter.Name = "tbFilter";
			this.tbFilter.TextChanged += new System.EventHandler(this.tbFilter_TextChanged);
			this.tbFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbFilter_KeyDown);
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pbWip
			// 
			resources.ApplyResources(this.pbWip, "pbWip");
			this.pbWip.Name = "pbWip";
			this.pbWip.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// bwAddr
			// 
			this.bwAddr.WorkerReportsProgress = true;
			this.bwAddr.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwAddr_DoWork);
			this.bwAddr.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bwAddr_ProgressChanged);
			this.bwAddr.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwAddr_RunWorkerCompleted);
			// 
			// panelWorkInProgress
			// 
			resources.ApplyResources(this.panelWorkInProgress, "panelWorkInProgress");
			this.panelWorkInProgress.Controls.Add(this.label2, 0, 0);
			this.panelWorkInProgress.Name = "panelWorkInProgress";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// AddrForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelWorkInProgress);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "AddrForm";
			this.Tag = "";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AddrForm_FormClosed);
			this.Load += new System.EventHandler(this.AddrForm_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tlpB.ResumeLayout(false);
			this.tlpLeftRight.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gvEnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.entBindingSource)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gvCat)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.catBindingSource)).EndInit();
			this.tlpU.ResumeLayout(false);
			this.tlpU.PerformLayout();
			this.panelWorkInProgress.ResumeLayout(false);
			this.panelWorkInProgress.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tlpB;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.Button bClose;
		private System.Windows.Forms.TableLayoutPanel tlpLeftRight;
		private System.Windows.Forms.TableLayoutPanel tlpU;
		private System.Windows.Forms.Button bRefr;
		private System.Windows.Forms.TextBox tbFilter;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.DataGridView gvCat;
		private System.Windows.Forms.DataGridView gvEnt;
		private System.Windows.Forms.BindingSource entBindingSource;
		private System.ComponentModel.BackgroundWorker bwAddr;
		private System.Windows.Forms.BindingSource catBindingSource;
		private System.Windows.Forms.ProgressBar pbWip;
		private System.Windows.Forms.TableLayoutPanel panelWorkInProgress;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.DataGridViewTextBoxColumn textDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 姓DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 名DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn メールアドレスDataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn 所属DataGridViewTextBoxColumn;
		private System.Windows.Forms.DataGridViewImageColumn アイコン;
		private System.Windows.Forms.DataGridViewTextBoxColumn categoryNameDataGridViewTextBoxColumn;
		private Mivoto.Components.AutoDisposer autoDisposer;
	}
}
