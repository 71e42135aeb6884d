/*
 * Base for the hardware tests. Host and Plug record every host object and board they wrap, and
 * Dispose later resets those hosts and only then unplugs those boards. Open joins the two: it
 * connects a Probe to a Cypress or FTDI board and fails the test unless preparation returns 0. The
 * static helpers check an SPI write-then-read, wait while pumping window messages, and find
 * monitor forms and their controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Stubs;
using Xunit;

//The stand-in board is shared state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eval_ADF72xx_USB.Tests
{
    //A host object that shows the polling thread and the endpoint timeouts.
    public class Probe : Eval_ADF72xx_USB_Object
    {
        /// <summary>
        /// Hands out the inherited polling-thread field as it is.
        /// </summary>
        public Thread Poller => m_thrUnsolicitedMessage;
        /// <summary>
        /// Builds a new array on every read, ordered out, in, interrupt.
        /// </summary>
        public uint[] TimeOuts => new[] { m_outEndPoint.TimeOut, m_inEndPoint.TimeOut, m_interruptEndPoint.TimeOut };
    }

    //Each test resets the objects it made and unplugs the boards it plugged.
    public abstract class TestBase : IDisposable
    {
        protected const int Vid = 0x0456, Pid = 0xB40D;
        protected const string Name = "Eval board", Serial = "FT000001";
        readonly List<Eval_ADF72xx_USB_Object> hosts = new List<Eval_ADF72xx_USB_Object>();
        readonly List<EvalBoard> boards = new List<EvalBoard>();
        protected EvalBoard Board;     //the one that Open plugged

        /// <summary>
        /// xUnit makes one instance per test and disposes it afterwards, so this runs once per
        /// test, resetting every recorded host before any recorded board is unplugged.
        /// </summary>
        public void Dispose()
        {
            foreach (Eval_ADF72xx_USB_Object host in hosts)
                host.Reset_Device();
            foreach (EvalBoard board in boards)
                board.Unplug();
        }

        /// <summary>
        /// Returns its argument so a board can be recorded in the same expression that creates it.
        /// </summary>
        protected EvalBoard Plug(EvalBoard board)
        {
            boards.Add(board);
            return board;
        }

        protected T Host<T>(T host) where T : Eval_ADF72xx_USB_Object
        {
            hosts.Add(host);
            return host;
        }

        protected Probe Open(bool cypress)
        {
            Probe dev = Host(new Probe());
            if (cypress)
            {
                Board = Plug(EvalBoard.PlugCypress(Vid, Pid, Name));
                dev.SetExpectedVidAndPid(Vid, Pid);
                // Endpoints are set only on the Cypress path; the FTDI path passes 0 and 0x10001
                // as they stand and sets none.
                dev.SetEndPoints(2, 6, 1);
            }
            else
            {
                Board = Plug(EvalBoard.PlugFtdi(Serial));
                dev.SetExpectedVidAndPid(0, 0x10001);
            }
            Assert.Equal(0, dev.PrepareDevice(true));
            return dev;
        }

        //SPI write of data at address, then SPI read of it back.
        protected static void RoundTrip(Eval_ADF72xx_USB_Object dev, byte address, byte[] data)
        {
            byte[] rx = null;
            int rxLen = -1;
            // The frame is the address followed by the data, so its length is data.Length + 1:
            // address 0x30 with data {9} sends {0x30, 9} with length 2, and the write must report
            // 0 reply bytes.
            Assert.Equal(0, dev.SPIWrite(new[] { address }.Concat(data).ToArray(), data.Length + 1, ref rx, ref rxLen));
            Assert.Equal(0, rxLen);
            // The read sends only the address byte and asks for data.Length bytes, which must
            // equal the data just written.
            Assert.Equal(0, dev.SPIRead(new[] { address }, 1, data.Length, ref rx, ref rxLen));
            Assert.Equal(data, rx);
        }

        //Pumps the host thread's messages until cond holds.
        protected static void WaitFor(Func<bool> cond)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!cond())
            {
                // Fails the test once 5000 ms pass instead of looping forever.
                Assert.True(sw.ElapsedMilliseconds < 5000, "timed out");
                // Lets queued window messages on the calling thread run while waiting, such as
                // updates to monitor forms.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static UsbMonitor[] Monitors()
        {
            return Application.OpenForms.OfType<UsbMonitor>().ToArray();
        }

        protected static T Part<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls[name];
        }
    }
}
