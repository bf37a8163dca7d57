/*
 * Thirteen post-processing options as typed properties: ten bools and three ints. Each gets a
 * default from the private constructor when Instance is first built, and is then read or written
 * under its USER.PostProcessing_Settings key through Config.Instance on every access. The class
 * stores nothing itself, so changing a default means editing its Register call. A new option needs
 * a key constant, a Register call and a property that uses the matching accessor type.
 */
using BelsaTra.BaseServicesNet;

namespace ManagedConfig
{
    /// <summary>
    /// Post-processing of recorded and downloaded tracks: conversion, which tracks are kept, and the filters of the wish fulfilment. Values live in the settings
    /// store under USER.PostProcessing_Settings; the defaults are registered when Instance is created.
    /// </summary>
    public class PostProcessingConfig
    {
        /// <summary>
        /// Instance must be touched before any code reads these keys through Config directly. Using
        /// only the key constants, which are compiled into the caller, never runs the constructor.
        /// </summary>
        public static PostProcessingConfig Instance { get; } = new PostProcessingConfig();

        public const string key_Convert = "USER.PostProcessing_Settings.Convert";
        public const string key_KeepIncompleteTracks = "USER.PostProcessing_Settings.KeepIncompleteTracks";
        public const string key_IncompleteTracksMaxBeginMissingMillisec = "USER.PostProcessing_Settings.IncompleteTracksMaxBeginMissingMillisec";
        public const string key_IncompleteTracksMaxEndMissingMillisec = "USER.PostProcessing_Settings.IncompleteTracksMaxEndMissingMillisec";
        public const string key_KeepTracksWhichCouldOnlyRoughlyBeCut = "USER.PostProcessing_Settings.KeepTracksWhichCouldOnlyRoughlyBeCut";
        public const string key_DontSaveUnknownTracks = "USER.PostProcessing_Settings.DontSaveUnknownTracks";
        public const string key_SaveDamagedTracks = "USER.PostProcessing_Settings.SaveDamagedTracks";
        public const string key_SaveJingles = "USER.PostProcessing_Settings.SaveJingles";
        public const string key_MinSongLength = "USER.PostProcessing_Settings.MinSongLength";
        public const string key_FilterToAvoidArtists = "USER.PostProcessing_Settings.FilterToAvoidArtists";
        public const string key_KeepOneBestVersion = "USER.PostProcessing_Settings.KeepOneBestVersion";
        public const string key_FilterTheNewCopiesOfReviewed = "USER.PostProcessing_Settings.FilterTheNewCopiesOfReviewed";
        public const string key_DownloadOneResultPerPlugin = "USER.PostProcessing_Settings.DownloadOneResultPerPlugin";

        private PostProcessingConfig()
        {
            Config.Instance.Register(key_Convert, false);
            Config.Instance.Register(key_KeepIncompleteTracks, false);
            // The begin and end tolerances default to 1000 and 3000, so the end tolerance is three
            // times the begin one by default; each can be set on its own.
            Config.Instance.Register(key_IncompleteTracksMaxBeginMissingMillisec, 1000);
            Config.Instance.Register(key_IncompleteTracksMaxEndMissingMillisec, 3000);
            // KeepTracksWhichCouldOnlyRoughlyBeCut, KeepOneBestVersion and
            // FilterTheNewCopiesOfReviewed are the only options here registered as true.
            Config.Instance.Register(key_KeepTracksWhichCouldOnlyRoughlyBeCut, true);
            Config.Instance.Register(key_DontSaveUnknownTracks, false);
            Config.Instance.Register(key_SaveDamagedTracks, false);
            Config.Instance.Register(key_SaveJingles, false);
            // MinSongLength defaults to 60. Its unit is not fixed here, and the setter accepts any
            // int, zero and negatives included.
            Config.Instance.Register(key_MinSongLength, 60);
            Config.Instance.Register(key_FilterToAvoidArtists, false);
            Config.Instance.Register(key_KeepOneBestVersion, true);
            Config.Instance.Register(key_FilterTheNewCopiesOfReviewed, true);
            Config.Instance.Register(key_DownloadOneResultPerPlugin, false);
        }

        /// <summary>
        /// Nothing here caches, so each read returns whatever the store gives at that moment.
        /// </summary>
        public bool Convert
        {
            get { return Config.Instance.Is(key_Convert); }
            set { Config.Instance.Set(key_Convert, value); }
        }

        /// <summary>
        /// KeepIncompleteTracks and the two tolerances are separate keys; setting the flag leaves
        /// the tolerances at their stored values.
        /// </summary>
        public bool KeepIncompleteTracks
        {
            get { return Config.Instance.Is(key_KeepIncompleteTracks); }
            set { Config.Instance.Set(key_KeepIncompleteTracks, value); }
        }

        /// <summary>
        /// Neither tolerance setter checks its value, so a negative number is stored as given.
        /// </summary>
        public int IncompleteTracksMaxBeginMissingMillisec
        {
            get { return Config.Instance.GetInt(key_IncompleteTracksMaxBeginMissingMillisec); }
            set { Config.Instance.Set(key_IncompleteTracksMaxBeginMissingMillisec, value); }
        }

        public int IncompleteTracksMaxEndMissingMillisec
        {
            get { return Config.Instance.GetInt(key_IncompleteTracksMaxEndMissingMillisec); }
            set { Config.Instance.Set(key_IncompleteTracksMaxEndMissingMillisec, value); }
        }

        public bool KeepTracksWhichCouldOnlyRoughlyBeCut
        {
            get { return Config.Instance.Is(key_KeepTracksWhichCouldOnlyRoughlyBeCut); }
            set { Config.Instance.Set(key_KeepTracksWhichCouldOnlyRoughlyBeCut, value); }
        }

        public bool DontSaveUnknownTracks
        {
            get { return Config.Instance.Is(key_DontSaveUnknownTracks); }
            set { Config.Instance.Set(key_DontSaveUnknownTracks, value); }
        }

        public bool SaveDamagedTracks
        {
            get { return Config.Instance.Is(key_SaveDamagedTracks); }
            set { Config.Instance.Set(key_SaveDamagedTracks, value); }
        }

        public bool SaveJingles
        {
            get { return Config.Instance.Is(key_SaveJingles); }
            set { Config.Instance.Set(key_SaveJingles, value); }
        }

        public int MinSongLength
        {
            get { return Config.Instance.GetInt(key_MinSongLength); }
            set { Config.Instance.Set(key_MinSongLength, value); }
        }

        public bool FilterToAvoidArtists
        {
            get { return Config.Instance.Is(key_FilterToAvoidArtists); }
            set { Config.Instance.Set(key_FilterToAvoidArtists, value); }
        }

        public bool KeepOneBestVersion
        {
            get { return Config.Instance.Is(key_KeepOneBestVersion); }
            set { Config.Instance.Set(key_KeepOneBestVersion, value); }
        }

        public bool FilterTheNewCopiesOfReviewed
        {
            get { return Config.Instance.Is(key_FilterTheNewCopiesOfReviewed); }
            set { Config.Instance.Set(key_FilterTheNewCopiesOfReviewed, value); }
        }

        public bool DownloadOneResultPerPlugin
        {
            get { return Config.Instance.Is(key_DownloadOneResultPerPlugin); }
            set { Config.Instance.Set(key_DownloadOneResultPerPlugin, value); }
        }
    }
}
