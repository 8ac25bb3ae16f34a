/*
 * Gets a picture for a caller that implements IPictureHelper and returns it as Base64 text through
 * that interface's callbacks. Dialog offers Camera or Gallery. Camera, and Gallery when no custom
 * action is given, go through ChoosePicture and the media plugin, which ends in OnPictureChosen or
 * OnPictureFailed. A custom gallery action sends its result to the host's activity result instead.
 * OnActivityResult turns that result into re-encoded JPEG Base64 entries for
 * OnPictureChosenMultiple.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Common;
using Java.Lang;
using Naxam.ImagePicker.Droid;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Encoding = System.Text.Encoding;

namespace Dorvedor.Droid
{
    public class PictureHelper
    {
		public enum PictureSource
		{
			/// <summary>	This is a constant. </summary>
			Camera,
			/// <summary>	This is a constant. </summary>
			Gallery
		}

        public PictureHelper() {
        }

        /// <summary>
        /// Each of these returns after calling OnPictureFailed: no usable camera, a thrown picker
        /// exception, or a null file. A returned file is read as Base64 and passed to
        /// OnPictureChosen together with the MediaFile.
        /// </summary>
        public static async Task ChoosePicture(IPictureHelper iPicture, PictureSource source, Action OnCustomGallery = null)
        {
            await CrossMedia.Current.Initialize();

            // Only the camera needs a camera; the gallery path is open on any device.
            if (source == PictureSource.Camera && (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported))
            {
                iPicture.OnPictureFailed("No camera available");
                return;
            }

            MediaFile file = null;

            try
            {
                switch (source)
                {
                    case PictureSource.Camera:
                        {
							// The name is the local time down to the second plus a fixed suffix,
							// so photos taken in different seconds get different names. Quality 40
							// and Medium size keep the saved file small.
							file = await CrossMedia.Current.TakePhotoAsync(
							    new StoreCameraMediaOptions
							    {
							        Directory = "Sample",
							        Name = DateTime.Now.ToString("yyyyMMddHHmmss") + "_profile.png",
							        CompressionQuality = 40,
							        PhotoSize = PhotoSize.Medium
							    }
							);
                            break;
                        }
                    case PictureSource.Gallery:
                        {
                            file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {
                            
                            PhotoSize = PhotoSize.Medium,
                            CompressionQuality = 35
                            
                            });
                            break;
                        }
                }
            }
            catch (System.Exception e)
            {
                iPicture.OnPictureFailed(e.Message);
                return;
            }


            // The plugin returns null when nothing is taken or picked, for example when the user
            // backs out. That case reaches the caller as a failure.
            if (file == null)
            {
                iPicture.OnPictureFailed("The picture couldn't be saved");
                return;
            }

            iPicture.OnPictureChosen(await GetBase64File(file), file);
        }

		/// <summary>
		/// Reads the whole file into memory and encodes it. The work runs synchronously, so the
		/// returned Task is already complete. A missing file makes ReadAllBytes throw to the
		/// caller.
		/// </summary>
		public static async Task<string> GetBase64File(MediaFile file)
		{
            byte[] bytes = System.IO.File.ReadAllBytes(file.Path);

            return System.Convert.ToBase64String(bytes);



		}

        public static async Task<string> GetBase64File(string path)
        {

            byte[] bytes = System.IO.File.ReadAllBytes(path);

            return System.Convert.ToBase64String(bytes);



        }




        /// <summary>
        /// Acts only on request code 100 with an OK result and non-null data; anything else is
        /// ignored. Each picked image is decoded, re-encoded as JPEG and kept as Base64 with its
        /// original path.
        /// </summary>
        public static async void OnActivityResult(IPictureHelper iPicture, int requestCode, int resultCode, Intent data)
        {

            if (requestCode == 100 && resultCode == (int)Android.App.Result.Ok && data != null)
            {
                var pickedImages = data.GetParcelableArrayListExtra("ImagePickerImages");
                var listOfImages = new List<ImagePickerCallback>();

                foreach (Com.Nguyenhoanglam.Imagepicker.Model.Image image in pickedImages)
                {
                    var imgPath = image.Path;
                    var bitmap = BitmapFactory.DecodeFile(imgPath);
                    var resizedBitmap = Bitmap.CreateScaledBitmap(bitmap, bitmap.Width, bitmap.Height, false);

                    // Files over 1048576 bytes (1024 × 1024) get JPEG quality 30, others get 70. A
                    // 2,500,000-byte photo goes out at 30; a 600,000-byte one goes out at 70.
                    var quality = new FileInfo(imgPath).Length > 1048576 ? 30 : 70;
                    byte[] bitmapData;
                    using (var stream = new MemoryStream())
                    {
                        resizedBitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);
                        bitmapData = stream.ToArray();
                    }
                    // Both bitmaps are released at once, so several large photos don't pile up in
                    // native memory.
                    resizedBitmap.Recycle();
                    bitmap.Recycle();
                    var base64 = System.Convert.ToBase64String(bitmapData);

                    listOfImages.Add(new ImagePickerCallback
                    {
                        Path = imgPath,
                        Base64 = base64
                    });
                }


                // The callback fires only when at least one image was converted, so an empty
                // result leaves the caller's state as it was.
                if(listOfImages.Count > 0)
                    iPicture.OnPictureChosenMultiple(listOfImages);
            }
        }

		/// <summary>
		/// ChoosePicture is started here without being awaited, so results reach iPicture later,
		/// after the dialog has closed.
		/// </summary>
		public static void Dialog(Android.App.Activity activity, IPictureHelper iPicture, Action OnCustomGallery = null)
		{

			View view = activity.LayoutInflater.Inflate(Resource.Layout.change_picture_dialog, null);

            AlertDialog alertDialog;
            using (var dialogBuilder = new AlertDialog.Builder(activity))
            {
                dialogBuilder.SetView(view);
                alertDialog = dialogBuilder.Create();
            }


            // The order of these items fixes the positions the click handler matches: 0 is Camera,
            // 1 is Gallery.
            var picturesList = new string[] { "Camera", "Gallery" };
			ArrayAdapter<string> adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleListItem1, picturesList);

			ListView optionsListView = view.FindViewById<ListView>(Resource.Id.OptionsListViews);
			optionsListView.Adapter = adapter;
			optionsListView.ItemClick += delegate (object sender, AdapterView.ItemClickEventArgs e)
			{
				switch (e.Position)
				{
					case 0:
						ChoosePicture(iPicture, PictureSource.Camera);
						break;
					case 1:
						if (OnCustomGallery != null)
						{
							OnCustomGallery.Invoke();
						}
						else
						{
							ChoosePicture(iPicture, PictureSource.Gallery);
						}
						break;
					default:
						break;
				}
				// The dialog is dismissed after any item tap, including positions outside 0 and 1.
				alertDialog.Dismiss();
			};

			alertDialog.Show();

		}


    }


    /// <summary>
    /// Pairs a picture's Base64 data with a path. Depending on the caller, Path holds a full file
    /// path or only an extension; Path.GetExtension gives the same result for both.
    /// </summary>
    [Common.Preserve(AllMembers = true)]
    public class ImagePickerCallback
    {

        public string Path;
        public string Base64;

    }
}
