/*
 * Adapts the shared artist browser data provider to the own collection. One instance, created for
 * the resource "mo-ab", keeps a per-artist map of file counts in the own and foreign collections.
 * The base class asks this map to decorate artist names and pick colour keys. useOwnCollection
 * fills the map and sends the collection to the server on a background worker, whose result comes
 * back to the GUI through the UI dispatcher; later count changes adjust the map in place. Artist
 * UID lookups are batched: requests are queued, and a short delayed call resolves all queued names
 * in one request and caches the answers.
 */
using jData.media;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IxroVex.Utils;
using IxroVex.TormeraServerAPI;
using NewArtistBrowser;
using IxroVex;

namespace MOP {
    public class MoArtistDataProvider : ArtistsDataProvider {
        private MoArtistDataProvider ( string resource ) : base( resource ) {
        }

        /// <summary>
        /// The constructor is private, so this property holds the only instance, and every caller
        /// shares its count map, UID cache and request queue.
        /// </summary>
        public static MoArtistDataProvider Instance { get; } = new MoArtistDataProvider( "mo-ab" );
        
        /// <summary>
        /// Rebuilds the count map synchronously before the server upload starts, so names and
        /// colours computed right after this call already use the new counts. Dictionary.Add throws
        /// if the same artist name appears twice in artists.
        /// </summary>
        public void useOwnCollection ( List<ArtistGenreCount> artists, List<string> selectedArtists, IMoVabGUI moVabGUI ) {
            clearCachedData();
            artistCountMap.Clear();
            foreach ( ArtistGenreCount artist in artists ) {
                ArtistDisplayData artistDisplayData = new ArtistDisplayData();
                artistDisplayData.countFilesInOwnColl = artist.countFilesInOwnColl;
                artistDisplayData.countFilesInForeignColl = artist.countFilesInForeignColl;
                artistCountMap.Add( artist.artist, artistDisplayData );
            }
            // The upload runs on a BackgroundWorker so the calling thread is not blocked; all
            // arguments travel in one OwnCollectionThreadData object.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler( DoWork_UseOwnCollection );
            worker.RunWorkerAsync( new OwnCollectionThreadData( artists, selectedArtists, resource, moVabGUI ) );
        }


        private void DoWork_UseOwnCollection ( object sender, DoWorkEventArgs e ) {
            OwnCollectionThreadData data = e.Argument as OwnCollectionThreadData;
            Boolean success = ArtistBrowserAPI.useOwnCollection( data.artistsGenreCount, data.resource );
            // The server result is posted with BeginInvoke, so onOwnCollectionSent runs on the UI
            // dispatcher thread and receives the selected artists passed in originally.
            UIDispatcher.Dispatcher.BeginInvoke( new Action( () => data.moVabGUI.onOwnCollectionSent( success, data.selectedArtists ) ) );
        }

        public List<ArtistData> getOwnTopArtists ( List<string> selectedArtists, int maxCount ) {
            List<ArtistData> serverArtists = new List<ArtistData>();
            extractSimilarArtistsListFromParsedJSONObjects( ArtistBrowserAPI.ownCollectionStartArtists( selectedArtists, resource, maxCount ), serverArtists, null );
            return serverArtists;
        }

