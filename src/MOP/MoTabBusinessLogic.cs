using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dashboard;
using GlobalPlayer;
using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// The music organizer tab business logic: the tab's view model, the own collection's artists
    /// for the artist panel, and playing a local file through the engine's player.
    /// </summary>
    public class MoTabBusinessLogic : IMoTabBusinessLogic
    {
        private readonly MusicOrganizerManagedBase musicOrganizer;
        private readonly MoTabViewModel viewModel = new MoTabViewModel();
        private readonly PlayList playList = new PlayList();

        /// <summary>
        /// The first device can import and export from the start; the second is not set.
        /// </summary>
        public MoTabBusinessLogic(MusicOrganizerManagedBase musicOrganizer)
        {
            this.musicOrganizer = musicOrganizer;
            viewModel.FirstDevice = new MoDeviceViewModel(true);
            viewModel.SecondDevice = new MoDeviceViewModel(false);
        }

        public MoTabViewModel getViewModel()
        {
            return viewModel;
        }

        /// <summary>
        /// The own collection's artists, each once, with their file counts, as the artist panel
        /// sends them to the server.
        /// </summary>
        public List<ArtistGenreCount> getOwnArtists()
        {
            return musicOrganizer.getMusicArtistsInfo(string.Empty)
                                 .Select(a => new ArtistGenreCount { artist = a.Artist, countFilesInOwnColl = a.TrackCount }).ToList();
        }

        /// <summary>
        /// The file is handed to the engine's player as a local track; the item shown and played
        /// stays the caller's (a wish whose local copy this is).
        /// </summary>
        public bool playPath(string path)
        {
            GlobalTrackItem track = new GlobalTrackItem(new MoFileInfo { Path = path, Title = Path.GetFileNameWithoutExtension(path), IsMusic = true });
            return playList.playItemX(track.getDisplayItem(), true);
        }
    }
}
