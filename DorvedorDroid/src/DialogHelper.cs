/*
 * Shows a confirmation dialog built from a custom layout that has a title and accept and cancel
 * text views. Accept runs OkButtonAction and then cancels the dialog. Cancel runs
 * CancelButtonAction only if one was given, and then cancels the dialog. The dialog is shown
 * before the method returns, and the actions run later from the button clicks.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Dorvedor;
using System;
using Plugin.CurrentActivity;
using Common;
using Android.Views;
using System.IO;
using Dorvedor.Droid;
using Android.Graphics.Drawables;
using Android.Views.Animations;

namespace Dorvedor.Droid
{
    public class DialogHelper
    {
        public static void Confirmation(BaseActivity activity, string Title, Action OkButtonAction, Action CancelButtonAction = null)
        {
            AlertDialog alertDialog;
            var dialogView = activity.LayoutInflater.Inflate(Resource.Layout.template_dialog_confirmation, null);

            using (var dialogBuilder = new AlertDialog.Builder(activity, Resource.Style.CustomDialogTheme))
            {

                alertDialog = dialogBuilder.Create();
                // The window background is made transparent, so only the inflated layout's own
                // background is visible around the content.
                alertDialog.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
                alertDialog.SetView(dialogView);

                #region Buttons

                dialogView.FindViewById<TextView>(Resource.Id.AcceptTextView).Click += (object e, EventArgs s) =>
                {
                    // The action runs before the dialog is cancelled, so if it throws, the dialog
                    // stays open.
                    OkButtonAction();
                    alertDialog.Cancel();
                };

                dialogView.FindViewById<TextView>(Resource.Id.CancelTextView).Click += (object e, EventArgs s) =>
                {
                    // CancelButtonAction defaults to null, so this check lets callers supply only
                    // an accept action.
                    if (CancelButtonAction != null)
                        CancelButtonAction();

                    alertDialog.Cancel();
                };

                #endregion

                dialogView.FindViewById<TextView>(Resource.Id.TitleTextView).Text = Title;

                alertDialog.Show();
            }
        }
    }
}
