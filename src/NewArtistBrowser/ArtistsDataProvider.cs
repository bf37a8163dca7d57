using System;
using System.Collections.Generic;
using System.Linq;
using jData.media;
using IxroVex.TormeraServerAPI;

namespace NewArtistBrowser
{
    /// <summary>
    /// Loads artists from the server artist browser API for one server resource and keeps the
    /// ArtistData objects it created by artist name, so that display names can be updated later.
    /// The music organizer uses its own subclass (MOP.MoArtistDataProvider); all other views share
    /// InstanceUsedByAllOthersExceptMO. All loading calls block, so call them off the GUI thread.
    /// </summary>
    public class ArtistsDataProvider
    {
        /// <summary>
        /// Largest number of artists the server returns for one request.
        /// </summary>
        private const int MaxArtistsCount = 100;

        private const string ZoomLevelMiddle = "middle";

        public static ArtistsDataProvider InstanceUsedByAllOthersExceptMO { get; } = new ArtistsDataProvider("ab");

        protected readonly string resource;

        /// <summary>
        /// ArtistData created by this provider, by server artist name.
        /// </summary>
        private readonly Dictionary<string, ArtistData> cachedArtists = new Dictionary<string, ArtistData>();

        private static readonly object genresLock = new object();
        private static List<GenreData> allGenres = null;

        protected ArtistsDataProvider(string resource)
        {
            this.resource = resource;
        }

        public void clearCachedData()
        {
            lock (cachedArtists)
            {
                cachedArtists.Clear();
            }
        }

        /// <summary>
        /// Converts the server artists into ArtistData and appends them to artists. The parent
        /// artist (the one the similar artists belong to), when given, is not added again.
        /// A null result set adds nothing.
        /// </summary>
        protected void extractSimilarArtistsListFromParsedJSONObjects(ArtistResultSet resultSet, List<ArtistData> artists, ArtistData parent)
        {
            if (resultSet?.data == null)
            {
                return;
            }
            foreach (Artist serverArtist in resultSet.data)
            {
                if (serverArtist == null || (parent != null && serverArtist.artistUID == parent.ArtistUID))
                {
                    continue;
                }
                artists.Add(createArtistData(serverArtist));
            }
        }

        /// <summary>
        /// Sets a new display name and colour key on the cached ArtistData of the artist; returns
        /// null when this provider has not loaded the artist.
        /// </summary>
        public ArtistData updateArtistDisplayData(string artist, string displayName, string colorKey)
        {
            ArtistData artistData;
            lock (cachedArtists)
            {
                if (!cachedArtists.TryGetValue(artist, out artistData))
                {
                    return null;
                }
            }
            artistData.DisplayName = displayName;
            artistData.DisplayNameColorKey = colorKey;
            return artistData;
        }

        protected virtual string formatArtistDisplayName(Artist serverData)
        {
            return serverData.artist;
        }

        protected virtual string getArtistDisplayNameColorKey(Artist serverData)
        {
            return "first";
        }

