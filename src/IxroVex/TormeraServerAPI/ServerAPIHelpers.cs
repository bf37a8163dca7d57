/*
 * Holds enums for the server API: a single artist request kind and the numbered error codes
 * returned by account registration.
 */
using System.Text;

namespace IxroVex.TormeraServerAPI
{
    public enum ArtistRequestType
    {
        Others
    }

    /// <summary>
    /// Server error numbers of the account registration (user/register), in the server's order.
    /// </summary>
    public class ExceptionToServerMesageConverter
    {
        public enum ServerErrorMessage
        {
            /// <summary>
            /// Numbering starts at 1 and each later name takes the next value, so
            /// REGISTER_CAPTCHA_SOL_INVALID is 11; inserting or reordering names shifts every
            /// number after it.
            /// </summary>
            REGISTER_USERNAME_MISSING = 1,
            REGISTER_PASS_MISSING,
            REGISTER_EMAIL_MISSING,
            REGISTER_CAPTCHA_CH_MISSING,
            REGISTER_CAPTCHA_SOL_MISSING,
            REGISTER_USERNAME_USED,
            REGISTER_USERNAME_INVALID,
            REGISTER_PASS_INVALID,
            REGISTER_EMAIL_INVALID,
            REGISTER_EMAIL_USED,
            REGISTER_CAPTCHA_SOL_INVALID
        }
    }
}
