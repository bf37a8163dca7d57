/*
 * Holds the quality rules for stations used in wish hunting. It loads them from the user's
 * registry, saves them there, and turns them into the format-to-minimum-bitrate map the
 * fulfillment job reads. Values missing from the registry keep whatever the properties held before
 * the load.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace IxroVex
{
    /// <summary>
    /// Quality requirements for radio stations used to fulfil wishes (wish hunting).
    /// A bitrate of -1 means no minimum.
    /// </summary>
    public class WishesStationsQualityInfos
    {
        /// <summary>
        /// Unlike DebugSettings, this key is per user under HKEY_CURRENT_USER.
        /// </summary>
        private const string RegistryKey = @"HKEY_CURRENT_USER\SOFTWARE\BelsaTra\Tormera\WishHunting";

        public bool WishHuntPerfectCutOnly { get; set; } = false;
        public bool EnableMP3WishHunting { get; set; } = true;
        public bool EnableAACWishHunting { get; set; } = true;
        public int MinMP3Bitrate { get; set; } = -1;
        public int MinAACBitrate { get; set; } = -1;

        public void loadFromRegistry()
        {
            // Flags are stored as 1 or 0, and only a stored 1 reads as true. For example, a stored
            // 2 gives false. The current value becomes the fallback when the entry is missing.
            WishHuntPerfectCutOnly = readInt("WishHuntPerfectCutOnly", WishHuntPerfectCutOnly ? 1 : 0) == 1;
            EnableMP3WishHunting = readInt("EnableMP3WishHunting", EnableMP3WishHunting ? 1 : 0) == 1;
            EnableAACWishHunting = readInt("EnableAACWishHunting", EnableAACWishHunting ? 1 : 0) == 1;
            MinMP3Bitrate = readInt("MinMP3Bitrate", MinMP3Bitrate);
            MinAACBitrate = readInt("MinAACBitrate", MinAACBitrate);
        }

        public void saveToRegistry()
        {
            Registry.SetValue(RegistryKey, "WishHuntPerfectCutOnly", WishHuntPerfectCutOnly ? 1 : 0, RegistryValueKind.DWord);
            Registry.SetValue(RegistryKey, "EnableMP3WishHunting", EnableMP3WishHunting ? 1 : 0, RegistryValueKind.DWord);
            Registry.SetValue(RegistryKey, "EnableAACWishHunting", EnableAACWishHunting ? 1 : 0, RegistryValueKind.DWord);
            Registry.SetValue(RegistryKey, "MinMP3Bitrate", MinMP3Bitrate, RegistryValueKind.DWord);
            // A bitrate of -1 is written as a DWORD and reads back as the int -1, so "no minimum"
            // survives a save and load.
            Registry.SetValue(RegistryKey, "MinAACBitrate", MinAACBitrate, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Minimum bitrate per enabled format, as the fulfillment job expects it; 0 = no minimum.
        /// </summary>
        public Dictionary<string, int> formatForFulfillmentJob()
        {
            // A disabled format has no entry at all. With both formats disabled the map is empty.
            Dictionary<string, int> formats = new Dictionary<string, int>();
            if (EnableMP3WishHunting)
                formats["mp3"] = MinMP3Bitrate < 0 ? 0 : MinMP3Bitrate;
            if (EnableAACWishHunting)
                formats["aac"] = MinAACBitrate < 0 ? 0 : MinAACBitrate;
            return formats;
        }

        private static int readInt(string name, int defaultValue)
        {
            object value = Registry.GetValue(RegistryKey, name, null);
            // Only DWORD values count. A string value falls back to the default, unlike
            // DebugSettings.GetInt.
            return value is int ? (int)value : defaultValue;
        }
    }
}
