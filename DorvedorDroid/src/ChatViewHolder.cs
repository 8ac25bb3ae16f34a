/*
 * Holds the received and sent panels of a chat row, so the adapter can switch between them without
 * looking them up on every bind. Clicks and long clicks are forwarded as RecyclerClickEventArgs,
 * with AdapterPosition read when the click happens, so the position is current even after items
 * shift.
 */
using System;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Support.V4.Widget;

namespace Dorvedor.Droid
{
    public class ChatViewHolder : RecyclerView.ViewHolder
    {
        public LinearLayout ReceivedLinearLayout { get; set; }
        public LinearLayout SendedLinearLayout { get; set; }

        public ChatViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener, Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            ReceivedLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.ReceivedLinearLayout);
            SendedLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.SendedLinearLayout);

            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
