/*
 * Shows the search filter screen, which has six categories of toggle cards: property type, price,
 * size, bedrooms, bathrooms and amenities. Selections live in TemporaryFilters, keyed by each
 * category's position in the list GetFilterConfig returns, with one bool per item. OnCreate seeds
 * TemporaryFilters from a copy of SharedObjects.ActiveFilters, or with all-false defaults. It then
 * wires every card. Each card view stores its category and item indices as JSON in a hidden text
 * field, so a click handler can locate its state. Apply publishes TemporaryFilters to
 * SharedObjects, and Clear publishes a fresh all-false set. Both then finish with Result.Ok.
 */
using Android.App;
using Android.Content.PM;
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using EDMTDevBubbleViewBinding.Droid;
using Android.Graphics;
using Android.Net;
using Android.Support.Design.Internal;
using Newtonsoft.Json;
using Dorvedor.Droid.Helpers;

namespace Dorvedor.Droid
{
    [Activity(Label = "SearchFilterActivity", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class SearchFilterActivity : BaseActivity
    {
        protected override int LayoutResource =>
            Resource.Layout.SearchFilterLayout;

        /// <summary>
        /// Holds the view ids of the item slots inside each category layout. Item n of a category
        /// lives in the slot with id ItemViews[n], so a category can show at most eight items.
        /// </summary>
        private List<int> ItemViews;

        /*
         * Object to preserve temporaly filters, on questo activity is finished without applying filters
         * the temporary filters are discarded
         */
        public Dictionary<int, List<bool>> TemporaryFilters;

        /// <summary>
        /// Button to apply filters 
        /// </summary>
        private Android.Support.V7.Widget.CardView ApplyFilterCardView { get;
            set; }

        /// <summary>
        /// The order is required. TemporaryFilters must exist before Fill, because Fill reads
        /// TemporaryFilters[i][n] to choose which card of each item is visible.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ToolbarTitle("Search Filter");

            ApplyFilterCardView = FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.filterActionCardView);
            ApplyFilterCardView.Click += ApplyFilterCardView_Click;

            // GetFilterConfig only looks up existing views by id, so the base layout must already
            // be inflated at this point.
            var filters = GetFilterConfig();

            //Initialize Temporary filters
            InitActiveFilters(filters);


            //Fill all views
            Fill(filters);

            //Enable Skip Button
            SkipButton(true);

        }

        /// <summary>
        /// bbutton click to save temporal filters
        /// </summary>
        private void ApplyFilterCardView_Click(object sender, EventArgs e)
        {
            // Shares the TemporaryFilters dictionary itself rather than a copy. A later visit
            // clones it again in InitActiveFilters, so edits on that visit do not reach
            // SharedObjects until Apply is pressed.
            SharedObjects.ActiveFilters = TemporaryFilters;
            this.SetResult(Result.Ok);
            this.Finish();
        }

        /// <summary>
        /// Reuses the skip control as a Clear action, with ClearFilterTextView_Click as its click
        /// handler.
        /// </summary>
        public override void SkipButton(bool enabled, TextView SkipTextView = null)
        {
            base.SkipButton(enabled, SkipTextView);
            // The skip control is reused as Clear; SkipButton(bool) passes the toolbar's text view
            // here.
            SkipTextView.Text = "Clear";
            SkipTextView.Click += ClearFilterTextView_Click;
        }

        private void ClearFilterTextView_Click(object sender, EventArgs e)
        {
            // Clearing SharedObjects.ActiveFilters first stops InitActiveFilters from cloning the
            // old selection. InitActiveFilters then falls through to its all-false defaults, built
            // from a fresh GetFilterConfig, and those defaults are published as the active
            // filters.
            SharedObjects.ActiveFilters = null;
            InitActiveFilters(GetFilterConfig());
            SharedObjects.ActiveFilters = TemporaryFilters;
            this.SetResult(Result.Ok);
            this.Finish();
        }

        /// <summary>
        /// Binds every item of every category. Each item gets its label, off and on icons, click
        /// handlers, and the visibility matching its TemporaryFilters state. Each item also gets
        /// its JSON position tag, which ChangeFilterStatus parses.
        /// </summary>
        private void Fill(List<SearchFilterInfo> filters)
        {
            // Counts categories in list order, so i matches the dictionary keys that
            // InitActiveFilters assigned from the same ordering.
            int i = 0;
            foreach (var info in filters)
            {
                for (int n = 0; n < info.Descriptions.Count; n++)
                {
                    // The slot is searched inside the category's own layout, because every
                    // category reuses the same filterItem ids.
                    var view = info.view.FindViewById<View>(ItemViews[n]);
                    view.FindViewById<TextView>(Resource.Id.DetailClothContentEachResult).Text = info.Descriptions[n];

                    var notSelectedCard = view.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewUnselected);
                    var selectedCard = view.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewSelected);
                    // Both cards keep their icon in a child with the id Unselected. The unselected
                    // card shows the Off drawable and the selected card shows the On drawable.
                    notSelectedCard.FindViewById<ImageView>(Resource.Id.Unselected).SetImageResource(info.ImageResources[n].Off);
                    selectedCard.FindViewById<ImageView>(Resource.Id.Unselected).SetImageResource(info.ImageResources[n].On);

                    // Both cards of an item share one handler. Only one of them is visible at a
                    // time, so a click always toggles from the current state.
                    notSelectedCard.Click += ChangeFilterStatus;
                    selectedCard.Click += ChangeFilterStatus;

                    //Set selected status to the filter
                    if (TemporaryFilters[i][n])
                    {
                        notSelectedCard.Visibility = ViewStates.Gone;
                        selectedCard.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        notSelectedCard.Visibility = ViewStates.Visible;
                        selectedCard.Visibility = ViewStates.Gone;
                    }

                    //save info into textview to detect the category and params
                    view.FindViewById<TextView>(Resource.Id.addressOrderNumber).Text = (JsonConvert.SerializeObject(new FilterRuntimeSavedConfigs { Category = i, Filter = n }));

                }
                // Moves to the next category key once all of this category's items are bound.
                i++;
            }
        }

        /// <summary>
        /// Toggles one item. It reads the position JSON from the clicked card's parent, flips the
        /// matching bool in TemporaryFilters and swaps the visible card. In single-select
        /// categories it also clears every sibling.
        /// </summary>
        private void ChangeFilterStatus(object sender, EventArgs e)
        {
            var card = (Android.Support.V7.Widget.CardView)sender;
            // The card's direct parent must be a LinearLayout that also contains the
            // addressOrderNumber text view written by Fill, otherwise the cast or the lookup
            // fails.
            var principalView = (LinearLayout)card.Parent;
            var savedConfigs = principalView.FindViewById<TextView>(Resource.Id.addressOrderNumber).Text;

            // The text holds a FilterRuntimeSavedConfigs object. For example,
            // {"Filter":1,"Category":0} is the second item of the first category, "Apartment".
            var config = JsonConvert.DeserializeObject<FilterRuntimeSavedConfigs>(savedConfigs);
            var category = config.Category;
            var filterPosition = config.Filter;
            // Rebuilding the config is only a way to reach the category's layout view. No
            // selection state is read from it.
            var filters = GetFilterConfig();
            var filterInfo = filters[category];

            var filterItem = filterInfo.view.FindViewById<View>(ItemViews[filterPosition]);
            var notSelectedCard = filterItem.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewUnselected);
            var selectedCard = filterItem.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewSelected);

            // The new state is the opposite of the stored state, so a click on a selected item
            // deselects it.
            var willEnable = !TemporaryFilters[category][filterPosition];

            if (willEnable)
            {
                notSelectedCard.Visibility = ViewStates.Gone;
                selectedCard.Visibility = ViewStates.Visible;

                // In a single-select category, only one item stays on. For example, with House on
                // (TemporaryFilters[0] = [true,false]), tapping Apartment shows the unselected
                // card for House and sets [0][0] to false, and the final assignment makes it
                // [false,true]. Tapping Apartment again sets it back to [false,false], so a
                // single-select category can end with nothing chosen.
                if (!filterInfo.MultipleSelect)
                {
                    //Un-select all
                    int n = 0;
                    foreach (var desc in filterInfo.Descriptions)
                    {
                        if (n != filterPosition)
                        {
                            var itemView = filterInfo.view.FindViewById<View>(ItemViews[n]);
                            itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewUnselected).Visibility = ViewStates.Visible;
                            itemView.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.cardViewSelected).Visibility = ViewStates.Gone;
                            TemporaryFilters[category][n] = false;
                        }
                        n++;
                    }
                }

            }
            else
            {
                // Turning an item off never changes its siblings, whether or not the category
                // allows multiple selections.
                notSelectedCard.Visibility = ViewStates.Visible;
                selectedCard.Visibility = ViewStates.Gone;

            }

            // The stored flag is written last, after the sibling loop, so the loop's `n !=
            // filterPosition` check does not reset the item just chosen.
            TemporaryFilters[category][filterPosition] = willEnable;
        }

        /// <summary>
        /// Builds the static definition of every category on each call. A category holds its layout
        /// view, whether it allows multiple selections, and the parallel per-item lists of labels,
        /// icon pairs and default states. The view lookups return the activity's existing views, so
        /// repeated calls refer to the same widgets.
        /// </summary>
        private List<SearchFilterInfo> GetFilterConfig()
        {
            var PriceView = base.FindViewById<View>(Resource.Id.PriceLayout);
            var PropertyTypeView = base.FindViewById<View>(Resource.Id.PropertyTypeLayout);
            var SizeView = base.FindViewById<View>(Resource.Id.SizeLayout);
            var BedroomsView = base.FindViewById<View>(Resource.Id.BedroomsLayout);
            var BathroomsView = base.FindViewById<View>(Resource.Id.BathroomsLayout);
            var AmenitiesView = base.FindViewById<View>(Resource.Id.AmenitiesLayout);


            // The order of this list defines the category keys: 0 property type, 1 price, 2 size,
            // 3 bedrooms, 4 bathrooms, 5 amenities. Stored ActiveFilters depend on this order, so
            // reordering entries changes what saved selections mean.
            return new List<SearchFilterInfo>()
            {
                new SearchFilterInfo
                {
                    // Property type is the only category with MultipleSelect false, so House and
                    // Apartment behave as a radio pair in ChangeFilterStatus.
                    view = PropertyTypeView,
                    MultipleSelect = false,
                    ActiveItem = new List<bool>()
                    {
                        false,
                        false
                    },
                    Descriptions = new List<string>()
                    {
                        "House",
                        "Apartment"
                    },
                    ImageResources = new List<SearchFilterImages>()
                    {
                        new SearchFilterImages
                        {
                            // In each pair, On is the icon for the selected card and Off is the
                            // icon for the unselected card, as applied in Fill.
                            On = Resource.Drawable.ic_house_orange,
                            Off = Resource.Drawable.ic_house
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_building_orange,
                            Off = Resource.Drawable.ic_building
                        },
                    }
                },
                new SearchFilterInfo
                {
                    view = PriceView,
                    MultipleSelect = true,
                    ActiveItem = new List<bool>()
                    {
                        false,
                        false,
                        false,
                        false
                    },
                    Descriptions = new List<string>()
                    {
                        "$0-$850",
                        "$850-$1,700",
                        "$1,700-$3,000",
                        "+$3,000"

                    },
                    ImageResources = new List<SearchFilterImages>()
                    {
                        new SearchFilterImages
                        {
                            // Each category's Descriptions, ImageResources and ActiveItem lists
                            // must have the same length. Fill indexes ImageResources by the
                            // position in Descriptions, and TemporaryFilters by that same
                            // position.
                            On   = Resource.Drawable.detail_cloth_price_orange,
                            Off =Resource.Drawable.detail_cloth_price_black,
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.detail_cloth_price_orange2,
                            Off =Resource.Drawable.detail_cloth_price_black2,
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.detail_cloth_price_orange3,
                            Off =Resource.Drawable.detail_cloth_price_black3,
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.detail_cloth_price_orange4,
                            Off =Resource.Drawable.detail_cloth_price_black4,
                        },
                    },
                },
                new SearchFilterInfo
                {
                    view = SizeView,
                    MultipleSelect = true,
                    ActiveItem = new List<bool>
                    {
                        false,
                        false,
                        false,
                        false
                    },
                    Descriptions = new List<string>
                    {
                        "0 - 500",
                        "501 - 1000",
                        "1001 - 1500",
                        "+1500"
                    },
                    ImageResources = new List<SearchFilterImages>
                    {
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_size1_orange,
                            Off = Resource.Drawable.ic_size1
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_size2_orange,
                            Off = Resource.Drawable.ic_size2
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_size3_orange,
                            Off = Resource.Drawable.ic_size3
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_size4_orange,
                            Off = Resource.Drawable.ic_size4
                        },
                    }
                },
                new SearchFilterInfo
                {
                    view = BedroomsView,
                    MultipleSelect = true,
                    ActiveItem = new List<bool>
                    {
                        false,
                        false,
                        false,
                        false
                    },
                    Descriptions = new List<string>()
                    {
                        "Studio",
                        "1",
                        "2",
                        "3 or +"
                    },
                    ImageResources = new List<SearchFilterImages>()
                    {
                        new SearchFilterImages
                        {
                            // Here the first label, "Studio", uses the _4 drawables, while labels
                            // "1", "2" and "3 or +" use the _1, _2 and _3 drawables.
                            On = Resource.Drawable.ic_bedroom_orange_4,
                            Off = Resource.Drawable.ic_bedroom_4
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bedroom_orange_1,
                            Off = Resource.Drawable.ic_bedroom_1
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bedroom_orange_2,
                            Off = Resource.Drawable.ic_bedroom_2
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bedroom_orange_3,
                            Off = Resource.Drawable.ic_bedroom_3
                        },
                    }
                },
                new SearchFilterInfo
                {
                    view = BathroomsView,
                    MultipleSelect = true,
                    ActiveItem = new List<bool>
                    {
                        false,
                        false,
                        false,
                        false
                    },
                    Descriptions = new List<string>
                    {
                        "none",
                        "1",
                        "2",
                        "3 or more"
                    },
                    ImageResources = new List<SearchFilterImages>()
                    {
                        new SearchFilterImages
                        {
                            // This follows the same pairing as bedrooms: "none" takes the _4
                            // drawables, and the numbered labels take _1 to _3.
                            On = Resource.Drawable.ic_bathroom_orange_4,
                            Off =  Resource.Drawable.ic_bathroom_4
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bathroom_orange_1,
                            Off =  Resource.Drawable.ic_bathroom_1
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bathroom_orange_2,
                            Off =  Resource.Drawable.ic_bathroom_2
                        },
                        new SearchFilterImages
                        {
                            On = Resource.Drawable.ic_bathroom_orange_3,
                            Off =  Resource.Drawable.ic_bathroom_3
                        },
                    }
                },
                new SearchFilterInfo
                {
                    view = AmenitiesView,
                    MultipleSelect = true,
                    ActiveItem = new List<bool>
                    {
                        false,
                        false,
                        false,
                        false,
                        false,
                        false,
                        false,
                        false
                    },
                    Descriptions = new List<string>{
                        "Private Security",
                        "Elevator",
                        "Laundry Room",
                        "Furnished",
                        "Own Backyard",
                        "Gym",
                        "Common Garden",
                        "Lounge Room"
                    },
                    ImageResources = new List<SearchFilterImages>()
                    {
                        new SearchFilterImages
                        {
                            // Amenities use one checkbox icon pair for all eight items. Eight is
                            // also the number of slots in ItemViews.
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                        new SearchFilterImages
                        {
                            On   = Resource.Drawable.ic_check_box_selected,
                            Off  = Resource.Drawable.ic_check_box_unselected
                        },
                    }
                }
            };

        }

        /// <summary>
        /// Initialize filter, the filter is cloned or filled with a default status
        /// </summary>
        /// <param name="filters"></param>
        private void InitActiveFilters(List<SearchFilterInfo> filters)
        {

            // Works on a deep copy, so toggling on this screen leaves the published selection
            // untouched until Apply or Clear replaces it.
            TemporaryFilters = SharedObjects.ActiveFilters != null ? CloneActiveFilters(SharedObjects.ActiveFilters) : null;

            if (TemporaryFilters == null)
            {
                var i = 0;
                var defaultFilters = new Dictionary<int, List<bool>>();
                foreach (var filter in filters)
                {
                    // With nothing published yet, the category's own ActiveItem list (all false)
                    // becomes its entry and is stored directly, not copied. Key i is the
                    // category's position in filters.
                    defaultFilters.Add(i, filter.ActiveItem);
                    i++;
                }
                TemporaryFilters = defaultFilters;
            }
        }

        /// <summary>
        /// Clone the active filters to temporary filters, this is done In order to cancel or accept the changes
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        private Dictionary<int, List<bool>> CloneActiveFilters(Dictionary<int, List<bool>> dic)
        {
            // Copies each bool list element by element into a new list under the same key. This
            // way, changes to TemporaryFilters never reach the lists held by
            // SharedObjects.ActiveFilters.
            var resultObject = new Dictionary<int, List<bool>>();

            foreach (var item in dic)
            {
                var list = new List<bool>();
                foreach (var isActive in item.Value)
                {
                    list.Add(isActive);
                }
                resultObject.Add(item.Key, list);
            }

            return resultObject;
        }

        /// <summary>
        /// ItemViews is filled in the constructor, so it is ready before OnCreate calls Fill.
        /// </summary>
        public SearchFilterActivity() : base()
        {
            ItemViews = new List<int>()
            {
                Resource.Id.filterItem1,
                Resource.Id.filterItem2,
                Resource.Id.filterItem3,
                Resource.Id.filterItem4,
                Resource.Id.filterItem5,
                Resource.Id.filterItem6,
                Resource.Id.filterItem7,
                Resource.Id.filterItem8,
            };
        }

        /// <summary>
        /// Describes one category. The view is the layout holding its item slots. The three lists
        /// are indexed by item position, and position n is shown in slot ItemViews[n].
        /// </summary>
        private class SearchFilterInfo
        {
            public View view { get; set; }

            public bool MultipleSelect { get; set; }

            public List<string> Descriptions { get; set; }

            public List<SearchFilterImages> ImageResources { get; set; }

            /// <summary>
            /// Supplies the all-false defaults that InitActiveFilters uses when no active filters
            /// are published.
            /// </summary>
            public List<bool> ActiveItem { get; set; }
        }

        /// <summary>
        /// Holds the drawable resource ids for one item: On for the selected card and Off for the
        /// unselected card.
        /// </summary>
        private class SearchFilterImages
        {
            public int On { get; set; }

            public int Off { get; set; }
        }

        /// <summary>
        /// Shape of the JSON that Fill stores in each item view and ChangeFilterStatus reads back.
        /// </summary>
        class FilterRuntimeSavedConfigs
        {
            /// <summary>
            /// The item's index within its category, used for ItemViews and the bool list.
            /// </summary>
            public int Filter;
            /// <summary>
            /// The category's index in GetFilterConfig's list, which is also its key in
            /// TemporaryFilters.
            /// </summary>
            public int Category;
            public bool WillEnable;
        }
    }
}
