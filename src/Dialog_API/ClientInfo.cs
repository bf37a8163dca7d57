/*
 * Builds the status report a client sends to the ad server. The CClientInfo constructor gathers
 * license data, partner and affiliate ids, OS and runtime details, detected devices, login names
 * and retail contact data. It reads these from the DialogAPIData it receives and from several
 * config singletons. The small classes above it are plain field holders that the constructor fills
 * and nests. The reason field combines the caller's main reason with flags from browser, proxy and
 * license checks. Everything is read once, at construction, so reporting changed state needs a new
 * instance.
 */
using IxroVex;
using BelsaTra.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using IxroVex.Utils;
using ManagedInterfaces;
using ManagedConfig;

namespace Dialog_API
{
    #region Data Structurse for the client json Object

    /// <summary>
    /// Operating system and display details, filled only in the CClientInfo constructor.
    /// </summary>
    public class SystemInfo
    {
        public string Systemname;
        public string Systemversion;
        public string displayres;
        public string locale;
    }

    /// <summary>
    /// One detected device, copied field by field from a DeviceDetector result.
    /// </summary>
    public class DeviceInfo
    {
        public string OS;
        public string Vendor;
        public string devicename;
    }
    /// <summary>
    /// Store identity holder; the CClientInfo constructor leaves StoreID set to null.
    /// </summary>
    public class CStoreID
    {
        public string Store;
        public string UserID;
    }

    /// <summary>
    /// Retail contact data; FirstName and LastName come from splitting one configured name string
    /// at its last space.
    /// </summary>
    public class CEtail
    {
        public string FirstName;
        public string LastName;
        public string EmailAddress;
    }

    //the client describes his state to the ad server by these object
    public class CClientInfo
    {
        public int reason;  //= mainReason plus additional reason flags
        public int view;
        public string tormera_kind;
        public List<LicenseDetailedInfo> licensedproducts;
        public int partnerid;
        public string affiliateid;
        public string tormera_version;
        public string machine_uuid;    //is the same as hash in index.php?mo=api&me=get_lics
        public string user_uuid;	//maybe action id (Dienst) in future
        public SystemInfo System;
        public string hash;                 //hash from index.php?mo=api&me=get_lics
        public string username;             //index.php?mo=api&me=identify
        public string language;
        public List<DeviceInfo> devices;
        public CStoreID StoreID;
        public CEtail Etail;
        public Boolean TraySeesClient;
        public Boolean NotifierAutostart;


        /// <summary>
        /// Partner ids reported from the music recorder view for the trial and registered states.
        /// The constructor writes the same numbers as literals, so both places must change
        /// together.
        /// </summary>
        public const int EllemexFakePartnerId_InTrial_BuyNow = 11178;
        public const int EllemexFakePartnerId_Registered_BuyNow = 11182;


