using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Autofac;
using Libms2.Enums;
using Mivoto.EventArgClasses;
using Mivoto.Models;
using Mivoto.Properties;
using Mivoto.Storm;
using Mivoto.Usecases;
using Mivoto.Util;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.Resume2;
using Mivoto.Util.Resume2.DL;
using NLog;

namespace Mivoto
{
    /// <summary>
    /// The program's course through its windows: at the start the login window, connecting at once
    /// with the stored account (PSt LH, LU, LP) when there is one; once signed in the project window
    /// (and the drives set to connect at the start), the saved transfers and the team's object
    /// storage checks; on a logout or a lost session the login window again, with the reason.
    /// ConnStateChanged tells the connection's state (the tray follows it).
    /// </summary>
    public class MivotoProcessManager : IGoToLogin
    {
        private static readonly Logger Logger = LogManager.GetLogger("Connection");
        private readonly IComponentContext container;
        private readonly MivotoClient client;
        private readonly Func<LoginForm> newLoginForm;
        private readonly Func<MountForm> newMountForm;
        private readonly IObjectStorageExtendedUsecase objectStorageExtended;
        private readonly IObserver<OnLoggedOut> loggedOut;
        private LoginForm loginForm;
        private MountForm mountForm;
        private CancellationTokenSource session;

        public MivotoProcessManager(IComponentContext container, MivotoClient client, Func<LoginForm> newLoginForm, Func<MountForm> newMountForm,
            IObjectStorageExtendedUsecase objectStorageExtended, IObserver<OnLoggedOut> loggedOut)
        {
            this.container = container;
            this.client = client;
            this.newLoginForm = newLoginForm;
            this.newMountForm = newMountForm;
            this.objectStorageExtended = objectStorageExtended;
            this.loggedOut = loggedOut;
            client.ConnProgressChanged += Client_ConnProgressChanged;
            client.MivotoLoginDone += Client_MivotoLoginDone;
            client.MivotoDisconn += Client_MivotoDisconn;
        }

        public event EventHandler<ConnStateChangedEventArgs> ConnStateChanged;

        public MivotoConnState ConnState { get; private set; }

        /// <summary>
        /// The login window; it connects at once with the stored account, if any.
        /// </summary>
        public void Start()
        {
            var account = PSt.Gets(Jck.LU, "");
            var password = PSt.Gets(Jck.LP, "");
            if (account != "" && password != "")
            {
                client.IsStartUpConn = true;
                client.Conn2Mivoto(new ConnInfo { Host = PSt.Gets(Jck.LH, Settings.Default.DesignatedHost), U = account, P = password, AllowRe = true });
            }
            CallLogin(null);
        }

        public void CallLogin(string withErrorMessage)
        {
            if (loginForm == null || loginForm.IsDisposed)
                loginForm = newLoginForm();
            loginForm.ShowWith(withErrorMessage);
            loginForm.Activate();
        }

        /// <summary>
        /// The project window once signed in, else the login window.
        /// </summary>
        public void ShowMain()
        {
            if (!client.Ready)
            {
                CallLogin(null);
                return;
            }
            if (mountForm == null || mountForm.IsDisposed)
            {
                mountForm = newMountForm();
                mountForm.Logout += (s, e) => Logout();
                mountForm.ShowSearchForm += (s, e) => ShowSearch();
                mountForm.ShowRecentEventsForm += (s, e) => ShowRecentEvents();
                mountForm.Show();
            }
            mountForm.Activate();
        }

        public void ShowSearch()
        {
            container.Resolve<SearchForm>().Show();
        }

        public void ShowRecentEvents()
        {
            container.Resolve<RecentEventsForm>().Show();
        }

        /// <summary>
        /// The drives come down and the session ends; the next start does not connect by itself.
        /// </summary>
        public void Logout()
        {
            UnmountAll();
            PSt.Sets(Jck.LP, "");
            loggedOut.OnNext(new OnLoggedOut());
            client.Disconn();
        }

        public void UnmountAll()
        {
            if (!client.LoggedIn)
                return;
            foreach (var mount in client.GetMountList())
                client.FindMountedMountOf(mount)?.Unmount();
        }

        private void Client_ConnProgressChanged(object sender, EventArgs e)
        {
            if (client.ConnProgress == -100)
            {
                SetState(client.IsStartUpConn ? MivotoConnState.StartupConnCancel : MivotoConnState.ConnCancel);
                client.IsStartUpConn = false;
            }
            else if (client.ConnProgress < 100)
                SetState(client.IsStartUpConn ? MivotoConnState.StartupConnecting : MivotoConnState.Connecting);
        }

        private void Client_MivotoLoginDone(object sender, EventArgs e)
        {
            var startUp = client.IsStartUpConn;
            SetState(startUp ? MivotoConnState.StartupConnected : MivotoConnState.Connected);
            session = new CancellationTokenSource();
            // The saved transfers go on (StormUiAction follows the two grounds).
            container.Resolve<StormUiAction>();
            var saved = (SaveToDb)container.Resolve<Uploader.ISave>();
            container.Resolve<BehaviorSubject<UpGround>>().OnNext(saved.LoadUpGround());
            container.Resolve<BehaviorSubject<DownGround>>().OnNext(saved.LoadDownGround());
            _ = objectStorageExtended.InitializeObjectStorageAsync(session.Token);
            client.IsStartUpConn = false;
            if (!client.mountAllowed)
                return;
            ShowMain();
            if (startUp)
                AutoMount();
        }

        /// <summary>
        /// The projects set to connect at the start, each on its drive letter if one was picked.
        /// </summary>
        private void AutoMount()
        {
            var options = PSt.LoadJsonOrCreateDefault<AutoMountOptions>("AutoMountOptions");
            foreach (var mount in client.GetMountList())
            {
                var option = options[client.Host, mount.MountKey];
                if (!option.AutoConnect)
                    continue;
                if (!string.IsNullOrEmpty(option.DriveLetter))
                    mount.LetterNum = option.DriveLetter[0] - 'A';
                mount.Mount(null);
            }
        }

        private void Client_MivotoDisconn(object sender, EventArgs e)
        {
            SetState(MivotoConnState.None);
            Interlocked.Exchange(ref session, null)?.Cancel();
            var reason = client.LastConnError;
            if (reason != null)
                Logger.Warn(reason, "Session lost");
            CallLogin(reason == null ? null : ErrorInfoParser.Parse(reason).message);
        }

        private void SetState(MivotoConnState state)
        {
            if (state == ConnState)
                return;
            ConnState = state;
            ConnStateChanged?.Invoke(this, new ConnStateChangedEventArgs(state, client.Login, 0, 0));
        }
    }

    /// <summary>
    /// Numeric values are explicit, so reordering the members does not change them.
    /// </summary>
    enum DownloadLimit
    {
        None = 0,
        Once = 1,
        OnlyPreview = 2
    }

    public interface IGoToLogin
    {
        void CallLogin(string withErrorMessage);
    }

    /// <summary>
    /// Values are implicit and start at None = 0, the default; inserting or reordering members
    /// shifts every later value.
    /// </summary>
    public enum MivotoConnState
    {
        None,
        Connected,
        Connecting,
        StartupConnected,
        StartupConnecting,
        StartupReconnecting,
        Reconnecting,
        ReconnFailure,
        ReconnWillRetry,
        Reconnected,
        ReconnWait,
        ReconnCancel,
        StartupConnCancel,
        ConnCancel,
    }
}
