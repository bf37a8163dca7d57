/*
 * Turns per-format JSON descriptions of a media item into a list of selectable qualities. Each
 * string becomes a PrimaryAlternativeQualityFormat, classified by its format note as combined,
 * audio-only or video-only. AlternativeQualityFormatList.ParseJson adds combined formats directly
 * and keeps only MP4/M4A or WebM audio-only and video-only streams. It then pairs each video-only
 * stream of HD size or larger with the best matching audio stream, unless an entry with the same
 * width and height already exists. An AlternativeQualityFormat wraps either one stream or an audio
 * and video pair, and takes its size, extension and default flag from the video part.
 */
using System;
using ManagedInterfaces;
using BelsaTra.Utils;
using fastJSON;
using System.Collections.Generic;

namespace IxroVex
{
    public class PrimaryAlternativeQualityFormat
    {
        public enum FormatType
        {
            None = -1,
            AudioVideo = 0,
            AudioOnly = 1,
            VideoOnly = 2,
        }

        #region Json Object

        public class JsonObject
        {
            public bool is_default { get; set; }
            public string ext { get; set; }
            public int width { get; set; }
            public int height { get; set; }
            public string format_note { get; set; }
            public string acodec { get; set; }
            public string vcodec { get; set; }
            public int audio_bitrate { get; set; }
            public string container { get; set; }

            public JsonObject()
            {
                // Strings start empty so the extension and note checks can call ToLower on formats
                // whose JSON leaves those keys out.
                ext = string.Empty;
                format_note = string.Empty;
                acodec = string.Empty;
                vcodec = string.Empty;
                container = string.Empty;
            }
        }

        #endregion

        #region Static methods

        public static PrimaryAlternativeQualityFormat ParseJson(string jsonText, int formatNumber)
        {
            JsonObject jsonObj = JSON.Instance.ToObject<JsonObject>(jsonText);
            // Only a null result is filtered out here; the number passed in is the one the caller
            // assigned.
            if (jsonObj == null)
                return null;

            return new PrimaryAlternativeQualityFormat(jsonText, jsonObj, formatNumber);
        }

        #endregion

        #region Member variables

        public string JsonText { get; protected set; }
        public JsonObject JsonObj { get; protected set; }
        public int FormatNumber { get; protected set; }
        public string FileExtension { get; protected set; }
        public FormatType Type { get; protected set; }
        
        #endregion

        #region Utility methods

        public bool IsMp4()
        {
            // Matches case-insensitively anywhere in the extension, so both "M4A" and "mp4" count.
            return (JsonObj.ext.ToLower().Contains("mp4") || JsonObj.ext.ToLower().Contains("m4a"));
        }

        public bool IsWebm()
        {
            return (JsonObj.ext.ToLower().Contains("webm"));
        }

        public bool IsHd()
        {
            // Height must be at least 720 and width at most 1920. For example, 1280x720 and
            // 1920x1080 are HD, while 2560x1440 fails here and is caught by Is2K.
            return (JsonObj.height >= 720 && JsonObj.width <= 1920);
        }

        public bool Is2K()
        {
            // The width ranges don't overlap: 1921 to 3839 is 2K, 3840 to 7679 is 4K, and 7680 and
            // up is 8K.
            return (JsonObj.width > 1920 && JsonObj.width < 3840);
        }

        public bool Is4K()
        {
            return (JsonObj.width >= 3840 && JsonObj.width < 7680);
        }

        public bool Is8K()
        {
            return (JsonObj.width >= 7680);
        }

        public bool IsDefault()
        {
            return (JsonObj.is_default);
        }
        #endregion

        #region Construction and settings

        private FormatType GetFormatType()
        {
            // The note is matched case-insensitively, so "DASH audio" gives AudioOnly. A null,
            // empty or other note counts as combined audio and video, and None is never returned.
            if (JsonObj.format_note == null)
                return FormatType.AudioVideo;
            else if (JsonObj.format_note.ToLower().Contains("dash audio"))
                return FormatType.AudioOnly;
            else if (JsonObj.format_note.ToLower().Contains("dash video"))
                return FormatType.VideoOnly;

            return FormatType.AudioVideo;
        }

