using System.Collections.ObjectModel;
using ManagedInterfaces;
using IxroVex.Favorites;

namespace SearchMusic
{
    /// <summary>
    /// Source of the favourites sub menu of the search proposal drop-down: the user's favourite
    /// lists, linked to the search data model that shows the selection.
    /// </summary>
    public class SearchStyleItemDataModel : BindableObject
    {
        public static SearchStyleItemDataModel Instance { get; } = new SearchStyleItemDataModel();

        private SearchStyleItemDataModel()
        {
        }

        private SearchMusicDataModel searchMusicDataModel = null;
        public SearchMusicDataModel SearchMusicDataModel
        {
            get
            {
                return searchMusicDataModel;
            }
            set
            {
                SetAndNotify(ref searchMusicDataModel, value, "SearchMusicDataModel");
            }
        }

        public ObservableCollection<FavoriteListItem> StyleCollection
        {
            get
            {
                return FavoritesDataModel.Instance.AllFavLists;
            }
        }
    }
}
