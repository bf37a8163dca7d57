/*
 * Typed sync collection of T, usable wherever the untyped ISyncCollection is expected.
 */
namespace ManagedInterfaces
{
    public interface ISyncCollection<T> : ISyncCollection
    {
    }
}
