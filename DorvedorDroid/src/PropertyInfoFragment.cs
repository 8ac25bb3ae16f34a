/*
 * Shows the details of the property the host MapActivity currently holds, with a swipeable strip
 * of its photos and buttons that step through them. PropertyInfoFragment fills the text fields and
 * landlord picture, builds the list of photo URLs and gives it to a SmallGalleryAdapter, which
 * creates one SmallGalleryFragment per URL as a child fragment. Tapping a photo calls back into
 * the parent PropertyInfoFragment, which opens the full gallery with the property serialized to
 * JSON, and each photo is loaded asynchronously into its ImageView through a loading listener.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;

namespace Dorvedor.Droid
{
    public class PropertyInfoFragment : Fragment,IFragmentVisible
    {
        public BaseActivity activity;
        public PropertyItem PropertyInfo;
        private ViewPager viewPager;
        private ViewPager viewPager2;
        /// <summary>
        /// Whichever of the two pagers is shown; the next and back buttons page through it.
        /// </summary>
        private ViewPager CurrentViewPager;
        /// <summary>
        /// Photo URLs in the order of item.Photos; the pager index matches this list.
        /// </summary>
        private List<string> Photos;
        public static PropertyInfoFragment NewInstance(BaseActivity _activity)
        {
            PropertyInfoFragment fragment = new PropertyInfoFragment { Arguments = new Bundle(), activity = _activity };
            return fragment;
        }

        public void BecameVisible()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            // The host must be a MapActivity; the property shown is whatever it holds as
            // CurrentPropertyItem when the view is built.
            PropertyItem item = ((MapActivity)activity).CurrentPropertyItem;

            this.PropertyInfo = item;

            View view = inflater.Inflate(Resource.Layout.fragment_property_info, container, false);

            if (item != null)
            {
                TextView addressTextView = view.FindViewById<TextView>(Resource.Id.PropertyInfo_Address);
                addressTextView.Text = item.Address;
                // The budget is passed through Functions.NumberFormat and shown with a dollar sign
                // before it and CAD after it.
                view.FindViewById<TextView>(Resource.Id.PropertyInfo_Rent).Text = "$ " + Functions.NumberFormat(item.Budget.ToString()) + " CAD";
                view.FindViewById<TextView>(Resource.Id.PropertyInfo_Property_Type).Text = item.Type;
                view.FindViewById<TextView>(Resource.Id.PropertyInfo_Square_Feet).Text = item.LivingSpace.ToString() + " ft2";
                view.FindViewById<TextView>(Resource.Id.PropertyInfo_Bedroom).Text = item.Bedrooms.ToString();
                view.FindViewById<TextView>(Resource.Id.PropertyInfo_Bathroom).Text = item.Baths.ToString();
                ImageView landlordImageView = view.FindViewById<ImageView>(Resource.Id.PropertyInfo_LandlordImage);

                // InitImageLoader runs before every use of imageLoader here; the landlord picture
                // is then loaded by URL straight into its ImageView.
                activity.InitImageLoader(true, Resource.Mipmap.icon);
                activity.imageLoader.DisplayImage(item.LandlordPic, landlordImageView, activity.ImageLoaderOptions);

                // Without photos the pagers get no adapter and the next and back buttons get no
                // handlers.
                if (item.Photos != null)
                {
                    Photos = new List<string>();
                    foreach (var photo in item.Photos)
                    {
                        Photos.Add(photo.Url);
                    }

                    // Horizontal Cards
                    activity.RunOnUiThread(delegate
                    {
                        ViewPager shownPager = null;

                        viewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);

                        // On the first pass viewPager2 is still null, so the second pager is
                        // shown, the first hidden and its field cleared; the else branch runs only
                        // if viewPager2 already holds a pager from an earlier pass.
                        if (viewPager2 == null)
                        {
                            viewPager2 = view.FindViewById<ViewPager>(Resource.Id.viewpager2);
                            viewPager2.Visibility = ViewStates.Visible;
                            viewPager.Visibility = ViewStates.Gone;
                            viewPager = null;
                            shownPager = viewPager2;
                            CurrentViewPager = viewPager2;
                        }
                        else
                        {
                            viewPager.Visibility = ViewStates.Visible;
                            viewPager2.Visibility = ViewStates.Gone;
                            viewPager2 = null;
                            shownPager = viewPager;
                            CurrentViewPager = viewPager;
                        }

                        // The adapter is given this fragment so it can create the photo pages as
                        // its children.
                        var adapter = new SmallGalleryAdapter(activity, Photos, this);

                        shownPager.Adapter = adapter;
                    });

                    CardView nextCardView = view.FindViewById<CardView>(Resource.Id.NextCardView);
                    nextCardView.Click += NextCardView_Click;
                    CardView backCardView = view.FindViewById<CardView>(Resource.Id.BackCardView);
                    backCardView.Click += BackCardView_Click;

                }
            }
            return view;
        }

        private void NextCardView_Click(object sender, EventArgs e)
        {
            int currentPage = CurrentViewPager.CurrentItem;
            int nextPage = currentPage + 1;
            // Wraps to the start: with 3 photos, Next on page 2 gives 3, which is past the last
            // index 2, so page 0 is shown.
            CurrentViewPager.CurrentItem = nextPage > Photos.Count - 1 ? 0 : nextPage;
        }

        private void BackCardView_Click(object sender, EventArgs e)
        {
            int currentPage = CurrentViewPager.CurrentItem;
            int backPage = currentPage - 1;
            // Wraps to the end: with 3 photos, Back on page 0 gives -1, so page 2 is shown.
            CurrentViewPager.CurrentItem = backPage < 0 ? Photos.Count - 1 : backPage;
        }

        public void OnItemClick()
        {
            Intent intent = new Intent(activity, typeof(GalleryActivity));
            // SingleTop with ClearTop reuses a GalleryActivity already on the back stack and
            // closes the activities above it rather than starting another copy; the whole property
            // goes along as JSON.
            intent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            intent.PutExtra("JSON_PROPERTY_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(this.PropertyInfo));
            StartActivity(intent);
        }
    }

    /// <summary>
    /// Serves one SmallGalleryFragment per photo URL, in list order.
    /// </summary>
    public class SmallGalleryAdapter : FragmentStatePagerAdapter
    {
        private List<string> Photos;
        BaseActivity activity;
        Fragment fragment;
        /// <summary>
        /// Pages are managed by the given fragment's child fragment manager, which is why each page
        /// can find it again as ParentFragment.
        /// </summary>
        public SmallGalleryAdapter(BaseActivity mActivity, List<string> photos, Fragment mFragment = null) : base(mFragment.ChildFragmentManager)
        {
            this.Photos = photos;
            this.activity = mActivity;
            this.fragment = mFragment;
        }

        public override int GetItemPosition(Java.Lang.Object @object)
        {
            // PositionNone marks every existing page as gone, so a data set change makes the pager
            // rebuild all pages instead of keeping old ones.
            return PositionNone;
        }

        public override int Count
        {
            get
            {
                return Photos.Count;
            }
        }

        public override Fragment GetItem(int position)
        {
            return new SmallGalleryFragment(activity, Photos[position], fragment);
        }
    }

    public class SmallGalleryFragment : Fragment
    {
        private string URL { get; set; }
        private BaseActivity activity { get; set; }
        private Fragment fragment { get; set; }
        /// <summary>
        /// The system rebuilds the page through this constructor; it then takes the URL from
        /// Arguments, the activity from its host and the owning fragment from its parent.
        /// </summary>
        public SmallGalleryFragment()
        {
        }

        public SmallGalleryFragment(BaseActivity mActivity, string url, Fragment mFragment = null)
        {
            this.activity = mActivity;
            this.URL = url;
            this.fragment = mFragment;
            this.Arguments = new Bundle();
            this.Arguments.PutString("URL", url);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            URL = URL ?? Arguments?.GetString("URL");
            fragment = fragment ?? ParentFragment;
            View view = inflater.Inflate(Resource.Layout.fragment_single_gallery, container, false);
            ImageView image = view.FindViewById<ImageView>(Resource.Id.Image);
            image.Click += (e, s) =>
            {
                // Only a page whose owner is known forwards the tap; the owner is cast to
                // PropertyInfoFragment to open the full gallery.
                if (fragment != null)
                {
                    ((PropertyInfoFragment)fragment).OnItemClick();
                }

            };
            activity.RunOnUiThread(() =>
            {
                activity.InitImageLoader(false, Resource.Mipmap.icon);
                // LoadImage hands the bitmap to the listener instead of binding the view, so the
                // listener sets it on this page's ImageView.
                activity.imageLoader.LoadImage(URL, new ImageViewLoadingListener(image));
            });

            return view;
        }

        /// <summary>
        /// Only completion is acted on; cancelled, failed and started loads leave the ImageView as
        /// it is.
        /// </summary>
        public class ImageViewLoadingListener :
            Java.Lang.Object, UniversalImageLoader.Core.Listener.IImageLoadingListener
        {
            private ImageView imageView { get; set; }
            public ImageViewLoadingListener(ImageView target)
            {
                imageView = target;
            }
            public void OnLoadingCancelled(string imageUri, View view)
            {
            }

            public void OnLoadingComplete(string imageUri, View view, Android.Graphics.Bitmap loadedImage)
            {
                imageView.SetImageBitmap(loadedImage);
                loadedImage.Dispose();
            }

            public void OnLoadingFailed(string imageUri, View view, UniversalImageLoader.Core.Assist.FailReason failReason)
            {
            }

            public void OnLoadingStarted(string imageUri, View view)
            {
            }
        }
    }
}
