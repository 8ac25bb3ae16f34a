/*
 * Binds FavoriteViewModel.Items to RecyclerView rows that show a property's address, price, type,
 * size, bedrooms, baths and landlord picture. The adapter subscribes to the collection's
 * CollectionChanged event and redraws the whole list on the UI thread whenever it fires. Only the
 * first row also shows a count header. Each FavoritesViewHolder looks up its views once and turns
 * clicks and long clicks into RecyclerClickEventArgs, which it passes to the adapter's OnClick and
 * OnLongClick.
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
    class FavoritesAdapter : BaseRecycleViewAdapter
    {
        BaseActivity activity;
        FavoriteViewModel viewModel;
        
        public FavoritesAdapter(BaseActivity activity, FavoriteViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.activity = activity;
            // Every later change to Items, such as the view model loading data, triggers
            // OnCollectionChanged.
            this.viewModel.Items.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// All rows use the single item_favoritesbody layout, whatever viewType is.
        /// </summary>
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View ItemView = null;

            int ItemResource = Resource.Layout.item_favoritesbody;

            ItemView = LayoutInflater.From(parent.Context)
                                     .Inflate(ItemResource, parent, false);

            var vh = new FavoritesViewHolder(ItemView, OnClick, OnLongClick);

            return vh;

        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = viewModel.Items[position];
            var ViewHolder = holder as FavoritesViewHolder;

            // Holders are recycled, so non-first rows must hide the header explicitly, or a reused
            // first-row holder would keep showing it. For example, with 3 items, row 0 reads "You
            // have saved 3 listings".
            if (position == 0)
            {

                ViewHolder.CountTextView.Visibility = ViewStates.Visible;
                ViewHolder.CountTextView.Text = "You have saved " + viewModel.Items.Count + " listings";
            }
            else
            {
                ViewHolder.CountTextView.Visibility = ViewStates.Gone;
            }


            ViewHolder.AddressTextView.Text = item.PropertyInfo.Address;
            ViewHolder.PriceTextView.Text = "$ "+Functions.NumberFormat(item.PropertyInfo.Budget.ToString())+" CAD";
            ViewHolder.TypeTextView.Text = item.PropertyInfo.Type;
            // Living space is shown as a raw number followed by " ft2".
            ViewHolder.SpaceTextView.Text = item.PropertyInfo.LivingSpace + " ft2";
            ViewHolder.RoomsTextView.Text = item.PropertyInfo.Bedrooms.ToString();
            ViewHolder.BathsTextView.Text = item.PropertyInfo.Baths.ToString();

            // InitImageLoader is called before every bind, so the activity's imageLoader is set up
            // before DisplayImage uses it.
            activity.InitImageLoader();
            activity.imageLoader.DisplayImage(item.PropertyInfo.LandlordPic, ViewHolder.ProfileImageView, activity.ImageLoaderOptions);
        }

        public override int ItemCount => viewModel.Items.Count;

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // RunOnUiThread lets the collection change from a background thread, because
            // NotifyDataSetChanged must run on the UI thread.
            activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }

    /// <summary>
    /// Holds one row's views so binding does not repeat the FindViewById lookups.
    /// </summary>
    public class FavoritesViewHolder : RecyclerView.ViewHolder
    {
        public TextView AddressTextView { get; set; }
        public TextView PriceTextView { get; set; }
        public TextView TypeTextView { get; set; }
        public TextView SpaceTextView { get; set; }
        public TextView RoomsTextView { get; set; }
        public TextView BathsTextView { get; set; }
        public ImageView ProfileImageView { get; set; }
        public TextView CountTextView { get; set; }

        public FavoritesViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener,
                            Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            AddressTextView = itemView.FindViewById<TextView>(Resource.Id.addressTextView);
            PriceTextView = itemView.FindViewById<TextView>(Resource.Id.priceTextView);
            TypeTextView = itemView.FindViewById<TextView>(Resource.Id.typeTextView);
            SpaceTextView = itemView.FindViewById<TextView>(Resource.Id.spaceTextView);
            RoomsTextView = itemView.FindViewById<TextView>(Resource.Id.roomsTextView);
            BathsTextView = itemView.FindViewById<TextView>(Resource.Id.bathsButton);
            ProfileImageView = itemView.FindViewById<ImageView>(Resource.Id.profileImageView);
            CountTextView = itemView.FindViewById<TextView>(Resource.Id.countTextView);

            // AdapterPosition is read when the click happens rather than at construction, so a
            // recycled holder reports its current row.
            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs
            { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs
            { View = itemView, Position = AdapterPosition });
        }
    }
}
