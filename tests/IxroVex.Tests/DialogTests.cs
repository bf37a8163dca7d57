using Dialog_API;
using Xunit;

namespace IxroVex.Tests
{
    public class DialogTests
    {
        [Fact]
        public void DelayHandlerIsReadyOnceBuilt()
        {
            Assert.True(new DialogAPIData().delayHandler.isInited);
        }
    }
}
