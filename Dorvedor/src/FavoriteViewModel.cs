/*
 * Lists, adds and removes the user's favorite properties through the cloud API.
 * ExecuteLoadItemsCommand rebuilds Items from the server, mapping each favorite's property and
 * landlord into a PropertyItem the same way the applications list does. AddFavorite and
 * RemoveFavorite only send the request and hand the result to IViewListener, leaving Items for the
 * listener or a reload to update.
 */
using Dorvedor.CloudModels;
using Dorvedor.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Common;
using Newtonsoft.Json;
using Dorvedor;
using System.Collections.Generic;

namespace Dorvedor
{
    /// <summary>
    /// A favorited property plus the favorite record's id, which RemoveFavorite needs to build its
    /// URL.
    /// </summary>
    public class FavoriteItem
    {
        public PropertyItem PropertyInfo;
        public string FavoriteId;
    }

    public class FavoriteViewModel : BaseViewModel
    {
        private IViewListener ViewListener { get; set; }

        public ObservableCollection<FavoriteItem> Items { get; set; }

        public FavoriteViewModel(IViewListener viewListener)
        {
            Items = new ObservableCollection<FavoriteItem>();
            ViewListener = viewListener;
        }

        public async Task ExecuteLoadItemsCommand()
        {
            try
            {
                this.Url = "/favorites";
                
                var jsonResp = await CloudConnection.GetAsync(this, this.Url, "", URL.Headers);
                var resp = JsonConvert.DeserializeObject<Favorite>(jsonResp);
                // Cleared only after the request and parse succeed, so a failed load keeps the old
                // list.
                Items.Clear();
                foreach (var favorite in resp.value.favorites)
                {
                    // Each favorite is converted in its own try, so one with a missing field is
                    // skipped without notice.
                    try
                    {
                        var property = favorite.property;
                        // Copies the top-level landlord onto the property, so the
                        // property.landlord reads below find it.
                        favorite.property.landlord = favorite.landlord;
                        // The coordinates array holds longitude at index 0 and latitude at index
                        // 1; a null landlord birthdate yields a null LandlordBirthdate.
                        Items.Add(new FavoriteItem
                        {
                            FavoriteId = favorite._id.oid,
                            PropertyInfo = new PropertyItem
                            {
                                ID = property._id.oid,
                                Bedrooms = property.qty_rooms,
                                Baths = property.qty_baths,
                                Budget = property.price,
                                Type = property.type,
                                LivingSpace = property.size,
                                Location = new PropertyItem.PropertyLocation
                                {
                                    Latitude = property.address.location.coordinates[1],
                                    Longitude = property.address.location.coordinates[0]
                                },
                                LandlordPic = property.landlord.pic,
                                Address = property.address.line1 + ", " + property.address.city,
                                LandlordName = property.landlord.name,
                                LandlordSurname = property.landlord.surname,
                                LandlordBio = property.landlord.bio,
                                LandlordBirthdate = property.landlord.birthdate == null ? (DateTime?)null : DatetimeHelper.NumberLongDateToDateTime(property.landlord.birthdate.date.value)
                            }
                        });
                    }catch(Exception e)
                    {

                    }
                }
            }
            catch(Exception e)
            {
                ViewListener.OnFail("Can't load favorites");
            }
        }

        /// <summary>
        /// Sends only the property id. On success it builds the new FavoriteItem from the id in the
        /// reply and the PropertyInfo passed in, with no reload.
        /// </summary>
        public async Task AddFavorite(PropertyItem info)
        {
            try
            {
                Dictionary<string, string> favorite = new Dictionary<string, string>
            {
                { "property_id", info.ID },
            };
                this.Url = $"/favorites";
                var jsonResp = await CloudConnection.PostAsync(this, JsonConvert.SerializeObject(favorite), Url, URL.Headers, false);

                var resp = JsonConvert.DeserializeObject<AddFavorite>(jsonResp);
                if (resp.result)
                {
                    FavoriteItem item = new FavoriteItem()
                    {
                        FavoriteId = resp.value.favorite.id,
                        PropertyInfo = info
                    };
                    ViewListener.OnAddSuccess(item);
                }
                else
                {
                    ViewListener.OnAddFail();
                }
            }
            catch (Exception e)
            {
                ViewListener.OnAddFail();
            }

        }

        /// <summary>
        /// Deletes by FavoriteId, not by property id; on success the same item is passed back so
        /// the listener can remove it.
        /// </summary>
        public async Task RemoveFavorite(FavoriteItem item)
        {
            try
            {
                this.Url = $"/favorites/" + item.FavoriteId;
                var jsonResp = await CloudConnection.DeleteAsync(this, Url, "", URL.Headers);

                // The reply is read with the AddFavorite model, but only its result flag is used.
                var resp = JsonConvert.DeserializeObject<AddFavorite>(jsonResp);
                if (resp.result)
                {
                    ViewListener.OnRemoveSuccess(item);
                }
                else
                {
                    ViewListener.OnRemoveFail();
                }
            }
            catch (Exception e)
            {
                ViewListener.OnRemoveFail();
            }

        }





        public interface IViewListener
        {
            void OnAddFail();
            void OnAddSuccess(FavoriteItem item);
            void OnRemoveFail();
            void OnRemoveSuccess(FavoriteItem item);
            void OnFail(string message);
        }
    }
}
