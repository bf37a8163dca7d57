/*
 * Orders sync items by their payload through a caller-supplied comparer instead of by SortIndex,
 * while still assigning and adjusting SortIndex values for upload. Add uses the comparer in a
 * binary search to find the slot. Where the new item sits next to a stored one, it may take that
 * item's index, and the items from there on are raised. Items() exposes the stored order reversed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex.TormeraSync.GenericSync
{
    class SyncItemsSortedByPropertyCollection<TPayload> : SyncItemsSortedCollection<TPayload>
    {
        /// <summary>
        /// Returns true when its first argument, a stored payload, belongs before the second, the
        /// new one; a new item therefore lands before the first stored item for which it returns
        /// false.
        /// </summary>
        protected PayloadComparer<TPayload> _comparer = null;
        public SyncItemsSortedByPropertyCollection(PayloadComparer<TPayload> comparer)
        {
            _comparer = comparer;
        }

        /// <summary>
        /// Returns a new list in the reverse of the stored order, so changing it leaves the
        /// collection untouched.
        /// </summary>
        public override List<WboSyncItem<TPayload>> Items()
        {
            List<WboSyncItem<TPayload>> oReturn = new List<WboSyncItem<TPayload>>();
            for (int i = _collection.Count - 1; i >= 0; i--)
            {
                oReturn.Add(_collection[i]);
            }

            return oReturn;
        }

        /// <summary>
        /// Only an empty collection appends directly, giving an item with index 0 the highest index
        /// plus 100. Otherwise FindPositionToInsert picks the slot and may assign the index,
        /// whereas the base Add appends every item whose index is 0.
        /// </summary>
        public override List<WboSyncItem<TPayload>> Add(WboSyncItem<TPayload> item)
        {
            List<WboSyncItem<TPayload>> itemsToUpload = new List<WboSyncItem<TPayload>>();
            if (item.SyncInfo.SortIndex > highestSortIndex) highestSortIndex = item.SyncInfo.SortIndex;
            if (_collection.Count == 0)
            {
                if (item.SyncInfo.SortIndex == 0)
                {
                    highestSortIndex += 100;
                    item.SyncInfo.SortIndex = highestSortIndex;
                }
                _collection.Add(item);
            }
            else
            {
                int positionToInsert = FindPositionToInsert(item, ref itemsToUpload);
                _collection.Insert(positionToInsert, item);
            }

            itemsToUpload.Add(item);
            return itemsToUpload;
        }

        protected override int FindPositionToInsert(WboSyncItem<TPayload> item, ref List<WboSyncItem<TPayload>> itemsToUpload)
        {
            int position = _collection.Count;
            // As in the base class, -2 goes first and -1 goes right after a leading -2, or else
            // first; the payload order is not consulted for them.
            if (item.SyncInfo.SortIndex == -2) return 0;
            else if (item.SyncInfo.SortIndex == -1)
            {
                if (_collection.Count > 0 && _collection[0].SyncInfo.SortIndex == -2) return 1; else return 0;
            }

            int low = 0, high = _collection.Count;
            while (high > low)
            {
                int mid = (low + high) / 2;
                if (_comparer(_collection[mid].Payload, item.Payload))
                    low = mid + 1;
                else high = mid;
            }

            // When low lies inside the list, a newer item (Modified -1, or a later Modified) takes
            // position low. Without an index, it takes the index of the item there, and the items
            // from that point are raised; e.g. with 100, 200, 300 and low 1, the new item gets 200
            // and the old one becomes 251.
            if (high == low && low != _collection.Count)
            {
                if (item.SyncInfo.Modified == -1 ||  item.SyncInfo.Modified > _collection[low].SyncInfo.Modified)
                {
                    position = low;
                    //item is newer, o sit before
                    if (item.SyncInfo.SortIndex == 0)
                    {
                        item.SyncInfo.SortIndex = _collection[low].SyncInfo.SortIndex;
                        IncrementSortIndexFromPosition(position, ref itemsToUpload);
                    }
                    else
                    {
                        // An item that already has an index keeps it, unless the index before
                        // position is larger than it and the index after is smaller; in that case
                        // it takes the index at position and renumbering starts one place further
                        // on.
                        if (position != 0 && position != _collection.Count -1 && _collection[position-1].SyncInfo.SortIndex > item.SyncInfo.SortIndex && _collection[position+1].SyncInfo.SortIndex < item.SyncInfo.SortIndex)
                        {
                            item.SyncInfo.SortIndex = _collection[position].SyncInfo.SortIndex;
                            IncrementSortIndexFromPosition(position+1, ref itemsToUpload);
                        }
                    }
                }
                else
                {
                    // An older item also goes at low, unless low is the last item and not the
                    // first. In that case it is appended after it, with a fresh index and Modified
                    // -1 if it had no index.
                    if (low != _collection.Count - 1 || low == 0)
                    {
                        position = low;
                        if (item.SyncInfo.SortIndex == 0)
                        {
                            item.SyncInfo.SortIndex = _collection[low].SyncInfo.SortIndex;
                        IncrementSortIndexFromPosition(position, ref itemsToUpload);
                    }
                        if (position != 0 && position != _collection.Count - 1 && _collection[position - 1].SyncInfo.SortIndex > item.SyncInfo.SortIndex && _collection[position + 1].SyncInfo.SortIndex < item.SyncInfo.SortIndex)
                        {
                            item.SyncInfo.SortIndex = _collection[position].SyncInfo.SortIndex;
                            IncrementSortIndexFromPosition(position + 1, ref itemsToUpload);
                        }
                    }
                    else
                    {
                        //This item was lost.
                        position = _collection.Count;
                        if (item.SyncInfo.SortIndex == 0)
                        {
                            highestSortIndex += 100;
                            item.SyncInfo.Modified = -1;
                            item.SyncInfo.SortIndex = highestSortIndex;
                        }
                    }
                }
            }
            else
            {
                //item is put after the currenmt item
                position = low;//0 because we have no item yet. after the positon-1 one
                // The comparer places the item after every stored one, so it is appended; without
                // an index it gets the highest index plus 100 and Modified -1.
                if (item.SyncInfo.SortIndex == 0)
                {
                    highestSortIndex += 100;
                    item.SyncInfo.Modified = -1;
                    item.SyncInfo.SortIndex = highestSortIndex;
                }
            }

            return position;
        }
    }
}
