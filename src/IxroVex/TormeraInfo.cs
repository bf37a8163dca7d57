/*
 * Keeps a single shared record of product, edition and feature flags, set from outside through
 * plain properties with defaults. Other flags are computed from these on each read.
 * FeedbackChannel and IsBeta read through to the feedback configuration each time. GetUUID first
 * looks for a user id in two config properties, then in an old ini file, and generates a new GUID
 * if none is found. It strips the surrounding braces and writes the result back to both config
 * properties.
 */
using Dialog_API;
using ManagedInterfaces;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;

namespace IxroVex
{
    /// <summary>
    /// all information about Tormera that is managed in the kernel
    /// </summary>
    public class TormeraInfo : BindableObject
    {
        /// <summary>
        /// Created by the static constructor; the private constructor keeps it the only instance.
        /// </summary>
        public static TormeraInfo Instance { get; private set; }

        #region constructor
        static TormeraInfo()
        {
            Instance = new TormeraInfo();
        }
        #endregion

        #region AppVersion
        /// <summary>
        /// Empty until set from outside.
        /// </summary>
        public string AppVersion { get; set; } = String.Empty;
        #endregion
        #region AppName4GUI
        public string AppName4GUI { get; set; } = "Tormera";
        #endregion
        #region CaptureBackendVersion
        public string CaptureBackendVersion { get; set; } = String.Empty;
        #endregion

        /// <summary>
        /// can be obtained through CResources functions (but these re calling unmanaged counterparts)
        /// </summary>
        #region Language
        public string Language { get; set; } = String.Empty;
        #endregion

        #region BuildDate
        public string BuildDate { get; set; } = String.Empty;
        #endregion

        // OUT param from Resources_GetParameter(RP_TORMERA_HOME_URL)
        # region TormeraHomeURL
        public string TormeraHomeURL { get; set; } = String.Empty;
        #endregion

        # region IsDvdNextVersion
        public bool IsDvdNextVersion { get; set; } = false;
        #endregion

        #region IsWindowsStore
        public bool IsWindowsStore { get; set; } = false;
        #endregion

        /// <summary>
        /// MUSICPARAMS has BUILD_2019 , BUILD_2019_SPECIAL
        /// </summary>
        #region IsComputerBuild2019
        public bool IsComputerBuild2019 { get; set; } = false;
        #endregion

        #region IsComputerBuild2019_SPECIAL
        public bool IsComputerBuild2019_SPECIAL { get; set; } = false;
        #endregion

        /// <summary>
        /// commonlytm has "Convert+" , "ConvertOld"
        /// tunecast has "Convert+"
        /// </summary>
        #region HasConvert
        public bool HasConvert { get; set; } = false;
        #endregion

        #region HasRadio
        public bool HasRadio { get; set; } = false;
        #endregion

        #region HasWishes
        public bool HasWishes { get; set; } = false;
        #endregion

        #region HasSearch
        public bool HasSearch { get; set; } = false;
        #endregion

        #region HasMyMusic
        public bool HasMyMusic { get; set; } = true;
        #endregion

        #region CanFavor
        public bool CanFavor { get; set; } = true;
        #endregion

        /// <summary>
        /// commonlytm has  "ListView" ,"GridView" ,"CoverflowView"
        /// </summary>
        #region ShowMusicTabViewButtons
        public bool ShowMusicTabViewButtons { get; set; } = true;
        #endregion


        /// <summary>
        /// on MB 2019 version is true ,on Computer version IsTormeraMusicRecorderView is true ,all the other faulse 
        /// </summary>
        #region WishesJobSettings_TormeraOneMode
        public bool WishesJobSettings_TormeraOneMode { get; set; } = false;
        #endregion

        #region UseLocalSRPlugins
        public bool UseLocalSRPlugins { get; set; } = false;
        #endregion

        #region IsTormeraLight
        public bool IsTormeraLight { get; set; } = false;
        #endregion

        #region IsTormeraUniverse
        public bool IsTormeraUniverse { get; set; } = false;
        #endregion

        #region IsTormeraTVPlayer
        public bool IsTormeraTVPlayer { get; set; } = false;
        #endregion

