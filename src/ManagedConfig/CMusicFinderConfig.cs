/*
 * Wraps five music finder settings as typed properties over the shared Config store. The private
 * constructor registers a default for each key once, and every property then reads or writes that
 * key through Config.Instance on each access, so the class itself holds no values.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Settings of the music finder (wishes and wishlists). Values live in the settings
    /// store under USER.MusicFinder; the defaults are registered when Instance is created.
    /// </summary>
    public class CMusicFinderConfig
    {
        /// <summary>
        /// Reading a key_ constant does not initialize this class, because constants are compiled
        /// into the caller; code that uses these keys with Config directly needs Instance touched
        /// first so the defaults exist.
        /// </summary>
        public static CMusicFinderConfig Instance { get; } = new CMusicFinderConfig();

        public const string key_ShowWishlistsPanel = "USER.MusicFinder.ShowWishlistsPanel";
        public const string key_WishGroup = "USER.MusicFinder.WishGroup";
        public const string key_WishesSortMethod = "USER.MusicFinder.WishesSortMethod";
        public const string key_DisplayOwnTracksTooChecked = "USER.MusicFinder.DisplayOwnTracksTooChecked";
        public const string key_WishCommunityUrl = "USER.MusicFinder.WishCommunityUrl";

        private CMusicFinderConfig()
        {
            // Each property reads its key with the accessor matching the type registered here (Is
            // for bool, GetString for text, GetInt for numbers), so a new key needs both kept in
            // step.
            Config.Instance.Register(key_ShowWishlistsPanel, true);
            Config.Instance.Register(key_WishGroup, "");
            Config.Instance.Register(key_WishesSortMethod, 0);
            Config.Instance.Register(key_DisplayOwnTracksTooChecked, false);
            Config.Instance.Register(key_WishCommunityUrl, "");
        }

        public bool ShowWishlistsPanel
        {
            get { return Config.Instance.Is(key_ShowWishlistsPanel); }
            set { Config.Instance.Set(key_ShowWishlistsPanel, value); }
        }

        public string WishGroup
        {
            get { return Config.Instance.GetString(key_WishGroup); }
            set { Config.Instance.Set(key_WishGroup, value); }
        }

        public int WishesSortMethod
        {
            get { return Config.Instance.GetInt(key_WishesSortMethod); }
            set { Config.Instance.Set(key_WishesSortMethod, value); }
        }

        public bool DisplayOwnTracksTooChecked
        {
            get { return Config.Instance.Is(key_DisplayOwnTracksTooChecked); }
            set { Config.Instance.Set(key_DisplayOwnTracksTooChecked, value); }
        }

        public string WishCommunityUrl
        {
            get { return Config.Instance.GetString(key_WishCommunityUrl); }
            set { Config.Instance.Set(key_WishCommunityUrl, value); }
        }
    }
}
