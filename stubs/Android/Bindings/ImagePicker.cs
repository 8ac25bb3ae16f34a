// Stand-in for the nguyenhoanglam ImagePicker binding (Com.Nguyenhoanglam.Imagepicker.UI.Imagepicker and .Model, in the
// assembly whose namespace Naxam.ImagePicker.Droid the app imports): the picker screen picks the picture file the device
// was given (AndroidStandIn.Bindings.PictureFile) and gives it back under request code 100, or cancels when there is none.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Com.Nguyenhoanglam.Imagepicker.UI.Imagepicker
{
    public class ImagePicker : Java.Lang.Object
    {
        const int RcPickImages = 100;

        public static Builder With(Android.Support.V4.App.Fragment fragment)
        {
            return new Builder(fragment);
        }

        /// <summary>Off-device the picker offers a single picture, so folder and count options change nothing.</summary>
        public class Builder : Java.Lang.Object
        {
            readonly Android.Support.V4.App.Fragment fragment;

            internal Builder(Android.Support.V4.App.Fragment fragment)
            {
                this.fragment = fragment;
            }

            public Builder SetFolderMode(bool folderMode)
            {
                return this;
            }

            public Builder SetFolderTitle(string folderTitle)
            {
                return this;
            }

            public Builder SetMultipleMode(bool multipleMode)
            {
                return this;
            }

            public Builder SetMaxSize(int maxSize)
            {
                return this;
            }

            /// <summary>The pick comes back to the fragment's OnActivityResult.</summary>
            public void Start()
            {
                fragment.StartActivityForResult(new Intent(fragment.Activity, typeof(ImagePickerActivity)), RcPickImages);
            }
        }
    }

    public class ImagePickerActivity : Android.Support.V7.App.AppCompatActivity
    {
        const string ExtraImages = "ImagePickerImages";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            string path = AndroidStandIn.Bindings.PictureFile;
            if (path != null)
            {
                var data = new Intent();
                data.PutParcelableArrayListExtra(ExtraImages, new List<IParcelable> { new Model.Image(path) });
                SetResult(Result.Ok, data);
            }
            Finish();
        }
    }
}

namespace Com.Nguyenhoanglam.Imagepicker.Model
{
    public class Image : Java.Lang.Object, Android.OS.IParcelable
    {
        internal Image(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }
}

namespace Naxam.ImagePicker.Droid
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
