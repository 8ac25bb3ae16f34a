using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Dorvedor.Droid
{
    /// <summary>
    /// Launcher. With a stored token it goes straight on; otherwise it offers log in, guest and sign
    /// up. A user goes on to the sign-up steps until they are complete, then to the map; a guest goes
    /// straight to the map. It shows its form again when the map logs out or the steps are left
    /// from the first one, and also when the steps finish: they open the map themselves and return
    /// Canceled, so the form stands under that map.
    /// </summary>
    [Activity(Label = "Dorvedor", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class LoginActivity : BaseActivity, LoginViewModel.IViewListener, SignupViewModel.IViewListener
    {
        public static int INTENT_SIGNUP_INFO_ACTIVITY = 1001;
        public static int INTENT_MAP_ACTIVITY = 1002;

        protected override int LayoutResource => Resource.Layout.activity_login;

        LoginViewModel LoginViewModel { get; set; }
        SignupViewModel SignupViewModel { get; set; }
        LinearLayout FormLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            LoginViewModel = new LoginViewModel(this) { TokenListener = TokenListener };
            SignupViewModel = new SignupViewModel(this) { TokenListener = TokenListener };
            FormLayout = FindViewById<LinearLayout>(Resource.Id.LoginFormLayout);

            FindViewById<CardView>(Resource.Id.LoginCardView).Click += (s, e) =>
            {
                LoginViewModel.User = FindViewById<EditText>(Resource.Id.LoginUserEditText).Text;
                LoginViewModel.Password = FindViewById<EditText>(Resource.Id.LoginPasswordEditText).Text;
                LoginViewModel.OnLoginClick();
            };
            FindViewById<CardView>(Resource.Id.GuestCardView).Click += (s, e) => LoginViewModel.OnLoginClick(true);
            FindViewById<CardView>(Resource.Id.SignupCardView).Click += (s, e) => SignupViewModel.OnClick(
                FindViewById<EditText>(Resource.Id.SignupEmailEditText).Text,
                FindViewById<EditText>(Resource.Id.SignupNameEditText).Text,
                FindViewById<EditText>(Resource.Id.SignupSurnameEditText).Text,
                FindViewById<EditText>(Resource.Id.SignupPasswordEditText).Text);

            if (LoginPreferences.IsLogged())
                GoOn();
            else
                FormLayout.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Both view models report here, possibly off the UI thread.
        /// </summary>
        public void OnLoginSuccess(Token token)
        {
            RunOnUiThread(() =>
            {
                TokenListener.SaveTokenData(token);
                GoOn();
            });
        }

        public void OnLoginFail(string message)
        {
            RunOnUiThread(() => SnackMessage(message, true, "Close"));
        }

        void GoOn()
        {
            FormLayout.Visibility = ViewStates.Gone;
            if (!LoginPreferences.GetSignupProcessComplete() && GetUserInfo().rol != "guest")
                StartActivityForResult(new Intent(this, typeof(SignUpInfoActivity)), INTENT_SIGNUP_INFO_ACTIVITY);
            else
                StartActivityForResult(new Intent(this, typeof(MapActivity)), INTENT_MAP_ACTIVITY);
        }

        /// <summary>
        /// The map reports Ok on log out. The steps report Canceled both when left from the first one
        /// and when they finish, having opened the map themselves; either way the form shows again.
        /// Any other return (the map closed with back) closes the app.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if ((requestCode == INTENT_MAP_ACTIVITY && resultCode == Result.Ok)
                || (requestCode == INTENT_SIGNUP_INFO_ACTIVITY && resultCode == Result.Canceled))
                FormLayout.Visibility = ViewStates.Visible;
            else
                Finish();
        }
    }
}
