using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// The kernel's music organizer: the user's own collection of music and media files.
    /// </summary>
    public abstract class MusicOrganizerManagedBase
    {
        /// <summary>
        /// Set while the automatic music tab fills its wishes.
        /// </summary>
        public static bool IsAutoTabFulfillingInProgress { get; set; }

        /// <summary>
        /// Set while any wishlist is being filled.
        /// </summary>
        public static bool IsAnyWishlistFulfillingInProgress { get; set; }

        public abstract bool isOwnCollectionEmpty();
        public abstract void LoadSkin();
        public abstract List<string> getMusicArtists();
        public abstract List<MoArtistInfo> getMusicArtistsInfo(string searchText);
        public abstract List<MoFileInfo> getTracks(string searchText, bool onlyMusic);
        public abstract List<MaeCategoryInfo> getMaeCategoriesInfo(string searchText);

        /// <summary>
        /// The best version of a track in the collection, or null when there is none.
        /// </summary>
        public abstract MoFileInfo getBestDuplicate(string artist, string title, bool isVideo);
    }
}
