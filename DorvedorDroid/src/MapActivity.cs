/*
 * Shows property listings as pins on a map, with a right-hand drawer for profile, applications,
 * favourites, sharing, terms and logout. OnCreate builds the map fragment, asks for location
 * permission and starts background loads of properties and favourites; OnSuccess then draws one
 * pin per property into MarkersDic, keyed by property ID. Tapping a pin finds its item through the
 * pin's tag, stores it in CurrentPropertyItem and fades in a three-tab panel whose fragments are
 * given this activity. The favourite icons in that panel switch at once, and the favourite
 * listener callbacks switch them back on failure and keep SharedObjects.Favorites in step. Tapping
 * the map itself draws a 5 km circle and enlarges the pins inside it, and guests get a signup
 * prompt instead of the member-only screens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Animation;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using Dorvedor.Models;
using Dorvedor.Droid.Helpers;
using Plugin.CurrentActivity;
using Android.Gms.Maps;
using Android.Gms.Common;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.Gms.Location;
using Xamarin.Essentials;
using System.Collections;
using Org.Json;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Portrait only; the search card width animation and the map layout are set up for this single
    /// orientation.
    /// </summary>
    [Activity(Label = "MapActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MapActivity : BaseActivity, IOnMapReadyCallback, PropertiesViewModel.IViewListener, FavoriteViewModel.IViewListener
    {
        /// <summary>
        /// Override that gives BaseActivity the map layout resource; the FindViewById calls after
        /// base.OnCreate look up views by id.
        /// </summary>
        protected override int LayoutResource
        {
            get { return Resource.Layout.map_layout; }
        }
        /// <summary>
        /// Request codes for StartActivityForResult; OnActivityResult tells the two returning
        /// screens apart with them.
        /// </summary>
        public static int INTENT_SEARCH_FILTER_ACTIVITY = 1005;
        public static int INTENT_FAVORITE_ACTIVITY = 1008;

        #region Variables
        /// <summary>
        /// Set only in OnMapReady, which GetMapAsync calls back later, so map calls are valid only
        /// after that callback.
        /// </summary>
        private GoogleMap Map { get; set; }
        CardView MyLocationCardView { get; set; }
        /// <summary>
        /// Supplies the cached last-known position for the fast path of GetLastLocationFromDevice.
        /// </summary>
        FusedLocationProviderClient fusedLocationProviderClient;
        /// <summary>
        /// The single pin for the user's own position; AddMarker moves this pin instead of adding a
        /// second one.
        /// </summary>
        Marker MyLocationMarker { get; set; }
        /// <summary>
        /// Pin and circle made by a map tap; they are created and removed together.
        /// </summary>
        Marker CustomLocationMarker { get; set; }
        Circle MapCircle { get; set; }
        CardView UserImageCardView { get; set; }
        CardView SearchCardView { get; set; }
        CardView InboxCardView { get; set; }

        /// <summary>
        /// Collapsed width of the search card, read from its layout params before any animation
        /// changes them; the click handler compares against it to tell whether the card is open.
        /// </summary>
        int SearchOriginalWidth { get; set; }
        /// <summary>
        /// Request code for the location permission prompt, checked in OnRequestPermissionsResult.
        /// </summary>
        private const int PERMISSION_REQUEST = 0;

        DrawerLayout drawerLayout;
        PropertiesViewModel PropertiesViewModel { get; set; }
        /// <summary>
        /// Property ID to pin. Each property gets one pin, and reloads reuse it by switching its
        /// visibility rather than adding another.
        /// </summary>
        public Dictionary<string, Marker> MarkersDic { get; set; }

        CardView PropertyInfoCardView;
        RelativeLayout PropertyInfoRelativeLayout;
        /// <summary>
        /// Animation set field; no code in this activity assigns it.
        /// </summary>
        AnimationSet Animation;
        #endregion

        /// <summary>
        /// The signup action calls Logout, which clears the stored login and finishes this activity
        /// with an Ok result.
        /// </summary>
        public void PleaseSignup()
        {
            SnackMessage("Signup to continue", true, "Signup", () =>
            {
                Logout();
            });
        }

        /// <summary>
        /// Order matters: base.OnCreate runs first, and MyLocationCardView and UserImageCardView
        /// are looked up before MapConfig and DrawerLayoutConfig attach click handlers to them.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            MyLocationCardView = FindViewById<CardView>(Resource.Id.MyLocationCardView);
            fusedLocationProviderClient = LocationServices.GetFusedLocationProviderClient(this);
            UserImageCardView = FindViewById<CardView>(Resource.Id.UserImageCardView);
            var serverInfo = URLPreferences.GetCurrentURL();
            PropertiesViewModel = new PropertiesViewModel(this) { TokenListener = TokenListener };
            // Guest access is decided by the literal role "guest"; any other role counts as a
            // member.
            Guest = UserInfo.rol == "guest";
            // Clears shared filters so none are carried into this screen; OnActivityResult later
            // passes SharedObjects.ActiveFilters to FilterProperties.
            SharedObjects.ActiveFilters = null;
            MapConfig();
            DrawerLayoutConfig();
            SearchConfig();
            FindViewById<TextView>(Resource.Id.APPVersionTextView).Text = "v" + VersionName;
            // The profile card and the profile text share one handler, so both apply the same
            // guest check.
            FindViewById<CardView>(Resource.Id.ProfileCardView).Click += MapActivity_Click;
            FindViewById<TextView>(Resource.Id.ProfileTextView).Click += MapActivity_Click;
            FindViewById<CardView>(Resource.Id.VisitedCardView).Click += (e, s) =>
            {
                if (Guest)
                {
                    PleaseSignup();
                    return;
                }
                var intent = new Intent(this, typeof(ApplicationsActivity));
                // ClearTask with NewTask starts the applications screen in a fresh task, so this
                // map activity leaves the back stack.
                intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                StartActivity(intent);
            };
            FindViewById<TextView>(Resource.Id.FavoriteTextView).Click += (e, s) =>
            {
                if (Guest)
                {
                    PleaseSignup();
                    return;
                }
                // An Ok result from the favourites screen carries PROPERTY_ID, which
                // OnActivityResult hands to FavoriteClicked.
                StartActivityForResult(new Intent(this, typeof(FavoriteActivity)), INTENT_FAVORITE_ACTIVITY);
            };

            FindViewById<TextView>(Resource.Id.LogoutTextView).Click += (e, s) =>
            {
                // Logout runs only on confirmation; the null argument means the cancel choice does
                // nothing.
                DialogHelper.Confirmation(this, "Are you sure you want to log out?", () =>
                {
                    Logout();
                }, null);
            };

            FavoriteConfig();

            // Loads properties off the UI thread. The dictionary is created in the same task
            // before the load starts, so it exists by the time OnSuccess runs LoadMarkers.
            Task.Run(async () =>
            {
                MarkersDic = new Dictionary<string, Marker>();
                await PropertiesViewModel.ExecuteLoadItemsCommand();
            });

            PropertyInfoConfig();
            AnimationConfig();

            // Opens the system share sheet with a fixed link, text and title.
            FindViewById<TextView>(Resource.Id.ShareTextView).Click += async (e, s) =>
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = "http://app.example/",
                    Text = "Try Dorvedor app",
                    Title = "Share Dorvedor"
                });
            };

            FindViewById<TextView>(Resource.Id.TermsAndConditionsTextView).Click += (e, s) =>
            {
                StartActivity(new Intent(this, typeof(TermsAndConditionsActivity)));
            };
        }

        /// <summary>
        /// True when the stored role is "guest"; checked before each member-only action.
        /// </summary>
        public Boolean Guest;

        /// <summary>
        /// Clears saved login data, then reports Ok to the calling activity before finishing.
        /// </summary>
        void Logout()
        {
            LoginPreferences.Clear();
            SetResult(Result.Ok);
            Finish();
        }

        /// <summary>
        /// Loads the user's favourites into SharedObjects.Favorites in the background and wires the
        /// two heart icons of the property panel. ShowPropertyInfo reads that shared list to choose
        /// which icon to show.
        /// </summary>
        private void FavoriteConfig()
        {
            FavoriteViewModel favoriteViewModel = new FavoriteViewModel(this) { TokenListener = TokenListener };
            Task.Run(async () =>
            {
                await favoriteViewModel.ExecuteLoadItemsCommand();
                SharedObjects.Favorites = favoriteViewModel.Items.ToList();
            });

            ImageView FavoriteDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteDetailsImageView);
            ImageView FavoriteCompletedDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteCompletedDetailsImageView);

            // Adding switches the icon at once; OnAddFail switches it back if the server call
            // fails.
            FavoriteDetailsImageView.Click += (e, s) =>
            {
                if (Guest)
                {
                    PleaseSignup();
                    return;
                }
                // The call is not awaited; its outcome arrives through the
                // FavoriteViewModel.IViewListener methods below.
                Task.Run(async () => { await favoriteViewModel.AddFavorite(CurrentPropertyItem); });
                SetFavoriteEnable();
            };

            FavoriteCompletedDetailsImageView.Click += (e, s) =>
            {
                // The favourite entry is found by matching its property ID with the item shown in
                // the panel.
                Task.Run(async () => { await favoriteViewModel.RemoveFavorite(SharedObjects.Favorites.Where(f => f.PropertyInfo.ID == CurrentPropertyItem.ID).FirstOrDefault()); });
                SetFavoriteDisabled();
            };
        }
        #region Favorite Events
        /// <summary>
        /// Reverts the icon that the add click switched ahead of the result.
        /// </summary>
        void FavoriteViewModel.IViewListener.OnAddFail()
        {
            SetFavoriteDisabled();
            SnackMessage("Favourite could not be added", true, "Close");
        }

        /// <summary>
        /// Adding the returned item to the shared list lets later panel openings and removals find
        /// it by property ID.
        /// </summary>
        void FavoriteViewModel.IViewListener.OnAddSuccess(FavoriteItem item)
        {
            SharedObjects.Favorites.Add(item);
            SnackMessage("Favourite added", true, "Close");
        }

        /// <summary>
        /// Reverts the icon that the remove click switched ahead of the result.
        /// </summary>
        void FavoriteViewModel.IViewListener.OnRemoveFail()
        {
            SetFavoriteEnable();
            SnackMessage("Favourite could not be removed", true, "Close");
        }

        /// <summary>
        /// Removing the item from the shared list makes the add icon appear the next time this
        /// property's panel opens.
        /// </summary>
        void FavoriteViewModel.IViewListener.OnRemoveSuccess(FavoriteItem item)
        {
            SharedObjects.Favorites.Remove(item);
            SnackMessage("Favourite removed", true, "Close");
        }
        #endregion

        /// <summary>
        /// Shows the completed icon and hides the add icon. It posts to the UI thread, so it can be
        /// called from the listener callbacks as well as from click handlers.
        /// </summary>
        void SetFavoriteEnable()
        {
            RunOnUiThread(() =>
            {
                ImageView FavoriteDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteDetailsImageView);
                ImageView FavoriteCompletedDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteCompletedDetailsImageView);
                FavoriteCompletedDetailsImageView.Visibility = ViewStates.Visible;
                FavoriteDetailsImageView.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Reverse of SetFavoriteEnable: shows the add icon and hides the completed one, also on
        /// the UI thread.
        /// </summary>
        void SetFavoriteDisabled()
        {
            RunOnUiThread(() =>
            {
                ImageView FavoriteDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteDetailsImageView);
                ImageView FavoriteCompletedDetailsImageView = FindViewById<ImageView>(Resource.Id.FavoriteCompletedDetailsImageView);
                FavoriteCompletedDetailsImageView.Visibility = ViewStates.Gone;
                FavoriteDetailsImageView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Property shown in the panel; set in ShowPropertyInfo and read by the favourite click
        /// handlers.
        /// </summary>
        public PropertyItem CurrentPropertyItem;

        /// <summary>
        /// Wires the property panel: its close actions and a three-tab pager that does not swipe,
        /// with a fade transform and a visibility notice on page change.
        /// </summary>
        private void PropertyInfoConfig()
        {
            PropertyInfoCardView = FindViewById<CardView>(Resource.Id.PropertyInfoCardView);
            PropertyInfoRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.PropertyInfoRelativeLayout);
           
            CardView BackCardView = FindViewById<CardView>(Resource.Id.BackCardView);
            
            BackCardView.Click += (e, s) =>
            {
                HidePropertyInfo();
            };
            
            // Tapping the panel's own background also closes it.
            PropertyInfoRelativeLayout.Click += (e, s) =>
            {
                if (PropertyInfoRelativeLayout.Visibility == ViewStates.Visible)
                    HidePropertyInfo();
            };

            // The number of titles sets the adapter's Count, so this array must stay in step with
            // the three cases in GetItem.
            string[] tabsName = { "Info card", "Details", " Contact " };
            tabsAdapter = new PropertyTabsAdapter(this, SupportFragmentManager, tabsName);
            pager = FindViewById<NonSwipeViewPager>(Resource.Id.pager);
            var tabs = FindViewById<TabLayout>(Resource.Id.titles);

            pager.Adapter = tabsAdapter;
            tabs.SetupWithViewPager(pager);

            // A limit of 3 keeps all three pages alive, so ReloadFragments can find each one by
            // its tag.
            pager.OffscreenPageLimit = 3; 

            var transformer = new FadePagerTransformer();
            // The true argument draws pages in reverse order while FadePagerTransformer animates
            // them.
            pager.SetPageTransformer(true, transformer);

            // InstantiateItem hands back the pager's existing fragment for that position, which is
            // told it became visible when it implements IFragmentVisible.
            pager.PageSelected += (object sender, ViewPager.PageSelectedEventArgs args) =>
            {
                var f = tabsAdapter.InstantiateItem(pager, args.Position) as IFragmentVisible;
                if (f != null)
                {
                    f.BecameVisible();
                }
            };
        }

        PropertyTabsAdapter tabsAdapter;
        NonSwipeViewPager pager;

        /// <summary>
        /// Pager adapter for the property panel: position 0 is the info card, 1 the details and 2
        /// the contact tab, each built with the activity passed in.
        /// </summary>
        public class PropertyTabsAdapter : FragmentPagerAdapter
        {
            private string[] titles;
            MapActivity activity;
            List<Android.Support.V4.App.Fragment> fragments;

            public PropertyTabsAdapter(MapActivity _activity, Android.Support.V4.App.FragmentManager fm, string[] tabsName) : base(fm)
            {
                this.titles = tabsName;
                this.activity = _activity;
            }

            /// <summary>
            /// Three with the titles set in PropertyInfoConfig.
            /// </summary>
            public override int Count { get { return titles.Length; } }

            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
            {
                return new Java.Lang.String(titles[position]);
            }

            /// <summary>
            /// FragmentPagerAdapter calls this only when no fragment is stored under the position's
            /// tag. It builds all three fragments, returns the one at position and returns null
            /// past 2. It also leaves fragments non-null, which ReloadFragments uses as its sign
            /// that pages exist.
            /// </summary>
            public override Android.Support.V4.App.Fragment GetItem(int position)
            {
                fragments = new List<Android.Support.V4.App.Fragment>();
                fragments.Add(PropertyInfoFragment.NewInstance(activity));
                fragments.Add(PropertyDetailsFragment.NewInstance(activity));
                fragments.Add(PropertyContactFragment.NewInstance(activity));
                switch (position)
                {
                    case 0:
                        return fragments[0];
                    case 1:
                        return fragments[1];
                    case 2:
                        return fragments[2];
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Builds the tag that FragmentPagerAdapter gives its fragments, "android:switcher:"
            /// plus the pager id and the item id (the position by default); for a pager id of 7 and
            /// position 1 it gives "android:switcher:7:1".
            /// </summary>
            private static string makeFragmentName(int viewId, long id)
            {
                return "android:switcher:" + viewId.ToString() + ":" + id.ToString();
            }

            /// <summary>
            /// Clears the image memory cache, then detaches and reattaches each of the three
            /// fragments so their views are rebuilt for the new CurrentPropertyItem. Before GetItem
            /// has run, fragments is null and nothing happens.
            /// </summary>
            public void ReloadFragments()
            {
                activity.imageLoader.ClearMemoryCache();

                if (fragments != null && fragments.Count > 0)
                {
                    var item_0 = activity.SupportFragmentManager.FindFragmentByTag(makeFragmentName(Resource.Id.pager, 0));
                    item_0.FragmentManager.BeginTransaction().Detach(item_0).Attach(item_0).Commit();
                    var item_1 = activity.SupportFragmentManager.FindFragmentByTag(makeFragmentName(Resource.Id.pager, 1));
                    item_1.FragmentManager.BeginTransaction().Detach(item_1).Attach(item_1).Commit();
                    var item_2 = activity.SupportFragmentManager.FindFragmentByTag(makeFragmentName(Resource.Id.pager, 2));
                    item_2.FragmentManager.BeginTransaction().Detach(item_2).Attach(item_2).Commit();
                }
            }

            /// <summary>
            /// Returning PositionNone marks every page as changed whenever the adapter is notified,
            /// so the pager rebuilds them.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object frag)
            {
                return PositionNone;
            }
        }

        #region PropertyInfo
        /// <summary>
        /// Fades the panel in over 300 ms, then sets CurrentPropertyItem before ReloadFragments so
        /// the rebuilt tabs see the new item. It picks the heart icon from SharedObjects.Favorites
        /// by property ID and returns to the first tab.
        /// </summary>
        private void ShowPropertyInfo(PropertyItem info)
        {
            RunOnUiThread(() =>
            {
                // imageLoader must exist before ReloadFragments clears its memory cache.
                InitImageLoader(false);
                AlphaAnimation animation = new AlphaAnimation(0.0f, 1.0f);
                animation.Duration = 300;
                PropertyInfoRelativeLayout.StartAnimation(animation);
                PropertyInfoRelativeLayout.Visibility = ViewStates.Visible;
                CurrentPropertyItem = info;

                tabsAdapter.ReloadFragments();

                var itemfav = SharedObjects.Favorites.Where(e => e.PropertyInfo.ID == info.ID).FirstOrDefault();
                if (itemfav != null)
                {
                    SetFavoriteEnable();
                }
                else
                {
                    SetFavoriteDisabled();
                }

                // Each opening starts on the info card tab, whichever tab was shown last time.
                pager.CurrentItem = 0;
            });
        }

        /// <summary>
        /// Fades the panel out over 300 ms and sets it to Gone, on the UI thread.
        /// </summary>
        public void HidePropertyInfo()
        {
            RunOnUiThread(() =>
            {
                AlphaAnimation animation = new AlphaAnimation(1.0f, 0.0f);
                animation.Duration = 300;
                PropertyInfoRelativeLayout.StartAnimation(animation);
                PropertyInfoRelativeLayout.Visibility = ViewStates.Gone;
            });
        }
        #endregion
        /// <summary>
        /// Builds a 1000 ms decelerating fade-in and a 1000 ms accelerating fade-out; the
        /// fade-out's start offset of 1000 ms would let a fade-in finish first.
        /// </summary>
        void AnimationConfig()
        {
            Animation fadeIn = new AlphaAnimation(0.0f, 1.0f);
            fadeIn.Interpolator = new DecelerateInterpolator();
            fadeIn.Duration = 1000;

            Animation fadeOut = new AlphaAnimation(1.0f, 0.0f);
            fadeOut.Interpolator = new AccelerateInterpolator();
            fadeOut.StartOffset = 1000;
            fadeOut.Duration = 1000;
        }

        /// <summary>
        /// Sets up the search card that opens and closes with a width animation, the geocoding
        /// search on the editor action, and the filter button.
        /// </summary>
        void SearchConfig()
        {
            SearchCardView = FindViewById<CardView>(Resource.Id.SearchCardView);

            // Read once, before any animation sets an explicit width.
            SearchOriginalWidth = SearchCardView.LayoutParameters.Width;
            EditText SearchEditText = FindViewById<EditText>(Resource.Id.SearchEditText);

            SearchEditText.EditorAction += SearchEditText_EditorAction;

            // If the card is wider than its collapsed width it is open, so it shrinks back, hides
            // the text and the keyboard; otherwise it grows to its measured content width and
            // shows the keyboard.
            SearchCardView.Click += (e, s) =>
            {
                int cur_width = SearchCardView.Width;
                // Measures the card's content width to use as the target when opening.
                SearchCardView.Measure(WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
                int width = SearchCardView.MeasuredWidth;
                // Pins the layout width to the current on-screen width so the animation starts
                // from where the card is.
                SearchCardView.LayoutParameters.Width = cur_width;
                if (SearchOriginalWidth < SearchCardView.Width)
                {
                    width = SearchOriginalWidth;
                    SearchEditText.Visibility = ViewStates.Invisible;
                    HideKeyboard(SearchEditText);
                }
                else
                {
                    SearchEditText.Visibility = ViewStates.Visible;
                    SearchEditText.RequestFocus();
                    ShowKeyboard(SearchEditText);
                }
                // Animates from the current width to the target over 700 ms. Overshoot tension 1
                // makes the width pass the target slightly before it settles.
                ValueAnimator widthAnimator = ValueAnimator.OfInt(SearchCardView.Width, width);
                widthAnimator.SetDuration(700);
                widthAnimator.SetInterpolator(new OvershootInterpolator(1));
                widthAnimator.Update += (sender, e) =>
                {
                    SearchCardView.LayoutParameters.Width = (int)e.Animation.AnimatedValue;
                    SearchCardView.RequestLayout();
                };
                widthAnimator.Start();
            };

            CardView FilterCardView = FindViewById<CardView>(Resource.Id.FilterCardView);
            // Opens the filter screen for a result; an Ok result makes OnActivityResult apply
            // SharedObjects.ActiveFilters.
            FilterCardView.Click += (e, s) =>
            {
                var intent = new Intent(this, typeof(SearchFilterActivity));
                StartActivityForResult(intent, INTENT_SEARCH_FILTER_ACTIVITY);
            };
        }

        /// <summary>
        /// Adds the map fragment without zoom buttons, asks for the map, requests location
        /// permission and wires the my-location button.
        /// </summary>
        void MapConfig()
        {
            GoogleMapOptions mapOptions = new GoogleMapOptions()
                .InvokeZoomControlsEnabled(false);
            SupportMapFragment mapFragment = SupportMapFragment.NewInstance(mapOptions);
            SupportFragmentManager.BeginTransaction().Add(Resource.Id.map, mapFragment, "map_fragment").Commit();
            // Forces the add to finish now, before GetMapAsync is called on the fragment.
            SupportFragmentManager.ExecutePendingTransactions();
            // OnMapReady receives the map later; Map stays null until then.
            mapFragment.GetMapAsync(this);

            // The answer arrives in OnRequestPermissionsResult, which then fetches the position.
            PermissionHelper.PermissionsRequest(this, PermissionHelper.LocationPermissions, PERMISSION_REQUEST);

            MyLocationCardView.Click += async (e, s) =>
            {
                // The button uses the cached fast position and centres the camera on it at zoom
                // 15.
                await GetLastLocationFromDevice(true, true);
            };
        }
        #region DrawerLayout
        /// <summary>
        /// Sets up the right-hand drawer opened from the user image. The transparent scrim leaves
        /// the map undimmed while the drawer is open.
        /// </summary>
        void DrawerLayoutConfig()
        {
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            NavigationView navigationView = FindViewById<NavigationView>(Resource.Id.navigationView);
            setupDrawerContent(navigationView);

            drawerLayout.SetScrimColor(Color.Transparent);

            UserImageCardView.Click += (e, s) =>
            {
                drawerLayout.OpenDrawer((int)GravityFlags.Right);
            };
        }

        #endregion

        #region Events
        /// <summary>
        /// Handles the two result screens; any non-Ok result, such as backing out, is ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (requestCode == INTENT_SEARCH_FILTER_ACTIVITY && resultCode == Result.Ok)
            {
                PropertiesViewModel.FilterProperties(SharedObjects.ActiveFilters);
            }

            if (requestCode == INTENT_FAVORITE_ACTIVITY && resultCode == Result.Ok)
            {
                // The favourites screen returns the chosen property's ID under PROPERTY_ID.
                var id = data.GetStringExtra("PROPERTY_ID");
                FavoriteClicked(id);
            }
        }
        /// <summary>
        /// Property listener success; redraws pins from the view model's Items.
        /// </summary>
        public void OnSuccess()
        {
            LoadMarkers();
        }

        /// <summary>
        /// Load failures show nothing to the user.
        /// </summary>
        public void OnFail(string message)
        {
        }
        #endregion

        /// <summary>
        /// Refreshes the profile on every resume, not only when the activity is created.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            SetProfile();
        }

        /// <summary>
        /// Shows the profile image in two image views and the full name as name, a space, then
        /// surname.
        /// </summary>
        void SetProfile()
        {
            var UserInfo = GetUserInfo();
            InitImageLoader(true);
            ImageView UserImageView = FindViewById<ImageView>(Resource.Id.UserImageView);
            imageLoader.DisplayImage(GetProfileImage(), UserImageView, ImageLoaderOptions);
            ImageView UserImageViewImageView = FindViewById<ImageView>(Resource.Id.UserImageViewImageView);
            imageLoader.DisplayImage(GetProfileImage(), UserImageViewImageView,
                ImageLoaderOptions);
            TextView FullnameTextView = FindViewById<TextView>(Resource.Id.ProfileNameTextView);
            FullnameTextView.Text = UserInfo.name + " " + UserInfo.surname;
        }

        /// <summary>
        /// The search text is geocoded to a point. Up to 4 addresses near that point then set the
        /// area the camera fits. Any exception ends the search with the not-found message.
        /// </summary>
        private async void SearchEditText_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            EditText SearchEditText = FindViewById<EditText>(Resource.Id.SearchEditText);
            HideKeyboard(SearchEditText);
            string location = SearchEditText.Text;
            try
            {
                IEnumerable<Xamarin.Essentials.Location> locations =
                await Geocoding.GetLocationsAsync(location);
                // The null-conditional guards a null result; an empty result also leaves
                // firstLocation null and shows the not-found message.
                Xamarin.Essentials.Location firstLocation = locations?.FirstOrDefault();

                if (firstLocation != null)
                {
                    Geocoder geo = new Geocoder(this);
                    // The Android Geocoder call blocks, so it runs on the thread pool; it asks for
                    // at most 4 addresses near the first match.
                    IList<Android.Locations.Address> addresses = await Task.Run(() => geo.GetFromLocation(firstLocation.Latitude, firstLocation.Longitude, 4));
                    LatLngBounds.Builder builder = new LatLngBounds.Builder();

                    foreach (var address in addresses)
                    {
                        builder.Include(new LatLng(address.Latitude, address.Longitude));
                    }
                    // With no addresses, Build throws because no point was included, and the catch
                    // below turns that into the not-found message.
                    LatLngBounds bounds = builder.Build();
                    // The bounds are fitted into the map's own size, with 5 px padding.
                    Map.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 5));
                }
                else
                {
                    SnackMessage("Not found", true, "Close");
                }
            }
            catch (Exception)
            {
                SnackMessage("Not found", true, "Close");
            }
        }

        /// <summary>
        /// Same width step as the lambda in SearchConfig: writes the animated width and requests a
        /// layout pass.
        /// </summary>
        void WidthAnimator_Update(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            SearchCardView.LayoutParameters.Width = (int)e.Animation.AnimatedValue;
            SearchCardView.RequestLayout();
        }

        /// <summary>
        /// Selecting a drawer item only checks it and closes the drawer; no screen is opened here.
        /// </summary>
        void setupDrawerContent(NavigationView navigationView)
        {
            navigationView.NavigationItemSelected += (object sender, NavigationView.NavigationItemSelectedEventArgs e) =>
            {
                e.MenuItem.SetChecked(true);
                drawerLayout.CloseDrawers();
            };
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (requestCode == PERMISSION_REQUEST)
            {
                // Both of the first two results must be granted; a single result or any denial
                // shows the message instead.
                if (grantResults.Length > 1 && grantResults[0] == Permission.Granted && grantResults[1] == Permission.Granted)
                {
                    // Not awaited; fetches a fresh position and places the location pin without
                    // moving the camera.
                    GetLastLocationFromDevice();
                }
                else
                {
                    SnackMessage("Location not allowed by user", true, "Close");
                }
            }
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Stores the map, wires pin and map taps, and opens at a fixed position with zoom 0, the
        /// widest view.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            Map = googleMap;
            Map.MarkerClick += Map_MarkerClick;

            Map.MapClick += Map_MapClick;

            LatLng position = new LatLng(57.5594688, -97.7006298);
            MoveCamera(position, 0);
        }

        /// <summary>
        /// Each tap replaces the previous circle and tapped-point pin. It zooms to 12 on the point,
        /// draws a 5000 m circle with a transparent fill, and enlarges the pins inside it.
        /// </summary>
        private void Map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            // Only the circle is checked; the pin created with it is removed alongside.
            if (MapCircle != null)
            {
                MapCircle.Remove();
                MapCircle = null;
                CustomLocationMarker.Remove();
                CustomLocationMarker = null;
            }

            LatLng position = e.Point;

            Map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(position, 12));

            var colorAccent = Android.Support.V4.Content.ContextCompat.GetColor(this, Resource.Color.ColorAccentMarkerCircleStroke);
            var strokeColor = new Android.Graphics.Color(colorAccent);
            MapCircle = Map.AddCircle(new CircleOptions()
                .InvokeCenter(position)
                .InvokeRadius(5000d)
                .InvokeStrokeColor((int)strokeColor)
                .InvokeStrokeWidth(4)
                .InvokeFillColor((int)Color.Transparent));

            Bitmap _imagenFromDraw = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.MapPinAttributes);
            // The tapped-point pin uses the same 30 dp size as the normal pins.
            Bitmap resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(30, this), Functions.ConvertDpToPixel(30, this), false);
            BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(resized);


            MarkerOptions markerOpt = new MarkerOptions();
            markerOpt.SetPosition(position);
            // This title is how GoToMarkerProperties tells the tapped-point pin apart from
            // property pins.
            markerOpt.SetTitle("custom_marker");
            markerOpt.SetIcon(icon);

            CustomLocationMarker = Map.AddMarker(markerOpt);

            ResizeMarker(position);
        }

        /// <summary>
        /// For each pin, DistanceBetween writes the distance in metres to dist[0]. A pin inside the
        /// circle's radius gets a 50 dp icon and any other a 30 dp one; with the 5000 m radius, a
        /// pin 4200 m away grows to 50 dp and one 6000 m away stays at 30 dp. MapCircle must exist
        /// before this runs.
        /// </summary>
        void ResizeMarker(LatLng point)
        {
            foreach (var item in MarkersDic)
            {
                float[] dist = new float[2];
                Android.Locations.Location.DistanceBetween(point.Latitude, point.Longitude, item.Value.Position.Latitude, item.Value.Position.Longitude, dist);
                var meterDistance = dist[0];

                // A pin's title is its property ID, so the seen flag is looked up by title.
                var drawableId = LoginPreferences.GetPropertySeen(item.Value.Title) ? Resource.Drawable.MapPinIconVisited : Resource.Drawable.MapPinIcon;
                //Create Marker
                Bitmap _imagenFromDraw = BitmapFactory.DecodeResource(this.Resources, drawableId);
                Bitmap resized;

                if (meterDistance <= MapCircle.Radius)
                    resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(50, this), Functions.ConvertDpToPixel(50, this), false);
                else
                    resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(30, this), Functions.ConvertDpToPixel(30, this), false);
                BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(resized);

                item.Value.SetIcon(icon);
            }
        }
        /// <summary>
        /// Sets every pin back to the 30 dp icon, clearing the enlarged size from a tapped point;
        /// a seen pin keeps the visited icon.
        /// </summary>
        void ResizeMarker()
        {
            foreach (var item in MarkersDic)
            {
                //Create Marker
                var drawableId = LoginPreferences.GetPropertySeen(item.Value.Title) ? Resource.Drawable.MapPinIconVisited : Resource.Drawable.MapPinIcon;
                Bitmap _imagenFromDraw = BitmapFactory.DecodeResource(this.Resources, drawableId);
                Bitmap resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(30, this), Functions.ConvertDpToPixel(30, this), false);
                BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(resized);

                item.Value.SetIcon(icon);
            }
        }

        /// <summary>
        /// Swaps the pin to the 30 dp visited icon and records its title, the property ID, as seen,
        /// so later redraws in LoadMarkers and ResizeMarker keep the visited icon.
        /// </summary>
        void SetSeenProperty(Marker marker)
        {
            //Create Marker
            Bitmap _imagenFromDraw = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.MapPinIconVisited);
            Bitmap resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(30, this), Functions.ConvertDpToPixel(30, this), false);
            BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(resized);
            marker.SetIcon(icon);

            LoginPreferences.SetPropertySeen(marker.Title);
        }

        /// <summary>
        /// With myLocation set, an existing location pin is moved to the location and returned
        /// instead of adding a second one. Every other call adds a new pin. The tag holds the
        /// property ID used to find the item later.
        /// </summary>
        private Marker AddMarker(string title, LatLng location, bool myLocation = false, string tag = "")
        {
            Marker marker = null;
            if ((myLocation && MyLocationMarker == null) || !myLocation)
            {
                var propertyDrawable = LoginPreferences.GetPropertySeen(title) ? Resource.Drawable.MapPinIconVisited : Resource.Drawable.MapPinIcon;
                // The user's location pin always uses its own icon, whatever the seen state of its
                // title.
                var drawable = myLocation ? (Resource.Drawable.MapPinConfigVisited) : propertyDrawable;
                Bitmap _imagenFromDraw = BitmapFactory.DecodeResource(this.Resources, drawable);
                Bitmap resized = Bitmap.CreateScaledBitmap(_imagenFromDraw, Functions.ConvertDpToPixel(30, this), Functions.ConvertDpToPixel(30, this), false);
                BitmapDescriptor icon = BitmapDescriptorFactory.FromBitmap(resized);


                MarkerOptions markerOpt = new MarkerOptions();
                markerOpt.SetPosition(location);
                markerOpt.SetTitle(title);
                markerOpt.SetIcon(icon);

                marker = Map.AddMarker(markerOpt);

                // Property pins get their ID here; the location pin is added with no tag.
                if (!string.IsNullOrEmpty(tag))
                    marker.Tag = tag;
            }
            else if (myLocation && MyLocationMarker != null)
            {
                marker = MyLocationMarker;
                marker.Position = location;
            }

            return marker;
        }

        /// <summary>
        /// Marking the click as handled stops the map's default response of centring the camera and
        /// opening an info window, so GoToMarkerProperties controls both.
        /// </summary>
        void Map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs markerClickEventArgs)
        {
            markerClickEventArgs.Handled = true;

            GoToMarkerProperties(markerClickEventArgs.Marker);
        }

        private void GoToMarkerProperties(Marker marker)
        {
            // Only property pins reach the lookup; their Tag holds the property ID that AddMarker
            // set.
            if (marker.Title != "My location" && marker.Title != "custom_marker")
            {
                var propertyItem = PropertiesViewModel.GetItemById(marker.Tag.ToString());
                ShowPropertyInfo(propertyItem);
            }
            // Tapping the tapped-point pin removes it and its circle and resets pin sizes. Any
            // other pin centres the camera at zoom 15, and a property pin is marked as seen.
            if (marker.Title == "custom_marker")
            {
                if (MapCircle != null && CustomLocationMarker != null)
                {
                    MapCircle.Remove();
                    CustomLocationMarker.Remove();
                    ResizeMarker();
                }
            }
            else
            {
                MoveCamera(marker.Position, 15);
                if (marker.Title != "My location")
                    SetSeenProperty(marker);
            }
        }

        /// <summary>
        /// Builds a camera position from target and zoom only and animates to it.
        /// </summary>
        private void MoveCamera(LatLng location, float zoom = 10)
        {
            CameraPosition.Builder builder = CameraPosition.InvokeBuilder();
            builder.Target(location);
            builder.Zoom(zoom);
            CameraPosition cameraPosition = builder.Build();
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
            Map.AnimateCamera(cameraUpdate);
        }

        /// <summary>
        /// Shared by the profile card and the profile text; guests get the signup prompt instead.
        /// </summary>
        void MapActivity_Click(object sender, EventArgs e)
        {
            if (Guest)
            {
                PleaseSignup();
                return;
            }
            StartActivity(new Intent(this, typeof(ProfileActivity)));
        }

        #region GetLastLocation
        /// <summary>
        /// fast uses the last position cached by the fused provider, when there is one; otherwise
        /// a fresh fix is requested. Without fine location permission nothing happens, and any
        /// failure is swallowed.
        /// </summary>
        private async Task GetLastLocationFromDevice(bool moveCamera = false, bool fast = false)
        {

            // Only fine location is checked.
            bool IsGranted = PermissionHelper.GrantedPermission(this, Android.Manifest.Permission.AccessFineLocation);

            if (IsGranted)
            {
                try
                {
                    Xamarin.Essentials.Location location = null;
                    if (fast)
                    {
                        var lastLocation = await fusedLocationProviderClient.GetLastLocationAsync();
                        // Without a cached position a fresh fix is requested instead.
                        location = lastLocation != null ? new Xamarin.Essentials.Location(lastLocation.Latitude, lastLocation.Longitude) : await Functions.GetLocation();
                    }
                    else
                    {
                        location = await Functions.GetLocation();
                    }
                    
                    if (location != null)
                    {
                        LatLng position = new LatLng(location.Latitude, location.Longitude);
                        // moveCamera false still places or moves the pin; only the camera stays
                        // put.
                        if (moveCamera)
                            MoveCamera(position, 15);
                        // AddMarker returns the existing location pin moved to the new spot, so
                        // reassigning keeps a single pin.
                        MyLocationMarker = AddMarker("My location", position, true);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
        /// <summary>
        /// The ID must match a key in MarkersDic. A favourite whose property is not on the map, or
        /// whose pin the filters hide, gets a message instead.
        /// </summary>
        private void FavoriteClicked(string ID)
        {
            if (MarkersDic.ContainsKey(ID) && MarkersDic[ID].Visible)
            {
                // Closes the right drawer first so the property panel is not covered.
                drawerLayout.CloseDrawer((int)GravityFlags.Right);
                GoToMarkerProperties(MarkersDic[ID]);
            }
            else
            {
                SnackMessage("Property not found", true, "Close");
            }
        }

        /// <summary>
        /// Reads Items, then on the UI thread hides every pin and shows again only those whose
        /// property is in the list, so pins of filtered-out properties stay hidden. A property
        /// without a pin gets one, titled and tagged with its ID.
        /// </summary>
        private void LoadMarkers()
        {
            var list = PropertiesViewModel.Items;

            RunOnUiThread(() =>
            {
                HideAllMarkers();
                foreach (var item in list)
                {
                    try
                    {
                        // A known property reuses its pin instead of adding a duplicate.
                        if (MarkersDic.ContainsKey(item.ID))
                        {
                            MarkersDic[item.ID].Visible = true;
                            continue;
                        }
                        LatLng propertyLocation = new LatLng(item.Location.Latitude, item.Location.Longitude);
                        var marker = AddMarker(item.ID, propertyLocation, tag: item.ID);
                        if (marker != null)
                            MarkersDic.Add(item.ID, marker);
                    }
                    catch (Exception)
                    { }
                }
            });
        }

        /// <summary>
        /// Hides pins without removing them, so LoadMarkers can show the same pins again.
        /// </summary>
        void HideAllMarkers()
        {
            foreach (var item in MarkersDic)
            {
                item.Value.Visible = false;
            }
        }
    }
}
