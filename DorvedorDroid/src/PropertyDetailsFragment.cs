/*
 * Fills the property details tab from the property that MapActivity holds when the tab's view is
 * built. NewInstance stores the host activity in a field. OnCreateView falls back to the
 * fragment's own host if that field is empty, then reads CurrentPropertyItem once and inflates the
 * layout. When an item exists, it writes the maintenance, parking and description text and sets a
 * check or uncheck icon on one ImageView per amenity. BecameVisible does nothing, so the tab keeps
 * the data from the moment its view was built until that view is created again.
 */
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using Plugin.CurrentActivity;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Details tab for the property currently selected in MapActivity. It shows maintenance,
    /// parking spots, the description, and a check or uncheck icon for each amenity.
    /// </summary>
    public class PropertyDetailsFragment : Fragment,IFragmentVisible
    {
        /// <summary>
        /// Set by NewInstance. It is empty after the system recreates the fragment, and
        /// OnCreateView then fills it from the host.
        /// </summary>
        public BaseActivity activity;
        public PropertyItem PropertyInfo;
        /// <summary>
        /// Arguments is an empty bundle, so a fragment rebuilt from saved state carries no data of
        /// its own and reads everything from the host MapActivity again.
        /// </summary>
        public static PropertyDetailsFragment NewInstance(BaseActivity _activity)
        {
            PropertyDetailsFragment fragment = new PropertyDetailsFragment { Arguments = new Bundle(), activity = _activity };
            return fragment;
        }

        /// <summary>
        /// Has an empty body, so showing the tab again does not reread CurrentPropertyItem. A
        /// different selection appears only when OnCreateView runs again.
        /// </summary>
        public void BecameVisible()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        /// <summary>
        /// The property is read once here. Every value shown comes from that single snapshot of
        /// CurrentPropertyItem.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Keeps the activity passed to NewInstance. If that field is null, as after
            // recreation, the fragment's current host is used instead.
            activity = activity ?? (BaseActivity)Activity;
            // The host must be a MapActivity. If no property is selected, the layout is returned
            // as inflated, with nothing filled in.
            PropertyItem item = ((MapActivity)activity).CurrentPropertyItem;

            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            View view = inflater.Inflate(Resource.Layout.fragment_property_details, container, false);

            // A null item leaves every field with whatever the layout defines.
            if (item != null)
            {
                // Maintenance gets a "$" prefix with no space, unlike the rent on the summary tab.
                view.FindViewById<TextView>(Resource.Id.PropertyDetails_Maintenance).Text = "$" + item.Maintenance.ToString();
                // The count is shown as a bare number with no unit or prefix. For example, 2 spots
                // shows as "2".
                view.FindViewById<TextView>(Resource.Id.PropertyDetails_Parking_Spots).Text = item.ParkingSpots.ToString();
                // Each flag maps to ic_check when true and ic_uncheck when false. Adding an
                // amenity needs a flag here, an ImageView id in the layout and a matching
                // SetImageResource call below.
                var checkPrivateSecurity = item.PrivateSecurity ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                // Worked case: a property with Elevator true and Gym false shows ic_check for the
                // elevator and ic_uncheck for the gym.
                var checkElevator = item.Elevator ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkOwnBackyard = item.OwnBackyard ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkGym = item.Gym ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkPetFriendly = item.PetFriendly ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkCommonGarden = item.CommonGarden ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkFurnished = item.Furnished ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkLaundryRoom = item.LaundryRoom ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkBusinessCenter = item.BusinessCenter ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkOnSiteLaundry = item.OnSiteLaundry ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkStorage = item.Storage ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkPackageServices = item.PackageServices ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkSwimmingPool = item.SwimmingPool ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkWheelchairAccesible = item.WheelchairAccesible ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkOutdoorSpaces = item.OutdoorSpaces ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkWalkInCloset = item.WalkInCloset ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkCentralHeat = item.CentralHeat ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkInternet = item.Internet ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkAirConditioning = item.AirConditioning ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkBalcony = item.Balcony ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkDeck = item.Deck ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                var checkUtilities = item.Utilities ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                // LoungeRoom is the last of 23 amenity flags. Each flag has exactly one matching
                // SetImageResource call below.
                var checkLoungeRoom = item.LoungeRoom ? Resource.Drawable.ic_check : Resource.Drawable.ic_uncheck;
                // Each id must exist in fragment_property_details. If it does not, FindViewById
                // returns null and the SetImageResource call throws.
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_PrivateSecurity).SetImageResource(checkPrivateSecurity);
                // The order of these calls does not matter, because each one touches only its own
                // ImageView.
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Elevator).SetImageResource(checkElevator);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_OwnBackyard).SetImageResource(checkOwnBackyard);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Gym).SetImageResource(checkGym);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_PetFriendly).SetImageResource(checkPetFriendly);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_CommonGarden).SetImageResource(checkCommonGarden);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Furnished).SetImageResource(checkFurnished);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_LaundryRoom).SetImageResource(checkLaundryRoom);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_BusinessCenter).SetImageResource(checkBusinessCenter);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_OnSiteLaundry).SetImageResource(checkOnSiteLaundry);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Storage).SetImageResource(checkStorage);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_PackageServices).SetImageResource(checkPackageServices);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_SwimmingPool).SetImageResource(checkSwimmingPool);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_WheelchairAccesible).SetImageResource(checkWheelchairAccesible);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_OutdoorSpaces).SetImageResource(checkOutdoorSpaces);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_WalkInCloset).SetImageResource(checkWalkInCloset);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_CentralHeat).SetImageResource(checkCentralHeat);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Internet).SetImageResource(checkInternet);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_AirConditioning).SetImageResource(checkAirConditioning);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Balcony).SetImageResource(checkBalcony);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Deck).SetImageResource(checkDeck);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_Utilities).SetImageResource(checkUtilities);
                view.FindViewById<ImageView>(Resource.Id.PropertyDetails_LoungeRoom).SetImageResource(checkLoungeRoom);
                // Description is written last, after all the amenity icons. It goes through
                // without formatting.
                view.FindViewById<TextView>(Resource.Id.PropertyDetails_Description).Text = item.Description;
            }
            // The same inflated view is returned whether or not an item was found, so the tab
            // never fails to show. It is just empty when nothing is selected.
            return view;
        }
    }
}
