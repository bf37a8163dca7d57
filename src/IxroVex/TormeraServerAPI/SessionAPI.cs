/*
 * Manages the client's server session. It creates, updates, deletes and pings the session, reports
 * ping timing and declares media-load and track-search capabilities. Each static method builds a
 * GET or POST through TormeraServerBaseAPI, wraps it in a privately constructed SessionAPI and
 * calls Request, and then reads results back from Error and Response; setTrackSearchCapabilities
 * may return before building anything. Only createSession supplies its own URI, built by
 * SessionData.PrepareRequest without a session id, and marks its instance NewSession so
 * ProcessJSON yields a typed NewSessionResponseData. The small data classes carry request fields
 * and the new-session reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;


using fastJSON;
using System.Web;
using BelsaTra.Utils;
using IxroVex.EnhancedStatusbar;
using System.Net;
using System.Threading.Tasks;

namespace IxroVex.TormeraServerAPI
{
    /// <summary>
    /// Skin name and icon set, nested as the skin object in the session/new and session/update
    /// bodies.
    /// </summary>
    public class SessionSkinData
    {
        public string iconset;
        public string name;

        public SessionSkinData(string iconset, string name)
        {
            this.iconset = iconset;
            this.name = name;
        }
    }

    /// <summary>
    /// Fields shared by create and update, and null values are still added to the bodies as null
    /// entries.
    /// </summary>
    public class SessionUpdateData
    {
        public string user_uuid = null;
        public string machine_uuid = null;
        public SessionSkinData skin = null;
    }

    /// <summary>
    /// Input for createSession, whose fields default to empty text or false rather than null.
    /// </summary>
    public class SessionRequestData : SessionUpdateData
    {
        public string username = string.Empty;
        public string password = string.Empty;
        public string authtoken = string.Empty;
        public bool need_authtoken = false;
        public string tormera_kind = string.Empty;
        public string tormera_version = string.Empty;
        public string language = string.Empty;
        public string old_session_id = string.Empty;
        public bool keep_data = false;
        public string time = string.Empty;
    }

    public class FacebookData
    {
        public bool permanent;
        public string name;
    }

    public class SessionLicense
    {
        public string type;
        public bool enabled;
        public string licensekey;
    }

    /// <summary>
    /// Reply to session/new, filled by fastJSON from the response text in ProcessJSON.
    /// </summary>
    public class NewSessionResponseData
    {
        public string session_id;
        public string server_version;
        public string authtoken;
        public Int32 timeout;
        public string jid;
        public FacebookData facebook;
    }


    /// <summary>
    ///  The class retreives, (updates) and deletes the currents sessions id.
    /// The api only has to be used internaly. As it change session specific information
    /// on the server, others parts of the app can't use the Server then! 
    /// (i.e. this calls directly to the server. Be sure, that you start a "SessionSynchronizer"
    ///  as soon as you have changed your session id)(see StatusBarController and CEnhancedStatusbar ).
    /// </summary>
    public class SessionAPI : TormeraServerBaseAPI
    {
        public static string FUNCTIONALITY_PING = "ping";
        /// <summary>
        /// Set per instance: Default in the constructor, and NewSession only through
        /// createSession's object initializer, which runs after the constructor.
        /// </summary>
        protected ResponseType ExpectedResponseType { get; private set; }

        private SessionAPI(TormeraServerBaseAPI apiBase)
            : base(apiBase)
        {
            this.ExpectedResponseType = ResponseType.Default;
        }

        public enum InitSessionResponseType
        {
            Ok,
            NeitherUserUuidNorMachineUuidIsSet,
            ClientUuidIsSet,
            JidIsSet,
            AuthenticationFailure,
            HttpsRequired,
            UnknownError
        }

        public enum PingResponseType
        {
            OK,
            Error
        }

        protected enum ResponseType
        {
            Default,
            NewSession
        }

        public static NewSessionResponseData createSession(string server, SessionRequestData requestData, ref InitSessionResponseType responseType)
        {
            // prepare post data for the request
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            // Body for session/new. old_session_id and keep_data are sent only when an old session
            // id is given, so keep_data alone has no effect.
            data.Add("username", requestData.username);
            data.Add("password", requestData.password);
            data.Add("tormera_kind", requestData.tormera_kind);
            data.Add("tormera_version", requestData.tormera_version);
            data.Add("user_uuid", requestData.user_uuid);
            data.Add("machine_uuid", requestData.machine_uuid);
            if (!string.IsNullOrEmpty(requestData.old_session_id))
            {
                data.Add("old_session_id", requestData.old_session_id);
                data.Add("keep_data", requestData.keep_data);
            }
            data.Add("language", requestData.language);
            data.Add("skin", requestData.skin);
            data.Add("time", requestData.time);

            SessionAPI api = new SessionAPI(POST("", "session/new", data))
            {
                ExpectedResponseType = ResponseType.NewSession
            };

            // as the session is yet about to be set up we can't use an api instance
            // with session details, instead we have to set specific session data
            // into the request and pass it into the request
            UriBuilder requestBuilder = SessionData.PrepareRequest(server, null, string.Empty, "session/new", string.Empty, null);
            // Sends to the URI built just above, which has no session id in its path because
            // PrepareRequest leaves it out for session/new.
            api.Request(requestBuilder.Uri);

            // check result
            if(api.Error == null)
            {
                // Success is judged only by Error being null, and the cast yields null if Response
                // holds another type.
                responseType = InitSessionResponseType.Ok;
                return api.Response as NewSessionResponseData;
            }
            else
            {
                // default return value on error
                responseType = InitSessionResponseType.UnknownError;

                // additional processing
                if(api.Error.Exception is System.Net.WebException)
                {
                    // Only WebException failures are mapped, and each status accepts specific
                    // error numbers. Any other status or number leaves UnknownError, so for
                    // example 401 with error number 8 stays UnknownError.
                    switch(api.Error.HttpStatusCode)
                    {
                        case HttpStatusCode.BadRequest:
                            if(api.Error.ErrorNumber == 11)
                            {
                                responseType = InitSessionResponseType.NeitherUserUuidNorMachineUuidIsSet;
                            }
                            else if(api.Error.ErrorNumber == 12)
                            {
                                responseType = InitSessionResponseType.ClientUuidIsSet;
                            }
                            else if(api.Error.ErrorNumber == 14)
                            {
                                responseType = InitSessionResponseType.JidIsSet;
                            }
                            break;

                        case HttpStatusCode.Unauthorized:
                            if(api.Error.ErrorNumber == 7 || api.Error.ErrorNumber == 16)
                            {
                                responseType = InitSessionResponseType.AuthenticationFailure;
                            }
                            break;

                        case HttpStatusCode.Forbidden:
                            if(api.Error.ErrorNumber == 5)
                            {
                                responseType = InitSessionResponseType.HttpsRequired;
                            }
                            break;
                    }//end switch()
                }//end if()

                // Callers must check responseType or the null result, since no exception is raised
                // here.
                return null;
            }//end else()
        }

        public static void updateCurrentSession(SessionUpdateData requestData)
        {
            // prepare post data for the request
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            // Sends the current values of the three shared fields, nulls included, to
            // session/update.
            data.Add("user_uuid", requestData.user_uuid);
            data.Add("machine_uuid", requestData.machine_uuid);
            data.Add("skin", requestData.skin);

            SessionAPI api = new SessionAPI(POST("", "session/update", data));
            api.Request();
        }

        public static void deleteCurrentSession()
        {
            SessionAPI api = new SessionAPI(POST("", "session/delete", null));
            api.Request();

            // NOTE: reset the active session data for this process after (!) doing the request above
            TormeraServerBaseAPI.SetCurrentSession(null);
        }

        public static PingResponseType pingCurrentSession(string pingTime = null)
        {
            // Starts from an empty parsed collection, so time is added only when pingTime is
            // given, and otherwise the caller adds no query parameters.
            NameValueCollection queryParams = HttpUtility.ParseQueryString(string.Empty);

            if (pingTime != null)
            {
                queryParams.Add("time", pingTime);
            }

            SessionAPI api = new SessionAPI(TormeraServerBaseAPI.GET(FUNCTIONALITY_PING, "session/ping", queryParams));
            api.Request();

            // Any error, whatever its kind, reports Error, and no detail is passed on.
            PingResponseType retval = PingResponseType.Error;
            if (api.Error == null)
            {
                retval = PingResponseType.OK;
            }

            return retval;
        }

        public static void reportPingStats(string pingTime, string pongTime)
        {
            NameValueCollection queryParams = HttpUtility.ParseQueryString(string.Empty);

            // Both timestamps go into the query of session/reportpingstats under the ping
            // functionality, and the reply is not inspected.
            queryParams.Add("pingtime", pingTime);
            queryParams.Add("pongtime", pongTime);

            SessionAPI api = new SessionAPI(TormeraServerBaseAPI.GET(FUNCTIONALITY_PING, "session/reportpingstats", queryParams ));
            api.Request();
        }


        protected override object ProcessJSON(string jsonString)
        {
            // Only NewSession replies are deserialized into a typed object, and all others use the
            // base handling.
            switch(this.ExpectedResponseType)
            {
                // special cases
                case ResponseType.NewSession:
                    // use JSON fastdeserializer as making the text object version compatible is pointless
                    return JSON.Instance.ToObject<NewSessionResponseData>(jsonString);

                // default
                default:
                    return base.ProcessJSON(jsonString);
            }//end switch()
        }
        public static Task setMedialoadCapabilitiesAsync(bool radio, bool search)
        {
            // The whole post runs inside the action given to TaskUtil.Exec under the name
            // "setMedialoadCapabilities", and the Task from Exec is returned to the caller.
            return TaskUtil.Exec("setMedialoadCapabilities", () =>
            {
                var mediaload = new Dictionary<string, Object>();
                // The body is {"mediaload": {...}}, where radio sets recordTracksFromStreams and
                // search sets downloadTracksFromSearch.
                mediaload.Add("mediaload", new SessionAPI.MedialoadCapabilities(radio, search));

                var api = new SessionAPI(TormeraServerBaseAPI.POST("", "session/setcapability", mediaload));
                api.Request();
            });
        }

        /// <summary>
        /// Serialized as the mediaload object, and its constructor takes radio first and search
        /// second.
        /// </summary>
        public class MedialoadCapabilities
        {
            public MedialoadCapabilities(bool radio, bool search)
            {
                downloadTracksFromSearch = search;
                recordTracksFromStreams = radio;
            }

            public bool downloadTracksFromSearch
            {
                get;
                set;
            }

            public bool recordTracksFromStreams
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Serialized as the tracksearch object with the dosearch flag and the plugin name list.
        /// </summary>
        public class TrackSearchCapabilities
        {
            public TrackSearchCapabilities(bool doSearch, List<string> pluginsList)
            {
                dosearch = doSearch;
                plugins = pluginsList;
            }

            public bool dosearch { get; set; }

            public List<string> plugins { get; set; }
        }

        public static void setTrackSearchCapabilities(bool doSearch, List<string> plugins)
        {
            // Enabling search with an empty plugin list sends nothing, while disabling is sent
            // whatever the list holds.
            if (doSearch && plugins.Count == 0)
                return;

            var trackSearchCaps = new Dictionary<string, Object>();
            var computedTracksearchCaps = new SessionAPI.TrackSearchCapabilities(doSearch, plugins);
            trackSearchCaps.Add("tracksearch", computedTracksearchCaps);

            // Uses the same session/setcapability route as setMedialoadCapabilitiesAsync, but
            // Request is called directly rather than through TaskUtil.Exec.
            var api = new SessionAPI(TormeraServerBaseAPI.POST("", "session/setcapability", trackSearchCaps));
            api.Request();
        }
    }
}
