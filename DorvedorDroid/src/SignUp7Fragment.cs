/*
 * A sign-up step that lets the user supply a picture and sends it through
 * ProfileViewModel.ValidateAndSendStep7. OnCreateView builds the view model, asks for camera and
 * storage permissions, and hooks the card tap to PictureHelper's dialog. Selected images come back
 * through the IPictureHelper callbacks and wait in Base64Images until ValidateFields uploads them,
 * sets CanContinue and clears them. The view-model listener methods forward loading state and
 * errors to the activity.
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
using Com.Nguyenhoanglam.Imagepicker.Model;
using Com.Nguyenhoanglam.Imagepicker.UI.Imagepicker;
using Common;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Dorvedor.Droid
{
    public class SignUp7Fragment : Fragment, ISignupFragment, IPictureHelper, ProfileViewModel.IViewListener
    {

        public BaseActivity activity;
        ProfileViewModel ViewModel { get; set; }

        ImageView SuccessImageView;

        string JSON = "";
        string Base64Image = "";
        string ImageExtension = "";
        /// <summary>
        /// Holds the current selection. Picks replace it, and validation or failure empties it.
        /// </summary>
        List<ImagePickerCallback> Base64Images = new List<ImagePickerCallback>();

        private const int PERMISSION_REQUEST = 1013;

        /// <summary>
        /// Becomes true once a picture is chosen. ValidateFields then sets it to whether all
        /// uploads succeeded.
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
        /// The activity is supplied through this factory, not kept in Arguments; a fragment the
        /// system rebuilds without it takes its host activity in OnCreateView.
        /// </summary>
        public static SignUp7Fragment NewInstance(BaseActivity _activity, string json = null)
        {
            return new SignUp7Fragment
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
            // Depends on activity having been resolved just above: the view model takes the
            // activity's token listener and calls back into this fragment.
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };
            View view = inflater.Inflate(Resource.Layout.sign_up_7, container, false);
            CardView PictureCard = view.FindViewById<CardView>(Resource.Id.CardAddProfilePicture);
            SuccessImageView = view.FindViewById<ImageView>(Resource.Id.SuccessImageView);

            // Requested whenever the view is created, before the user can tap the card.
            PermissionHelper.PermissionsRequest(activity, PermissionHelper.CameraGalleryPermissions, PERMISSION_REQUEST);

            PictureCard.Click += delegate (object sender, EventArgs e)
            {
                // Gallery is served by ImagePicker rather than the plugin, limited to one image.
                // The result comes back through OnActivityResult.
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
            // Hands the result to PictureHelper, which calls OnPictureChosenMultiple on this
            // fragment when images were decoded.
            PictureHelper.OnActivityResult(this, requestCode, resultCode, data);
        }

        public void OnPictureChosen(string base64File, MediaFile file)
        {
            CanContinue = true;
            // Path gets just the extension, such as ".jpeg". The later GetExtension call returns
            // it unchanged.
            Base64Images = new List<ImagePickerCallback>(){ new ImagePickerCallback {
            Base64 = base64File,
            Path = System.IO.Path.GetExtension(file.Path)
            }};
            // Posted to the UI thread so the view update is safe from any calling thread.
            activity.RunOnUiThread(() =>
            {
                SuccessImageView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Clears the selection, blocks continuing and hides the success mark, without showing a
        /// message.
        /// </summary>
        public void OnPictureFailed(string message)
        {
            Base64Image = "";
            ImageExtension = "";
            Base64Images = new List<ImagePickerCallback>();
            CanContinue = false;

            SuccessImageView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// With nothing selected, a snackbar asks for an image and CanContinue stays as it was.
        /// Otherwise images are sent one after another. A single failed send makes CanContinue
        /// false, though later images are still sent.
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
                var response = await ViewModel.ValidateAndSendStep7(item.Base64, System.IO.Path.GetExtension(item.Path));
                if (!response)
                {
                    success = false;
                }
            }
            CanContinue = success;
            // Reset regardless of outcome; after a failed upload the user must pick again.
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
        /// Keeps PictureHelper's list as given, replacing the earlier selection.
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
