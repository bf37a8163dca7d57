using System.Diagnostics;
using IxroVex.Utils;
using Xunit;

namespace IxroVex.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void IsWin64ReportsA64BitProcessAs64Bit()
        {
            if (System.Environment.Is64BitProcess)
                Assert.True(ProcessUtils.IsWin64(Process.GetCurrentProcess()));
        }

        [Fact]
        public void YouTubeSuggestionsKeepEverySuggestion()
        {
            var list = new IxroVex.SearchProposal.YouTubeParseResponse().Parse("window.f([\"br\",[[\"britney\",0],[\"bruno\",0],[\"brass\",0]]])");
            Assert.Equal(new[] { "britney", "bruno", "brass" }, list);
        }
    }
}
