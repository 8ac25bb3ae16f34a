/*
 * Loads the chat for an application id from the intent and shows it in a RecyclerView, with the
 * landlord's name and photo read from a JSON intent extra. Setup happens only after the view model
 * finishes loading, so the adapter and the scroll to the last message see the loaded items. A sent
 * message is first added to the view model and shown, and only then sent on a background task. A
 * failure comes back through OnFail and is shown as a snackbar on the UI thread.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using EDMTDevBubbleViewBinding;
using Dorvedor.Droid;
using System.Threading.Tasks;
using Com.Stripe.Android.Model;
using Dorvedor.Models;
using Com.Stripe.Android;
using Common;
using static Dorvedor.CloudModels.Properties;
using Newtonsoft.Json;
using Android.Content.PM;
using Android.Locations;
using Android.Gms.Location;
using Android.Support.V4.App;
using Android.Content.Res;
using Android.Animation;
using Android.Gms.Maps;
using Android.Graphics;

namespace Dorvedor.Droid
{
    [Activity(Label = "ChatActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ChatActivity : BaseActivity, ChatViewModel.IViewListener
    {
        protected override int LayoutResource => Resource.Layout.activity_chat;

        ChatViewModel ViewModel { get; set; }
        ChatAdapter adapter { get; set; }
        RecyclerView recyclerView;
        string applicationId;

        /// <summary>
        /// OnCreate is async void, so it returns to Android at the first await, and the remaining
        /// view wiring runs once loading completes.
        /// </summary>
        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ToolbarTitle("Chat");

            // The activity passes itself as the view model's listener, which is how OnSuccess and
            // OnFail get called.
            ViewModel = new ChatViewModel(this) { TokenListener = TokenListener };

            applicationId = this.Intent.GetStringExtra("APPLICATION_ID");

            Loader.Show();

            // The loader stays visible while the messages load, and this await must finish before
            // the adapter reads ViewModel.Items below.
            await ViewModel.ExecuteLoadItemsCommand(applicationId,UserInfo);

            Loader.Hide();

            var LandLordInfo = this.Intent.GetStringExtra("LANDLORD_INFO");

            // A missing or invalid "LANDLORD_INFO" extra throws here; an empty one leaves
            // ModelLandLord null and the name and photo lines below throw.
            var ModelLandLord = JsonConvert.DeserializeObject<LandLord>(LandLordInfo);

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.HasFixedSize = true;
            recyclerView.SetAdapter(adapter = new ChatAdapter(this, ViewModel));
            recyclerView.SetLayoutManager(new Android.Support.V7.Widget.LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
            // This starts the list at the newest message, the last index of Items.
            recyclerView.ScrollToPosition(ViewModel.Items.Count -1);

            FindViewById<ImageView>(Resource.Id.SendImageView).Click += ChatActivity_Click;

            InitImageLoader(CircleImage:true, ResourcePhoto: Resource.Drawable.userround);

            imageLoader.DisplayImage(ModelLandLord.pic, FindViewById<ImageView>(Resource.Id.LandLordPhoto), ImageLoaderOptions);

            FindViewById<TextView>(Resource.Id.NameTextView).Text = ModelLandLord.name + " " + ModelLandLord.surname;

        }

        void ChatActivity_Click(object sender, EventArgs e)
        {
            var messageTextView = FindViewById<TextView>(Resource.Id.MessageTextView);
            // The text is captured before the field is cleared, because the background send below
            // needs it.
            var MessageText = messageTextView.Text;

            if (!string.IsNullOrEmpty(MessageText))
            {
                messageTextView.Text = "";

                // The message is added locally first, so it shows at once. Through the adapter's
                // CollectionChanged handler this also refreshes the list before the scroll below.
                ViewModel.AddMessage(MessageText, UserInfo.pic);

                recyclerView.SmoothScrollToPosition(ViewModel.Items.Count - 1);

                // The send is started and not awaited, so the click handler returns at once. Any
                // failure is expected to come back through OnFail.
                Task.Run(async () => await ViewModel.SendMessage(MessageText, applicationId));
            }
        }

        /// <summary>
        /// Nothing is done on success, because the message was already added to the list before
        /// sending.
        /// </summary>
        public void OnSuccess()
        {
        }

        public void OnFail(string message)
        {
            // The snackbar is posted to the UI thread, so OnFail can be called from the background
            // send task.
            RunOnUiThread(() => {
                SnackMessage(message, true, "Close", null);
            });
        }
    }
}
