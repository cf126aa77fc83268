using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Mivoto.Forms;

using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.MessageBox;
using Timer = System.Windows.Forms.Timer;

namespace Mivoto.Util
{
    public class OnBeforeUnload
    {
        private List<Func<string>> messages = new List<Func<string>>();

        /// <summary>
        /// 終了確認ダイアログを表示します。
        /// </summary>
        public bool Confirm()
        {
            string message = "";
            lock (messages)
            {
                if (!messages.Any()) { return true; }
                message = string.Join("\n", messages.Select(one => one())).Trim();
                if (message.Length == 0) { return true; }
            }

            message += "\n\nキャンセルしますか。";
            if (MessageBox.Show(message, "Mivoto", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) { return true; }
            return false;
        }

        /// <summary>
        /// 終了確認ダイアログに条件付きで表示させるメッセージを追加します。
        /// </summary>
        public IDisposable Register(Func<string> message)
        {
            lock (messages) { messages.Add(message); }
            return Disposable.Create(() => { lock (messages) { messages.Remove(message); } });
        }
    }

    static class ProxyDetector
    {
        public static Uri Detect(string uri)
        {
            var useUri = new UriBuilder(uri);
            switch (useUri.Scheme)
            {
                case "ws":
                    useUri.Port = 80;
                    useUri.Scheme = "http";
                    break;
                case "wss":
                    useUri.Port = 443;
                    useUri.Scheme = "https";
                    break;
            }

            var url = useUri.Uri;
            var proxyUri = WebRequest.DefaultWebProxy.GetProxy(url);

            return proxyUri != null && proxyUri != url ? proxyUri : null;
        }
    }

    public class RelaxActionRun : IDisposable
    {
        private bool disposed;
        private readonly Timer timer = new Timer();
        private Queue<Action> actions = new Queue<Action>();

        public RelaxActionRun()
        {
            timer.Tick += timer_Tick;
            timer.Interval = 1;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            if (actions.Count == 0)
            {
                timer.Stop();
                return;
            }
            actions.Dequeue()?.Invoke();
        }

        public void Dispose()
        {
            disposed = true;
            timer.Dispose();
        }

        public bool IsDisposed => disposed;

        public void QueueAction(Action action)
        {
            if (disposed) { throw new ObjectDisposedException("RelaxActionRun"); }
            actions.Enqueue(action);
            timer.Start();
        }
    }

    public sealed class RunOnDisposeOnce : IDisposable
    {
        private readonly Action action;
        private bool disposed;

        public RunOnDisposeOnce(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            if (!disposed)
            {
                action?.Invoke();
                disposed = true;
            }
        }
    }

    public class RunOnUIThread
    {
        private readonly SynchronizationContext uiThread;
        private readonly TaskScheduler uiTask;

        public RunOnUIThread(SynchronizationContext uiThread)
        {
            this.uiThread = uiThread;
            uiTask = TaskScheduler.FromCurrentSynchronizationContext();
        }

        public void Run(Action action)
        {
            uiThread.Send(parameter => action(), null);
        }

        public T RunAndReturn<T>(Func<T> func)
        {
            var result = default(T);
            uiThread.Send(parameter => result = func(), null);
            return result;
        }

        internal Task<T> RunAsync<T>(Func<T> func)
        {
            return Task.Factory.StartNew(func, CancellationToken.None, TaskCreationOptions.None, uiTask);
        }

        public void Post(Action action)
        {
            uiThread.Post(parameter => action(), null);
        }
    }

    static class ReadUtil
    {
        internal static async Task<byte[]> SurelyReadBytesAsync(Stream stream, int numBytes)
        {
            var buf = new byte[numBytes];
            var offset = 0;
            while (offset < numBytes)
            {
                var b = await stream.ReadAsync(buf, offset, numBytes - offset);
                if (b <= 0) { throw new EndOfStreamException(); }
                offset += b;
            }
            return buf;
        }

        internal static async Task<int> FilledReadBytesAsync(Stream stream, byte[] buf, int numBytes)
        {
            var offset = 0;
            while (offset < numBytes)
            {
                var b = await stream.ReadAsync(buf, offset, numBytes - offset);
                if (b <= 0) { break; }
                offset += b;
            }

            return offset;
        }
    }

    class StreamHelper
    {
        internal static async Task EnsureToFillAsync(Stream stream, byte[] buf, int offset, int length,
            CancellationToken cancellationToken)
        {
            while (0 < length)
            {
                var r = await stream.ReadAsync(buf, offset, length, cancellationToken);
                if (r <= 0) { throw new EndOfStreamException(); }
                offset += r;
                length -= r;
            }
        }
    }

