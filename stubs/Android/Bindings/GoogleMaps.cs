// Stand-in for the Xamarin.GooglePlayServices.Maps binding (Android.Gms.Maps, Android.Gms.Maps.Model): a map that keeps
// its markers, circles and camera position for a person to read, and raises marker and map taps.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>Off-device the map has no controls to show or hide.</summary>
    public sealed class GoogleMapOptions : Java.Lang.Object
    {
        public GoogleMapOptions InvokeZoomControlsEnabled(bool enabled)
        {
            return this;
        }
    }

    /// <summary>Its map is made with its view; GetMapAsync callbacks are posted to the UI thread once it has one.</summary>
    public class SupportMapFragment : Android.Support.V4.App.Fragment
    {
        readonly List<IOnMapReadyCallback> pending = new List<IOnMapReadyCallback>();
        GoogleMap map;

        /// <summary>
        /// The options are dropped, so the fragment's map is the same whatever they set.
        /// </summary>
        public static SupportMapFragment NewInstance(GoogleMapOptions options)
        {
            return new SupportMapFragment();
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            pending.Add(callback);
            if (map != null)
                Deliver();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = new FrameLayout(container?.Context ?? Activity);
            if (map == null)
                AndroidStandIn.Bindings.Map = map = new GoogleMap();
            Deliver();
            return view;
        }

        void Deliver()
        {
            foreach (var callback in pending)
                AndroidStandIn.UiThread.Current.Post(() => callback.OnMapReady(map));
            pending.Clear();
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        const float MinZoom = 2, MaxZoom = 21;

        readonly List<Marker> markers = new List<Marker>();
        readonly List<Circle> circles = new List<Circle>();

        internal GoogleMap()
        {
        }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public event EventHandler<MapClickEventArgs> MapClick;

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), MinZoom);

        /// <summary>Stand-in: the markers on the map, in the order added.</summary>
        public IReadOnlyList<Marker> StandInMarkers
        {
            get
            {
                lock (markers)
                    return markers.ToList();
            }
        }

        /// <summary>Stand-in: the circles on the map, in the order added.</summary>
        public IReadOnlyList<Circle> StandInCircles
        {
            get
            {
                lock (circles)
                    return circles.ToList();
            }
        }

        /// <summary>
        /// The camera jumps at once rather than moving over time as on a device, so CameraPosition
        /// holds the result as soon as this returns. Zoom is clamped to 2..21, so a NewLatLngZoom
        /// to 25 ends at 21.
        /// </summary>
        public void AnimateCamera(CameraUpdate update)
        {
            var position = update.Apply(CameraPosition);
            CameraPosition = new CameraPosition(position.Target, Math.Clamp(position.Zoom, MinZoom, MaxZoom));
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker(this, options);
            lock (markers)
                markers.Add(marker);
            return marker;
        }

        public Circle AddCircle(CircleOptions options)
        {
            var circle = new Circle(this, options);
            lock (circles)
                circles.Add(circle);
            return circle;
        }

        internal void Remove(Marker marker)
        {
            lock (markers)
                markers.Remove(marker);
        }

        internal void Remove(Circle circle)
        {
            lock (circles)
                circles.Remove(circle);
        }

        /// <summary>A tap on a marker; unless a handler keeps Handled, the camera centres on it.</summary>
        internal void StandInClickMarker(Marker marker)
        {
            var e = new MarkerClickEventArgs(true, marker);
            MarkerClick?.Invoke(this, e);
            // Only the centring part of the default runs, and the zoom is kept. On a device an
            // unhandled tap also opens the marker's info window.
            if (MarkerClick == null || !e.Handled)
                CameraPosition = new CameraPosition(marker.Position, CameraPosition.Zoom);
        }

        internal void StandInClickMap(LatLng point)
        {
            MapClick?.Invoke(this, new MapClickEventArgs(point));
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker)
            {
                Handled = handled;
                Marker = marker;
            }

            public bool Handled { get; set; }

            public Marker Marker { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng point)
            {
                Point = point;
            }

            public LatLng Point { get; }
        }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        readonly Func<CameraPosition, CameraPosition> apply;

        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply)
        {
            this.apply = apply;
        }

        internal CameraPosition Apply(CameraPosition current)
        {
            return apply(current);
        }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate(_ => new CameraPosition(latLng, zoom));
        }

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(_ => cameraPosition);
        }

        /// <summary>
        /// Centres on the bounds at the largest zoom that fits them in the map's size less the padding: the stand-in's
        /// map fills the phone's screen, 720 x 1280 px.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            const int width = 720, height = 1280;
            // Because the size is fixed, this works at any time, unlike the Maps SDK, which throws
            // if the map has not been laid out yet.
            return new CameraUpdate(_ =>
            {
                double lngFraction = ((bounds.Northeast.Longitude - bounds.Southwest.Longitude + 360) % 360) / 360;
                double latFraction = (MercatorY(bounds.Northeast.Latitude) - MercatorY(bounds.Southwest.Latitude)) / (2 * Math.PI);
                double zoom = Math.Min(Fit(width - 2 * padding, lngFraction), Fit(height - 2 * padding, latFraction));
                return new CameraPosition(bounds.Center, (float)zoom);
            });
        }

        static double MercatorY(double latitude)
        {
            double sin = Math.Sin(latitude * Math.PI / 180);
            return Math.Log((1 + sin) / (1 - sin)) / 2;
        }

        static double Fit(int pixels, double worldFraction)
        {
            // A zero or negative span gives double.MaxValue, which AnimateCamera clamps to 21. For
            // a box 1° wide with no padding, the width fit is log2(720 / 256 × 360), about 9.98.
            return worldFraction <= 0 ? double.MaxValue : Math.Log2(pixels / 256.0 / worldFraction);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Clamp(latitude, -90, 90);
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return "lat/lng: (" + Latitude + "," + Longitude + ")";
        }
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        /// <summary>
        /// Longitudes are averaged directly, so a box crossing the antimeridian (west 170, east
        /// -170) centres at 0 here, where the Maps SDK centres it on the antimeridian.
        /// </summary>
        public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);

        public sealed class Builder : Java.Lang.Object
        {
            double south = double.MaxValue, north = double.MinValue, west = double.MaxValue, east = double.MinValue;

            public Builder Include(LatLng point)
            {
                south = Math.Min(south, point.Latitude);
                north = Math.Max(north, point.Latitude);
                // West and east are the plain minimum and maximum longitudes, so points at 179 and
                // -179 give a box nearly the whole world wide, where the Maps SDK picks the narrow
                // box across the antimeridian.
                west = Math.Min(west, point.Longitude);
                east = Math.Max(east, point.Longitude);
                return this;
            }

            public LatLngBounds Build()
            {
                // The Maps SDK throws IllegalStateException here, and a catch for that type would
                // not catch this RuntimeException.
                if (south > north)
                    throw new Java.Lang.RuntimeException("no included points");
                return new LatLngBounds(new LatLng(south, west), new LatLng(north, east));
            }
        }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        internal CameraPosition(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public static Builder InvokeBuilder()
        {
            return new Builder();
        }

        public sealed class Builder : Java.Lang.Object
        {
            LatLng target;
            float zoom;

            public Builder Target(LatLng location)
            {
                target = location;
                return this;
            }

            public Builder Zoom(float zoom)
            {
                this.zoom = zoom;
                return this;
            }

            public CameraPosition Build()
            {
                return new CameraPosition(target, zoom);
            }
        }
    }

    /// <summary>An icon; the stand-in keeps the bitmap it was made from.</summary>
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Android.Graphics.Bitmap bitmap)
        {
            StandInBitmap = bitmap;
        }

        /// <summary>Stand-in: the bitmap shown (its ToString names the drawable or file, Width/Height its size).</summary>
        public Android.Graphics.Bitmap StandInBitmap { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image)
        {
            return new BitmapDescriptor(image);
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public string Title { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;

        internal Marker(Android.Gms.Maps.GoogleMap map, MarkerOptions options)
        {
            this.map = map;
            Position = options.Position;
            Title = options.Title;
            StandInIcon = options.Icon;
        }

        public string Title { get; set; }

        public LatLng Position { get; set; }

        public bool Visible { get; set; } = true;

        public Java.Lang.Object Tag { get; set; }

        /// <summary>Stand-in: the icon shown.</summary>
        public BitmapDescriptor StandInIcon { get; private set; }

        public void SetIcon(BitmapDescriptor iconDescriptor)
        {
            StandInIcon = iconDescriptor;
        }

        public void Remove()
        {
            map.Remove(this);
        }
    }

    public sealed class CircleOptions : Java.Lang.Object
    {
        public LatLng Center { get; private set; }

        public double Radius { get; private set; }

        public int StrokeColor { get; private set; } = unchecked((int)0xff000000);

        public float StrokeWidth { get; private set; } = 10;

        public int FillColor { get; private set; }

        public CircleOptions InvokeCenter(LatLng center)
        {
            Center = center;
            return this;
        }

        public CircleOptions InvokeRadius(double radius)
        {
            Radius = radius;
            return this;
        }

        public CircleOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }

        public CircleOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }

        public CircleOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }
    }

    public sealed class Circle : Java.Lang.Object
    {
        readonly Android.Gms.Maps.GoogleMap map;

        internal Circle(Android.Gms.Maps.GoogleMap map, CircleOptions options)
        {
            this.map = map;
            Center = options.Center;
            Radius = options.Radius;
            StrokeColor = options.StrokeColor;
            StrokeWidth = options.StrokeWidth;
            FillColor = options.FillColor;
        }

        public LatLng Center { get; set; }

        /// <summary>In metres.</summary>
        public double Radius { get; set; }

        public int StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public int FillColor { get; set; }

        public void Remove()
        {
            map.Remove(this);
        }
    }
}
