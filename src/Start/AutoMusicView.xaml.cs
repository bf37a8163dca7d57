using System.Windows;
using System.Windows.Controls;
using GlobalPlayer;
using ManagedInterfaces;
using Wishlist;

namespace IxroVex.Start
{
    /// <summary>
    /// The auto music part of the Music tab: the values the auto wishlist is generated from, its
    /// regeneration from the active favourites list, its wishes, and start and stop of its
    /// fulfilling.
    /// </summary>
    public partial class AutoMusicView : UserControl
    {
        private readonly AutoMusicTabDataModel dataModel = AutoMusicTabBusinessLogic.Instance.DataModel;
        private readonly IFeaturesValidator featuresValidator;

        public AutoMusicView(IFeaturesValidator featuresValidator, PlayList playList)
        {
            InitializeComponent();
            this.featuresValidator = featuresValidator;
            DataContext = dataModel;
            TabLists.JoinItemDisplay(wishesList, playList);
        }

        private void Regenerate_Click(object sender, RoutedEventArgs e)
        {
            AutoMusicTabBusinessLogic.Instance.regenerateAutoTabWishes(true);
            generated.Text = string.Format("{0} tracks per artist at most, {1}", dataModel.MaxTracksPerArtist, dataModel.ArtistWishesSelection);
            dataModel.refreshWishesView(true, null);
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            dataModel.startWishlistFulfilling(WishlistJobSettingsDialog.SavedMediaType(), featuresValidator);
        }

        private void Stop_Click(object sender, RoutedEventArgs e) { dataModel.stopCurrentWishlistFulfilling(); }
    }
}
