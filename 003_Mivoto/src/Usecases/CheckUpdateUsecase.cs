using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Mivoto.Util.Sparkle;
using NetSparkleUpdater;
using NetSparkleUpdater.Interfaces;
using NLog;

namespace Mivoto.Usecases
{
    /// <summary>
    /// 更新の確認: reads the appcast that the AppcastUrl setting names and shows what it found with the
    /// update dialogs of Forms/Sparkle; a chosen update is downloaded and its installer started.
    /// </summary>
    public class CheckUpdateUsecase
    {
        private readonly UserInterfaceFactory _userInterfaceFactory;
        private readonly AssemblyReflectionAccessorWithAssemblyFileVersion _assemblyAccessor;
        private readonly SparkleLogger _sparkleLogger;

        public CheckUpdateUsecase(UserInterfaceFactory userInterfaceFactory, AssemblyReflectionAccessorWithAssemblyFileVersion assemblyAccessor, SparkleLogger sparkleLogger)
        {
            _userInterfaceFactory = userInterfaceFactory;
            _assemblyAccessor = assemblyAccessor;
            _sparkleLogger = sparkleLogger;
        }

        /// <summary>
        /// Call it on the UI thread: the dialogs are shown there. The task ends once the result is
        /// shown (after an up-to-date, skipped or error dialog has been closed).
        /// </summary>
        public Task Invoke()
        {
            var sparkle = new SparkleUpdater(Properties.Settings.Default.AppcastUrl, _userInterfaceFactory, _assemblyAccessor, _sparkleLogger);
            sparkle.UpdateReadyToInstall += (item, installerPath) => Process.Start(installerPath);
            return sparkle.CheckForUpdatesAtUserRequest();
        }

        /// <summary>
        /// The installed version is the program's file version (AssemblyFileVersion), not its
        /// assembly version.
        /// </summary>
        public class AssemblyReflectionAccessorWithAssemblyFileVersion : IAssemblyAccessor
        {
            private readonly Assembly _assembly = typeof(CheckUpdateUsecase).Assembly;

            public string AssemblyVersion => _assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
            public string AssemblyCompany => _assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company;
            public string AssemblyProduct => _assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
        }

        /// <summary>
        /// The updater's messages go to the program's log.
        /// </summary>
        public class SparkleLogger : NetSparkleUpdater.Interfaces.ILogger
        {
            private static readonly Logger Logger = LogManager.GetLogger("Sparkle");

            public void PrintMessage(string message, params object[] arguments)
            {
                Logger.Info(message, arguments);
            }
        }
    }
}
