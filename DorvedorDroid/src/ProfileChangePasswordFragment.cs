/*
 * Hosts the change-password step of a profile flow: it inflates two password fields and, when
 * ValidateFields is called, passes their text to a ProfileViewModel that checks and sends the
 * change. The view model reports progress and errors back through the listener methods, which
 * drive the host activity's loader and snackbar, and the validation result is left in CanContinue.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Dorvedor;
using System.Threading.Tasks;
using Plugin.CurrentActivity;
using Common;
using Newtonsoft.Json;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Profile edit page that collects a new password and its confirmation. The view model reports back
    /// through the IViewListener methods below.
    /// </summary>
    public class ProfileChangePasswordFragment : Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {
        public BaseActivity activity;
        private bool canContinue;
        private EditText PasswordEditText;
        private EditText ConfirmPasswordEditText;
        public bool CanContinue { get => canContinue; set => canContinue = value; }
        private string JSON { get; set; }
        private ProfileViewModel ViewModel { get; set; }

        /// <summary>
        /// Both explicit interface members forward to the static factory, so a fragment made
        /// through ISignupFragment is set up the same way.
        /// </summary>
        Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
        {
            return NewInstance(_activity, json);
        }
        Fragment ISignupFragment.NewInstance(BaseActivity _activity)
        {
            return NewInstance(_activity);
        }
        /// <summary>
        /// The activity and JSON are kept in fields, not in Arguments, so only this instance holds
        /// them. A fragment recreated by the system takes its host activity and has no JSON.
        /// </summary>
        public static ProfileChangePasswordFragment NewInstance(BaseActivity _activity, string json = null)
        {
            ProfileChangePasswordFragment fragment = new ProfileChangePasswordFragment { Arguments = new Bundle(), activity = _activity, JSON = json };
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A fragment recreated by the system has no activity field, so it falls back to its
            // host, which must be a BaseActivity for the cast to work.
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this) { TokenListener = activity.TokenListener };

            // A missing JSON string becomes empty before it is deserialized.
            this.JSON = string.IsNullOrEmpty(this.JSON) ? "" : this.JSON;
            ProfileCompleteInfo item = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            var view = inflater.Inflate(Resource.Layout.fragment_second_profile_password, container, false);
            this.PasswordEditText = view.FindViewById<EditText>(Resource.Id.PasswordEditText);
            this.ConfirmPasswordEditText = view.FindViewById<EditText>(Resource.Id.ConfirmPasswordEditText);
                        
            return view;
        }

        public async Task ValidateFields()
        {
            // CanContinue only holds the result after the returned task completes; read before
            // that, it still has its previous value.
            this.CanContinue = await ViewModel.ValidateAndSendChangePassword(PasswordEditText.Text, ConfirmPasswordEditText.Text);
        }

        public void OnFail(string message)
        {
            // Shows the view model's message in the activity's snackbar, with a Close action.
            activity.SnackMessage(message, true, "Close", null);
        }

        public void OnLoadingStart()
        {
            activity.Loader.Show();
        }

        public void OnLoadingFinish()
        {
            activity.Loader.Hide();
        }
    }
}
