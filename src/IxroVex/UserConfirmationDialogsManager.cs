/*
 * Holds three static, replaceable callbacks, one for each operation that may need a legal warning:
 * searching music records, music wishes and saving music. Each show method passes the current
 * common config from RSConfigWrapper to its callback and returns the callback's answer. When no
 * callback has been set, the show method returns false without reading the config.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public class UserConfirmationDialogsManager
    {
        private static LegalWarningAction action_LegalWarning_SearchMusicRecord = null;
        private static LegalWarningAction action_LegalWarning_MusicWishes = null;
        private static LegalWarningAction action_LegalWarning_SaveMusic = null;
        /// <summary>
        /// The bool a callback returns is handed back unchanged by the matching show method.
        /// </summary>
        public delegate bool LegalWarningAction(ICommonConfig icc);
        /// <summary>
        /// Each setter replaces the previous callback, and passing null turns the prompt off so the
        /// show method returns false. These fields are static, so one registration applies to every
        /// caller in the process.
        /// </summary>
        public static void set_LegalWarning_SearchMusicRecord_Delegate(LegalWarningAction action)
        {
            action_LegalWarning_SearchMusicRecord = action;
        }
        public static bool showLegalWarning4SearchMusicRecord()
        {
            if (action_LegalWarning_SearchMusicRecord != null)
            {
                return action_LegalWarning_SearchMusicRecord(RSConfigWrapper.Instance.getCommonConfig());
            }
            return false;
        }

        public static void set_LegalWarning_MusicWishes_Delegate(LegalWarningAction action)
        {
            action_LegalWarning_MusicWishes = action;
        }
        public static bool showLegalWarning4MusicWishes()
        {
            if (action_LegalWarning_MusicWishes != null)
            {
                return action_LegalWarning_MusicWishes(RSConfigWrapper.Instance.getCommonConfig());
            }
            return false;
        }

        public static void set_LegalWarning_SaveMusic_Delegate(LegalWarningAction action)
        {
            action_LegalWarning_SaveMusic = action;
        }
        public static bool showLegalWarning4SaveMusic()
        {
            if (action_LegalWarning_SaveMusic != null)
            {
                return action_LegalWarning_SaveMusic(RSConfigWrapper.Instance.getCommonConfig());
            }
            return false;
        }
    }
}
