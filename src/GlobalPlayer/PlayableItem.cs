using ManagedInterfaces;
using SolneTor;

namespace GlobalPlayer
{
    /// <summary>
    /// Anything the global player can play: list rows and display items.
    /// </summary>
    public class PlayableItem : BindableObject
    {
        /// <summary>
        /// Stands in for "nothing is playing", so the current item is never null.
        /// </summary>
        public static PlayableItem DummyItem = new PlayableItem();

        bool isPlaying = false;
        public virtual bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                if (SetAndNotify(ref isPlaying, value, "IsPlaying"))
                    onPlayingStateChanged();
            }
        }

        /// <summary>
        /// Called after IsPlaying changed.
        /// </summary>
        protected virtual void onPlayingStateChanged()
        {
        }

        bool isPlayable = true;
        public virtual bool IsPlayable
        {
            get { return isPlayable; }
            set { SetAndNotify(ref isPlayable, value, "IsPlayable", "CanStartPlay"); }
        }

        public virtual bool CanStartPlay
        {
            get { return IsPlayable; }
        }

        bool playbackErrorOccured = false;
        public virtual bool PlaybackErrorOccured
        {
            get { return playbackErrorOccured; }
            set { SetAndNotify(ref playbackErrorOccured, value, "PlaybackErrorOccured"); }
        }

        bool isVideo = false;
        public bool IsVideo
        {
            get { return isVideo; }
            set { SetAndNotify(ref isVideo, value, "IsVideo"); }
        }

        bool isPlayVideoAsAudio = false;
        public bool IsPlayVideoAsAudio
        {
            get { return isPlayVideoAsAudio; }
            set { SetAndNotify(ref isPlayVideoAsAudio, value, "IsPlayVideoAsAudio"); }
        }

        bool _isTV = false;
        public bool isTV
        {
            get { return _isTV; }
            set { SetAndNotify(ref _isTV, value, "isTV"); }
        }

        string headline = null;
        public virtual string Headline
        {
            get { return headline; }
            set { SetAndNotify(ref headline, value, "Headline"); }
        }

        string playerDisplayName = null;
        public virtual string PlayerDisplayName
        {
            get { return playerDisplayName; }
            set { SetAndNotify(ref playerDisplayName, value, "PlayerDisplayName"); }
        }

        /// <summary>
        /// Short text naming the item in the log.
        /// </summary>
        public virtual string Id4Logging
        {
            get { return GetType().Name + " '" + Headline + "'"; }
        }

        /// <summary>
        /// The item shown in the item display for this item; null when it has none.
        /// </summary>
        public virtual ItemDisplayData getDisplayItem()
        {
            return null;
        }
    }
}
