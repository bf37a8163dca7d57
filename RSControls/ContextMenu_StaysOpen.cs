using System.Windows.Controls;

namespace RSControls
{
    /// <summary>
    /// A context menu that stays open until its owner closes it with closeContextMenu.
    /// </summary>
    public class ContextMenu_StaysOpen : ContextMenu
    {
        public ContextMenu_StaysOpen()
        {
            StaysOpen = true;
        }

        public void closeContextMenu()
        {
            IsOpen = false;
        }
    }
}
