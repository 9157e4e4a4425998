// Stand-in for Microsoft.Maui.Dispatching (headless, see README): the single UI loop and the dispatcher over it.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Microsoft.Maui.Dispatching
{
    public static class UiLoop
    {
        static readonly BlockingCollection<Action> _queue = new();
        static Thread _thread;
        static int _busy;
        static int _pending;
        static long _lastActivity = Stopwatch.GetTimestamp();
        static readonly object _gate = new();

        public static SynchronizationContext Context { get; } = new UiSynchronizationContext();
        public static bool IsRunning => _thread != null;
        public static int PendingOperations => Volatile.Read(ref _pending);
        public static bool IsUiThread => _thread != null && Thread.CurrentThread == _thread;
        public static event Action<Exception> UnhandledException;

        public static void Start()
        {
            lock (_gate)
            {
                if (_thread != null) return;
                _thread = new Thread(Run) { IsBackground = true, Name = "UiLoop" };
                _thread.Start();
            }
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _busy, 1);
                try { action(); }
                catch (Exception ex) { Report(ex); }
                finally
                {
                    Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
                    Interlocked.Exchange(ref _busy, 0);
                }
            }
        }

        internal static void Report(Exception ex)
        {
            if (UnhandledException != null) UnhandledException(ex);
            else Console.Error.WriteLine("Unhandled exception on the UI loop: " + ex);
        }

        public static void Post(Action action)
        {
            Start();
            Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
            _queue.Add(action);
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public static T Invoke<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { tcs.SetResult(func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task.GetAwaiter().GetResult();
        }

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try { tcs.SetResult(await func()); }
                catch (Exception ex) { tcs.SetException(ex); }
            });
            return tcs.Task;
        }

        public static bool WaitForIdle(TimeSpan quiet, TimeSpan max)
        {
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed < max)
            {
                if (_queue.Count == 0 && Volatile.Read(ref _busy) == 0)
                {
                    var idle = Stopwatch.GetElapsedTime(Interlocked.Read(ref _lastActivity));
                    if (idle >= quiet) return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }

        sealed class UiSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => UiLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => UiLoop.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            public override void OperationStarted() => Interlocked.Increment(ref _pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref _pending);
        }
    }

    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRepeating { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    public sealed class Dispatcher : IDispatcher
    {
        public static IDispatcher Main { get; } = new Dispatcher();
        /// <summary>
        /// Always returns the UI loop's dispatcher, even on a worker thread, whereas MAUI returns
        /// null on a thread that has no dispatcher.
        /// </summary>
        public static IDispatcher GetForCurrentThread() => Main;
        public bool IsDispatchRequired => !UiLoop.IsUiThread;
        public bool Dispatch(Action action) { UiLoop.Post(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => UiLoop.Post(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => new LoopTimer();

        sealed class LoopTimer : IDispatcherTimer
        {
            Timer _timer;
            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler Tick;
            public void Start()
            {
                Stop();
                var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
                _timer = new Timer(_ => UiLoop.Post(() =>
                {
                    if (_timer == null) return;
                    if (!IsRepeating) Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, period);
            }
            public void Stop() { _timer?.Dispose(); _timer = null; }
        }
    }

    public static class DispatcherExtensions
    {
        public static Task DispatchAsync(this IDispatcher dispatcher, Action action) =>
            DispatchAsync(dispatcher, () => { action(); return Task.FromResult<object>(null); });
        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<T> func) =>
            DispatchAsync(dispatcher, () => Task.FromResult(func()));
        public static Task DispatchAsync(this IDispatcher dispatcher, Func<Task> func) =>
            DispatchAsync(dispatcher, async () => { await func(); return (object)null; });
        /// <summary>
        /// The dispatcher argument is ignored and the work always runs on the single UI loop,
        /// unlike MAUI, which dispatches through the given dispatcher.
        /// </summary>
        public static Task<T> DispatchAsync<T>(this IDispatcher dispatcher, Func<Task<T>> func) => UiLoop.InvokeAsync(func);
        public static void StartTimer(this IDispatcher dispatcher, TimeSpan interval, Func<bool> callback)
        {
            var timer = dispatcher.CreateTimer();
            timer.Interval = interval;
            timer.Tick += (s, e) => { if (!callback()) timer.Stop(); };
            timer.Start();
        }
    }
}
