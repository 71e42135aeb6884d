/*
 * Checks the USB monitor form: the Tx/Rx log each transfer leaves, replacing and stopping the
 * monitor, the copy, clear and track controls, hex-pair rows and trimming of old text. The tests
 * reach the form's controls by name through Part and wait for the live text to match instead of
 * reading it at once.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Eval_ADF72xx_USB.Tests
{
    public class MonitorTests : TestBase
    {
        static TextBox Live(Form mon) => Part<TextBox>(mon, "Usb_Live_tb");

        [Fact]
        public void Monitor_shows_the_bytes_of_each_transfer()
        {
            Probe dev = Open(true);
            dev.LaunchUsbMonitor();
            UsbMonitor first = Monitors().Single();
            byte[] rx = null;
            int rxLen = 0;
            Assert.Equal(0, dev.SPIWrite(new byte[] { 0x05, 0xAA }, 2, ref rx, ref rxLen));
            Assert.Equal(0, dev.SPIRead(new byte[] { 0x05 }, 1, 1, ref rx, ref rxLen));
            // Each transfer logs a Tx line and an Rx line. 02 05 AA writes AA at 0x05 and gets an
            // empty reply 00; 22 01 05 reads one byte there and gets 01 AA.
            WaitFor(() => Live(first).Text.Contains("Tx: 02 05 AA \r\nRx: 00 \r\n\r\nTx: 22 01 05 \r\nRx: 01 AA \r\n"));

            // A second launch replaces the first window rather than adding one.
            dev.LaunchUsbMonitor();
            Assert.NotSame(first, Monitors().Single());
            dev.StopUsbMonitor();
            Assert.Empty(Monitors());
        }

        [Fact]
        public void Copy_clear_and_track()
        {
            using (UsbMonitor mon = new UsbMonitor())
            {
                mon.Show();
                mon.AddRawText("abc\r\ndef");
                WaitFor(() => Live(mon).Text == "abc\r\ndef");
                // With tracking on, the caret sits at the end of the text.
                Assert.Equal(Live(mon).Text.Length, Live(mon).SelectionStart);

                Part<Button>(mon, "Copy_btn").PerformClick();
                Assert.Equal("abc\r\ndef", Part<TextBox>(mon, "Usb_Copy_tb").Text);
                Part<Button>(mon, "Clear_btn").PerformClick();
                // Clear empties only the live box; the copy box keeps "abc\r\ndef", as checked
                // below.
                Assert.Equal("", Live(mon).Text);

                Part<CheckBox>(mon, "TrackcheckBox").Checked = false;
                mon.AddRawText("gh");
                WaitFor(() => Live(mon).Text == "gh");
                Assert.Equal(0, Live(mon).SelectionStart);
                Assert.Equal("abc\r\ndef", Part<TextBox>(mon, "Usb_Copy_tb").Text);
            }
        }

        //64 hex pairs a row, counted across calls until ResetLineFormatting; past 32000
        //  characters the oldest 500 go.
        [Fact]
        public void Hex_pair_rows_and_trimming()
        {
            using (UsbMonitor mon = new UsbMonitor())
            {
                mon.Show();
                mon.AddTextAsHexPairs("AB");
                // The row count carries across calls: 2 + 62 pairs make 64, then a break, then the
                // last 61. After the reset, 64 more pairs follow on that same line before the next
                // break.
                mon.AddTextAsHexPairs(new string('a', 63));
                mon.ResetLineFormatting();
                mon.AddTextAsHexPairs(new string('b', 64));
                string rows = "41 42 " + string.Concat(Enumerable.Repeat("61 ", 62)) + "\r\n61 "
                    + string.Concat(Enumerable.Repeat("62 ", 64)) + "\r\n";
                WaitFor(() => Live(mon).Text == rows);

                //Short lines: Mono's text box lays out one long line very slowly.
                Part<Button>(mon, "Clear_btn").PerformClick();
                string line = new string('x', 98) + "\r\n";
                string[] added = {
                    string.Concat(Enumerable.Repeat(line, 319)) + new string('x', 97) + "\r\n",
                    "7A ", string.Concat(Enumerable.Repeat(line, 4)) + new string('y', 96) + "\r\n", "w" };
                mon.AddRawText(added[0]);
                mon.AddTextAsHexPairs("z");
                mon.AddRawText(added[2]);
                mon.AddRawText(added[3]);
                //31999 + 3 passes 32000 and drops 500; 32000 stays; 32001 drops 500 again.
                string kept = string.Concat(added).Substring(1000);
                WaitFor(() => Live(mon).Text == kept);
            }
        }
    }
}
