using System;
using System.Threading;
using System.Windows.Forms;
using Mivoto.EventArgClasses;
using Mivoto.Interfaces;
using Mivoto.Properties;
using Mivoto.Util.CloudSync.Helpers;

namespace Mivoto
{
    /// <summary>
    /// The program in the notification area: the form is never shown; its icon shows the balloon
    /// notices, and its menu opens the project window (also on a double click), the sync status and
    /// the sync folder, logs in or out, and ends the program.
    /// </summary>
    public class TrayForm : Form, INotificationWindow
    {
        private readonly NotifyIcon notifyIcon;
        private readonly ToolStripMenuItem loginMenuItem;
        private readonly ToolStripMenuItem logoutMenuItem;

        public TrayForm(MivotoProcessManager processManager, IObserver<OpenCloudSyncStatus> openCloudSyncStatus, IObserver<OpenSyncRoot> openSyncRoot)
        {
            Text = Application.ProductName;
            var menu = new ContextMenuStrip();
            menu.Items.Add(new ToolStripMenuItem(strings.ProjectList, null, (s, e) => processManager.ShowMain(), "projectsMenuItem"));
            menu.Items.Add(new ToolStripMenuItem(strings.TrayCloudSyncStatus, null, (s, e) => openCloudSyncStatus.OnNext(new OpenCloudSyncStatus()), "syncStatusMenuItem"));
            menu.Items.Add(new ToolStripMenuItem(strings.TraySyncRoot, null, (s, e) => openSyncRoot.OnNext(new OpenSyncRoot()), "syncRootMenuItem"));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(loginMenuItem = new ToolStripMenuItem(strings.TrayLogin, null, (s, e) => processManager.CallLogin(null), "loginMenuItem"));
            menu.Items.Add(logoutMenuItem = new ToolStripMenuItem(strings.TrayLogout, null, (s, e) => processManager.Logout(), "logoutMenuItem") { Visible = false });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem(strings.TrayExit, null, (s, e) => Exit(), "exitMenuItem"));

            notifyIcon = new NotifyIcon { Icon = Resources.FormIco, Text = Text, ContextMenuStrip = menu, Visible = true };
            notifyIcon.DoubleClick += (s, e) => processManager.ShowMain();
            processManager.ConnStateChanged += ProcessManager_ConnStateChanged;
            Disposed += (s, e) => processManager.ConnStateChanged -= ProcessManager_ConnStateChanged;
        }

        /// <summary>
        /// Signed in: the menu offers to log out, and the icon's tip names the account.
        /// </summary>
        private void ProcessManager_ConnStateChanged(object sender, ConnStateChangedEventArgs e)
        {
            var connected = e.ConnState == MivotoConnState.Connected || e.ConnState == MivotoConnState.StartupConnected;
            loginMenuItem.Visible = !connected;
            logoutMenuItem.Visible = connected;
            notifyIcon.Text = connected ? string.Format(strings.ConnectedTo, e.LoginName) : Application.ProductName;
        }

        /// <summary>
        /// Ends the program's message loop, which has no main form. Under Mono, Application.Exit while
        /// a modal dialog is open ends only the dialog's loop: the program's loop is ended after it.
        /// </summary>
        private static void Exit()
        {
            Application.Exit();
            SynchronizationContext.Current.Post(_ => Application.Exit(), null);
        }

        public void ShowBalloonTip(int timeout, string tipTitle, string tipText, ToolTipIcon tipIcon)
        {
            notifyIcon.ShowBalloonTip(timeout, tipTitle, tipText, tipIcon);
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                notifyIcon.Dispose();
            base.Dispose(disposing);
        }
    }
}
