/*
 * Data types for the favourites lists and their contents, with no logic; each holds only the
 * values set on it.
 */
using System.Collections.Generic;

namespace jData.favorites
{
    /// <summary>
    /// Favourites list of the user.
    /// </summary>
    public class Favlist : jData.CommonDataListItem
    {
        public string favlistUID { get; set; }
        public string name { get; set; }
        public int countFavorites { get; set; }
        public int colorIndex { get; set; }
        public bool isActive { get; set; }
    }

    public class FavlistResultSet
    {
        /// <summary>
        /// Same names as the resource and revision of LivingAPIEventBase; a new instance has
        /// revision 0 and resource null until they are assigned.
        /// </summary>
        public string resource { get; set; }
        public int revision { get; set; }
        public List<Favlist> data { get; set; }
    }

    /// <summary>
    /// Favourite artists and stations of a favourites list.
    /// </summary>
    public class FavoritesResultSet
    {
        public string resource { get; set; }
        public int revision { get; set; }
        /// <summary>
        /// Artists and streams are separate lists of unrelated types, so a caller must read both to
        /// get all favourites.
        /// </summary>
        public List<jData.media.Artist> artists { get; set; }
        public List<jData.broadcast.radio.StreamListItemNonNav> streams { get; set; }
    }
}
