/*
 * Provides album-like search entries with wish-list support. SearchAlbumData stands either for one
 * album of an artist or, when built from an ArtistProposal, for an "all albums" entry of that
 * artist. The IsAllAlbum flag set by the constructor decides whether the wish item is an artist
 * wish or an album wish. CompilationGuiItemData reuses the same base for compilations and for
 * special list entries that can never be wished. It shows the downloaded cover when one exists and
 * otherwise a local placeholder image, and calls Notify for CompilationImage when the cover
 * appears.
 */
using System;
using jData.media;
using IxroVex.Utils;
using log4net;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Wishlist;
using BelsaTra.Utils;
using BelsaTra.ArtistBrowser;

namespace SearchMusic {
    /// <summary>
    /// Class for presentation of albums in search results during search
    /// </summary>
    public class SearchAlbumData : SearchItemBase, IWishableItem {
        string albumUID = string.Empty;
        CachedImage albumCover = null;
        string yearAsString = string.Empty;
        BaseWish wishItem = null;

        public SearchAlbumData(Album albumData, string artistName, string artistUid) {
            IsAllAlbum = false;
            
            Album = albumData.name;
            albumUID = albumData.albumUID;
            setAlbumCover(albumData.coverUrl);
            YearAsString = albumData.year;
            Artist = artistName;
            ArtistUID = artistUid;
	    }

        /// <summary>
        /// An all-albums entry has no album name, album UID or year; only the artist fields and the
        /// cover are set.
        /// </summary>
        public SearchAlbumData(ArtistProposal artistProposal) {
            IsAllAlbum = true;

            YearAsString = string.Empty;
            ArtistUID = artistProposal.ArtistUid;
            Artist = artistProposal.ArtistName;
            setAlbumCover(artistProposal.CoverUrl);
        }

        /// <summary>
        /// Leaves IsAllAlbum false and albumUID empty, so a subclass must provide its own identity,
        /// as CompilationGuiItemData does through ItemUid.
        /// </summary>
        protected SearchAlbumData() { } // ONLY for CompilationGuiItemData

        public bool IsAllAlbum { get; protected set; }

        public string getAlbumUID() { return albumUID; }
        public virtual string ItemUid { get { return albumUID; } }
        public string ArtistUID { get; private set; }

        public CachedImage AlbumCover {
            get { return albumCover; }
            protected set { SetAndNotify(ref albumCover, value, "AlbumCover"); }
        }

        /// <summary>
        /// Keeps the text and the numeric Year in step. For example, "1999" gives text "1999" and
        /// Year 1999, and "007" becomes "7" with Year 7. Text such as "1990s" stays as trimmed text
        /// with Year 0, and null or empty gives empty text with Year 0.
        /// </summary>
        public string YearAsString {
            get { return yearAsString; }
            protected set {
                if (string.IsNullOrEmpty(value)) {
                    yearAsString = string.Empty;
                    Year = 0;
                } else {
                    // check if text contains integer only
                    int intval;
                    if (Int32.TryParse(value, out intval)) {
                        yearAsString = intval.ToString();
                        Year = intval;
                    } else {
                        yearAsString = value.Trim();
                        Year = 0;
                    }
                }
            }
        }


        bool IWishableItem.isWished() {
            return IsWished;
        }

        void IWishableItem.setWished(bool wished) {
            IsWished = wished;
        }

        /// <summary>
        /// Built once and cached. An all-albums entry is wished as its artist, and an album entry
        /// as that album, using the names current at the first call.
        /// </summary>
        BaseWish IWishableItem.getWishItem() {
            if(wishItem == null) {
                if (IsAllAlbum)
                    wishItem = new ArtistWish(ArtistUID, Artist);
                else
                    wishItem = new ArtistAlbumWish(albumUID, Artist, Album);
            }
            return wishItem;
        }

        /// <summary>
        /// An empty URL leaves AlbumCover unset. The compilation subclass overrides this to also
        /// watch for the cover image.
        /// </summary>
        protected virtual void setAlbumCover(string url) {
            if (!string.IsNullOrEmpty(url)) {
                AlbumCover = new CachedImage(url);
            }
        }
    }

    /// <summary>
    /// SearchAlbumData which represents a Compilation
    /// also used to display some special lists on the ArtistBrowser seeds page
    /// </summary>
    public class CompilationGuiItemData : SearchAlbumData, IWishableItem {
        /// <summary>
        /// Returned as ItemUid in place of the base albumUID, which stays empty for compilations.
        /// </summary>
        private string itemUid = string.Empty;
        /// <summary>
        /// Defaults to NormalCompilation, so only the special-item constructor makes
        /// IsSpecialCompilationItem true.
        /// </summary>
        private CompilationProposal.eItemType specialCompilationItemType = CompilationProposal.eItemType.NormalCompilation;
        private ImageSource localCompilationImage = null;
        /// <summary>
        /// This class's own cache. Because IWishableItem is re-implemented here, the base class's
        /// getWishItem and its cache are not used through the interface.
        /// </summary>
        private BaseWish wishItem = null;

