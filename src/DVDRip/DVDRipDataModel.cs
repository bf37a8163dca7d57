/*
 * Bindable state for a DVD ripping screen: the title, audio and subtitle lists with their
 * selections, a set of page visibility flags, progress values and status texts. Changing the
 * selected title or audio stream calls back into the business logic before bindings are notified.
 * updateMediaType drives which start page shows and whether the shared display item may play.
 * Initialize replaces the three lists with fresh collections and resets progress to zero.
 */
using System.Collections.ObjectModel;
using ManagedInterfaces;
using BelsaTra.Utils;
using SolneTor;

namespace DVDRip
{
    public class DVDRipDataModel : BindableObject
    {
        /// <summary>
        /// Receives the title and audio selection callbacks; subtitle changes are not forwarded to
        /// it.
        /// </summary>
        private IDVDRipBusinessLogic		businessLogic;
        private ObservableCollection<string>     audioStreams = new ObservableCollection<string>();
        private ObservableCollection<string>     subtitleStreams = new ObservableCollection<string>();
        private ObservableCollection<DVDTitle>  dvdTitles = new ObservableCollection<DVDTitle>();
        private DVDTitle		selectedDvdTitle;
        private string			selectedAudioStream;
        private string			selectedSubtitleStream;
        private string			dvdDuration;
        private string			dvdRippingProgressText;
        /// <summary>
        /// Single instance handed out by getDvdDisplayItem; only its IsPlayable is changed here.
        /// </summary>
        private DvdRipperDisplayItem dvdDisplayItem = new DvdRipperDisplayItem();

        bool        isDvdPresent = false;
        bool        isProtectedDisc = false;
        bool        pageProtectedStartVisible = false;
        bool        pageProtectedPrepareRippingVisible = false;
        bool        pageProtectedRippingVisible = false;
        bool        pageProtectedFinalizeRippingVisible = false;
        bool        pageUnprotectedStartVisible = false;
        bool        pageUnprotectedRippingVisible = false;
        bool        pageDoneVisible = false;
        int         dvdRippingProgress = 0;
        int         dvdRecordingProgress = 0;
        bool        playPreviewButtonEnabled = false;
        string      unprotectedRippingPageText = string.Empty;
        bool        unprotectedStopCopyButtonEnabled = true;
        string      pageDoneText = string.Empty;
        string      dvdRipStatus = string.Empty;


        public DVDRipDataModel(IDVDRipBusinessLogic businessLogic)
        {
            this.businessLogic = businessLogic;
        }

        public DvdRipperDisplayItem getDvdDisplayItem()
        {
            return dvdDisplayItem;
        }

        /// <summary>
        /// Playable only for an unprotected DVD. For example, isDvd=true and isProtected=false
        /// gives IsPlayable=true and shows the unprotected start page; isDvd=false gives false
        /// regardless of protection.
        /// </summary>
        public void updateMediaType(bool isDvd, bool isProtected)
        {
            IsDvdPresent = isDvd;
            IsProtectedDisc = isProtected;
            dvdDisplayItem.IsPlayable = isDvd && isProtected==false;
        }

        //
        // 'Standalone DVD Ripper' related...
        //
        public bool IsDvdPresent
        {
            get { return isDvdPresent; }
            private set { isDvdPresent = value; Notify("IsDvdPresent"); }
        }

        public bool IsProtectedDisc
        {
            get { return isProtectedDisc; }
            // Setting the protection flag also switches the start pages, so exactly one of the
            // protected or unprotected start pages is visible afterwards.
            private set { isProtectedDisc = value;
                PageProtectedStartVisible = isProtectedDisc;
                PageUnprotectedStartVisible = !isProtectedDisc;
                Notify("IsProtectedDisc"); }
        }

        /// <summary>
        /// These page setters notify on every assignment, even an unchanged one; only
        /// PageProtectedPrepareRippingVisible checks for a change first.
        /// </summary>
        public bool PageProtectedStartVisible
        { get { return pageProtectedStartVisible; } set { pageProtectedStartVisible = value; Notify("PageProtectedStartVisible"); } }
        public bool PageProtectedPrepareRippingVisible
        { get { return pageProtectedPrepareRippingVisible; } set { if (pageProtectedPrepareRippingVisible != value) { pageProtectedPrepareRippingVisible = value; Notify("PageProtectedPrepareRippingVisible"); } } }
        public bool PageProtectedRippingVisible
        { get { return pageProtectedRippingVisible; } set { pageProtectedRippingVisible = value; Notify("PageProtectedRippingVisible"); } }
        public bool PageProtectedFinalizeRippingVisible
        { get { return pageProtectedFinalizeRippingVisible; } set { pageProtectedFinalizeRippingVisible = value; Notify("PageProtectedFinalizeRippingVisible"); } }
        public bool PageUnprotectedStartVisible
        { get { return pageUnprotectedStartVisible; } set { pageUnprotectedStartVisible = value; Notify("PageUnprotectedStartVisible"); } }
        public bool PageUnprotectedRippingVisible
        { get { return pageUnprotectedRippingVisible; } set { pageUnprotectedRippingVisible = value; Notify("PageUnprotectedRippingVisible"); } }
        public bool PageDoneVisible
        { get { return pageDoneVisible; } set { pageDoneVisible = value; Notify("PageDoneVisible"); } }

