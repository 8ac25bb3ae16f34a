/*
 * Turns card input into a Stripe token and sends that token, the application id and the total
 * price to the server as a down payment, then opens the thanks screen. The price comes either
 * serialized in the "PRICE" extra or from ViewModel.GetPrice. Either way it lands in
 * OnPriceSuccess, which stores FinalPrice and only then hooks up the pay button. A tap checks the
 * card fields and asks Stripe for a token; the answer comes back in OnSuccess(Token) or OnError.
 * The expiry field is reformatted as MM/YY while the user types, using LastExpDate and
 * ExpDateEditing as shared state.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Content.PM;
using EDMTDevBubbleViewBinding;
using Newtonsoft.Json;
using Android.Content;
using Common;
using Dorvedor.Droid;
using Dorvedor.Models;
using Com.Stripe.Android;
using Com.Stripe.Android.Model;
using Android.Text;
using System.Globalization;
using System.Linq;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Shows the price summary and collects card details, then turns them into a Stripe token and
    /// sends that token to the server as the down payment for ApplicationId.
    /// </summary>
    [Activity(Label = "DownPaymentActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class DownPaymentActivity : BaseActivity, ApplicationsViewModel.IViewListenerPrice, ApplicationsViewModel.IViewListener, ITokenCallback
    {
        protected override int LayoutResource => Resource.Layout.activity_down_payment;

        ApplicationsViewModel ViewModel { get; set; }
        /// <summary>
        /// Set only when no price was passed in, and used only to ask GetPrice for one.
        /// </summary>
        ApplicationsViewModel.SendApplyItem info;
        bool Preview;
        public PropertyItem PropertyInfo;
        /// <summary>
        /// Both codes match the values ContractSummaryActivity uses for the same screens.
        /// </summary>
        public static int INTENT_THANKS_MESSAGE_ACTIVITY = 1010;
        public static int INTENT_PROFILE_EDIT_ACTIVITY = 1011;
        /// <summary>
        /// Read from the "APPLICATION_ID" extra and sent with the Stripe token in OnSuccess(Token).
        /// </summary>
        string ApplicationId;

        EditText CardholderNameEditText,CardNumberEditText,ExpDateEditText,CCVEditText;
        double FinalPrice;
        /// <summary>
        /// Read once when the activity is created; a server changed later only takes effect on the
        /// next instance.
        /// </summary>
        public Dorvedor.Models.ServerInfo ServerInfo = URLPreferences.GetCurrentURL();
        /// <summary>
        /// The field text after the last pass of the formatter, compared with the new text to tell
        /// deletions from typing.
        /// </summary>
        string LastExpDate = "";
        /// <summary>
        /// True only while the formatter writes to the field, so the change it causes is skipped.
        /// </summary>
        bool ExpDateEditing;

        /// <summary>
        /// The pay button is never hooked up on this path, so the screen cannot charge anything.
        /// </summary>
        public void OnPriceFail(string message)
        {
            Loader.Hide();
            SnackMessage(message, true, "Close", null);
        }

        public void OnPriceSuccess(PriceResumeItem price)
        {
            // The amount charged is the total, not the monthly, deposit or fee figure.
            FinalPrice = price.Total;

            Loader.Hide();

            FindViewById<TextView>(Resource.Id.MonthlyAmountTextView).Text = "$ " + Common.Functions.NumberFormat(price.Monthly.ToString()) + " CAD";
            FindViewById<TextView>(Resource.Id.DepositAmountTextView).Text = "$ " + Common.Functions.NumberFormat(price.Deposit.ToString()) + " CAD";
            FindViewById<TextView>(Resource.Id.ServiceFeeAmountTextView).Text = "$ " + Common.Functions.NumberFormat(price.ServiceFee.ToString()) + " CAD";
            FindViewById<TextView>(Resource.Id.TotalAmountTextView).Text = "$ " + Common.Functions.NumberFormat(price.Total.ToString()) + " CAD";

            // The pay button is hooked up only after a price arrives, so nothing can be charged
            // before FinalPrice is set. Each call adds one more handler.
            FindViewById<CardView>(Resource.Id.ApplyCardView).Click += DownPaymentActivity_Click;
        }

        async void DownPaymentActivity_Click(object sender, EventArgs e)
        {

            try
            {
                // Stays zero if the price request failed, which blocks payment.
                if (FinalPrice > 0)
                {
                    // Returns a Status flag and a Message; when Status is false the message is
                    // shown and no token is requested.
                    var ErrorInfo = ViewModel.CheckInfoCard(CardholderNameEditText.Text, CardNumberEditText.Text, CCVEditText.Text, ExpDateEditText.Text);

                    if (!ErrorInfo.Status)
                    {
                        SnackMessage(ErrorInfo.Message,true,"Close",null);
                    }
                    else
                    {
                        // Expects "MM/YY" to become four digits, e.g. "07/26" gives "0726", Month
                        // 7 and Year 26. CheckInfoCard is relied on to ensure the length.
                        var ExpDatePayment = ExpDateEditText.Text.Replace("/","");

                        // Convert.ToInt32 throws on non-digit text, and the catch below turns that
                        // into the generic payment error.
                        var Month = Java.Lang.Integer.ValueOf(Convert.ToInt32(ExpDatePayment.Substring(0, 2)));
                        var Year = Java.Lang.Integer.ValueOf(Convert.ToInt32(ExpDatePayment.Substring(2, 2)));

                        var card = new Card(

                                    CardNumberEditText.Text,
                                Month,
                                Year,
                                        CCVEditText.Text
                            );

                        if (card != null)
                        {
                            Loader.Show();
                            // Loader stays up until OnSuccess(Token) or OnError hides it.
                            var stripe = new Stripe(this);
                            // The result arrives asynchronously in OnSuccess(Token) or OnError.
                            stripe.CreateToken(card, ServerInfo.stripe_clientid, this);
                        }
                        else
                        {
                            SnackMessage("Card error", true, "Close", null);
                        }


                    }
                }
                else
                {

                    SnackMessage("Price cannot be zero", true, "Close", null);

                }

            }   
            catch (Exception)
            {
                // Also catches exceptions thrown while parsing the expiry and building the card.
                SnackMessage("Error starting payment platform", true, "Close", null);
            }
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {

            base.OnCreate(savedInstanceState);

            ToolbarTitle("Down Payment");

            // "PROPERTY_INFO" must hold PropertyItem JSON, because the no-price branch reads its
            // ID, dates and cosigner flag.
            PropertyInfo = JsonConvert.DeserializeObject<PropertyItem>(Intent.GetStringExtra("PROPERTY_INFO"));

            
            var PriceString = this.Intent.GetStringExtra("PRICE");
            ApplicationId = this.Intent.GetStringExtra("APPLICATION_ID");

            ViewModel = new ApplicationsViewModel(this,this) { TokenListener = TokenListener};

            // A price passed in by the caller skips the server request; otherwise GetPrice ends in
            // OnPriceSuccess or OnPriceFail.
            if (!string.IsNullOrEmpty(PriceString)) 
            {
                var PriceResume = JsonConvert.DeserializeObject<PriceResumeItem>(PriceString);
                // Runs synchronously, so the totals are filled and the pay button is hooked before
                // the fields below are looked up.
                OnPriceSuccess(PriceResume);
            }
            else
            {
                Loader.Show();

                info = new ApplicationsViewModel.SendApplyItem()
                {
                    property_id = PropertyInfo.ID,
                    pic_type = "png",
                    requested_date_from = PropertyInfo.From.ToString(Constants.DateFormatWSReceive),
                    requested_date_to = PropertyInfo.To.ToString(Constants.DateFormatWSReceive),
                    cosigner = PropertyInfo.Cosigner
                };

                // OnCreate pauses here, so the field lookups and the expiry handler below are set
                // up only once GetPrice completes.
                await ViewModel.GetPrice(info);
            }



            CardholderNameEditText = FindViewById<EditText>(Resource.Id.CardholderNameEditText);
            CardNumberEditText = FindViewById <EditText>(Resource.Id.CardNumberEditText);
            ExpDateEditText = FindViewById<EditText>(Resource.Id.ExpDateEditText);
            CCVEditText = FindViewById<EditText>(Resource.Id.CCVEditText);

            // Without this handler the raw text would go to the expiry parsing in the click
            // handler.
            ExpDateEditText.AfterTextChanged += ExpDateEditText_AfterTextChanged;
          
            
        }

        /// <summary>
        /// Formats the expiry as MM/YY while typing: the slash is added after two digits, moved
        /// before a third typed digit ("071" becomes "07/1"), and dropped when deleting back across
        /// it.
        /// </summary>
        void ExpDateEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {

            if (!ExpDateEditing)
            {
                var validDatetime = e.Editable.ToString();

                // Deleting a character makes the old text longer than the new one.
                bool lastEditDatetimeShorted = LastExpDate.Length > validDatetime.Length;
                if (lastEditDatetimeShorted)
                {
                    // Deleting from "07/1" gives "07/", which becomes "07". Deleting the slash
                    // from "07/" gives "07", and Replace leaves it unchanged. Either way no slash
                    // remains after a deletion at this length.
                    if (validDatetime.Length == 3 || LastExpDate.Length == 3)
                    {

                        validDatetime = validDatetime.Replace("/", "");
                    }
                }
                else
                {

                    if (!string.IsNullOrEmpty(validDatetime))
                    {
                        string lastChar = validDatetime.Last().ToString();
                        // After "07/" was cut back to "07", typing "1" gives "071". The last
                        // character is removed at index 2 and "/1" is inserted there, giving
                        // "07/1".
                        if (validDatetime.Length == 3 && lastChar != "/")
                        {
                            int InsertPosition = (validDatetime.Length > 0
                                        ? validDatetime.Length - 1
                                        : validDatetime.Length);

                            validDatetime = validDatetime.Remove(InsertPosition, 1)
                                                           .Insert(InsertPosition, "/" + lastChar);
                        }
                        // Typing the second digit, e.g. "07", appends the slash at once to give
                        // "07/".
                        if (validDatetime.Length == 2)
                        {
                            validDatetime = validDatetime + "/";
                        }
                    }
                }

                // Setting Text fires this handler again, and the flag makes that nested call a
                // no-op.
                ExpDateEditing = true;
                ExpDateEditText.Text = validDatetime;
                LastExpDate = validDatetime;

                // Setting Text resets the caret, so it is moved to the end for the next typed
                // digit.
                ExpDateEditText.SetSelection(validDatetime.Length);
            }


            // Runs after both the outer pass and the nested pass, leaving the flag false for the
            // next keystroke.
            ExpDateEditing = false;
        }

        protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Any result from the thanks screen, Ok or not, reports Ok to the caller and closes
            // this screen.
            if (requestCode == INTENT_THANKS_MESSAGE_ACTIVITY)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        public void OnApplyFail(string message)
        {
            SnackMessage(message, true, "Close", null);
        }

        /// <summary>
        /// REAPPLYED tells the thanks screen whether the apply was a reapplication.
        /// </summary>
        public void OnApplySuccess(bool reapplyed)
        {
            var thanks = new Intent(this, typeof(ThanksMessageActivity));
            thanks.PutExtra("REAPPLYED",reapplyed);
            StartActivityForResult(thanks, INTENT_THANKS_MESSAGE_ACTIVITY);
        }

        public void OnFail(string message)
        {
            SnackMessage(message, true, "Close", null);
        }

        public void OnIncompleteProfile(string message)
        {
            var intent = new Intent(this, typeof(ProfileActivity));
            intent.PutExtra("COMPLETE_PROFILE",true);
            StartActivityForResult(intent, INTENT_PROFILE_EDIT_ACTIVITY);
        }

        /// <summary>
        /// Like OnSuccess(Token) with done true, this opens the thanks screen with "PAY" set; both
        /// use the same request code, so OnActivityResult closes the flow.
        /// </summary>
        public void OnInformSuccess() 
        {
            Loader.Hide();

            var intent = new Intent(this, typeof(ThanksMessageActivity));
            intent.PutExtra("PAY",true);
            StartActivityForResult(intent, INTENT_THANKS_MESSAGE_ACTIVITY);
        }

        public void OnInformError(string message) 
        {
            Loader.Hide();
            SnackMessage(message, true, "Close", null);
        }

        public void OnCancelError(string message) { }

        public void OnCancelSuccess() { }

        /// <summary>
        /// Stripe's callback for a failed tokenization, e.g. when the card is declined; the loader
        /// shown before CreateToken is hidden here.
        /// </summary>
        public void OnError(Java.Lang.Exception ex)
        {
            SnackMessage(ex.Message, true, "Close", null);
            Loader.Hide();
        }

        public async void OnSuccess(Com.Stripe.Android.Model.Token token)
        {
            // en-GB forces a '.' decimal separator whatever the device locale, e.g. 1250.5 is sent
            // as "1250.5".
            var done = await ViewModel.SendStripeToken(token.Id, this.ApplicationId, FinalPrice.ToString(CultureInfo.GetCultureInfo("en-GB")));
            // When done is false no thanks screen opens and only the loader is hidden; any message
            // is left to the view model's own callbacks.
            if (done) 
            {
                var intent = new Intent(this, typeof(ThanksMessageActivity));
                intent.PutExtra("PAY", true);
                StartActivityForResult(intent, INTENT_THANKS_MESSAGE_ACTIVITY);
            }

            Loader.Hide();
        }
    }
}
