// Stand-in for Android.Support.V4.View (Xamarin.Android.Support.Core.UI): ViewPager, PagerAdapter, and
// Android.Support.V4.App FragmentPagerAdapter / FragmentStatePagerAdapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;

        public abstract int Count { get; }

        public abstract bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            throw new Java.Lang.Exception("Required method instantiateItem was not overridden");
        }

        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            throw new Java.Lang.Exception("Required method destroyItem was not overridden");
        }

        public virtual void FinishUpdate(ViewGroup container)
        {
        }

        public virtual int GetItemPosition(Java.Lang.Object @object)
        {
            return PositionUnchanged;
        }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return null;
        }
    }

    /// <summary>
    /// Pages are instantiated at layout (when the pager is not gone): the current one and OffscreenPageLimit
    /// on each side. Only the current page is on screen.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        readonly List<(int position, Java.Lang.Object item)> items = new List<(int, Java.Lang.Object)>();
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        PagerAdapter adapter;
        IPageTransformer transformer;
        int currentItem;
        int offscreenPageLimit = 1;
        bool laidOut;

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    foreach (var (position, item) in items)
                        adapter.DestroyItem(this, position, item);
                    adapter.FinishUpdate(this);
                    items.Clear();
                }
                adapter = value;
                currentItem = 0;
                laidOut = false;
                UiThread.RequestTraversal();
            }
        }

        public int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        public int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                offscreenPageLimit = Math.Max(1, value);
                if (laidOut)
                    Populate();
            }
        }

        /// <summary>
        /// The smoothScroll flag is ignored and the page changes at once; listeners only ever get
        /// OnPageSelected here, never the OnPageScrolled and OnPageScrollStateChanged calls a
        /// scrolling ViewPager makes.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
                return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != currentItem;
            currentItem = item;
            if (laidOut)
                Populate();
            if (!changed)
                return;
            foreach (var listener in listeners.ToArray())
                listener.OnPageSelected(item);
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            listeners.Add(listener);
        }

        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer)
        {
            this.transformer = transformer;
        }

        /// <summary>A pager takes swipes (NonSwipeViewPager refuses them).</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Returns true but moves no page; a ViewPager on a device changes page on a swipe.
            return true;
        }

        internal override void OnStandInLayout()
        {
            if (laidOut || adapter == null)
                return;
            laidOut = true;
            Populate();
        }

        internal override IEnumerable<global::Android.Views.View> ShownChildren
        {
            get
            {
                var current = items.FirstOrDefault(i => i.position == currentItem).item;
                return current == null ? Enumerable.Empty<global::Android.Views.View>() : base.ShownChildren.Where(v => adapter.IsViewFromObject(v, current));
            }
        }

        void Populate()
        {
            int count = adapter.Count;
            int start = Math.Max(0, currentItem - offscreenPageLimit);
            int end = Math.Min(count - 1, currentItem + offscreenPageLimit);
            foreach (var (position, item) in items.Where(i => i.position < start || i.position > end).ToArray())
            {
                items.Remove((position, item));
                adapter.DestroyItem(this, position, item);
            }
            var wanted = new[] { currentItem }.Concat(Enumerable.Range(start, Math.Max(0, end - start + 1)).Where(p => p != currentItem));
            foreach (int position in wanted)
            {
                if (position < count && !items.Any(i => i.position == position))
                    items.Add((position, adapter.InstantiateItem(this, position)));
            }
            adapter.FinishUpdate(this);
            if (transformer != null)
            {
                foreach (var child in base.ShownChildren)
                {
                    var owner = items.FirstOrDefault(i => adapter.IsViewFromObject(child, i.item));
                    // The transformer runs only here, once per populate, with a whole-page offset
                    // such as -1, 0 or 1; ViewPager calls it on every scroll step with fractional
                    // positions, and the drawing order flag given to SetPageTransformer is
                    // ignored.
                    if (owner.item != null)
                        transformer.TransformPage(child, owner.position - currentItem);
                }
            }
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }

        public interface IPageTransformer
        {
            void TransformPage(global::Android.Views.View page, float position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.App
{
    using Android.Support.V4.View;

    /// <summary>Keeps every page's fragment in the manager under "android:switcher:pagerId:itemId", detaching pages out of range.</summary>
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly FragmentManager fragmentManager;
        FragmentTransaction transaction;

        public FragmentPagerAdapter(FragmentManager fm)
        {
            fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public virtual long GetItemId(int position)
        {
            return position;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            transaction ??= fragmentManager.BeginTransaction();
            string name = "android:switcher:" + container.Id + ":" + GetItemId(position);
            var fragment = fragmentManager.FindFragmentByTag(name);
            if (fragment != null)
                transaction.Attach(fragment);
            else
            {
                fragment = GetItem(position);
                transaction.Add(container.Id, fragment, name);
            }
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction ??= fragmentManager.BeginTransaction();
            transaction.Detach((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            transaction?.CommitNowAllowingStateLoss();
            transaction = null;
        }

        public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }

    /// <summary>Adds each page's fragment when needed and removes it when out of range.</summary>
    public abstract class FragmentStatePagerAdapter : PagerAdapter
    {
        readonly FragmentManager fragmentManager;
        readonly Dictionary<int, Fragment> fragments = new Dictionary<int, Fragment>();
        FragmentTransaction transaction;

        public FragmentStatePagerAdapter(FragmentManager fm)
        {
            fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (fragments.TryGetValue(position, out var existing))
                return existing;
            transaction ??= fragmentManager.BeginTransaction();
            var fragment = GetItem(position);
            fragments[position] = fragment;
            transaction.Add(container.Id, fragment);
            return fragment;
        }

        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            transaction ??= fragmentManager.BeginTransaction();
            // No state of the removed fragment is saved; the support library keeps it and hands it
            // to the new fragment when that page comes back, so here a returning page starts
            // fresh.
            fragments.Remove(position);
            transaction.Remove((Fragment)@object);
        }

        public override void FinishUpdate(ViewGroup container)
        {
            transaction?.CommitNowAllowingStateLoss();
            transaction = null;
        }

        public override bool IsViewFromObject(global::Android.Views.View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }
}
