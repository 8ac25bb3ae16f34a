/*
 * Builds a full-screen overlay, a 40% black layer with a small pink spinner centred in it, and
 * adds it on top of the activity's content, hidden until Show is called. Show and Hide only switch
 * its visibility and go through the UI thread, so either can be called from background work.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Locations;
using Android.Views;
using Android.Widget;

namespace Dorvedor.Droid
{
    public class Loader
    {
        RelativeLayout relativeLayout;
        Activity activity;
        public Loader(Activity act)
        {
            this.activity = act;
            relativeLayout = new RelativeLayout(activity);
            View darkLayer = new View(activity);
            darkLayer.SetBackgroundColor(Color.Black);
            darkLayer.Alpha = 0.4f;
            RelativeLayout.LayoutParams overlayParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
            relativeLayout.AddView(darkLayer);
            activity.AddContentView(relativeLayout, overlayParams);

            ProgressBar progressBar = new ProgressBar(activity, null, Android.Resource.Attribute.ProgressBarStyleSmallInverse);
            progressBar.IndeterminateDrawable.SetColorFilter(Color.DeepPink, PorterDuff.Mode.SrcIn);
            // 70 by 70 pixels; the two rules centre the spinner within the overlay.
            RelativeLayout.LayoutParams progressParams = new RelativeLayout.LayoutParams(70,70);
            progressParams.AddRule(LayoutRules.CenterHorizontal);
            progressParams.AddRule(LayoutRules.CenterVertical);
            relativeLayout.AddView(progressBar, progressParams);
            relativeLayout.Visibility = Android.Views.ViewStates.Gone;
            // An empty click handler makes the overlay clickable, so while it is visible taps are
            // consumed instead of reaching the views under it.
            relativeLayout.Click += (e, s) =>
            {
            };
        }

        public void Show()
        {
            activity.RunOnUiThread(() =>
            {
                relativeLayout.Visibility = Android.Views.ViewStates.Visible;
            });
        }
        public void Hide()
        {
            activity.RunOnUiThread(() =>
            {
                relativeLayout.Visibility = Android.Views.ViewStates.Gone;
            });
        }
    }
}
