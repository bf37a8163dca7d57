/*
 * Static factories for radio server calls, each passing BroadcastAPI.FUNCTIONALITY, a fixed radio
 * route and the caller's parameters to TormeraServerBaseAPI.GET or POST, then wrapping the result
 * in a RadioAPI. Refresh, Count and ManualAddFavStation also set RequestType on the new instance,
 * and the other factories leave it untouched. SingleStation and MassRipping are the only factories
 * that pass a navigation part, and SingleStation is the only one whose route the caller can
 * change.
 */
using System.Collections.Generic;
using IxroVex.jDataExtension;
using System.Collections.Specialized;
using jData;
using jData.media;

namespace IxroVex.TormeraServerAPI
{
    public class RadioAPI : BroadcastAPI
    {
        /// <summary>
        /// Protected, so instances come from the static factories below, each wrapping the request
        /// description returned by TormeraServerBaseAPI.GET or POST.
        /// </summary>
        protected RadioAPI(TormeraServerBaseAPI apiBase) : base(apiBase)
        { }

        public static RadioAPI BrowseRadio(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/browse/HomeView/", null, queryParams));
        }

        public static RadioAPI SearchRadio(NameValueCollection queryParams)
        {
            // Uses the same HomeView route as BrowseRadio with SearchView/ appended, and the
            // search terms travel only in queryParams.
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/browse/HomeView/SearchView/", null, queryParams));
        }

        public static RadioAPI MassRipping(string navigationUrl, NameValueCollection queryParams)
        {
            // The caller's navigationUrl is passed through, so the caller chooses the target under
            // the massripping HomeView route.
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/massripping/HomeView/", navigationUrl, queryParams));
        }

        public static RadioAPI Refresh(NameValueCollection queryParams)
        {
            RadioAPI retval = new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/browse/refresh", null, queryParams));
            // Tagging the request type is the only difference from a plain GET, and Count and
            // ManualAddFavStation tag theirs the same way.
            retval.RequestType = eRequestType.refreshRequest;
            return retval;
        }

        public static RadioAPI Count(NameValueCollection queryParams)
        {
            RadioAPI retval = new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/count", null, queryParams));
            retval.RequestType = eRequestType.countRequest;
            return retval;
        }

        public static RadioAPI ResolveRecordingJob(Dictionary<string, object> requestParams)
        {
            // POST with a dictionary body. UpdateRecording and ManualAddFavStation pass the same
            // false fourth argument.
            return new RadioAPI(TormeraServerBaseAPI.POST(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/resolve_recording_job", requestParams, false));
        }

        public static RadioAPI UpdateRecording(Dictionary<string, object> param)
        {
            return new RadioAPI(TormeraServerBaseAPI.POST(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/update_recording", param, false));
        }

        public static RadioAPI TrackHistory(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/track_history", null, queryParams));
        }

        public static RadioAPI SimilarStations(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/similar_stations", null, queryParams));
        }

        public static RadioAPI FrequentlyPlayingArtists(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/frequently_playing_artists", null, queryParams));
        }

        public static RadioAPI ShowsAndPodcasts(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/shows_and_podcasts", null, queryParams));
        }

        public static RadioAPI StationsMatchingArtist(NameValueCollection queryParams)
        {
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/stations_matching_artist", null, queryParams));
        }

        public static RadioAPI ManualAddFavStation(Dictionary<string, object> manulaStationParams)
        {
            RadioAPI retVal = new RadioAPI(TormeraServerBaseAPI.POST(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/add/", manulaStationParams, false));
            retVal.RequestType = eRequestType.manualAddRequest;
            return retVal;
        }

        public static RadioAPI SingleStation(string baseUrl, string streamUid, NameValueCollection queryParams)
        {
            // A null or empty baseUrl falls back to the BrowseRadio route.
            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "broadcast/radio/browse/HomeView/";
            }

            // The './' prefix makes the uid a relative reference. Against the default base, which
            // ends in '/', a uid 'abc' resolves to .../HomeView/abc. A null or empty uid sends no
            // navigation part, so the base route itself is requested.
            string streamString = "./" + streamUid;
            if (string.IsNullOrEmpty(streamUid))
            {
                streamString = string.Empty;
            }

            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, baseUrl, streamString, queryParams));
        }

        public static RadioAPI BrowseToFavlist(string favlistUid, NameValueCollection queryParams)
        {
            // Appends favlistUid to the route as given and calls the GET overload that takes no
            // navigation argument.
            return new RadioAPI(TormeraServerBaseAPI.GET(BroadcastAPI.FUNCTIONALITY, "broadcast/radio/favlist/" + favlistUid, queryParams));
        }
    }
}
