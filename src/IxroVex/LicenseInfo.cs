/*
 * Holder for the details of one license key; the defaults are an empty key, serial 0, no product
 * and Demo registration.
 */
using ManagedInterfaces;

namespace IxroVex
{
  public class LicenseInfo
  {
    public string licenseKey = string.Empty;
    public uint serialNumber = 0;
    public string licensedVersion = string.Empty;
    public bool isAbo = false;
    public TormeraProductId productId = TormeraProductId.None;
    public TormeraRegistrationType regType = TormeraRegistrationType.Demo;
  }
}
