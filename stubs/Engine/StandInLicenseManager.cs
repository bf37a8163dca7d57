// Stands in for the engine's licence manager and feature validator: always unlicensed (demo); a refused feature shows the
// buy-now dialog when the caller asks for a warning.
using System;
using System.Collections.Generic;
using ManagedInterfaces;

namespace EngineStandIn
{
    public class StandInLicenseManager : ILicenseManager, IFeaturesValidator
    {
        private readonly TormeraViewType view;

        public StandInLicenseManager(TormeraViewType view)
        {
            this.view = view;
        }

        /// <summary>
        /// Told when the licence or the view changes; the stand-in's never change.
        /// </summary>
        public IxroVex.IRSManagedLicenseManagerListener Listener { get; set; }

        public string CurrentLicenseKey { get { return ""; } }
        public bool IsDemoLicense() { return true; }
        public bool IsStandard() { return false; }
        public bool IsGenericPremiumLicense() { return false; }
        public bool IsLicenseContainingAbo() { return false; }
        public TormeraViewType getActiveTormeraView() { return view; }
        public List<Tuple<TormeraProductId, TormeraRegistrationType>> getLicensedProducts() { return new List<Tuple<TormeraProductId, TormeraRegistrationType>>(); }
        public List<LicenseDetailedInfo> getLicensesDetailedListSorted() { return new List<LicenseDetailedInfo>(); }

        /// <summary>
        /// The engine's licence dialog: no key can be entered, the dialog closes at once.
        /// </summary>
        public void openEditLicenseDlg(LicenseEditDialogParams dialogParams)
        {
            dialogParams.actionAfterDialogClosing?.Invoke();
        }

        /// <summary>
        /// No feature is licensed; asked to warn, it shows the buy-now dialog for the feature, as
        /// the engine does.
        /// </summary>
        public bool isFeatureAllowed(EnumTormeraFeatures feature, bool warnUserIfNotAllowed)
        {
            if (warnUserIfNotAllowed)
            {
                Dialog_API.DialogAPI.Instance.ShowBuyNowDialog(feature);
            }
            return false;
        }

        public bool isFeatureVisible(EnumTormeraFeatures feature) { return true; }
    }
}

namespace EngineStandIn
{
    /// <summary>
    /// Stands in for the engine's licence key checking: it refuses every key, so no key gives
    /// licence information and every check answers InvalidLicense.
    /// </summary>
    public class StandInLicenseValidator : IxroVex.LicenseValidator
    {
        public StandInLicenseValidator()
        {
            Instance = this;
        }

        public override IxroVex.LicenseInfo extractLicenseInfo(string licenseKey) { return null; }
        public override string getProductNameForLicense(string licenseKey) { return string.Empty; }
        public override string getProductVersionForLicense(string licenseKey) { return string.Empty; }
        public override IxroVex.LicenseError checkLicense(string licenseKey, ushort productVersion) { return IxroVex.LicenseError.InvalidLicense; }
    }
}
