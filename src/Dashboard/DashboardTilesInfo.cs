/*
 * Holds how many tiles each dashboard section shows; the constructor fills in the defaults, and
 * every count can be changed afterwards.
 */
using ManagedConfig;
using System.Windows;
using System.Windows.Controls;

namespace Dashboard
{
    public class DashboardTilesInfo
    {
        public DashboardTilesInfo()
        {
            // Defaults are four tiles for broadcasts, artists, compilations and capture buttons,
            // and two for each kind of track list.
            this.BroadcastItemsTilesCount = 4;
            this.ArtistsTilesCount = 4;
            this.ArtistTracksTilesCount = 2;
            this.TracksForAnyArtistTilesCount = 2;
            this.CompilationsTilesCount = 4;
            this.CaptureButtonTilesCount = 4;
        }
        public int BroadcastItemsTilesCount { get; set; }
        public int ArtistsTilesCount { get; set; }
        public int ArtistTracksTilesCount { get; set; }
        public int TracksForAnyArtistTilesCount { get; set; }
        public int CompilationsTilesCount { get; set; }
        public int CaptureButtonTilesCount { get; set; }

        public int getArtistsCount(bool dashboard)
        {
            return ArtistsTilesCount;
        }
    }
}
