/*
 * Implements ILicenseManager for a messaging test tool, with license state set by hand instead of
 * through a license dialog: a view, a product id and a registration type kept in public fields,
 * plus a license key. Static tables map each view to its allowed products and registration types,
 * and a product and registration pair to a fixed key string, so a caller can assemble a matching
 * combination. Assigning CurrentLicenseKey also parses it through LicenseValidator, and that
 * parsed info feeds the detailed license list and the subscription check. saveToRegistry and
 * loadFromRegistry copy the state to and from CommonConfig.
 */
using ManagedInterfaces;
using Dialog_API;
using System;
using System.Collections.Generic;

namespace IxroVex
{
    public class MessagingTestToolLicenseManager : ILicenseManager
    {
        /// <summary>
        /// Created once at type initialisation; the private setter keeps outside code from
        /// replacing it.
        /// </summary>
        public static MessagingTestToolLicenseManager Instance { get; private set; } = new MessagingTestToolLicenseManager();
        private const string NO_LICENSE_YET = "";

        /// <summary>
        /// Public fields, assigned directly or by loadFromRegistry; the default triple is one the
        /// tables allow, since the free jukebox view lists TOTALCD_JUKEBOX and DEMO.
        /// </summary>
        public TormeraViewType tormeraView = TormeraViewType.TOTALCD_JUKEBOX_FREE;
        public TormeraProductId currentProductId = TormeraProductId.TOTALCD_JUKEBOX;
        public TormeraRegistrationType currentRegType = TormeraRegistrationType.DEMO;

        /// <summary>
        /// Null until CurrentLicenseKey is first assigned, and afterwards whatever
        /// extractLicenseInfo returned; every reader checks it for null.
        /// </summary>
        private LicenseInfo currentLicenseInfo = null;

        private MessagingTestToolLicenseManager()
        {
        }

        public string CurrentLicenseKey 
        { 
            get { return currentLicenseKey; }
            // Each assignment re-parses the key, so the key and currentLicenseInfo stay in step;
            // the initial String.Empty is never parsed, which is why currentLicenseInfo starts
            // null.
            set
            {
                currentLicenseKey = value;
                currentLicenseInfo = LicenseValidator.Instance.extractLicenseInfo(value);
            }
        }
        private string currentLicenseKey = String.Empty;

        /// <summary>
        /// Builds a new list of twelve views on every call, so callers may modify it freely.
        /// </summary>
        public static List<TormeraViewType> getValidViewsForVersion()
        {
            List<TormeraViewType> views = new List<TormeraViewType>();
            views.Add(TormeraViewType.TOTALCD_JUKEBOX_FREE);
            views.Add(TormeraViewType.TOTALCD_JUKEBOX_STANDARD);
            views.Add(TormeraViewType.TOTALCD_JUKEBOX_PRO);
            views.Add(TormeraViewType.EDITION_TOTALMEDIA_STANDARD);
            views.Add(TormeraViewType.PREMIUM_TOTALMEDIA_STANDARD);
            views.Add(TormeraViewType.PREMIUM_TOTALMEDIA_PRO);
            views.Add(TormeraViewType.TOTALRECORDER_FREE);
            views.Add(TormeraViewType.TOTALRECORDER_PRO);
            views.Add(TormeraViewType.TOTALRECORDER_PREMIUM);
            views.Add(TormeraViewType.TOTALRECORDER_PREMIUMPLUS);
            views.Add(TormeraViewType.RETAIL_TV_RECORDER_STANDARD);
            views.Add(TormeraViewType.WEBRADIORECORDER_STANDARD);
            return views;
        }



