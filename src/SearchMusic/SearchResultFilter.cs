/*
 * Holds search-result state for the music view. SearchCompletedData groups a response's results by
 * group ID and builds the flat list of list-view items, and SearchResultFilter holds bindable
 * filter settings. Each album is added as two entries, one with a false flag and one with a true
 * flag. Each group item first has every result of its matching group handed to the supplied
 * delegate and is then appended itself. SearchResultFilter raises changes through SetAndNotify and
 * can restore its defaults, reporting whether anything changed.
 */
using System.Diagnostics.CodeAnalysis;
using IxroVex;
using IxroVex.TormeraServerAPI;
using jData;
using jData.media;
using ManagedConfig;
using ManagedInterfaces;
using BelsaTra.ArtistBrowser;
using BelsaTra.Controls;
using BelsaTra.Controls.Primitives;
using BelsaTra.Handlers;
using BelsaTra.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SearchMusic
{
    internal sealed class SearchCompletedData
    {
        public TrackSearchResults trackSearchResults = null;
        private string artistName;
        private string artistUid;

        // Collection of SearchMusicAlbumItem + SearchMusicTracklistItem + ListView_ResponseItem
        private List<SearchMusicItemBase> listViewResults = new List<SearchMusicItemBase>();

        // Search results from the response, grouped by group type (GROUP_ID_BEST, etc).
        // The KEY is the group type ID.
        private BuildSearchResultDelegate actionBuildSearchData;
        /// <summary>
        /// Maps each groupID to the results carrying it, kept in response order.
        /// </summary>
        private Dictionary<int, List<ListItem>> allSearchResults = new Dictionary<int, List<ListItem>>();

        public SearchCompletedData(TrackSearchResults trackSearchResults, string artistName, string artistUid, BuildSearchResultDelegate actionBuildSearchData)
        {
            this.trackSearchResults = trackSearchResults;
            this.artistName = artistName;
            this.artistUid = artistUid;
            this.actionBuildSearchData = actionBuildSearchData;
            // Every result must be a CommonDataListItem, because the cast throws for any other
            // type.
            foreach (ListItem result in trackSearchResults.searchresults)
            {
                int itemGroup = ((CommonDataListItem)result).groupID;

                if (allSearchResults.ContainsKey(itemGroup))
                {
                    allSearchResults[itemGroup].Add(result);
                }
                else
                {
                    allSearchResults[itemGroup] = new List<ListItem> { result };
                }
            }
        }

        public IEnumerable<SearchMusicItemBase> getListViewResults()
        {
            return listViewResults;
        }

        // Album
        public void addAlbumItem(Album albumData)
        {
            // Top-hits albums get top-hits items with an artist wish built from the artist name
            // and uid given to the constructor.
            if (albumData is TopHitsAlbum)
            {
                var artistWish = new Wishlist.ArtistWish(artistUid, artistName);
                listViewResults.Add(new ListView_TopHitsItem(albumData, artistWish, false));
                listViewResults.Add(new ListView_TopHitsItem(albumData, artistWish, true));
            }
            else
            {
                listViewResults.Add(new ListView_AlbumItem(albumData, false));
                listViewResults.Add(new ListView_AlbumItem(albumData, true));
            }
        }

        public void addGroupItemToResults(SearchMusicGroupBase groupItem)
        {
            // The group's itemID selects results whose groupID matches. For example, a group with
            // itemID 3 processes every result that has groupID 3. The group itself is appended
            // after those results, even when none match.
            int itemId = ((CommonDataListItem)groupItem.ListItemData).itemID;

            if (allSearchResults.ContainsKey(itemId))
            {
                // Add listview items to collection
                foreach (ListItem listItem in allSearchResults[itemId])
                {
                    actionBuildSearchData.Invoke(listItem, groupItem);
                }
            }
            listViewResults.Add(groupItem);
        }
    }

    /// <summary>
    /// Consolidator class for search settings
    /// </summary>
    public class SearchResultFilter : BindableObject
    {
        private string filterText = string.Empty;
        private bool showTracksFromMusicCollection = true;
        private double searchToolbarStarsRating = 2;        // 2: Search with default filter (use 2 star). 0: Search with no filter

        public SearchResultFilter()
        {
            // The field initializer value is replaced here by the configured minimum rating.
            searchToolbarStarsRating = CSearchMusicConfig.Instance.MinimumStarsRating;
        }

        public bool BestOnly { get; set; }

        public string FilterText
        {
            get
            {
                return this.filterText;
            }
            set
            {
                // A null value is stored as an empty string, so FilterText never returns null.
                SetAndNotify(ref this.filterText, value ?? string.Empty, "FilterText");
            }
        }

        private const bool ShowTracksFromMusicCollection_DEFAULTVALUE = true;

        public bool ShowTracksFromMusicCollection
        {
            get
            {
                // Always false in the Tormera universe, whatever value is stored, so
                // resetValuesToDefault keeps setting it there and reports a change each time.
                return !TormeraInfo.Instance.IsTormeraUniverse && this.showTracksFromMusicCollection;
            }
            set
            {
                // The stored value is kept even in the Tormera universe, where the getter masks
                // it.
                SetAndNotify(ref this.showTracksFromMusicCollection, value, "ShowTracksFromMusicCollection");
            }
        }

        public double SearchToolbarStarsRating
        {
            get
            {
                return this.searchToolbarStarsRating;
            }
            set
            {
                SetAndNotify(ref this.searchToolbarStarsRating, value, "SearchToolbarStarsRating");
            }
        }

        /// <summary>
        /// Returns true if any of the three settings had to be changed.
        /// </summary>
        public bool resetValuesToDefault()
        {
            bool result = false;

            if (!string.IsNullOrEmpty(FilterText))
            {
                FilterText = string.Empty;
                result = true;
            }

            if (!ShowTracksFromMusicCollection)
            {
                ShowTracksFromMusicCollection = SearchResultFilter.ShowTracksFromMusicCollection_DEFAULTVALUE;
                result = true;
            }

            // Compared after truncating to an int, so a rating of 2.7 with a configured minimum of
            // 2 counts as default and keeps its 2.7.
            if ((int)this.SearchToolbarStarsRating != CSearchMusicConfig.Instance.MinimumStarsRating)
            {
                SearchToolbarStarsRating = CSearchMusicConfig.Instance.MinimumStarsRating;
                result = true;
            }

            return result;
        }
    }
}
