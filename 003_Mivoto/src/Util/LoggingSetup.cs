using System;
using System.ComponentModel;
using System.IO;
using Libms2;
using Libms2.Utils;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Mivoto.Util
{
    /// <summary>
    /// ログの設定: the program's log follows the RecordLog, LogDirPath and RecordRestAPIAccess
    /// settings, now and whenever they change (DEBUGForm switches them). The start calls Start once.
    /// </summary>
    public static class LoggingSetup
    {
        private static readonly Logger RestAPIAccessLog = LogManager.GetLogger("RestAPIAccess");

        /// <summary>
        /// A relative LogDirPath (its default is "Logs") is taken under the program's local
        /// application data folder, and the setting is given that full path for this run.
        /// </summary>
        public static void Start(MacCli macCli)
        {
            var settings = Properties.Settings.Default;
            if (!Path.IsPathRooted(settings.LogDirPath))
                settings["LogDirPath"] = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Syvidor Inc", "Mivoto", settings.LogDirPath);
            // The log collector lists the folder even before anything has been logged.
            Directory.CreateDirectory(settings.LogDirPath);
            settings.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(settings.RecordLog) || e.PropertyName == nameof(settings.LogDirPath)
                    || e.PropertyName == nameof(settings.RecordRestAPIAccess))
                    Apply(macCli);
            };
            Apply(macCli);
        }

        /// <summary>
        /// With RecordLog, every message from Debug up goes to one file a day in LogDirPath, named
        /// with its date (yyyy-MM-dd, which the log collector picks by); without it nothing is written.
        /// Only the file log changes: the rules other parts add (OnDemandConnector's) stay.
        /// </summary>
        private static void Apply(MacCli macCli)
        {
            var settings = Properties.Settings.Default;
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            config.RemoveTarget("file");
            if (settings.RecordLog)
                config.AddRule(LogLevel.Debug, LogLevel.Fatal, new FileTarget("file")
                {
                    FileName = Path.Combine(settings.LogDirPath, "Mivoto ${shortdate}.log"),
                    Layout = "${longdate} ${level:uppercase=true} ${logger} ${message}${onexception:${newline}${exception:format=tostring}}"
                });
            LogManager.Configuration = config;
            macCli.AdjustRestAPIAccess = settings.RecordRestAPIAccess ? RecordRestAPIAccess : (Action<RestAPIAccess>)null;
        }

        /// <summary>Logs each REST request (method and URL) and each error answer (status and body).</summary>
        private static void RecordRestAPIAccess(RestAPIAccess api)
        {
            var adjustWebRequest = api.AdjustWebRequest;
            api.AdjustWebRequest = request =>
            {
                adjustWebRequest(request);
                RestAPIAccessLog.Info("{0} {1}", request.Method, request.RequestUri);
            };
            api.AddResponseErrorProcessor(error => RestAPIAccessLog.Info("{0} {1} {2}",
                (int)error.response.StatusCode, error.response.ResponseUri, new StreamReader(error.responseStream).ReadToEnd()));
        }
    }
}
