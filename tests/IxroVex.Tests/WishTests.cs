using System.Linq;
using IxroVex.TormeraServerAPI;
using Wishlist;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class WishTests
    {
        private readonly ServerFixture fixture;

        public WishTests(ServerFixture fixture)
        {
            this.fixture = fixture;
        }

        // WishlistAPI's error texts come from the WPF resources: runs where WPF loads.
        [WpfFact]
        public void WishlistsFromTheServerAreListedByNameBeforeTheCreateButton()
        {
            WishlistAPI.createWishlist("Zeta", false);
            WishlistAPI.createWishlist("Alpha", false);
            var model = new WishesTabDataModel();

            var loaded = WishlistAPI.getWishlistsAsync().Result;
            model.initAllWishlists(loaded.data.Select(w => new WishlistItem(w, "client-1")).ToList());

            var names = model.WishlistsListboxItems.Select(w => w.WishlistName).ToList();
            Assert.True(names.IndexOf("Alpha") < names.IndexOf("Zeta"));
            Assert.Same(WishlistItem.ButtonItem_CreateNew, model.WishlistsListboxItems.Last());
            var alpha = model.getWishlistByName("Alpha");
            Assert.Equal("Alpha", WishesTabDataModel.getWishlistNameFromUID(alpha.WishlistUID));
            // the same wishlist is not listed twice
            Assert.False(model.addWishlistItem(new WishlistItem("Alpha", 0, alpha.WishlistUID, 999)));
        }

        [Fact]
        public void AutoMusicWishlistIsRegeneratedFromTheActiveFavourites()
        {
            var auto = WishlistAPI.getAutoMusicWishlistAsync("client-auto").Result;

            var response = WishlistAPI.generate(auto.wishlistUID, "fav-1", 20, 0.5, 0.8);
            Assert.True(fixture.Received("/wishlist/" + auto.wishlistUID + "/wishes/generate", "fav-1"));
            Assert.Equal(ArtistWishesSelectionType.TopHitsOnly, response.strategy);
        }

        // The wishes business logic holds WPF types: runs where WPF loads.
        [WpfFact]
        public void WishesAddedByNameAreLookedUpOnceAndUnknownNamesAreSkipped()
        {
            var uids = WishesAndSearchBusinessLogicBase.obtainValidWishUIDs(new BaseWish[]
            {
                new ArtistWish(null, "Nobody Known"),
                new ArtistWish(null, "Miles Quartet"),
                new TrackWish(null, "Rolling Pebbles", "Road Song"),
                new ArtistWish("a-miles", "Miles Quartet"),
            });

            Assert.Equal(new[] { "a-miles", "t-road" }, uids);
        }

        [Fact]
        public void WishesAreTheSameByKindAndNamesIgnoringCaseButNotByUid()
        {
            var album = new ArtistAlbumWish("u1", "ABBA", "Arrival");
            Assert.True(album.isSameWish(new ArtistAlbumWish("u2", "abba", "ARRIVAL")));
            Assert.False(album.isSameWish(new ArtistAlbumWish("u1", "ABBA", "Waterloo")));
            Assert.False(album.isSameWish(new CompilationWish("u1", "Arrival")));
            Assert.False(new ArtistWish("u1", "ABBA").isSameWish(album));
            Assert.True(new ArtistWish("a1", "ABBA").isSameWish(new ArtistWish("a2", "abba")));
            Assert.True(new CompilationWish("c1", "Top 40").isSameWish(new CompilationWish("c2", "top 40", null, "c2")));

            Assert.Equal("Arrival", album.getNameForNewWishlistCreatedFromThisWish());
            Assert.Equal("ABBA", new ArtistWish("a1", "ABBA").getNameForNewWishlistCreatedFromThisWish());
        }
    }
}
