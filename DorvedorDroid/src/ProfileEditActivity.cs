/*
 * Opens an edit screen for a single profile field, using one of the signup fragments. OnCreate
 * reads the "JSON" intent extra as a ProfileItem and picks the fragment type mapped to its
 * ProfileField. It then shows that fragment under a tag made from the field's numeric value. The
 * save button later finds the fragment through that same tag. It awaits the fragment's validation
 * and closes the activity only when the fragment reports that it can continue. The "JSON_COMPLETE"
 * extra is passed unchanged to every fragment created through SwitchFragment.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Android.Content.PM;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.OS;
using Common;
using Dorvedor.Droid.Helpers;

namespace Dorvedor.Droid
{
    [Activity(Label = "ProfileEditActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ProfileEditActivity : BaseActivity
    {
        protected override int LayoutResource =>
            Resource.Layout.ProfileEditView;

        string json { get; set; }
        string jsonComplete { get; set; }
        ProfileItem info { get; set; }

        /// <summary>
        /// Maps each editable profile field to the fragment type that edits it. Several fields
        /// share SignUp1Fragment, but each field still gets its own tag, because the tag comes from
        /// the field and not from the type.
        /// </summary>
        Dictionary<ProfileField, Type> fieldFragments;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.Window.SetBackgroundDrawableResource(Resource.Drawable.mine_gradient);

            fieldFragments = new Dictionary<ProfileField, Type>()
            {
                {ProfileField.MobilePhone, typeof(SignUp4Fragment)},
                {ProfileField.Password, typeof(ProfileChangePasswordFragment)},
                {ProfileField.Birthdate, typeof(SignUp1Fragment)},
                {ProfileField.Program,typeof(SignUp1Fragment)},
                {ProfileField.University, typeof(SignUp1Fragment)},
                {ProfileField.Email, typeof(SignUp1Fragment)},
                {ProfileField.Nationality, typeof(SignUp1Fragment)},
                {ProfileField.Budget,typeof(SignUp1Fragment)},
                {ProfileField.Bio, typeof(SignUp2Fragment)},
                {ProfileField.DesireDates,typeof(SignUp3Fragment)},
                {ProfileField.Picture,typeof(SignUp5Fragment)},
                {ProfileField.Letter,typeof(SignUp6Fragment)},
                {ProfileField.ID,typeof(SignUp7Fragment)},
                {ProfileField.ProofOfIncome,typeof(SignUp8Fragment)},
                {ProfileField.References,typeof(SignUp9Fragment)}
            };

            // json only selects which field to edit. jsonComplete is the payload handed to the
            // fragment when SwitchFragment creates it.
            json = this.Intent.GetStringExtra("JSON");
            jsonComplete = this.Intent.GetStringExtra("JSON_COMPLETE");
            info = Newtonsoft.Json.JsonConvert.DeserializeObject<ProfileItem>(json);

            // A field with no entry in the map gets no fragment, so the container stays empty for
            // it.
            if (fieldFragments.ContainsKey(info.ProfileField))
            {
                SwitchFragment(((int)info.ProfileField).ToString(), fieldFragments[info.ProfileField]);
            }

            var saveBtn = FindViewById<TextView>(Resource.Id.saveBtn);

            saveBtn.Click += ProfileEditActivity_Click;
        }

        private async void ProfileEditActivity_Click(object sender, EventArgs e)
        {
            // The lookup tag must match the one built in OnCreate, (int)info.ProfileField as a
            // string. For example, a field whose enum value is 3 is found under "3".
            ISignupFragment currentFragment = (ISignupFragment)SupportFragmentManager.FindFragmentByTag(((int)info.ProfileField).ToString());
            await currentFragment.ValidateFields();

            // CanContinue is read only after ValidateFields completes. When it is false, the
            // activity stays open on the same fragment.
            if (currentFragment.CanContinue)
            {
                SnackMessage("Saved correctly");
                Finish();
            }

        }

        /// <summary>
        /// Hides the optional tagToHide fragment, then shows the fragment for tag, creating it
        /// first if the manager does not hold it yet. All of this happens in one animated
        /// transaction.
        /// </summary>
        public void SwitchFragment(string tag, Type type, string tagToHide = null)
        {
            var ft = SupportFragmentManager.BeginTransaction();
            ft.SetCustomAnimations(Resource.Animation.fade_in, Resource.Animation.fade_out);

            if (tagToHide != null)
            {
                var toHideFragment = SupportFragmentManager.FindFragmentByTag(tagToHide);
                ft.Hide(toHideFragment);
            }

            Android.Support.V4.App.Fragment fragment = SupportFragmentManager.FindFragmentByTag(tag);
            if (fragment != null)
            {
                ft.Show(fragment);
            }
            else
            {
                // The type must have a parameterless constructor and implement ISignupFragment.
                // The throwaway instance only serves to call NewInstance, and the fragment that
                // call returns is the one added to the container under tag.
                fragment = ((ISignupFragment)Activator.CreateInstance(type)).NewInstance(this, jsonComplete);
                ft.Add(Resource.Id.container_layout, fragment, tag);
            }

            ft.Commit();
        }
    }
}
