/*
 * Tests StartKernel's choice of starting tab, the flag an exit sets and the exit veto. Each test
 * builds its own kernel, but the config, status, view and the list of exit-preventing actions are
 * static, so the tests count on the "Start" collection running them one at a time. The exit test
 * puts the shared shutdown flag back first, and the veto test restores the flag its action reads.
 */
using System;
using System.IO;
using IxroVex.Start;
using ManagedConfig;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    /// <summary>
    /// The kernel's start tab, exit and exit veto; they run where WPF loads.
    /// </summary>
    [Collection("Start")]
    public class KernelTests
    {
        [WpfFact]
        public void StartingTabIsTheStoredOneOnlyWhenTheEditionHasIt()
        {
            StartKernel kernel = new StartKernel();
            CommonConfig.Instance.RegisterConfigValues();
            // Built only for its effect; the next line reads TormeraView.Instance and sets up the
            // tab selection from the kernel engine's license manager, which is what getStartingTab
            // consults for the TormeraOne edition.
            new StartView(TormeraViewType.TormeraViewType_TormeraOne);
            TormeraView.Instance.initializeTabSelectionModel(kernel.Engine.getLicenseManager());

            CommonConfig.Instance.AppGuiTabView = (int)TormeraTabViews.Music_Auto;
            Assert.Equal(TormeraTabViews.Music_Auto, TormeraKernelBase.getStartingTab());

            CommonConfig.Instance.AppGuiTabView = (int)TormeraTabViews.Video_Search;
            // The edition lacks Video_Search, so a stored Video_Search gives way to
            // MainWndStatus's default tab, while Music_Auto came back unchanged.
            Assert.Equal(MainWndStatus.Instance.DefaultStartingTab, TormeraKernelBase.getStartingTab());
        }

        [WpfFact]
        public void AnExitThatIsNoWindowsSessionEndIsNotMarkedAsOne()
        {
            // Static and shared with other tests, so it is cleared first to make the second assert
            // mean something.
            TormeraStatus.Instance.ShutDownInProgress = false;
            StartKernel kernel = new StartKernel();

            kernel.exitTormera(false);

            Assert.True(kernel.IsExitTormeraInProgress);
            Assert.False(TormeraStatus.Instance.ShutDownInProgress);
        }

        /// <summary>
        /// Static because the lambdas are registered on a static list; they stay registered after
        /// the test ends.
        /// </summary>
        private static bool allowExit = true;
        private static int asked = 0;

        [WpfFact]
        public void ExitIsVetoedByTheFirstRefusingActionAndThenAllowedWithNothingRunning()
        {
            StartKernel kernel = new StartKernel();
            TormeraKernelBase.addActionThatCanPreventTormeraExit(() => { asked++; return allowExit; });
            // The two actions add 1 and 100, so the value of asked shows which of them ran.
            TormeraKernelBase.addActionThatCanPreventTormeraExit(() => { asked += 100; return true; });
            try
            {
                allowExit = false;
                Assert.False(kernel.canExitTormera());
                // 1 and not 101: once the first action refuses, the second is never asked.
                Assert.Equal(1, asked);

                allowExit = true;
                Assert.True(kernel.canExitTormera());
                // 1 + 1 + 100 = 102: with both allowing exit, both are asked.
                Assert.Equal(102, asked);
            }
            finally
            {
                // The registered action reads this flag, so setting it back to true keeps it from
                // vetoing later exits.
                allowExit = true;
            }
        }
    }
}
