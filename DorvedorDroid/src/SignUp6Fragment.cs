/*
 * A sign-up step that gathers a picture and uploads it with ProfileViewModel.ValidateAndSendStep6.
 * The view is set up in OnCreateView, which also requests camera and storage permissions and opens
 * PictureHelper's Camera/Gallery dialog when the card is tapped. Pictures return through the
 * IPictureHelper callbacks into Base64Images. ValidateFields sends them one by one, records the
 * result in CanContinue and clears the selection. Loading and error callbacks from the view model
 * map to the activity's loader and snackbar.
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
    public class SignUp6Fragment : Fragment, ISignupFragment, IPictureHelper, ProfileViewModel.IViewListener
    {

        public BaseActivity activity;
        ProfileViewModel ViewModel { get; set; }

        ImageView SuccessImageView;
        TextView DescriptionTextView;
        /// <summary>
        /// Pending uploads. A new pick replaces the list; validation and failure reset it to empty.
        /// </summary>
        List<ImagePickerCallback> Base64Images = new List<ImagePickerCallback>();


        string JSON = "";
        string Base64Image = "";
        string ImageExtension = "";

        private const int PERMISSION_REQUEST = 1012;

        /// <summary>
        /// False until a picture is chosen. After ValidateFields it is true only if each send
        /// succeeded.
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
        /// The activity is assigned directly and not stored in Arguments; a fragment the system
        /// rebuilds without it takes its host activity in OnCreateView.
        /// </summary>
        public static SignUp6Fragment NewInstance(BaseActivity _activity, string json = null)
        {
            return new SignUp6Fragment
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
            // Needs activity already resolved, since the view model takes its token listener and
            // reports back to this fragment.
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };
            View view = inflater.Inflate(Resource.Layout.sign_up_6, container, false);
            CardView PictureCard = view.FindViewById<CardView>(Resource.Id.CardAddProfilePicture);
            SuccessImageView = view.FindViewById<ImageView>(Resource.Id.SuccessImageView);
            DescriptionTextView = view.FindViewById<TextView>(Resource.Id.DescriptionTextView);

            // Asked on every view creation, ahead of the first camera or gallery use.
            PermissionHelper.PermissionsRequest(activity, PermissionHelper.CameraGalleryPermissions, PERMISSION_REQUEST);

            PictureCard.Click += delegate (object sender, EventArgs e)
            {
                // Choosing Gallery runs this lambda instead of the plugin gallery. ImagePicker
                // allows one image, and its result arrives in OnActivityResult.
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
            // PictureHelper decodes the picker result and calls OnPictureChosenMultiple on this
            // fragment.
            PictureHelper.OnActivityResult(this, requestCode, resultCode, data);
        }

        public void OnPictureChosen(string base64File, MediaFile file)
        {
            CanContinue = true;
            // Only the extension is kept in Path, such as ".jpg". Calling GetExtension on it later
            // still yields ".jpg".
            Base64Images = new List<ImagePickerCallback>(){ new ImagePickerCallback {
            Base64 = base64File,
            Path = System.IO.Path.GetExtension(file.Path)
            }};
            // The visibility change is posted so it runs on the UI thread regardless of the
            // calling thread.
            activity.RunOnUiThread(() =>
            {
                SuccessImageView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Resets the selection and CanContinue and hides the success mark. Unlike step five, no
        /// message is shown here.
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
        /// Returns early with a snackbar when nothing is selected, leaving CanContinue unchanged.
        /// Each image is then awaited in sequence. One failure sets success to false without
        /// stopping the remaining sends; with three images where only the second fails, CanContinue
        /// ends false.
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
                var response = await ViewModel.ValidateAndSendStep6(item.Base64, System.IO.Path.GetExtension(item.Path));
                if (!response)
                {
                    success = false;
                }
            }
            CanContinue = success;
            // Cleared whether or not the sends succeeded, so a retry needs a fresh pick.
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
        /// Stores PictureHelper's list directly, discarding any earlier selection.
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
