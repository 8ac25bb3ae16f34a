/*
 * Shows the tenant's applications as cards, redrawing the whole list whenever
 * ApplicationsViewModel.Items changes, with the change notice moved onto the UI thread.
 * OnCreateViewHolder inflates one layout for every row and wires the confirm-stay button to the
 * activity. OnBindViewHolder then styles each recycled holder from the item's status: the section
 * header, the card shape, the dimming and whether the confirm button shows. Row clicks go through
 * the holder to the base adapter's OnClick with the position at click time, and
 * ApplicationsActivity handles them through ItemClick.
 */
using System;
using System.Collections.Specialized;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Lists applications with status section headers, card styling per status and a confirm-stay
    /// button.
    /// </summary>
    class ApplicationsAdapter : BaseRecycleViewAdapter
    {
        /// <summary>
        /// Supplies the image loader and the UI thread; the confirm-stay handler also casts it to
        /// ApplicationsActivity, so any other BaseActivity throws InvalidCastException on that
        /// click.
        /// </summary>
        BaseActivity activity;
        ApplicationsViewModel viewModel;
        
        public ApplicationsAdapter(BaseActivity activity, ApplicationsViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.activity = activity;
            // Never unsubscribed, so each adapter built by an earlier ListRefresh stays subscribed
            // for as long as Items lives.
            this.viewModel.Items.CollectionChanged += OnCollectionChanged;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View ItemView = null;

            int ItemResource = Resource.Layout.item_applications;

            ItemView = LayoutInflater.From(parent.Context)
                                     .Inflate(ItemResource, parent, false);

            // OnClick and OnLongClick come from BaseRecycleViewAdapter; the holder calls them with
            // the adapter position at click time.
            var vh = new ApplicationsViewHolder(ItemView, OnClick, OnLongClick);

            // vh.Item is read when clicked, so the button acts on the item last bound to this
            // recycled holder.
            vh.ConfirmStayCardView.Click += delegate (object e, EventArgs s)
            {
                ((ApplicationsActivity)activity).ConfirmStayClick(vh.Item);
            };

            return vh;

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = viewModel.Items[position];
            var ViewHolder = holder as ApplicationsViewHolder;

            var property = item.PropertyInfo;

            #region STATUS HEADER
            // FirstForStatus holds only the application that opens a section; the header shows
            // only on that row.
            if (viewModel.FirstForStatus.ContainsKey(item.ApplicationId))
            {
                ViewHolder.StatusTopTextView.Visibility = ViewStates.Visible;

                if (viewModel.FirstForStatus[item.ApplicationId] == viewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentVerified))
                {
                    ViewHolder.StatusTopTextView.Text = "Active Applications";
                }
                else if (viewModel.FirstForStatus[item.ApplicationId] == "other_status")
                {
                    ViewHolder.StatusTopTextView.Text = "Pending Applications";
                }
            }
            else
            {
                ViewHolder.StatusTopTextView.Visibility = ViewStates.Gone;
            }




            #endregion

            // Alpha is reset on every bind, since recycled holders may carry the 0.3 dimming of a
            // disabled row.
            ViewHolder.ItemCardView.Alpha = 1;
            ViewHolder.SeparatorView.Alpha = 1;
            // A PaymentVerified row becomes a raised card with rounded corners and no separator.
            // Any other status gets a flat, square card with a separator, and isDisabled dims both
            // to 0.3.
            if (item.Status != viewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentVerified))
            {
                ViewHolder.ItemCardView.CardElevation = 0;
                ViewHolder.ItemCardView.Radius = 0;
                ViewHolder.SeparatorView.Visibility = ViewStates.Visible;

                if (item.isDisabled)
                {
                    ViewHolder.ItemCardView.Alpha = 0.3f;
                    ViewHolder.SeparatorView.Alpha = 0.3f;
                }
            }
            else
            {
                ViewHolder.SeparatorView.Visibility = ViewStates.Gone;
                ViewHolder.ItemCardView.CardElevation = 3;
                ViewHolder.ItemCardView.Radius = 50;
            }


            // Together these widen DateFrom and DateTo to whole days. For example, DateFrom on day
            // 10 at 15:00 and DateTo on day 12 at 09:00 give a window from 00:00:00 on day 10 to
            // 23:59:59 on day 12.
            var tsmin = new TimeSpan(0, 0, 0);
            var tsmax = new TimeSpan(23, 59, 59);
            

            var now = DateTime.Now;
            // The stay can be confirmed from 00:00:00 on DateFrom to 23:59:59 on DateTo, in device
            // local time, both ends included.
            DateTime minimumAllowedDate = item.DateFrom.Date + tsmin;
            DateTime maximumAllowedDate = item.DateTo.Date + tsmax;
            // Shown only for Active applications not yet confirmed, within that window.
            var confirmStay = !item.Stay && item.Status == viewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentVerified) && (now >= minimumAllowedDate && now <= maximumAllowedDate);

            if (confirmStay)            
                ViewHolder.ConfirmStayCardView.Visibility = ViewStates.Visible;            
            else            
                ViewHolder.ConfirmStayCardView.Visibility = ViewStates.Gone;
            
            // Set on every bind, so the confirm handler wired in OnCreateViewHolder acts on this
            // item until the holder is bound again.
            ViewHolder.Item = item;
            

            ViewHolder.NameTextView.Text = property.NameAndAge;
            ViewHolder.StatusTextView.Text = viewModel.GetStatusDescription(item.Status);

            // Called before imageLoader is used on every bind, because the adapter never
            // initialises the loader itself.
            activity.InitImageLoader();
            activity.imageLoader.DisplayImage(property.LandlordPic, ViewHolder.ProfileImageView, activity.ImageLoaderOptions);
        }

        public override int ItemCount => viewModel.Items.Count;

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // NotifyDataSetChanged redraws every row, since the event args are not used to find
            // which rows changed.
            activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }

    /// <summary>
    /// Holds the row views found once when the holder is built, plus the item last bound to it.
    /// </summary>
    public class ApplicationsViewHolder : RecyclerView.ViewHolder
    {
        public TextView NameTextView { get; set; }
        public TextView StatusTextView { get; set; }
        public TextView StatusTopTextView { get; set; }
        public ImageView ProfileImageView { get; set; }
        public CardView ItemCardView { get; set; }
        public CardView ConfirmStayCardView { get; set; }
        public View SeparatorView { get; set; }
        public ApplicationItem Item { get; set; }

        public ApplicationsViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener,
                            Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.profileImageView);
            NameTextView = itemView.FindViewById<TextView>(Resource.Id.nameTextView);
            StatusTextView = itemView.FindViewById<TextView>(Resource.Id.statusTextView);
            StatusTopTextView = itemView.FindViewById<TextView>(Resource.Id.statusTopTextView);
            ItemCardView = itemView.FindViewById<CardView>(Resource.Id.itemCardView);
            ConfirmStayCardView = itemView.FindViewById<CardView>(Resource.Id.confirmtStayCardView);
            SeparatorView = itemView.FindViewById<View>(Resource.Id.loneSeparatorView);

            // AdapterPosition is read when the click happens, so the activity indexes Items by the
            // row's current position.
            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs
            { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs
            { View = itemView, Position = AdapterPosition });
        }
    }
}
