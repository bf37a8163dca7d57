/*
 * Keeps two shared models in step: the item shown in the display pane (GlobalItemDisplayDataModel)
 * and the item being played (GlobalPlayerControlsDataModel). For local lists both models are
 * changed directly. For Tormera server lists, user actions fill a RequestParams and go through
 * RequestView or RequestSpawn to executeServerRequest. That method sends a BroadcastAPI request,
 * checks the reply's revision with a ServerRequestResurceRevisionHelper, builds a
 * LivingItemDisplayData and applies it to the display or playing model, depending on the resource
 * the reply names. Server push events and status callbacks then act on the last applied items,
 * kept in _displayItem and _playItem under separate locks. Track-end notifications from a player
 * are moved onto the UI dispatcher before auto-play is decided.
 */
using IxroVex.TormeraEvents;
using IxroVex.TormeraServerAPI;
using IxroVex.TormeraSessions;
using IxroVex.AutoRipContext;
using SolneTor;
using GlobalPlayer;
using jData;
using jData.broadcast;
using jData.broadcast.podcast;
using jData.broadcast.radio;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using System;
using System.Collections.Specialized;
using System.Web;

namespace IxroVex
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance is created by the static
    /// constructor and exposed as Instance.
    /// </summary>
    public class ItemDisplayAndPlayerBusinessLogic
    {
        /// <summary>
        /// Holds the last accepted revision per resource. executeServerRequest checks replies
        /// against it, LivingItemMessageEventHandler checks events against it, and
        /// OnTormeraSessionChanged resets it.
        /// </summary>
        private ServerRequestResurceRevisionHelper _requestResurceRevisionHelper = null;
        /// <summary>
        /// One delegate instance is kept and used for all three listener registrations in the
        /// constructor.
        /// </summary>
        private MessageEventDelegate _messageEventDelegate = null;

        /// <summary>
        /// Stays null until setPodcastBusinessLogic is called; while it is null,
        /// getRequestViewQueryParams adds no language or media-type parameters.
        /// </summary>
        private Podcast.PodcastBusinessLogic _podcastBusinessLogic = null;

        /// <summary>
        /// Carries what one server request needs, plus what executeServerRequest needs after the
        /// reply: startPlaying decides whether playback starts, and originResource, navigationUrl
        /// and basePath are copied onto the item it builds.
        /// </summary>
        public class RequestParams
        {
            public enum ItemType { radio, podcast, unknown };

            public bool startPlaying;
            public string basePath;
            public string resource;
            public string originResource;
            public string spawnResource;
            public string navigationUrl;   // url path of living item
            public ItemType itemType;

            public string country = "de";

            /// <summary>
            /// resource and navigationUrl stay null here, and itemType keeps the enum default
            /// (radio) until a caller sets it.
            /// </summary>
            public RequestParams()
            {
                this.startPlaying = false;
                this.basePath = null;
                this.originResource = null;
                this.spawnResource = null;
            }



            /// <summary>
            /// Decides by runtime type only, so a TV item, any other object, or null gives unknown.
            /// </summary>
            public static ItemType getItemType(object o)
            {
                if (o is Radio_LivingItemDisplayData) return ItemType.radio;
                if (o is Podcast_LivingItemDisplayData) return ItemType.podcast;

                return ItemType.unknown;
            }


        }


        /// <summary>
        /// Non-null only while ForwardBtn_For_RadioList runs. During that call,
        /// executeServerRequest uses it as the play list when playback has to start and no explicit
        /// play list was passed.
        /// </summary>
        private GlobalPlayer.PlayList _singleStationPlayList = null;



        public static ItemDisplayAndPlayerBusinessLogic Instance { get; private set; }

        /// <summary>
        /// Runs once, before first use of the class. The instance is created first, so its
        /// listeners and revision helper exist before the models are touched.
        /// </summary>
        static ItemDisplayAndPlayerBusinessLogic()
        {
            ItemDisplayAndPlayerBusinessLogic.Instance = new ItemDisplayAndPlayerBusinessLogic();

            // The chained assignment puts one and the same PlayList object into both models, so
            // isCurrentDisplayList is true for the playing list until one side is replaced.
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayList = GlobalItemDisplayDataModel.Instance.CurrentDisplayList = new GlobalPlayer.PlayList();// dummy playlist
            // Makes the playing model point at the current display item, so both models begin on
            // the same item.
            GlobalPlayer.GlobalPlayerControlsDataModel.Instance.setPlayingItemNEW(GlobalItemDisplayDataModel.Instance.CurrentDisplayItem);  // dummy item

        }

        /// <summary>
        /// Captures both shared models, registers for server messages, sets up revision tracking
        /// and subscribes to session changes. All of this happens once, from the static
        /// constructor.
        /// </summary>
        private ItemDisplayAndPlayerBusinessLogic()
        {
            DisplayItem_DataModel = GlobalItemDisplayDataModel.Instance;
            PlayingItem_DataModel = GlobalPlayerControlsDataModel.Instance;


            this._messageEventDelegate = new MessageEventDelegate(LivingItemMessageEventHandler);
            // Three (functionality, resource) pairs share one handler. The music-organizer
            // resource is listened to but not tracked by the revision helper, so its list events
            // find no stored item and do nothing in the handler.
            TormeraEventsFacade.Instance.AddMessageListener("broadcast", BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY, this._messageEventDelegate);
            TormeraEventsFacade.Instance.AddMessageListener("broadcast", BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM, this._messageEventDelegate);
            TormeraEventsFacade.Instance.AddMessageListener(BroadcastDisplayAPI.FUNCTIONALITY, BroadcastDisplayAPI.RESOURCE_MUSICORGANIZER, this._messageEventDelegate);

            // Only item display and current playing item are tracked; these are the resources
            // whose replies executeServerRequest applies to the models.
            this._requestResurceRevisionHelper = new ServerRequestResurceRevisionHelper(false);
            this._requestResurceRevisionHelper.AddResource(BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY);
            this._requestResurceRevisionHelper.AddResource(BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM);


            // A session change makes all stored revisions stale, so they are reset (see
            // OnTormeraSessionChanged).
            TormeraSession.Instance.TormeraSessionChanged += OnTormeraSessionChanged;
        }


        public GlobalItemDisplayDataModel DisplayItem_DataModel { get; private set; }
        public GlobalPlayerControlsDataModel PlayingItem_DataModel { get; private set; }



        /// <summary>
        /// Can be called any time after construction; it affects only later calls of
        /// getRequestViewQueryParams.
        /// </summary>
        public void setPodcastBusinessLogic( Podcast.PodcastBusinessLogic o )
        {
            _podcastBusinessLogic = o;
        }



        // static version of functions
        public static bool isCurrentDisplayList(GlobalPlayer.PlayList pl)
        {
            // Reference comparison: true only for the very PlayList object held by the display
            // model, not for an equal one.
            return pl == GlobalItemDisplayDataModel.Instance.CurrentDisplayList;
        }

        // = is currently playing in connected mode
        public bool isItemSameAsPlayingItem(SolneTor.ItemDisplayData selectedItem)
        {
            // Matches by content rather than by object: a radio pair by stream UID, and a podcast
            // or TV pair by playable episode UID. For example, two distinct radio items whose
            // stream items both have StreamUID "x" count as the same.
            if (selectedItem is Radio_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is Radio_LivingItemDisplayData)
            {
                Radio_LivingItemDisplayData selected = selectedItem as Radio_LivingItemDisplayData;
                Radio_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as Radio_LivingItemDisplayData;

                if (selected.RadioStreamItem != null && playing.RadioStreamItem != null)
                    return selected.RadioStreamItem.StreamUID.Equals(playing.RadioStreamItem.StreamUID);
            }
            else if (selectedItem is Podcast_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is Podcast_LivingItemDisplayData)
            {
                Podcast_LivingItemDisplayData selected = selectedItem as Podcast_LivingItemDisplayData;
                Podcast_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as Podcast_LivingItemDisplayData;

                return selected.PlayableEpisodeUID == playing.PlayableEpisodeUID;
            }
            else if (selectedItem is TVProgram_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TVProgram_LivingItemDisplayData)
            {
                TVProgram_LivingItemDisplayData selected = selectedItem as TVProgram_LivingItemDisplayData;
                TVProgram_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as TVProgram_LivingItemDisplayData;

                return selected.PlayableEpisodeUID == playing.PlayableEpisodeUID;


            }

            // Reached for mixed kinds and for a radio pair where either stream item is null. In
            // those cases only the very same playable object counts as a match.
            return selectedItem.getPlayableItem() == GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
        }

        /// <summary>
        /// Connected mode means the display pane shows the same content that is playing. It uses
        /// the same per-kind keys as isItemSameAsPlayingItem. For podcast and TV, both episode UIDs
        /// must also be non-null, or the check falls back to reference identity.
        /// </summary>
        public static bool isConnectedMode()
        {
            if (GlobalItemDisplayDataModel.Instance.CurrentDisplayItem is Radio_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is Radio_LivingItemDisplayData)
            {
                Radio_LivingItemDisplayData displayed = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as Radio_LivingItemDisplayData;
                Radio_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as Radio_LivingItemDisplayData;

                if (displayed.RadioStreamItem != null && playing.RadioStreamItem != null)
                    return displayed.RadioStreamItem.StreamUID == playing.RadioStreamItem.StreamUID;
            }
            else if (GlobalItemDisplayDataModel.Instance.CurrentDisplayItem is Podcast_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is Podcast_LivingItemDisplayData)
            {
                Podcast_LivingItemDisplayData displayed = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as Podcast_LivingItemDisplayData;
                Podcast_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as Podcast_LivingItemDisplayData;

                if (displayed.PlayableEpisodeUID != null && playing.PlayableEpisodeUID != null)
                    return displayed.PlayableEpisodeUID == playing.PlayableEpisodeUID;
            }
            else if (GlobalItemDisplayDataModel.Instance.CurrentDisplayItem is TVProgram_LivingItemDisplayData && GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is TVProgram_LivingItemDisplayData)
            {
                TVProgram_LivingItemDisplayData displayed = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as TVProgram_LivingItemDisplayData;
                TVProgram_LivingItemDisplayData playing = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem as TVProgram_LivingItemDisplayData;

                if (displayed.PlayableEpisodeUID != null && playing.PlayableEpisodeUID != null)
                    return displayed.PlayableEpisodeUID == playing.PlayableEpisodeUID;


            }

            // Fallback for mixed kinds or missing keys: the display item's playable item must be
            // the very object in the playing model.
            return GlobalItemDisplayDataModel.Instance.CurrentDisplayItem.getPlayableItem() == GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
        }


        /// <summary>
        /// When nothing is playing, makes the playing model follow the display. It does nothing if
        /// the display item is null or its playable item is not a LivingItemDisplayData. Used by
        /// onTrackEnded when no auto-play happens, and by Next_or_Prev for local lists.
        /// </summary>
        public void resetCurrentPlayingItemToDisplayItemIfNotPlaying()
        {
            if (!GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
            {
                GlobalPlayer.PlayableItem playableItem = null;

                ItemDisplayData displayItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem;
                if (displayItem != null)
                    playableItem = displayItem.getPlayableItem();

                if (playableItem is LivingItemDisplayData)
                {
                    // A broadcast item from a server list is not copied locally. Instead, the
                    // server is asked to spawn the current-playing resource from the item display,
                    // and executeServerRequest applies the reply.
                    if (GlobalItemDisplayDataModel.Instance.CurrentDisplayList.IsTormeraServerList && (playableItem as LivingItemDisplayData).IsBroadcastItem)
                    {
                        RequestSpawn_CurrentlyPlaying();
                    }
                    else
                    {
                        // Local case: the playing model takes the display list and the display's
                        // playable item directly.
                        this.PlayingItem_DataModel.CurrentPlayList = this.DisplayItem_DataModel.CurrentDisplayList;
                        this.PlayingItem_DataModel.setPlayingItemNEW(playableItem);
                    }

                }

            }
        }

        /// <summary>
        /// isConnectedMode compares identities, not playing flags, so checking it after clearing
        /// the playing flag still finds the matching display item.
        /// </summary>
        public void setPlayStateToStop()
        {
            PlayingItem_DataModel.CurrentPlayingItem.IsPlaying = false;

            if (isConnectedMode())
                DisplayItem_DataModel.CurrentDisplayItem.IsPlaying = false;

        }

        // set pl->getCurrentItem() to start playing state
        public void setPlayState(PlayList pl, PlayableItem item, bool startPlay)
        {
            // Leaves CurrentPlayingItem unchanged: item is only compared with the display item and
            // passed on to AirplayBusinessLogic. The playing flag is set on whatever item the
            // playing model already holds.
            this.PlayingItem_DataModel.CurrentPlayList = pl;

            if (this.DisplayItem_DataModel.CurrentDisplayItem == item)
            {
                // When the target is the displayed item, the player's next/previous buttons copy
                // the state the display model already has.
                this.PlayingItem_DataModel.UpdateNext_Prev(this.DisplayItem_DataModel.IsNextEnabled, this.DisplayItem_DataModel.IsPrevEnabled);

            }

            PlayingItem_DataModel.CurrentPlayingItem.IsPlaying = startPlay;

            if (isConnectedMode())
            {
                // In connected mode the display item shows the same playing flag, and the buttons
                // are copied again.
                DisplayItem_DataModel.CurrentDisplayItem.IsPlaying = startPlay;
                this.PlayingItem_DataModel.UpdateNext_Prev(this.DisplayItem_DataModel.IsNextEnabled, this.DisplayItem_DataModel.IsPrevEnabled);

            }


            AirplayBusinessLogic.Instance.setCurrentPlayingItem(item);


        }


        /// <summary>
        /// Unlike setPlayState, this replaces the playing item. The display's button state is
        /// copied only for a Tormera server list whose displayed item is this item.
        /// </summary>
        public void setCurrentPlayingItemX(PlayList pl, PlayableItem item)
        {
            this.PlayingItem_DataModel.CurrentPlayList = pl;

            this.PlayingItem_DataModel.setPlayingItemNEW(item);

            if (this.DisplayItem_DataModel.CurrentDisplayItem == item && pl.IsTormeraServerList)
            {
                this.PlayingItem_DataModel.UpdateNext_Prev(this.DisplayItem_DataModel.IsNextEnabled, this.DisplayItem_DataModel.IsPrevEnabled);
            }


            AirplayBusinessLogic.Instance.setCurrentPlayingItem(item);
        }




        public void setCurrentDisplayItemFromMOP(PlayList playList, Radio_LivingItemDisplayData item)
        {
            // Treated as a server-list selection that does not start playback and passes no
            // separate play list.
            this.SelectionChange_for_ServerList(item, false, playList, null);
        }


        /// <summary>
        /// The spawn query carries only the country. The built item is not returned;
        /// executeServerRequest has already applied it to the models.
        /// </summary>
        private void RequestSpawn(RequestParams requestParams, PlayList displayList, PlayList playList)
        {
            // ParseQueryString on an empty string gives an empty collection; its ToString produces
            // a URL-encoded query string.
            NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("tvCountry", "de");

            var broadcastAPI = BroadcastAPI.Spawn(requestParams.resource, requestParams.spawnResource, query);
            this.executeServerRequest(broadcastAPI, requestParams, displayList, playList);
        }




        /// <summary>
        /// basePath and navigationUrl locate the item on the server, and the query adds the
        /// filters. The built item, or null on failure, is returned.
        /// </summary>
        private LivingItemDisplayData RequestView(RequestParams requestParams, PlayList displayList, PlayList playList)
        {
            NameValueCollection queryView = getRequestViewQueryParams(requestParams.resource, requestParams.originResource);

            var broadcastAPI = BroadcastAPI.RequestItemDisplayView(requestParams.basePath, requestParams.navigationUrl, queryView);
            return this.executeServerRequest(broadcastAPI, requestParams, displayList, playList);
        }

        /// <summary>
        /// For example, with primaryLanguage "en", an empty secondary language and mediaType
        /// "audio", the query gains resource, originResource, includeSublists=false, tvCountry=de,
        /// primaryLanguage=en and mediaType=audio.
        /// </summary>
        private NameValueCollection getRequestViewQueryParams(string resource, string originResource )
        {
            NameValueCollection queryView = HttpUtility.ParseQueryString(String.Empty);
            queryView.Add("resource", resource);
            queryView.Add("originResource", originResource);
            queryView.Add("includeSublists", "false");
            queryView.Add("tvCountry", "de");

            if ( _podcastBusinessLogic != null )
            {
                string primaryLanguage = string.Empty;
                string secondaryLanguage = string.Empty;
                string podcastMediaType = string.Empty;

                // The out parameters overwrite the empty defaults; each value is added only if it
                // comes back non-empty.
                _podcastBusinessLogic.getPodcastRequestParamsForItemDisplay(out primaryLanguage, out secondaryLanguage, out podcastMediaType);

                if (!string.IsNullOrEmpty(primaryLanguage))
                    queryView.Add("primaryLanguage", primaryLanguage);

                if (!string.IsNullOrEmpty(secondaryLanguage))
                    queryView.Add("secondaryLanguage", secondaryLanguage);

                if (!string.IsNullOrEmpty(podcastMediaType))
                    queryView.Add("mediaType", podcastMediaType);
            }
            return queryView;
        }

        /// <summary>
        /// If something is already playing (or the debug flag is set), only the display is
        /// requested, so playback is not interrupted. Otherwise the playing item and the display
        /// are both requested, with playback starting. The playing-side result is returned.
        /// </summary>
        public LivingItemDisplayData ForwardBtn_For_RadioList(PlayList displayList, LivingItemDisplayData item, PlayList singleStationPlayList, bool debugDoNoStartPlay)
        {
            LivingItemDisplayData result = null;
            // Made visible to executeServerRequest for this call only: playList is passed as null
            // below, so this list is the one used when playback starts.
            this._singleStationPlayList = singleStationPlayList;

            if (debugDoNoStartPlay || PlayingItem_DataModel.CurrentPlayingItem.IsPlaying)
            {
                result = Request_ItemDisplay(item, null);
            }
            else
            {
                result = Request_PlayingItem_and_ItemDisplay(item, true, displayList, null);

            }

            this._singleStationPlayList = null;

            // A null result (no reply, uncastable data, rejected revision or discarded playing
            // state) gives back the caller's item unchanged.
            return (result != null) ? result : item;

        }


        /// <summary>
        /// Asks the server to create the current-playing resource from the item display; no lists
        /// are passed, so the models' current lists are used.
        /// </summary>
        private void RequestSpawn_CurrentlyPlaying()
        {
            var requestParams = new RequestParams();
            requestParams.resource = BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM;
            requestParams.spawnResource = BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY;

            this.RequestSpawn(requestParams, null, null);
        }

        /// <summary>
        /// The reverse of RequestSpawn_CurrentlyPlaying: asks the server to create the item display
        /// from the current-playing resource.
        /// </summary>
        private void RequestSpawn_ItemDisplay()
        {
            var requestParams = new RequestParams();
            requestParams.resource = BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY;
            requestParams.spawnResource = BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM;

            this.RequestSpawn(requestParams, null, null);
        }


        /// <summary>
        /// Server lists only: the server picks the next or previous item of the current-playing
        /// resource, and executeServerRequest applies it, possibly starting playback.
        /// </summary>
        private void request_Next_or_Prev_PlayingItem_and_ItemDisplay(bool next, bool startPlay = false)
        {
            BroadcastAPI broadcastAPI = null;

            NameValueCollection query = HttpUtility.ParseQueryString(String.Empty);
            query.Add("resource", BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM);
            query.Add("tvCountry", "de");

            if (next)
                broadcastAPI = BroadcastAPI.Next(query);
            else
                broadcastAPI = BroadcastAPI.Previous(query);

            var requestParams = new RequestParams();
            requestParams.startPlaying = startPlay;

            this.executeServerRequest(broadcastAPI, requestParams, null, null);


            // Checked after the playing reply has been applied. If it was, this compares the old
            // display item with the new playing item, and a match also moves the display along.
            if (isConnectedMode())
            {
                // auch displaylist laden...
                RequestSpawn_ItemDisplay();
            }


        }



        /// <summary>
        /// Builds the request from the item's own path, origin and navigation URL. The same
        /// playlist argument is used as the display list for the display resource and as the play
        /// list for the playing resource.
        /// </summary>
        private LivingItemDisplayData request_ItemDisplay_Or_PlayingItem(bool isDisplayOrPlaying, LivingItemDisplayData item, bool playAfter, PlayList playlist)
        {
            RequestParams requestParams = new RequestParams();
            requestParams.originResource = item.OriginResource;
            requestParams.basePath = item.Path;
            requestParams.startPlaying = playAfter;
            requestParams.navigationUrl = item.LivingItemNavigationUrl;

            // Normalises the path to end in a slash, e.g. "stations/abc" becomes "stations/abc/".
            // A null or empty path is left as it is.
            if (!string.IsNullOrEmpty(requestParams.basePath))
            {
                if (!requestParams.basePath.EndsWith("/"))
                    requestParams.basePath = requestParams.basePath + "/";
            }

            requestParams.itemType = RequestParams.getItemType(item);

            if (isDisplayOrPlaying)
            {
                requestParams.resource = BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY;
                return this.RequestView(requestParams, playlist, null);

            }
            else
            {
                requestParams.resource = BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM;
                return this.RequestView(requestParams, null, playlist);
            }


        }



        private LivingItemDisplayData Request_ItemDisplay(LivingItemDisplayData item, PlayList displayList)
        {
            // A display-only request never starts playback.
            return request_ItemDisplay_Or_PlayingItem(true, item, false, displayList);
        }

        private LivingItemDisplayData Request_PlayingItem(LivingItemDisplayData item, bool playAfter, PlayList playList)
        {
            return request_ItemDisplay_Or_PlayingItem(false, item, playAfter, playList);
        }




        public void SelectionChange_for_ServerList(LivingItemDisplayData item, bool playAfter, PlayList displayList, PlayList playList)
        {
            // A null selection is ignored.
            if (null == item) return;

            // When another item is playing and the selected one is not, only the display is
            // refreshed, so playback goes on untouched.
            if (PlayingItem_DataModel.CurrentPlayingItem.IsPlaying && !item.IsPlaying)
            {
                Request_ItemDisplay(item, displayList);
            }
            else
            {
                PlayingItem_DataModel.CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(false, false);  // da lokale Liste
                // Otherwise the selection becomes the playing item as well; playAfter decides
                // whether playback starts.
                Request_PlayingItem_and_ItemDisplay(item, playAfter, displayList, playList);
            }

        }

        /// <summary>
        /// Two server calls in this order: first a view of the current playing item, then a spawn
        /// of the item display from the current-playing resource with the same path and navigation
        /// URL. Only the first call's item is returned, and it may be null.
        /// </summary>
        private LivingItemDisplayData Request_PlayingItem_and_ItemDisplay(LivingItemDisplayData item, bool playAfter, PlayList displayList, PlayList playList)
        {
            LivingItemDisplayData playingItem = this.Request_PlayingItem(item, playAfter, playList);

            RequestParams requestParamsItemDisplay = new RequestParams();
            requestParamsItemDisplay.resource = BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY;
            requestParamsItemDisplay.spawnResource = BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM;
            requestParamsItemDisplay.basePath = item.Path;
            requestParamsItemDisplay.navigationUrl = item.LivingItemNavigationUrl;
            requestParamsItemDisplay.originResource = item.OriginResource;

            this.RequestSpawn(requestParamsItemDisplay, displayList, playList);

            return playingItem;
        }

        /// <summary>
        /// A null list keeps the existing display list, but the display item is always replaced.
        /// The playing model follows only when nothing is playing and a list was given. In that
        /// case it takes the list and item and recomputes the next/previous buttons. The body runs
        /// inside a ScopedTraceNET scope that is disposed on exit.
        /// </summary>
        public void setCurrentDisplayItem(PlayList displayList, ItemDisplayData displayItem)
        {
            using (new ScopedTraceNET("ItemDisplayAndPlayerBusinessLogic.setCurrentDisplayItem"))
            {

                if (displayList != null)
                    DisplayItem_DataModel.CurrentDisplayList = displayList;

                DisplayItem_DataModel.setDisplayItemNEW(displayItem);

                if (!PlayingItem_DataModel.CurrentPlayingItem.IsPlaying)
                {
                    if (displayList != null)
                    {


                        PlayingItem_DataModel.CurrentPlayList = displayList;

                        PlayingItem_DataModel.setPlayingItemNEW(displayItem);


                        PlayingItem_DataModel.CurrentPlayList.updateNextAndPrevButtonsState();
                    }

                }

            }


        }



        public void resetCurrentDisplayItem()
        {
            // Keeps the current display list and shows the model's EmptyItem. If nothing is
            // playing and that list is non-null, the playing model also moves to the empty item.
            this.setCurrentDisplayItem(GlobalItemDisplayDataModel.Instance.CurrentDisplayList, GlobalItemDisplayDataModel.Instance.EmptyItem);
        }






        /// <summary>
        /// Filters run on the calling thread: a player that is already Idle, or a play command in
        /// progress, makes the notification be ignored. Otherwise handling is queued on the UI
        /// dispatcher and this method returns at once.
        /// </summary>
        public static void trackEnded(GlobalPlayer.ItemPlayerBase player, TrackEndState trackEndState)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_VERBOSE, "GLOBAL PLAYER received trackEnded notification (" + trackEndState.ToString() + "), state is " + player.getPlayerDataModel().PlayingState);

            if (player.getPlayerDataModel().PlayingState == PlayingStateType.Idle)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_VERBOSE, "GLOBAL PLAYER ignore trackEnded notification because player is already Idle");
                return;
            }

            if (GlobalPlayer.GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_VERBOSE, "GLOBAL PLAYER ignore trackEnded notification because IsPlayCommandInProgress");
                return;
            }

            BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                (Action)(() => { onTrackEnded(player, trackEndState); }));

        }

        /// <summary>
        /// Runs on the UI thread. A notification from a player that is no longer the current one
        /// just sets that player to Idle. For the current player, handling depends on whether its
        /// list handles track-end notifications.
        /// </summary>
        private static void onTrackEnded(GlobalPlayer.ItemPlayerBase player, TrackEndState trackEndState)
        {
            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_VERBOSE, "GLOBAL PLAYER onTrackEnded ENTER");

            if (GlobalPlayerControlsDataModel.Instance.getCurrentItemPlayer() == player)
            {
                PlayList pl = GlobalPlayer.GlobalPlayerControlsDataModel.Instance.CurrentPlayList;
                if (pl.HandleTrackEndedNotification)
                {
                    // The player state becomes PlayingError on error and Idle for any other end
                    // state, before the list is told about the end.
                    player.getPlayerDataModel().setPlayingState(trackEndState == TrackEndState.Error ? PlayingStateType.PlayingError : PlayingStateType.Idle);
                    pl.onTrackEndedNotification(trackEndState == TrackEndState.Error);

                    bool autoplay = false;

                    // Captured before auto-play is tried, so the flag changes below reach the item
                    // that ended even if auto-play replaces it. Example: on Error with auto-play
                    // succeeding, the ended item is set not playing and the video flag is left
                    // alone.
                    var cpi = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;

                    // Only FinishedOk clears the flag here; an error clears it only when auto-play
                    // goes ahead, and other end states leave it set.
                    if (trackEndState == TrackEndState.FinishedOk) cpi.IsPlaying = false;

                    if (pl.AutoPlayNextItem(false, trackEndState == TrackEndState.Error))
                    {
                        if (trackEndState == TrackEndState.Error) cpi.IsPlaying = false;
                        autoplay = true;
                    }
                    else
                    {
                        // With nothing to auto-play, the playing model falls back to the displayed
                        // item.
                        ItemDisplayAndPlayerBusinessLogic.Instance.resetCurrentPlayingItemToDisplayItemIfNotPlaying();
                    }

                    if (!autoplay)
                    {
                        GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                    }
                }
                else
                {
                    // A list that does not handle track-end notifications only gets the error
                    // state shown on the player.
                    if (trackEndState == TrackEndState.Error)
                    {
                        player.getPlayerDataModel().setPlayingState(PlayingStateType.PlayingError);
                    }
                }
            }
            else
            {
                player.getPlayerDataModel().setPlayingState(PlayingStateType.Idle);
            }


            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_VERBOSE, "GLOBAL PLAYER onTrackEnded EXIT");
        }




        /// <summary>
        /// Handles pushed list events for the two tracked resources, and termination of the item
        /// display. Any other event type is ignored.
        /// </summary>
        private void LivingItemMessageEventHandler(jData.events.TormeraAPIEventBase tormeraEvent)
        {
            if (tormeraEvent is jData.events.List.ReplaceItems || tormeraEvent is jData.events.List.RefreshList)
            {
                jData.events.LivingAPIEventBase entity = tormeraEvent as jData.events.LivingAPIEventBase;
                if (entity != null)
                {
                    int revision = this._requestResurceRevisionHelper.GetRevision(entity.resource);
                    // Exact match is required, e.g. stored revision 7 and event revision 8 means
                    // the event is dropped. Events for an untracked resource are compared against
                    // whatever the helper returns for it.
                    if (!(entity.revision == revision))
                    {
                        return;
                    }
                    LivingItemDisplayData item = null;
                    var isItemDisplay = true;
                    if (BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM.Equals(entity.resource))
                    {
                        // The stored item is read under its lock because status callbacks use the
                        // same lock. The lambda below keeps this reference, so a later setPlayItem
                        // does not redirect it.
                        lock (this._lockPlay)
                        {
                            item = this._playItem;
                            isItemDisplay = false;
                        }
                    }
                    else if (BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY.Equals(entity.resource))
                    {
                        lock (this._lockDisplay)
                        {
                            item = this._displayItem;
                            isItemDisplay = true;
                        }
                    }

                    // A resource with no stored item, such as the music organizer or one where no
                    // reply has been applied yet, does nothing.
                    if (item != null)
                    {
                        UIDispatcher.BeginInvoke(new Action(() =>
                        {
                            jData.events.List.ReplaceItems replaceItems;
                            if ((replaceItems = (tormeraEvent as jData.events.List.ReplaceItems)) != null)
                            {
                                // ReplaceItems updates the stored item in place with the pushed
                                // data; no new request is sent.
                                item.parseLivingItemIntoItemDisplayData(replaceItems.data, entity.resource);
                            }
                            else if (tormeraEvent is jData.events.List.RefreshList)
                            {
                                // RefreshList requests the item again: a display item goes with
                                // the current display list, and a playing item goes with the
                                // playing list.
                                if (isItemDisplay)
                                    SelectionChange_for_ServerList(item, false, GlobalItemDisplayDataModel.Instance.CurrentDisplayList, null);
                                else
                                    SelectionChange_for_ServerList(item, false, null, PlayingItem_DataModel.CurrentPlayList);
                            }
                        }));
                    }
                    return;
                }
                else
                {
                    return;
                }
            }

            if (tormeraEvent is jData.events.ResourceTerminated)
            {
                var message = tormeraEvent as jData.events.ResourceTerminated;
                if (BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY == message.resource)
                {
                    // Termination of the item display resets the display to the empty item on the
                    // UI thread.
                    UIDispatcher.BeginInvoke(new Action(this.resetCurrentDisplayItem));
                }

                return;
            }
        }


        /// <summary>
        /// Sends the request and waits for its reply. It then pulls out resource, revision, base
        /// path, button state and data, accepts or rejects the reply, builds an item, applies it to
        /// the model named by the reply's resource, and optionally starts playback. It returns null
        /// whenever the reply is not applied.
        /// </summary>
        private LivingItemDisplayData executeServerRequest(BroadcastAPI broadcastAPI, RequestParams requestParams, PlayList displayList, PlayList playList)
        {
            var result = broadcastAPI.Request();

            if (result == null)
            {
                return null;
            }

            var hasNext = false;
            var hasPrevious = false;

            string resource = null;
            object data = null;
            int? revision = null;
            string basePath = null;

            // A ListView supplies resource, revision, base path and the next/previous flags. The
            // data itself comes from the type checks that follow.
            if (result is jData.broadcast.ListView)
            {
                jData.broadcast.ListView listView = result as jData.broadcast.ListView;
                resource = listView.resource;
                revision = listView.revision;
                basePath = listView.basePath;
                hasNext = listView.isNextEnabled;
                hasPrevious = listView.isPreviousEnabled;
            }

            if (result is ResultEntity)
            {
                data = (result as ResultEntity).data;
                resource = (result as ResultEntity).resource;
                basePath = null;

                // The revision arrives as text: "12" becomes 12, while unparsable text leaves the
                // revision as the ListView branch set it, or null.
                int intResult = 0;

                if (int.TryParse((result as ResultEntity).revision, out intResult))
                {
                    revision = intResult;
                }
            }
            else if (result is SingleStationEntity)
            {
                data = (result as SingleStationEntity).data;

            }
            else if (result is SinglePodcastView)
            {
                data = (result as SinglePodcastView).data;
            }
            else if (result is SingleEpisodeView)
            {
                data = (result as SingleEpisodeView).data;
            }
            else if (result is jData.broadcast.tv.SingleProgramView)
            {
                data = (result as jData.broadcast.tv.SingleProgramView).data;
            }
            else if (result is jData.broadcast.tv.SingleEpisodeView)
            {
                data = (result as jData.broadcast.tv.SingleEpisodeView).data;
            }

            // A reply of an unknown type, or one without data, is logged and dropped.
            if (data == null)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_LEVEL_ERROR, "OnServerRequestDone returns null because the response can NOT be cast!!!");
                return null;
            }

            // Rejects replies whose revision the helper does not accept for this resource, so an
            // older answer cannot overwrite a newer one. ListView replies (the single-entity views
            // among them) and ResultEntity replies carry a revision.
            if (!_requestResurceRevisionHelper.IsRevisionValid(resource, revision, false))
            {
                Logger.Instance().WriteLog(LogLevels.LOG_LEVEL_ERROR, "OnServerRequestDone returns null because the revision is not valid!!!");
                return null;
            }


            // The accepted revision and base path become the reference for later replies and
            // pushed events on this resource.
            this._requestResurceRevisionHelper.UpdateRevision(resource, revision.Value, basePath);


            // The concrete item type is chosen from the data. Path is then set to the request's
            // normalised basePath, replacing the reply's base path as the item's path.
            var item = LivingItemDisplayData.CreateLivingItem(data, requestParams.originResource, basePath);
            item.parseLivingItemIntoItemDisplayData(data, resource);
            item.LivingAPIResource = resource;
            item.LivingItemNavigationUrl = requestParams.navigationUrl;
            item.Path = requestParams.basePath;

            if (BroadcastDisplayAPI.RESOURCE_ITEMDISPLAY.Equals(resource))
            {
                // Display branch: the buttons come from the reply. If the item is the content
                // already playing, it takes over the live playing flag before it becomes the
                // display item.
                DisplayItem_DataModel.UpdateNext_Prev(hasNext, hasPrevious);

                if (isItemSameAsPlayingItem(item))
                {
                    //IsPlaying aus global radio, also vergleiche isplaying...
                    item.IsPlaying = PlayingItem_DataModel.CurrentPlayingItem.IsPlaying;
                }

                // setCurrentDisplayItem can also move the playing model when nothing is playing.
                // The tab list items and the selection by broadcast UID are updated afterward.
                this.setCurrentDisplayItem(displayList, item);
                this.DisplayItem_DataModel.CurrentDisplayList.setItemDisplayToTabListItems(item);
                this.DisplayItem_DataModel.CurrentDisplayList.selectItemBasedOnUId(item.LivingItemBroadcastUID);

                // Stored so that pushed events and status callbacks can reach the item now on
                // display.
                setDisplayItem(item);

            }
            else if (BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM.Equals(resource))
            {
                // Playing branch. A reply for the same broadcast UID that would show a playing
                // item as not playing is discarded (the buttons have already been updated).
                // Otherwise the item becomes the playing item and is stored for events.
                PlayingItem_DataModel.UpdateNext_Prev(hasNext, hasPrevious);

                if (PlayingItem_DataModel.CurrentPlayingItem is LivingItemDisplayData)
                {
                    string playingItemUID = (PlayingItem_DataModel.CurrentPlayingItem as LivingItemDisplayData).LivingItemBroadcastUID;


                    if (playingItemUID != null && item.LivingItemBroadcastUID != null)
                    {
                        if (string.Equals(item.LivingItemBroadcastUID, playingItemUID))
                        {
                            if (PlayingItem_DataModel.CurrentPlayingItem.IsPlaying && !item.IsPlaying)
                            {
                                Logger.Instance().WriteLog(LogLevels.LOG_LEVEL_ERROR, "OnServerRequestDone returns null because current playing item is playing BUT new living item isn't!!!");
                                return null;
                            }
                        }
                    }
                }


                PlayingItem_DataModel.setPlayingItemNEW(item);
                this.setPlayItem(item);
                this.PlayingItem_DataModel.CurrentPlayList.setPlayingItemDisplayToTabListItems(item);

            }


            // When a reply for another resource arrives while something plays, the player's
            // buttons are restored from its own stored result.
            if (PlayingItem_DataModel.CurrentPlayingItem.IsPlaying && !BroadcastDisplayAPI.RESOURCE_CURRENTPLAYINGITEM.Equals(resource))
            {
                PlayingItem_DataModel.UpdateNextPrev_FromStoredResult();
            }

            // Starts playback only if it was asked for and the item is not already playing. The
            // list used is the explicit play list, else the single-station list, else the player's
            // current list.
            if (!item.IsPlaying && requestParams.startPlaying)
            {
                if (playList != null)
                    PlayingItem_DataModel.CurrentPlayList = playList;
                else if (this._singleStationPlayList != null)
                    PlayingItem_DataModel.CurrentPlayList = this._singleStationPlayList;

                PlayingItem_DataModel.CurrentPlayList.playItemX(item, true);
                PlayingItem_DataModel.CurrentPlayList.setItemDisplayToTabListItems(item);

                // select currently playing one in boradcast page
                if (isConnectedMode())
                {
                    DisplayItem_DataModel.CurrentDisplayList.selectCurrentDisplayItem(item);
                }
            }

            return item;
        }




        /// <summary>
        /// Written after each applied playing reply; the lock pairs it with the readers used by
        /// status callbacks.
        /// </summary>
        public void setPlayItem(LivingItemDisplayData i)
        {
            lock (this._lockPlay)
            {
                this._playItem = i;
            }
        }

        /// <summary>
        /// Returns null if nothing is stored or the stored item is not a T. For example, a stored
        /// podcast item gives null when asked for Radio_LivingItemDisplayData.
        /// </summary>
        public T getCurrentPlayItem<T>() where T : LivingItemDisplayData
        {
            T result = null;
            lock (this._lockPlay)
            {
                var temp = this._playItem as T;
                if (temp != null)
                {
                    result = temp;
                }
            }

            return result;
        }

        /// <summary>
        /// Written after each applied display reply; guarded by its own lock.
        /// </summary>
        public void setDisplayItem(LivingItemDisplayData i)
        {
            lock (this._lockDisplay)
            {
                this._displayItem = i;
            }
        }

        /// <summary>
        /// Same rule as getCurrentPlayItem, on the display side.
        /// </summary>
        public T getCurrentDisplayItem<T>() where T : LivingItemDisplayData
        {
            T result = null;
            lock (this._lockDisplay)
            {
                var temp = this._displayItem as T;
                if (temp != null)
                {
                    result = temp;
                }
            }

            return result;
        }

        /// <summary>
        /// Last applied playing and display items. Each has its own lock, so play-side and
        /// display-side access do not block each other.
        /// </summary>
        private LivingItemDisplayData _playItem = null;
        private LivingItemDisplayData _displayItem = null;
        private object _lockPlay = new object();
        private object _lockDisplay = new object();

        /// <summary>
        /// Only radio items are considered, and each of the two stored items is updated only if its
        /// broadcast UID matches. The setter runs after the getter has released the lock.
        /// </summary>
        public void onUpdate_PlayTimeInSeconds(string broadcastUID, int age)
        {
            var currentPlayItem = getCurrentPlayItem<Radio_LivingItemDisplayData>();
            if (currentPlayItem != null && currentPlayItem.LivingItemBroadcastUID == broadcastUID)
                currentPlayItem.setCurrentPlayTimeInSeconds(age);
            var currentDisplayItem = getCurrentDisplayItem<Radio_LivingItemDisplayData>();
            if (currentDisplayItem != null && currentDisplayItem.LivingItemBroadcastUID == broadcastUID)
                currentDisplayItem.setCurrentPlayTimeInSeconds(age);
        }

        /// <summary>
        /// Same matching rule as onUpdate_PlayTimeInSeconds, for the show-play-time state.
        /// </summary>
        public void onUpdateShowPlayTime(string broadcastUID, bool runningState)
        {
            var currentPlayItem = getCurrentPlayItem<Radio_LivingItemDisplayData>();
            if (currentPlayItem != null && currentPlayItem.LivingItemBroadcastUID == broadcastUID)
                currentPlayItem.updateShowPlayTime(runningState);
            var currentDisplayItem = getCurrentDisplayItem<Radio_LivingItemDisplayData>();
            if (currentDisplayItem != null && currentDisplayItem.LivingItemBroadcastUID == broadcastUID)
                currentDisplayItem.updateShowPlayTime(runningState);
        }

        /// <summary>
        /// Unlike the play-time updates, the flag is written while the lock is held. Any item kind
        /// matches here, not only radio.
        /// </summary>
        public void onPlayingStateChanged(string broadcastUID, bool playingState)
        {
            lock (this._lockPlay)
            {
                if (_playItem != null && _playItem.LivingItemBroadcastUID == broadcastUID)
                {
                    _playItem.IsPlaying = playingState;
                }
            }
            lock (this._lockDisplay)
            {
                if (_displayItem != null && _displayItem.LivingItemBroadcastUID == broadcastUID)
                {
                    _displayItem.IsPlaying = playingState;
                }
            }
        }

        /// <summary>
        /// Sets both arrow flags on each stored item whose broadcast UID matches, under that item's
        /// lock.
        /// </summary>
        public void onRecordingStateChanged(string broadcastUID, bool isGreenArrowVisible, bool isYellowArrowVisible)
        {
            lock (this._lockPlay)
            {
                if (_playItem != null && _playItem.LivingItemBroadcastUID == broadcastUID)
                {
                    _playItem.IsGreenArrowVisible = isGreenArrowVisible;
                    _playItem.IsYellowArrowVisible = isYellowArrowVisible;
                }
            }
            lock (this._lockDisplay)
            {
                if (_displayItem != null && _displayItem.LivingItemBroadcastUID == broadcastUID)
                {
                    _displayItem.IsGreenArrowVisible = isGreenArrowVisible;
                    _displayItem.IsYellowArrowVisible = isYellowArrowVisible;
                }
            }
        }



        /// <summary>
        /// The reset is queued on the UI dispatcher, not done on the notifying thread, so revisions
        /// are not cleared at the moment this method returns.
        /// </summary>
        private void OnTormeraSessionChanged(bool accountChanged)
        {
            BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(
                (Action)(() => { _requestResurceRevisionHelper.ResetRevisions(); })
                );
        }





        /// <summary>
        /// Disables the player's next/previous buttons first, then requests only the playing item
        /// with playback starting; the display is not requested.
        /// </summary>
        public void HandleMouseDblClick(ItemDisplayData item, PlayList displayList, PlayList playList)
        {
            this.PlayingItem_DataModel.CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(false, false);  // da lokale Liste
            Request_PlayingItem(item as LivingItemDisplayData, true, playList);
        }





        /// <summary>
        /// A living display item goes through the server: both playing item and display are
        /// requested, with playback starting. Any other display item is played by the local display
        /// list. Paused is cleared in both cases.
        /// </summary>
        public void Play()
        {
            if (DisplayItem_DataModel.CurrentDisplayItem is LivingItemDisplayData)
            {
                this.PlayingItem_DataModel.CurrentPlayList.updateNextAndPrevButtonsStateFromServerResponse(false, false);
                Request_PlayingItem_and_ItemDisplay(GlobalItemDisplayDataModel.Instance.CurrentDisplayItem as LivingItemDisplayData, true, null, null);
            }
            else
            {
                this.DisplayItem_DataModel.CurrentDisplayList.playObject(SolneTor.GlobalItemDisplayDataModel.Instance.CurrentDisplayItem, true);
            }

            PlayingItem_DataModel.PlayerCommandState.IsPaused = false;
        }

        public void Stop()
        {
            // A video in full screen first returns to the mode it had before; both earlier-mode
            // flags are checked independently.
            if (this.PlayingItem_DataModel.IsVideoFullScreen)
            {
                if (this.PlayingItem_DataModel.IsVideoBeforeFullScreenInMain)
                    this.PlayingItem_DataModel.setEmbeddedMode();

                if (this.PlayingItem_DataModel.IsVideoBeforeFullScreenItemDisplayOnly)
                    this.PlayingItem_DataModel.setItemDisplayOnlyMode();
            }


            this.PlayingItem_DataModel.CurrentPlayList.stopCurrentItem();
            PlayingItem_DataModel.PlayerCommandState.IsPaused = false;
        }


        /// <summary>
        /// The paused flag is flipped whatever togglePause did; when the new state is paused,
        /// AirplayBusinessLogic clears its buffers.
        /// </summary>
        public void Pause()
        {
            this.PlayingItem_DataModel.CurrentPlayList.togglePause();
            PlayingItem_DataModel.PlayerCommandState.IsPaused = !PlayingItem_DataModel.PlayerCommandState.IsPaused;
            if ( PlayingItem_DataModel.PlayerCommandState.IsPaused )
            {
                AirplayBusinessLogic.Instance.clearBuffers();
            }
        }



        /// <summary>
        /// Local lists: if the displayed item is the one playing, playback moves to the neighbour.
        /// Otherwise only the selection moves, and the playing model follows it if idle. Server
        /// lists: the current item stops without being replaced, and the server supplies the
        /// neighbour. playItem is used only on the server path.
        /// </summary>
        public void Next_or_Prev(bool next, bool playItem)
        {
            if (!DisplayItem_DataModel.CurrentDisplayList.IsTormeraServerList)
            {
                if (PlayingItem_DataModel.CurrentPlayingItem.IsPlaying && PlayingItem_DataModel.CurrentPlayingItem == DisplayItem_DataModel.CurrentDisplayItem)
                {
                    if (next)
                        this.PlayingItem_DataModel.CurrentPlayList.playNextItem(PlayingItem_DataModel.CurrentPlayingItem, true, false);
                    else
                        this.PlayingItem_DataModel.CurrentPlayList.playPreviousItem(PlayingItem_DataModel.CurrentPlayingItem, true);


                    PlayingItem_DataModel.PlayerCommandState.IsPaused = false;

                }
                else
                {
                    ItemDisplayData selectedItem = null;

                    if (next)
                        selectedItem = DisplayItem_DataModel.CurrentDisplayList.selectNextItem(DisplayItem_DataModel.CurrentDisplayItem, false, false /* debugDoNotSetButtonState */);
                    else
                        selectedItem = DisplayItem_DataModel.CurrentDisplayList.selectPreviousItem(DisplayItem_DataModel.CurrentDisplayItem, false);

                    // Nothing changes when there is no neighbour, or when the selection did not
                    // move.
                    if (selectedItem != null && DisplayItem_DataModel.CurrentDisplayItem != selectedItem)
                    {
                        DisplayItem_DataModel.setDisplayItemNEW(selectedItem);


                        resetCurrentPlayingItemToDisplayItemIfNotPlaying();

                    }
                }

                PlayingItem_DataModel.PlayerCommandState.IsPaused = false;
            }
            else
            {
                this.PlayingItem_DataModel.CurrentPlayList.stopCurrentItem_dontchangecurrentplayingitem();
                request_Next_or_Prev_PlayingItem_and_ItemDisplay(next, playItem);
            }


        }


        public void Next()
        {
            // Next and Previous always ask for playback when the server supplies the item.
            Next_or_Prev(true, true);
        }

        public void Previous()
        {
            Next_or_Prev(false, true);
        }

    }
}
