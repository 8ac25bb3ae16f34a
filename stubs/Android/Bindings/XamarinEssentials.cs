// Stand-in for Xamarin.Essentials (Location, Geolocation, Geocoding, Share and the exceptions the app catches):
// the fix is the location the device was given, places come from places.json, and a share is kept for the device to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Best = 5,
    }

    public class GeolocationRequest
    {
        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>Null when the device has no fix.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            var fix = AndroidStandIn.Bindings.Location;
            return Task.FromResult(fix == null ? null : new Location(fix[0], fix[1]));
        }
    }

    public static class Geocoding
    {
        /// <summary>
        /// The places of places.json whose name matches the text (case aside): the same name first, then the longest
        /// name the text contains, then names that contain the text; none for unknown text.
        /// </summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            string text = address.Trim().ToLowerInvariant();
            IEnumerable<Location> found = text.Length == 0 ? Enumerable.Empty<Location>() : AndroidStandIn.Bindings.Places
                .Select(p => (Place: p, Name: p.Name.ToLowerInvariant()))
                .Where(p => text.Contains(p.Name) || p.Name.Contains(text))
                .OrderBy(p => p.Name == text ? 0 : 1)
                .ThenByDescending(p => text.Contains(p.Name) ? p.Name.Length : 0)
                .Select(p => new Location(p.Place.Latitude, p.Place.Longitude))
                .ToList();
            return Task.FromResult(found);
        }
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string Uri { get; set; }
    }

    public static class Share
    {
        /// <summary>Opens the share sheet: the device shows AndroidStandIn.Bindings.LastShare.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            AndroidStandIn.Bindings.LastShare = request;
            return Task.CompletedTask;
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
    }

    public class PermissionException : UnauthorizedAccessException
    {
    }
}
