using System.Linq;
using System.Threading;
using Stubs;
using Xunit;
using static Eval_ADF72xx_USB.Eval_ADF72xx_USB_Object;

namespace Eval_ADF72xx_USB.Tests
{
    public class CommandTests : TestBase
    {
        static readonly byte[] Version = { EvalBoard.VersionMajor, EvalBoard.VersionMinor };

        [Fact]
        public void Cypress_board_opens_with_its_friendly_name()
        {
            Probe dev = Open(true);
            Assert.Equal(Name, dev.GetFriendlyName());
            Assert.Equal(new uint[] { 1000, 2000, 0 }, dev.TimeOuts);
            dev.SetUsbTimeouts(10, 20, 30);
            Assert.Equal(new uint[] { 10, 20, 30 }, dev.TimeOuts);
        }

        [Fact]
        public void Ftdi_board_opens_by_its_index()
        {
            // The PID below is 0x10000 plus the board's 1-based place in plug order, so 0x10002
            // picks FT000002, the board plugged second.
            Plug(EvalBoard.PlugFtdi(Serial));
            Plug(EvalBoard.PlugFtdi("FT000002"));
            Probe second = Host(new Probe());
            second.SetExpectedVidAndPid(0, 0x10002);
            Assert.Equal(0, second.PrepareDevice(true));
            Probe first = Host(new Probe());
            first.SetExpectedVidAndPid(0, 0x10001);
            Assert.Equal(0, first.PrepareDevice(true));
            Assert.Equal("", first.GetFriendlyName());

            // Both boards are written at 0x10. Reading 0x22 back from the second board shows that
            // each board keeps its own registers and each host object reaches only its own board.
            RoundTrip(second, 0x10, new byte[] { 0x22 });
            RoundTrip(first, 0x10, new byte[] { 0x11 });
            byte[] rx = null;
            int rxLen = 0;
            Assert.Equal(0, second.SPIRead(new byte[] { 0x10 }, 1, 1, ref rx, ref rxLen));
            Assert.Equal(new byte[] { 0x22 }, rx);
        }

        [Fact]
        public void PrepareDevice_error_codes()
        {
            //Cypress: -1 with no board, -2 with none at that VID/PID, -3/-4/-5 for endpoints
            Probe dev = Host(new Probe());
            dev.SetExpectedVidAndPid(Vid, Pid);
            dev.SetEndPoints(2, 6, 1);
            Assert.Equal(-1, dev.PrepareDevice(true));
            Plug(EvalBoard.PlugCypress(Vid, Pid + 1, Name));
            // The only board plugged has PID + 1, so the VID/PID lookup finds nothing.
            Assert.Equal(-2, dev.PrepareDevice(true));
            Plug(EvalBoard.PlugCypress(Vid, Pid, Name));
            dev.SetEndPoints(3, 6, 1);
            Assert.Equal(-3, dev.PrepareDevice(true));
            dev.SetEndPoints(2, 7, 1);
            Assert.Equal(-4, dev.PrepareDevice(true));
            dev.SetEndPoints(2, 6, 2);
            Assert.Equal(-5, dev.PrepareDevice(true));

            //FTDI: -1 with none plugged, -2 for index 0 or past the count, -6 when taken
            Probe ft = Host(new Probe());
            ft.SetExpectedVidAndPid(0, 0x10001);
            Assert.Equal(-1, ft.PrepareDevice(true));
            Plug(EvalBoard.PlugFtdi(Serial));
            ft.SetExpectedVidAndPid(0, 0x10000);
            Assert.Equal(-2, ft.PrepareDevice(true));
            ft.SetExpectedVidAndPid(0, 0x10002);
            Assert.Equal(-2, ft.PrepareDevice(true));
            Probe other = Host(new Probe());
            other.SetExpectedVidAndPid(0, 0x10001);
            Assert.Equal(0, other.PrepareDevice(true));
            ft.SetExpectedVidAndPid(0, 0x10001);
            Assert.Equal(-6, ft.PrepareDevice(true));
        }
    
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Spi_write_then_read_gives_back_the_data(bool cypress)
        {
            Probe dev = Open(cypress);
            RoundTrip(dev, 0x10, new byte[] { 1, 2, 3 });

            byte[] rx = null;
            int rxLen = -1;
            byte[] data = Enumerable.Range(100, 20).Select(i => (byte)i).ToArray();
            // Address 0x20 plus 20 data bytes. 20 is past 15, so the length goes through op2, and
            // registers 0x20 to 0x33 then hold 100 to 119.
            Assert.Equal(0, dev.SPIWrite(new byte[] { 0x20 }.Concat(data).ToArray(), 21, ref rx, ref rxLen, true));
            Assert.Equal(0, dev.SPIRead(new byte[] { 0x20 }, 1, 20, ref rx, ref rxLen, true));
            Assert.Equal(data, rx);
            Assert.Equal(20, rxLen);

            //A reply whose first packet is op1 alone: the length is read once op2 is in.
            Board.MaxPacketSize = 1;
            // The 16-byte reply starts with 10 01, one byte a packet. Reading from 0x24 starts at
            // the fifth data byte, so it gives 104 to 119.
            Assert.Equal(0, dev.SPIRead(new byte[] { 0x24 }, 1, 16, ref rx, ref rxLen));
            Assert.Equal(data.Skip(4), rx);
        }

