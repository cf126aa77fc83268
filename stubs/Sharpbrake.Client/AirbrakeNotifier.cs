// Stand-in for the Sharpbrake.Client error-reporting package (Airbrake), which no registry here serves.
// Only the members the project calls. It sends nothing to any service: it runs the filters that the
// program added and writes the resulting notice to the program's log (NLog).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using Sharpbrake.Client.Model;

namespace Sharpbrake.Client
{
    public interface IHttpContext { }

    public class AirbrakeConfig
    {
        public string ProjectId { get; set; }
        public string ProjectKey { get; set; }
        public string AppVersion { get; set; }
        public string Environment { get; set; }
    }

    public class AirbrakeResponse
    {
        public Exception Exception { get; set; }
    }

    public class AirbrakeNotifier
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly List<Func<Notice, Notice>> filters = new List<Func<Notice, Notice>>();

        public AirbrakeNotifier(AirbrakeConfig config)
        {
            Config = config;
        }

        public AirbrakeConfig Config { get; }

        public void AddFilter(Func<Notice, Notice> filter)
        {
            lock (filters) filters.Add(filter);
        }

        /// <summary>
        /// The context argument is ignored in this stub, whereas Sharpbrake uses it to fill in the
        /// notice's request details.
        /// </summary>
        public void Notify(Exception exception, IHttpContext context = null, Severity severity = Severity.Error)
        {
            var notice = new Notice { Exception = exception, Severity = severity };
            lock (filters)
                foreach (var filter in filters)
                {
                    notice = filter(notice);
                    if (notice == null) return;
                }
            var session = notice.Session == null ? "" : " " + string.Join(", ", notice.Session);
            logger.Log(severity == Severity.Error ? LogLevel.Error : severity == Severity.Warning ? LogLevel.Warn : LogLevel.Info,
                notice.Exception, "airbrake notice ({0}){1}", Config?.Environment, session);
        }

        public Task<AirbrakeResponse> NotifyAsync(Exception exception, IHttpContext context = null, Severity severity = Severity.Error)
        {
            Notify(exception, context, severity);
            return Task.FromResult(new AirbrakeResponse { Exception = exception });
        }
    }
}

namespace Sharpbrake.Client.Model
{
    public enum Severity { Debug, Info, Notice, Warning, Error, Critical }

    public class Notice
    {
        public Exception Exception { get; set; }
        public Severity Severity { get; set; }
        public IDictionary<string, string> Session { get; set; }
    }
}
