/*
 * Collects items for one visibility class up to a capacity, ElementsInGroup, which defaults to 10.
 * AddItem tags each item's display size from the group's class, and IsGroupFull tells the caller
 * when to stop adding. Changing the capacity after construction raises Notify and invokes the
 * callback passed to the constructor.
 */
using System;
using System.Collections.Generic;

using ManagedInterfaces;

namespace IxroVex
{
    public class MusicUniverseItemSizeGroup : BindableObject
    {
        private MusicUniverseItemVisibility _itemSize;
        private List<MusicUniverseBaseItem> _items = null;
        private Action elementsInGroupChanged = null;
        private int _elementsInGroup = 10;

        public MusicUniverseItemSizeGroup(int n, MusicUniverseItemVisibility s, Action elementsInGroupChangedCallback)
        {
            // This goes through the setter, so the callback runs now only if n differs from the
            // default of 10. It fires before elementsInGroupChanged is assigned, so the callback is
            // null at that point and is not invoked.
            ElementsInGroup = n;
            _itemSize = s;
            this.elementsInGroupChanged = elementsInGroupChangedCallback;
            _items = new List<MusicUniverseBaseItem>();
        }

        public List<MusicUniverseBaseItem> Items { get { return _items; } }

        public Action ElementsInGroupChanged { get { return elementsInGroupChanged; } }


        public MusicUniverseItemVisibility ItemSize
        {
            get { return _itemSize; }
            set
            {
                if(value != _itemSize)
                {
                    _itemSize = value;
                    Notify("MusicUniverseItemSize");
                }
            }

        }

        public int ElementsInGroup 
        {
            get { return _elementsInGroup; } 
            set
            {

                if(value != _elementsInGroup)
                {
                    _elementsInGroup = value;
                    Notify("ElementsInGroup");

                    if(ElementsInGroupChanged != null)
                    {
                        ElementsInGroupChanged.Invoke();
                    }
                }
            }
        }


        /// <summary>
        /// Returns the last item's visibility, which is the smallest only if items were added in
        /// descending visibility order. An empty group gives 0.0.
        /// </summary>
        public double SmallestVisibility
        {
            get 
            {
                if (Items.Count > 0)
                {
                    return Items[Items.Count - 1].Visability;
                }
                else
                    return 0.0f;
            }
        }

        public void AddItem(MusicUniverseBaseItem item)
        {
            // Picture groups mark items as small; every other visibility class marks them as
            // points.
            if (_itemSize == MusicUniverseItemVisibility.picture)
                item.ItemSize = MusicUniverseItemSize.small;
            else
                item.ItemSize = MusicUniverseItemSize.points;
            _items.Add(item);
        }

        public bool IsGroupFull()
        {
            // Full at exactly the capacity, so ten items fill the default group; a capacity of 0
            // or less makes the group always full.
            return _items.Count >= ElementsInGroup;
        }

        public void RemoveItems()
        {
            // Only the items are removed; the capacity, visibility class and callback stay as they
            // are.
            _items.Clear();
        }

        public override string ToString()
        {
            return ItemSize.ToString();
        }

    }
}