        /// <summary>
        /// Looks up several artists by name in one request. The result is keyed by the name asked
        /// for; names the server does not know are missing. Null or empty input gives an empty
        /// result without a request.
        /// </summary>
        public Dictionary<string, ArtistData> getArtistDatasByName_Synch(List<string> artistNames)
        {
            Dictionary<string, ArtistData> result = new Dictionary<string, ArtistData>();
            if (artistNames == null || artistNames.Count == 0)
            {
                return result;
            }
            ArtistResultMap resultMap = ArtistBrowserAPI.getArtistsByNames(artistNames);
            if (resultMap?.data != null)
            {
                foreach (KeyValuePair<string, Artist> entry in resultMap.data)
                {
                    if (entry.Value != null)
                    {
                        result[entry.Key] = createArtistData(entry.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Best matching artist for the name, or null when there is none. The error state, when
        /// given, tells why nothing was found.
        /// </summary>
        public ArtistData getArtistDataByName_Synch(string artistName, ArtistErrorState artistErrorState)
        {
            ArtistResultSet results = ArtistBrowserAPI.getArtistsByNameData(artistName, 1, resource, true);
            Artist serverArtist = results?.data?.FirstOrDefault();
            if (artistErrorState != null)
            {
                if (results == null)
                {
                    artistErrorState.ArtistError = VisualArtistBrowserErrorType.ServerError;
                }
                else if (serverArtist == null)
                {
                    artistErrorState.ArtistError = VisualArtistBrowserErrorType.SearchFilterUnknownArtist;
                    artistErrorState.ArtistErrorAditionalInfo = artistName;
                }
                else
                {
                    artistErrorState.ArtistError = VisualArtistBrowserErrorType.None;
                }
            }
            return serverArtist != null ? createArtistData(serverArtist) : null;
        }

        /// <summary>
        /// Top artists of a genre or a favourites list; empty when the server gives nothing.
        /// </summary>
        public List<ArtistData> getArtistsOfGenreOrFavlist(string genreOrFavlistUid)
        {
            List<ArtistData> artists = new List<ArtistData>();
            extractSimilarArtistsListFromParsedJSONObjects(ArtistBrowserAPI.getArtistsOfGenreOrFavlist(genreOrFavlistUid, resource, MaxArtistsCount), artists, null);
            return artists;
        }

        /// <summary>
        /// Artists similar to an artist or a track. For an artist the artist itself is asked for
        /// too and comes first in the server order.
        /// </summary>
        public List<SimilarArtist> getSimilarArtistsFromServer(string artistOrTrackUid, ArtistBrowserZoomLevel zoomLevel, bool isArtist)
        {
            List<ArtistData> artists = new List<ArtistData>();
            ArtistResultSet resultSet = ArtistBrowserAPI.getSimilarArtists(artistOrTrackUid, resource, zoomLevelToString(zoomLevel), MaxArtistsCount, isArtist);
            extractSimilarArtistsListFromParsedJSONObjects(resultSet, artists, null);
            return artists.Select(artist => new SimilarArtist(artist)).ToList();
        }

        /// <summary>
        /// All genres, ordered as the server sends them (grouped by major genre). Loaded once;
        /// when the request fails an empty list is returned and the next call asks again.
        /// </summary>
        public static List<GenreData> getAllGenresAndSuperGenres()
        {
            lock (genresLock)
            {
                if (allGenres == null)
                {
                    GenreResultSet resultSet = ArtistBrowserAPI.getAllGenres(InstanceUsedByAllOthersExceptMO.resource);
                    if (resultSet?.data == null)
                    {
                        return new List<GenreData>();
                    }
                    allGenres = resultSet.data
                        .Where(genre => genre != null)
                        .Select(genre => new GenreData(genre.genreUID, genre.genre, genre.majorGenre, genre.coverUrl, genre.isSuperGenre))
                        .ToList();
                }
                return allGenres;
            }
        }

        /// <summary>
        /// UID of the main (super) genre with this name, or null if there is none.
        /// </summary>
        public static string getMainGenreUid(string genreName)
        {
            return getAllGenresAndSuperGenres().FirstOrDefault(genre => genre.IsSuperGenre && genre.GenreDisplayName == genreName)?.GenreUID;
        }

        private ArtistData createArtistData(Artist serverArtist)
        {
            ArtistData artistData = new ArtistData(serverArtist.artistUID, serverArtist.artist, serverArtist.coverUrl, serverArtist.weight);
            artistData.DisplayName = formatArtistDisplayName(serverArtist);
            artistData.DisplayNameColorKey = getArtistDisplayNameColorKey(serverArtist);
            if (serverArtist.artist != null)
            {
                lock (cachedArtists)
                {
                    cachedArtists[serverArtist.artist] = artistData;
                }
            }
            return artistData;
        }

        private static string zoomLevelToString(ArtistBrowserZoomLevel zoomLevel)
        {
            switch (zoomLevel)
            {
                case ArtistBrowserZoomLevel.Middle:
                default:
                    return ZoomLevelMiddle;
            }
        }
    }
}
