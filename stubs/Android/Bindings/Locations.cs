// Stand-in for Mono.Android's Android.Locations (Location, Geocoder, Address): great-circle distances, and reverse
// geocoding over the small place list of places.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        const double EarthRadius = 6371008.8;

        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; }

        public virtual double Latitude { get; set; }

        public virtual double Longitude { get; set; }

        /// <summary>results[0]: the great-circle distance in metres; results[1], when there: the initial bearing in degrees.</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            // This uses a sphere of mean radius, where Android solves on the WGS84 ellipsoid, so
            // distances can differ by up to about half a percent. Android's final bearing in
            // results[2] is never written.
            double lat1 = Radians(startLatitude), lat2 = Radians(endLatitude), dLng = Radians(endLongitude - startLongitude);
            double h = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLng / 2), 2);
            results[0] = (float)(2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h))));
            if (results.Length > 1)
                results[1] = Bearing(lat1, lat2, dLng);
        }

        static double Radians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        static float Bearing(double lat1, double lat2, double dLng)
        {
            double y = Math.Sin(dLng) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLng);
            return (float)(Math.Atan2(y, x) * 180 / Math.PI);
        }
    }

    public class Address : Java.Lang.Object
    {
        internal Address(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public virtual double Latitude { get; set; }

        public virtual double Longitude { get; set; }
    }

    /// <summary>Knows the places of places.json: a point's addresses are those places within a kilometre, nearest first.</summary>
    public sealed class Geocoder : Java.Lang.Object
    {
        const float Near = 1000;

        public Geocoder(Context context)
        {
        }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            var results = new float[1];
            return AndroidStandIn.Bindings.Places
                .Select(p =>
                {
                    Location.DistanceBetween(latitude, longitude, p.Latitude, p.Longitude, results);
                    return (Place: p, Distance: results[0]);
                })
                .Where(p => p.Distance <= Near)
                .OrderBy(p => p.Distance)
                .Take(maxResults)
                .Select(p => new Address(p.Place.Latitude, p.Place.Longitude))
                .ToList();
        }
    }
}
