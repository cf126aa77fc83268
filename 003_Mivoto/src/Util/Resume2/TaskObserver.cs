/*
 * Reports a task's lifecycle to a callback as ITaskState values. Running is sent at once, then
 * exactly one of Success or Failure when the task completes. TaskStates supplies these values:
 * Waiting, Running and Success are shared instances, while each Failure call makes a new object
 * that carries its exception.
 */
using Mivoto.Interfaces.Resume2;
using System;
using System.Threading.Tasks;

namespace Mivoto.Util.Resume2 
{
    public class TaskObserver
    {
        public Task Observe(Action<ITaskState> updater, Task task) => this.ObserveInner(task, updater);
        /// <summary>
        /// The cast holds because ObserveInner returns the very task it was given, not the
        /// continuation.
        /// </summary>
        public Task<R> Observe<R>(Action<ITaskState> updater, Task<R> task) => (Task<R>)this.ObserveInner(task, updater);

        private Task ObserveInner(Task task, Action<ITaskState> updater)
        {
            updater(TaskStates.Running);
            task.ContinueWith(it =>
            {
                if (it.IsCanceled)
                {
                    // A cancelled task carries no exception, so a new OperationCanceledException
                    // is reported as the cause.
                    updater(TaskStates.Failure(new OperationCanceledException()));
                }
                else if (it.IsFaulted)
                {
                    // For a faulted task this is the task's AggregateException, not the inner
                    // exception.
                    updater(TaskStates.Failure(it.Exception));
                }
                else
                {
                    updater(TaskStates.Success);
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }
    }
    public class TaskStates
    {
        public class TWaiting : ITaskState { }
        public class TRunning: ITaskState { }
        public class TSuccess : ITaskState { }
        public class TFailure : ITaskState
        {
            public Exception Exception { get; private set; }
            public TFailure(Exception Exception)
            {
                this.Exception = Exception;
            }
        }
        public static TWaiting Waiting { get; } = new TWaiting();
        public static TRunning Running { get; } = new TRunning();
        public static TSuccess Success { get; } = new TSuccess();
        public static TFailure Failure(Exception exception) => new TFailure(exception);
    }
}
