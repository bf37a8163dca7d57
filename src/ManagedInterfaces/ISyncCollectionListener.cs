/*
 * Callback that receives a sync collection whose item list has changed.
 */
namespace ManagedInterfaces
{
    public interface ISyncCollectionListener
    {
        void ItemListModified(ISyncCollection collection);
    }
}