    public class SubReadStream : Stream
    {
        private readonly Stream _stream;
        private long _position;
        private readonly CancellationToken _cancel;

        public SubReadStream(Stream stream, long length, CancellationToken cancel)
        {
            _stream = stream;
            _cancel = cancel;
            Length = length;
            _position = 0;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;

        public override long Length { get; }

        public override long Position
        {
            get => _position;
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            _cancel.ThrowIfCancellationRequested();
            count = (int)Math.Min(count, Length - _position);
            var r = Math.Max(0, _stream.Read(buffer, offset, count));
            _position += r;
            return r;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new UnauthorizedAccessException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new UnauthorizedAccessException();
        }
    }

    public class SuggestPlanUpgrade : Usecases.IObjectStorageExtendedUsecase
    {
        private readonly RunOnUIThread _runOnUIThread;
        private readonly Func<SuggestPlanUpgradeForm> _newSuggestPlanUpgradeForm;
        private readonly Lazy<MivotoClient> _mivotoClient;

        public SuggestPlanUpgrade(
            Lazy<MivotoClient> mivotoClient,
            Func<SuggestPlanUpgradeForm> newSuggestPlanUpgradeForm,
            RunOnUIThread runOnUIThread)
        {
            _runOnUIThread = runOnUIThread;
            _newSuggestPlanUpgradeForm = newSuggestPlanUpgradeForm;
            _mivotoClient = mivotoClient;
        }

        public async Task InitializeObjectStorageAsync(CancellationToken onDisconnect)
        {
            const string visitSupportManual =
                "https://support.example/hc/ja/categories/30647380195481-%E3%81%8A%E6%94%AF%E6%89%95%E3%81%84-%E3%81%8A%E6%89%8B%E7%B6%9A%E3%81%8D%E9%96%A2%E9%80%A3";
            if (_mivotoClient.Value.EnterpriseFeature.SuggestPlanUpgrade && !_mivotoClient.Value.IsStartUpConn &&
                !Properties.Settings.Default.DoNotAskAgainSuggestPlanUpgrade)
            {
                await Task.Yield();
                _runOnUIThread.Post(async () =>
                {
                    using (var form = _newSuggestPlanUpgradeForm())
                    {
                        var deferred = new TaskCompletionSource<System.Reactive.Unit>();

                        form._upgrade.Click += (a, b) => Process.Start("https://app." + _mivotoClient.Value.Host + "/contract");
                        form._visit.Click += (a, b) => Process.Start(visitSupportManual);
                        form._close.Click += (a, b) => form.Close();
                        form._neverAsk.CheckedChanged += (a, b) =>
                        {
                            Properties.Settings.Default.DoNotAskAgainSuggestPlanUpgrade = form._neverAsk.Checked;
                            Properties.Settings.Default.Save();
                        };

                        form.Show();
                        // Disposed comes again when the using block disposes the closed form.
                        form.Disposed += (sender, args) => deferred.TrySetResult(System.Reactive.Unit.Default);

                        using (onDisconnect.Register(() => form.Close()))
                        { await deferred.Task; }
                    }
                });
            }
        }
    }
    class SyncConfig
    {
        public bool Active { get; set; }
        public string RootDir { get; set; }
        public string ExplorerOpenArg { get; set; }
    }

    public static class TaskExtensions
    {
        public static T AwaitAndReturn<T>(this Task<T> task)
        {
            return AwaitAndReturn(task, CancellationToken.None);
        }

        public static T AwaitAndReturn<T>(this Task<T> task, CancellationToken token)
        {
            try
            {
                // ReSharper disable once MethodSupportsCancellation
                task.Wait(token);
                return task.Result;
            }
            catch (AggregateException e)
            {
                // ReSharper disable once SuspiciousExceptionContextRethrow
                if (e.InnerExceptions.Count == 1) { throw e.InnerException; }
                throw;
            }
        }

        public static void AwaitAndReturn(this Task task)
        {
            AwaitAndReturn(task, CancellationToken.None);
        }

        public static void AwaitAndReturn(this Task task, CancellationToken token)
        {
            try
            {
                // ReSharper disable once MethodSupportsCancellation
                task.Wait(token);
            }
            catch (AggregateException e)
            {
                // ReSharper disable once SuspiciousExceptionContextRethrow
                if (e.InnerExceptions.Count == 1) { throw e.InnerException; }
                throw;
            }
        }
    }