        #region IsTormeraTVRecorder
        public bool IsTormeraTVRecorder { get; set; } = false;
        #endregion

        #region IsPelmerelTVRecorder
        public bool IsPelmerelTVRecorder { get; set; } = false;
        #endregion

        #region IsMusicTube
        public bool IsMusicTube { get; set; } = false;
        #endregion

        #region IsTormeraMusicRecorderView
        public bool IsTormeraMusicRecorderView { get; set; } = false;
        #endregion

        #region MusicRecorder_EllemexRegistration
        /// <summary>
        /// Starts at TrialEnded until it is assigned.
        /// </summary>
        public EllemexRegistration MusicRecorder_EllemexRegistration { get; set; } = EllemexRegistration.TrialEnded;
        #endregion

        #region SearchHasOnlyLinksButNoRecord
        public bool SearchHasOnlyLinksButNoRecord { get; set; } = false;
        #endregion

        #region IsEnterLicenceButtonVisible
        public bool IsEnterLicenceButtonVisible { get; set; } = true;
        #endregion

        #region CaptureVideoHasOnlyYoutube
        public bool CaptureVideoHasOnlyYoutube { get; set; } = false;
        #endregion

        /// <summary>
        /// Returned directly by WindowsStoreLicenses, so callers read and change this same set.
        /// </summary>
        private HashSet<eTormeraView> windowsStoreLicenses = new HashSet<eTormeraView>();

        /// <summary>
        /// SHGetFolderPath uses this folder id to select the common application data folder, and
        /// flag 0 asks for the folder's current path.
        /// </summary>
        private int CSIDL_COMMON_APPDATA = 0x0023;
        private uint SHGFP_TYPE_CURRENT = 0;

        [DllImport("shell32.dll")]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, uint dwFlags, [Out] StringBuilder pszPath);

