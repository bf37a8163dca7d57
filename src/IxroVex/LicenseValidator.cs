/*
 * Abstract contract for license keys: subclasses parse a key, name its product and version, check
 * it against a product version, and set Instance.
 */
namespace IxroVex
{
  // abstract base class
  public abstract class LicenseValidator
  {
    // Singleton instance
    public static LicenseValidator Instance { get; protected set; }

    public abstract LicenseInfo extractLicenseInfo(string licenseKey);

    public abstract string getProductNameForLicense(string licenseKey);
    public abstract string getProductVersionForLicense(string licenseKey);

    public abstract LicenseError checkLicense(string licenseKey, ushort productVersion);
  }
}
