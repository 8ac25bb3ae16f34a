// Stand-in for Android.Content Context and ContextWrapper, Android.Content.PM (PackageManager, PackageInfo, Permission, ScreenOrientation)
// Android.Content.Res (Resources), Android.Util (DisplayMetrics) and Android.Views.InputMethods (InputMethodManager) from Mono.Android.
using System;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string InputMethodService = "input_method";

        public virtual Resources Resources { get; } = new Resources();

        public virtual string PackageName => AndroidStandIn.Host.PackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return LayoutInflater.From(this);
                case InputMethodService:
                    return new InputMethodManager();
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            // This stub throws on every call, even when the intent carries ActivityFlags.NewTask,
            // which Android accepts from a context that is not an activity.
            throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context");
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return AndroidStandIn.SharedPreferencesFile.Open(name);
        }
    }

    public class ContextWrapper : Context
    {
        /// <summary>
        /// The base context is ignored, so each call runs Context's own defaults instead of passing
        /// to the base as Android's ContextWrapper does.
        /// </summary>
        public ContextWrapper(Context @base)
        {
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum Permission
    {
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The app's version is its assembly's version.</summary>
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var version = AndroidStandIn.Host.App?.GetName().Version;
            return new PackageInfo { VersionName = version == null ? "1.0" : version.ToString(3) };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public class NotFoundException : Android.Util.AndroidRuntimeException
        {
            public NotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Default = 160,
        Xhigh = 320,
    }

    /// <summary>The stand-in screen is xhdpi.</summary>
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;
    }

    public class AndroidRuntimeException : Java.Lang.RuntimeException
    {
        public AndroidRuntimeException(string name) : base(name)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public enum ShowFlags
    {
        Implicit = 1,
    }

    /// <summary>There is no soft keyboard off-device; the calls report what Android reports without one.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return false;
        }
    }
}
