/*
 * Checks how a host reports messages that the board sends unprompted, using a firmware command
 * that makes the board emit one. The first test, run for both board kinds, follows forced messages
 * through both signalling callbacks and both read forms, and checks the interrupt status flag. The
 * second test shows that while a message waits, every command path is refused and nothing reaches
 * the board until the message is read.
 */
using System.Linq;
using System.Threading;
using Xunit;
using static Eval_ADF72xx_USB.Eval_ADF72xx_USB_Object;

namespace Eval_ADF72xx_USB.Tests
{
    public class UnsolicitedTests : TestBase
    {
        /// <summary>
        /// Sends the force command with one parameter byte; the command itself must succeed with no
        /// reply bytes, so the message can arrive only through the unsolicited path.
        /// </summary>
        static void Force(Eval_ADF72xx_USB_Object dev, byte param)
        {
            byte[] rx = null;
            int rxLen = -1;
            Assert.Equal(0, dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_FORCEUNSOL, param, ref rx, ref rxLen));
            Assert.Equal(0, rxLen);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Forced_message_is_signalled_and_read(bool cypress)
        {
            Probe dev = Open(cypress);
            int signals = 0;
            SemaphoreSlim signalled = new SemaphoreSlim(0);
            // Two observers: a counter through the registration method and a semaphore through the
            // event, whose Wait blocks for at most 5000 ms.
            dev.OnSignalUnsolicitedMessage(() => Interlocked.Increment(ref signals));
            dev.SignalUnsolicitedMessageCallback += () => signalled.Release();
            byte[] rx = new byte[512];
            int rxLen = 0;
            string text = null;
            // With nothing forced yet, both read forms return -1.
            Assert.Equal(-1, dev.ReadBinaryUnsolicited(ref rx, ref rxLen));
            Assert.Equal(-1, dev.ReadHumanUnsolicited(ref text));

            Force(dev, 0x5A);
            Assert.True(signalled.Wait(5000));
            Assert.True(dev.GetHaveNewMessage());
            Assert.Equal(0, dev.ReadBinaryUnsolicited(ref rx, ref rxLen));
            // The message is 0x81 followed by the forced byte; Take(rxLen) ignores the rest of the
            // buffer.
            Assert.Equal(new byte[] { 0x81, 0x5A }, rx.Take(rxLen));
            // Reading the message sets the interrupt status and clears the waiting flag.
            Assert.True(dev.GetLastADFIntStatus());
            Assert.False(dev.GetHaveNewMessage());
            Assert.Equal(1, signals);

            Force(dev, 0x3C);
            Assert.True(signalled.Wait(5000));
            Assert.Equal(0, dev.ReadHumanUnsolicited(ref text));
            // Each byte becomes two hex digits and a space, trailing space included.
            Assert.Equal("81 3C ", text);
            Assert.Equal(2, signals);

            RoundTrip(dev, 0x30, new byte[] { 9 });
            // An ordinary SPI exchange clears the interrupt status again.
            Assert.False(dev.GetLastADFIntStatus());
        }

        [Fact]
        public void Commands_are_refused_while_a_message_waits()
        {
            Probe dev = Open(true);
            RoundTrip(dev, 0x30, new byte[] { 0x11 });
            int signals = 0;
            dev.OnSignalUnsolicitedMessage(() => signals++);
            // The callback is registered and then unregistered, so the counter must stay 0.
            dev.UnregSignalUnsolicitedMessage();
            dev.LaunchUsbMonitor();

            Force(dev, 1);
            WaitFor(dev.GetHaveNewMessage);
            byte[] write = { 0x30, 0x99 }, read = { 0x30 }, rx = new byte[512];
            int rxLen = 0;
            string text = null;
            // Each of the six command paths returns -1 while the message waits.
            Assert.Equal(-1, dev.SPIWrite(write, 2, ref rx, ref rxLen));
            Assert.Equal(-1, dev.SPIRead(read, 1, 1, ref rx, ref rxLen));
            Assert.Equal(-1, dev.RCWrite(write, 2, ref rx, ref rxLen));
            Assert.Equal(-1, dev.RCRead(read, 1, 1, ref rx, ref rxLen));
            Assert.Equal(-1, dev.SendHumanCommand("02 30 99", ref text));
            Assert.Equal(-1, dev.SendBinaryCommand(new byte[] { 0x02, 0x30, 0x99 }, 3, ref rx, ref rxLen));
            // The monitor's live text box must report the waiting message.
            WaitFor(() => Part<System.Windows.Forms.TextBox>(Monitors().Single(), "Usb_Live_tb").Text.Contains("New Message Available"));
            Assert.Equal(0, signals);

            //Nothing was sent: the message is next, then the register still holds 0x11.
            rx = new byte[512];
            // Reading the message lifts the refusal, so the SPI read after it succeeds.
            Assert.Equal(0, dev.ReadBinaryUnsolicited(ref rx, ref rxLen));
            Assert.Equal(new byte[] { 0x81, 1 }, rx.Take(rxLen));
            Assert.Equal(0, dev.SPIRead(read, 1, 1, ref rx, ref rxLen));
            Assert.Equal(new byte[] { 0x11 }, rx);
        }
    }
}
