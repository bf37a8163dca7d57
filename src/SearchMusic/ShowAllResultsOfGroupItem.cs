using jData;

namespace SearchMusic
{
    /// <summary>
    /// "Show all results" row below a group that has more results on the server. It shares the
    /// group's list item, so ShowAll expands that group.
    /// </summary>
    public class ShowAllResultsOfGroupItem : SearchMusicItemBase
    {
        public ShowAllResultsOfGroupItem(ListItem groupListItem, ShowAllHandler showAllHandler)
            : base(groupListItem, false)
        {
            this.showAllHandler = showAllHandler;
            IsPlayable = false;
        }
    }
}
