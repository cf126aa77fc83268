using System;
using System.Drawing;
using System.Linq;
using System.Reactive.Disposables;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Mivoto.Exceptions;
using Mivoto.Interfaces;
using Mivoto.Properties;
using Mivoto.Repositories;
using Mivoto.Usecases;
using Mivoto.Util;
using Libms2;
using Libms2.Model;
using Libms2.Models;
using Libms2.Utils;
using NLog;
using UserEntry = Libms2.Model.UserEntry;

namespace Mivoto
{
    /// <summary>
    /// The session with the service: the sign-in (Conn2Mivoto), the signed-in user and team, the
    /// token's refresh, and the web API calls of the screens, sent through Libms2's MacCli. This
    /// file holds the core; each area adds its calls in a partial file of its own
    /// (MivotoClient.&lt;Area&gt;.cs) built on CallAsync.
    /// </summary>
    public partial class MivotoClient : IGetUsersMeApi, IControlRefreshToken
    {
        /// <summary>
        /// The user's own folder as the screens and the sync engine know it, and as the service
        /// takes it (RecoverMyfolderUsecase maps the one to the other).
        /// </summary>
        public const string MyFolderId = "01";
        public const string MyFolderIdForStorm = "0";

        /// <summary>
        /// The folder whose nodes are the user's projects, and the sync root's folder of them.
        /// </summary>
        public const string ProjectListId = "projects";
        public const string ProjectsFolderId = "root";

        /// <summary>
        /// Statuses whose JSON body is handed to the caller as HttpErrorWithJsonException(ErrorModel).
        /// </summary>
        private static readonly int[] ErrorStatuses = { 400, 401, 403, 404, 409, 422 };

        private static readonly TimeSpan RefreshPeriod = TimeSpan.FromMinutes(1);
        private static readonly TimeSpan RefreshSpareTime = TimeSpan.FromMinutes(10);

        private readonly Logger Log = LogManager.GetLogger("Connection");
        private readonly MacCli macCli;
        private readonly CliCnf cliCnf;
        private readonly CliTok cliTok;
        private readonly CliTokUtil cliTokUtil;
        private readonly ProvideHostDataRepository hostData;
        private readonly VerifyEnterpriseFeatureUsecase verifyEnterpriseFeature;
        private readonly Timer refreshTimer;
        private int refreshSuspended;
        private HostEnvironment hostEnv;
        private readonly Sharpbrake.Client.AirbrakeNotifier airbrake;
        private readonly Dokannp3Remote dokannp3Remote;
        private readonly MivotoEndPointServer endPointServer;

        /// <summary>
        /// The password of the sign-in, which the drives' AFP login takes.
        /// </summary>
        private string connPassword;

        /// <summary>
        /// Where the session's events are raised (the context of the Conn2Mivoto call).
        /// </summary>
        private SynchronizationContext sessionUi;

        private readonly IComponentContext container;

        public MivotoClient(MacCli macCli, CliCnf cliCnf, CliTok cliTok, CliTokUtil cliTokUtil,
            ProvideHostDataRepository hostData, VerifyEnterpriseFeatureUsecase verifyEnterpriseFeature,
            Sharpbrake.Client.AirbrakeNotifier airbrake, Dokannp3Remote dokannp3Remote, MivotoEndPointServer endPointServer,
            IComponentContext container = null)
        {
            this.container = container;
            this.macCli = macCli;
            this.cliCnf = cliCnf;
            this.cliTok = cliTok;
            this.cliTokUtil = cliTokUtil;
            this.hostData = hostData;
            this.verifyEnterpriseFeature = verifyEnterpriseFeature;
            this.airbrake = airbrake;
            this.dokannp3Remote = dokannp3Remote;
            this.endPointServer = endPointServer;
            refreshTimer = new Timer(_ => RefreshIfNearExpiry());
            // Each new refresh token is kept for the next start (ConnInfo.AllowRe).
            macCli.RefreshByDone = _ =>
            {
                if (LoggedIn) cliTokUtil.Save(Host, Login);
            };
        }

        /// <summary>
        /// Cancelled by the user; callers show no error for it.
        /// </summary>
        public class UserCancelException : Exception
        {
        }

        public event EventHandler MivotoLoginDone;
        public event EventHandler MivotoDisconn;
        public event EventHandler<EventArgClasses.RunNativeAppAuthEventArgs> RunNativeAppAuth;
        public event EventHandler ConnProgressChanged;
        public event Action<DigestRegistryAccessor> OnDigestRegistryAccessorAvail;
        public event Action<DigestRegistry.OnlyAccountNotEmail> OnAccountRefAvail;

        /// <summary>
        /// The progress of the connection being made in percent; -1 before any, -100 when it
        /// failed (LastConnError tells why).
        /// </summary>
        public int ConnProgress { get; private set; } = -1;
        public Exception LastConnError { get; private set; }

        /// <summary>
        /// Signed in: the token and the user are there.
        /// </summary>
        public bool LoggedIn { get; private set; }

