// Stand-in for Android.Support.V7.App.AppCompatActivity and Android.Support.V7.Widget (Xamarin.Android.Support.v7):
// CardView, Toolbar, RecyclerView with its Adapter/ViewHolder/LayoutManager/ItemDecoration, LinearLayoutManager, DividerItemDecoration.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public AppCompatActivity()
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class CardView : FrameLayout
    {
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public float CardElevation { get; set; }

        public float Radius { get; set; }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        /// <summary>
        /// This stub ignores reverseLayout, while the real LinearLayoutManager lays items out from
        /// the end when it is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
        }

        public int Orientation { get; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public DividerItemDecoration(Context context, int orientation)
        {
        }

        /// <summary>
        /// This stub drops the drawable, while the real decoration draws it as the divider between
        /// items.
        /// </summary>
        public void SetDrawable(Drawable drawable)
        {
        }
    }

    /// <summary>
    /// At layout (with an adapter and a layout manager, not under a gone view) every item is bound:
    /// holders of the same view type are reused, others made by OnCreateViewHolder, then OnBindViewHolder.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        Adapter adapter;
        LayoutManager layout;
        bool dirty;

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool HasFixedSize { get; set; }

        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.Recyclers.Remove(this);
            this.adapter = adapter;
            adapter?.Recyclers.Add(this);
            holders.Clear();
            RemoveAllViews();
            MarkDirty();
        }

        public void SetLayoutManager(LayoutManager layout)
        {
            this.layout = layout;
            MarkDirty();
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
            decorations.Add(decor);
        }

        /// <summary>
        /// This stub does nothing, while the real RecyclerView scrolls so that the item at the
        /// given position comes into view.
        /// </summary>
        public void ScrollToPosition(int position)
        {
        }

        public void SmoothScrollToPosition(int position)
        {
        }

        internal void MarkDirty()
        {
            dirty = true;
            UiThread.RequestTraversal();
        }

        /// <summary>
        /// This stub creates and binds a holder for every item in the adapter on each pass, unlike
        /// the real RecyclerView, which binds only the items its layout manager lays out on screen
        /// and recycles the rest as they scroll.
        /// </summary>
        internal override void OnStandInLayout()
        {
            if (!dirty || adapter == null || layout == null)
                return;
            dirty = false;
            var pool = holders.ToList();
            holders.Clear();
            RemoveAllViews();
            int count = adapter.ItemCount;
            for (int position = 0; position < count; position++)
            {
                int type = adapter.GetItemViewType(position);
                var holder = pool.FirstOrDefault(h => h.ItemViewType == type);
                if (holder != null)
                    pool.Remove(holder);
                else
                {
                    holder = adapter.OnCreateViewHolder(this, type);
                    holder.ItemViewType = type;
                }
                holder.Owner = this;
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                if (holder.ItemView.Parent is ViewGroup parent)
                    parent.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
            }
            foreach (var unused in pool)
                unused.Owner = null;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Recyclers = new List<RecyclerView>();

            public abstract int ItemCount { get; }

            public bool HasStableIds { get; set; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position)
            {
                return 0;
            }

            public virtual long GetItemId(int position)
            {
                return -1;
            }

            public void NotifyDataSetChanged()
            {
                foreach (var recycler in Recyclers.ToArray())
                    recycler.MarkDirty();
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal RecyclerView Owner;
            internal int Position = -1;

            public ViewHolder(global::Android.Views.View itemView)
            {
                ItemView = itemView ?? throw new ArgumentException("itemView may not be null");
            }

            public global::Android.Views.View ItemView { get; }

            public int ItemViewType { get; internal set; }

            /// <summary>The bound position, or -1 (NoPosition) when not in a list.</summary>
            public int AdapterPosition => Owner == null ? -1 : Position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
