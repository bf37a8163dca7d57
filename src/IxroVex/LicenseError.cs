/*
 * Names four license check outcomes. ValidLicense is 0, so a default-initialized value reads as
 * ValidLicense.
 */
namespace IxroVex
{
    //-----------------------------------------------------------------------//

    public enum LicenseError
    {
        ValidLicense,
        InvalidLicense,
        LicenseIsTooOld,
        BoxActivationKey
    }

    //-----------------------------------------------------------------------//
}
