/*
 * Shows the signed-in user's profile as a name and picture header above a vertical list of profile
 * items held in ProfileViewModel.Items. OnCreate builds the view model, adapter and click handlers
 * once, and OnResume reloads the header and the items on every return to the screen. The adapter
 * redraws the list whenever Items raises CollectionChanged, and each row's click reports its
 * current position back to the activity. A row click, or the change-picture text, starts
 * ProfileEditActivity with the chosen item and the whole ProfileInfo serialized as JSON. Load
 * failures reach OnFail and appear as a snackbar.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using System;
using Android.Content.PM;
using Android.Support.V4.Content;
using Newtonsoft.Json;

namespace Dorvedor.Droid
{
    [Activity(Label = "ProfileActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProfileActivity : BaseActivity, ProfileViewModel.IViewListener
    {
        protected override int LayoutResource =>
            Resource.Layout.ProfileView;
        private ProfileViewModel ViewModel { get; set; }
        private ProfileAdapter adapter { get; set; }
        /// <summary>
        /// Read from the COMPLETE_PROFILE intent extra, which defaults to false when absent; its
        /// only use is to show the warning snackbar.
        /// </summary>
        private bool CompleteProfile;
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ToolbarTitle("Profile");
            // The view model must exist before the adapter, because the adapter's constructor
            // subscribes to ViewModel.Items.
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = this.TokenListener
            };
            var recyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.profileRecyclerView);
            recyclerView.HasFixedSize = true;
            // The assignment inside the call stores the adapter in its field before ItemClick is
            // subscribed below.
            recyclerView.SetAdapter(adapter = new ProfileAdapter(this, ViewModel));
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
            var dividerItemDecoration = new DividerItemDecoration(recyclerView.Context, LinearLayoutManager.Vertical);
            var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.divider);
            dividerItemDecoration.SetDrawable(drawable);
            recyclerView.AddItemDecoration(dividerItemDecoration);
            adapter.ItemClick += Adapter_ItemClick;

            var ChangePicTextView = FindViewById<TextView>(Resource.Id.ChangePicTextView);
            ChangePicTextView.Click += ChangePicTextView_Click;

            CompleteProfile = this.Intent.GetBooleanExtra("COMPLETE_PROFILE",false);

            if (CompleteProfile)
            {
                SnackMessage("Before applying you must complete your profile");
            }
        }

        /// <summary>
        /// Runs on every return to this screen, so name, avatar and the item list refresh after an
        /// edit screen closes.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            var userInfo = GetUserInfo();
            // The two parts are joined with one space; a null surname is rendered as an empty
            // string, giving a trailing space.
            FindViewById<TextView>(Resource.Id.NameTextView).Text = $"{userInfo.name} {userInfo.surname}";

            InitImageLoader(true, Resource.Drawable.default_avatar);
            imageLoader.DisplayImage(GetProfileImage(), FindViewById<ImageView>(Resource.Id.profilePic), ImageLoaderOptions);

            // The loader stays up until the item load completes; OnLoadingStart and
            // OnLoadingFinish do nothing here.
            this.Loader.Show();
            // Reloading Items here refreshes the list through the adapter's CollectionChanged
            // handler, not through a direct adapter call.
            await ViewModel.ExecuteLoadItemsCommand();
            this.Loader.Hide();
        }

        private void ChangePicTextView_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(this, typeof(ProfileEditActivity));
            intent.PutExtra("JSON", JsonConvert.SerializeObject(new ProfileItem{ProfileField = ProfileField.Picture}));
            // The edit screen gets both the selected item and the whole profile, which its
            // fragment gets through NewInstance.
            intent.PutExtra("JSON_COMPLETE", JsonConvert.SerializeObject(ViewModel.ProfileInfo));
            StartActivity(intent);
        }

        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            // The position indexes Items directly, so row order must match Items order.
            var item = ViewModel.Items[e.Position];

   

            // Items with ProfileField.None do not open the edit screen.
            if (item.ProfileField != ProfileField.None)
            {
                Intent intent = new Intent(this, typeof(ProfileEditActivity));
                intent.PutExtra("JSON", JsonConvert.SerializeObject(item));
                intent.PutExtra("JSON_COMPLETE", JsonConvert.SerializeObject(ViewModel.ProfileInfo));
                StartActivity(intent);
            }

        }

        public void OnFail(string message)
        {
            // Failures can be reported off the UI thread, so the snackbar is posted to the UI
            // thread.
            this.RunOnUiThread(() =>
            {
                SnackMessage(message);
            });
        }

        public void OnLoadingStart() { }

        public void OnLoadingFinish() { }
    }
    class ProfileAdapter : BaseRecycleViewAdapter
    {
        ProfileViewModel viewModel { get; set; }

        Android.App.Activity activity;
        public ProfileAdapter(Android.App.Activity activity, ProfileViewModel viewModel)
        {
            this.viewModel = viewModel;
            this.activity = activity;
            // The collection may change on a background thread, so the adapter refresh is
            // marshalled to the UI thread.
            this.viewModel.Items.CollectionChanged += (sender, args) =>
            {
                activity.RunOnUiThread(() =>
                {
                    NotifyDataSetChanged();
                });
            };

        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = null;
            // Every row inflates the same layout, whatever the view type.
            int id = Resource.Layout.ProfileRecyclerItem;
            itemView = LayoutInflater.From(parent.Context).Inflate(id, parent, false);
            // The base adapter's OnClick and OnLongClick are passed to the holder, so row clicks
            // flow through the base adapter to ItemClick.
            ProfileViewHolder vh = new ProfileViewHolder(itemView, OnClick, OnLongClick);
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Row position n shows Items[n], the same mapping that Adapter_ItemClick uses.
            ProfileItem item = viewModel.Items[position];
            // Replace the contents of the view with that element
            var holderView = holder as ProfileViewHolder;
            holderView.TitleTextView.Text = item.Title;
            holderView.DescriptionTextView.Text = item.Description;

        }

        /// <summary>
        /// The count is read live from Items, so NotifyDataSetChanged sees the new length after a
        /// reload.
        /// </summary>
        public override int ItemCount => viewModel.Items.Count;
    }

    public class ProfileViewHolder : RecyclerView.ViewHolder
    {
        public TextView TitleTextView { get; set; }
        public TextView DescriptionTextView { get; set; }

        public ProfileViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener,
                            Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            TitleTextView = itemView.FindViewById<TextView>(Resource.Id.titleTextView);
            // The description is written into the view with this id in the ProfileRecyclerItem row
            // layout.
            DescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.DetailClothContentEachResult);
            // AdapterPosition is read at click time, so it reflects the current position after
            // data changes.
            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
        }
    }
}
