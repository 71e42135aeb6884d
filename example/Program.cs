// A host program: opens the board, exchanges a few commands, takes an unsolicited message and
// shows the traffic in the USB monitor until that window is closed. Pass "ftdi" for an FTDI
// board; a Cypress board is the default.
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Eval_ADF72xx_USB;
using Stubs;
using static Eval_ADF72xx_USB.Eval_ADF72xx_USB_Object;

static class Program
{
    const int Vid = 0x0456, Pid = 0xB40D;

    static string Hex(byte[] data, int length)
    {
        return string.Concat(data.Take(length).Select(b => $"{b:X2} "));
    }

    /// <summary>
    /// Windows Forms needs a single-threaded apartment for the monitor window.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
        bool ftdi = args.Length > 0 && args[0] == "ftdi";
        //On real hardware this is the cable: the stand-in board is plugged in here.
        EvalBoard board = ftdi ? EvalBoard.PlugFtdi("FT000001") : EvalBoard.PlugCypress(Vid, Pid, "Eval board");

        Eval_ADF72xx_USB_Object dev = new Eval_ADF72xx_USB_Object();
        if (ftdi)
        {
            // With VID 0 the PID picks an FTDI board by position, counting from 1: 0x10002 is the
            // second, and 0x10000 gets -2.
            dev.SetExpectedVidAndPid(0, 0x10001);      //the first FTDI board
        }
        else
        {
            dev.SetExpectedVidAndPid(Vid, Pid);
            // Each number must match the board; a wrong first, second or third gives -3, -4 or -5
            // from PrepareDevice.
            dev.SetEndPoints(2, 6, 1);
        }
        int ret = dev.PrepareDevice(true);
        Console.WriteLine($"PrepareDevice: {ret} \"{dev.GetFriendlyName()}\"");
        if (ret != 0)
            return 1;
        // Opened before the first command so the whole exchange is shown.
        dev.LaunchUsbMonitor();

        byte[] rx = null;
        int rxLen = 0;
        // The first byte is the address and the count includes it: 4 sends three data bytes to
        // 0x10.
        ret = dev.SPIWrite(new byte[] { 0x10, 0x11, 0x22, 0x33 }, 4, ref rx, ref rxLen);
        Console.WriteLine($"SPIWrite 11 22 33 at 0x10: {ret}");
        ret = dev.SPIRead(new byte[] { 0x10 }, 1, 3, ref rx, ref rxLen);
        Console.WriteLine($"SPIRead 3 at 0x10: {ret}, {Hex(rx, rxLen)}");
        ret = dev.RCWrite(new byte[] { 0x20, 0xA5, 0x5A }, 3, ref rx, ref rxLen);
        Console.WriteLine($"RCWrite A5 5A at 0x20: {ret}");
        ret = dev.RCRead(new byte[] { 0x20 }, 1, 2, ref rx, ref rxLen);
        Console.WriteLine($"RCRead 2 at 0x20: {ret}, {Hex(rx, rxLen)}");
        ret = dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_VERSION, ref rx, ref rxLen);
        Console.WriteLine($"Firmware version: {ret}, {Hex(rx, rxLen)}");
        string reply = "";
        // Text form of an SPI read of 2 bytes at 0x10; the reply leads with the count, as in "02
        // 11 22 ".
        ret = dev.SendHumanCommand("22 02 10", ref reply);
        Console.WriteLine($"SendHumanCommand \"22 02 10\": {ret}, {reply}");

        ManualResetEvent signalled = new ManualResetEvent(false);
        // Registered before the force so the signal cannot come before the handler.
        dev.OnSignalUnsolicitedMessage(() => signalled.Set());
        // The message arrives later as 81 42; WaitOne gives up after five seconds.
        ret = dev.SendFirmwareCmd(eFIRMWARECMDS.eFIRMCMD_FORCEUNSOL, 0x42, ref rx, ref rxLen);
        Console.WriteLine($"Force unsolicited message: {ret}, signalled: {signalled.WaitOne(5000)}");
        ret = dev.ReadHumanUnsolicited(ref reply);
        Console.WriteLine($"ReadHumanUnsolicited: {ret}, {reply}INTADF {dev.GetLastADFIntStatus()}");

        Console.WriteLine("Close the Usb Monitor window to end.");
        while (Application.OpenForms.OfType<UsbMonitor>().Any())
        {
            // The monitor updates on this thread, so its messages are pumped here.
            Application.DoEvents();
            Thread.Sleep(20);
        }
        // Stops the polling thread and closes the monitor; it comes before the unplug, the same
        // order the tests keep.
        dev.Reset_Device();
        board.Unplug();
        return 0;
    }
}
