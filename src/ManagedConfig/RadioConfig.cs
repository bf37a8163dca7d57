using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Settings of the radio tab. Values live in the settings
    /// store under USER.Radio; the defaults are registered when Instance is created.
    /// </summary>
    public class RadioConfig
    {
        public static RadioConfig Instance { get; } = new RadioConfig();

        public const string key_ShowProposalsInStyle = "USER.Radio.ShowProposalsInStyle";

        private RadioConfig()
        {
            Config.Instance.Register(key_ShowProposalsInStyle, true);
        }

        public bool ShowProposalsInStyle
        {
            get { return Config.Instance.Is(key_ShowProposalsInStyle); }
            set { Config.Instance.Set(key_ShowProposalsInStyle, value); }
        }
    }
}
