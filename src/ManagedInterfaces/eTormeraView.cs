/*
 * View enumeration without members; its values come only from casts or default zero.
 */
namespace ManagedInterfaces
{
    public enum eTormeraView
    {
    }
}
