// Stand-in for Android.Graphics and Android.Graphics.Drawables (Mono.Android): Color, PorterDuff, Bitmap, BitmapFactory, Drawable, ColorDrawable.
using System;
using System.IO;
using Android.Content.Res;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Transparent => new Color(0);

        public static Color Black => new Color(unchecked((int)0xff000000));

        public static Color DeepPink => new Color(unchecked((int)0xffff1493));

        public static implicit operator int(Color color)
        {
            return color.argb;
        }

        public override string ToString()
        {
            return "#" + argb.ToString("x8");
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public sealed class Mode : Java.Lang.Object
        {
            Mode()
            {
            }

            public static Mode SrcIn { get; } = new Mode();
        }
    }

    /// <summary>
    /// A bitmap keeps the encoded bytes it was decoded from (or none, for a resource), its size read
    /// from the PNG or JPEG header, and a description shown by the stand-in (path, resource name or url).
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly byte[] encoded;
        readonly string source;
        bool recycled;

        Bitmap(byte[] encoded, int width, int height, string source)
        {
            this.encoded = encoded;
            Width = width;
            Height = height;
            this.source = source;
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            return new Bitmap(src.encoded, dstWidth, dstHeight, src.source);
        }

        /// <summary>Writes the bitmap's encoded bytes (no re-encoding off-device).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (recycled)
                throw new Java.Lang.RuntimeException("Can't compress a recycled bitmap");
            if (encoded == null)
                return false;
            stream.Write(encoded, 0, encoded.Length);
            return true;
        }

        /// <summary>Frees the pixels; a recycled bitmap can't be compressed any more.</summary>
        public void Recycle()
        {
            recycled = true;
        }

        public override string ToString()
        {
            return source;
        }

        internal static Bitmap Decode(byte[] data, string source)
        {
            int width = 0, height = 0;
            if (data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
            }
            else if (data.Length > 4 && data[0] == 0xff && data[1] == 0xd8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xff)
                        break;
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xc0 && marker <= 0xc3)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        break;
                    }
                    i += 2 + length;
                }
            }
            else
                return null;
            return new Bitmap(data, width, height, source);
        }

        internal static Bitmap OfResource(string name)
        {
            return new Bitmap(null, 1, 1, name);
        }

        static int BigEndian(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the file is missing or not a PNG/JPEG, as on Android.</summary>
        public static Bitmap DecodeFile(string pathName)
        {
            return File.Exists(pathName) ? Bitmap.Decode(File.ReadAllBytes(pathName), pathName) : null;
        }

        public static Bitmap DecodeResource(Resources res, int id)
        {
            var table = AndroidStandIn.ResourceTable.For(null);
            string name = table.Name("Drawable", id) ?? table.Name("Mipmap", id);
            return name == null ? null : Bitmap.OfResource(name);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
