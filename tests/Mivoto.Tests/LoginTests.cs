/*
 * Drives the login window and MivotoClient against a local TestServer, whose data each test can
 * change through a delegate before it starts. Every UI step runs inside OnUiThread. Controls are
 * found by name with Find, and PumpUntil waits for a condition, taking a description of what is
 * awaited. Tests cover a normal login, three refused logins, the one-time code page from both the
 * button and a direct connection, device access requests, and token refresh with a later
 * password-free sign-in.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Libms2;
using Mivoto.Pages;
using Newtonsoft.Json.Linq;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>
    /// The login through LoginForm and MivotoClient against the service's stand-in.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Shows LoginForm, types domain, account and password, clicks Login, then runs check
        /// while the form pumps its messages.
        /// </summary>
        private static void WithLoginForm(TestServer server, string domain, string account, string password, Action<LoginForm, MivotoClient> check)
        {
            OnUiThread(() =>
            {
                // A new client is bound to this server for each test.
                var client = server.NewClient();
                // The check runs inside the using block, so the form is only disposed after the
                // check returns.
                using (var form = new LoginForm(null, Airbrake, client))
                {
                    form.Show();
                    var page = Find<LoginPage>(form, "loginPage");
                    page.Domain = domain;
                    page.SetAccountPassword(account, password);
                    // Login is started by clicking the button the way a user would, after the page
                    // fields are filled.
                    Find<Button>(page, "bLogin").PerformClick();
                    check(form, client);
                }
            });
        }

        [Fact]
        public void LogsInWithDomainAccountAndPassword()
        {
            using (var server = new TestServer())
                WithLoginForm(server, "localhost", "alice", "s3cret", (form, client) =>
                {
                    var done = false;
                    // Only counts the event when its sender is this very client.
                    client.MivotoLoginDone += (s, e) => done = s == client;
                    // Both are needed: the event says the login is done, and the disposed form
                    // shows the window closed itself.
                    PumpUntil(() => done && form.IsDisposed, "login done and the form closed");
                    Assert.True(client.Ready);
                    // One tuple comparison checks login, user id, display name and host together.
                    Assert.Equal(("alice", "u1", "Alice Liddell", "localhost"), (client.Login, client.UserId, client.Me.name, client.Host));
                    Assert.Equal("Wonderland", client.Enterprise.name);
                    Assert.Equal(10, client.Enterprise.settings.item_mails.max_limit);
                    Assert.True(client.Enterprise.settings.share_link.create_share_link);
                    Assert.True(client.EnterpriseFeature.UseSync);
                    // The account name typed in is stored under the key LU.
                    Assert.Equal("alice", PSt.Gets("LU", ""));
                });
        }

        [Theory]
        [InlineData("localhost", "wrong", false, "ErrAuthFailure")]
        [InlineData("nowhere", "s3cret", false, "HostEnvNotFound")]
        [InlineData("localhost", "s3cret", true, "PleaseUpdatePaymentException")]
        public void AFailedLoginEndsOnTheLoginPageWithItsMessage(string domain, string password, bool paymentDue, string message)
        {
            // The delegate changes the server data before the server starts, here setting the
            // payment flag for each case.
            using (var server = new TestServer(data => data["enterprise"]["payment_required"] = paymentDue))
                WithLoginForm(server, domain, "alice", password, (form, client) =>
                {
                    var page = Find<LoginPage>(form, "loginPage");
                    var label = Find<Label>(page, "lMessage");
                    // The expected text is looked up in the resource strings by the key named in
                    // the case.
                    var expected = strings.ResourceManager.GetString(message);
                    // The login page must be visible again and show exactly that message.
                    PumpUntil(() => page.Visible && label.Text == expected, "the login page with " + message);
                    Assert.False(client.LoggedIn);
                });
        }

        [Fact]
        public void AnAccountWithAOneTimeCodeGoesToTheCodePageAndNeedsTheRightCode()
        {
            using (var server = new TestServer())
                WithLoginForm(server, "localhost", "bob", "b0b", (form, client) =>
                {
                    var page = Find<OneTimePage>(form, "oneTimePage");
                    var label = Find<Label>(page, "lMessage");
                    PumpUntil(() => page.Visible && label.Text == strings.HOTPMessage, "the code page");

                    Find<TextBox>(page, "tbAuthCode").Text = "wrong";
                    Find<Button>(page, "bLogin").PerformClick();
                    // A wrong code keeps the code page and replaces its message with the refusal.
                    PumpUntil(() => page.Visible && label.Text == strings.Err_invalid_onetime_token, "the code refused");

                    // The server writes the valid code to a file per account under its data
                    // folder, and the test reads it from there.
                    var mailed = File.ReadAllText(Path.Combine(server.DataDir, ".mivoto", "onetime", "bob"));
                    Find<TextBox>(page, "tbAuthCode").Text = mailed;
                    Find<Button>(page, "bLogin").PerformClick();
                    PumpUntil(() => form.IsDisposed, "login done");
                    Assert.Equal("Bob", client.Me.name);
                });
        }

        [Fact]
        public void TheStartsConnectionWithTheStoredAccountTakesTheOneTimeCodeOfTheLoginWindow()
        {
            using (var server = new TestServer())
                OnUiThread(() =>
                {
                    var client = server.NewClient();
                    using (var form = new LoginForm(null, Airbrake, client))
                    {
                        // As at the start: the window shows the stored account while it connects.
                        form.Show();
                        var login = Find<LoginPage>(form, "loginPage");
                        login.Domain = "localhost";
                        login.SetAccountPassword("bob", "b0b");
                        // The connection is started directly on the client, while the window shows
                        // the stored account. The code page of this window must then take the
                        // code.
                        client.Conn2Mivoto(new ConnInfo { Host = "localhost", U = "bob", P = "b0b" });
                        var page = Find<OneTimePage>(form, "oneTimePage");
                        PumpUntil(() => page.Visible, "the code page");
                        Find<TextBox>(page, "tbAuthCode").Text = File.ReadAllText(Path.Combine(server.DataDir, ".mivoto", "onetime", "bob"));
                        Find<Button>(page, "bLogin").PerformClick();
                        PumpUntil(() => form.IsDisposed, "login done");
                        Assert.Equal("Bob", client.Me.name);
                    }
                });
        }

        [Fact]
        public void ATeamThatPermitsOnlyItsDevicesAsksAccessForThisOneAndLogsInOncePermitted()
        {
            using (var server = new TestServer(data => data["enterprise"]["device_restriction"] = true))
                WithLoginForm(server, "localhost", "alice", "s3cret", (form, client) =>
                {
                    var page = Find<AccessRequestPage>(form, "accessRequestPage");
                    PumpUntil(() => page.Visible, "the access request page");
                    // While access is only requested, the client is not ready.
                    Assert.False(client.Ready);

                    // Access requested: the stand-in records the device; once permitted, the login goes on.
                    Find<Button>(page, "bRequest").PerformClick();
                    var waiting = Find<AccessRequestInProgressPage>(form, "accessRequestInProgressPage");
                    PumpUntil(() => waiting.Visible, "the access request in progress page");
                    var file = Path.Combine(server.DataDir, ".mivoto", "devices.json");
                    var devices = JArray.Parse(File.ReadAllText(file));
                    // Permitting the first recorded device in devices.json lets the login go on.
                    // No further click is made; the test waits for the form to close by itself.
                    devices[0]["permitted_at"] = DateTime.UtcNow;
                    File.WriteAllText(file, devices.ToString());
                    PumpUntil(() => form.IsDisposed, "the login done");
                    Assert.True(client.Ready);
                });
        }

        [Fact]
        public async Task TheTokenIsRefreshedNearItsExpiryAndSignsInAgainAtTheNextStart()
        {
            // A token of 601 s is within the client's 10 minutes of its expiry a second later.
            using (var server = new TestServer(data => data["token_lifetime"] = 601))
            {
                var tok = new CliTok();
                var client = server.LogIn("alice", "s3cret", tok);
                var first = tok.AccessToken;
                // After 1.5 s the 601-second token is within ten minutes of expiry, so the next
                // call refreshes it.
                await Task.Delay(1500);
                Assert.Equal("alice", (await client.GetUsersMeAsync()).login);
                // A different access token after the call shows the refresh took place and was
                // written to tok.
                Assert.NotEqual(first, tok.AccessToken);

                // The refreshed token is kept; the next start signs in with it, without the password.
                var next = server.NewClient();
                // An empty password with AllowRe set lets the client sign in with the kept token.
                Connect(next, new ConnInfo { Host = "localhost", U = "alice", P = "", AllowRe = true });
                Assert.Equal("Alice Liddell", next.Me.name);
            }
        }
    }
}
