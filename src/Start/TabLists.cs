using System.Windows.Controls.Primitives;
using GlobalPlayer;
using SolneTor;

namespace IxroVex.Start
{
    /// <summary>
    /// What each tab view's list does with the shared item display and player bar, as the program's
    /// lists expect of their views: the selected item is shown in the item display, a double-click plays it.
    /// </summary>
    public static class TabLists
    {
        public static void JoinItemDisplay(Selector list, PlayList playList)
        {
            list.SelectionChanged += (s, e) =>
            {
                ItemDisplayData item = PlayList.convertToItemDisplayData(list.SelectedItem);
                if (e.OriginalSource == list && item != null)
                {
                    playList.applyNewSelectionToItemDisplay(item);
                }
            };
            list.MouseDoubleClick += (s, e) =>
            {
                ItemDisplayData item = PlayList.convertToItemDisplayData(list.SelectedItem);
                if (item is LivingItemDisplayData)
                {
                    // Server items are played through the server's current-playing-item answer.
                    ItemDisplayAndPlayerBusinessLogic.Instance.HandleMouseDblClick(item, playList, playList);
                }
                else if (item != null)
                {
                    playList.playObject(item, true);
                }
            };
        }
    }
}