        /// <summary>
        /// Signed in and the team known: the session is ready for the screens.
        /// </summary>
        public bool Ready { get; private set; }

        /// <summary>
        /// The connection was made by the program's start, not by the user at the login window.
        /// </summary>
        public bool IsStartUpConn { get; set; }

        /// <summary>
        /// The domain signed in to, as the hosts data names it.
        /// </summary>
        public string Host { get; private set; }
        public string Login { get; private set; }
        public string UserId { get; private set; }
        public UserEntry Me { get; private set; }
        public Enterprise Enterprise { get; private set; }
        public EnterpriseFeature EnterpriseFeature { get; private set; }

        public bool IsVisitor => Me?.role == "visitor";
        public bool IsVisitorOrPartner => IsVisitor || Me?.role == "partner";

        /// <summary>
        /// The service's web pages: files, dashboard, user settings, activity log.
        /// </summary>
        public string Webf => WebUrl("/files");
        public string Webd => WebUrl("/dashboard");
        public string Webu => WebUrl("/users/edit");
        public string Weba => WebUrl("/activities");

        private string WebUrl(string path) => hostEnv.request_protocol + "://" + hostEnv.request_host_base + path;

        /// <summary>
        /// The service environment of the domain the settings designate.
        /// </summary>
        public HostEnvironment GetDesignatedHostEnv()
        {
            return hostData.GetHosts().GetHostEnv(Settings.Default.DesignatedHost) ?? throw new HostEnvNotFoundException();
        }

