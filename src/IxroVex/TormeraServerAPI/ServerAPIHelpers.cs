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

    public enum MedialoadCapabilitiesStateChange
    {
        Update,
        Enable,
        Disable
    }

    public static class JsonSerializerUtil
    {
        /// <summary>
        /// Escapes a string for use inside a JSON string literal (quotes, backslashes, control characters).
        /// </summary>
        public static string EscapeString(string value)
        {
            var sb = new StringBuilder();
            foreach (char c in value ?? string.Empty)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c); else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}

namespace IxroVex
{
    public static class ValidateJsonHelper
    {
        /// <summary>
        /// A label can be navigated to only when the server gave it a target type.
        /// </summary>
        public static bool IsNavigationTargetTypeValid(string navigationTargetType)
        {
            return !string.IsNullOrEmpty(navigationTargetType);
        }
    }
}