        /// <summary>
        /// Gives exactly one product for ten of the twelve views above;
        /// RETAIL_TV_RECORDER_STANDARD, WEBRADIORECORDER_STANDARD and any other value return null,
        /// so callers must check for null.
        /// </summary>
        public static List<TormeraProductId> getValidProductsForView(TormeraViewType viewType)
        {
            switch (viewType)
            {
                case TormeraViewType.TOTALCD_JUKEBOX_FREE:              return new List<TormeraProductId>() { TormeraProductId.TOTALCD_JUKEBOX };
                case TormeraViewType.TOTALCD_JUKEBOX_STANDARD:          return new List<TormeraProductId>() { TormeraProductId.TOTALAV_STANDARD_ED };
                case TormeraViewType.TOTALCD_JUKEBOX_PRO:               return new List<TormeraProductId>() { TormeraProductId.TOTALAV_PRO_ED };
                case TormeraViewType.EDITION_TOTALMEDIA_STANDARD:       return new List<TormeraProductId>() { TormeraProductId.TOTALPODCAST_STANDARD }; 
                case TormeraViewType.PREMIUM_TOTALMEDIA_STANDARD:       return new List<TormeraProductId>() { TormeraProductId.TOTALMEDIA_STANDARD };
                case TormeraViewType.PREMIUM_TOTALMEDIA_PRO:            return new List<TormeraProductId>() { TormeraProductId.TOTALCD_JUKEBOX };
                case TormeraViewType.TOTALRECORDER_FREE:                return new List<TormeraProductId>() { TormeraProductId.TOTALSTUDIO_SVCD };
                case TormeraViewType.TOTALRECORDER_PRO:                 return new List<TormeraProductId>() { TormeraProductId.TESTTOOL_STUDIO };
                case TormeraViewType.TOTALRECORDER_PREMIUM:             return new List<TormeraProductId>() { TormeraProductId.TESTTOOL_WDM_STUDIO };
                case TormeraViewType.TOTALRECORDER_PREMIUMPLUS:         return new List<TormeraProductId>() { TormeraProductId.TESTTOOL_VISTA_STUDIO };
                default: break;
            }
            return null;
        }

