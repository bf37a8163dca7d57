using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxroVex;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class MusicUniverseTests
    {
        /// <summary>
        /// At zoom 1 only the "points" band applies (floor 0.04): an item exactly at the floor is
        /// shown, one below it is not, and every shown item is drawn as a point. (The map's genre
        /// items hold a WPF element, so this runs where WPF loads.)
        /// </summary>
        [WpfFact]
        public void ItemsFromTheLowestThresholdUpAreShownAsPointsAtFullView()
        {
            var model = new MusicUniverseDataModel();
            var items = new[] { 0.9, 0.5, 0.04, 0.01 }
                .Select((v, i) => (MusicUniverseBaseItem)new MusicUniverseArtistItemData(i, "a" + i, v, new Point(0.5, 0.5), "u" + i, null, 0, 0, model))
                .ToList();
            model.ArtistsSectionDataModel.Init(items);

            var shown = model.ArtistsSectionDataModel.GetItemsToDisplay();

            Assert.Equal(new[] { 0.9, 0.5, 0.04 }, shown.Select(i => i.Visability));
            Assert.All(shown, i => Assert.Equal(MusicUniverseItemSize.points, i.ItemSize));

            // edited item sizes for more zoom levels than the defaults, without the separator line:
            // the visibility thresholds stay as they were
            var section = model.ArtistsSectionDataModel;
            section.AlgDataTextFormat = string.Join(System.Environment.NewLine, new[] { 1, 2, 3, 4, 5 }.Select(z => new MUAlgorithmSuportingPoints(z, new[] { 0.8, 0.3 }).ToString()));
            section.CmdAlgFixedAmountItems.Execute(null);
            Assert.Equal(new[] { 0.9, 0.5, 0.04 }, section.GetItemsToDisplay().Select(i => i.Visability));
        }

        /// <summary>
        /// The map that ships with the program (found in the program's folder) loads into the
        /// map's sections: the whole map shows its top genres (under the catalogue's genre UIDs)
        /// and its artists, and an artist is proposed by name from it. Each genre it draws is in the catalogue:
        /// picked, it lists top artists and top songs (the music search's requests for a genre).
        /// </summary>
        [WpfFact]
        public void TheShippedMapLoadsItsGenresAndArtists()
        {
            var model = new MusicUniverseDataModel();
            model.LoadDataFile("default", true);

            Assert.Equal(2, model.DebugDataModel.ArtistCnt);
            Assert.Contains(model.GenresSectionDataModel.GenreList, g => g.Text == "Jazz" && g.UId == "g-jazz" && ((MusicUniverseGenreItemData)g).Opacity == 1.0);
            Assert.Equal(2, model.ArtistsSectionDataModel.GetItemsToDisplay().Count);
            Assert.Equal("a-miles", model.SearchDataModel.SearchProposalDelegate("miles", 5).artists.Single().artistUID);
            Assert.All(model.GenresSectionDataModel.GenreList, genre =>
            {
                Assert.NotEmpty(IxroVex.TormeraServerAPI.ArtistBrowserAPI.getArtistsOfGenreOrFavlist(genre.UId, "search", 10).data);
                Assert.NotEmpty(IxroVex.TormeraServerAPI.ArtistBrowserAPI.getGenreCompilations(genre.UId, new IxroVex.TormeraServerAPI.TimePeriodOrRecentness(true, "year_all")).data);
            });
        }
    }
}
