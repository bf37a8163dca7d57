/*
 * Turns a typed prefix into search proposals for artists, genres and tracks, and turns a chosen
 * proposal back into an item that the parent model zooms and centres. SearchProposalDelegate runs
 * the private Search over each section's source and copies the hits into result records, filling
 * the autocomplete from the top artist hit. zoomAndMoveItemToCenter resolves a proposal into
 * _searchedItem, which SearchedItem exposes and which each new proposal query clears.
 */
using ManagedInterfaces;
using BelsaTra.ArtistBrowser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex
{
    public class MUSearchDataModel : BindableObject
    {
        /// <summary>
        /// Item resolved by the last zoomAndMoveItemToCenter call. It is null after
        /// SearchProposalDelegate runs or when no item matched.
        /// </summary>
        private MusicUniverseBaseItem _searchedItem = null;

        public MUSearchDataModel(MusicUniverseDataModel dm)
        {
            Parent = dm;
        }

        public MusicUniverseDataModel Parent { get; private set; }

        public int SearchMaxCount { get; set; }

        /// <summary>
        /// Builds a fresh list on each get, holding every MusicUniverseItemSize value in
        /// declaration order except points.
        /// </summary>
        public List<MusicUniverseItemSize> ItemSize_SearchSource
        {
            get
            {
                var res = new List<MusicUniverseItemSize>();
                foreach (MusicUniverseItemSize value in Enum.GetValues(typeof(MusicUniverseItemSize)))
                {
                    if (value == MusicUniverseItemSize.points) continue;
                    res.Add(value);
                }
                return res;
            }
        }

        public MusicUniverseBaseItem SearchedItem
        {
            get
            {
                return _searchedItem;
            }
        }

        /// <summary>
        /// Visualize the currently searched item - zooms it and moves to the center of scroll.
        /// </summary>
        public bool zoomAndMoveItemToCenter(SearchProposalItem selectedSearchProposalItem)
        {
            // Stays null in the genre branch, so a found genre is centred on its own path and a
            // missing genre falls through to return false.
            List<MUAlgorithmSuportingPoints> suportingPointsListForItemVisibility = null;
            if (selectedSearchProposalItem != null)
                if (selectedSearchProposalItem is ArtistProposal)
                {
                    var artistProposal = selectedSearchProposalItem as ArtistProposal;
                    // Artist and track proposals both resolve to an artist item by unique id. If
                    // nothing matches, _searchedItem is null and the method returns false.
                    _searchedItem = Parent.ArtistsSectionDataModel.SearchSource.FirstOrDefault(itm => itm.UId == artistProposal.ArtistUid);
                    suportingPointsListForItemVisibility = Parent.ArtistsSectionDataModel.SuportingPointsListForItemVisibility;
                }
                else if (selectedSearchProposalItem is GenreProposal)
                {
                    var genreProposal = selectedSearchProposalItem as GenreProposal;
                    _searchedItem = Parent.GenresSectionDataModel.GenreList?.FirstOrDefault(itm => itm.Text == genreProposal.SearchProposal_DisplayText);
                    if (_searchedItem != null)
                    {
                        // For genres the zoom comes from the item's initial height instead of the
                        // supporting points; e.g. InitalHeight 4 gives 1.0 / 4 / 2 = 0.125.
                        var r = 1.0 / (_searchedItem as MusicUniverseGenreItemData).InitalHeight / 2;
                        Parent.MoveItemToCenter(_searchedItem, r);
                        return true;
                    }
                }
                else if (selectedSearchProposalItem is ArtistTrackProposal)
                {
                    var trackProposal = selectedSearchProposalItem as ArtistTrackProposal;
                    _searchedItem = Parent.ArtistsSectionDataModel.SearchSource.FirstOrDefault(itm => itm.UId == trackProposal.ArtistUid);
                    suportingPointsListForItemVisibility = Parent.ArtistsSectionDataModel.SuportingPointsListForItemVisibility;
                }
            if (_searchedItem != null && suportingPointsListForItemVisibility != null)
            {
                var zoomFactor = Parent.CalculateZoomValue(suportingPointsListForItemVisibility, _searchedItem, 0);
                // Any zoom other than 1.0 forces the item to the medium4 size before it is
                // centred.
                if (zoomFactor != 1.0)
                {
                    _searchedItem.ItemSize = MusicUniverseItemSize.medium4;
                }

                Parent.MoveItemToCenter(_searchedItem, zoomFactor);
                return true;
            }
            return false;
        }

        public jData.media.SearchProposalResults SearchProposalDelegate(string prefixString, int limit)
        {
            // Clears the previous selection, so SearchedItem is null until a proposal is chosen
            // again.
            _searchedItem = null;
            var returnValue = new jData.media.SearchProposalResults();
            // ARTISTS
            if (Parent.DebugDataModel.IsShowArtists)
            {
                // Artists and tracks are gated by the debug flags, while genres are always
                // searched.
                var topArtists = Search(Parent.ArtistsSectionDataModel.SearchSource, prefixString, limit);
                foreach (var artist in topArtists)
                {
                    var newArtist = new jData.media.Artist();
                    newArtist.artistUID = artist.UId;
                    newArtist.artist = artist.Text;
                    newArtist.itemID = artist.Id;
                    returnValue.artists.Add(newArtist);
                }
                if (topArtists != null && topArtists.Count() > 0)
                {
                    // The first artist hit (the exact match, if there is one) drives autocomplete.
                    // For prefix "bea" and artist "Beatles" the suffix is "tles", cut from the
                    // item's own text so its casing is kept.
                    returnValue.autocompleteItem = topArtists.ToList()[0].Id;
                    returnValue.autocompleteSuffix = topArtists.ToList()[0].Text.Remove(0, prefixString.Length);
                }
            }
            // GENRES
            var topGenres = Search(Parent.GenresSectionDataModel.GenreList, prefixString, limit);
            foreach (var genre in topGenres)
            {
                var newGenre = new jData.media.Genre();
                newGenre.genreUID = genre.UId;
                newGenre.genre = genre.Text;
                returnValue.genres.Add(newGenre);
            }
            // TRACKS
            if (Parent.DebugDataModel.IsShowTracks)
            {
                returnValue.tracks.Clear();
                var topTracks = Search(Parent.TracksSectionDataModel.SearchSource, prefixString, limit);
                foreach (var track in topTracks)
                {
                    var newTrack = new jData.media.Track();
                    newTrack.trackUID = track.UId;
                    newTrack.title = track.Text;
                    returnValue.tracks.Add(newTrack);
                }
            }
            return returnValue;
        }



        /// <summary>
        /// Matching ignores case under the invariant culture. An exact text match goes first, then
        /// prefix matches with a different UId, capped at maxCount, so up to maxCount + 1 items
        /// come back; e.g. "Rock" with maxCount 2 against Rock, Rockabilly, Rock Pop, Rocksteady
        /// gives Rock, Rockabilly, Rock Pop.
        /// </summary>
        private IEnumerable<MusicUniverseBaseItem> Search(List<MusicUniverseBaseItem> source, string searchTxt, int maxCount)
        {
            var retList = new List<MusicUniverseBaseItem>();
            var exactMatch = source.Find(itm => String.Compare(itm.Text, searchTxt, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (exactMatch != null)
            {
                retList.Add(exactMatch);
                retList.AddRange(source.Where(itm => itm.Text.StartsWith(searchTxt, StringComparison.InvariantCultureIgnoreCase) && exactMatch.UId != itm.UId).Take(maxCount));
            }
            else
                retList.AddRange(source.Where(itm => itm.Text.StartsWith(searchTxt, StringComparison.InvariantCultureIgnoreCase)).Take(maxCount));

            return retList;
        }

    }
}
