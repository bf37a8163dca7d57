using System;
using System.Collections.Generic;

namespace BelsaTra.BaseServicesNet
{
    /// <summary>
    /// Raised by Config.Changed. NewValues holds the changed keys with their new text values.
    /// </summary>
    public class ConfigChangeEventArgs : EventArgs
    {
        public ConfigChangeEventArgs(Dictionary<string, string> newValues)
        {
            NewValues = newValues;
        }

        public Dictionary<string, string> NewValues { get; private set; }

        /// <summary>
        /// Splits a key at its last dot: "USER.Common.Language" gives "USER.Common" and
        /// "Language". Returns false when the key has no dot or one of the parts is empty.
        /// </summary>
        public static bool SplitKey(string key, out string section, out string terminator)
        {
            section = null;
            terminator = null;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            int dot = key.LastIndexOf('.');
            if (dot <= 0 || dot == key.Length - 1)
            {
                return false;
            }

            section = key.Substring(0, dot);
            terminator = key.Substring(dot + 1);
            return true;
        }
    }
}
