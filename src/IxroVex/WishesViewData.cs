/*
 * Holds a plain container of four wish counts and one process-wide object that tracks the sort
 * method chosen for the wishes view. The object reads the stored sort method when it is created
 * and saves every later change back to ManagedConfig.CMusicFinderConfig.
 */
using System;
using ManagedInterfaces;

namespace IxroVex
{
    public class WishesCounters
    {
        public int artistsCount = 0;
        public int albumsCount = 0;
        public int albumTracksCount = 0;
        public int tracksCount = 0;

        public WishesCounters() { }
        public WishesCounters(int artists, int albums, int albumTracks, int tracks)
        {
            artistsCount = artists;
            albumsCount = albums;
            albumTracksCount = albumTracks;
            tracksCount = tracks;
        }
    }

    public class WishesViewData : BindableObject
    {
        /// <summary>
        /// Stays ByOrder when the stored value is not a member of WishesSortMethod.
        /// </summary>
        WishesSortMethod currentSortMethod = WishesSortMethod.ByOrder;

        private WishesViewData()
        {
            readCurrentSortMethodFromRegistry();
        }

        public static WishesViewData Instance { get; } = new WishesViewData();

        public WishesSortMethod CurrentSortMethod
        {
            get
            {
                return currentSortMethod;
            }
            set
            {
                // The value is saved only when it actually changes, so setting the current method
                // again does not write to the config.
                if (SetAndNotify(ref currentSortMethod, value, nameof(CurrentSortMethod)))
                {
                    ManagedConfig.CMusicFinderConfig.Instance.WishesSortMethod = (int)value;
                }
            }
        }

        private void readCurrentSortMethodFromRegistry()
        {
            int lastSelectedSortMethod = ManagedConfig.CMusicFinderConfig.Instance.WishesSortMethod;
            // A stored number that matches no enum member is ignored, which keeps the default.
            if (Enum.IsDefined(typeof(WishesSortMethod), lastSelectedSortMethod))
            {
                CurrentSortMethod = (WishesSortMethod)lastSelectedSortMethod;
            }
        }
    }
}
