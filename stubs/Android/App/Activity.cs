// Stand-in for Android.App.Activity, Application, Result, ActivityAttribute and Android.Views.Window (Mono.Android).
// The lifecycle is driven by AndroidStandIn.ActivityManager on the stand-in's UI thread.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    public class Application : ContextWrapper
    {
        static Application context;

        public Application() : base(null)
        {
        }

        /// <summary>The process's application context.</summary>
        public static Context Context => context ??= new Application();
    }

    public class Activity : ContextWrapper
    {
        internal readonly FrameLayout Content;
        internal ActivityManager.Record Record;

        public Activity() : base(null)
        {
            Content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            Window = new StandInWindow(this);
        }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public override Context ApplicationContext => Application.Context;

        /// <summary>
        /// The base does nothing in this stub; Android's Activity.onCreate does framework setup
        /// such as restoring saved state.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }

        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Content.AddView(view, @params);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Content.FindViewById<T>(id);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ActivityManager.RecordOf(this).ResultCode = resultCode;
            ActivityManager.RecordOf(this).ResultData = data;
        }

        public virtual void Finish()
        {
            ActivityManager.Finish(this);
        }

        public override void StartActivity(Intent intent)
        {
            StartActivityForResult(intent, -1);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityManager.Start(this, intent, requestCode);
        }

        /// <summary>Runs at once on the UI thread, else is posted to it.</summary>
        public void RunOnUiThread(Action action)
        {
            if (UiThread.IsUiThread)
                action();
            else
                UiThread.Current.Post(action);
        }

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal virtual void PerformResume() => OnResume();

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Views
{
    public abstract class Window : Java.Lang.Object
    {
        protected Window(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// This stub does nothing here, while Android sets the window background to the given
        /// resource.
        /// </summary>
        public void SetBackgroundDrawableResource(int resId)
        {
        }

        /// <summary>
        /// Ignored in this stub; Android uses the drawable as the window background.
        /// </summary>
        public void SetBackgroundDrawable(Drawable drawable)
        {
        }
    }
}

namespace AndroidStandIn
{
    internal sealed class StandInWindow : Android.Views.Window
    {
        public StandInWindow(Context context) : base(context)
        {
        }
    }
}