    class TaskRunnerWithMaxParallelCount : IDisposable
    {
        private readonly Semaphore incomingTasks;
        private readonly Semaphore launchableWorkers;
        private readonly TimeSpan idleShutdown;
        private readonly Queue<Action> actions = new Queue<Action>();
        private readonly ManualResetEvent disposed = new ManualResetEvent(false);

        public TaskRunnerWithMaxParallelCount(int maxConcurrentWorkers, TimeSpan idleShutdown)
        {
            incomingTasks = new Semaphore(0, 10000);
            launchableWorkers = new Semaphore(maxConcurrentWorkers, maxConcurrentWorkers);
            this.idleShutdown = idleShutdown;
        }

        private void AwaitTasks()
        {
            while (true)
            {
                var r = WaitHandle.WaitAny(new WaitHandle[] {disposed, incomingTasks}, timeout: idleShutdown);
                if (r == 0) { return; }

                if (r == WaitHandle.WaitTimeout) { break; }

                Action task = null;
                lock (actions) { if (actions.Any()) { task = actions.Dequeue(); } }

                try { task?.Invoke(); } catch { }
            }

            // ReSharper disable once EmptyGeneralCatchClause
            try { launchableWorkers.Release(); } catch (SemaphoreFullException) { }

            bool pending;
            lock (actions) { pending = actions.Any(); }
            if (pending && launchableWorkers.WaitOne(0)) { Task.Run(new Action(AwaitTasks)); }
        }

        public void Clear()
        {
            lock (actions) { actions.Clear(); }
        }

        public void Dispose()
        {
            lock (actions) { actions.Clear(); }

            disposed.Set();
        }

        public void RunAsync(Action action)
        {
            lock (actions) { actions.Enqueue(action); }

            incomingTasks.Release();
            if (launchableWorkers.WaitOne(0)) { Task.Run(new Action(AwaitTasks)); }
        }
    }

    public class ThumbnailResolverProxy
    {
        private readonly ThumbnailUt.ThumbnailResolver resolver;
        private readonly MivotoClient client;

        public ThumbnailResolverProxy(ThumbnailUt.ThumbnailResolver resolver, MivotoClient client)
        {
            this.resolver = resolver;
            this.client = client;
        }

        public void Resolve(string id, Action<Bitmap> success, Action failure)
        {
            resolver?.Resolve(client, id,
                new Action<object, ThumbnailUt.ThumbnailAvailEventArgs>((sender,
                                                                        e) => success?.Invoke(e.Pic)),
                new Action<object>(sender => failure?.Invoke()));
        }
    }

    static class UniqueFilePathMaker
    {
        public static string GenerateFor(string filePath)
        {
            var number = 1;
            while (true)
            {
                var r = Path.Combine(Path.GetDirectoryName(filePath), number == 1
                                         ? Path.GetFileName(filePath)
                                         : $"{Path.GetFileNameWithoutExtension(filePath)} {number}" +
                                           $"{Path.GetExtension(filePath)}");

                if (!File.Exists(r)) { return r; }

                number++;
            }
        }
    }

    class UserAgentBuilder
    {
        public static string AppName_Version_Domain_Configuration()
        {
            return string.Format("{0} {1} ({2}) {3}",
                typeof(Program).Assembly.GetName().Name, Application.ProductVersion,
                Properties.Settings.Default.DesignatedHost, Configuration());
        }

        public static string Windows_OSPlatform_OSVersion()
        {
            // Where there is no kernel32.dll (Mono off Windows), the system's own version.
            var kernel32 = Path.Combine(Environment.SystemDirectory, "kernel32.dll");
            return
                $"Windows {(Environment.Is64BitOperatingSystem ? "64" : "32")}bit {(File.Exists(kernel32) ? FileVersionInfo.GetVersionInfo(kernel32).FileVersion : Environment.OSVersion.Version.ToString())}";
        }

        private static string Configuration()
        {
            return
#if DEBUG
                "Debug"
#else
                "Release"
#endif
                ;
        }
    }

    public class VersionClient : Interfaces.IVersionClient
    {
        private Interfaces.IVersionServer server;
        private int version;

        internal VersionClient(Interfaces.IVersionServer server)
        {
            version = (this.server = server).CurrentVersion;
        }

        public bool IsUpToDate => server.CurrentVersion == version;
    }
}

namespace Mivoto.Util.TableWriteHelper
{
    public class TableWriter : IDisposable
    {
        public void Dispose()
        {
            Close?.Invoke();
        }

        public Action<string> Write { get; set; }

        public Action NewLine { get; set; }
        public Action Close { get; set; }
        public Func<string> GetContents { get; set; }

        public override string ToString()
        {
            return GetContents();
        }
    }
}
