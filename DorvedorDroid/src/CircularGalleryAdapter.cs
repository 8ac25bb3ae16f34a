/*
 * Feeds the horizontal strip of photo categories under the gallery pager, one cell per category.
 * Each cell shows the category name and the first photo of that category, and the category's
 * PhotoPos indexes into the photo list. Both lists come from GalleryActivity. The adapter reads
 * the highlighted cell from GalleryActivity.ActiveItem at bind time, so the activity must rebind
 * after changing that value. Because the host is cast to GalleryActivity without a check, this
 * adapter only works inside that activity. Cell clicks are reported through the view holder to the
 * adapter's OnClick, and GalleryActivity subscribes to ItemClick.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;

using System.Collections.Generic;
using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Assist;

namespace Dorvedor.Droid
{
    class CircularGalleryAdapter : BaseRecycleViewAdapter
    {
        private List<PropertyItem.PropertyPhoto> Photos;
        private BaseActivity activity;
        private List<PhotoCategoriesItem> photoCategories;
        private int ImagesLoaded = 0;


        public CircularGalleryAdapter(BaseActivity activity, List<PropertyItem.PropertyPhoto> photos, List<PhotoCategoriesItem> photoCategories)
        {
            this.activity = activity;
            Photos = photos;
            this.photoCategories = photoCategories;
        }

        /// <summary>
        /// Using the position as the id matches HasStableIds, which GalleryActivity sets. Ids stay
        /// stable only while the category list keeps its order.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = null;
            view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.gallery_thumbnail_cell, parent, false);
            var viewHolder = new CircularGalleryViewHolder(view, this.OnClick, this.OnLongClick);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Categories are indexed by position, consistent with ItemCount being the category
            // count.
            PhotoCategoriesItem photoCat = photoCategories[position];

            var h = holder as CircularGalleryViewHolder;
            h.CategoryNameTextView.Text = photoCat.categorie;
      
            activity.InitImageLoader(false, Resource.Drawable.ic_avatar);
            // PhotoPos[0] is the category's first photo. Every category is created holding one
            // position, so the list is never empty.
            activity.imageLoader.DisplayImage(this.Photos[photoCat.PhotoPos[0]].Url, h.CircularImageView, activity.ImageLoaderOptions);
            h.CategoryNameTextView.Text = photoCat.categorie;
            h.CategoryNameActiveTextView.Text = photoCat.categorie;
            // Only the active category shows the selected-style label; every other cell shows the
            // plain label.
            if (((GalleryActivity)this.activity).ActiveItem == position)
            {
                h.CategoryNameActiveTextView.Visibility = ViewStates.Visible;
                h.CategoryNameTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                h.CategoryNameActiveTextView.Visibility = ViewStates.Gone;
                h.CategoryNameTextView.Visibility = ViewStates.Visible;
            }
        }

        public override int ItemCount
            => this.photoCategories.Count;
    }


    public class CircularGalleryViewHolder : RecyclerView.ViewHolder
    {
        public TextView CategoryNameTextView { get; set; }
        public TextView CategoryNameActiveTextView { get; set; }

        public ImageView CircularImageView { get; set; }

        public CircularGalleryViewHolder(View itemView, System.Action<RecyclerClickEventArgs> clickListener,
                            System.Action<RecyclerClickEventArgs> longClickListener)
            : base(itemView)
        {
            CategoryNameActiveTextView = itemView.FindViewById<TextView>(Resource.Id.item_selected_categoria);
            CategoryNameTextView = itemView.FindViewById<TextView>(Resource.Id.item_categoria);
            CircularImageView = itemView.FindViewById<ImageView>(Resource.Id.item_imgview);
            // AdapterPosition is read when the click happens, so it reflects the cell's current
            // position rather than its position at bind time.
            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs
            {
                View = itemView,
                Position = AdapterPosition
            });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs
            {
                View = itemView,
                Position = AdapterPosition
            });
        }
    }
}
