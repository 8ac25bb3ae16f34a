/*
 * Shows the contract summary for a property passed as JSON in PROPERTY_INFO and lets the user
 * submit an application for it. OnCreate fills the text views, builds a SendApplyItem from the
 * property's id, dates and cosigner flag, and asks the view model for a price. OnPriceSuccess
 * stores that price and shows the deposit and service fee. Tapping the contract card sends the
 * application, and the view model answers through OnApplySuccess, OnApplyFail or
 * OnIncompleteProfile. When DownPaymentActivity or ThanksMessageActivity returns OK, this activity
 * also returns OK and finishes.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Common;
namespace Dorvedor.Droid
{
    [Activity(Label = "ContractSummaryActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ContractSummaryActivity : BaseActivity, ApplicationsViewModel.IViewListenerPrice, ApplicationsViewModel.IViewListener
    {
        /// <summary>
        /// Request codes for started activities. OnActivityResult handles only the down-payment and
        /// thanks codes, so results from the profile screen are ignored.
        /// </summary>
        public static int INTENT_DOWN_PAYMENT_ACTIVITY = 1012;
        public static int INTENT_THANKS_MESSAGE_ACTIVITY = 1010;
        public static int INTENT_PROFILE_EDIT_ACTIVITY = 1011;

        ApplicationsViewModel ViewModel { set; get; }

        protected override int LayoutResource { get { return Resource.Layout.activity_contractsummary; } }

        public PropertyItem PropertyInfo;
        /// <summary>
        /// When true, the contract card is hidden, so no application can be sent from this screen.
        /// </summary>
        bool Preview;
        ApplicationsViewModel.SendApplyItem SendApplyItemInfo;
        /// <summary>
        /// Stays null until OnPriceSuccess runs.
        /// </summary>
        PriceResumeItem Price;

        protected override async void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ToolbarTitle("Contract Details");

            // PROPERTY_INFO must be present; every view filled below reads PropertyInfo.
            PropertyInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<PropertyItem>(base.Intent.GetStringExtra("PROPERTY_INFO"));
            Preview = base.Intent.GetBooleanExtra("PREVIEW", false);

            // Registered as both the price listener and the general listener, so the price and
            // apply results arrive at the callbacks below.
            ViewModel = new ApplicationsViewModel(this, this)
            {
                TokenListener = this.TokenListener
            };

            var ContractCardView = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.contractCardView);
            ContractCardView.Click += ContractSummaryActivity_Click;

            var AddressTextView = FindViewById<TextView>(Resource.Id.addressTextView);
            var OwnerTextView = FindViewById<TextView>(Resource.Id.ownerTextView);
            var TenantTextView = FindViewById<TextView>(Resource.Id.tenantTextView);
            var DatesTextView = FindViewById<TextView>(Resource.Id.datesTextView);
            var PriceTextView = FindViewById<TextView>(Resource.Id.priceTextView);
            var CosignerTextView = FindViewById<TextView>(Resource.Id.cosignerTextView);
            var FeaturesTextView = FindViewById<TextView>(Resource.Id.featuresTextView);


            AddressTextView.Text = PropertyInfo.Address;
            OwnerTextView.Text = PropertyInfo.LandlordName + " " + PropertyInfo.LandlordSurname;
            // The tenant line shows the signed-in user's name from UserInfo, not data from the
            // property.
            TenantTextView.Text = UserInfo.name + " " + UserInfo.surname;
            DatesTextView.Text = PropertyInfo.From.ToString(Constants.DateFormatNotTime) + " - " + PropertyInfo.To.ToString(Constants.DateFormatNotTime);
            // Shown as "$ " plus the budget formatted by Functions.NumberFormat plus " CAD".
            PriceTextView.Text = "$ " + Functions.NumberFormat(PropertyInfo.Budget.ToString()) + " CAD";

            CosignerTextView.Text = PropertyInfo.Cosigner ? "Requested" : "Not requested";
            FeaturesTextView.Text = PropertyInfo.FeaturesDescription;


            // The request dates use DateFormatWSReceive, while the display above uses
            // DateFormatNotTime. The picture fields are sent as null.
            SendApplyItemInfo = new ApplicationsViewModel.SendApplyItem()
            {
                property_id = PropertyInfo.ID,
                pic = null,
                pic_type = null,
                requested_date_from = PropertyInfo.From.ToString(Constants.DateFormatWSReceive),
                requested_date_to = PropertyInfo.To.ToString(Constants.DateFormatWSReceive),
                cosigner = PropertyInfo.Cosigner,
            };

            if (Preview)
            {
                FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.contractCardView).Visibility = ViewStates.Gone;
            }

            // This loader is hidden by OnPriceSuccess or OnPriceFail, not by the await.
            Loader.Show();
            await ViewModel.GetPrice(SendApplyItemInfo);
        }

        async void ContractSummaryActivity_Click(object sender, EventArgs e)
        {

            var DownPaymentIntent = new Intent(this, typeof(DownPaymentActivity));
            DownPaymentIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
            DownPaymentIntent.PutExtra("CONTRACT_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(SendApplyItemInfo));
            DownPaymentIntent.PutExtra("PROPERTY_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(PropertyInfo));
            if (Price != null)
                DownPaymentIntent.PutExtra("PRICE", Newtonsoft.Json.JsonConvert.SerializeObject(Price));
            DownPaymentIntent.PutExtra("PREVIEW", Preview);

            Loader.Show();

            // The outcome of sending the application arrives through OnApplySuccess, OnApplyFail
            // or OnIncompleteProfile.
            await ViewModel.SendApply(SendApplyItemInfo);
            Loader.Hide();
        }

        /// <summary>
        /// Passes an OK result from the down-payment or thanks screen back to whichever activity
        /// started this one, then closes this one.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == INTENT_DOWN_PAYMENT_ACTIVITY || requestCode == INTENT_THANKS_MESSAGE_ACTIVITY)
            {
                if(resultCode == Result.Ok)
                {
                    SetResult(Result.Ok);
                    Finish();
                }
            }
        }

        public void OnPriceFail(string message)
        {
            Loader.Hide();
        }

        /// <summary>
        /// Shows the deposit and service fee in the same "$ … CAD" format as the budget.
        /// </summary>
        public void OnPriceSuccess(PriceResumeItem price)
        {
            Loader.Hide();
            Price = price;

            FindViewById<TextView>(Resource.Id.priceDepositTextView).Text = "$ " + Functions.NumberFormat(Price.Deposit.ToString()) + " CAD";
            FindViewById<TextView>(Resource.Id.priceFeeTextView).Text = "$ " + Functions.NumberFormat(Price.ServiceFee.ToString()) + " CAD";
        }

        /// <summary>
        /// Sends the user to ProfileActivity in complete-profile mode instead of submitting the
        /// application.
        /// </summary>
        public void OnIncompleteProfile(string message)
        {
            var ProfileIntent = new Intent(this, typeof(ProfileActivity));
            ProfileIntent.PutExtra("COMPLETE_PROFILE", true);
            StartActivityForResult(ProfileIntent, INTENT_PROFILE_EDIT_ACTIVITY);
        }



        public void OnApplyFail(string message)
        {
            SnackMessage(message, true, "Close");
        }

        /// <summary>
        /// REAPPLYED is passed on to ThanksMessageActivity. When its Done button returns OK,
        /// OnActivityResult finishes this screen as well.
        /// </summary>
        public void OnApplySuccess(bool reapplyed)
        {
            var ThanksMessageIntent = new Intent(this, typeof(ThanksMessageActivity));
            ThanksMessageIntent.PutExtra("REAPPLYED", reapplyed);
            StartActivityForResult(ThanksMessageIntent, INTENT_THANKS_MESSAGE_ACTIVITY);
        }

        /// <summary>
        /// The remaining listener callbacks have no effect on this screen.
        /// </summary>
        public void OnInformSuccess()
        {
        }

        public void OnInformError(string message)
        {
        }

        public void OnCancelError(string message)
        {
        }

        public void OnCancelSuccess()
        {
        }

        public void OnSuccess()
        {
        }

        public void OnFail(string message)
        {
        }
    }
}
