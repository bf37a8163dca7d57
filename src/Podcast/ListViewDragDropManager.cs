/*
 * Lets a list box's rows be reordered by drag and drop. Pressing the left button records the row
 * under the pointer. Moving past the system drag distance asks IsSelectedItemDraggable, and on
 * true starts a drag that carries a DragInfo. While dragging over the list and on drop, the row
 * under the pointer becomes a DropInfo that GetDragTarget judges, and only a drop it accepts
 * reaches OnDrop. Without handlers for GetDragTarget and IsSelectedItemDraggable nothing can be
 * dragged or dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DragDropManager
{
    /// <summary>
    /// Reorders the rows of a list box by drag and drop; the owner decides which row may be
    /// dragged, where it may be dropped and what a drop does.
    /// </summary>
    public class ListViewDragDropManager<T> where T : class
    {
        private readonly ListBox listBox;
        private readonly string subResource;
        /// <summary>
        /// Set on button down and cleared on button up and when a drag starts, so one press starts
        /// at most one drag.
        /// </summary>
        private Point? dragStart = null;
        /// <summary>
        /// Row index under the pointer at button down; -1 when the press was not on a row, which
        /// blocks the drag.
        /// </summary>
        private int dragIndex = -1;

        public event Action<DropInfo> OnDrop;
        public event Func<DragInfo, bool> IsSelectedItemDraggable;
        public event Func<DropInfo, DragInfo.eDropTarget> GetDragTarget;

        public ListViewDragDropManager(ListBox listBox, string subResource)
        {
            this.listBox = listBox;
            this.subResource = subResource;
            listBox.AllowDrop = true;
            listBox.PreviewMouseLeftButtonDown += (s, e) => { dragIndex = indexAt(e.OriginalSource); dragStart = e.GetPosition(listBox); };
            listBox.PreviewMouseLeftButtonUp += (s, e) => dragStart = null;
            listBox.PreviewMouseMove += onMouseMove;
            listBox.DragOver += (s, e) => { e.Effects = targetOf(e) == DragInfo.eDropTarget.isNoTarget ? DragDropEffects.None : DragDropEffects.Move; e.Handled = true; };
            listBox.Drop += onDropped;
        }

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed || dragIndex < 0)
                return;
            Vector moved = e.GetPosition(listBox) - dragStart.Value;
            // The drag starts only once the pointer has moved at least the system minimum on one
            // axis, so a plain click still just selects a row.
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            dragStart = null;
            DragInfo dragInfo = new DragInfo() { Index = dragIndex, Subresource = subResource };
            if (IsSelectedItemDraggable?.Invoke(dragInfo) == true)
                DragDrop.DoDragDrop(listBox, new DataObject(typeof(DragInfo), dragInfo), DragDropEffects.Move);
        }

        private DropInfo dropInfoOf(DragEventArgs e)
        {
            // Data from other drag sources carries no DragInfo, so null here means no target.
            DragInfo dragInfo = e.Data.GetData(typeof(DragInfo)) as DragInfo;
            if (dragInfo == null)
                return null;
            int index = indexAt(e.OriginalSource);
            // A drop on empty space appends: with 5 rows, InsertIndex is 5 and DropOnEmptySpace is
            // true.
            return new DropInfo() { DragInfo = dragInfo, Subresource = subResource, InsertIndex = index < 0 ? listBox.Items.Count : index, DropOnEmptySpace = index < 0 };
        }

        private DragInfo.eDropTarget targetOf(DragEventArgs e)
        {
            DropInfo dropInfo = dropInfoOf(e);
            return dropInfo == null || GetDragTarget == null ? DragInfo.eDropTarget.isNoTarget : GetDragTarget(dropInfo);
        }

        private void onDropped(object sender, DragEventArgs e)
        {
            DropInfo dropInfo = dropInfoOf(e);
            if (dropInfo != null && targetOf(e) != DragInfo.eDropTarget.isNoTarget)
                OnDrop?.Invoke(dropInfo);
            e.Handled = true;
        }

        private int indexAt(object source)
        {
            DependencyObject element = source as DependencyObject;
            // Walks up from the element hit to its ListBoxItem container; an element that is not a
            // Visual is followed through the logical tree.
            while (element != null && !(element is ListBoxItem))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            return element == null ? -1 : listBox.ItemContainerGenerator.IndexFromContainer(element);
        }
    }
}
