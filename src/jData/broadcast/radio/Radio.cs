/*
 * Shapes of the radio replies. StreamBase holds a stream's technical data, and Stream adds
 * station, country, ranking, cut quality, blacklist and favourite state. The list items wrap a
 * stream or an entry of the track history and derive from CommonDataListItem. The views derive
 * from the broadcast ListView or BrowseListView. The radio BrowseListView adds station counts, the
 * left side lists, favourite list fields, mass-ripping links and the server's filters. Its
 * subclasses for home, favourites, search, recording, wish and black lists reuse it unchanged,
 * except FavoriteListView, which adds an artists list.
 */
using System.Collections.Generic;

namespace jData.broadcast.radio
{
    /// <summary>
    /// Technical data of a radio stream.
    /// </summary>
    public class StreamBase
    {
        public string streamUID { get; set; }
        public string name { get; set; }
        public int bitrate { get; set; }
        public int streamType { get; set; }
        public int tags { get; set; }
    }

    /// <summary>
    /// Radio stream with its station, ranking and favourite data.
    /// </summary>
    public class Stream : StreamBase
    {
        public string stationUID { get; set; }
        public string web { get; set; }
        public string streamDisplayType { get; set; }
        public string country { get; set; }
        public string favoriteType { get; set; }
        public string logo { get; set; }
        public string flag { get; set; }
        public int ranking { get; set; }
        public int cutQuality { get; set; }
        public int perfectCuts { get; set; }
        public int isSimulcast { get; set; }
        public int isBlacklisted { get; set; }
        /// <summary>
        /// Four favourite-state fields, split by whether they concern this stream or a sibling, and
        /// the active favourite list or another one.
        /// </summary>
        public int favstatStreamActiveList { get; set; }
        public int favstatStreamOtherList { get; set; }
        public int favstatSiblingActiveList { get; set; }
        public int favstatSiblingOtherList { get; set; }
        public List<string> genreNames { get; set; }
    }

    /// <summary>
    /// Track a stream is playing right now.
    /// </summary>
    public class TrackTagsPlayingOnStream
    {
        public string artist { get; set; }
        public string title { get; set; }
        public string artistUID { get; set; }
        public string coverURL { get; set; }
        public bool preciseAge { get; set; }
        public int age { get; set; }
    }

    /// <summary>
    /// Carries the track now playing; StreamListItemNonNav below has only the stream.
    /// </summary>
    public class StreamListItem : jData.CommonDataListItem
    {
        public Stream stream { get; set; }
        public TrackTagsPlayingOnStream currentlyPlaying { get; set; }
    }

    /// <summary>
    /// Stream entry of a list that offers no navigation.
    /// </summary>
    public class StreamListItemNonNav : jData.CommonDataListItem
    {
        public Stream stream { get; set; }
    }

    public class TrackHistoryListItem : jData.CommonDataListItem
    {
        public string trackOccurrenceUID { get; set; }
        public string time { get; set; }
        public jData.media.Track track { get; set; }
    }

    public class SimpleListView : jData.broadcast.ListView
    {
        public List<jData.ListItem> data { get; set; }
    }

    /// <summary>
    /// data is typed object, so readers must cast or convert it to a concrete shape themselves.
    /// </summary>
    public class SingleStationEntity : jData.broadcast.ListView
    {
        public object data { get; set; }
    }

    /// <summary>
    /// Derives from ListView, not BrowseListView. It holds a single station in stationDetails but
    /// repeats the counts, query, breadcrumbs and favourite list fields of the browse view.
    /// </summary>
    public class SingleStationView : jData.broadcast.ListView
    {
        /// <summary>
        /// The same all/filtered pair appears in BrowseListView, and in StreamCount as total_count
        /// and filtered_count.
        /// </summary>
        public int allStationsCount { get; set; }
        public int filteredStationsCount { get; set; }
        public string query { get; set; }
        public bool isDeleteFavListEnabled { get; set; }
        public string activeFavList { get; set; }
        public string favListName { get; set; }
        public List<jData.broadcast.Label> breadcrumbs { get; set; }
        public StreamListItem stationDetails { get; set; }
    }

    public class BrowseListView : jData.broadcast.BrowseListView
    {
        public string massrippingTitle { get; set; }
        public string massrippingNavigationURL { get; set; }
        public int allStationsCount { get; set; }
        public int filteredStationsCount { get; set; }
        /// <summary>
        /// Left side entries come in two parallel lists. The server's items are selected by int
        /// values, while the user's own items are selected by strings.
        /// </summary>
        public string leftSideMode { get; set; }
        public List<int> leftSideSelectedItems { get; set; }
        public List<string> leftSideOwnSelectedItems { get; set; }
        public string Genre { get; set; }
        public string activeFavList { get; set; }
        public string favListName { get; set; }
        public bool isDeleteFavListEnabled { get; set; }
        public string recordingStationsNavigationURL { get; set; }
        public bool suitableForMassripping { get; set; }
        public List<jData.ListItem> leftSideItems { get; set; }
        public List<jData.ListItem> leftSideOwnItems { get; set; }
        /// <summary>
        /// Declared as baseFilter, so code that needs the active field has to check for a
        /// booleanFilter.
        /// </summary>
        public List<filter.baseFilter> filters { get; set; }
    }

    /// <summary>
    /// This subclass and the ones below, up to BlackListView, add nothing to BrowseListView except
    /// FavoriteListView's artists.
    /// </summary>
    public class HomeListView : BrowseListView
    {
    }

    public class FavoriteListView : BrowseListView
    {
        public List<jData.broadcast.Artist> artists { get; set; }
    }

    public class FavoritesListView : BrowseListView
    {
    }

    public class SearchListView : BrowseListView
    {
    }

    public class RecordingListView : BrowseListView
    {
    }

    public class WishListView : BrowseListView
    {
    }

    public class BlackListView : BrowseListView
    {
    }

    /// <summary>
    /// A bare list of streams, without the resource, revision or paging fields of a view.
    /// </summary>
    public class StreamsList
    {
        public List<Stream> streams { get; set; }
    }

    /// <summary>
    /// Unlike the views, the counts here use snake_case names.
    /// </summary>
    public class StreamCount
    {
        public int total_count { get; set; }
        public int filtered_count { get; set; }
    }

    /// <summary>
    /// Static information about a stream with its web widgets.
    /// </summary>
    public class StreamExtended
    {
        /// <summary>
        /// Carries only the twitter and facebook widget URLs of a stream.
        /// </summary>
        public jData.WebContent webContent { get; set; }
    }
}
