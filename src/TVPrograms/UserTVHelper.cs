/*
 * Checks whether a user-entered stream URL plays. It tells the shared player to play the URL, then
 * polls until a property-changed handler sees the player reach Playing on that same URL, or until
 * the timeout token fires. The handler and the check share static fields: the URL in progress (a
 * non-empty value means a check is running) and the outcome. Only one check runs at a time,
 * because a new check first cancels the previous one and waits for it to end.
 */
using IxroVex;
using GlobalPlayer;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace TVPrograms
{
    public static class UserTVHelper
    {
        #region Lazy player
        /// <summary>
        /// The default Lazy&lt;T&gt; mode is thread-safe, so GetPlayerFirstTime runs once and the
        /// handler is subscribed only once.
        /// </summary>
        private static Lazy<TVProgramsPlayer> lazyPlayer = new Lazy<TVProgramsPlayer>(GetPlayerFirstTime);

        private static TVProgramsPlayer Player => lazyPlayer.Value;

        private static TVProgramsPlayer GetPlayerFirstTime()
        {
            var result = TVProgramsPlayer.Instance;
            result.getPlayerDataModel().PropertyChanged += PlayerDataModel_PropertyChanged;
            // A GetPlayerUrl supplied by a caller before the player is first used is kept;
            // otherwise the player's PlayingUrl is used.
            if (GetPlayerUrl == null)
                GetPlayerUrl = () => result.PlayingUrl;
            return result;
        }
        #endregion

        private static string checkingUrl = null;
        private static string lastCheckedUrl = null;

        private static bool isUrlOk = false;
        private static CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Current urlFromPlayer accessor
        /// </summary>
        public static Func<string> GetPlayerUrl { get; set; }

        /// <summary>
        /// A non-empty checkingUrl is the only running flag; both the handler on success and the
        /// end of IsUserStationUrlValid clear it.
        /// </summary>
        private static bool IsChecking => !string.IsNullOrEmpty(checkingUrl);

        private static void PlayerDataModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Outside a check, player state changes are ignored. Inside one, success needs the
            // Playing state and the player's URL equal to the URL being checked, so another stream
            // reaching Playing does not count.
            if (!IsChecking) return;
            if (e.PropertyName == nameof(PlayerDataModel.PlayingState))
                 if ((sender as PlayerDataModel).PlayingState == PlayingStateType.Playing && GetPlayerUrl?.Invoke() == checkingUrl)
                {
                    isUrlOk = true;
                    checkingUrl = null;  // indicate end of checking
                }
        }

        /// <summary>
        /// Starts processing (playing) of a custom URL by the player
        /// and waits for <see cref="PlayingStateType.Playing"/> state.
        /// </summary>
        /// <param name="name">station's name</param>
        /// <param name="url">url for playing</param>
        /// <param name="delay">timeout</param>
        /// <returns> a result of URL validity</returns>
        public static async Task<bool> IsUserStationUrlValid(string name, string url, int delay = 5000)
        {
            isUrlOk = false;
            var result = false;

            // A check already in progress is cancelled and awaited before this one takes over the
            // shared fields.
            if (IsChecking) await CancelAsync();
            // The token cancels itself after delay milliseconds, 5000 by default, which bounds the
            // polling below.
            cancellationTokenSource = new CancellationTokenSource(delay);
            CancellationToken token = cancellationTokenSource.Token;
            // lastCheckedUrl outlives the check so that StopPlayingIfNeeded can later tell whether
            // the player is still on this URL.
            checkingUrl = lastCheckedUrl = url;
            Player.playExternalUrl(url, name);

            try
            {
                // Polls every 10 ms until the handler clears checkingUrl. If the token fires
                // first, the loop or Task.Run throws OperationCanceledException.
                await Task.Run(async () =>
                {
                    while (IsChecking)
                    {
                        token.ThrowIfCancellationRequested();
                        await Task.Delay(10);
                    }
                    result = isUrlOk;
                }, token);
            }
            catch (OperationCanceledException)
            {
                // A timeout or CancelAsync reports the URL as invalid.
                result = false;
            }
            // Clearing the flag here also releases any CancelAsync that is waiting for this check
            // to end.
            checkingUrl = null;
            return result;
        }

        public static async Task CancelAsync()
        {
            // Task.Yield keeps the no-op path asynchronous for callers.
            if (!IsChecking) { await Task.Yield(); return; }
            cancellationTokenSource?.Cancel();
            // Waits until IsUserStationUrlValid observes the cancellation and clears checkingUrl.
            await Task.Run(async () => { while (IsChecking) await Task.Delay(10); });
        }

        /// <summary>
        /// Stops player (if it plays this url) after the check of url validity.
        /// </summary>
        public static void StopPlayingIfNeeded()
        {
            // Stops playback only when the player's current URL still equals the last checked URL;
            // either way, the remembered URL is dropped.
            if (lastCheckedUrl == GetPlayerUrl?.Invoke())
                PlayerControlCommands.Stop();

            lastCheckedUrl = null;
        }
    }
}
