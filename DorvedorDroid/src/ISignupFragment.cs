/*
 * Contract for a signup step. Two factories build a fragment for an activity, optionally from
 * JSON, and ValidateFields runs asynchronously beside a settable CanContinue flag.
 */
using Android.Graphics.Drawables;
using Android.Support.V4.App;

namespace Dorvedor.Droid
{
    public interface ISignupFragment
    {
        Android.Support.V4.App.Fragment NewInstance(BaseActivity _activity);
        Android.Support.V4.App.Fragment NewInstance(BaseActivity _activity, string json);
        System.Threading.Tasks.Task ValidateFields();

        bool CanContinue { get; set; }
    }
}
