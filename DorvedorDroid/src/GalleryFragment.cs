/*
 * Supplies the gallery pager with one fragment per photo URL and defines the fragment that
 * displays the photo. The URL is kept both in a field and in Arguments, and the activity is taken
 * from the host when the field is empty, so a fragment rebuilt through the empty constructor can
 * still load its image. The state pager adapter drops off-screen fragments and asks GetItem for
 * new ones when they are needed.
 */
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Assist;

namespace Dorvedor.Droid
{
    public class GalleryAdapter : FragmentStatePagerAdapter
    {
        List<string> Photos;
        BaseActivity activity;
        public GalleryAdapter(BaseActivity mActivity, List<string> photos) : base(mActivity.SupportFragmentManager)
        {
            Photos = photos;
            activity = mActivity;
        }

        public override int Count
        {
            get { return Photos.Count; }
        }
        /// <summary>
        /// Each call builds a new fragment for the URL at that index.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem(int position)
        {
            return new GalleryFragment(this.activity, Photos[position]);
        }
    }

    public class GalleryFragment : Android.Support.V4.App.Fragment
    {
        private string URL { get; set; }
        private BaseActivity activity { get; set; }
        private Android.Support.V4.App.Fragment fragment { get; set; }

        /// <summary>
        /// The system rebuilds the fragment through this constructor; it then takes the URL from
        /// Arguments and the activity from its host.
        /// </summary>
        public GalleryFragment()
        {
        }

        public GalleryFragment(BaseActivity mActivity, string url)
        {
            this.activity = mActivity;
            this.URL = url;
            // Arguments survive the system rebuilding the fragment, which the two fields do not.
            this.Arguments = new Bundle();
            this.Arguments.PutString("URL", url);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.activity = this.activity ?? (BaseActivity)Activity;
            this.URL = this.URL ?? Arguments?.GetString("URL");
            var view = inflater.Inflate(Resource.Layout.fragment_gallery, container, false);
            var image = view.FindViewById<ImageView>(Resource.Id.gallery_imageview);

            image.Click += (object e, System.EventArgs s) =>
            {
                if(this.fragment != null) {
                    ((PropertyInfoFragment)this.fragment).OnItemClick();
                }
            };

            // The loader is prepared first, then the display request is posted to the UI thread.
            this.activity.InitImageLoader(false, Resource.Drawable.ic_avatar);
            this.activity.RunOnUiThread(() =>
            {
                activity.imageLoader.DisplayImage(this.URL, image, activity.ImageLoaderOptions);
            });

            return view;
        }
    }
}
