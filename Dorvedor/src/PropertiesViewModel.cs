/*
 * Loads rental listings from the server, flattens each one into a PropertyItem, and narrows the
 * list with checkbox-style filters. ExecuteLoadItemsCommand fills Items and then copies it into
 * FullItems, the unfiltered source. FilterProperties restarts from FullItems on each call and runs
 * six stages in a fixed order, each stage replacing Items with a new collection. Results reach the
 * view only through IViewListener: OnSuccess after a load or a filter pass, and OnFail when a load
 * yields nothing.
 */
using Common;
using Dorvedor.CloudModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvedor
{
    public class PropertiesViewModel : BaseViewModel
    {
        IViewListener ViewListener { get; set; }
        /// <summary>
        /// Copy of the last successful load that every filter pass starts from. It is replaced with
        /// a new collection, not refilled in place.
        /// </summary>
        public ObservableCollection<PropertyItem> FullItems { get; set; }
        /// <summary>
        /// Loading refills this same instance, but each filter stage assigns a new collection, so a
        /// view must re-read this property on OnSuccess instead of keeping the old reference.
        /// </summary>
        public ObservableCollection<PropertyItem> Items { get; set; }

        /// <summary>
        /// Display rank of photo types, lowest first. Any type not listed gets rank 1000 and sorts
        /// after all of these.
        /// </summary>
        public Dictionary<string, int> ImagesOrder = new Dictionary<string, int>(){
            { "mainroom", 1 },
            { "livingroom", 2 },
            { "kitchen", 3 },
            { "bathroom", 4 },
            { "exterior", 5 },
            { "floorplan", 6 },
            { "room_1", 7 },
            { "room_2", 8 },
            { "room_3", 9 },
            { "room_4", 10 },
            { "room_5", 11 }
        };
        public interface IViewListener
        {
            void OnSuccess();
            void OnFail(string message);
        }

        public PropertiesViewModel(IViewListener viewListener)
        {
            Items = new ObservableCollection<PropertyItem>();
            FullItems = new ObservableCollection<PropertyItem>();
            ViewListener = viewListener;
        }

        /// <summary>
        /// If the reply does not parse or holds no listings, OnFail is called and the items stay as
        /// they were.
        /// </summary>
        public async Task ExecuteLoadItemsCommand()
        {
            Url = "/properties/listings";
            var response = await CloudConnection.GetAsync(this, Url, "", URL.Headers);
            Properties properties = null;
            // A reply that fails to parse leaves properties null and falls into the OnFail branch
            // below.
            try
            {
                properties = JsonConvert.DeserializeObject<Properties>(response);
            }
            catch (Exception)
            { }
            if (properties?.value?.properties == null)
            {
                ViewListener.OnFail("Can't load properties");
                return;
            }
            // Items is cleared only after a usable reply arrives, so a failed load keeps the
            // previous list.
            Items.Clear();
            foreach (var item in properties.value.properties)
            {
                // An exception while converting one listing, such as a null features block, photos
                // list or coordinates array, drops only that listing and the loop moves on.
                try
                {
                    var buildingAmenities = item.features.building_amenities;
                    var unitAmenities = item.features.unit_amenities;

                    // An amenity missing from the listing counts as not available (no slots, no
                    // price).
                    var parking = buildingAmenities.Where(e => e.name == "parking_spots").FirstOrDefault()?.slots ?? 0;
                    var common_garden = buildingAmenities.Where(e => e.name == "common_garden").FirstOrDefault()?.available ?? false;
                    var elevator = buildingAmenities.Where(e => e.name == "elevator").FirstOrDefault()?.available ?? false;
                    var furnished = unitAmenities.Where(e => e.name == "furnished").FirstOrDefault()?.available ?? false;
                    var gym = buildingAmenities.Where(e => e.name == "fitness_center").FirstOrDefault()?.available ?? false;
                    var laundry = unitAmenities.Where(e => e.name == "in_unit_laundry").FirstOrDefault()?.available ?? false;
                    var loungeroom = buildingAmenities.Where(e => e.name == "loungeroom").FirstOrDefault()?.available ?? false;
                    var own_backyard = buildingAmenities.Where(e => e.name == "own_backyard").FirstOrDefault()?.available ?? false;
                    var private_security = buildingAmenities.Where(e => e.name == "concierge_services").FirstOrDefault()?.available ?? false;
                    // Maintenance reads the price of the strata_fee entry rather than an available
                    // flag, and like parking it falls back to 0.
                    var maintenance = buildingAmenities.Where(e => e.name == "strata_fee").FirstOrDefault()?.price ?? 0;
                    var pet_friendly = unitAmenities.Where(e => e.name == "pet_friendly").FirstOrDefault()?.available ?? false;


                    // None of the amenities read from here on is checked by
                    // FilterAdditionalFeatures; they are only copied onto the item.
                    var business_center = buildingAmenities.Where(e => e.name == "business_center").FirstOrDefault()?.available ?? false;
                    var on_site_laundry = buildingAmenities.Where(e => e.name == "on_site_laundry").FirstOrDefault()?.available ?? false;
                    var storage = buildingAmenities.Where(e => e.name == "storage").FirstOrDefault()?.available ?? false;
                    var package_services = buildingAmenities.Where(e => e.name == "package_services").FirstOrDefault()?.available ?? false;
                    var swimming_pool = buildingAmenities.Where(e => e.name == "swimming_pool").FirstOrDefault()?.available ?? false;
                    var wheelchair_accesible = buildingAmenities.Where(e => e.name == "wheelchair_accesible").FirstOrDefault()?.available ?? false;
                    var outdoor_spaces = buildingAmenities.Where(e => e.name == "outdoor_spaces").FirstOrDefault()?.available ?? false;

                    var walk_in_closet = unitAmenities.Where(e => e.name == "walk_in_closet").FirstOrDefault()?.available ?? false;
                    var central_heat = unitAmenities.Where(e => e.name == "central_heat").FirstOrDefault()?.available ?? false;
                    var internet = unitAmenities.Where(e => e.name == "internet").FirstOrDefault()?.available ?? false;
                    var air_condition = unitAmenities.Where(e => e.name == "air_conditioning").FirstOrDefault()?.available ?? false;
                    var balcony = unitAmenities.Where(e => e.name == "balcony").FirstOrDefault()?.available ?? false;
                    var deck = unitAmenities.Where(e => e.name == "deck").FirstOrDefault()?.available ?? false;
                    var utilities = unitAmenities.Where(e => e.name == "utilities").FirstOrDefault()?.available ?? false;

                    List<PropertyItem.PropertyPhoto> Photos = new List<PropertyItem.PropertyPhoto>();
                    foreach (var photo in item.photos)
                    {
                        Photos.Add(new PropertyItem.PropertyPhoto
                        {
                            Url = photo.url,
                            Type = photo.type
                        });
                    }
                    // OrderBy is stable, so photos of equal rank keep their reply order. Example:
                    // exterior, kitchen, garage sort to kitchen (3), exterior (5), garage (1000).
                    Photos = Photos.OrderBy(x => ImagesOrder.ContainsKey(x.Type) ? ImagesOrder[x.Type] : 1000).ToList();
                    // Stays null when the landlord has no birthdate, so a missing date does not
                    // drop the listing.
                    DateTime? landlordBirthDate = null;
                    if (item.landlord.birthdate != null)
                    {
                        landlordBirthDate = DatetimeHelper.NumberLongDateToDateTime(item.landlord.birthdate.date.value);
                    }
                    // Coordinates are read with index 1 as latitude and index 0 as longitude. An
                    // array with fewer than two entries throws, and the listing is skipped.
                    // Address joins line1 and city with a comma and a space.
                    Items.Add(new PropertyItem
                    {
                        ID = item._id.oid,
                        Bedrooms = item.qty_rooms,
                        Baths = item.qty_baths,
                        Budget = item.price,
                        Type = item.type,
                        LivingSpace = item.size,
                        Location = new PropertyItem.PropertyLocation
                        {
                            Latitude = item.address.location.coordinates[1],
                            Longitude = item.address.location.coordinates[0],
                        },
                        ParkingSpots = parking,
                        CommonGarden = common_garden,
                        Elevator = elevator,
                        Furnished = furnished,
                        Gym = gym,
                        LaundryRoom = laundry,
                        LoungeRoom = loungeroom,
                        OwnBackyard = own_backyard,
                        PrivateSecurity = private_security,
                        LandlordPic = item.landlord.pic,
                        Address = item.address.line1 + ", " + item.address.city,
                        Photos = Photos,
                        Maintenance = maintenance,
                        PetFriendly = pet_friendly,
                        LandlordName = item.landlord.name,
                        LandlordSurname = item.landlord.surname,
                        LandlordBio = item.landlord.bio,
                        LandlordBirthdate = landlordBirthDate,
                        Description = item.description,

                        BusinessCenter = business_center,
                        OnSiteLaundry = on_site_laundry,
                        Storage = storage,
                        PackageServices = package_services,
                        SwimmingPool = swimming_pool,
                        WheelchairAccesible = wheelchair_accesible,
                        OutdoorSpaces = outdoor_spaces,

                        WalkInCloset = walk_in_closet,
                        CentralHeat = central_heat,
                        Internet = internet,
                        AirConditioning = air_condition,
                        Balcony = balcony,
                        Deck = deck,
                        Utilities = utilities,
                    });
                }
                catch (Exception)
                { }
            }
            // Taken after the loop, so skipped listings are missing from both lists.
            FullItems = new ObservableCollection<PropertyItem>(Items);
            ViewListener.OnSuccess();
        }

        /// <summary>
        /// Searches Items, the filtered list, so an id hidden by the current filters returns null,
        /// just as an unknown id does.
        /// </summary>
        public PropertyItem GetItemById(string id)
        {
            return Items.Where(e => e.ID == id).FirstOrDefault();
        }

        /// <summary>
        /// filters needs keys 0 through 5, one list per stage, and a missing key throws
        /// KeyNotFoundException. Starting from FullItems means a new pass replaces the earlier
        /// filters instead of narrowing them further. Stages combine with AND: a listing must pass
        /// every stage that has a box checked.
        /// </summary>
        public void FilterProperties(Dictionary<int, List<bool>> filters)
        {
            Items = new ObservableCollection<PropertyItem>(FullItems);
            FilterType(filters[0]);
            FilterBudget(filters[1]);
            FilterLivingSpace(filters[2]);
            FilterBedrooms(filters[3]);
            FilterParkingSpots(filters[4]);
            FilterAdditionalFeatures(filters[5]);
            ViewListener.OnSuccess();
        }

        /// <summary>
        /// types[0] keeps houses; otherwise types[1] keeps apartments. With both checked only
        /// houses remain, and with neither the list passes unchanged.
        /// </summary>
        private void FilterType(List<bool> types)
        {
            if (types[0])
            {
                Items = new ObservableCollection<PropertyItem>(Items.Where(e => e.Type == "house"));
            }
            else if (types[1])
            {
                Items = new ObservableCollection<PropertyItem>(Items.Where(e => e.Type == "apartment"));
            }
        }

        /// <summary>
        /// This stage and the ones below keep items that match any checked bucket, and leave Items
        /// untouched when no bucket is checked, which filtered signals by staying null. Bounds are
        /// inclusive at both ends, so 850 fits buckets 0 and 1. Example: with [true, false, false,
        /// true], budgets of 850 and 3200 are kept and 2000 is dropped. Each list needs four
        /// entries.
        /// </summary>
        private void FilterBudget(List<bool> budgets)
        {
            IEnumerable<PropertyItem> filtered = null;
            if (budgets[0] || budgets[1] || budgets[2] || budgets[3])
            {
                filtered = Items.Where(e => e.Budget >= 0 && e.Budget <= 850 && budgets[0] ||
                e.Budget >= 850 && e.Budget <= 1700 && budgets[1] ||
                e.Budget >= 1700 && e.Budget <= 3000 && budgets[2] ||
                e.Budget >= 3000 && budgets[3]);
            }
            if (filtered != null)
            {
                Items = new ObservableCollection<PropertyItem>(filtered);
            }
        }

        /// <summary>
        /// The buckets are 0–500, 501–1000, 1001–1500 and 1500 or more, so exactly 1500 fits the
        /// last two. Example: with only index 1 checked, 750 is kept and 1200 is dropped.
        /// </summary>
        private void FilterLivingSpace(List<bool> livingSpaces)
        {
            IEnumerable<PropertyItem> filtered = null;
            if (livingSpaces[0] || livingSpaces[1] || livingSpaces[2] || livingSpaces[3])
            {
                filtered = Items.Where(e => e.LivingSpace >= 0 && e.LivingSpace <= 500 && livingSpaces[0] ||
                e.LivingSpace >= 501 && e.LivingSpace <= 1000 && livingSpaces[1] ||
                e.LivingSpace >= 1001 && e.LivingSpace <= 1500 && livingSpaces[2] ||
                e.LivingSpace >= 1500 && livingSpaces[3]);
            }
            if (filtered != null)
            {
                Items = new ObservableCollection<PropertyItem>(filtered);
            }
        }

        /// <summary>
        /// The buckets are exact counts of 0, 1 and 2, and the fourth takes 3 or more. Example:
        /// with [false, true, false, true], listings with 1 or 4 bedrooms are kept and 2 is
        /// dropped.
        /// </summary>
        private void FilterBedrooms(List<bool> bedrooms)
        {
            IEnumerable<PropertyItem> filtered = null;
            if (bedrooms[0] || bedrooms[1] || bedrooms[2] || bedrooms[3])
            {
                filtered = Items.Where(e => e.Bedrooms == 0 && bedrooms[0] ||
                e.Bedrooms == 1 && bedrooms[1] ||
                e.Bedrooms == 2 && bedrooms[2] ||
                e.Bedrooms >= 3 && bedrooms[3]);
            }
            if (filtered != null)
            {
                Items = new ObservableCollection<PropertyItem>(filtered);
            }
        }

        /// <summary>
        /// Uses the same buckets over ParkingSpots, which is 0 for listings without a parking_spots
        /// amenity, so those fall into bucket 0.
        /// </summary>
        private void FilterParkingSpots(List<bool> parking)
        {
            IEnumerable<PropertyItem> filtered = null;
            if (parking[0] || parking[1] || parking[2] || parking[3])
            {
                filtered = Items.Where(e => e.ParkingSpots == 0 && parking[0] ||
                e.ParkingSpots == 1 && parking[1] ||
                e.ParkingSpots == 2 && parking[2] ||
                e.ParkingSpots >= 3 && parking[3]);
            }
            if (filtered != null)
            {
                Items = new ObservableCollection<PropertyItem>(filtered);
            }
        }

        /// <summary>
        /// A listing is kept if it has at least one checked feature, not all of them. The indices
        /// are: 0 private security, 1 elevator, 2 laundry room, 3 furnished, 4 own backyard, 5 gym,
        /// 6 common garden, 7 lounge room. Example: with 1 and 5 checked, a listing with an
        /// elevator but no gym stays. The list needs eight entries.
        /// </summary>
        private void FilterAdditionalFeatures(List<bool> additional)
        {
            IEnumerable<PropertyItem> filtered = null;
            if (additional[0] || additional[1] || additional[2] || additional[3] || additional[4] || additional[5] || additional[6] || additional[7])
            {
                filtered = Items.Where(e => e.PrivateSecurity && additional[0] ||
                e.Elevator && additional[1] ||
                e.LaundryRoom && additional[2] ||
                e.Furnished && additional[3] ||
                e.OwnBackyard && additional[4] ||
                e.Gym && additional[5] ||
                e.CommonGarden && additional[6] ||
                e.LoungeRoom && additional[7]);
            }
            if (filtered != null)
            {
                Items = new ObservableCollection<PropertyItem>(filtered);
            }
        }
    }
}
