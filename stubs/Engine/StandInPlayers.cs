// Stands in for the engine's radio kernel logic, live player and search plugins: no dialogs, no media, no searches on the web.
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
        private RTBusinessLogic radio;
        private string playingStreamUID = null;

        public StandInRadioLogic(StandInRipManager ripManager)
        {
            this.ripManager = ripManager;
        }

        /// <summary>
        /// The recorders report their starts, track names and stops to the radio logic, and their
        /// progress to its job limit; a job that reaches its limit stops the recordings.
        /// </summary>
        public void Connect(RTBusinessLogic rt)
        {
            radio = rt;
            ripManager.RipperStarted += rt.OnRipperStarted;
            ripManager.TrackNameChanged += rt.UpdateTrackName;
            ripManager.RipperStopped += rt.OnRipperStopped;
            ripManager.JobLimit = rt.JobLimitBusinessLogic;
            ripManager.JobFinished += () =>
            {
                rt.StopAutomatic();
                rt.StopManual();
            };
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

        /// <summary>
        /// Adds the station of a .pls file (File1, Title1) or an .m3u file (its first stream line,
        /// titled by the #EXTINF line before it) to the radio, as the by-hand dialog does: named by
        /// its title or else the file's name, in the server's country. Its bitrate and stream type
        /// would come from the stream, which the stand-in does not open, so they stay unknown. A
        /// file with no stream adds nothing.
        /// </summary>
        public void OpenAddManuallyStationMFCDialog(string filePath)
        {
            bool pls = System.IO.Path.GetExtension(filePath).Equals(".pls", StringComparison.OrdinalIgnoreCase);
            string url = null, title = null, extinf = null;
            foreach (string text in System.IO.File.ReadAllLines(filePath))
            {
                string line = text.Trim();
                if (pls && line.StartsWith("File1=", StringComparison.OrdinalIgnoreCase))
                {
                    url = line.Substring(6).Trim();
                }
                else if (pls && line.StartsWith("Title1=", StringComparison.OrdinalIgnoreCase))
                {
                    title = line.Substring(7).Trim();
                }
                else if (!pls && url == null && line.StartsWith("#EXTINF:", StringComparison.OrdinalIgnoreCase))
                {
                    extinf = line.Contains(",") ? line.Substring(line.IndexOf(',') + 1).Trim() : null;
                }
                else if (!pls && url == null && line.Length > 0 && !line.StartsWith("#"))
                {
                    url = line;
                    title = extinf;
                }
            }
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            radio.AddManualFavoriteStation(new ManualAddedStation
            {
                Name = string.IsNullOrEmpty(title) ? System.IO.Path.GetFileNameWithoutExtension(filePath) : title,
                MirrorUrl = url,
                CountryCode = ManagedConfig.CommonConfig.Instance.CountryCodeFromServer
            });
        }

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
    /// The engine's search plugins: it offers one plugin and searches nothing on the web. A
    /// background search finds one result for each plugin asked, made from the search string
    /// ("artist - title" gives both), hands it out on the next fetch and then reports that plugin
    /// finished; a cancelled search reports its plugins canceled.
    /// </summary>
    public class StandInSearchPlugins : ISearchPluginsManaged
    {
        private class Search
        {
            public string Text;
            public List<string> Pending;
            public List<string> Canceled = new List<string>();
        }

        private readonly Dictionary<int, Search> searches = new Dictionary<int, Search>();
        private int lastHandle = 0;

        public List<SearchPluginDescription> Plugins { get; } = new List<SearchPluginDescription>
        {
            new SearchPluginDescription { InfoString = "Web/1", IsSelectedForSearch = true, IsShowingResults = true }
        };

        public bool IsInitialized { get { return true; } }
        public List<SearchPluginDescription> GetSearchPlugins() { return new List<SearchPluginDescription>(Plugins); }

        public int StartBackgroundSearch(string searchString, List<string> plugins, int maximumSearchDuration, int maximumNumberOfResultPagesToVisit)
        {
            lock (searches)
            {
                searches[++lastHandle] = new Search { Text = searchString ?? string.Empty, Pending = new List<string>(plugins) };
                return lastHandle;
            }
        }

        public void CancelBackgroundSearch(int searchHandle)
        {
            lock (searches)
            {
                Search search;
                if (searches.TryGetValue(searchHandle, out search))
                {
                    search.Canceled.AddRange(search.Pending);
                    search.Pending.Clear();
                }
            }
        }

        public void ReleaseBackgroundSearch(int searchHandle)
        {
            lock (searches)
            {
                searches.Remove(searchHandle);
            }
        }

        public void FetchBackgroundSearchResults(int searchHandle, List<IxroVex.TormeraServerAPI.SearchResultToSend> results, Dictionary<string, List<string>> expectedResolvingInformation)
        {
            lock (searches)
            {
                Search search;
                if (!searches.TryGetValue(searchHandle, out search))
                {
                    return;
                }
                foreach (string plugin in search.Pending)
                {
                    var result = new IxroVex.TormeraServerAPI.SearchResultToSend { plugin = plugin, fullName = search.Text, titleName = search.Text, position = 1 };
                    int dash = search.Text.IndexOf(" - ", StringComparison.Ordinal);
                    if (dash > 0)
                    {
                        result.artistName = search.Text.Substring(0, dash).Trim();
                        result.titleName = search.Text.Substring(dash + 3).Trim();
                        result.hasSeparateArtistsAndTitles = true;
                    }
                    results.Add(result);
                }
                search.Pending.Clear();
            }
        }

        public string GetBackgroundSearchPluginStatus(int searchHandle, string plugin)
        {
            lock (searches)
            {
                Search search;
                if (!searches.TryGetValue(searchHandle, out search))
                {
                    return "finished";
                }
                return search.Pending.Contains(plugin) ? "running" : search.Canceled.Contains(plugin) ? "canceled" : "finished";
            }
        }
    }
}

namespace EngineStandIn
{
    /// <summary>
    /// The engine's browser player for TV programmes: it has no media. A URL it is given is
    /// buffering until it answers an HTTP request, then playing (on the TV player's model); one
    /// that does not answer never plays. Asked for its position, it answers that the programme
    /// has ended.
    /// </summary>
    public class StandInTVBrowserPlayer : IxroVex.ITVBrowserPlayer
    {
        public string PlayingUrl { get; private set; }

        public bool play(string url)
        {
            PlayingUrl = url;
            PlayerDataModel model = IxroVex.TVProgramsPlayer.Instance.getPlayerDataModel();
            model.setPlayingState(PlayingStateType.Buffering);
            System.Threading.Tasks.Task.Run(() => System.Net.WebRequest.Create(url).GetResponse().Dispose()).ContinueWith(answer =>
            {
                if (answer.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                {
                    BelsaTra.Utils.UIDispatcher.BeginInvoke(() =>
                    {
                        if (PlayingUrl == url)
                        {
                            model.setPlayingState(PlayingStateType.Playing);
                        }
                    });
                }
            });
            return true;
        }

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