        /// <summary>
        /// Covers all twelve views returned by getValidViewsForVersion; any other value returns
        /// null.
        /// </summary>
        public static List<TormeraRegistrationType> getValidRegistrationTypes(TormeraViewType viewType)
        {
            switch (viewType)
            {
                case TormeraViewType.TOTALCD_JUKEBOX_FREE:              return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.SIGNED_DRIVER };
                case TormeraViewType.TOTALCD_JUKEBOX_STANDARD:          return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.STANDARD, TormeraRegistrationType.PREMIUM, TormeraRegistrationType.SIGNED_DRIVER };
                case TormeraViewType.TOTALCD_JUKEBOX_PRO:               return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.STANDARD, TormeraRegistrationType.PREMIUM, TormeraRegistrationType.SIGNED_DRIVER };
                case TormeraViewType.EDITION_TOTALMEDIA_STANDARD:       return new List<TormeraRegistrationType>() { TormeraRegistrationType.STANDARD };
                case TormeraViewType.PREMIUM_TOTALMEDIA_STANDARD:       return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.STANDARD, TormeraRegistrationType.SIGNED_DRIVER };
                case TormeraViewType.PREMIUM_TOTALMEDIA_PRO:            return new List<TormeraRegistrationType>() { TormeraRegistrationType.STANDARD };
                case TormeraViewType.TOTALRECORDER_FREE:                return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.STANDARD, TormeraRegistrationType.SIGNED_DRIVER};
                case TormeraViewType.TOTALRECORDER_PRO:                 return new List<TormeraRegistrationType>() { TormeraRegistrationType.STANDARD };
                case TormeraViewType.TOTALRECORDER_PREMIUM:             return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.SIGNED_DRIVER};
                case TormeraViewType.TOTALRECORDER_PREMIUMPLUS:         return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO, TormeraRegistrationType.SIGNED_DRIVER };
                case TormeraViewType.RETAIL_TV_RECORDER_STANDARD:       return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO };
                case TormeraViewType.WEBRADIORECORDER_STANDARD:         return new List<TormeraRegistrationType>() { TormeraRegistrationType.DEMO };
                default: break;
            }
            return null;
        }
        
        /// <summary>
        /// Switches on the product, then on the registration type inside it; any pair without a
        /// case leaves both switches and returns String.Empty, for example TOTALCD_JUKEBOX with
        /// DEMO, since no product has a DEMO key.
        /// </summary>
        public static String getLicenseKey(TormeraProductId product, TormeraRegistrationType regType)
        {
            switch (product)
            {
                case TormeraProductId.TOTALCD_JUKEBOX :
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_01>";
                            case TormeraRegistrationType.SIGNED_DRIVER : return "<LICENSE_KEY_02>";
                            default:break;
                        }
                    }
                    // Reached when the inner switch finds no match; leaving the outer switch here
                    // sends control to the String.Empty return.
                    break;

                case TormeraProductId.TOTALAV_STANDARD_ED :
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_03>";
                            case TormeraRegistrationType.PREMIUM: return "<LICENSE_KEY_04>";
                            case TormeraRegistrationType.SIGNED_DRIVER : return "<LICENSE_KEY_05>";
                            default: break;
                        }
                    }
                    break;

                case TormeraProductId.TOTALAV_PRO_ED:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_06>";
                            case TormeraRegistrationType.PREMIUM: return "<LICENSE_KEY_07>";
                            case TormeraRegistrationType.SIGNED_DRIVER: return "<LICENSE_KEY_08>";
                            default: break;
                        }
                    }
                    break;

                case TormeraProductId.TOTALPODCAST_STANDARD : 
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_09>";
                            default: break;
                        }
                    }
                    break;

                case TormeraProductId.TOTALMEDIA_STANDARD:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_10>";
                            case TormeraRegistrationType.SIGNED_DRIVER: return "<LICENSE_KEY_11>";
                            default: break;
                        }
                    }
                    break;

                case TormeraProductId.TOTALSTUDIO_SVCD:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_12>";
                            case TormeraRegistrationType.SIGNED_DRIVER: return "<LICENSE_KEY_13>";
                            default: break;
                        }
                    }
                    break;
                case TormeraProductId.TESTTOOL_STUDIO:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.STANDARD: return "<LICENSE_KEY_14>";
                            default: break;
                        }
                    }
                    break;
                case TormeraProductId.TESTTOOL_WDM_STUDIO:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.SIGNED_DRIVER: return "<LICENSE_KEY_15>";
                            default: break;
                        }
                    }
                    break;
                case TormeraProductId.TESTTOOL_VISTA_STUDIO:
                    {
                        switch (regType)
                        {
                            case TormeraRegistrationType.SIGNED_DRIVER: return "<LICENSE_KEY_16>";
                            default: break;
                        }
                    }
                    break;
            }
            return String.Empty;
        }

        /// <summary>
        /// Writes the app version and the whole license state into CommonConfig, storing the three
        /// enums as their int values.
        /// </summary>
        public void saveToRegistry()
        {
            ManagedConfig.CommonConfig.Instance.MessagingTestTool_AppVersion = TormeraInfo.Instance.AppVersion;
            ManagedConfig.CommonConfig.Instance.MessagingTestTool_TormeraView = (int)this.tormeraView;
            ManagedConfig.CommonConfig.Instance.MessagingTestTool_ProductId = (int)this.currentProductId;
            ManagedConfig.CommonConfig.Instance.MessagingTestTool_RegistrationType = (int)this.currentRegType;
            // Stores the raw key, not the parsed info; loading re-parses it.
            ManagedConfig.CommonConfig.Instance.MessagingTestTool_LicenseKey = this.CurrentLicenseKey;
        }

        /// <summary>
        /// Restores what saveToRegistry wrote; the ints are cast back without a range check, so an
        /// unknown stored number becomes an undefined enum value that the table methods treat as
        /// their default case (null or String.Empty).
        /// </summary>
        public void loadFromRegistry()
        {
            // Overwrites the shared TormeraInfo.Instance.AppVersion, not just this object's state.
            TormeraInfo.Instance.AppVersion = ManagedConfig.CommonConfig.Instance.MessagingTestTool_AppVersion;
            this.tormeraView             = (TormeraViewType        ) ManagedConfig.CommonConfig.Instance.MessagingTestTool_TormeraView;
            this.currentProductId        = (TormeraProductId       ) ManagedConfig.CommonConfig.Instance.MessagingTestTool_ProductId;
            this.currentRegType          = (TormeraRegistrationType) ManagedConfig.CommonConfig.Instance.MessagingTestTool_RegistrationType;
            // Assigned through the property so the setter runs extractLicenseInfo again; writing
            // the backing field would leave currentLicenseInfo describing the previous key.
            this.CurrentLicenseKey       =                           ManagedConfig.CommonConfig.Instance.MessagingTestTool_LicenseKey;
        }

        public TormeraViewType getActiveTormeraView()
        {
            return tormeraView;
        }

        /// <summary>
        /// Same value as getActiveTormeraView; this class has no separate preferred view.
        /// </summary>
        public TormeraViewType getPreferredTormeraView()
        {
            return tormeraView;
        }

        public void ChangeViewFromBuyNowDialog(int newView, bool allowRestartApp)
        {
        }

        /// <summary>
        /// Returns an empty list for DEMO, otherwise a single tuple of the current product and
        /// registration type; the key itself plays no part.
        /// </summary>
        public List<Tuple<TormeraProductId, TormeraRegistrationType>> getLicensedProducts()
        {
            List < Tuple < TormeraProductId, TormeraRegistrationType >> licensedList = new List<Tuple<TormeraProductId, TormeraRegistrationType>>();

            if (currentRegType != TormeraRegistrationType.DEMO)
            {
                licensedList.Add(new Tuple<TormeraProductId, TormeraRegistrationType>(this.currentProductId, this.currentRegType));
            }

            return licensedList;
        }

        /// <summary>
        /// Follows the same DEMO rule as getLicensedProducts; key, serial and licensed version are
        /// filled only when parsed info exists, otherwise they keep LicenseDetailedInfo's defaults.
        /// </summary>
        public List<LicenseDetailedInfo> getLicensesDetailedListSorted()
        {
            List<LicenseDetailedInfo> licensedList = new List<LicenseDetailedInfo>();

            if (currentRegType != TormeraRegistrationType.DEMO)
            {
                LicenseDetailedInfo info = new LicenseDetailedInfo();
                info.productid = (int)this.currentProductId;
                info.regtype = (int)this.currentRegType;
                if (null != this.currentLicenseInfo)
                {
                    info.license = currentLicenseInfo.licenseKey;
                    // unchecked keeps the int conversion from throwing when checked arithmetic is
                    // enabled; an out-of-range serial wraps instead.
                    info.serial = unchecked((int)currentLicenseInfo.serialNumber);
                    info.licensedversion = currentLicenseInfo.licensedVersion;
                }
                licensedList.Add(info);
            }
            

            return licensedList;
        }

        // For displaying in the Wizard - so we pass something again
        public List<LicenseData> getLicensesDisplayList()
        {
            // Returns one fixed entry on every call, whatever the current registration state.
            return new List<LicenseData>() { new LicenseData() { displayString = " - MESSAGING TEST TOOL - " }};
        }


        /// <summary>
        /// This check and IsGenericPremiumLicense and IsStandard look only at currentRegType, not
        /// at the key; a SIGNED_DRIVER registration counts as none of demo, premium or standard.
        /// </summary>
        public bool IsDemoLicense()
        {
            return (this.currentRegType == TormeraRegistrationType.DEMO);
        }

        public bool IsGenericPremiumLicense()
        {
            return (this.currentRegType == TormeraRegistrationType.PREMIUM);
        }

        public bool IsLicenseContainingAbo()
        {
            // false whenever no key has been parsed yet or parsing returned null.
            return (null != this.currentLicenseInfo) ? this.currentLicenseInfo.isAbo : false;
        }

        public bool IsStandard()
        {
            return (this.currentRegType == TormeraRegistrationType.STANDARD);
        }

        //this method has no use without license dialog
        public void openEditLicenseDlg(LicenseEditDialogParams dialogParams)
        {
        }

        //this method has no use without license dialog
        public void RegisterLicense(String license, EnumActionAfterLicenseOk managedAction, String productName)
		{
		}   

 
        //this method has no use without license dialog
        public void removeLicense(int serialNumberIndex)
        {
        }

        /// <summary>
        /// start picks the test-tool tab feature, otherwise the voice feature; the buy-now dialog
        /// is skipped only when the limitation computed for this manager is WhiteLabelFullVersion,
        /// while the additional dialog is shown in every case.
        /// </summary>
        public void showBuyNowForTestTool(bool start)
        {
            EnumTormeraFeatures wndToShow = start ? EnumTormeraFeatures.MESSAGING_TESTTOOL_TAB : EnumTormeraFeatures.MESSAGING_TESTTOOL_VOICE;
            if (FeatureLimitationType.WhiteLabelFullVersion != FeatureLimitations.Instance.getCurrentFeatureLimitation(wndToShow, this))
            {
                DialogAPI.Instance.ShowBuyNowDialog(wndToShow);
            }
            DialogAPI.Instance.ShowAdditionalDialog();
        }
    }
}
