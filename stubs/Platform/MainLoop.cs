// Stand-in for the tablet's main (UI) thread loop: a queue of posted work and timers on a virtual clock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace TextScreen
{
    /// <summary>
    /// The main loop runs on the thread that created it. Work posted from any thread runs there in
    /// order; timers run only when the virtual clock is advanced.
    /// </summary>
    public sealed class MainLoop
    {
        /// <summary>
        /// How long the loop must stay quiet before it counts as idle, so continuations of
        /// thread-pool work (a failed download, a file write) get their turn.
        /// </summary>
        private static readonly TimeSpan IdleGrace = TimeSpan.FromMilliseconds(150);

        /// <summary>
        /// A repeating timer can't fire more often than this, so advancing the clock always ends.
        /// </summary>
        private static readonly TimeSpan MinimumInterval = TimeSpan.FromMilliseconds(1);

        private readonly object m_lock = new object();
        private readonly Queue<Action> m_queue = new Queue<Action>();
        private readonly List<LoopTimer> m_timers = new List<LoopTimer>();
        private readonly Stopwatch m_realClock = Stopwatch.StartNew();
        private readonly Action<Exception> m_report;
        private TimeSpan m_lastActivity;
        private int m_busy;
        private TimeSpan m_now = TimeSpan.Zero;
        private long m_timerSequence;

        public MainLoop(Action<Exception> report)
        {
            Thread = Thread.CurrentThread;
            m_report = report;
        }

        public Thread Thread { get; }

        public bool IsLoopThread
        {
            get { return Thread.CurrentThread == Thread; }
        }

        /// <summary>
        /// The virtual clock: the time the loop has been advanced by.
        /// </summary>
        public TimeSpan Now
        {
            get { lock (m_lock) { return m_now; } }
        }

        public void Post(Action action)
        {
            lock (m_lock)
            {
                m_queue.Enqueue(action);
                m_lastActivity = m_realClock.Elapsed;
                Monitor.PulseAll(m_lock);
            }
        }

        /// <summary>
        /// Marks that something just happened on the loop, so idling waits the grace period again.
        /// </summary>
        public void MarkActivity()
        {
            lock (m_lock)
            {
                m_lastActivity = m_realClock.Elapsed;
            }
        }

        /// <summary>
        /// Counts the loop as busy until the returned object is disposed, for work off the loop
        /// (a download) that can outlast the grace period.
        /// </summary>
        public IDisposable Busy()
        {
            lock (m_lock)
            {
                m_busy++;
            }
            return new BusyWork(this);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval < MinimumInterval)
            {
                interval = MinimumInterval;
            }

            lock (m_lock)
            {
                m_timers.Add(new LoopTimer(m_now + interval, interval, callback, ++m_timerSequence));
                m_lastActivity = m_realClock.Elapsed;
            }
        }

        /// <summary>
        /// Runs posted work until the queue is empty and nothing was posted for the grace period.
        /// </summary>
        public void RunUntilIdle()
        {
            while (true)
            {
                Action next;
                lock (m_lock)
                {
                    while (m_queue.Count == 0)
                    {
                        TimeSpan quiet = m_realClock.Elapsed - m_lastActivity;
                        if (m_busy > 0)
                        {
                            Monitor.Wait(m_lock, IdleGrace);
                            continue;
                        }
                        if (quiet >= IdleGrace)
                        {
                            return;
                        }
                        Monitor.Wait(m_lock, IdleGrace - quiet);
                    }
                    next = m_queue.Dequeue();
                }

                Invoke(next);
                MarkActivity();
            }
        }

        /// <summary>
        /// Moves the virtual clock on by the given span, firing due timers in order (rescheduling
        /// those whose callback returns true) and settling the loop before and after each one.
        /// </summary>
        public void Advance(TimeSpan span, Action settle)
        {
            TimeSpan target;
            lock (m_lock)
            {
                target = m_now + span;
            }

            while (true)
            {
                settle();

                LoopTimer timer = null;
                lock (m_lock)
                {
                    foreach (LoopTimer candidate in m_timers)
                    {
                        if (candidate.Due <= target && (timer == null || candidate.Due < timer.Due || (candidate.Due == timer.Due && candidate.Sequence < timer.Sequence)))
                        {
                            timer = candidate;
                        }
                    }
                    if (timer == null)
                    {
                        break;
                    }
                    m_timers.Remove(timer);
                    m_now = timer.Due;
                }

                bool again = false;
                Invoke(() => again = timer.Callback());
                MarkActivity();

                if (again)
                {
                    lock (m_lock)
                    {
                        m_timers.Add(new LoopTimer(m_now + timer.Interval, timer.Interval, timer.Callback, ++m_timerSequence));
                    }
                }
            }

            lock (m_lock)
            {
                m_now = target;
            }
        }

        /// <summary>
        /// Runs one piece of work; an exception from app code is reported and does not stop the loop.
        /// </summary>
        public void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                m_report(exception);
            }
        }

        private sealed class BusyWork : IDisposable
        {
            private readonly MainLoop m_loop;

            public BusyWork(MainLoop loop)
            {
                m_loop = loop;
            }

            public void Dispose()
            {
                lock (m_loop.m_lock)
                {
                    m_loop.m_busy--;
                    m_loop.m_lastActivity = m_loop.m_realClock.Elapsed;
                    Monitor.PulseAll(m_loop.m_lock);
                }
            }
        }

        private sealed class LoopTimer
        {
            public LoopTimer(TimeSpan due, TimeSpan interval, Func<bool> callback, long sequence)
            {
                Due = due;
                Interval = interval;
                Callback = callback;
                Sequence = sequence;
            }

            public TimeSpan Due { get; }
            public TimeSpan Interval { get; }
            public Func<bool> Callback { get; }
            public long Sequence { get; }
        }
    }

    /// <summary>
    /// Posts continuations to the main loop, so awaits started on it resume on it as on a device.
    /// </summary>
    public sealed class LoopSynchronizationContext : SynchronizationContext
    {
        private readonly MainLoop m_loop;

        public LoopSynchronizationContext(MainLoop loop)
        {
            m_loop = loop;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_loop.Post(() => d(state));
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
