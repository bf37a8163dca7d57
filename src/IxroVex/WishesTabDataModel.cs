/*
 * View model for the wishes tab. It keeps the loaded wishlists keyed by server list item id and
 * mirrors them in a listbox collection sorted by name, with a "create new" button item kept last.
 * It marks the current wishlist through WishesTree and saves its name, the panel visibility and
 * the choice to ManagedConfig. A static map from wishlist UID to name, locked on every access, is
 * shared by all instances so that other code can look up names. addWishlistItem is the single way
 * in and rejects duplicates and anything over the allowed count.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolneTor;
using SearchMusic;
using BelsaTra.Utils;
using MOP;
using ManagedInterfaces;
using FileInfoGrab;
using Recorder;
using HorizontalSlidingList;
using BelsaTra.WPF.DragDropHelpers;

namespace IxroVex
{
    public class WishesTabDataModel : SearchMusicDataModel
    {
        public WishesVisualTreeDataModel WishesTree { get; protected set; } = new WishesVisualTreeDataModel(true);

        // Wishlists Panel
        private Dictionary<int, WishlistItem> allWishlists = new Dictionary<int, WishlistItem>();
        public ObservableCollection<WishlistItem> WishlistsListboxItems { get; protected set; } = new ObservableCollection<WishlistItem>();
        bool thereIsMoreThanOneWishlist = false;
        bool isShowWishlistsPanelChecked = false;
        bool isEnoughWidthForWishlistsPanel = false;

        public WishesTabDataModel()
        {
            // Must run first, so the listbox holds the button item before anything is inserted in
            // sorted order.
            clearWishlistsItems();
            isShowWishlistsPanelChecked = ManagedConfig.CMusicFinderConfig.Instance.ShowWishlistsPanel;
            AllowMoreThen1Wishlist = !TormeraInfo.Instance.IsTormeraMusicRecorderView;
        }

        void clearWishlistsItems()
        {
            allWishlists.Clear();
            WishlistsListboxItems.Clear();
            // The button item marks the end of the sorted wishlists;
            // addWishlistInListboxSortedByName inserts in front of it.
            WishlistsListboxItems.Add(WishlistItem.ButtonItem_CreateNew);

            // The map is static, so clearing it here also empties it for every other instance.
            lock (mapWishlistUIDToName)
            {
                mapWishlistUIDToName.Clear();
            }
            onWishlistAddedOrRemoved();
        }

        //-----------------------------------------------------
        #region "Wishlist Items"

        //mapping between wishlist UID <=> the corresponding wishlist name
        //is stored as long as the wishlist is present in the list of currently "subscribed" 
        //(includes cases where a wishlist was only "temporarily" added to the UI - does not need to be on the server side)
        static Dictionary<string, string> mapWishlistUIDToName = new Dictionary<string, string>();

        /// <summary>
        /// Returns an empty string for a null, empty or unknown UID.
        /// </summary>
        public static string getWishlistNameFromUID(string wishlistUID)
        {
            if (!string.IsNullOrEmpty(wishlistUID))
            {
                lock (mapWishlistUIDToName)
                {
                    if (mapWishlistUIDToName.ContainsKey(wishlistUID))
                    {
                        return mapWishlistUIDToName[wishlistUID];
                    }
                }
            }
            return string.Empty;
        }

        public IEnumerable<WishlistItem> getAllWishlists()
        {
            // Returns a live view of the dictionary, so adding or removing wishlists while it is
            // being enumerated throws.
            return allWishlists.Values;
        }

        public WishlistItem getWishlistByItemId(int itemID)
        {
            if (allWishlists.ContainsKey(itemID))
            {
                return allWishlists[itemID];
            }
            return null;
        }

        public bool hasWishlists()
        {
            return (allWishlists.Count > 0);
        }

        /// <summary>
        /// Null or identical items compare equal; other names use culture-sensitive, case-sensitive
        /// string.Compare.
        /// </summary>
        static int compareWishlistNames(WishlistItem item1, WishlistItem item2)
        {
            if (item1 == null || item2 == null || item1 == item2)
            {
                return 0;
            }
            return string.Compare(item1.WishlistName, item2.WishlistName);
        }

        /// <summary>
        /// Wishlists that duplicate a UID or id, or go over the allowed count, are dropped without
        /// notice.
        /// </summary>
        public void initAllWishlists(IEnumerable<WishlistItem> loadedWishlists)
        {
            clearWishlistsItems();
            foreach (WishlistItem wl in loadedWishlists)
            {
                addWishlistItem(wl);
            }
        }

        public bool AllowMoreThen1Wishlist { get; private set; }

        static int maxWishlistsCountAllowed()
        {
            // Only one wishlist is allowed in the recorder view; elsewhere the limit is
            // effectively unbounded.
            return TormeraInfo.Instance.IsTormeraMusicRecorderView ? 1 : int.MaxValue;
        }

        public bool addWishlistItem(WishlistItem wishlistItem)
        {
            // Rejected when the UID or the list item id is already loaded, or when the limit is
            // reached; in the recorder view, adding a second wishlist returns false.
            if (allWishlists.Values.FirstOrDefault(item => item.WishlistUID == wishlistItem.WishlistUID) != null ||
                allWishlists.ContainsKey(wishlistItem.ListItemId) ||
                allWishlists.Count >= maxWishlistsCountAllowed())
            {
                return false;
            }

            allWishlists[wishlistItem.ListItemId] = wishlistItem;
            addWishlistInListboxSortedByName(wishlistItem);
            onWishlistAddedOrRemoved();
            // The removal methods leave this entry in place; only clearWishlistsItems empties the
            // map.
            lock (mapWishlistUIDToName)
            {
                mapWishlistUIDToName[wishlistItem.WishlistUID] = wishlistItem.WishlistName;
            }
            return true;
        }

        void addWishlistInListboxSortedByName(WishlistItem wishlistItem)
        {
            //wishlists are alphabetically sorted
            for (int index = 0; index < WishlistsListboxItems.Count; ++index)
            {
                if (0 < compareWishlistNames(WishlistsListboxItems[index], wishlistItem) ||
                    WishlistsListboxItems[index].isButton()
                    )
                {
                    WishlistsListboxItems.Insert(index, wishlistItem);
                    return;
                }
            }
            WishlistsListboxItems.Add(wishlistItem);
        }

        public void updateWishlistData(jData.wishlist.Wishlist newData)
        {
            // Updates for ids that are not loaded are ignored.
            WishlistItem targetWishlist = getWishlistByItemId(newData.itemID);
            if (targetWishlist != null)
            {
                targetWishlist.updateWishlistItem(newData, WishesTree.MyClientUID);
                WishesTree.onWishlistUpdated(targetWishlist);
            }
        }

        public void removeWishlistItems(List<int> itemIdList)
        {
            if (itemIdList != null)
            {
                int prevSize = allWishlists.Count;
                foreach (int itemId in itemIdList)
                {
                    if (allWishlists.ContainsKey(itemId))
                    {
                        WishlistsListboxItems.Remove(allWishlists[itemId]);
                        allWishlists.Remove(itemId);
                    }
                }
                // Comparing the sizes makes sure the multiple-wishlists flag is updated only when
                // something was actually removed.
                if (prevSize != allWishlists.Count)
                {
                    onWishlistAddedOrRemoved();
                }
            }
        }

        public void removeWishlistItem(WishlistItem wishlist)
        {
            if (allWishlists.Remove(wishlist.ListItemId))
            {
                WishlistsListboxItems.Remove(wishlist);
                onWishlistAddedOrRemoved();
            }
        }

        void onWishlistAddedOrRemoved()
        {
            ThereIsMoreThanOneWishlist = (allWishlists.Count > 1);
        }

        public bool ThereIsMoreThanOneWishlist
        {
            get
            {
                return thereIsMoreThanOneWishlist;
            }
            private set
            {
                SetAndNotify(ref thereIsMoreThanOneWishlist, value, nameof(ThereIsMoreThanOneWishlist));
            }
        }

        public bool IsShowWishlistsPanelChecked
        {
            get
            {
                return isShowWishlistsPanelChecked;
            }
            set
            {
                if (SetAndNotify(ref isShowWishlistsPanelChecked, value, nameof(IsShowWishlistsPanelChecked)))
                {
                    ManagedConfig.CMusicFinderConfig.Instance.ShowWishlistsPanel = value;
                }
            }
        }

        public bool IsEnoughWidthForWishlistsPanel
        {
            get
            {
                return isEnoughWidthForWishlistsPanel;
            }
            set
            {
                SetAndNotify(ref isEnoughWidthForWishlistsPanel, value, nameof(IsEnoughWidthForWishlistsPanel));
            }
        }

        public WishlistItem CurrentWishlistItem
        {
            get
            {
                return WishesTree.ParentWishlist;
            }
            protected set
            {
                // The item is marked as selected and the change is announced only when WishesTree
                // reports that its parent wishlist changed.
                if (WishesTree.setParentWishlist(value))
                {
                    if (value != null)
                    {
                        value.IsWishlistItemSelected = true;
                    }
                    Notify(nameof(CurrentWishlistItem));
                }
            }
        }

        /// <summary>
        /// Also saves the wishlist name as the stored choice; null stores an empty name and resets
        /// the tree to Idle.
        /// </summary>
        public void setCurrentWishlist(WishlistItem wishlist)
        {
            CurrentWishlistItem = wishlist;
            if (wishlist != null)
            {
                WishesTree.setWishlistState(wishlist.FulfillingState);
                ManagedConfig.CMusicFinderConfig.Instance.WishGroup = wishlist.WishlistName;
            }
            else
            {
                WishesTree.setWishlistState(WishlistState.Idle);
                ManagedConfig.CMusicFinderConfig.Instance.WishGroup = string.Empty;
            }
        }

        public WishlistItem getCurrentWishlistFromRegistry()
        {
            WishlistItem nextWishlist = null;
            if (hasWishlists())
            {
                string storedWishlistName = ManagedConfig.CMusicFinderConfig.Instance.WishGroup;
                nextWishlist = getWishlistByName(storedWishlistName);
                if (nextWishlist == null)
                {
                    // When the stored name is missing, falls back to the first item, which is the
                    // first by name, because the button item sits last and at least one wishlist
                    // exists.
                    nextWishlist = WishlistsListboxItems[0];
                }
            }
            return nextWishlist;
        }

        public WishlistItem getWishlistAfterTheCurrentWishlist()
        {
            if (hasWishlists())
            {
                if (CurrentWishlistItem != null)
                {
                    // A current wishlist not found in the listbox gives -1 + 1 = 0. The last
                    // wishlist is followed by the button item, so the loop wraps around to the
                    // first wishlist.
                    int index = WishlistsListboxItems.IndexOf(CurrentWishlistItem) + 1;
                    if (0 <= index && index < WishlistsListboxItems.Count && !WishlistsListboxItems[index].isButton())
                    {
                        return WishlistsListboxItems[index];
                    }
                }
                return WishlistsListboxItems[0];
            }
            return null;
        }

        //! WishlistName must be unique
        public WishlistItem getWishlistByName(string wishlistName)
        {
            // Matches with case-sensitive equality and returns the first hit.
            foreach (WishlistItem item in allWishlists.Values)
            {
                if (item.WishlistName == wishlistName)
                {
                    return item;
                }
            }
            return null;
        }

        //! find the string not colliding with WishlistName of the already loaded wishlists
        public string getNextAvailableWishlistName(string initialProposedName)
        {
            return getNextAvailableWishlistName(initialProposedName, 0);
        }

        /// <summary>
        /// Compares case-insensitively and adds a counter suffix on each collision. For example,
        /// with "My List" and "my list 1" already loaded, "My List" gives "My List 2".
        /// </summary>
        private string getNextAvailableWishlistName(string initialProposedName, int suffixCounter)
        {
            string nameToCheck = (suffixCounter > 0) ? string.Format("{0} {1}", initialProposedName, suffixCounter) : initialProposedName;
            foreach (WishlistItem item in allWishlists.Values)
            {
                if (string.Compare(item.WishlistName, nameToCheck, true) == 0)
                {
                    return getNextAvailableWishlistName(initialProposedName, (suffixCounter + 1));
                }
            }
            return nameToCheck;
        }

        //if there is at least one wishlist item is in the fulfilling the wishlist state
        public bool isAnyFulfillingInProgress()
        {
            return (allWishlists.Values.FirstOrDefault(item => item.IsFulfilling) != null);
        }

        #endregion
    }
}
