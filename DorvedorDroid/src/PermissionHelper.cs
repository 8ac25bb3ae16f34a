/*
 * Holds the permission sets the app asks for and wraps the support-library calls that request and
 * check them. A caller passes a permission array and a request id to PermissionsRequest, and
 * Android reports the user's answer back to the activity under that id. GrantedPermission answers
 * yes or no for a single permission.
 */
using System.Runtime;
using Android.Annotation;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Common;

namespace Dorvedor.Droid
{
    public static class PermissionHelper
    {
      

		/// <summary>
		/// Default set for the overload that takes no array; it holds the same two location
		/// permissions as LocationPermissions.
		/// </summary>
		static readonly string[] AllAppPermissions =
		{
			Android.Manifest.Permission.AccessFineLocation,
			Android.Manifest.Permission.AccessCoarseLocation
		};

		public static readonly string[] LocationPermissions =
		{
			Android.Manifest.Permission.AccessFineLocation,
			Android.Manifest.Permission.AccessCoarseLocation
		};

		public static readonly string[] CameraGalleryPermissions =
		{
			Android.Manifest.Permission.Camera,
			Android.Manifest.Permission.ReadExternalStorage,
			Android.Manifest.Permission.WriteExternalStorage
		};

		public static readonly string[] StoragePermissions =
		{
			Android.Manifest.Permission.ReadExternalStorage,
			Android.Manifest.Permission.WriteExternalStorage
		};

		public static void PermissionsRequest(BaseActivity Activity, string[] RequiredPermissions, int RequestId)
        {
            // The rationale check always looks at fine location, whatever array is passed. Either
            // branch makes the same request.
            if (ActivityCompat.ShouldShowRequestPermissionRationale(Activity, Android.Manifest.Permission.AccessFineLocation))
            {
				ActivityCompat.RequestPermissions(Activity, RequiredPermissions, RequestId);
			}
            else
            {
				ActivityCompat.RequestPermissions(Activity, RequiredPermissions, RequestId);
			}
		}

		public static void PermissionsRequest(BaseActivity Activity, int RequestId)
        {
			PermissionsRequest(Activity, AllAppPermissions, RequestId);
		}
		public static bool GrantedPermission(BaseActivity activity, string permission)
		{
            return ContextCompat.CheckSelfPermission(activity, permission) == Permission.Granted;
        }
	}
}
