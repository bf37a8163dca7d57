/*
 * Abstract display item for one entry in the wishes tree: an artist, album, compilation, wished
 * track or result track, which may own child items in Tracks. Derived classes pass server data to
 * updateWishItemState, which stores local-file and fulfillment counts and then works out the shown
 * WishedItemState. It does so by combining the item's own fulfillment state with the parent
 * wishlist's state, which updateParentWishlistState pushes down the tree. Setters raise change
 * notifications through SetAndNotify and update dependent flags such as icon visibility,
 * fulfilled-count visibility and the file-name summary. The parent view, when set, handles
 * expander toggling and tells updateBestLocalTrackInfo which media type is current.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using jData.wishlist;
using SolneTor;
using System.Collections.ObjectModel;
using BelsaTra.Utils;
using IxroVex.Utils;
using ManagedInterfaces;

namespace IxroVex
{
    public abstract class WishItem : ItemDisplayData
    {
        private static string fileNameFieldFormat = string.Empty;
        static WishItem()
        {
            // Read once for the whole process, with "{0} filenames" as the fallback;
            // LocallyAvailableCount fills it in, for example 3 gives "3 filenames".
            fileNameFieldFormat = GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nFilenames", "{0} filenames");
        }

        /// <summary>
        /// Marks an item that has no server list item; the protected constructor pairs it with a
        /// null WishUID.
        /// </summary>
        protected const int DUMMY_LIST_ITEM_ID = -1;

        /// <summary>
        /// Stays null until setParentWishesView is called; the expander command and
        /// updateBestLocalTrackInfo both handle null.
        /// </summary>
        WishesVisualTreeDataModel parentView = null;

        public void setParentWishesView(WishesVisualTreeDataModel parentView)
        {
            this.parentView = parentView;
        }

        public string WishUID { get; protected set; }

        public int ServerListItemId { get; private set; }

        public WishItemType ItemType { get; }
        public bool IsArtistWish
        {
            get
            {
                return (ItemType == WishItemType.Artist);
            }
        }
        public bool IsAlbumWish
        {
            get
            {
                // Compilations count as album wishes as well as compilation wishes.
                return (ItemType == WishItemType.ArtistAlbum) || (ItemType == WishItemType.Compilation);
            }
        }

        public bool IsResultingTrack
        {
            get
            {
                return (ItemType == WishItemType.ResultTrack);
            }
        }

        public bool IsTrack
        {
            get
            {
                // Covers both tracks wished directly and tracks found as results, so IsPlayable
                // and IsTrackWithDuplicateFiles apply to both.
                return (ItemType == WishItemType.WishedTrack) || (ItemType == WishItemType.ResultTrack);
            }
        }

        public bool IsCompilationAlbum
        {
            get
            {
                return (ItemType == WishItemType.Compilation);
            }
        }

        /// <summary>
        /// True only when there are direct children; deeper levels are not checked.
        /// </summary>
        public bool hasChildren()
        {
            return (Tracks.Count > 0);
        }
        public string WishesListBoxDisplayName { get; protected set; }

        FulfillmentState currentFulfillmentState = null;
        double likelyhood = 0;
        bool useActiveTextColor = false;
        bool showFulfillmentStateIcon = false;
        WishedItemState currentItemState = WishedItemState.Idle;
        bool isCurrentStateIdle = true;
        WishlistState wishlistState = WishlistState.Idle;
        ObservableCollection<WishItem> tracks = new ObservableCollection<WishItem>();
        int availableTracksCount = 0;
        bool isExpanded = false;
        int locallyAvailableCount = 0;
        bool isReviewedTrackVersionExisting = false;
        int currentlyRecordingCount = 0;
        int currentlyFulfilledCount = 0;
        bool hasAtLeastOneNewFile = false;
        bool showCurrentlyFulfilledCount = false;

        public WishItem(WishItemType itemType, string wishUID, int serverListItemId)
        {
            ItemType = itemType;
            WishUID = wishUID;
            ServerListItemId = serverListItemId;

            Command_ToggleExpander = new RelayCommand<WishItem>(onExpanderToggleButtonClick);
        }

        protected WishItem(WishItemType itemType)
            : this(itemType, null, DUMMY_LIST_ITEM_ID)
        {
        }

        /// <summary>
        /// Only track items have a display item of their own; artist, album and other grouping
        /// items return null.
        /// </summary>
        public override SolneTor.ItemDisplayData getDisplayItem()
        {
            return IsTrack ? this : null;
        }

        public override bool IsPlayable
        {
            get
            {
                return IsTrack && (LocallyAvailableCount > 0);
            }
        }

        /// <summary>
        /// Grouping items filter by artist and tracks by title; any other type, such as the
        /// empty-artist dummy track, gets an empty string.
        /// </summary>
        public string PlaylistFilteringValue
        {
            get
            {
                switch (ItemType)
                {
                    case WishItemType.Artist: return Artist;
                    case WishItemType.ArtistAlbum: return Artist;
                    case WishItemType.Compilation: return Artist;
                    case WishItemType.WishedTrack: return Title;  
                    case WishItemType.ResultTrack: return Title;      
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// Null client or fulfillment data counts as zero. The counts and the reviewed-version flag
        /// must be stored before updateStateAppearance runs, because it reads
        /// currentFulfillmentState and isReviewedTrackVersionExisting.
        /// </summary>
        protected void updateWishItemState(ClientState clientState, FulfillmentState fulfillmentState)
        {
            LocallyAvailableCount = clientState?.numLocallyAvailable ?? 0;
            updateIsReviewedTrackVersionExisting(clientState);

            currentFulfillmentState = fulfillmentState;
            CurrentlyRecordingCount = fulfillmentState?.numCurrentlyRecordingInJob ?? 0;
            CurrentlyFulfilledCount = fulfillmentState?.numFulfilledInJob ?? 0;

            updateStateAppearance();
        }

        public double Likelyhood
        {
            get
            {
                return likelyhood;
            }
            set
            {
                SetAndNotify(ref likelyhood, value, nameof(Likelyhood));
            }
        }

        public bool UseActiveTextColor
        {
            get
            {
                return useActiveTextColor;
            }
            private set
            {
                SetAndNotify(ref useActiveTextColor, value, nameof(UseActiveTextColor));
            }
        }

        public bool ShowFulfillmentStateIcon
        {
            get
            {
                return showFulfillmentStateIcon;
            }
            private set
            {
                SetAndNotify(ref showFulfillmentStateIcon, value, nameof(ShowFulfillmentStateIcon));
            }
        }

        public enum WishedItemState
        {
            IdleNotWished,
            Idle,
            Running_Unfinished_Waiting,
            Running_Unfinished_Recording,
            Running_Fulfilled_HasReviewedTrack,
            Running_Fulfilled_LimitReached,
            Running_Exhausted_PartlyFulfilled,
            Running_Exhausted_NothingFound,
            Completed_Unfinished_HasRecordings,
            Completed_Unfinished_NoRecordings,
            Completed_Fulfilled_HasReviewedTrack,
            Completed_Fulfilled_LimitReached,
            Completed_Exhausted_PartlyFulfilled,
            Completed_Exhausted_NothingFound,
        };

        /// <summary>
        /// Enum.IsDefined throws for null or for a value of an unsupported type; such input is
        /// reported as false. An int such as 99 that matches no member is false, and a member name
        /// given as a string, such as "Idle", is true.
        /// </summary>
        public static bool isValidWishedState(object value)
        {
            try
            {
                return System.Enum.IsDefined(typeof(WishedItemState), value);
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        public WishedItemState CurrentItemState
        {
            get
            {
                return currentItemState;
            }
            set
            {
                // The dependent flags are recomputed only when the state really changes.
                // Running_Unfinished_Waiting hides the icon but still shows the fulfilled count,
                // while the two NothingFound states show the icon but hide the count.
                if (SetAndNotify(ref currentItemState, value, nameof(CurrentItemState)))
                {
                    IsCurrentStateIdle = (value == WishedItemState.Idle) || (value == WishedItemState.IdleNotWished);
                    ShowFulfillmentStateIcon = !(value == WishedItemState.Idle || value == WishedItemState.IdleNotWished || value == WishedItemState.Running_Unfinished_Waiting);
                    ShowCurrentlyFulfilledCount = !(value == WishedItemState.Idle ||
                        value == WishedItemState.IdleNotWished ||
                        value == WishedItemState.Running_Exhausted_NothingFound ||
                        value == WishedItemState.Completed_Exhausted_NothingFound);
                }
            }
        }

        public bool IsCurrentStateIdle
        {
            get
            {
                return isCurrentStateIdle;
            }
            set
            {
                SetAndNotify(ref isCurrentStateIdle, value, nameof(IsCurrentStateIdle));
            }
        }

        /// <summary>
        /// Chooses between the running and completed families of states by the wishlist state, then
        /// picks one state by the item's fulfillment state. For example, a Fulfilling wishlist with
        /// FullfillingAwaitingResult and numCurrentlyRecordingInJob = 2 gives
        /// Running_Unfinished_Recording. A Stopped wishlist with the same state and
        /// numFulfilledInJob = 0 gives Completed_Unfinished_NoRecordings. The running branch tests
        /// the recording count, while the completed branch tests the fulfilled count.
        /// </summary>
        protected virtual void updateStateAppearance()
        {
            WishedItemState newState = WishedItemState.Idle;
            if (currentFulfillmentState != null)
            {
                switch (wishlistState)
                {
                    // An Idle wishlist shows Idle whatever the item's own fulfillment state is;
                    // unknown values in either switch also leave Idle.
                    case WishlistState.Idle:
                        break;
                    case WishlistState.Fulfilling:
                    case WishlistState.AwaitingNewWishes:
                    case WishlistState.Stopping:
                        switch (currentFulfillmentState.state)
                        {
                            case FulfillmentState.State.Idle:
                                newState = WishedItemState.Idle;
                                break;
                            case FulfillmentState.State.IdleNotWished:
                                newState = WishedItemState.IdleNotWished;
                                break;
                            case FulfillmentState.State.FullfillingAwaitingResult:
                                newState = (currentFulfillmentState.numCurrentlyRecordingInJob >= 1) ? WishedItemState.Running_Unfinished_Recording : WishedItemState.Running_Unfinished_Waiting;
                                break;
                            case FulfillmentState.State.FullfillingReachedLimit:
                                newState = WishedItemState.Running_Fulfilled_LimitReached;
                                break;
                            case FulfillmentState.State.FullfilledAndExhausted:
                                newState = (currentFulfillmentState.numFulfilledInJob >= 1) ? WishedItemState.Running_Exhausted_PartlyFulfilled : WishedItemState.Running_Exhausted_NothingFound;
                                break;
                            default:
                                break;
                        }
                        break;
                    case WishlistState.Fulfilled:
                    case WishlistState.Exhausted:
                    case WishlistState.Stopped:
                        switch (currentFulfillmentState.state)
                        {
                            case FulfillmentState.State.Idle:
                                newState = WishedItemState.Idle;
                                break;
                            case FulfillmentState.State.IdleNotWished:
                                newState = WishedItemState.IdleNotWished;
                                break;
                            case FulfillmentState.State.FullfillingAwaitingResult:
                                newState = (currentFulfillmentState.numFulfilledInJob >= 1) ? WishedItemState.Completed_Unfinished_HasRecordings : WishedItemState.Completed_Unfinished_NoRecordings;
                                break;
                            case FulfillmentState.State.FullfillingReachedLimit:
                                newState = WishedItemState.Completed_Fulfilled_LimitReached;
                                break;
                            case FulfillmentState.State.FullfilledAndExhausted:
                                newState = (currentFulfillmentState.numFulfilledInJob >= 1) ? WishedItemState.Completed_Exhausted_PartlyFulfilled : WishedItemState.Completed_Exhausted_NothingFound;
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With no fulfillment data, result tracks show IdleNotWished and every other type
                // shows Idle.
                newState = IsResultingTrack ? WishedItemState.IdleNotWished : WishedItemState.Idle;
            }

            // When the config filters new copies of reviewed tracks, having a reviewed version
            // overrides every state chosen above. Any wishlist state outside the three running
            // ones, Idle included, gives the completed form.
            if (isReviewedTrackVersionExisting && ManagedConfig.PostProcessingConfig.Instance.FilterTheNewCopiesOfReviewed)
            {
                if (wishlistState == WishlistState.Fulfilling ||
                    wishlistState == WishlistState.AwaitingNewWishes ||
                    wishlistState == WishlistState.Stopping)
                {
                    newState = WishedItemState.Running_Fulfilled_HasReviewedTrack;
                }
                else
                {
                    newState = WishedItemState.Completed_Fulfilled_HasReviewedTrack;
                }
            }

            // Active text colour is tied only to the awaiting-result state, independently of the
            // reviewed-version override.
            UseActiveTextColor = (currentFulfillmentState != null && currentFulfillmentState.state == FulfillmentState.State.FullfillingAwaitingResult);
            CurrentItemState = newState;
        }

        /// <summary>
        /// Pushes the same wishlist state recursively to every descendant, recomputing each item's
        /// appearance on the way down.
        /// </summary>
        public void updateParentWishlistState(WishlistState newState)
        {
            wishlistState = newState;
            updateStateAppearance();
            foreach (WishItem t in Tracks)
            {
                t.updateParentWishlistState(newState);
            }
        }

        public virtual void updateWishItem(object serverData)
        {
            //to be overriden in derived classes
        }

        public virtual void onChildWasUpdated()
        {
            //to be overriden in derived classes
        }

        /// <summary>
        /// Matches either this item's own id, or a direct child whose id matches when the item's
        /// groupID equals this id. A matching group with no matching child returns false. After a
        /// child is updated, onChildWasUpdated lets a derived parent recompute its aggregate
        /// values.
        /// </summary>
        public bool findAndUpdateItem(jData.ListItem item)
        {
            if (ServerListItemId == item.itemID)
            {
                updateWishItem(item);
                return true;
            }
            else if (ServerListItemId == item.groupID)
            {
                foreach (WishItem t in tracks)
                {
                    if (t.ServerListItemId == item.itemID)
                    {
                        t.updateWishItem(item);
                        onChildWasUpdated();
                        return true;
                    }
                }
            }
            return false;
        }

        public ObservableCollection<WishItem> Tracks
        {
            get
            {
                return tracks;
            }
        }

        public void AddWishItemChild(WishItem item)
        {
            // The child takes on the current wishlist state right away, so it does not show Idle
            // until the next state change.
            tracks.Add(item);
            item.updateParentWishlistState(wishlistState);
        }

        public int AvailableTracksCount
        {
            get
            {
                return availableTracksCount;
            }
            protected set
            {
                SetAndNotify(ref availableTracksCount, value, nameof(AvailableTracksCount));
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                SetAndNotify(ref isExpanded, value, nameof(IsExpanded));
            }
        }

        /// <summary>
        /// The command parameter is ignored; the parent view always toggles this item.
        /// </summary>
        void onExpanderToggleButtonClick(WishItem wishItem)
        {
            parentView?.switchExpandedState(this);
        }

        public ICommand Command_ToggleExpander { get; private set; }

        public int LocallyAvailableCount
        {
            get
            {
                return locallyAvailableCount;
            }
            set
            {
                // IsPlayable and IsTrackWithDuplicateFiles depend on this count, so their
                // notifications are raised together with it; a count of 0 clears FileName.
                if (SetAndNotify(ref locallyAvailableCount, value, nameof(LocallyAvailableCount), nameof(IsPlayable), nameof(IsTrackWithDuplicateFiles)))
                {
                    if (value > 0)
                    {
                        FileName = string.Format(fileNameFieldFormat, value);
                    }
                    else
                    {
                        FileName = string.Empty;
                    }
                }
            }
        }

        public bool IsReviewedTrackVersionExisting
        {
            get
            {
                return isReviewedTrackVersionExisting;
            }
            set
            {
                SetAndNotify(ref isReviewedTrackVersionExisting, value, nameof(IsReviewedTrackVersionExisting));
            }
        }

        /// <summary>
        /// The base hook does nothing, so IsReviewedTrackVersionExisting keeps its value unless a
        /// derived class sets it here.
        /// </summary>
        protected virtual void updateIsReviewedTrackVersionExisting(ClientState clientState)
        {
        }

        public bool IsTrackWithDuplicateFiles
        {
            get
            {
                return IsTrack && (LocallyAvailableCount > 1);
            }
        }

        public virtual int CurrentlyRecordingCount
        {
            get
            {
                return currentlyRecordingCount;
            }
            set
            {
                SetAndNotify(ref currentlyRecordingCount, value, nameof(CurrentlyRecordingCount));
            }
        }

        public virtual int CurrentlyFulfilledCount
        {
            get
            {
                return currentlyFulfilledCount;
            }
            set
            {
                if (SetAndNotify(ref currentlyFulfilledCount, value, nameof(CurrentlyFulfilledCount)))
                {
                    HasAtLeastOneNewFile = (value > 0);
                }
            }
        }

        public bool HasAtLeastOneNewFile
        {
            get
            {
                return hasAtLeastOneNewFile;
            }
            set
            {
                SetAndNotify(ref hasAtLeastOneNewFile, value, nameof(HasAtLeastOneNewFile));
            }
        }

        public bool ShowCurrentlyFulfilledCount
        {
            get
            {
                return showCurrentlyFulfilledCount;
            }
            set
            {
                SetAndNotify(ref showCurrentlyFulfilledCount, value, nameof(ShowCurrentlyFulfilledCount));
            }
        }

        public virtual Wishlist.BaseWish convert2BaseWish()
        {
            return null;
        }

        string coverUrl = null;

        /// <summary>
        /// A null or empty URL is ignored and the earlier cover URL is kept.
        /// </summary>
        protected void setCoverPath(string coverUrl)
        {
            if (!string.IsNullOrEmpty(coverUrl))
            {
                this.coverUrl = coverUrl;
            }
        }

        /// <summary>
        /// When no picture is loaded yet, asks ImageCache for coverUrl, and the callback stores the
        /// loaded bitmap in the base picture. The getter returns whatever the base holds right
        /// after the request, and each read made while the picture is still missing sends another
        /// request.
        /// </summary>
        public override System.Windows.Media.ImageSource PrimaryPicture
        {
            get
            {
                if (base.PrimaryPicture != null)
                {
                    return base.PrimaryPicture;
                }
                else
                {
                    ImageCache.Instance.RequestImage(coverUrl, (System.Windows.Media.Imaging.BitmapImage img) => base.PrimaryPicture = img);
                    return base.PrimaryPicture;
                }
            }
        }

        public void removeChildItemsByListItemId(List<WishItem> foundItems, List<int> itemIdsList)
        {
            // Loops over a copy so items can be removed from Tracks during the loop; only direct
            // children are searched, and matches are appended to foundItems.
            foreach (WishItem item in Tracks.ToList())
            {
                if (itemIdsList.Contains(item.ServerListItemId))
                {
                    foundItems.Add(item);
                    Tracks.Remove(item);
                }
            }
        }

        public bool IsChildItem
        {
            // Result tracks and empty-artist dummy tracks exist only under a parent, so
            // canDragItem refuses to drag them.
            get => ItemType == WishItemType.ResultTrack || ItemType == WishItemType.EmptyArtistDummyTrack;
        }

        public bool canDragItem()
        {
            return !IsChildItem;
        }

        public override string ToString()
        {
            // The alignment specifiers pad the UID to 4 characters and the track number to 2,
            // left-aligned, so log lines line up.
            return string.Format("{0} wishUid={1,-4} #{2,-2}. {3} - {4} - {5}", this.GetType().Name, WishUID, TrackNumber, Title, Artist, Album);
        }

        bool hasBestLocalTrackInfo = false;
        bool isBestVersionCutable = false;

        public bool HasBestLocalTrackInfo
        {
            get
            {
                return hasBestLocalTrackInfo;
            }
            set
            {
                SetAndNotify(ref hasBestLocalTrackInfo, value, nameof(HasBestLocalTrackInfo));
            }
        }

        /// <summary>
        /// A plain auto-property, so changes to it raise no notification; read it together with
        /// HasBestLocalTrackInfo.
        /// </summary>
        public string BestLocalTrackPath { get; private set; }

        bool isReviewed = false;
        public bool IsReviewed
        {
            get { return isReviewed; }
            set { SetAndNotify(ref isReviewed, value, nameof(IsReviewed)); }
        }

        public bool IsBestVersionCutable
        {
            get
            {
                return isBestVersionCutable;
            }
            set
            {
                SetAndNotify(ref isBestVersionCutable, value, nameof(IsBestVersionCutable));
            }
        }

        /// <summary>
        /// Finds the best local copy by artist and title, searching video recordings only when the
        /// parent view says video is the current media type, and audio when there is no parent. If
        /// there are no local copies or no best duplicate is found, all four best-track properties
        /// are reset and false is returned.
        /// </summary>
        public bool updateBestLocalTrackInfo()
        {
            if (LocallyAvailableCount > 0)
            {
                bool isRecordingsTypeVideo = parentView?.isCurrentMediaTypeVideo() ?? false;
                MoFileInfo bestDuplicate = MOP.MoTabHolder.MusicOrganizerManaged.getBestDuplicate(Artist, Title, isRecordingsTypeVideo);
                if (bestDuplicate != null)
                {
                    HasBestLocalTrackInfo = true;

                    IsReviewed = bestDuplicate.IsReviewed;
                    BestLocalTrackPath = bestDuplicate.Path;
                    IsBestVersionCutable = bestDuplicate.CutEnabled;

                    return true;
                }
            }
            HasBestLocalTrackInfo = false;

            IsReviewed = false;
            BestLocalTrackPath = string.Empty;
            IsBestVersionCutable = false;

            return false;
        }
    }
}
