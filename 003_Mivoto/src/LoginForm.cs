/*
 * Drives the sign-in window: it collects host, account, password and team from the login page,
 * hands them to MivotoClient.Conn2Mivoto, and then switches pages as the client reports progress
 * and errors. Progress arrives through ConnProgressChanged. A value of zero or more shows the
 * progress page, and -100 means the attempt failed, so LastConnError decides whether to ask for a
 * one-time code, a team or a device access request, or to return to the login page with a message.
 * While a device access request is pending, a five-second timer polls the server and resumes the
 * login once the device is allowed. Every follow-up step reuses the ConnInfo built for the
 * attempt, and a finished login stores its values in PSt before the form closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Web;
using System.Windows.Forms;
using Autofac;
using Mivoto.EventArgClasses;
using Mivoto.Exceptions;
using Mivoto.Extensions;
using Mivoto.Extensions.RxEx;
using Mivoto.Properties;
using Mivoto.Util;
using Libms2.Exceptions;
using Libms2.Model;
using Libms2.Models;
using static Libms2.Utils.DigestRegistry;
using Newtonsoft.Json;
using NLog;
using Sharpbrake.Client;
using IContainer = System.ComponentModel.IContainer;

namespace Mivoto
{
    public class LoginForm : Form
    {
        private readonly AirbrakeNotifier airbrake;
        private readonly MivotoClient client;
        /// <summary>
        /// Values of the current attempt. Set on a login click, or lazily by EnsureConnInfo, and
        /// reused by every later Conn2Mivoto call so the code and skip flag are added to the same
        /// object.
        /// </summary>
        private ConnInfo connInfo;

        /// <summary>
        /// Delivered by the client's OnDigestRegistryAccessorAvail.
        /// AccessRequestPage_OnRequestClick writes the new digest through it, so that event must
        /// have fired before a request is sent.
        /// </summary>
        private DigestRegistryAccessor digestIO;
        private OnlyAccountNotEmail accountRef;

        private Logger Log = LogManager.GetLogger("Connection");

        public readonly IComponentContext container;

        public LoginForm(IComponentContext container,
            AirbrakeNotifier airbrake,
            MivotoClient client
        )
        {
            InitializeComponent();

            this.container = container;
            this.airbrake = airbrake;
            this.client = client;

            // These handlers are removed in Disposed below: the client is injected and can outlive
            // this form, and its events would otherwise keep calling into a disposed form.
            client.MivotoLoginDone += jc_MivotoLoginDone;
            client.OnDigestRegistryAccessorAvail += Client_OnDigestRegistryAccessorAvail;
            client.OnAccountRefAvail += Client_OnAccountRefAvail;

            Disposed += (a, b) =>
            {
                client.MivotoLoginDone -= jc_MivotoLoginDone;
                client.OnDigestRegistryAccessorAvail -= Client_OnDigestRegistryAccessorAvail;
                client.OnAccountRefAvail -= Client_OnAccountRefAvail;
            };

            // The Rx subscriptions are handed to autoDisposer instead. The progress value is read
            // back from client.ConnProgress, not taken from the event args.
            autoDisposer.Add(Observable.FromEventPattern(h => client.ConnProgressChanged += h, h => client.ConnProgressChanged -= h)
                .Subscribe(_ => onConnProgressChanged(client.ConnProgress)));
            // When the client switches to native app authentication, this window simply closes.
            autoDisposer.Add(Observable.FromEventPattern<EventArgClasses.RunNativeAppAuthEventArgs>(
                h => client.RunNativeAppAuth += h,
                h => client.RunNativeAppAuth -= h
            ).Subscribe(_ => Close()));


            Icon = Resources.FormIco;

            loginPage.Domain = Settings.Default.DesignatedHost;
            // A fixed host keeps DesignatedHost and locks the field. Otherwise the host saved
            // under "LH" by the last finished login replaces it, if one was saved.
            if (Settings.Default.IsHostFixed)
            {
                loginPage.DomainEditable = false;
            }
            else
            {
                loginPage.DomainEditable = true;

                var lastInputHost = PSt.Gets("LH", "");
                if (!string.IsNullOrEmpty(lastInputHost))
                {
                    loginPage.Domain = lastInputHost; //復元
                }
            }

            // Restores the values saved by jc_MivotoLoginDone, using an empty string when nothing
            // was saved.
            loginPage.SetAccountPassword(PSt.Gets("LU", ""), PSt.Gets("LP", ""));
            if (Settings.Default.MCSDisableInputTeamAccount)
            {
                loginPage.EnableInputTeamAccount = false;
            }
            loginPage.TrialVisible = Settings.Default.DisplayTrial;

            loginPage.OnLoginClick += LoginPage_OnLoginClick;
            loginPage.OnCancelClick += LoginPage_OnCancelClick;
            loginPage.OnPasswordReset += LoginPage_OnPasswordReset;
            loginPage.OnTrialClick += LoginPage_OnTrialClick;

            oneTimePage.OnRequestAuthCodeAgain += OneTimePage_OnRequestAuthCodeAgain;
            oneTimePage.OnCancelClick += OneTimePage_OnCancelClick;
            oneTimePage.OnLoginClick += OneTimePage_OnLoginClick;

            accessRequestPage.OnLogoutClick += AccessRequestPage_OnLogoutClick;
            accessRequestPage.OnRequestClick += AccessRequestPage_OnRequestClick;
            accessRequestInProgressPage.OnLogoutClick += AccessRequestInProgressPage_OnLogoutClick;
        }

        private void LoginPage_OnTrialClick(object sender, EventArgs e)
        {
            //
            // 体験版を開く
            //
            try
            {
                // Process.Start with a URL opens the sign-up page of DesignatedHost in the default
                // browser. Any failure is logged and shown in a message box instead of escaping
                // the handler.
                Process.Start("https://" + Settings.Default.DesignatedHost + "/users/sign_up");
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Open browser failure");
                MessageBox.Show("ブラウザーを開くことができません。");
            }
        }

        private void onConnProgressChanged(int connProgress)
        {
            // Any value of zero or more counts as progress. The progress page only replaces the
            // login page: with 40 arriving while the one-time page is showing, that page stays and
            // only the progress value is updated.
            if (connProgress >= 0)
            {
                if (loginPage.Visible)
                    this.SetActivePage(loadingWithProgressPage);
                loadingWithProgressPage.SetProgress(connProgress);
            }

            // -100 marks a failed attempt. Other negative values are ignored, and -100 with no
            // LastConnError changes nothing.
            if (connProgress == -100)
            {
                var error = client.LastConnError;

                // Device-restriction errors are checked before ErrorInfoParser, so they always
                // lead to the access request pages rather than to a generic message.
                if (error is RequestHeaderHasNoDigestException ||
                    error is NoDeviceHasBeenRegisteredException
                )
                {
                    this.SetActivePage(accessRequestPage);
                    return;
                }
                // The device is registered but still awaits approval, so polling starts on the
                // in-progress page.
                if (error is ThisDeviceDoesNotBePermittedByAdminException)
                {
                    this.SetActivePage(accessRequestInProgressPage);
                    timerKeepAuth.Start();
                    return;
                }
                if (error is DeviceExistsButDigestWrongException)
                {
                    this.SetActivePage(accessRequestPage);
                    return;
                }

                if (error != null)
                {
                    var info = ErrorInfoParser.Parse(error);

                    // An invalid code reopens the one-time page with an error. Otherwise that page
                    // shows the HOTP hint only in HOTP mode.
                    if (info.invalidOnetimeToken)
                    {
                        oneTimePage.ResetPage(info.HOTP, strings.Err_invalid_onetime_token);
                        this.SetActivePage(oneTimePage);
                        return;
                    }
                    if (info.showOneTimeInput)
                    {
                        oneTimePage.ResetPage(info.HOTP, info.HOTP ? strings.HOTPMessage : null);
                        this.SetActivePage(oneTimePage);
                        return;
                    }
                    if (info.showTeamInput)
                    {
                        loginPage.ShowTeamInput();
                        this.SetActivePage(loginPage);
                        return;
                    }
                    // A cancelled attempt leaves the current page as it is.
                    if (info.userCancelled) return;

                    ReturnToLoginPage(new ApplicationException(info.message));

                    // GetBaseException returns the innermost exception, so a wrapped payment error
                    // still triggers PleaseUpdatePayment, after the login page shows the message.
                    if (error.GetBaseException() is PleaseUpdatePaymentException)
                        client.PleaseUpdatePayment();
                }
            }
        }

        private void Client_OnAccountRefAvail(OnlyAccountNotEmail accountRef)
        {
            this.accountRef = accountRef;
        }

        private void Client_OnDigestRegistryAccessorAvail(DigestRegistryAccessor digestIO)
        {
            this.digestIO = digestIO;
        }

        private void AccessRequestInProgressPage_OnLogoutClick(object sender, EventArgs e)
        {
            ReturnToLoginPage();
        }

        private string MyDescription => Environment.MachineName ?? "";
        private string MyDetail => Environment.MachineName ?? "";

        private async void AccessRequestPage_OnRequestClick(object sender, EventArgs e)
        {
            //
            // ダイジェスト生成
            //
            this.SetActivePage(loadingPage);
            try
            {
                // The response carries a digest, which is stored through digestIO before polling
                // for approval starts.
                var r = await client.PostUsersDevicesAsync(new UsersDevicesRequest
                {
                });
                digestIO.Setter(r.digest);

                GotoRequestInProgress();
            }
            catch (HttpErrorWithJsonException ex)
            {
                Log.Debug(ex, "PostUsersDevices failure");

                // This code means a request for this device already exists, so it is treated as
                // sent and polling begins. Any other error returns to the request page so the user
                // can retry.
                if (ex.Json is ErrorModel err && err.code == "same_uuid_exists_in_enterprise")
                {
                    this.SetActivePage(accessRequestInProgressPage);
                    timerKeepAuth.Start();
                    return;
                }
                this.SetActivePage(accessRequestPage);
            }
            catch (Exception ex)
            {
                Log.Debug(ex, "PostUsersDevices failure");
                this.SetActivePage(accessRequestPage);
            }
        }

        private void GotoRequestInProgress()
        {
            this.SetActivePage(accessRequestInProgressPage);

            timerKeepAuth.Start();
        }

        private void AccessRequestPage_OnLogoutClick(object sender, EventArgs e)
        {
            ReturnToLoginPage();
        }

        /// <summary>
        /// A connection that this window did not start (the start's, with the stored account) is
        /// continued with what the login page shows, as a login click would.
        /// </summary>
        private void EnsureConnInfo()
        {
            if (connInfo == null)
                connInfo = ConnInfoOfLoginPage();
        }

        /// <summary>
        /// Snapshot of the login page's fields. AllowRe is always false for attempts started from
        /// this form.
        /// </summary>
        private ConnInfo ConnInfoOfLoginPage() => new ConnInfo()
        {
            U = loginPage.Account,
            P = loginPage.Password,
            Team = loginPage.TeamAccount,
            Host = loginPage.Domain,
            AllowRe = false
        };

        /// <summary>
        /// Sends the same ConnInfo again, with C set to the code typed on the one-time page.
        /// </summary>
        private void OneTimePage_OnLoginClick(object sender, EventArgs e)
        {
            EnsureConnInfo();
            connInfo.C = oneTimePage.AuthCode;
            client.Conn2Mivoto(connInfo);
            this.SetActivePage(loadingWithProgressPage);
        }

        private void OneTimePage_OnRequestAuthCodeAgain(object sender, EventArgs e)
        {
            EnsureConnInfo();
            // Reconnects with C cleared, so the attempt is repeated without a code.
            connInfo.C = null;
            client.Conn2Mivoto(connInfo);
            this.SetActivePage(loadingWithProgressPage);
        }

        private void OneTimePage_OnCancelClick(object sender, EventArgs e)
        {
            ReturnToLoginPage();
        }

        private void LoginPage_OnPasswordReset(object sender, EventArgs e)
        {
            var host = loginPage.Domain;
            // An empty domain falls back to a fixed host, so the reset link always has a host.
            if (host.Length == 0)
            {
                host = "service.example";
            }

            Process.Start("https://" + host + "/users/password/new");
        }

        private void LoginPage_OnCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        private void LoginPage_OnLoginClick(object sender, EventArgs e)
        {
            // A login click always starts from a fresh ConnInfo, dropping any code or
            // ForceSkipAuth left by an earlier attempt.
            connInfo = ConnInfoOfLoginPage();

            client.Conn2Mivoto(connInfo);
            this.SetActivePage(loadingWithProgressPage);
        }

        private void jc_MivotoLoginDone(object sender, EventArgs e)
        {
            // Values are saved only when this form built or continued the attempt. "LU" is then
            // overwritten with the client's Login when the sender is a MivotoClient, so the saved
            // value is the client's rather than what was typed.
            if (connInfo != null)
            {
                PSt.Sets("LH", connInfo.Host);
                PSt.Sets("LU", connInfo.U);
                PSt.Sets("LP", connInfo.P);

                if (sender is MivotoClient jc)
                    PSt.Sets("LU", jc.Login);

            }
            // Mono ignores Close while a modal dialog (the start's update check) disables the
            // form: it closes once the dialog has ended.
            if (!Enabled)
                EnabledChanged += (s, a) => BeginInvoke((Action)Close);
            Close();
        }

        private void LoginForm_Load(object sender, EventArgs e)
        {
            AnalyticsShim.TrackEvent("Open login");

            // If the client is already connecting when the form loads, the progress page shows the
            // current value instead of the login page.
            var connProgress = client.ConnProgress;
            if (connProgress >= 0)
            {
                this.SetActivePage(loadingWithProgressPage);
                loadingWithProgressPage.SetProgress(connProgress);
            }
            else
            {
                this.SetActivePage(loginPage);
            }
        }




        private bool IsWip => loadingWithProgressPage.Visible || loadingPage.Visible;

        private void ReturnToLoginPage(Exception error = null)
        {
            // Stopping the timer ends approval polling, so no further tick switches pages after
            // the user has gone back.
            timerKeepAuth.Stop();

            this.SetActivePage(loginPage);

            if (error != null)
                loginPage.SetErrorMessage(error.Message);
        }

        private async void timerKeepAuth_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so no tick fires while the request is awaited. Every
            // branch that keeps waiting restarts it, giving one poll about every 5000 ms.
            timerKeepAuth.Stop();

            this.SetActivePage(loadingPage);
            try
            {
                await client.GetUsersDevicesAuthUrlAsync();

                ContinueLogin();
            }
            catch (HttpErrorWithJsonException ex)
            {
                Log.Debug(ex, "GetUsersDevicesAuthUrlAsync failure");

                if (ex.Json is ErrorModel err)
                {
                    // Both of these codes send the user back to make a new access request.
                    // not_set_device_restriction means no approval is needed, so the login
                    // continues at once.
                    if (err.code == "no_device_has_been_registered")
                    {
                        this.SetActivePage(accessRequestPage);
                        return;
                    }
                    if (err.code == "device_exists_but_digest_wrong")
                    {
                        this.SetActivePage(accessRequestPage);
                        return;
                    }
                    if (err.code == "not_set_device_restriction")
                    {
                        ContinueLogin();
                        return;
                    }
                    // Any other code, a body that is not an ErrorModel, or a non-HTTP failure
                    // keeps waiting and schedules the next poll.
                    this.SetActivePage(accessRequestInProgressPage);
                    timerKeepAuth.Start();
                }
                else
                {
                    this.SetActivePage(accessRequestInProgressPage);
                    timerKeepAuth.Start();
                }

            }
            catch (Exception ex)
            {
                Log.Debug(ex, "GetUsersDevicesAuthUrlAsync failure");
                this.SetActivePage(accessRequestInProgressPage);
                timerKeepAuth.Start();
            }
        }

        /// <summary>
        /// Reconnects with the same ConnInfo, no code and ForceSkipAuth set. This runs once polling
        /// succeeds or the server reports that no device restriction is set.
        /// </summary>
        private void ContinueLogin()
        {
            EnsureConnInfo();
            connInfo.C = null;
            connInfo.ForceSkipAuth = true;
            client.Conn2Mivoto(connInfo);
            this.SetActivePage(loadingWithProgressPage);
        }

        private void LoginForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the form and, when a message is given, puts it on the login page. Null leaves any
        /// current message unchanged.
        /// </summary>
        public void ShowWith(string withErrorMessage)
        {
            Show();
            if (withErrorMessage != null)
                loginPage.SetErrorMessage(withErrorMessage);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns timerKeepAuth, so the timer is disposed here. The pages are disposed
            // by the base class as child controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every page and adds all of them to Controls at once. Which page shows is decided
        /// later by SetActivePage in Load and the handlers. The timer interval of 5000 ms is the
        /// approval poll period.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(LoginForm));
            loginPage = new Pages.LoginPage();
            loadingWithProgressPage = new Pages.LoadingWithProgressPage();
            oneTimePage = new Pages.OneTimePage();
            accessRequestPage = new Pages.AccessRequestPage();
            accessRequestInProgressPage = new Pages.AccessRequestInProgressPage();
            timerKeepAuth = new System.Windows.Forms.Timer(components);
            loadingPage = new Pages.LoadingPage();
            autoDisposer = new Components.AutoDisposer();
            SuspendLayout();
            //
            // loginPage
            //
            resources.ApplyResources(loginPage, "loginPage");
            loginPage.Domain = "";
            loginPage.DomainEditable = true;
            loginPage.EnableInputTeamAccount = true;
            loginPage.Name = "loginPage";
            //
            // loadingWithProgressPage
            //
            resources.ApplyResources(loadingWithProgressPage, "loadingWithProgressPage");
            loadingWithProgressPage.Name = "loadingWithProgressPage";
            //
            // oneTimePage
            //
            resources.ApplyResources(oneTimePage, "oneTimePage");
            oneTimePage.Name = "oneTimePage";
            oneTimePage.RequestAuthCodeAgainEnabled = true;
            //
            // accessRequestPage
            //
            resources.ApplyResources(accessRequestPage, "accessRequestPage");
            accessRequestPage.Name = "accessRequestPage";
            //
            // accessRequestInProgressPage
            //
            resources.ApplyResources(accessRequestInProgressPage, "accessRequestInProgressPage");
            accessRequestInProgressPage.Name = "accessRequestInProgressPage";
            //
            // timerKeepAuth
            //
            timerKeepAuth.Interval = 5000;
            timerKeepAuth.Tick += timerKeepAuth_Tick;
            //
            // loadingPage
            //
            resources.ApplyResources(loadingPage, "loadingPage");
            loadingPage.Name = "loadingPage";
            //
            // LoginForm
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(loginPage);
            Controls.Add(oneTimePage);
            Controls.Add(loadingWithProgressPage);
            Controls.Add(accessRequestInProgressPage);
            Controls.Add(loadingPage);
            Controls.Add(accessRequestPage);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LoginForm";
            FormClosed += LoginForm_FormClosed;
            Load += LoginForm_Load;
            ResumeLayout(false);
        }

        private IContainer components;
        private Pages.LoginPage loginPage;
        private Pages.LoadingWithProgressPage loadingWithProgressPage;
        private Pages.OneTimePage oneTimePage;
        private Pages.AccessRequestPage accessRequestPage;
        private Pages.AccessRequestInProgressPage accessRequestInProgressPage;
        private System.Windows.Forms.Timer timerKeepAuth;
        private Pages.LoadingPage loadingPage;
        private Components.AutoDisposer autoDisposer;
    }
}
