// Stand-in for the Windows Phone SDK's System.Windows.Threading (Dispatcher, DispatcherTimer) and
// System.Windows.Deployment: one UI thread with a SynchronizationContext that posts to it.
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace System.Windows.Threading
{
    public partial class Dispatcher
    {
        private static Dispatcher _ui;
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<DispatcherTimer> _timers = new List<DispatcherTimer>();
        private Thread _thread;
        private bool _busy;
        private int _pending, _waitingForUser;
        private DateTime _lastWork = DateTime.UtcNow;

        /// <summary>Stand-in helper: an exception no handler took; the default prints it.</summary>
        public static Action<Exception> Fault = e => Console.WriteLine("error: " + e);

        /// <summary>Stand-in helper: starts the UI thread once and returns its dispatcher.</summary>
        public static Dispatcher StartUiThread()
        {
            lock (typeof(Dispatcher))
            {
                if (_ui != null) return _ui;
                var d = new Dispatcher();
                var ready = new ManualResetEventSlim();
                d._thread = new Thread(() =>
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(d));
                    ready.Set();
                    d.Loop();
                }) { IsBackground = true, Name = "UI" };
                d._thread.Start();
                ready.Wait();
                return _ui = d;
            }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == _thread;
        }

        public DispatcherOperation BeginInvoke(Action a)
        {
            Post(a);
            return new DispatcherOperation();
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            Post(() => d.DynamicInvoke(args));
            return new DispatcherOperation();
        }

        /// <summary>Stand-in helper: runs on the UI thread and waits; rethrows its exception.</summary>
        public void Invoke(Action a)
        {
            Invoke<object>(() => { a(); return null; });
        }

        public T Invoke<T>(Func<T> f)
        {
            if (CheckAccess()) return f();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null) throw new TargetInvocationException(error.Message, error);
            return result;
        }

        /// <summary>
        /// Stand-in helper: waits until no work is queued, no timer is about to fire, and the async
        /// methods started on the UI thread have finished (or nothing has happened for a second, as
        /// when one awaits the user); a message box on screen counts as idle.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            lock (_queue)
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (_waitingForUser > 0) return true;
                    if (_queue.Count == 0 && !_busy && NextDue() > now.AddMilliseconds(50)
                        && (_pending <= 0 || now - _lastWork > TimeSpan.FromSeconds(1)))
                        return true;
                    if (now >= end) return false;
                    Monitor.Wait(_queue, 20);
                }
            }
        }

        internal void Post(Action a)
        {
            lock (_queue)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_queue);
            }
        }

        internal void WaitingForUser(int delta)
        {
            lock (_queue)
            {
                _waitingForUser += delta;
                Monitor.PulseAll(_queue);
            }
        }

        internal void OperationCount(int delta)
        {
            lock (_queue) _pending += delta;
        }

        internal void AddTimer(DispatcherTimer t, bool add)
        {
            lock (_queue)
            {
                _timers.Remove(t);
                if (add) _timers.Add(t);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>The app's process ends: its timers stop and its unfinished async methods are dropped.</summary>
        internal void StopTimers()
        {
            lock (_queue)
            {
                _timers.Clear();
                _pending = 0;
            }
        }

        private DateTime NextDue()
        {
            var due = DateTime.MaxValue;
            foreach (var t in _timers)
                if (t.Due < due) due = t.Due;
            return due;
        }

        private void Loop()
        {
            while (true)
            {
                Action work = null;
                DispatcherTimer tick = null;
                lock (_queue)
                {
                    _busy = false;
                    Monitor.PulseAll(_queue);
                    while (work == null && tick == null)
                    {
                        var now = DateTime.UtcNow;
                        if (_queue.Count > 0) work = _queue.Dequeue();
                        else
                        {
                            foreach (var t in _timers)
                                if (t.Due <= now) { tick = t; break; }
                            if (tick == null)
                            {
                                var wait = NextDue() - now;
                                Monitor.Wait(_queue, wait > TimeSpan.FromSeconds(1) ? TimeSpan.FromSeconds(1) : wait);
                            }
                        }
                    }
                    _busy = true;
                    if (work != null) _lastWork = DateTime.UtcNow;
                    else tick.Due = DateTime.UtcNow + tick.Interval;
                }
                Run(work ?? tick.RaiseTick);
            }
        }

        private static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                var args = new ApplicationUnhandledExceptionEventArgs(e, false);
                try
                {
                    if (Application.Current != null) Application.Current.RaiseUnhandledException(args);
                }
                catch (Exception again)
                {
                    e = again;
                }
                // An exception left unhandled only goes to Fault, and the loop keeps running. On
                // the phone, an exception that UnhandledException leaves unhandled closes the app.
                if (!args.Handled) Fault(e);
            }
        }
    }

    public partial class DispatcherOperation
    {
    }

    internal class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _dispatcher.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            _dispatcher.Invoke(() => d(state));
        }

        public override void OperationStarted()
        {
            _dispatcher.OperationCount(1);
        }

        public override void OperationCompleted()
        {
            _dispatcher.OperationCount(-1);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public partial class DispatcherTimer
    {
        internal DateTime Due = DateTime.MaxValue;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            Due = DateTime.UtcNow + Interval;
            Deployment.Current.Dispatcher.AddTimer(this, true);
        }

        public void Stop()
        {
            IsEnabled = false;
            Due = DateTime.MaxValue;
            Deployment.Current.Dispatcher.AddTimer(this, false);
        }

        internal void RaiseTick()
        {
            var handler = Tick;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    public partial class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }
    }
}
