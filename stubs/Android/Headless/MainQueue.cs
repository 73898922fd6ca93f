// Stand-in for the Android host: the main thread's message queue (what Android's main Looper runs).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Headless
{
    /// <summary>
    /// The one main-thread queue. Messages run in due-time order, one at a time, on the thread that pumps
    /// the queue (the launcher's main thread, or a test's thread through <see cref="HeadlessHost"/>).
    /// </summary>
    public sealed class MainQueue
    {
        sealed class Message
        {
            public long Due;
            public long Seq;
            public Action Action;
            public bool Periodic;
        }

        readonly object gate = new object();
        readonly List<Message> messages = new List<Message>();
        readonly AutoResetEvent signal = new AutoResetEvent(false);
        readonly Stopwatch clock = Stopwatch.StartNew();
        long seq;
        int pendingOperations;
        volatile bool quit;

        /// <summary>The thread that runs the queue's messages now.</summary>
        public Thread Thread { get; internal set; }

        /// <summary>Runs after each message (the host checks the front page there).</summary>
        internal event Action MessageRan;

        /// <summary>Raised when a message throws; the queue goes on with the next one.</summary>
        public event Action<Exception> UnhandledException;

        public long NowMs
        {
            get { return clock.ElapsedMilliseconds; }
        }

        public bool IsMainThread
        {
            get { return Thread == System.Threading.Thread.CurrentThread; }
        }

        /// <summary>Async void methods started on the main thread and not yet finished.</summary>
        public int PendingOperations
        {
            get { return Volatile.Read(ref pendingOperations); }
        }

        internal void OperationStarted()
        {
            Interlocked.Increment(ref pendingOperations);
        }

        internal void OperationCompleted()
        {
            Interlocked.Decrement(ref pendingOperations);
            signal.Set();
        }

        public void Post(Action action)
        {
            PostDelayed(action, 0);
        }

        public void PostDelayed(Action action, long delayMs)
        {
            PostDelayed(action, delayMs, false);
        }

        /// <summary>
        /// A timer's or an animation's tick: it runs when due like any message, but it does not keep the app
        /// from counting as idle (the app's timers may tick for as long as a page is open).
        /// </summary>
        internal void PostTimerTick(Action action, long delayMs)
        {
            PostDelayed(action, delayMs, true);
        }

        void PostDelayed(Action action, long delayMs, bool periodic)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            lock (gate)
            {
                var message = new Message { Due = NowMs + Math.Max(0, delayMs), Seq = seq++, Action = action, Periodic = periodic };
                int i = messages.Count;
                while (i > 0 && (messages[i - 1].Due > message.Due))
                {
                    i--;
                }
                messages.Insert(i, message);
            }
            signal.Set();
        }

        /// <summary>Drops every waiting message (a new launch starts from an empty queue).</summary>
        public void Clear()
        {
            lock (gate)
            {
                messages.Clear();
            }
            Interlocked.Exchange(ref pendingOperations, 0);
        }

        bool TryTakeDue(out Action action)
        {
            return TryTakeDue(out action, out _);
        }

        bool TryTakeDue(out Action action, out bool periodic)
        {
            lock (gate)
            {
                if (messages.Count > 0 && messages[0].Due <= NowMs)
                {
                    action = messages[0].Action;
                    periodic = messages[0].Periodic;
                    messages.RemoveAt(0);
                    return true;
                }
            }
            action = null;
            periodic = false;
            return false;
        }

        /// <summary>Milliseconds until the next message is due, or -1 with none waiting.</summary>
        long NextDueIn()
        {
            lock (gate)
            {
                if (messages.Count == 0)
                {
                    return -1;
                }
                return Math.Max(0, messages[0].Due - NowMs);
            }
        }

        void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var handler = UnhandledException;
                if (handler != null)
                {
                    handler(e);
                }
                else
                {
                    Console.WriteLine("UNHANDLED on main thread: " + e);
                }
            }
            MessageRan?.Invoke();
        }

        /// <summary>Binds the queue to the calling thread, with its synchronization context, for as long as it pumps.</summary>
        IDisposable Enter()
        {
            var previous = SynchronizationContext.Current;
            Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new MainSynchronizationContext(this));
            return new Exit(previous);
        }

        sealed class Exit : IDisposable
        {
            readonly SynchronizationContext previous;

            public Exit(SynchronizationContext previous)
            {
                this.previous = previous;
            }

            public void Dispose()
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Runs the queue until <see cref="Quit"/> (Looper.loop on the main thread).</summary>
        public void Loop()
        {
            quit = false;
            using (Enter())
            {
                MessageRan?.Invoke();
                while (!quit)
                {
                    if (TryTakeDue(out var action))
                    {
                        Run(action);
                        continue;
                    }
                    var wait = NextDueIn();
                    signal.WaitOne(wait < 0 ? 1000 : (int)Math.Min(wait, 1000));
                }
            }
        }

        public void Quit()
        {
            quit = true;
            signal.Set();
        }

        /// <summary>
        /// Runs messages until the app is idle: no message but timer ticks run and no HTTP request in flight,
        /// and that for <paramref name="quiet"/> on end. Messages due later (timers) wait.
        /// Returns false when <paramref name="max"/> passed first.
        /// </summary>
        public bool RunUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            using (Enter())
            {
                var start = NowMs;
                var lastBusy = NowMs;
                MessageRan?.Invoke();
                while (true)
                {
                    if (NowMs - start > max.TotalMilliseconds)
                    {
                        return false;
                    }
                    if (TryTakeDue(out var action, out var periodic))
                    {
                        Run(action);
                        if (!periodic)
                        {
                            lastBusy = NowMs;
                        }
                        continue;
                    }
                    if (HttpActivity.InFlight > 0)
                    {
                        lastBusy = NowMs;
                    }
                    var quietFor = NowMs - lastBusy;
                    if (quietFor >= quiet.TotalMilliseconds)
                    {
                        return true;
                    }
                    var wait = (long)quiet.TotalMilliseconds - quietFor;
                    var next = NextDueIn();
                    if (next >= 0 && next < wait)
                    {
                        wait = next;
                    }
                    signal.WaitOne((int)Math.Max(1, Math.Min(wait, 50)));
                }
            }
        }

        /// <summary>Runs messages until <paramref name="condition"/> holds (checked after each message), or max passes.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan max)
        {
            using (Enter())
            {
                var start = NowMs;
                MessageRan?.Invoke();
                while (!condition())
                {
                    if (NowMs - start > max.TotalMilliseconds)
                    {
                        return false;
                    }
                    if (TryTakeDue(out var action))
                    {
                        Run(action);
                        continue;
                    }
                    var next = NextDueIn();
                    signal.WaitOne(next < 0 ? 20 : (int)Math.Max(1, Math.Min(next, 20)));
                }
                return true;
            }
        }
    }

    /// <summary>The main thread's synchronization context: await continuations come back through the queue.</summary>
    public sealed class MainSynchronizationContext : SynchronizationContext
    {
        readonly MainQueue queue;

        public MainSynchronizationContext(MainQueue queue)
        {
            this.queue = queue;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            queue.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (queue.IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Exception error = null;
                queue.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }
        }

        public override void OperationStarted()
        {
            queue.OperationStarted();
        }

        public override void OperationCompleted()
        {
            queue.OperationCompleted();
        }

        public override SynchronizationContext CreateCopy()
        {
            return new MainSynchronizationContext(queue);
        }
    }
}
