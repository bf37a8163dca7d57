/*
 * Merges several selected display items into one summary item for display and editing. The
 * constructor collects the distinct values of each tag in hash sets. In file mode, each field gets
 * the shared value when all items agree, or a localized "n albums"-style summary when they differ.
 * Otherwise only a count headline and a few shared values are set. Playback queries go to the
 * first item, except IsPlaying, which is true if any item plays. The caller's list is stored as
 * is, so later changes to it show here.
 */
using System;
using System.Collections.Generic;
using SolneTor;
using GlobalPlayer;

using IxroVex.Utils;
using System.Windows.Media;
using BelsaTra.Utils;

namespace IxroVex
{
    public class MultiSelectionItemDisplayData : SolneTor.ItemDisplayData
    {
        /// <summary>
        /// The list must be non-null and non-empty. The constructor reads itemsList[0] after its
        /// loop, so an empty list throws there.
        /// </summary>
        private List<ItemDisplayData> itemsList = null;

        public MultiSelectionItemDisplayData(List<ItemDisplayData> selectedDisplayDataItems, string headlineSummaryTextKey)
        {
            this.itemsList = selectedDisplayDataItems;
            HashSet<string> artistSet = new HashSet<string>();
            HashSet<string> titleSet = new HashSet<string>();
            HashSet<string> albumSet = new HashSet<string>();
            HashSet<string> genreSet = new HashSet<string>();
            HashSet<int> yearSet = new HashSet<int>();
            HashSet<int> bitrateSet = new HashSet<int>();
            HashSet<string> filenameSet = new HashSet<string>();
            HashSet<string> mediaTypeSet = new HashSet<string>();
            HashSet<string> countryCodeSet = new HashSet<string>();
            HashSet<ImageSource> primaryPictureSet = new HashSet<ImageSource>();
            HashSet<string> albumAlbumArtistSet = new HashSet<string>();
            HashSet<string> sourceUrlSet = new HashSet<string>();


            // Editable starts true and is cleared if any item is not editable. DisplayAsFile
            // starts false and becomes true if any item displays as a file.
            this.isEditable = true;
            this.DisplayAsFile = false;
            foreach (ItemDisplayData item in this.itemsList)
            {
                // The sets accept null, so items whose artist is null and items whose artist is
                // empty count as two distinct artists.
                artistSet.Add(item.Artist);
                titleSet.Add(item.Title);
                albumSet.Add(item.Album);
                genreSet.Add(item.Genre);
                yearSet.Add(item.Year);
                bitrateSet.Add(item.Bitrate);
                // Empty file names are skipped, so the FileName summary counts only distinct
                // non-empty names and is set only when at least one exists.
                if (!string.IsNullOrEmpty(item.FileName))
                    filenameSet.Add(item.FileName);
                mediaTypeSet.Add(item.MediaType);
                countryCodeSet.Add(item.CountryCode);
                primaryPictureSet.Add(item.PrimaryPicture);
                sourceUrlSet.Add(item.SourceURL);
                string albumArtist = string.IsNullOrEmpty(item.Artist) ? "" : item.Artist;
                string albumName = string.IsNullOrEmpty(item.Album) ? "" : item.Album;
                // Builds a trimmed, lowercased key. Example: artist " ABBA " and album "Gold" give
                // "abba-gold", and two null fields give "-".
                albumAlbumArtistSet.Add(albumArtist.Trim().ToLower() + "-" + albumName.Trim().ToLower());
                if (!item.IsEditable)
                    this.isEditable = false;

                if (item.DisplayAsFile)
                    this.DisplayAsFile = true;
            }
            // Taken from the first item only.
            this.isEditInDialogEnabled = this.itemsList[0].IsEditInDialogEnabled;
            string MultiSelectionItemDisplayData_Various = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Various", "various ({0})");
            string MultiSelectionItemDisplayData_Summary_nFilenames = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nFilenames", "{0} filenames");
            string MultiSelectionItemDisplayData_Summary_nArtists = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nArtists", "{0} artists");
            string MultiSelectionItemDisplayData_Summary_nTitles = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nTitles", "{0} tracks");
            string MultiSelectionItemDisplayData_Summary_nAlbums = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nAlbums", "{0} albums");
            string MultiSelectionItemDisplayData_Summary_nGenres = BelsaTra.Utils.GUIUtils.GetStringResource("MultiSelectionItemDisplayData_Summary_nGenres", "{0} genres");
            // The headline text comes from the caller's key and falls back to "items".
            // formatHeadline accepts both a "{0}" format and plain text.
            string MultiSelectionItemDisplayData_Summary_X = BelsaTra.Utils.GUIUtils.GetStringResource(headlineSummaryTextKey, "items");           

            // In this mode only the count headline and the shared bitrate, media type, country
            // code and picture are set. Artist, title, album, genre and year stay unset.
            if (!DisplayAsFile)
            {
                this.headline = formatHeadline(this.itemsList.Count, MultiSelectionItemDisplayData_Summary_X);
                if (bitrateSet.Count == 1)
                    this.Bitrate = this.itemsList[0].Bitrate;
                if (mediaTypeSet.Count == 1)
                    this.MediaType = this.itemsList[0].MediaType;
                if (countryCodeSet.Count == 1)
                    this.CountryCode = this.itemsList[0].CountryCode;
                if (primaryPictureSet.Count == 1)
                    this.PrimaryPicture = this.itemsList[0].PrimaryPicture;
            }
            else
            {
                if (artistSet.Count > 1)
                {
                    // When several artists are selected, podcast and episode selections show an
                    // empty artist instead of an "n artists" count.
                    if (headlineSummaryTextKey == "MultiSelectionItemDisplayData_Summary_Podcasts" || headlineSummaryTextKey == "MultiSelectionItemDisplayData_Summary_Episodes")
                    {
                        this.Artist = "";
                    }
                    else
                    {
                        this.Artist = string.Format(MultiSelectionItemDisplayData_Summary_nArtists, artistSet.Count);
                    }
                }
                else
                    this.Artist = this.itemsList[0].Artist;
                // Uses the distinct-title count. Example: 3 items with 2 distinct titles and the
                // text "items" give "2 items".
                if (titleSet.Count == 1)
                    this.Title = this.itemsList[0].Title;
                else
                    this.Title = formatHeadline(titleSet.Count, MultiSelectionItemDisplayData_Summary_X);
                // With a single distinct value, album and genre copy the first item's value, which
                // may be null.
                this.Album = albumSet.Count > 1 ? string.Format(MultiSelectionItemDisplayData_Summary_nAlbums, albumSet.Count) : this.itemsList[0].Album;
                this.Genre = genreSet.Count > 1 ? string.Format(MultiSelectionItemDisplayData_Summary_nGenres, genreSet.Count) : this.itemsList[0].Genre;
                if (filenameSet.Count > 0)
                    this.FileName = string.Format(MultiSelectionItemDisplayData_Summary_nFilenames, filenameSet.Count);
                if (bitrateSet.Count == 1)
                    this.Bitrate = this.itemsList[0].Bitrate;
                if (mediaTypeSet.Count == 1)
                    this.MediaType = this.itemsList[0].MediaType;
                if (yearSet.Count == 1)
                    this.Year = this.itemsList[0].Year;
                if (primaryPictureSet.Count == 1)
                    this.PrimaryPicture = this.itemsList[0].PrimaryPicture;
                if (sourceUrlSet.Count == 1)
                    this.SourceURL = this.itemsList[0].SourceURL;
            }
            // A one-item list still gets the summary treatment above; only the IsMultiSelection
            // flag depends on having more than one item.
            if (this.itemsList.Count > 1)
            {
                this.IsMultiSelection = true;
            }
        }

