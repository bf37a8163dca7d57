/*
 * Wraps the server's wishlist endpoints as static calls. Each call builds a one-shot WishlistAPI
 * over a GET or POST prepared by the base class, runs Request synchronously and casts Response to
 * the type it expects. The CustomResponse mode passed to the constructor picks how ProcessJSON
 * reads the reply: either the base parser, or a lookup of fixed keys into a string, an
 * ExportedWishlistData or a GenerateResponseData. HandleError turns recognised server errors into
 * localized messages. It queues them on the UI dispatcher when displayErrorMessage is set, and
 * signals actionOnWishlistFulfillingStateError for fulfilling-state conflicts. Three getters run
 * this work inside TaskUtil.Exec tasks.
 */
using jData.wishlist;
using BelsaTra;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using jData;
using fastJSON;
using System.Net;
using System.Windows;
using System.Threading.Tasks;
using TaskDialogInterop;

namespace IxroVex.TormeraServerAPI
{
    public class WishlistAPI: TormeraServerBaseAPI
    {
        public const string FUNCTIONALITY = "wishlist";
        public const string Resource_Wishlists = "wishlists";
        public const string Resource_Wishes = "wishes";
        public const string Resource_AutoMusic_Wishlist = "automusic_wishlist";
        public const string Resource_AutoMusic_Wishes = "automusic_wishes";

        /// <summary>
        /// Numeric values are compared with Error.ErrorNumber, so member order is part of the
        /// server contract: WishlistQuotaExceeded is 0 and the rest follow as 1 to 11.
        /// </summary>
        public enum ServerResponseError
        {
            WishlistQuotaExceeded = 0,
            WishlistNameAlreadyInUse,
            WishlistNotFound,
            WishIdNotFound,
            ArtistWishesQuotaExceeded,
            AlbumWishesQuotaExceeded,
            TrackWishesQuotaExceeded,
            UnknownTargetClient,
            NotAllowedWhileFulfilling,
            OnlyAllowedWhileFulfilling,
            FulfillmentQuotaExceeded,
            NotAllowedWhileFulfillingOnAnyClient,
        }

        /// <summary>
        /// None hands parsing to the base class; the other modes read only the keys named by the
        /// ResponseString constants below.
        /// </summary>
        enum CustomResponse
        {
            None,
            WishlistUid,
            WishlistContent,
            GenerateAutoMusic,
        }

        private CustomResponse customResponse = CustomResponse.None;
        /// <summary>
        /// Filled once by the static constructor with an entry for each of the twelve
        /// ServerResponseError members, so the lookup in HandleError cannot miss. Each format
        /// string gets ExceededLimit as {0} and ExceedingValue as {1}.
        /// </summary>
        private static Dictionary<ServerResponseError, string> errorMessages = new Dictionary<ServerResponseError, string>();
        /// <summary>
        /// Each static call sets this before Request; when false, HandleError still resolves the
        /// message but shows no dialog.
        /// </summary>
        public bool displayErrorMessage = false;

        private const string ResponseString_WishlistUID = "wishlistUID";
        private const string ResponseString_WishlistContent = "content";
        private const string ResponseString_WishlistName = "name";
        private const string ResponseString_Generate_MaxArtists = "maxTracksPerArtist";
        private const string ResponseString_Generate_ArtistWishesStrategy = "strategyArtistWishes";

        /// <summary>
        /// Raised only for NotAllowedWhileFulfilling and OnlyAllowedWhileFulfilling, not for
        /// NotAllowedWhileFulfillingOnAnyClient, and always through UIDispatcher.BeginInvoke.
        /// </summary>
        public static Action actionOnWishlistFulfillingStateError = null;

