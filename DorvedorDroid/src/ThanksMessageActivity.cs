/*
 * Shows a confirmation after an application. The PAY extra chooses between the pending view and
 * the accepted view. The Done card returns Result.Ok and closes the activity, and
 * ContractSummaryActivity reacts to that by finishing too.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Common;

namespace Dorvedor.Droid
{
    [Activity(Label = "ThanksMessageActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ThanksMessageActivity : BaseActivity
    {

        protected override int LayoutResource => Resource.Layout.activity_thankmessage;
        bool Reapplyed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
          
            Reapplyed = Intent.GetBooleanExtra("REAPPLYED", false);
            var Pay = Intent.GetBooleanExtra("PAY", false);

            // PAY defaults to false, so without the extra the accepted view is shown.
            if (Pay)
            {
                FindViewById<LinearLayout>(Resource.Id.pendingView).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.acceptedView).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.pendingView).Visibility = ViewStates.Gone;
                FindViewById<LinearLayout>(Resource.Id.acceptedView).Visibility = ViewStates.Visible;
            }

            ToolbarTitle("Application");

            var DoneCardView = FindViewById<CardView>(Resource.Id.doneCardView);
            DoneCardView.Click += ThanksMessageActivity_Click;
        }

        /// <summary>
        /// The OK result signals the caller to close its own screen as well.
        /// </summary>
        void ThanksMessageActivity_Click(object sender, System.EventArgs e)
        {
            SetResult(Result.Ok);
            Finish();
        }
    }
}
