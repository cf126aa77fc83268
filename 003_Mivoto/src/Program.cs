using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Autofac;
using Autofac.Features.AttributeFilters;
using Libms2;
using Mivoto.Interfaces;
using Mivoto.Modules;
using Mivoto.Usecases;
using Mivoto.Util;
using Mivoto.Util.CloudSync3;
using Mivoto.Util.ShellSpec;
using Mivoto.WCF;

namespace Mivoto
{
    /// <summary>
    /// The program's start (UserAgentBuilder reads its assembly).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The tray's balloons (StormUiAction's STORM notices); the start sets it.
        /// </summary>
        internal static INotificationWindow trayform;

        /// <summary>
        /// "/helper": the helper process (Helper4MacServer2); "/search": asks the running program to
        /// search (the jump list's task). Otherwise the tray program: its windows, its local services
        /// (WCF for the search, the STORM links and the shell verbs; the shell endpoint; the helper).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Contains("/helper"))
            {
                HelperCommandLoop.Run();
                return;
            }
            if (args.Contains("/search"))
            {
                var factory = new ChannelFactory<ISearchService>(LocalBinding(), Properties.Settings.Default.LocalServiceUrl);
                factory.CreateChannel().SearchExecute();
                factory.Close();
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Libafp2fuse's AFP names are in code page 10001.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The module captures the UI thread's context as it loads.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            var builder = new ContainerBuilder();
            builder.RegisterModule(new MivotoModule());
            builder.RegisterAssemblyTypes(typeof(Program).Assembly)
                .Where(type => type.IsSubclassOf(typeof(Form)) && type != typeof(TrayForm))
                .WithAttributeFiltering().ExternallyOwned();
            builder.RegisterType<TrayForm>().SingleInstance().AsSelf().As<INotificationWindow>().Keyed<INotificationWindow>("TrayForm");
            builder.RegisterType<MivotoProcessManager>().SingleInstance().AsSelf().As<IGoToLogin>();
            builder.RegisterType<Dokannp3Remote>().SingleInstance();
            builder.RegisterType<MivotoEndPointServer>().SingleInstance();
            builder.RegisterInstance(new GetAppVersionUsecase(() => Application.ProductVersion));
            // A path on a mounted drive is looked up through its mount; any other through the sync engine.
            builder.Register(c =>
            {
                var client = c.Resolve<MivotoClient>();
                return new MountedDriveObjectInfo(client.GetMountList, client, c.ResolveOptional<SyncEngine3>());
            }).SingleInstance().As<IGetMivotoObjectInfo>();

            // The log is set up before the startable parts add to it (OnDemandConnector's rule).
            using (var container = builder.Build(Autofac.Builder.ContainerBuildOptions.IgnoreStartableComponents))
            {
                LoggingSetup.Start(container.Resolve<MacCli>());
                foreach (var startable in container.Resolve<IEnumerable<IStartable>>())
                    startable.Start();

                var tray = container.Resolve<TrayForm>();
                trayform = tray;
                var client = container.Resolve<MivotoClient>();
                var processManager = container.Resolve<MivotoProcessManager>();

                var localService = container.Resolve<LocalService>();
                var runOnUIThread = container.Resolve<RunOnUIThread>();
                localService.SearcherDelegate = () => runOnUIThread.Post(processManager.ShowSearch);
                var host = new ServiceHost(localService);
                host.AddServiceEndpoint(typeof(ILocalService), LocalBinding(), Properties.Settings.Default.LocalServiceUrl);
                host.Open();

                var endPointServer = container.Resolve<MivotoEndPointServer>();
                endPointServer.Start(row => client.InvokeShellMenu(new ShellMenuEventArgs(row)));
                var helper = new Helper4MacServer2();
                helper.Start();
                var dokannp3Remote = container.Resolve<Dokannp3Remote>();
                dokannp3Remote.helper = helper;

                try
                {
                    runOnUIThread.Post(() =>
                    {
                        processManager.Start();
                        container.Resolve<CheckUpdateUsecase>().Invoke();
                    });
                    // No main form: Mono fires the timers only once a loop's main form has loaded, and
                    // the tray's form is never shown. The tray's Exit ends the loop.
                    Application.Run(new ApplicationContext());
                }
                finally
                {
                    processManager.UnmountAll();
                    dokannp3Remote.Clear();
                    helper.Stop();
                    endPointServer.Stop();
                    host.Abort();
                }
            }
        }

        /// <summary>
        /// The local services are reached over TCP on this machine only (Mono's HTTP bindings
        /// cannot serve once the code pages are registered).
        /// </summary>
        private static NetTcpBinding LocalBinding() => new NetTcpBinding(SecurityMode.None);
    }
}
