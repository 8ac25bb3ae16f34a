/*
 * Lists the user's applications in an "Inbox" and reloads them through ApplicationsViewModel on
 * every resume, showing either a RecyclerView or an empty view. When an application is
 * PaymentPending or PaymentVerified, the chat button is enabled and opens ChatActivity for it.
 * Tapping a row sends that application's property, contract and status data to ApplyActivity,
 * which is started for result. When ApplyActivity returns a cancellation or a payment, the items
 * are reloaded, and a payment also records a CheckingPayment status for that application id. The
 * view model reports back through the IViewListener callbacks, of which only OnFail does anything.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using System.Linq;

namespace Dorvedor.Droid
{
    [Activity(Label = "ApplicationsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ApplicationsActivity : BaseActivity, ApplicationsViewModel.IViewListener
    {
        /// <summary>
        /// Replaced by a new adapter on each refresh that finds items.
        /// </summary>
        ApplicationsAdapter adapter { set; get; }
        ApplicationsViewModel ViewModel { set; get; }
        /// <summary>
        /// The first PaymentPending or PaymentVerified application; the chat button opens the chat for this one.
        /// </summary>
        ApplicationItem ApplicationToChat;

        /// <summary>
        /// Request code matched in OnActivityResult to recognise the ApplyActivity result.
        /// </summary>
        public static int INTENT_APPLY_ACTIVITY = 1014;

        protected override int LayoutResource => Resource.Layout.activity_applications;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ToolbarTitle("Inbox");

            // The activity is passed as the view model's listener, so the callbacks at the end of
            // the class receive its events. No load happens here because OnResume runs after
            // OnCreate and calls ListRefresh.
            ViewModel = new ApplicationsViewModel(this)
            {
                TokenListener = this.TokenListener
            };

           
        }

        /// <summary>
        /// Being async void, callers such as OnResume do not wait for it. The loader stays visible
        /// until ExecuteLoadItemsCommand completes, and the views are updated only after that.
        /// </summary>
        public async void ListRefresh()
        {
            Loader.Show();
            await ViewModel.ExecuteLoadItemsCommand();
            Loader.Hide();

            // Takes the first item whose status equals the value GetStatus returns for
            // PaymentPending or PaymentVerified; any later matches are ignored. The result is null
            // when nothing matches.
            ApplicationToChat = ViewModel.Items.Where(s => s.Status == ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentPending)
                                                    || s.Status == ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.PaymentVerified)
                                                    ).FirstOrDefault();
            // The chat button is enabled only while such an application exists.
            if (ApplicationToChat != null)
            {
                SecondaryButton(true);
            }
            else
            {
                SecondaryButton(false);
            }

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);

            var emptyView = FindViewById<TextView>(Resource.Id.emptyView);
            // With zero items only the empty view is shown, and no adapter is attached.
            if (ViewModel.Items.Count <= 0)
            {
                emptyView.Visibility = ViewStates.Visible;
                recyclerView.Visibility = ViewStates.Gone;
            }
            else
            {
                emptyView.Visibility = ViewStates.Gone;
                recyclerView.Visibility = ViewStates.Visible;

                recyclerView.HasFixedSize = true;
                // A new adapter and a new ItemClick subscription are created on every refresh that
                // has items.
                recyclerView.SetAdapter(adapter = new ApplicationsAdapter(this, ViewModel));
                recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
                adapter.ItemClick += Adapter_ItemClick;
            }
        }

        /// <summary>
        /// Refreshing on every resume keeps the list and chat button current after returning from
        /// ApplyActivity or ChatActivity.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            ListRefresh();

        }

        /// <summary>
        /// Chooses the chat icon before delegating to the base class. It uses the new-message icon
        /// when ActiveChats has an entry for ApplicationToChat's id with NewMessage set, and the
        /// plain chat icon otherwise. When the button is disabled or ViewModel is still null,
        /// ImageResource keeps the caller's value.
        /// </summary>
        public override void SecondaryButton(bool enabled, CardView SecondaryCardView, ImageView SecondaryImageView, int ImageResource = 0)
        {
            var hasChat = false;
            if (ViewModel != null)
            {
                if (enabled)
                {
                    // Relies on ApplicationToChat being non-null whenever enabled is true, which
                    // ListRefresh ensures before enabling the button.
                    var chat = ViewModel.ActiveChats.Where(s => s.ApplicationId == ApplicationToChat.ApplicationId).FirstOrDefault();
                    hasChat = chat != null;
                    if (hasChat)
                    {
                        if (chat.NewMessage)
                            ImageResource = Resource.Drawable.icn_inbox_wchat_new;
                        else
                            ImageResource = Resource.Drawable.icn_inbox_wchat;
                    }
                    else
                    {
                        ImageResource = Resource.Drawable.icn_inbox_wchat;
                    }
                }
            }

            base.SecondaryButton(enabled, SecondaryCardView, SecondaryImageView, ImageResource);

            // The HasOnClickListeners check stops repeated refreshes from stacking click handlers.
            // The handler reads ApplicationToChat at click time, so it follows the latest
            // refresh's choice.
            if (!SecondaryCardView.HasOnClickListeners)
            {
                SecondaryCardView.Click += delegate (object e, EventArgs s)
                {
                    var chatIntent = new Intent(this, typeof(ChatActivity));
                    chatIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.NewTask);
                    chatIntent.PutExtra("APPLICATION_ID", ApplicationToChat.ApplicationId);
                    // The landlord's name, surname and picture are sent as a JSON LandLord object
                    // under LANDLORD_INFO.
                    chatIntent.PutExtra("LANDLORD_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(
                        new CloudModels.Properties.LandLord()
                        {
                            name = ApplicationToChat.PropertyInfo.LandlordName,
                            surname = ApplicationToChat.PropertyInfo.LandlordSurname,
                            pic = ApplicationToChat.PropertyInfo.LandlordPic
                        }
                        ));
                    StartActivity(chatIntent);
                };
            }
        }

        /// <summary>
        /// Copies the cosigner, sign path and requested dates onto the item's PropertyInfo so the
        /// serialized PROPERTY_INFO carries them. This changes the object held in ViewModel.Items
        /// itself.
        /// </summary>
        void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            var item = ViewModel.Items[e.Position];

            item.PropertyInfo.Cosigner = item.Contract.Cosigner;
            item.PropertyInfo.From = item.DateFrom;
            item.PropertyInfo.To = item.DateTo;
            item.PropertyInfo.SignPath = item.Contract.Sign;

            var applyIntent = new Intent(this, typeof(ApplyActivity));
            applyIntent.PutExtra("PROPERTY_INFO", Newtonsoft.Json.JsonConvert.SerializeObject(item.PropertyInfo));
            applyIntent.PutExtra("FROM_APPLICATIONS", true);
            // FINAL_PRICE is the contract's service total, not the property budget.
            applyIntent.PutExtra("FINAL_PRICE", item.Contract.Service.Total);
            applyIntent.PutExtra("STATUS", item.Status);
            applyIntent.PutExtra("APPLICATION_ID", item.ApplicationId);
            applyIntent.SetFlags(ActivityFlags.ClearTop);

            StartActivityForResult(applyIntent, INTENT_APPLY_ACTIVITY);
        }

        /// <summary>
        /// The action runs only if the user accepts the confirmation dialog. On success,
        /// ListRefresh reloads the list and hides the loader. On failure, the loader is hidden
        /// here.
        /// </summary>
        public void ConfirmStayClick(ApplicationItem application)
        {
            Action action = async () =>
            {
                Loader.Show();

                var result = await ViewModel.SendStay(application.ApplicationId);
                if (result)
                {
                    ListRefresh();
                    SnackMessage("Stay confirmed correctly", true, "Close");
                }
                else
                {
                    Loader.Hide();
                    SnackMessage("Error ocurred", true, "Close");
                }
            };

            DialogHelper.Confirmation(this, "Confirm stay", action);
        }

        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {

            // Only OK results for INTENT_APPLY_ACTIVITY are handled, and CANCEL_CORRECT is checked
            // before PAYMENT_CORRECT. OnResume, which Android calls after this callback, runs
            // ListRefresh again.
            if (requestCode == INTENT_APPLY_ACTIVITY && resultCode == Result.Ok)
            {
                var CancelCorrect = data.GetBooleanExtra("CANCEL_CORRECT", false);
                var PaymentCorrect = data.GetBooleanExtra("PAYMENT_CORRECT", false);

                if (CancelCorrect)
                {
                    await ViewModel.ExecuteLoadItemsCommand();
                }
                else if (PaymentCorrect)
                {
                    var appId = data.GetStringExtra("APPLICATION_ID");

                    // CustomItemStatus is static, so this CheckingPayment entry for the returned
                    // application id outlives this activity instance.
                    ApplicationsViewModel.CustomItemStatus.Add(appId, ViewModel.GetStatus(ApplicationsViewModel.ApplicationStatus.CheckingPayment));

                    SnackMessage("Your payment is being checked", true, "Close");

                    await ViewModel.ExecuteLoadItemsCommand();
                }
            }
        }

        /// <summary>
        /// The listener callbacks from here on are empty except OnFail, which shows the message in
        /// a snackbar with a Close action.
        /// </summary>
        public void OnApplyFail(string message)
        {
        }

        public void OnApplySuccess(bool reapplyed)
        {
        }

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
            SnackMessage(message, true, "Close");
        }

        public void OnIncompleteProfile(string message)
        {
        }
    }
}
