/*
 * Static factories for the favourites service, one per server operation. Each builds a path of the
 * form "favorites/{favlistUid}/{action}" and wraps a GET or POST under the "favorites"
 * functionality. The two read calls can tag the request with a resource name, and the changes to
 * that resource are then sent as events. The write calls share one private helper that POSTs a
 * parameter dictionary.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// The user's favourites lists (artists and stations). Replies: FavlistResultSet and
    /// FavoritesResultSet; change events come as "favorites::FavListResource" / "favorites::FavoritesResource".
    /// </summary>
    public class FavoritesAPI : TormeraServerBaseAPI
    {
        public const string FUNCTIONALITY = "favorites";
        public const string Resource_FavLists = "FavListResource";
        public const string Resource_Favorites = "FavoritesResource";

        /// <summary>
        /// Sent to the server by name through ToString. Renaming a member therefore changes the
        /// value the server receives, for example "allOthersButNotSpecified".
        /// </summary>
        public enum TargetModifiers
        {
            specified,
            allOthersButNotSpecified,
            specifiedAndAllOthers
        }

        private FavoritesAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        public static FavoritesAPI GetFavLists()
        {
            NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
            // The list of lists is always requested as a living resource, while GetFavorites adds
            // the resource only when asked.
            param.Add("resource", Resource_FavLists);
            return new FavoritesAPI(GET(FUNCTIONALITY, "favorites/favlists", param));
        }

        /// <summary>
        /// With useResource the list becomes the living resource whose changes are sent as events.
        /// </summary>
        public static FavoritesAPI GetFavorites(string favlistUid, bool useResource)
        {
            NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
            if (useResource)
                param.Add("resource", Resource_Favorites);
            // The list uid is placed into the path exactly as given.
            return new FavoritesAPI(GET(FUNCTIONALITY, "favorites/" + favlistUid + "/favorites", param));
        }

        public static FavoritesAPI New(string name, int colorIndex)
        {
            return Post("favorites/new", new Dictionary<string, object> { { "name", name }, { "colorIndex", colorIndex } });
        }

        public static FavoritesAPI Activate(string favlistUid)
        {
            return Post("favorites/" + favlistUid + "/activate", null);
        }

        public static FavoritesAPI Delete(string favlistUid)
        {
            return Post("favorites/" + favlistUid + "/delete", null);
        }

        public static FavoritesAPI Rename(string favlistUid, string name)
        {
            return Post("favorites/" + favlistUid + "/rename", new Dictionary<string, object> { { "name", name } });
        }

        public static FavoritesAPI SetColor(string favlistUid, int colorIndex)
        {
            return Post("favorites/" + favlistUid + "/color", new Dictionary<string, object> { { "colorIndex", colorIndex } });
        }

        public static FavoritesAPI Add(string favlistUid, string[] favoriteUids)
        {
            // The uids travel as one "items" array, so several favourites can be added in a single
            // request.
            return Post("favorites/" + favlistUid + "/add", new Dictionary<string, object> { { "items", favoriteUids } });
        }

        public static FavoritesAPI Remove(string favlistUid, TargetModifiers target, bool includeSiblings, string[] favoriteUids)
        {
            // includeSiblings is sent as "siblings" next to the target mode and the item uids.
            return Post("favorites/" + favlistUid + "/remove", new Dictionary<string, object> { { "items", favoriteUids }, { "target", target.ToString() }, { "siblings", includeSiblings } });
        }

        private static FavoritesAPI Post(string path, Dictionary<string, object> param)
        {
            // Every write operation passes through here, so all of them are POSTs under the same
            // functionality with the same final flag.
            return new FavoritesAPI(POST(FUNCTIONALITY, path, param, false));
        }
    }
}
