/*
 * Living display item for an internet radio stream, built from a server StreamListItem. It tracks
 * the current song's elapsed seconds, which a one-second timer advances and PlayTime shows as
 * "(mm:ss)". The timer runs while the count is non-negative and stops when the count is set to -1.
 * For imprecise streams, updateShowPlayTime starts a local count from zero when playback starts
 * and hides it when playback stops. parseIntoLivingItem refreshes station data, current song,
 * favourite flag and station-type icon.
 */
using System.Linq;
using System.IO;
using System.Timers;
using SolneTor;
using BelsaTra.Utils;
using IxroVex.Utils;
using jData.broadcast.radio;
using jData;
using jData.phones;

namespace IxroVex
{
    public class Radio_LivingItemDisplayData : LivingItemDisplayData
    {
        public StreamListItem ServerStreamData { get; private set; } = null;
        public AutoRipContext.RTStreamItem RadioStreamItem { get; private set; }
        
        protected bool preciseAge = true;
        /// <summary>
        /// A value of -1 means no play time is known, and PlayTime is then empty.
        /// </summary>
        private int currentPlayTimeInSeconds = -1;
        /// <summary>
        /// Created on the first non-negative time and reused after that. Its Elapsed event is
        /// raised on a thread-pool thread, so PlayTime changes off the UI thread.
        /// </summary>
        private System.Timers.Timer oneSecondTimer = null;


        public Radio_LivingItemDisplayData(string broadcastUID, AutoRipContext.RTStreamItem streamItem, string resource, string basePath, string navigationUrl)
            : base(broadcastUID, resource, basePath, navigationUrl)
        {
            this.RadioStreamItem = streamItem;
            this.IsRadioStationOrPodcast = true;
            this.DisplayAsFile = false;

            if (null != streamItem)
            {
                this.Headline = streamItem.StreamName;
                // The stream bitrate is multiplied by 1000, so 128 becomes 128000.
                this.Bitrate = streamItem.Bitrate * 1000;
                this.CountryCode = streamItem.Country;
                this.MediaType = streamItem.DisplayedStreamType;
            }
        }

        public static Radio_LivingItemDisplayData CreateRadioLivingItemFrom_StreamListItem(StreamListItem streamListItem, string origResource, string path)
        {
            // The wrapper decides IsValidStream. For an invalid stream the factory returns null.
            AutoRipContext.RTListServerItem RadioListItem = new AutoRipContext.RTListServerItem(streamListItem);
            RadioListItem.ResourceName = origResource;
            RadioListItem.ViewPath = path;

            Radio_LivingItemDisplayData liveItemDisplayData = null;
            if (null == liveItemDisplayData && RadioListItem.IsValidStream)
            {
                liveItemDisplayData = new Radio_LivingItemDisplayData(RadioListItem.getLivingItemBroadcastUID(), RadioListItem.StreamItem, RadioListItem.ResourceName, RadioListItem.ViewPath, RadioListItem.NavigationUrl);
                liveItemDisplayData.PreciseAge = RadioListItem.PreciseAge;
                // The PreciseAge setter may already have changed ShowPlayTime. The later
                // assignments make IsTrackTimeVisible the final value, including after IsPlaying
                // is set.
                liveItemDisplayData.ShowPlayTime = RadioListItem.IsTrackTimeVisible;
            }

            if (null != liveItemDisplayData)
            {
                liveItemDisplayData.IsPlaying = RadioListItem.IsListening;
                liveItemDisplayData.ShowPlayTime = RadioListItem.IsTrackTimeVisible;
            }

            return liveItemDisplayData;
        }

        public void updateShowPlayTime(bool runningState)
        {
            // Only imprecise streams are affected here. For precise streams, the server-supplied
            // age keeps governing the display.
            if (runningState && !this.PreciseAge)
            {
                this.ShowPlayTime = true;
                setCurrentPlayTimeInSeconds(0);
            }
            else if (!runningState && !this.PreciseAge)
            {
                this.ShowPlayTime = false;
            }
        }

        // Der Stream ist precise wenn wenn unter 'currentlyPlaying' ein gueltiges Playtime-Feld ist mit der Zeitangabe im mm.ss-Format.
        // Wenn kein solches Feld vorhanden ist oder der Stream nicht direkt abspielbar ist (z.B. istPlaylist oder istHLS) ist der Stream nicht precise.
        // Der spezielle Fall "currentlyPlaying:null" bedeutet, dass der stream gerade ein Programm spielt und wir auf keinen Fall einen Playtimer anzeigen duerfen
        public bool PreciseAge
        {
            get
            {
                return this.preciseAge;
            }
            set
            {
                // Changing the flag also switches ShowPlayTime to match. Example: when a stream
                // becomes imprecise, its time is hidden until updateShowPlayTime(true) restarts it
                // at zero.
                if (value != this.preciseAge)
                {
                    this.preciseAge = value;
                    this.ShowPlayTime = this.PreciseAge;
                }
            }
        }

