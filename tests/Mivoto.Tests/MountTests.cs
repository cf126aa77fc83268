/*
 * Drives MountForm, the project window, and the drives it mounts, against a local TestServer
 * prepared by Server. Open builds the form with an Autofac container, shows it and waits for the
 * project tree. Nodes, Select, Items and Menu walk the tree and menus. Dialogs closes and records
 * every other window opened during an action. The tests cover the project list and its search, the
 * member list, mounting a project and the home folder as drives read through DokanNet, the stored
 * auto-connect and drive letter choices, the menu dialogs, a refused mount, and the helper loop
 * that removes registry keys of drives still attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Autofac;
using DokanNet;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using static Mivoto.Tests.TestServer;
using FileAccess = DokanNet.FileAccess;

namespace Mivoto.Tests
{
    /// <summary>
    /// The project window and its drives, through MountForm and MivotoClient on the stand-in.
    /// </summary>
    public class MountTests
    {
        /// <summary>
        /// Alpha (a 1000-byte limit, 250 bytes in use, in alice's quick access), bob in the group
        /// Sales, whose icons the team shows; alice has a picture, the group none.
        /// </summary>
        static TestServer Server(bool afp = false)
        {
            var server = new TestServer(data =>
            {
                // Adds group g1 and puts the second user into it. The enterprise is set to show
                // group icons in place of a member's own.
                data["groups"] = JArray.Parse("[{'id': 'g1', 'name': 'sales', 'common_name': 'Sales'}]");
                data["users"][1]["group_id"] = "g1";
                data["enterprise"]["settings"]["entire"]["show_group_icon"] = true;
                // The first project gets a 1000-byte limit and is in the quick access list of its
                // first member.
                data["projects"][0]["size_limit"] = 1000;
                data["projects"][0]["members"][0]["quick_access"] = true;
            }, afp);
            // A 250-byte file in the project's folder, so its use is 250 of 1000 bytes, shown as
            // 0.25.
            File.WriteAllText(Path.Combine(server.DataDir, "Alpha", "readme.txt"), new string('a', 250));
            Directory.CreateDirectory(Path.Combine(server.DataDir, ".avatars", "users"));
            // A 4 by 4 bitmap saved as the first user's picture, so that member gets an image and
            // the group does not.
            using (var picture = new System.Drawing.Bitmap(4, 4))
                picture.Save(Path.Combine(server.DataDir, ".avatars", "users", "alice.png"));
            return server;
        }

        /// <summary>
        /// MountForm as the program makes it, shown with its project list loaded.
        /// </summary>
        static MountForm Open(MivotoClient client)
        {
            // Only MountWayForm is registered, and the preferences menu opens that form.
            var builder = new ContainerBuilder();
            builder.RegisterType<MountWayForm>();
            var form = new MountForm(builder.Build(), Airbrake, client, new AvatarResolver(), () => new AboutForm());
            form.Show();
            // Returns only once the project tree is visible, as the tests read it straight away.
            PumpUntil(() => Tree(form).Visible, "the project list");
            return form;
        }

        static TreeView Tree(Form form) => Find<TreeView>(form, "projectTree");

        /// <summary>
        /// Flattens the tree depth-first: a node comes before its children, which gives the order
        /// asserted in the listing test.
        /// </summary>
        static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));

        /// <summary>
        /// Alpha appears under both the project list and quick access; First picks the earlier one,
        /// under the project list.
        /// </summary>
        static void Select(Form form, string label) => Tree(form).SelectedNode = Nodes(Tree(form).Nodes).First(n => n.Text == label);

        /// <summary>
        /// Flattens menu items recursively, through the drop-down items of each ToolStripMenuItem.
        /// </summary>
        static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items) =>
            items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(i is ToolStripMenuItem m ? Items(m.DropDownItems) : new ToolStripItem[0]));

        /// <summary>
        /// Single fails unless exactly one item in the menu has that name.
        /// </summary>
        static ToolStripItem Menu(Form form, string name) => Items(form.MainMenuStrip.Items).Single(i => i.Name == name);

        /// <summary>
        /// Runs act, closing each dialog it opens and returning their types and texts.
        /// </summary>
        internal static List<string> Dialogs(Form owner, Action act)
        {
            var seen = new List<string>();
            // A WinForms Timer ticks on the UI thread only while messages are pumped. So act must
            // pump, through PumpUntil or a modal dialog's own loop, for any dialog to be closed.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToArray takes a snapshot, because closing a form changes
                    // Application.OpenForms during the loop.
                    foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != owner).ToArray())
                    {
                        // The private field msgbox_text is read when the form has one. Other forms
                        // give null, recorded as the type name and a colon.
                        var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(dialog);
                        seen.Add(dialog.GetType().Name + ":" + text);
                        dialog.Close();
                    }
                };
                timer.Start();
                act();
            }
            // The timer is disposed when act returns, so dialogs opened later are not closed.
            return seen;
        }

        [Fact]
        public void ListsMyFolderProjectsAndArchivesFiltersThemAndShowsAProjectsMembersByRole()
        {
            using (var server = Server())
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Open(client))
                    {
                        var tree = Tree(form);
                        // The project list holds Alpha, Beta and the archived Old; Alpha also
                        // appears under quick access.
                        Assert.Equal(new[] { strings.MyFolder, strings.ProjectList, "Alpha", "Beta", "Old", strings.QuickAccessList, "Alpha" },
                            Nodes(tree.Nodes).Select(n => n.Text));
                        Assert.Equal("archiveBlack", Nodes(tree.Nodes).Single(n => n.Text == "Old").ImageKey);

                        var search = Find<TextBox>(form, "searchBox");
                        // The search matches regardless of case and leaves only the matching
                        // project node, without its headers.
                        search.Text = "BE";
                        Assert.Equal(new[] { "Beta" }, Nodes(tree.Nodes).Select(n => n.Text));
                        search.Text = "";

                        Select(form, "Alpha");
                        var members = Find<ListView>(form, "itemListView");
                        Assert.Equal("Alpha", Find<Label>(form, "lProj").Text);
                        // 1000 is the limit, 0.25 is 250 of 1000 bytes in use, and 2 is the number
                        // of members.
                        Assert.Equal(string.Format(strings.ProjStat, GoodNumber.Format(1000), 0.25, 2), Find<Label>(form, "lProjStat").Text);
                        // Bob's group arrives with the groups: its name over his, under his role.
                        PumpUntil(() => members.Items.Count == 2 && members.Items[1].Text == "Sales", "the members with Bob's group");
                        // Each item is written as its role group and subitem texts, and the member
                        // in a group shows the group name over his own.
                        Assert.Equal(new[] { "manager:Alice Liddell 様", "readwrite:Sales/Bob 様" },
                            members.Items.Cast<ListViewItem>().Select(i => i.Group.Name + ":" + string.Join("/", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
                        // Alice's picture comes; the group has none, so its item keeps the placeholder.
                        PumpUntil(() => members.Items[0].ImageKey.EndsWith("/users/u1/avatar"), "Alice's picture");
                        // The group has no picture, so its item keeps the key "x".
                        Assert.Equal("x", members.Items[1].ImageKey);
                    }
                });
            }
        }

        [Fact]
        public void ConnectMountsTheProjectAsADriveOfItsFilesAndUnmountTakesItDown()
        {
            // The AFP variant of the server is used, as the mount needs it.
            using (var server = Server(afp: true))
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Open(client))
                    {
                        Select(form, "Alpha");
                        var connect = Find<Button>(form, "bConnect");
                        // No dialog may appear while the project mounts.
                        Assert.Empty(Dialogs(form, () =>
                        {
                            connect.PerformClick();
                            // Connect is disabled while mounting and enabled again once it ends.
                            Assert.False(connect.Enabled);
                            PumpUntil(() => connect.Enabled, "the mount's end", 60);
                        }));
                        // The button's Tag holds the mount it started.
                        var mount = (MivotoMount)connect.Tag;

                        var ops = Dokan.GetMounted(mount.DokanDrv.MountPoint);
                        Assert.Same(mount.DokanDrv, ops);
                        Assert.Same(mount, client.FindMountedMountOf(client.GetMountList().Single(m => m.Project == "Alpha")));
                        var root = new DokanFileInfo { IsDirectory = true };
                        // The drive's operations are called directly, as Dokan would call them, to
                        // open the root and list it.
                        Assert.Equal(NtStatus.Success, ops.CreateFile(@"\", FileAccess.GenericRead, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Directory, root));
                        Assert.Equal(NtStatus.Success, ops.FindFiles(@"\", out var files, root));
                        Assert.Equal(new[] { "readme.txt:250" }, files.Select(f => f.FileName + ":" + f.Length));
                        var file = new DokanFileInfo();
                        Assert.Equal(NtStatus.Success, ops.CreateFile(@"\readme.txt", FileAccess.ReadData, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Normal, file));
                        var buffer = new byte[300];
                        // The buffer is larger than the file, and read reports the 250 bytes
                        // actually read.
                        Assert.Equal(NtStatus.Success, ops.ReadFile(@"\readme.txt", buffer, out var read, 0, file));
                        Assert.Equal(new string('a', 250), Encoding.ASCII.GetString(buffer, 0, read));
                        ops.CloseFile(@"\readme.txt", file);
                        // The drive's shell entry names the project's share.
                        using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Syvidor Inc.\Mivoto\Drives\" + mount.DokanDrv.MountPoint[0]))
                            Assert.Equal(@"\\localhost\alice-Alpha", key.GetValue("RemoteName"));
                        // A shell verb's lookup of a path on the drive, which waits on the UI thread.
                        var info = new Util.ShellSpec.MountedDriveObjectInfo(client.GetMountList, client, null)
                            .GetMivotoObjectInfo(mount.DokanDrv.MountPoint.TrimEnd('\\') + @"\readme.txt");
                        // The lookup must return the server's id for the file and say it is a
                        // file.
                        Assert.Equal((server.Web.IdOf("Alpha/readme.txt"), true), (info.Id, info.IsFile));

                        // My folder goes on the next free letter.
                        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(server.DataDir, ".home", "alice")).FullName, "mine.txt"), "mine");
                        Select(form, strings.MyFolder);
                        connect.PerformClick();
                        PumpUntil(() => connect.Enabled, "the second mount's end", 60);
                        var home = (MivotoMount)connect.Tag;
                        // The second mount must take a different letter from the first.
                        Assert.NotEqual(mount.DokanDrv.MountPoint, home.DokanDrv.MountPoint);
                        ops = Dokan.GetMounted(home.DokanDrv.MountPoint);
                        Assert.Equal(NtStatus.Success, ops.CreateFile(@"\", FileAccess.GenericRead, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Directory, root = new DokanFileInfo { IsDirectory = true }));
                        Assert.Equal(NtStatus.Success, ops.FindFiles(@"\", out files, root));
                        Assert.Equal(new[] { "mine.txt" }, files.Select(f => f.FileName));

                        mount.Unmount();
                        home.Unmount();
                        // After unmounting, Dokan no longer knows the mount point.
                        Assert.Null(Dokan.GetMounted(mount.DokanDrv.MountPoint));
                        Assert.False(mount.IsMounted);
                    }
                });
            }
        }

        [Fact]
        public void TheAutoConnectChoiceAndDriveLetterComeBackAtTheNextOpen()
        {
            using (var server = Server())
            {
                // Clears the stored auto-connect choices so earlier runs do not affect this one.
                PSt.Sets("AutoMountOptions", "");
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Open(client))
                    {
                        Select(form, "Alpha");
                        Find<CheckBox>(form, "checkBoxAutoConnect").Checked = true;
                        // The drive letter menu is a private field, read by reflection.
                        var letters = (ContextMenuStrip)typeof(MountForm).GetField("driveLetterMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                        // Choosing Q: in the menu stores that letter for the selected project.
                        letters.Items.Cast<ToolStripItem>().Single(i => i.Text == "Q:").PerformClick();
                        form.Close();
                    }
                    // A window opened while mounting is not allowed closes at once and keeps the choice.
                    client.Enterprise.storage_type = Libms2.Model.Enterprise.ObjectStorage;
                    using (var form = new MountForm(new ContainerBuilder().Build(), Airbrake, client, new AvatarResolver(), () => new AboutForm()))
                        form.Show();
                    client.Enterprise.storage_type = null;
                    using (var form = Open(client))
                    {
                        Select(form, "Beta");
                        // The choices are kept per project: Beta shows unchecked and Alpha shows
                        // its own.
                        Assert.False(Find<CheckBox>(form, "checkBoxAutoConnect").Checked);
                        Select(form, "Alpha");
                        Assert.True(Find<CheckBox>(form, "checkBoxAutoConnect").Checked);
                        Assert.Equal("Q:", Find<Button>(form, "buttonDriveLetter").Text);
                    }
                });
            }
        }

        [Fact]
        public void PreferencesAboutWebPagesAndHelpOpen()
        {
            using (var server = Server())
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    using (var form = Open(client))
                    {
                        // Each menu item must open exactly one dialog of the expected type.
                        Assert.Equal(new[] { "MountWayForm:" }, Dialogs(form, () => Menu(form, "preferencesMenuItem").PerformClick()));
                        Assert.Equal(new[] { "AboutForm:" }, Dialogs(form, () => Menu(form, "aboutMenuItem").PerformClick()));
                        // No browser here: a web page and the help say so, and the window stays.
                        foreach (var item in new[] { "userFileMenuItem", "helpMenuItem" })
                            Assert.Equal(new[] { "MessageBoxForm:ブラウザーを開くことができません。" }, Dialogs(form, () => Menu(form, item).PerformClick()));
                    }
                });
            }
        }

        [Fact]
        public void AMountWhoseAfpLoginIsRefusedTellsWhyAndConnectCanBeClickedAgain()
        {
            using (var server = Server(afp: true))
            {
                var client = server.LogIn("alice", "s3cret");
                OnUiThread(() =>
                {
                    var file = Path.Combine(server.DataDir, "server.json");
                    // Changing the stored password in server.json makes the server refuse the
                    // mount's AFP login.
                    File.WriteAllText(file, File.ReadAllText(file).Replace("s3cret", "changed"));
                    Exception error = null;
                    // Keeps the last reported error, as later progress events may carry none.
                    client.MountProgress += (s, e) => error = e.Error ?? error;
                    using (var form = Open(client))
                    {
                        Select(form, "Beta");
                        var connect = Find<Button>(form, "bConnect");
                        var dialogs = Dialogs(form, () =>
                        {
                            connect.PerformClick();
                            PumpUntil(() => connect.Enabled, "the mount's end", 60);
                        });
                        // The one dialog shown is built from that error's message.
                        Assert.Equal(new[] { "MessageBoxForm:" + string.Format(strings.ErrProjConn, error.Message) }, dialogs);
                        // The mount is left unmounted, and Connect is enabled again by the wait
                        // above.
                        Assert.False(((MivotoMount)connect.Tag).IsMounted);
                    }
                });
            }
        }

        /// <summary>
        /// The helper process (Mivoto.exe /helper) takes down, when its input ends, the drive keys
        /// that Dokannp3Remote wrote and the program did not detach; it leaves the detached ones. A log
        /// that can no longer be written (the program killed) does not stop it.
        /// </summary>
        [Fact]
        public void HelperRemovesTheDriveKeysStillAttachedWhenItsInputEnds()
        {
            // Both drives get a key with a MivotoFeat value before the loop runs.
            const string drives = @"Software\Syvidor Inc.\Mivoto\Drives";
            foreach (var letter in new[] { "Q", "R" })
                using (var key = Registry.CurrentUser.CreateSubKey(drives + @"\" + letter))
                    key.SetValue("MivotoFeat", "wd");
            try
            {
                var errors = new StringWriter();
                var gone = new StringWriter();
                // The log writer is disposed before use, so every write to it fails.
                gone.Dispose();
                // Q and R are attached and R detached again; the unknown command goes to errors,
                // and the end of input ends the loop.
                new HelperCommandLoop().Run(new StringReader("drvon Q\ndrvon R\ndrvoff R\nnosuch 1\n"), gone, errors);

                using (var key = Registry.CurrentUser.OpenSubKey(drives))
                {
                    // Only Q was still attached when input ended, so only its key is gone.
                    Assert.Null(key.OpenSubKey("Q"));
                    Assert.NotNull(key.OpenSubKey("R"));
                }
                Assert.Equal("unknown command: nosuch 1", errors.ToString().Trim());
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(drives, true))
                {
                    // Cleanup does not throw when a key is already gone.
                    key.DeleteSubKey("Q", false);
                    key.DeleteSubKey("R", false);
                }
            }
        }
    }
}
