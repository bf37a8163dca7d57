using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using BelsaTra.ArtistBrowser;
using GlobalPlayer;
using jData.media;
using SearchMusic;
using Wishlist;

namespace IxroVex.Start
{
    /// <summary>
    /// The Music tab: the music search with its proposals and results, the top songs, top artists,
    /// the artist's albums, the map and the news, then the wishes and the auto music (the edition
    /// has no Wishes tab of its own). Everything runs through the wishes and search business logic.
    /// </summary>
    public partial class MusicTabView : UserControl
    {
        private const int ProposalsLimit = 10;

        private readonly WishesAndSearchBusinessLogicBase businessLogic = WishesAndSearchBusinessLogicBase.Instance;
        private RSControls.ContextMenu_StaysOpen browseMenu = null;

        public MusicTabView(StartKernel kernel)
        {
            InitializeComponent();
            DataContext = businessLogic.DataModel;
            PlayList playList = new MusicPlayList(businessLogic);
            TabLists.JoinItemDisplay(resultsList, playList);
            mapTab.Content = new MusicMapView(businessLogic);
            wishesTab.Content = new WishesView(businessLogic, kernel.Engine.getFeaturesValidator(), playList);
            autoMusicTab.Content = new AutoMusicView(kernel.Engine.getFeaturesValidator(), playList);
            sections.SelectedIndex = (int)businessLogic.DataModel.SelectedTab;
            // The business logic switches the section too (a navigation, the search starter).
            businessLogic.DataModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(SearchMusicDataModel.SelectedTab))
                {
                    Dispatcher.BeginInvoke(new Action(() => sections.SelectedIndex = (int)businessLogic.DataModel.SelectedTab));
                }
            };
        }

        private SearchMusicDataModel DataModel => businessLogic.DataModel;

        /// <summary>
        /// Entering a section of the search makes it the data model's tab and shows the main item
        /// there; the results stay below the sections that have any.
        /// </summary>
        private void Sections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.Source != sections)
            {
                return;
            }
            int index = sections.SelectedIndex;
            resultsPanel.Visibility = index >= 0 && index < (int)SearchTabType.News ? Visibility.Visible : Visibility.Collapsed;
            if (index >= 0 && index <= (int)SearchTabType.News && DataModel.SelectedTab != (SearchTabType)index)
            {
                DataModel.SelectedTab = (SearchTabType)index;
                DataModel.onTabWasSwitched();
                businessLogic.applyMainItemSelectionInCurrentTab();
            }
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = searchBox.Text;
            if (text.Length == 0)
            {
                showProposals(new List<SearchProposalItem>());
                return;
            }
            Task.Run(() => businessLogic.getCustomSearchProposalResults(text, ProposalsLimit)).ContinueWith(t =>
            {
                // Answers for a text the user has already changed are dropped.
                if (!t.IsFaulted && text == searchBox.Text)
                {
                    showProposals(proposalsOf(t.Result));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// The proposals of the server's (or the map's) answer: artists, genres, tracks.
        /// </summary>
        private static List<SearchProposalItem> proposalsOf(SearchProposalResults results)
        {
            List<SearchProposalItem> proposals = new List<SearchProposalItem>();
            if (results != null)
            {
                proposals.AddRange(results.artists.Select(a => new ArtistProposal(a.artistUID, a.artist, a.coverUrl)));
                proposals.AddRange(results.genres.Select(g => new GenreProposal(g.genreUID, g.genre)));
                proposals.AddRange(results.tracks.Select(t => string.IsNullOrEmpty(t.artist) ? new TrackProposal(t.trackUID, t.title)
                                                                                             : (SearchProposalItem)new ArtistTrackProposal(null, t.artist, t.trackUID, t.title)));
            }
            return proposals;
        }

        private void showProposals(List<SearchProposalItem> proposals)
        {
            proposalsList.ItemsSource = proposals;
            proposalsList.Visibility = proposals.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A chosen proposal is searched on the search section; on the top songs, top artists, map
        /// and news sections it becomes their main item.
        /// </summary>
        private void Proposals_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SearchProposalItem proposal = proposalsList.SelectedItem as SearchProposalItem;
            if (proposal == null)
            {
                return;
            }
            showProposals(new List<SearchProposalItem>());
            if (DataModel.IsSearchTabSelected || sections.SelectedIndex > (int)SearchTabType.News)
            {
                businessLogic.searchNewProposal(proposal, SearchTabType.Search);
            }
            else
            {
                businessLogic.selectMainItemInCurrentTab(proposal);
            }
            sections.SelectedIndex = (int)DataModel.SelectedTab;
        }

        /// <summary>
        /// The menu of the entries beside the proposals (favourites, top charts, my music, genres):
        /// the button opens it and closes it again; choosing an entry closes it.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            if (browseMenu?.IsOpen == true)
            {
                browseMenu.closeContextMenu();
                return;
            }
            browseMenu = businessLogic.createProposalsBrowsingUserControl();
            browseMenu.PlacementTarget = (UIElement)sender;
            browseMenu.IsOpen = true;
        }

        private void Record_Click(object sender, RoutedEventArgs e) { businessLogic.Record(DataModel.BuildSearchResultList(resultsList.SelectedItems)); }
        private void RecordAsAudio_Click(object sender, RoutedEventArgs e) { businessLogic.RecordAsAudio(DataModel.BuildSearchResultList(resultsList.SelectedItems)); }
        private void StopRecord_Click(object sender, RoutedEventArgs e) { businessLogic.StopRecord(DataModel.BuildSearchResultList(resultsList.SelectedItems).Where(r => r.TormeraItem?.IsProcessing == true).ToList()); }

        /// <summary>
        /// Toggles the wish of each item selected in the list the button names (its Tag).
        /// </summary>
        private void Wish_Click(object sender, RoutedEventArgs e)
        {
            ListBox list = (ListBox)((FrameworkElement)sender).Tag;
            foreach (IWishableItem item in list.SelectedItems.OfType<IWishableItem>().ToList())
            {
                businessLogic.setItemWishedState(item, !item.isWished());
            }
        }

        private void Results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource == resultsList && resultsList.SelectedItem is SearchResultData result)
            {
                businessLogic.LoadSearchResultExtraInfoAndPreview(result);
            }
        }

        /// <summary>
        /// The artist's tracks as a list or by album: the search runs again in the new view mode.
        /// </summary>
        private void ViewMode_Click(object sender, RoutedEventArgs e)
        {
            businessLogic.startSearchForCurrentProposal(false);
        }

        private void Albums_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (albumsList.SelectedItem is SearchAlbumData album && album != DataModel.CurrentSelectedAlbum)
            {
                DataModel.CurrentSelectedAlbum = album;
                businessLogic.refreshCurrentAlbumTracks();
            }
        }

        private void Compilations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (compilationsList.SelectedItem is CompilationGuiItemData compilation && compilation != DataModel.CurrentSelectedCompilation)
            {
                businessLogic.searchNewProposal(compilation.getProposal(), null, true);
                DataModel.CurrentSelectedCompilation = compilation;
            }
        }

        private void Artists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (artistsList.SelectedItem is SearchArtistGUIData artist && artist != DataModel.SelectedTopArtist)
            {
                DataModel.SelectedTopArtist = artist;
                businessLogic.searchNewProposal(new ArtistProposal(artist.getArtistData()), null);
            }
        }

        private void RefreshTopSongs_Click(object sender, RoutedEventArgs e) { businessLogic.refreshTopSongsTabCompilations(); }

        /// <summary>
        /// The recentness menu of the main item; choosing an option loads the top songs again.
        /// </summary>
        private void Recentness_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = new ContextMenu { PlacementTarget = recentnessButton };
            foreach (RecentnessOptionMenuItem option in DataModel.GetRecentness_MenuItems())
            {
                menu.Items.Add(option.getMenuItem(chosen => businessLogic.updateRecentnessOption(chosen, true)));
            }
            menu.IsOpen = true;
        }

        private void RefreshNews_Click(object sender, RoutedEventArgs e) { businessLogic.refreshNewsData(DataModel.MainItemSelection); }

        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e.Uri.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// The Music tab's play list: its items (search results, wishes) are played by the search and
    /// wishes business logic, the list's custom player.
    /// </summary>
    internal class MusicPlayList : PlayList
    {
        public MusicPlayList(ICustomLivePlayer player)
        {
            customLivePlayer = player;
        }
    }
}