        public void setCurrentPlayTimeInSeconds(int value)
        {
            // An unchanged value is ignored, so the server repeating the same age neither
            // re-renders nor restarts the timer.
            if (currentPlayTimeInSeconds != value)
            {
                currentPlayTimeInSeconds = value;
                updatePlayTime();

                if (currentPlayTimeInSeconds >= 0)
                {
                    if (null == oneSecondTimer)
                    {
                        oneSecondTimer = new System.Timers.Timer(1000);
                        oneSecondTimer.Elapsed += oneSecondTimer_Elapsed;
                    }
                    oneSecondTimer.Start();
                }
                else
                {
                    if (null != oneSecondTimer)
                    {
                        oneSecondTimer.Stop();
                    }
                }
            }
        }

        private void updatePlayTime()
        {
            // Example: 125 seconds gives "(02:05)". Minutes are never wrapped into hours, so 3725
            // gives "(62:05)".
            PlayTime = currentPlayTimeInSeconds < 0 ? string.Empty : "(" + (currentPlayTimeInSeconds / 60).ToString("00") + ":" + (currentPlayTimeInSeconds % 60).ToString("00") + ")";
        }

        private void oneSecondTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives after the count was reset to -1 is ignored, which keeps PlayTime
            // empty.
            if (currentPlayTimeInSeconds >= 0)
            {
                currentPlayTimeInSeconds++;
                updatePlayTime();
            }
        }

        public override bool ShowPlayTime
        {
            get
            {
                // While ShowGenresIfArtistTileIsMissing is true the time is hidden, but the stored
                // flag is kept for when it turns false again.
                if (this.ShowGenresIfArtistTileIsMissing)
                    return false;

                return this.showPlayTime;
            }
            set
            {
                SetAndNotify(ref showPlayTime, value, "ShowPlayTime");
            }
        }

        public void parseIntoLivingItem(StreamListItem streamData)
        {
            // streamData.stream must be non-null, and its genreNames list must be non-null for the
            // join below.
            this.ServerStreamData = streamData;
            this.Headline = streamData.stream.name;
            this.Bitrate = streamData.stream.bitrate * 1000;
            this.MediaType = streamData.stream.streamDisplayType;
            this.BitmapLogo = new CachedServerImage(streamData.stream.logo);
            this.StationCountryFlag = new CachedServerImage(streamData.stream.flag);
            this.RadioStreamItem = new AutoRipContext.RTStreamItem(streamData.stream);
            this.GenreList = string.Join(",", streamData.stream.genreNames.ToArray());
            this.ItemID = streamData.itemID;

            // get current song
            if (null != streamData.currentlyPlaying)
            {
                this.Artist = streamData.currentlyPlaying.artist;
                this.Title = streamData.currentlyPlaying.title;

                this.PreciseAge = streamData.currentlyPlaying.preciseAge;
                // For an imprecise stream that is playing or shows a yellow or green arrow, the
                // server age is not applied, so the locally started count keeps running.
                bool isVariableAgeAndWaitingForRealValue = !this.PreciseAge && (this.IsPlaying || IsYellowArrowVisible || IsGreenArrowVisible);
                if (!isVariableAgeAndWaitingForRealValue)
                {
                    this.setCurrentPlayTimeInSeconds(streamData.currentlyPlaying.age);
                }

                this.PrimaryPicture = null;
                string picUrl = streamData.currentlyPlaying.coverURL;
                ImageCache.Instance.RequestImage(picUrl, this.onPrimaryPictureDownloaded);

                this.PlayerDisplayName = this.Headline + ": " + this.Artist + " - " + this.Title;
            }
            else
            {
                // With no current song, the timer is stopped by the -1 and the display falls back
                // to the station name alone.
                this.Artist = string.Empty;
                this.Title = string.Empty;
                this.setCurrentPlayTimeInSeconds(-1);
                this.PrimaryPicture = null;
                this.PlayerDisplayName = this.Headline;
            }

            this.IsFavored = 1 == streamData.isFavorite;

            // The first matching flag wins, in this order: blacklisted 3, active-list favourite 2,
            // other-list favourite 7, sibling on the active list 8, sibling on another list 9,
            // otherwise 0.
            if (1 == streamData.stream.isBlacklisted)
                this.IconIndexStationType = 3;
            else if (1 == streamData.stream.favstatStreamActiveList)
                this.IconIndexStationType = 2;
            else if (1 == streamData.stream.favstatStreamOtherList)
                this.IconIndexStationType = 7;
            else if (1 == streamData.stream.favstatSiblingActiveList)
                this.IconIndexStationType = 8;
            else if (1 == streamData.stream.favstatSiblingOtherList)
                this.IconIndexStationType = 9;
            else
                this.IconIndexStationType = 0;
        }


    }
}