        public DVDTitle SelectedDvdTitle
        {
            get { return selectedDvdTitle; }
            set
            {
                // Null is ignored, so bindings cannot clear the selection. The business logic gets
                // the new title's Title before the change notification goes out.
                if (value != null && selectedDvdTitle != value)
                {
                    selectedDvdTitle = value;
                    businessLogic.OnSelectedDvdTitleChanged(SelectedDvdTitle.Title);
                    Notify("SelectedDvdTitle");
                }
            }
        }
        public string SelectedAudioStream
        {
            get { return selectedAudioStream; }
            set
            {
                if (selectedAudioStream != value)
                {
                    selectedAudioStream = value;
                    // The business logic is only told that the stream changed; it has to read
                    // SelectedAudioStream itself.
                    businessLogic.OnSelectedAudioStreamChanged();
                    Notify("SelectedAudioStream");
                }
            }
        }
        public string SelectedSubtitleStream
        {
            get { return selectedSubtitleStream; }
            set
            {
                if (selectedSubtitleStream != value)
                {
                    selectedSubtitleStream = value;
                    Notify("SelectedSubtitleStream");
                }
            }
        }
        public string DvdDuration
        {
            get { return dvdDuration; }
            set { dvdDuration = value; Notify("DvdDuration"); }
        }
        // ListBoxes
        public ObservableCollection<string> AudioStreams { get { return audioStreams; } }
        public ObservableCollection<string> SubtitleStreams { get { return subtitleStreams; } }
        public ObservableCollection<DVDTitle> DvdTitles { get { return dvdTitles; } }

        public int DvdRippingProgress
        {
            get { return dvdRippingProgress; }
            // Also refreshes the text, for example 42 becomes "42%". Setting the same value does
            // neither.
            set { if (dvdRippingProgress != value) { dvdRippingProgress = value; DvdRippingProgressText = string.Format("{0}%", dvdRippingProgress); Notify("DvdRippingProgress"); } }
        }
        public int DvdRecordingProgress
        {
            get { return dvdRecordingProgress; }
            set { if (dvdRecordingProgress != value) { dvdRecordingProgress = value; Notify("DvdRecordingProgress"); } }
        }
        public string DvdRippingProgressText
        {
            get { return dvdRippingProgressText; }
            set { if (DvdRippingProgressText != value) { dvdRippingProgressText = value; Notify("DvdRippingProgressText"); } }
        }
        public bool PlayPreviewButtonEnabled
        {
            get { return playPreviewButtonEnabled; }
            set { if (playPreviewButtonEnabled != value) { playPreviewButtonEnabled = value; Notify("PlayPreviewButtonEnabled"); } }
        }
        public string UnprotectedRippingPageText
        {
            get { return unprotectedRippingPageText; }
            set { if (unprotectedRippingPageText != value) { unprotectedRippingPageText = value; Notify("UnprotectedRippingPageText"); } }
        }
        public bool UnprotectedStopCopyButtonEnabled
        {
            get { return unprotectedStopCopyButtonEnabled; }
            set { if (unprotectedStopCopyButtonEnabled != value) { unprotectedStopCopyButtonEnabled = value; Notify("UnprotectedStopCopyButtonEnabled"); } }
        }
        public string PageDoneText
        {
            get { return pageDoneText; }
            set { if (pageDoneText != value) { pageDoneText = value; Notify("PageDoneText"); } }
        }
        public string DvdRipStatus
        {
            get { return dvdRipStatus; }
            set { if (dvdRipStatus != value) { dvdRipStatus = value; Notify("DvdRipStatus"); } }
        }

        /// <summary>
        /// Adds to whatever collection is current; after Initialize that is the newly created one.
        /// </summary>
        public void AddAudioStream(string language)
        {
            audioStreams.Add(language);
        }
        public void AddSubtitleStream(string language)
        {
            subtitleStreams.Add(language);
        }

        public void Initialize()
        {
            InitializeDvdTitles();
            InitializeAudioStreams();
            InitializeSubtitleStreams();
            // If progress was already 0, the setter above changes nothing and leaves the text
            // alone; the explicit text assignment below makes sure it reads "0%".
            DvdRippingProgress = 0;
            DvdRecordingProgress = 0;
            DvdRippingProgressText = "0%";
        }

        public void InitializeDvdTitles()
        {
            // The placeholder is not null, so when it differs from the current title the setter
            // passes it on and calls OnSelectedDvdTitleChanged with the placeholder's Title.
            SelectedDvdTitle = new DVDTitle("", 0);
            // The collection is replaced rather than cleared, so code still holding the old
            // reference keeps stale items; the notification makes bindings read the new one.
            dvdTitles = new ObservableCollection<DVDTitle>();
            Notify("DvdTitles");
        }

        public void InitializeAudioStreams()
        {
            // Setting "" when another stream was selected also triggers
            // OnSelectedAudioStreamChanged.
            SelectedAudioStream = "";
            audioStreams = new ObservableCollection<string>();
            Notify("AudioStreams");
        }

        public void InitializeSubtitleStreams()
        {
            SelectedSubtitleStream = "";
            subtitleStreams = new ObservableCollection<string>();
            Notify("SubtitleStreams");
        }
    }
}
