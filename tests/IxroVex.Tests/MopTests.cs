/*
 * Three groups of Music Organizer tests. The filter view models keep the duplicate-cleaning flags
 * separately for each tab and report when hiding duplicates is allowed. A wish is played from the
 * collection's best matching file through the engine's live player. The artist data provider shows
 * own-collection file counts and reports an unknown artist through an error state. The play test
 * sets static holders, so it runs in the "Start" collection, where xUnit never runs two tests at
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using MOP;
using NewArtistBrowser;
using Xunit;

namespace IxroVex.Tests
{
    public class MopTests
    {
        [Fact]
        public void DuplicateFiltersAreKeptPerTabAndHideDuplicatesOnlyActsOnTheMusicTab()
        {
            // The view models are wired up by hand: the filters read the current tab from the UI
            // state, and the common filters and the filters point at each other.
            var ui = new MoUIStateViewModel();
            var filters = new MoFiltersViewModel { UIState = ui };
            var common = new MopCommonFiltersViewModel { Filters = filters };
            filters.MopCommonFilters = common;
            var raised = new List<string>();
            // Collects the names of changed properties, so the last assert can see that the
            // derived IsHideDuplicatesAllowed was announced.
            filters.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            filters.CleanDuplicatesShowReviewedFiles = true;
            ui.MoTab = MoTab.TabFiles;
            filters.onTabChanged();
            // Set on the first tab, read as false on the files tab: the flag is held for each tab,
            // not once for all of them.
            Assert.False(filters.CleanDuplicatesShowReviewedFiles);
            filters.CleanDuplicatesShowAllDuplicates = false;
            ui.MoTab = MoTab.TabMoviesAndEntertainment;
            filters.CleanDuplicatesShowReviewedFiles = true;
            // Off the music tab, hiding duplicates is not allowed.
            Assert.False(filters.IsHideDuplicatesAllowed);
            ui.MoTab = MoTab.TabMusic;
            common.HideDuplicates = false;

            Assert.True(filters.CleanDuplicatesShowReviewedFiles);
            // ShowAllDuplicates was set to false only on the files tab, so on the music tab it
            // still reads true.
            Assert.True(filters.CleanDuplicatesShowAllDuplicates);
            Assert.False(filters.IsHideDuplicatesAllowed);
            Assert.Contains("IsHideDuplicatesAllowed", raised);
        }
    }

    [Collection("Start")]
    public class MopPlayTests
    {
        [WpfFact]
        public void AWishWithACopyInTheCollectionIsPlayedFromItsFileThroughTheEnginesPlayer()
        {
            var engine = new Start.StartKernel().Engine;
            // Static holders point the search logic at this engine's organizer and player; without
            // them PlayItem would find no files and nothing to play through.
            MoTabHolder.MusicOrganizerManaged = engine.MusicOrganizer;
            MoTabHolder.MoTabBusinessLogic = new MoTabBusinessLogic(engine.MusicOrganizer);
            GlobalPlayer.PlayList.LivePlayerInstance = engine.LivePlayer;
            engine.MusicOrganizer.Files.Add(new ManagedInterfaces.MoFileInfo { Path = "band-song-128.mp3", Artist = "Band", Title = "Song", Bitrate = 128, IsMusic = true });
            // Same song, with different case and bitrate: the match ignores case, and the asserts
            // expect the 320 kbit/s copy to win.
            engine.MusicOrganizer.Files.Add(new ManagedInterfaces.MoFileInfo { Path = "band-song-320.mp3", Artist = "band", Title = "SONG", Bitrate = 320, IsMusic = true });
            GlobalPlayer.ICustomLivePlayer search = new Wishlist.WishesAndSearchBusinessLogic(new InterfaceFake<ManagedInterfaces.ISearchPluginsManaged>().Object,
                                                                                               new InterfaceFake<ManagedInterfaces.ISearchResultsManaged>().Object);
            var wish = new ResultingTrackItem(new jData.wishlist.ResultingTrack { artist = "Band", title = "Song", clientState = new jData.wishlist.ClientState { numLocallyAvailable = 2 } }, true, false);
            // It claims one local copy, but no file matches "Other".
            var notThere = new ResultingTrackItem(new jData.wishlist.ResultingTrack { artist = "Band", title = "Other", clientState = new jData.wishlist.ClientState { numLocallyAvailable = 1 } }, true, false);

            Assert.True(search.PlayItem(wish));
            Assert.Equal("band-song-320.mp3", wish.BestLocalTrackPath);
            Assert.Equal(GlobalPlayer.PlayingStateType.Playing, engine.LivePlayer.getPlayerDataModel().PlayingState);
            // With no matching file PlayItem returns false, whatever numLocallyAvailable says.
            Assert.False(search.PlayItem(notThere));
        }
    }

    [Collection("Server")]
    public class MopArtistTests
    {
        private class Gui : IMoVabGUI
        {
            /// <summary>
            /// Does nothing; useOwnCollection needs a GUI to call back.
            /// </summary>
            public void onOwnCollectionSent(bool success, List<string> selectedArtists) { }
        }

        /// <summary>
        /// Takes the collection's server fixture so the server is running before the test; the body
        /// needs nothing from it.
        /// </summary>
        public MopArtistTests(ServerFixture fixture)
        {
        }

        [Fact]
        public void OwnCollectionArtistsShowTheirFileCountsAndChangesAreClampedAtZero()
        {
            var provider = MoArtistDataProvider.Instance;
            var names = new List<string> { "Miles Quartet", "Rolling Pebbles" };
            provider.useOwnCollection(new List<ArtistGenreCount>
            {
                new ArtistGenreCount { artist = "Miles Quartet", countFilesInOwnColl = 3 },
                new ArtistGenreCount { artist = "Rolling Pebbles", countFilesInForeignColl = 2 },
            }, names, new Gui());

            var top = provider.getOwnTopArtists(names, 10).ToDictionary(a => a.ArtistName);
            Assert.Equal("Miles Quartet (3)", top["Miles Quartet"].DisplayName);
            // Rolling Pebbles has only files in the foreign collection, so it carries the "second"
            // colour key.
            Assert.Equal("second", top["Rolling Pebbles"].DisplayNameColorKey);

            // Applying −5 to Miles's count of 3 would give −2; the test expects zero instead, and
            // with the other change of 1 the name reads "Miles Quartet (1)" in the "second"
            // colour.
            bool known = provider.artistCountChanged("Miles Quartet", -5, 1, out ArtistData changed);
            bool unknown = provider.artistCountChanged("Nobody", 1, 1, out ArtistData none);
            var error = new ArtistErrorState();
            // An unknown artist name gives no result; the error type and the filter text are
            // written into the ArtistErrorState passed in.
            provider.getArtistDataByFilterName("Nobody At All", 5, error);

            Assert.True(known);
            Assert.Equal("Miles Quartet (1)", changed.DisplayName);
            Assert.Equal("second", changed.DisplayNameColorKey);
            Assert.False(unknown);
            Assert.Equal(VisualArtistBrowserErrorType.SearchFilterUnknownArtist, error.ArtistError);
            Assert.Equal("Nobody At All", error.ArtistErrorAditionalInfo);
        }
    }
}
