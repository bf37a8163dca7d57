/*
 * A display item for a DVD being ripped that always has video content and starts unplayable.
 * Choosing a title renames its headline and player name after that title.
 */
using System;

namespace SolneTor
{
    public class DvdRipperDisplayItem : ItemDisplayData
    {
        public string DriveLetter { get; set; }
        public string VolumeName { get; set; }

        int selectedDvdTitle = -1;
        public int SelectedDvdTitle
        {
            get { return selectedDvdTitle; }
            set
            {
                if (selectedDvdTitle != value)
                {
                    selectedDvdTitle = value;
                    // The zero-based index is shown one-based, so 0 becomes "Title 1". Because the
                    // field starts at -1, no name is set until a different title is chosen.
                    Headline = PlayerDisplayName = String.Format("Title {0}", selectedDvdTitle + 1);
                }
            }
        }
        public int Chapter
        {
            get { return -1; }
        }
        public string AudioLanguage { get; set; }
        public string SubtitleLanguage { get { return string.Empty; } }

        public DvdRipperDisplayItem()
        {
            hasVideoContent = true;
            IsPlayable = false;
        }
    }
}
