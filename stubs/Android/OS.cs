// Stand-in for Android.OS and Android.Runtime: the UI thread (one looper), Handler, Bundle, Build, Vibrator.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Host;

namespace Android.OS
{
    /// <summary>The UI thread: one looper running posted messages in order, each when it falls due.</summary>
    public sealed class Looper
    {
        public static readonly Looper MainLooper = new Looper();

        /// <summary>Held while a message runs; the host's lists are changed under it from any thread.</summary>
        public static readonly object Sync = new object();

        readonly List<(DateTime due, long seq, Action action)> queue = new List<(DateTime, long, Action)>();
        readonly Thread thread;
        long seq;
        bool busy;

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        public void Post(Action action, long delayMillis = 0)
        {
            lock (queue)
            {
                queue.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), seq++, action));
                Monitor.PulseAll(queue);
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public void Run(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            var done = new ManualResetEventSlim();
            Exception error = null;
            Post(() => { try { action(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new AggregateException(error);
        }

        /// <summary>Waits until no message is running and none is due.</summary>
        public void WaitIdle()
        {
            lock (queue)
                while (busy || queue.Exists(m => m.due <= DateTime.UtcNow))
                    Monitor.Wait(queue, 20);
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Action action;
                lock (queue)
                {
                    while (true)
                    {
                        var now = DateTime.UtcNow;
                        int next = -1;
                        for (int i = 0; i < queue.Count; i++)
                            if (next < 0 || queue[i].due < queue[next].due || (queue[i].due == queue[next].due && queue[i].seq < queue[next].seq))
                                next = i;
                        if (next >= 0 && queue[next].due <= now)
                        {
                            action = queue[next].action;
                            queue.RemoveAt(next);
                            busy = true;
                            break;
                        }
                        Monitor.Wait(queue, next < 0 ? 1000 : Math.Max(1, (int)(queue[next].due - now).TotalMilliseconds));
                    }
                }
                try
                {
                    lock (Sync) action();
                }
                catch (Exception ex)
                {
                    Device.Log("crash: " + ex);
                }
                lock (queue)
                {
                    busy = false;
                    Monitor.PulseAll(queue);
                }
            }
        }

        sealed class LooperContext : SynchronizationContext
        {
            readonly Looper looper;
            public LooperContext(Looper looper) { this.looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));
        }
    }

    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            // Always posts to the main looper, whatever thread built the handler, whereas
            // Android's Handler uses its creating thread's looper.
            Looper.MainLooper.Post(action, delayMillis);
            return true;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v : null;
        public void PutBoolean(string key, bool value) => values[key] = value.ToString();
        /// <summary>
        /// A value stored under another type is parsed here and may throw, whereas Android returns
        /// the default for a mismatched type.
        /// </summary>
        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && bool.Parse(v);
        public void PutInt(string key, int value) => values[key] = value.ToString();
        public int GetInt(string key) => values.TryGetValue(key, out var v) ? int.Parse(v) : 0;
    }

    public static class Build
    {
        public static string Model => "Device stand-in";

        public static class VERSION
        {
            public static string Release => "7.1";
        }
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Device.Log("vibrate: " + milliseconds + " ms");
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
