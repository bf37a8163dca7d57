/*
 * Five survey settings as typed properties: four texts registered empty and one int counter
 * registered as 0. Each is read or written through Config.Instance under its USER.Feedback key on
 * every access, and the defaults are set once by the private constructor.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Addresses and counters of the user feedback surveys. Values live in the settings
    /// store under USER.Feedback; the defaults are registered when Instance is created.
    /// </summary>
    public class FeedbackConfig
    {
        public static FeedbackConfig Instance { get; } = new FeedbackConfig();

        /// <summary>
        /// Keys are full dotted paths. A property and its Register call must use the same constant
        /// so the default applies to the key the property reads.
        /// </summary>
        public const string key_FeedbackChannel = "USER.Feedback.FeedbackChannel";
        public const string key_SoftUsageCounter = "USER.Feedback.SoftUsageCounter";
        public const string key_SurveyToken = "USER.Feedback.SurveyToken";
        public const string key_Url_PreSessionFeedback = "USER.Feedback.Url_PreSessionFeedback";
        public const string key_Url_UserFeedback = "USER.Feedback.Url_UserFeedback";

        private FeedbackConfig()
        {
            Config.Instance.Register(key_FeedbackChannel, "");
            Config.Instance.Register(key_SoftUsageCounter, 0);
            Config.Instance.Register(key_SurveyToken, "");
            Config.Instance.Register(key_Url_PreSessionFeedback, "");
            Config.Instance.Register(key_Url_UserFeedback, "");
        }

        public string FeedbackChannel
        {
            get { return Config.Instance.GetString(key_FeedbackChannel); }
            set { Config.Instance.Set(key_FeedbackChannel, value); }
        }

        /// <summary>
        /// A plain int with no bound here. Adding past int.MaxValue in caller code wraps to a
        /// negative number in an unchecked context, which is C#'s default.
        /// </summary>
        public int SoftUsageCounter
        {
            get { return Config.Instance.GetInt(key_SoftUsageCounter); }
            set { Config.Instance.Set(key_SoftUsageCounter, value); }
        }

        public string SurveyToken
        {
            get { return Config.Instance.GetString(key_SurveyToken); }
            set { Config.Instance.Set(key_SurveyToken, value); }
        }

        public string Url_PreSessionFeedback
        {
            get { return Config.Instance.GetString(key_Url_PreSessionFeedback); }
            set { Config.Instance.Set(key_Url_PreSessionFeedback, value); }
        }

        public string Url_UserFeedback
        {
            get { return Config.Instance.GetString(key_Url_UserFeedback); }
            set { Config.Instance.Set(key_Url_UserFeedback, value); }
        }
    }
}
