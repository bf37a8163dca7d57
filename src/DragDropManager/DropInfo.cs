namespace DragDropManager
{
    /// <summary>
    /// A drop (or a drag over a target): the dragged item, the target list's resource and the
    /// insert position in that list.
    /// </summary>
    public class DropInfo
    {
        public enum eDropSourceItemPosition
        {
            OverList
        }

        public DragInfo DragInfo { get; set; }
        public string Subresource { get; set; }

        /// <summary>
        /// Position the item would be inserted at, counted in the target list before the dragged
        /// item is taken out.
        /// </summary>
        public int InsertIndex { get; set; }

        public bool DropOnEmptySpace { get; set; }
        public eDropSourceItemPosition DropSourceItemPosition { get; set; }

        /// <summary>
        /// Turns the drag index and the insert index into the index of the dragged item and the
        /// index of the item it is dropped next to. Inserting below the dragged item's own
        /// position means the item is placed after the one above the insert position, because
        /// the dragged item is no longer counted once it moves.
        /// </summary>
        public static void defaultTranslateDragAndDropItems(DropInfo dropInfo, ref int sourceIndex, ref int targetIndex)
        {
            sourceIndex = dropInfo.DragInfo.Index;
            targetIndex = dropInfo.InsertIndex;
            if (dropInfo.DragInfo.Subresource == dropInfo.Subresource && targetIndex > sourceIndex)
            {
                targetIndex--;
            }
        }
    }
}
