using ManagedInterfaces;

namespace SolneTor
{
    /// <summary>
    /// Download and processing state of one broadcast item (podcast episode, TV episode), shared by
    /// all rows that show the item.
    /// </summary>
    public class BroadcastItemState : BindableObject
    {
        public BroadcastItemState(string uid, string description)
        {
            Uid = uid;
            Description = description;
        }

        public string Uid { get; private set; }

        public string Description { get; private set; }

        bool isProcessing = false;
        public bool IsProcessing
        {
            get { return isProcessing; }
            set { SetAndNotify(ref isProcessing, value, "IsProcessing"); }
        }

        bool isDownloading = false;
        public bool IsDownloading
        {
            get { return isDownloading; }
            set { SetAndNotify(ref isDownloading, value, "IsDownloading"); }
        }
    }

    /// <summary>
    /// An item handed to post-processing.
    /// </summary>
    public class TormeraItemData
    {
        public TormeraItemData(SourceType sourceType)
        {
            Source = sourceType;
        }

        public SourceType Source { get; private set; }

        public bool isFakeAutoripItem;

        public string DescriptionInPPQ;

        public string currentFilePath;
    }

    /// <summary>
    /// A track file produced by ripping a radio stream.
    /// </summary>
    public class RippedFileData
    {
        public string songId;

        public string streamUId;

        public static RippedFileData DeepClone(RippedFileData other)
        {
            return new RippedFileData
            {
                songId = other.songId,
                streamUId = other.streamUId
            };
        }
    }
}
