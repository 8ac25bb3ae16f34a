/*
 * Static state shared across the app. ActiveFilters starts null, and Favorites starts as an empty
 * list.
 */
using System.Collections.Generic;

namespace Dorvedor.Droid.Helpers
{
    public static class SharedObjects
    {
        public static Dictionary<int, List<bool>> ActiveFilters;
        public static List<FavoriteItem> Favorites = new List<FavoriteItem>();
    }
}
