/*
 * Stream filter types; mp3wma, value zero, is the only one.
 */
namespace ManagedInterfaces
{
    public enum eStreamFilterType
    {
        mp3wma
    }
}
