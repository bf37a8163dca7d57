/*
 * Keeps captured items for a set number of seconds and then drops them, raising ItemRemoved for
 * each one that expired. Each entry records the clock ticks at the moment it was added. A
 * one-second DispatcherTimer, started by Add and stopped once the list is empty, checks every
 * entry on each tick. Aged entries are first gathered into a separate list under the lock, then
 * removed, and only then reported to handlers. List access takes lock(this), and because Monitor
 * locks are reentrant, Add can call Has while it already holds the lock.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Capture
{
    public class AgeingCapturedItem
    {
        private CapturedItem _item;
        private int _ageingTimeSec;
        private long _startAge = 0;

        public AgeingCapturedItem(CapturedItem item, int ageingTimeSec)
        {
            _item = item;
            _ageingTimeSec = ageingTimeSec;
            // Start stamp in 100-nanosecond ticks of the local clock; HasAged measures elapsed
            // time against it.
            _startAge = DateTime.Now.Ticks;
        }

        public CapturedItem Item
        {
            get { return _item; }
        }

        public bool HasAged()
        {
            TimeSpan ageingTime = new TimeSpan(0, 0, _ageingTimeSec);
            TimeSpan myAgeTime = new TimeSpan(DateTime.Now.Ticks - _startAge);

            // Strictly greater: with ageingTimeSec 5, an item exactly 5 s old has not aged yet.
            // Because the timer ticks once per second, the item goes on the first tick after 5 s,
            // roughly 5 to 6 s after Add.
            if (myAgeTime.CompareTo(ageingTime) > 0)
                return true;

            return false;
        }
    }   // end of class AgeingCapturedItem

    public class AgeingCapturedItemCollection
    {
        private int _ageingTimeSec;
        private List<AgeingCapturedItem> _list;
        private DispatcherTimer _ageingTimer;

        public AgeingCapturedItemCollection(int ageingTimeSec)
        {
            _ageingTimeSec = ageingTimeSec;
            _list = new List<AgeingCapturedItem>();
            // The timer ticks on the Dispatcher of the thread that builds the collection.
            _ageingTimer = new DispatcherTimer();
            _ageingTimer.Tick += new EventHandler(_ageingTimer_Tick);
            _ageingTimer.Interval = new TimeSpan(0, 0, 1);
        }

        public void Cleanup()
        {
            StopTimer();
            Clear();
        }

        public void Add(CapturedItem item)
        {
            lock (this)
            {
                // Duplicates are detected with == on the item, so adding an item that is already
                // held does nothing and does not reset its age.
                if (!Has(item))
                {
                    _list.Add(new AgeingCapturedItem(item, _ageingTimeSec));
                    StartTimer();
                }
            }
        }

        public void Remove(CapturedItem item)
        {
            lock (this)
            {
                // Removing an item that isn't held does nothing, and an explicit removal never
                // raises ItemRemoved.
                AgeingCapturedItem ageingItem = Find(item);
                if (ageingItem != null)
                    _list.Remove(ageingItem);
            }
        }

        public bool Has(CapturedItem item)
        {
            lock (this)
            {
                foreach (AgeingCapturedItem ageing in _list)
                {
                    if (ageing.Item == item)
                        return true;
                }

                return false;
            }
        }

        public bool IsEmpty()
        {
            lock (this)
                return _list.Count == 0;
        }

        /// <summary>
        /// Clear leaves the timer running and raises no events; the next tick finds the list empty
        /// and stops it.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                _list.Clear();
            }
        }

        public event ItemRemovedDelegate ItemRemoved;

        private AgeingCapturedItem Find(CapturedItem item)
        {
            lock (this)
            {
                foreach (AgeingCapturedItem ageing in _list)
                {
                    if (ageing.Item == item)
                        return ageing;
                }

                return null;
            }
        }

        private void Remove(AgeingCapturedItem ageingItem)
        {
            lock (this)
            {
                _list.Remove(ageingItem);
            }
        }

        private List<AgeingCapturedItem> CollectAllAged()
        {
            lock (this)
            {
                // Copying aged entries out lets the tick remove them afterwards without changing
                // _list while it is being enumerated.
                List<AgeingCapturedItem> agedItems = new List<AgeingCapturedItem>();
                foreach (AgeingCapturedItem ageingItem in _list)
                {
                    if (ageingItem.HasAged())
                        agedItems.Add(ageingItem);
                }

                return agedItems;
            }
        }

        private void StartTimer()
        {
            if (!_ageingTimer.IsEnabled)
                _ageingTimer.Start();
        }

        private void StopTimer()
        {
            if (_ageingTimer.IsEnabled)
                _ageingTimer.Stop();
        }

        private void _ageingTimer_Tick(object sender, EventArgs e)
        {
            List<AgeingCapturedItem> agedItems = CollectAllAged();

            foreach (AgeingCapturedItem ageingItem in agedItems)
                Remove(ageingItem);

            // Handlers run after all aged entries are gone and without the lock held, so they see
            // a collection that no longer contains those items.
            foreach (AgeingCapturedItem ageingItem in agedItems)
                ItemRemoved?.Invoke(ageingItem.Item);

            // Stopping here is what ends ticking; a later Add starts the timer again.
            if (IsEmpty())
                StopTimer();
        }
    }   // end of class AgeingCaptureItemCollection
}
