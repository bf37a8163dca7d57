/*
 * Holds one wishlist's top-level wish rows as loaded from the server and flattens them, with the
 * children of expanded rows, into the list the view shows. refreshWishesView clears the tree,
 * fetches the wishes and passes them to onWishesFromServer. That method records the revision, adds
 * groups before data so result tracks can find their parent rows, and then replays buffered events
 * of that revision. Server list events go through WishesAPIMessageEventsHandler, and each change
 * recounts the rows, rebuilds the visible list and reports added or removed rows. The class also
 * handles the clipboard, starting and stopping fulfillment, and the critical-operations hooks.
 * WishInformation is a singleton that keeps a per-type snapshot of the wish tab's rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using jData;
using jData.wishlist;
using jData.events;
using jData.events.List;
using jData.fulfillment;
using log4net;

using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using ManagedInterfaces;
using ManagedConfig;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Wishlist;
using Dialog_API;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using TaskDialogInterop;
using MM_DialogDataModels = BaseWindows.MediaManagement.DialogData_Models;

namespace IxroVex
{
    /// <summary>
    /// Interface for the section of the business logic that can be controlled in the parent's view section (AutoMusicTabDataModel or SearchTabDataModel).
    /// </summary>
    public partial class WishesVisualTreeDataModel : BindableObject, ICODisturberManaged {

        /// <summary>
        /// When false, getWishes receives true as its first argument. When true, added and removed
        /// rows are also reported to CurrentWishlistChangesNotifier and WishInformation.
        /// </summary>
        public bool IsInWishTab { get; private set; }
        private bool isUpdatingVisibleItems;

        ICOMediatorManaged coMediatorManaged = null;
        /// <summary>
        /// Set by startWishlistFulfilling and cleared by stopCurrentWishlistFulfilling;
        /// isDisturbing returns this value.
        /// </summary>
        bool isWishlistFulfillingStarted = false;
        /// <summary>
        /// Top-level rows only; result tracks are kept in each row's Tracks and reach the view
        /// through UpdateVisibleItems.
        /// </summary>
        List<WishItem> parentItemsFromServer = new List<WishItem>();

        private ILog logger = LogManager.GetLogger("SearchAndWishes");
        /// <summary>
        /// Sent as the displayed user while own tracks are shown, and with every fulfillment and
        /// track refresh request.
        /// </summary>
        public string MyClientUID = String.Empty;
        private Action<bool, MediaTypes?> refreshViewAction = null;
        private IFeaturesValidator featuresValidator = null;

        /// <summary>
        /// Constructor with tools.
        /// </summary>
        public WishesVisualTreeDataModel(bool isInWishTab)
        {
            this.IsInWishTab = isInWishTab;
            this.Command_UpdateTracks = new RelayCommand(this.onUpdateOwnTracksClicked);
            this.Command_ToggleOwnTracks = new RelayCommand(this.onToggleOwnTracksClicked);
        }

        /// <summary>
        /// Registers this object as a disturber, so the mediator can query isDisturbing and call
        /// onCOInitiated.
        /// </summary>
        public void SetCriticalOperationsMediator(ICOMediatorManaged coMediatorManaged) {
            this.coMediatorManaged = coMediatorManaged;

            if (coMediatorManaged != null) {
                coMediatorManaged.SetDisturber(this);
                coMediatorManaged.RegisterDisturber();
            }
        }

        public void setParentActions(Action<bool, MediaTypes?> refreshViewAction, IFeaturesValidator fv) {
            this.refreshViewAction = refreshViewAction;
            featuresValidator = fv;
        }

        /// <summary>
        /// The tree is cleared before fetching, so the result replaces the rows instead of adding
        /// to them; a null result leaves the tree empty. A given media type overrides the current
        /// fulfillment job's type for this fetch only.
        /// </summary>
        public void refreshWishesView(bool enableErrorMessageBox, MediaTypes? differentMediaType) {
            using (new ScopedTraceNET("WishesVisualTreeDataModel.refreshWishesView"))
            {
                this.clearWishesTree();

                if (this.ParentWishlist != null) {
                    // An empty user id is sent unless own tracks are being displayed.
                    String displayedUserId = WishInformation.Instance.IsDisplayingOwnTracks ? MyClientUID : string.Empty;
                    WishesResultSet ret = IxroVex.TormeraServerAPI.WishlistAPI.getWishes(!IsInWishTab, this.ParentWishlist.WishlistUID, displayedUserId, enableErrorMessageBox, WishesViewData.Instance.CurrentSortMethod, differentMediaType ?? this.ParentWishlist.CurrentFulfillmentJob.FulfillmentMediaType);

                    if (ret != null) {
                        this.onWishesFromServer(ret.revision, ret.groups, ret.data);
                    }
                }
            }
        }

        private IEnumerable<WishItem> getAllWishes()
        {
            return this.parentItemsFromServer;
        }
        private int getWishedItemsCount() {
            return this.parentItemsFromServer.Count;
        }

        /// <summary>
        /// Rebuilt as a new collection on every update rather than edited in place.
        /// </summary>
        ObservableCollection<WishItem> visibleItems = new ObservableCollection<WishItem>();
        public ObservableCollection<WishItem> VisibleItems {
            get { return visibleItems; }
            protected set { SetAndNotify(ref visibleItems, value, "VisibleItems"); }
        }

        /// <param name="wishesUids">List of strings in format albumUID</param>
        public bool addValidWishItems(List<String> wishesUids)
        {
            // The limit applies only in the recorder view. For example, 2 existing rows plus 2 new
            // UIDs gives 4, which is more than 3, so the buy dialog opens and nothing is sent.
            if (3 < wishesUids.Count + this.getWishedItemsCount()) {
                if (TormeraInfo.Instance.IsTormeraMusicRecorderView) {
                    DialogAPI.Instance.openBuyNowDialog(true);
                    return false;
                }
            }

            // The boolean result of the server call is passed straight back.
            return IxroVex.TormeraServerAPI.WishlistAPI.addWishes(this.ParentWishlist.WishlistUID, wishesUids);
        }

        public void addWishes(List<BaseWish> wishes)
        {
            WishesAndSearchBusinessLogicBase.obtainValidWishUIDs(wishes);
            if (wishes != null && wishes.Count > 0)
            {
                // Nothing is sent unless a parent wishlist exists and allows server requests.
                if (this.ParentWishlist?.AreServerRequestsAllowed ?? false)
                {
                    this.addValidWishItems(WishesAndSearchBusinessLogicBase.obtainValidWishUIDs(wishes));
                }
            }
        }

        /// <summary>
        /// Only the server is asked here; local rows go away later, when a DeleteItems event
        /// reaches removeWishItemsByListItemId.
        /// </summary>
        public void removeWishItemsFromCurrentWishlist(IEnumerable<WishItem> wishItems) {
            if (this.ParentWishlist?.AreServerRequestsAllowed ?? false)
                TormeraServerAPI.WishlistAPI.removeWishes(this.ParentWishlist.WishlistUID, wishItems.Select(wish => wish.WishUID).ToList());
        }

        public void removeAllWishItemsFromCurrentWishlist() {
            // Only top-level rows are listed, so their child tracks are not sent separately.
            removeWishItemsFromCurrentWishlist(this.getAllWishes());
        }

        /// <summary>
        /// cut/copy/paste for WishVisualTree
        /// </summary>
        /* remark: for Clipboard-memory sharing among views, an upper-level had to implement it instead of the WishesAndSearchBusinessLogicBase,
         * because SearchTabDataModel and AutoMusicTabDataModel cannot inherit the same super-model.
         * PPQ is still utilized.
         */
        IEnumerable<BaseWish> clipboard = new List<BaseWish>();
        public IEnumerable<BaseWish> Clipboard {
            get { return clipboard; }
            // Also notifies IsClipboardHoldingData, because that value is derived from the
            // clipboard.
            set { SetAndNotify(ref clipboard, value, "Clipboard", "IsClipboardHoldingData"); }
        }

        public bool IsClipboardHoldingData {
            get => this.Clipboard.Any();
        }

        public void copyToClipboard(IEnumerable<WishItem> wishItems) {
            // Rows that convert to null are dropped; ToList takes a snapshot, so later changes to
            // the tree do not alter the clipboard.
            this.Clipboard = wishItems.Select(w => w.convert2BaseWish()).Where(w => w != null).ToList();
        }

        public void cutToClipboard(IEnumerable<WishItem> wishItems) {
            // The copy is taken before removal is requested, while the rows are still intact.
            this.copyToClipboard(wishItems);
            this.removeWishItemsFromCurrentWishlist(wishItems);
        }

        public void pasteFromClipboard() {
            // Pasting goes through addWishes, so the same permission check and count limit apply.
            this.addWishes(this.Clipboard.ToList());
        }

        public void switchExpandedState(WishItem item)
        {
            // Only artist rows, and album rows that have children, can toggle; other rows are left
            // alone.
            if(item != null &&
                (item.IsArtistWish ||
                (item.IsAlbumWish && item.hasChildren())
                ))
            {
                item.IsExpanded = !item.IsExpanded;
                // The rebuild is queued on the dispatcher at Input priority rather than run
                // inline.
                UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(()=>{
                    this.UpdateVisibleItems();
                }));
            }
        }

        MediaTypes selectedMediaType = MediaTypes.Audio;

        public MediaTypes SelectedMediaType {
            get { return selectedMediaType; }
            set {
                // The view is fetched again for the new type only when SetAndNotify reports a
                // change.
                if (SetAndNotify(ref selectedMediaType, value, "SelectedMediaType")) {
                    this.refreshWishesView(enableErrorMessageBox: true, differentMediaType: value);
                }
            }
        }

        /// <summary>
        /// Writes the field directly and notifies, bypassing the setter, so a server-side change
        /// does not start another fetch.
        /// </summary>
        private void onMediaTypeUpdatedFromServer(MediaTypes newMediaType) {
            if (this.selectedMediaType != newMediaType) {
                this.selectedMediaType = newMediaType;
                this.Notify("SelectedMediaType");
            }
        }

        private void onUpdateOwnTracksClicked() {
            if(this.ParentWishlist != null)
            {
                IxroVex.TormeraServerAPI.WishlistAPI.refreshResultingTracks(this.ParentWishlist.WishlistUID, this.MyClientUID);
            }
        }

        /// <summary>
        /// Holds the IsFulfilling value seen on the previous call; setParentWishlist resets it.
        /// </summary>
        bool currentFulfillingInProgress = false;

        /// <summary>
        /// A delayed track refresh is scheduled only when fulfillment goes from running to stopped.
        /// For example, previous true and now false schedules one refresh; the field then becomes
        /// false, so the next call schedules nothing.
        /// </summary>
        public void launchDelayedUpdateOwnTracksIfCurrentFulfillingStopped() {
            bool streamUrlsShouldBeAvailable = this.ParentWishlist?.IsFulfilling ?? false;

            if (this.currentFulfillingInProgress && !streamUrlsShouldBeAvailable) {
                // The stream urls are not yet available.
                IxroVex.Utils.DelayHelper.Delay(3.0, this.onUpdateOwnTracksClicked);
            }

            this.currentFulfillingInProgress = streamUrlsShouldBeAvailable;
        }

        private void onToggleOwnTracksClicked()
        {
            // The value is stored in the config through WishInformation, and then the view is
            // fetched again with the new user filter.
            WishInformation.Instance.IsDisplayingOwnTracks = !WishInformation.Instance.IsDisplayingOwnTracks;
            this.refreshWishesView(enableErrorMessageBox: true, differentMediaType: null);
        }

        public bool IsUpdatingVisibleItems {
            get { return this.isUpdatingVisibleItems; }
            private set { SetAndNotify(ref this.isUpdatingVisibleItems, value, "IsUpdatingVisibleItems"); }
        }

        public void UpdateVisibleItems() {
            // Stays true while the flat list is being rebuilt, so bindings can see the rebuild.
            this.IsUpdatingVisibleItems = true;

            ObservableCollection<WishItem> newItems = new ObservableCollection<WishItem>();
            foreach(WishItem currentItem in this.parentItemsFromServer)
            {
                newItems.Add(currentItem);

                // Children are added only under expanded rows, right after their parent, which
                // keeps the tree order in the flat list.
                if (currentItem.IsExpanded) {
                    int validTrackCount = 0;
                    foreach (WishItem childItem in currentItem.Tracks) {
                        if (this.ShouldChildBeVisible(child: childItem, parent: currentItem)) {
                            newItems.Add(childItem);
                            validTrackCount++;
                        }
                    }

                    // this is currently only needed for the hidden feature that display computer audio tracks too:
                    // -> no results for V2 tab currently expected
                    if (validTrackCount == 0) {
                        if (currentItem is Artist_WishItemDataModel) {
                            WishItem child_empty = new Child_ArtistEmptyTrackItemDataModel();
                            newItems.Add(child_empty);
                        }
                        else {
                            currentItem.IsExpanded = false;
                        }
                    }
                }
            }

            // Assigning a new collection raises a single change notification instead of one per
            // row.
            this.VisibleItems = newItems;
            this.HasWishItems = 0 < newItems.Count;

            this.IsUpdatingVisibleItems = false;
        }

        /// <summary>
        /// Only track parents hide their children; album parents and any other parent show them.
        /// </summary>
        bool ShouldChildBeVisible(WishItem child, WishItem parent) {
            if (parent is Album_WishItemDataModel) {
                return true;
            }
            else if (parent is Track_WishItemDataModel) {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// New rows go right after the row whose list item id equals the predecessor; with no
        /// predecessor, or one that is not found, they go to the front. For example, with [A(5),
        /// B(7)] and predecessor 5, the new rows land between A and B.
        /// </summary>
        public void addItemsSorted(IEnumerable<WishItem> itemsList, int? predecessorItemId)
        {
            if(predecessorItemId != null)
            {
                int predecessorIdx = parentItemsFromServer.IndexOf(
                        parentItemsFromServer.FirstOrDefault(item => item.ServerListItemId == predecessorItemId));

                // IndexOf returns -1 when FirstOrDefault found nothing, and that case falls
                // through to the front.
                if(predecessorIdx >= 0 && predecessorIdx < parentItemsFromServer.Count)
                {
                    parentItemsFromServer.InsertRange(predecessorIdx + 1, itemsList);
                }
                else
                {
                    parentItemsFromServer.InsertRange(0, itemsList);
                }
            }
            else
            {
                parentItemsFromServer.InsertRange(0, itemsList);
            }

            // New rows take the state most recently given to setWishlistState, so they match the
            // rows already present.
            foreach(WishItem item in itemsList) {
                item.updateParentWishlistState(this.wishlistState);
            }
        }

        /// <summary>
        /// Each server object becomes a row by its type, and other types are ignored. Result tracks
        /// are attached to an existing row whose list item id equals their groupID; if no such row
        /// exists they are dropped. The result lists new top-level rows first and attached tracks
        /// after them.
        /// </summary>
        public List<WishItem> addWishItemsFromServer(IList items, int? predecessorItemId)
        {
            List<WishItem> addedItemsList = new List<WishItem>();
            List<WishItem> addedTracksList = new List<WishItem>();

            if (items != null)
            {
                bool hasChanges = false;
                bool visibilityChange = false;

                foreach (object itemData in items)
                {
                    WishItem item = null;

                    if (itemData is jData.wishlist.Artist)
                    {
                        item = new Artist_WishItemDataModel(itemData as jData.wishlist.Artist);
                    }
                    else if (itemData is jData.wishlist.Album)
                    {
                        item = new Album_WishItemDataModel(itemData as jData.wishlist.Album);
                    }
                    else if (itemData is jData.wishlist.Compilation)
                    {
                        // Compilations share the album row model.
                        item = new Album_WishItemDataModel(itemData as jData.wishlist.Compilation);
                    }
                    else if (itemData is jData.wishlist.Track)
                    {
                        item = new Track_WishItemDataModel(itemData as jData.wishlist.Track);
                    }
                    else if (itemData is jData.wishlist.ResultingTrack)
                    {
                        var trackInfo = itemData as jData.wishlist.ResultingTrack;
                        WishItem albumItem = parentItemsFromServer.FirstOrDefault(
                            internalItem => internalItem.ServerListItemId == trackInfo.groupID);

                        if (albumItem != null)
                        {
                            WishItem childItem = new ResultingTrackItem(trackInfo, albumItem.IsCompilationAlbum, albumItem.IsAlbumWish);
                            albumItem.AddWishItemChild(childItem);
                            addedTracksList.Add(childItem);
                            hasChanges = true;

                            // A track attached to a collapsed parent changes nothing on screen, so
                            // no rebuild is requested for it.
                            if (albumItem.IsExpanded) {
                                visibilityChange = true;
                            }
                        }
                    }

                    if (item != null)
                    {
                        addedItemsList.Add(item);
                        item.setParentWishesView(this);
                    }
                }

                // New top-level rows always need both a recount and a visible rebuild.
                if (addedItemsList.Count > 0)
                {
                    addItemsSorted(addedItemsList, predecessorItemId);
                    hasChanges = true;
                    visibilityChange = true;
                }

                if (hasChanges) {
                    updateArtistsAlbumsTracksCounters();
                }

                if (visibilityChange) {
                    UpdateVisibleItems();
                }
            }

            // Outside the null check, so a null list yields an empty result.
            addedItemsList.AddRange(addedTracksList);

            return addedItemsList;
        }

        public IEnumerable<WishItem> removeWishItemsByListItemId(List<int> idList)
        {
            var removed = new List<WishItem>();

            // Loops over a copy because matching rows are removed from the list inside the loop;
            // removed children are collected into the same result.
            foreach(WishItem wish in parentItemsFromServer.ToList())
            {
                wish.removeChildItemsByListItemId(removed, idList);

                if (idList.Contains(wish.ServerListItemId))
                {
                    parentItemsFromServer.Remove(wish);
                    removed.Add(wish);
                }
            }

            // The view is rebuilt and the rows recounted only when something was actually removed.
            if(removed.Count > 0)
            {
                this.onItemsRemoved();
            }

            return removed;
        }

        private void clearWishesTree() {
            List<WishItem> removedItems = null;

            if (parentItemsFromServer.Count > 0) {
                // Top-level rows and their tracks are gathered before the list is cleared, so the
                // removal report covers every row.
                removedItems = parentItemsFromServer.ToList();

                foreach (WishItem parent in parentItemsFromServer.ToList()) {
                    removedItems.AddRange(parent.Tracks);
                }

                parentItemsFromServer.Clear();
                this.onItemsRemoved();
            }

            // With an already empty tree, null is passed, and onWishesRemoved ignores it.
            this.onWishesRemoved(removedItems);
        }

        private void onItemsRemoved()
        {

            UpdateVisibleItems();
            this.updateArtistsAlbumsTracksCounters();
        }

        bool hasWishItems = false;

        public bool HasWishItems {
            get { return hasWishItems; }
            set { SetAndNotify(ref hasWishItems, value, "HasWishItems"); }
        }

        public bool isAtLeastOneArtistWish()
        {
            return parentItemsFromServer.FirstOrDefault(item => item is Artist_WishItemDataModel) != null;
        }

        /// <summary>
        /// Kept so that rows added later also receive the current state in addItemsSorted.
        /// </summary>
        WishlistState wishlistState = WishlistState.Idle;

        public void setWishlistState(WishlistState newState) {
            this.wishlistState = newState;

            foreach (WishItem item in parentItemsFromServer) {
                item.updateParentWishlistState(newState);
            }
        }

        public void onWishlistUpdated(WishlistItem wishlistItem) {
            // Reference comparison: updates for any other wishlist are ignored.
            if (wishlistItem == this.ParentWishlist) {
                this.setWishlistState(this.ParentWishlist.FulfillingState);
                this.onMediaTypeUpdatedFromServer(this.ParentWishlist.CurrentFulfillmentJob.FulfillmentMediaType);
            }
        }

        /// <summary>
        /// Starts at one per counter until the first recount replaces it.
        /// </summary>
        WishesCounters artistsAlbumsTracksCounters = new WishesCounters(1, 1, 1, 1);

        public WishesCounters ArtistsAlbumsTracksCounters {
            get { return artistsAlbumsTracksCounters; }
            protected set { SetAndNotify(ref artistsAlbumsTracksCounters, value, "ArtistsAlbumsTracksCounters"); }
        }

        /// <summary>
        /// Counts top-level rows by type and adds up the tracks under albums. For example, 1 artist
        /// and 2 albums with 3 and 5 tracks give artists 1, albums 2, album tracks 8 and tracks 0.
        /// </summary>
        private void updateArtistsAlbumsTracksCounters()
        {
            WishesCounters values = new WishesCounters();

            foreach (WishItem item in parentItemsFromServer)
            {
                if (item is Artist_WishItemDataModel)
                {
                    values.artistsCount++;
                }
                else if (item is Album_WishItemDataModel)
                {
                    values.albumsCount++;
                    values.albumTracksCount += item.Tracks.Count;
                }
                else if (item is Track_WishItemDataModel)
                {
                    values.tracksCount++;
                }
            }

            ArtistsAlbumsTracksCounters = values;
        }

        private Boolean updateWishItems(ListItem serverItem)
        {
            foreach (var wish in parentItemsFromServer)
            {
                // Stops at the first row that finds and updates the item, so the search never goes
                // past the first match.
                if (wish.findAndUpdateItem(serverItem))
                    return true;
            }

            return false;
        }

        private void onWishesReplacedEvent(List<CommonDataListItem> items)
        {
            if (items != null)
            {
                // Only ListItem entries are handled; items that are not found are logged and
                // skipped.
                foreach (ListItem listItem in items.OfType<ListItem>())
                    if (!updateWishItems(listItem))
                    {
                        logger.Error(String.Format("Replace event: cannot find&update item with id={0}", listItem.itemID));
                    }
            }
        }

        WishlistItem parentWishlist = null;

        public WishlistItem ParentWishlist {
            get { return parentWishlist; }
            private set { SetAndNotify(ref parentWishlist, value, "ParentWishlist"); }
        }

        public bool setParentWishlist(WishlistItem value)
        {
            // Returns true only when the wishlist actually changes. The view is not fetched here.
            if (ParentWishlist != value)
            {
                // set in the ListBoxItem wrapper the colors only to deselect.
                if (ParentWishlist != null)
                {
                    // The previous wishlist is deselected before the new one is stored.
                    ParentWishlist.IsWishlistItemSelected = false;
                }

                ParentWishlist = value;
                // Reset so the transition check in
                // launchDelayedUpdateOwnTracksIfCurrentFulfillingStopped does not carry over from
                // the previous wishlist.
                currentFulfillingInProgress = false;
                return true;
            }

            return false;
        }

        private void updateWishesCounters()
        {
            if (this.IsInWishTab) {
                // Only the wish tab updates the shared snapshot in WishInformation.
                WishInformation.Instance.updateAllWishes(this.getAllWishes());
            }

            if(this.ParentWishlist != null)
            {
                this.ParentWishlist.HasAtLeastOneArtistWish = this.isAtLeastOneArtistWish();
            }
        }

        public bool isCurrentMediaTypeVideo() {
            // With no parent wishlist the result is true, because comparing the lifted null with
            // Audio is true.
            return this.ParentWishlist?.CurrentFulfillmentJob.FulfillmentMediaType != MediaTypes.Audio;
        }

/// <summary>
/// Stays -1 until the first load. Events with the same revision are applied, newer ones are
/// buffered in the list below, and older ones are dropped.
/// </summary>
int currentRevision = -1;
List<ListAPIEventBase> wishesEventsList = new List<ListAPIEventBase>();

        /* MOTIVATION:
         * There can be the case that we receive events which do not correspond toe the initial wish list's revision.
         * Probably the handler of the event from server are called earlier than the wish data from the server are transferred.
         * 
         * So, at such cases we store past events until we receive the initial wishlist data to consider the events
         * as intended or erroneous.
         * 
        */

        public void WishesAPIMessageEventsHandler(TormeraAPIEventBase tormeraEvent) {
            ListAPIEventBase wishEvent = tormeraEvent as ListAPIEventBase;

            if (wishEvent != null) {
                // Events are applied through the UI dispatcher, and the buffer is locked because
                // this handler and the replay in onWishesFromServer both use it.
                if (wishEvent.revision == currentRevision) {
                    UIDispatcher.BeginInvoke(new Action(() => this.handleWishEvent(wishEvent)));
                }
                else if (wishEvent.revision > currentRevision) {
                    lock(wishesEventsList) {
                        wishesEventsList.Add(wishEvent);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one wish list event on the UI thread: replace updates rows, insert adds them after
        /// the predecessor, delete removes them by list item id, refresh reloads the whole view.
        /// </summary>
        private void handleWishEvent(ListAPIEventBase wishEvent)
        {
            if (wishEvent is ReplaceItems)
            {
                this.onWishesReplacedEvent((wishEvent as ReplaceItems).data);
            }
            else if (wishEvent is InsertItems)
            {
                InsertItems insertEvent = wishEvent as InsertItems;
                if (insertEvent.data != null)
                    this.onWishesInsertedEvent(this.addWishItemsFromServer(insertEvent.data, insertEvent.predecessorItemID));
            }
            else if (wishEvent is DeleteItems)
            {
                if (wishEvent.itemIds != null)
                    this.onWishesRemoved(this.removeWishItemsByListItemId(wishEvent.itemIds));
            }
            else if (wishEvent is RefreshList)
            {
                this.refreshWishesView(enableErrorMessageBox: false, differentMediaType: null);
            }
        }

        private void onWishesInsertedEvent(IEnumerable<WishItem> addedItemsList)
        {
            if (addedItemsList != null) {
                if (this.IsInWishTab) {
                    CurrentWishlistChangesNotifier.Instance.notifyWishesAdded(addedItemsList);
                }
                
                this.updateWishesCounters();
            }
        }

        private void onWishesRemoved(IEnumerable<WishItem> removedItems)
        {
            if (removedItems != null) {
                if (this.IsInWishTab) {
                    CurrentWishlistChangesNotifier.Instance.notifyWishesRemoved(removedItems);
                }

                this.updateWishesCounters();
            }
        }

        private void onWishesFromServer(int revision, IList groups, IList data)
        {
            // The revision is set before the rows are added, so events that arrive from now on are
            // compared against the loaded revision.
            currentRevision = revision;

            // Groups go first so that result tracks in data can find their parent rows.
            List<WishItem> addedItemsList = this.addWishItemsFromServer(groups, predecessorItemId: null);
            addedItemsList.AddRange(addWishItemsFromServer(data, null));

            this.onWishesInsertedEvent(addedItemsList);

            lock(wishesEventsList)
            {
                // Buffered events of the loaded revision are applied in the order they arrived.
                // Then every event at or below that revision is dropped and newer ones are kept.
                // For example, after loading revision 4 with 4 and 5 buffered, 4 is applied and
                // removed, and 5 stays.
                foreach(ListAPIEventBase apiEvent in wishesEventsList.Where(item => item.revision == currentRevision))
                {
                    this.handleWishEvent(apiEvent);
                }

                wishesEventsList.RemoveAll(apiEvent => apiEvent.revision <= currentRevision);
            }
        }

        public ICommand Command_UpdateTracks { get; private set; }
        public ICommand Command_ToggleOwnTracks { get; private set; }

        public void stopCurrentWishlistFulfilling()
        {
            bool continueStopping = true;
            bool finishOngoingRecordingsFirst = false;

            // The user is asked only while the queue holds wish-fulfilling items; otherwise
            // stopping goes ahead at once.
            if (AllActionsActivityStatesHandler.Instance.ppqHasWishFulfillingItems) {
                TaskDialogOptions askUserOptions = TaskDialogOptions.Default;

                askUserOptions.Owner = System.Windows.Application.Current.MainWindow;
                askUserOptions.AllowDialogCancellation = true;

                askUserOptions.MainInstruction = GUIUtils.GetResource("StopFulfillingDialog_MainInstruction") as string;
                askUserOptions.CommonButtons = TaskDialogCommonButtons.Cancel;
                // When the wishlist is stopped with complete ongoing files, only the stop-now
                // command is offered.
                if (this.ParentWishlist.StoppedWithCompleteOnGoingFiles) {
                    askUserOptions.CommandButtons = new string[] { GUIUtils.GetStringResource("StopFulfillingDialog_Button_StopNow") };
                } else {
                    askUserOptions.CommandButtons = new string[] { GUIUtils.GetStringResource("StopFulfillingDialog_Button_StopNow"), GUIUtils.GetStringResource("StopFulfillingDialog_Button_FinishRecordingsFirst") };
                }

                TaskDialogResult retVal = TaskDialog.Show(askUserOptions);

                // Cancel leaves no command result, so the wishlist is not stopped.
                continueStopping = retVal.CommandButtonResult.HasValue;
                if (!this.ParentWishlist.StoppedWithCompleteOnGoingFiles) {
                    // Command index 1 is the second button, finish recordings first.
                    finishOngoingRecordingsFirst = retVal.CommandButtonResult == 1;
                }
            }


            if (continueStopping) {
                this.ParentWishlist.stopWishlistFulfilling(MyClientUID, finishOngoingRecordingsFirst);
                this.isWishlistFulfillingStarted = false;
            }
        }

        /// <summary>
        /// Does nothing unless there is a parent wishlist and the feature is allowed. The job data
        /// is read before any fetch for another media type.
        /// </summary>
        public void startWishlistFulfilling(MediaTypes fulfillmentMediaType, ManagedInterfaces.IFeaturesValidator featuresValidator)
        {
            var parentDataModel = this as AutoMusicTabDataModel;

            if (this.ParentWishlist != null &&
                    featuresValidator.isFeatureAllowed(EnumTormeraFeatures.TormeraMusicRecorder_CreateAutomusicJobAndFulfill_InternetRadio, warnUserIfNotAllowed: true))
            {
                var fulfillmentJobData = WishlistJobSettingsDialogDataModel.getCurrentFulfillmentJobData(parentDataModel);

                this.ParentWishlist.onStartStopFulfillingRequest(false);

                // When the media type changes, the view is first fetched for the new type, and the
                // start request is sent from a background worker after a 1000 ms sleep.
                if (fulfillmentMediaType != this.ParentWishlist.CurrentFulfillmentJob.FulfillmentMediaType)
                {
                    this.refreshWishesView(enableErrorMessageBox: true, differentMediaType: fulfillmentMediaType);

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += (sender, e) => {
                        Thread.Sleep(1000);

                        IxroVex.TormeraServerAPI.WishlistAPI.startFulfilling(fulfillmentJobData, this.ParentWishlist.WishlistUID, this.MyClientUID);
                    };

                    bw.RunWorkerAsync(this.ParentWishlist);
                }
                else {
                    IxroVex.TormeraServerAPI.WishlistAPI.startFulfilling(fulfillmentJobData, this.ParentWishlist.WishlistUID, this.MyClientUID);
                }

                // Set as soon as the request is issued, so isDisturbing reports true from this
                // point.
                this.isWishlistFulfillingStarted = true;
            }
        }

        #region ICODisturberManaged

        /// <summary>
        /// Reports a disturbance for every operation type while fulfillment is started.
        /// </summary>
        public bool isDisturbing(CriticalOperationType coType)
        {
            return this.isWishlistFulfillingStarted;
        }

        public void onCOInitiated(CriticalOperationType coType)
        {
            if (this.isWishlistFulfillingStarted)
            {
                // May show the stop dialog, and the user can cancel it, in which case fulfillment
                // keeps running.
                this.stopCurrentWishlistFulfilling();
            }
        }

        public void onCOFinalized(CriticalOperationType coType) { }

        #endregion

        bool isQuickAddTracksEnabled = false;
        public bool IsQuickAddTracksEnabled {
            get { return this.isQuickAddTracksEnabled; }
            set { SetAndNotify(ref this.isQuickAddTracksEnabled, value, "IsQuickAddTracksEnabled"); }
        }

    }


    /// <summary>
    /// Created once by the static constructor. It keeps the wish tab's top-level rows and their
    /// per-type wish conversions, for lookups from elsewhere.
    /// </summary>
    public class WishInformation : BindableObject
    {
        /// <summary>
        /// Singleton.
        /// </summary>
        public static WishInformation Instance { get; private set; }
        
        /// <summary>
        /// Backed by the config setting, so its value lasts beyond this object; notifies only when
        /// the value changes.
        /// </summary>
        public bool IsDisplayingOwnTracks
        {
            get
            {
                return CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked;
            }

            set
            {
                if (CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked != value)
                {
                    CMusicFinderConfig.Instance.DisplayOwnTracksTooChecked = value;
                    Notify("IsDisplayingOwnTracks");
                }
            }
        }
        
        bool showTextOnFulFillmentStateBtn = true;
        public bool ShowTextOnFulFillmentStateBtn
        {
            get { return this.showTextOnFulFillmentStateBtn; }
            set { SetAndNotify(ref this.showTextOnFulFillmentStateBtn, value, "ShowTextOnFulFillmentStateBtn"); }
        }

        /// <summary>
        /// Each update assigns new lists, so lists handed out earlier keep their old contents.
        /// </summary>
        IList<BaseWish> AllWishedArtists = new List<BaseWish>();
        IList<BaseWish> AllWishedAlbums = new List<BaseWish>();
        IList<BaseWish> AllWishedTracks = new List<BaseWish>();

        public IList<BaseWish> RetrieveWishedArtists()
        {
            return AllWishedArtists;
        }

        public IList<BaseWish> RetrieveWishedAlbums()
        {
            return AllWishedAlbums;
        }

        public IList<BaseWish> RetrieveWishedTracks()
        {
            return AllWishedTracks;
        }

        public IList<BaseWish> RetrieveWishedArtists_and_Albums()
        {
            // Albums come first, followed by artists.
            List<BaseWish> valueList = new List<BaseWish>(AllWishedAlbums);

            valueList.AddRange(AllWishedArtists);

            return valueList;
        }

        List<WishItem> currentWishItems = new List<WishItem>();

        public IList<WishItem> RetrieveAllWishedItems() {
            return this.currentWishItems;
        }

        public void updateAllWishes(IEnumerable<WishItem> wishes)
        {
            // Keeps every row; only artist, track and album rows are converted into the per-type
            // lists below.
            currentWishItems = wishes.ToList();

            List<BaseWish> artists = new List<BaseWish>();
            List<BaseWish> albums = new List<BaseWish>();
            List<BaseWish> tracks = new List<BaseWish>();

            foreach (WishItem item in wishes)
            {

                if (item is Artist_WishItemDataModel)
                {
                    artists.Add(item.convert2BaseWish());
                }
                else if (item is Track_WishItemDataModel)
                {
                    tracks.Add(item.convert2BaseWish());
                }
                else if (item is Album_WishItemDataModel)
                {
                    albums.Add(item.convert2BaseWish());
                }

            }

            // The per-type lists are assigned together after the loop finishes.
            AllWishedArtists = artists;
            AllWishedAlbums = albums;
            AllWishedTracks = tracks;
        }

        static WishInformation()
        {
            Instance = new WishInformation();
        }
    }
}
