/*
 * Two reply models. One lists favorites, each with landlord, property and its own _id. The other
 * returns a favorite's id as a plain string rather than a BaseId.
 */
using Common;
using System.Collections.Generic;

namespace Dorvedor.CloudModels
{
    public class Favorite : BaseCloudModel
    {
        public FavoriteValue value;
    }

    public class FavoriteValue
    {
        public List<FavoriteInfo> favorites;
    }

    public class FavoriteInfo
    {
        public Properties.LandLord landlord;
        public Properties.Property property;
        public Properties.BaseId _id;
    }

    public class AddFavorite : BaseCloudModel
    {
        public AddFavoriteValue value;
    }

    public class AddFavoriteValue
    {
        public AddFavoriteId favorite;
    }

    public class AddFavoriteId
    {
        public string id;
    }
}
