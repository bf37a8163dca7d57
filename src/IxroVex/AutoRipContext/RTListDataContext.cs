/*
 * Holds the view state for a radio/TV station list screen: a main server list, a left-side filter
 * list with its own-items list, breadcrumbs and a single-station view that is handled by
 * SingleStationDataModel. The load methods replace these collections and reconcile
 * SelectedItemsForCurrentList, one selection list shared by the normal view and the single-station
 * lists. A navigation load clears that selection. A refresh load keeps it by putting the new
 * objects into the matching slots. The Replace methods swap one updated item in place at its old
 * index and keep its ViewPath. During the swap they set DonComputeItemsSize and
 * ThisItemShouldBeAddedToSelectedItemsOfCurrentList, and RemoveCurrentSelectionFromList is held
 * false, so other code can read these flags while the collection changes.
 * IsSingleStationViewVisible decides whether CurrentActiveList and several other calls work on
 * CurrentSingleStation or on the normal-view fields.
 */
using IxroVex.WaitUpdateComponent;
using TormeraEnums;
using GlobalPlayer;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AmadeusData;
using System.Windows.Controls;
using IxroVex.Controls;
using System.Windows;
using IxroVex.TormeraServerAPI;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Bindable view model; property changes are reported through SetAndNotify and Notify from the
    /// base class.
    /// </summary>
    public class RTListDataContext : BroadcastViewDataModel
    {
        #region LEFT SIDE

        
        /// <summary>
        /// Backing store of TheList; LoadNormalListView replaces the whole collection on each load
        /// instead of editing it.
        /// </summary>
        protected ObservableCollection<RTListItem> _serverList;
        /// <summary>
        /// Rebuilt on each normal-view load with only the entries that are not RTListServerItem; it
        /// is assigned directly, so LoadNormalListView raises the LeftList notification itself.
        /// </summary>
        protected ObservableCollection<object> _leftList;
        /// <summary>
        /// Same rule as _leftList, but built from the own-items list passed to LoadNormalListView.
        /// </summary>
        protected ObservableCollection<object> _leftSideOwnItems;
        /// <summary>
        /// Label items only, rebuilt per load; every entry except the last has HasRightArrow set.
        /// </summary>
        protected List<RTListLabelItem> _breadcrumbItems = null;
        protected AutoRip.ePinButtonState _pinButtonState;

        public static int MAX_OWN_ITEMS_BEFORE_SCROLL = 10;

        #endregion

        #region Controlling elements

        /// <summary>
        /// Left-list entries whose ItemID matches the current restriction values; filled by
        /// UpdateLeftSide and turned into an ID string by GetLeftSelectedItemsValues.
        /// </summary>
        protected ObservableCollection<RTListLeftSideItem> _leftListSelectedItems = null;
        /// <summary>
        /// Own-item counterpart of _leftListSelectedItems, filled from the restriction's own-item
        /// values.
        /// </summary>
        protected ObservableCollection<RTListLeftSideItem> _leftSideOwnSelectedItems = null;
        protected bool _isHomeBtnEnabled = true;
        protected bool _isBackBtnEnabled = false;
        protected RTDataModel _dataModel = null;
        protected bool _isPinButtonEnabled = false;
        protected eLeftSideNavigationType _navigationTypeBtn;
        /// <summary>
        /// A value of -1 here or in _filteredStations hides the info bar (see IsInfoBarVisible).
        /// </summary>
        protected int _totalStations = 0;
        protected int _filteredStations = 0;
        protected bool _isLeftViewVisible = false;
        /// <summary>
        /// Used only while the single-station view is hidden; otherwise CurrentActiveList reads and
        /// writes CurrentSingleStation.ActiveList.
        /// </summary>
        protected eCurrentActiveList _currentActiveList = eCurrentActiveList.none;
        /// <summary>
        /// LoadNormalListView sets this to None for the duration of a same-size refresh and then
        /// restores the previous value.
        /// </summary>
        protected eScrollListType _scrollListBehaviorForNormalView = eScrollListType.ToTop;
        protected double _maxLeftSideOwnList = 120;

        #endregion

        /// <summary>
        /// Names which list the shared selection belongs to; the refresh loaders rebuild the
        /// selection only when the matching value is active.
        /// </summary>
        public enum eCurrentActiveList
        {
            none,
            normalViewList,
            singleView_RadioAndPoscastsStations,
            singleView_SuggestionList,
            singleView_MainStation,
        }

        /// <summary>
        /// None leaves the scroll position as it is, ToTop scrolls to the start, SelectedItem
        /// scrolls to the selected entry.
        /// </summary>
        public enum eScrollListType
        {
            None = 0,
            ToTop = 1,
            SelectedItem = 2,
        }

        //dtModel could be Radio/TV/ALL
        public RTListDataContext(RTDataModel dtModel, IAutoRipConfig cfg)
        {
            _serverList = new ObservableCollection<RTListItem>();
            _leftList = new ObservableCollection<object>();
            _leftListSelectedItems = new ObservableCollection<RTListLeftSideItem>();
            _leftSideOwnSelectedItems = new ObservableCollection<RTListLeftSideItem>();

            _leftSideOwnItems = new ObservableCollection<object>();


            _dataModel = dtModel;

            // Must be created before the CurrentActiveList assignment below, because that setter
            // reads CurrentSingleStation.IsViewVisible to choose its target.
            CurrentSingleStation = new SingleStationDataModel(cfg);

            _breadcrumbItems = new List<RTListLabelItem>();
            SelectedItemsForCurrentList = new List<RTListItem>();
            CurrentActiveList = eCurrentActiveList.none;
            RemoveCurrentSelectionFromList = false;
            DonComputeItemsSize = false;

            // Set on the field, so no change notification is raised during construction.
            _isRecordingHintDlgCloseByUserAction = false;
        }

        #region EXTERNAL ATR LIBRARY LOGIC
        
        public RTDataModel RTDataModel //< returns a reference to the RTDataModel that created us
        {
            get { return _dataModel; }
        }
        public bool IsRefreshResponse { get; set; }

        /// <summary>
        /// Set to !isRefresh by the load methods; the Replace methods hold it false while they swap
        /// an item and then restore the earlier value.
        /// </summary>
        public bool RemoveCurrentSelectionFromList { get; set; } //<is too hard to migrate code => handle simply flag
        //if not null this item should be add as selected item also from another view, 
        //used for replacing initial item with update one on list - stay selected after refresh
        public object ThisItemShouldBeAddedToSelectedItemsOfCurrentList { get; set; }

        /// <summary>
        /// UpdateLeftSide sets these two flags to false before it rebuilds the left-side
        /// selections.
        /// </summary>
        public bool IsLeftViewSelectionChangeFire { get; set; } //< temp param 
        public bool IsLeftViewOwnItemsSelectionChangeFire { get; set; } //< temp param 

        public eScrollListType ScrollListBehaviorForNormalView
        {
            get { return _scrollListBehaviorForNormalView; }
            set { SetAndNotify(ref _scrollListBehaviorForNormalView, value); }
        }

        /// <summary>
        /// Routes to the single-station model while its view is visible, so the same assignment can
        /// land in two different places depending on that flag.
        /// </summary>
        public eCurrentActiveList CurrentActiveList
        {
            get
            {
                if (IsSingleStationViewVisible)
                    return CurrentSingleStation.ActiveList;
                else
                    return _currentActiveList;
            }
            set
            {
                if (IsSingleStationViewVisible)
                    CurrentSingleStation.ActiveList = value;
                else
                    _currentActiveList = value;
            }
        }

        public double MaxLeftSideOwnList
        {
            get { return _maxLeftSideOwnList; }
            set
            {
                SetAndNotify(ref _maxLeftSideOwnList, value);
            }
        }

        public ObservableCollection<object> LeftSideOwnItems
        {
            get { return _leftSideOwnItems; }
            set { SetAndNotify(ref _leftSideOwnItems, value); }
        }

        public ObservableCollection<RTListLeftSideItem> LeftSideOwnSelectedItems
        {
            get { return _leftSideOwnSelectedItems; }
            set
            {
                SetAndNotify(ref _leftSideOwnSelectedItems, value);
            }
        }

        public ObservableCollection<object> LeftList
        {
            get { return _leftList; }
            set { SetAndNotify(ref _leftList, value); }
        }

        public ObservableCollection<RTListLeftSideItem> LeftListSelectedItems
        {
            get { return _leftListSelectedItems; }
            set
            {
                SetAndNotify(ref _leftListSelectedItems, value);
            }

        }

        /// <summary>
        /// Returns the ids of the currently selected items.
        /// </summary>
        public List<int> SelectedRTServerItemIds
        {
            // Only RTListServerItem entries give an ID; label or other selected items are skipped.
            get { return SelectedItemsForCurrentList.OfType<RTListServerItem>().Select(p => p.ItemID).ToList(); }
        }

        public eLeftSideNavigationType NavigationTypeBtnState
        {
            get { return _navigationTypeBtn; }
            set
            {
                // IsLeftSideCountryFilter and IsLeftSideGenreFilter are derived from this value,
                // so they are notified along with it.
                SetAndNotify(ref _navigationTypeBtn, value, new string[] { "IsLeftSideCountryFilter", "IsLeftSideGenreFilter" });
            }
        }

        /// <summary>
        /// The setter ignores the value; the result comes only from NavigationTypeBtnState, and
        /// this is likewise true for IsLeftSideGenreFilter.
        /// </summary>
        public bool IsLeftSideCountryFilter
        {
            get
            {
                return NavigationTypeBtnState == eLeftSideNavigationType.countries ? true : false;
            }
            set
            {
            }
        }

        public bool IsLeftSideGenreFilter
        {
            get
            {
                return NavigationTypeBtnState == eLeftSideNavigationType.subgenres ? true : false;
            }
            set
            {
            }
        }

        public int TotatlStations
        {
            get { return _totalStations; }
            set
            {
                // IsInfoBarVisible depends on both counters, so each counter setter notifies it.
                SetAndNotify(ref _totalStations, value, new string[] { "IsInfoBarVisible" });
            }
        }

        public int FilteredStations
        {
            get { return _filteredStations; }
            set
            {
                SetAndNotify(ref _filteredStations, value, new string[] { "IsInfoBarVisible" });
            }
        }

        public bool IsLeftViewVisible
        {
            get { return _isLeftViewVisible; }

            set
            {
                SetAndNotify(ref _isLeftViewVisible, value);
            }
        }

        public SingleStationDataModel CurrentSingleStation { get; private set; }

        bool isSortButtonVisible = true;

        public bool IsSortButtonVisible
        {
            get { return isSortButtonVisible; }
            set 
            {
                SetAndNotify(ref isSortButtonVisible, value);
            }
        }

        bool isViewOptionsButtonVisible = true;

        public bool IsViewOptionsButtonVisible
        {
            get { return isViewOptionsButtonVisible; }
            set
            {
                SetAndNotify(ref isViewOptionsButtonVisible, value);
            }
        }

        /// <summary>
        /// The setter acts only on a real change: it notifies the derived IsRestrictedToOneColumn
        /// and asks the owning RTDataModel to update the job button, so _dataModel must be set
        /// before the view is toggled.
        /// </summary>
        public bool IsSingleStationViewVisible
        {
            get
            {
                return CurrentSingleStation.IsViewVisible;
            }
            set
            {
                if (CurrentSingleStation.IsViewVisible != value)
                {
                    CurrentSingleStation.IsViewVisible = value;
                    Notify("IsSingleStationViewVisible");
                    Notify("IsRestrictedToOneColumn");
                    _dataModel.UpdateJobButtonVisibility();
                }
            }
        }

		/// <summary>
		/// Returns true, if only one column is displayed
		/// (used for single station column)
		/// </summary>
		public bool IsRestrictedToOneColumn
        {
            get { return IsSingleStationViewVisible; }
        }

        public List<RTListLabelItem> BreadcrumbItems
        {
            get { return _breadcrumbItems; }
        }

        /// <summary>
        /// Either counter at -1 hides the bar; for example Total 50 and Filtered -1 gives false,
        /// while Total 50 and Filtered 0 gives true.
        /// </summary>
        public bool IsInfoBarVisible
        {
            get
            {
                if ((TotatlStations == -1) || (FilteredStations == -1))
                    return false;
                else
                    return true;
            }
        }

        public bool IsHomeBtnEnabled
        {
            get { return _isHomeBtnEnabled; }
            set { SetAndNotify(ref _isHomeBtnEnabled, value); }
        }

        public bool IsBackBtnEnabled
        {
            get { return _isBackBtnEnabled; }
            set { SetAndNotify(ref _isBackBtnEnabled, value); }
        }

        bool _isRecordingHintDlgCloseByUserAction;
        public bool IsRecordingHintDlgCloseByUserAction
        {
            get { return _isRecordingHintDlgCloseByUserAction; }
            set
            {
                // IsRecordingHintDlgVisible depends on this flag, so it is notified too.
                SetAndNotify(ref _isRecordingHintDlgCloseByUserAction, value, new string[] { "IsRecordingHintDlgVisible" });
            }
        }

        bool _isRecordingHintDlgVisible = false;
        /// <summary>
        /// Once the user has closed the dialog, this returns false whatever value was stored, until
        /// IsRecordingHintDlgCloseByUserAction is reset.
        /// </summary>
        public bool IsRecordingHintDlgVisible
        {
            get 
            {
                if (IsRecordingHintDlgCloseByUserAction) return false;
                return _isRecordingHintDlgVisible; 
            }
            set
            {
                SetAndNotify(ref _isRecordingHintDlgVisible, value);
            }
        }

        public bool IsPinButtonEnabled
        {
            get { return _isPinButtonEnabled; }
            set { SetAndNotify(ref _isPinButtonEnabled, value); }
        }
        public ePinButtonState PinButtonState
        {
            get { return _pinButtonState; }
            set
            {
                SetAndNotify(ref _pinButtonState, value);
            }
        }
        /// <summary>
        /// null disables the button; true gives UNPINNED, while false and null give PINNED.
        /// </summary>
        public void UpdatePinButton_API30(bool? isPinned)
        {
            IsPinButtonEnabled = isPinned.HasValue;
            this.PinButtonState = isPinned == true ? ePinButtonState.UNPINNED : ePinButtonState.PINNED;
        }

        public ObservableCollection<RTListItem> TheList
        {
            get { return _serverList; }
            set { SetAndNotify(ref _serverList, value); }
        }

        public PlayList RadioTabNormalViewPlaylist { get; set; }
        public PlayList RadioTabSingleStationViewPlaylist { get; set; }

        /// <summary>
        /// Applies a selection-change delta from a list control. Removals run first: an entry still
        /// present in items is removed by the instance the control holds; one no longer in items is
        /// removed from the selection by reference. Additions are taken only if present in items.
        /// RTListServerItem entries are added only when IsValidStream is true. An entry already
        /// selected is reassigned at its current index, so its position is kept.
        /// </summary>
        public void SetSelectedItems(ItemCollection items, IList removed, IList added)
        {
            //remove these items
            foreach (var itm in removed)
            {
                int index = items.IndexOf(itm);
                if (index >= 0)
                {
                    SelectedItemsForCurrentList.Remove(items.GetItemAt(index) as RTListItem);
                }
                else
                {
                    // Reached when the removed object is no longer in the control's items, for
                    // example after the collection behind it was replaced.
                    index = SelectedItemsForCurrentList.IndexOf(itm as RTListItem);
                    if (index >= 0)
                    {
                        SelectedItemsForCurrentList.RemoveAt(index);
                    }
                }
            }

            //add selected and verify if is exists
            foreach (var itm in added)
            {
                int index = items.IndexOf(itm);
                if (index >= 0)
                {
                    RTListItem item = items.GetItemAt(index) as RTListItem;
                    if (!SelectedItemsForCurrentList.Contains(item))
                    {
                        if (item is RTListServerItem)
                        {
                            RTListServerItem i = item as RTListServerItem;
                            if (i.IsValidStream)
                            {
                                SelectedItemsForCurrentList.Add(i);
                            }
                        }
                        else
                        {
                            SelectedItemsForCurrentList.Add(item);
                        }
                    }
                    else
                    {
                        SelectedItemsForCurrentList[SelectedItemsForCurrentList.IndexOf(item)] = item;
                    }
                }
            }

        }


        /// <summary>
        /// Will be displayed on a middle side view comprising all the UI
        /// </summary>
        /// <param name="stationDetail"></param>
        public void LoadSingleStation(RTListServerItem stationDetail, bool isRefresh)
        {
            //trey to remove main single station from selected items of current list 
            RemoveCurrentSelectionFromList = !isRefresh;
            IsSingleStationViewVisible = true;
            IsBackBtnEnabled = true;
            IsHomeBtnEnabled = true;

            //remove MainStation
            RTListServerItem lastMainStationAdded = CurrentSingleStation.MainStation;
            CurrentActiveList = CurrentSingleStation.ActiveList;
            CurrentSingleStation.CreateMainStation(stationDetail);

            // Navigation makes the main station the active list and resets the selection to just
            // the main station, if its stream is valid. A refresh swaps old for new only while the
            // main-station list is active; for example, refreshing while Suggestions is active
            // leaves the selection as it was.
            if (!isRefresh)
            {
                CurrentSingleStation.ActiveList = eCurrentActiveList.singleView_MainStation;
                SelectedItemsForCurrentList.Clear();
                if (CurrentSingleStation.MainStation != null && CurrentSingleStation.MainStation.IsValidStream)
                {
                    SelectedItemsForCurrentList.Add(CurrentSingleStation.MainStation);
                }
            }
            else if(isRefresh && lastMainStationAdded != null && CurrentSingleStation.ActiveList == eCurrentActiveList.singleView_MainStation)
            {
                SelectedItemsForCurrentList.Remove(lastMainStationAdded);
                if (CurrentSingleStation.MainStation != null && CurrentSingleStation.MainStation.IsValidStream)
                {
                    SelectedItemsForCurrentList.Add(CurrentSingleStation.MainStation);
                }
            }

            // ! clear old history
            CurrentSingleStation.SelectedHistoryItem = null;
        }

        /// <summary>
        /// objList must be non-null: it is copied into TheList, and on refresh it is also scanned
        /// to rebuild the selection. The other three lists may be null and then give empty
        /// collections.
        /// </summary>
        public void LoadNormalListView(List<RTListItem> objList,
            List<RTListItem> leftSideList, List<RTListItem> leftSideOwnItems,
            List<RTListItem> breadcrumbs, bool isRefresh)
        {
            using (new ScopedTraceNET("LoadNormalListView"))
            {
                eScrollListType bhv = ScrollListBehaviorForNormalView;
                // For example, a refresh that returns 40 items while TheList holds 40 sets the
                // scroll behaviour to None, so the list keeps its position; the value saved in bhv
                // is restored at the end.
                bool isScrollListBehaviorAll = isRefresh && objList != null && objList.Count == TheList.Count;
                if (isScrollListBehaviorAll) ScrollListBehaviorForNormalView = eScrollListType.None;

                RemoveCurrentSelectionFromList = !isRefresh;
                if (RemoveCurrentSelectionFromList) //this is a navigation in radio tab
                {
                    SelectedItemsForCurrentList.Clear();
                }
                else
                {
                    // A refresh keeps the selection by putting the newly received objects into the
                    // slots of matching selected entries.
                    RebuildSelectedItemsListOnLoadList(objList.OfType<RTListItem>().ToList());
                }
                CurrentActiveList = eCurrentActiveList.normalViewList;

                using (new ScopedTraceNET("RTListDataContext.LoadList"))
                {
                    //allow update tiles size
                    if (this.CurrentTilesItemsPanel != null)
                    {
                        // Lets the tiles panel recompute item sizes again for the new data, if a
                        // panel is attached.
                        CurrentTilesItemsPanel.setDoNOTcomputeSizeOfItems(false, "response from server");
                    }

                    TheList = new ObservableCollection<RTListItem>(objList);

                    // The left collections are assigned to their fields instead of through the
                    // properties, so only the three notifications below are raised after all of
                    // them are built.
                    _leftList = new ObservableCollection<object>();
                    if (leftSideList != null)
                    {
                        foreach (RTListItem item in leftSideList)
                        {
                            if (!(item is RTListServerItem))
                            {
                                _leftList.Add(item);
                            }
                        }
                    }

                    _leftSideOwnItems = new ObservableCollection<object>();
                    if (leftSideOwnItems != null)
                    {
                        foreach (RTListItem item in leftSideOwnItems)
                        {
                            if (!(item is RTListServerItem))
                            {
                                _leftSideOwnItems.Add(item);
                            }
                        }
                    }

                    _breadcrumbItems = new List<RTListLabelItem>();
                    if (breadcrumbs != null)
                    {
                        foreach (RTListItem item in breadcrumbs)
                        {
                            if (item is RTListLabelItem)
                            {
                                _breadcrumbItems.Add(item as RTListLabelItem);
                                // Every label first gets an arrow, and the last one loses it
                                // afterwards; for example [Home, Rock, Live] gives arrows on Home
                                // and Rock only. Entries that are not labels are skipped.
                                this._breadcrumbItems[this._breadcrumbItems.Count - 1].HasRightArrow = true;
                            }
                        }
                        if (this._breadcrumbItems.Count > 0)
                        {
                            this._breadcrumbItems[this._breadcrumbItems.Count - 1].HasRightArrow = false;
                        }
                    }

                    Notify("LeftList");
                    Notify("BreadcrumbItems");
                    Notify("LeftSideOwnItems");
                }

                if (isScrollListBehaviorAll) ScrollListBehaviorForNormalView = bhv;
            }
        }

        /// <summary>
        /// Listener selection changed events.
        /// </summary>
        public List<RTListItem> SelectedItemsForCurrentList { get; set; }
        /// <summary>
        /// We assume that we get a single RTListServerItem inside CurrentStationList
        /// </summary>
        public RTListServerItem CurrentSelectedServerItem
        {
            // Non-null only when exactly one item is selected and that item is an
            // RTListServerItem; two selections or a single label give null.
            get
            {
                if (SelectedItemsForCurrentList != null && SelectedItemsForCurrentList.Count == 1)
                {
                    return SelectedItemsForCurrentList.OfType<RTListServerItem>().FirstOrDefault();
                }
                else return null;
            }
        }

        /// <summary>
        /// leftSide must be non-null. Each element of both lists must be an RTListLeftSideItem,
        /// otherwise the foreach cast throws. Entries without a NavigationUrl are never selected.
        /// </summary>
        public void UpdateLeftSide(LeftSideRestrictions leftSide, List<RTListItem> leftSideItems, List<RTListItem> leftSideOwnItems)
        {
            IsLeftViewSelectionChangeFire = false;
            IsLeftViewOwnItemsSelectionChangeFire = false;

            IsLeftViewVisible = leftSide.IsLeftSideVisible();
            NavigationTypeBtnState = leftSide.LeftSideRestrictionType;

            LeftListSelectedItems.Clear();
            List<int> restrictedValues = leftSide.LeftSideRestrictionValues;
            if (leftSideItems != null)
            {
                foreach (RTListLeftSideItem rtItem in leftSideItems)
                {
                    if (rtItem.NavigationUrl != null)
                    {
                        //normal or subgenre mode
                        if (restrictedValues.Contains(rtItem.ItemID))
                        {
                            LeftListSelectedItems.Add(rtItem);
                        }
                    }
                }
            }

            //check own items
            LeftSideOwnSelectedItems.Clear();
            // Own-item restriction values arrive as strings and are parsed with int.Parse, so a
            // non-numeric value throws FormatException.
            restrictedValues = leftSide.LeftSideOwnItemsValue.Select(p => int.Parse(p)).ToList();
            if (leftSideOwnItems != null)
            {
                foreach (RTListLeftSideItem rtItem in leftSideOwnItems)
                {
                    if (rtItem.NavigationUrl != null)
                    {
                        //normal or subgenre mode
                        if (restrictedValues.Contains(rtItem.ItemID))
                        {
                            LeftSideOwnSelectedItems.Add(rtItem);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Joins the IDs of the selected own items that have a NavigationUrl; for example IDs 3 and
        /// 7 build ",3,7", which trims to "3,7". No matching items give "".
        /// </summary>
        public string GetLeftSideOwnSelectedItems()
        {
            string ret = "";
            foreach (RTListLeftSideItem item in LeftSideOwnSelectedItems)
            {
                if (!string.IsNullOrEmpty(item.NavigationUrl))
                {
                    ret += "," + item.ItemID;
                }
            }
            ret = ret.Trim(new char[] { ',' });
            if (string.IsNullOrEmpty(ret)) ret = "";

            return ret;

        }

        /// <summary>
        /// Same joining rule as GetLeftSideOwnSelectedItems, applied to LeftListSelectedItems.
        /// </summary>
        public string GetLeftSelectedItemsValues()
        {
            string ret = "";
            foreach (RTListLeftSideItem item in LeftListSelectedItems)
            {
                if (!string.IsNullOrEmpty(item.NavigationUrl))
                {
                    ret += "," + item.ItemID;
                }
            }
            ret = ret.Trim(new char[] { ',' });
            if (string.IsNullOrEmpty(ret)) ret = "";

            return ret;
        }


        #region SINGLE STATION VIEW


        /// <summary>
        /// Update main station after adding to favorites
        /// </summary>
        /// <param name="newItem"></param>
        public void ReplaceSingleStation(RTListServerItem newItem)
        {
            // Has effect only in the single-station view; the old main station must exist, because
            // its ViewPath is copied to the new item.
            if (IsSingleStationViewVisible)
            {
                using (new ScopedTraceNET("RTListDataContext.ReplaceSingleStation"))
                {
                    bool remove = RemoveCurrentSelectionFromList;
                    RemoveCurrentSelectionFromList = false;

                    //keep old path
                    newItem.ViewPath = CurrentSingleStation.MainStation.ViewPath;
                    // The new item has already taken over the old ViewPath at this point, so the
                    // view position is carried over.
                    CurrentSingleStation.MainStation = newItem;

                    // Social links are looked up again for the new stream. Artist links are
                    // cleared when there is no ArtistUID, so links of a previous artist do not
                    // remain.
                    var antFBStation = StaticInfoAPI.GetStreamTwitterAndFacebook(newItem.StreamItem.StreamUID);
                    CurrentSingleStation.TwitterStationUrl = antFBStation.Key;
                    CurrentSingleStation.FacebookStationUrl = antFBStation.Value;
                    if (!string.IsNullOrEmpty(newItem.ArtistUID))
                    {
                        var antFBArtist = StaticInfoAPI.GetArtistTwitterAndFacebook(newItem.ArtistUID);
                        CurrentSingleStation.TwitterArtistUrl = antFBArtist.Key;
                        CurrentSingleStation.FacebookArtistUrl = antFBArtist.Value;
                    }
                    else
                    {
                        CurrentSingleStation.TwitterArtistUrl = null;
                        CurrentSingleStation.FacebookArtistUrl = null;
                    }

                    //inside? 
                    ReplaceRTListItemOnList(newItem, CurrentSingleStation.MainStation_AS_LIST);

                    // Restores the flag value saved before the swap.
                    RemoveCurrentSelectionFromList = remove;
                }

            }
        }

        /// <summary>
        /// Finds the old entry by ItemID, not by reference, and puts newItem at the same index with
        /// the old ViewPath. The swap is done as RemoveAt followed by Insert, so listeners see two
        /// changes while DonComputeItemsSize is true. Returns the old entry, or null when none
        /// matched.
        /// </summary>
        private RTListItem ReplaceRTListItemOnList(RTListItem newItem, ObservableCollection<object> list)
        {
            RTListItem oldItm = list.OfType<RTListItem>().FirstOrDefault(itm => itm.ItemID == newItem.ItemID);
            if (oldItm != null)
            {
                if (SelectedItemsForCurrentList.Contains(oldItm))
                {
                    ThisItemShouldBeAddedToSelectedItemsOfCurrentList = newItem;
                }
                DonComputeItemsSize = true;
                int oldIndex = list.IndexOf(oldItm);//> -1 
                if (oldIndex != -1)
                {
                    newItem.ViewPath = oldItm.ViewPath;
                    list.RemoveAt(oldIndex);
                    list.Insert(oldIndex, newItem);
                }
                DonComputeItemsSize = false;
                ThisItemShouldBeAddedToSelectedItemsOfCurrentList = null;
            }
            return oldItm;
        }

        /// <summary>
        /// Same swap for a typed list. Here the selection check also matches by ItemID, and
        /// DonComputeItemsSize is toggled even when no entry matches and the list stays unchanged.
        /// </summary>
        private void ReplaceRTListItemOnList(RTListItem newItem, ObservableCollection<RTListItem> list)
        {
            DonComputeItemsSize = true;
            int oldIndex = -1;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].ItemID == newItem.ItemID)
                {
                    oldIndex = i;
                    break;
                }
            }

            if (SelectedItemsForCurrentList.Find(s => s.ItemID == newItem.ItemID) != null)
            {
                ThisItemShouldBeAddedToSelectedItemsOfCurrentList = newItem;
            }

            if (oldIndex != -1)
            {
                newItem.ViewPath = list[oldIndex].ViewPath;
                list.RemoveAt(oldIndex);
                list.Insert(oldIndex, newItem);
            }

            DonComputeItemsSize = false;
            ThisItemShouldBeAddedToSelectedItemsOfCurrentList = null;
        }

        /// <summary>
        /// True only inside the in-place swaps of ReplaceRTListItemOnList.
        /// </summary>
        public bool DonComputeItemsSize { get; set; }

        /// <summary>
        /// Update RTListServerItem from main window list.
        /// </summary>
        /// <param name="newItem"></param>
        public void ReplaceNormalViewListElement(object obj)
        {
            // Ignored while the single-station view is shown; obj must be an RTListItem, because a
            // null newItem fails on its ItemID during the search.
            if (IsSingleStationViewVisible) return;

            using (new ScopedTraceNET("RTListDataContext.ReplaceNormalViewListElement"))
            {
                bool remove = RemoveCurrentSelectionFromList;
                RemoveCurrentSelectionFromList = false;

                RTListItem newItem = obj as RTListItem;

                //inside ?
                ReplaceRTListItemOnList(newItem, TheList);

                RemoveCurrentSelectionFromList = remove;
            }
        }

        /// <summary>
        /// Update RTListServerItem from Suggestions tab.
        /// </summary>
        /// <param name="newItem"></param>
        public void ReplaceSuggestionsListElement(object obj)
        {
            // Opposite guard: suggestion updates apply only while the single-station view is
            // shown.
            if (!IsSingleStationViewVisible) return;

            using (new ScopedTraceNET("RTListDataContext.ReplaceSuggestionsListElement"))
            {
                bool remove = RemoveCurrentSelectionFromList;
                RemoveCurrentSelectionFromList = false;

                RTListItem newItem = obj as RTListItem;

                ReplaceRTListItemOnList(newItem, CurrentSingleStation.SuggestionsTabList);

                RemoveCurrentSelectionFromList = remove;
            }

        }

        /// <summary>
        /// Update RTListServerItem from Shows & Podcasts tab.
        /// </summary>
        public void ReplaceShowListElement(object obj)
        {
            // Shows and podcasts updates also apply only while the single-station view is shown.
            if (!IsSingleStationViewVisible) return;

            using (new ScopedTraceNET("RTListDataContext.ReplaceSUggestionsListElement"))
            {
                bool remove = RemoveCurrentSelectionFromList;
                RemoveCurrentSelectionFromList = false;

                RTListItem newItem = obj as RTListItem;

                ReplaceRTListItemOnList(newItem, CurrentSingleStation.ShowsTabList);

                RemoveCurrentSelectionFromList = remove;
            }
        }


        /// <summary>
        /// In the single-station view the station model handles ageing; otherwise IncreaseAge is
        /// called on each server item in TheList.
        /// </summary>
        public void UpdateStreamAgeForCurrentView()
        {
            if (IsSingleStationViewVisible && CurrentSingleStation != null)
            {
                CurrentSingleStation.UpdateStreamAge();
            }
            else
            {
                TheList.OfType<RTListServerItem>().ToList().ForEach(itm => { itm.IncreaseAge(); });
            }
        }
        #endregion

        #region ContentStreamManager BIND
        
        /* Each cover could be in but not necessary visible;
         * Return all cover to update;
         */
        public List<RTListServerItem> getAllVisibleServerItemsMatchingUid(string streamUid)
        {
            //in single station view we need to check all RTListServerItems from sugestions and shows&podcats and single station like that matching StreamUid
            if (IsSingleStationViewVisible)
            {
                // In the single-station view, the main station, suggestions and shows lists are
                // all searched by the station model.
                return CurrentSingleStation.getAllVisibleServerItemsMatchingUID(streamUid);
            }
            else
            {
                // Returns every normal-list server item with the given StreamUID, whether or not
                // it is currently on screen.
                return TheList.OfType<RTListServerItem>().Where(i => i.StreamItem.StreamUID == streamUid).ToList();
            }
        }
        #endregion

        /// <summary>
        /// CurrentSelectedServerItem is computed from a plain List that raises no events, so
        /// callers must use this to refresh bindings after the selection changes.
        /// </summary>
        internal void NotifySelectionChange()
        {
            Notify(nameof(CurrentSelectedServerItem));
        }

        bool isSetRecordingJobVisible = true;

        public bool IsSetRecordingJobVisible
        {
            get { return isSetRecordingJobVisible; }
            set
            {
                SetAndNotify(ref isSetRecordingJobVisible, value);
            }
        }

		/// <summary>
		/// In order to keep the selection state we rebuild
		/// the selected items list with the new objects.
		/// 
		/// In the description it tries to keep the selection by calling
		/// RemoveCurrentSelectionFromList when LoadList is called by refresh
		/// - but it does not work in all cases.
		/// 
		/// With this solution the RemoveCurrentSelectionFromList and
		/// ThisItemShouldBeAddedToSelectedItemsOfCurrentList are no longer
		/// needed (for ant radio from FFLeft)
		/// </summary>
		/// <param name="list"></param>
		private void RebuildSelectedItemsListOnLoadList(List<RTListItem> list)
        {
            // Each server item in the new list replaces the selected entry with the same
            // StreamUID, but only if the new stream is valid; other items replace an equal entry
            // found by IndexOf. Selected entries with no counterpart in the new list stay as they
            // are.
            list.ForEach(itm =>
            {
                if (itm is RTListServerItem)
                {
                    var index = SelectedItemsForCurrentList
                        .FindIndex(x => x is RTListServerItem && (x as RTListServerItem).StreamItem.StreamUID == (itm as RTListServerItem).StreamItem.StreamUID);
                    if (index >= 0 && (itm as RTListServerItem).IsValidStream)
                    {
                        SelectedItemsForCurrentList[index] = itm as RTListServerItem;
                    }
                }
                else
                {
                    int index = SelectedItemsForCurrentList.IndexOf(itm);
                    if (index >= 0)
                    {
                        SelectedItemsForCurrentList[index] = itm;
                    }
                }
            }
            );

        }

        public void LoadHistorySingleView(List<object> data, bool isRefres)
        {
            CurrentSingleStation.LoadHistorySongs(data, isRefres);
        }

        /// <summary>
        /// A navigation or an empty result drops the selected entries that belong to the current
        /// shows list before it is replaced. A refresh rebuilds the selection only while that list
        /// is active. Loading is then delegated in either case.
        /// </summary>
        public void LoadShowsAndPodcastsForSingleView(List<object> data, bool isRefres)
        {
            if (!isRefres || data == null)
            {
                if (CurrentSingleStation.ShowsTabList != null)
                {
                    SelectedItemsForCurrentList.RemoveAll(itm => CurrentSingleStation.ShowsTabList.Contains(itm));
                }
            }
            else
            {
                if (isRefres && CurrentActiveList == eCurrentActiveList.singleView_RadioAndPoscastsStations)
                {
                    RebuildSelectedItemsListOnLoadList(data.OfType<RTListItem>().ToList());
                }
            }
            CurrentSingleStation.LoadShowsAndPodcasts(data, isRefres);
        }

        /// <summary>
        /// Same selection handling as LoadShowsAndPodcastsForSingleView, applied to the suggestions
        /// list.
        /// </summary>
        public void LoadSuggestionForSingleView(List<object> data, bool isRefres)
        {
            if (!isRefres || data == null)
            {
                if (CurrentSingleStation.SuggestionsTabList != null)
                {
                    SelectedItemsForCurrentList.RemoveAll(itm => CurrentSingleStation.SuggestionsTabList.Contains(itm));
                }
            }
            else
            {
                if (isRefres && CurrentActiveList == eCurrentActiveList.singleView_SuggestionList)
                {
                    RebuildSelectedItemsListOnLoadList(data.OfType<RTListItem>().ToList());
                }
            }
            CurrentSingleStation.LoadSuggestion(data, isRefres);
        }


        /// <summary>
        /// Pushes the display data to every server item whose StreamUID matches; a null sequence is
        /// ignored.
        /// </summary>
        public static void SetDisplayItem(Radio_LivingItemDisplayData radioLivingItem, IEnumerable<object> items)
        {
            if (items == null) return;

            items.OfType<RTListServerItem>().ToList().ForEach(item =>
            {
                if (item.StreamItem.StreamUID == radioLivingItem.RadioStreamItem.StreamUID)
                {
                    item.setLivingItemDisplayData(radioLivingItem);
                }
            });
        }

        /// <summary>
        /// Objects of any other type are ignored. Matching data updates both the station model and
        /// TheList, whichever view is visible.
        /// </summary>
        public void SetDisplayItem(object o)
        {
            Radio_LivingItemDisplayData radioLivingItem = o as Radio_LivingItemDisplayData;
            if (radioLivingItem != null)
            {
                if (CurrentSingleStation != null)
                {
                    CurrentSingleStation.SetNewLivingItem(radioLivingItem);
                }

                SetDisplayItem(radioLivingItem, TheList);
            }
        }

        #endregion
    }
}
