/*
 * Checks two shared services through files in the user data folder: a CommonConfig change must
 * raise Config.Instance.Changed with the new value as text and be readable from settings.xml, and
 * a Logger write must reach Tormera.log with its level tag.
 */
using System.IO;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;
using ManagedConfig;
using Xunit;

// The tests share one settings file and one server stand-in; running them one after another keeps
// a test from reading the settings file while another test's change is rewriting it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVex.Tests
{
    public class SupportLibraryTests
    {
        [Fact]
        public void CommonConfigChangesAreWrittenToTheSettingsFileAndNotified()
        {
            CommonConfig.Instance.RegisterConfigValues();
            string settingsFile = Path.Combine(GenUtils.GetUserDataDir(), "settings.xml");
            ConfigChangeEventArgs notified = null;
            System.EventHandler listener = (s, e) => notified = (ConfigChangeEventArgs)e;
            Config.Instance.Changed += listener;
            try
            {
                CommonConfig.Instance.AppGuiTabView = 7;

                Assert.Equal("7", notified.NewValues[CommonConfig.key_AppGuiTabView]);
                // A new Config over the same path reads the file itself, so this checks that the
                // value was written to disk and not only held in memory.
                Assert.Equal(7, new Config(settingsFile).GetInt(CommonConfig.key_AppGuiTabView));
            }
            finally
            {
                Config.Instance.Changed -= listener;
                // Resetting to -1 in finally restores the shared setting even when an assertion
                // above fails.
                CommonConfig.Instance.AppGuiTabView = -1;
            }
        }

        [Fact]
        public void LoggerAppendsTheLineWithItsLevelToTheLogFile()
        {
            // A fresh GUID makes the logged line unique, so Contains cannot match a line left in
            // the appended log by an earlier run.
            string marker = System.Guid.NewGuid().ToString();

            Logger.Instance().WriteLog(LogLevels.llError, marker);

            string log = File.ReadAllText(Path.Combine(GenUtils.GetUserDataDir(), "Logs", "Tormera.log"));
            Assert.Contains("[ERROR] " + marker, log);
        }
    }
}
