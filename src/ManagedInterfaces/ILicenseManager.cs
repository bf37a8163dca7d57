/*
 * Reads the current licence key, tests its kind, gives the active view, the licensed products and
 * sorted licence details, and opens the licence edit dialog.
 */
using System;
using System.Collections.Generic;

namespace ManagedInterfaces
{
    public interface ILicenseManager
    {
        string CurrentLicenseKey { get; }

        bool IsDemoLicense();
        bool IsStandard();
        bool IsGenericPremiumLicense();
        bool IsLicenseContainingAbo();
        TormeraViewType getActiveTormeraView();
        List<Tuple<TormeraProductId, TormeraRegistrationType>> getLicensedProducts();
        List<LicenseDetailedInfo> getLicensesDetailedListSorted();
        void openEditLicenseDlg(LicenseEditDialogParams dialogParams);
    }
}
