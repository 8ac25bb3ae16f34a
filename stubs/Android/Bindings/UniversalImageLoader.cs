// Stand-in for the Universal Image Loader binding (UniversalImageLoader.Core and its .Listener, .Assist, .Display):
// nothing is fetched; an image view records the url it shows, and a load hands back a blank bitmap named by its url.
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using UniversalImageLoader.Core.Display;
using UniversalImageLoader.Core.Listener;

namespace UniversalImageLoader.Core
{
    public class ImageLoader : Java.Lang.Object
    {
        ImageLoaderConfiguration configuration;

        protected ImageLoader()
        {
        }

        public static ImageLoader Instance { get; } = new ImageLoader();

        public virtual bool IsInited => configuration != null;

        /// <summary>Only the first configuration counts, as on a device.</summary>
        public virtual void Init(ImageLoaderConfiguration configuration)
        {
            this.configuration ??= configuration;
        }

        /// <summary>The view shows the url, or for an empty url the options' empty-url drawable (else nothing).</summary>
        public virtual void DisplayImage(string uri, ImageView imageView, DisplayImageOptions options)
        {
            CheckConfiguration();
            options ??= configuration.DefaultDisplayImageOptions;
            if (!string.IsNullOrEmpty(uri))
                imageView.StandInImage = uri;
            else if (options.ImageResForEmptyUri != 0)
            {
                var table = AndroidStandIn.ResourceTable.For(imageView.Context);
                imageView.StandInImage = table.Name("Drawable", options.ImageResForEmptyUri) ?? table.Name("Mipmap", options.ImageResForEmptyUri);
            }
            else
                imageView.StandInImage = null;
        }

        /// <summary>Started, then complete with a blank bitmap whose ToString is the url (no bitmap for an empty url).</summary>
        public virtual void LoadImage(string uri, IImageLoadingListener listener)
        {
            CheckConfiguration();
            listener.OnLoadingStarted(uri, null);
            listener.OnLoadingComplete(uri, null, string.IsNullOrEmpty(uri) ? null : Bitmap.OfResource(uri));
        }

        /// <summary>Nothing is ever cached off-device.</summary>
        public virtual void ClearMemoryCache()
        {
            CheckConfiguration();
        }

        void CheckConfiguration()
        {
            if (configuration == null)
                throw new Java.Lang.RuntimeException("ImageLoader must be init with configuration before using");
        }
    }

    public sealed class ImageLoaderConfiguration : Java.Lang.Object
    {
        ImageLoaderConfiguration()
        {
        }

        internal DisplayImageOptions DefaultDisplayImageOptions { get; } = new DisplayImageOptions.Builder().Build();

        public static ImageLoaderConfiguration CreateDefault(Context context)
        {
            return new ImageLoaderConfiguration();
        }
    }

    /// <summary>Off-device an image never loads or fails, so only the empty-url drawable is kept.</summary>
    public sealed class DisplayImageOptions : Java.Lang.Object
    {
        DisplayImageOptions(int imageResForEmptyUri)
        {
            ImageResForEmptyUri = imageResForEmptyUri;
        }

        internal int ImageResForEmptyUri { get; }

        public class Builder : Java.Lang.Object
        {
            int imageResForEmptyUri;

            public Builder ShowImageOnLoading(int imageRes)
            {
                return this;
            }

            public Builder ShowImageForEmptyUri(int imageRes)
            {
                imageResForEmptyUri = imageRes;
                return this;
            }

            public Builder ShowImageOnFail(int imageRes)
            {
                return this;
            }

            public Builder Displayer(IBitmapDisplayer displayer)
            {
                return this;
            }

            public DisplayImageOptions Build()
            {
                return new DisplayImageOptions(imageResForEmptyUri);
            }
        }
    }
}

namespace UniversalImageLoader.Core.Listener
{
    public interface IImageLoadingListener
    {
        void OnLoadingStarted(string imageUri, View view);

        void OnLoadingFailed(string imageUri, View view, Assist.FailReason failReason);

        void OnLoadingComplete(string imageUri, View view, Bitmap loadedImage);

        void OnLoadingCancelled(string imageUri, View view);
    }

    public class SimpleImageLoadingListener : Java.Lang.Object, IImageLoadingListener
    {
        public virtual void OnLoadingStarted(string imageUri, View view)
        {
        }

        public virtual void OnLoadingFailed(string imageUri, View view, Assist.FailReason failReason)
        {
        }

        public virtual void OnLoadingComplete(string imageUri, View view, Bitmap loadedImage)
        {
        }

        public virtual void OnLoadingCancelled(string imageUri, View view)
        {
        }
    }
}

namespace UniversalImageLoader.Core.Assist
{
    public class FailReason : Java.Lang.Object
    {
        FailReason()
        {
        }
    }
}

namespace UniversalImageLoader.Core.Display
{
    public interface IBitmapDisplayer
    {
    }

    public class CircleBitmapDisplayer : Java.Lang.Object, IBitmapDisplayer
    {
    }
}
