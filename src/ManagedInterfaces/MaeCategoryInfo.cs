/*
 * Category entry returned by the music organizer, with a flag for main categories.
 */
namespace ManagedInterfaces
{
    public class MaeCategoryInfo
    {
        public string Name { get; set; }
        public bool IsMainCategory { get; set; }
    }
}
