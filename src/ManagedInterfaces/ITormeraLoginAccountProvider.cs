/*
 * Source of the current login account; ITormeraLogin is one such provider.
 */
namespace ManagedInterfaces
{
    public interface ITormeraLoginAccountProvider
    {
        ITormeraLoginAccount getCurrentAccount();
    }
}
