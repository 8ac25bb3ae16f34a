/*
 * Shows the contact panel for the property selected on the map: landlord name, photo and bio, plus
 * an apply card. OnCreateView reads the property from MapActivity.CurrentPropertyItem and keeps it
 * for the click handler. Guests are asked to sign up instead of applying. Everyone else opens
 * ApplyActivity with the property JSON, and an Ok result from it makes MapActivity hide the
 * property info.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Assist;
using System;
using Android.Graphics;
using Android.Content;

namespace Dorvedor.Droid
{
    public class PropertyContactFragment : Fragment, IFragmentVisible
    {
        /// <summary>
        /// The request code for ApplyActivity, matched in OnActivityResult.
        /// </summary>
        public static int INTENT_APPLICATION_ACTIVITY = 1007;
        public BaseActivity activity;
        public PropertyItem PropertyInfo;

        /// <summary>
        /// The activity is held in a field rather than in Arguments (a fragment the system rebuilds
        /// takes its host), and it must be a MapActivity: OnCreateView and the click handler cast
        /// it unchecked.
        /// </summary>
        public static PropertyContactFragment NewInstance(BaseActivity _activity)
        {
            var fragment = new PropertyContactFragment { Arguments = new Bundle(), activity = _activity };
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
            // When the activity field is empty, the host activity is used instead.
            activity = activity ?? (BaseActivity)Activity;

            var propertyItem = ((MapActivity)activity).CurrentPropertyItem;
            this.PropertyInfo = propertyItem;

            var view = inflater.Inflate(Resource.Layout.fragment_property_contact, container, false);

            // With no selected property, the layout shows without data and the apply card gets no
            // click handler.
            if (propertyItem != null)
            {
                view.FindViewById<TextView>(Resource.Id.landLordName).Text = propertyItem.NameAndAge;

                var cardView = view.FindViewById<CardView>(Resource.Id.contact_apply_cardView);
                cardView.Click += PropertyContactFragment_Click;

                var image = view.FindViewById<ImageView>(Resource.Id.landlord_pic);
                this.activity.InitImageLoader(true, Resource.Drawable.ic_avatar);
                this.activity.imageLoader.DisplayImage(propertyItem.LandlordPic, image, activity.ImageLoaderOptions);
            
                view.FindViewById<TextView>(Resource.Id.landlordIntro).Text = propertyItem.LandlordBio;
            }

            return view;
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // The result reaches this fragment because the fragment's own StartActivityForResult
            // was used.
            if (requestCode == INTENT_APPLICATION_ACTIVITY && resultCode == (int)Android.App.Result.Ok)
            {
               ((MapActivity)activity).HidePropertyInfo();
            }



        }

        private void PropertyContactFragment_Click(object sender, EventArgs e)
        {
            if (((MapActivity)activity).Guest)
            {
                ((MapActivity)activity).PleaseSignup();
                return;
            }


            Intent intent = new Intent(this.activity, typeof(ApplyActivity));
            intent.SetFlags(ActivityFlags.ReorderToFront | ActivityFlags.ClearTop);
            // Sends the property captured in OnCreateView, which may differ from the map's current
            // selection if that changed afterwards.
            intent.PutExtra("PROPERTY_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(PropertyInfo));
            this.StartActivityForResult(intent, PropertyContactFragment.INTENT_APPLICATION_ACTIVITY);
        }
    }
}
