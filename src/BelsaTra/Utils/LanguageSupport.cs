using System;
using System.Globalization;

namespace BelsaTra.Utils
{
    /// <summary>
    /// The language of the user interface: the one chosen in the settings, otherwise the
    /// language of Windows.
    /// </summary>
    public static class LanguageSupport
    {
        /// <summary>
        /// Two-letter code such as "en" or "de".
        /// </summary>
        public static string CurrentLanguage
        {
            get
            {
                string language = ManagedConfig.CommonConfig.Instance.Language;
                return string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : language;
            }
        }

        public static bool IsCurrentLanguageEnglish
        {
            get { return string.Equals(CurrentLanguage, "en", StringComparison.OrdinalIgnoreCase); }
        }
    }
}
