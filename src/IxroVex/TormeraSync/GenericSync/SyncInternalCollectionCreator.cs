/*
 * Picks the collection kind for a sync list: with a comparer, items are ordered by payload;
 * without one, by sort index alone.
 */
namespace IxroVex.TormeraSync.GenericSync
{
    class SyncInternalCollectionCreator
    {
        public static SyncItemsSortedCollection<T> CreateCollection<T>(PayloadComparer<T> comparer)
        {
            if (comparer != null)
                return new SyncItemsSortedByPropertyCollection<T>(comparer);
            else
                return new SyncItemsSortedCollection<T>();
        }
    }
}
