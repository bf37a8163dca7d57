using IxroVex.Favorites;
using Xunit;

namespace IxroVex.Tests
{
    public class FavoritesTests
    {
        [Fact]
        public void ModifiedClearsIsNewAndReorderingSetsItAgain()
        {
            var station = new FavoriteStation(7, 1, "list", 0);
            Assert.True(station.IsNew);
            station.Modified = 5;
            Assert.False(station.IsNew);
            station.sortIndex = 3;
            Assert.True(station.IsNew);
        }
    }
}
