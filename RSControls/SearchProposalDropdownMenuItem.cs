using System.Windows;
using System.Windows.Controls;

namespace BelsaTra.RSControls
{
    /// <summary>
    /// Entry of the search proposals drop-down menu. The favourites entry shows the colour of
    /// the active favourites list and whether it is the current selection; the style binds to
    /// these properties.
    /// </summary>
    public class SearchProposalDropdownMenuItem : MenuItem
    {
        public static readonly DependencyProperty IsFavoriteItemProperty =
            DependencyProperty.Register(nameof(IsFavoriteItem), typeof(bool), typeof(SearchProposalDropdownMenuItem), new PropertyMetadata(false));

        public static readonly DependencyProperty FavoriteIconColorIndexProperty =
            DependencyProperty.Register(nameof(FavoriteIconColorIndex), typeof(int), typeof(SearchProposalDropdownMenuItem), new PropertyMetadata(0));

        public static readonly DependencyProperty IsFavoriteItemSelectedProperty =
            DependencyProperty.Register(nameof(IsFavoriteItemSelected), typeof(bool), typeof(SearchProposalDropdownMenuItem), new PropertyMetadata(false));

        public bool IsFavoriteItem
        {
            get { return (bool)GetValue(IsFavoriteItemProperty); }
            set { SetValue(IsFavoriteItemProperty, value); }
        }

        public int FavoriteIconColorIndex
        {
            get { return (int)GetValue(FavoriteIconColorIndexProperty); }
            set { SetValue(FavoriteIconColorIndexProperty, value); }
        }

        public bool IsFavoriteItemSelected
        {
            get { return (bool)GetValue(IsFavoriteItemSelectedProperty); }
            set { SetValue(IsFavoriteItemSelectedProperty, value); }
        }
    }
}
