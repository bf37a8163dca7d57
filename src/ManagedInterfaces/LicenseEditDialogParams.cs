using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// How the licence dialog is to be shown when the dialog API opens it.
    /// </summary>
    public class LicenseEditDialogParams
    {
        public LicenseEditDialogParams(ILicenseManager licenseManager)
        {
            this.licenseManager = licenseManager;
        }

        public readonly ILicenseManager licenseManager;

        public bool showModal;

        /// <summary>
        /// Replaces the dialog's caption when set.
        /// </summary>
        public string captionOverride;

        /// <summary>
        /// Replaces the dialog's text when set.
        /// </summary>
        public string contentOveride;
        public Dialog_API.DialogPos dialogAPIPosistioningData;

        /// <summary>
        /// Run once the dialog has been closed.
        /// </summary>
        public Action actionAfterDialogClosing;
    }
}
