namespace ManagedInterfaces
{
    public interface ITormeraLoginAccount
    {
        string Username { get; }
        string Password { get; }
        bool IsAnonymous { get; }

        /// <summary>
        /// The whole authentication header line for requests made for this account.
        /// </summary>
        string AuthenticationHeader { get; }
        string BaseUrl { get; }
    }
}
