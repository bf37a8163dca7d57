using SolneTor;

namespace GlobalPlayer
{
    public partial class PlayList
    {
        /// <summary>
        /// A display item is played as it is; a list item is played through its display item.
        /// </summary>
        public static ItemDisplayData convertToItemDisplayData(object item)
        {
            return item as ItemDisplayData ?? (item as PlayableItem)?.getDisplayItem();
        }
    }
}
