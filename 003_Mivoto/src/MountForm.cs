/*
 * Lists the signed-in user's home folder, every project and the quick-access projects in a tree,
 * shows the members of the selected project grouped by role, and mounts the selected project when
 * Connect is pressed. The constructor hooks client events and the drive-letter binding. Load reads
 * the saved auto-mount options and calls RefreshProjectList, which starts five retried server
 * requests and merges their results on the UI thread into projectItemList and a user-to-group
 * lookup. FilterProjectList turns projectItemList and the search text into tree nodes. Selecting a
 * node calls UpdateMemberList, which binds that mount's auto-mount option and fills the member
 * list, loading avatars asynchronously. The options are saved when the form closes.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using CGUt = CircleIconGenerator.Util;
using Mivoto.Components;
using Mivoto.EventArgClasses;
using Mivoto.Extensions;
using Mivoto.Models;
using Mivoto.Properties;
using Mivoto.Util;
using Libms2;
using Libms2.Model;
using LibSync;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using Stateless;
using Stateless.Graph;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Shell;
using UIParts;
// Libms2 has older UserEntry and GroupEntry classes of its own; the form means the models'.
using UserEntry = Libms2.Model.UserEntry;
using GroupEntry = Libms2.Model.GroupEntry;

namespace Mivoto {
    public class MountForm : Form {
        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Loaded in Load, looked up by host and mount key for each selected project, and saved in
        /// FormClosing only when non-null, so a form closed before Load reads them saves nothing.
        /// </summary>
        private Mivoto.Models.AutoMountOptions autoMountOptions;
        private readonly MivotoClient client;
        /// <summary>
        /// Backing field for Mount; the setter also updates IsWip, so assign through Mount rather
        /// than here.
        /// </summary>
        private MivotoMount jm;
        /// <summary>
        /// Avatar callbacks queue their ListView updates through this; Load registers it with
        /// autoDisposer, and the callbacks check IsDisposed before queueing.
        /// </summary>
        private readonly RelaxActionRun relaxRun = new RelaxActionRun();
        /// <summary>
        /// Starts as Loading so the first FilterProjectList shows the loading panel instead of an
        /// empty tree.
        /// </summary>
        private MountForm.Mode mode = MountForm.Mode.Loading;
        /// <summary>
        /// Flat list in tree order, with an indent per item; replaced whole on success and cleared
        /// on failure.
        /// </summary>
        private List<ProjectItem> projectItemList = new List<ProjectItem>();
        /// <summary>
        /// Until users and groups have arrived, every lookup returns null, so members are shown
        /// without a group.
        /// </summary>
        private Func<string, GroupEntry> lookupEnterpriseFromUserId = (userId) => null;
        /// <summary>
        /// List items still waiting for their avatar; cleared at the start of each member-list
        /// rebuild so late callbacks no longer target removed items.
        /// </summary>
        private List<AvatarPending> avatarPendings = new List<AvatarPending>();

        /// <summary>
        /// Kept and shown again until it is disposed, then resolved anew from the container.
        /// </summary>
        private MountWayForm preferencesForm;
        private readonly Autofac.IComponentContext container;
        /// <summary>
        /// Called once per About click, so each dialog is a new instance.
        /// </summary>
        private readonly Func<AboutForm> _newAboutForm;

        public MountForm(
            Autofac.IComponentContext container,
            Sharpbrake.Client.AirbrakeNotifier airbrake,
            MivotoClient client,
            AvatarResolver avatarCache,
            Func<AboutForm> newAboutForm
        ) {
            this._newAboutForm = newAboutForm;
            InitializeComponent();
            this.container = container;
            this.airbrake = airbrake;
            this.client = client;
            // Both handlers are removed again when the form is disposed, so the client's events
            // stop reaching this form after that.
            client.MountProgress += this.jc_MountProgress;
            client.SpaceUpdated += this.jc_SpaceUpdated;
            this.Disposed += (a, b) => {
                client.MountProgress -= this.jc_MountProgress;
                client.SpaceUpdated -= this.jc_SpaceUpdated;
            };
            this.avatarCache = avatarCache;
            this.Icon = Mivoto.Properties.Resources.FormIco;
            // Key "x" is the placeholder face that every member item starts with until its own
            // avatar is in ilFace.
            this.ilFace.Images.Add("x", CGUt.Thru(itemListView.BackColor, Mivoto.Properties.Resources.account));

            /// - [vb.net - Binding a form field to parent fields - Stack Overflow](https://stackoverflow.com/a/5529049 "vb.net - Binding a form field to parent fields - Stack Overflow")
            /// - [c# - How do I bind different parts of a single object to different controls? - Stack Overflow](https://stackoverflow.com/a/8654855 "c# - How do I bind different parts of a single object to different controls? - Stack Overflow")
            autoMountOptionView.DataSource = new Models.AutoMountOption();
            // The binding follows whatever object autoMountOptionView currently holds;
            // UpdateMemberListInner swaps its DataSource per selected mount, so the checkbox
            // always edits the selected mount's option.
            checkBoxAutoConnect.DataBindings.Add("Checked", autoMountOptionView, "AutoConnect");
            // The colon is added for display only; the stored drive letter stays bare, e.g. "E"
            // shows as "E:". The menu sets the letter: the button's text is never written back
            // (Mono would write it back, colon and all, whenever the form validates).
            buttonDriveLetter.DataBindings.Add("Text", autoMountOptionView, "DriveLetter", false, DataSourceUpdateMode.Never).Format += (sender, e) => {
                e.Value = e.Value?.ToString() + ":";
            };
            // One entry per letter from D to Z (23 entries). Clicking "F:" stores the bare "F" in
            // the current option, and the button then shows it as "F:" through the Format handler
            // above.
            driveLetterMenu.Items.AddRange(
                "DEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray().Select(letter => new ToolStripMenuItem(letter.ToString() + ":", null, (a, b) => {
                    // autoMountOption is the binding source's current object, so this writes to
                    // the selected mount's option, not to a shared one.
                    autoMountOption.DriveLetter = (letter.ToString() ?? "");
                })).ToArray()
            );

            projectTree.Font = projectTree.Font.UIBy();
            lProj.Font = lProj.Font.UIBy();
            lProjStat.Font = lProjStat.Font.UIBy();
            itemListView.Font = itemListView.Font.UIBy();
            // The subscription is held by autoDisposer, so it ends when that component is disposed
            // with the form.
            autoDisposer.Add(
                Observable.FromEventPattern(h => client.MivotoDisconn += h.Invoke, h => client.MivotoDisconn -= h.Invoke)
                    .Subscribe(_ => {
                        Close();
                    })
            );
            // Any request for native-app authentication closes this form in the same way as a
            // disconnect.
            autoDisposer.Add(
                Observable.FromEventPattern<RunNativeAppAuthEventArgs>(h => client.RunNativeAppAuth += h.Invoke, h => client.RunNativeAppAuth -= h.Invoke)
                    .Subscribe(_ => {
                        Close();
                    })
            );
        }

        /// <summary>
        /// Cast of the binding source's current object, which is the option that the checkbox and
        /// the drive-letter button are bound to.
        /// </summary>
        AutoMountOption autoMountOption => (AutoMountOption) autoMountOptionView.Current;

        /// <summary>
        /// Rebuilding the member list refreshes the size and usage figures shown for the selected
        /// project.
        /// </summary>
        private void jc_SpaceUpdated(object sender, EventArgs e) => UpdateMemberList();

        /// <summary>
        /// Intermediate progress reports are ignored; only the final one re-enables Connect and, on
        /// error, logs it and tells the user.
        /// </summary>
        private void jc_MountProgress(object sender, MivotoClient.MountProgressEventArgs e) {
            if(e.Wip) return;

            // Setting IsWip to false enables bConnect again, undoing the disable done by the Mount
            // setter.
            this.IsWip = false;
            if(e.Error != null) {
                Logger.Error("マウント中にエラーが発生しました: " + e.Error);
                this.TryShowMessageBox(String.Format(strings.ErrProjConn, e.Error.Message), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Assigning a non-null mount disables Connect until jc_MountProgress receives the final
        /// report; assigning null enables it.
        /// </summary>
        private MivotoMount Mount {
            set {
                this.jm = value;
                this.IsWip = this.jm != null;
            }
            get => this.jm;
        }

        private void MountForm_Load(object sender, EventArgs e) {
            // When mounting is not allowed the form closes before any options load or request
            // starts.
            if(!this.client.mountAllowed) {
                this.Close();
                return;
            }

            AnalyticsShim.TrackEvent("Open projects");
            doCrash.Visible = false;
            // Reads the saved options if present, otherwise starts from defaults; they are written
            // back in MountForm_FormClosing.
            this.autoMountOptions = PSt.LoadJsonOrCreateDefault<Mivoto.Models.AutoMountOptions>("AutoMountOptions");

            // Clears the right pane so nothing from the designer shows before a project is
            // selected.
            this.SelectedProjectShowsNothing();
            try {
                // A failure to apply the theme is only reported as a warning and logged; the form
                // carries on with the default look.
                SetWindowTheme(itemListView.Handle, "explorer", null);
            } catch(Exception ex) {
                airbrake.NotifyAsync(ex, null, Sharpbrake.Client.Model.Severity.Warning);
                Logger.Error("SetWindowTheme失敗: " + ex.ToString());
            }
            // Sizes the member column once, since the size handler has not yet run for the themed
            // list.
            itemListView_SizeChanged(itemListView, e);
            try {
                SetWindowTheme(projectTree.Handle, "explorer", null);
            } catch(Exception ex) {
                airbrake.NotifyAsync(ex, null, Sharpbrake.Client.Model.Severity.Warning);
                Logger.Error("SetWindowTheme失敗: " + ex.ToString());
            }

            // "open" and "close" are swapped by the expand and collapse handlers; the three black
            // icons are the imageKey values that ProjectItemsFrom assigns.
            projectImageList.Images.Add("empty", Resources.empty);
            projectImageList.Images.Add("open", Resources.CollapseChevronDown_36);
            projectImageList.Images.Add("close", Resources.ExpandChevronRight_36);

            projectImageList.Images.Add("homeBlack", Resources.home);
            projectImageList.Images.Add("projectBlack", Resources.project);
            projectImageList.Images.Add("archiveBlack", Resources.archive);

            // Runs after the image keys are added because the tree nodes it creates refer to them
            // by key.
            this.RefreshProjectList();

            // Adds one jump-list task that starts the program with the "/search" argument.
            new JumpList() {
                JumpItems = {
                        new JumpTask {
                            Title = strings.SearchMivoto,
                            Description= strings.SearchMivotoDesc,
                            Arguments = "/search",
                        },
                    }
            }.Apply();

            teamInfoToolStripDropDownButton.ToolTipText = client.Enterprise.name;
            // The button shows at most about 20 characters of the team name; the full name is in
            // the tooltip.
            teamInfoToolStripDropDownButton.Text = client.Enterprise.name.Ellipsis(20);
            // The leading spaces indent the values under their caption items in the drop-down.
            teamAccounMenuItem.Text = "    " + client.Enterprise.account;
            teamNameMenuItem.Text = "     " + client.Enterprise.name;

            accountDropDownButton.ToolTipText = client.Login;
            accountNameMenuItem.Text = String.Format(strings.ConnectedTo, client.Login);
            accountDomainMenuItem.Text = client.Host;
            // relaxRun is disposed together with autoDisposer, which is what the avatar callbacks
            // check before queueing work.
            autoDisposer.AddThis(relaxRun);
        }

        private void UpdateMyAvatar(UserEntry me) {
            // A missing avatar URL is passed as an empty string; the callback puts a circular copy
            // of the picture on the account button.
            avatarCache.Resolve(client, me.avatar_url ?? "", (state, ev) => {
                accountDropDownButton.Image = CGUt.Circle3(ev.Pic);
            });
        }

        /// <summary>
        /// Reports the error, empties the list and sets Failed, so FilterProjectList shows the
        /// load-failed panel and hides the tree.
        /// </summary>
        private void UpdateProjectListFailed(Exception ex) {
            airbrake.Notify(ex);
            Logger.Debug(ex, "プロジェクト一覧の更新に失敗しました。");
            projectItemList.Clear();
            mode = Mode.Failed;
            this.FilterProjectList();
        }

        /// <summary>
        /// Replaces the whole list and switches to Loaded, so the tree is rebuilt with the current
        /// search text applied.
        /// </summary>
        private void UpdateProjectList(ProjectItem[] items) {
            projectItemList.Clear();
            projectItemList.AddRange(items);
            mode = Mode.Loaded;
            this.FilterProjectList();
        }

        /// <summary>
        /// Rebuilds the tree from projectItemList. With an empty keyword every item is kept,
        /// including home and headers; otherwise only searchable items, which are the project
        /// entries under the project-list header, and only those whose label matches. Items at the
        /// first match's indent become root nodes, and deeper items are added under the last root.
        /// With no keyword, home and both headers become roots and the projects hang under their
        /// header. With a keyword, every match is at indent 1, so each becomes a root of a flat
        /// list.
        /// </summary>
        private void FilterProjectList() {
            var keyword = searchBox.Text;
            var hitTest = new KeywordsHitTest(keyword);

            var matches = this.projectItemList
                .Where(one => string.IsNullOrEmpty(keyword) || (one.searchable && hitTest.IsMatch(one.label)))
                .ToArray();

            projectTree.Nodes.Clear();
            // Exactly one of the failed or loading panels can be visible here, depending on mode.
            projectLoadFailedPanel.Visible = mode == Mode.Failed;
            projectLoadingPanel.Visible = mode == Mode.Loading;

            // While loading or after a failure the tree stays hidden and empty, and the right pane
            // is left as it was.
            if(mode != Mode.Loaded) {
                projectTree.Hide();
                return;
            }

            if(matches.Any()) {
                var indentOfHome = matches.First().indent;
                TreeNode treeRoot = null;
                var expandTarget = new List<TreeNode>();
                foreach(var projView in matches) {
                    TreeNode node;
                    if(projView.indent == indentOfHome) {
                        node = treeRoot = projectTree.Nodes.Add(projView.label);
                    } else {
                        node = treeRoot.Nodes.Add(projView.label);
                        // A node that receives a child gets the collapsed chevron; expanding it
                        // later swaps in "open" through projectTree_AfterExpand.
                        node.Parent.ImageKey = node.Parent.SelectedImageKey = "close";
                    }

                    node.SelectedImageKey = node.ImageKey = projView.imageKey;
                    node.Tag = projView;
                    // Expansion waits until every node is added, because a node expanded before
                    // its children exist would show nothing; only the quick-access header sets
                    // expand.
                    if(projView.expand) {
                        expandTarget.Add(node);
                    }
                }
                foreach(var treeNode in expandTarget) {
                    treeNode.Expand();
                }
            }

            // Selecting the top node raises AfterSelect, which fills the right pane for it.
            if(projectTree.Nodes.Count >= 1) {
                projectTree.SelectedNode = projectTree.TopNode;
                projectTree.Show();
                projectNotFoundPanel.Hide();
            } else {
                // No matching node: the right pane is cleared and the not-found panel replaces the
                // tree.
                this.SelectedProjectShowsNothing();
                projectTree.Hide();
                projectNotFoundPanel.Show();
            }
        }

        /// <summary>
        /// Each request is a published observable, so the avatar, project-list and lookup
        /// subscribers share one call per request instead of each starting its own. Every call is
        /// wrapped in AutoRetry.
        /// </summary>
        private void RefreshProjectList() {
            var meSub = Observable
                .FromAsync(() => this.client.GetUsersMeAsync())
                .AutoRetry()
                .Publish();
            var groupsSub = Observable
                .FromAsync(() => this.client.GetGroupsAsync(null))
                .AutoRetry()
                .Publish();
            var usersSub = Observable
                .FromAsync(() => this.client.GetUsersAsync())
                .AutoRetry()
                .Publish();
            var quickAccessSub = Observable
                .FromAsync(() => this.client.GetQuickAccess())
                .AutoRetry()
                .Publish();
            var allProjectsSub = Observable
                .FromAsync(() => this.client.GetAllProjects())
                .AutoRetry()
                .Publish();

            // The connections are held by autoDisposer, so disposing the form also disposes the
            // running requests.
            autoDisposer.AddThis(meSub.Connect()).AddThis(groupsSub.Connect()).AddThis(usersSub.Connect()).AddThis(quickAccessSub.Connect()).AddThis(allProjectsSub.Connect());

            // Errors here are ignored, because the same request also feeds the project-list
            // subscription, which reports failures.
            autoDisposer.AddThis(
                meSub.ObserveOn(SynchronizationContext.Current)
                    .Subscribe(this.UpdateMyAvatar, ex => { /* ここはそんなに細かく報告しない */ })
            );

            // CombineLatest emits only after the user, quick-access and all-projects requests have
            // each produced a value; an error in any of them goes to UpdateProjectListFailed.
            autoDisposer.AddThis(
                meSub.CombineLatest(quickAccessSub, allProjectsSub, ProjectItemsFrom)
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(this.UpdateProjectList, this.UpdateProjectListFailed)
            );

            // Maps each user id to the first group whose id equals the user's group_id. For
            // example, a user with group_id g2 and groups [g1, g2] maps to g2; users with no
            // matching group are absent, and the lookup returns null for them.
            autoDisposer.AddThis(
                usersSub.CombineLatest(groupsSub, (users, groups) => {
                    var userIdToGroupDict = new SortedDictionary<string, GroupEntry>();
                    foreach(var user in users) {
                        foreach(var group in groups) {
                            if(user.group_id == group.id) {
                                userIdToGroupDict[user.id] = group;
                                break;
                            }
                        }
                    }
                    return (Func<string, GroupEntry>) (_userId => userIdToGroupDict.TryGetValue(_userId, out var group) ? group : null);
                })
                    .ObserveOn(SynchronizationContext.Current)
                    .Subscribe(func => {
                        // The lookup is replaced before the rebuild so the member list immediately
                        // shows group names and icons.
                        lookupEnterpriseFromUserId = func;
                        UpdateMemberList();
                    }, ex => {
                        Logger.Warn(ex, "lookupEnterpriseFromUserId の構築に失敗しました。");
                    })
            );

            // Shows the loading panel until one of the subscriptions above calls UpdateProjectList
            // or UpdateProjectListFailed.
            mode = MountForm.Mode.Loading;
            this.FilterProjectList();
        }

        /// <summary>
        /// Builds the flat list that FilterProjectList turns into a tree. The order is home
        /// (skipped for visitors), the project-list header, all projects at indent 1, then the
        /// expanded quick-access header and its projects ordered by my_rank. Headers have no
        /// mivotoMount, so selecting one shows an empty panel.
        /// </summary>
        private ProjectItem[] ProjectItemsFrom(UserEntry me, ChildrenResponse quickAccess, ChildrenResponse allProjects) {
            var list = new List<ProjectItem>();
            // Only the mounts marked as home are taken from the user's own mount list.
            var myHomes = client.GetMountListFrom(me).Where(one => one.MountInfo.IsHome);

            // Volumes from every quick-access entry are flattened and sorted by my_rank before
            // being turned into mounts, which fixes their order under the header.
            var quickAccessMounts =
                client.GetMountListFrom(quickAccess.entries.SelectMany(item => item.volumes).OrderBy(volume => volume.my_rank).ToArray());

            var allProjectMounts = client.GetMountListFrom(allProjects.entries.SelectMany(item => item.volumes).ToArray());

            // For visitors the list starts directly with the project-list header.
            if(!this.client.IsVisitor) {
                list.AddRange(myHomes.Select(mivotoMount => new ProjectItem() {
                    imageKey = "homeBlack",
                    label = strings.MyFolder,
                    mivotoMount = mivotoMount,
                    indent = 0
                }));
            }
            list.Add(new ProjectItem() {
                label = strings.ProjectList,
                indent = 0,
            });
            // Only these entries are searchable, so a keyword search shows neither home nor any
            // quick-access entry.
            list.AddRange(allProjectMounts.Select(mivotoMount => new ProjectItem() {
                imageKey = (mivotoMount.IsArchive ? "archiveBlack" : "projectBlack"),
                label = mivotoMount.ProjectDisp,
                mivotoMount = mivotoMount,
                indent = 1,
                searchable = true
            }));

            list.Add(new ProjectItem() {
                label = strings.QuickAccessList,
                indent = 0,
                expand = true,
            });
            list.AddRange(
                quickAccessMounts.Select(
                    mivotoMount => new ProjectItem() {
                        imageKey = (mivotoMount?.IsArchive == true ? "archiveBlack" : "projectBlack"),
                        label = mivotoMount.ProjectDisp,
                        indent = 1,
                        mivotoMount = mivotoMount
                    })
            );

            return list.ToArray();
        }

        /// <summary>
        /// Keeps the single member column as wide as the list's client area.
        /// </summary>
        private void itemListView_SizeChanged(object sender, EventArgs e) {
            chMember.Width = itemListView.ClientSize.Width;
        }

        /// <summary>
        /// Any exception while building the pane is reported as a warning and logged, and the error
        /// label is shown instead of the list.
        /// </summary>
        private void UpdateMemberList() {
            try {
                UpdateMemberListInner();
            } catch(Exception ex) {
                airbrake.NotifyAsync(new Exception("UpdateMemberListInner でエラーが発生しました", ex), null, Sharpbrake.Client.Model.Severity.Warning);
                Logger.Warn(ex, "UpdateMemberListInner でエラーが発生しました: " + ex);
                SelectedProjectHasError();
            }
        }

        private void UpdateMemberListInner() {
            // Cleared before anything else so avatar callbacks from the previous selection find no
            // pending items of their own.
            avatarPendings.Clear();
            var treeViewItem = projectTree.SelectedNode;
            if(treeViewItem == null) {
                SelectedProjectShowsNothing();
                return;
            }
            var projView = treeViewItem.Tag as ProjectItem;
            if(projView != null) {
                var jm = projView.mivotoMount;
                // Header nodes carry no mount, so selecting one shows an empty pane with Connect
                // disabled.
                if(jm == null) {
                    SelectedProjectShowsNothing();
                    return;
                }
                // The checkbox and drive-letter button now edit the option stored under this host
                // and mount key.
                autoMountOptionView.DataSource = autoMountOptions[client.Host, jm.MountKey];

                // Home shows the picture in place of a member list, and Connect is always enabled
                // for it.
                if(jm.MountInfo.IsHome) {
                    lProj.Text = strings.MyFolder;
                    lProjStat.Text = "\n\n";

                    pbHome.Show();
                    itemListView.Hide();
                    labelMemberListError.Hide();

                    bConnect.Enabled = true;
                    bConnect.Tag = jm;
                    return;
                }

                bool connectAllowed = jm.ConnectAllowed;
                lProj.Text = jm.MountInfo.Name;
                // One of four formats is chosen by whether the volume has a size and whether
                // connecting is allowed. The arguments are the size limit (0 when unknown), the
                // used rate and the user count.
                lProjStat.Text = string.Format(
                    jm.HasVolumeSize ?
                        (connectAllowed ? strings.ProjStat : strings.ProjStatNo) :
                        (connectAllowed ? strings.ProjStatLimitless : strings.ProjStatLimitlessNo),
                    GoodNumber.Format(jm.VolSizeLimit ?? 0),
                    jm.UsedRate,
                    jm.VolumeUsersCount);

                // Connect follows ConnectAllowed; Tag carries the mount that bConnect_Click will
                // use.
                bConnect.Enabled = connectAllowed;
                bConnect.Tag = jm;

                itemListView.Show();

                pbHome.Hide();
                labelMemberListError.Hide();

                // The items go before the groups: Mono's ListView lays out the old items as groups change.
                itemListView.Items.Clear();
                itemListView.Groups.Clear();

                // Groups come from the roleNames resources for the current UI culture, ordered
                // strongest role first; keys not listed in RoleNameSortByStrength get index -1 and
                // sort before every known role.
                var dict = roleNames.ResourceManager.GetResourceSet(CultureInfo.CurrentUICulture, true, true).Cast<DictionaryEntry>()
                    .OrderBy(entry => $"{entry.Key}", RoleNameSortByStrength.Instance);

                foreach(var dictEntry in dict) {
                    // The group key is the resource key, which the loop below matches against each
                    // member's role.
                    itemListView.Groups.Add(dictEntry.Key?.ToString() ?? "", dictEntry.Value?.ToString() ?? "");
                }

                var volData = jm.VolumeEntry;

                // Members are ordered by id; a member whose role has no matching group is skipped.
                foreach(var volumeUser in volData?.GetVolumeUsers().OrderBy(volumeUser => volumeUser.id)) {
                    var group = itemListView.Groups[volumeUser.role];
                    if(group == null)
                        continue;

                    // The with_sama setting chooses between two name formats for every member in
                    // the list.
                    var item = new ListViewItem(
                        client.Enterprise.settings.entire.with_sama ? string.Format(strings.ProjUserEsq, volumeUser.user?.name) : string.Format(strings.ProjUserNormal, volumeUser.user?.name)
                    ) {
                        Group = group,
                        ImageKey = "x",
                        Name = Guid.NewGuid().ToString("N"),
                        Tag = (volumeUser.id.ToString() ?? ""),
                    };

                    var AvatarUrl = volumeUser.user?.avatar_url;

                    // When the member has a group and group icons are enabled, the group's common
                    // name becomes the bold main text, the member's name moves to a normally
                    // styled sub-item, and the group icon replaces the avatar.
                    var primaryGroup = lookupEnterpriseFromUserId(volumeUser.user_id);
                    if(primaryGroup != null && client.Enterprise.settings.entire.show_group_icon) {
                        AvatarUrl = client.GetGroupIconUrl(primaryGroup.id);
                        item.SubItems.Add(item.Text);
                        item.Text = primaryGroup.common_name;
                        item.ForeColor = Color.FromArgb(0x3E, 0x5A, 0x68);
                        item.Font = new Font(item.Font, System.Drawing.FontStyle.Bold);
                        item.UseItemStyleForSubItems = false;
                        item.SubItems[1].ForeColor = itemListView.ForeColor;
                        item.SubItems[1].Font = itemListView.Font;
                    }

                    // A picture already in ilFace is used at once; a non-empty URL is resolved
                    // asynchronously; an empty URL leaves the "x" placeholder.
                    if(ilFace.Images.ContainsKey(AvatarUrl)) {
                        item.ImageKey = AvatarUrl;
                    } else if(!string.IsNullOrEmpty(AvatarUrl)) {
                        avatarPendings.Add(new AvatarPending() {
                            url = AvatarUrl,
                            targetItem = item,
                        });

                        // The callback does nothing once relaxRun is disposed. Otherwise the
                        // queued action adds the picture to ilFace once and points every pending
                        // item with that URL at it, so members sharing a URL share one image
                        // entry.
                        avatarCache.Resolve(client, AvatarUrl, (state, e) => {
                            if(relaxRun.IsDisposed) {
                                return;
                            }
                            relaxRun.QueueAction(() => {
                                if(!ilFace.Images.ContainsKey(AvatarUrl)) {
                                    ilFace.Images.Add(AvatarUrl, e.Pic);
                                }
                                foreach(var holder in avatarPendings.Where(one => one.url == e.Url)) {
                                    holder.targetItem.ImageKey = AvatarUrl;
                                }
                            });
                        });
                    }

                    itemListView.Items.Add(item);
                }

                return;
            }

            // Reached when the node's Tag is not a ProjectItem.
            this.SelectedProjectShowsNothing();
        }

        /// <summary>
        /// Pairs a list item with the avatar URL it is waiting for.
        /// </summary>
        class AvatarPending {
            internal string url;
            internal ListViewItem targetItem;
        }

        private AvatarResolver avatarCache { get; }

        /// <summary>
        /// Leaves an empty but visible member list, clears the title and status, and disables
        /// Connect.
        /// </summary>
        private void SelectedProjectShowsNothing() {
            itemListView.Items.Clear();

            itemListView.Show();
            pbHome.Hide();
            labelMemberListError.Hide();

            lProj.Text = "";
            // Same placeholder status text as in SelectedProjectHasError, so both empty states
            // look alike.
            lProjStat.Text = " \n ";
            bConnect.Enabled = false;
        }

        /// <summary>
        /// Unlike SelectedProjectShowsNothing, this hides the list and shows the error label.
        /// </summary>
        private void SelectedProjectHasError() {
            itemListView.Items.Clear();
            itemListView.Hide();

            pbHome.Hide();
            labelMemberListError.Show();


            lProj.Text = "";
            lProjStat.Text = " \n ";
            bConnect.Enabled = false;
        }

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        private void bCancel_Click(object sender, EventArgs e) {
            // このフォームを閉じて終了。
            this.Close();
        }

        class DrawUtil {
            /// <summary>
            /// Draws the icon unscaled with its center on the bounds' center. For bounds (0, 0,
            /// 100, 40) and a 16×16 icon the top-left corner is (50 − 8, 20 − 8) = (42, 12);
            /// integer division drops half pixels.
            /// </summary>
            internal static void CenteringDraw(Graphics graphics, Bitmap icon, Rectangle bounds) {
                var middleX = bounds.X + bounds.Width / 2;
                var middleY = bounds.Y + bounds.Height / 2;
                graphics.DrawImageUnscaled(icon, new Point(middleX - icon.Width / 2, middleY - icon.Height / 2));
            }
        }

        /// <summary>
        /// このアプリケーションのウィンドウに WindowsUxTheme "explorer" を適用します。
        /// </summary>
        /// <returns>S_OK は正常終了。それ以外はエラー。</returns>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        public extern static Int32 SetWindowTheme(IntPtr hWnd, [In, Optional][MarshalAs(UnmanagedType.LPWStr)] String pszSubAppName, [In, Optional][MarshalAs(UnmanagedType.LPWStr)] String pszSubIdList);

        /// <summary>
        /// 接続ボタン
        /// </summary>
        private void bConnect_Click(object sender, EventArgs e) {
            // Tag was set when the project was selected; assigning Mount afterwards disables
            // Connect until the final progress report.
            var jm = (MivotoMount) bConnect.Tag;
            jm.Mount(MivotoMount.LaunchExplorer);
            this.Mount = jm;
        }

        /// <summary>
        /// IsWip has no field of its own; it reads and writes bConnect.Enabled, so it is also true
        /// whenever Connect is disabled for a project that may not be connected.
        /// </summary>
        bool IsWip {
            set => bConnect.Enabled = !value;
            get => !bConnect.Enabled;
        }

        private Sharpbrake.Client.AirbrakeNotifier airbrake {
            get;
        }

        private void preferencesMenuItem_Click(object sender, EventArgs e) {
            // Reuses the same preferences dialog until it has been disposed.
            if(preferencesForm == null || preferencesForm.IsDisposed) {
                preferencesForm = container.Resolve<MountWayForm>();
            }
            preferencesForm.ShowDialog(this);
        }

        private void exitMenuItem_Click(object sender, EventArgs e) {
            Application.Exit();
        }

        private void userFileMenuItem_Click(object sender, EventArgs e) {
            OpenBrowser(client.Webf);
        }

        private void userDashboardMenuItem_Click(object sender, EventArgs e) {
            OpenBrowser(client.Webd);
        }

        private void userSettingMenuItem_Click(object sender, EventArgs e) {
            OpenBrowser(client.Webu);
        }

        private void userLogMenuItem_Click(object sender, EventArgs e) {
            OpenBrowser(client.Weba);
        }

        private void debugMenuItem_Click(object sender, EventArgs e) {
            container.Resolve<DEBUGForm>().ShowDialog(this);
        }

        private void networkMenuItem_Click(object sender, EventArgs e) {
            // The diagnostics dialog opens only when the enableNetworkDiag setting is on;
            // otherwise the click does nothing.
            if(Settings.Default.enableNetworkDiag) {
                container.Resolve<DiagNetworkForm>().ShowDialog(this);
            }
        }

        private void helpMenuItem_Click(object sender, EventArgs e) {
            OpenBrowser("https://support.example/");
        }

        /// <summary>
        /// The page in the browser; where none can be started, the user is told (as at the login).
        /// </summary>
        private static void OpenBrowser(string url) {
            try {
                // Process.Start with a URL opens it through the shell; any exception is logged and
                // the user gets a message box.
                Process.Start(url);
            }
            catch(Exception ex) {
                Logger.Warn(ex, "Open browser failure");
                MessageBox.Show("ブラウザーを開くことができません。");
            }
        }

        private void aboutMenuItem_Click(object sender, EventArgs e) {
            this._newAboutForm().ShowDialog(this);
        }

        /// <summary>
        /// Raised from the account menu's logout item.
        /// </summary>
        public event EventHandler Logout;

        private void accountLogoutMenuItem_Click(object sender, EventArgs e) {
            Logout(sender, e);
        }

        /// <summary>
        /// Tiles stretch to the list's width; a zero width is skipped so the tile size never
        /// becomes zero.
        /// </summary>
        private void itemListView_ClientSizeChanged(object sender, EventArgs e) {
            if(itemListView.ClientSize.Width > 0) {
                itemListView.TileSize = new Size(itemListView.ClientSize.Width, itemListView.TileSize.Height);
            }
        }

        /// <summary>
        /// Every text change rebuilds the tree from projectItemList; no server request is made.
        /// </summary>
        private void searchBox_TextChanged(object sender, EventArgs e) {
            this.FilterProjectList();
        }

        public event EventHandler ShowSearchForm;
        public event EventHandler ShowRecentEventsForm;

        private void searchButton_Click(object sender, EventArgs e) {
            ShowSearchForm(sender, e);
        }

        private void recentEventsButton_Click(object sender, EventArgs e) {
            ShowRecentEventsForm(sender, e);
        }

        private void tlp2t_Paint(object sender, PaintEventArgs e) {

        }

        /// <summary>
        /// Saves options only when Load has read them.
        /// </summary>
        private void MountForm_FormClosing(object sender, FormClosingEventArgs e) {
            if(autoMountOptions != null) {
                PSt.SaveJson<Mivoto.Models.AutoMountOptions>("AutoMountOptions", autoMountOptions);
            }
        }

        private void buttonDriveLetter_Click(object sender, EventArgs e) {
            // Drops the letter menu down just below the button.
            driveLetterMenu.Show(this.buttonDriveLetter, new Point(0, this.buttonDriveLetter.Height));
        }

        private void checkBoxAutoConnect_CheckedChanged(object sender, EventArgs e) {
            // The drive-letter button is visible only while auto-connect is checked.
            buttonDriveLetter.Visible = checkBoxAutoConnect.Checked;
        }

        private void MountForm_FormClosed(object sender, FormClosedEventArgs e) {

        }

        /// <summary>
        /// Each selection change, including the one FilterProjectList makes, rebuilds the right
        /// pane.
        /// </summary>
        private void projectTree_AfterSelect(object sender, TreeViewEventArgs e) {
            UpdateMemberList();
        }

        private void projectTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
            // Double-clicking a node acts like pressing Connect; PerformClick has no effect while
            // the button is disabled.
            bConnect.PerformClick();
        }

        private void projectTree_AfterExpand(object sender, TreeViewEventArgs e) {
            e.Node.ImageKey = e.Node.SelectedImageKey = "open";
        }

        private void projectTree_AfterCollapse(object sender, TreeViewEventArgs e) {
            e.Node.ImageKey = e.Node.SelectedImageKey = "close";
        }

        /// <summary>
        /// One row of the flat project list: indent 0 makes a root node and indent 1 a child of the
        /// last root; searchable marks rows that a keyword may match; expand marks rows opened
        /// after the tree is built.
        /// </summary>
        class ProjectItem {
            internal MivotoMount mivotoMount;
            internal string label;
            internal string imageKey;
            internal bool searchable;
            internal int indent;
            internal bool expand;
        }

        /// <summary>
        /// Loading and Failed hide the tree and show their panel; only Loaded builds nodes.
        /// </summary>
        enum Mode {
            Loading,
            Loaded,
            Failed,
        }

        private void doCrash_Click(object sender, EventArgs e) {
            throw new Exception("App Center 向け クラッシュテスト " + DateTime.Now.ToString());
        }

        /// <summary>
        /// Orders role keys by their position in byStrength. For example, "manager" is at 0 and
        /// "readwrite" at 1, so manager sorts first; unknown keys are at -1 and sort ahead of all
        /// of them.
        /// </summary>
        class RoleNameSortByStrength : IComparer<String> {
            static readonly string[] byStrength = new[]{
                $"{Libms2.Enums.VolRole.manager}",
                $"{Libms2.Enums.VolRole.readwrite}",
                $"{Libms2.Enums.VolRole.readonly_download}",
                $"{Libms2.Enums.VolRole.readonly_upload_download}",
                $"{Libms2.Enums.VolRole.readonly_zip_download}",
                $"{Libms2.Enums.VolRole.readonly_watch}"
            };
            public static readonly RoleNameSortByStrength Instance = new RoleNameSortByStrength();
            public int Compare(String x, String y) {
                var ix = Array.IndexOf(byStrength, x ?? "");
                var iy = Array.IndexOf(byStrength, y ?? "");
                return ix.CompareTo(iy);
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ImageList projectImageList;
        private System.Windows.Forms.ImageList ilFace;
        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.ToolStripDropDownButton accountDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem mainProjectMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mainToolMenuItem;
        private System.Windows.Forms.ToolStripSeparator separator;
        private System.Windows.Forms.ToolStripMenuItem accountNameMenuItem;
        private System.Windows.Forms.ToolStripMenuItem accountDomainMenuItem;
        private System.Windows.Forms.ToolStripMenuItem accountLogoutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userDashboardMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userSettingMenuItem;
        private System.Windows.Forms.ToolStripMenuItem userLogMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mainHelpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem networkMenuItem;
        private System.Windows.Forms.ToolStripMenuItem debugMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mainFileMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitMenuItem;
        private System.Windows.Forms.ToolStripMenuItem preferencesMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.TableLayoutPanel tlp2t;
        private System.Windows.Forms.Label lProjStat;
        private System.Windows.Forms.Label lProj;
        private System.Windows.Forms.Button bConnect;
        private System.Windows.Forms.ListView itemListView;
        private System.Windows.Forms.ColumnHeader chMember;
        private System.Windows.Forms.ColumnHeader chMemberAlt;
        private System.Windows.Forms.PictureBox pbHome;
        private System.Windows.Forms.Panel rightPanel;
        private PlaceholderTextBox searchBox;
        private System.Windows.Forms.ToolStripDropDownButton teamInfoToolStripDropDownButton;
        private System.Windows.Forms.ToolStripMenuItem teamAccounCaptionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem teamAccounMenuItem;
        private System.Windows.Forms.ToolStripMenuItem teamNameCaptionMenuItem;
        private System.Windows.Forms.ToolStripMenuItem teamNameMenuItem;
        private System.Windows.Forms.SplitContainer mainContainer;
        private System.Windows.Forms.TableLayoutPanel searchPanel;
        private System.Windows.Forms.Panel leftPanel;
        private System.Windows.Forms.ToolStripButton searchButton;
        private System.Windows.Forms.ToolStripButton recentEventsButton;
        private System.Windows.Forms.CheckBox checkBoxAutoConnect;
        private System.Windows.Forms.BindingSource autoMountOptionView;
        private System.Windows.Forms.Button buttonDriveLetter;
        private System.Windows.Forms.ContextMenuStrip driveLetterMenu;
        /// <summary>
        /// Created in the components container, so it is disposed with the form and takes its
        /// subscriptions and relaxRun with it.
        /// </summary>
        private Mivoto.Components.AutoDisposer autoDisposer;
        private System.Windows.Forms.TreeView projectTree;
        private System.Windows.Forms.TableLayoutPanel projectNotFoundPanel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TableLayoutPanel projectLoadingPanel;
        private System.Windows.Forms.PictureBox loadingAnim;
        private System.Windows.Forms.TableLayoutPanel projectLoadFailedPanel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel rightBottomPanel;
        private System.Windows.Forms.Label labelMemberListError;
        private System.Windows.Forms.ToolStripMenuItem doCrash;

        /// <summary>
        /// Disposing components also disposes autoDisposer and, through it, the client-event
        /// subscriptions.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls and applies their layout and text from the form's resources; the
        /// event hooks here connect the handlers above.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MountForm));
            this.mainContainer = new System.Windows.Forms.SplitContainer();
            this.leftPanel = new System.Windows.Forms.Panel();
            this.searchPanel = new System.Windows.Forms.TableLayoutPanel();
            this.searchBox = new PlaceholderTextBox();
            this.projectLoadingPanel = new System.Windows.Forms.TableLayoutPanel();
            this.loadingAnim = new System.Windows.Forms.PictureBox();
            this.projectTree = new System.Windows.Forms.TreeView();
            this.projectImageList = new System.Windows.Forms.ImageList(this.components);
            this.projectNotFoundPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.projectLoadFailedPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label2 = new System.Windows.Forms.Label();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.rightBottomPanel = new System.Windows.Forms.Panel();
            this.pbHome = new System.Windows.Forms.PictureBox();
            this.itemListView = new System.Windows.Forms.ListView();
            this.chMember = new System.Windows.Forms.ColumnHeader();
            this.chMemberAlt = new System.Windows.Forms.ColumnHeader();
            this.ilFace = new System.Windows.Forms.ImageList(this.components);
            this.labelMemberListError = new System.Windows.Forms.Label();
            this.tlp2t = new System.Windows.Forms.TableLayoutPanel();
            this.lProjStat = new System.Windows.Forms.Label();
            this.lProj = new System.Windows.Forms.Label();
            this.bConnect = new System.Windows.Forms.Button();
            this.checkBoxAutoConnect = new System.Windows.Forms.CheckBox();
            this.buttonDriveLetter = new System.Windows.Forms.Button();
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.mainFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.preferencesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainProjectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userDashboardMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userSettingMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userLogMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.debugMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.networkMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainHelpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.aboutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.accountDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.accountNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.accountDomainMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.separator = new System.Windows.Forms.ToolStripSeparator();
            this.accountLogoutMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.teamInfoToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.teamAccounCaptionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.teamAccounMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.teamNameCaptionMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.teamNameMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recentEventsButton = new System.Windows.Forms.ToolStripButton();
            this.searchButton = new System.Windows.Forms.ToolStripButton();
            this.autoMountOptionView = new System.Windows.Forms.BindingSource(this.components);
            this.driveLetterMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.autoDisposer = new Mivoto.Components.AutoDisposer(this.components);
            this.doCrash = new System.Windows.Forms.ToolStripMenuItem();
            tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.mainContainer)).BeginInit();
            this.mainContainer.Panel1.SuspendLayout();
            this.mainContainer.Panel2.SuspendLayout();
            this.mainContainer.SuspendLayout();
            this.leftPanel.SuspendLayout();
            this.searchPanel.SuspendLayout();
            this.projectLoadingPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.loadingAnim)).BeginInit();
            this.projectNotFoundPanel.SuspendLayout();
            this.projectLoadFailedPanel.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.rightBottomPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.pbHome)).BeginInit();
            this.tlp2t.SuspendLayout();
            this.mainMenuStrip.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize) (this.autoMountOptionView)).BeginInit();
            this.SuspendLayout();
            // tableLayoutPanel1
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(this.checkBoxAutoConnect, 0, 0);
            tableLayoutPanel1.Controls.Add(this.buttonDriveLetter, 1, 0);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            // mainContainer
            resources.ApplyResources(this.mainContainer, "mainContainer");
            this.mainContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.mainContainer.Name = "mainContainer";
            resources.ApplyResources(this.mainContainer.Panel1, "mainContainer.Panel1");
            this.mainContainer.Panel1.Controls.Add(this.leftPanel);
            resources.ApplyResources(this.mainContainer.Panel2, "mainContainer.Panel2");
            this.mainContainer.Panel2.Controls.Add(this.rightPanel);
            // leftPanel
            this.leftPanel.Controls.Add(this.searchPanel);
            this.leftPanel.Controls.Add(this.projectLoadingPanel);
            this.leftPanel.Controls.Add(this.projectTree);
            this.leftPanel.Controls.Add(this.projectNotFoundPanel);
            this.leftPanel.Controls.Add(this.projectLoadFailedPanel);
            resources.ApplyResources(this.leftPanel, "leftPanel");
            this.leftPanel.Name = "leftPanel";
            // searchPanel
            resources.ApplyResources(this.searchPanel, "searchPanel");
            this.searchPanel.Controls.Add(this.searchBox, 1, 0);
            this.searchPanel.Name = "searchPanel";
            // searchBox
            resources.ApplyResources(this.searchBox, "searchBox");
            this.searchBox.Name = "searchBox";
            this.searchBox.TextChanged += new System.EventHandler(this.searchBox_TextChanged);
            // projectLoadingPanel
            resources.ApplyResources(this.projectLoadingPanel, "projectLoadingPanel");
            this.projectLoadingPanel.Controls.Add(this.loadingAnim, 0, 0);
            this.projectLoadingPanel.Name = "projectLoadingPanel";
            // loadingAnim
            resources.ApplyResources(this.loadingAnim, "loadingAnim");
            this.loadingAnim.Image = Mivoto.Properties.Resources.Processing;
            this.loadingAnim.Name = "loadingAnim";
            this.loadingAnim.TabStop = false;
            // projectTree
            this.projectTree.BackColor = System.Drawing.Color.FromArgb(246, 246, 246);
            this.projectTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            resources.ApplyResources(this.projectTree, "projectTree");
            this.projectTree.ForeColor = System.Drawing.Color.Black;
            this.projectTree.FullRowSelect = true;
            this.projectTree.HideSelection = false;
            this.projectTree.ImageList = this.projectImageList;
            this.projectTree.ItemHeight = 36;
            this.projectTree.Name = "projectTree";
            this.projectTree.ShowLines = false;
            this.projectTree.ShowPlusMinus = false;
            this.projectTree.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.projectTree_AfterCollapse);
            this.projectTree.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.projectTree_AfterExpand);
            this.projectTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.projectTree_AfterSelect);
            this.projectTree.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.projectTree_NodeMouseDoubleClick);
            // projectImageList
            this.projectImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.projectImageList, "projectImageList");
            this.projectImageList.TransparentColor = System.Drawing.Color.Transparent;
            // projectNotFoundPanel
            resources.ApplyResources(this.projectNotFoundPanel, "projectNotFoundPanel");
            this.projectNotFoundPanel.Controls.Add(this.label1, 0, 0);
            this.projectNotFoundPanel.Name = "projectNotFoundPanel";
            // label1
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // projectLoadFailedPanel
            resources.ApplyResources(this.projectLoadFailedPanel, "projectLoadFailedPanel");
            this.projectLoadFailedPanel.Controls.Add(this.label2, 0, 0);
            this.projectLoadFailedPanel.Name = "projectLoadFailedPanel";
            // label2
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // rightPanel
            this.rightPanel.Controls.Add(this.rightBottomPanel);
            this.rightPanel.Controls.Add(this.tlp2t);
            resources.ApplyResources(this.rightPanel, "rightPanel");
            this.rightPanel.Name = "rightPanel";
            // rightBottomPanel
            this.rightBottomPanel.Controls.Add(this.pbHome);
            this.rightBottomPanel.Controls.Add(this.itemListView);
            this.rightBottomPanel.Controls.Add(this.labelMemberListError);
            resources.ApplyResources(this.rightBottomPanel, "rightBottomPanel");
            this.rightBottomPanel.Name = "rightBottomPanel";
            // pbHome
            this.pbHome.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.pbHome, "pbHome");
            this.pbHome.Image = Mivoto.Properties.Resources.home_256x256;
            this.pbHome.Name = "pbHome";
            this.pbHome.TabStop = false;
            // itemListView
            this.itemListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.itemListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.chMember,
                this.chMemberAlt});
            resources.ApplyResources(this.itemListView, "itemListView");
            this.itemListView.FullRowSelect = true;
            this.itemListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.itemListView.HideSelection = false;
            this.itemListView.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
                ((System.Windows.Forms.ListViewItem) (resources.GetObject("itemListView.Items")))});
            this.itemListView.LargeImageList = this.ilFace;
            this.itemListView.Name = "itemListView";
            this.itemListView.TileSize = new System.Drawing.Size(300, 40);
            this.itemListView.UseCompatibleStateImageBehavior = false;
            this.itemListView.View = System.Windows.Forms.View.Tile;
            this.itemListView.ClientSizeChanged += new System.EventHandler(this.itemListView_ClientSizeChanged);
            this.itemListView.SizeChanged += new System.EventHandler(this.itemListView_SizeChanged);
            // chMember
            resources.ApplyResources(this.chMember, "chMember");
            // chMemberAlt
            resources.ApplyResources(this.chMemberAlt, "chMemberAlt");
            // ilFace
            this.ilFace.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            resources.ApplyResources(this.ilFace, "ilFace");
            this.ilFace.TransparentColor = System.Drawing.Color.Transparent;
            // labelMemberListError
            resources.ApplyResources(this.labelMemberListError, "labelMemberListError");
            this.labelMemberListError.Name = "labelMemberListError";
            // tlp2t
            resources.ApplyResources(this.tlp2t, "tlp2t");
            this.tlp2t.BackColor = System.Drawing.Color.FromArgb(236, 236, 236);
            this.tlp2t.Controls.Add(this.lProjStat, 0, 1);
            this.tlp2t.Controls.Add(this.lProj, 0, 0);
            this.tlp2t.Controls.Add(this.bConnect, 1, 2);
            this.tlp2t.Controls.Add(tableLayoutPanel1, 1, 1);
            this.tlp2t.Name = "tlp2t";
            this.tlp2t.Paint += new System.Windows.Forms.PaintEventHandler(this.tlp2t_Paint);
            // lProjStat
            resources.ApplyResources(this.lProjStat, "lProjStat");
            this.lProjStat.ForeColor = System.Drawing.Color.FromArgb(177, 177, 170);
            this.lProjStat.Name = "lProjStat";
            this.tlp2t.SetRowSpan(this.lProjStat, 2);
            // lProj
            resources.ApplyResources(this.lProj, "lProj");
            this.tlp2t.SetColumnSpan(this.lProj, 2);
            this.lProj.Name = "lProj";
            // bConnect
            resources.ApplyResources(this.bConnect, "bConnect");
            this.bConnect.Name = "bConnect";
            this.bConnect.UseVisualStyleBackColor = true;
            this.bConnect.Click += new System.EventHandler(this.bConnect_Click);
            // checkBoxAutoConnect
            resources.ApplyResources(this.checkBoxAutoConnect, "checkBoxAutoConnect");
            this.checkBoxAutoConnect.Name = "checkBoxAutoConnect";
            this.checkBoxAutoConnect.UseVisualStyleBackColor = true;
            this.checkBoxAutoConnect.CheckedChanged += new System.EventHandler(this.checkBoxAutoConnect_CheckedChanged);
            // buttonDriveLetter
            resources.ApplyResources(this.buttonDriveLetter, "buttonDriveLetter");
            this.buttonDriveLetter.Name = "buttonDriveLetter";
            this.buttonDriveLetter.UseVisualStyleBackColor = true;
            this.buttonDriveLetter.Click += new System.EventHandler(this.buttonDriveLetter_Click);
            // mainMenuStrip
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.mainFileMenuItem,
                this.mainProjectMenuItem,
                this.mainToolMenuItem,
                this.mainHelpMenuItem});
            resources.ApplyResources(this.mainMenuStrip, "mainMenuStrip");
            this.mainMenuStrip.Name = "mainMenuStrip";
            // mainFileMenuItem
            this.mainFileMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.preferencesMenuItem,
                this.toolStripSeparator1,
                this.exitMenuItem});
            this.mainFileMenuItem.Name = "mainFileMenuItem";
            resources.ApplyResources(this.mainFileMenuItem, "mainFileMenuItem");
            // preferencesMenuItem
            this.preferencesMenuItem.Name = "preferencesMenuItem";
            resources.ApplyResources(this.preferencesMenuItem, "preferencesMenuItem");
            this.preferencesMenuItem.Click += new System.EventHandler(this.preferencesMenuItem_Click);
            // toolStripSeparator1
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // exitMenuItem
            this.exitMenuItem.Name = "exitMenuItem";
            resources.ApplyResources(this.exitMenuItem, "exitMenuItem");
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // mainProjectMenuItem
            this.mainProjectMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.userMenuItem});
            this.mainProjectMenuItem.Name = "mainProjectMenuItem";
            resources.ApplyResources(this.mainProjectMenuItem, "mainProjectMenuItem");
            // userMenuItem
            this.userMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.userFileMenuItem,
                this.userDashboardMenuItem,
                this.userSettingMenuItem,
                this.userLogMenuItem});
            this.userMenuItem.Name = "userMenuItem";
            resources.ApplyResources(this.userMenuItem, "userMenuItem");
            // userFileMenuItem
            this.userFileMenuItem.Name = "userFileMenuItem";
            resources.ApplyResources(this.userFileMenuItem, "userFileMenuItem");
            this.userFileMenuItem.Click += new System.EventHandler(this.userFileMenuItem_Click);
            // userDashboardMenuItem
            this.userDashboardMenuItem.Name = "userDashboardMenuItem";
            resources.ApplyResources(this.userDashboardMenuItem, "userDashboardMenuItem");
            this.userDashboardMenuItem.Click += new System.EventHandler(this.userDashboardMenuItem_Click);
            // userSettingMenuItem
            this.userSettingMenuItem.Name = "userSettingMenuItem";
            resources.ApplyResources(this.userSettingMenuItem, "userSettingMenuItem");
            this.userSettingMenuItem.Click += new System.EventHandler(this.userSettingMenuItem_Click);
            // userLogMenuItem
            this.userLogMenuItem.Name = "userLogMenuItem";
            resources.ApplyResources(this.userLogMenuItem, "userLogMenuItem");
            this.userLogMenuItem.Click += new System.EventHandler(this.userLogMenuItem_Click);
            // mainToolMenuItem
            this.mainToolMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.debugMenuItem,
                this.networkMenuItem,
                this.doCrash});
            this.mainToolMenuItem.Name = "mainToolMenuItem";
            resources.ApplyResources(this.mainToolMenuItem, "mainToolMenuItem");
            // debugMenuItem
            this.debugMenuItem.Name = "debugMenuItem";
            resources.ApplyResources(this.debugMenuItem, "debugMenuItem");
            this.debugMenuItem.Click += new System.EventHandler(this.debugMenuItem_Click);
            // networkMenuItem
            this.networkMenuItem.Name = "networkMenuItem";
            resources.ApplyResources(this.networkMenuItem, "networkMenuItem");
            this.networkMenuItem.Click += new System.EventHandler(this.networkMenuItem_Click);
            // mainHelpMenuItem
            this.mainHelpMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.helpMenuItem,
                this.toolStripSeparator2,
                this.aboutMenuItem});
            this.mainHelpMenuItem.Name = "mainHelpMenuItem";
            resources.ApplyResources(this.mainHelpMenuItem, "mainHelpMenuItem");
            // helpMenuItem
            this.helpMenuItem.Name = "helpMenuItem";
            resources.ApplyResources(this.helpMenuItem, "helpMenuItem");
            this.helpMenuItem.Click += new System.EventHandler(this.helpMenuItem_Click);
            // toolStripSeparator2
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // aboutMenuItem
            this.aboutMenuItem.Name = "aboutMenuItem";
            resources.ApplyResources(this.aboutMenuItem, "aboutMenuItem");
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // mainToolStrip
            this.mainToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolStrip.ImageScalingSize = new System.Drawing.Size(36, 36);
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.accountDropDownButton,
                this.teamInfoToolStripDropDownButton,
                this.recentEventsButton,
                this.searchButton});
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.Name = "mainToolStrip";
            // accountDropDownButton
            this.accountDropDownButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.accountDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.accountDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.accountNameMenuItem,
                this.accountDomainMenuItem,
                this.separator,
                this.accountLogoutMenuItem});
            this.accountDropDownButton.Image = Mivoto.Properties.Resources.account;
            resources.ApplyResources(this.accountDropDownButton, "accountDropDownButton");
            this.accountDropDownButton.Margin = new System.Windows.Forms.Padding(0, 1, 10, 2);
            this.accountDropDownButton.Name = "accountDropDownButton";
            // accountNameMenuItem
            resources.ApplyResources(this.accountNameMenuItem, "accountNameMenuItem");
            this.accountNameMenuItem.Name = "accountNameMenuItem";
            // accountDomainMenuItem
            resources.ApplyResources(this.accountDomainMenuItem, "accountDomainMenuItem");
            this.accountDomainMenuItem.Name = "accountDomainMenuItem";
            // separator
            this.separator.Name = "separator";
            resources.ApplyResources(this.separator, "separator");
            // accountLogoutMenuItem
            this.accountLogoutMenuItem.Name = "accountLogoutMenuItem";
            resources.ApplyResources(this.accountLogoutMenuItem, "accountLogoutMenuItem");
            this.accountLogoutMenuItem.Click += new System.EventHandler(this.accountLogoutMenuItem_Click);
            // teamInfoToolStripDropDownButton
            this.teamInfoToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.teamInfoToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.teamAccounCaptionMenuItem,
                this.teamAccounMenuItem,
                this.teamNameCaptionMenuItem,
                this.teamNameMenuItem});
            resources.ApplyResources(this.teamInfoToolStripDropDownButton, "teamInfoToolStripDropDownButton");
            this.teamInfoToolStripDropDownButton.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.teamInfoToolStripDropDownButton.Name = "teamInfoToolStripDropDownButton";
            // teamAccounCaptionMenuItem
            resources.ApplyResources(this.teamAccounCaptionMenuItem, "teamAccounCaptionMenuItem");
            this.teamAccounCaptionMenuItem.Name = "teamAccounCaptionMenuItem";
            // teamAccounMenuItem
            resources.ApplyResources(this.teamAccounMenuItem, "teamAccounMenuItem");
            this.teamAccounMenuItem.Name = "teamAccounMenuItem";
            // teamNameCaptionMenuItem
            resources.ApplyResources(this.teamNameCaptionMenuItem, "teamNameCaptionMenuItem");
            this.teamNameCaptionMenuItem.Name = "teamNameCaptionMenuItem";
            // teamNameMenuItem
            resources.ApplyResources(this.teamNameMenuItem, "teamNameMenuItem");
            this.teamNameMenuItem.Name = "teamNameMenuItem";
            // recentEventsButton
            this.recentEventsButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.recentEventsButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.recentEventsButton.Image = Mivoto.Properties.Resources.ic_update_active;
            this.recentEventsButton.Margin = new System.Windows.Forms.Padding(0, 1, 10, 2);
            this.recentEventsButton.Name = "recentEventsButton";
            resources.ApplyResources(this.recentEventsButton, "recentEventsButton");
            this.recentEventsButton.Click += new System.EventHandler(this.recentEventsButton_Click);
            // searchButton
            this.searchButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.searchButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.searchButton.Image = Mivoto.Properties.Resources.serch;
            this.searchButton.Margin = new System.Windows.Forms.Padding(0, 1, 10, 2);
            this.searchButton.Name = "searchButton";
            resources.ApplyResources(this.searchButton, "searchButton");
            this.searchButton.Click += new System.EventHandler(this.searchButton_Click);
            // driveLetterMenu
            this.driveLetterMenu.Name = "driveLetterMenu";
            resources.ApplyResources(this.driveLetterMenu, "driveLetterMenu");
            // doCrash
            this.doCrash.Name = "doCrash";
            resources.ApplyResources(this.doCrash, "doCrash");
            this.doCrash.Click += new System.EventHandler(this.doCrash_Click);
            // MountForm
            this.AcceptButton = this.bConnect;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.mainContainer);
            this.Controls.Add(this.mainToolStrip);
            this.Controls.Add(this.mainMenuStrip);
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "MountForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MountForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MountForm_FormClosed);
            this.Load += new System.EventHandler(this.MountForm_Load);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            this.mainContainer.Panel1.ResumeLayout(false);
            this.mainContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (this.mainContainer)).EndInit();
            this.mainContainer.ResumeLayout(false);
            this.leftPanel.ResumeLayout(false);
            this.searchPanel.ResumeLayout(false);
            this.searchPanel.PerformLayout();
            this.projectLoadingPanel.ResumeLayout(false);
            this.projectLoadingPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (this.loadingAnim)).EndInit();
            this.projectNotFoundPanel.ResumeLayout(false);
            this.projectNotFoundPanel.PerformLayout();
            this.projectLoadFailedPanel.ResumeLayout(false);
            this.projectLoadFailedPanel.PerformLayout();
            this.rightPanel.ResumeLayout(false);
            this.rightPanel.PerformLayout();
            this.rightBottomPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize) (this.pbHome)).EndInit();
            this.tlp2t.ResumeLayout(false);
            this.tlp2t.PerformLayout();
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize) (this.autoMountOptionView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
