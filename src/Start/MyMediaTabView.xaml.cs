using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dialog_API;
using ManagedInterfaces;
using MOP;
using NewArtistBrowser;
using SearchMusic;

namespace IxroVex.Start
{
    /// <summary>
    /// The MyMedia tab (the music organizer): the tab view model's devices, export state, filters
    /// and progress panels, and the artist panel: the own collection's artists and, once the
    /// collection is sent to the server, its artists there. A double-click on an artist searches it
    /// in the Music tab.
    /// </summary>
    public partial class MyMediaTabView : UserControl, IMoVabGUI
    {
        private const int MaxServerArtists = 50;
        private readonly MoTabBusinessLogic logic = (MoTabBusinessLogic)MoTabHolder.MoTabBusinessLogic;
        private List<ArtistGenreCount> collection = new List<ArtistGenreCount>();

        public MyMediaTabView()
        {
            InitializeComponent();
            DataContext = logic.getViewModel();
            moTab.ItemsSource = Enum.GetValues(typeof(MoTab));
            Loaded += onFirstLoaded;
        }

        private void onFirstLoaded(object sender, RoutedEventArgs e)
        {
            Loaded -= onFirstLoaded;
            refreshArtists();
        }

        private void MoTab_SelectionChanged(object sender, SelectionChangedEventArgs e) { logic.getViewModel().Filters.onTabChanged(); }
        private void ResetFilters_Click(object sender, RoutedEventArgs e) { logic.getViewModel().Filters.resetFilterTab(); }
        private void RefreshArtists_Click(object sender, RoutedEventArgs e) { refreshArtists(); }

        /// <summary>
        /// Reads the collection's artists and shows all of them on the server.
        /// </summary>
        private void refreshArtists()
        {
            collection = logic.getOwnArtists();
            List<string> names = collection.Select(a => a.artist).ToList();
            ownArtists.ItemsSource = names;
            MoArtistDataProvider.Instance.useOwnCollection(collection, names, this);
        }

        private void ShowSelected_Click(object sender, RoutedEventArgs e)
        {
            List<string> selected = ownArtists.SelectedItems.Cast<string>().ToList();
            MoArtistDataProvider.Instance.useOwnCollection(collection, selected.Count > 0 ? selected : collection.Select(a => a.artist).ToList(), this);
        }

        /// <summary>
        /// The server has the collection: its artists for the selection are asked for off the UI thread.
        /// </summary>
        public void onOwnCollectionSent(bool success, List<string> selectedArtists)
        {
            status.Text = success ? string.Empty : "The collection could not be sent to the server.";
            if (success)
            {
                Task.Run(() => MoArtistDataProvider.Instance.getOwnTopArtists(selectedArtists, MaxServerArtists))
                    .ContinueWith(t => topArtists.ItemsSource = t.Result, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        private void OwnArtists_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ownArtists.SelectedItem is string name)
            {
                MoArtistDataProvider.Instance.RequestArtistUid(name, uid => Dispatcher.BeginInvoke(new Action(() => searchArtist(uid, name))));
            }
        }

        private void TopArtists_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (topArtists.SelectedItem is ArtistData artist)
            {
                searchArtist(artist.ArtistUID, artist.ArtistName);
            }
        }

        private static void searchArtist(string uid, string name)
        {
            MainWndBase.NavigateToItemFromOtherTab?.Invoke(TormeraTabViews.Music, new MusicSearchArtist
            {
                ArtistUID = uid, ArtistName = name, OpenTab = MusicSearchItem.getOpenTabValue(TormeraTabViews.Music, SearchTabType.Search)
            });
        }
    }
}
