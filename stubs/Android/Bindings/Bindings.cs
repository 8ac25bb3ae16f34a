// Stand-in host hooks (not Android API) for the third-party bindings: what the device gives them (its location,
// a picture file, the card billing answer) and what a person sees of them (the map, the share sheet).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Xamarin.Essentials;

namespace AndroidStandIn
{
    public static class Bindings
    {
        static readonly object gate = new object();
        static double[] location;
        static List<Place> places;

        /// <summary>The last map created (by a SupportMapFragment); null before any.</summary>
        public static GoogleMap Map { get; internal set; }

        /// <summary>The picture file the device offers to the camera, the gallery and the album picker; null: the person cancels.</summary>
        public static string PictureFile { get; set; }

        /// <summary>False (the default): Stripe declines every card. Set only by a test's own call.</summary>
        public static bool StripeAccepts { get; set; }

        /// <summary>The last share sheet the app opened; null before any.</summary>
        public static ShareTextRequest LastShare { get; internal set; }

        /// <summary>Gives the device a location fix.</summary>
        public static void SetLocation(double latitude, double longitude)
        {
            lock (gate)
                location = new[] { latitude, longitude };
        }

        /// <summary>Taps the visible marker with this title on the map, on the UI thread (as Host.Tap does a view).</summary>
        public static void ClickMarker(string title)
        {
            var map = Map ?? throw new InvalidOperationException("no map is shown");
            var marker = Host.Run(() => map.StandInMarkers.LastOrDefault(m => m.Visible && m.Title == title))
                ?? throw new InvalidOperationException("no visible marker '" + title + "' on the map");
            Host.Run(() => map.StandInClickMarker(marker));
        }

        /// <summary>Taps the map at a point, on the UI thread.</summary>
        public static void ClickMap(double latitude, double longitude)
        {
            var map = Map ?? throw new InvalidOperationException("no map is shown");
            Host.Run(() => map.StandInClickMap(new LatLng(latitude, longitude)));
        }

        /// <summary>The device's fix as {latitude, longitude}, or null when it has none.</summary>
        internal static double[] Location
        {
            get
            {
                lock (gate)
                    return location;
            }
        }

        /// <summary>The place list of places.json, embedded in this assembly.</summary>
        internal static IReadOnlyList<Place> Places
        {
            get
            {
                lock (gate)
                    return places ??= LoadPlaces();
            }
        }

        static List<Place> LoadPlaces()
        {
            var assembly = typeof(Bindings).Assembly;
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("places.json", StringComparison.Ordinal))
                ?? throw new InvalidOperationException("places.json is not embedded in " + assembly.GetName().Name);
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var document = JsonDocument.Parse(stream))
                return document.RootElement.EnumerateArray()
                    .Select(p => new Place(p.GetProperty("name").GetString(), p.GetProperty("lat").GetDouble(), p.GetProperty("lng").GetDouble()))
                    .ToList();
        }
    }

    internal sealed record Place(string Name, double Latitude, double Longitude);
}
