/*
 * Tracks running tasks in a manager's shared collection. A ProceederSource wraps each task in a
 * Proceeder, adds it to the manager's Proceeders at once, and removes it when the task ends,
 * whether it completed, faulted or was cancelled. The source also owns a cancellation token that
 * callers can pass to their tasks and trigger with Cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Interfaces.Resume;

namespace Mivoto.Util.Resume
{
    public class Proceeder
    {
        public ProceederSource ProceederSource { get; }
        public Task Task { get; }

        public Proceeder(ProceederSource proceederSource, Task task)
        {
            ProceederSource = proceederSource;
            Task = task;
        }
    }

    public class ProceederSource
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();
        public CancellationToken CancellationToken => _source.Token;

        private readonly System.Action<Proceeder> proceederAppender;
        private readonly System.Action<Proceeder> proceederRemover;

        public ProceederSource(System.Lazy<IManageProceeders> manager)
        {
            // Going through the Lazy means the manager is only resolved when the first task is
            // added, not when the source is built.
            proceederAppender = _ => { manager.Value.Proceeders.Add(_); };
            proceederRemover = _ => { manager.Value.Proceeders.Remove(_); };
        }

        public Proceeder BuildFrom(Task task)
        {
            var proceeder = new Proceeder(this, task);
            proceederAppender(proceeder);
            // The removal runs on the synchronization context current at this call, so BuildFrom
            // must be called where one exists, such as a UI thread; otherwise
            // FromCurrentSynchronizationContext throws InvalidOperationException.
            task.ContinueWith(t => proceederRemover(proceeder), TaskScheduler.FromCurrentSynchronizationContext());
            return proceeder;
        }

        public void Cancel() => _source.Cancel();
    }
}