        static WishlistAPI()
        {
            errorMessages[ServerResponseError.WishlistQuotaExceeded] = GUIUtils.GetStringResource("ErrorMessage_WishlistQuotaExceeded");
            errorMessages[ServerResponseError.WishlistNameAlreadyInUse] = GUIUtils.GetStringResource("ErrorMessage_WishlistNameAlreadyInUse");
            errorMessages[ServerResponseError.WishlistNotFound] = GUIUtils.GetStringResource("ErrorMessage_WishlistNotFound");
            errorMessages[ServerResponseError.WishIdNotFound] = GUIUtils.GetStringResource("ErrorMessage_WishIdNotFound");

            errorMessages[ServerResponseError.ArtistWishesQuotaExceeded] = GUIUtils.GetStringResource("ErrorMessage_ArtistWishesQuotaExceeded");
            errorMessages[ServerResponseError.AlbumWishesQuotaExceeded] = GUIUtils.GetStringResource("ErrorMessage_AlbumWishesQuotaExceeded");
            errorMessages[ServerResponseError.TrackWishesQuotaExceeded] = GUIUtils.GetStringResource("ErrorMessage_TrackWishesQuotaExceeded");

            errorMessages[ServerResponseError.UnknownTargetClient] = GUIUtils.GetStringResource("ErrorMessage_UnknownTargetClient");

            errorMessages[ServerResponseError.NotAllowedWhileFulfilling] = GUIUtils.GetStringResource("ErrorMessage_NotAllowedWhileFulfilling");
            errorMessages[ServerResponseError.OnlyAllowedWhileFulfilling] = GUIUtils.GetStringResource("ErrorMessage_OnlyAllowedWhileFulfilling");
            errorMessages[ServerResponseError.FulfillmentQuotaExceeded] = GUIUtils.GetStringResource("ErrorMessage_FulfillmentQuotaExceeded");
            errorMessages[ServerResponseError.NotAllowedWhileFulfillingOnAnyClient] = GUIUtils.GetStringResource("ErrorMessage_NotAllowedWhileFulfillingOnAnyClient");
        }

        /// <summary>
        /// Takes the request already built by the base GET or POST helpers, so instances are
        /// created only by the static methods here.
        /// </summary>
        private WishlistAPI(TormeraServerBaseAPI apiBase, CustomResponse customResponse = CustomResponse.None): base(apiBase)
        {
            this.customResponse = customResponse;
        }

        protected override object ProcessJSON(string jsonString)
        {
            if (customResponse == CustomResponse.None)
            {
                return base.ProcessJSON(jsonString);
            }
            else
            {
                // A reply that is not a JSON object, such as an array, leaves data null and the
                // method returns null.
                Dictionary<string, object> data = JSON.Instance.Parse(jsonString) as Dictionary<string, object>;
                if (data != null)
                {
                    switch (customResponse)
                    {
                        case CustomResponse.WishlistUid:
                            {
                                if (data.ContainsKey(ResponseString_WishlistUID))
                                {
                                    // The raw value is returned, and callers cast it with "as
                                    // string", so a non-string UID reaches them as null.
                                    return data[ResponseString_WishlistUID];
                                }
                                break;
                            }
                        case CustomResponse.WishlistContent:
                            {
                                if (data.ContainsKey(ResponseString_WishlistName) && data.ContainsKey(ResponseString_WishlistContent))
                                {
                                    // "as string" turns a missing or non-string value into null,
                                    // which ExportedWishlistData then stores as an empty string.
                                    return new ExportedWishlistData(data[ResponseString_WishlistName] as string, data[ResponseString_WishlistContent] as string);
                                }
                                break;
                            }
                        case CustomResponse.GenerateAutoMusic:
                            {
                                if (data.ContainsKey(ResponseString_Generate_MaxArtists) && data.ContainsKey(ResponseString_Generate_ArtistWishesStrategy))
                                {
                                    return new GenerateResponseData(data[ResponseString_Generate_MaxArtists] as string, data[ResponseString_Generate_ArtistWishesStrategy] as string);
                                }
                                break;
                            }
                    }
                }
                // Reached when data is null or a required key is missing, so callers see a null
                // Response.
                return null;
            }
        }

        public class ExportedWishlistData
        {
            public ExportedWishlistData(string name, string xmlContent)
            {
                // Null inputs become empty strings, so Name and XmlContent are never null.
                Name = name ?? string.Empty;
                XmlContent = xmlContent ?? string.Empty;
            }

            public string Name { get; private set; }
            public string XmlContent { get; private set; }
        }


        public class GenerateResponseData
        {
            /// <summary>
            /// The -1 default never survives the constructor, because int.TryParse always assigns
            /// its out value. For example, "25" gives 25, while null or "abc" gives 0.
            /// </summary>
            public int maxArtists = -1;
            public ArtistWishesSelectionType strategy = ArtistWishesSelectionType.LoadEverything;

            public GenerateResponseData(string maxArtistsString, string strategyString)
            {
                int.TryParse(maxArtistsString, out maxArtists);
                // Unknown or null strategy strings fall back to LoadEverything in
                // parseArtistWishesStrategy.
                strategy = parseArtistWishesStrategy(strategyString);
            }
        }

