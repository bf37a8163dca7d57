using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace BelsaTra.Utils
{
    /// <summary>
    /// General helpers: program paths, hashing and hex text, file names, value conversion and a
    /// few system settings.
    /// </summary>
    public static class GenUtils
    {
        #region paths
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string GetAppDir()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The full path of the program's executable.
        /// </summary>
        public static string GetAppPath()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                return entry.Location;
            }
            return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
        }

        /// <summary>
        /// The per-user data folder of the program (settings, logs, statistics).
        /// </summary>
        internal static string GetUserDataDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelsaTra", "Tormera");
        }

        /// <summary>
        /// The generation (major version, a year such as "2024") of the running program.
        /// </summary>
        public static string GetTormeraAppGeneration()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.Major.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Copies the folder with all files and sub-folders into the target folder, overwriting
        /// existing files.
        /// </summary>
        public static void XCopy(string sourceDir, string targetDir)
        {
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)), true);
            }
            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                XCopy(dir, Path.Combine(targetDir, Path.GetFileName(dir)));
            }
        }
        #endregion

        #region files
        /// <summary>
        /// "C:\a\song.mp3" gives "mp3"; a path without extension gives "".
        /// </summary>
        public static string FileExtensionWithoutDot(string path)
        {
            string extension = Path.GetExtension(path ?? "");
            return extension.StartsWith(".") ? extension.Substring(1) : extension;
        }

        /// <summary>
        /// Replaces every character that is not allowed in a file name.
        /// </summary>
        public static void FileNameMakeSystemCompliant(ref string fileName, char replacement)
        {
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(invalid, replacement);
            }
        }
        #endregion

        #region hashing and hex
        /// <summary>
        /// MD5 of the UTF-8 text as lower-case hex.
        /// </summary>
        public static string CalculateMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return hexlify(md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? "")));
            }
        }

        public static string hexlify(byte[] data)
        {
            var sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        public static byte[] unhexlify(string hex)
        {
            var data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            return data;
        }
        #endregion

        #region conversion
        /// <summary>
        /// The number in the value (a number or its invariant text), or 0.
        /// </summary>
        public static int ObjectToInt(object value)
        {
            int result;
            if (value is IConvertible && !(value is string))
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }
            int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        public static double ObjectToDouble(object value)
        {
            double result;
            if (value is IConvertible && !(value is string))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }
        #endregion

        #region system settings
        /// <summary>
        /// True when the user's default browser for http links is Internet Explorer.
        /// </summary>
        public static bool IsDefaultBrowserIE()
        {
            string progId = Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice",
                "ProgId", null) as string;
            return progId != null && progId.StartsWith("IE.", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when a proxy is switched on in the Internet Explorer (WinINet) settings.
        /// </summary>
        public static bool IsIEProxyEnabled()
        {
            object enabled = Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings",
                "ProxyEnable", 0);
            return enabled is int && (int)enabled != 0;
        }
        #endregion
    }
}