        private string GetFileExtension()
        {
            // For example, "mp4" becomes "MP4".
            return JsonObj.ext.ToUpper();
        }

        public PrimaryAlternativeQualityFormat(string jsonText, JsonObject jsonObj, int formatNumber)
        {
            JsonText = jsonText;
            JsonObj = jsonObj;
            // JsonObj must be assigned first because GetFormatType and GetFileExtension both read
            // it.
            Type = GetFormatType();
            FormatNumber = formatNumber;
            FileExtension = GetFileExtension();
        }

        #endregion
    }

    public class AlternativeQualityFormat
    {
        #region Member variables

        public int VideoWidth { get; protected set; }
        public int VideoHeight { get; protected set; }
        public string FileExtension { get; protected set; }

        #endregion

        #region Utility methods

        /// <summary>
        /// Uses the same thresholds as the methods on PrimaryAlternativeQualityFormat, applied to
        /// the stored video size.
        /// </summary>
        public bool IsHd
        {
            get
            {
                return (VideoHeight >= 720 && VideoWidth <= 1920);
            }
        }

        public bool Is2K
        {
            get
            {
                return (VideoWidth > 1920 && VideoWidth < 3840);
            }
        }

        public bool Is4K
        {
            get
            {
                return (VideoWidth >= 3840 && VideoWidth < 7680);
            }
        }

        public bool Is8K
        {
            get
            {
                return (VideoWidth >= 7680);
            }
        }

        public bool IsDefault { get; protected set; }
        #endregion

        public List<PrimaryAlternativeQualityFormat> PrimaryFormatList { get; protected set; }

        #region Construction and settings

        public AlternativeQualityFormat(PrimaryAlternativeQualityFormat format)
        {
            PrimaryFormatList = new List<PrimaryAlternativeQualityFormat>();
            PrimaryFormatList.Add(format);
            VideoWidth = format.JsonObj.width;
            VideoHeight = format.JsonObj.height;
            FileExtension = format.FileExtension;
            IsDefault = format.IsDefault();
        }

        /// <summary>
        /// The audio stream goes first in PrimaryFormatList. Size, extension and default flag all
        /// come from the video stream.
        /// </summary>
        public AlternativeQualityFormat(PrimaryAlternativeQualityFormat audioOnlyFormat, PrimaryAlternativeQualityFormat videoOnlyFormat)
        {
            PrimaryFormatList = new List<PrimaryAlternativeQualityFormat>();
            PrimaryFormatList.Add(audioOnlyFormat);
            PrimaryFormatList.Add(videoOnlyFormat);
            VideoWidth = videoOnlyFormat.JsonObj.width;
            VideoHeight = videoOnlyFormat.JsonObj.height;
            FileExtension = videoOnlyFormat.FileExtension;
            IsDefault = videoOnlyFormat.IsDefault();
        }
        #endregion
    }

    public class AlternativeQualityFormatList : List<AlternativeQualityFormat>
    {
        #region Construction and settings 

