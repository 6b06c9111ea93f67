using System.Threading;
using Lego.Util;
using Xunit;

namespace Tests
{
    public class LegoUtilTests
    {
        [Fact]
        public void SecondAlignmentAppIsRefusedWhileTheFirstHoldsItsMutex()
        {
            // Under Mono a name created with a MutexSecurity stays taken for the rest of the
            // process, so each app name can be claimed once per test run: this test claims it.
            Assert.True(AppMutexUtil.CanPhenoCyclerAlignmentAppRun(out Mutex first));
            try
            {
                Assert.False(AppMutexUtil.CanPhenoCyclerAlignmentAppRun(out Mutex second));
                Assert.Null(second);
            }
            finally
            {
                first.ReleaseMutex();
                first.Dispose();
            }
        }
    }
}
