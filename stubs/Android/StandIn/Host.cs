// Stand-in host hooks (not Android API): start the app, run on its UI thread, wait for it to settle,
// and what the screen holds besides views (activities, dialogs, toasts, snackbar).
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidStandIn
{
    /// <summary>
    /// The stand-in's host: the device program and the tests drive the app through it.
    /// Everything the app does runs on one UI thread; call Settle() after an action to wait for its effects.
    /// </summary>
    public static partial class Host
    {
        static readonly object gate = new object();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> recentToasts = new List<string>();
        static Snackbar snackbar;
        static string packageName;

        /// <summary>The app's assembly (holds its Resource class, layouts and activities).</summary>
        public static Assembly App { get; private set; }

        /// <summary>Where SharedPreferences files (shared_prefs/name.json) and app files live.</summary>
        public static string DataDir { get; private set; } = Path.Combine(Path.GetTempPath(), "android-stand-in");

        public static string PackageName => packageName ?? App?.GetName().Name.ToLowerInvariant() ?? "app";

        /// <summary>The top (current) activity, or null once the app has finished its last one.</summary>
        public static Activity Activity => ActivityManager.Top;

        /// <summary>The top dialog shown over the current activity, or null.</summary>
        public static Dialog Dialog
        {
            get
            {
                var top = Activity;
                lock (gate)
                    return dialogs.LastOrDefault(d => Owner(d) == top);
            }
        }

        /// <summary>The snackbar on screen, or null. A timed one is taken off by the next user action.</summary>
        public static Snackbar Snackbar
        {
            get
            {
                lock (gate)
                    return snackbar;
            }
        }

        /// <summary>The last exception that escaped the app on the UI thread (the app would have crashed), or null.</summary>
        public static Exception Crash => UiThread.Current.Crash;

        /// <summary>
        /// Sets the data directory, starts the UI thread and launches the app's launcher activity
        /// (the one whose [Activity] has MainLauncher = true) on it. Call Settle() to wait for its first screen.
        /// </summary>
        public static void Start(Assembly app, string dataDir)
        {
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("no activity in " + app.GetName().Name + " has MainLauncher = true");
            App = app;
            packageName = null;
            DataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            ActivityManager.Reset();
            SharedPreferencesFile.Reset();
            lock (gate)
            {
                dialogs.Clear();
                recentToasts.Clear();
                snackbar = null;
            }
            var ui = UiThread.Current;
            ui.Crash = null;
            var intent = new Intent("android.intent.action.MAIN") { ComponentType = launcher };
            ui.Post(() => ActivityManager.Launch(null, intent, -1));
        }

        /// <summary>Runs the action on the UI thread and waits; an exception from the app is rethrown (and kept as Crash).</summary>
        public static void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> func)
        {
            if (UiThread.IsUiThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                UiThread.Current.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                        if (!(e is RefusedException))
                            UiThread.Current.Crash = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Waits until the UI queue is empty, no layout pass is due, no async-void method is pending,
        /// no HTTP request is in flight and the thread pool runs nothing else (the app's Task.Run work).
        /// False when that did not happen within the timeout.
        /// </summary>
        public static bool Settle(int timeoutMilliseconds = 15000)
        {
            if (UiThread.IsUiThread)
                throw new InvalidOperationException("Settle cannot wait on the UI thread");
            var ui = UiThread.Current;
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (clock.ElapsedMilliseconds < timeoutMilliseconds)
            {
                quiet = ui.Idle && PoolIdle() ? quiet + 1 : 0;
                if (quiet >= 3)
                    return true;
                Thread.Sleep(quiet > 0 ? 15 : 5);
            }
            return false;
        }

        static long completed = -1;
        static long workerTicks = -1;

        /// <summary>
        /// No work item waits in the thread pool, and none runs but the caller's own, or none has
        /// finished nor computed since the last look (a thread that blocks for good, as a test runner's reader does, is no work).
        /// </summary>
        static bool PoolIdle()
        {
            ThreadPool.GetMaxThreads(out int maxWorkers, out _);
            ThreadPool.GetAvailableThreads(out int availableWorkers, out _);
            int own = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            long done = ThreadPool.CompletedWorkItemCount, before = Interlocked.Exchange(ref completed, done);
            long ticks = WorkerTicks(), ticksBefore = Interlocked.Exchange(ref workerTicks, ticks);
            return ThreadPool.PendingWorkItemCount == 0 && (maxWorkers - availableWorkers <= own || done == before && ticks == ticksBefore);
        }

        /// <summary>
        /// The processor time (in clock ticks) used so far by the pool's worker threads but the caller's, as Linux's
        /// /proc tells it; 0 where there is none.
        /// </summary>
        static long WorkerTicks()
        {
            if (!Directory.Exists("/proc/thread-self"))
                return 0;
            string self = Path.GetFileName(new DirectoryInfo("/proc/thread-self").LinkTarget);
            long sum = 0;
            foreach (string task in Directory.EnumerateDirectories("/proc/self/task"))
            {
                try
                {
                    if (Path.GetFileName(task) == self || File.ReadAllText(task + "/comm").TrimEnd() != ".NET TP Worker")
                        continue;
                    string stat = File.ReadAllText(task + "/stat");
                    string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                    sum += long.Parse(fields[11]) + long.Parse(fields[12]);
                }
                catch (IOException)
                {
                }
            }
            return sum;
        }

        internal static void Record(Toast toast)
        {
            lock (gate)
            {
                recentToasts.Add(toast.Text);
            }
        }

        internal static void Record(Snackbar bar)
        {
            lock (gate)
                snackbar = bar;
        }

        internal static void Forget(Snackbar bar)
        {
            lock (gate)
            {
                if (snackbar == bar)
                    snackbar = null;
            }
        }

        internal static void Record(Dialog dialog)
        {
            lock (gate)
            {
                dialogs.Remove(dialog);
                dialogs.Add(dialog);
            }
            UiThread.RequestTraversal();
        }

        internal static void Forget(Dialog dialog)
        {
            lock (gate)
                dialogs.Remove(dialog);
        }

        internal static void DismissDialogsOf(Activity activity)
        {
            lock (gate)
                dialogs.RemoveAll(d => Owner(d) == activity);
        }

        /// <summary>A user action begins: toasts shown before it are no longer news, and a timed snackbar goes.</summary>
        static void BeginAction()
        {
            lock (gate)
            {
                recentToasts.Clear();
                if (snackbar != null && snackbar.Duration != Snackbar.LengthIndefinite)
                    snackbar = null;
            }
        }

        static Activity Owner(Dialog dialog)
        {
            return dialog.Context as Activity;
        }

        /// <summary>The layout pass (on the UI thread): pagers, lists and recyclers in shown windows fill themselves.</summary>
        internal static void Traverse()
        {
            var top = Activity;
            if (top == null)
                return;
            Layout(top.Content);
            Dialog[] shown;
            lock (gate)
                shown = dialogs.Where(d => Owner(d) == top).ToArray();
            foreach (var dialog in shown)
                Layout(dialog.Content);
        }

        static void Layout(View view)
        {
            if (view.Visibility == ViewStates.Gone)
                return;
            view.OnStandInLayout();
            if (view is ViewGroup group)
            {
                var children = Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt).ToArray();
                foreach (var child in children)
                    Layout(child);
            }
        }
    }
}
