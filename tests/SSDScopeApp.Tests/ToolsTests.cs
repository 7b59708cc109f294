/*
 * Checks that callCMDSync reads a figure from the DiskSpd-style "total:" line of a command's
 * output, and returns "0" when that line is missing.
 */
using Xunit;

namespace SSDScopeApp.Tests
{
    public class ToolsTests
    {
        [Fact]
        public void SpeedTestReadsTheThroughputOfTheDiskSpdTotalLine()
        {
            Common.Common_Function common = new Common.Common_Function();
            // The doubled backslashes pass a literal \n to printf, which turns each one into a
            // newline.
            string report = "Total IO\\n-----\\ntotal:  2883584000 |  22000 |  550.00 |  4400.00\\n\\nRead IO\\ntotal:  1 |  1 |  9.00 |  1.00\\n";

            // 550 MiB/s in units of 100 B/s; ExecuteDiskBench divides by 10 and 1000 to show MB/s.
            Assert.Equal("5767168", common.callCMDSync("/bin/sh", "-c \"printf '" + report + "'\""));
            Assert.Equal("0", common.callCMDSync("/bin/sh", "-c \"echo no report\""));
        }
    }
}
