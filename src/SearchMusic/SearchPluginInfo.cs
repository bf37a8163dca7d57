using System;
using ManagedInterfaces;

namespace SearchMusic
{
    /// <summary>
    /// A search plugin as known to the search plugin store. The info string has the form
    /// "Name" or "Name/Version"; Name is the key without and NameAndVersion the key with version.
    /// </summary>
    public class SearchPluginInfo : BindableObject
    {
        private const char VersionSeparator = '/';

        public string Name { get; private set; } = string.Empty;

        public string NameAndVersion { get; private set; } = string.Empty;

        public bool IsAudio { get; set; }

        public bool IsSelectedForSearch { get; set; }

        public bool IsShowingResults { get; set; }

        public bool HasLocalPlayerFunctionality { get; set; }

        public EnumPluginState LocalPlayerFunctionalityState { get; set; }

        public bool isFakePlugin { get; set; }

        /// <summary>
        /// Takes the name and version from the info string; returns false (and changes nothing)
        /// when the string is empty or gives the same name and version as before.
        /// </summary>
        public bool UpdatePluginInfoString(string pluginInfoString)
        {
            if (string.IsNullOrWhiteSpace(pluginInfoString))
            {
                return false;
            }
            string nameAndVersion = pluginInfoString.Trim();
            int separator = nameAndVersion.IndexOf(VersionSeparator);
            string name = separator >= 0 ? nameAndVersion.Substring(0, separator) : nameAndVersion;
            if (name == Name && nameAndVersion == NameAndVersion)
            {
                return false;
            }
            Name = name;
            NameAndVersion = nameAndVersion;
            Notify("Name");
            Notify("NameAndVersion");
            return true;
        }
    }
}
