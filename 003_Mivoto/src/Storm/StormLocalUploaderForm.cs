/*
 * A Windows Forms dialog that lists the files to upload, each with a thumbnail, and lets the user
 * pick a destination folder on the Mivoto server from a tree that loads as it is expanded. Each
 * unloaded node gets a placeholder child that is registered in treeNodeToExplorer. Expanding the
 * parent takes the placeholder out of that map, fetches the real subfolders and puts them in its
 * place. Submitting passes the chosen folder id to onSubmit and closes the form, and a server
 * disconnect closes it as well.
 */
using Autofac;
using Libms2.Model;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using Mivoto.Components;
using Mivoto.Properties;
using Mivoto.Util;
using UIParts;

namespace Mivoto.Storm
{
    public class StormLocalUploaderForm : Form
    {
        private readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly IComponentContext resolver;
        private readonly Action<string> onSubmit;
        private readonly AirbrakeNotifier airbrake;
        private readonly FileThumbnailOf fileThumbnailOf;
        private readonly IEnumerable<string> filePathList;
        private readonly MivotoClient mivotoClient;
        /// <summary>
        /// Holds the placeholder nodes that are still waiting to be loaded, each mapped to its
        /// loader. While a node is a key here, its parent's contents have not been fetched yet.
        /// </summary>
        private Dictionary<TreeNode, Action<TreeNode>> treeNodeToExplorer = new Dictionary<TreeNode, Action<TreeNode>>();
        private TreeNode myFolder;
        private TreeNode projects;

        private System.ComponentModel.IContainer components;
        private Label label2;
        private TreeView folderView;
        private Button cancel;
        private Button submit;
        private FileInfoDisplayControl fileInfoDisplayControl;
        private AutoDisposer autoDisposer;
        private ImageList imageList24;

        public StormLocalUploaderForm(
            IComponentContext resolver,
            MivotoClient mivotoClient,
            IEnumerable<string> filePathList,
            AirbrakeNotifier airbrake,
            Action<string> onSubmit
            )
        {
            this.onSubmit = onSubmit;
            this.airbrake = airbrake;
            fileThumbnailOf = resolver.Resolve<FileThumbnailOf>();
            this.filePathList = filePathList;
            this.mivotoClient = mivotoClient;
            this.resolver = resolver;
            InitializeComponent();
            Icon = Resources.FormIco;
            // The subscription is held by autoDisposer, which belongs to components, so it is
            // released when the form is disposed.
            autoDisposer.Add(Observable.FromEventPattern(
                h => mivotoClient.MivotoDisconn += h,
                h => mivotoClient.MivotoDisconn -= h)
                .Subscribe(_ => Close()));

            foreach (var filePath in filePathList)
            {
                // Each item starts with no icon, and the callback below sets the thumbnail once it
                // has been resolved at size 32.
                var item = fileInfoDisplayControl.AddFileItem(Path.GetFileName(filePath), null);
                fileThumbnailOf.ResolveAsImage(filePath, 32, image => item.SetIcon(image));
            }
        }

        private TreeNode attachLoadingTreeNode(TreeNode parentNode)
        {
            // The placeholder gets the same Name as its parent, and ExploreMivotoServer uses that
            // Name as the folder id to fetch. The parent is returned so that calls can be chained
            // when nodes are created.
            treeNodeToExplorer.Add(parentNode.Nodes.Add(parentNode.Name, strings.NodeIsLoading), ExploreMivotoServer);
            return parentNode;
        }

        private void StormLocalUploaderForm_Load(object sender, EventArgs e)
        {
            myFolder = attachLoadingTreeNode(folderView.Nodes.Add(MivotoClient.MyFolderId, strings.MyFolder, "Home", "Home"));
            projects = attachLoadingTreeNode(folderView.Nodes.Add(MivotoClient.ProjectListId, strings.ProjectList));
        }

        private async void ExploreMivotoServer(TreeNode loadingNode)
        {
            try
            {
                // The placeholder's Name is the parent folder's id. Only entries of type "folder"
                // that the user can upload to are added, with leading dots trimmed from their
                // names, and each one gets its own placeholder. If the call throws, the error is
                // reported and logged, and the placeholder node is left in the tree.
                var folder_nodes = await mivotoClient.GetFolderNodesById(loadingNode.Name);
                var parentItem = loadingNode.Parent;
                foreach (var item in folder_nodes
                    .Where(item => item.type == "folder" && item.my_permissions.canUpload))
                {
                    attachLoadingTreeNode(parentItem.Nodes.Add(item.id, item.name.TrimStart('.')));
                }
                loadingNode.Remove();
            }
            catch (Exception exc)
            {
                airbrake.Notify(exc, null, Severity.Warning);
                log.Warn(exc, "フォルダーの中のフォルダーを列挙中にエラー発生。");
            }
        }

