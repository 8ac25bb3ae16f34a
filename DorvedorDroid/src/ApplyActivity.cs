/*
 * Shows one property's rental application, either to start a new application or to act on an
 * existing one. OnCreate reads the property JSON and the FROM_APPLICATIONS flag from the intent.
 * For a new application, it fills the dates from the user's profile and lets the apply card open
 * the contract summary. For an existing one, it shows the stored dates read-only and reveals
 * preview, cancel and pay cards according to the status string. The date pickers write
 * SelectedArrivalDateTime and SelectedDepartureDateTime, and the apply click checks them before
 * copying them into PropertyInfo. OnActivityResult turns Ok results from child screens into this
 * screen's own Ok result and finishes it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using Common.Helpers;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Assist;

namespace Dorvedor.Droid
{
    [Activity(Label = "ApplyActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ApplyActivity : BaseActivity, ProfileViewModel.IViewListener, ApplicationsViewModel.IViewListener
    {
        /// <summary>
        /// A fresh screen holds a one-month span: arrival is now and departure is a month later.
        /// SetDates and the date pickers overwrite both values.
        /// </summary>
        private DateTime SelectedArrivalDateTime = DateTime.Now;
        private DateTime SelectedDepartureDateTime = DateTime.Now.AddMonths(1);
        /// <summary>
        /// These are request codes passed to StartActivityForResult. OnActivityResult acts on the
        /// contract summary, cancel message and down payment codes.
        /// </summary>
        public static int INTENT_SIGN_ACTIVITY = 1011;
        public static int INTENT_CONTRACT_SUMMARY_ACTIVITY = 1012;
        public static int INTENT_DOWN_PAYMENT_ACTIVITY = 1014;
        public static int INTENT_CANCEL_MESSAGE_ACTIVITY = 2013;
        public System.Drawing.PointF[] test;
        EditText ArrivalEditText, DepartureEditText;
        string Sign;
        public PropertyItem PropertyInfo;
        public string SignPath;
        /// <summary>
        /// True when the screen shows an existing application. That switches off the apply flow and
        /// makes the dates read-only.
        /// </summary>
        bool FromApplications;
        double FinalPrice;
        /// <summary>
        /// Identifies the existing application. It is sent to the cancel call and to the down
        /// payment screen, and it is returned with a payment result.
        /// </summary>
        string ApplicationId;
        /// <summary>
        /// Set only for a PaymentVerified application. It selects the fee warning in the cancel
        /// dialog and is passed to the cancel message screen.
        /// </summary>
        bool Penalty;

        protected override int LayoutResource => Resource.Layout.activity_apply;
        private ApplicationsViewModel ViewModel { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ToolbarTitle("Application");

            // A missing or unparsable extra throws here; an empty one leaves PropertyInfo null, and
            // the else branch below only shows a message, while later handlers still use it.
            this.PropertyInfo = JsonConvert.DeserializeObject<PropertyItem>(this.Intent.GetStringExtra("PROPERTY_INFO"));
            this.FromApplications = this.Intent.GetBooleanExtra("FROM_APPLICATIONS", false);


            ArrivalEditText = FindViewById<EditText>(Resource.Id.arrivalDate);
            DepartureEditText = FindViewById<EditText>(Resource.Id.departureDate);

            // The view model must exist before the status checks below, because GetStatus supplies
            // the strings that the STATUS extra is compared with.
            this.ViewModel = new ApplicationsViewModel(this)
            {
                TokenListener = this.TokenListener
            };


            var RegisterCardView = FindViewById<CardView>(Resource.Id.apply_cardView);


            // For a new application, the profile dates arrive asynchronously, so the defaults set
            // in the fields show until the profile loads.
            if (!FromApplications) {
                RegisterCardView.Click += PreFillContract_Click;

                DatesFromProfile();
            }
            else
            {

                var cosignerCheckBox = FindViewById<CheckBox>(Resource.Id.cosignerCheckBox);
                cosignerCheckBox.Checked = PropertyInfo.Cosigner;
                cosignerCheckBox.Enabled = false;

                // Null From or To values keep the matching default date.
                SetDates(PropertyInfo.From, PropertyInfo.To);

                RegisterCardView.Visibility = ViewStates.Gone;

                var status = this.Intent.GetStringExtra("STATUS");
                FinalPrice = this.Intent.GetDoubleExtra("FINAL_PRICE", 0);
                ApplicationId = this.Intent.GetStringExtra("APPLICATION_ID");

                var PayCardView = FindViewById<CardView>(Resource.Id.pay_cardView);
                var CancelCardView = FindViewById<CardView>(Resource.Id.cancel_cardView);
                var PreviewCardView = FindViewById<CardView>(Resource.Id.preview_cardView);


                PreviewCardView.Visibility = ViewStates.Visible;
                PreviewCardView.Click += PreviewCardView_Click;

                // Requested and PaymentVerified allow only cancelling; PaymentPending also allows
                // paying the deposit. Any other status shows preview only.
                if (status == this.ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.Requested))
                {
                    CancelCardView.Visibility = ViewStates.Visible;
                    CancelCardView.Click += CancelCardView_Click; 
                }
                else if (status == this.ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentPending))
                {
                    CancelCardView.Visibility = ViewStates.Visible;
                    CancelCardView.Click += CancelCardView_Click;

                    PayCardView.Visibility = ViewStates.Visible;
                    PayCardView.Click += PayCardView_Click;

                }
                else if (status == this.ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentVerified))
                {
                    CancelCardView.Visibility = ViewStates.Visible;
                    CancelCardView.Click += CancelCardView_Click;

                    this.Penalty = true;
                }



                // Disabled fields get no click events, so the date pickers wired at the end of
                // OnCreate cannot change a stored application.
                ArrivalEditText.Enabled = false;
                DepartureEditText.Enabled = false;
            }


            if (PropertyInfo != null)
            {
                FindViewById<TextView>(Resource.Id.landLordName).Text = PropertyInfo.NameAndAge;
                FindViewById<TextView>(Resource.Id.propertyAddress).Text = PropertyInfo.Address;

                // The budget goes through Functions.NumberFormat and is wrapped as "$ ... CAD".
                FindViewById<TextView>(Resource.Id.property_price).Text = "$ " + Functions.NumberFormat(PropertyInfo.Budget.ToString()) + " CAD";
                FindViewById<TextView>(Resource.Id.property_type).Text = PropertyInfo.Type;
                FindViewById<TextView>(Resource.Id.property_area).Text = PropertyInfo.LivingSpace.ToString() + " ft2";
                FindViewById<TextView>(Resource.Id.property_room).Text = PropertyInfo.Bedrooms.ToString();
                FindViewById<TextView>(Resource.Id.property_toilet).Text = PropertyInfo.Baths.ToString();

                var image = FindViewById<ImageView>(Resource.Id.landlord_pic);
                // The image loader is set up with the avatar drawable before the landlord photo is
                // requested.
                this.InitImageLoader(true, Resource.Drawable.ic_avatar);
                this.imageLoader.DisplayImage(PropertyInfo.LandlordPic, image, this.ImageLoaderOptions);
            }
            else {
                this.SnackMessage("Error loading property info", true, "Close");
            }

            // Both fields share one handler; the flag selects which date is edited and which
            // callback receives the pick.
            ArrivalEditText.Click += (object e, EventArgs s) => { this.OnClickDateEditText(true); };
            DepartureEditText.Click += (object e, EventArgs s) => { this.OnClickDateEditText(false); };
        }

        /// <summary>
        /// Opens the deposit screen with the property and the application id. An Ok result from it
        /// becomes a PAYMENT_CORRECT result for this screen's caller.
        /// </summary>
        private void PayCardView_Click(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(DownPaymentActivity));
            intent.PutExtra("PROPERTY_INFO", JsonConvert.SerializeObject(this.PropertyInfo));
            intent.PutExtra("APPLICATION_ID", this.ApplicationId);
            intent.SetFlags(ActivityFlags.ReorderToFront | ActivityFlags.ClearTop);
            this.StartActivityForResult(intent, INTENT_DOWN_PAYMENT_ACTIVITY);
        }

        /// <summary>
        /// PREVIEW marks the summary as read-only. An Ok result from it is handled like the apply
        /// flow's summary result and finishes this screen.
        /// </summary>
        private void PreviewCardView_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ContractSummaryActivity));
            intent.PutExtra("PROPERTY_INFO", JsonConvert.SerializeObject(this.PropertyInfo));
            intent.PutExtra("PREVIEW", true);
            intent.SetFlags(ActivityFlags.ReorderToFront | ActivityFlags.ClearTop);
            this.StartActivityForResult(intent, INTENT_CONTRACT_SUMMARY_ACTIVITY);
        }

        /// <summary>
        /// The cancel call runs only after the user confirms, with the loader shown. The loader is
        /// hidden again by OnCancelError, or by the cancel message screen's return after
        /// OnCancelSuccess.
        /// </summary>
        private void CancelCardView_Click(object sender, EventArgs e)
        {
            Action CancelApplication = async () =>
            {
                this.Loader.Show();
                await this.ViewModel.CancelApplication(this.ApplicationId);
            };
            string message = this.Penalty ? "Warning: if you cancel now, you will be charged a $50 CAD cancellation fee. Do you wish to cancel?" : "Are you sure you want to cancel your application?" ;
            DialogHelper.Confirmation(this, message, CancelApplication, null);
        }


        /// <summary>
        /// Loads the profile on a background task. SetDates moves the field updates onto the UI
        /// thread, and a profile that loads as null leaves the default dates.
        /// </summary>
        private void DatesFromProfile()
        {
            ProfileViewModel ProfileViewModel;
            try
            {
                ProfileViewModel = new ProfileViewModel(this)
                {
                    TokenListener = this.TokenListener
                };

                Task.Run(async () =>
                {
                    await ProfileViewModel.ExecuteLoadItemsCommand();
                    var UserProfileInfo = ProfileViewModel.ProfileInfo;
                    if (UserProfileInfo != null)
                    {
                        SetDates(UserProfileInfo.DesiredDateFrom, UserProfileInfo.DesiredDateTo);
                    }
                });
            }
            catch (Exception ex)
            {
                SnackMessage("error", true, "Close");
            }
        }

        /// <summary>
        /// A null argument keeps the current value of that date. Both fields are then rewritten in
        /// Constants.DateFormat. Running on the UI thread makes this callable from the profile
        /// task.
        /// </summary>
        void SetDates(DateTime? DesiredDateFrom, DateTime? DesiredDateTo)
        {
            this.RunOnUiThread(() =>
            {
                SelectedArrivalDateTime = (DesiredDateFrom != null) ? DesiredDateFrom.Value : SelectedArrivalDateTime;
                SelectedDepartureDateTime = (DesiredDateTo != null) ? DesiredDateTo.Value : SelectedDepartureDateTime;
                ArrivalEditText.Text = SelectedArrivalDateTime.ToString(Constants.DateFormat);
                DepartureEditText.Text = SelectedDepartureDateTime.ToString(Constants.DateFormat);
            });
        }

        /// <summary>
        /// Validates the selected dates, copies them and the cosigner choice into PropertyInfo, and
        /// opens the contract summary.
        /// </summary>
        private void PreFillContract_Click(object sender, EventArgs e)
        {
            var dateDiff = DateTimeSpan.CompareDates(SelectedArrivalDateTime, SelectedDepartureDateTime);

            if (!ProfileViewModel.CheckArrivalAndDepartureDate(SelectedArrivalDateTime, SelectedDepartureDateTime))
            {
                this.SnackMessage("Check the dates entered", true, "Close");
                return;
            }

            // The span must have at least one month and no leftover days. For example, a span
            // reported as 2 months and 5 days is rejected, while 2 months and 0 days passes.
            if (dateDiff.Months < 1 || dateDiff.Days != 0)
            {
                this.SnackMessage("Only full months can be selected", true, "Close");
                return;
            }


            // The values are written into PropertyInfo so that the serialized copy sent to the
            // summary carries them.
            PropertyInfo.From = SelectedArrivalDateTime;
            PropertyInfo.To = SelectedDepartureDateTime;
            PropertyInfo.Cosigner = FindViewById<CheckBox>(Resource.Id.cosignerCheckBox).Checked;

            Intent intent = new Intent(this, typeof(ContractSummaryActivity));
            intent.PutExtra("PROPERTY_INFO", JsonConvert.SerializeObject(this.PropertyInfo));
            this.StartActivityForResult(intent, INTENT_CONTRACT_SUMMARY_ACTIVITY);

        }

        private void ApplyActivity_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// DatePickerDialog counts months from zero, so March (3) is passed as 2.
        /// </summary>
        void OnClickDateEditText(bool arrival)
        {
            DateTime DateTimeToSelect = (arrival) ? SelectedArrivalDateTime : SelectedDepartureDateTime;

            DatePickerDialog dialog = null;

            if (arrival)
            {
                dialog = new DatePickerDialog(this, OnArrivalDateSet, DateTimeToSelect.Year, (DateTimeToSelect.Month - 1), DateTimeToSelect.Day);
            }
            else
            {
                dialog = new DatePickerDialog(this, OnDepartureDateSet, DateTimeToSelect.Year, (DateTimeToSelect.Month - 1), DateTimeToSelect.Day);
            }
            dialog.Show();
        }




        /// <summary>
        /// Each Ok result from the summary, cancel message or down payment screen is passed up to
        /// the caller with a flag, and this screen finishes. The summary result reuses the
        /// CANCEL_CORRECT extra.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The message screen shown after a cancel comes back with or without Ok; either way
            // the loader shown when it opened goes.
            if (requestCode == INTENT_CANCEL_MESSAGE_ACTIVITY)
                this.Loader.Hide();

            if (resultCode == Result.Ok && requestCode == INTENT_CONTRACT_SUMMARY_ACTIVITY)
            {

                var intent = new Intent();
                intent.PutExtra("CANCEL_CORRECT", true);
              
                this.SetResult(Result.Ok, (intent));
                this.Finish();
            }

            if (resultCode == Result.Ok && requestCode == INTENT_CANCEL_MESSAGE_ACTIVITY)
            {
                var intent = new Intent();
                intent.PutExtra("CANCEL_CORRECT", true);

                this.SetResult(Result.Ok, (intent));
                this.Finish();
            }

            if (resultCode == Result.Ok && requestCode == INTENT_DOWN_PAYMENT_ACTIVITY)
            {
                var intent = new Intent();
                intent.PutExtra("PAYMENT_CORRECT", true);
                // The payment result carries the application id along with PAYMENT_CORRECT.
                intent.PutExtra("APPLICATION_ID", ApplicationId);
     
                this.SetResult(Result.Ok, (intent));
                this.Finish();
            }

        }


        /// <summary>
        /// Accepts only a departure date at least one month after arrival that keeps the span in
        /// whole months.
        /// </summary>
        public void OnDepartureDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {

            // TimeSpan.Days truncates toward zero. For arrival Mar 10, picking Apr 5 gives Apr 5
            // minus Apr 10, which is -5 days, and is rejected. If arrival carries a time such as
            // 14:00, picking Apr 10 gives -14 hours, which is 0 days, and passes.
            var dateDiff = (e.Date - SelectedArrivalDateTime.AddMonths(1));
            var dateSpan = DateTimeSpan.CompareDates(SelectedArrivalDateTime, e.Date);

            if (dateDiff.Days < 0)
            {
                this.SnackMessage("Incorrect date", true, "Close");
                return;
            }

            if (dateSpan.Months < 1 || dateSpan.Days != 0)
            {
                this.SnackMessage("Only full months can be selected", true, "Close");
                return;
            }
            
            SelectedDepartureDateTime = e.Date;
            // The en-CA title casing capitalizes each word of the formatted date. SetDates writes
            // the same format without title casing.
            DepartureEditText.Text = new CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedDepartureDateTime.ToString(Constants.DateFormat));
        }

        /// <summary>
        /// Rejects past days. Picking today gives midnight minus now, a few hours negative, which
        /// truncates to 0 days and is accepted; picking yesterday gives -1 and is rejected.
        /// </summary>
        public void OnArrivalDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {

            var dateDiff = e.Date - DateTime.Now;

            if (dateDiff.Days < 0)
            {
                this.SnackMessage("Incorrect date", true, "Close");
                return;
            }

            SelectedArrivalDateTime = e.Date;
            ArrivalEditText.Text = new CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedArrivalDateTime.ToString(Constants.DateFormat));

            // Resetting departure to one month after arrival keeps the pair valid under the
            // full-month rule without another pick.
            SelectedDepartureDateTime = SelectedArrivalDateTime.AddMonths(1);
            DepartureEditText.Text = new CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedDepartureDateTime.ToString(Constants.DateFormat));
        }

        /// <summary>
        /// Failures can come from the profile load running on a background task, so the message is
        /// posted to the UI thread.
        /// </summary>
        public void OnFail(string message)
        {
            this.RunOnUiThread(() =>
            {
                this.SnackMessage(message, true, "Close");
            });
        }

        public void OnLoadingStart()
        {
        }

        public void OnLoadingFinish()
        {
        }

        void ApplicationsViewModel.IViewListener.OnApplyFail(string message)
        {
        }

        void ApplicationsViewModel.IViewListener.OnApplySuccess(bool reapplyed)
        {
        }

        /// <summary>
        /// Returns Ok with no extras and closes the screen.
        /// </summary>
        void ApplicationsViewModel.IViewListener.OnInformSuccess()
        {
            this.RunOnUiThread(() =>
            {
                this.Loader.Hide();
                var intent = new Intent();
                
                this.SetResult(Result.Ok, (intent));
                this.Finish();
            });
        }

        void ApplicationsViewModel.IViewListener.OnInformError(string message)
        {
            this.RunOnUiThread(() =>
            {
                this.Loader.Hide();
                this.SnackMessage(message, true, "Close");
            });
        }

        /// <summary>
        /// Hides the loader shown when cancelling was confirmed, and keeps the screen open so the
        /// user can retry.
        /// </summary>
        public void OnCancelError(string message)
        {
            this.RunOnUiThread(() =>
            {
                this.Loader.Hide();
                this.SnackMessage(message, true, "Close");
            });
        }

        /// <summary>
        /// The loader is shown again after starting the message screen, and hidden when that
        /// screen returns; this screen finishes when it returns Ok.
        /// </summary>
        public void OnCancelSuccess()
        {
            this.RunOnUiThread(() =>
            {

                Intent intent = new Intent(this, typeof(CancelMessageActivity));
                // PENALTY tells the message screen whether the cancellation fee applied.
                intent.PutExtra("PENALTY", this.Penalty);
                this.StartActivityForResult(intent, INTENT_CANCEL_MESSAGE_ACTIVITY);
                this.Loader.Show();
            });
        }

        public void OnIncompleteProfile(string message)
        {
        }
    }
}
