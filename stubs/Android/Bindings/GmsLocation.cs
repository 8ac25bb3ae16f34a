// Stand-in for the Xamarin.GooglePlayServices.Location binding (Android.Gms.Location): the fused provider's last fix is
// the location the device was given; also the Play Services Base namespaces the app imports (Android.Gms.Common(.Api)).
using System.Threading.Tasks;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Android.App.Activity activity)
        {
            return new FusedLocationProviderClient();
        }
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        internal FusedLocationProviderClient()
        {
        }

        /// <summary>Null when the device has no fix.</summary>
        public Task<Android.Locations.Location> GetLastLocationAsync()
        {
            var fix = AndroidStandIn.Bindings.Location;
            var location = fix == null ? null : new Android.Locations.Location("fused") { Latitude = fix[0], Longitude = fix[1] };
            return Task.FromResult(location);
        }
    }
}

namespace Android.Gms.Common.Api
{
    /// <summary>Stand-in: a namespace exists in a referenced assembly only through a type; the app imports this one and uses nothing.</summary>
    internal static class NamespaceMarker
    {
    }
}
