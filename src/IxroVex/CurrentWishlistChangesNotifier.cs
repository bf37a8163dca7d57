/*
 * Broadcasts batches of added or removed wishes to every registered listener through one
 * process-wide instance created in the static constructor. The listener list also serves as the
 * lock, so registering, unregistering and notifying never overlap. Each notification calls the
 * listeners one after another on the caller's thread, in registration order, while the lock is
 * held. A null batch is ignored.
 */
using System.Collections.Generic;

namespace IxroVex
{
    public class CurrentWishlistChangesNotifier
    {
        public static CurrentWishlistChangesNotifier Instance { get; private set; }
        static CurrentWishlistChangesNotifier()
        {
            Instance = new CurrentWishlistChangesNotifier();
        }

        /// <summary>
        /// Duplicates are allowed: a listener added twice is called twice per batch, and each
        /// remove call drops only its first occurrence.
        /// </summary>
        private List<IWishlistChangedListener> wishlistChangesListeners = new List<IWishlistChangedListener>();
        private CurrentWishlistChangesNotifier() { }
        public void addWishlistChangesListener(IWishlistChangedListener listener)
        {
            lock (wishlistChangesListeners)
            {
                wishlistChangesListeners.Add(listener);
            }
        }
        public void removeWishlistChangesListener(IWishlistChangedListener listener)
        {
            lock (wishlistChangesListeners)
            {
                wishlistChangesListeners.Remove(listener);
            }
        }
        public void notifyWishesAdded(IEnumerable<WishItem> addedWishes)
        {
            if (addedWishes != null)
            {
                lock (wishlistChangesListeners)
                {
                    if (wishlistChangesListeners.Count > 0)
                    {
                        // The list is enumerated under the lock, so a listener must not add or
                        // remove listeners from inside its callback; the lock is re-entrant on the
                        // same thread, and changing the list during the loop throws.
                        foreach (IWishlistChangedListener wcl in wishlistChangesListeners)
                        {
                            wcl.onWishesAdded(addedWishes);
                        }
                    }
                }
            }
        }

        public void notifyWishesRemoved(IEnumerable<WishItem> removedWishes)
        {
            if (removedWishes != null)
            {
                lock (wishlistChangesListeners)
                {
                    if (wishlistChangesListeners.Count > 0)
                    {
                        foreach (IWishlistChangedListener wcl in wishlistChangesListeners)
                        {
                            wcl.onWishesRemoved(removedWishes);
                        }
                    }
                }
            }
        }
    }
}
