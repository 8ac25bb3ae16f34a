/*
 * Portrait-only screen that shows the terms and conditions page: OnCreate runs the base setup
 * first, then sets the toolbar title, turns on the back button and loads a fixed page into the
 * layout's web view.
 */
using Android.App;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Common;
using EDMTDevBubbleViewBinding;
using Newtonsoft.Json;
using Dorvedor.Droid;
using Android.Content.PM;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Media;

namespace Dorvedor.Droid
{
    [Activity(Label = "TermsAndConditionsActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class TermsAndConditionsActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.terms_and_conditions;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ToolbarTitle("Terms & conditions");
            BackButton(true);

            // If the layout has no webView, FindViewById returns null and the LoadUrl call below
            // throws.
            var webView = FindViewById<WebView>(Resource.Id.webView);

            // Loads a fixed page over plain HTTP; Android 9 blocks cleartext traffic unless the
            // app's network config allows it.
            webView.LoadUrl("http://rentalapp.example/sterms&conditions.html");
        }
    }
}
