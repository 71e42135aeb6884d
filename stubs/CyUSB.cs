// Stand-in for the CyUSB library (the Cypress USB bridge's .NET API), which no registry serves:
// only the members that Eval_ADF72xx_USB_Object calls, working against the stand-in EvalBoard.
// Transfers return at once instead of waiting for TimeOut.
using System;
using System.Collections.Generic;
using Stubs;

namespace CyUSB
{
    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 1;
        public static readonly IntPtr DBT_DEVICEARRIVAL = new IntPtr(0x8000);
        public static readonly IntPtr DBT_DEVICEREMOVECOMPLETE = new IntPtr(0x8004);
    }

    public delegate void App_PnP_Callback(IntPtr pnpEvent, IntPtr hRemovedDevice);

    //The Cypress boards plugged in, as taken in by Add(); every live list hears plug and play.
    public class USBDeviceList : IDisposable
    {
        static readonly List<USBDeviceList> live = new List<USBDeviceList>();
        readonly List<CyUSBDevice> devices = new List<CyUSBDevice>();
        readonly App_PnP_Callback callback;

        public USBDeviceList(byte deviceMask, App_PnP_Callback fnCallback)
        {
            callback = fnCallback;
            Add();
            lock (live)
                live.Add(this);
        }

        public int Count
        {
            get { lock (devices) return devices.Count; }
        }

        public CyUSBDevice this[int vid, int pid]
        {
            get { lock (devices) return devices.Find(d => d.Board.Vid == vid && d.Board.Pid == pid); }
        }

        public void Add()
        {
            lock (devices)
            {
                foreach (EvalBoard board in EvalBoard.Plugged(true))
                    if (!devices.Exists(d => d.Board == board))
                        devices.Add(new CyUSBDevice(board));
            }
        }

        public void Remove(IntPtr hDevice)
        {
            lock (devices)
                devices.RemoveAll(d => d.Board.Handle == hDevice);
        }

        public void Dispose()
        {
            lock (live)
                live.Remove(this);
            lock (devices)
                devices.Clear();
        }

        internal static void Notify(IntPtr pnpEvent, IntPtr hDevice)
        {
            USBDeviceList[] lists;
            lock (live)
                lists = live.ToArray();
            foreach (USBDeviceList list in lists)
                list.callback(pnpEvent, hDevice);
        }
    }

    public class CyUSBDevice
    {
        internal readonly EvalBoard Board;

        internal CyUSBDevice(EvalBoard board)
        {
            Board = board;
        }

        public string FriendlyName
        {
            get { return Board.Name; }
        }

        public CyBulkEndPoint EndPointOf(byte addr)
        {
            if (addr == EvalBoard.OutEndPoint || addr == EvalBoard.BulkInEndPoint || addr == EvalBoard.InterruptEndPoint)
                return new CyBulkEndPoint(Board, addr);
            return null;
        }
    }

    public class CyBulkEndPoint
    {
        readonly EvalBoard board;
        readonly byte address;

        internal CyBulkEndPoint(EvalBoard board, byte address)
        {
            this.board = board;
            this.address = address;
        }

        public uint TimeOut { get; set; }

        //OUT sends a frame; interrupt IN answers 1 while a message waits, else 0; bulk IN
        //  gives one whole message. Nothing to read, or no board: false with length 0.
        public bool XferData(ref byte[] buf, ref int len)
        {
            if (!board.IsPlugged)
            {
                len = 0;
                return false;
            }
            if (address == EvalBoard.OutEndPoint)
            {
                board.Receive(buf, len);
                return true;
            }
            if (address == EvalBoard.InterruptEndPoint)
            {
                buf[0] = (byte)(board.HasMessage ? 1 : 0);
                len = 1;
                return true;
            }
            byte[] msg = board.TakeMessage();
            if (msg == null)
            {
                len = 0;
                return false;
            }
            len = Math.Min(len, msg.Length);
            Array.Copy(msg, buf, len);
            return true;
        }

        //No transfer is ever left pending here, so there is nothing to clear or cancel.
        public void Reset()
        {
        }

        public void Abort()
        {
        }
    }
}
