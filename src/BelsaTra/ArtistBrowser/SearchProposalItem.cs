using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelsaTra.ArtistBrowser
{
    /// <summary>
    /// An entry of the search proposals (artist, track, compilation, genre, station, special
    /// entries): its text and pictures for the list, what it stands for, and the concept and main
    /// item a search for it starts with.
    /// </summary>
    public abstract class SearchProposalItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholder for "nothing searched yet".
        /// </summary>
        public static SearchProposalItem EmptyProposal { get; } = new EmptySearchProposal();

        public event PropertyChangedEventHandler PropertyChanged;

        private string displayText;
        private ImageSource placeholderImageSource;
        private ImageSource displayImageSource;

        protected SearchProposalItem(SearchProposals proposalType)
        {
            SearchProposalType = proposalType;
            UseLeftIndentation = true;
        }

        public SearchProposals SearchProposalType { get; private set; }

        public string SearchProposal_DisplayText
        {
            get { return displayText; }
            set { displayText = value; Notify(nameof(SearchProposal_DisplayText)); }
        }

        /// <summary>
        /// Shown while the display image is missing or still loading.
        /// </summary>
        public ImageSource SearchProposal_PlaceholderImageSource
        {
            get { return placeholderImageSource; }
            set { placeholderImageSource = value; Notify(nameof(SearchProposal_PlaceholderImageSource)); }
        }

        public ImageSource SearchProposal_DisplayImageSource
        {
            get { return displayImageSource; }
            set { displayImageSource = value; Notify(nameof(SearchProposal_DisplayImageSource)); }
        }

        public bool UseLeftIndentation { get; set; }

        /// <summary>
        /// Selecting this proposal leaves no entry in the search history.
        /// </summary>
        public bool DontCreateHistoryItem { get; set; }

        public bool IsOwnArtists
        {
            get { return SearchProposalType == SearchProposals.MyMusic; }
        }

        public bool IsTopCharts
        {
            get { return SearchProposalType == SearchProposals.TopCharts; }
        }

        public IxroVex.TormeraConcept getTormeraConcept()
        {
            return createTormeraConcept();
        }

        public virtual string getDisplayText()
        {
            return SearchProposal_DisplayText;
        }

        /// <summary>
        /// The uid of the item a search for this proposal centres on (artist, station, genre ...).
        /// </summary>
        public virtual string getMainItemUid()
        {
            return null;
        }

        public virtual SearchMusic.CompilationGuiItemData getTopPicksItem()
        {
            return null;
        }

        /// <summary>
        /// Same kind of proposal for the same data.
        /// </summary>
        public virtual bool Equals(SearchProposalItem other)
        {
            return other != null && other.GetType() == GetType() && hasSameProposalData(other);
        }

        protected virtual bool hasSameProposalData(SearchProposalItem other)
        {
            return ReferenceEquals(this, other);
        }

        protected virtual IxroVex.TormeraConcept createTormeraConcept()
        {
            return null;
        }

        /// <summary>
        /// The picture at the address, loaded in the background by WPF; null for an empty or
        /// invalid address (the placeholder is shown then).
        /// </summary>
        protected ImageSource EvaluateAndSetImage(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            return new BitmapImage(uri);
        }

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Looks the artist up by name (the artist data provider keeps the artists it got from
        /// the server) and returns the proposal for it, or null when the artist is unknown.
        /// </summary>
        public static ArtistProposal getArtistProposalFromCacheOrServer(string artistName)
        {
            NewArtistBrowser.ArtistData artist = NewArtistBrowser.ArtistsDataProvider.InstanceUsedByAllOthersExceptMO.getArtistDataByName_Synch(artistName, null);
            return artist == null ? null : new ArtistProposal(artist);
        }

        private class EmptySearchProposal : SearchProposalItem
        {
            public EmptySearchProposal() : base(SearchProposals.SearchText)
            {
                SearchProposal_DisplayText = string.Empty;
                DontCreateHistoryItem = true;
            }
        }
    }
}
