/*
 * Shows a searchable list of countries and returns the chosen one to the caller. The activity asks
 * a ProfileViewModel to load countries, the adapter draws rows from the view model's ItemsCountry
 * collection and redraws whenever that collection changes, and a tap serializes the chosen country
 * to JSON, puts it in the result intent and closes the activity. The search box reloads the list
 * as the user types.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common.Api;
using Android.Gms.Location;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Common;
using static Dorvedor.CloudModels.Countries;
using Newtonsoft.Json;

namespace Dorvedor.Droid
{
    [Activity(Label = "CountriesActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CountriesActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.activity_countries;
        private ProfileViewModel ViewModel { get; set; }
        private EditText SearchEditText;
        private CountryAdapter adapter { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            base.ToolbarTitle("Select country");

            this.ViewModel = new ProfileViewModel() { TokenListener = this.TokenListener };

            RecyclerView recyclerView = FindViewById<RecyclerView>(Resource.Id.RecyclerView);
            recyclerView.HasFixedSize = true;
            recyclerView.SetAdapter(adapter = new CountryAdapter(this,ViewModel));
            recyclerView.SetLayoutManager(new LinearLayoutManager(this, LinearLayoutManager.Vertical, false));

            this.SearchEditText = base.FindViewById<EditText>(Resource.Id.SearchEditText);
            this.SearchEditText.AfterTextChanged += (sender, e) =>
            {
                string text = e.Editable.ToString();
                // Under three characters the filter is dropped and the full list reloads: typing
                // "ab" loads with an empty filter, "abc" loads with "abc".
                if (text.Length < 3)
                {
                    ViewModel.LoadCountries("", "");
                    return;
                }
                ViewModel.LoadCountries(text, "");
            };

            ViewModel.LoadCountries("", "");
            adapter.ItemClick += Adapter_ItemClick;
        }

        private void Adapter_ItemClick(object sender, RecyclerClickEventArgs e)
        {
            // e.Position indexes ItemsCountry directly, so the adapter rows must stay in the same
            // order as that collection.
            var item = ViewModel.ItemsCountry[e.Position];
            string json = JsonConvert.SerializeObject(item);
            var intent = new Intent();
            // The caller reads the chosen country back from the COUNTRY_JSON extra when this
            // activity ends with Result.Ok.
            intent.PutExtra("COUNTRY_JSON", json);
            this.SetResult(Result.Ok, intent);
            this.Finish();
        }
    }

    /// <summary>
    /// Rows mirror the view model's ItemsCountry one to one: ItemCount is its count and row n shows
    /// element n.
    /// </summary>
    class CountryAdapter : BaseRecycleViewAdapter
    {
        ProfileViewModel viewModel;
        private Activity activity;
        public CountryAdapter(Activity activity,ProfileViewModel viewModel) : base()
        {
            this.viewModel = viewModel;
            this.activity = activity;
            // Subscribing here ties refreshes to the collection: every add, remove or reset
            // triggers a full redraw.
            this.viewModel.ItemsCountry.CollectionChanged += CollectionChanged;
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = null;
            view = LayoutInflater.From(parent.Context)
                    .Inflate(Resource.Layout.item_countries, parent, false);

            CountryViewHolder vh = new CountryViewHolder(view, OnClick, OnLongClick);
            return vh;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            CountryInfo item = viewModel.ItemsCountry[position];

            var viewHolder = holder as CountryViewHolder;
            viewHolder.TitleTextView.Text = item.name;
            // The dialing code is shown with a leading plus, so a code of 44 displays as +44.
            viewHolder.DescriptionTextView.Text = "+" + item.dialing_code;
        }

        public override int ItemCount
        {
            get { return viewModel.ItemsCountry.Count; }
        }

        void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // NotifyDataSetChanged goes through RunOnUiThread so a change raised on any thread
            // still redraws the list on the UI thread.
            activity.RunOnUiThread(NotifyDataSetChanged);
        }
    }

    public class CountryViewHolder : RecyclerView.ViewHolder
    {
        public CountryViewHolder(View itemView, Action<RecyclerClickEventArgs> clickListener,
                            Action<RecyclerClickEventArgs> longClickListener) : base(itemView)
        {
            TitleTextView = itemView.FindViewById<TextView>(Resource.Id.TitleTextView);
            DescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.DescriptionTextView);
            // AdapterPosition is read at click time, not at bind time, so the position stays right
            // after the list has been refreshed.
            itemView.Click += (sender, e) => clickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
            itemView.LongClick += (sender, e) => longClickListener(new RecyclerClickEventArgs { View = itemView, Position = AdapterPosition });
        }

        public TextView TitleTextView { get; set; }
        public TextView DescriptionTextView { get; set; }
    }
}
