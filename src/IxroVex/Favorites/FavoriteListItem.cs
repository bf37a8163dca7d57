/*
 * Wraps a Favlist record for data binding. Its properties read through to whichever record is
 * current, and SetFavlist swaps the record and announces the changed values. It also holds a
 * separate collection of the list's favorites. The collection starts empty, and the Favorites
 * setter puts an empty collection in place of null, so readers can enumerate it without a null
 * check.
 */
using IxroVex.Utils;
using jData.favorites;
using ManagedInterfaces;
namespace IxroVex.Favorites
{
    /// <summary>
    /// Represents a base view model for a favorite list item.
    /// </summary>
    /// <nolog/>
    public class FavoriteListItem : BindableObject
    {
        #region Variables

        private Favlist favlist;

        /// <summary>
        /// Starts empty so Favorites is non-null even before anything is assigned.
        /// </summary>
        private FavoritesCollection favorites = new FavoritesCollection();
        
        #endregion

        #region Constructor
        
        /// <summary>
        /// Create a new instance of the FavoriteListItem class.
        /// </summary>
        public FavoriteListItem(Favlist favlist)
        {
            this.favlist = favlist;
        }

        #endregion

        #region Public Properties

        public string Uid
        {
            get { return favlist.favlistUID; }
        }

        public int ItemId
        {
            get { return favlist.itemID; }
        }

        public string Name
        {
            get { return favlist.name; }
        }

        public int Count
        {
            get { return favlist.countFavorites; }
        }

        public int ColorIndex
        {
            get { return favlist.colorIndex; }
        }

        public bool IsActive
        {
            get { return favlist.isActive; }
        }

        public FavoritesCollection Favorites
        {
            get { return favorites; } 
            // A null value is replaced by a new empty FavoritesCollection before storing and
            // notifying.
            set { SetAndNotify(ref favorites, value ?? new FavoritesCollection(), "Favorites"); }
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Updates a favlist instance.
        /// </summary>
        /// <param name="favlist">New favlist.</param>
        internal void SetFavlist(Favlist favlist)
        {
            // Only the record reference is replaced; the favorites collection is kept as it is.
            this.favlist = favlist;

            // Only these four names are raised. Uid and ItemId also read from the new record, but
            // no notification is sent for them here.
            Notify("IsActive");
            Notify("Name");
            Notify("Count");
            Notify("ColorIndex");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Refreshes the color index.
        /// </summary>
        public void RefreshColor() => Notify("ColorIndex");

        #endregion
    }
}