        private void folderView_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Only the first registered placeholder among the children is handled, after which the
            // method returns.
            foreach (TreeNode child in e.Node.Nodes)
            {
                if (treeNodeToExplorer.TryGetValue(child, out var action))
                {
                    treeNodeToExplorer.Remove(child); // 二重に列挙しないようにとりあえず削除しておく。
                    action(child);
                    return;
                }
            }
        }

        private void cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void submit_Click(object sender, EventArgs e)
        {
            var folderId = folderView.SelectedNode.Name;
            // The root My Folder node is passed on as MyFolderIdForStorm. Every other node's id is
            // passed on as it is.
            if (folderId == MivotoClient.MyFolderId) folderId = MivotoClient.MyFolderIdForStorm;
            onSubmit?.Invoke(folderId);
            this.Close();
        }

        private void folderView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Submit stays disabled for the project-list root and for any "loading" placeholder.
            // For example, selecting My Folder's placeholder before it has loaded leaves the
            // button disabled.
            submit.Enabled = e.Node != null
                && e.Node.Name != MivotoClient.ProjectListId
                && !treeNodeToExplorer.ContainsKey(e.Node);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components also releases imageList24 and autoDisposer, along with its
            // subscription.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The submit button starts disabled and is enabled only by folderView_AfterSelect. Because
        /// AcceptButton and CancelButton are set, Enter and Esc trigger submit and cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StormLocalUploaderForm));
            this.label2 = new Label();
            this.folderView = new TreeView();
            this.imageList24 = new ImageList(this.components);
            this.cancel = new Button();
            this.submit = new Button();
            this.fileInfoDisplayControl = new FileInfoDisplayControl();
            this.autoDisposer = new AutoDisposer(this.components);
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 83);
            this.label2.Name = "label2";
            this.label2.Size = new Size(199, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "アップロード先のフォルダを選択してください";
            // 
            // folderView
            // 
            this.folderView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.folderView.ImageIndex = 0;
            this.folderView.ImageList = this.imageList24;
            this.folderView.Location = new Point(12, 98);
            this.folderView.Name = "folderView";
            this.folderView.SelectedImageIndex = 0;
            this.folderView.Size = new Size(446, 269);
            this.folderView.TabIndex = 1;
            this.folderView.AfterExpand += new TreeViewEventHandler(this.folderView_AfterExpand);
            this.folderView.AfterSelect += new TreeViewEventHandler(this.folderView_AfterSelect);
            // 
            // imageList24
            // 
            this.imageList24.ImageStream = (ImageListStreamer)resources.GetObject("imageList24.ImageStream");
            this.imageList24.TransparentColor = Color.Transparent;
            this.imageList24.Images.SetKeyName(0, "Folder");
            this.imageList24.Images.SetKeyName(1, "Home");
            // 
            // cancel
            // 
            this.cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancel.DialogResult = DialogResult.Cancel;
            this.cancel.Location = new Point(302, 373);
            this.cancel.Name = "cancel";
            this.cancel.Size = new Size(75, 23);
            this.cancel.TabIndex = 2;
            this.cancel.Text = "キャンセル";
            this.cancel.UseVisualStyleBackColor = true;
            this.cancel.Click += new EventHandler(this.cancel_Click);
            // 
            // submit
            // 
            this.submit.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.submit.DialogResult = DialogResult.OK;
            this.submit.Enabled = false;
            this.submit.Location = new Point(383, 373);
            this.submit.Name = "submit";
            this.submit.Size = new Size(75, 23);
            this.submit.TabIndex = 3;
            this.submit.Text = "選択";
            this.submit.UseVisualStyleBackColor = true;
            this.submit.Click += new EventHandler(this.submit_Click);
            // 
            // fileInfoDisplayControl
            // 
            this.fileInfoDisplayControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.fileInfoDisplayControl.Location = new Point(12, 12);
            this.fileInfoDisplayControl.MinimumSize = new Size(200, 56);
            this.fileInfoDisplayControl.Name = "fileInfoDisplayControl";
            this.fileInfoDisplayControl.Size = new Size(446, 56);
            this.fileInfoDisplayControl.TabIndex = 5;
            // 
            // StormLocalUploaderForm
            // 
            this.AcceptButton = this.submit;
            this.AutoScaleMode = AutoScaleMode.None;
            this.CancelButton = this.cancel;
            this.ClientSize = new Size(470, 410);
            this.Controls.Add(this.fileInfoDisplayControl);
            this.Controls.Add(this.submit);
            this.Controls.Add(this.cancel);
            this.Controls.Add(this.folderView);
            this.Controls.Add(this.label2);
            this.Name = "StormLocalUploaderForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "アップロード";
            this.Load += new EventHandler(this.StormLocalUploaderForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
