// Stand-in for Xamarin.Forms' platform (the renderer's UI thread), written from this project's calls:
// one UI thread with its own SynchronizationContext, Device.StartTimer's timers, and the "idle" test the console
// platform uses before and after each command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Platform.Console
{
    internal sealed class UiLoop : SynchronizationContext
    {
        // Idle means: nothing queued or running, no async void method in flight (unless it waits on a dialog),
        // no HTTP request in flight, no timer due soon that has not ticked yet, and this long since the last work.
        static readonly long QuietTicks = Stopwatch.Frequency / 10;
        static readonly long TimerSoonTicks = Stopwatch.Frequency;

        readonly object _lock = new object();
        readonly Queue<(SendOrPostCallback Callback, object State)> _queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<UiTimer> _timers = new List<UiTimer>();
        readonly List<Exception> _errors = new List<Exception>();
        readonly Thread _thread;
        int _operations;
        int _dialogs;
        bool _running;
        bool _stopped;
        long _lastWork;

        sealed class UiTimer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
            public bool Ticked;
        }

        public UiLoop()
        {
            HttpWatch.Start();
            _lastWork = Stopwatch.GetTimestamp();
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_lock)
            {
                _queue.Enqueue((d, state));
                Monitor.PulseAll(_lock);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return true; });
        }

        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        // A dialog waiting for `answer` holds the async method that awaits it: that one does not count as busy.
        public void DialogOpened() => Interlocked.Increment(ref _dialogs);

        public void DialogClosed() => Interlocked.Decrement(ref _dialogs);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var ticks = Math.Max(1, (long)(interval.TotalSeconds * Stopwatch.Frequency));
            lock (_lock)
            {
                _timers.Add(new UiTimer { Due = Stopwatch.GetTimestamp() + ticks, Interval = ticks, Callback = callback });
                Monitor.PulseAll(_lock);
            }
        }

        // Runs f on the UI thread and waits for its result (its exception is thrown here).
        public T Invoke<T>(Func<T> f)
        {
            if (IsUiThread)
                return f();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try
                {
                    done.SetResult(f());
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            }, null);
            return done.Task.GetAwaiter().GetResult();
        }

        // Records an exception the app threw on the UI thread (or in a task the platform started for it).
        public void Fail(Exception ex)
        {
            lock (_lock)
                _errors.Add(ex);
        }

        // Watches a task the platform started (navigation, events): its failure is the app's error.
        public void Watch(Task task)
        {
            task?.ContinueWith(t => Fail(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
        }

        public Exception[] TakeErrors()
        {
            lock (_lock)
            {
                var errors = _errors.ToArray();
                _errors.Clear();
                return errors;
            }
        }

        public bool IsIdle
        {
            get
            {
                lock (_lock)
                {
                    var now = Stopwatch.GetTimestamp();
                    if (_queue.Count > 0 || _running || now - _lastWork < QuietTicks)
                        return false;
                    if (Volatile.Read(ref _operations) > Volatile.Read(ref _dialogs) || HttpWatch.InFlight > 0)
                        return false;
                    foreach (var timer in _timers)
                    {
                        if (!timer.Ticked && timer.Due - now < TimerSoonTicks)
                            return false;
                    }
                    return true;
                }
            }
        }

        // Waits until the UI is idle; false when it is still busy after the timeout.
        public bool WaitIdle(TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (!IsIdle)
            {
                if (watch.Elapsed > timeout)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                Monitor.PulseAll(_lock);
            }
        }

        void Run()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                SendOrPostCallback callback = null;
                object state = null;
                UiTimer timer = null;
                lock (_lock)
                {
                    while (callback == null && timer == null)
                    {
                        if (_stopped)
                            return;
                        if (_queue.Count > 0)
                        {
                            (callback, state) = _queue.Dequeue();
                            break;
                        }
                        var now = Stopwatch.GetTimestamp();
                        var wait = long.MaxValue;
                        foreach (var t in _timers)
                        {
                            if (t.Due <= now)
                            {
                                timer = t;
                                break;
                            }
                            wait = Math.Min(wait, t.Due - now);
                        }
                        if (timer == null)
                            Monitor.Wait(_lock, wait == long.MaxValue ? Timeout.Infinite : (int)Math.Min(int.MaxValue, wait * 1000 / Stopwatch.Frequency + 1));
                    }
                    _running = true;
                }
                try
                {
                    if (timer != null)
                        RunTimer(timer);
                    else
                        callback(state);
                }
                catch (Exception ex)
                {
                    Fail(ex);
                }
                lock (_lock)
                {
                    _running = false;
                    _lastWork = Stopwatch.GetTimestamp();
                }
            }
        }

        void RunTimer(UiTimer timer)
        {
            bool again = false;
            try
            {
                again = timer.Callback();
            }
            finally
            {
                lock (_lock)
                {
                    timer.Ticked = true;
                    timer.Due = Stopwatch.GetTimestamp() + timer.Interval;
                    if (!again)
                        _timers.Remove(timer);
                }
            }
        }
    }

    // Counts the HttpClient requests in flight in this process (through System.Net.Http's diagnostic events), so
    // that a page awaiting the web service counts as busy.
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int s_inFlight;
        static int s_started;

        public static int InFlight => Volatile.Read(ref s_inFlight);

        public static void Start()
        {
            if (Interlocked.Exchange(ref s_started, 1) == 0)
                DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, _, _) => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref s_inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref s_inFlight);
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