        /// <summary>
        /// Artist is cleared, and the year is appended to the name when present. For example,
        /// "Hits" with year "2010" becomes "Hits, 2010". A charts item never sets the year, so it
        /// shows only the name and Year stays 0.
        /// </summary>
        public CompilationGuiItemData(Compilation compilationData, bool isChartsItem = false) {
            this.itemUid = compilationData.compilationUID;
            setAlbumCover(compilationData.coverUrl);
            Artist = string.Empty;
            if (!isChartsItem) YearAsString = compilationData.year;
            if (!string.IsNullOrEmpty(YearAsString))
                this.Album = compilationData.compilation + ", " + YearAsString;
            else
                this.Album = compilationData.compilation;
        }

        /// <summary>
        /// true if NOT a regular searchable Compilation
        /// => e.g. a "SIMILAR TO" or "TOP PICKS" call type
        /// </summary>
        public bool IsSpecialCompilationItem { get { return specialCompilationItemType != CompilationProposal.eItemType.NormalCompilation; } }

        /// <summary>
        /// a special Compilation with a title
        /// e.g. always there on the Seeds page
        /// </summary>
        /// <param name="specialItemType"></param>
        /// <param name="specialItemUid"></param>
        /// <param name="textParam"></param>
        public CompilationGuiItemData(CompilationProposal.eItemType specialItemType, string specialItemUid, string textParam = null) {
            // No cover URL is given here, so CompilationImage shows the local placeholder. An item
            // type not listed in the switch leaves Album and the placeholder unset.
            this.specialCompilationItemType = specialItemType;
            this.itemUid = specialItemUid;

            switch (specialItemType) {
                case CompilationProposal.eItemType.TopPicks_compilation:
                    // For TopPicks_compilation, textParam is shown unchanged as the name.
                    Album = textParam; // do NOT translate text => directly from server
                    localCompilationImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
                    break;

                case CompilationProposal.eItemType.TopPicks_similarTo:
                case CompilationProposal.eItemType.TopPicks_genre:
                    Album = GUIUtils.GetStringResource("SpecialCompilation_Item_Text");
                    localCompilationImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
                    break;

                case CompilationProposal.eItemType.TopPicks_radioHistory:
                    // there is no localized string available => build here on proposalTitle (which will always be the last artist)
                    Album = string.Format(GUIUtils.GetStringResource("TasteMusic_Option_Radioselection_DisplayFormatText"), textParam);
                    localCompilationImage = GUIUtils.GetResource("ic_artistBrowser_topSampler_PlaceholderImage") as BitmapImage;
                    break;
            }
        }

        /// <summary>
        /// The cover image wins once it exists. Before it arrives, or when no cover URL was given,
        /// the local placeholder is returned, which can be null.
        /// </summary>
        public ImageSource CompilationImage {
            get {
                if(AlbumCover != null && AlbumCover.Image != null) {
                    return AlbumCover.Image;
                }
                return localCompilationImage;
            }
        }

        public override string ItemUid { get { return itemUid; } }

        /// <summary>
        /// Calls Notify for CompilationImage right away, because that property is computed and has
        /// no change notice of its own. It then listens on the cover so it can notify again once
        /// the image has actually loaded.
        /// </summary>
        protected override void setAlbumCover(string url) {
            if(!string.IsNullOrEmpty(url)) {
                AlbumCover = new CachedImage(url);

                Notify("CompilationImage");
                AlbumCover.PropertyChanged += onAlbumCoverPropertyChangedEventHandler;
            }
        }

        /// <summary>
        /// Reacts only to the first non-null Image and then unsubscribes, so the notice is raised
        /// once per cover; other property changes are ignored.
        /// </summary>
        void onAlbumCoverPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if( "Image".Equals( e.PropertyName ) && AlbumCover.Image != null) {
                AlbumCover.PropertyChanged -= onAlbumCoverPropertyChangedEventHandler;

                Notify("CompilationImage");
            }
        }

        /// <summary>
        /// Includes the special item type, so the receiver can tell normal compilations from
        /// special lists.
        /// </summary>
        public CompilationProposal getProposal() {
            return new CompilationProposal(itemUid, Album, specialCompilationItemType);
        }


        /// <summary>
        /// Special items never count as wished, ignore setWished, and get no wish item, so
        /// getWishItem returns null for them.
        /// </summary>
        bool IWishableItem.isWished() {
            return (!IsSpecialCompilationItem && IsWished);
        }

        void IWishableItem.setWished(bool wished) {
            if (!IsSpecialCompilationItem) {
                IsWished = wished;
            }
        }

        BaseWish IWishableItem.getWishItem() {
            if (wishItem == null && !IsSpecialCompilationItem) {
                wishItem = new CompilationWish(itemUid, Album);
            }
            return wishItem;
        }
    }
}
