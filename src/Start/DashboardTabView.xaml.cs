/*
 * Binds the dashboard business logic's data model, joins the item list to the kernel's dashboard
 * playlist and connects the proposals panel to the dialog API's web data model. The home and
 * proposals requests wait until the control is first loaded. The dashboard buttons, the search box
 * and the list selection pass straight to the dashboard logic. The favourites part works through
 * the shared FavoritesBusinessLogic instance. List actions use the list selected in favLists, new
 * lists and recolouring use the colour index picked in colours, and adding falls back to the
 * active list when none is selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dashboard;
using Dialog_API;
using IxroVex.AutoRipContext;
using IxroVex.Favorites;

namespace IxroVex.Start
{
    /// <summary>
    /// The Dashboard tab: the dashboard's items with its search and Home, the server's proposals
    /// panel, and the favourite lists with the active list's favourites.
    /// </summary>
    public partial class DashboardTabView : UserControl
    {
        private readonly DashboardBusinessLogic logic;
        private readonly FavoritesBusinessLogic favoritesLogic = FavoritesBusinessLogic.Instance;
        private readonly Action navigateProposals;

        public DashboardTabView(StartKernel kernel)
        {
            InitializeComponent();
            logic = kernel.DashboardComponent.getBusinessLogic();
            DataContext = logic.DataModel;
            TabLists.JoinItemDisplay(items, kernel.DashboardPlaylist);
            // FollowAddress returns an action that is stored here and run only in onFirstLoaded,
            // so the proposals panel does not navigate during construction.
            navigateProposals = TabLists.FollowAddress(proposals, DialogAPI.Instance.dashboardProposalsWebCtrlDataModel);
            // Colour indices 0 to 7, with 0 selected at the start so that the (int) casts of
            // colours.SelectedItem in NewList_Click and ColourList_Click always find a value.
            colours.ItemsSource = Enumerable.Range(0, 8).ToList();
            colours.SelectedIndex = 0;
            Loaded += onFirstLoaded;
        }

        /// <summary>
        /// From the first showing on the dashboard asks the server and follows session changes.
        /// </summary>
        private void onFirstLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooking the handler limits the home and proposals requests to the first Loaded
            // event; WPF raises Loaded again each time the control is put back into a visual tree,
            // for example when its tab is shown again.
            Loaded -= onFirstLoaded;
            logic.IsViewInitialized = true;
            logic.navigateHome();
            navigateProposals();
        }

        private void Home_Click(object sender, RoutedEventArgs e) { logic.navigateHome(); }
        private void Search_Click(object sender, RoutedEventArgs e) { logic.search(); }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                logic.search();
            }
        }

        private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logic.setSelectedItems(items.SelectedItems);
        }

        private FavoriteListItem SelectedList => favLists.SelectedItem as FavoriteListItem;

        private async void NewList_Click(object sender, RoutedEventArgs e)
        {
            string name = NamePrompt.Ask(this, "New favourite list", string.Empty);
            if (name != null)
            {
                await favoritesLogic.NewAsync(name, (int)colours.SelectedItem);
            }
        }

        private async void RenameList_Click(object sender, RoutedEventArgs e)
        {
            FavoriteListItem list = SelectedList;
            // With no list selected, the prompt is skipped and name stays null, so no rename is
            // requested.
            string name = list == null ? null : NamePrompt.Ask(this, "Rename favourite list", list.Name);
            if (name != null)
            {
                await favoritesLogic.RenameAsync(list, name);
            }
        }

        private async void DeleteList_Click(object sender, RoutedEventArgs e) { await favoritesLogic.DeleteAsync(SelectedList); }
        private async void ActivateList_Click(object sender, RoutedEventArgs e) { await favoritesLogic.SetFavoriteAsync(SelectedList); }
        private async void ColourList_Click(object sender, RoutedEventArgs e) { await favoritesLogic.SetColorAsync(SelectedList, (int)colours.SelectedItem); }

        /// <summary>
        /// The selected stations and artists go to the selected list, or to the active one.
        /// </summary>
        private async void AddFavorites_Click(object sender, RoutedEventArgs e)
        {
            // A radio list item gives its stream UID and a global artist item gives its artist
            // UID; any other item, or one whose info is missing, leaves null in the array.
            string[] uids = items.SelectedItems.Cast<object>()
                                 .Select(i => (i as RTListServerItem)?.StreamItem?.StreamUID ?? (i as GlobalArtistItem)?.ServerInfo?.artistUID).ToArray();
            await favoritesLogic.AddAsync(SelectedList ?? favoritesLogic.DataModel.ActiveList, uids);
        }

        private async void RemoveFavorites_Click(object sender, RoutedEventArgs e)
        {
            // Removal works on the active list whatever is selected in favLists, because the
            // favourites view shows the active list's favourites.
            await favoritesLogic.RemoveAsync(favoritesLogic.DataModel.ActiveList, favorites.SelectedItems.Cast<IFavoriteItem>().Select(f => f.Uid).ToArray());
        }
    }
}
