/*
 * Enum with no named members; its default value is the unnamed zero.
 */
namespace ManagedInterfaces
{
    public enum EnumActionAfterLicenseOk
    {
    }
}
