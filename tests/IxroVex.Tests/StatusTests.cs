using System;
using System.Collections.Generic;
using IxroVex;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    public class StatusTests
    {
        /// <summary>
        /// Keeping the PC awake calls kernel32, which Mono lacks; the states are set before that call.
        /// </summary>
        private static void Led(TormeraTabs tab, ELedState state)
        {
            try
            {
                AllActionsActivityStatesHandler.Instance.onTabActivityStatusChanged(tab, state);
            }
            catch (EntryPointNotFoundException)
            {
            }
        }

        /// <summary>
        /// Green counts as running and pending, yellow as pending only; stop-all stays enabled until
        /// the last tab goes dark.
        /// </summary>
        [Fact]
        public void StopAllAndRunningStateFollowTheTabLeds()
        {
            var handler = AllActionsActivityStatesHandler.Instance;
            var tabs = (TormeraTabs[])Enum.GetValues(typeof(TormeraTabs));

            Led(tabs[0], ELedState.GreenState);
            Led(tabs[1], ELedState.YellowState);
            Assert.True(handler.IsAnyActionRunning && handler.IsStopAllEnabled);

            Led(tabs[0], ELedState.None);
            Assert.False(handler.IsAnyActionRunning);
            Assert.True(handler.IsStopAllEnabled);

            Led(tabs[1], ELedState.None);
            Assert.False(handler.IsStopAllEnabled);
        }

        /// <summary>
        /// Selecting a tab view sets the encoding-profile flags and the ViewWith/Preferred state
        /// they come from.
        /// </summary>
        [WpfFact]
        public void TabSelectionSetsTheEncodingProfileFlags()
        {
            var flags = EncodingProfilesViewDependantFlags.Instance;

            MainWndStatus.Instance.CurrentTabSelection = TormeraTabViews.CAPTURERADIO_VIEW;
            Assert.True(flags.EncodingProfiles_ViewWithOriginal && flags.EncodingProfiles_AudioPreferred);
            Assert.True(flags.IsFormatLabelEnabled && flags.IsAudioProfileEnabled && flags.ShowSpecialLabelInChangeProfilesDialog);
            Assert.False(flags.IsVideoProfileEnabled || flags.ShowProfilesForKeepOriginal);

            MainWndStatus.Instance.CurrentTabSelection = TormeraTabViews.VIDEORECORDING_EDIT;
            Assert.True(flags.EncodingProfiles_ViewWithCreated && flags.EncodingProfiles_VideoPreferred && flags.ShowProfilesForKeepOriginal);
            Assert.False(flags.IsAudioProfileEnabled || flags.ShowSpecialLabelInChangeProfilesDialog);
        }

    }

    [Collection("Server")]
    public class StatusInternetTests
    {
        private class Tab : InternetDependingTabData
        {
            public bool IsEnabled { get; set; }
        }

        /// <summary>
        /// Losing the internet disables dependent tabs; a change while logging in is dropped; the
        /// reconnection enables them again and runs the reconnect actions.
        /// </summary>
        [Fact]
        public void InternetLossDisablesTabsAndReconnectionRunsActions()
        {
            var status = InternetStatus.Instance;
            var tab = new Tab();
            int reconnected = 0;
            status.addInternetDependingTab(tab);
            status.addInternetReconnectedAction(() => reconnected++);
            try
            {
                status.NoInternetAvailable = true;
                Assert.False(tab.IsEnabled);

                status.DontSetNoInternetFlag_LoginInProgress = true;
                status.NoInternetAvailable = false;
                Assert.True(status.NoInternetAvailable);
                status.DontSetNoInternetFlag_LoginInProgress = false;

                status.NoInternetAvailable = false;
                Assert.True(tab.IsEnabled);
                Assert.Equal(1, reconnected);
            }
            finally
            {
                status.DontSetNoInternetFlag_LoginInProgress = false;
                status.NoInternetAvailable = false;
            }
        }
    }
}
