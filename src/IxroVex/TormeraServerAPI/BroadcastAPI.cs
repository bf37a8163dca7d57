/*
 * Builds request objects for the server's broadcast functionality. Each static factory turns its
 * arguments into a path plus query or post parameters, then wraps the result of the base GET or
 * POST helpers in a new BroadcastAPI. Most factories return the object unsent and leave the caller
 * to run the request, while updateItemDataState and setFavoriteStatus call Request themselves.
 * RequestType is set to normalRequest by the constructor, can be changed only by subclasses, and
 * decides how ProcessJSON parses the reply. HandleError shows certain bad-request messages to the
 * user before the base error handling runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Windows;
using BelsaTra.Utils;

namespace IxroVex.TormeraServerAPI
{
    public class BroadcastAPI : TormeraServerBaseAPI
    {
        public static string FUNCTIONALITY = "broadcast";
        public static string KEY_INCLUDE_SUBLISTS = "includeSublists";

        /// <summary>
        /// ProcessJSON reads this to choose the reply type; the setter is protected, so only this
        /// class and its subclasses can move it off the normalRequest default.
        /// </summary>
        public eRequestType RequestType { get; protected set; }

        protected BroadcastAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        {
            RequestType = eRequestType.normalRequest;
        }

        /// <summary>
        /// The server's description pops up only for a WebException with HTTP 400 whose error
        /// number is one of the three listed and whose description is non-empty. The base handler
        /// runs in every case.
        /// </summary>
        protected override void HandleError(Uri requestUri)
        {
            if (Error.Exception is WebException && Error.HttpStatusCode == HttpStatusCode.BadRequest)
            {
                if ((Error.ErrorNumber == 25 || Error.ErrorNumber == 26 || Error.ErrorNumber == 110)
                    && !string.IsNullOrEmpty(Error.Description)
                )
                {
                    // BeginInvoke queues the message box on the UI dispatcher without waiting, so
                    // the base handler below runs before the user sees the box.
                    UIDispatcher.BeginInvoke(() => MessageBox.Show(Error.Description));
                }
            }
            base.HandleError(requestUri);
        }

        #region API
        /// <summary>
        /// navigationUrl is passed as a second path argument, separate from baseUrl, in the same
        /// way RequestItemDisplayView passes uid.
        /// </summary>
        public static BroadcastAPI Navigate(string baseUrl, string navigationUrl, NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, baseUrl, navigationUrl, queryParams));
        }

        public static BroadcastAPI Back(NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/back", null, queryParams));
        }

        public static BroadcastAPI RequestItemDisplayView(string basePath, string uid, NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, basePath, uid, queryParams));
        }

        public static BroadcastAPI RequestTvCountries()
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "/broadcast/tv/countries"));
        }

        public static BroadcastAPI AddStationLRU(string uid, NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "/broadcast/common/update_state/" + uid, null, queryParams));
        }

        /// <summary>
        /// Sends at once instead of returning an object. new_state carries the enum member name, so
        /// ItemDataState.play_and_record is sent as "play_and_record", and wishlist=1 is added only
        /// for wishlist events. It uses the same update_state path as AddStationLRU.
        /// </summary>
        public static void updateItemDataState(string uid, ItemDataState state, bool isFromWishlistEvent = false)
        {
            NameValueCollection QueryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
            QueryParams.Add("new_state", state.ToString());

            if(isFromWishlistEvent)
            {
                QueryParams.Add("wishlist", "1");
            }
            
            var api = new BroadcastAPI(GET(FUNCTIONALITY, "/broadcast/common/update_state/" + uid, null, QueryParams));
            api.Request();
        }

        /// <summary>
        /// Posts favor or unfavor for a set of items and reports success as no Error after the
        /// synchronous request. IDs 3 and 7 go out as items "3,7", and an empty list goes out as an
        /// empty string. subscribe is sent as "1" or "0" only when subscribeState has a value.
        /// </summary>
        public static bool setFavoriteStatus(TormeraServerBaseAPI.ResourceType resourceType, IEnumerable<int> itemIDList, bool favorState, bool? subscribeState = null)
        {
            var postCmd = (favorState ? @"/broadcast/common/favor" : @"/broadcast/common/unfavor");

            Dictionary<string, object> postParams = new Dictionary<string, object>();
            postParams["resource"] = TormeraServerBaseAPI.getResourceString(resourceType);
            postParams["items"] = string.Join(",", itemIDList.Select(itemID => itemID.ToString()).ToArray());
			if (subscribeState.HasValue)
			{
				postParams["subscribe"] = subscribeState.Value ? "1" : "0";
			}

            var apiReq = new BroadcastAPI(TormeraServerBaseAPI.POST(string.Empty, postCmd, postParams, false));
            apiReq.Request();
            return apiReq.Error == null;
        }

        /// <summary>
        /// A null collection is replaced by an empty one; otherwise the caller's own collection
        /// receives the items entry, so reusing it for a second call adds a second items value.
        /// </summary>
        public static BroadcastAPI AddStreamIDsBlacklist(List<int> itemIDS, NameValueCollection queryParams)
        {
            if (queryParams == null)
            {
                queryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
            }
            queryParams.Add("items", string.Join(",", itemIDS.Select(itemID => itemID.ToString()).ToArray()));

            return new BroadcastAPI(POST_WithNameValueCollection(FUNCTIONALITY, "broadcast/common/blacklist", queryParams));
        }

        /// <summary>
        /// Works like AddStreamIDsBlacklist with the unblacklist path, including the same handling
        /// of a null or reused collection.
        /// </summary>
        public static BroadcastAPI RemoveStreamIDsBlacklist(List<int> itemIDS, NameValueCollection queryParams)
        {
            if (queryParams == null)
            {
                queryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
            }
            queryParams.Add("items", string.Join(",", itemIDS.Select(itemID => itemID.ToString()).ToArray()));

            return new BroadcastAPI(POST_WithNameValueCollection(FUNCTIONALITY, "broadcast/common/unblacklist", queryParams));
        }

        /// <summary>
        /// A null itemId passes a null second path segment, leaving only the trailing-slash path;
        /// an id of 42 is passed as "42". PinItem below builds its request the same way.
        /// </summary>
        public static BroadcastAPI UnPinItem(int? itemId, NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/unpin/", itemId != null ? string.Format("{0}", itemId) : null, queryParams));
        }

        public static BroadcastAPI PinItem(int? itemId, NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/pin/", itemId != null ? string.Format("{0}", itemId) : null, queryParams));
        }

        /// <summary>
        /// resource travels as a query value, not in the path; ResumeResouce differs only in its
        /// path.
        /// </summary>
        public static BroadcastAPI PauseResouce(string resource)
        {
            NameValueCollection QueryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
            QueryParams.Add("resource", resource);
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/pause", null, QueryParams));
        }

        public static BroadcastAPI ResumeResouce(string resource)
        {
            NameValueCollection QueryParams = System.Web.HttpUtility.ParseQueryString(string.Empty);
            QueryParams.Add("resource", resource);
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/resume", null, QueryParams));
        }

        public static BroadcastAPI Next(NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/next", null, queryParams));
        }

        public static BroadcastAPI Previous(NameValueCollection queryParams)
        {
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/previous", null, queryParams));
        }

        /// <summary>
        /// resource and spawnOriginResource are added to the caller's collection, so the caller's
        /// object comes back modified.
        /// </summary>
        public static BroadcastAPI Spawn(string resource, string spawnOriginResource, NameValueCollection queryParams)
        {
            queryParams.Add("resource", resource);
            queryParams.Add("spawnOriginResource", spawnOriginResource);
            return new BroadcastAPI(GET(FUNCTIONALITY, "broadcast/common/spawnView", null, queryParams));
        }
        #endregion

        private enum eDeleteFavOption
        {
            active,
            current,
            otherThanCurrent,
            allWithSiblings,
        }

        public enum eRequestType
        {
            normalRequest = 0,

            countRequest = 1,

            refreshRequest = 2,
            
            manualAddRequest = 3,
        }

        /// <summary>
        /// countRequest yields a typed StreamCount and manualAddRequest the untyped fastJSON parse
        /// result. Every other type, including the default normalRequest, is left to the base
        /// parsing.
        /// </summary>
        protected override object ProcessJSON(string jsonString)
        {
            if (eRequestType.countRequest == RequestType)
            {
                return fastJSON.JSON.Instance.ToObject<jData.broadcast.radio.StreamCount>(jsonString);
            }
            else if(eRequestType.manualAddRequest == RequestType)
            {
                return fastJSON.JSON.Instance.Parse(jsonString);
            }
            else
            {
                return base.ProcessJSON(jsonString);
            }
        }

        /// <summary>
        /// updateItemDataState sends these by member name through ToString, so renaming a member
        /// changes what the server receives; the numeric values are not sent there.
        /// </summary>
        public enum ItemDataState
        {
            buffering   = 0,
            play        = 1,
            record      = 2,
            play_and_record = 3,
            error       = 4,
            stop        = 5,
            download_finished = 6
        }
        
    }
}
