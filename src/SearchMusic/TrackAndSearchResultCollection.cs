/*
 * Observable list that can keep one pinned item at index 0. While a pin exists, inserts and moves
 * aimed at index 0 are shifted to index 1, a move from index 0 and a removal or replacement at
 * index 0 are ignored, and Clear puts the pin back. Setting PinnedItem swaps the old pin for the
 * new one at the top.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SearchMusic
{
    /// <summary>
    /// Collection of 
    /// - <see cref="TrackItem"/>, 
    /// - <see cref="ListViewArtistItem"/> and
    /// - <see cref="RichPanelAlbumItem"/>
    /// </summary>
    public class TrackAndSearchResultCollection : ObservableCollection<object>
    {
        private object pinnedItem;
        public object PinnedItem
        {
            get
            {
                return pinnedItem;
            }
            set
            {
                if (pinnedItem != value)
                {
                    var previousPinnedItem = pinnedItem;
                    // The field is cleared first so that RemoveItem does not block removing the
                    // old pin at index 0, and so that the Insert at 0 is not redirected to index
                    // 1.
                    pinnedItem = null;
                    if (previousPinnedItem != null) Remove(previousPinnedItem);
                    if (value != null) Insert(0, value);
                    pinnedItem = value;
                }
            }
        }

        public void RaiseResetEvent()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // Clear raises a Reset, then this re-insert raises an Add for the pin.
            if (pinnedItem != null)
                this.Insert(0, pinnedItem);
        }
        protected override void InsertItem(int index, object item)
        {
            // Inserting anything other than the pin at 0 lands at 1, for example below the pinned
            // row.
            if (index == 0 && pinnedItem != null && pinnedItem != item)
                index = 1;
            base.InsertItem(index, item);
        }
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            // Moving the pinned row away is silently ignored.
            if (oldIndex == 0 && pinnedItem != null) return;
            if (newIndex == 0 && pinnedItem != null)
                newIndex = 1;
            base.MoveItem(oldIndex, newIndex);
        }
        protected override void RemoveItem(int index)
        {
            // With a pin, removing index 0 does nothing, so Remove(pinnedItem) leaves it in place;
            // clearing PinnedItem is the way to drop it.
            if (index > 0 || pinnedItem == null)
                base.RemoveItem(index);
        }
        protected override void SetItem(int index, object item)
        {
            if (index > 0 || pinnedItem == null)
                base.SetItem(index, item);
        }
    }
}