        /// <summary>
        /// Connects in the background: the domain's environment from the hosts data, the sign-in,
        /// the user, then the team. ConnProgressChanged tells the progress, then MivotoLoginDone
        /// or the failure (ConnProgress -100, LastConnError); the events come on the caller's
        /// synchronization context.
        /// </summary>
        public void Conn2Mivoto(ConnInfo connInfo)
        {
            var ui = sessionUi = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                try
                {
                    await ConnectAsync(connInfo, ui);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Connection failure");
                    LastConnError = ExceptionDecomposer.TryDecompose(e);
                    SetProgress(ui, -100);
                }
            });
        }

        private async Task ConnectAsync(ConnInfo ci, SynchronizationContext ui)
        {
            LoggedIn = Ready = false;
            refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            LastConnError = null;
            SetProgress(ui, 0);

            var hosts = hostData.GetHosts();
            var env = hosts.GetHostEnv(ci.Host ?? "") ?? throw new HostEnvNotFoundException();
            var host = hosts.ToLongName(ci.Host);
            hostEnv = env;
            cliCnf.WithAuthUrlPrefix(env.request_protocol + "://" + env.request_host_auth)
                .WithAPIUrlPrefix(env.request_protocol + "://" + env.request_host_api + "/")
                .WithClientId(env.request_client_id)
                .WithClientSecret(env.request_client_secret)
                .WithOreOre(env.debugging_allow_invalid_ssl_certificate ?? false);
            SetProgress(ui, 20);

            if (!ci.ForceSkipAuth)
            {
                string login;
                cliTok.Clear();
                var kept = ci.AllowRe ? cliTokUtil.Load(host, ci.U) : null;
                if (kept != null)
                {
                    login = ci.U;
                    cliTok.Digest = DigestRegistry.Get(new DigestRegistry.OnlyAccountNotEmail(login), ci.Team, host) ?? "";
                    macCli.ApplyRefreshTokenFromLastLogin(kept, login);
                }
                else
                {
                    var request = new AuthRequest().WithUP(ci.U, ci.P ?? "").WithAuth2Support(true).WithTeam(ci.Team);
                    if (!string.IsNullOrEmpty(ci.C))
                        request.WithC(ci.C);
                    login = macCli.Auth(request).Login;
                }
                var accountRef = new DigestRegistry.OnlyAccountNotEmail(login);
                cliTok.Digest = DigestRegistry.Get(accountRef, ci.Team, host) ?? "";
                var digestIO = new DigestRegistryAccessor(digest =>
                {
                    DigestRegistry.Put(accountRef, ci.Team, host, digest);
                    cliTok.Digest = digest;
                });
                Raise(ui, () => OnAccountRefAvail?.Invoke(accountRef));
                Raise(ui, () => OnDigestRegistryAccessorAvail?.Invoke(digestIO));
            }
            SetProgress(ui, 50);

            Me = await GetUsersMeAsync() ?? throw new PleaseUpdatePaymentException();
            UserId = Me.id;
            Login = Me.login;
            Host = host;
            connPassword = ci.P;
            LoggedIn = true;
            SetProgress(ui, 75);

            Enterprise = await GetEnterpriseAsync();
            EnterpriseFeature = verifyEnterpriseFeature.Verify(Enterprise);
            cliTokUtil.Save(Host, Login);
            Ready = true;
            refreshTimer.Change(RefreshPeriod, RefreshPeriod);
            SetProgress(ui, 100);
            Raise(ui, () => MivotoLoginDone?.Invoke(this, EventArgs.Empty));
        }

        private void SetProgress(SynchronizationContext ui, int progress)
        {
            ConnProgress = progress;
            Raise(ui, () => ConnProgressChanged?.Invoke(this, EventArgs.Empty));
        }

        private static void Raise(SynchronizationContext ui, Action raise)
        {
            if (ui == null)
                raise();
            else
                ui.Post(_ => raise(), null);
        }

        /// <summary>
        /// Ends the session (a logout, or the session lost: reason): no more refresh, and no token
        /// kept for the next start. LastConnError keeps the reason; MivotoDisconn tells the windows
        /// and the engines.
        /// </summary>
        public void Disconn(Exception reason = null)
        {
            refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (!LoggedIn)
                return;
            LoggedIn = Ready = false;
            ConnProgress = -1;
            LastConnError = reason;
            cliTok.Clear();
            cliTokUtil.Save(Host, Login);
            Raise(sessionUi, () => MivotoDisconn?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// Opens the team's contract page, where the payment is brought up to date.
        /// </summary>
        public void PleaseUpdatePayment()
        {
            try
            {
                System.Diagnostics.Process.Start("https://app." + Host + "/contract");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Open browser failure");
            }
        }

        /// <summary>
        /// One web API call with the session's token (MacCli refreshes it within 10 minutes of
        /// its expiry). A JSON error body of a 4xx answer comes as HttpErrorWithJsonException
        /// with its ErrorModel; ExceptionDecomposer turns its code into the typed exception.
        /// </summary>
        private Task<T> CallAsync<T>(BaseRequest request)
        {
            return macCli.GetJsonResponseAsync<T>(request.JsonModelForHttpError(typeof(ErrorModel), ErrorStatuses));
        }

        /// <summary>
        /// CallAsync for the callers that wait: its error comes as it is, not in an
        /// AggregateException. It runs off the caller's context, whose thread (the UI's) waits here.
        /// </summary>
        private T Call<T>(BaseRequest request)
        {
            return Task.Run(() => CallAsync<T>(request)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// An image the service answers (a thumbnail, an avatar, a group icon); null when it has
        /// none (404).
        /// </summary>
        private Task<Bitmap> CallImageAsync(BaseRequest request)
        {
            return CallAsync<Bitmap>(request.ReturnValueForHttpError(null, 404)
                .ResponseDecoder(answer => answer.result = new Bitmap(answer.responseStream)));
        }

        /// <summary>
        /// The signed-in user; null when the team's payment is due (402).
        /// </summary>
        public Task<UserEntry> GetUsersMeAsync()
        {
            return CallAsync<UserEntry>(new BaseRequest("/users/me").ReturnValueForHttpError(null, 402));
        }

        /// <summary>
        /// The signed-in user's team, with its settings, as the service has it now.
        /// </summary>
        public Task<Enterprise> GetEnterpriseAsync()
        {
            var id = Me?.enterprises?.entries?.FirstOrDefault()?.id ?? "";
            return CallAsync<Enterprise>(new BaseRequest("/enterprises/{id}").Path("id", Utenc.UrlEncode(id)));
        }

        /// <summary>
        /// Requests access for this device; the answer's digest is the device's from then on.
        /// </summary>
        public Task<UsersDevicesResponse> PostUsersDevicesAsync(UsersDevicesRequest request)
        {
            return CallAsync<UsersDevicesResponse>(new BaseRequest("/users/devices").Post().Json(request));
        }

        /// <summary>
        /// Completes once this device is permitted; before that it fails with the device's code.
        /// </summary>
        public Task GetUsersDevicesAuthUrlAsync()
        {
            return CallAsync<UsersDevicesAuthUrlResponse>(new BaseRequest("/users/devices/auth_url"));
        }

        /// <summary>
        /// Refreshes the token now.
        /// </summary>
        public void RunRefreshToken()
        {
            macCli.Refresh(UserId);
        }

        /// <summary>
        /// Holds the session's own refresh (each minute, within 10 minutes of the token's expiry)
        /// until as many ResumeRefreshToken calls.
        /// </summary>
        public void SuspendRefreshToken()
        {
            Interlocked.Increment(ref refreshSuspended);
        }

        public void ResumeRefreshToken()
        {
            Interlocked.Decrement(ref refreshSuspended);
        }

        public IDisposable SuspendRefreshTokenUntilDispose()
        {
            SuspendRefreshToken();
            return Disposable.Create(ResumeRefreshToken);
        }

        private void RefreshIfNearExpiry()
        {
            if (!LoggedIn || refreshSuspended > 0 || cliTok.ExpiresIn - DateTime.Now >= RefreshSpareTime)
                return;
            try
            {
                RunRefreshToken();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Refreshing the token failed");
                // Refused by the service, not only unreachable: the session is over.
                if (!(e is CommException) || (e.InnerException as System.Net.WebException)?.Response != null)
                    Disconn(e);
            }
        }

        /// <summary>
        /// A random password of letters and digits.
        /// </summary>
        public string GeneratePassword(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            var bytes = new byte[length];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }
    }
}
