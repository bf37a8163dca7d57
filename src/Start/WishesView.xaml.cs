/*
 * Connects a wishes business logic and its tab data model to the wishlists list, the wishes list
 * and their buttons. Wishlist-level actions such as create, switch, rename, delete, clone, import,
 * export and sort go to the business logic. Actions on the wishes themselves go to the data
 * model's WishesTree. The wishes list is joined to the shared item display, so selecting and
 * double-clicking wishes work as in the other tabs. Starting fulfilment uses the media type from
 * the saved job settings together with the features validator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GlobalPlayer;
using ManagedInterfaces;
using Wishlist;

namespace IxroVex.Start
{
    /// <summary>
    /// The wishes part of the Music tab: the wishlists, the current wishlist's wishes, and what the
    /// wishes business logic does with them (new, rename, delete, clone, import, export, sort, add
    /// and remove wishes, the job settings, start and stop fulfilling).
    /// </summary>
    public partial class WishesView : UserControl
    {
        private readonly WishesAndSearchBusinessLogicBase businessLogic;
        private readonly WishesTabDataModel dataModel;
        /// <summary>
        /// The validator is used only when fulfilment is started.
        /// </summary>
        private readonly IFeaturesValidator featuresValidator;

        public WishesView(WishesAndSearchBusinessLogicBase businessLogic, IFeaturesValidator featuresValidator, PlayList playList)
        {
            InitializeComponent();
            this.businessLogic = businessLogic;
            this.featuresValidator = featuresValidator;
            // The cast throws if the logic's DataModel is not a WishesTabDataModel.
            dataModel = (WishesTabDataModel)businessLogic.DataModel;
            DataContext = dataModel;
            TabLists.JoinItemDisplay(wishesList, playList);
            sortBox.ItemsSource = Enum.GetValues(typeof(WishesSortMethod));
            // Setting the saved method may raise SelectionChanged, which passes that same method
            // to changeSortOrder.
            sortBox.SelectedItem = WishesViewData.Instance.CurrentSortMethod;
        }

        /// <summary>
        /// The current wishlist is read from the model on each use and can be null.
        /// </summary>
        private WishlistItem CurrentWishlist => dataModel.CurrentWishlistItem;

        /// <summary>
        /// Choosing a wishlist shows its wishes; the list's "create new" entry creates one.
        /// </summary>
        private void Wishlists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WishlistItem wishlist = wishlistsList.SelectedItem as WishlistItem;
            // A null selection or the current wishlist does nothing; this also ends the event
            // raised when the selection is put back below.
            if (wishlist == null || wishlist == CurrentWishlist)
            {
                return;
            }
            // The list's "create new" entry is a WishlistItem whose isButton is true.
            if (wishlist.isButton())
            {
                businessLogic.createAndSelectNewWishlist();
                // The new wishlist is selected when the server announces it.
                wishlistsList.SetCurrentValue(Selector.SelectedItemProperty, CurrentWishlist);
            }
            else
            {
                businessLogic.switchToWishlist(wishlist, false, true);
            }
        }

        private void New_Click(object sender, RoutedEventArgs e) { businessLogic.createAndSelectNewWishlist(); }

        private void Rename_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentWishlist != null)
            {
                businessLogic.getNewNameAndRenameWishlist(CurrentWishlist);
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // Without a current wishlist no question is asked, and only Yes deletes.
            if (CurrentWishlist != null
                && MessageBox.Show(Window.GetWindow(this), "Delete the wishlist \"" + CurrentWishlist.WishlistName + "\"?", "Wishes", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                businessLogic.deleteWishlistItem(CurrentWishlist);
            }
        }

        private void Clone_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentWishlist != null)
            {
                // Cloning works on the wishlist's UID.
                businessLogic.cloneAndSelectWishlist(CurrentWishlist.WishlistUID);
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            string path = businessLogic.openOpenWishlistDialog();
            // An empty path starts no import.
            if (path.Length > 0)
            {
                businessLogic.importWishlistFromFile(path, null, true, false);
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentWishlist != null)
            {
                string path = businessLogic.openSaveWishlistAsDialog(CurrentWishlist.WishlistName);
                if (path.Length > 0)
                {
                    // The file is written from the UID through a static call on the base class.
                    WishesAndSearchBusinessLogicBase.saveWishlistToFile(CurrentWishlist.WishlistUID, path);
                }
            }
        }

        private void Sort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The pattern check skips a null selection.
            if (sortBox.SelectedItem is WishesSortMethod method)
            {
                businessLogic.changeSortOrder(method);
            }
        }

        private void JobSettings_Click(object sender, RoutedEventArgs e) { WishlistJobSettingsDialog.ShowFor(Window.GetWindow(this), false); }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            // The media type is read from the saved job settings and is Audio when the saved value
            // cannot be cast.
            dataModel.WishesTree.startWishlistFulfilling(WishlistJobSettingsDialog.SavedMediaType(), featuresValidator);
        }

        private void Stop_Click(object sender, RoutedEventArgs e) { dataModel.WishesTree.stopCurrentWishlistFulfilling(); }

        /// <summary>
        /// A wish for the artist, or for the artist's track when a title is given; the names are
        /// looked up on the server when the wish is added.
        /// </summary>
        private void AddWish_Click(object sender, RoutedEventArgs e)
        {
            // Both names are trimmed. For example, artist " X " with a blank title adds an
            // ArtistWish for "X". A blank artist adds nothing, even when a title is given.
            string artist = wishArtist.Text.Trim();
            string title = wishTitle.Text.Trim();
            if (artist.Length > 0)
            {
                BaseWish wish = title.Length == 0 ? (BaseWish)new ArtistWish(null, artist) : new TrackWish(null, artist, title);
                businessLogic.addWishesToTheCurrentWishlist(new List<BaseWish> { wish });
            }
        }

        private void RemoveWishes_Click(object sender, RoutedEventArgs e)
        {
            // Only WishItem entries of the selection are removed; any other selected entries are
            // ignored.
            dataModel.WishesTree.removeWishItemsFromCurrentWishlist(wishesList.SelectedItems.OfType<WishItem>().ToList());
        }

        private void Expand_Click(object sender, RoutedEventArgs e)
        {
            // When nothing is selected or the selection is not a WishItem, null is passed on.
            dataModel.WishesTree.switchExpandedState(wishesList.SelectedItem as WishItem);
        }
    }
}
