/*
 * Shows one of two message panels, a penalty one or a cancellation one, chosen by the boolean
 * "PENALTY" intent extra, and then waits for the user to leave. Every exit (the toolbar back
 * action, the Done card and the hardware back button) sets Result.Ok and finishes, so the caller
 * gets the same result code whichever way the screen was closed.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Dorvedor.Droid;
using Android.Content.PM;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using Android.Views;
using EDMTDevBubbleViewBinding;
using Com.Stripe.Android.Model;
using Dorvedor.Models;
using Com.Stripe.Android;
using Common;

namespace Dorvedor.Droid
{
    [Activity(Label = "CancelMessageActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CancelMessageActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.activity_cancel_message;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ToolbarTitle("Application");

            // When the extra is missing this defaults to false, so the cancellation panel is
            // shown.
            var penalty = this.Intent.GetBooleanExtra("PENALTY", false);

            // Both panels are set explicitly, so the chosen one is shown and the other takes no
            // space, whatever the layout's default visibility is.
            if (penalty)
            {
                FindViewById<LinearLayout>(Resource.Id.PenaltyLayout).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.CancellationLayout).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<LinearLayout>(Resource.Id.CancellationLayout).Visibility = ViewStates.Visible;
                FindViewById<LinearLayout>(Resource.Id.PenaltyLayout).Visibility = ViewStates.Gone;
            }



            FindViewById<CardView>(Resource.Id.DoneCardView).Click += CancelMessageActivity_Click;
        }

        public override void Back(object sender, EventArgs e)
        {
            SetResult(Result.Ok);
            Finish();
        }

        void CancelMessageActivity_Click(object sender, EventArgs e)
        {
            SetResult(Result.Ok);
            Finish();
        }

        /// <summary>
        /// This is overridden so the hardware back button also returns Result.Ok rather than the
        /// default result of a plain back press.
        /// </summary>
        public override void OnBackPressed()
        {
            SetResult(Result.Ok);
            Finish();
        }
    }
}
