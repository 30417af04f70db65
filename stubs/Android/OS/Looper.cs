// Stand-in for Android.OS.Looper (Mono.Android): the main thread's message queue. Forms.Init makes the
// main looper on the calling thread; the phone (or a test) pumps it with RunPending/RunFor/RunUntilIdle.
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
                timers.Add(new Timed { Due = clock.Elapsed + (delay < TimeSpan.Zero ? TimeSpan.Zero : delay), Seq = seq++, Work = action, Frame = frame });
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
                var now = clock.Elapsed;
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
            var end = clock.Elapsed + time;
            while (clock.Elapsed < end)
            {
                RunPending();
                WaitForWork(end);
            }
        }

        // Pumps until nothing has run for `quiet`, or `max` has passed.
        public void RunUntilIdle(TimeSpan quiet, TimeSpan max)
        {
            var end = clock.Elapsed + max;
            var lastWork = clock.Elapsed;
            while (true)
            {
                if (RunPending())
                    lastWork = clock.Elapsed;
                var now = clock.Elapsed;
                if (now - lastWork >= quiet || now >= end)
                    return;
                WaitForWork(lastWork + quiet < end ? lastWork + quiet : end);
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
                var wait = until - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Monitor.Wait(gate, wait);
            }
        }
    }
}
