/*
 * Runs a nine-page sign-up wizard in which one activity hosts a fragment per page and each shown
 * fragment collects part of the user's profile. The activity tracks CurrentPage. Next, Skip and
 * Back move between pages by hiding the old fragment and showing or creating the new one under a
 * page tag, and the matching progress dot is lit. Step fragments are found by building the class
 * name from the page number and are created through ISignupFragment.NewInstance. Each step can
 * prefill its fields from optional ProfileCompleteInfo JSON, then validates and sends its data
 * through a ProfileViewModel before the activity reads CanContinue. After the last page the
 * sign-up is marked complete and MapActivity opens.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Dorvedor.Droid;
using Common;
using Common.Helpers;
using static Dorvedor.CloudModels.Countries;
using Android.Support.V7.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using UniversalImageLoader.Core;
using UniversalImageLoader.Core.Listener;
using Android.Support.V4.View;
using Android.Views.Animations;
using Android.Transitions;
using System.Collections.Generic;
using Android.Appwidget;
using Android.Support.V4.Content;
using Android.Provider;
using Plugin.Media;
using Android.Gms.Maps;
using Android.Gms.Location;
using Android.Gms.Maps.Model;
using UniversalImageLoader.Core.Assist;
using Android.Locations;
using Android.Graphics.Drawables.Shapes;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Android.Runtime;
using Android.Support.V7.App;
using ContactsPreviewLayout;

namespace Dorvedor.Droid {
    /// <summary>
    /// Portrait only, and AdjustResize makes the window shrink when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "SignUpInfoActivity", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SignUpInfoActivity : BaseActivity
    {
        /// <summary>
        /// Page numbers are 1-based; the value is 0 only until OnCreate shows page 1, and
        /// RefreshActiveIndicator uses that 0 to skip clearing a previous dot.
        /// </summary>
        private int CurrentPage = 0;
        /// <summary>
        /// Fragments are tagged prefix plus page number through GetTag, e.g. page 3 is tagged
        /// "SIGNUP3", so they can be found again with FindFragmentByTag.
        /// </summary>
        private string tagPrefix = "SIGNUP";
        private string indicatorPrefix = "SignupIndicator";
        /// <summary>
        /// Number of the last page: reaching it relabels the Next button, and NextPage on it
        /// finishes the wizard instead of advancing.
        /// </summary>
        private readonly int PageCount = 9;
        private CardView NextCardView;
        /// <summary>
        /// Maps "SignupIndicator1" to "SignupIndicator9" onto the dot views; a page outside 1 to 9
        /// makes the dictionary lookup in RefreshActiveIndicator throw.
        /// </summary>
        private Dictionary<string, int> indicators;
        private TextView NextTextView;

        protected override int LayoutResource => Resource.Layout.activity_signup_info;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Window.SetBackgroundDrawableResource(Resource.Drawable.bg_screen);
            indicators = new Dictionary<string, int>();
            indicators.Add(indicatorPrefix + 1, Resource.Id.viewIndicator1);
            indicators.Add(indicatorPrefix + 2, Resource.Id.viewIndicator2);
            indicators.Add(indicatorPrefix + 3, Resource.Id.viewIndicator3);
            indicators.Add(indicatorPrefix + 4, Resource.Id.viewIndicator4);
            indicators.Add(indicatorPrefix + 5, Resource.Id.viewIndicator5);
            indicators.Add(indicatorPrefix + 6, Resource.Id.viewIndicator6);
            indicators.Add(indicatorPrefix + 7, Resource.Id.viewIndicator7);
            indicators.Add(indicatorPrefix + 8, Resource.Id.viewIndicator8);
            indicators.Add(indicatorPrefix + 9, Resource.Id.viewIndicator9);

            NextCardView = FindViewById<CardView>(Resource.Id.NextCardView);
            NextTextView = FindViewById<TextView>(Resource.Id.NextTextView);

            // This runs while CurrentPage is still 0, so only dot 1 is lit; CurrentPage is set
            // afterwards because RefreshActiveIndicator reads it as the page being left.
            RefreshActiveIndicator(1);
            CurrentPage = 1;
            // Nothing is shown yet, so there is no tag to hide, and page 1's type is given
            // directly instead of being looked up by name.
            SwitchFragment(tagPrefix + 1, typeof(SignUp1Fragment), null);

            NextCardView.Click += (e, s) => { NextPage(); };
            NextTextView.Click += (e, s) => { NextPage(); };
        }

        /// <summary>
        /// Validates the current page and then advances or, on the last page, completes. With skip
        /// true, validation is not run and the stored CanContinue is ignored, so the move always
        /// happens. Being async void, callers cannot await it.
        /// </summary>
        public async void NextPage(bool skip = false)
        {
            var tagOldFragment = GetTag(CurrentPage);
            // The fragment for CurrentPage is found by its tag and must implement ISignupFragment;
            // ValidateFields sets CanContinue, which is read right after.
            var currentFragment = (ISignupFragment)SupportFragmentManager.FindFragmentByTag(tagOldFragment);

            if (CurrentPage >= PageCount)
            {
                if (!skip)
                    await currentFragment.ValidateFields();

                if (currentFragment.CanContinue || skip)
                    CompletedSteps();
            }   
            else
            {
                if (!skip)
                    await currentFragment.ValidateFields();

                if (currentFragment.CanContinue || skip)
                {
                    var page = CurrentPage + 1;
                    var tagNextFragment = GetTag(page);
                    // Builds the next page's class name from its number, e.g. page 2 gives
                    // "Dorvedor.Droid.SignUp2Fragment". Type.GetType with only a
                    // namespace-qualified name searches the calling assembly and the core library.
                    var className = $"Dorvedor.Droid.SignUp{page}Fragment";
                    var fragmentType = Type.GetType(className);

                    // If no type matches, an error toast is shown and CurrentPage stays unchanged.
                    if (fragmentType == null)
                    {
                        Toast.MakeText(this, "Ha ocurrido un error", ToastLength.Long).Show();
                        return;
                    }

                    // The dot is refreshed before CurrentPage is incremented, because
                    // RefreshActiveIndicator dims the dot of CurrentPage.
                    SwitchFragment(tagNextFragment, fragmentType, tagOldFragment);
                    RefreshActiveIndicator(page);

                    CurrentPage++;
                    // e.g. moving from page 8 to 9 makes CurrentPage equal PageCount, so the
                    // button reads "Complete!"; any other page reads "Next".
                    if (CurrentPage == PageCount)
                        NextTextView.Text = "Complete!";
                    else
                        NextTextView.Text = "Next";
                }
            }            
        }

        /// <summary>
        /// On page 1 the activity closes with Result.Canceled. Otherwise the previous page is shown
        /// again; earlier pages were only hidden, so SwitchFragment finds the existing instance by
        /// tag and reuses it rather than creating a new one.
        /// </summary>
        public void BackPage()
        {
            if(CurrentPage <= 1)
            {
                SetResult(Result.Canceled);
                Finish();
            }
            else
            {
                var page = CurrentPage - 1;
                var tagNextFragment = GetTag(page);
                var tagHide = GetTag(CurrentPage);
                var className = $"Dorvedor.Droid.SignUp{page}Fragment";
                var fragmentType = Type.GetType(className);

                if (fragmentType == null)
                {
                    Toast.MakeText(this, "Ha ocurrido un error", ToastLength.Long).Show();
                    return;
                }

                // The same slide-in-right animation as forward moves is used, and the dot is
                // refreshed before CurrentPage is decremented.
                SwitchFragment(tagNextFragment, fragmentType, tagHide);
                RefreshActiveIndicator(page);
                CurrentPage--;
                // Going back can never land on the last page, so the label is always reset to
                // "Next".
                NextTextView.Text = "Next";
            }
        }

        /// <summary>
        /// Stores the completed flag, opens MapActivity with ClearTop, which clears activities
        /// above an existing MapActivity instance in the task, and finishes this activity.
        /// </summary>
        private void CompletedSteps()
        {
            LoginPreferences.SetSignupProcessComplete(true);
            var intent = new Intent(this, typeof(MapActivity));
            intent.SetFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            Finish();
        }

        public string GetTag(int page)
        {
            return $"{tagPrefix}{page}";
        }

        /// <summary>
        /// Does everything in one transaction: hides the fragment tagged tagToHide, then shows the
        /// fragment tagged tag if it exists, or otherwise creates one and adds it to
        /// SignupInfoFragmentView under that tag so later lookups find it.
        /// </summary>
        public void SwitchFragment(string tag, Type type, string tagToHide = null)
        {
            var transaction = SupportFragmentManager.BeginTransaction();
            // Custom animations must be set before the hide, show or add operations they should
            // apply to.
            transaction.SetCustomAnimations(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);

            if (tagToHide != null)
            {
                var fragmentHide = SupportFragmentManager.FindFragmentByTag(tagToHide);
                transaction.Hide(fragmentHide);
            }

            var fragment = SupportFragmentManager.FindFragmentByTag(tag);

            if (fragment != null)
                transaction.Show(fragment);
            else
            {
                // Activator.CreateInstance needs a public parameterless constructor and a type
                // that implements ISignupFragment; that throwaway object only serves to call
                // NewInstance, which returns the fragment actually added.
                var instance = ((ISignupFragment)Activator.CreateInstance(type)).NewInstance(this);
                transaction.Add(Resource.Id.SignupInfoFragmentView, instance, tag);
            }

            // Commit schedules the transaction, and the fragment manager runs it later on the main
            // thread.
            transaction.Commit();
        }

        /// <summary>
        /// Each dot view holds an Active and an UnActive card, and one of the two is visible at a
        /// time. The dot of CurrentPage is dimmed (skipped while CurrentPage is 0), then nextPage's
        /// dot is lit. Moving from 3 to 4 dims dot 3 and lights dot 4.
        /// </summary>
        public void RefreshActiveIndicator(int nextPage)
        {
            if(CurrentPage > 0)
            {
                var viewIndicator = FindViewById<View>(indicators[indicatorPrefix + CurrentPage]);
                var activeView = viewIndicator.FindViewById<CardView>(Resource.Id.Active);
                var unActiveView = viewIndicator.FindViewById<CardView>(Resource.Id.UnActive);

                activeView.Visibility = ViewStates.Gone;
                unActiveView.Visibility = ViewStates.Visible;
            }

            var nextViewIndicator = FindViewById<View>(indicators[indicatorPrefix + nextPage]);
            var nextActiveView = nextViewIndicator.FindViewById<CardView>(Resource.Id.Active);
            var nextUnActiveView = nextViewIndicator.FindViewById<CardView>(Resource.Id.UnActive);

            nextActiveView.Visibility = ViewStates.Visible;
            nextUnActiveView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Always passes true to the base, whatever enabled is, then relabels the button and gives
        /// its layout weight 1.5. The listener check keeps repeated calls from stacking skip
        /// handlers, each of which would call NextPage(true).
        /// </summary>
        public override void SkipButton(bool enabled, TextView SkipTextView)
        {
            base.SkipButton(true, SkipTextView);
            SkipTextView.Text = "Complete later";
            LinearLayout.LayoutParams skipParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 1.5f);
            FindViewById<LinearLayout>(Resource.Id.SkipCardViewLL).LayoutParameters = skipParams;
            if (!SkipTextView.HasOnClickListeners)
            {
                SkipTextView.Click += (e, s) => { NextPage(true); };
            }
        }

        /// <summary>
        /// The base is told not to add its own handler (addEvent false), and this override attaches
        /// BackPage instead.
        /// </summary>
        public override void BackButton(bool enabled, CardView BackButtonCardView, bool addEvent)
        {
            base.BackButton(true, BackButtonCardView, false);
            BackButtonCardView.Click += (e, s) => { BackPage(); };
        }

        /// <summary>
        /// The system back key steps back one page, and on page 1 cancels the activity, instead of
        /// using the default back behavior.
        /// </summary>
        public override void OnBackPressed()
        {
            BackPage();
        }
    }

    /// <summary>
    /// Step 1 collects birth date, program, university, nationality and budget, and sends them
    /// through ProfileViewModel.ValidateAndSendStep1.
    /// </summary>
    public class SignUp1Fragment : Android.Support.V4.App.Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {
        /// <summary>
        /// This value, not the date text, is what gets sent; it stays at the current time until
        /// prefilled or picked.
        /// </summary>
        private DateTime SelectedDateTime = DateTime.Now;
        public BaseActivity activity;

        private EditText DateEditText;
        private EditText ProgramEditText;
        private EditText UniversityEditText;
        private EditText NationalityEditText;
        private EditText BudgetEditText;
        private string JSON;
        /// <summary>
        /// Set by ValidateFields and read by SignUpInfoActivity.NextPage right after awaiting it.
        /// </summary>
        public bool CanContinue { get; set; }

        private ProfileViewModel ViewModel {get; set; }

        /// <summary>
        /// The activity creates steps through the interface, and both overloads forward to the
        /// static factory.
        /// </summary>
        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
                                        => NewInstance(_activity, json);

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity)
                => NewInstance(_activity);

        /// <summary>
        /// The activity and JSON are kept in fields only, and Arguments is an empty Bundle.
        /// </summary>
        public static SignUp1Fragment NewInstance(BaseActivity _activity, string json = null) =>
                new SignUp1Fragment { Arguments = new Bundle(), activity = _activity, JSON = json };

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // When NewInstance did not set the field, the hosting activity is used and must be a
            // BaseActivity.
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };

            // Newtonsoft throws on a null string but returns null for empty text, so without JSON
            // CompleteInfo is null and nothing is prefilled.
            JSON = string.IsNullOrEmpty(JSON) ? "" : JSON;
            ProfileCompleteInfo CompleteInfo = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            var view = inflater.Inflate(Resource.Layout.activity_signup1, container, false);

            DateEditText = view.FindViewById<EditText>(Resource.Id.dobTextView);
            ProgramEditText = view.FindViewById<EditText>(Resource.Id.programTextView);
            UniversityEditText = view.FindViewById<EditText>(Resource.Id.universityTextView);
            NationalityEditText = view.FindViewById<EditText>(Resource.Id.nationalityTextView);
            BudgetEditText = view.FindViewById<EditText>(Resource.Id.budgetTextView);

            if(CompleteInfo != null)
            {
                // Missing dates leave the text empty and keep SelectedDateTime at its default, and
                // a budget of 0 or less is shown empty, which ValidateFields sends back as 0.
                DateEditText.Text = CompleteInfo.Birthdate.HasValue ? CompleteInfo.Birthdate.Value.ToString(Constants.DateFormat) : "";
                SelectedDateTime = CompleteInfo.Birthdate.HasValue ? CompleteInfo.Birthdate.Value : SelectedDateTime;
                NationalityEditText.Text = CompleteInfo.Nationality;
                BudgetEditText.Text = CompleteInfo.Budget <= 0 ? "" : CompleteInfo.Budget.ToString();
                UniversityEditText.Text = CompleteInfo.University;
                ProgramEditText.Text = CompleteInfo.Program;
            }
           

            var userName = view.FindViewById<TextView>(Resource.Id.userName);
            userName.Text = $"Hello, {activity.GetUserInfo().name}";


            // Tapping the date field opens a date picker, and tapping the program field opens the
            // program list dialog.
            DateEditText.Click += (e, s) => { OnClickDateEditText(); };
            ProgramEditText.Click += (e, s) => { ProgramDialog(); };
            return view;
        }

        /// <summary>
        /// Shows a dialog listing ViewModel.ProgramList; tapping an entry writes it into the
        /// program field and closes the dialog.
        /// </summary>
        public void ProgramDialog()
        {
            Android.App.AlertDialog alertDialog;
            View dialogView = activity.LayoutInflater.Inflate(Resource.Layout.dialog_programs, null);
            // Only the builder wrapper is disposed; the dialog it created stays in alertDialog.
            using (Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(activity))
            {
                builder.SetView(dialogView);

                alertDialog = builder.Create();
            }

            // The list that feeds the adapter is the same one indexed by e.Position, so a tapped
            // row maps to its text.
            List<string> items = ViewModel.ProgramList.ToList<string>();

            ArrayAdapter<string> adapter = new ArrayAdapter<string>(activity, Android.Resource.Layout.SimpleListItem1, items);

            ListView programList = dialogView.FindViewById<ListView>(Resource.Id.ProgramListView);
            programList.Adapter = adapter;

            programList.ItemClick += (s, e) =>
           {
               ProgramEditText.Text = items[e.Position];
               alertDialog.Hide();
               alertDialog.Dismiss();
               alertDialog.Cancel();
           };

            alertDialog.Show();
        }

        private void OnClickDateEditText()
        {
            var date = SelectedDateTime;
            // DatePickerDialog months are 0-based while DateTime months are 1-based, e.g. March is
            // 3 in DateTime and 2 for the picker.
            var dateDialog = new DatePickerDialog(activity, OnDateSet, date.Year, date.Month - 1, date.Day);
            dateDialog.Show();
        }

        public void OnDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            SelectedDateTime = e.Date;
            // The date is formatted with Constants.DateFormat in the current culture, then
            // title-cased with en-CA casing rules.
            DateEditText.Text = new System.Globalization.CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedDateTime.ToString(Constants.DateFormat));
        }

        public async Task ValidateFields()
        {
            string University = UniversityEditText.Text;
            string Program = ProgramEditText.Text;
            string Nationality = NationalityEditText.Text;
            // An empty budget is sent as 0. Any other text is converted with the current culture's
            // number rules; text that is no number is refused.
            double Budget = 0.00;
            if (!string.IsNullOrEmpty(BudgetEditText.Text) && !double.TryParse(BudgetEditText.Text, out Budget))
            {
                // The view model is not called, and the message goes through the same snack bar as
                // its own failures.
                OnFail("Check entered data");
                CanContinue = false;
                return;
            }

            // SelectedDateTime is sent even when the date field is empty, in which case it still
            // holds its default value.
            CanContinue = await ViewModel.ValidateAndSendStep1(University, Program, Nationality, Budget, SelectedDateTime);
        }

        /// <summary>
        /// These ProfileViewModel.IViewListener callbacks let the view model show failures as a
        /// snack bar and show or hide the activity's loader while it works.
        /// </summary>
        public void OnFail(string message)
        {
            activity.SnackMessage(message, true);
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

    /// <summary>
    /// Step 2 collects a bio, with the same creation, prefill and listener pattern as step 1.
    /// </summary>
    public class SignUp2Fragment : Android.Support.V4.App.Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {
        public BaseActivity activity;
        private string JSON;
        public bool CanContinue { get; set; }
        private ProfileViewModel ViewModel { get; set; }
        private EditText BioEditText;

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
                                        => NewInstance(_activity, json);

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity)
                => NewInstance(_activity);

        public static SignUp2Fragment NewInstance(BaseActivity _activity, string json = null) =>
                new SignUp2Fragment { Arguments = new Bundle(), activity = _activity, JSON = json };

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };

            // Empty or missing JSON deserializes to null, so the bio is left blank.
            JSON = string.IsNullOrEmpty(JSON) ? "" : JSON;
            ProfileCompleteInfo CompleteInfo = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            var view = inflater.Inflate(Resource.Layout.activity_signup2, container, false);

            BioEditText = view.FindViewById<EditText>(Resource.Id.bioTextView);

            if(CompleteInfo != null)
            {
                BioEditText.Text = CompleteInfo.Bio;
            }

            return view;
        }

        public async Task ValidateFields()
        {
            // No local checks are made; the view model alone decides whether the wizard may
            // continue.
            CanContinue = await ViewModel.ValidateAndSendStep2(BioEditText.Text);
        }

        public void OnFail(string message)
        {
            activity.SnackMessage(message, true);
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

    /// <summary>
    /// Step 3 picks an arrival date and a departure date, where departure must come a whole number
    /// of months after arrival.
    /// </summary>
    public class SignUp3Fragment : Android.Support.V4.App.Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {
        private DateTime SelectedArrivalDateTime = DateTime.Now;
        /// <summary>
        /// By default departure is one month after the current time, matching the reset done when
        /// arrival changes.
        /// </summary>
        private DateTime SelectedDepartureDateTime = DateTime.Now.AddMonths(1);
        public BaseActivity activity;
        private EditText ArrivalEditText, DepartureEditText;
        private string JSON;
        public bool CanContinue { get; set; }
        private ProfileViewModel ViewModel { get; set; }

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
                                        => NewInstance(_activity, json);

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity)
                => NewInstance(_activity);

        public static SignUp3Fragment NewInstance(BaseActivity _activity, string json = null) =>
                new SignUp3Fragment { Arguments = new Bundle(), activity = _activity, JSON = json };

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };
            JSON = string.IsNullOrEmpty(JSON) ? "" : JSON;
            ProfileCompleteInfo CompleteInfo = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            var view = inflater.Inflate(Resource.Layout.activity_signup3, container, false);

            ArrivalEditText = view.FindViewById<EditText>(Resource.Id.ArrivalTextView);
            DepartureEditText = view.FindViewById<EditText>(Resource.Id.DepartureTextView);

            if (CompleteInfo != null)
            {
                // Dates that are missing leave their text empty, and the selected value keeps its
                // default.
                ArrivalEditText.Text = CompleteInfo.DesiredDateFrom.HasValue ? CompleteInfo.DesiredDateFrom.Value.ToString(Constants.DateFormat) : "";
                DepartureEditText.Text = CompleteInfo.DesiredDateTo.HasValue ? CompleteInfo.DesiredDateTo.Value.ToString(Constants.DateFormat) : "";
                SelectedArrivalDateTime = CompleteInfo.DesiredDateFrom.HasValue ? CompleteInfo.DesiredDateFrom.Value : SelectedArrivalDateTime;
                SelectedDepartureDateTime = CompleteInfo.DesiredDateTo.HasValue ? CompleteInfo.DesiredDateTo.Value : SelectedDepartureDateTime;
            }

            ArrivalEditText.Click += (e, s) => { OnClickDateEditText(true); };
            DepartureEditText.Click += (e, s) => { OnClickDateEditText(false); };

            return view;
        }

        private void OnClickDateEditText(bool arrival)
        {
            // Opens the picker on the stored date for the tapped field, with the same 0-based
            // month shift as step 1.
            var date = arrival ? SelectedArrivalDateTime : SelectedDepartureDateTime;
            DatePickerDialog dateDialog = null;
            if (arrival)
            {
                dateDialog = new DatePickerDialog(activity, OnArrivalDateSet, date.Year, date.Month - 1, date.Day);
            }
            else
            {
                dateDialog = new DatePickerDialog(activity, OnDepartureDateSet, date.Year, date.Month - 1, date.Day);

            }
            dateDialog.Show();

        }

        public void OnDepartureDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // diff is the picked date minus (arrival plus one month): with arrival on 10 March,
            // picking 5 April gives −5 days and is refused.
            var diff = e.Date - SelectedArrivalDateTime.AddMonths(1);
            var dateSpan = DateTimeSpan.CompareDates(SelectedArrivalDateTime, e.Date);

            if (diff.Days < 0)
            {
                activity.SnackMessage("Incorrect date", true);
                return;
            }
            // The span from arrival must contain at least one whole month and no extra days.
            if (dateSpan.Months < 1 || dateSpan.Days != 0)
            {
                activity.SnackMessage("Only full months can be selected", true);
                return;
            }

            // Only an accepted date is stored; a refused pick keeps the previous departure value
            // and text.
            SelectedDepartureDateTime = e.Date;
            DepartureEditText.Text = new System.Globalization.CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedDepartureDateTime.ToString(Constants.DateFormat));

        }

        public void OnArrivalDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // TimeSpan.Days truncates toward zero, so today at midnight minus the current time
            // (say −15 hours) gives 0 and is accepted, while yesterday (−39 hours) gives −1 and is
            // refused.
            if ((e.Date - DateTime.Now).Days < 0)
            {
                activity.SnackMessage("Incorrect date", true);
                return;
            }
            SelectedArrivalDateTime = e.Date;
            ArrivalEditText.Text = new System.Globalization.CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedArrivalDateTime.ToString(Constants.DateFormat));
            // A new arrival replaces departure with arrival plus one month, so the pair meets the
            // whole-month rule again and any earlier departure is dropped.
            SelectedDepartureDateTime = SelectedArrivalDateTime.AddMonths(1);
            DepartureEditText.Text = new System.Globalization.CultureInfo("en-CA").TextInfo.ToTitleCase(SelectedDepartureDateTime.ToString(Constants.DateFormat));
        }

        public async Task ValidateFields()
        {
            // The text is checked rather than the stored dates, because the stored dates hold
            // defaults even when nothing was chosen.
            if (string.IsNullOrEmpty(ArrivalEditText.Text) || string.IsNullOrEmpty(DepartureEditText.Text))
            {
                CanContinue = false;
                activity.SnackMessage("You must complete the fields", true);
                return;
            }

            CanContinue = await ViewModel.ValidateAndSendStep3(SelectedArrivalDateTime, SelectedDepartureDateTime);
        }

        public void OnFail(string message)
        {
            activity.SnackMessage(message, true);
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

    /// <summary>
    /// Step 4 collects a dialing code and phone number, shows a flag for the country, and lets the
    /// user pick a country from CountriesActivity.
    /// </summary>
    public class SignUp4Fragment : Android.Support.V4.App.Fragment, ISignupFragment, ProfileViewModel.IViewListener
    {
        public BaseActivity activity;
        /// <summary>
        /// Flag images are fetched from this base address plus a two-letter country code and
        /// ".png".
        /// </summary>
        private static string FlagBaseURL = "http://www.geognos.com/api/en/countries/flag/";
        private string JSON;

        private EditText PhoneEditText;
        private EditText PhoneCodeTextView;
        private ImageView FlagImageView;

        public bool CanContinue { get; set; }
        private ProfileViewModel ViewModel { get; set; }
        /// <summary>
        /// Request code for the country picker, matched again in OnActivityResult.
        /// </summary>
        public static int INTENT_COUNTRY_ACTIVITY = 1006;

        /// <summary>
        /// Keeps the view it is given; OnLoadingComplete does nothing and OnLoadingFailed defers to
        /// the base listener.
        /// </summary>
        public class MySimpleImageLoadingListener : SimpleImageLoadingListener
        {
            private View _imageview;

            public MySimpleImageLoadingListener(View imageview)
            {
                _imageview = imageview;
            }

            public override void OnLoadingComplete(string imageUri, View imageview, Bitmap loadedimage)
            {

            }

            public override void OnLoadingFailed(string imageUri, View view, FailReason failReason)
            {
                base.OnLoadingFailed(imageUri, view, failReason);
            }
        }
        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity, string json)
                                        => NewInstance(_activity, json);

        Android.Support.V4.App.Fragment ISignupFragment.NewInstance(BaseActivity _activity)
                => NewInstance(_activity);

        public static SignUp4Fragment NewInstance(BaseActivity _activity, string json = null) =>
                new SignUp4Fragment { Arguments = new Bundle(), activity = _activity, JSON = json };


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            activity = activity ?? (BaseActivity)Activity;
            ViewModel = new ProfileViewModel(this)
            {
                TokenListener = activity.TokenListener
            };


            JSON = string.IsNullOrEmpty(JSON) ? "" : JSON;
            ProfileCompleteInfo CompleteInfo = JsonConvert.DeserializeObject<ProfileCompleteInfo>(JSON);

            var view = inflater.Inflate(Resource.Layout.activity_signup4, container, false);

            PhoneEditText = view.FindViewById<EditText>(Resource.Id.phoneTextView);
            PhoneCodeTextView = view.FindViewById<EditText>(Resource.Id.phoneCodeTextView);
            FlagImageView = view.FindViewById<ImageView>(Resource.Id.flagUser);

            // Flag code used when the saved phone code maps to no country with a dialing code.
            var countryCode = "MX";
            if (CompleteInfo != null)
            {
                // A stored value of "0" or an empty one is shown as empty, and the code gets a
                // plus sign, e.g. a stored "52" becomes "+52".
                PhoneEditText.Text = string.IsNullOrEmpty(CompleteInfo.Phone) || CompleteInfo.Phone == "0" ? "" : CompleteInfo.Phone;
                PhoneCodeTextView.Text = string.IsNullOrEmpty(CompleteInfo.PhoneCode) || CompleteInfo.PhoneCode == "0" ? "" : $"+{CompleteInfo.PhoneCode}";

                var countryInfo = ViewModel.GetCountryByPhoneCode(CompleteInfo.PhoneCode);

                if(countryInfo != null && !string.IsNullOrEmpty(countryInfo.dialing_code))
                    countryCode = countryInfo.a2_iso;

            }
            // Both the flag and the country-code button open the country picker.
            view.FindViewById<ImageView>(Resource.Id.flagUser).Click += SignUp4Fragment_Click;
            view.FindViewById<ImageView>(Resource.Id.btnCountryCode).Click += SignUp4Fragment_Click;

            // Sets up the activity's image loader with a placeholder drawable before loading the
            // flag for countryCode.
            activity.InitImageLoader(true, Resource.Drawable.likes_square_b);
            activity.imageLoader.DisplayImage($"{FlagBaseURL}{countryCode}.png", FlagImageView, activity.ImageLoaderOptions);

            return view;
        }

        private void SignUp4Fragment_Click(object sender, EventArgs e)
        {
            // Started from the fragment, so the request code is matched in this fragment's
            // OnActivityResult.
            StartActivityForResult(new Intent(Activity, typeof(CountriesActivity)), INTENT_COUNTRY_ACTIVITY);
        }


        public async Task ValidateFields()
        {
            // The code is sent as shown, including its plus sign, and the view model decides
            // whether both values are valid.
            CanContinue = await ViewModel.ValidateAndSendStep4(PhoneCodeTextView.Text, PhoneEditText.Text);
        }

        public void OnFail(string message)
        {
            activity.SnackMessage(message, true);
        }

        public void OnLoadingStart()
        {
            activity.Loader.Show();
        }

        public void OnLoadingFinish()
        {
            activity.Loader.Hide();
        }

        /// <summary>
        /// The picked country arrives as JSON under "COUNTRY_JSON", and its dialing code and flag
        /// replace the current ones.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Results with another request code or not marked Ok are ignored.
            if(resultCode == (int)Result.Ok && requestCode == INTENT_COUNTRY_ACTIVITY)
            {
                var json = data.GetStringExtra("COUNTRY_JSON");
                var country = JsonConvert.DeserializeObject<CountryInfo>(json);

                // Only the code and flag change; the typed phone number is kept.
                PhoneCodeTextView.Text = $"+{country.dialing_code}";
                activity.imageLoader.DisplayImage($"{FlagBaseURL}{country.a2_iso}.png", FlagImageView, activity.ImageLoaderOptions);

            }
        }
    }
}
