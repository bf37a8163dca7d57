/*
 * Living display item for a TV program or one of its episodes. createLivingItem builds it from a
 * program, episode or episode-detail list item, using the program UID or the episode UID as the
 * broadcast UID. The constructor sets live state, the playable episode and Year.
 * parseIntoLivingItem later fills names, genre, description and thumbnail, and swaps headline and
 * title depending on whether the item stands for an episode. A stop in playback is reported
 * through UserDataEvents.
 */
using System;
using jData.broadcast.tv;
using jData;
using GlobalPlayer;
using BelsaTra.Utils;
using IxroVex.Utils;

namespace IxroVex
{
    public class TVProgram_LivingItemDisplayData : LivingItemDisplayData
    {  
        public TVProgram_LivingItemDisplayData(string broadcastUID, jData.broadcast.tv.ProgramLiveEpisode episode, string resource, string basePath, string navUrl) :
            base(broadcastUID, resource, basePath, navUrl)
        {
            this.isTV = true;
            // TV items start with the play time hidden and the viewport controls shown.
            this.ShowPlayTime = false;
            this.ShowViewportControls = true;
            this.Bitrate = 0; // could be added later
            this.CountryCode = string.Empty;
            this.MediaType = string.Empty;
            this.IsLive = TVPrograms.TVProgramItem.isLive(episode);
            // The episode must be non-null, because the constructor reads it directly.
            this.PlayableEpisodeUID = episode.programEpisodeUID;
            this.PlayableUrl = string.Empty;

            // Activate value for ItemList Sorting "Year" and Scrollbar
            updateYear(episode);
        }

        private bool hasViewport = false;
        private void setHasViewport(bool value)
        {
            if (hasViewport != value)
            {
                hasViewport = value;
            }
        }

    	#region public methods and properties
        public static string GENRE_TVProgram { get; set; }
        /// <summary>
        /// A ProgramListItem uses the program UID and its latest episode. EpisodeListItem and
        /// EpisodeDetailListItem use the episode's UID. Any other object gives null.
        /// </summary>
        public static TVProgram_LivingItemDisplayData createLivingItem(object jObj, string resource, string basePath)
        {
            TVProgram_LivingItemDisplayData displayItem;
            if (jObj is ProgramListItem)
            {
                ProgramListItem item = jObj as ProgramListItem;
                displayItem = new TVProgram_LivingItemDisplayData(item.program.programUID,
                                                                  item.latestEpisode,
                                                                  resource,
                                                                  basePath,
                                                                  item.navigationURL);
            }
            else if (jObj is EpisodeListItem)
            {
                EpisodeListItem episodeItem = jObj as EpisodeListItem;
                displayItem = new TVProgram_LivingItemDisplayData(episodeItem.episode.programEpisodeUID,
                                                                  episodeItem.episode,
                                                                  resource,
                                                                  basePath,
                                                                  episodeItem.navigationURL);
            }
            else if (jObj is EpisodeDetailListItem)
            {
                EpisodeDetailListItem detailsItem = jObj as EpisodeDetailListItem;
                displayItem = new TVProgram_LivingItemDisplayData(detailsItem.episode.programEpisodeUID,
                                                                  detailsItem.episode,
                                                                  resource,
                                                                  basePath,
                                                                  detailsItem.navigationURL);
            }
            else
            {
                displayItem = null;
            }
            return displayItem;
        }

        // Setting Year property for sorting and scrollbar
        private void updateYear(jData.broadcast.tv.ProgramLiveEpisode liveEpisode)
        {
            // Only a ProgramEpisode carries displayDate. For any other episode type, Year is left
            // unchanged.
            jData.broadcast.tv.ProgramEpisode progEpisode = liveEpisode as jData.broadcast.tv.ProgramEpisode;

            if (progEpisode != null)
                this.Year = extractYear(progEpisode.displayDate);
        }

        private static System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"\d\d\d\d", System.Text.RegularExpressions.RegexOptions.Compiled);
        /// <summary>
        /// Takes the first run of four digits, so "Episode 1234" gives 1234 and "12345" gives 1234.
        /// Text without four digits gives the current year. A null displayDate makes IsMatch throw.
        /// </summary>
        private static int extractYear(string displayDate)
        {
            if (rx.IsMatch(displayDate))
                return int.Parse(rx.Match(displayDate).Value);

            return System.DateTime.Today.Year;
        }

        public void parseIntoLivingItem(Program program, ProgramLiveEpisode episode, bool isEpisode)
        {
            this.IsLive = TVPrograms.TVProgramItem.isLive(episode);
            jData.broadcast.tv.ProgramEpisode progEpisode = episode as jData.broadcast.tv.ProgramEpisode;
            // Only a ProgramEpisode carries hasViewport. Any other episode type sets the flag to
            // false.
            setHasViewport((progEpisode != null) ? (progEpisode.hasViewport > 0) : false);
            this.PlayableEpisodeUID = episode.programEpisodeUID;
            this.ChannelName = program.channelName;

            // Example: program "News", channel "One" and episode "Late" give "News - One : Late".
            // An empty channel gives "News : Late".
            this.PlayableDisplayName = program.programName;
            if (!string.IsNullOrEmpty(program.channelName))
                this.PlayableDisplayName += " - " + program.channelName;
            this.PlayableDisplayName += " : " + episode.episodeName;

            // An episode item uses the episode name as headline and "program - channel" as title,
            // and a program item does the reverse. Unlike PlayableDisplayName, these add " - "
            // even when the channel name is empty.
            if (isEpisode)
            {
                this.Headline = episode.episodeName;
                this.Title = program.programName + " - " + program.channelName;
            }
            else
            {
                this.Headline = program.programName + " - " + program.channelName;
                this.Title = episode.episodeName;
            }

            // Falls back to the static GENRE_TVProgram, which stays null until something assigns
            // it.
            this.Genre = string.IsNullOrEmpty(program.genreName) ? GENRE_TVProgram : program.genreName;
            this.Lyrics = episode.description;

            this.PrimaryPicture = null;
            ImageCache.Instance.RequestImage(episode.thumbnailUrl, this.onPrimaryPictureDownloaded);
        }


        public bool IsLive { get; private set; }
        public string PlayableEpisodeUID { get; private set; }
        public string PlayableUrl { get; set; }
        public string ChannelName { get; private set; }
        public string PlayableDisplayName { get; private set; }

        /// <summary>
        /// Returns the plain headline, so TV items never show a track number.
        /// </summary>
        public override string HeadLineWithTrackNumber
        {
            get
            {
                return this.Headline;
            }
        }
        
        protected override void onPlayingStateChanged()
        {
            base.onPlayingStateChanged();
            // The stop is reported only after the base has handled the state change, and only when
            // the item is no longer playing.
            if (!this.IsPlaying)
            {
                UserDataEvents.TVPrograms_PlayStopped(this);
            }
        }
	    #endregion

    }
}
