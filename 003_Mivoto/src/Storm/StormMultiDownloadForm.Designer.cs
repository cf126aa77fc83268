using Mivoto.Properties;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mivoto.Storm
{
	public partial class StormMultiDownloadForm
	{
		///<summary>
		///Required designer variable.
		///</summary>
		IContainer components = null;

		///<summary>
		///Clean up any resources being used.
		///</summary>
		///<param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.menu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.prioitizeMe = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.cancelMe = new System.Windows.Forms.ToolStripMenuItem();
			this.timerUploadStarter = new System.Windows.Forms.Timer(this.components);
			this.upper = new System.Windows.Forms.TableLayoutPanel();
			this.totalStatus = new global::UIParts.TotalCountProgressControl();
			this.label1 = new System.Windows.Forms.Label();
			this.bottom = new System.Windows.Forms.TableLayoutPanel();
			this.cancelAllBtn = new System.Windows.Forms.Button();
			this.closeBtn = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.dlTable = new global::UIParts.TopDownStackPanel();
			this.menu.SuspendLayout();
			this.upper.SuspendLayout();
			this.bottom.SuspendLayout();
			this.SuspendLayout();
			// 
			// menu
			// 
			this.menu.Items.AddRange(new ToolStripItem[] {
			this.prioitizeMe,
			this.toolStripSeparator1,
			this.cancelMe});
			this.menu.Name = "menu";
			this.menu.Size = new System.Drawing.Size(169, 54);
			// 
			// prioitizeMe
			// 
			this.prioitizeMe.Name = "prioitizeMe";
			this.prioitizeMe.Size = new System.Drawing.Size(168, 22);
			this.prioitizeMe.Text = "この転送を優先する";
			this.prioitizeMe.Click += new System.EventHandler(this.prioitizeMe_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(165, 6);
			// 
			// cancelMe
			// 
			this.cancelMe.Name = "cancelMe";
			this.cancelMe.Size = new System.Drawing.Size(168, 22);
			this.cancelMe.Text = "転送をキャンセル";
			this.cancelMe.Click += new System.EventHandler(this.cancelMe_Click);
			// 
			// timerUploadStarter
			// 
			this.timerUploadStarter.Enabled = true;
			this.timerUploadStarter.Interval = 500;
			this.timerUploadStarter.Tick += new System.EventHandler(this.timerUploadStarter_Tick);
			// 
			// upper
			// 
			this.upper.AutoSize = true;
			this.upper.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.upper.ColumnCount = 1;
			this.upper.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.upper.Controls.Add(this.totalStatus, 0, 0);
			this.upper.Dock = System.Windows.Forms.DockStyle.Top;
			this.upper.Location = new System.Drawing.Point(0, 0);
			this.upper.Name = "upper";
			this.upper.RowCount = 1;
			this.upper.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.upper.Size = new System.Drawing.Size(402, 26);
			this.upper.TabIndex = 1;
			// 
			// totalStatus
			// 
			this.totalStatus.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.totalStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.totalStatus.Current = 0;
			this.totalStatus.Location = new System.Drawing.Point(260, 3);
			this.totalStatus.Max = 1;
			this.totalStatus.MinimumSize = new System.Drawing.Size(100, 20);
			this.totalStatus.Name = "totalStatus";
			this.totalStatus.Size = new System.Drawing.Size(139, 20);
			this.totalStatus.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Location = new System.Drawing.Point(0, 26);
			this.label1.MinimumSize = new System.Drawing.Size(0, 2);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(402, 2);
			this.label1.TabIndex = 2;
			// 
			// bottom
			// 
			this.bottom.AutoSize = true;
			this.bottom.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.bottom.ColumnCount = 3;
			this.bottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.bottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.bottom.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.bottom.Controls.Add(this.cancelAllBtn, 2, 0);
			this.bottom.Controls.Add(this.closeBtn, 1, 0);
			this.bottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottom.Location = new System.Drawing.Point(0, 369);
			this.bottom.Name = "bottom";
			this.bottom.RowCount = 1;
			this.bottom.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.bottom.Size = new System.Drawing.Size(402, 34);
			this.bottom.TabIndex = 3;
			// 
			// cancelAllBtn
			// 
			this.cancelAllBtn.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.cancelAllBtn.AutoSize = true;
			this.cancelAllBtn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.cancelAllBtn.Location = new System.Drawing.Point(305, 6);
			this.cancelAllBtn.Margin = new System.Windows.Forms.Padding(6);
			this.cancelAllBtn.Name = "cancelAllBtn";
			this.cancelAllBtn.Size = new System.Drawing.Size(91, 22);
			this.cancelAllBtn.TabIndex = 0;
			this.cancelAllBtn.Text = "すべてキャンセル";
			this.cancelAllBtn.UseVisualStyleBackColor = true;
			this.cancelAllBtn.Click += new System.EventHandler(this.cancelAllBtn_Click);
			// 
			// closeBtn
			// 
			this.closeBtn.Anchor = System.Windows.Forms.AnchorStyles.Right;
			this.closeBtn.AutoSize = true;
			this.closeBtn.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.closeBtn.Location = new System.Drawing.Point(218, 6);
			this.closeBtn.Margin = new System.Windows.Forms.Padding(6);
			this.closeBtn.Name = "closeBtn";
			this.closeBtn.Padding = new System.Windows.Forms.Padding(15, 0, 15, 0);
			this.closeBtn.Size = new System.Drawing.Size(75, 22);
			this.closeBtn.TabIndex = 0;
			this.closeBtn.Text = "閉じる";
			this.closeBtn.UseVisualStyleBackColor = true;
			this.closeBtn.Visible = false;
			this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
			// 
			// label2
			// 
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label2.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.label2.Location = new System.Drawing.Point(0, 367);
			this.label2.MinimumSize = new System.Drawing.Size(0, 2);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(402, 2);
			this.label2.TabIndex = 4;
			// 
			// dlTable
			// 
			this.dlTable.AutoScroll = true;
			this.dlTable.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.dlTable.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dlTable.Location = new System.Drawing.Point(0, 28);
			this.dlTable.Name = "dlTable";
			this.dlTable.Size = new System.Drawing.Size(402, 339);
			this.dlTable.TabIndex = 8;
			// 
			// StormMultiDownloadForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(402, 403);
			this.Controls.Add(this.dlTable);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.bottom);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.upper);
			this.Name = "StormMultiDownloadForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Mivoto - ダウンロード一覧";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.StormMultiForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.StormMultiForm_FormClosed);
			this.Load += new System.EventHandler(this.StormMultiForm_Load);
			this.menu.ResumeLayout(false);
			this.upper.ResumeLayout(false);
			this.bottom.ResumeLayout(false);
			this.bottom.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private ContextMenuStrip menu;
		private ToolStripMenuItem cancelMe;
		private Timer timerUploadStarter;
		private TableLayoutPanel upper;
		private global::UIParts.TotalCountProgressControl totalStatus;
		private Label label1;
		private TableLayoutPanel bottom;
		private Button cancelAllBtn;
		private Label label2;
		private Button closeBtn;
		private ToolStripMenuItem prioitizeMe;
		private ToolStripSeparator toolStripSeparator1;
		private global::UIParts.TopDownStackPanel dlTable;
	}
}
