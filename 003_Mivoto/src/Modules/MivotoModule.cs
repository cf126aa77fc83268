/*
 * Registers the application's services with an Autofac container: clients, resolvers, resumable
 * upload and download job managers, usecases, reactive subjects used as in-process event channels,
 * and two LiteDB stores under the local application data folder. Most registrations are single
 * instances, while jobs, the two named proceeder sources, penalty timers and a few helpers are
 * created per dependency. Constructor arguments decide whether the object storage sync engine is
 * registered and let a caller supply its own database in place of either file. Several instances
 * capture SynchronizationContext.Current while Load runs, so they hold whichever context was
 * current on the thread that built the container.
 */
using Autofac;
using Autofac.Core;
using Autofac.Features.AttributeFilters;
using Mivoto.Extensions;
using Mivoto.Interfaces;
using Mivoto.Interfaces.Resume;
using Mivoto.Interfaces.Resume2;
using Mivoto.Interfaces.Resume2.DL;
using Mivoto.Models;
using Mivoto.Repositories;
using Mivoto.ThumbnailUt;
using Mivoto.Util;
using Mivoto.Util.CloudSync.Helpers;
using Mivoto.Util.CloudSync3;
using Mivoto.Util.MivotoSync;
using Mivoto.Util.Modify;
using Mivoto.Util.Resume;
using Mivoto.Util.Resume2;
using Mivoto.Util.Resume2.DL;
using Mivoto.Util.Sparkle;
using Mivoto.Usecases;
using Mivoto.Usecases.CloudSync;
using Mivoto.WCF;
using Libms2;
using LibRegistryShared.Helpers;
using LibRegistryShared.Services;
using LibSync;
using LibSync.Helpers;
using LiteDB;
using NLog;
using Sharpbrake.Client;
using Sharpbrake.Client.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows.Forms;
using YamlDotNet.Serialization;

namespace Mivoto.Modules
{
    /// <summary>
    /// The constructor only stores its arguments, which are read later in Load, so they shape every
    /// container built from this module.
    /// </summary>
    class MivotoModule : Module
    {
        /// <summary>
        /// Null means the resume jobs database is opened from its file. Otherwise the delegate's
        /// result is used and the file is never opened.
        /// </summary>
        private readonly Func<ILiteDatabase> _overrideResumeJobs2Database;
        /// <summary>
        /// When false, the on-demand connector, SyncEngine3 and the file identity converter are not
        /// registered by this module.
        /// </summary>
        private readonly bool _includeObjectStorageSyncEngine;
        private readonly Func<ILiteDatabase> _overrideCloudSyncStoreDatabase;

        public MivotoModule(bool includeObjectStorageSyncEngine = true, Func<ILiteDatabase> overrideCloudSyncStoreDatabase = null, Func<ILiteDatabase> overrideResumeJobs2Database = null)
        {
            _overrideResumeJobs2Database = overrideResumeJobs2Database;
            _overrideCloudSyncStoreDatabase = overrideCloudSyncStoreDatabase;
            _includeObjectStorageSyncEngine = includeObjectStorageSyncEngine;
        }

