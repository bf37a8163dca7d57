/*
 * Untyped base of ISyncCollection<T>, so listeners can receive any sync collection.
 */
namespace ManagedInterfaces
{
    public interface ISyncCollection
    {
    }
}
