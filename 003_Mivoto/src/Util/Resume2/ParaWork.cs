/*
 * Runs an async factory over items with at most maxWorkers at once, retrying each failed item
 * after a wait from its own penalty timer until it succeeds or is cancelled. Factory errors go to
 * onError and do not leave RunAsync. A user cancel stops new items from starting, waits for the
 * running ones, then throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivoto.Interfaces.Resume2;

namespace Mivoto.Util.Resume2
{
    public class ParaWork
    {
        private readonly Func<CancellationToken, IPenaltyTimer> penaltyTimerGenerator;
        private readonly int maxWorkers;

        public ParaWork(Func<CancellationToken, IPenaltyTimer> penaltyTimerGenerator,
            int maxWorkers = 3)
        {
            this.penaltyTimerGenerator = penaltyTimerGenerator;
            this.maxWorkers = maxWorkers;
        }

        // onError でペナルティを課す。
        public async Task RunAsync<T>(CancellationToken userCancel, IEnumerable<T> items, Func<T, Task> factory, Action<T, Exception> onError)
        {
            var tasks = new List<Task>();
            
            foreach (var _item in items)
            {
                if (userCancel.IsCancellationRequested)
                {
                    await Task.WhenAll(tasks);
                    userCancel.ThrowIfCancellationRequested();
                }
                
                var item = _item;

                tasks.Add(Task.Run(async () =>
                {
                    // Each item gets its own timer, so one item's failures do not lengthen another
                    // item's waits.
                    var timer = penaltyTimerGenerator(userCancel);
                    while (true)
                    {
                        try
                        {
                            await factory(item);
                            break;
                        }
                        catch (OperationCanceledException)
                        {
                            // A cancel from the factory ends the item with no retry and no
                            // onError; a cancel during the penalty wait ends this task as
                            // cancelled.
                            break;
                        }
                        catch (Exception ex)
                        {
                            // The loop sets no cap on retries; it ends only on success, on
                            // cancellation, or if the timer throws.
                            onError?.Invoke(item, ex);
                            await timer.WaitNext();
                        }
                    }
                }));

                // With maxWorkers 3, the third item starts and then one of the three must finish
                // before the fourth starts.
                if (tasks.Count >= maxWorkers)
                {
                    await AwaitTaskChangeAsync(tasks);
                }
            }

            // Remaining tasks are drained one at a time, so a cancel during the drain is still
            // seen before the next wait.
            while (tasks.Any())
            {
                if (userCancel.IsCancellationRequested)
                {
                    await Task.WhenAll(tasks);
                    userCancel.ThrowIfCancellationRequested();
                }

                await AwaitTaskChangeAsync(tasks);
            }
        }
        
        private async Task AwaitTaskChangeAsync(List<Task> tasks)
        {
            // WhenAny does not throw for a faulted or cancelled task, so such a worker is just
            // removed here; only WhenAll in the cancel path rethrows.
            var task = await Task.WhenAny(tasks);
            tasks.Remove(task);
        }

    }
}
