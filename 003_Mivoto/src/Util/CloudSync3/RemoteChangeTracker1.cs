using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Libms2.Model;
using Mivoto.Interfaces;

namespace Mivoto.Util.CloudSync3
{
    /// <summary>
    /// Turns the server's event log into the paths that changed, as names from the sync root down:
    /// paths in a project go through fromProject, paths in My folder through fromMyFolder. A
    /// NextKey marks how far the log has been read.
    /// </summary>
    public class RemoteChangeTracker1
    {
        public class NextKey
        {
            public NextKey(string after)
            {
                After = after;
            }

            /// <summary>The action id of the last event read; null before any event.</summary>
            public string After { get; }
        }

        public class RemoteChanges
        {
            public NextKey NextKey { get; set; }
            public List<string[]> RemoteChangesList { get; set; }
        }

        private readonly Func<IGetEventsApi> _getEventsApi;
        private readonly Func<string[], string[]> _fromMyFolder;
        private readonly Func<string[], string[]> _fromProject;

        public RemoteChangeTracker1(Func<IGetEventsApi> getEventsApi, Func<string[], string[]> fromMyFolder, Func<string[], string[]> fromProject)
        {
            _getEventsApi = getEventsApi;
            _fromMyFolder = fromMyFolder;
            _fromProject = fromProject;
        }

        /// <summary>
        /// The key of the newest event, so that the next GetRemoteChangesSinceAsync brings only
        /// what happens from now on.
        /// </summary>
        public async Task<NextKey> GetLastRemoteChangesAsync()
        {
            var latest = await _getEventsApi().GetLatestEventAsync(CancellationToken.None);
            return new NextKey(latest.LastOrDefault()?.action_id);
        }

        /// <summary>
        /// The paths changed by the events after key, and the key to ask with next time (the same
        /// key when nothing happened).
        /// </summary>
        public async Task<RemoteChanges> GetRemoteChangesSinceAsync(NextKey key)
        {
            var events = await _getEventsApi().GetEventsAfterAsync(key?.After, CancellationToken.None);
            return new RemoteChanges
            {
                NextKey = events.Any() ? new NextKey(events.Last().action_id) : key,
                RemoteChangesList = events.SelectMany(entry => PathsOf(entry.GetAsEvent())).ToList()
            };
        }

        private IEnumerable<string[]> PathsOf(Events.IEvent one)
        {
            switch (one)
            {
                case Events.FileCreated e: return new[] { ToElements(e.Path, e.Scheme) };
                case Events.FolderCreated e: return new[] { ToElements(e.Path, e.Scheme) };
                case Events.FileTrashed e: return new[] { ToElements(e.Path, e.Scheme) };
                case Events.FolderTrashed e: return new[] { ToElements(e.Path, e.Scheme) };
                case Events.FileModified e: return new[] { ToElements(e.Path, e.Scheme) };
                // A copy leaves its source as it was.
                case Events.FileCopied e: return new[] { ToElements(e.NewPath, e.NewPathScheme) };
                case Events.FolderCopied e: return new[] { ToElements(e.NewPath, e.NewPathScheme) };
                case Events.FileRenamed e: return new[] { ToElements(e.OldPath, e.OldPathScheme), ToElements(e.NewPath, e.NewPathScheme) };
                case Events.FolderRenamed e: return new[] { ToElements(e.OldPath, e.OldPathScheme), ToElements(e.NewPath, e.NewPathScheme) };
                case Events.FileMoved e: return new[] { ToElements(e.OldPath, e.OldPathScheme), ToElements(e.NewPath, e.NewPathScheme) };
                case Events.FolderMoved e: return new[] { ToElements(e.OldPath, e.OldPathScheme), ToElements(e.NewPath, e.NewPathScheme) };
                default: return new string[0][];
            }
        }

        /// <summary>
        /// "/docs/a.txt" becomes ["docs", "a.txt"], then goes through the delegate of its scheme.
        /// </summary>
        private string[] ToElements(string path, ItemScheme scheme)
        {
            var elements = (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return scheme.IsProject ? _fromProject(elements) : _fromMyFolder(elements);
        }
    }
}