        public ArtistResultSet getArtistDataByFilterName ( string name, int maxProposalCount, ArtistErrorState artistErrorState ) {
            // A blank or whitespace-only filter clears the error state and returns null without
            // contacting the server.
            if ( name.Trim().Length == 0 ) {
                artistErrorState.ArtistError = VisualArtistBrowserErrorType.None;
                return null;
            } else {
                ArtistResultSet results = ArtistBrowserAPI.getArtistsByNameData( name, maxProposalCount, resource, true );
                // A null result counts as a server error. An empty result means the name matched
                // nothing, and the name is kept as extra error info.
                if ( results == null ) {
                    artistErrorState.ArtistError = VisualArtistBrowserErrorType.ServerError;
                } else {
                    if ( results.data.Count > 0 ) {
                        artistErrorState.ArtistError = VisualArtistBrowserErrorType.None;
                    } else {
                        artistErrorState.ArtistError = VisualArtistBrowserErrorType.SearchFilterUnknownArtist;
                        artistErrorState.ArtistErrorAditionalInfo = name;
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Adds count deltas, which may be negative, and clamps each count at zero: own 3 with
        /// delta -5 becomes 0. Returns true only when the artist is in the map and
        /// updateArtistDisplayData returned data; artists not loaded by useOwnCollection are
        /// ignored.
        /// </summary>
        public bool artistCountChanged ( string artist, int countOwnColl, int countForeignColl, out ArtistData artistData ) {
            artistData = null;
            ArtistDisplayData artistDisplayData;
            if ( artistCountMap.TryGetValue( artist, out artistDisplayData ) ) {
                artistDisplayData.countFilesInOwnColl += countOwnColl;
                artistDisplayData.countFilesInForeignColl += countForeignColl;
                if ( artistDisplayData.countFilesInOwnColl < 0 )
                    artistDisplayData.countFilesInOwnColl = 0;
                if ( artistDisplayData.countFilesInForeignColl < 0 )
                    artistDisplayData.countFilesInForeignColl = 0;
                artistData = updateArtistDisplayData( artist, formatArtistDisplayName( artist, artistDisplayData ), getArtistDisplayNameColorKey( artistDisplayData ) );
            }
            return artistData != null;
        }

        /// <summary>
        /// Artists without an entry in the count map show their plain name.
        /// </summary>
        protected override string formatArtistDisplayName ( Artist serverData ) {
            ArtistDisplayData artistDisplayData;
            if ( artistCountMap.TryGetValue( serverData.artist, out artistDisplayData ) ) {
                return formatArtistDisplayName( serverData.artist, artistDisplayData );
            }
            return serverData.artist;
        }

        /// <summary>
        /// Shows the total of both counts in brackets: own 2 and foreign 3 gives "Name (5)".
        /// </summary>
        private string formatArtistDisplayName ( string artist, ArtistDisplayData artistDisplayData ) {
            return String.Format( "{0} ({1})", artist, artistDisplayData.countFilesInForeignColl + artistDisplayData.countFilesInOwnColl );
        }

        protected override string getArtistDisplayNameColorKey ( Artist serverData ) {
            ArtistDisplayData artistDisplayData;
            if ( artistCountMap.TryGetValue( serverData.artist, out artistDisplayData ) ) {
                return getArtistDisplayNameColorKey( artistDisplayData );
            }
            return "first";
        }

        /// <summary>
        /// Own files only gives "first", foreign only gives "second", and both gives "both". With
        /// no files in either it also falls back to "first", the same key used for artists missing
        /// from the map.
        /// </summary>
        private string getArtistDisplayNameColorKey ( ArtistDisplayData artistDisplayData ) {
            if ( artistDisplayData.countFilesInOwnColl > 0 ) {
                return artistDisplayData.countFilesInForeignColl > 0 ? "both" : "first";
            } else {
                return artistDisplayData.countFilesInForeignColl > 0 ? "second" : "first";
            }
        }

        private Dictionary<String, ArtistDisplayData> artistCountMap = new Dictionary<String, ArtistDisplayData>();

        /// <summary>
        /// cachedUids maps artist names to UIDs, and artistCallbacksQueue holds callbacks waiting
        /// for unresolved names. Each is guarded by a lock on itself because the batch lookup runs
        /// in a separate task.
        /// </summary>
        Dictionary<string, string> cachedUids = new Dictionary<string, string>();
        Dictionary<string, List<Action<string>>> artistCallbacksQueue = new Dictionary<string, List<Action<string>>>();
        /// <summary>
        /// A cached UID is delivered at once on the caller's thread while the cache lock is held.
        /// Otherwise the callback is queued under the artist name, so several requests for one name
        /// share a single lookup.
        /// </summary>
        public void RequestArtistUid ( string artist, Action<string> callback ) {
            lock ( cachedUids ) {
                if ( cachedUids.TryGetValue( artist, out string uid ) ) {
                    callback.Invoke( uid );
                    return;
                }
            }
            lock ( artistCallbacksQueue ) {
                if ( artistCallbacksQueue.TryGetValue( artist, out List<Action<string>> callbacks ) )
                    callbacks.Add( callback );
                else
                    artistCallbacksQueue[artist] = new List<Action<string>>() { callback };
            }
            // Each request schedules a flush after 0.05 seconds, so requests arriving close
            // together are collected into one batch. A flush that finds the queue already emptied
            // runs with an empty name list.
            DelayHelper.Delay( 0.05, GetArtistUidsFromQueue );
        }

        private void GetArtistUidsFromQueue () {
            Dictionary<string, List<Action<string>>> queue;
            lock ( artistCallbacksQueue ) {
                // The queue is copied and cleared under the lock, so requests arriving during the
                // server call start a new batch and are not invoked twice.
                queue = new Dictionary<string, List<Action<string>>>( artistCallbacksQueue );
                artistCallbacksQueue.Clear();
            }
            Task.Factory.StartNew( () => {
                List<string> names = queue.Keys.ToList();
                var artists = getArtistDatasByName_Synch( names );
                lock ( cachedUids ) {
                    foreach ( var entry in artists ) {
                        string uid = entry.Value.ArtistUID;
                        // Each UID is stored under both the result key and the returned artist
                        // name, so a later request using either spelling hits the cache.
                        cachedUids[entry.Key] = uid;
                        cachedUids[entry.Value.ArtistName] = uid;
                    }
                }
                // Callbacks run inside the task, outside the cache lock. A queued name missing
                // from the result gets no callback.
                foreach ( var pair in artists ) {
                    if ( queue.TryGetValue( pair.Key, out List<Action<string>> callbacks ) )
                        callbacks.ForEach( c => c.Invoke( pair.Value.ArtistUID ) );
                }
            } );
        }
    }
}