        /// <summary>
        /// Example: count 4 with "{0} tracks" gives "4 tracks", and with "songs" gives "4 songs".
        /// </summary>
        private string formatHeadline(int count, string summaryFormattedOrNot)
        {
            if (summaryFormattedOrNot.Contains("{0}"))
                return string.Format(summaryFormattedOrNot, count);
            else
                return (count).ToString() + " " + summaryFormattedOrNot;
        }

        public List<ItemDisplayData> ItemsList { get => this.itemsList; }

        public bool Contains(ItemDisplayData item)
        {
            return this.itemsList.Contains(item);
        }

        /// <summary>
        /// getDisplayItem, getPlayableItem and CanStartPlay all answer for the first selected item
        /// only.
        /// </summary>
        public override ItemDisplayData getDisplayItem()
        {
            return this.itemsList[0];
        }

        public override PlayableItem getPlayableItem()
        {
            return this.itemsList[0].getPlayableItem();
        }

        /// <summary>
        /// True as soon as any selected item is playing. The setter discards every assigned value.
        /// </summary>
        public override bool IsPlaying { get
            {
                foreach (ItemDisplayData entry in this.itemsList)
                {
                    if (entry.IsPlaying)
                        return true;
                }
                return false;
            }
            set { } }

        public override bool CanStartPlay { get => this.itemsList[0].CanStartPlay; }
    }
}