        public static AlternativeQualityFormatList ParseJson(List<string> jsonTextList)
        {
            AlternativeQualityFormatList givenFormatList = new AlternativeQualityFormatList();
            List<PrimaryAlternativeQualityFormat> audioOnlyFormatList = new List<PrimaryAlternativeQualityFormat>();
            List<PrimaryAlternativeQualityFormat> videoOnlyFormatList = new List<PrimaryAlternativeQualityFormat>();
            // Counts only formats that parsed, so the numbers run without gaps: if the second of
            // three strings yields null, the other two get 0 and 1.
            int formatNumber = 0;

            foreach (string jsonText in jsonTextList)
            {
                PrimaryAlternativeQualityFormat format = PrimaryAlternativeQualityFormat.ParseJson(jsonText, formatNumber);
                if (format != null)
                {
                    formatNumber++;
                    switch (format.Type)
                    {
                        case PrimaryAlternativeQualityFormat.FormatType.AudioVideo:
                            givenFormatList.Add(new AlternativeQualityFormat(format));
                            break;
                        case PrimaryAlternativeQualityFormat.FormatType.AudioOnly:
                            // Audio-only and video-only streams with other extensions are dropped
                            // and never paired.
                            if (format.IsMp4() || format.IsWebm())
                                audioOnlyFormatList.Add(format);
                            break;
                        case PrimaryAlternativeQualityFormat.FormatType.VideoOnly:
                            if (format.IsMp4() || format.IsWebm())
                                videoOnlyFormatList.Add(format);
                            break;
                    }
                }
            }

            // add video-only formats by pairing with audio-only
            foreach (PrimaryAlternativeQualityFormat videoFormat in videoOnlyFormatList)
            {
                // A video-only stream below HD, for example 854x480, is never offered. Because
                // paired entries join givenFormatList, a later video-only stream with the same
                // width and height is skipped too. With a combined 1280x720 present, a 1280x720
                // WebM stream is skipped while a 1920x1080 MP4 stream is paired.
                if ((videoFormat.IsHd() || videoFormat.Is2K() || videoFormat.Is4K() || videoFormat.Is8K()) && !givenFormatList.HasFormat(videoFormat.JsonObj.width, videoFormat.JsonObj.height))
                {
                    PrimaryAlternativeQualityFormat audioFormat = GetBestQualityAudioOnlyFormat(audioOnlyFormatList, videoFormat);
                    // The result is null only when no MP4 or WebM audio-only stream was found, and
                    // then the video stream is left out.
                    if (audioFormat != null)
                    {
                        givenFormatList.Add(new AlternativeQualityFormat(audioFormat, videoFormat));
                    }
                }
            }

            return givenFormatList;
        }

        /// <summary>
        /// The first audio stream is taken as the starting choice whatever its extension; later
        /// ones replace it only if their extension matches the video and either the current choice
        /// does not match or their bitrate is higher.
        /// Returns null only for an empty list.
        /// </summary>
        private static PrimaryAlternativeQualityFormat GetBestQualityAudioOnlyFormat(List<PrimaryAlternativeQualityFormat> audioOnlyFormatList, PrimaryAlternativeQualityFormat videoOnlyFormat)
        {
            PrimaryAlternativeQualityFormat bestFormat = null;
            foreach (PrimaryAlternativeQualityFormat itAudioFormat in audioOnlyFormatList)
            {
                if (bestFormat == null)
                {
                    bestFormat = itAudioFormat;
                    continue;
                }
                // Example with a WebM video and audio streams of m4a at 128, webm at 64 and webm
                // at 160. The m4a is taken first, webm 64 replaces it because m4a doesn't match,
                // and webm 160 replaces that for its higher bitrate.
                if (itAudioFormat.JsonObj.ext.ToLower().Equals(videoOnlyFormat.JsonObj.ext.ToLower()) &&
                    (!bestFormat.JsonObj.ext.ToLower().Equals(videoOnlyFormat.JsonObj.ext.ToLower()) ||
                    itAudioFormat.JsonObj.audio_bitrate > bestFormat.JsonObj.audio_bitrate))
                {
                    bestFormat = itAudioFormat;
                }
            }

            return bestFormat;
        }

        private AlternativeQualityFormat GetFormat(int width, int height)
        {
            AlternativeQualityFormat format = null;
            foreach (AlternativeQualityFormat itFormat in this)
            {
                if (itFormat == null)
                    continue;

                // There is no break, so with duplicates the last match is returned; null entries
                // are skipped.
                if (itFormat.VideoWidth == width && itFormat.VideoHeight == height)
                    format = itFormat;
            }

            return format;
        }

        private bool HasFormat(int width, int height)
        {
            return (GetFormat(width, height) != null);
        }

        #endregion
    }
}
