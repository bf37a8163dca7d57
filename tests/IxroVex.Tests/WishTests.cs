/*
 * Checks the wishlist and wish logic against the shared test server: listing wishlists in
 * WishesTabDataModel, building an automatic music wishlist from a favourites list, resolving
 * wishes given by name to ids, and comparing wishes with each other. The server-backed tests
 * create their data through WishlistAPI and FavoritesAPI and read it back through the same API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex.TormeraServerAPI;
using jData.favorites;
using Wishlist;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class WishTests
    {
        // WishlistAPI's error texts come from the WPF resources: runs where WPF loads.
        [WpfFact]
        public void WishlistsFromTheServerAreListedByNameBeforeTheCreateButton()
        {
            // Created in reverse alphabetical order, so the ordering assertion below cannot pass
            // merely because of creation order.
            WishlistAPI.createWishlist("Zeta", false);
            WishlistAPI.createWishlist("Alpha", false);
            var model = new WishesTabDataModel();

            var loaded = WishlistAPI.getWishlistsAsync().Result;
            // Each server wishlist is wrapped in a WishlistItem with a client id before the model
            // lists it.
            model.initAllWishlists(loaded.data.Select(w => new WishlistItem(w, "client-1")).ToList());

            var names = model.WishlistsListboxItems.Select(w => w.WishlistName).ToList();
            Assert.True(names.IndexOf("Alpha") < names.IndexOf("Zeta"));
            // The create-new button is a shared static item, so it is checked by reference and
            // must come last.
            Assert.Same(WishlistItem.ButtonItem_CreateNew, model.WishlistsListboxItems.Last());
            var alpha = model.getWishlistByName("Alpha");
            Assert.Equal("Alpha", WishesTabDataModel.getWishlistNameFromUID(alpha.WishlistUID));
            // the same wishlist is not listed twice
            Assert.False(model.addWishlistItem(new WishlistItem("Alpha", 0, alpha.WishlistUID, 999)));
        }

        [Fact]
        public void AutoMusicWishesAreTheArtistsOfTheFavouritesListAndWithSpreadTheirSimilarOnes()
        {
            var auto = WishlistAPI.getAutoMusicWishlistAsync("client-auto").Result;
            // the first list made may be the active one, which the favourites view would load: it stays empty
            string empty = ((Favlist)FavoritesAPI.New("Nothing yet", 1).Request()).favlistUID, jazz = ((Favlist)FavoritesAPI.New("Jazz picks", 2).Request()).favlistUID;
            FavoritesAPI.Add(jazz, new[] { "a-miles" }).Request();
            Func<string, double, IEnumerable<string>> generate = (favlist, spread) =>
            {
                // Asks for up to 20 wishes from the given favourites list with the given spread,
                // checks the strategy each time, then returns the auto wishlist's artist ids in
                // list order.
                var response = WishlistAPI.generate(auto.wishlistUID, favlist, 20, spread, 0.8);
                Assert.Equal(ArtistWishesSelectionType.TopHitsOnly, response.strategy);
                return WishlistAPI.getWishes(true, auto.wishlistUID, null, false, WishesSortMethod.ByOrder, null).data.Cast<jData.wishlist.Artist>().Select(a => a.artistUID);
            };

            // Spread 0 yields only the favourite artist, 0.5 adds one similar artist, and the
            // empty favourites list yields nothing even with spread.
            Assert.Equal(new[] { "a-miles" }, generate(jazz, 0));
            Assert.Equal(new[] { "a-miles", "a-trane" }, generate(jazz, 0.5));
            Assert.Empty(generate(empty, 0.5));
            // Both favourites lists are deleted so they do not stay on the shared server.
            FavoritesAPI.Delete(jazz).Request();
            FavoritesAPI.Delete(empty).Request();
        }

        // The wishes business logic holds WPF types: runs where WPF loads.
        [WpfFact]
        public void WishesAddedByNameAreLookedUpOnceAndUnknownNamesAreSkipped()
        {
            // Wishes without a UID are looked up by name: the unknown artist drops out, and the
            // artist given once by name and once with its UID appears once, so two ids come back
            // in order.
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
            // Names compare without regard to case and UIDs are ignored, while a different album,
            // another wish type, or an artist wish against an artist-album wish does not match.
            Assert.True(album.isSameWish(new ArtistAlbumWish("u2", "abba", "ARRIVAL")));
            Assert.False(album.isSameWish(new ArtistAlbumWish("u1", "ABBA", "Waterloo")));
            Assert.False(album.isSameWish(new CompilationWish("u1", "Arrival")));
            Assert.False(new ArtistWish("u1", "ABBA").isSameWish(album));
            Assert.True(new ArtistWish("a1", "ABBA").isSameWish(new ArtistWish("a2", "abba")));
            Assert.True(new CompilationWish("c1", "Top 40").isSameWish(new CompilationWish("c2", "top 40", null, "c2")));

            // An album wish names a new wishlist after the album, an artist wish after the artist.
            Assert.Equal("Arrival", album.getNameForNewWishlistCreatedFromThisWish());
            Assert.Equal("ABBA", new ArtistWish("a1", "ABBA").getNameForNewWishlistCreatedFromThisWish());
        }
    }
}
