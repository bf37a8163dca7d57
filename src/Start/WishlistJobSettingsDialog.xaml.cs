using System;
using System.Windows;

namespace IxroVex.Start
{
    /// <summary>
    /// The wishlist job settings dialog over WishlistJobSettingsDialogDataModel: shows the saved
    /// settings, OK saves them; the fulfilling jobs are built from the saved settings.
    /// </summary>
    public partial class WishlistJobSettingsDialog : Window
    {
        private readonly WishlistJobSettingsDialogDataModel settings;

        private WishlistJobSettingsDialog(WishlistJobSettingsDialogDataModel settings)
        {
            InitializeComponent();
            this.settings = settings;
            artistWishesBox.ItemsSource = Enum.GetValues(typeof(ArtistWishesSelectionType));
            combineSourcesBox.ItemsSource = Enum.GetValues(typeof(WishlistCombineSourcesMethodType));
            autostopBox.ItemsSource = Enum.GetValues(typeof(WishlistAutostopType));
            DataContext = settings;
        }

        /// <summary>
        /// The dialog from the wishes (isOpenedFromOptions false) or from the options.
        /// </summary>
        public static bool? ShowFor(Window owner, bool isOpenedFromOptions)
        {
            WishlistJobSettingsDialogDataModel settings = new WishlistJobSettingsDialogDataModel(false);
            settings.initJobSettingsDataModel(isOpenedFromOptions);
            return new WishlistJobSettingsDialog(settings) { Owner = owner }.ShowDialog();
        }

        /// <summary>
        /// The media type of the saved job settings, which a fulfilling job is started with.
        /// </summary>
        public static MediaTypes SavedMediaType()
        {
            return BelsaTra.Types.EnumUtil<MediaTypes>.SafeCast(ManagedConfig.WishlistJobSettingsConfig.Instance.MediaFormatType, MediaTypes.Audio);
        }

        private void Defaults_Click(object sender, RoutedEventArgs e) { settings.resetToDefault(true); }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            settings.saveToRegistry();
            DialogResult = true;
        }
    }
}
