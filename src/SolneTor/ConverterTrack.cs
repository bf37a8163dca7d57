/*
 * A display item for a track handed to the converter. Setting FilePath also sets the headline and
 * player name to the bare file name. Marking a track protected or as an audiobook switches
 * IsPlayable off, and the default constructor starts with an empty path and every flag false.
 */
using IxroVex;
using Converter;
using IxroVex.Converter;
using PortableDevices;

namespace SolneTor
{
    public class ConverterTrack : ItemDisplayData, IConverterTrack
    {
        private string filePath;
        private bool isProtected = false;
        private bool isAudioBook = false;

        public ConverterTrack()
        {
            FilePath = string.Empty;
            HasVideo = false;
            IsProtected = false;
            IsAudioBook = false;
            IsFittedForPerfectAudio = false;
        }

        public ConverterTrack(string filePath, bool hasVideo, bool isProtected,
                bool isAudioBook, bool isFittedForPerfectAudio)
        {
            FilePath = filePath;
            HasVideo = hasVideo;
            IsProtected = isProtected;
            IsAudioBook = isAudioBook;
            IsFittedForPerfectAudio = isFittedForPerfectAudio;
        }

        public string FilePath
        {
            get { return filePath; }
            set {
                filePath = value;
                // For example "C:\Music\a.mp3" gives "a.mp3"; a null path gives null names.
                Headline = PlayerDisplayName = System.IO.Path.GetFileName(value);
            }
        }
        public bool HasVideo
        {
            get { return hasVideoContent; }
            set { hasVideoContent = value; }
        }
        public bool IsProtected
        {
            get { return isProtected; }
            // Only true changes playability; setting false later does not make the track playable
            // again. IsAudioBook below works the same way.
            set { isProtected = value; if (value) IsPlayable = false; }
        }
        public bool IsAudioBook
        {
            get { return isAudioBook; }
            set { isAudioBook = value; if (value) IsPlayable = false; }
        }
        public bool IsFittedForPerfectAudio { get; set; }
    }
}
