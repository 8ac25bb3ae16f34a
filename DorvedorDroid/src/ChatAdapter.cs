/*
 * Binds the view model's chat messages to rows that each contain both a received panel and a sent
 * panel, showing the one that matches the message type. In each run of consecutive messages of the
 * same type, only the last message shows a photo and uses the SndMessageTxt bubble. Earlier
 * messages use RcvMessageTxt, with the photo slot kept Invisible. Any change to Items triggers a
 * full NotifyDataSetChanged, posted to the activity's UI thread.
 */
using System;
using Android.App;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Android.Runtime;
using Android.Views.Animations;
using EDMTDevBubbleViewBinding;
using System.Collections.Specialized;

namespace Dorvedor.Droid
{
    class ChatAdapter : BaseRecycleViewAdapter
    {
        BaseActivity activity;
        ChatViewModel viewModel;

        public ChatAdapter(BaseActivity activity, ChatViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.activity = activity;
            // This subscription keeps the list in step with Items, both during loading and when
            // ChatActivity adds a sent message.
            viewModel.Items.CollectionChanged += Items_CollectionChanged;

        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = null;

            var LayoutID = Resource.Layout.template_chat_list_item;

            itemView = LayoutInflater.From(parent.Context).Inflate(LayoutID, parent, false);

            // OnClick and OnLongClick come from the base adapter and receive the row view and its
            // position.
            var vh = new ChatViewHolder(itemView, OnClick, OnLongClick);

            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var Item = viewModel.Items[position];

            var vHolder = holder as ChatViewHolder;

            LinearLayout ViewToShow = null;

            // The unused panel is hidden explicitly because holders are recycled. A holder last
            // bound to the other type would otherwise show both panels.
            if (Item.Type == ChatViewModel.MessageTypes.Received)
            {
                ViewToShow = vHolder.ReceivedLinearLayout;
                vHolder.SendedLinearLayout.Visibility = ViewStates.Gone;
            }
            else if (Item.Type == ChatViewModel.MessageTypes.Sended)
            {
                ViewToShow = vHolder.SendedLinearLayout;
                vHolder.ReceivedLinearLayout.Visibility = ViewStates.Gone;
            }

            // Assumes every item is Received or Sended; any other type leaves ViewToShow null and
            // this line throws.
            ViewToShow.Visibility = ViewStates.Visible;

            bool lastOfRun = false;

            var lastIndex = viewModel.Items.Count - 1;

            // For example, with types [Received, Received, Sended]: position 0 sees a matching
            // next item, so lastOfRun is false. Position 1 sees a different type, so it is true.
            // Position 2 is the last index, so it is true.
            if (lastIndex > position)
            {
                var nextItem = viewModel.Items[position + 1];

                if(nextItem.Type == Item.Type)
                {
                    lastOfRun = false;
                }
                else
                {
                    lastOfRun = true;
                }
            }
            else
            {
                lastOfRun = true;
            }

            var PhotoLayout = ViewToShow.FindViewById<CardView>(Resource.Id.PhotoLayout);
            Com.Github.Library.Bubbleview.BubbleTextView ItemTextView = null;

            // Invisible rather than Gone keeps the photo's space, so bubbles in a run stay aligned
            // with the last one.
            PhotoLayout.Visibility = lastOfRun ? ViewStates.Visible : ViewStates.Invisible;

            if (lastOfRun)
            {
                ItemTextView = ViewToShow.FindViewById<Com.Github.Library.Bubbleview.BubbleTextView>(Resource.Id.SndMessageTxt);
                // The unused bubble is hidden on every bind, because a recycled holder may still
                // have it visible.
                ViewToShow.FindViewById<Com.Github.Library.Bubbleview.BubbleTextView>(Resource.Id.RcvMessageTxt).Visibility = ViewStates.Gone;
            }
            else
            {
                ItemTextView = ViewToShow.FindViewById<Com.Github.Library.Bubbleview.BubbleTextView>(Resource.Id.RcvMessageTxt);
                ViewToShow.FindViewById<Com.Github.Library.Bubbleview.BubbleTextView>(Resource.Id.SndMessageTxt).Visibility = ViewStates.Gone;
            }

            ItemTextView.Visibility = ViewStates.Visible;
            ItemTextView.Text = Item.Message;

            if (lastOfRun)
            {
                var PhotoImageView = ViewToShow.FindViewById<ImageView>(Resource.Id.LandLordPhoto);

                // The activity's image loader is set up again on every bind that shows a photo,
                // before its options are used.
                activity.InitImageLoader(CircleImage: true, ResourcePhoto: Resource.Drawable.userround);
                activity.imageLoader.DisplayImage(Item.ImageURL, PhotoImageView, activity.ImageLoaderOptions);
            }
        }

        public override int ItemCount
        {
            get
            {
                return viewModel.Items.Count;
            }
        }

        /// <summary>
        /// A collection change of any kind triggers a full rebind of all rows, posted to the
        /// activity's UI thread.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }
}
