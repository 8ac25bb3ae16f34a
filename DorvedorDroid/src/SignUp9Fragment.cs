/*
 * Runs one sign-up step that collects two personal references, each with a full name,
 * relationship, country dialing code and phone. OnCreateView fills the fields from an optional
 * profile JSON and picks a flag for each row from its stored dialing code. It also wires the flag
 * and arrow images to a country picker, and OnActivityResult writes the picked country back into
 * the matching row. ValidateFields reads both rows into ReferencesInfo objects and hands them to
 * ProfileViewModel, which reports loading and errors back through this fragment's listener
 * methods. The hosting activity supplies the image loader, the loader overlay and snack messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SupportV7Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Gordonwong.Materialsheetfab;
using Android.Support.V7.Widget;

using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Dorvedor.CloudModels;
using UniversalImageLoader.Core;
using Newtonsoft.Json;
using Plugin.Media;
using Com.Stripe;
using Android.Support.V4.Content;
using Android.Provider;
using static Dorvedor.CloudModels.Countries;
using static Android.Views.View;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Serves both as a sign-up page through ISignupFragment and as the listener the view-model is
    /// built with; CanContinue holds the outcome of the last validation.
    /// </summary>
    public class SignUp9Fragment : Android.Support.V4.App.Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {

        public BaseActivity activity;

        private string JSON;
        /// <summary>
        /// These request codes tell OnActivityResult which row a picked country belongs to: 1006
        /// fills the first reference and 1007 the second.
        /// </summary>
        public static int INTENT_COUNTRY_ACTIVITY = 1006;
        public static int INTENT_COUNTRY2_ACTIVITY = 1007;
        private static string FlagBaseURL = "http://www.geognos.com/api/en/countries/flag/";

        private EditText PhoneEditText;
        private EditText PhoneCodeTextView;
        private EditText Phone2EditText;
        private EditText PhoneCode2TextView;

        private ImageView FlagImageView;
        private ImageView Flag2ImageView;

        private EditText RelationshipEditText;
        private EditText Relationship2EditText;

        private EditText FullNameEditText;
        private EditText FullName2EditText;

        /// <summary>
        /// It is set only after ValidateFields finishes awaiting the view-model, so callers must
        /// await that call before reading it.
        /// </summary>
        public bool CanContinue { get; set; }
        private ProfileViewModel ViewModel { get; set; }

        /// <summary>
        /// Both interface overloads forward to the static NewInstance; the one without JSON passes
        /// null, which OnCreateView turns into blank fields.
        /// </summary>
        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
        {
            return NewInstance(_activity, json);
        }


        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity)
        {
            return NewInstance(_activity, null);
        }


        /// <summary>
        /// The hosting activity and JSON are held in fields, not in the Arguments bundle; if the
        /// system recreates the fragment, the JSON is lost and the activity is taken from the host.
        /// </summary>
        public static SignUp9Fragment NewInstance(BaseActivity _activity, string json = null)
        {
            var frag = new SignUp9Fragment { Arguments = new Bundle() };
            frag.activity = _activity;
            frag.JSON = json;

            return frag;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Falls back to the host activity when the fragment was recreated without NewInstance.
            // This must run first, because the view-model and every later step use activity.
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this) { TokenListener = activity.TokenListener };
            // A null JSON becomes an empty string before deserializing. When no profile object
            // results, the fields stay blank and both flags show the default country.
            JSON = string.IsNullOrEmpty(JSON) ? "" : JSON;
            ProfileCompleteInfo ProfileInfo = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            View RootView = inflater.Inflate(Resource.Layout.fragment_signup_9, container, false);

            var FinishButton = RootView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.finish_button_cardview);

            // The type must match exactly, so a subclass of SignUpInfoActivity also gets the
            // hidden button.
            if (activity.GetType() == typeof(SignUpInfoActivity))
            {
                FinishButton.Visibility = ViewStates.Visible;
                FinishButton.Click += (object e, EventArgs s) =>
                {
                    ((SignUpInfoActivity)activity).NextPage(false);
                };
            }
            else
            {
                FinishButton.Visibility = ViewStates.Gone;
            }

            PhoneEditText = RootView.FindViewById<EditText>(Resource.Id.phone);
            PhoneCodeTextView = RootView.FindViewById<EditText>(Resource.Id.phone_code);
            Phone2EditText = RootView.FindViewById<EditText>(Resource.Id.phone_rp2);
            PhoneCode2TextView = RootView.FindViewById<EditText>(Resource.Id.phone_code_rp2);
            FlagImageView = RootView.FindViewById<ImageView>(Resource.Id.flag);
            Flag2ImageView = RootView.FindViewById<ImageView>(Resource.Id.flag_rp2);
            RelationshipEditText = RootView.FindViewById<EditText>(Resource.Id.relationship);
            Relationship2EditText = RootView.FindViewById<EditText>(Resource.Id.relationship_rp2);
            FullNameEditText = RootView.FindViewById<EditText>(Resource.Id.fullname);
            FullName2EditText = RootView.FindViewById<EditText>(Resource.Id.fullname_rp2);

            // This default ISO code is kept for both flags when there is no stored reference, or
            // when the stored dialing code matches no country that has a dialing code.
            string CountryOneISOCode = "MX";
            string CountryTwoISOCode = "MX";

            if (ProfileInfo != null && ProfileInfo.References != null && ProfileInfo.References.Count > 0)
            {
                var firstReference = ProfileInfo.References[0];
                // A single stored reference leaves the second one empty, with the stored no-value
                // code "0", so its flag stays the default.
                var secondReference = ProfileInfo.References.Count > 1 ? ProfileInfo.References[1] : new ReferencesInfo { PhoneCode = "0" };

                // "0" and empty are both treated as no value. Stored codes have no plus sign, so
                // "52" is shown as "+52" while "0" is shown as empty.
                PhoneEditText.Text = (string.IsNullOrEmpty(firstReference.Phone) || firstReference.Phone == "0") ? "" : firstReference.Phone;
                PhoneCodeTextView.Text = (string.IsNullOrEmpty(firstReference.PhoneCode) || firstReference.PhoneCode == "0") ? "" : ("+" + firstReference.PhoneCode);
                Phone2EditText.Text = (string.IsNullOrEmpty(secondReference.Phone) || secondReference.Phone == "0") ? "" : secondReference.Phone;
                PhoneCode2TextView.Text = (string.IsNullOrEmpty(secondReference.PhoneCode) || secondReference.PhoneCode == "0") ? "" : ("+" + secondReference.PhoneCode);

                // The lookup uses the raw stored code without the plus sign; for the filler second
                // reference this is "0".
                CountryInfo CountryOne = ViewModel.GetCountryByPhoneCode(firstReference.PhoneCode);
                CountryInfo CountryTwo = ViewModel.GetCountryByPhoneCode(secondReference.PhoneCode);

                // Only a match with a non-empty dialing code replaces the default. For example, a
                // match with a2_iso "US" makes the flag image address end in "US.png".
                if (CountryOne != null && !string.IsNullOrEmpty(CountryOne.dialing_code))
                {
                    CountryOneISOCode = CountryOne.a2_iso;
                }

                if (CountryTwo != null && !string.IsNullOrEmpty(CountryTwo.dialing_code))
                {
                    CountryTwoISOCode = CountryTwo.a2_iso;
                }

                FullNameEditText.Text = firstReference.FullName;
                FullName2EditText.Text = secondReference.FullName;
                RelationshipEditText.Text = firstReference.Relationship;
                Relationship2EditText.Text = secondReference.Relationship;
            }

            // The flag and the arrow of each row open the same picker. The handler chosen here
            // sets the request code, not the sender.
            RootView.FindViewById<ImageView>(Resource.Id.flag).Click += SignUp9Fragment_Click;
            RootView.FindViewById<ImageView>(Resource.Id.arrow).Click += SignUp9Fragment_Click;
            RootView.FindViewById<ImageView>(Resource.Id.flag_rp2).Click += SignUp9Fragment_Click2;
            RootView.FindViewById<ImageView>(Resource.Id.arrow_rp2).Click += SignUp9Fragment_Click2;

            // This must run before the DisplayImage calls below, which use the activity's loader
            // and options.
            activity.InitImageLoader(true, Resource.Drawable.nav_my_profile);

            activity.imageLoader.DisplayImage($"{FlagBaseURL}{CountryOneISOCode}.png", FlagImageView, activity.ImageLoaderOptions);
            activity.imageLoader.DisplayImage($"{FlagBaseURL}{CountryTwoISOCode}.png", Flag2ImageView, activity.ImageLoaderOptions);

            RelationshipEditText.Click += (object e, EventArgs s) =>
            {
                RelationshipDialog(RelationshipEditText);
            };

            Relationship2EditText.Click += (object e, EventArgs s) =>
            {
                RelationshipDialog(Relationship2EditText);
            };

            return RootView;
        }


        /// <summary>
        /// Builds a new dialog on every call, listing the view-model's relationships; picking an
        /// entry writes it into the given field and closes the dialog.
        /// </summary>
        public void RelationshipDialog(EditText edittext)
        {
            View customView = activity.LayoutInflater.Inflate(Resource.Layout.dialog_select_view_item_lastname, null);

            Android.App.AlertDialog alertDialog;

            using (var builder = new Android.App.AlertDialog.Builder(activity))
            {
                builder.SetView(customView);
                alertDialog = builder.Create();
            }

            // Copying the list once keeps the indices the adapter shows aligned with e.Position in
            // the click handler.
            var items = ViewModel.RelationshipList.ToList();
            var adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleListItem1, items);
            var DeleteDialogListView = customView.FindViewById<ListView>(Resource.Id.DeleteDialogListView);
            DeleteDialogListView.Adapter = adapter;

            DeleteDialogListView.ItemClick += (s, e) =>
            {
                edittext.Text = items[e.Position];

                alertDialog.Hide();
                alertDialog.Dismiss();
                alertDialog.Cancel();
            };

            alertDialog.Show();
        }


        private void SignUp9Fragment_Click(object sender, EventArgs e)
        {
            var intent = new Intent(Activity, typeof(CountriesActivity));
            StartActivityForResult(intent, INTENT_COUNTRY_ACTIVITY);
        }

        private void SignUp9Fragment_Click2(object sender, EventArgs e)
        {
            var intent = new Intent(Activity, typeof(CountriesActivity));
            StartActivityForResult(intent, INTENT_COUNTRY2_ACTIVITY);
        }

        public async Task ValidateFields()
        {
            // The phone code is sent as shown, with its leading plus sign, and empty rows are sent
            // as empty strings. The view-model decides validity, and CanContinue takes its result.
            CanContinue = await ViewModel.ValidateAndSendStep9(new ReferencesInfo
            {
                FullName = FullNameEditText.Text,
                Phone = PhoneEditText.Text,
                PhoneCode = PhoneCodeTextView.Text,
                Relationship = RelationshipEditText.Text
            },
                new ReferencesInfo
                {
                    FullName = FullName2EditText.Text,
                    Phone = Phone2EditText.Text,
                    PhoneCode = PhoneCode2TextView.Text,
                    Relationship = Relationship2EditText.Text
                });
        }
        /// <summary>
        /// Called through ProfileViewModel.IViewListener; it shows the message in a snack with a
        /// Close action.
        /// </summary>
        public void OnFail(string message)
        {
            activity.SnackMessage(message, true, "Close", null);
        }

        /// <summary>
        /// The loading start and finish calls show and hide the activity's loader around view-model
        /// work.
        /// </summary>
        public void OnLoadingStart()
        {
            activity.Loader.Show();
        }

        public void OnLoadingFinish()
        {
            activity.Loader.Hide();
        }

        /// <summary>
        /// Image-loading listener that keeps the view it was built for; its completion callback
        /// does nothing and failure defers to the base listener.
        /// </summary>
        public class MySimpleImageLoadingListener : UniversalImageLoader.Core.Listener.SimpleImageLoadingListener
        {
            private Android.Views.View _imageview;

            public MySimpleImageLoadingListener(View imageview)
            {
                this._imageview = imageview;
            }


            public override void OnLoadingComplete(string imageUri, View imageview, Bitmap loadedimage)
            {
            }

            public override void OnLoadingFailed(string imageUri, View view, UniversalImageLoader.Core.Assist.FailReason failReason)
            {
                base.OnLoadingFailed(imageUri, view, failReason);
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only an Ok result acts, so a cancelled picker leaves both rows as they were. The
            // picker returns the chosen country as JSON in the COUNTRY_JSON extra; its dialing
            // code sets the row's "+code" text and its a2_iso reloads the row's flag.
            if (resultCode == (int)Result.Ok && requestCode == INTENT_COUNTRY_ACTIVITY)
            {
                var country = JsonConvert.DeserializeObject<Dorvedor.CloudModels.Countries.CountryInfo>(data.GetStringExtra("COUNTRY_JSON"));
                PhoneCodeTextView.Text = ("+" + country.dialing_code);
                activity.imageLoader.DisplayImage($"{FlagBaseURL}{country.a2_iso}.png", FlagImageView, activity.ImageLoaderOptions);
            }
            else if (resultCode == (int)Result.Ok && requestCode == INTENT_COUNTRY2_ACTIVITY)
            {
                var country = JsonConvert.DeserializeObject<Dorvedor.CloudModels.Countries.CountryInfo>(data.GetStringExtra("COUNTRY_JSON"));
                PhoneCode2TextView.Text = ("+" + country.dialing_code);
                activity.imageLoader.DisplayImage($"{FlagBaseURL}{country.a2_iso}.png", Flag2ImageView, activity.ImageLoaderOptions);
            }
        }
    }
}
