/*
 * A sign-up step that collects up to three pictures and uploads them in a single
 * ProfileViewModel.ValidateAndSendStep8 call. OnCreateView prepares the view model, asks for
 * camera and storage permissions, and opens PictureHelper's dialog on a card tap. Pictures reach
 * Base64Images through the IPictureHelper callbacks. ValidateFields packs every kept image into
 * one ProfileStep8, sends it, and sets CanContinue from the single response before clearing the
 * selection.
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
    public class SignUp8Fragment : Fragment, ISignupFragment, IPictureHelper, ProfileViewModel.IViewListener
    {

        public BaseActivity activity;
        ProfileViewModel ViewModel { get; set; }

        ImageView SuccessImageView;

        string JSON = "";
        string Base64Image = "";
        string ImageExtension = "";

        /// <summary>
        /// Pictures waiting to be sent. Each pick replaces the list; validation and failure empty
        /// it.
        /// </summary>
        private List<ImagePickerCallback> Base64Images = new List<ImagePickerCallback>();

        private const int PERMISSION_REQUEST = 1013;

        /// <summary>
        /// False until a picture is chosen. After ValidateFields it mirrors the one response.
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
        /// The activity is set directly, not through Arguments; a fragment the system rebuilds
        /// without it takes its host activity when the view is created.
        /// </summary>
        public static SignUp8Fragment NewInstance(BaseActivity _activity, string json = null)
        {
            return new SignUp8Fragment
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
            // The view model calls back into this fragment and uses the activity's token listener,
            // so activity is resolved first.
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };
            View view = inflater.Inflate(Resource.Layout.sign_up_8, container, false);
            CardView PictureCard = view.FindViewById<CardView>(Resource.Id.CardAddProfilePicture);
            SuccessImageView = view.FindViewById<ImageView>(Resource.Id.SuccessImageView);

            // Asked each time the view is created.
            PermissionHelper.PermissionsRequest(activity, PermissionHelper.CameraGalleryPermissions, PERMISSION_REQUEST);

            PictureCard.Click += delegate (object sender, EventArgs e)
            {
                // The gallery choice opens ImagePicker in multiple mode with up to three images.
                // All of them return together through OnActivityResult.
                PictureHelper.Dialog(activity, this, () =>
                {
                    ImagePicker.With(this).SetFolderMode(true)
                    .SetFolderTitle("Album")
                    .SetMultipleMode(true)
                    .SetMaxSize(3)
                    .Start(); //Start ImagePicker
                });
            };

            return view;
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // PictureHelper turns the picked images into Base64 entries and passes the whole list
            // to OnPictureChosenMultiple.
            PictureHelper.OnActivityResult(this, requestCode, resultCode, data);
        }

        public void OnPictureChosen(string base64File, MediaFile file)
        {
            CanContinue = true;
            // A camera or plugin pick keeps only the extension in Path, for example ".png".
            // ValidateFields later turns it into "png".
            Base64Images = new List<ImagePickerCallback>(){ new ImagePickerCallback {
            Base64 = base64File,
            Path = System.IO.Path.GetExtension(file.Path)
            }};
            activity.RunOnUiThread(() =>
            {
                SuccessImageView.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Empties the selection, blocks continuing and hides the success mark; no message is
        /// shown.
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
        /// With nothing selected, a snackbar asks for an image and CanContinue is left unchanged.
        /// Otherwise all images go out in one request rather than one call per image.
        /// </summary>
        public async Task ValidateFields()
        {
            if (string.IsNullOrEmpty(Base64Image) && Base64Images.Count <= 0)
            {
                activity.SnackMessage("You must upload an image");
                return;
            }

            bool success = true;

            var step8 = new ProfileStep8();
            var listOfPics8 = new List<ProfileStep8Pics>();

            foreach (var item in Base64Images)
            {
                // The type is the extension without its dot: "/storage/a/b.jpg" gives ".jpg" and
                // then "jpg", and a bare ".png" gives "png".
                listOfPics8.Add(new ProfileStep8Pics
                {
                    pic = item.Base64,
                    type = System.IO.Path.GetExtension(item.Path).Replace(".","")
                });
            }

            step8.pics = listOfPics8;

            // One awaited call covers every picture. Three selected images mean one request
            // carrying three entries, and CanContinue follows its single result.
            var response = await ViewModel.ValidateAndSendStep8(step8);
            if (!response)
            {
                success = false;
            }

            CanContinue = success;
            // The selection is cleared whatever the response, so retrying after a failure needs a
            // new pick.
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
        /// Takes the whole list from PictureHelper, up to three images, replacing any earlier
        /// selection.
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
