/*
 * Keeps sync items in a list ordered by integer SortIndex and returns the items whose index
 * changed, so the caller can upload them. Add, MoveItem and updateItemData all go through Add,
 * which appends an item without an index or binary-searches a slot via FindPositionToInsert. When
 * two items would share an index, IncrementSortIndexFromPosition raises the later items until one
 * sits below its successor. Indexes -2 and -1 are pinned to the front, and highestSortIndex tracks
 * the top index so fresh items land past it. Modified is set to -1 on moved and renumbered items,
 * and an item with -1 wins ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.TormeraSync.GenericSync
{
    class SyncItemsSortedCollection<TPayload>
    {
        /// <summary>
        /// Ascending by SortIndex, with entries of -2 and -1 at the front; Items() hands this list
        /// out directly, so callers see the live order.
        /// </summary>
        protected List<WboSyncItem<TPayload>> _collection;
        /// <summary>
        /// Largest index seen or assigned; an item arriving with index 0 receives this value plus
        /// 100, e.g. 300 gives 400.
        /// </summary>
        protected int highestSortIndex = 0;
        public SyncItemsSortedCollection()
        {
            _collection = new List<WboSyncItem<TPayload>>();
        }

        /// <summary>
        /// Index 0 means the item has none yet, so it is appended at the end with a fresh index;
        /// any other index is placed by binary search, which may renumber neighbours. The returned
        /// list holds those renumbered items followed by the added item itself.
        /// </summary>
        public virtual List<WboSyncItem<TPayload>> Add(WboSyncItem<TPayload> item)
        {
            List<WboSyncItem<TPayload>> itemsToUpload = new List<WboSyncItem<TPayload>>();
            if (item.SyncInfo.SortIndex > highestSortIndex) highestSortIndex = item.SyncInfo.SortIndex;
            if (item.SyncInfo.SortIndex == 0)
            {
                highestSortIndex += 100;
                item.SyncInfo.SortIndex = highestSortIndex;
                _collection.Add(item);
            }
            else
            {
                if (_collection.Count == 0)
                    _collection.Add(item);
                else
                {
                    int positionToInsert = FindPositionToInsert(item, ref itemsToUpload);
                    _collection.Insert(positionToInsert, item);
                }
            }

            itemsToUpload.Add(item);
            return itemsToUpload;
        }

        /// <summary>
        /// Opens room for a number of new items before the item whose index equals sortIndex: that
        /// item and every one after it are renumbered from sortIndex + slots*100 in steps of 100.
        /// Example: 100, 200, 300 with sortIndex 200 and slots 2 become 100, 400, 500, and
        /// highestSortIndex becomes 500.
        /// </summary>
        public bool Reserve(int slots, int sortIndex, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            long sum = sortIndex + slots * 100L;
            int updatedIndex = 0;
            try
            {
                updatedIndex = (int)sum;
            }
            catch (OverflowException)
            {
                return false;
            }
            int position = _collection.FindIndex(delegate(WboSyncItem<TPayload> item)
                {
                    return item.SyncInfo.SortIndex == sortIndex;
                });
            // No item with that index means no change and false; on success itemsToUpload is
            // replaced, not appended to, by the renumbered tail.
            if (position == -1) return false;

            int newSortIndex = updatedIndex;
            for (int i = position; i < _collection.Count(); i++)
            {
                _collection[i].SyncInfo.SortIndex = newSortIndex;
                highestSortIndex = newSortIndex;
                newSortIndex += 100;
            }
            itemsToUpload = _collection.GetRange(position, _collection.Count() - position);
            return true;
        }

        public void Remove(WboSyncItem<TPayload> item)
        {
            _collection.Remove(item);
        }

        public List<WboSyncItem<TPayload>> updateItemData(WboSyncItem<TPayload> updatedItem)
        {
            //item was changed need to check or it needs to be moved
            _collection.Remove(updatedItem);
            List<WboSyncItem<TPayload>> itemsToUpload = Add(updatedItem);
            return itemsToUpload;
        }

        /// <summary>
        /// Picks an index between the destination's neighbours, then removes the item and re-adds
        /// it; its Modified of -1 lets it win a tie with an item holding the same index. Moving up
        /// uses the midpoint of the destination and the item above it, moving down the midpoint of
        /// the destination and the item below, each plus 1. Example: with 100, 200, 300, 400,
        /// moving position 3 to 1 gives 151, between 100 and 200; moving 0 to 2 gives 351, after
        /// 300.
        /// </summary>
        public List<WboSyncItem<TPayload>> MoveItem(int originalIndex, int destinationIndex)
        {
            int destinationSortIndex = _collection[destinationIndex].SyncInfo.SortIndex;
            if (destinationIndex < _collection.Count - 1)
            {
                if (destinationIndex > 0 && _collection[destinationIndex - 1].SyncInfo.SortIndex > 0)
                {
                    if (originalIndex > destinationIndex)
                    {
                        destinationSortIndex = ((_collection[destinationIndex].SyncInfo.SortIndex + _collection[destinationIndex - 1].SyncInfo.SortIndex) / 2) + 1;
                    }
                    else
                    {
                        destinationSortIndex = ((_collection[destinationIndex].SyncInfo.SortIndex + _collection[destinationIndex + 1].SyncInfo.SortIndex) / 2) + 1;
                    }
                }
                else destinationSortIndex = (_collection[destinationIndex].SyncInfo.SortIndex / 2) + 1;
            }
            else
            {
                // Dropping onto the last position appends after it with the last index plus 100,
                // which also becomes the highest index.
                destinationSortIndex = _collection[_collection.Count - 1].SyncInfo.SortIndex + 100;
                highestSortIndex = destinationSortIndex;
            }
            WboSyncItem<TPayload> itemToMove = _collection[originalIndex];
            _collection.Remove(itemToMove);
            itemToMove.SyncInfo.SortIndex = destinationSortIndex;
            itemToMove.SyncInfo.Modified = -1;
            List<WboSyncItem<TPayload>> itemsToUpload = Add(itemToMove);
            return itemsToUpload;
        }

        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        public virtual List<WboSyncItem<TPayload>> Items()
        {
            return _collection;
        }

        /// <summary>
        /// Counts items outside the leading run of negative indexes, e.g. -2, -1, 100, 200 gives 2.
        /// The scan stops at the first index of 0 or more, so negatives further down are counted.
        /// </summary>
        public int Count()
        {
            if (_collection.Count > 0)
            {
                int itemsCount = 0;
                if (_collection[0].SyncInfo.SortIndex > 0)
                {
                    itemsCount = _collection.Count;
                }
                else
                {
                    int notYetSyncdItemsCount = 0;
                    for (int i = 0; i < _collection.Count; i++)
                    {
                        if (_collection[i].SyncInfo.SortIndex < 0)
                        {
                            notYetSyncdItemsCount++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    itemsCount = _collection.Count - notYetSyncdItemsCount;
                }
                return itemsCount;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Linear search returning the first item whose Id matches, or null.
        /// </summary>
        protected WboSyncItem<TPayload> ItemWithId(string id)
        {
            foreach (WboSyncItem<TPayload> item in _collection)
            {
                if (item.SyncInfo.Id == id)
                    return item;
            }

            return null;
        }

        protected virtual int FindPositionToInsert(WboSyncItem<TPayload> item, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            int position = _collection.Count;
            // -2 always goes first, and -1 goes right after a leading -2, or else first; other
            // indexes use a lower-bound binary search, so low ends at the first item whose index
            // is not below the new one.
            if (item.SyncInfo.SortIndex == -2) return 0;
            else if (item.SyncInfo.SortIndex == -1)
            {
                if (_collection.Count > 0 && _collection[0].SyncInfo.SortIndex == -2) return 1; else return 0;
            }

            int low = 0, high = _collection.Count;
            while (high > low)
            {
                int mid = (low + high) / 2;
                if (_collection[mid].SyncInfo.SortIndex < item.SyncInfo.SortIndex)
                    low = mid + 1;
                else high = mid;
            }

            // An equal index is a collision: a newer item takes the slot and the items from there
            // are raised, while an older one goes just after the match and the items after it are
            // raised. Example: 100, 200, 300 plus a newer 200 raises the old 200 by (300-200)/2+1
            // to 251, then inserts the new item at position 1. Without a collision, low already
            // keeps the order ascending.
            if (high == low && low != _collection.Count && _collection[low].SyncInfo.SortIndex == item.SyncInfo.SortIndex)
            {
                if (item.SyncInfo.Modified == -1 || item.SyncInfo.Modified > _collection[low].SyncInfo.Modified)
                {
                    position = low;
                    //item is newer, o sit before
                    IncrementSortIndexFromPosition(position, ref itemsToUpload);
                }
                else
                {
                    // When the match is the last item, nothing follows it to raise, so the older
                    // item is appended after it with its index unchanged.
                    if (low != _collection.Count - 1)
                    {
                        position = low+1;
                        IncrementSortIndexFromPosition(position, ref itemsToUpload);
                    }
                    else
                    {
                        //This item was lost.
                        position = _collection.Count;
                    }
                }
            }
            else
            {
                //item is put after the currenmt item
                position = low;//0 because we have no item yet. after the positon-1 one
            }

            return position;
        }

        /// <summary>
        /// Raises the item at position to just past halfway toward its successor, sets its Modified
        /// to -1 and adds it to itemsToUpload, then moves on until a raised item sits below its
        /// successor; negative indexes are skipped. Example: 200, 200, 300 from position 0 gives
        /// 201, still not below 200, then 251, which is below 300, so it stops.
        /// </summary>
        protected void IncrementSortIndexFromPosition(int position, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            for (int i = position; i < _collection.Count - 1; i++)
            {
                if (_collection[i].SyncInfo.SortIndex > -1)
                {
                    _collection[i].SyncInfo.SortIndex +=
                        (_collection[i + 1].SyncInfo.SortIndex - _collection[i].SyncInfo.SortIndex) / 2 + 1;
                    _collection[i].SyncInfo.Modified = -1;
                    itemsToUpload.Add(_collection[i]);
                    if (_collection[i].SyncInfo.SortIndex < _collection[i + 1].SyncInfo.SortIndex)
                        return;
                }
            }
            // Reached only when the loop ends without stopping, including when position is already
            // the last slot; the last item, if not negative, gets 100 more.
            if (_collection[_collection.Count - 1].SyncInfo.SortIndex > -1)
            {
                _collection[_collection.Count - 1].SyncInfo.SortIndex += 100;
                itemsToUpload.Add(_collection[_collection.Count - 1]);
            }

        }
    }
}
