namespace ManagedInterfaces
{
    /// <summary>
    /// The user's login to the Tormera server. It also provides the current account to the server
    /// API.
    /// </summary>
    public interface ITormeraLogin : ITormeraLoginAccountProvider
    {
        void firstLogin();
    }
}
