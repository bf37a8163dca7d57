/*
 * Movie name quality levels; Empty, value zero, is the only member.
 */
namespace ManagedInterfaces
{
    public enum MovieNameQuality
    {
        Empty
    }
}
