/*
 * Holds the state that the RT list views bind to, and ties the stations shown in those views to
 * the recordings that are running. Each view load or list replacement first links incoming server
 * items to the running item with the same stream UID and sets their song-history flag, then hands
 * the list to RipDataContext. Running items live in RunningItems, keyed by stream UID. Adding,
 * removing or updating them keeps the recording hint dialog flag in step. Button states for
 * ripping, back/home, sorting and view options are plain properties that raise change
 * notifications, and count or index queries read straight from RipDataContext's lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using Utils;
using IxroVex.StreamRecording;
using IxroVex.PlayLater;
using IxroVex.Tagging;
using TormeraEvents;
using SolneTor;
using IxroVex.Metadata;
using System.Windows;
using jData.broadcast;
using IxroVex.Cookies;
using IxroVex.Favorites;
using System.Windows.Controls;
using IxroVex.Utils;
using IxroVex.OfflineSecurity;
using jData.types.broadcast;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    #region RTDataModel
    /// <summary>
    /// Data content that is generated to be consumed by the RT XAML views
    /// </summary>
    public class RTDataModel : BindableObject, IRadioDataModel
    {
        #region Constructor
        public RTDataModel(IAutoRipConfig cfg, SongHistoryHelper songHistoryHelper)
        {
            // RipDataContext is created before the other fields and receives this instance, so the
            // list context can reach back into the model from the start.
            RipDataContext = new RTListDataContext(this, cfg);
            _runningItems = new Dictionary<string, Object>();
            // Stays false until outside code sets it; UpdateFavoriteSection does nothing while it
            // is false.
            IsMainInit = false;
            RipDataContext.IsLeftViewVisible = false;
            _columnViewButtonState = eColumnLayoutView.layout_1_column;
            IsLeftSideColumnTabChanged = false;
            JobLimitDataModel = new JobLimitDataModel(this);
            ServerSideFilters = new List<ServerSide_Filter>();
            _songHistoryHelper = songHistoryHelper;
        }
        #endregion

        #region public Properties

        public bool IsLeftSideColumnTabChanged { get; set; } = false;
        public string RippingGenre { get; set; }
        public bool IsMainInit { get; set; }
       
        public List<ServerSide_Filter> ServerSideFilters { get; set; }

        //Column Layout
        private eColumnLayoutView _columnViewButtonState;

        public eColumnLayoutView ColumnViewButtonState
        {
            get { return _columnViewButtonState; }
            set
            {
                if (value != _columnViewButtonState)
                {
                    _columnViewButtonState = value;
                    Notify("ColumnViewButtonState");
                }
            }
        }

        // GenreTrackFilter
        public ServerSide_Filter GenreTrackFilter { get; set; }

        private string _partialStartStopBtnText;

        public string PartialStartStopBtnText
        {
            get
            {
                return _partialStartStopBtnText;
            }
            set
            {
                if (value != _partialStartStopBtnText)
                {
                    _partialStartStopBtnText = value;
                    Notify("PartialStartStopBtnText");
                }
            }
        }

        // jobs

        private string massRippingTitle = null;

        /// <summary>
        /// The setter is internal, so only this assembly can change it, and SetAndNotify raises the
        /// change notification.
        /// </summary>
        public bool IsCurrentFavlistActive
        {
            get
            {
                return isCurrentFavlistActive;
            }
            internal set
            {
                bool vValue = (value);
                SetAndNotify<bool>(ref isCurrentFavlistActive, vValue, "IsCurrentFavlistActive");
            }
        }

        /// <summary>
        /// Keyed by string; each value is a set of synchronized stations.
        /// </summary>
        private Dictionary<string, IEnumerable<SynchronizedStation>> allFavStations = new Dictionary<string, IEnumerable<SynchronizedStation>>();
        private bool isCurrentFavlistActive;
        private SongHistoryHelper _songHistoryHelper = null;

        /// <summary>
        /// Starts at Start; SetStartStopButtonState_to_Stop switches it to Stop, which
        /// UpdateStartMassRippingButtonState treats as always enabled.
        /// </summary>
        private EnumRippingButtonState rippingButtonState = EnumRippingButtonState.Start;

        public EnumRippingButtonState RippingButtonState
        {
            get { return rippingButtonState; }
            set {
                if (value != rippingButtonState)
                {
                    rippingButtonState = value;
                    Notify("RippingButtonState");
                }
            }
        }

        private Boolean isRippingButtonEnabled = true;
        public Boolean IsRippingButtonEnabled
        {
            get { return isRippingButtonEnabled; }
            set { if (value != isRippingButtonEnabled) { isRippingButtonEnabled = value; Notify("IsRippingButtonEnabled"); } }
        }

        /// <summary>
        /// Maps a stream UID to the running item for that stream. Values are typed object, so every
        /// reader casts to RTRippingItem, and entries of any other type are treated as absent.
        /// </summary>
        protected Dictionary<string, Object> _runningItems = null;
        public Dictionary<string, Object> RunningItems
        {
            get { return _runningItems; }
        }
 
        private int automaticStationsCounter = 0;
        public int AutomaticStationsCounter
        {
            get { return automaticStationsCounter; }
            set { if (value != automaticStationsCounter) { automaticStationsCounter = value; Notify("AutomaticStationsCounter"); } }
        }

        public RTListDataContext RipDataContext { get; private set; }

        private List<RTListServerItem> externalServerItems = null;
        public List<RTListServerItem> ExternalServerItems
        {
            get { return externalServerItems; }
            // Assigning a non-null list links each of its items to any running item with the same
            // stream UID. Assigning null only clears the field and leaves the links already made
            // in place.
            set
            {
                externalServerItems = value;
                if (externalServerItems != null)
                    ApplyNewServerListToRippingItem(externalServerItems);
            }
        }

        public void UpdateStreamAgeForExternalServerItems()
        {
            if (ExternalServerItems != null)
            {
                // Each external item's age is raised once per call, so the caller's call rate sets
                // how fast the age grows.
                ExternalServerItems.ForEach(itm => itm.IncreaseAge());
            }
        }

        public String MassRippingTitle
        {
            get
            {
                return massRippingTitle;
            }
            set
            {
                if (value != massRippingTitle)
                {
                    massRippingTitle = value;
                    Notify("MassRippingTitle");
                }
            }
        }

        //NavType favorite & favoritelist_manager &banned
        public void UpdateFavoriteSection(String activeFavList, String currentFavList, bool isDeleteFavListEnabled, eRadioViewNavigationType navType)
        {
            // Calls made before main initialization are ignored, so the view flags keep their
            // earlier values.
            if (!IsMainInit)
                return;            
            // Sorting is hidden for favorite, favoritelist_manager and banned navigation, while
            // view options are hidden only for banned. For example, favoritelist_manager gives no
            // sort button but a view-options button.
            RipDataContext.IsSortButtonVisible = !(navType == eRadioViewNavigationType.favorite || navType == eRadioViewNavigationType.favoritelist_manager || navType == eRadioViewNavigationType.banned);
            RipDataContext.IsViewOptionsButtonVisible = (navType != eRadioViewNavigationType.banned);
         }

        public JobLimitDataModel JobLimitDataModel { get; set; } = null;

        public void UpdateJobButtonVisibility()
        {
            JobLimitDataModel.Notify_IsJobBtnVisible();
        }

        public void ReplaceListHandler(List<RTListItem> changedList,String resource)
        {
            // Each replaced item is handled on its own. Server items are first relinked to their
            // running item, and then the resource string picks the target list.
            changedList.ForEach((RTListItem newItem) =>
            {
                if (newItem is RTListServerItem)
                {
                    RTListServerItem srvItem = (newItem as RTListServerItem);
                    ReplaceGUIItemForRippingItem(srvItem);
                }
                // The resource match is exact and case-sensitive. An unknown resource skips every
                // list replacement, so only the running-item relink for server items takes effect.
                if (resource.Equals("radio"))
                {
                    RipDataContext.ReplaceNormalViewListElement(newItem);
                    // The "as" cast passes null here for items that are not server items.
                    RipDataContext.ReplaceSingleStation(newItem as RTListServerItem);
                }
                else if (resource.Equals("suggestion"))
                {
                    RipDataContext.ReplaceSuggestionsListElement(newItem);
                }
                else if (resource.Equals("showsAndPodcats"))
                {
                    RipDataContext.ReplaceShowListElement(newItem);
                }
            });
        }

        public void LoadNormalView(List<RTListItem> serverList, List<RTListItem> leftList, List<RTListItem> leftSideOwnItems, List<RTListItem> breadcrumbs, bool isRefresh)
        {
            // Only server items take part in the ripping and history steps, but the full list,
            // labels included, goes on to the view.
            List<RTListServerItem> srvItems = serverList.OfType<RTListServerItem>().ToList();
            // Linking and flagging happen before the view is loaded, so the items already carry
            // their recording and history state when they are displayed.
            ApplyNewServerListToRippingItem(srvItems);
            ApplyHistoryFlagToServerItems(srvItems);
            RipDataContext.LoadNormalListView(serverList, leftList, leftSideOwnItems, breadcrumbs, isRefresh);
            // Each full load resets the left-side tab-changed marker.
            IsLeftSideColumnTabChanged = false;
        }

        private void ReplaceGUIItemForRippingItem(RTListServerItem newSrvItem)
        {
            // Looks the running item up by the new item's stream UID. The history flag below is
            // set whether or not a running item exists.
            RTRippingItem rippingItem = GetRunningItem(newSrvItem.StreamItem.StreamUID);

            if (rippingItem != null)
            {
                rippingItem.ReplaceGUIItem(newSrvItem);
            }
            newSrvItem.HasSongHistory = _songHistoryHelper.HasStreamHistory(newSrvItem.StreamItem.StreamUID);
        }

        /// <summary>
        /// Returns null both when the UID is not a key and when the stored value is not an
        /// RTRippingItem.
        /// </summary>
        public RTRippingItem GetRunningItem(String streamUID)
        {
            if (RunningItems.ContainsKey(streamUID))
            {
                return (RunningItems[streamUID] as RTRippingItem);
            }
            return null;
        }

        public void RemoveRunningItems(string streamUID)
        {
            // The item is stopped before it is removed. An unknown UID does nothing, but the hint
            // flag is still recomputed.
            RTRippingItem rsi = GetRunningItem(streamUID);
            if (rsi != null)
            {
                rsi.SetStopped();
                RunningItems.Remove(streamUID);
            }
            UpdateHintDlgVisibility();
        }

        /// <summary>
        /// Rebuilds the hint flag from scratch. It is true as soon as one running item is
        /// non-continuous and downloading, and false when there are none, including when the
        /// dictionary is empty.
        /// </summary>
        private void UpdateHintDlgVisibility()
        {
            bool isDlgVisible = false;
            foreach (var item in RunningItems.Values)
            {
                if (item is RTRippingItem)
                {
                    RTRippingItem rtr = item as RTRippingItem;
                    if ((!rtr.IsContinous) && (rtr.IsDownloading))
                    {
                        isDlgVisible = true;
                        break;
                    }
                }
            }
            this.RipDataContext.IsRecordingHintDlgVisible = isDlgVisible;
        }

        /// <summary>
        /// Has no effect when no running item matches the UID. Otherwise it stores the flag and
        /// refreshes the item's GUI flags.
        /// </summary>
        public void UpdateItemTrackFlag(string streamUID, bool validTrack)
        {
            RTRippingItem rsi = GetRunningItem(streamUID);
            if (rsi != null)
            {
                rsi.HasValidTrack = validTrack;
                rsi.UpdateGUIFlags();
            }
        }

        /// <summary>
        /// Unlike the UID-based updates, this takes the item itself and does not look it up in
        /// RunningItems.
        /// </summary>
        public void UpdateRunningItem(RTRippingItem itm)
        {
            itm.UpdateGUIFlags();
            UpdateHintDlgVisibility();
        }

        public void UpdateServerStatus(String streamUID, int sts)
        {
            RTRippingItem rsi = GetRunningItem(streamUID);
            if (rsi != null)
            {
                rsi.UpdateServerStatus(sts);
            }
        }

        /// <summary>
        /// Attaches every visible list item and every external server item with the same stream UID
        /// to the new running item, so each place that shows the station can reflect the recording.
        /// </summary>
        public void AddRunningItems(RTRippingItem itm)
        {
            foreach (RTListServerItem gui_item in RipDataContext.getAllVisibleServerItemsMatchingUid(itm.StreamItem.StreamUID))
            {
                itm.AddGUIItem(gui_item);
            }

            if (ExternalServerItems != null)
            {
                List<RTListServerItem> externalMatches = ExternalServerItems.Where(serverItem => itm.StreamItem.StreamUID.Equals(serverItem.StreamItem.StreamUID)).ToList();
                foreach (RTListServerItem externalItem in externalMatches)
                {
                    itm.AddGUIItem(externalItem);
                }
            }

            // Stored under the stream UID, so a second item for the same stream replaces the first
            // in the dictionary.
            RunningItems[itm.StreamItem.StreamUID] = itm;
            // This can only switch the hint on; it never clears it. Its condition also requires
            // that the item has no valid track, which the full recompute in
            // UpdateHintDlgVisibility does not check.
            if (!itm.IsContinous && !itm.HasValidTrack && itm.IsDownloading)
            {
                this.RipDataContext.IsRecordingHintDlgVisible = true;
            }
        }

        /// <summary>
        /// In the Stop state the button is always enabled, so a running mass rip can be stopped
        /// whatever the URL. Otherwise a null recording URL disables it, and any non-null URL
        /// enables it.
        /// </summary>
        public void UpdateStartMassRippingButtonState(String recordingUrl)
        {
            if (RippingButtonState == EnumRippingButtonState.Stop)
            {
                IsRippingButtonEnabled = true;
                return;
            }
            IsRippingButtonEnabled = (recordingUrl != null);
        }

        public void UpdateHomeAndBackButtonState(Boolean isBackEnable, Boolean isHomeEnable)
        {
            RipDataContext.IsBackBtnEnabled = isBackEnable;
            RipDataContext.IsHomeBtnEnabled = isHomeEnable;
        }

        /// <summary>
        /// Both parameters go unused; the call only raises the selection-change notification on the
        /// list context.
        /// </summary>
        public void ListSelectionChanged(String currentFavList, eRadioViewNavigationType navType)
        {
            RipDataContext.NotifySelectionChange();
        }

        public void LoadFrequentlyPlayingArtistsOnSingleView(List<object> data)
        {
            // Data is applied only when a single-station view exists and is visible; otherwise the
            // data is dropped. Null data is also ignored.
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible)
            {
                if (data != null)
                {
                    List<RTListServerItem> srvItems = data.OfType<RTListServerItem>().ToList();
                    ApplyHistoryFlagToServerItems(srvItems);
                    ApplyNewServerListToRippingItem(srvItems);
                    // The whole list is passed on unfiltered; only its server items got the
                    // history and ripping updates.
                    RipDataContext.CurrentSingleStation.LoadArtists(data);
                }
            }
        }

        public void LoadHistorySingleView(List<object> data, bool isRefresh)
        {
            RipDataContext.LoadHistorySingleView(data, isRefresh);
        }

        public void LoadShowsAndPodcastsOnSingleView(List<object> data, bool isRefresh)
        {
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible)
            {
                if (data != null)
                {
                    List<RTListServerItem> srvItems = data.OfType<RTListServerItem>().ToList();
                    ApplyHistoryFlagToServerItems(srvItems);
                    ApplyNewServerListToRippingItem(srvItems);
                    RipDataContext.LoadShowsAndPodcastsForSingleView(data, isRefresh);
                }
            }
        }

        public void LoadSimilarStationsOnSingleView(List<object> data, bool isRefresh)
        {
            if (RipDataContext.CurrentSingleStation != null && RipDataContext.IsSingleStationViewVisible)
            {
                if (data != null)
                {
                    List<RTListServerItem> srvItems = data.OfType<RTListServerItem>().ToList();
                    ApplyHistoryFlagToServerItems(srvItems);
                    ApplyNewServerListToRippingItem(srvItems);
                    RipDataContext.LoadSuggestionForSingleView(data, isRefresh);
                }
            }
        }

        /// <summary>
        /// Searches the running items in turn for the first one with the same stream UID. If one is
        /// found, it removes that item's GUI items for this item's resource name, then adds the new
        /// item.
        /// </summary>
        protected void ApplyNewServerToRippingItem(RTListServerItem srvItem)
        {
            List<RTRippingItem> rippingItems = RunningItems.Values.OfType<RTRippingItem>().ToList();
            RTRippingItem rippingItem = rippingItems.Find((itm) => itm.StreamItem.StreamUID == srvItem.StreamItem.StreamUID);
            if (rippingItem != null)
            {
                rippingItem.RemoveAllGUIItemsByResourceName(srvItem.ResourceName);
                rippingItem.AddGUIItem(srvItem);
            }
        }

        protected void ApplyNewServerListToRippingItem(List<RTListServerItem> listSrvItem)
        {
            listSrvItem.ForEach(srvItem => ApplyNewServerToRippingItem(srvItem));
        }

        protected void ApplyHistoryFlagToServerItem(RTListServerItem srvItem)
        {
            // Asks the song history helper whether the stream has history, using the item's stream
            // UID.
            srvItem.HasSongHistory = _songHistoryHelper.HasStreamHistory(srvItem.StreamItem.StreamUID);
        }

        protected void ApplyHistoryFlagToServerItems(List<RTListServerItem> listSrvItem)
        {
            foreach (RTListServerItem item in listSrvItem)
            {
                ApplyHistoryFlagToServerItem(item);
            }
        }

        public void LoadSingleStationView(RTListServerItem stationDetails, eRadioViewNavigationType navType,
                                          String currentFavList, bool isRefresh)
        {
            // The flags are set first, the single station is loaded next, and the selection-change
            // notification is raised last.
            ApplyHistoryFlagToServerItem(stationDetails);
            ApplyNewServerToRippingItem(stationDetails);
            RipDataContext.LoadSingleStation(stationDetails, isRefresh);
            ListSelectionChanged(currentFavList, navType);
        }

        /// <summary>
        /// Return list count if a subresource was found and the list was initialized, otherwise 0
        /// </summary>
        /// <param name="subresource"></param>
        /// <returns></returns>
        public int GetResourceItemsCount(String subresource)
        {
            // The subresource names are matched exactly and case-sensitively. An unknown name or a
            // list that is not initialized returns 0, the same as an empty list.
            if (subresource == "data")
            {
                if (RipDataContext.TheList != null)
                {
                    return RipDataContext.TheList.Count;
                }
            }
            else if (subresource == "leftSideItems")
            {
                if (RipDataContext.LeftList != null)
                {
                    return RipDataContext.LeftList.Count;
                }
            }
            else if (subresource == "leftSideOwnItems")
            {
                if (RipDataContext.LeftSideOwnItems != null)
                {
                    return RipDataContext.LeftSideOwnItems.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Returns the item at the given index of the subresource list, or null
        /// </summary>
        /// <param name="index"></param>
        /// <param name="subresource"></param>
        /// <returns></returns>
        public RTListItem GetItemFromSubResource(int index, String subresource)
        {
            RTListItem currentListItem = null;
            // A negative index, an index equal to or beyond Count, an unknown subresource or a
            // null list all give null. For example, index 3 on a three-item list returns null.
            if (index >= 0)
            {
                if (subresource == "data")
                {
                    if ((RipDataContext.TheList != null) && (RipDataContext.TheList.Count > index))
                    {
                        currentListItem = RipDataContext.TheList[index];
                    }
                }

                if (subresource == "leftSideItems")
                {
                    if ((RipDataContext.LeftList != null) && (RipDataContext.LeftList.Count > index))
                    {
                        // The "as" cast turns a left-list entry that is not an RTListItem into
                        // null.
                        currentListItem = RipDataContext.LeftList[index] as RTListItem;
                    }
                }

                if (subresource == "leftSideOwnItems")
                {
                    if ((RipDataContext.LeftSideOwnItems != null) && (RipDataContext.LeftSideOwnItems.Count > index))
                    {
                        currentListItem = RipDataContext.LeftSideOwnItems[index] as RTListItem;
                    }
                }
            }
            return currentListItem;
        }

        public void SetStartStopButtonState_to_Stop()
        {
            // set icon to stop recording 
            RippingButtonState = EnumRippingButtonState.Stop;
        }
        #endregion

       

        #region GenreTrackFilter
        // GenreTrackFilter
        public ServerSide_Filter GetServerSide_FilterByName(String name)
        {
            // A null or empty filter list returns null without searching.
            if ((ServerSideFilters != null) && ServerSideFilters.Count > 0)
            {
                // The name comparison ignores case, and the first filter whose name matches wins.
                return ServerSideFilters.FirstOrDefault(itm => (String.Compare(itm.Name, name, true) == 0));
            }
            return null;
        }

        public ServerSide_Filter GetMassRipping_GenreTrackFilter()
        {
            // While mass ripping is active, the separately set GenreTrackFilter is used. Otherwise
            // the named filter is looked up in the server filter list, which may give null.
            if (JobLimitDataModel.IsMassRippingActive)
            {
                return GenreTrackFilter;
            }
            return GetServerSide_FilterByName("massrippingTrackFilter");
        }
        #endregion
    }
    #endregion
}
