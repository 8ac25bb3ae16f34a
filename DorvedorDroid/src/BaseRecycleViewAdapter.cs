using System;
using Android.Support.V7.Widget;
using Android.Views;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Base of the app's list adapters: view holders report taps through OnClick and OnLongClick,
    /// which raise ItemClick and ItemLongClick.
    /// </summary>
    public abstract class BaseRecycleViewAdapter : RecyclerView.Adapter
    {
        public event EventHandler<RecyclerClickEventArgs> ItemClick;
        public event EventHandler<RecyclerClickEventArgs> ItemLongClick;

        protected void OnClick(RecyclerClickEventArgs args)
        {
            ItemClick?.Invoke(this, args);
        }

        protected void OnLongClick(RecyclerClickEventArgs args)
        {
            ItemLongClick?.Invoke(this, args);
        }
    }

    public class RecyclerClickEventArgs : EventArgs
    {
        public View View { get; set; }
        public int Position { get; set; }
    }
}
