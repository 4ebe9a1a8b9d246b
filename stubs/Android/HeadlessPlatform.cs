// Stand-in for the Android main thread (Looper) under Xamarin.Forms.Platform.Android (not served):
// the queue a runner pumps. Device.BeginInvokeOnMainThread, Device.StartTimer, the animation ticker,
// awaits resumed on the main thread and Android callbacks meant for the main thread all go through it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public static class HeadlessPlatform
    {
        static readonly object gate = new object();
        static readonly Queue<Action> ready = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly MainThreadContext context = new MainThreadContext();
        static long timerSequence;
        static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        sealed class Timer
        {
            public TimeSpan Due;
            public long Sequence;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public bool Platform;
        }

        // The activity that loaded the application (set by FormsAppCompatActivity.OnCreate).
        public static FormsAppCompatActivity Activity { get; internal set; }

        // The running Xamarin.Forms application (set by FormsAppCompatActivity.LoadApplication).
        public static Xamarin.Forms.Application Application { get; internal set; }

        // What the app asked the browser (or the dialler, the mail app) to open, in order (Device.OpenUri).
        public static readonly List<Uri> Opened = new List<Uri>();

        // The main thread is the one that called Forms.Init or last pumped the queue.
        public static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        internal static void MakeCurrentThreadMain() => mainThreadId = Thread.CurrentThread.ManagedThreadId;

        // Queues an action for the main thread (also from the main thread: it runs later, in order).
        public static void BeginInvokeOnMainThread(Action action)
        {
            lock (gate)
            {
                ready.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        // Calls callback on the main thread every interval (real time) for as long as it answers true. A platform
        // timer (the animation ticker's) outlives a new start.
        public static void StartTimer(TimeSpan interval, Func<bool> callback, bool platform = false)
        {
            lock (gate)
            {
                timers.Add(new Timer { Due = clock.Elapsed + interval, Sequence = timerSequence++, Interval = interval, Callback = callback, Platform = platform });
                Monitor.PulseAll(gate);
            }
        }

        // A new process: the app's timers of an earlier one are gone.
        public static void Reset()
        {
            lock (gate)
                timers.RemoveAll(t => !t.Platform);
        }

        // Runs, on the calling thread (which becomes the main thread), everything that is due now:
        // queued actions, including those they queue, and timers whose time has come. Returns how
        // many actions and timer ticks ran.
        public static int RunPending()
        {
            MakeCurrentThreadMain();
            Run(VisiblePages.Update);
            var now = clock.Elapsed;
            int count = 0;
            while (true)
            {
                Action action = null;
                Timer timer = null;
                lock (gate)
                {
                    if (ready.Count > 0)
                        action = ready.Dequeue();
                    else
                    {
                        foreach (var t in timers)
                            if (t.Due <= now && (timer == null || t.Due < timer.Due || (t.Due == timer.Due && t.Sequence < timer.Sequence)))
                                timer = t;
                        if (timer != null)
                            timers.Remove(timer);
                    }
                }
                if (action == null && timer == null)
                    return count;
                count++;
                if (action != null)
                {
                    Run(action);
                    Run(VisiblePages.Update);
                }
                else
                {
                    bool again = false;
                    Run(() => again = timer.Callback());
                    Run(VisiblePages.Update);
                    if (again)
                    {
                        lock (gate)
                        {
                            timer.Due = clock.Elapsed + timer.Interval;
                            timer.Sequence = timerSequence++;
                            timers.Add(timer);
                        }
                    }
                }
            }
        }

        // Runs the main thread for the given real time: what is due runs, then it waits for the
        // next timer or for new work, until the time is up.
        public static void Pump(TimeSpan duration)
        {
            var end = clock.Elapsed + duration;
            while (true)
            {
                RunPending();
                lock (gate)
                {
                    var now = clock.Elapsed;
                    if (now >= end)
                        return;
                    if (ready.Count > 0)
                        continue;
                    var wake = end;
                    foreach (var t in timers)
                        if (t.Due < wake)
                            wake = t.Due;
                    if (wake > now)
                        Monitor.Wait(gate, wake - now);
                }
            }
        }

        // An action runs with the main thread's SynchronizationContext, so its awaits resume here.
        // An exception goes to AndroidEnvironment.UnhandledExceptionRaiser and, unless handled, on
        // to the caller of RunPending/Pump (the app has crashed).
        static void Run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!global::Android.Runtime.AndroidEnvironment.RaiseUnhandled(ex))
                    throw;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => BeginInvokeOnMainThread(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    BeginInvokeOnMainThread(() =>
                    {
                        try { d(state); }
                        catch (Exception ex) { error = ex; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
