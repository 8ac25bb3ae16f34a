/*
 * One sign-up step that collects a picture and uploads it through ProfileViewModel. OnCreateView
 * sets up the view model, asks for camera and storage permissions, and opens PictureHelper's
 * dialog when the card is tapped. Chosen images arrive through the IPictureHelper callbacks and
 * are kept in Base64Images. ValidateFields then sends each kept image with ValidateAndSendStep5
 * and sets CanContinue from the outcome. The view-model callbacks drive the snackbar and the
 * loader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common;
using Com.Nguyenhoanglam.Imagepicker.Model;
using Com.Nguyenhoanglam.Imagepicker.UI.Imagepicker;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Dorvedor.Droid
{
    public class SignUp5Fragment : Fragment, ISignupFragment, IPictureHelper, ProfileViewModel.IViewListenerProfilePhoto, ProfileViewModel.IViewListener
    {

        public BaseActivity activity;
        ProfileViewModel ViewModel { get; set; }

        ImageView SuccessImageView;
        TextView DescriptionTextView;
        string Base64Image = "";
        string ImageExtension = "";

        private const int PERMISSION_REQUEST = 1011;

        /// <summary>
        /// Images waiting for upload. Each new pick replaces this list rather than adding to it,
        /// and validation or failure empties it.
        /// </summary>
        private List<ImagePickerCallback> Base64Images = new List<ImagePickerCallback>();


        string JSON = "";

        /// <summary>
        /// Stays false until a picture is chosen. After ValidateFields it tells whether every
        /// upload succeeded.
        /// </summary>
        public bool CanContinue { get; set; } = false;

        Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
        {
            return NewInstance(_activity, json);
        }

        Fragment ISignupFragment.NewInstance(BaseActivity _activity)
        {
            return NewInstance(_activity);
        }

        /// <summary>
        /// The activity is assigned directly rather than stored in Arguments; a fragment the system
        /// rebuilds without it takes its host activity when OnCreateView runs.
        /// </summary>
        public static SignUp5Fragment NewInstance(BaseActivity _activity, string json = null)
        {
            return new SignUp5Fragment
            {
                Arguments = new Bundle(),
                activity = _activity,
                JSON = json
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            // The view model reports back through this fragment and takes the activity's token
            // listener, so activity must be resolved on the line above first.
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };
            View view = inflater.Inflate(Resource.Layout.sign_up_5, container, false);
            CardView PictureCard = view.FindViewById<CardView>(Resource.Id.CardAddProfilePicture);
            SuccessImageView = view.FindViewById<ImageView>(Resource.Id.SuccessImageView);
            DescriptionTextView = view.FindViewById<TextView>(Resource.Id.DescriptionTextView);

            // The request is made each time the view is created, before any picture is taken.
            PermissionHelper.PermissionsRequest(activity, PermissionHelper.CameraGalleryPermissions, PERMISSION_REQUEST);

            PictureCard.Click += delegate (object sender, EventArgs e)
            {
                // The lambda stands in for the plugin gallery: choosing Gallery opens ImagePicker
                // in folder and multiple mode, capped at one image. Its result comes back to
                // OnActivityResult below.
                PictureHelper.Dialog(activity, this, () =>
                {
                    ImagePicker.With(this).SetFolderMode(true)
                    .SetFolderTitle("Album")
                    .SetMultipleMode(true)
                    .SetMaxSize(1)
                    .Start(); //Start ImagePicker
                });
            };

            return view;
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwarding lets PictureHelper turn the picker result into Base64 entries and call
            // OnPictureChosenMultiple on this fragment.
            PictureHelper.OnActivityResult(this, requestCode, resultCode, data);
        }

        public void OnPictureChosen(string base64File, MediaFile file)
        {
            CanContinue = true;
            // Path holds only the extension, for example ".png". ValidateFields applies
            // GetExtension again, which returns ".png" unchanged.
            Base64Images = new List<ImagePickerCallback>(){ new ImagePickerCallback {
            Base64 = base64File,
            Path = System.IO.Path.GetExtension(file.Path)
            }};
            // RunOnUiThread keeps the view change on the UI thread, whichever thread delivers the
            // callback.
            activity.RunOnUiThread(() =>
            {
                SuccessImageView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Drops every kept image and blocks continuing. It then hides the success mark and shows a
        /// fixed snackbar text instead of the message passed in.
        /// </summary>
        public void OnPictureFailed(string message)
        {
            Base64Image = "";
            ImageExtension = "";
            Base64Images = new List<ImagePickerCallback>();
            CanContinue = false;

            SuccessImageView.Visibility = ViewStates.Gone;

            activity.SnackMessage("Error has been occurred");
        }

        /// <summary>
        /// With no image, the user is told to upload one and CanContinue is left as it was.
        /// Otherwise each image is sent in turn and awaited. A failed send marks the step failed,
        /// but the rest are still sent; for example, a failure followed by a success gives
        /// CanContinue false.
        /// </summary>
        public async Task ValidateFields()
        {
            if (string.IsNullOrEmpty(Base64Image) && Base64Images.Count <= 0)
            {
                activity.SnackMessage("You must upload an image");
                return;
            }

            bool success = true;
            foreach (var item in Base64Images)
            {
                var response = await ViewModel.ValidateAndSendStep5(item.Base64, System.IO.Path.GetExtension(item.Path));
                if (!response)
                {
                    success = false;
                }
            }
            CanContinue = success;
            // The selection is cleared whatever the outcome, so a failed upload needs a new pick
            // before the user retries.
            Base64Image = null;
            Base64Images = new List<ImagePickerCallback>();

            SuccessImageView.Visibility = ViewStates.Gone;
        }

        public void OnFail(string message)
        {
            activity.SnackMessage(message);
        }

        public void OnLoadingStart()
        {
            activity.Loader.Show();
        }

        public void OnLoadingFinish()
        {
            activity.Loader.Hide();
        }

        /// <summary>
        /// Stores the URL it receives in LoginPreferences.
        /// </summary>
        public void SaveProfilePhoto(string url)
        {
            LoginPreferences.SetProfileImageURL(url);
        }

        /// <summary>
        /// Takes PictureHelper's list as it is, replacing any earlier selection.
        /// </summary>
        public void OnPictureChosenMultiple(List<ImagePickerCallback> images)
        {
            CanContinue = true;
            Base64Images = images;
            activity.RunOnUiThread(() =>
            {
                SuccessImageView.Visibility = ViewStates.Visible;
            });
        }

    }
}
