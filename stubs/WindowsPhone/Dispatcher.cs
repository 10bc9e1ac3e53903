// Stand-in for Silverlight's UI-thread dispatcher (System.Windows.Threading): BeginInvoke queues work,
// DispatcherTimer ticks; the host (or a test) runs both with Dispatcher.Pump().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        private readonly Queue<Action> m_queue = new Queue<Action>();
        private readonly List<DispatcherTimer> m_timers = new List<DispatcherTimer>();

        internal Dispatcher()
        {
        }

        /// <summary>
        /// Both BeginInvoke overloads return nothing here, unlike Silverlight, whose BeginInvoke
        /// returns a DispatcherOperation for the queued call.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            if (a == null)
            {
                throw new ArgumentNullException("a");
            }
            lock (m_queue)
            {
                m_queue.Enqueue(a);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            if (d == null)
            {
                throw new ArgumentNullException("d");
            }
            BeginInvoke(delegate
            {
                try
                {
                    d.DynamicInvoke(args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            });
        }

        internal void AddTimer(DispatcherTimer timer)
        {
            lock (m_timers)
            {
                if (!m_timers.Contains(timer))
                {
                    m_timers.Add(timer);
                }
            }
        }

        internal void RemoveTimer(DispatcherTimer timer)
        {
            lock (m_timers)
            {
                m_timers.Remove(timer);
            }
        }

        /// <summary>
        /// Host and test hook: runs the UI thread once. Ticks every started timer whose interval has
        /// passed, then runs the queued work, including work queued meanwhile, until the queue is empty.
        /// Returns how many queued items ran.
        /// </summary>
        public static int Pump()
        {
            return Deployment.Current.Dispatcher.RunOnce();
        }

        private int RunOnce()
        {
            DispatcherTimer[] timers;
            lock (m_timers)
            {
                timers = m_timers.ToArray();
            }
            foreach (DispatcherTimer timer in timers)
            {
                timer.TickIfDue();
            }

            int count = 0;
            while (true)
            {
                Action next;
                lock (m_queue)
                {
                    if (m_queue.Count == 0)
                    {
                        return count;
                    }
                    next = m_queue.Dequeue();
                }
                next();
                count++;
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Stopwatch m_sinceTick = new Stopwatch();

        public TimeSpan Interval { get; set; }

        public bool IsEnabled { get; private set; }

        public event EventHandler Tick;

        public void Start()
        {
            IsEnabled = true;
            m_sinceTick.Restart();
            Deployment.Current.Dispatcher.AddTimer(this);
        }

        public void Stop()
        {
            IsEnabled = false;
            m_sinceTick.Reset();
            Deployment.Current.Dispatcher.RemoveTimer(this);
        }

        internal void TickIfDue()
        {
            if (IsEnabled && m_sinceTick.Elapsed >= Interval)
            {
                m_sinceTick.Restart();
                if (Tick != null)
                {
                    Tick(this, EventArgs.Empty);
                }
            }
        }
    }
}

namespace System.Windows
{
    /// <summary>The running application's deployment; its Dispatcher is the UI thread's.</summary>
    public sealed class Deployment
    {
        private static readonly Deployment ms_current = new Deployment();
        private readonly Threading.Dispatcher m_dispatcher = new Threading.Dispatcher();

        public static Deployment Current
        {
            get { return ms_current; }
        }

        public Threading.Dispatcher Dispatcher
        {
            get { return m_dispatcher; }
        }
    }
}
