using System;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Common;
using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Display;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Base of every screen. OnCreate sets the layout, the shared preferences, the loader, the token
    /// listener and the stored user, then hands the toolbar views (toolbar_layout, when the layout
    /// includes it) to the virtual button methods that screens override.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity
    {
        protected abstract int LayoutResource { get; }

        public Loader Loader { get; private set; }
        public TokenListener TokenListener { get; private set; }
        /// <summary>
        /// Payload of the token stored when the screen was created; null before any login.
        /// </summary>
        public JWT UserInfo { get; private set; }
        public string VersionName { get; private set; }

        public ImageLoader imageLoader;
        public DisplayImageOptions ImageLoaderOptions;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(LayoutResource);

            VersionName = PackageManager.GetPackageInfo(PackageName, 0).VersionName;
            // The constructor makes this the instance every static preferences helper reads.
            new AppPreferences(this);
            // After SetContentView, because the loader adds its overlay to the content.
            Loader = new Loader(this);
            TokenListener = new TokenListener { PackageName = PackageName, VersionName = VersionName };
            UserInfo = GetUserInfo();

            BackButton(true);
            SkipButton(false);
            SecondaryButton(false);
        }

        /// <summary>
        /// Decodes the stored token again on every call; null when no token is stored.
        /// </summary>
        public JWT GetUserInfo()
        {
            if (!LoginPreferences.IsLogged())
                return null;
            return new BaseTokenViewModel().GetPayloadObject<JWT>(TokenListener.TokenData.access_token);
        }

        public string GetProfileImage()
        {
            return LoginPreferences.GetProfileImageURL();
        }

        /// <summary>
        /// longDuration keeps the message on screen longer; with actionText the bar shows a button
        /// that runs action (if any) and closes the bar.
        /// </summary>
        public void SnackMessage(string message, bool longDuration = false, string actionText = null, Action action = null)
        {
            var snackbar = Snackbar.Make(FindViewById<View>(Android.Resource.Id.Content), message, longDuration ? Snackbar.LengthLong : Snackbar.LengthShort);
            if (actionText != null)
                snackbar.SetAction(actionText, v => action?.Invoke());
            snackbar.Show();
        }

        public void ToolbarTitle(string title)
        {
            var titleTextView = FindViewById<TextView>(Resource.Id.ToolbarTitleTextView);
            if (titleTextView != null)
                titleTextView.Text = title;
        }

        /// <summary>
        /// Toolbar back. Screens started for a result end with Result.Canceled unless they override it.
        /// </summary>
        public virtual void Back(object sender, EventArgs e)
        {
            Finish();
        }

        public void BackButton(bool enabled)
        {
            var backCardView = FindViewById<CardView>(Resource.Id.ToolbarBackCardView);
            if (backCardView != null)
                BackButton(enabled, backCardView, true);
        }

        /// <summary>
        /// addEvent hooks Back to the card once, however often this is called.
        /// </summary>
        public virtual void BackButton(bool enabled, CardView BackButtonCardView, bool addEvent)
        {
            BackButtonCardView.Visibility = enabled ? ViewStates.Visible : ViewStates.Invisible;
            if (addEvent)
            {
                BackButtonCardView.Click -= Back;
                BackButtonCardView.Click += Back;
            }
        }

        public void SkipButton(bool enabled)
        {
            var skipTextView = FindViewById<TextView>(Resource.Id.ToolbarSkipTextView);
            if (skipTextView != null)
                SkipButton(enabled, skipTextView);
        }

        /// <summary>
        /// Shows or hides the toolbar's text button; screens give it its text and its click.
        /// </summary>
        public virtual void SkipButton(bool enabled, TextView SkipTextView = null)
        {
            SkipTextView.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
        }

        public void SecondaryButton(bool enabled)
        {
            var secondaryCardView = FindViewById<CardView>(Resource.Id.ToolbarSecondaryCardView);
            if (secondaryCardView != null)
                SecondaryButton(enabled, secondaryCardView, FindViewById<ImageView>(Resource.Id.ToolbarSecondaryImageView));
        }

        /// <summary>
        /// Shows or hides the toolbar's image button; a non-zero ImageResource replaces its image.
        /// </summary>
        public virtual void SecondaryButton(bool enabled, CardView SecondaryCardView, ImageView SecondaryImageView, int ImageResource = 0)
        {
            SecondaryCardView.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone;
            if (ImageResource != 0)
                SecondaryImageView.SetImageResource(ImageResource);
        }

        /// <summary>
        /// Sets imageLoader (initialised once per process) and rebuilds ImageLoaderOptions:
        /// ResourcePhoto stands in while loading and for a missing or failed image, and CircleImage
        /// draws the image as a circle.
        /// </summary>
        public void InitImageLoader(bool CircleImage = false, int ResourcePhoto = Resource.Drawable.default_avatar)
        {
            imageLoader = ImageLoader.Instance;
            if (!imageLoader.IsInited)
                imageLoader.Init(ImageLoaderConfiguration.CreateDefault(ApplicationContext));

            var builder = new DisplayImageOptions.Builder()
                .ShowImageOnLoading(ResourcePhoto)
                .ShowImageForEmptyUri(ResourcePhoto)
                .ShowImageOnFail(ResourcePhoto);
            if (CircleImage)
                builder.Displayer(new CircleBitmapDisplayer());
            ImageLoaderOptions = builder.Build();
        }

        public void HideKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        public void ShowKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
        }
    }
}
