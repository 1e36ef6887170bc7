// Phone stand-in: the phone's main thread, one loop serving posts (BeginInvokeOnMainThread, awaits) and timers in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PhoneStandIn
{
    /// <summary>The main thread's SynchronizationContext: a queue of work and a list of timers, run on one thread.</summary>
    class MainLoop : SynchronizationContext
    {
        /// <summary>A timer due this soon that has not fired yet keeps the loop from settling.</summary>
        static readonly TimeSpan Soon = TimeSpan.FromSeconds(1);
        /// <summary>How long the loop must stay quiet to count as settled (late posts from other threads).</summary>
        static readonly TimeSpan Grace = TimeSpan.FromMilliseconds(200);

        class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Tick;
            public bool Fired;
        }

        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Timer> timers = new List<Timer>();
        int operations;

        public Thread Thread;

        public bool OnThread => Thread.CurrentThread == Thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (OnThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // async void methods started on the main thread count as work still running.
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            Wake();
        }

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> tick, bool fired = false)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Tick = tick, Fired = fired });
                Monitor.PulseAll(gate);
            }
        }

        public void Wake()
        {
            lock (gate) Monitor.PulseAll(gate);
        }

        /// <summary>Runs the queue and the due timers until nothing is ready; an exception escapes (the app crashed).</summary>
        void RunReady()
        {
            while (true)
            {
                Action next = null;
                Timer timer = null;
                lock (gate)
                {
                    if (queue.Count > 0)
                        next = queue.Dequeue();
                    else
                    {
                        var now = DateTime.UtcNow;
                        timer = timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
                        if (timer == null)
                            return;
                        timers.Remove(timer);
                    }
                }
                if (next != null)
                {
                    next();
                    continue;
                }
                if (timer.Tick())
                {
                    timer.Fired = true;
                    timer.Due = DateTime.UtcNow + timer.Interval;
                    lock (gate) timers.Add(timer);
                }
            }
        }

        /// <summary>
        /// Runs the loop for at least <paramref name="least"/>, then until it settles: queue empty, no async void
        /// work running (unless the app waits on the person), no new timer due within a second, quiet for a moment.
        /// Gives up after <paramref name="most"/> more. <paramref name="drained"/> runs each time the queue empties.
        /// Returns false when it gave up.
        /// </summary>
        public bool Settle(TimeSpan least, TimeSpan most, Func<bool> waitingOnPerson, Action drained)
        {
            var start = DateTime.UtcNow;
            DateTime? quietSince = null;
            while (true)
            {
                RunReady();
                drained();
                lock (gate)
                {
                    if (queue.Count > 0)
                        continue;
                    var now = DateTime.UtcNow;
                    bool busy = Volatile.Read(ref operations) > 0 && !waitingOnPerson();
                    bool timerSoon = timers.Any(t => !t.Fired && t.Due - now < Soon);
                    if (now - start >= least && !busy && !timerSoon)
                    {
                        quietSince ??= now;
                        if (now - quietSince >= Grace)
                            return true;
                    }
                    else
                        quietSince = null;
                    if (now - start >= least + most)
                        return false;
                    var wait = TimeSpan.FromMilliseconds(50);
                    if (timers.Count > 0)
                    {
                        var due = timers.Min(t => t.Due) - now;
                        if (due < wait)
                            wait = due < TimeSpan.FromMilliseconds(1) ? TimeSpan.FromMilliseconds(1) : due;
                    }
                    Monitor.Wait(gate, wait);
                }
            }
        }
    }
}
