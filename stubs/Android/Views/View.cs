// Stand-in for Android.Views.View and ViewGroup (Mono.Android): the view tree, ids, visibility, click events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        EventHandler click;
        ViewStates visibility;

        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
        }

        public Context Context { get; }

        public virtual int Id { get; set; } = NoId;

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == ViewStates.Gone && value != ViewStates.Gone)
                    AndroidStandIn.UiThread.RequestTraversal();
                visibility = value;
            }
        }

        public virtual bool Enabled { get; set; } = true;

        public float Alpha { get; set; } = 1f;

        public float TranslationX { get; set; }

        /// <summary>
        /// This stub always gives null, while on Android a view attached to a window returns that
        /// window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// In this stub the width is a positive layout-params width, or else the measured width,
        /// while Android reports the width that the last layout pass gave the view.
        /// </summary>
        public int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : MeasuredWidth;

        public int MeasuredWidth { get; private set; }

        /// <summary>Stand-in: the image shown, a drawable name or a url (set by inflation, SetImageResource, the image loader).</summary>
        public string StandInImage { get; set; }

        public event EventHandler Click
        {
            add => click += value;
            remove => click -= value;
        }

        public event EventHandler<LongClickEventArgs> LongClick;

        public bool HasOnClickListeners => click != null;

        public virtual bool PerformClick()
        {
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        public T FindViewById<T>(int id) where T : View
        {
            var view = FindViewTraversal(id);
            if (view == null)
                return null;
            if (view is T typed)
                return typed;
            throw new InvalidCastException("View " + id + " is " + view.GetType().FullName + ", not " + typeof(T).FullName);
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return id == Id ? this : null;
        }

        /// <summary>An exact width MeasureSpec gives its width; any other spec measures the content 1080 px wide.</summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            MeasuredWidth = ((widthMeasureSpec >> 30) & 3) == 1 ? widthMeasureSpec & 0x3fffffff : 1080;
        }

        /// <summary>
        /// This stub does nothing, while Android schedules a new measure and layout pass for the
        /// view tree.
        /// </summary>
        public void RequestLayout()
        {
        }

        public bool RequestFocus()
        {
            // This stub checks only the view's own visibility, while Android also requires the
            // view to be focusable and enabled, with every ancestor visible.
            return Visibility == ViewStates.Visible;
        }

        /// <summary>No time passes: nothing is animated.</summary>
        public void StartAnimation(Android.Views.Animations.Animation animation)
        {
        }

        /// <summary>
        /// This stub ignores the color, while Android sets it as the view's background.
        /// </summary>
        public virtual void SetBackgroundColor(Color color)
        {
        }

        /// <summary>Stand-in: the layout pass reached this view (it is in a shown window and not under a gone view).</summary>
        internal virtual void OnStandInLayout()
        {
        }

        /// <summary>Stand-in: applies the element's type-specific attributes after id, visibility, enabled and image.</summary>
        internal virtual void ApplyAttributes(AndroidStandIn.XmlAttributeSet attrs, AndroidStandIn.ResourceTable table)
        {
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        public class LongClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null)
                throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            AndroidStandIn.UiThread.RequestTraversal();
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            child.LayoutParameters = @params;
            AddView(child);
        }

        public virtual void RemoveView(View view)
        {
            if (children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        internal override View FindViewTraversal(int id)
        {
            if (id == Id)
                return this;
            foreach (var child in children.ToArray())
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Stand-in: the children that are on screen (a pager shows only its current page).</summary>
        internal virtual IEnumerable<View> ShownChildren => children.ToArray();

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
    }

    [Flags]
    public enum GravityFlags
    {
        Right = 5,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustResize = 16,
    }

    public interface IMenuItem
    {
        IMenuItem SetChecked(bool @checked);
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }
}
