// Stand-in for Android.Widget list and message types (Mono.Android): AdapterView, ListView, IAdapter, IListAdapter, BaseAdapter,
// ArrayAdapter<T>, Toast, ToastLength, DatePicker.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
    public interface IAdapter
    {
        int Count { get; }

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>Each item is shown in the TextView of the given layout (the layout's root, or its first TextView).</summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList<T> objects;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            resource = textViewResourceId;
            this.objects = objects;
        }

        public override int Count => objects.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            // Android needs the layout root itself to be a TextView when no field id is given, but
            // this stub also accepts the first TextView found depth-first under the root.
            var text = view as TextView ?? FirstText(view)
                ?? throw new Java.Lang.Exception("ArrayAdapter requires the resource ID to be a TextView");
            text.Text = objects[position]?.ToString();
            return view;
        }

        static TextView FirstText(View view)
        {
            if (view is TextView text)
                return text;
            if (view is ViewGroup group)
                return Enumerable.Range(0, group.ChildCount).Select(i => FirstText(group.GetChildAt(i))).FirstOrDefault(t => t != null);
            return null;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null)
                return false;
            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }
    }

    /// <summary>At layout (not under a gone view) a child view is made for every item through the adapter.</summary>
    public class ListView : AdapterView
    {
        IListAdapter adapter;
        bool dirty;

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IListAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter = value;
                RemoveAllViews();
                MarkDirty();
            }
        }

        void MarkDirty()
        {
            dirty = true;
            UiThread.RequestTraversal();
        }

        internal override void OnStandInLayout()
        {
            if (!dirty || adapter == null)
                return;
            dirty = false;
            RemoveAllViews();
            // Every item gets a new view built with a null convertView, so adapters never get a
            // view to reuse, unlike Android's ListView, which recycles views.
            for (int i = 0; i < adapter.Count; i++)
                AddView(adapter.GetView(i, null, this));
        }
    }

    public enum ToastLength
    {
        Long = 1,
    }

    /// <summary>Shown toasts are recorded for the host.</summary>
    public class Toast : Java.Lang.Object
    {
        Toast(string text)
        {
            Text = text;
        }

        /// <summary>Stand-in: the message.</summary>
        public string Text { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            // The context and duration are ignored.
            return new Toast(text);
        }

        public void Show()
        {
            Host.Record(this);
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// Year, Month and DayOfMonth are 0 until UpdateDate is called, while on Android a new
        /// picker starts at the current date.
        /// </summary>
        public int Year { get; private set; }

        /// <summary>Zero-based, as on Android.</summary>
        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            Year = year;
            Month = month;
            DayOfMonth = dayOfMonth;
        }
    }
}
