/*
 * Static helpers for Android activities. One converts a dp length to pixels using the activity's
 * screen density. The other requests a best-accuracy device location and returns null when that
 * fails.
 */
namespace Dorvedor.Droid.Helpers
{
    public static class Functions
    {
        public static int ConvertDpToPixel(float dp, BaseActivity context)
        {
            Android.Content.Res.Resources resources = context.Resources;
            Android.Util.DisplayMetrics metrics = resources.DisplayMetrics;
            // Scales by DensityDpi over the default density of 160 dpi, so 10 dp at 480 dpi gives
            // 10 * 3 = 30 px.
            float px = dp * ((float)metrics.DensityDpi / ((float)Android.Util.DisplayMetricsDensity.Default));
            // Convert.ToInt32 rounds to the nearest whole number instead of truncating, so 29.7 px
            // becomes 30.
            return System.Convert.ToInt32(px);
        }

        public async static System.Threading.Tasks.Task<Xamarin.Essentials.Location> GetLocation()
        {
            try
            {
                var request = new Xamarin.Essentials.GeolocationRequest(Xamarin.Essentials.GeolocationAccuracy.Best);
                return await Xamarin.Essentials.Geolocation.GetLocationAsync(request);
            }
            catch (Xamarin.Essentials.FeatureNotSupportedException)
            {
            }
            catch (Xamarin.Essentials.FeatureNotEnabledException)
            {
            }
            catch (Xamarin.Essentials.PermissionException)
            {
            }
            catch (System.Exception)
            {
                // Unable to get location
            }

            // Reached after any caught exception. Callers must handle a null result.
            return null;
        }
    }
}
