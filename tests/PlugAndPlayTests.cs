/*
 * Checks that the host object loses a board when it is unplugged and takes it up again when it is
 * plugged back in, and that Reset_Device ends the poller thread, closes the monitor and releases
 * the board so it can be opened again.
 */
using System.Threading;
using Stubs;
using Xunit;

namespace Eval_ADF72xx_USB.Tests
{
    public class PlugAndPlayTests : TestBase
    {
        [Fact]
        public void Cypress_board_is_dropped_and_reacquired()
        {
            Probe dev = Open(true);
            Thread poller = dev.Poller;
            Board.Unplug();
            Assert.Equal("", dev.GetFriendlyName());
            byte[] rx = null;
            int rxLen = 0;
            Assert.Equal(-1, dev.SPIWrite(new byte[] { 0x40, 1 }, 2, ref rx, ref rxLen));

            Plug(EvalBoard.PlugCypress(Vid, Pid, Name));
            Assert.Equal(Name, dev.GetFriendlyName());
            // Plugging the board back in replaces the polling thread rather than reviving the old
            // one.
            Assert.False(poller.IsAlive);
            Assert.True(dev.Poller.IsAlive);
            RoundTrip(dev, 0x40, new byte[] { 1, 2 });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Reset_device_then_open_it_again(bool cypress)
        {
            Probe dev = Open(cypress);
            Thread poller = dev.Poller;
            dev.LaunchUsbMonitor();
            dev.Reset_Device();
            Assert.False(poller.IsAlive);
            Assert.Empty(Monitors());
            if (!cypress)
            {
                // A second object can open the FTDI board only because Reset_Device released it.
                Probe other = Host(new Probe());
                other.SetExpectedVidAndPid(0, 0x10001);
                Assert.Equal(0, other.PrepareDevice(true));
                other.Reset_Device();
            }

            Assert.Equal(0, dev.PrepareDevice(true));
            RoundTrip(dev, 0x50, new byte[] { 7, 8, 9 });
        }
    }
}
