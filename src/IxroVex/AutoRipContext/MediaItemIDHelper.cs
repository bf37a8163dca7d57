/*
 * Remembers, per stream, which mediaload item and wishlist entry each ripped song belongs to, so
 * that the mediaload item can be told when ripping fails or its stream stops. AddEvent registers
 * an item under its stream UID and ItemSentToPPQ forgets it again. OnTrackCutFailed reports one
 * item to MedialoadItemsManager.Instance and then drops it. OnStreamStopped reports every item
 * still held for that stream and drops the whole stream. Calls with a null or empty stream UID, or
 * with a null or empty item ID where one is taken, do nothing. A stream entry is removed only by
 * OnStreamStopped, so it can remain with no items after all of them reach the PPQ.
 */
using IxroVex.TormeraServerAPI;
using IxroVex.Managed;
using TormeraServerAPI;
using common;
using ManagedConfig;
using MedialoadAudio;
using System.Collections.Generic;
using Utils.Extensions;
using Utils.WebApiClient;
using Web.Shared.Channels;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// the medialoadItem-ID is needed when ripping is stopped, failed or completed, so we keep the last mapping between medialoaditemID and songID (and wishlistUid) ..
    /// structure: stream -> songYYY
    ///                   -> song-ID (RadioCutted)
    ///                   -> medialoaditem-ID (wishlistUid)
    ///    MedialoadItems are added after first song is added to playlist, removed after song is sent to PPQ, so we only have the needed memory-consumption ..
    /// </summary>

    public class MediaItemIDHelper
    {
        /// <summary>
        /// Snapshot of one registration; only medialoadItemId is used when a failure is reported,
        /// and the other two fields are kept alongside it.
        /// </summary>
        private class MediaItemEvent
        {
            public string songID;
            public string medialoadItemId;
            public string medialoadItemWishlistUid;
        }
        private class Stream_MediaItemEvent
        {

            /// <summary>
            /// Keyed by mediaload item ID, so one item maps to at most one song per stream.
            /// </summary>
            private Dictionary<string, MediaItemEvent> _medialoadItemEvents = null;
            public Stream_MediaItemEvent()
            {
                _medialoadItemEvents = new Dictionary<string, MediaItemEvent>();
            }

            public void AddMediaEvent(string medialoadItemId, string medialoadItemWishlistUid, string songID)
            {
                var mi = new MediaItemEvent();
                mi.medialoadItemId = medialoadItemId;
                mi.medialoadItemWishlistUid = medialoadItemWishlistUid;
                mi.songID = songID;
                // The indexer overwrites an earlier entry with the same ID, so registering an item
                // twice keeps only the latest song ID and wishlist UID.
                _medialoadItemEvents[medialoadItemId] = mi;
            }

            public void RemoveMediaEvent(string medialoadItemId)
            {
                _medialoadItemEvents.Remove(medialoadItemId);
            }

            public void TrackCutFailed(string medialoadItemId, string reason)
            {
                MediaItemEvent mie = null;
                // IDs that were never registered, or were already removed, are ignored and produce
                // no failure report.
                if (_medialoadItemEvents.TryGetValue(medialoadItemId, out mie))
                {
                    MedialoadItemsManager.Instance.rippingTrackFailed(mie.medialoadItemId, reason);
                }
            }

            public void StreamStopped()
            {
                // The loop only reports and does not change the dictionary, so enumerating Keys
                // here is valid; OnStreamStopped clears the dictionary afterwards.
                foreach (var medialoadItemId in _medialoadItemEvents.Keys)
                {
                    TrackCutFailed(medialoadItemId, "stream stopped");
                }
            }

            public void RemoveAllMediaEvents()
            {
                _medialoadItemEvents.Clear();
            }

        }


        private Dictionary<string, Stream_MediaItemEvent> _mediaItemStreamEvents = null;
        public MediaItemIDHelper()
        {
            _mediaItemStreamEvents = new Dictionary<string, Stream_MediaItemEvent>();
        }

        public void AddEvent(string streamUID, string songID,  string medialoadItemId, string medialoadItemWishlistUid)
        {
            if (string.IsNullOrEmpty(streamUID) || string.IsNullOrEmpty(medialoadItemId))
            {
                return;
            }

            Stream_MediaItemEvent sme =null;
            // The first item for a stream creates its container, and later items reuse it.
            if (!_mediaItemStreamEvents.TryGetValue(streamUID, out sme))
            {
                sme = new Stream_MediaItemEvent();
            }
            sme.AddMediaEvent(medialoadItemId, medialoadItemWishlistUid, songID);
            // Stores a newly created container; for an existing container it writes back the same
            // reference.
            _mediaItemStreamEvents[streamUID] = sme; 
        }

        public void ItemSentToPPQ(string streamUID, string songID, string medialoadItemId, string medialoadItemWishlistUid)
        {
            if (string.IsNullOrEmpty(streamUID) || string.IsNullOrEmpty(medialoadItemId))
            {
                return;
            }

            Stream_MediaItemEvent sme =null;
            if (_mediaItemStreamEvents.TryGetValue(streamUID, out sme))
            {
                 // songID and the wishlist UID are not checked, so removal is by item ID alone.
                 sme.RemoveMediaEvent(medialoadItemId);
            }
        }

        public void OnStreamStopped(string streamUID)
        {
            if (string.IsNullOrEmpty(streamUID))
            {
                return;
            }

            Stream_MediaItemEvent sme =null;
            if (_mediaItemStreamEvents.TryGetValue(streamUID, out sme))
            {
                // Reports first and clears afterwards, because StreamStopped walks the same
                // dictionary that RemoveAllMediaEvents empties.
                sme.StreamStopped();
                sme.RemoveAllMediaEvents();
                _mediaItemStreamEvents.Remove(streamUID);
            }
        }

        public void OnTrackCutFailed(string streamUID, string songID, string medialoadItemId, string medialoadItemWishlistUid)
        {
            if (string.IsNullOrEmpty(streamUID) || string.IsNullOrEmpty(medialoadItemId))
            {
                return;
            }

            Stream_MediaItemEvent sme =null;
            if (_mediaItemStreamEvents.TryGetValue(streamUID, out sme))
            {
                // Reports before removing, because TrackCutFailed only finds the item while it is
                // still registered.
                sme.TrackCutFailed(medialoadItemId, "cutting failed");
                sme.RemoveMediaEvent(medialoadItemId);
            }
        }
    }
}