        /// <summary>
        /// Each error is accepted only with this HTTP status; for example, WishlistNotFound must
        /// arrive as 404. All twelve members are mapped, so -1 is returned only for values outside
        /// the enum, and no HTTP status equals -1.
        /// </summary>
        private static int getExpectedHttpStatusCode(ServerResponseError error)
        {
            switch (error)
            {
                case ServerResponseError.WishlistQuotaExceeded:
                case ServerResponseError.ArtistWishesQuotaExceeded:
                case ServerResponseError.AlbumWishesQuotaExceeded:
                case ServerResponseError.TrackWishesQuotaExceeded:
                case ServerResponseError.FulfillmentQuotaExceeded:
                    return (int)HttpStatusCode.Forbidden;

                case ServerResponseError.WishlistNameAlreadyInUse:
                case ServerResponseError.WishIdNotFound:
                case ServerResponseError.UnknownTargetClient:
                    return (int)HttpStatusCode.BadRequest;

                case ServerResponseError.WishlistNotFound:
                    return (int)HttpStatusCode.NotFound;

                case ServerResponseError.NotAllowedWhileFulfilling:
                case ServerResponseError.OnlyAllowedWhileFulfilling:
                case ServerResponseError.NotAllowedWhileFulfillingOnAnyClient:
                    return (int)HttpStatusCode.Conflict;
            };
            return -1;
        }

