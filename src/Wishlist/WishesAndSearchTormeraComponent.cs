using System.Threading.Tasks;
using ManagedInterfaces;

namespace Wishlist
{
    /// <summary>
    /// Starts and stops the search and wishes tab: creates its business logic, makes it the wishes
    /// tab's instance and the program's search starter, and loads the wishlists at start-up.
    /// </summary>
    public class WishesAndSearchTormeraComponent : ITormeraComponent
    {
        private readonly ISearchPluginsManaged searchPlugins;
        private readonly ISearchResultsManaged searchResults;
        private readonly IWishlistComponent wishlistComponent;
        private WishesAndSearchBusinessLogic businessLogic = null;

        public WishesAndSearchTormeraComponent(ISearchPluginsManaged searchPlugins, ISearchResultsManaged searchResults, IWishlistComponent wishlistComponent)
        {
            this.searchPlugins = searchPlugins;
            this.searchResults = searchResults;
            this.wishlistComponent = wishlistComponent;
        }

        public override bool initializeBussinessLogic(ITormeraInterfaces tormeraInterfaces, bool appWasStartedByICE)
        {
            businessLogic = new WishesAndSearchBusinessLogic(searchPlugins, searchResults);
            businessLogic.initSearchBusinessLogic(tormeraInterfaces);
            businessLogic.initWishesTabBusinessLogic(tormeraInterfaces, wishlistComponent);
            WishesAndSearchBusinessLogicBase.Instance = businessLogic;
            Search.GUISearchStarter.Instance = new Search.SearchMusicGUISearchStarter(businessLogic);
            // The plain main window has no plugin animation, results list or plugins view to update;
            // searches wait until the plugins are initialized.
            businessLogic.setGUIActions(() => { }, null, () => { }, item => { }, () => { });
            AutoMusicTabBusinessLogic.Instance.initAutoMusicTab(tormeraInterfaces);
            return true;
        }

        public override Task startUp()
        {
            return businessLogic.startUpAsync();
        }

        public override void uninitializeComponent()
        {
            // Nothing to stop if initialisation never ran.
            if (businessLogic != null)
            {
                AutoMusicTabBusinessLogic.Instance.stopAutoMusicTab();
                businessLogic.stopWishesTab();
                businessLogic.CleanUpSearchMusicBusinessLogic();
            }
        }
    }
}
