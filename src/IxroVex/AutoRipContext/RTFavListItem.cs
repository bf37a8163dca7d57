/*
 * Builds a favorite-list entry for list views from a FavList or from a name and base path, and
 * takes a numeric list ID from the last run of digits in the path.
 */
using IxroVex.Favorites;
using IxroVex.OfflineSecurity;
using jData.broadcast;
using System;
using System.Text.RegularExpressions;
using IxroVex.Utils;

namespace IxroVex.AutoRipContext
{
    public class RTFavListItem : RTListLabelItem
    {
        public RTFavListItem(FavList favList) : base(favList)
        {
            // The UID is kept whole; only the ID is taken from its trailing digits.
            FavListUID = favList.favListUID;
            NavType = eRadioViewNavigationType.favorite;
            FavListID = ExtractFavIdFromPath(FavListUID);
        }

        public RTFavListItem(String name, String basePath)
        {
            Name = name;
            NavType = eRadioViewNavigationType.favorite;
            FavListID = ExtractFavIdFromPath(basePath);
        }

        public String FavListUID
        {
            get; set;
        }

        public Int64 FavListID
        {
            get; set;
        }

        /// <summary>
        /// Extract the id at the end of the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Int64 ExtractFavIdFromPath(String path)
        {
            Int64 res = -1;
            // The regex finds the run of digits that has no digit after it. For example,
            // "lists/12/fav345" gives "345", and so 345.
            Int64.TryParse(extractLastNumber.Match(path).Value, out res);
            return res;
        }

        private static Regex extractLastNumber = new Regex(@"(\d+)(?!.*\d)", RegexOptions.IgnoreCase);
    }
}
