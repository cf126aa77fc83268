/*
 * Start hooks the client's login and disconnect events, the status-window requests and an NLog
 * rule; after that, those events drive everything else. Each allowed login creates a
 * CancellationTokenSource, swaps it into _session and cancels the previous one. A disconnect swaps
 * in null and cancels the source it took out. The engine calls and the sync confirmation answer
 * use that login's token, so the next login or a disconnect cancels work begun for an earlier
 * login. Connect and the status window run on the UI thread's synchronization context.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Autofac;
using Mivoto.Forms;
using Mivoto.Usecases;
using Mivoto.Usecases.CloudSync;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.CloudSync3;
using NLog;
using NLog.Config;
using NLog.Targets;
using MivotoSettings = Mivoto.Properties.Settings;

namespace Mivoto.Util.CloudSync
{
    /// <summary>
    /// Joins cloud sync to the session (Autofac starts it with the container):
    /// - on each login whose plan allows sync, starts SyncEngine3 when the user has turned sync on
    ///   (UseMivotoSync, for the same user as last time); else asks (ConfirmToUseMivotoSyncUsecase)
    ///   and on yes turns it on and starts it;
    /// - on disconnect, stops it;
    /// - shows the status window on OpenCloudSyncStatus, and passes the sync log lines (loggers
    ///   "CloudSync*", Info and above) to it as SynchronizeLog.
    /// </summary>
    public class OnDemandConnector : IStartable
    {
        private readonly MivotoClient _client;
        /// <summary>
        /// Lazy: the engine is built on the first read of Value, so logins that never reach sync
        /// never create it.
        /// </summary>
        private readonly Lazy<SyncEngine3> _syncEngine3;
        private readonly QualificationTestUsecase _qualificationTestUsecase;
        private readonly ConfirmToUseMivotoSyncUsecase _confirmToUseMivotoSyncUsecase;
        private readonly GetLoggedInUserHashUsecase _getLoggedInUserHashUsecase;
        private readonly IObservable<OpenCloudSyncStatus> _openCloudSyncStatus;
        private readonly ISubject<SynchronizeLog> _synchronizeLog;
        private readonly Func<CloudSyncForm> _newCloudSyncForm;
        private readonly GetUIThreadSynchronizationContextUsecase _getUIThreadSynchronizationContextUsecase;
        /// <summary>
        /// The current login's source, or null before any login and after a disconnect. Both
        /// writers use Interlocked.Exchange, so each source is taken out, and cancelled, by only
        /// one of them.
        /// </summary>
        private CancellationTokenSource _session;
        private CloudSyncForm _cloudSyncForm;

        public OnDemandConnector(
            MivotoClient client,
            Lazy<SyncEngine3> syncEngine3,
            QualificationTestUsecase qualificationTestUsecase,
            ConfirmToUseMivotoSyncUsecase confirmToUseMivotoSyncUsecase,
            GetLoggedInUserHashUsecase getLoggedInUserHashUsecase,
            IObservable<OpenCloudSyncStatus> openCloudSyncStatus,
            ISubject<SynchronizeLog> synchronizeLog,
            Func<CloudSyncForm> newCloudSyncForm,
            GetUIThreadSynchronizationContextUsecase getUIThreadSynchronizationContextUsecase)
        {
            _client = client;
            _syncEngine3 = syncEngine3;
            _qualificationTestUsecase = qualificationTestUsecase;
            _confirmToUseMivotoSyncUsecase = confirmToUseMivotoSyncUsecase;
            _getLoggedInUserHashUsecase = getLoggedInUserHashUsecase;
            _openCloudSyncStatus = openCloudSyncStatus;
            _synchronizeLog = synchronizeLog;
            _newCloudSyncForm = newCloudSyncForm;
            _getUIThreadSynchronizationContextUsecase = getUIThreadSynchronizationContextUsecase;
        }

        public void Start()
        {
            var uiThread = _getUIThreadSynchronizationContextUsecase();
            // Posted so that Connect, with its confirmation and settings writes, runs on the UI
            // thread whatever thread raises MivotoLoginDone.
            _client.MivotoLoginDone += (sender, e) => uiThread.Post(_ => Connect(), null);
            _client.MivotoDisconn += (sender, e) => Interlocked.Exchange(ref _session, null)?.Cancel();
            _openCloudSyncStatus.ObserveOn(uiThread).Subscribe(_ => ShowCloudSyncForm());

            // Extends the current NLog configuration, or makes a new one if there is none.
            // Assigning it back makes NLog use the added rule.
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal,
                new MethodCallTarget("SynchronizeLog", (logEvent, parameters) =>
                    _synchronizeLog.OnNext(new SynchronizeLog { Message = logEvent.FormattedMessage, Exception = logEvent.Exception })),
                "CloudSync*");
            LogManager.Configuration = config;
        }

        private void Connect()
        {
            if (!_qualificationTestUsecase.CanActivateCloudSync())
            {
                // Returns before a session is made, so an earlier session is neither replaced nor
                // cancelled.
                return;
            }
            var session = new CancellationTokenSource();
            Interlocked.Exchange(ref _session, session)?.Cancel();
            var userHash = _getLoggedInUserHashUsecase.GetLoggedInUserHash();
            // Sync starts without asking only if it is on and was turned on under the same user
            // hash; any other user is asked.
            if (MivotoSettings.Default.UseMivotoSync && MivotoSettings.Default.LastSyncUserHash == userHash)
            {
                _ = _syncEngine3.Value.InitializeAsync(session.Token);
                return;
            }
            _confirmToUseMivotoSyncUsecase.Confirm(yes =>
            {
                // A cancelled session means a disconnect or a newer login came before the answer,
                // and then nothing is saved or started. The settings are saved first, so the next
                // login by this user takes the direct InitializeAsync path.
                if (yes && !session.IsCancellationRequested)
                {
                    MivotoSettings.Default.UseMivotoSync = true;
                    MivotoSettings.Default.LastSyncUserHash = userHash;
                    MivotoSettings.Default.Save();
                    _ = _syncEngine3.Value.ActivateAsync(session.Token);
                }
            });
        }

        private void ShowCloudSyncForm()
        {
            if (_cloudSyncForm != null)
            {
                _cloudSyncForm.Activate();
                return;
            }
            _cloudSyncForm = _newCloudSyncForm();
            // Clearing the field on close lets the next request make a new window; while one is
            // open, a request only activates it.
            _cloudSyncForm.FormClosed += (sender, e) => _cloudSyncForm = null;
            _cloudSyncForm.Show();
        }
    }
}
