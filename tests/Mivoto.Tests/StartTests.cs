using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using LibShellActionShared;
using Mivoto.Forms.Sparkle;
using Mivoto.Pages;
using Mivoto.Repositories;
using Mivoto.WCF;
using Xunit;
using static Mivoto.Tests.TestServer;

namespace Mivoto.Tests
{
    /// <summary>
    /// Mivoto.exe started as the README starts it (mono Mivoto.exe), against the stand-in, and driven
    /// from outside: its stored account, its local service, its log. What takes clicks in its windows
    /// runs Program's own Main in a process of its own too, whose driver (Drive) clicks on its UI thread.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// A folder to run the program from, as built (the files beside the tests), with the hosts
        /// data that names the stand-in and a config that gives the local service a free port and
        /// sends the update check to the stand-in; and a home folder of its own (its registry,
        /// settings, log and transfers).
        /// </summary>
        sealed class Run : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "mivoto-run-" + Guid.NewGuid().ToString("N"));
            public readonly string ServiceUrl;
            public string Home => Path.Combine(Dir, "home");
            public string Exe => Path.Combine(Dir, "Mivoto.exe");
            Process process;

            public Run(TestServer server)
            {
                Directory.CreateDirectory(Home);
                foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                    File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
                File.Copy(Path.Combine(server.HostsDir, ProvideHostDataRepository.FileName), Path.Combine(Dir, ProvideHostDataRepository.FileName), true);
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                ServiceUrl = $"net.tcp://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/Mivoto";
                listener.Stop();
                var config = XDocument.Load(Exe + ".config");
                const string group = "System.Configuration.ApplicationSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
                const string section = "System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089";
                config.Root.AddFirst(new XElement("configSections", new XElement("sectionGroup", new XAttribute("name", "applicationSettings"), new XAttribute("type", group),
                    new XElement("section", new XAttribute("name", "Mivoto.Properties.Settings"), new XAttribute("type", section)))));
                config.Root.Add(new XElement("applicationSettings", new XElement("Mivoto.Properties.Settings",
                    Setting("LocalServiceUrl", ServiceUrl), Setting("AppcastUrl", $"http://127.0.0.1:{server.Web.Port}/appcast.xml"))));
                config.Save(Exe + ".config");
            }

            /// <summary>
            /// The account LoginForm stored at an earlier login (alice): the start connects with it.
            /// </summary>
            public void KeepAccount() => Keep(Path.Combine(".mono", "registry", "CurrentUser", "software", "syvidor inc.", "mivoto", "values.xml"),
                "<values>\n<value name=\"LH\" type=\"string\">localhost</value>\n<value name=\"LU\" type=\"string\">alice</value>\n" +
                "<value name=\"LP\" type=\"string\">s3cret</value>\n</values>");

            static XElement Setting(string name, string value) =>
                new XElement("setting", new XAttribute("name", name), new XAttribute("serializeAs", "String"), new XElement("value", value));

            /// <summary>
            /// Writes a file of the home folder the way Mono keeps it there.
            /// </summary>
            public void Keep(string path, string text)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Home, path)));
                File.WriteAllText(Path.Combine(Home, path), text);
            }

            /// <summary>
            /// Starts exe of the folder under Mono, in a display of the tests' and a home of its own.
            /// </summary>
            public Process Start(string exe, params string[] args)
            {
                var info = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(Dir, exe) }.Concat(args)))
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                info.EnvironmentVariables["HOME"] = Home;
                info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(Home, ".local", "share");
                info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                return process = Process.Start(info);
            }

            public string Log
            {
                get
                {
                    var dir = Path.Combine(Home, ".local", "share", "Syvidor Inc", "Mivoto", "Logs");
                    return !Directory.Exists(dir) ? "" : string.Concat(Directory.GetFiles(dir, "Mivoto *.log").Select(file =>
                    {
                        using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                            return reader.ReadToEnd();
                    }));
                }
            }

            /// <summary>
            /// Waits for the log to have line after the lines it had before.
            /// </summary>
            public void WaitForLog(string line, int seconds = 60)
            {
                Until(() => Log.Contains(line), "the log line " + line, seconds);
            }

            /// <summary>
            /// Calls the program's local service through contract T (a first call may come before it listens).
            /// </summary>
            public void Call<T>(Action<T> call)
            {
                for (var attempt = 1; ; attempt++)
                    try
                    {
                        var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), ServiceUrl);
                        call(factory.CreateChannel());
                        factory.Close();
                        return;
                    }
                    catch (Exception e) when (attempt < 5 && (e is CommunicationException || e is IOException || e is SocketException))
                    {
                        Thread.Sleep(1000);
                    }
            }

            public void Until(Func<bool> done, string what, int seconds = 60)
            {
                var until = DateTime.Now.AddSeconds(seconds);
                while (!done())
                {
                    if (process.HasExited)
                        Assert.True(false, "Mivoto ended waiting for " + what + ": " + process.StandardError.ReadToEnd());
                    Assert.True(DateTime.Now < until, "Timed out waiting for " + what);
                    Thread.Sleep(200);
                }
            }

            public void Dispose()
            {
                if (process != null && !process.HasExited)
                    process.Kill();
                process?.WaitForExit(10000);
                Directory.Delete(Dir, true);
            }
        }

        /// <summary>
        /// With an account stored, the start opens the login window, connects with it and opens the
        /// project window; a shell verb sent over the local service opens its form on the named file,
        /// and a STORM link a resumable download of the named file.
        /// </summary>
        [Fact]
        public void StartsFromMivotoExeAndAnswersItsLocalService()
        {
            using (var server = new TestServer())
            using (var run = new Run(server))
            {
                File.WriteAllText(Path.Combine(server.DataDir, "Alpha", "report.txt"), "the report");
                var to = Path.Combine(run.Dir, "downloads");
                Directory.CreateDirectory(to);
                // The account LoginForm stored at an earlier login, and the log switched on (DEBUGForm).
                run.KeepAccount();
                var evidence = string.Concat(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes("file://" + run.Exe)).Select(b => b.ToString("x2")));
                run.Keep(Path.Combine(".local", "share", "Mivoto", "Mivoto.exe_Url_" + evidence, "user.config"),
                    "<configuration><configSections><sectionGroup name=\"userSettings\" type=\"System.Configuration.UserSettingsGroup, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\">" +
                    "<section name=\"Mivoto.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089\" requirePermission=\"false\" />" +
                    "</sectionGroup></configSections><userSettings><Mivoto.Properties.Settings><setting name=\"RecordLog\" serializeAs=\"String\"><value>True</value></setting>" +
                    "</Mivoto.Properties.Settings></userSettings></configuration>");

                run.Start("Mivoto.exe");
                run.WaitForLog("Analytics Open login");
                run.WaitForLog("Analytics Open projects");
                Assert.True(run.Log.IndexOf("Open login") < run.Log.IndexOf("Open projects"));

                var named = new[] { Path.Combine(run.Dir, "a.txt"), Path.Combine(run.Dir, "b.txt") };
                run.Call<IShellActionService>(service => service.ExecuteShellAction(MivotoFeatures.FileLink.Method, named));
                run.WaitForLog("ShellMenu filelink: " + string.Join(" | ", named));
                run.WaitForLog("Analytics Open file link");

                var id = server.Web.IdOf("Alpha/report.txt");
                run.Call<IStormService>(service => service.StormAction(new Uri(
                    $"http://alice@localhost/file/{id}?action=resumable_download&downloadTo={Uri.EscapeDataString(to)}&displayName=report.txt")));
                var file = Path.Combine(to, "report.txt");
                run.Until(() => File.Exists(file) && File.ReadAllText(file) == "the report", "the download");
            }
        }

        /// <summary>
        /// The start connects with the stored account and the login window closes, though the update
        /// check's dialog was open; a STORM download finishes while no dialog is open (the timers
        /// tick); the project window's buttons open the search and recent events windows; logging
        /// out there brings the login window back, where the user logs in again; Exit in the tray's
        /// menu ends the process, a modal dialog open or not (Drive clicks, in the process).
        /// </summary>
        [Fact]
        public void LogsInAndOutThroughItsWindowsAndExitEndsIt()
        {
            using (var server = new TestServer())
            using (var run = new Run(server))
            {
                File.WriteAllText(Path.Combine(server.DataDir, "Alpha", "report.txt"), "the report");
                var storm = $"http://alice@localhost/file/{server.Web.IdOf("Alpha/report.txt")}?action=resumable_download&downloadTo={Uri.EscapeDataString(run.Dir)}&displayName=report.txt";
                var name = new AssemblyName("StartDriver");
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, run.Dir);
                var type = assembly.DefineDynamicModule("StartDriver", "StartDriver.exe").DefineType("StartDriver", TypeAttributes.Public);
                var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), new[] { typeof(string[]) });
                var il = main.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Call, typeof(StartTests).GetMethod(nameof(Drive)));
                il.Emit(OpCodes.Ret);
                type.CreateType();
                assembly.SetEntryPoint(main, PEFileKinds.WindowApplication);
                assembly.Save("StartDriver.exe");
                File.Copy(run.Exe + ".config", Path.Combine(run.Dir, "StartDriver.exe.config"));
                run.KeepAccount();

                var process = run.Start("StartDriver.exe", "alice", "s3cret", storm, Path.Combine(run.Dir, "report.txt"));
                Assert.True(process.WaitForExit(120000), "The process did not end");
                Assert.True(process.ExitCode == 0, process.StandardError.ReadToEnd());
                Assert.Equal(new[] { "project window", "download", "search and recent events windows", "login window", "project window", "main returned" },
                    process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            }
        }

        /// <summary>
        /// The driver of LogsInAndOutThroughItsWindowsAndExitEndsIt, in the process beside
        /// Mivoto.exe: Program's Main on a UI thread, and the clicks: the update check's Close, Search,
        /// Recent events and Logout in the project window, Login (account, password), Exit in the tray's menu; what it
        /// sees goes to the output. args: account, password, a STORM download link and the file it makes.
        /// </summary>
        public static void Drive(string[] args)
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            {
                Console.Error.WriteLine(e.ExceptionObject);
                Environment.Exit(1);
            };
            var main = new Thread(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] }));
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            // Once the tray is there, so is the UI thread's context (Main installs it first).
            Wait(() => Program.trayform != null, "the tray");
            T OnUi<T>(Func<T> func)
            {
                var result = default(T);
                new WindowsFormsSynchronizationContext().Send(_ => result = func(), null);
                return result;
            }
            Form Shown<T>() where T : Form => OnUi(() => Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible));
            ToolStripItem Item(object owner, string field) =>
                (ToolStripItem)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

            // The start connects with the stored account while its update check's dialog is open
            // (the stand-in has no appcast); the login window goes once the dialog is closed.
            Wait(() => Shown<UpdateErrorForm>() != null && Shown<MountForm>() != null, "the update check and the project window");
            OnUi(() => { Shown<UpdateErrorForm>().Close(); return 0; });
            Wait(() => Shown<LoginForm>() == null, "the login window's end");
            Console.WriteLine("project window");
            // With no dialog open, the downloader's timer starts the download.
            var factory = new ChannelFactory<IStormService>(new NetTcpBinding(SecurityMode.None), Properties.Settings.Default.LocalServiceUrl);
            factory.CreateChannel().StormAction(new Uri(args[2]));
            Wait(() => File.Exists(args[3]) && File.ReadAllText(args[3]) == "the report", "the download");
            Console.WriteLine("download");
            OnUi(() => { Item(Shown<MountForm>(), "searchButton").PerformClick(); Item(Shown<MountForm>(), "recentEventsButton").PerformClick(); return 0; });
            Wait(() => Shown<SearchForm>() != null && Shown<RecentEventsForm>() != null, "the search and recent events windows");
            Console.WriteLine("search and recent events windows");
            OnUi(() => { Item(Shown<MountForm>(), "accountLogoutMenuItem").PerformClick(); return 0; });
            Wait(() => Shown<MountForm>() == null && Shown<LoginForm>() != null, "the login window after the logout");
            Console.WriteLine("login window");
            OnUi(() =>
            {
                var page = Find<LoginPage>(Shown<LoginForm>(), "loginPage");
                Assert.True(page.Visible, "The login page is not shown");
                page.SetAccountPassword(args[0], args[1]);
                Find<Button>(page, "bLogin").PerformClick();
                return 0;
            });
            Wait(() => Shown<MountForm>() != null, "the project window");
            Console.WriteLine("project window");
            // Exit while a modal dialog is open (the start's update check, say) ends the program too.
            new WindowsFormsSynchronizationContext().Post(_ => new Form().ShowDialog(), null);
            Wait(() => OnUi(() => Application.OpenForms.Cast<Form>().Any(form => form.Modal)), "a modal dialog");
            var tray = (NotifyIcon)typeof(TrayForm).GetField("notifyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Program.trayform);
            OnUi(() => { tray.ContextMenuStrip.Items["exitMenuItem"].PerformClick(); return 0; });
            Wait(() => !main.IsAlive, "Main's end");
            Console.WriteLine("main returned");
        }

        static void Wait(Func<bool> done, string what)
        {
            var until = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                if (DateTime.Now > until)
                {
                    Console.Error.WriteLine("Timed out waiting for " + what);
                    Environment.Exit(1);
                }
                Thread.Sleep(100);
            }
        }
    }
}
