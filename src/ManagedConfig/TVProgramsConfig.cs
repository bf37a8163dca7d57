/*
 * Exposes five TV tab settings as typed properties that read and write the shared Config store on
 * every access, with no local copy, so a value set elsewhere under the same key shows on the next
 * read. The private constructor registers one default per key no later than the first read of the
 * static Instance: the four flags default to false and MinimalDuration to 0.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Settings of the TV programs tab. Values live in the settings
    /// store under USER.TVPrograms; the defaults are registered when Instance is created.
    /// </summary>
    public class TVProgramsConfig
    {
        public static TVProgramsConfig Instance { get; } = new TVProgramsConfig();

        /// <summary>
        /// The keys are public constants, so reading one is compiled into the caller and does not
        /// create Instance; at that point the defaults may not be registered yet.
        /// </summary>
        public const string key_PlayTVInIE = "USER.TVPrograms.PlayTVInIE";
        public const string key_ShowTwoColumnsView = "USER.TVPrograms.ShowTwoColumnsView";
        public const string key_UseMinimalDurationFilter = "USER.TVPrograms.UseMinimalDurationFilter";
        public const string key_MinimalDuration = "USER.TVPrograms.MinimalDuration";
        public const string key_UseViewportWithInternalPlayer = "USER.TVPrograms.UseViewportWithInternalPlayer";

        private TVProgramsConfig()
        {
            Config.Instance.Register(key_PlayTVInIE, false);
            Config.Instance.Register(key_ShowTwoColumnsView, false);
            Config.Instance.Register(key_UseMinimalDurationFilter, false);
            Config.Instance.Register(key_MinimalDuration, 0);
            Config.Instance.Register(key_UseViewportWithInternalPlayer, false);
        }

        public bool PlayTVInIE
        {
            get { return Config.Instance.Is(key_PlayTVInIE); }
            set { Config.Instance.Set(key_PlayTVInIE, value); }
        }

        public bool ShowTwoColumnsView
        {
            get { return Config.Instance.Is(key_ShowTwoColumnsView); }
            set { Config.Instance.Set(key_ShowTwoColumnsView, value); }
        }

        public bool UseMinimalDurationFilter
        {
            get { return Config.Instance.Is(key_UseMinimalDurationFilter); }
            set { Config.Instance.Set(key_UseMinimalDurationFilter, value); }
        }

        /// <summary>
        /// Stored apart from UseMinimalDurationFilter, so turning the filter off keeps this number
        /// in the store.
        /// </summary>
        public int MinimalDuration
        {
            get { return Config.Instance.GetInt(key_MinimalDuration); }
            set { Config.Instance.Set(key_MinimalDuration, value); }
        }

        public bool UseViewportWithInternalPlayer
        {
            get { return Config.Instance.Is(key_UseViewportWithInternalPlayer); }
            set { Config.Instance.Set(key_UseViewportWithInternalPlayer, value); }
        }
    }
}
