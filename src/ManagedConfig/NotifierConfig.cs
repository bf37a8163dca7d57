/*
 * Nine settings describing one pending notifier action, as typed properties over Config.Instance:
 * two int tab selectors registered as -1 and seven texts registered empty. Each property reads or
 * writes its own key on every access. The fields therefore form one record only by convention, and
 * no call here sets or clears them together.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// The action the notifier hands to the program: which tab to open and what to show there. -1 and empty texts mean no action. Values live in the settings
    /// store under USER.Notifier; the defaults are registered when Instance is created.
    /// </summary>
    public class NotifierConfig
    {
        public static NotifierConfig Instance { get; } = new NotifierConfig();

        public const string key_Action_TabType = "USER.Notifier.Action_TabType";
        public const string key_Action_SearchTabType = "USER.Notifier.Action_SearchTabType";
        public const string key_Action_RadioNavigationUrl = "USER.Notifier.Action_RadioNavigationUrl";
        public const string key_Action_Search_ArtistUID = "USER.Notifier.Action_Search_ArtistUID";
        public const string key_Action_Search_ArtistName = "USER.Notifier.Action_Search_ArtistName";
        public const string key_Action_Search_TrackUID = "USER.Notifier.Action_Search_TrackUID";
        public const string key_Action_Search_TrackName = "USER.Notifier.Action_Search_TrackName";
        public const string key_Action_Search_CompilationUID = "USER.Notifier.Action_Search_CompilationUID";
        public const string key_Action_Search_CompilationName = "USER.Notifier.Action_Search_CompilationName";

        private NotifierConfig()
        {
            // -1 lies below any zero-based tab value, so an unset action cannot be mistaken for
            // the first tab. A reader should check for it before casting to a tab type.
            Config.Instance.Register(key_Action_TabType, -1);
            Config.Instance.Register(key_Action_SearchTabType, -1);
            Config.Instance.Register(key_Action_RadioNavigationUrl, "");
            Config.Instance.Register(key_Action_Search_ArtistUID, "");
            Config.Instance.Register(key_Action_Search_ArtistName, "");
            Config.Instance.Register(key_Action_Search_TrackUID, "");
            Config.Instance.Register(key_Action_Search_TrackName, "");
            Config.Instance.Register(key_Action_Search_CompilationUID, "");
            Config.Instance.Register(key_Action_Search_CompilationName, "");
        }

        /// <summary>
        /// Setting this back to -1 after handling an action returns it to the no-action state. The
        /// setter stores whatever int it is given.
        /// </summary>
        public int Action_TabType
        {
            get { return Config.Instance.GetInt(key_Action_TabType); }
            set { Config.Instance.Set(key_Action_TabType, value); }
        }

        /// <summary>
        /// Independent of Action_TabType: each keeps its own -1 default and is written on its own.
        /// </summary>
        public int Action_SearchTabType
        {
            get { return Config.Instance.GetInt(key_Action_SearchTabType); }
            set { Config.Instance.Set(key_Action_SearchTabType, value); }
        }

        /// <summary>
        /// The radio address is stored as given; nothing here parses or checks it.
        /// </summary>
        public string Action_RadioNavigationUrl
        {
            get { return Config.Instance.GetString(key_Action_RadioNavigationUrl); }
            set { Config.Instance.Set(key_Action_RadioNavigationUrl, value); }
        }

        /// <summary>
        /// Artist, track and compilation each come as a UID and name pair under separate keys.
        /// Setting a new target means writing both, because a stale name stays if only the UID is
        /// written.
        /// </summary>
        public string Action_Search_ArtistUID
        {
            get { return Config.Instance.GetString(key_Action_Search_ArtistUID); }
            set { Config.Instance.Set(key_Action_Search_ArtistUID, value); }
        }

        public string Action_Search_ArtistName
        {
            get { return Config.Instance.GetString(key_Action_Search_ArtistName); }
            set { Config.Instance.Set(key_Action_Search_ArtistName, value); }
        }

        public string Action_Search_TrackUID
        {
            get { return Config.Instance.GetString(key_Action_Search_TrackUID); }
            set { Config.Instance.Set(key_Action_Search_TrackUID, value); }
        }

        public string Action_Search_TrackName
        {
            get { return Config.Instance.GetString(key_Action_Search_TrackName); }
            set { Config.Instance.Set(key_Action_Search_TrackName, value); }
        }

        public string Action_Search_CompilationUID
        {
            get { return Config.Instance.GetString(key_Action_Search_CompilationUID); }
            set { Config.Instance.Set(key_Action_Search_CompilationUID, value); }
        }

        public string Action_Search_CompilationName
        {
            get { return Config.Instance.GetString(key_Action_Search_CompilationName); }
            set { Config.Instance.Set(key_Action_Search_CompilationName, value); }
        }
    }
}