        /// <summary>
        /// Both the number and the status must match. For example, error 2 with 404 gives
        /// WishlistNotFound, but error 2 with 400, or error 12 with any status, gives null, and the
        /// server's own description is used.
        /// </summary>
        private ServerResponseError? getCustomResponseError(int errorNumber, HttpStatusCode httpStatusCode)
        {
            if (Enum.IsDefined(typeof(ServerResponseError), errorNumber))
            {
                ServerResponseError error = (ServerResponseError)errorNumber;
                if ((int)httpStatusCode == getExpectedHttpStatusCode((ServerResponseError)errorNumber))
                {
                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// The message starts as the server's Description and is replaced only when the error is
        /// recognised. base.HandleError runs last whether or not the error was custom.
        /// </summary>
        protected override void HandleError(Uri requestUri)
        {
            if (Error.IsCustomError)
            {
                string message = Error.Description;

                ServerResponseError? response = getCustomResponseError(Error.ErrorNumber, Error.HttpStatusCode);
                if (response != null)
                {
                    // If the localized string has no {0} or {1}, the limit values are simply
                    // ignored.
                    message = string.Format(errorMessages[response.Value], Error.ExceededLimit, Error.ExceedingValue);
                    if (ServerResponseError.NotAllowedWhileFulfilling == response.Value || ServerResponseError.OnlyAllowedWhileFulfilling == response.Value)
                    {
                        if (actionOnWishlistFulfillingStateError != null) UIDispatcher.BeginInvoke(() => actionOnWishlistFulfillingStateError());
                    }
                }

                if (displayErrorMessage && !string.IsNullOrEmpty(message))
                {
                    // BeginInvoke queues the dialog on the UI thread without blocking the request
                    // thread; an empty message shows nothing.
                    UIDispatcher.BeginInvoke(() => ShowErrorMessage(message));
                }
            }

            base.HandleError(requestUri);
        }

        /// <summary>
        /// TaskDialog.Show blocks until the dialog closes, so this flag stops a second error dialog
        /// while one is open. Messages that arrive meanwhile are dropped, not queued.
        /// </summary>
        private static bool errorMessageOnScreen = false;
        public static void ShowErrorMessage(string message)
        {
            // Nothing is shown before the application has a main window.
            if (!errorMessageOnScreen && Application.Current.MainWindow != null)
            {
                errorMessageOnScreen = true;
                TaskDialog.Show(new TaskDialog.CombinedMainInstructionAndContent(message), TaskDialogInterop.TaskDialogCommonButtons.Close, TaskDialogInterop.VistaTaskDialogIcon.Error);
                errorMessageOnScreen = false;
            }
        }

        public static Task<ClientResultSet> getClientsAsync()
        {
            // The string is a label for TaskUtil.Exec; the delegate runs the synchronous request
            // and yields null when Response is not a ClientResultSet.
            return TaskUtil.Exec<ClientResultSet>("WishlistAPI.getClients", delegate ()
            {
                NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
                param.Add("resource", WishlistAPI.Resource_Wishlists);
                WishlistAPI api = new WishlistAPI(GET(string.Empty, "/wishlist/clients", param));
                api.displayErrorMessage = false;
                api.Request();
                return api.Response as ClientResultSet;
            });
        }

        public static Task<WishlistResultSet> getWishlistsAsync()
        {
            return TaskUtil.Exec<WishlistResultSet>("WishlistAPI.getWishlists", delegate ()
            {
                NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
                param.Add("resource", WishlistAPI.Resource_Wishlists);
                WishlistAPI api = new WishlistAPI(GET(string.Empty, "/wishlist/wishlists", param));
                api.displayErrorMessage = false;
                api.Request();
                return api.Response as WishlistResultSet;
            });
        }

        public static Task<jData.wishlist.Wishlist> getAutoMusicWishlistAsync(string clientUID)
        {
            // The result is the first wishlist of the set, or null when the request gives no
            // WishlistResultSet or an empty one.
            return TaskUtil.Exec<jData.wishlist.Wishlist>("WishlistAPI.getAutoMusicWishlistUidAsync", delegate ()
            {
                NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
                param.Add("resource", WishlistAPI.Resource_AutoMusic_Wishlist);
                WishlistAPI api = new WishlistAPI(GET(string.Empty, "/wishlist/" + clientUID + "/clientWishlist", param));
                api.displayErrorMessage = false;
                api.Request();
                WishlistResultSet wishlistResults = api.Response as WishlistResultSet;
                if (wishlistResults != null && wishlistResults.data.Count > 0)
                {
                    return wishlistResults.data[0];
                }
                return null;
            });
        }

        /// <summary>
        /// Runs synchronously; the result is null unless the reply holds both maxTracksPerArtist
        /// and strategyArtistWishes.
        /// </summary>
        public static GenerateResponseData generate(string wishlistUid, string favListUid, int tracksLimit, double spread, double importance)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["favlistUID"] = favListUid;
            param["limit"] = tracksLimit;
            param["spread"] = spread;
            param["importance"] = importance;
            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/" + wishlistUid + "/wishes/generate"), param, false), CustomResponse.GenerateAutoMusic);
            api.displayErrorMessage = false;
            api.Request();
            return api.Response as GenerateResponseData;
        }

        public static string clone(string wishlistUid)
        {
            // Posts without a body and returns the clone's UID, or null when the reply has no
            // wishlistUID.
            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/" + wishlistUid + "/clone"), null, false), CustomResponse.WishlistUid);
            api.displayErrorMessage = true;
            api.Request();
            return api.Response as string;
        }

        public static string createWishlist(string wishlistName, bool renameAsNeeded)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // The request key "name" reuses the response key constant, since both sides use the
            // same field name.
            param[ResponseString_WishlistName] = wishlistName;
            // Sent as a JSON boolean, unlike importWishlist, which sends the string "true".
            param["renameAsNeeded"] = renameAsNeeded;
            param["resource"] = WishlistAPI.Resource_Wishlists;

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/new"), param, false), CustomResponse.WishlistUid);
            api.displayErrorMessage = true;
            api.Request();
            return api.Response as string;
        }

        public static void deleteWishlist(string wishlistUid)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["resource"] = WishlistAPI.Resource_Wishlists;

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/delete", wishlistUid), param, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        public static void renameWishlist(string wishlistUid, string newName)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["name"] = newName;
            param["resource"] = WishlistAPI.Resource_Wishlists;

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/rename", wishlistUid), param, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        public enum WishlistType
        {
            a1Wishes,
            spotify
        }

        private static string wishlistTypeToString(WishlistType wishlistType)
        {
            // Any value other than the two members falls back to "a1wishes".
            switch (wishlistType)
            {
                case WishlistType.a1Wishes: return "a1wishes";
                case WishlistType.spotify: return "spotify-playlist";
            }
            return "a1wishes";
        }

        // Returns the new wishlist UID, empty string if none was returned, null if there was an error
        public static string importWishlist(string wishlistName, string fileContent, bool disableErrorMessageBox, WishlistType wishlistType)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param[ResponseString_WishlistName] = wishlistName;
            param[ResponseString_WishlistContent] = fileContent;
            param["resource"] = WishlistAPI.Resource_Wishlists;
            param["format"] = wishlistTypeToString(wishlistType);
            // Only Spotify imports ask the server to rename on a name clash.
            if (wishlistType == WishlistType.spotify)
            {
                param["renameAsNeeded"] = "true";
            }

            WishlistAPI api = new WishlistAPI(POST(string.Empty, "/wishlist/import", param, false), CustomResponse.WishlistUid);
            api.displayErrorMessage = !disableErrorMessageBox;
            api.Request();
            // Checking Error first separates a failed request (null) from a success that returned
            // no UID (empty string).
            if (api.Error != null)
            {
                return null;
            }
            return api.Response as string ?? string.Empty;
        }

