using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// Watches the sync root for local changes. Each change is passed at once to onEachChange (full
    /// path) and remembered relative to the root, with "\" between names; once no change has come
    /// for the settle time, onChanged is called. Watching stops when stop is cancelled.
    /// </summary>
    public class LocalChangeTracker1
    {
        private readonly object _sync = new object();
        private readonly HashSet<string> _changes = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, (DateTime, long)> _seen = new Dictionary<string, (DateTime, long)>();
        private readonly string _rootDir;
        private readonly TimeSpan _settle;
        private readonly Action<string> _onEachChange;
        private readonly Timer _settled;
        private readonly FileSystemWatcher _watcher;

        public LocalChangeTracker1(string rootDir, Action onChanged, TimeSpan settle, CancellationToken stop, Action<string> onEachChange)
        {
            _rootDir = rootDir;
            _settle = settle;
            _onEachChange = onEachChange;
            _settled = new Timer(_ => onChanged(), null, Timeout.Infinite, Timeout.Infinite);
            _watcher = new FileSystemWatcher(rootDir)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
            };
            _watcher.Created += (sender, e) =>
            {
                IsWritten(e.FullPath);
                Add(e.FullPath);
            };
            _watcher.Changed += (sender, e) =>
            {
                if (IsWritten(e.FullPath))
                {
                    Add(e.FullPath);
                }
            };
            _watcher.Deleted += (sender, e) => Add(e.FullPath);
            _watcher.Renamed += (sender, e) =>
            {
                Add(e.OldFullPath);
                Add(e.FullPath);
            };
            _watcher.EnableRaisingEvents = true;
            stop.Register(() =>
            {
                _watcher.Dispose();
                lock (_sync)
                {
                    _settled.Dispose();
                }
            });
        }

        /// <summary>
        /// Whether a file's time or size differs from when it was last seen, as NotifyFilter asks.
        /// Mono's watcher also reports other changes (attributes, extended attributes, where the
        /// Cloud Files stand-in keeps a placeholder's state), and a folder's own changes, which
        /// come anyway as its children's; those are not local changes.
        /// </summary>
        private bool IsWritten(string fullPath)
        {
            var file = new FileInfo(fullPath);
            if (!file.Exists)
            {
                return !Directory.Exists(fullPath);
            }
            var now = (file.LastWriteTimeUtc, file.Length);
            lock (_sync)
            {
                var written = !_seen.TryGetValue(fullPath, out var was) || was != now;
                _seen[fullPath] = now;
                return written;
            }
        }

        private void Add(string fullPath)
        {
            var relative = fullPath.Substring(Math.Min(fullPath.Length, _rootDir.Length))
                .Replace(Path.DirectorySeparatorChar, '\\')
                .TrimStart('\\');
            lock (_sync)
            {
                _changes.Add(relative);
                try
                {
                    _settled.Change(_settle, Timeout.InfiniteTimeSpan);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
            _onEachChange?.Invoke(fullPath);
        }

        public string[] GetLocalChangesAndClear()
        {
            lock (_sync)
            {
                var changes = _changes.ToArray();
                _changes.Clear();
                return changes;
            }
        }
    }
}
