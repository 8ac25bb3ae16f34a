// Stand-in for Android.Content.Intent, ActivityFlags, ActivityNotFoundException, DialogClickEventArgs and Android.OS.Bundle / IParcelable / IBinder (Mono.Android).
using System;
using System.Collections;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object
    {
        readonly Bundle extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            // The package context is ignored and only the type is kept, where Android builds a
            // ComponentName from the context's package and the class.
            ComponentType = type;
        }

        public string Action { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>Stand-in: the activity class the intent names.</summary>
        public Type ComponentType { get; set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras.Values[name] = value;
            return this;
        }

        public Intent PutExtra(string name, double value)
        {
            extras.Values[name] = value;
            return this;
        }

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value)
        {
            extras.Values[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.GetString(name);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return extras.Values.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;
        }

        public double GetDoubleExtra(string name, double defaultValue)
        {
            return extras.Values.TryGetValue(name, out var value) && value is double d ? d : defaultValue;
        }

        public IList GetParcelableArrayListExtra(string name)
        {
            return extras.Values.TryGetValue(name, out var value) ? value as IList : null;
        }

        public override string ToString()
        {
            // The component shows as the type's full name, not as Android's package/class form.
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (ComponentType != null ? "cmp=" + ComponentType.FullName + " " : "") + "}";
        }
    }

    public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle()
        {
        }

        public void PutString(string key, string value)
        {
            Values[key] = value;
        }

        public string GetString(string key)
        {
            return Values.TryGetValue(key, out var value) ? value as string : null;
        }
    }

    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }
}
