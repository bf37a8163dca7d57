/*
 * Callback type with no parameters and no result, raised on failed certification validation.
 */
namespace ManagedInterfaces
{
    public delegate void CertificationValidationFailedDelegate();
}
