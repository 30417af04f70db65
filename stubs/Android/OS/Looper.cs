// Stand-in for Android.OS.Looper (Mono.Android): the main thread's message queue. Forms.Init makes the
// main looper on the calling thread; the phone (or a test) pumps it with RunPending/RunFor/RunUntilIdle, or
// leaves it idle with IdleUntil.
// Work posted from any thread, timers and animation frames run on the thread that pumps.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<Timed> timers = new List<Timed>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        // Time the phone sat idle that IdleUntil skipped over instead of sleeping through.
        TimeSpan skipped;
        long seq;

        class Timed
        {
            public TimeSpan Due;
            public long Seq;
            public Action Work;
            public bool Frame;
        }

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        internal Thread Thread { get; }

        // The main thread's clock (Android's SystemClock.uptimeMillis): real time plus the idle time skipped.
        public TimeSpan Uptime => clock.Elapsed + skipped;

        // Makes the calling thread the main thread (Forms.Init).
        internal static Looper PrepareMainLooper()
        {
            if (MainLooper == null || MainLooper.Thread != Thread.CurrentThread)
                MainLooper = new Looper(Thread.CurrentThread);
            return MainLooper;
        }

        public void Post(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        internal void PostDelayed(Action action, TimeSpan delay) => AddTimer(action, delay, false);

        // Animation frames: they run like timers but do not count as work for RunPending's answer, so
        // a running animation does not keep the queue from being idle.
        internal void PostFrame(Action action, TimeSpan delay) => AddTimer(action, delay, true);

        void AddTimer(Action action, TimeSpan delay, bool frame)
        {
            lock (gate)
            {
                timers.Add(new Timed { Due = Uptime + (delay < TimeSpan.Zero ? TimeSpan.Zero : delay), Seq = seq++, Work = action, Frame = frame });
                Monitor.PulseAll(gate);
            }
        }

        // Runs the work queued so far and the timers now due, on the calling thread; true if any work
        // (other than an animation frame) ran.
        public bool RunPending()
        {
            bool ran = false;
            int count;
            lock (gate)
                count = queue.Count;
            for (int i = 0; i < count; i++)
            {
                Action next;
                lock (gate)
                    next = queue.Dequeue();
                next();
                ran = true;
            }
            List<Timed> due;
            lock (gate)
            {
                var now = Uptime;
                due = timers.FindAll(t => t.Due <= now);
                due.Sort((a, b) => a.Due != b.Due ? a.Due.CompareTo(b.Due) : a.Seq.CompareTo(b.Seq));
                timers.RemoveAll(t => t.Due <= now);
            }
            foreach (var t in due)
            {
                t.Work();
                ran |= !t.Frame;
            }
            return ran;
        }

        public void RunFor(TimeSpan time)
        {
            var end = Uptime + time;
            while (Uptime < end)
            {
                RunPending();
                WaitForWork(end);
            }
        }

        // Pumps until nothing has run for `quiet`, or `max` has passed.
        public void RunUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = Uptime + max;
            var lastWork = Uptime;
            while (true)
            {
                if (RunPending())
                    lastWork = Uptime;
                var now = Uptime;
                if (now - lastWork >= quiet || now >= end)
                    return;
                WaitForWork(lastWork + quiet < end ? lastWork + quiet : end);
            }
        }

        // The phone left alone until `uptime`: work runs as it comes, and once nothing has run for `quiet` the
        // clock skips the idle stretch to the next timer due (animation frames aside), as a phone sitting idle
        // reaches it, so a long wait costs only the time its work takes.
        public void IdleUntil(TimeSpan uptime, TimeSpan quiet)
        {
            while (Uptime < uptime)
            {
                RunUntilIdle(quiet, uptime - Uptime);
                lock (gate)
                {
                    if (queue.Count > 0)
                        continue;
                    var next = uptime;
                    foreach (var t in timers)
                        if (!t.Frame && t.Due < next)
                            next = t.Due;
                    if (next > Uptime)
                        skipped += next - Uptime;
                }
            }
        }

        // Sleeps until work is posted, a timer is due, or `until`.
        void WaitForWork(TimeSpan until)
        {
            lock (gate)
            {
                if (queue.Count > 0)
                    return;
                foreach (var t in timers)
                    if (t.Due < until)
                        until = t.Due;
                var wait = until - Uptime;
                if (wait > TimeSpan.Zero)
                    Monitor.Wait(gate, wait);
            }
        }
    }
}
