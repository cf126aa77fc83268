namespace Mivoto
{
    partial class MetadataForm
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MetadataForm));
            this.lFilename = new System.Windows.Forms.Label();
            this.lTags = new System.Windows.Forms.Label();
            this.lProp = new System.Windows.Forms.Label();
            this.pbFileicon = new System.Windows.Forms.PictureBox();
            this.lCreator = new System.Windows.Forms.Label();
            this.bDetail = new System.Windows.Forms.Button();
            this.panelProps = new UIParts.FlickerlessNoLayoutPanel();
            this.bCancel = new System.Windows.Forms.Button();
            this.bSave = new System.Windows.Forms.Button();
            this.bwFetch = new System.ComponentModel.BackgroundWorker();
            this.tlpContainer = new System.Windows.Forms.TableLayoutPanel();
            this.tbNewTag = new System.Windows.Forms.TextBox();
            this.tlpTags = new System.Windows.Forms.TableLayoutPanel();
            this.bTagTemplate = new System.Windows.Forms.Button();
            this.bwSave = new System.ComponentModel.BackgroundWorker();
            this.pMetadata = new System.Windows.Forms.Panel();
            this.lTagsReadOnly = new System.Windows.Forms.Label();
            this.bClose = new System.Windows.Forms.Button();
            this.lAsViewer = new System.Windows.Forms.Label();
            this.pbWorking = new System.Windows.Forms.PictureBox();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.autoDisposer = new Mivoto.Components.AutoDisposer();
            ((System.ComponentModel.ISupportInitialize)(this.pbFileicon)).BeginInit();
            this.tlpContainer.SuspendLayout();
            this.pMetadata.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWorking)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // lFilename
            // 
            resources.ApplyResources(this.lFilename, "lFilename");
            this.lFilename.Name = "lFilename";
            // 
            // lTags
            // 
            resources.ApplyResources(this.lTags, "lTags");
            this.lTags.Name = "lTags";
            // 
            // lProp
            // 
            resources.ApplyResources(this.lProp, "lProp");
            this.lProp.Name = "lProp";
            // 
            // pbFileicon
            // 
            resources.ApplyResources(this.pbFileicon, "pbFileicon");
            this.pbFileicon.Name = "pbFileicon";
            this.pbFileicon.TabStop = false;
            // 
            // lCreator
            // 
            resources.ApplyResources(this.lCreator, "lCreator");
            this.lCreator.Name = "lCreator";
            // 
            // bDetail
            // 
            resources.ApplyResources(this.bDetail, "bDetail");
            this.bDetail.Name = "bDetail";
            this.bDetail.UseVisualStyleBackColor = true;
            this.bDetail.Click += new System.EventHandler(this.bDetail_Click);
            // 
            // panelProps
            // 
            resources.ApplyResources(this.panelProps, "panelProps");
            this.panelProps.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panelProps.Name = "panelProps";
            this.panelProps.Resize += new System.EventHandler(this.tlpProps_Resize);
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // bSave
            // 
            resources.ApplyResources(this.bSave, "bSave");
            this.bSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bSave.Name = "bSave";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // bwFetch
            // 
            this.bwFetch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwFetch_DoWork);
            this.bwFetch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwFetch_RunWorkerCompleted);
            // 
            // tlpContainer
            // 
            resources.ApplyResources(this.tlpContainer, "tlpContainer");
            this.tlpContainer.Controls.Add(this.tbNewTag, 1, 0);
            this.tlpContainer.Controls.Add(this.tlpTags, 0, 0);
            this.tlpContainer.Name = "tlpContainer";
            // 
            // tbNewTag
            // 
            resources.ApplyResources(this.tbNewTag, "tbNewTag");
            this.tbNewTag.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbNewTag.Name = "tbNewTag";
            this.tbNewTag.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbNewTag_KeyDown);
            this.tbNewTag.Leave += new System.EventHandler(this.tbNewTag_Leave);
            // 
            // tlpTags
            // 
            resources.ApplyResources(this.tlpTags, "tlpTags");
            this.tlpTags.Name = "tlpTags";
            // 
            // bTagTemplate
            // 
            this.bTagTemplate.BackColor = System.Drawing.Color.FromArgb(211, 231, 250);
            this.bTagTemplate.ForeColor = System.Drawing.Color.Black;
            resources.ApplyResources(this.bTagTemplate, "bTagTemplate");
            this.bTagTemplate.Name = "bTagTemplate";
            this.bTagTemplate.UseVisualStyleBackColor = false;
            // 
            // bwSave
            // 
            this.bwSave.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwSave_DoWork);
            this.bwSave.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bwSave_RunWorkerCompleted);
            // 
            // pMetadata
            // 
            this.pMetadata.Controls.Add(this.lTagsReadOnly);
            this.pMetadata.Controls.Add(this.bClose);
            this.pMetadata.Controls.Add(this.lAsViewer);
            this.pMetadata.Controls.Add(this.pbFileicon);
            this.pMetadata.Controls.Add(this.bTagTemplate);
            this.pMetadata.Controls.Add(this.lFilename);
            this.pMetadata.Controls.Add(this.tlpContainer);
            this.pMetadata.Controls.Add(this.lTags);
            this.pMetadata.Controls.Add(this.bSave);
            this.pMetadata.Controls.Add(this.lProp);
            this.pMetadata.Controls.Add(this.bCancel);
            this.pMetadata.Controls.Add(this.lCreator);
            this.pMetadata.Controls.Add(this.panelProps);
            this.pMetadata.Controls.Add(this.bDetail);
            resources.ApplyResources(this.pMetadata, "pMetadata");
            this.pMetadata.Name = "pMetadata";
            // 
            // lTagsReadOnly
            // 
            resources.ApplyResources(this.lTagsReadOnly, "lTagsReadOnly");
            this.lTagsReadOnly.Name = "lTagsReadOnly";
            // 
            // bClose
            // 
            resources.ApplyResources(this.bClose, "bClose");
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bClose.Name = "bClose";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // lAsViewer
            // 
            resources.ApplyResources(this.lAsViewer, "lAsViewer");
            this.lAsViewer.Name = "lAsViewer";
            // 
            // pbWorking
            // 
            resources.ApplyResources(this.pbWorking, "pbWorking");
            this.pbWorking.Image = global::Mivoto.Properties.Resources.Processing;
            this.pbWorking.Name = "pbWorking";
            this.pbWorking.TabStop = false;
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // MetadataForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pMetadata);
            this.Controls.Add(this.pbWorking);
            this.Name = "MetadataForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MetadataForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MetadataForm_FormClosed);
            this.Load += new System.EventHandler(this.MetadataForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbFileicon)).EndInit();
            this.tlpContainer.ResumeLayout(false);
            this.tlpContainer.PerformLayout();
            this.pMetadata.ResumeLayout(false);
            this.pMetadata.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbWorking)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label lFilename;
        private System.Windows.Forms.Label lTags;
        private System.Windows.Forms.Label lProp;
        private System.Windows.Forms.PictureBox pbFileicon;
        private System.Windows.Forms.Label lCreator;
        private System.Windows.Forms.Button bDetail;
        private UIParts.FlickerlessNoLayoutPanel panelProps;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Button bSave;
        private System.ComponentModel.BackgroundWorker bwFetch;
        private System.Windows.Forms.TableLayoutPanel tlpContainer;
        private System.Windows.Forms.TableLayoutPanel tlpTags;
        private System.Windows.Forms.TextBox tbNewTag;
        private System.Windows.Forms.Button bTagTemplate;
        private System.ComponentModel.BackgroundWorker bwSave;
        private System.Windows.Forms.Panel pMetadata;
        private System.Windows.Forms.PictureBox pbWorking;
        private System.Windows.Forms.Label lAsViewer;
        private System.Windows.Forms.Button bClose;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Label lTagsReadOnly;
        private Mivoto.Components.AutoDisposer autoDisposer;
    }
}
