// Stands in for the engine's radio kernel logic, live player and search plugins: no dialogs, no media, no searches.
using System;
using System.Collections.Generic;
using AutoRip;
using GlobalPlayer;
using IxroVex;
using IxroVex.AutoRipContext;
using ManagedInterfaces;

namespace EngineStandIn
{
    public class StandInRadioLogic : IManagedRadioBussinessLogic
    {
        private readonly StandInRipManager ripManager;
        private string playingStreamUID = null;

        public StandInRadioLogic(StandInRipManager ripManager)
        {
            this.ripManager = ripManager;
        }

        /// <summary>
        /// The recorders report their starts, track names and stops to the radio logic.
        /// </summary>
        public void Connect(RTBusinessLogic rt)
        {
            ripManager.RipperStarted += rt.OnRipperStarted;
            ripManager.TrackNameChanged += rt.UpdateTrackName;
            ripManager.RipperStopped += rt.OnRipperStopped;
        }

        public string FormatFileSizeLowPrecision(long size)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;
            for (; value >= 1024 && unit < units.Length - 1; unit++)
            {
                value /= 1024;
            }
            return string.Format("{0:0.#} {1}", value, units[unit]);
        }

        public int GetNumberOfActiveAutoRipsFromPPQ() { return 0; }
        public void UploadCutStatistics() { }
        public void OpenAddManuallyStationMFCDialog(string filePath) { }

        // The engine's own dialogs: the stand-in shows none and takes the first answer.
        public eCutWarningReturnType ShowCutWarningDlg() { return eCutWarningReturnType.eContinue; }
        public eStopAutomaticDialogReturnCode ShowStopAllDialog(int count) { return eStopAutomaticDialogReturnCode.eHardStop; }

        public void OnPlayStarted(string streamUID) { playingStreamUID = streamUID; }

        public bool OnPlayStopped(string streamUID)
        {
            if (streamUID != playingStreamUID)
            {
                return false;
            }
            playingStreamUID = null;
            return true;
        }

        public void OnPlayPause(bool paused) { }
        public void OnLicenseChanged() { }
    }

    /// <summary>
    /// The engine's player for everything that is neither radio nor TV. It has no media, so a
    /// track ends as soon as it has started, unless the item's tab plays it itself.
    /// </summary>
    public class StandInLivePlayer : MfcLivePlayerBase
    {
        protected override bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            if (customLivePlayer != null)
            {
                return customLivePlayer.PlayItem(item);
            }
            playerDataModel.setPlayingState(PlayingStateType.Playing);
            BelsaTra.Utils.UIDispatcher.BeginInvoke(() => ItemDisplayAndPlayerBusinessLogic.trackEnded(this, TrackEndState.FinishedOk));
            return true;
        }

        protected override void stopActualPlayer() { }
        public override void pauseOrResumePlaying() { }
        public override void updateTimeAndPosition() { }
        protected override bool seekTo(double percent) { return false; }
    }

    /// <summary>
    /// Keeps the search plugins it is told about; runs no search (every search is finished at once, without results).
    /// </summary>
    public class StandInSearchPlugins : ISearchPluginsManaged
    {
        public List<SearchPluginDescription> Plugins { get; } = new List<SearchPluginDescription>();

        public bool IsInitialized { get { return true; } }
        public List<SearchPluginDescription> GetSearchPlugins() { return new List<SearchPluginDescription>(Plugins); }
        public int StartBackgroundSearch(string searchString, List<string> plugins, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit) { return 0; }
        public void CancelBackgroundSearch(int searchHandle) { }
        public void ReleaseBackgroundSearch(int searchHandle) { }
        public void FetchBackgroundSearchResults(int searchHandle, List<IxroVex.TormeraServerAPI.SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation) { }
        public string GetBackgroundSearchPluginStatus(int searchHandle, string plugin) { return "finished"; }
    }
}

namespace EngineStandIn
{
    /// <summary>
    /// The engine's browser player for TV programmes: it has no media, so a programme ends as soon as it is asked for its position.
    /// </summary>
    public class StandInTVBrowserPlayer : IxroVex.ITVBrowserPlayer
    {
        public string PlayingUrl { get; private set; }

        public bool play(string url) { PlayingUrl = url; return true; }
        public void stop() { PlayingUrl = null; }
        public void setZoomInState(bool zoomIn) { }
        public void setZoomInfo(IxroVex.TVProgramsZoomInfo zoomInfo) { }
        public void updateTimeAndPosition(PlayerDataModel playerDataModel, out bool playEnded) { playEnded = PlayingUrl != null; }
        public void pauseOrResumePlaying() { }
        public bool seekTo(double percent) { return false; }
        public void setMuted(bool muted) { }
        public void setVolume(int volumePercent) { }
    }
}
