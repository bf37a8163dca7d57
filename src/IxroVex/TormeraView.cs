/*
 * Holds the active product view and derives from it everything that differs between views. A
 * subclass calls initCurrentView with a view type. That call stores the type, fills the skin list
 * and writes feature flags and GUI names into the shared TormeraInfo and MainWndStatus singletons;
 * for the music recorder view it also reads a trial state from the registry.
 * initializeTabSelectionModel then applies the licence flags and builds the ordered list of tab
 * buttons that getTabSelectionModel hands out. The remaining methods map the view type to logos,
 * icons, splash files, skin defaults and display names, mostly through switch statements that fall
 * back to TormeraOne values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;
using ManagedInterfaces;
using ManagedConfig;
using Microsoft.Win32;

namespace IxroVex
{
    /// <summary>
    /// In addition to being the base class for TormeraView objects, this is a generic interface for all elements that may change in the view.
    /// Modifications from one view to another are done using these methods
    /// </summary>
    public abstract class TormeraView
    {
        #region "type/instance"
        /// <summary>
        /// Singleton pattern
        /// </summary>
        public static TormeraView Instance { get; protected set; } = null;

        /// <summary>
        /// which view do we have?
        /// </summary>
        public TormeraViewType ActiveTormeraView { get; private set; } = TormeraViewType.TormeraViewType_TormeraOne;
        #endregion

        #region "ctors"
        /// <summary>
        /// Protected, so only a subclass can create a view; it does no setup itself, and all view
        /// state comes from initCurrentView.
        /// </summary>
        protected TormeraView()
        {

        }

        /// <summary>
        /// Lets a subclass veto single tabs. addTab returns early when this yields true, so such a
        /// tab gets neither a button nor an entry among the available tabs in MainWndStatus.
        /// </summary>
        protected abstract bool tabIsDisabledByStartupUtils(TormeraTabs tab);

        /// <summary>
        /// Must run before the other instance methods, because ActiveTormeraView, the skin list and
        /// the TormeraInfo flags they read are all set here. The per-view flags are recomputed from
        /// the view on every call. The GUI names and licence-button visibility are only written in
        /// the branches that set them.
        /// </summary>
        protected void initCurrentView(TormeraViewType viewType)
        {
            // Stored first, since every comparison below and every later switch statement reads
            // this property.
            this.ActiveTormeraView = viewType;
            // Skins are appended to allSkins here, so the skin list stays empty and the saved skin
            // name is not checked until a view has been initialised.
            this.initAllSkins();

            // Each of these six flags is true for exactly one view type and false otherwise, so a
            // new call also clears the flags of the previous view.
            TormeraInfo.Instance.IsTormeraLight = this.ActiveTormeraView == TormeraViewType.TormeraViewType_Light;
            TormeraInfo.Instance.IsTormeraUniverse = this.ActiveTormeraView == TormeraViewType.TormeraViewType_Universe;
            TormeraInfo.Instance.IsTormeraTVPlayer = this.ActiveTormeraView == TormeraViewType.TormeraViewType_TVPlayer;
            TormeraInfo.Instance.IsTormeraTVRecorder = this.ActiveTormeraView == TormeraViewType.TormeraViewType_TVRecorder;
            TormeraInfo.Instance.IsPelmerelTVRecorder = this.ActiveTormeraView == TormeraViewType.TormeraViewType_PelmerelTVRecorder;
            TormeraInfo.Instance.IsMusicTube = this.ActiveTormeraView == TormeraViewType.TormeraViewType_MusicTube;

            // IsDvdNextVersion is only read here and wins over the view type, so a DVD neXt build
            // keeps its own names even in the TV views. If none of the three branches matches,
            // both name properties keep their previous values.
            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                TormeraInfo.Instance.AppName4GUI = "DVD neXt COPY Oceans XStream";
                MainWndStatus.Instance.AppNameForGui = "Oceans XStream";
            }
            else if (viewType == TormeraViewType.TormeraViewType_PelmerelTVRecorder)
            {
                TormeraInfo.Instance.AppName4GUI = "Pelmerel TV Recorder";
                MainWndStatus.Instance.AppNameForGui = "Pelmerel TV";
            }
            else if (TormeraInfo.Instance.IsTormeraTVPlayer)
            {
                TormeraInfo.Instance.AppName4GUI = "Tormera Internet TV Player";
                MainWndStatus.Instance.AppNameForGui = "Tormera TV Player";
            }

            // The music recorder view searches without recording, takes its trial state from the
            // registry and hides the licence key button.
            if (this.ActiveTormeraView == TormeraViewType.TormeraViewType_MusicRecorder)
            {
                TormeraInfo.Instance.IsTormeraMusicRecorderView = true;
                TormeraInfo.Instance.SearchHasOnlyLinksButNoRecord = true;
                // The registry lookup runs only for this view, and its result is stored once per
                // initCurrentView call.
                TormeraInfo.Instance.MusicRecorder_EllemexRegistration = readEllemexRegistration();
                TormeraInfo.Instance.IsEnterLicenceButtonVisible = false;
            }

            // A store build hides the licence button for every view; nothing in this method sets
            // it back to visible.
            if (TormeraInfo.Instance.IsWindowsStore)
            {
                TormeraInfo.Instance.IsEnterLicenceButtonVisible = false;
            }

            // Dashboard is on for TormeraOne, Radiotracker, Light, TormeraMusic, Musicrocket and
            // MusicRecorder, and off for every other view.
            TormeraInfo.Instance.HasDashboard = (!(this.ActiveTormeraView != TormeraViewType.TormeraViewType_TormeraOne &&
                                                 this.ActiveTormeraView != TormeraViewType.TormeraViewType_Radiotracker &&
                                                 this.ActiveTormeraView != TormeraViewType.TormeraViewType_Light &&
                                                 this.ActiveTormeraView != TormeraViewType.TormeraViewType_TormeraMusic &&
                                                 this.ActiveTormeraView != TormeraViewType.TormeraViewType_Musicrocket) ||
                                                 this.ActiveTormeraView == TormeraViewType.TormeraViewType_MusicRecorder);

            // Same list as HasDashboard minus Radiotracker: TormeraOne, TormeraMusic, Light,
            // Musicrocket and MusicRecorder.
            TormeraInfo.Instance.HasDashboardSearch = (!(this.ActiveTormeraView != TormeraViewType.TormeraViewType_TormeraOne &&
                                                        this.ActiveTormeraView != TormeraViewType.TormeraViewType_TormeraMusic &&
                                                        this.ActiveTormeraView != TormeraViewType.TormeraViewType_Light &&
                                                        this.ActiveTormeraView != TormeraViewType.TormeraViewType_Musicrocket) ||
                                                       this.ActiveTormeraView == TormeraViewType.TormeraViewType_MusicRecorder);

            // True only for TormeraOne and Musicrocket here. initializeTabSelectionModel can later
            // switch it on for Radiotracker when the licence is not generic premium.
            TormeraInfo.Instance.HasDashboardWishes = (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne ||
                                                    this.ActiveTormeraView == TormeraViewType.TormeraViewType_Musicrocket);

            // True for TormeraOne, Light and Musicrocket only.
            TormeraInfo.Instance.HasDashboardTopArtists = (!(this.ActiveTormeraView != TormeraViewType.TormeraViewType_TormeraOne &&
                                                            this.ActiveTormeraView != TormeraViewType.TormeraViewType_Light) ||
                                                            this.ActiveTormeraView == TormeraViewType.TormeraViewType_Musicrocket);

            // The capture audio tile and the convert tile belong to TormeraOne alone; capture
            // video is also offered in Light.
            TormeraInfo.Instance.HasDashboardCaptureAudio = (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne);

            TormeraInfo.Instance.HasDashboardCaptureVideo = (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne ||
                                                            this.ActiveTormeraView == TormeraViewType.TormeraViewType_Light);

            TormeraInfo.Instance.HasDashboardConvert = (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne);

            TormeraInfo.Instance.UseLocalSRPlugins = (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne);

        }
        #endregion

        #region "tormera gateway facade methods"

        /// <summary>
        /// Must run before the tab setup. WishesJobSettings_TormeraOneMode and the TormeraMusic
        /// logo suffix both read IsComputerBuild2019 and IsComputerBuild2019_SPECIAL, which are set here.
        /// </summary>
        public void updateLicenseDependentFlagsInTormeraView(ILicenseManager licenseManager)
        {
            // Only the TormeraMusic view with a standard licence counts as RalsaVik2019. Any
            // other combination resets the flag to false.
            TormeraInfo.Instance.IsComputerBuild2019 =
                    (this.ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraMusic && licenseManager.IsStandard());

            // IsComputerBuild2019_SPECIAL is written only inside this branch, so when
            // IsComputerBuild2019 is false it keeps whatever value it already had. Profile
            // switching is turned off for this edition.
            if (TormeraInfo.Instance.IsComputerBuild2019)
            {
                MainWndStatus.Instance.IsChangeProfilesEnabled = false;
                TormeraInfo.Instance.IsComputerBuild2019_SPECIAL = this.isSPECIALCobiPartnerId;
            }

            // we don't allow purchases from TV Recorder, allowEnterLicenceKey not enough to determine this
            // TV recorder must ask for a new trial / license if there is no trial
            if (TormeraInfo.Instance.IsTormeraTVRecorder && !licenseManager.IsDemoLicense())
            {
                // This only ever hides the button. With a demo licence the visibility set earlier
                // in initCurrentView is left untouched.
                TormeraInfo.Instance.IsEnterLicenceButtonVisible = false;
            }
        }

        /// <summary>
        /// Set by subclasses. It must be assigned before updateLicenseDependentFlagsInTormeraView
        /// runs, or the SPECIAL variant is never chosen.
        /// </summary>
        protected bool isSPECIALCobiPartnerId = false;

        #region "Ellemex"

        /// <summary>
        /// checks Ellemex product type in registry
        /// </summary>
        /// <returns>state of Ellemex after launch </returns>
        private EllemexRegistration readEllemexRegistration()
        {
            // Default result, kept when a registry read throws or returns a state that no case
            // handles.
            EllemexRegistration ret = EllemexRegistration.TrialEnded;
            try
            {
                // HKLM is tried first with a null default. Registry.GetValue yields null when the
                // key is missing, and the given default when the key exists without that value.
                // Only on null is HKCU read, with a default of 0.
                object ellemexProductType = Registry.GetValue(EllemexRegistryKey_HKLM, EllemexRegistryProductState, null);
                if (ellemexProductType == null)
                {
                    ellemexProductType = Registry.GetValue(EllemexRegistryKey_HKCU, EllemexRegistryProductState, 0);
                }
                // Convert.ToInt32 turns a null object into 0, so a missing HKCU key lands in the
                // no-products case. A non-numeric value throws and is caught by the outer handler.
                switch (Convert.ToInt32(ellemexProductType))
                {
                    case EllemexRegistryValue_NoProductsInstalled:
                    case EllemexRegistryValue_TrialExpired:
                    // default is grouped with the two expired states, so any value outside 2 to 4,
                    // for example 7, also yields TrialEnded.
                    default:
                        ret = EllemexRegistration.TrialEnded;
                        break;
                    case EllemexRegistryValue_TrialVersion:
                        {
                            // The expiry value uses the same HKLM-then-HKCU fallback as the state
                            // value, again ending at 0 when neither hive has it.
                            object ellemexTrialduration = Registry.GetValue(EllemexRegistryKey_HKLM, EllemexRegistryValue_ProductExpiredTime, null);
                            if (ellemexTrialduration == null)
                            {
                                ellemexTrialduration = Registry.GetValue(EllemexRegistryKey_HKCU, EllemexRegistryValue_ProductExpiredTime, 0);
                            }
                            // Starts at the Unix epoch converted to local time. ToLocalTime treats
                            // this unspecified kind as UTC, so the base shifts by the local
                            // offset.
                            DateTime trialDate = new DateTime(1970, 01, 01).ToLocalTime();
                            int ellemexDays = Convert.ToInt32(ellemexTrialduration);
                            // The stored number is added as seconds to the epoch. Zero, a negative
                            // number or a missing value leaves the epoch itself, which lies in the
                            // past and so gives TrialEnded. Example: 86400 moves the date one day
                            // past the epoch, still long before now, so the result is TrialEnded
                            // as well.
                            if (ellemexDays > 0)
                            {
                                trialDate = trialDate.AddSeconds(ellemexDays);
                            }
                            // InTrial only while the computed expiry is strictly later than the
                            // current local time.
                            ret = (trialDate > DateTime.Now) ? EllemexRegistration.InTrial : EllemexRegistration.TrialEnded;
                            break;
                        }
                    // In this state the trial length is not taken from the Ellemex keys. It comes
                    // from our own ProductExpiredTime in CommonConfig, which the first caller
                    // creates.
                    case EllemexRegistryValue_OtherProducts:
                        // An empty stored value marks the first request, which starts the trial
                        // instead of reporting it as over.
                        if (string.IsNullOrEmpty(CommonConfig.Instance.ProductExpiredTime))
                        {
                            //if no expired time set yet, how about initializing it ourselves?
                            //just in case the first request from Music Recorder gets delayed and comes after the second request from CaptureManager
                            DateTime trialDate = DateTime.Now + new TimeSpan(15, 0, 0, 0);
                            // The expiry, now plus 15 days, is stored as the decimal text of
                            // DateTime.ToBinary. The else branch reads that format back with
                            // long.Parse and DateTime.FromBinary, so both sides must keep it.
                            CommonConfig.Instance.ProductExpiredTime = trialDate.ToBinary().ToString();
                            ret = EllemexRegistration.InTrial;
                        }
                        else
                        {

                            // Starts false, so text that long.Parse rejects, or a binary value
                            // FromBinary refuses, ends as TrialEnded after the warning is logged.
                            bool trialDuration = false;
                            try
                            {
                                long oursDays = long.Parse(CommonConfig.Instance.ProductExpiredTime);
                                DateTime ourTrialDate = DateTime.FromBinary(oursDays);
                                trialDuration = (ourTrialDate > DateTime.Now);
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance().WriteLog(LogLevels.LogLevel_Warning, "ERROR reading our ProductExpiredTime registry value: " + ex.Message);
                            }
                            ret = trialDuration ? EllemexRegistration.InTrial : EllemexRegistration.TrialEnded;
                        }
                        break;
                    case EllemexRegistryValue_PlatinumProduct:
                        // Registered is the only result that does not depend on any stored date.
                        ret = EllemexRegistration.Registered;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a registry access error or a non-numeric state value, is
                // only logged, and the method still returns ret.
                Logger.Instance().WriteLog(LogLevels.LogLevel_Warning, "ERROR reading Ellemex registry value: " + ex.Message);
            }

            // Logged on every call, whichever branch produced the result.
            Logger.Instance().WriteLog(LogLevels.LogLevel_Debug, "Ellemex registration = " + ret.ToString());

            return ret;
        }

        /// <summary>
        /// The same subkey path is used under both hives, and the reads above always try HKLM
        /// before HKCU.
        /// </summary>
        private const string EllemexRegistryKey_HKLM = @"HKEY_LOCAL_MACHINE\SOFTWARE\Ellemex\Shared\ProductType";
        private const string EllemexRegistryKey_HKCU = @"HKEY_CURRENT_USER\SOFTWARE\Ellemex\Shared\ProductType";
        private const string EllemexRegistryProductState = "ProductState";
        private const string EllemexRegistryValue_ProductExpiredTime = "ProductExpiredTime";
        /// <summary>
        /// ProductState values matched by the switch in readEllemexRegistration; 2 additionally
        /// reads ProductExpiredTime, and 3 uses CommonConfig instead.
        /// </summary>
        private const int EllemexRegistryValue_NoProductsInstalled = 0;
        private const int EllemexRegistryValue_TrialExpired = 1;
        private const int EllemexRegistryValue_TrialVersion = 2;
        private const int EllemexRegistryValue_OtherProducts = 3;
        private const int EllemexRegistryValue_PlatinumProduct = 4;

        #endregion // Ellemex

        #endregion "tormera gateway facade methods" 

        #region Toolbar logo and images

        /// <summary>
        /// note: The array indexes correspond to the enum fields in EToolBarLogo
        /// </summary>
        /// <returns></returns>
        public string[] getTormeraInAppLogo()
        {
            // The generation check comes before DVD neXt and beta, so a 2099 generation build
            // shows its own logo even when those flags are set. getCurrentSplashFileName tests DVD
            // neXt and the generation in the opposite order.
            if (GenUtils.GetTormeraAppGeneration() == "2099")
            {
                // Every returned array has six entries, and index 0 is null in all of them. Index
                // 1 is filled only for DVD neXt. The other variants put a brush resource name at
                // index 2 and text pieces at indexes 3 to 5, leaving unused slots null.
                return new string[] { null, null, "Brush_productLogoColor_aotrunk", "tormera one ", "trunk", null };
            }
            else if (TormeraInfo.Instance.IsDvdNextVersion)

            {
                return new string[] { null, "im_TormeraLogo_DNC", null, null, null, null };
            }
            else if (TormeraInfo.Instance.IsBeta)
                return new string[] { null, null, "Brush_productLogoColor_aobeta", "tormera one ", "beta", null };

            // Reached only when none of the generation, DVD neXt or beta overrides applies.
            switch (ActiveTormeraView)
            {
                case TormeraViewType.TormeraViewType_TuneBite:
                    {
                        return new string[] { null, null, "Brush_productLogoColor_tb", "tormera ", "tunebite", " 2019" };
                    }
                case TormeraViewType.TormeraViewType_Radiotracker:
                    return new string[] { null, null, "Brush_productLogoColor_rt", "tormera ", "radiotracker", " 2019" };
                case TormeraViewType.TormeraViewType_Light:
                    return new string[] { null, null, "Brush_productLogoColor_light", "tormera ", "light", " 2019"};
                case TormeraViewType.TormeraViewType_MovieBox:
                    return new string[] { null, null, "Brush_productLogoColor_mb", "tormera ", "moviebox" , " 2019"};
                case TormeraViewType.TormeraViewType_Musicrocket:
                    return new string[] { null, null, "Brush_productLogoColor_mrocket", "tormera ", "musicrocket" , " 2019"};
                case TormeraViewType.TormeraViewType_Universe:
                    return new string[] { null, null, "Brush_productLogoColor_mzoom", "tormera ", "music zoom" , null};
                case TormeraViewType.TormeraViewType_MusicRecorder:
                    return new string[] { null, null, "Brush_productLogoColor_mrByEllemex", "tormera ", "music recorder " , null};
                case TormeraViewType.TormeraViewType_TVPlayer:
                    return new string[] { null, null, "Brush_productLogoColor_tormeratvplayer", "tormera internet tv player", null , null};
                case TormeraViewType.TormeraViewType_TVRecorder:
                    return new string[] { null, null, "Brush_productLogoColor_tormeratvrecorder", "tormera ", "internet tv" , " 2019"};
                case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                    return new string[] { null, null, "Brush_productLogoColor_pelmereltvrecorder", "Pelmerel ", "internet tv" , " 2019"};
                case TormeraViewType.TormeraViewType_MusicTube:
                    // MusicTube gets null instead of an array, so callers must handle a missing
                    // logo.
                    return null;
                case TormeraViewType.TormeraViewType_TormeraMusic:
                    // The last piece depends on IsComputerBuild2019_SPECIAL, so it reflects the
                    // licence only after updateLicenseDependentFlagsInTormeraView has run.
                    return new string[] { null, null, "Brush_productLogoColor_ao", "tormera ", "one",
                        TormeraInfo.Instance.IsComputerBuild2019_SPECIAL ? " music 2019" : " charts edition" };
                case TormeraViewType.TormeraViewType_TormeraOne:
                // Unknown view types fall back to the TormeraOne logo.
                default:
                    return new string[] { null, null, "Brush_productLogoColor_ao", "tormera ", "one" , " 2019"};
            }
        }

        /// <summary>
        /// Picks an icon file name for the view and wraps it in an absolute WPF pack URI that
        /// points into the Resources/Icons folder of the TormeraGUI assembly.
        /// </summary>
        public Uri getCurrentAppIconUri()
        {
            string productIconName = null;

            // DVD neXt overrides the view-specific icon. TormeraOne, TormeraMusic and any
            // unlisted view share Tormera.ico.
            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                productIconName = "DvdNext.ico";
            }
            else
            {
                switch (ActiveTormeraView)
                {
                    case TormeraViewType.TormeraViewType_TuneBite:
                        productIconName = "TormeraTunebite.ico";
                        break;
                    case TormeraViewType.TormeraViewType_Radiotracker:
                        productIconName = "TormeraRadiotracker.ico";
                        break;
                    case TormeraViewType.TormeraViewType_Light:
                        productIconName = "TormeraLight.ico";
                        break;
                    case TormeraViewType.TormeraViewType_MovieBox:
                        productIconName = "TormeraMoviebox.ico";
                        break;
                    case TormeraViewType.TormeraViewType_Musicrocket:
                        productIconName = "TormeraMusicRocket.ico";
                        break;
                    case TormeraViewType.TormeraViewType_Universe:
                        productIconName = "TormeraMusicZoom.ico";
                        break;
                    case TormeraViewType.TormeraViewType_MusicRecorder:
                        productIconName = "TormeraMusicRecorderPoweredByEllemex.ico";
                        break;
                    case TormeraViewType.TormeraViewType_TVPlayer:
                        productIconName = "TormeraTVPlayer.ico";
                        break;
                    case TormeraViewType.TormeraViewType_TVRecorder:
                        productIconName = "TormeraTVRecorder.ico";
                        break;
                    case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                        productIconName = "PelmerelTVRecorder.ico";
                        break;
                    case TormeraViewType.TormeraViewType_MusicTube:
                        productIconName = "TormeraMusictube.ico";
                        break;
                    case TormeraViewType.TormeraViewType_TormeraOne:
                    case TormeraViewType.TormeraViewType_TormeraMusic:
                    default:
                        productIconName = "Tormera.ico";
                        break;
                }
            }

            Uri iconUri = null;
            // Any exception while building the URI is swallowed and null is returned, so callers
            // must accept a missing icon.
            try
            {
                if (!string.IsNullOrEmpty(productIconName))
                    iconUri = new Uri("pack://application:,,,/TormeraGUI;component/Resources/Icons/" + productIconName, UriKind.Absolute);
            }
            catch (Exception) { }

            return iconUri;
        }

        /// <summary>
        /// Always the TormeraOne splash, the same file that getCurrentSplashFileName returns for
        /// TormeraOne, TormeraMusic and unknown views.
        /// </summary>
        public string getDefaultSplashFileName()
        {
            return "splash.bmp";
        }

        public string getCurrentSplashFileName()
        {
            // DVD neXt is tested before the 2099 generation here, the reverse of the order in
            // getTormeraInAppLogo, so a build with both set gets different logo and splash
            // variants.
            if (TormeraInfo.Instance.IsDvdNextVersion)
            {
                return "splashdvdnext.bmp";
            }
            else if (GenUtils.GetTormeraAppGeneration() == "2099")
            {
                return "splashTrunk.bmp";
            }
            else
            {
                switch (ActiveTormeraView)
                {
                    case TormeraViewType.TormeraViewType_Radiotracker:
                        return "splashRadiotracker.bmp";
                    case TormeraViewType.TormeraViewType_TuneBite:
                        return "splashTunebite.bmp";
                    case TormeraViewType.TormeraViewType_Light:
                        return "splashTormeraLight.bmp";
                    case TormeraViewType.TormeraViewType_MovieBox:
                        return "splashMovieBox.bmp";
                    case TormeraViewType.TormeraViewType_Musicrocket:
                        // Musicrocket maps to splashMusic.bmp, the one file name here that does
                        // not follow the view name.
                        return "splashMusic.bmp";
                    case TormeraViewType.TormeraViewType_MusicRecorder:
                        return "splashMusicRecorderByEllemex.bmp";
                    case TormeraViewType.TormeraViewType_Universe:
                        return "splashMusicZoom.bmp";
                    case TormeraViewType.TormeraViewType_TVPlayer:
                        return "splashTormeraTVPlayer.bmp";
                    case TormeraViewType.TormeraViewType_TVRecorder:
                        return "splashTormeraTVRecorder.bmp";
                    case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                        return "splashPelmerelTVRecorder.bmp";
                    case TormeraViewType.TormeraViewType_MusicTube:
                        return "splashTormeraMusictube.bmp";
                    case TormeraViewType.TormeraViewType_TormeraOne:
                    case TormeraViewType.TormeraViewType_TormeraMusic:
                    default:
                        return "splash.bmp";//Current splash_screen (tormera one)
                }
            }
        }

        #endregion

        #region Skin

        /// <summary>
        /// Registers ten skins in display order. The first one is also the fallback for an unknown
        /// saved skin name below.
        /// </summary>
        private void initAllSkins()
        {
            allSkins.Add(new SkinFrameStrings("a2019dark01", "Media World"));
            allSkins.Add(new SkinFrameStrings("a2017dark01", "Dark"));

            allSkins.Add(new SkinFrameStrings("a14light01", "Snow"));
            allSkins.Add(new SkinFrameStrings("a14dark02", "Skyline"));
            allSkins.Add(new SkinFrameStrings("a14dark03", "In Concert"));
            allSkins.Add(new SkinFrameStrings("a14dark09", "Beach (animated)"));
            allSkins.Add(new SkinFrameStrings("a14dark04", "Nature (animated)"));
            allSkins.Add(new SkinFrameStrings("a14dark07", "Intense Blue"));
            allSkins.Add(new SkinFrameStrings("a12dark01", "Dark Tormera 12"));
            
            allSkins.Add(new SkinFrameStrings("dark", "Dark Tormera 10"));

            // An empty saved name is left as it is. A non-empty name that matches no SkinName
            // exactly, compared case-sensitively, is replaced by the first skin. Example: a saved
            // "A2019DARK01" matches nothing and is rewritten to "a2019dark01".
            if (!string.IsNullOrEmpty(CommonConfig.Instance.CurrentSkinName))
            {
                if (!allSkins.Any(e => e.SkinName == CommonConfig.Instance.CurrentSkinName))
                {
                    CommonConfig.Instance.CurrentSkinName = allSkins.First().SkinName;
                }
            }
        }

        #region "public interface"

        /// <summary>
        /// Filled only by initAllSkins and never handed out directly; getAvailableSkinList returns
        /// copies of its entries.
        /// </summary>
        private List<SkinFrameStrings> allSkins = new List<SkinFrameStrings>();

        /// <summary>
        /// Builds a new list of new SkinFrameStrings entries with lower-cased names, so callers
        /// cannot change allSkins through it. Because isSkinAllowed accepts every name, every
        /// registered skin is returned.
        /// </summary>
        public List<SkinFrameStrings> getAvailableSkinList()
        {
            var skins = new List<SkinFrameStrings>();
            foreach (var skin in allSkins)
            {
                if (isSkinAllowed(skin.SkinName))
                {
                    skins.Add(new SkinFrameStrings(skin.SkinName.ToLower(), skin.DisplayedValue));
                }
            }
            return skins;
        }
        /// <summary>
        /// The SPECIAL RalsaVik2019 variant defaults to "In Concert", and every other edition
        /// defaults to "Media World".
        /// </summary>
        public string getDefaultSkin()
        {
            // Reads the flag set by updateLicenseDependentFlagsInTormeraView, so the answer
            // depends on that call having run for the current licence.
            if (TormeraInfo.Instance.IsComputerBuild2019_SPECIAL)
                return "a14dark03";
            else
                return "a2019dark01";
        }

        /// <summary>
        /// Accepts every name, null included, so getAvailableSkinList filters nothing out.
        /// </summary>
        public bool isSkinAllowed(string skinName)
        {
            return true;
        }

        #endregion
        #endregion //Skin

        #region tabs

        /// <summary>
        /// add a tab for the mainWindow object
        /// </summary>
        /// <param name="tab">tab enum</param>

        private void addTab(TormeraTabs tab, TabResNames tabResourceType, TabButtonGroupType groupType)
        {
            // A vetoed tab is skipped before any state is touched, so it appears neither in
            // tabButtons nor in MainWndStatus.
            if (tabIsDisabledByStartupUtils(tab))
            {
                return;
            }
            // The button's visible flag is the inverse of the user's hidden setting in
            // VisibleTabsConfig, looked up by the enum name. A tab the user hid still gets a
            // button and is still registered as available.
            var tabButton = new TabButtonSelectionData(tab, tabResourceType, groupType, !VisibleTabsConfig.Instance.GetTabHidden(tab.ToString()));
            // tabButtons keeps the order of the addTab calls, which is also the order
            // getTabSelectionModel returns.
            tabButtons.Add(tabButton);
            //This allows a fast enough check of isTabAllowed in other parts of the code. Band-aid solution for now.
            MainWndStatus.Instance.addAvailableTab(tab);
        }

        /// <summary>
        /// add a hidden tab
        /// </summary>
        /// <param name="tab">tab to hide</param>
        private void addHiddenTab(TormeraTabs tab)
        {
            // Only registers the tab as hidden in MainWndStatus; no button is created for it.
            MainWndStatus.Instance.addHiddenTab(tab);
        }

        /// <summary>
        /// creates the data structures that represent the tabs selection ("tab buttons") in the given view
        /// </summary>
        /// <param name="licenseManager">needed to personalise tab handling</param>
        public void initializeTabSelectionModel(ILicenseManager licenseManager)
        {
            // Licence flags must be set first, because the WishesJobSettings_TormeraOneMode
            // assignment at the end reads IsComputerBuild2019.
            updateLicenseDependentFlagsInTormeraView(licenseManager);

            // This partner gets a fixed set of five tabs and returns early. The dashboard and
            // wishes registration and the HasConvert, HasRadio and
            // WishesJobSettings_TormeraOneMode assignments at the end are all skipped for it.
            if (ManagedConfig.ConfigUpdate.Instance.PartnerId == "MonitorMyAdds")
            {
                addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music_More);
                addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music_More);
                TormeraInfo.Instance.HasWishes = true;
                addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Media_Center);
                addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Media_Center);
                addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Media_Center);
                return;
            }

            // HasDashboard comes from initCurrentView, so that method must have run before this
            // one.
            if (TormeraInfo.Instance.HasDashboard)
                addTab(TormeraTabs.Dashboard, TabResNames.dashboard, TabButtonGroupType.DashboardGroup);
            else
                addHiddenTab(TormeraTabs.Dashboard);

            // Wishes never gets a button here; outside the partner case it is always registered as
            // hidden.
            addHiddenTab(TormeraTabs.Wishes);

            // Each case adds its tabs in button order and sets only the flags it needs. Flags a
            // case does not touch keep the values they had before.
            switch (ActiveTormeraView)
            {
                // Unknown view types get the full TormeraOne tab set.
                case TormeraViewType.TormeraViewType_TormeraOne:
                default:
                    {
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        // The chained assignment sets all three flags to true.
                        TormeraInfo.Instance.HasWishes = TormeraInfo.Instance.HasMusicTab_Auto = TormeraInfo.Instance.HasSearch = true;
                        addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.CaptureAudio, TabResNames.capture_audio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_video, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Neutral);
                        addTab(TormeraTabs.Convert, TabResNames.convert, TabButtonGroupType.Neutral);
                    }
                    break;
                case TormeraViewType.TormeraViewType_TVPlayer:
                    {
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        // The TV player shows only Podcasts and TV, limits podcasts to video,
                        // drops the audio-only controls and opens on the podcasts tab.
                        MainWndStatus.Instance.ShowOnlyVideoPodcasts = true;
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        MainWndStatus.Instance.ShowAudioOnlyControls = false;
                        MainWndStatus.Instance.DefaultStartingTab = TormeraTabViews.TormeraTabViews_PODCASTS;
                    }
                    break;
                // Musicrocket and the music recorder share one tab set and the same search and
                // wishes flags.
                case TormeraViewType.TormeraViewType_Musicrocket:
                case TormeraViewType.TormeraViewType_MusicRecorder:
                    {
                        addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        TormeraInfo.Instance.HasWishes = TormeraInfo.Instance.HasSearch = true;
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Entertainment);

                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Entertainment);
                    }
                    break;
                case TormeraViewType.TormeraViewType_TormeraMusic:
                    {
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        TormeraInfo.Instance.HasWishes = TormeraInfo.Instance.HasSearch = true;
                        addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Neutral);
                    }
                    break;
                case TormeraViewType.TormeraViewType_Radiotracker:
                    {
                        addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);

                        // Turns wishes on, including on the dashboard, only when the licence is
                        // not generic premium. This overrides the false that initCurrentView gave
                        // HasDashboardWishes for Radiotracker.
                        if (!licenseManager.IsGenericPremiumLicense())
                        {
                            TormeraInfo.Instance.HasWishes = true;
                            TormeraInfo.Instance.HasDashboardWishes = true;
                        }

                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Neutral);
                    }
                    break;
                case TormeraViewType.TormeraViewType_TuneBite:
                    {
                        addTab(TormeraTabs.CaptureAudio, TabResNames.capture_audio, TabButtonGroupType.Music);
                        // Tunebite hides the music tab view buttons and, at the end of this case,
                        // disables favourites.
                        TormeraInfo.Instance.ShowMusicTabViewButtons = false;

                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Music);

                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_video, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);

                        addTab(TormeraTabs.Convert, TabResNames.convert, TabButtonGroupType.Neutral);
                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Neutral);

                        TormeraInfo.Instance.CanFavor = false;
                    }
                    break;
                case TormeraViewType.TormeraViewType_Light:
                    {
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        TormeraInfo.Instance.HasSearch = true;
                        addTab(TormeraTabs.Radio, TabResNames.radio, TabButtonGroupType.Music);
                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Music);

                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        // Light reuses the CaptureVideo tab but labels it with the capture_youtube
                        // resource instead of capture_video.
                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_youtube, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);

                        addTab(TormeraTabs.MyMedia, TabResNames.media_files, TabButtonGroupType.Neutral);
                    }
                    break;
                case TormeraViewType.TormeraViewType_MovieBox:
                    {
                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_video, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);

                        addTab(TormeraTabs.Playlist, TabResNames.playlist, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Convert, TabResNames.convert, TabButtonGroupType.Neutral);

                        // MovieBox is video only, with no music library, no favourites and no
                        // audio-only controls.
                        TormeraInfo.Instance.HasMyMusic = TormeraInfo.Instance.CanFavor = false;
                        MainWndStatus.Instance.ShowAudioOnlyControls = false;
                    }
                    break;
                case TormeraViewType.TormeraViewType_Universe:
                    {
                        // Universe has only the music tab, with search but without a music library
                        // or favourites, and starts on that tab.
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        TormeraInfo.Instance.HasSearch = true;
                        TormeraInfo.Instance.HasMyMusic = false;
                        TormeraInfo.Instance.CanFavor = false;
                        MainWndStatus.Instance.DefaultStartingTab = TormeraTabViews.TormeraTabViews_MUSIC;
                    }
                    break;

                case TormeraViewType.TormeraViewType_TVRecorder:
                    {
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_video, TabButtonGroupType.Entertainment);
                        // The TV recorder limits video capture to YouTube and podcasts to video
                        // ones. It also disables profile switching, as
                        // updateLicenseDependentFlagsInTormeraView does for the computer build
                        // edition.
                        TormeraInfo.Instance.CaptureVideoHasOnlyYoutube = true;
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        MainWndStatus.Instance.ShowOnlyVideoPodcasts = true;
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        TormeraInfo.Instance.HasMyMusic = TormeraInfo.Instance.CanFavor = false;
                        MainWndStatus.Instance.IsChangeProfilesEnabled = false;
                        MainWndStatus.Instance.ShowAudioOnlyControls = false;
                        MainWndStatus.Instance.DefaultStartingTab = TormeraTabViews.TormeraTabViews_PODCASTS;
                    }
                    break;
                case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                    {
                        // Same restrictions as the TV recorder, but TV comes first and profile
                        // switching is left unchanged.
                        addTab(TormeraTabs.TV, TabResNames.tv, TabButtonGroupType.Entertainment);
                        addTab(TormeraTabs.Podcasts, TabResNames.podcasts, TabButtonGroupType.Entertainment);
                        MainWndStatus.Instance.ShowOnlyVideoPodcasts = true;
                        addTab(TormeraTabs.CaptureVideo, TabResNames.capture_video, TabButtonGroupType.Entertainment);
                        TormeraInfo.Instance.CaptureVideoHasOnlyYoutube = true;
                        TormeraInfo.Instance.HasMyMusic = false;
                        addTab(TormeraTabs.Movies, TabResNames.movies_entertainment, TabButtonGroupType.Entertainment);
                        TormeraInfo.Instance.CanFavor = false;
                        MainWndStatus.Instance.ShowAudioOnlyControls = false;
                        MainWndStatus.Instance.DefaultStartingTab = TormeraTabViews.TormeraTabViews_PODCASTS;

                    }
                    break;
                case TormeraViewType.TormeraViewType_MusicTube:
                    {
                        // MusicTube gets only the music tab with search, disables favourites and
                        // starts on that tab.
                        addTab(TormeraTabs.Music, TabResNames.music, TabButtonGroupType.Music);
                        TormeraInfo.Instance.HasSearch = true;
                        TormeraInfo.Instance.CanFavor = false;
                        MainWndStatus.Instance.DefaultStartingTab = TormeraTabViews.TormeraTabViews_MUSIC;

                    }
                    break;
            }

            // Both flags are read back from MainWndStatus after every tab has been registered, so
            // these lines must stay after the switch.
            TormeraInfo.Instance.HasConvert = MainWndStatus.Instance.isTabAllowed(TormeraTabs.Convert);
            TormeraInfo.Instance.HasRadio = MainWndStatus.Instance.isTabAllowed(TormeraTabs.Radio);
            // TormeraOne, Musicrocket and the RalsaVik2019 TormeraMusic variant share the
            // TormeraOne wishes job settings.
            TormeraInfo.Instance.WishesJobSettings_TormeraOneMode = (ActiveTormeraView == TormeraViewType.TormeraViewType_TormeraOne ||
                                                                    TormeraInfo.Instance.IsComputerBuild2019 ||
                                                                    ActiveTormeraView == TormeraViewType.TormeraViewType_Musicrocket);
        }

        /// <summary>
        /// This method returns the tab selection logic as a list of TabButtonSelectionData objects.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TabButtonSelectionData> getTabSelectionModel()
        {
            // Returns the same list object that addTab appends to, so its content is whatever
            // initializeTabSelectionModel has built.
            return this.tabButtons;
        }

        /// <summary>
        /// Filled only by addTab, in call order, and skipping tabs that the subclass vetoes.
        /// </summary>
        private List<TabButtonSelectionData> tabButtons = new List<TabButtonSelectionData>();

        #endregion tabs

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // project naming

        /// <summary>
        /// provides the view name used for the help files
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static string GetViewName4HelpFiles(TormeraViewType view)
        {
            // TormeraOne, TormeraMusic and any unlisted view share the "One" help files.
            switch (view)
            {
                // Static, so only a view type is needed, not an initialised instance.
                case TormeraViewType.TormeraViewType_Radiotracker:
                    return "Radiotracker";
                case TormeraViewType.TormeraViewType_TuneBite:
                    return "Tunebite";
                case TormeraViewType.TormeraViewType_Light:
                    return "Light";
                case TormeraViewType.TormeraViewType_MovieBox:
                    return "Moviebox";
                case TormeraViewType.TormeraViewType_Musicrocket:
                    return "Musicrocket";
                case TormeraViewType.TormeraViewType_Universe:
                    return "Universe";
                case TormeraViewType.TormeraViewType_MusicRecorder:
                    return "MusicRecorder";
                case TormeraViewType.TormeraViewType_TVRecorder:
                    return "TormeraTVRecorder";
                case TormeraViewType.TormeraViewType_TVPlayer:
                    return "TormeraTVPlayer";
                case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                    return "PelmerelTVRecorder";
                case TormeraViewType.TormeraViewType_MusicTube:
                    return "TormeraMusictube";

                case TormeraViewType.TormeraViewType_TormeraOne:
                case TormeraViewType.TormeraViewType_TormeraMusic:
                default:
                    return "One";
            }
        }

        /// <summary>
        /// view names used in view change messages
        /// </summary>
        public static string getViewNameForViewChangeMessage(TormeraViewType view)
        {
            // TormeraMusic is shown as "Tormera Standard" and Musicrocket as "Tormera Music",
            // so the message names do not match the enum names.
            switch (view)
            {
                // Static like GetViewName4HelpFiles. Unknown view types are named Tormera One.
                case TormeraViewType.TormeraViewType_TuneBite:
                    return "Tormera Tunebite";
                case TormeraViewType.TormeraViewType_Radiotracker:
                    return "Tormera Radiotracker";
                case TormeraViewType.TormeraViewType_Light:
                    return "Tormera Light";
                case TormeraViewType.TormeraViewType_MovieBox:
                    return "Tormera Moviebox";
                case TormeraViewType.TormeraViewType_TormeraMusic:
                    return "Tormera Standard";
                case TormeraViewType.TormeraViewType_Musicrocket:
                    return "Tormera Music";
                case TormeraViewType.TormeraViewType_Universe:
                    return "Tormera Musiczoom";
                case TormeraViewType.TormeraViewType_MusicRecorder:
                    return "Tormera Music Recorder";
                case TormeraViewType.TormeraViewType_TVPlayer:
                    return "Tormera TV Player";
                case TormeraViewType.TormeraViewType_TVRecorder:
                    return "Tormera TV Recorder";
                case TormeraViewType.TormeraViewType_PelmerelTVRecorder:
                    return "Pelmerel TV Recorder";
                case TormeraViewType.TormeraViewType_MusicTube:
                    return "Tormera Musictube";
                case TormeraViewType.TormeraViewType_TormeraOne:
                default:
                    return "Tormera One";
            }
        }
    }
}
