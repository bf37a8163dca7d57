using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using IxroVex.TormeraServerAPI;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Server calls for the favourites lists. The resources match the names FavoritesBusinessLogic
    /// listens to, so replies and pushed events share one revision.
    /// </summary>
    public class FavoritesAPI : TormeraServerBaseAPI
    {
        public const string Resource_FavLists = "FavListResource";
        public const string Resource_Favorites = "FavoritesResource";

        public enum TargetModifiers { specified, allOthersButNotSpecified, specifiedAndAllOthers }

        private FavoritesAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
        }

        private static NameValueCollection resource(string name)
        {
            NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
            param.Add("resource", name);
            return param;
        }

        private static FavoritesAPI post(string url, Dictionary<string, object> param)
        {
            return new FavoritesAPI(POST(string.Empty, url, param, false));
        }

        public static FavoritesAPI GetFavLists()
        {
            return new FavoritesAPI(GET(string.Empty, "/favorites/favlists", resource(Resource_FavLists)));
        }

        public static FavoritesAPI GetFavorites(string favlistUid, bool useResource)
        {
            return new FavoritesAPI(GET(string.Empty, "/favorites/favlists/" + favlistUid, useResource ? resource(Resource_Favorites) : null));
        }

        public static FavoritesAPI Activate(string favlistUid)
        {
            return post("/favorites/favlists/" + favlistUid + "/activate", null);
        }

        public static FavoritesAPI Delete(string favlistUid)
        {
            return post("/favorites/favlists/" + favlistUid + "/delete", null);
        }

        public static FavoritesAPI SetColor(string favlistUid, int colorIndex)
        {
            return post("/favorites/favlists/" + favlistUid + "/update", new Dictionary<string, object> { { "colorIndex", colorIndex } });
        }

        public static FavoritesAPI Rename(string favlistUid, string newName)
        {
            return post("/favorites/favlists/" + favlistUid + "/update", new Dictionary<string, object> { { "name", newName } });
        }

        public static FavoritesAPI New(string name, int colorIndex)
        {
            return post("/favorites/favlists/new", new Dictionary<string, object> { { "name", name }, { "colorIndex", colorIndex } });
        }

        public static FavoritesAPI Add(string favlistUid, string[] favoriteUids)
        {
            return post("/favorites/favlists/" + favlistUid + "/add", new Dictionary<string, object> { { "uids", favoriteUids } });
        }

        public static FavoritesAPI Remove(string favlistUid, TargetModifiers targetModifier, bool removeEverywhere, string[] favoriteUids)
        {
            return post("/favorites/favlists/" + favlistUid + "/remove", new Dictionary<string, object>
            {
                { "uids", favoriteUids }, { "target", targetModifier.ToString() }, { "everywhere", removeEverywhere }
            });
        }
    }
}
