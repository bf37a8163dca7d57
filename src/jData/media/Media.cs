using System.Collections.Generic;

namespace jData.media
{
    public class Artist : jData.CommonDataListItem
    {
        public string artistUID { get; set; }
        public string artist { get; set; }
        public string coverUrl { get; set; }
        public bool moreAvailable { get; set; }
        public double weight { get; set; }
    }

    public class Album : jData.CommonDataListItem
    {
        public string albumUID { get; set; }
        public string name { get; set; }
        public string albumArtist { get; set; }
        public string year { get; set; }
        public string coverUrl { get; set; }
    }

    /// <summary>
    /// Album shown as the top hits of a search.
    /// </summary>
    public class TopHitsAlbum : Album
    {
    }

    public class Track : jData.CommonDataListItem
    {
        public string trackUID { get; set; }
        public string artist { get; set; }
        public string album { get; set; }
        public string title { get; set; }
        public string coverURL { get; set; }
        public int duration { get; set; }
        public bool moreAvailable { get; set; }
    }

    public class Compilation : jData.CommonDataListItem
    {
        public string compilationUID { get; set; }
        public string compilation { get; set; }
        public string coverUrl { get; set; }
        public string year { get; set; }
    }

    public class Genre : jData.CommonDataListItem
    {
        public string genreUID { get; set; }
        public string genre { get; set; }
        public string majorGenre { get; set; }
        public string coverUrl { get; set; }
        public bool isSuperGenre { get; set; }
    }

    public class ArtistResultSet
    {
        public List<Artist> data { get; set; }
    }

    public class AlbumResultSet
    {
        public List<Album> data { get; set; }
    }

    public class TrackResultSet
    {
        public List<Track> data { get; set; }
    }

    public class CompilationResultSet
    {
        public List<Compilation> data { get; set; }
    }

    public class GenreResultSet
    {
        public List<Genre> data { get; set; }
    }

    /// <summary>
    /// Artists looked up by name, keyed by the name asked for.
    /// </summary>
    public class ArtistResultMap
    {
        public Dictionary<string, Artist> data { get; set; }
    }

    /// <summary>
    /// Autocomplete proposals for a search text.
    /// </summary>
    public class SearchProposalResults
    {
        public List<Artist> artists { get; set; } = new List<Artist>();
        public List<Genre> genres { get; set; } = new List<Genre>();
        public List<Track> tracks { get; set; } = new List<Track>();
        public int autocompleteItem { get; set; }
        public string autocompleteSuffix { get; set; }
    }

    /// <summary>
    /// Reply whether a track is music.
    /// </summary>
    public class TrackTags
    {
    }

    /// <summary>
    /// Local track as uploaded to the server's index of the user's music.
    /// </summary>
    public class LocalTrackForUpload
    {
    }

    /// <summary>
    /// What a search plugin needs to obtain a found result again.
    /// </summary>
    public class ResolvingInformation
    {
    }

    /// <summary>
    /// Static information about an artist with its web widgets.
    /// </summary>
    public class ArtistExtended
    {
        public jData.WebContent webContent { get; set; }
    }

    /// <summary>
    /// Result of a track search on the server.
    /// </summary>
    public class TrackSearchResult : jData.CommonDataListItem
    {
        public string source { get; set; }
        public string title { get; set; }
        public string artist { get; set; }
        public string album { get; set; }
        public string coverUrl { get; set; }
    }

    /// <summary>
    /// Track of the user's own collection inside a track search reply.
    /// </summary>
    public class LocalTrack : jData.CommonDataListItem
    {
        public string title { get; set; }
        public string artist { get; set; }
        public string album { get; set; }
        public string coverUrl { get; set; }
    }

    /// <summary>
    /// Progress of a track search on the server.
    /// </summary>
    public class TrackSearchResultsAccumulationInformationEntityItem
    {
        public int resultsDisplayed { get; set; }
        public int resultsAvailable { get; set; }
        public string searchState { get; set; }
    }

    /// <summary>
    /// Reply of a track search: groups, results and albums.
    /// </summary>
    public class TrackSearchResults
    {
        public int revision { get; set; }
        public List<jData.ListItem> groups { get; set; }
        public List<jData.ListItem> searchresults { get; set; }
        public List<jData.ListItem> albums { get; set; }
        public TrackSearchResultsAccumulationInformationEntityItem accumulationInformation { get; set; }

        /// <summary>
        /// Replaces missing lists by empty ones.
        /// </summary>
        public void FixNullProperties()
        {
            if (groups == null)
            {
                groups = new List<jData.ListItem>();
            }
            if (searchresults == null)
            {
                searchresults = new List<jData.ListItem>();
            }
            if (albums == null)
            {
                albums = new List<jData.ListItem>();
            }
        }
    }
}
