/*
 * Holds the display state for a single radio station view, merges local recordings with the
 * server's song history for display, and tracks progress toward rip job limits.
 * SingleStationDataModel is a bindable view model: the Load methods replace its tab lists, and the
 * tab flags and news links raise change notifications that drive the view. SongHistoryHelper keeps
 * per-stream lists of locally recorded tracks. It links them to server history entries by track
 * occurrence UID and builds a date-separated list sorted newest first. JobLimitBusinessLogicCSS
 * turns a chosen limit into a progress range, accumulates data, seconds or tracks against it and
 * reports status to JobLimitDataModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ManagedInterfaces;
using System.Collections.ObjectModel;
using JobLimit;
using BelsaTra.Utils;
using IxroVex.TormeraServerAPI;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// View model for one station: the main station, frequently played artists, shows, suggestions,
    /// play history and news links, plus which tab is selected; every tab-selected flag is also
    /// gated on IsViewVisible.
    /// </summary>
    public class SingleStationDataModel : BindableObject, INewsRefresh
    {
        /// <summary>
        /// May be null; when it is, the selected tab is neither restored from nor written back to
        /// configuration.
        /// </summary>
        private IAutoRipConfig autoRipConfig = null;

        /// <summary>
        /// Sets MainStation before anything else so MainStation_AS_LIST is never null, then
        /// restores the tab and the local-only history setting from the config when one is given.
        /// </summary>
        public SingleStationDataModel(IAutoRipConfig cfg)
        {
            MainStation = new RTListServerItem();
            ActiveList = RTListDataContext.eCurrentActiveList.none;
            autoRipConfig = cfg;
            // Only a stored integer that maps to a defined RadioSingleStationTab is restored;
            // otherwise the Shows default stays. The field is assigned directly, so the stored
            // value is not written back and no notifications fire.
            if (cfg != null && Enum.IsDefined(typeof(RadioSingleStationTab), cfg.CurrentSingleStationTab))
            {
                selectedTab = (RadioSingleStationTab)cfg.CurrentSingleStationTab;
            }
            if (cfg != null)
            {
                ShowOnlyLocalHistoryTracks = cfg.getShowOnlyLocalHistoryTracks();
            }
        }

        private RTListServerItem mainStation = null;
        public RTListServerItem MainStation
        {
            get
            {
                return mainStation;
            }
            set
            {
                // Runs only on a reference change; assigning the same instance again neither
                // rebuilds the one-item list nor notifies.
                if (value != mainStation)
                {
                    mainStation = value;
                    // A fresh one-element collection wraps the station so list controls can bind
                    // to it; a null value yields a collection holding a single null.
                    mainStation_AS_LIST = new ObservableCollection<RTListItem>();
                    mainStation_AS_LIST.Add(mainStation);
                    this.Notify("MainStation");
                    this.Notify("MainStation_AS_LIST");
                }
            }
        }


        private System.Collections.ObjectModel.ObservableCollection<RTListItem> mainStation_AS_LIST = null;
        /// <summary>
        /// Read-only wrapper that the MainStation setter rebuilds; callers must not keep an old
        /// instance, because each change replaces it.
        /// </summary>
        public ObservableCollection<RTListItem> MainStation_AS_LIST
        {
            get
            {
                return mainStation_AS_LIST;
            }
        }


        private List<RTListItem> frequentArtistsList = new List<RTListItem>();

        public List<RTListItem> FrequentArtistsList
        {
            get
            {
                return frequentArtistsList;
            }
            set
            {
                // Also notifies IsFrequentlyPlayed_Visible, because that flag is derived from this
                // list's count.
                SetAndNotify(ref frequentArtistsList, value, "FrequentArtistsList","IsFrequentlyPlayed_Visible");
            }
        }
        /// <summary>
        /// True only for a non-null, non-empty artist list.
        /// </summary>
        public bool IsFrequentlyPlayed_Visible
        {
            get
            {
                if (this.FrequentArtistsList != null && FrequentArtistsList.Count > 0)
                    return true;
                else
                    return false;
            }
        }


        bool isViewVisible = false;
        public bool IsViewVisible
        {
            get
            {
                return isViewVisible;
            }
            set
            {
                if (isViewVisible != value)
                {
                    isViewVisible = value;
                    this.Notify("IsViewVisible");
                    // Every tab-selected flag and HideRippingButton include IsViewVisible, so a
                    // visibility change must re-notify all of them.
                    notifyAllTabs();
                }
            }
        }

        RTHistoryItem selectedHistoryItem = null;
        public RTHistoryItem SelectedHistoryItem
        {
            get
            {
                return selectedHistoryItem;
            }
            set
            {
                SetAndNotify(ref selectedHistoryItem, value, "SelectedHistoryItem");
            }
        }

        /// <summary>
        /// Defaults to Shows when the constructor finds no valid stored tab; it can only be changed
        /// through the tab-selected setters or setSelectedTabIfNotDisabled.
        /// </summary>
        private RadioSingleStationTab selectedTab = RadioSingleStationTab.Shows;
        public RadioSingleStationTab SelectedTab
        {
            get
            {
                return selectedTab;
            }
            private set
            {
                if (selectedTab != value)
                {
                    selectedTab = value;
                    if (this.autoRipConfig != null)
                    {
                        // The tab is persisted as its integer enum value, which is the same form
                        // the constructor reads back and checks with Enum.IsDefined.
                        this.autoRipConfig.CurrentSingleStationTab = (int)value;
                    }
                    notifyAllTabs();
                }

            }
        }

        /// <summary>
        /// The tab flags are computed, so a tab or visibility change must raise each of them by
        /// name for bindings to re-read them.
        /// </summary>
        private void notifyAllTabs()
        {
            this.Notify("IsShowsTabSelected");
            this.Notify("IsPlaylistsTabSelected");
            this.Notify("IsSuggestionsTabSelected");
            this.Notify("IsNewsTabSelected");
            this.Notify("HideRippingButton");
        }

        public bool HideRippingButton
        {
            get
            {
                // True only while the view is shown and the Playlists or News tab is active; Shows
                // and Suggestions leave the button visible.
                return IsViewVisible && (selectedTab == RadioSingleStationTab.Playlists || selectedTab == RadioSingleStationTab.News);
            }
        }
        /// <summary>
        /// Redirects a request for an empty tab to Playlists: asking for Shows with no shows or
        /// items, or for News with all four links empty, selects Playlists; Playlists and
        /// Suggestions are always taken as given.
        /// </summary>
        public void setSelectedTabIfNotDisabled(RadioSingleStationTab tab)
        {
            if (tab == RadioSingleStationTab.Shows && IsShowsTabEmpty )
            {
                tab = RadioSingleStationTab.Playlists;
            }
            else if (tab == RadioSingleStationTab.News && IsNewsTabEmpty)
            {
                tab = RadioSingleStationTab.Playlists;
            }
            SelectedTab = tab;
        }

        /// <summary>
        /// The three scroll-behavior properties let the Load methods switch the bound lists to None
        /// during a refresh and then restore the previous behavior.
        /// </summary>
        protected RTListDataContext.eScrollListType _scrollListBehaviorSuggestion = RTListDataContext.eScrollListType.ToTop;
        public RTListDataContext.eScrollListType SuggestionList_ScrollBehavior
        {
            get
            {
                return _scrollListBehaviorSuggestion;
            }
            set
            {
                if (_scrollListBehaviorSuggestion != value)
                {
                    _scrollListBehaviorSuggestion = value;
                    this.Notify("SuggestionList_ScrollBehavior");
                }
            }
        }

        protected RTListDataContext.eScrollListType _scrollListBehaviorShowsAndPodcasts = RTListDataContext.eScrollListType.ToTop;
        public RTListDataContext.eScrollListType ShowsAndPodcastsList_ScrollBehavior
        {
            get
            {
                return _scrollListBehaviorShowsAndPodcasts;
            }
            set
            {
                if (_scrollListBehaviorShowsAndPodcasts != value)
                {
                    _scrollListBehaviorShowsAndPodcasts = value;
                    this.Notify("ShowsAndPodcastsList_ScrollBehavior");
                }
            }
        }
        protected RTListDataContext.eScrollListType _scrollListBehaviorHistory = RTListDataContext.eScrollListType.ToTop;
        public RTListDataContext.eScrollListType HistoryList_ScrollBehavior
        {
            get
            {
                return _scrollListBehaviorHistory;
            }
            set
            {
                if (_scrollListBehaviorHistory != value)
                {
                    _scrollListBehaviorHistory = value;
                    this.Notify("HistoryList_ScrollBehavior");
                }
            }
        }

        /// <summary>
        /// Keeps only the RTListItem entries of the input and drops other objects. Passing null
        /// clears the existing list in place without going through the setter, so no change
        /// notification is raised for that case.
        /// </summary>
        public void LoadArtists(List<Object> freqPlayArt)
        {
            if (freqPlayArt != null)
            {
                FrequentArtistsList = new List<RTListItem>(freqPlayArt.OfType<RTListItem>().ToList());
            }
            else
            {
                this.FrequentArtistsList.Clear();
            }
        }



        ObservableCollection<Object> showsTabList = new ObservableCollection<Object>();
        /// <summary>
        /// On refresh, scrolling is set to None while the collection is swapped, which keeps the
        /// list from jumping. Afterwards the earlier behavior is restored in every case, which is
        /// harmless when it was never changed.
        /// </summary>
        public void LoadShowsAndPodcasts(List<Object> showsAndPodcasts, bool isRefresh)
        {
            var scrollBehavior = this.ShowsAndPodcastsList_ScrollBehavior;
            if (isRefresh)
            {
                this.ShowsAndPodcastsList_ScrollBehavior = RTListDataContext.eScrollListType.None;
            }
            if (showsAndPodcasts != null)
            {
                // Replaces the collection instead of filling it, so the setter notifies
                // ShowsTabList and IsShowsTabEmpty; the null path clears the current collection,
                // which raises only its own collection-changed event.
                ShowsTabList = new ObservableCollection<Object>(showsAndPodcasts);
            }
            else
            {
                ShowsTabList.Clear();
            }
            this.ShowsAndPodcastsList_ScrollBehavior = scrollBehavior;
        }

        /// <summary>
        /// Same replace-or-clear pattern as LoadShowsAndPodcasts, except the scroll behavior is
        /// only restored when it was changed, that is on refresh.
        /// </summary>
        public void LoadSuggestion(List<Object> similarStations, bool isRefresh)
        {
            var scrollBehavior = this.SuggestionList_ScrollBehavior;
            if (isRefresh)
            {
                this.SuggestionList_ScrollBehavior = RTListDataContext.eScrollListType.None;
            }
            if (similarStations != null)
            {
                SuggestionsTabList = new ObservableCollection<Object>(similarStations);
            }
            else
            {
                SuggestionsTabList.Clear();
            }
            if (isRefresh)
            {
                this.SuggestionList_ScrollBehavior = scrollBehavior;
            }
        }

        /// <summary>
        /// Accepts the details only when the station, its StreamItem and its StreamUID are all
        /// non-null; otherwise the main station becomes a blank RTListServerItem.
        /// </summary>
        public void CreateMainStation(RTListServerItem stationDetails)
        {
            if (stationDetails != null && stationDetails.StreamItem != null && stationDetails.StreamItem.StreamUID != null)
            {
                MainStation = stationDetails;
            }
            else
            {
                MainStation = new RTListServerItem();
            }
            // Raised explicitly because the MainStation setter skips notification when the same
            // instance is passed again.
            this.Notify("MainStation_AS_LIST");
            // News links depend on the main station's stream and artist UIDs, so they are looked
            // up again after every station change.
            RefreshNewsURLs();
        }


        /// <summary>
        /// Reads the field, so a null or empty shows list counts as empty;
        /// setSelectedTabIfNotDisabled uses this to avoid landing on an empty Shows tab.
        /// </summary>
        public bool IsShowsTabEmpty
        {
            get
            {
                return showsTabList == null || showsTabList.Count == 0;
            }
        }

        /// <summary>
        /// Any assignment, including false, selects the Shows tab, because the setter ignores the
        /// value; the other three tab flags work the same way.
        /// </summary>
        public virtual bool IsShowsTabSelected
        {
            get
            {
                return IsViewVisible && SelectedTab == RadioSingleStationTab.Shows;
            }
            set
            {
                SelectedTab = RadioSingleStationTab.Shows;
            }
        }

        public ObservableCollection<Object> ShowsTabList
        {
            get
            {
                return showsTabList;
            }
            set
            {
                // Also notifies IsShowsTabEmpty, since that flag is derived from this collection.
                SetAndNotify(ref showsTabList, value, "ShowsTabList", "IsShowsTabEmpty");
            }
        }

        public virtual bool IsPlaylistsTabSelected
        {
            get
            {
                return IsViewVisible && SelectedTab == RadioSingleStationTab.Playlists;
            }
            set
            {
                SelectedTab = RadioSingleStationTab.Playlists;
            }
        }

        ObservableCollection<Object> playlistsHistoryList = new ObservableCollection<Object>();
        /// <summary>
        /// Filled wholesale by LoadHistorySongs or one entry at a time by AddHistoryItem.
        /// </summary>
        public ObservableCollection<Object> PlaylistsHistoryList
        {
            get
            {
                return playlistsHistoryList;
            }
            set
            {
                SetAndNotify(ref playlistsHistoryList, value, "PlaylistsHistoryList");
            }
        }


        bool showOnlyLocalHistoryTracks = false;
        /// <summary>
        /// Initialised from the config in the constructor; only this view model's copy changes when
        /// it is set here.
        /// </summary>
        public bool ShowOnlyLocalHistoryTracks
        {
            get
            {
                return showOnlyLocalHistoryTracks;
            }
            set
            {
                SetAndNotify(ref showOnlyLocalHistoryTracks, value, "ShowOnlyLocalHistoryTracks");
            }
        }

        public virtual bool IsSuggestionsTabSelected
        {
            get
            {
                return IsViewVisible && SelectedTab == RadioSingleStationTab.Suggestions;
            }
            set
            {
                SelectedTab = RadioSingleStationTab.Suggestions;
            }
        }

        ObservableCollection<Object> suggestionsTabList = new ObservableCollection<Object>();
        public ObservableCollection<Object> SuggestionsTabList
        {
            get
            {
                return suggestionsTabList;
            }
            set
            {
                SetAndNotify(ref suggestionsTabList, value, "SuggestionsTabList");
            }
        }

        /// <summary>
        /// Set to none in the constructor; nothing in this class reads it.
        /// </summary>
        public RTListDataContext.eCurrentActiveList ActiveList { get; set; }

        /// <summary>
        /// The News tab counts as empty only when all four links are null or empty; one non-empty
        /// link is enough to show it.
        /// </summary>
        public bool IsNewsTabEmpty
        {
            get
            {
                return string.IsNullOrEmpty(TwitterStationUrl) && string.IsNullOrEmpty(FacebookStationUrl) && string.IsNullOrEmpty(TwitterArtistUrl) && string.IsNullOrEmpty(FacebookArtistUrl);
            }
        }

        public virtual bool IsNewsTabSelected
        {
            get
            {
                return IsViewVisible && SelectedTab == RadioSingleStationTab.News;
            }
            set
            {
                SelectedTab = RadioSingleStationTab.News;
            }
        }

        string twitterStationUrl = string.Empty;
        public string TwitterStationUrl
        {
            get
            {
                return twitterStationUrl;
            }
            set
            {
                // Each link setter also notifies IsNewsTabEmpty, so the News tab's availability
                // follows the links as RefreshNewsURLs assigns them.
                SetAndNotify(ref twitterStationUrl, value, "TwitterStationUrl", "IsNewsTabEmpty");

            }
        }

        string facebookStationUrl = string.Empty;
        public string FacebookStationUrl
        {
            get
            {
                return facebookStationUrl;
            }
            set
            {
                SetAndNotify(ref facebookStationUrl, value, "FacebookStationUrl", "IsNewsTabEmpty");
            }
        }

        string twitterArtistUrl = string.Empty;
        public string TwitterArtistUrl
        {
            get
            {
                return twitterArtistUrl;
            }

            set
            {
                SetAndNotify(ref twitterArtistUrl, value, "TwitterArtistUrl", "IsNewsTabEmpty");

            }
        }

        string facebookArtistUrl = string.Empty;
        public string FacebookArtistUrl
        {
            get
            {
                return facebookArtistUrl;
            }

            set
            {
                SetAndNotify(ref facebookArtistUrl, value, "FacebookArtistUrl", "IsNewsTabEmpty");

            }
        }

        #region How old a current stream information is

        /// <summary>
        /// Ages the main station and the server items in the Suggestions and Shows lists; frequent
        /// artists and history entries are not aged.
        /// </summary>
        public void UpdateStreamAge()
        {
            if (MainStation != null)
            {
                MainStation.IncreaseAge();
            }

            if (SuggestionsTabList != null)
            {
                // OfType skips entries that are not RTListServerItem, and ToList takes a snapshot
                // before ForEach runs.
                SuggestionsTabList.OfType<RTListServerItem>().ToList().ForEach((itm) => { itm.IncreaseAge(); });
            }

            if (ShowsTabList != null)
            {
                ShowsTabList.OfType<RTListServerItem>().ToList().ForEach((itm) => { itm.IncreaseAge(); });
            }
        }

        #endregion

        #region All items with the item uid

        /// <summary>
        /// Collects every displayed server item whose stream UID matches by ordinal comparison, in
        /// this order: suggestions, shows, then the main station; frequent artists are not
        /// searched.
        /// </summary>
        public List<RTListServerItem> getAllVisibleServerItemsMatchingUID(string streamUID)
        {
            List<RTListServerItem> itemList = new List<RTListServerItem>();

            if (SuggestionsTabList != null)
            {
                itemList.AddRange(SuggestionsTabList.OfType<RTListServerItem>().Where(item => string.CompareOrdinal(item.StreamItem.StreamUID, streamUID) == 0));
            }

            if (ShowsTabList != null)
            {
                itemList.AddRange(ShowsTabList.OfType<RTListServerItem>().Where(item => string.CompareOrdinal(item.StreamItem.StreamUID, streamUID) == 0));
            }

            // The main station is appended last, and only when its own StreamUID matches.
            if (String.CompareOrdinal(MainStation.StreamItem.StreamUID, streamUID) == 0)
                itemList.Add(MainStation);

            return itemList;
        }

        #endregion

        #region History Songs

        /// <summary>
        /// Appends to whichever collection PlaylistsHistoryList holds now; this raises a collection
        /// change but not a property change.
        /// </summary>
        public void AddHistoryItem(RTHistoryItem h) {
            this.PlaylistsHistoryList.Add(h);
        }

        /// <summary>
        /// Same refresh pattern as LoadShowsAndPodcasts: scrolling is suppressed during a refresh,
        /// the collection is replaced or cleared, and the earlier behavior is restored.
        /// </summary>
        public void LoadHistorySongs(List<Object> data, bool isRefresh)
        {
            var scrollBehavior = this.HistoryList_ScrollBehavior;
            if (isRefresh)
            {
                this.HistoryList_ScrollBehavior = RTListDataContext.eScrollListType.None;
            }
            if (data != null)
            {
                PlaylistsHistoryList = new ObservableCollection<Object>(data);
            }
            else
            {
                PlaylistsHistoryList.Clear();
            }

            this.HistoryList_ScrollBehavior = scrollBehavior;
        }
        #endregion
        #region News

        /// <summary>
        /// Looks up station and artist links through StaticInfoAPI and assigns them through the
        /// setters, so IsNewsTabEmpty is re-notified on each assignment.
        /// </summary>
        public void RefreshNewsURLs()
        {
            if (this.MainStation != null)
            {
                // The returned pair carries the Twitter link as Key and the Facebook link as
                // Value; the artist lookup below uses the same layout.
                KeyValuePair<string, string> NewsURLS = StaticInfoAPI.GetStreamTwitterAndFacebook(this.MainStation.StreamItem.StreamUID);
                this.TwitterStationUrl = NewsURLS.Key;
                this.FacebookStationUrl = NewsURLS.Value;
                if (!string.IsNullOrEmpty(this.MainStation.ArtistUID))
                {
                    NewsURLS = StaticInfoAPI.GetArtistTwitterAndFacebook(this.MainStation.ArtistUID);
                    this.TwitterArtistUrl = NewsURLS.Key;
                    this.FacebookArtistUrl = NewsURLS.Value;
                }
                else
                {
                    // Without an artist UID, any links from the previous artist are cleared, so
                    // the News tab can become empty when the station links are empty too.
                    this.TwitterArtistUrl = null;
                    this.FacebookArtistUrl = null;
                }
            }
            else
            {
                this.TwitterStationUrl = null;
                this.FacebookStationUrl = null;
                this.TwitterArtistUrl = null;
                this.FacebookArtistUrl = null;
            }
        }

        #endregion

        /// <summary>
        /// Gives the live track display data to every item on the same stream: the main station,
        /// frequent artists, suggestions and shows. The comparison uses string equality, so
        /// separate string instances with the same UID still match.
        /// </summary>
        public void SetNewLivingItem(Radio_LivingItemDisplayData radioItem)
        {
            // Reads the field directly, so the main station's StreamItem must be set before live
            // data arrives.
            if (this.mainStation.StreamItem.StreamUID == radioItem.RadioStreamItem.StreamUID)            
                this.mainStation.setLivingItemDisplayData(radioItem);
            
            this.FrequentArtistsList.OfType<RTListServerItem>().ToList().ForEach((itm) => 
                {
                    if (itm.StreamItem.StreamUID == radioItem.RadioStreamItem.StreamUID)
                        itm.setLivingItemDisplayData(radioItem);
                });

            this.SuggestionsTabList.OfType<RTListServerItem>().ToList().ForEach((itm) => 
                {
                    if (itm.StreamItem.StreamUID == radioItem.RadioStreamItem.StreamUID)
                        itm.setLivingItemDisplayData(radioItem);
                });


            this.ShowsTabList.OfType<RTListServerItem>().ToList().ForEach((itm) =>
            {
                if (itm.StreamItem.StreamUID == radioItem.RadioStreamItem.StreamUID)
                    itm.setLivingItemDisplayData(radioItem);
            });
        }
    }

    /// <summary>
    /// Keeps local recordings per stream UID and merges them with the server history list into the
    /// sorted display list the history view shows.
    /// </summary>
    public class SongHistoryHelper
    { 
        public static int MAX_SONGS_IN_HISTORY_FOR_CONTEXTMENU = 10;

        /// <summary>
        /// Pairs a day with the position in the unseparated display list where its separator
        /// belongs.
        /// </summary>
        internal class DateTimeSeparatorIndex
        {
            public DateTime date;
            public int index;

            public DateTimeSeparatorIndex(int index, DateTime dt)
            {
                this.index = index;
                this.date = dt;
            }
        }
        /// <summary>
        /// Optional callback run whenever a local track is added or updated from the file data.
        /// </summary>
        Action<HistoryTrack> actionUpdateList = null;

        /// <summary>
        /// Maps each stream UID to its list of local tracks; access through the dictionary is
        /// locked, but the returned lists are used outside the lock.
        /// </summary>
        Dictionary<string, List<HistoryTrack>> mapAllItems = new Dictionary<string, List<HistoryTrack>>();
        /// <summary>
        /// Set from outside; stays null until SetServerHistoryList is called, and GetDisplayList
        /// then shows only local tracks.
        /// </summary>
        List<RTHistoryItem> serverHistoryList = null;


        public SongHistoryHelper(Action<HistoryTrack> actionUpdateList)
        {
            this.actionUpdateList = actionUpdateList;
        }

        public void SetServerHistoryList(List<RTHistoryItem> lst)
        {
            this.serverHistoryList = lst;
        }

        /// <summary>
        /// Appends the track to its stream's list, creating that list if needed, then runs the
        /// update callback; a track with a null StreamUID gets a null list from getLocalList.
        /// </summary>
        public void AddToLocalHistoryist(HistoryTrack historyItem)
        {

            Logger.qaRadioLog.InfoFormat("AddToLocalHistoryist streamUID={0},filePath={1}, IsContinousRecording={2}", historyItem.StreamUID, historyItem.FilePath, historyItem.IsContinousRecording);
            List<HistoryTrack> items = getLocalList(historyItem.StreamUID); // returns  // a reference to List<HistoryTrack> within the mapAllItems dictionary
            items.Add(historyItem);            
             if (actionUpdateList != null)
             {
                 actionUpdateList(historyItem);
             }            
        }

        /// <summary>
        /// Wraps a finished continuous recording as a history track: marked continuous, not
        /// savable, completed and successfully processed, so it is shown and playable but never
        /// counted by getServerListWithHistory.
        /// </summary>
        public void AddContinousFileToList(ContinuousTrackEndInfo info)
        {
            HistoryTrack historyItem = new HistoryTrack();
            historyItem.IsContinousRecording = true;
            historyItem.IsSavable = false;
            historyItem.ContinuousInfo = info;
            historyItem.IsCompleted = true;
            historyItem.StreamUID = info.streamuid;
            historyItem.FilePath = info.filePath;
            historyItem.SolneTortate = new SolneTor.ManagedSolneTortate();
            historyItem.SolneTortate.ProcessingState = SolneTor.ProcessingStateType.ProcessedSuccessfully;
            historyItem.StartTime = info.startTime;
            // Length is the end minus start time, in the same units;
            // CreateRTHistoryItemForLocalTrack reads both as seconds. For example start 1000 and
            // end 1180 give 180 seconds.
            historyItem.Length = (int)(info.endTime - info.startTime);
            AddToLocalHistoryist(historyItem);
        }

        /// <summary>
        /// Asks each server entry linked to this exact track object to refresh its state; the link
        /// is made by GetDisplayList.
        /// </summary>
        public void HistoryItem_FromPPQStateChanged(HistoryTrack h)
        {
            if (serverHistoryList != null)
            {
                foreach (RTHistoryItem serverItem in serverHistoryList)
                {
                    if (serverItem.Track == h) // pointer compare
                    {
                        serverItem.UpdateState();
                    }
                }
            }
        }
        
        #region filling history list
        /// <summary>
        /// Builds the newest-first history: server entries (filtered when onlyLocal), then
        /// unmatched or continuous local tracks inserted by start time, then day separators. The
        /// result holds RTHistoryItem and RTHistoryItem_DateSeparator objects.
        /// </summary>
        public List<object> GetDisplayList(bool onlyLocal, string streamUID)
        {
            List<Object> guiList = new List<Object>();

            List<HistoryTrack> localItemsList = getLocalList(streamUID);

            // Server entries are only shown when a server list has been given; localItemsList is
            // null only for a null streamUID.
            if (serverHistoryList != null && localItemsList != null)
            {
                // Flags are reset on every build, so a match from an earlier server list doesn't
                // keep a local track out of the list.
                localItemsList.ForEach((itm) => { itm.HasMatchTrackOnServerList = false; });

                foreach (RTHistoryItem serverItem in serverHistoryList)
                {
                    foreach (HistoryTrack localItem in localItemsList)
                    {
                        // The first local track with the same occurrence UID is linked; without a
                        // match, Track keeps whatever it held before.
                        if (LocalHistoryMatchesToServerHistory(localItem, serverItem))
                        {
                            localItem.HasMatchTrackOnServerList = true;
                            serverItem.Track = localItem;
                            break;
                        }
                    }

                    // An entry is playable only when its linked track can be saved or is a
                    // continuous recording.
                    if (serverItem.Track != null && (serverItem.Track.IsSavable || serverItem.Track.IsContinousRecording))
                    {                        
                        serverItem.SetItemPlayable(true);                        
                    }
                    else
                    {                        
                        serverItem.SetItemPlayable(false);                        
                    }


                    if (!onlyLocal)
                    {
                        guiList.Add(serverItem);
                    }
                    else
                    {
                        // In local-only mode a server entry needs a linked track that is either
                        // play-only with realignment or completed.
                        if (serverItem.Track != null)
                        {
                            if (serverItem.Track.PlayOnly && serverItem.Track.HasRealignment)
                            {
                                guiList.Add(serverItem);
                            }
                            else
                            {
                                if (serverItem.Track.IsCompleted)
                                {
                                    guiList.Add(serverItem);
                                }
                            }
                        }
                    }
                }
            }


            // Local items without a server counterpart are inserted into the history by their start time.

            if (localItemsList != null)
            {
                foreach (HistoryTrack localItem in localItemsList)
                {
                    // Continuous recordings are always inserted, even when matched. Other local
                    // tracks are inserted only when no server entry matched them and they are
                    // play-only with realignment, or completed.
                    if (localItem.IsContinousRecording || (!localItem.HasMatchTrackOnServerList && ((localItem.PlayOnly && localItem.HasRealignment) || localItem.IsCompleted)))
                    { // visualisation of cont recording files & show local autorip recordings only if the preparation (ID) was complete
                        // The list is kept newest first, so each local track goes before the first
                        // entry that is not newer than it.
                        int idx = GetInsertIndexForLocalTrack(guiList, localItem);
                        if (idx >= 0)
                        {
                            RTHistoryItem transformLocalTrack = CreateRTHistoryItemForLocalTrack(localItem, localItem.IsContinousRecording);
                            if (transformLocalTrack != null)
                            {
                                guiList.Insert(idx, transformLocalTrack);
                            }
                        }

                    }
                }
            }

            // Separator positions are computed on the list before any separator is inserted, so
            // each earlier insertion shifts the next target by one.
            List<DateTimeSeparatorIndex> indexList = GetInsertIndexForDateTimeSeparator(guiList);            

            // Example: positions 0 and 3 become inserts at 0 and 4, because the first separator
            // moves later items down by one.
            int offsetDueToAdding = 0;
            for (int i = 0; i < indexList.Count; i++)
            {
                DateTimeSeparatorIndex datesepIndex = indexList[i];
                guiList.Insert(datesepIndex.index + offsetDueToAdding, new RTHistoryItem_DateSeparator(datesepIndex.date));
                offsetDueToAdding++;
            }
            return guiList;
        }

        /// <summary>
        /// Builds a display entry for a local track, with local time, length, playable state and
        /// artist and title.
        /// </summary>
        private RTHistoryItem CreateRTHistoryItemForLocalTrack(HistoryTrack localItem, bool isContinuous)
        {
            RTHistoryItem item = new RTHistoryItem();

            item.Track = localItem;

            // StartTime is taken as seconds since 1970-01-01. That DateTime has an unspecified
            // kind, which ToLocalTime treats as UTC.
            item.LocalTime = new DateTime(1970, 1, 1);
            item.LocalTime = item.LocalTime.AddSeconds(localItem.StartTime);
            item.LocalTime = item.LocalTime.ToLocalTime();            

            item.Length = TimeSpan.FromSeconds(localItem.Length);

            // file is still just playable but not savable
            item.SetItemPlayable(true);

            // Continuous recordings show their info's category as artist and name as title. If
            // that info is null, both stay unset.
            if (isContinuous)
            {
                if (localItem.ContinuousInfo != null)
                {
                    item.Artist = localItem.ContinuousInfo.category;
                    item.Title = localItem.ContinuousInfo.name;
                }
            }
            else
            {
                item.Artist = localItem.Artist; ;
                item.Title = localItem.Title;
            }

            return item;
        }

        /// <summary>
        /// Marks where a day separator goes: never before today's entries, always before the first
        /// entry from another day, and wherever the day differs from the previous entry. Example
        /// with days today, today, yesterday, yesterday, three days ago gives separators at 2 and
        /// 4.
        /// </summary>
        private List<DateTimeSeparatorIndex> GetInsertIndexForDateTimeSeparator(List<Object> guiList)
        {
            List<DateTimeSeparatorIndex> retIndexList = new List<DateTimeSeparatorIndex>();
            int index = 0;
            while (index < guiList.Count)
            {
                // Every entry at this point is an RTHistoryItem, since separators are only added
                // after this scan.
                RTHistoryItem itemCurrent = guiList[index] as RTHistoryItem;
                // Only the calendar day is compared; the time of day is dropped.
                DateTime currentDate = new DateTime(itemCurrent.LocalTime.Year, itemCurrent.LocalTime.Month, itemCurrent.LocalTime.Day);
                if (DateTime.Today == currentDate)
                {
                    // no Date Separator is inserted for entries which are played today
                    // "TODAY" is added to the location column
                }
                else
                {
                    if (index == 0)
                    {
                        // for the first element in the list we always need to add a date separator except date equals Today !
                        retIndexList.Add(new DateTimeSeparatorIndex(index, currentDate));
                    }
                    else
                    {
                        RTHistoryItem previousItem = guiList[index - 1] as RTHistoryItem;
                        DateTime previousDate = new DateTime(previousItem.LocalTime.Year, previousItem.LocalTime.Month, previousItem.LocalTime.Day);
                        if (previousDate != currentDate)
                        {
                            // we have to add a date separator if there is a change in the dates shown
                            retIndexList.Add(new DateTimeSeparatorIndex(index, currentDate));
                        }
                    }
                }
                index++;
            }
            return retIndexList;
        }

        /// <summary>
        /// Returns where a local track goes in the newest-first list: 0 for an empty list, else the
        /// first entry whose time is at or before the track's. Example: entries at 12:00, 11:00 and
        /// 10:00 with a track at 11:30 gives 1.
        /// </summary>
        private int GetInsertIndexForLocalTrack(List<object> guiList, HistoryTrack h)
        {
            if (guiList == null)
            {
                return -1;
            }
            else if (guiList.Count == 0)
            {
                return 0;
            }
            else
            {
                DateTime localTime;
                DateTime dummy = new DateTime(1970, 1, 1);
                dummy = dummy.AddSeconds(h.StartTime);
                localTime = dummy.ToLocalTime();

                for (int i = 0; i < guiList.Count; i++)
                {
                    if (guiList[i] is RTHistoryItem)
                    {
                        // Non-RTHistoryItem entries are skipped; on equal times the local track
                        // goes in front of the existing entry.
                        if ((guiList[i] as RTHistoryItem).LocalTime <= localTime)
                        {
                            return i;
                        }
                    }
                }
                // Older than every entry, so it is appended at the end.
                return guiList.Count;
            }
        }
        #endregion
        /// <summary>
        /// Local and server entries are the same play of a track exactly when their occurrence UIDs
        /// are equal.
        /// </summary>
        public static Boolean LocalHistoryMatchesToServerHistory(HistoryTrack local, RTHistoryItem server)
        {
            return (local.TrackOccurrenceUID == server.TrackOccurenceUID);
        }

        /// <summary>
        /// Applies processed-file data to each local track of that stream whose SongUID equals the
        /// file's song id, then reports each updated track through the callback.
        /// </summary>
        public void ReceiveHistorytrackFromPQQ(SolneTor.RippedFileData fileData)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "ReceiveHistorytrackFromPQQ:" + fileData.songId);
            List<HistoryTrack> localItems = getLocalList(fileData.streamUId);
            if (localItems != null)
            {
                foreach (HistoryTrack local in localItems)
                {
                    if (local.SongUID == fileData.songId)
                    {
                        local.UpdateAutoRipFileDataFromPPQ(fileData);
                        if (actionUpdateList != null)
                        {
                            actionUpdateList(local);
                        }

                        if (serverHistoryList != null)
                        {
                            foreach (RTHistoryItem rt in serverHistoryList)
                            {
                                if (rt.Track == local)
                                {
                                    rt.Track = local;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list stored in the map, creating and registering an empty list for a
        /// UID not seen yet. A lookup therefore also adds the key, and only a null UID returns
        /// null.
        /// </summary>
        public List<HistoryTrack> getLocalList(string streamUID, bool skipContinuous = false) // returns a reference to List<HistoryTrack> within the mapAllItems dictionary
        {
            List<HistoryTrack> localItems = null;
            if (streamUID != null)
            {
                lock (mapAllItems)
                {
                    if (mapAllItems.ContainsKey(streamUID))
                    {
                        localItems = mapAllItems[streamUID];
                    }
                    else
                    {
                        localItems = new List<HistoryTrack>();
                        mapAllItems.Add(streamUID, localItems);
                    }
                }
            }
            return localItems;
        }

        /// <summary>
        /// Liefert genau dann True zurück, wenn es von dem angegeben Stream eine Aufnahme gibt
        /// Streams mit Continuous-Recordings werden ignoriert
        /// </summary>
        /// <param name="streamUID"></param>
        /// <returns></returns>
        public bool HasStreamHistory(string streamUID)
        {
            // A stream counts only if a track is savable, so continuous recordings, which are
            // never savable, are ignored.
            List<string> serverList = getServerListWithHistory(false);
            return serverList.Contains(streamUID);
        }

        /// <summary>
        /// Returns the UIDs of streams with at least one savable track; with listenOnly, that track
        /// must also be play-only.
        /// </summary>
        public List<string> getServerListWithHistory(bool listenOnly)
        {
            List<string> stationUids = new List<string>();
            lock (mapAllItems)
            {
                foreach (KeyValuePair<string, List<HistoryTrack>> items in mapAllItems)
                {
                    if (items.Value.Count > 0)
                    {
                        if (listenOnly)
                        {
                            if (items.Value.FirstOrDefault(itm => itm.PlayOnly && itm.IsSavable) != null)
                            {
                                stationUids.Add(items.Key);
                            }
                        }
                        else
                        {
                            if (items.Value.FirstOrDefault(itm => itm.IsSavable) != null)
                            {
                                stationUids.Add(items.Key);
                            }
                        }
                    }
                }
            }
            return stationUids;
        }

    }

    /// <summary>
    /// Tracks progress of the running job against a limit range while JobLimitDataModel holds the
    /// job state; SetJobManagerWrapper must be called before StartJobLimit.
    /// </summary>
    public class JobLimitBusinessLogicCSS : IJobLimitBussinessLogic
    {
        private JobLimitDataModel _jobLimitDataModel;
        /// <summary>
        /// Progress in the running job's units: data, seconds or tracks. It is clamped to
        /// _progressRange so that IsJobFinished can test for equality.
        /// </summary>
        private long _jobProgress;
        private long _progressRange;
        private IJobManagerWrapper _jobWrapper = null;
        /// <summary>
        /// Running total of tracks since the last start, reported in full only for unlimited jobs
        /// during mass ripping.
        /// </summary>
        private long _trackCount = 0;

        public JobLimitBusinessLogicCSS(JobLimitDataModel dt)
        {
            _jobLimitDataModel = dt;
        }

        public eJobType GetRunningJobType()
        {
            return _jobLimitDataModel.GetRunningJobType();
        }

        public void StopJobLimit()
        {
            _jobLimitDataModel.StopJob();
        }

        /// <summary>
        /// This methode delegate the request to the data layer.
        /// </summary>
        /// <param name="jobItemType"></param>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        public void StartJobLimit(JobItemType jobItemType, JobItemData value1, JobItemData value2)
        {
            // Progress and track count restart at zero; a job type not handled below leaves
            // _progressRange at its previous value.
            _jobProgress = 0;
            _trackCount = 0L;
            switch (jobItemType.JobType)
            {
                case eJobType.DataLimit:
                    // The data limit is multiplied by 1024 to give the range that IncrementData
                    // adds to.
                    _progressRange = value1.ItemValue * 1024;
                    break;
                case eJobType.TimeLimit:
                    // The range is the number of seconds from now until the chosen hour and
                    // minute.
                    _progressRange = CalculateTimer(value1.ItemValue, value2.ItemValue);
                    break;
                case eJobType.SongLimit:
                    // Multiplied by 60 so the range is in the seconds that IncrementSeconds adds
                    // for this job type.
                    _progressRange = value1.ItemValue * 60;
                    break;
                case eJobType.TrackLimit:
                    _progressRange = value1.ItemValue;
                    break;
            }
            // The wrapper must be started first, then the data model, and finally a zero-progress
            // status is reported.
            _jobWrapper.StartJob(jobItemType.JobType, _progressRange);
            _jobLimitDataModel.StartJob(jobItemType, value1, value2);
            _jobLimitDataModel.UpdateStatus(_jobProgress, _progressRange, _jobProgress);
        }

        /// <summary>
        /// Counts only while a DataLimit job runs; for any other running type UpdateJobProgress
        /// ignores it.
        /// </summary>
        public void IncrementData(long bits)
        {
            UpdateJobProgress(bits, eJobType.DataLimit);
        }

        /// <summary>
        /// Seconds count only for SongLimit and TimeLimit jobs; for other job types they are
        /// dropped.
        /// </summary>
        public void IncrementSeconds(long sec)
        {
            if (GetRunningJobType() == eJobType.SongLimit)
            {
                UpdateJobProgress(sec, eJobType.SongLimit);
            }
            else if (GetRunningJobType() == eJobType.TimeLimit)
            {
                UpdateJobProgress(sec, eJobType.TimeLimit);
            }
        }

        public void IncrementTrackCount(long t)
        {
            _trackCount += t;
            // An unlimited mass-ripping job has no range, so the running total is reported
            // instead; otherwise the increment counts only toward a TrackLimit job.
            if (_jobLimitDataModel.IsMassRippingActive && GetRunningJobType() == eJobType.Unlimited)
            {
                _jobLimitDataModel.UpdateTrackCountForUnlimitedJob(_trackCount);
            }
            else
            {
                UpdateJobProgress(t, eJobType.TrackLimit);
            }
        }

        public bool IsJobFinished()
        {
            // Equality is enough because UpdateJobProgress never lets progress exceed the range;
            // an unlimited job never counts as finished.
            return _jobProgress == _progressRange && GetRunningJobType() != eJobType.Unlimited;
        }

        public bool IsJobRunning()
        {
            return _jobLimitDataModel.IsJobRunning;
        }

        public void SetJobManagerWrapper(IJobManagerWrapper w)
        {
            this._jobWrapper = w;
        }

        /// <summary>
        /// This method calculate the differenz between the current time and the given time.
        /// Assumes:
        /// hours between 0 an 23
        /// </summary>
        /// <param name="hours"></param>
        /// <param name="minutes"></param>
        /// <returns>seconds</returns>
        private long CalculateTimer(int hours, int minutes)
        {
            // Seconds are ignored, so the result is a whole number of minutes measured from the
            // current minute.
            DateTime currentTime = DateTime.Now;

            int timerHour = 0;
            int timerMinutes = 0;

            //If the selcted time is smaller than the current time
            if (currentTime.Hour > hours)
            {
                // Target hour already passed today, so the wait runs into tomorrow. Example: at
                // 14:30 with target 9:15, 23 - 5 = 18 hours and 60 - 15 = 45 minutes give 18:45,
                // ending at 9:15.
                timerHour = 23 - (currentTime.Hour - hours);
                timerMinutes = 60 - (currentTime.Minute - minutes);
            }
            // if the hour is the same but the minutes are not later than the current minutes
            // than we have to wait until the next day
            else if (currentTime.Hour == hours)
            {
                // Same hour but the minute has been reached: waits until tomorrow. Example: at
                // 14:30 with target 14:30 this gives 23 hours 60 minutes, a full day.
                if (!(currentTime.Minute < minutes))
                {
                    timerHour = 23 - (currentTime.Hour - hours);
                    timerMinutes = 60 - (currentTime.Minute - minutes);
                }
                else
                {
                    timerHour = 0;
                    timerMinutes = minutes - currentTime.Minute;
                }               
            }
            else
            {
                // Target later today; minutes may go negative. Example: at 14:30 with target 16:10
                // this gives 2 hours and -20 minutes, so 1:40.
                timerHour = hours - currentTime.Hour;
                timerMinutes = minutes - currentTime.Minute;
            }

            // TimeSpan normalises minutes outside 0 to 59, so 18 hours with 75 minutes becomes
            // 19:15.
            TimeSpan setTimer = new TimeSpan(0, timerHour, timerMinutes, 0);
            DateTime endTimeToCompare = currentTime + setTimer;

            // Adding then subtracting currentTime leaves the span itself, returned as whole
            // seconds.
            return (long)(endTimeToCompare - currentTime).TotalSeconds;
        }

        /// <summary>
        /// This methode adds the given value to the progress and updates the status.
        /// </summary>
        /// <param name="lValue"></param>
        private void UpdateJobProgress(long lValue, eJobType jobType)
        {
            // Only input of the running job's type counts, and an unlimited job never accumulates
            // progress.
            if (GetRunningJobType() == jobType && jobType != eJobType.Unlimited)
            {
                _jobProgress += lValue;
                // Clamping keeps progress at the range once it is reached, so IsJobFinished's
                // equality test holds.
                if (_jobProgress > _progressRange)
                    _jobProgress = _progressRange;

                // The third value is an integer percentage. Example: 150 of a 600 range gives
                // 15000 / 600 = 25.
                _jobLimitDataModel.UpdateStatus(_jobProgress, _progressRange, _jobProgress * 100 / _progressRange);
            }
        }
    }
}
