using System.Linq;
using IxroVex.TormeraServerAPI;
using Xunit;

namespace IxroVex.Tests
{
    [Collection("Server")]
    public class WishTests
    {
        public WishTests(ServerFixture fixture)
        {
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
    }
}
