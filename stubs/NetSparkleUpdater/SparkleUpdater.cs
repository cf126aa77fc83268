// Stand-in for the NetSparkleUpdater update framework (not served by a registry here). SparkleUpdater
// reads a Sparkle appcast over HTTP, keeps the items newer than the installed version, shows the
// result through the program's IUIFactory, remembers a skipped version, downloads the chosen update
// file and hands it to the program's install step (UpdateReadyToInstall) before asking the factory
// to shut the program down. Appcast format (RSS 2.0, Sparkle namespace):
//   <rss version="2.0" xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel>
//     <item><sparkle:releaseNotesLink>URL</sparkle:releaseNotesLink>
//       <enclosure url="URL of the installer" sparkle:version="1.2.0" length="BYTES" /></item>
//   </channel></rss>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Events;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    public class AppCastItem
    {
        public string Version { get; set; }
        public string AppVersionInstalled { get; set; }
        public string ReleaseNotesLink { get; set; }
        public string DownloadLink { get; set; }
        /// <summary>The enclosure's length in bytes; 0 when the appcast gives none.</summary>
        public long UpdateSize { get; set; }
    }

    public class SparkleUpdater
    {
        private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";
        private static readonly HttpClient Http = new HttpClient();
        private static readonly Comparer<string> Versions = Comparer<string>.Create(CompareVersions);
        private static readonly string[] InstallerExtensions = { ".exe", ".msi" };

        private readonly IAssemblyAccessor _assemblyAccessor;
        private readonly string _skippedVersionFile;

        public SparkleUpdater(string appcastUrl, IUIFactory uiFactory, IAssemblyAccessor assemblyAccessor, ILogger logWriter)
        {
            AppCastUrl = appcastUrl;
            UIFactory = uiFactory;
            LogWriter = logWriter;
            _assemblyAccessor = assemblyAccessor;
            _skippedVersionFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                assemblyAccessor.AssemblyCompany ?? "", assemblyAccessor.AssemblyProduct ?? "", "NetSparkleUpdater", "SkippedVersion");
        }

        public string AppCastUrl { get; }
        public IUIFactory UIFactory { get; }
        public ILogger LogWriter { get; }

        /// <summary>The program's install step: gets the chosen item and the path of its downloaded file.</summary>
        public event Action<AppCastItem, string> UpdateReadyToInstall;

        /// <summary>
        /// Checks the appcast and shows what it found: up to date, skipped, or the newer versions to choose
        /// from (then the download and the install). Call it on the UI thread; the windows are shown on it
        /// and the network waits do not block it. The task ends when the result is shown.
        /// </summary>
        public async Task CheckForUpdatesAtUserRequest()
        {
            var checkDone = false;
            var closedByUser = false;
            var checking = UIFactory.ShowCheckingForUpdates(this);
            checking.UpdatesUIClosing += (s, e) => closedByUser = !checkDone;
            checking.Show();
            List<AppCastItem> updates;
            try
            {
                updates = await GetAvailableUpdates();
            }
            catch (Exception e)
            {
                LogWriter.PrintMessage("Cannot read the appcast {0}: {1}", AppCastUrl, e.Message);
                updates = null;
            }
            checkDone = true;
            if (closedByUser)
                return;
            checking.Close();

            if (updates == null)
                UIFactory.ShowCannotDownloadAppcast(this, AppCastUrl);
            else if (updates.Count == 0)
                UIFactory.ShowVersionIsUpToDate(this);
            else if (updates[0].Version == SkippedVersion)
                UIFactory.ShowVersionIsSkippedByUserRequest(this);
            else
            {
                var window = UIFactory.CreateUpdateAvailableWindow(this, updates);
                window.UserResponded += (s, e) =>
                {
                    LogWriter.PrintMessage("Update {0}: {1}", e.UpdateItem?.Version, e.Result);
                    // None comes from the window closing itself; every other answer closes it here.
                    if (e.Result != UpdateAvailableResult.None)
                        window.Close();
                    if (e.Result == UpdateAvailableResult.SkipUpdate)
                        SkippedVersion = e.UpdateItem.Version;
                    else if (e.Result == UpdateAvailableResult.InstallUpdate)
                        _ = DownloadAndInstall(e.UpdateItem);
                };
                window.Show(true);
            }
        }

        /// <summary>The appcast's items newer than the installed version, newest first.</summary>
        private async Task<List<AppCastItem>> GetAvailableUpdates()
        {
            var appcast = XDocument.Parse(await Http.GetStringAsync(AppCastUrl));
            var installed = _assemblyAccessor.AssemblyVersion;
            var items = appcast.Descendants("item").Select(item =>
            {
                var enclosure = item.Element("enclosure");
                return new AppCastItem
                {
                    Version = (string)enclosure?.Attribute(Sparkle + "version"),
                    DownloadLink = (string)enclosure?.Attribute("url"),
                    UpdateSize = (long?)enclosure?.Attribute("length") ?? 0,
                    ReleaseNotesLink = (string)item.Element(Sparkle + "releaseNotesLink"),
                    AppVersionInstalled = installed
                };
            });
            var updates = items.Where(it => it.Version != null && it.DownloadLink != null && CompareVersions(it.Version, installed) > 0)
                .OrderByDescending(it => it.Version, Versions).ToList();
            LogWriter.PrintMessage("Appcast {0}: installed {1}, {2} newer", AppCastUrl, installed, updates.Count);
            return updates;
        }

        private async Task DownloadAndInstall(AppCastItem item)
        {
            var progress = UIFactory.CreateProgressWindow(this, item);
            var path = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(item.DownloadLink).LocalPath));
            var cancel = new CancellationTokenSource();
            progress.DownloadProcessCompleted += async (s, e) =>
            {
                cancel.Cancel();
                // The answer may come from the window's own closing: close it after that has finished.
                await Task.Yield();
                progress.Close();
                if (e.ShouldInstall)
                    Install(item, path);
            };
            progress.Show(true);
            try
            {
                using (var response = await Http.GetAsync(item.DownloadLink, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    response.EnsureSuccessStatusCode();
                    var total = response.Content.Headers.ContentLength ?? item.UpdateSize;
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int size;
                        while ((size = await input.ReadAsync(buffer, 0, buffer.Length, cancel.Token)) > 0)
                        {
                            output.Write(buffer, 0, size);
                            received += size;
                            progress.OnDownloadProgressChanged(this,
                                new ItemDownloadProgressEventArgs(total > 0 ? (int)(received * 100 / total) : 0, item, received, total));
                        }
                    }
                }
                var valid = item.UpdateSize <= 0 || new FileInfo(path).Length == item.UpdateSize;
                LogWriter.PrintMessage("Downloaded {0} to {1}, valid: {2}", item.DownloadLink, path, valid);
                progress.FinishedDownloadingFile(valid);
            }
            catch (OperationCanceledException)
            {
                LogWriter.PrintMessage("Download of {0} cancelled", item.DownloadLink);
            }
            catch (Exception e)
            {
                LogWriter.PrintMessage("Download of {0} failed: {1}", item.DownloadLink, e.Message);
                if (!progress.DisplayErrorMessage(e.Message))
                    UIFactory.ShowDownloadErrorMessage(this, e.Message, AppCastUrl);
            }
        }

        private void Install(AppCastItem item, string path)
        {
            if (!InstallerExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
            {
                UIFactory.ShowUnknownInstallerFormatMessage(this, Path.GetFileName(path));
                return;
            }
            UpdateReadyToInstall?.Invoke(item, path);
            UIFactory.Shutdown(this);
        }

        /// <summary>The version the user chose to skip, kept in a file under the program's local application data.</summary>
        private string SkippedVersion
        {
            get => File.Exists(_skippedVersionFile) ? File.ReadAllText(_skippedVersionFile) : null;
            set
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_skippedVersionFile));
                File.WriteAllText(_skippedVersionFile, value);
            }
        }

        /// <summary>Compares dotted versions part by part as numbers; a missing part counts as 0 and a "-suffix" is ignored.</summary>
        private static int CompareVersions(string a, string b)
        {
            int[] Parts(string version) => version.Split('-')[0].Split('.').Select(p => int.TryParse(p, out var n) ? n : 0).ToArray();
            var x = Parts(a);
            var y = Parts(b);
            for (var i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                var c = (i < x.Length ? x[i] : 0).CompareTo(i < y.Length ? y[i] : 0);
                if (c != 0)
                    return c;
            }
            return 0;
        }
    }
}
