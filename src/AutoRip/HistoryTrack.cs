namespace AutoRip
{
    /// <summary>
    /// One locally recorded or buffered track of a stream, kept in the song history of the
    /// single-station page (SongHistoryHelper). The kernel creates it when a track is cut
    /// (RTBusinessLogic.AddNonProcessedTrackToHistory); continuous recordings are added from their
    /// ContinuousTrackEndInfo.
    /// </summary>
    public class HistoryTrack
    {
        public string StreamUID { get; set; }
        public string SongUID { get; set; }
        public string TrackOccurrenceUID { get; set; }
        public string Artist { get; set; }
        public string Title { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Start of the track in Unix seconds (UTC).
        /// </summary>
        public long StartTime { get; set; }

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public int Length { get; set; }

        public bool IsCompleted { get; set; }
        public bool HasRealignment { get; set; }
        public bool PlayOnly { get; set; }
        public bool IsSavable { get; set; }
        public bool IsContinousRecording { get; set; }
        public bool IsPlaying { get; set; }
        public bool HasMatchTrackOnServerList { get; set; }

        public ContinuousTrackEndInfo ContinuousInfo { get; set; }
        public SolneTor.ManagedSolneTortate SolneTortate { get; set; }

        /// <summary>
        /// Display data built once by RTHistoryItem and reused, so the attached tab and the
        /// playing state survive rebuilding the history list.
        /// </summary>
        public RTHistory_LocalItem_For_ItemDisplayData CopyOfHistoryItemDisplay { get; set; }

        public IxroVex.AutoRipContext.RTBusinessLogic RadioBsLogic { get; set; }

        /// <summary>
        /// Called when the post-processing queue hands back the track after realigning it
        /// (SongHistoryHelper.ReceiveHistorytrackFromPQQ matches it by song id).
        /// </summary>
        public void UpdateAutoRipFileDataFromPPQ(SolneTor.RippedFileData fileData)
        {
            HasRealignment = true;
        }
    }
}
