// Stand-in for Android.Support.Design.Widget (Xamarin.Android.Support.Design): TabLayout, NavigationView, Snackbar.
using System;
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.Design.Widget
{
    /// <summary>SetupWithViewPager makes one tab (a TextView titled by the adapter) per page; a tab click selects its page.</summary>
    public class TabLayout : FrameLayout
    {
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetupWithViewPager(ViewPager viewPager)
        {
            RemoveAllViews();
            var adapter = viewPager?.Adapter;
            if (adapter == null)
                return;
            for (int i = 0; i < adapter.Count; i++)
            {
                int position = i;
                var tab = new TextView(Context) { Text = adapter.GetPageTitleFormatted(i)?.ToString() ?? "" };
                tab.Click += (sender, e) => viewPager.CurrentItem = position;
                AddView(tab);
            }
        }
    }

    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public bool Handled { get; set; }

            public IMenuItem MenuItem { get; }
        }
    }

    /// <summary>Shown snackbars are recorded for the host; one is shown at a time.</summary>
    public sealed class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        Action<global::Android.Views.View> action;

        Snackbar(global::Android.Views.View view, string text, int duration)
        {
            Text = text;
            Duration = duration;
            View = new FrameLayout(view.Context);
        }

        public global::Android.Views.View View { get; }

        /// <summary>Stand-in: the message.</summary>
        public string Text { get; }

        /// <summary>Stand-in: the action's label, or null.</summary>
        public string ActionText { get; private set; }

        public int Duration { get; }

        public static Snackbar Make(global::Android.Views.View view, string text, int duration)
        {
            if (view == null)
                throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text, duration);
        }

        public Snackbar SetAction(string text, Action<global::Android.Views.View> clickHandler)
        {
            ActionText = text;
            action = clickHandler;
            return this;
        }

        public void Show()
        {
            Host.Record(this);
        }

        public void Dismiss()
        {
            Host.Forget(this);
        }

        /// <summary>Stand-in: presses the action button: its handler runs and the bar closes.</summary>
        internal void PerformAction()
        {
            action?.Invoke(View);
            Dismiss();
        }
    }
}

namespace Android.Support.Design.Internal
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