        public static ExportedWishlistData exportWishlist(string wishlistUid, List<string> wishesUids)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // With a null list, the body is empty, so neither wishUID nor resource is sent.
            if (wishesUids != null)
            {
                param["wishUID"] = wishesUids;
                param["resource"] = WishlistAPI.Resource_Wishlists;
            }
            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/export", wishlistUid), param, false), CustomResponse.WishlistContent);
            api.displayErrorMessage = true;
            api.Request();
            return api.Response as ExportedWishlistData;
        }

        /// <summary>
        /// Optional filters are added only when set. For example, (false, "w1", null, true,
        /// Alphabetically, Video) queries /wishlist/w1/wishes with resource=wishes,
        /// withWishlist=false, av=video and order=alphabetical, and sends no target.
        /// </summary>
        public static WishesResultSet getWishes(bool isAutoMusicRequest, string wishlistUid, string targetClient, bool enableErrorMessageBox, WishesSortMethod sortMethod, MediaTypes? av)
        {
            NameValueCollection param = HttpUtility.ParseQueryString(string.Empty);
            param.Add("resource", isAutoMusicRequest ? WishlistAPI.Resource_AutoMusic_Wishes : WishlistAPI.Resource_Wishes);

            if (!string.IsNullOrEmpty(targetClient))
            {
                param.Add("target", targetClient);
            }

            param.Add("withWishlist", "false");

            // A null av, or a media type other than these three, sends no av filter.
            switch (av)
            {
                case MediaTypes.Audio: param.Add("av", WishlistAPI.AV_Audio); break;
                case MediaTypes.Video: param.Add("av", WishlistAPI.AV_Video); break;
                case MediaTypes.Karaoke: param.Add("av", WishlistAPI.AV_Karaoke); break;
            }

            // A sort method other than these two sends no order parameter.
            switch (sortMethod)
            {
                case WishesSortMethod.ByOrder: param.Add("order", "userdefined"); break;
                case WishesSortMethod.Alphabetically: param.Add("order", "alphabetical"); break;
            }

            WishlistAPI api = new WishlistAPI(GET(string.Empty, "/wishlist/" + wishlistUid + "/wishes", param));
            api.displayErrorMessage = enableErrorMessageBox;
            api.Request();

            return api.Response as WishesResultSet;
        }

