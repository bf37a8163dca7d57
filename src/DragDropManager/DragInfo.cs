namespace DragDropManager
{
    /// <summary>
    /// The item being dragged: its position in the list it comes from and that list's resource.
    /// </summary>
    public class DragInfo
    {
        /// <summary>
        /// Where a drop would land. The radio view uses the first set of names, the podcast view
        /// the second: the list accepts the item (ALLOWED / isSourceTarget), the item under the
        /// cursor accepts it (REORDERING_FAV_LIST_ALLOWED / isTargetTarget), or both do
        /// (REPLACE_FAV_LIST_ALLOWED / isBothTarget).
        /// </summary>
        public enum eDropTarget
        {
            NOT_ALLOWED = 0,
            ALLOWED = 1,
            REORDERING_FAV_LIST_ALLOWED = 2,
            REPLACE_FAV_LIST_ALLOWED = 3,

            isNoTarget = NOT_ALLOWED,
            isSourceTarget = ALLOWED,
            isTargetTarget = REORDERING_FAV_LIST_ALLOWED,
            isBothTarget = REPLACE_FAV_LIST_ALLOWED
        }

        public int Index { get; set; }
        public string Subresource { get; set; }
        public eDropTarget DropTarget { get; set; }
    }
}
