/*
 * Kinds of login error message: none, or password, username or session.
 */
namespace ManagedInterfaces
{
    public enum LoginErrorMessageType
    {
        NoError,
        Password,
        Username,
        Session
    }
}
