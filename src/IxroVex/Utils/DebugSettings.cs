/*
 * Reads integer developer switches from the machine-wide registry and falls back to a given
 * default.
 */
using Microsoft.Win32;

namespace IxroVex.Utils
{
    /// <summary>
    /// Developer switches read from HKLM\SOFTWARE\BelsaTra\DebugSettings.
    /// </summary>
    public static class DebugSettings
    {
        private const string DebugSettingsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\BelsaTra\DebugSettings";

        public static int GetInt(string name, int defaultValue)
        {
            // Passing null as the default means a missing value, or a missing key, ends in the
            // fallback below.
            object value = Registry.GetValue(DebugSettingsKey, name, null);
            if (value is int)
                return (int)value;

            // Values that are not DWORD are also accepted when their text parses. For example, a
            // string "250" gives 250, while "abc" gives defaultValue.
            int parsed;
            if (value != null && int.TryParse(value.ToString(), out parsed))
                return parsed;

            return defaultValue;
        }
    }
}