        /// <summary>
        /// apiData must carry a non-null _LicenseManager, because the reason flags, the view and
        /// the license list all call it.
        /// </summary>
        public CClientInfo(ciReason mainReason, DialogAPIData apiData)
        {
            reason = (int)(CompileReasonFlag(mainReason, apiData));
            view = (int)apiData._LicenseManager.getActiveTormeraView();
            tormera_kind = IxroVex.TormeraInfo.Instance.TormeraKind;
            licensedproducts = apiData._LicenseManager.getLicensesDetailedListSorted();

            // In music recorder view the partner id depends on the registration state, not on
            // config. A state not listed in the switch leaves partnerid at its default 0, the same
            // as TrialEnded.
            if (IxroVex.TormeraInfo.Instance.IsTormeraMusicRecorderView)
            { 
                switch (IxroVex.TormeraInfo.Instance.MusicRecorder_EllemexRegistration)
                {
                    case IxroVex.EllemexRegistration.InTrial:
                        // Same value as EllemexFakePartnerId_InTrial_BuyNow.
                        partnerid = 11178;
                        break;
                    case IxroVex.EllemexRegistration.TrialEnded:
                        partnerid = 0;
                        break;
                    case IxroVex.EllemexRegistration.Registered:
                        // Same value as EllemexFakePartnerId_Registered_BuyNow.
                        partnerid = 11182;
                        break;
                }
            }
            else
            {
                // Other views take the partner id from update config, converted to int by
                // GenUtils.ObjectToInt.
                partnerid = GenUtils.ObjectToInt(ConfigUpdate.Instance.PartnerId);
            }

            affiliateid = ConfigUpdate.Instance.AffiliateId;
            tormera_version = IxroVex.TormeraInfo.Instance.AppVersion;
            machine_uuid = IxroVex.TormeraInfo.Instance.GetUUID();
            user_uuid = ManagedConfig.CommonConfig.Instance.AnonymousLoginUsername;

            SystemInfo sys_data = new SystemInfo();
            sys_data.Systemname = Environment.OSVersion.ToString();
            double servicepack = GenUtils.ObjectToDouble(Environment.OSVersion.ServicePack);
            //don't know, why, but Environment.Is64BitOperatingSystem returns true for 32 bit os on my x64 machine -- I'm using the normal .net Version running in Wow64 (redirect)
            string version = Environment.Version.ToString();
            bool is64b = ProcessUtils.IsWin64(global::System.Diagnostics.Process.GetCurrentProcess()); 
            // Builds "Major.Minor_buildN_SPx_64bit_net:runtime". The "0.0####" format always keeps
            // at least one decimal, so service pack 0 gives "SP0.0" and 2.5 gives "SP2.5". Bitness
            // comes from ProcessUtils.IsWin64 on the current process, not from
            // Environment.Is64BitOperatingSystem.
            sys_data.Systemversion = Environment.OSVersion.Version.Major + "." + Environment.OSVersion.Version.Minor + "_build" + Environment.OSVersion.Version.Build + "_SP" + servicepack.ToString("0.0####") + "_" + (is64b ? "64" : "32") + "bit_net:" + version;
            sys_data.displayres = apiData.screenResolution;
            sys_data.locale = CultureInfo.CurrentCulture.IetfLanguageTag;
            System = sys_data;

            hash = apiData.tormeraHash;
            // Falls back to the anonymous login name when no login name is set, so for anonymous
            // users username equals user_uuid.
            username = (string.IsNullOrEmpty(ManagedConfig.CommonConfig.Instance.LoginUsername)) ? ManagedConfig.CommonConfig.Instance.AnonymousLoginUsername : ManagedConfig.CommonConfig.Instance.LoginUsername;
            language = IxroVex.TormeraInfo.Instance.Language; //e.g.: "de-DE" !!!
            devices = new List<DeviceInfo>();
            // Each device from DeviceDetector becomes one DeviceInfo; an empty detection result
            // still leaves a non-null, empty list.
            var detector = new DeviceDetector();
            IReadOnlyList<DeviceDetector.DetectedDevice> dev = detector.GetDetectedDevices(); 
            foreach (DeviceDetector.DetectedDevice item in dev)
            {
                DeviceInfo devInf = new DeviceInfo();
                devInf.devicename = item.name;
                devInf.OS = item.os;
                devInf.Vendor = item.vendor;
                devices.Add(devInf);
            }

            StoreID =  null;

            Etail = new CEtail();
            Etail.EmailAddress = ManagedConfig.CommonConfig.Instance.EtailEmail;
            // The name is trimmed first, so a trailing space cannot produce an empty last name.
            string s = ManagedConfig.CommonConfig.Instance.EtailName.Trim();
            int pos = s.LastIndexOf(' ');
            // pos > 1 needs at least two characters before the last space. "Ann Lee" (pos 3) gives
            // "Ann" and "Lee". "A Lee" (pos 1) or a single word leaves FirstName empty and puts
            // the whole string in LastName.
            if (pos > 1)
            {
                Etail.FirstName = s.Substring(0, pos).Trim();
                Etail.LastName = s.Substring(pos).Trim();
            }
            else
            {
                Etail.FirstName = ""; //better than sending unvalid ellemex data, as AD server does this.
                Etail.LastName = s;
            }

            TraySeesClient = apiData.traySeesClient;
            NotifierAutostart = ManagedConfig.CommonConfig.Instance.StartTormeraNotifierWithWindows;
        }
        /// <summary>
        /// Starts from mainReason and ORs in independent flags, so several can be set at once;
        /// every check runs on each construction.
        /// </summary>
        private ciReason CompileReasonFlag(ciReason mainReason, DialogAPIData apiData)
        {
            ciReason returnReason = mainReason;

            // implausibleAffiliateID is added whenever GenUtils.IsDefaultBrowserIE returns false.
            if (!GenUtils.IsDefaultBrowserIE())
                returnReason = returnReason | ciReason.implausibleAffiliateID;
            if (GenUtils.IsIEProxyEnabled() == true)
                returnReason = returnReason | ciReason.proxyOnUserSystem;
            if (apiData._LicenseManager.IsLicenseContainingAbo())
                returnReason = returnReason | ciReason.containsAbo;

            return returnReason;
        }
    }

    /// <summary>
    /// Adds no members to WebCtrlDataModel.
    /// </summary>
    public class MusicZoomWebCtrlDataModel: WebCtrlDataModel
    {


    }
    #endregion

}
