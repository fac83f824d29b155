// Part of the Android stand-in: the phone's main thread (Android's main Looper). Work posted from any
// thread, Device.StartTimer timers and animation frames run here when the phone pumps it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace Android.StandIn
{
    /// <summary>
    /// The main looper, also installed as the main thread's SynchronizationContext so await
    /// continuations come back to it. It counts pending async void operations, so the phone can
    /// wait for a handler that is still working.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<(TimeSpan Due, TimeSpan Every, Func<bool> Callback)> timers = new List<(TimeSpan, TimeSpan, Func<bool>)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        TimeSpan lastWork;
        int operations;

        internal int ThreadId = Environment.CurrentManagedThreadId;
        internal readonly LoopTicker Ticker = new LoopTicker();

        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != ThreadId;
        internal int Operations => Volatile.Read(ref operations);

        internal bool HasWork
        {
            get { lock (gate) return queue.Count > 0; }
        }

        /// <summary>How long since work was last posted or run (timers not counted).</summary>
        internal TimeSpan Quiet
        {
            get { lock (gate) return clock.Elapsed - lastWork; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                lastWork = clock.Elapsed;
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsInvokeRequired)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        /// <summary>Counts as work, so the app gets QuietTime to start what the step began.</summary>
        internal void Touch()
        {
            lock (gate)
                lastWork = clock.Elapsed;
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        internal void AddTimer(TimeSpan every, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((clock.Elapsed + every, every, callback));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>The next piece of main-thread work (posted work first, then a due timer), waiting up to `wait` for one.</summary>
        internal Action Next(TimeSpan wait)
        {
            lock (gate)
            {
                var until = clock.Elapsed + wait;
                while (true)
                {
                    var now = clock.Elapsed;
                    if (queue.Count > 0)
                    {
                        var (d, s) = queue.Dequeue();
                        return () =>
                        {
                            try { d(s); }
                            finally { lock (gate) lastWork = clock.Elapsed; }
                        };
                    }
                    var due = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ToList();
                    if (due.Count > 0)
                    {
                        var t = due[0];
                        timers.Remove(t);
                        return () =>
                        {
                            if (t.Callback())
                                AddTimer(t.Every, t.Callback);
                        };
                    }
                    if (now >= until)
                        return null;
                    var next = timers.Count > 0 ? timers.Min(x => x.Due) : until;
                    var left = (next < until ? next : until) - now;
                    Monitor.Wait(gate, left < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : left);
                }
            }
        }

        /// <summary>The process died: nothing queued or timed runs any more.</summary>
        internal void Clear()
        {
            lock (gate)
            {
                queue.Clear();
                timers.Clear();
                operations = 0;
            }
        }
    }

    /// <summary>Counts the HttpClient requests in flight in this process, so a step waits for the app's calls.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;

        static HttpWatch() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        /// <summary>Subscribes before the app makes its first request.</summary>
        public static void Start() { }

        public static int InFlight => Volatile.Read(ref inFlight);

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                Interlocked.Decrement(ref inFlight);
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