        /// <summary>
        /// Unicode so the managed strings and StringBuilder marshal as wide characters.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           StringBuilder lpReturnedString,
           UInt32 nSize,
           string lpFileName);

        // hide constructor
        private TormeraInfo()
        {

        }

        public ushort ProductVersion { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<string> AvailableLanguages { get; set; }

        public string FeedbackChannel
        {
            get
            {
                return ManagedConfig.FeedbackConfig.Instance.FeedbackChannel;
            }
        }

        public bool IsBeta
        {
            get
            {
                // Case-insensitive, so "beta" or "BETA" also count; a null channel gives false.
                return string.Equals(this.FeedbackChannel, "Beta", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public string TormeraKind
        {
            get; set;
        }

        #region HasMusicTab_Auto
        /// <summary>
        /// No initializer, so false until set.
        /// </summary>
        public bool HasMusicTab_Auto { get; set; }
        #endregion

        public bool HasDashboard { get; set; }
        public bool HasDashboardSearch { get; set; }
        public bool HasDashboardWishes { get; set; }
        public bool HasDashboardTopArtists { get; set; }
        public bool HasDashboardCaptureAudio { get; set; }
        public bool HasDashboardCaptureVideo { get; set; }
        public bool HasDashboardCapture
        {
            get
            {
                // True if either kind of capture is on; for example, audio off and video on gives
                // true.
                return this.HasDashboardCaptureAudio || this.HasDashboardCaptureVideo;
            }
        }
        public bool HasDashboardConvert { get; set; }

        public bool HasDashboardCaptureOrConvert
        {
            get
            {
                return this.HasDashboardCapture || this.HasDashboardConvert;
            }
        }

        public bool IsApplicationsButtonVisible
        {
            // Shown only when the build is none of Windows Store, DvdNext or PelmerelTVRecorder.
            get => ! IsWindowsStore && ! IsDvdNextVersion && ! IsPelmerelTVRecorder ;
        }

        /// <summary>
        /// This and IsAnywhereAllowed both depend only on IsPelmerelTVRecorder.
        /// </summary>
        public bool AreTormeraAccountsAllowed
        {
            get => ! IsPelmerelTVRecorder;
        }

        public bool IsAnywhereAllowed
        {
            get => ! IsPelmerelTVRecorder;
        }

        public bool IsNotifierDisabled
        {
            // True when any one of these four edition flags is set.
            get => (IsTormeraTVPlayer || IsTormeraUniverse || IsPelmerelTVRecorder) ||IsMusicTube;
        }

        public bool AreLeftSideTabButtonsDisabled
        {
            get => IsTormeraTVPlayer || IsMusicTube;
        }

        public HashSet<eTormeraView> WindowsStoreLicenses
        {
            get
            {
                return windowsStoreLicenses;
            }
        }

        /// <summary>
        /// Each source is tried only when the previous one gave null or empty, so a value found
        /// early is never overwritten by a later source.
        /// </summary>
        public string GetUUID()
        {
            string uuid = null;

            // get from config cover (config update)
            try 
            {
                // Any exception here is swallowed, and the next source is tried.
                uuid = ManagedConfig.ConfigUpdate.Instance.uuid;
            }
            catch (Exception)
            {
                //unable to get from config cover we need to get value by other way, now in C#. Later in UI
            }

            //get from config update new location
            if (string.IsNullOrEmpty(uuid))
            {
                try
                {
                    uuid = ManagedConfig.ConfigUpdate.Instance.UuidUser;
                }
                catch (Exception)
                {
                    //unable to get from config cover we need to get value by other way, now in C#. Later in UI
                }
            }

            // Both config reads gave nothing, so the ini file is the last stored source.
            if(string.IsNullOrEmpty(uuid))
            {
                // get from the old update.ini
                uuid = this.GetUUIDFromOldIni();
            }
            
            // if no uuid so far, generate new one
            if (string.IsNullOrEmpty(uuid))
            {
                // The "B" format puts braces around the hyphenated GUID, for example
                // {XXXXXXXX-...}, which the step below strips.
                uuid = Guid.NewGuid().ToString("B").ToUpper();
            }

            // as we are going to use the settigs backend learn be safe we need the value to be with out {}
            if (!String.IsNullOrEmpty(uuid))
            {
                // Removes at most one leading and one trailing brace from any source, so "{ABC}"
                // becomes "ABC" and "ABC" stays as it is.
                if (uuid.StartsWith("{"))
                {
                    uuid = uuid.Substring(1);
                }

                if (uuid.EndsWith("}"))
                {
                    uuid = uuid.Substring(0, uuid.Length - 1);
                }
            }

            // Written back on every call, so a newly generated id is read from the first config
            // source next time.
            ManagedConfig.ConfigUpdate.Instance.uuid = uuid;
            ManagedConfig.ConfigUpdate.Instance.UuidUser = uuid;// write in new location

            return uuid;
        }


        /// <summary>
        /// reads the uuid from the old update.ini, used when the config has no value
        /// </summary>
        /// <returns></returns>
        private string GetUUIDFromOldIni()
        {
            try
            {
                // 260 characters, the classic Windows maximum path length.
                StringBuilder commonAppDataPath = new StringBuilder(260);
                SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_APPDATA, IntPtr.Zero, SHGFP_TYPE_CURRENT, commonAppDataPath);

                //save path to file
                string updatePath = commonAppDataPath.ToString();
                // Appends a fixed relative path to the common application data folder.
                updatePath += "\\BelsaTra\\update\\update.ini";

                //Read key from ini file
                string sSection = "Tormera";

                // Holds up to 99 characters plus the terminator; GetPrivateProfileString truncates
                // longer values.
                StringBuilder sb = new StringBuilder(100);

                // The empty default makes a missing file or key return an empty string, which
                // GetUUID treats as not found.
                GetPrivateProfileString(sSection,
                    "UID",
                    "",
                    sb,
                    (uint)sb.Capacity, updatePath);

                return sb.ToString();
            }
            catch (Exception)
            {
                // Any failure, including a P/Invoke error, yields null, so GetUUID moves on to
                // generating a GUID.
                return null;
            }
        }

        #region AppIconUri
        public Uri AppIconUri { get; set; }
        #endregion

        #region AppIconForUnmanagedDialogs
        public Icon AppIconForUnmanagedDialogs { get; set; }
        #endregion
    }
}