        protected override void Load(ContainerBuilder builder)
        {
            // Registered both as its interfaces and as the concrete type, so consumers that ask
            // for MivotoClient directly get the same single instance as those asking by interface.
            builder.RegisterType<MivotoClient>().SingleInstance().AsImplementedInterfaces().As<MivotoClient>();
            builder.RegisterType<CliTokUtil>().SingleInstance();
            builder.RegisterType<MacCli>().SingleInstance();
            builder.RegisterType<CliTok>().SingleInstance();
            {
                // Built once when Load runs and assigned to the CliCnf instance on activation.
                // Because CliCnf is a single instance, that assignment happens once per container.
                var userAgent = UserAgentBuilder.AppName_Version_Domain_Configuration() + "; " + UserAgentBuilder.Windows_OSPlatform_OSVersion();
                builder.RegisterType<CliCnf>().SingleInstance().OnActivated( e => e.Instance.UA = userAgent );
            }
            builder.RegisterType<ThumbnailResolver>().SingleInstance();
            builder.RegisterType<AvatarResolver>().SingleInstance();
            builder.RegisterType<CloudEngine1>().SingleInstance();
            // A BehaviorSubject replays its latest value to each new subscriber, so the first
            // value any subscriber sees is this initial InProgress status.
            builder.Register((resolver) => new BehaviorSubject<Util.CloudSyncStatus.IPrimaryCloudSyncStatus>(new Util.CloudSyncStatus.InProgress(0, null, true))).SingleInstance();
            // New subscribers receive null first, until something publishes a secondary status.
            builder.Register((resolver) => new BehaviorSubject<Util.CloudSyncStatus.ISecondaryCloudSyncStatus>(null)).SingleInstance();
            // One shared subject serves as both sink and source of sync log entries. Producers
            // push to it through ISubject, and consumers subscribe to it through IObservable.
            builder.RegisterType<Subject<Util.CloudSync.SynchronizeLog>>().SingleInstance().As<ISubject<Util.CloudSync.SynchronizeLog>>().As<IObservable<Util.CloudSync.SynchronizeLog>>();
            // The container holds a factory delegate rather than the database, so the file is
            // opened on the delegate's first call, not at resolve time. The Lazy makes every later
            // call return that same database.
            builder.Register<Util.CloudSync.GetCloudSyncStore>(_ =>
            {
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Syvidor Inc", "Mivoto", "CloudSync", "Jobs.db");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Lazy's default thread-safe mode lets only one thread run this creation, even if
                // the factory is called concurrently.
                var lazy = new Lazy<ILiteDatabase>(() =>
                {
                    // A supplied override database takes the place of the file on disk; the
                    // directory is still created either way. No checkpoints: LiteDB's fail under Mono
                    // (ReadFull must read PAGE_SIZE bytes).
                    var db = _overrideCloudSyncStoreDatabase?.Invoke() ?? new LiteDatabase(new ConnectionString() { Filename = file }) { CheckpointSize = 0 };
                    // Tenant is used as the document id with auto-id turned off. Each tenant
                    // therefore maps to one stored config, and inserts must supply the Tenant
                    // value themselves.
                    db.Mapper.Entity<MivotoSyncConfig>().Id(x => x.Tenant, false);
                    return db;
                });
                return () =>
                {
                    return lazy.Value;
                };
            }).SingleInstance();

            builder.Register<ILiteCollection<MivotoSyncConfig>>((resolver) =>
            {
                // Resolving the collection invokes the factory immediately, which opens the store
                // database at that point.
                return resolver.Resolve<Util.CloudSync.GetCloudSyncStore>()().GetCollection<MivotoSyncConfig>();
            }).SingleInstance();

            // Has no lifetime set, so Autofac's default applies and each consumer gets a new
            // instance.
            builder.RegisterType<DummyDeleteTenantSyncData>().AsImplementedInterfaces();

            builder.RegisterType<LocalService>().SingleInstance();

            builder.Register((resolver) =>
            {
                // Lazy breaks the construction dependency on MivotoClient; the client is resolved
                // only when enterprise info is first requested.
                var client = resolver.Resolve<Lazy<MivotoClient>>();
                return new GetEnterpriseUsecase(async () =>
                {
                    return await client.Value.GetEnterpriseAsync();
                });
            }).SingleInstance();

            builder.RegisterType<Subject<OnLoggedOut>>().SingleInstance().AsImplementedInterfaces();
            // The notifier is built eagerly during Load. Its environment name comes from the
            // DesignatedHost setting.
            var airbrake = new AirbrakeNotifier(
                new AirbrakeConfig
                {
                    ProjectId = "YOUR_AIRBRAKE_PROJECT_ID",
                    ProjectKey = "YOUR_AIRBRAKE_PROJECT_KEY",
                    AppVersion = Application.ProductVersion,
                    Environment = Properties.Settings.Default.DesignatedHost
                });
            // Copies each exception Data entry whose string key splits on dots into exactly two
            // parts, the first being "session", into the notice's session map. For example, key
            // "session.user" with value 42 becomes Session["user"] = "42", a null value becomes
            // "", and "session.a.b" or a non-string key is skipped. Returning the notice keeps it
            // for sending.
            airbrake.AddFilter(notice =>
            {
                var e = notice.Exception?.Data;
                if (e != null)
                    foreach (DictionaryEntry entry in e)
                        if (entry.Key is string key)
                        {
                            var splitted = key.Split('.');
                            if (splitted[0] == "session" && splitted.Length == 2)
                            {
                                notice.Session = notice.Session ?? new Dictionary<string, string>();
                                notice.Session[splitted[1]] = entry.Value?.ToString() ?? "";
                            }
                        }
                return notice;
            });
            builder.RegisterInstance(airbrake).SingleInstance();
            // Because only a keyed service is declared, consumers obtain this instance by the
            // "onBeforeDisconnect" key rather than by type alone.
            builder.RegisterType<OnBeforeUnload>().SingleInstance()
                .Keyed<OnBeforeUnload>((object)"onBeforeDisconnect");
            // A new instance is created on each resolve.
            builder.RegisterType<InlineDateTimeUtils>().InstancePerDependency();

            builder.RegisterType<FileDeleter>().SingleInstance();
            // The embedded YAML resource is parsed on the first resolve and then cached as a
            // single instance.
            builder.Register((_) => new DeserializerBuilder().Build().Deserialize<DokanEnv>(Properties.Resources.DokanEnv)).SingleInstance();

            // Captures the context current while Load runs. That context may be null if Load runs
            // on a thread without one.
            builder.RegisterInstance(new RunOnUIThread(SynchronizationContext.Current));

            builder.RegisterType<GetSha1Usecase>().SingleInstance();
            builder.RegisterType<Storm.StormUiAction>().SingleInstance();
            // Unlike DokanEnv, this resource is deserialized immediately during Load.
            builder.RegisterInstance(new DeserializerBuilder().Build().Deserialize<StormUpdateModel>(Properties.Resources.StormUpdate));


            {
                var STORMNotification = LogManager.GetLogger("STORM-Notification");
                // STORM notifications go to two places: the window registered under the "TrayForm"
                // key, and a logger-backed window that writes each tip as "title: text".
                builder.Register<INotificationWindow>((resolver) => new NotificationWindowDuplexer(new INotificationWindow[]
                {
                    resolver.ResolveKeyed<INotificationWindow>("TrayForm"),
                    new NotificationWindowImpl((timeout, tipTitle, tipText, tipIcon) =>
                    {
                        // Maps the tip icon to a log level: Error to Error, Warning to Warn, Info
                        // to Info, and any other icon to Debug.
                        STORMNotification.Log(tipIcon == ToolTipIcon.Error ? LogLevel.Error : (tipIcon == ToolTipIcon.Warning ? LogLevel.Warn : (tipIcon == ToolTipIcon.Info ? LogLevel.Info : LogLevel.Debug)), tipTitle + ": " + tipText);
                    })
                })).SingleInstance().Keyed<INotificationWindow>("STORM");
            }
            builder.RegisterType<FileThumbnailOf>().SingleInstance();
            // A single subject is exposed as both the observer that receives pusher packets and
            // the observable that distributes them.
            builder.RegisterInstance(new Subject<IPusherPacket>()).As<IObserver<IPusherPacket>>().As<IObservable<IPusherPacket>>();
            builder.RegisterType<UpJobManager>().SingleInstance();
            builder.RegisterType<UpJob>().InstancePerDependency();
            builder.RegisterType<ResumeUploadJob>().InstancePerDependency();
            // The two named ProceederSource registrations differ only in the value of their
            // Lazy<IManageProceeders> parameter. "upload" gets UpJobManager and "download" gets
            // DownloadJobManager, each resolved as a Lazy and converted with WrapAs.
            builder.RegisterType<ProceederSource>().WithParameter((pi, c) => pi.ParameterType == typeof(Lazy<IManageProceeders>), (pi, c) => c.Resolve<Lazy<UpJobManager>>().WrapAs<UpJobManager, IManageProceeders>()).InstancePerDependency().Named<ProceederSource>("upload");
            builder.RegisterType<ProceederSource>().WithParameter((pi, c) => pi.ParameterType == typeof(Lazy<IManageProceeders>), (pi, c) => c.Resolve<Lazy<DownloadJobManager>>().WrapAs<DownloadJobManager, IManageProceeders>()).InstancePerDependency().Named<ProceederSource>("download");
            builder.RegisterType<DownloadJobManager>().SingleInstance();
            builder.RegisterType<DownloadJob>().InstancePerDependency();
            builder.RegisterType<ResumeDownloadJob>().InstancePerDependency();

            // The upload state starts as null, so subscribers receive null until a value is
            // published.
            builder.RegisterInstance(new BehaviorSubject<UpGround>(null)).SingleInstance();
            // WithAttributeFiltering makes Autofac honour key filter attributes on the Uploader
            // constructor's parameters. The same applies to the Downloader below.
            builder.RegisterType<Util.Resume2.Uploader>().SingleInstance().WithAttributeFiltering().As<IUploader2>();
            builder.RegisterInstance(new BehaviorSubject<DownGround>(null)).SingleInstance();
            builder.RegisterType<Util.Resume2.DL.Downloader>().SingleInstance().WithAttributeFiltering().As<IDownloader2>();
            builder.RegisterType<TaskObserver>().SingleInstance();
            builder.RegisterType<ParaWork>().SingleInstance();
            // A new timer is made per dependency, and because it is externally owned the container
            // never disposes it, so its consumer must.
            builder.RegisterType<PenaltyTimer>().InstancePerDependency().ExternallyOwned().As<IPenaltyTimer>().As<IImmuablePenaltyTimer>();
            // This is the unkeyed ILiteDatabase registration, used for resume jobs. The cloud sync
            // store is reached only through the GetCloudSyncStore delegate, so the two databases
            // are never confused by type.
            builder.Register<ILiteDatabase>((resolver) =>
            {
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Syvidor Inc", "Mivoto", "ResumeJobs2", "Jobs.db");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // No checkpoints, as for the cloud sync database.
                return _overrideResumeJobs2Database?.Invoke() ?? new LiteDatabase(new ConnectionString { Filename = file }) { CheckpointSize = 0 };
            }).SingleInstance();
            // One SaveToDb instance backs both the uploader's and the downloader's save interface.
            builder.RegisterType<Util.Resume2.SaveToDb>().SingleInstance().As<Util.Resume2.Uploader.ISave>().As<Util.Resume2.DL.Downloader.ISave>();
            builder.RegisterType<RecoverMyfolderUsecase>().SingleInstance();
            builder.RegisterType<Subject<OpenSyncRoot>>().SingleInstance().AsImplementedInterfaces();
            builder.RegisterType<Subject<DeleteTenantData>>().SingleInstance().AsImplementedInterfaces();
            builder.RegisterType<FileModifier>().SingleInstance();
            builder.RegisterType<Subject<OpenCloudSyncStatus>>().SingleInstance().AsImplementedInterfaces();
            if (_includeObjectStorageSyncEngine)
            {
                builder.RegisterType<Util.CloudSync.OnDemandConnector>().SingleInstance().AsImplementedInterfaces();
                // Registered also as the concrete type, so both kinds of consumer share one
                // instance.
                builder.RegisterType<SyncEngine3>().SingleInstance().AsImplementedInterfaces().As<SyncEngine3>();
                builder.RegisterType<FileIdentityConverterUsecase>().SingleInstance();
            }
            builder.RegisterType<QualificationTestUsecase>().SingleInstance();
            builder.RegisterType<GetLoggedInUserHashUsecase>().SingleInstance();
            builder.RegisterType<UnlinkMivotoSyncUsecase>().SingleInstance();
            builder.RegisterType<RemoveTenantContentsUsecase>().SingleInstance();
            builder.RegisterType<ComparePathUsecase>().SingleInstance();
            builder.RegisterType<ManageMivotoSyncRootFolderUsecase>().SingleInstance();
            builder.RegisterType<ValidateFolderForMivotoSyncUsecase>().SingleInstance();
            builder.RegisterType<PathsService>().SingleInstance();
            builder.RegisterType<VerifyEnterpriseFeatureUsecase>().SingleInstance();
            builder.RegisterType<GetCsvWriterUsecase>().SingleInstance();
            builder.RegisterType<NavigateFileWithExplorerUsecase>().SingleInstance();
            builder.RegisterType<CheckUpdateUsecase>().SingleInstance();
            builder.RegisterType<ProvideHostDataRepository>().SingleInstance();
            // The lambda runs on each invocation of the usecase, so a fresh decryptor can be
            // produced per call.
            builder.RegisterInstance(new CreateHostDecryptorUsecase(() =>
            {
                return YCodec.Codec().CreateDecryptor();
            }));
            // Host data is read from the folder the executable started from.
            builder.RegisterInstance(new GetHostDataDirUsecase(() => Application.StartupPath));
            builder.RegisterType<ManageMivotoSyncConfigUsecase>().SingleInstance();
            builder.RegisterType<ManualUnregister>().SingleInstance();
            {
                // Captured while Load runs, so the usecase returns the context of the thread that
                // built the container, possibly null.
                var context = SynchronizationContext.Current;
                builder.RegisterInstance(new GetUIThreadSynchronizationContextUsecase(() => context));
            }
            // Strips a leading base path using a case-sensitive prefix test. For example, full
            // "C:\a\b\c.txt" with part "C:\a" gives "b\c.txt"; if full does not start with part,
            // it is returned unchanged.
            builder.RegisterInstance(new TryToGetRelativePathUsecase((full, part) => !full.StartsWith(part) ? full : full.Substring(part.Length).TrimStart('\\') ));
            // Has no lifetime set, so each resolve creates a new factory.
            builder.RegisterType<UserInterfaceFactory>();

            // Given a form, returns a runner for actions on that form. An action is dropped if the
            // form is disposed or disposing, sent with a blocking Invoke when called from another
            // thread, and otherwise run directly.
            builder.RegisterInstance(new RunOnItsThreadUsecase((form) => { return (Action action) => {
                if (form.IsDisposed || form.Disposing)
                    return;
                if (form.InvokeRequired)
                    form.Invoke(action);
                else
                    action();
            }; }));

            builder.RegisterType<AcceptOnceUsecase>().SingleInstance();

            builder.RegisterType<CheckUpdateUsecase.AssemblyReflectionAccessorWithAssemblyFileVersion>().SingleInstance();
            // Keeps the text before the first hyphen: "1.2.3-beta" becomes "1.2.3", and a version
            // without a hyphen is returned whole.
            builder.RegisterInstance(new GetSimplifiedVersionUsecase((version) => version.Split('-')[0]));
            builder.RegisterType<CheckUpdateUsecase.SparkleLogger>().SingleInstance();
            builder.RegisterType<Sha256Usecase>().SingleInstance();

            builder.RegisterType<DriveHelper>().SingleInstance();

            builder.RegisterType<ConfirmToUseMivotoSyncUsecase>().SingleInstance();
            // Registered only under its implemented interfaces, so it cannot be resolved by its
            // concrete type.
            builder.RegisterType<SuggestPlanUpgrade>().SingleInstance().AsImplementedInterfaces();
        }
    }
}
