// Stand-in host hooks (not Android API): the activity back stack and lifecycle, standing in for Android's activity manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace AndroidStandIn
{
    /// <summary>
    /// Keeps the back stack and drives the lifecycle on the UI thread. Starts and finishes are posted,
    /// as on Android, so a Finish or StartActivity inside OnCreate is safe.
    /// </summary>
    internal static class ActivityManager
    {
        internal enum State { Created, Resumed, Paused, Destroyed }

        internal sealed class Record
        {
            public State State;
            public bool Finishing;
            public Activity ResultTo;
            public int RequestCode = -1;
            public Result ResultCode = Result.Canceled;
            public Intent ResultData;
        }

        static readonly List<Activity> stack = new List<Activity>();

        public static Activity Top
        {
            get
            {
                lock (stack)
                    return stack.LastOrDefault();
            }
        }

        public static Activity[] Stack
        {
            get
            {
                lock (stack)
                    return stack.ToArray();
            }
        }

        internal static Record RecordOf(Activity activity) => activity.Record ??= new Record();

        /// <summary>Checks the intent at once (as Android throws at once), then posts the launch.</summary>
        public static void Start(Activity caller, Intent intent, int requestCode)
        {
            var type = intent?.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type) || type.IsAbstract)
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            UiThread.Current.Post(() => Launch(caller, intent, requestCode));
        }

        public static void Finish(Activity activity)
        {
            var record = RecordOf(activity);
            if (record.Finishing)
                return;
            record.Finishing = true;
            UiThread.Current.Post(() => Remove(activity, true));
        }

        /// <summary>Clears the back stack (a new host run).</summary>
        public static void Reset()
        {
            lock (stack)
                stack.Clear();
        }

        internal static void Launch(Activity caller, Intent intent, int requestCode)
        {
            var flags = intent.Flags;
            var type = intent.ComponentType;
            Activity resultTo = requestCode >= 0 ? caller : null;
            if (resultTo != null && flags.HasFlag(ActivityFlags.NewTask))
            {
                // As on Android: a result cannot cross into a (possibly) new task; the caller gets Canceled at once.
                resultTo.PerformActivityResult(requestCode, Result.Canceled, null);
                resultTo = null;
            }

            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
            {
                foreach (var old in Stack.Reverse())
                    Remove(old, false);
            }
            else
            {
                var existing = Stack.LastOrDefault(a => a.GetType() == type && !RecordOf(a).Finishing);
                if (existing != null && flags.HasFlag(ActivityFlags.ClearTop))
                {
                    foreach (var above in Stack.SkipWhile(a => a != existing).Skip(1).Reverse())
                        Remove(above, false);
                    if (flags.HasFlag(ActivityFlags.SingleTop))
                    {
                        Deliver(existing, intent);
                        return;
                    }
                    Remove(existing, false);
                }
                else if (existing != null && (flags.HasFlag(ActivityFlags.ReorderToFront) || (flags.HasFlag(ActivityFlags.SingleTop) && existing == Top)))
                {
                    var top = Top;
                    if (top != existing)
                    {
                        Pause(top);
                        lock (stack)
                        {
                            stack.Remove(existing);
                            stack.Add(existing);
                        }
                    }
                    Deliver(existing, intent);
                    return;
                }
            }

            var previous = Top;
            Pause(previous);
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            var record = RecordOf(activity);
            record.ResultTo = resultTo;
            record.RequestCode = resultTo == null ? -1 : requestCode;
            lock (stack)
                stack.Add(activity);
            activity.PerformCreate(null);
            record.State = State.Created;
            if (!record.Finishing)
            {
                Resume(activity);
            }
        }

        /// <summary>An existing activity brought to the top with a new intent (the app overrides no OnNewIntent), then resumed.</summary>
        static void Deliver(Activity activity, Intent intent)
        {
            Pause(activity);
            Resume(activity);
        }

        static void Pause(Activity activity)
        {
            if (activity != null && RecordOf(activity).State == State.Resumed)
            {
                RecordOf(activity).State = State.Paused;
            }
        }

        static void Resume(Activity activity)
        {
            RecordOf(activity).State = State.Resumed;
            activity.PerformResume();
        }

        /// <summary>Takes an activity off the stack: pause, result to its starter, the one below resumes; it is destroyed.</summary>
        static void Remove(Activity activity, bool resumeNext)
        {
            var record = RecordOf(activity);
            if (record.State == State.Destroyed)
                return;
            record.Finishing = true;
            bool wasTop = activity == Top;
            Pause(activity);
            lock (stack)
                stack.Remove(activity);
            var resultTo = record.ResultTo;
            if (resultTo != null && RecordOf(resultTo).State != State.Destroyed)
                resultTo.PerformActivityResult(record.RequestCode, record.ResultCode, record.ResultData);
            if (wasTop && resumeNext)
            {
                var next = Top;
                if (next != null && RecordOf(next).State != State.Resumed)
                {
                    Resume(next);
                }
            }
            record.State = State.Destroyed;
            Host.DismissDialogsOf(activity);
        }
    }
}
