// Stands in for the engine's DVD ripper: creates the DVD wizard's data model and reports to it its own disc (its titles with their audio and subtitle streams); it reads no disc and records nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using DVDRip;

namespace EngineStandIn
{
    public class StandInDVDRipper : IDVDRipBusinessLogic
    {
        /// <summary>
        /// One title of a disc: its name and length, and its audio and subtitle languages.
        /// </summary>
        private class DiscTitle
        {
            public DiscTitle(string name, TimeSpan duration, string[] audioStreams, string[] subtitleStreams)
            {
                Name = name;
                Duration = duration;
                AudioStreams = audioStreams;
                SubtitleStreams = subtitleStreams;
            }

            public string Name { get; private set; }
            public TimeSpan Duration { get; private set; }
            public string[] AudioStreams { get; private set; }
            public string[] SubtitleStreams { get; private set; }
        }

        private List<DiscTitle> titles = new List<DiscTitle>();

        /// <summary>
        /// It reads no drive: the disc in it is one of its own, unprotected, with two titles.
        /// </summary>
        public StandInDVDRipper()
        {
            DataModel = new DVDRipDataModel(this);
            InsertDisc(false, new DiscTitle("Title 1", new TimeSpan(1, 32, 10), new[] { "English", "German" }, new[] { "English" }),
                              new DiscTitle("Title 2", new TimeSpan(0, 4, 45), new[] { "English" }, new string[0]));
        }

        public DVDRipDataModel DataModel { get; private set; }

        /// <summary>
        /// The engine's report of an inserted disc: its titles are listed and the first is selected;
        /// the start page is the protected or the unprotected one.
        /// </summary>
        private void InsertDisc(bool isProtected, params DiscTitle[] discTitles)
        {
            titles = discTitles.ToList();
            DataModel.Initialize();
            DataModel.PageDoneVisible = false;
            DataModel.updateMediaType(true, isProtected);
            for (int i = 0; i < titles.Count; i++)
            {
                DataModel.DvdTitles.Add(new DVDTitle(titles[i].Name, i));
            }
            DataModel.DvdRipStatus = string.Format("{0} titles", titles.Count);
            DataModel.SelectedDvdTitle = DataModel.DvdTitles.FirstOrDefault();
        }

        /// <summary>
        /// Lists the selected title's audio and subtitle streams and its length, and selects its
        /// first audio stream.
        /// </summary>
        public void OnSelectedDvdTitleChanged(string title)
        {
            DiscTitle selected = titles.FirstOrDefault(t => t.Name == title);
            DataModel.InitializeAudioStreams();
            DataModel.InitializeSubtitleStreams();
            DataModel.DvdDuration = selected == null ? string.Empty : selected.Duration.ToString(@"h\:mm\:ss");
            if (selected == null)
            {
                return;
            }
            foreach (string language in selected.AudioStreams)
            {
                DataModel.AddAudioStream(language);
            }
            foreach (string language in selected.SubtitleStreams)
            {
                DataModel.AddSubtitleStream(language);
            }
            DataModel.SelectedAudioStream = selected.AudioStreams.FirstOrDefault();
        }

        /// <summary>
        /// An unprotected disc can be previewed once an audio stream is chosen.
        /// </summary>
        public void OnSelectedAudioStreamChanged()
        {
            DataModel.PlayPreviewButtonEnabled = DataModel.IsDvdPresent && !DataModel.IsProtectedDisc && !string.IsNullOrEmpty(DataModel.SelectedAudioStream);
        }
    }
}
