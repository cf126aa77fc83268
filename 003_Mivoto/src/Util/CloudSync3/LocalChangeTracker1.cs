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
            _watcher.Created += (sender, e) => Add(e.FullPath);
            _watcher.Changed += (sender, e) => Add(e.FullPath);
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
