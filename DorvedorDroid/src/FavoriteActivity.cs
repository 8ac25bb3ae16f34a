/*
 * Loads the user's favourites once, in OnCreate, and lists them through FavoritesAdapter, or shows
 * the empty view when there are none. Tapping a row returns that favourite's property id as
 * PROPERTY_ID with Result.Ok and closes the activity. This lets an activity that started it for
 * result use it as a property picker.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;

namespace Dorvedor.Droid
{
    [Activity(Label = "FavoriteActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FavoriteActivity : BaseActivity, FavoriteViewModel.IViewListener
    {
        RecyclerView recyclerView; 
        FavoritesAdapter adapter { set; get; }
        FavoriteViewModel ViewModel { set; get; }

        protected override int LayoutResource => Resource.Layout.activity_favorite;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ToolbarTitle("Favourites");

            ViewModel = new FavoriteViewModel(this)
            {
                TokenListener = this.TokenListener
            };

            // Items are loaded only here, so the list is not refreshed when the user returns to
            // this screen.
            Loader.Show();
            await ViewModel.ExecuteLoadItemsCommand();
            Loader.Hide();

            recyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);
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
                recyclerView.SetAdapter(adapter = new FavoritesAdapter(this, ViewModel));
                recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));
                adapter.ItemClick += Adapter_ItemClick;
            }
        }

        /// <summary>
        /// e.Position comes from the view holder's AdapterPosition and indexes ViewModel.Items
        /// directly.
        /// </summary>
        void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            var item = ViewModel.Items[e.Position];

            var ReturnIntent = new Intent();

            ReturnIntent.PutExtra("PROPERTY_ID", item.PropertyInfo.ID);
            SetResult(Result.Ok, ReturnIntent);
            Finish();
        }

        /// <summary>
        /// The add and remove callbacks are empty. Only OnFail reacts, by showing the message in a
        /// snackbar.
        /// </summary>
        public void OnAddFail()
        {
        }

        public void OnAddSuccess(FavoriteItem item)
        {
        }

        public void OnRemoveFail()
        {
        }

        public void OnRemoveSuccess(FavoriteItem item)
        {
        }

        public void OnSuccess()
        {
        }

        public void OnFail(string message)
        {
            SnackMessage(message, true, "Close");
        }
    }
}
