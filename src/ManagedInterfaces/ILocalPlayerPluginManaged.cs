/*
 * Interface with no members; implementers only declare this type.
 */
namespace ManagedInterfaces
{
    public interface ILocalPlayerPluginManaged
    {
    }
}