        [Fact]
        public void Rc_write_then_read_gives_back_the_data()
        {
            Probe dev = Open(true);
            byte[] rx = null;
            int rxLen = -1;
            Assert.Equal(0, dev.RCWrite(new byte[] { 0x10, 4, 5 }, 3, ref rx, ref rxLen));
            Assert.Equal(0, dev.RCRead(new byte[] { 0x10 }, 1, 2, ref rx, ref rxLen));
            Assert.Equal(new byte[] { 4, 5 }, rx);

            byte[] data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            Assert.Equal(0, dev.RCWrite(new byte[] { 0x20 }.Concat(data).ToArray(), 21, ref rx, ref rxLen, true));
            Assert.Equal(0, dev.RCRead(new byte[] { 0x20 }, 1, 20, ref rx, ref rxLen, true));
            Assert.Equal(data, rx);
        }

        [Fact]
        public void Firmware_commands_answer_version_and_uptime()
        {
            Probe dev = Open(true);
            byte[] rx = null;
            int rxLen = 0;
            Assert.Equal(0, dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_VERSION, 0, ref rx, ref rxLen));
            Assert.Equal(Version, rx);
            rx = null;
            // These three overloads take the enum with a parameter, the values as bytes, and the
            // enum alone. rx is nulled before each call so the previous reply can't pass the next
            // assert.
            Assert.Equal(0, dev.SendFirmwareCmd((byte)eFIRMWARECMDS.eFIRMCMD_VERSION, (byte)0, ref rx, ref rxLen));
            Assert.Equal(Version, rx);
            rx = null;
            Assert.Equal(0, dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_VERSION, ref rx, ref rxLen));
            Assert.Equal(Version, rx);

            // UPTIME gives the board's milliseconds as four little-endian bytes. After the 20 ms
            // sleep the second count has to be higher.
            Assert.Equal(0, dev.SendFirmwareCmd((byte)eFIRMWARECMDS.eFIRMCMD_UPTIME, ref rx, ref rxLen));
            Assert.Equal(4, rxLen);
            uint before = System.BitConverter.ToUInt32(rx, 0);
            Thread.Sleep(20);
            Assert.Equal(0, dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_UPTIME, ref rx, ref rxLen));
            Assert.True(System.BitConverter.ToUInt32(rx, 0) > before);
        }

        [Fact]
        public void Hex_text_command_returns_the_reply_as_hex_pairs()
        {
            Probe dev = Open(true);
            string reply = null;
            // op1 0x23 is a read (bit 0x20) of 3 payload bytes, 00 02 00. Read length 0 makes it
            // firmware command 2, VERSION, so the reply is 02 01 02.
            Assert.Equal(0, dev.SendHumanCommand("23 00 02 00", ref reply));
            Assert.Equal("02 01 02 ", reply);

            Board.MaxPacketSize = 1;
            // Reads 0x11 = 17 bytes from address 0, which hasn't been written yet. Since 17 > 15,
            // the header is 11 01, and the reply still comes back whole with one-byte packets.
            Assert.Equal(0, dev.SendHumanCommand("22 11 00", ref reply));
            Assert.Equal("11 01 " + string.Concat(Enumerable.Repeat("00 ", 17)), reply);
        }

        [Fact]
        public void Binary_command_returns_the_reply_and_its_length()
        {
            Probe dev = Open(true);
            byte[] rx = new byte[512];
            int rxLen = 0;
            // The VERSION request as bytes. rxLen counts the op1 byte as well, giving 3.
            Assert.Equal(0, dev.SendBinaryCommand(new byte[] { 0x23, 0x00, 0x02, 0x00 }, 4, ref rx, ref rxLen));
            Assert.Equal(3, rxLen);
            Assert.Equal(new byte[] { 0x02 }.Concat(Version), rx.Take(3));
            Assert.Equal(rx.Take(3), dev.GetRawInData().Take(3));
        }

        //Above 15 payload bytes op1 gets 0x10 and op2 the upper bits, on the way out and back.
        [Fact]
        public void Lengths_past_15_go_through_op2_both_ways()
        {
            Probe dev = Open(true);
            foreach (int n in new[] { 14, 15, 16, 255 })
            {
                byte[] data = Enumerable.Range(n, n).Select(i => (byte)i).ToArray();
                RoundTrip(dev, 0, data);
                byte[] raw = dev.GetRawInData();
                // For 255 the header is 1F 0F, that is 0x10 | (255 & 0x0F) followed by 255 >> 4.
                // 14 and 15 still fit in op1 alone.
                Assert.Equal(n > 15 ? new[] { (byte)(0x10 | (n & 0x0F)), (byte)(n >> 4) } : new[] { (byte)n }, raw.Take(n > 15 ? 2 : 1));
            }
        }

        //Spaces are ignored, lower case is read, an odd last digit is dropped.
        [Fact]
        public void Hex_text_rules()
        {
            Probe dev = Open(true);
            string reply = null;
            // A write of 0xAB to register 0x10, with no read bit and 2 payload bytes. The empty
            // reply is just op1 00.
            Assert.Equal(0, dev.SendHumanCommand("02 10 ab", ref reply));
            Assert.Equal("00 ", reply);
            // Joined, the digits are 2201107. The odd 7 is dropped, leaving 22 01 10, a 1-byte
            // read at 0x10 that returns AB.
            Assert.Equal(0, dev.SendHumanCommand("2 2 0 1 1 07", ref reply));
            Assert.Equal("01 AB ", reply);
        }
    }
}
