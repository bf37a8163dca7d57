/*
 * Wraps one track history entry so the history list can show it and the tab player can play it.
 * The constructor fills artist, title, length, local time and cover from the server entry. The
 * Track setter links a local HistoryTrack, and the state flags (recorded, buffered, server-only,
 * continuous) are worked out from that track's fields. getDisplayItem builds the display data
 * once, stores it on the Track, and reuses it across later calls and wrapper instances, attaching
 * whichever item asks last.
 */
using System;
using System.IO;
using System.Globalization;

using ManagedInterfaces;
using Utils;

using IxroVex.Metadata;
using IxroVex.StreamRecording;

using jData.broadcast.context;

using jData;
using jData.types;
using jData.context;
using jData.management;
using jData.types.broadcast;
using jData.broadcast.radio;
using BelsaTra.Utils;
using IxroVex.StreamPlayer;
using GlobalPlayer;
using IxroVex.Utils;
using SolneTor;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Represents an item in the history list and can be used as <see cref="PlayableItem"/> which is used in the <see cref="TabPlayer"/>
    /// </summary>
    public class RTHistoryItem : ListItemBase
    {
        #region private fields

        private CachedImage albumCover =null;
        /// <summary>
        /// Display data shared through Track.CopyOfHistoryItemDisplay; it may be created here or
        /// adopted from the track.
        /// </summary>
        private AutoRip.RTHistory_LocalItem_For_ItemDisplayData _itemDisplayData = null;
        private DateTime _localTime;
        private AutoRip.HistoryTrack _track;

        #endregion

        #region public properties
        public String TrackOccurenceUID { get; set; }

        /// <summary>
        /// For compatibility with other DisplayItem
        /// </summary>
        public bool IsDownloading
        {
            get { return false; }
        }

        /// <summary>
        /// Gets whether the track is recorded regularly
        /// </summary>
        public bool IsTrackRecorded
        {
            // True only when a track exists and is both completed and realigned.
            get { return Track != null && Track.IsCompleted && Track.HasRealignment; }
        }

        /// <summary>
        /// Gets whether the track from history is a dummy (server side history entry not recorded locally)
        /// </summary>
        public bool IsServerHistoryOnly
        {
            get
            {
                // A missing track, a play-only track without realignment, or a recording track
                // that is not completed each count as server-only. For example, PlayOnly with
                // HasRealignment is false, and not PlayOnly with IsCompleted is false.
                if (Track == null)
                {
                    return true;
                }
                else
                {
                    if (Track.PlayOnly)
                    {
                        if (!Track.HasRealignment)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if (!Track.IsCompleted)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets whether the track has a PlayLater/fs_ripping buffer (From Continuous Play)
        /// </summary>
        public bool IsTrackBuffered
        {
            get { return Track != null && Track.PlayOnly && Track.HasRealignment; }
        }

        /// <summary>
        /// Gets whether the track was recorded continously
        /// </summary>
        public bool IsContinuousRecording
        {
            get { return Track != null && Track.IsContinousRecording; }
        }

        // public properties
        public String Artist { get; set; }
        public String Title { get; set; }
        public DateTime LocalTime
        {
            get { return _localTime; }
            set { SetAndNotify(ref _localTime, value, "LocalTime"); }
        }
        public String LocalDate { get; set; }
        public TimeSpan Length { get; set; }

        public AutoRip.HistoryTrack Track
        {
            get { return _track; }
            set
            {
                // Notifies the two flags that depend on Track, alongside Track itself.
                SetAndNotify(ref _track, value, "Track", "IsServerHistoryOnly", "IsTrackRecorded");
                if (_track != null)
                {
                    // Takes on the track's playing state and its shared display data, then
                    // attaches this item, so a new wrapper for the same track reuses one display
                    // object.
                    IsPlaying = _track.IsPlaying;
                    _itemDisplayData = _track.CopyOfHistoryItemDisplay;
                    if (_itemDisplayData != null)
                    {
                        _itemDisplayData.setAttachedTabPlayingItem(this);
                    }
                }
            }
        }

        public CachedImage AlbumCover
        {
            get { return albumCover; }
            set { SetAndNotify(ref albumCover, value, "AlbumCover"); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTHistoryItem"/> class without content
        /// </summary>
        public RTHistoryItem() : base((DBLabel)null)
        {
            IsPlayable = false;
            // Goes through the setter, which raises notifications but skips the linking step
            // because the value is null.
            Track = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTHistoryItem"/> class with a history entry
        /// </summary>
        /// <param name="h">Specifies the content of the history item</param>
        public RTHistoryItem(TrackHistoryListItem h)
            : base(h)
        {
            // Without a track in the entry, only the occurrence UID is set and all display fields
            // stay at their defaults.
            TrackOccurenceUID = h.trackOccurrenceUID;
            if (h.track != null)
            {
                Title = h.track.title;
                Artist = h.track.artist;
                Length = TimeSpan.FromSeconds(h.track.duration);
                DateTime localTime;
                // A trailing Z is removed from the entry's own time string, which changes h.time
                // for any later reader.
                if (h.time.EndsWith("Z"))
                {
                    h.time = h.time.TrimEnd('Z');
                }
                // The format must match exactly, with three fraction digits. If parsing fails,
                // LocalTime stays unset. A parsed value has unspecified kind, which ToLocalTime
                // treats as UTC.
                if (DateTime.TryParseExact(h.time, "yyyy-MM-dd HH:mm:ss.fff",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out localTime))
                    LocalTime = localTime.ToLocalTime();
                AlbumCover = new CachedImage(h.track.coverURL);
            }
        }
        #endregion

        public void UpdateState()
        {
            Notify("IsTrackRecorded");
            Notify("IsTrackBuffered");
            Notify("IsServerHistoryOnly");
        }

        #region PlayableItem overrides

        protected override void onPlayingStateChanged()
        {

            // Writes the playing state back to the track, so it survives when the history list
            // rebuilds its wrappers.
            if (Track != null)
            {
                Track.IsPlaying = IsPlaying;
            }
        }

        public override SolneTor.ItemDisplayData getDisplayItem()
        {
            // The track's stored copy always wins over any display data this item already holds.
            if (Track != null && Track.CopyOfHistoryItemDisplay != null)
            {
                _itemDisplayData = Track.CopyOfHistoryItemDisplay;
            }
            if (_itemDisplayData == null)
            {
                // Built only when neither the track nor this item has display data, so later
                // changes to Artist or Title do not reach an existing copy.
                _itemDisplayData = new AutoRip.RTHistory_LocalItem_For_ItemDisplayData();

                // for normal track, not Continuous 
                _itemDisplayData.ShowPlayTime = true;
                _itemDisplayData.Artist = this.Artist;
                _itemDisplayData.Title = this.Title;

                if (Track != null)
                {
                    _itemDisplayData.FilePath = Track.FilePath;

                    _itemDisplayData.IsPlaying = Track.IsPlaying;

                    // Stored on the track so later calls and other wrappers for the same track use
                    // this object.
                    Track.CopyOfHistoryItemDisplay = _itemDisplayData; // keep copy of continous, to preserve attached Tab 

                    // handle Continuous 
                    if (Track.ContinuousInfo != null)
                    {
                        int year = 0;
                        // A year that cannot be parsed becomes 0.
                        int.TryParse(Track.ContinuousInfo.year, out year);
                        _itemDisplayData.Year = year;
                        // For continuous recordings, category and name replace artist and title.
                        _itemDisplayData.Artist = Track.ContinuousInfo.category;
                        _itemDisplayData.Title = Track.ContinuousInfo.name;
                        _itemDisplayData.SourceURL = Track.ContinuousInfo.source;

                        // The continuous bitrate is scaled by 1000, so 128 becomes 128000.
                        _itemDisplayData.Bitrate = Track.ContinuousInfo.bitrate * 1000;

                        // Relies on FilePath being set above; both the file name and the
                        // upper-cased media type come from it.
                        _itemDisplayData.FileName = Path.GetFileName(_itemDisplayData.FilePath);

                        _itemDisplayData.MediaType = BelsaTra.Utils.GenUtils.FileExtensionWithoutDot(_itemDisplayData.FilePath).ToUpper();
                    }
                }

                // album cover, if present
                if (AlbumCover != null)
                {
                    _itemDisplayData.PrimaryPicture = AlbumCover.Image;
                }
            }

            // Done on every call, so the display data always points to the most recent caller and
            // carries its current playable state.
            _itemDisplayData.setAttachedTabPlayingItem(this);
            _itemDisplayData.IsPlayable = IsPlayable;

            return _itemDisplayData;
        }

        public void SetItemPlayable(bool playable)
        {
            // Also updates any display data already built, so the two never disagree.
            this.IsPlayable = playable;
            if (_itemDisplayData != null)
            {
                _itemDisplayData.IsPlayable = playable;
            }
        }

        #endregion
    }
}
