// Stands in for the native recording engine (the kernel host): hands out its interfaces and calls the program's kernel back; records no media.
using System;
using ManagedInterfaces;

namespace EngineStandIn
{
    public class StandInEngine : ITormeraInterfaces
    {
        private readonly ITormeraKernel kernel;

        public StandInEngine(ITormeraKernel kernel, TormeraViewType view)
        {
            this.kernel = kernel;
            LicenseManager = new StandInLicenseManager(view);
            new StandInLicenseValidator();
            Config = new StandInConfig();
            PostProcessing = new StandInPostProcessing(LicenseManager);
            Radio = new StandInRadioLogic(RipManager);
        }

        /// <summary>
        /// The program's login; the kernel creates it once the config store is up.
        /// </summary>
        public ITormeraLogin Login { get; set; }

        public StandInLicenseManager LicenseManager { get; private set; }
        public StandInConfig Config { get; private set; }
        public StandInPostProcessing PostProcessing { get; private set; }
        public StandInMusicOrganizer MusicOrganizer { get; } = new StandInMusicOrganizer();
        public StandInCaptureCore CaptureCore { get; } = new StandInCaptureCore();
        public StandInRipManager RipManager { get; } = new StandInRipManager();
        public StandInJobManager JobManager { get; } = new StandInJobManager();
        public StandInRadioLogic Radio { get; private set; }
        public StandInLivePlayer LivePlayer { get; } = new StandInLivePlayer();
        public StandInSearchPlugins SearchPlugins { get; } = new StandInSearchPlugins();
        private ISearchResultsManaged searchResults;

        /// <summary>
        /// Made on first use: the search results are WPF display items, so the engine can be built
        /// where WPF is missing.
        /// </summary>
        public ISearchResultsManaged SearchResults
        {
            get { return searchResults ?? (searchResults = new StandInSearchResults()); }
        }
        public StandInEqualizer Equalizer { get; } = new StandInEqualizer();
        public StandInWishlistComponent WishlistComponent { get; } = new StandInWishlistComponent();
        public StandInTVBrowserPlayer TVBrowserPlayer { get; } = new StandInTVBrowserPlayer();
        public StandInShares Shares { get; } = new StandInShares();
        private DVDRip.IDVDRipBusinessLogic dvdRipper; // made on first use: its data model holds WPF types
        public DVDRip.IDVDRipBusinessLogic DVDRipper { get { return dvdRipper ?? (dvdRipper = new StandInDVDRipper()); } }

        /// <summary>
        /// No notifier (tray helper) process runs beside the stand-in.
        /// </summary>
        public bool IsNotifierRunning { get { return false; } }

        public ITormeraKernel getTormeraKernel() { return kernel; }
        public ITormeraLogin getTormeraLogin() { return Login; }
        public ILicenseManager getLicenseManager() { return LicenseManager; }
        public IFeaturesValidator getFeaturesValidator() { return LicenseManager; }
        public PostProcessing.IPostProcessing getPostProcessing() { return PostProcessing; }
        public MusicOrganizerManagedBase getMusicOrganizerManaged() { return MusicOrganizer; }
        public ICaptureCoreManaged getCaptureCoreManaged() { return CaptureCore; }
    }
}
