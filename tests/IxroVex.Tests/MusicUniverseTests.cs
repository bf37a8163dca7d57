using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxroVex;
using Xunit;

namespace IxroVex.Tests
{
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
        }
    }
}
