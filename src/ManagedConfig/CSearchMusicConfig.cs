/*
 * Eight search tab settings as typed properties, with no state of their own. The private
 * constructor runs once, when Instance is first created, and registers a default for each key.
 * Each getter or setter then forwards straight to Config.Instance under its key.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Settings of the music search tab. Values live in the settings
    /// store under USER.SearchMusic; the defaults are registered when Instance is created.
    /// </summary>
    public class CSearchMusicConfig
    {
        /// <summary>
        /// The only instance; the private constructor keeps other code from building a second one
        /// and registering the defaults again.
        /// </summary>
        public static CSearchMusicConfig Instance { get; } = new CSearchMusicConfig();

        public const string key_IsBestOnly = "USER.SearchMusic.IsBestOnly";
        public const string key_IsHitOrder = "USER.SearchMusic.IsHitOrder";
        public const string key_IsRankedViewAutoplayEnabled = "USER.SearchMusic.IsRankedViewAutoplayEnabled";
        public const string key_IsSearchVABVisible = "USER.SearchMusic.IsSearchVABVisible";
        public const string key_MinimumStarsRating = "USER.SearchMusic.MinimumStarsRating";
        public const string key_MusicClipsTypeFilter = "USER.SearchMusic.MusicClipsTypeFilter";
        public const string key_RecordChoice = "USER.SearchMusic.RecordChoice";
        public const string key_SelectedTabType = "USER.SearchMusic.SelectedTabType";

        private CSearchMusicConfig()
        {
            Config.Instance.Register(key_IsBestOnly, false);
            // IsHitOrder is the only flag registered as true; the other three start false.
            Config.Instance.Register(key_IsHitOrder, true);
            Config.Instance.Register(key_IsRankedViewAutoplayEnabled, false);
            Config.Instance.Register(key_IsSearchVABVisible, false);
            // The four int settings all default to 0. Their setters store any int unchecked, so
            // any range rule lies with the callers.
            Config.Instance.Register(key_MinimumStarsRating, 0);
            Config.Instance.Register(key_MusicClipsTypeFilter, 0);
            Config.Instance.Register(key_RecordChoice, 0);
            Config.Instance.Register(key_SelectedTabType, 0);
        }

        public bool IsBestOnly
        {
            get { return Config.Instance.Is(key_IsBestOnly); }
            set { Config.Instance.Set(key_IsBestOnly, value); }
        }

        public bool IsHitOrder
        {
            get { return Config.Instance.Is(key_IsHitOrder); }
            set { Config.Instance.Set(key_IsHitOrder, value); }
        }

        public bool IsRankedViewAutoplayEnabled
        {
            get { return Config.Instance.Is(key_IsRankedViewAutoplayEnabled); }
            set { Config.Instance.Set(key_IsRankedViewAutoplayEnabled, value); }
        }

        public bool IsSearchVABVisible
        {
            get { return Config.Instance.Is(key_IsSearchVABVisible); }
            set { Config.Instance.Set(key_IsSearchVABVisible, value); }
        }

        public int MinimumStarsRating
        {
            get { return Config.Instance.GetInt(key_MinimumStarsRating); }
            set { Config.Instance.Set(key_MinimumStarsRating, value); }
        }

        public int MusicClipsTypeFilter
        {
            get { return Config.Instance.GetInt(key_MusicClipsTypeFilter); }
            set { Config.Instance.Set(key_MusicClipsTypeFilter, value); }
        }

        public int RecordChoice
        {
            get { return Config.Instance.GetInt(key_RecordChoice); }
            set { Config.Instance.Set(key_RecordChoice, value); }
        }

        /// <summary>
        /// Kept as a plain int; no enum type is applied to it here.
        /// </summary>
        public int SelectedTabType
        {
            get { return Config.Instance.GetInt(key_SelectedTabType); }
            set { Config.Instance.Set(key_SelectedTabType, value); }
        }
    }
}