        public static bool addWishes(string wishlistUid, List<string> wishesUids)
        {
            // A null or empty list sends no request and returns false; otherwise the result is
            // true when the request produced no Error.
            if (wishesUids != null && wishesUids.Count > 0)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["wishUID"] = wishesUids;
                param["resource"] = WishlistAPI.Resource_Wishes;

                WishlistAPI api = new WishlistAPI(POST(string.Empty, "/wishlist/" + wishlistUid + "/wishes/add", param, false));
                api.displayErrorMessage = true;
                api.Request();
                return api.Error == null;
            }
            return false;
        }

        public static void removeWishes(string wishlistUid, List<string> wishesUids)
        {
            // A null or empty list makes this a no-op.
            if (wishesUids != null && wishesUids.Count > 0)
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param["wishUID"] = wishesUids;
                param["resource"] = WishlistAPI.Resource_Wishes;

                WishlistAPI api = new WishlistAPI(POST(string.Empty, "/wishlist/" + wishlistUid + "/wishes/remove", param, false));
                api.displayErrorMessage = true;
                api.Request();
            }
        }

        private const string AV_Audio = "audio";
        private const string AV_Video = "video";
        private const string AV_Karaoke = "karaoke";
        /// <summary>
        /// This and getMediaTypeFromText invert each other for the three media types; any other
        /// type maps to "audio".
        /// </summary>
        public static string mediaTypeToText(MediaTypes mediaType)
        {
            switch (mediaType)
            {
                case MediaTypes.Audio:
                    return WishlistAPI.AV_Audio;
                case MediaTypes.Video:
                    return WishlistAPI.AV_Video;
                case MediaTypes.Karaoke:
                    return WishlistAPI.AV_Karaoke;
            }
            // default to audio
            return WishlistAPI.AV_Audio;
        }

        public static MediaTypes getMediaTypeFromText(string text)
        {
            // string.Compare is case-sensitive here, so "Audio", "VIDEO", null or any other text
            // falls through to Audio.
            if (string.Compare(text, WishlistAPI.AV_Audio) == 0)
            {
                return MediaTypes.Audio;
            }
            else if (string.Compare(text, WishlistAPI.AV_Video) == 0)
            {
                return MediaTypes.Video;
            }
            else if (string.Compare(text, WishlistAPI.AV_Karaoke) == 0)
            {
                return MediaTypes.Karaoke;
            }
            // default to audio
            return MediaTypes.Audio;
        }

        public const string JobLimit_FilesCount = "numFilesAdded";
        public const string JobLimit_DataAmount = "sizeOfFilesAdded";
        public const string JobLimit_EndTime = "endTime";

        public const string ArtistWishesStrategy_TopHits = "tophits";
        public const string ArtistWishesStrategy_WellKnown = "wellknown";
        public const string ArtistWishesStrategy_Discography = "discography";
        public const string ArtistWishesStrategy_All = "all";

        /// <summary>
        /// Only "tophits", "wellknown" and "discography" are matched. "all", null or any unknown
        /// string gives LoadEverything, so a round trip through artistWishesStrategyToString
        /// normalises unknown values to "all".
        /// </summary>
        public static ArtistWishesSelectionType parseArtistWishesStrategy(string value)
        {
            // NOTE it is intentionally NOT a switch(), in order to be more defensive for future server extensions
            if (value == ArtistWishesStrategy_TopHits)
            {
                return ArtistWishesSelectionType.TopHitsOnly;
            }
            else if (value == ArtistWishesStrategy_WellKnown)
            {
                return ArtistWishesSelectionType.WellKnownTracks;
            }
            else if (value == ArtistWishesStrategy_Discography)
            {
                return ArtistWishesSelectionType.CompleteOfficialDiscography;
            }
            // default
            return ArtistWishesSelectionType.LoadEverything;
        }

        public static string artistWishesStrategyToString(ArtistWishesSelectionType value)
        {
            // Any value outside the four handled members maps to "all".
            switch (value)
            {
                case ArtistWishesSelectionType.TopHitsOnly: return ArtistWishesStrategy_TopHits;
                case ArtistWishesSelectionType.WellKnownTracks: return ArtistWishesStrategy_WellKnown;
                case ArtistWishesSelectionType.CompleteOfficialDiscography: return ArtistWishesStrategy_Discography;
                case ArtistWishesSelectionType.LoadEverything: return ArtistWishesStrategy_All;
            }
            // default
            return ArtistWishesStrategy_All;
        }

        public static void startFulfilling(object jobData, string wishlistUid, string targetClient)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["fulfillmentJob"] = jobData;
            // The local clock time is passed to getExpectedFormatUTC to produce the server's time
            // format.
            param["time"] = TormeraServerBaseAPI.getExpectedFormatUTC(DateTime.Now);

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/{1}/start", wishlistUid, targetClient), param, false));
            // This is the only call here that turns serializeNullValues off, and it applies to
            // this request alone.
            api.serializeNullValues = false;
            api.displayErrorMessage = true;
            api.Request();
        }

        public static void stopFulfilling(bool finishRecordingsFirst, string wishlistUid, string targetClient)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // True asks the server to finish running recordings; false stops immediately.
            param["kind"] = finishRecordingsFirst ? "finishRecordings" : "stopNow";

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/{1}/stop", wishlistUid, targetClient), param, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        public static void resetFulfillmentState(string wishlistUid, string targetClient)
        {
            // Posts with no body; the wishlist and target client are both in the path.
            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/{1}/resetFulfillmentState", wishlistUid, targetClient), null, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        // Deletes the fulfilled wishes of the concerned wishlist
        public static void deleteFulfilledWishes(string wishlistUid, string targetClient)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            // Unlike start, stop and reset, the target client goes in the body, not the path.
            param["target"] = targetClient;

            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/wishes/removeFulfilled", wishlistUid), param, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        // Refreshes the list of resulting tracks per wish of the concerned wishlist
        public static void refreshResultingTracks(string wishlistUid, string targetClient)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param["target"] = targetClient;

            // Only {0} appears in the format, so targetClient reaches the server only through the
            // target field of the body.
            WishlistAPI api = new WishlistAPI(POST(string.Empty, string.Format("/wishlist/{0}/refreshResultingTracks", wishlistUid, targetClient), param, false));
            api.displayErrorMessage = true;
            api.Request();
        }

        public const string Counting_MusicCollection = "collectionCounts";
        public const string Counting_FulfillmentSession = "fulfillmentSession";
    }
}
