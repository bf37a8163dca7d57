/*
 * Feature levels ordered by number, from None (0) to unlimited (3).
 */
namespace ManagedInterfaces
{
    public enum FeatLvl
    {
        None,
        level1,
        level2,
        unlimited
    }
}
