/*
 * Checks whether Windows records a Tormera installation that lives in a folder other than the
 * running program's. Three uninstall locations are tried in turn: the machine-wide key, its 32-bit
 * WOW6432Node view and the current user's key. The || chain stops at the first one that reports a
 * match. Within a location, every entry whose DisplayName contains "Tormera" in any letter case
 * has its folder compared with the program's own folder, after both pass through NormalizeDir.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Utils
{
    /// <summary>
    /// Finds other installations of the program through the uninstall entries of Windows.
    /// </summary>
    public static class PreviousVersionHelper
    {
        /// <summary>
        /// Windows keeps one subkey per installed program here; on 64-bit Windows, the entries of
        /// 32-bit installers sit under the WOW6432Node path below.
        /// </summary>
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UninstallKey32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// True when a Tormera installation other than the running one is registered.
        /// </summary>
        public static bool IsThere_Any_TormeraVersionInstalled()
        {
            // Normalized once, so every registry entry is compared against the same form of the
            // program's folder.
            string ownDir = NormalizeDir(BelsaTra.Utils.GenUtils.GetAppDir());
            return HasOtherInstallation(Registry.LocalMachine, UninstallKey, ownDir)
                || HasOtherInstallation(Registry.LocalMachine, UninstallKey32, ownDir)
                || HasOtherInstallation(Registry.CurrentUser, UninstallKey, ownDir);
        }

        private static bool HasOtherInstallation(RegistryKey root, string path, string ownDir)
        {
            using (RegistryKey uninstall = root.OpenSubKey(path))
            {
                if (uninstall == null)
                {
                    return false;
                }
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name))
                    {
                        string displayName = entry?.GetValue("DisplayName") as string;
                        // Entries that can't be opened, have no string DisplayName, or have a name
                        // without "Tormera" are skipped.
                        if (displayName == null || displayName.IndexOf("Tormera", StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            continue;
                        }
                        string location = entry.GetValue("InstallLocation") as string;
                        // An entry without an install location counts as another installation,
                        // because nothing shows that it is this one.
                        if (string.IsNullOrEmpty(location) || NormalizeDir(location) != ownDir)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static string NormalizeDir(string dir)
        {
            // Resolves the path, drops trailing separators and upper-cases it, so "C:\Tormera\"
            // and "c:\tormera" both become "C:\TORMERA" and compare equal.
            return Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant();
        }
    }
}
