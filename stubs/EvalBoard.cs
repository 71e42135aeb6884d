// Stand-in for the radio evaluation board (the device) behind a Cypress or FTDI USB bridge.
// No board is attached here: tests and the example plug one in and unplug it with a call of
// their own. It speaks the host protocol of Eval_ADF72xx_USB_Object against a 256-byte
// register memory, and nothing more.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CyUSB;

namespace Stubs
{
    public class EvalBoard
    {
        public const byte VersionMajor = 1;
        public const byte VersionMinor = 2;
        //Cypress endpoint addresses: SetEndPoints(2, 6, 1)
        public const byte OutEndPoint = 0x02;
        public const byte BulkInEndPoint = 0x86;
        public const byte InterruptEndPoint = 0x81;

        static readonly object sync = new object();
        static readonly List<EvalBoard> plugged = new List<EvalBoard>();
        static int lastHandle;

        internal readonly bool Cypress;
        internal readonly int Vid;
        internal readonly int Pid;
        internal readonly string Name;        //friendly name (Cypress) or serial number (FTDI)
        internal readonly IntPtr Handle;

        readonly byte[] registers = new byte[256];
        readonly Queue<byte[]> messages = new Queue<byte[]>();
        readonly Stopwatch uptime = Stopwatch.StartNew();
        byte[] current;                     //the message being read, and how far
        int offset;
        bool pause;                         //FTDI: the gap after a packet read in full
        object owner;                       //FTDI: the FTDI object that has it open

        //The most bytes of a message that one packet carries: one bulk IN transfer (Cypress), or
        //  one run of the FTDI stream before a pause. Lower it to have messages come in pieces.
        public int MaxPacketSize { get; set; } = 512;

        EvalBoard(bool cypress, int vid, int pid, string name)
        {
            Cypress = cypress;
            Vid = vid;
            Pid = pid;
            Name = name;
            lock (sync)
                Handle = new IntPtr(++lastHandle);
        }

        public static EvalBoard PlugCypress(int vid, int pid, string friendlyName)
        {
            return Plug(new EvalBoard(true, vid, pid, friendlyName));
        }

        public static EvalBoard PlugFtdi(string serialNumber)
        {
            return Plug(new EvalBoard(false, 0, 0, serialNumber));
        }

        static EvalBoard Plug(EvalBoard board)
        {
            lock (sync)
                plugged.Add(board);
            if (board.Cypress)
                USBDeviceList.Notify(CyConst.DBT_DEVICEARRIVAL, IntPtr.Zero);
            return board;
        }

        public void Unplug()
        {
            lock (sync)
            {
                if (!plugged.Remove(this))
                    return;
            }
            if (Cypress)
                USBDeviceList.Notify(CyConst.DBT_DEVICEREMOVECOMPLETE, Handle);
        }

        internal bool IsPlugged
        {
            get { lock (sync) return plugged.Contains(this); }
        }

        internal static List<EvalBoard> Plugged(bool cypress)
        {
            lock (sync)
                return plugged.FindAll(b => b.Cypress == cypress);
        }

        internal bool Open(object by)
        {
            lock (sync)
            {
                if (owner != null)
                    return false;
                owner = by;
                return true;
            }
        }

        internal void Close(object by)
        {
            lock (sync)
            {
                if (owner == by)
                    owner = null;
            }
        }

        //A host frame: op1 [op2] payload; length = (op1 & 0x0F) + (op2 << 4) when op1 has 0x10.
        //  Bit 0x20 of the command bits marks a read (SPI 0x20, RC 0x60); SPI and RC reach the
        //  same register memory.
        internal void Receive(byte[] frame, int length)
        {
            if (length < 1)
                return;
            int op1 = frame[0];
            int off = (op1 & 0x10) != 0 ? 2 : 1;
            int len = (op1 & 0x0F) + (off == 2 && length > 1 ? frame[1] << 4 : 0);
            byte[] p = new byte[Math.Max(len, 3)];
            Array.Copy(frame, off, p, 0, Math.Max(0, Math.Min(len, length - off)));

            lock (messages)
            {
                if ((op1 & 0x20) == 0)
                {
                    //write: [address, data...]
                    for (int i = 1; i < len; i++)
                        registers[(p[0] + i - 1) & 0xFF] = p[i];
                    Send(0, new byte[0]);
                }
                else if (p[0] != 0)
                {
                    //read: [read length, address]
                    byte[] data = new byte[p[0]];
                    for (int i = 0; i < data.Length; i++)
                        data[i] = registers[(p[1] + i) & 0xFF];
                    Send(0, data);
                }
                else
                {
                    //read length 0: firmware command [command, param]
                    switch (p[1])
                    {
                        case 2:     //VERSION
                            Send(0, new[] { VersionMajor, VersionMinor });
                            break;
                        case 3:     //UPTIME, milliseconds, little-endian
                            uint ms = (uint)uptime.ElapsedMilliseconds;
                            Send(0, new[] { (byte)ms, (byte)(ms >> 8), (byte)(ms >> 16), (byte)(ms >> 24) });
                            break;
                        case 4:     //FORCEUNSOL: the answer, then one unsolicited message
                            Send(0, new byte[0]);
                            Send(0x80, new[] { p[2] });
                            break;
                        default:
                            Send(0, new byte[0]);
                            break;
                    }
                }
            }
        }

        //A message to the host: op1 [op2] payload, 0x80 in op1 only when unsolicited.
        void Send(int intAdf, byte[] payload)
        {
            int n = payload.Length;
            List<byte> msg = new List<byte> { (byte)(intAdf | (n > 15 ? 0x10 : 0) | (n & 0x0F)) };
            if (n > 15)
                msg.Add((byte)(n >> 4));
            msg.AddRange(payload);
            messages.Enqueue(msg.ToArray());
        }

        internal bool HasMessage
        {
            get { lock (messages) return current != null || messages.Count > 0; }
        }

        //Cypress bulk IN: the next packet of the current message, or null
        internal byte[] TakeMessage()
        {
            lock (messages)
            {
                if (!HasMessage)
                    return null;
                byte[] packet = new byte[Math.Min(MaxPacketSize, Next().Length - offset)];
                return Read(packet, packet.Length);
            }
        }

        //FTDI byte stream: at most count bytes of the current packet, then one empty read
        //  (the pause) before the next packet.
        internal int ReadStream(byte[] buffer, int count)
        {
            lock (messages)
            {
                if (pause || !HasMessage)
                {
                    pause = false;
                    return 0;
                }
                int n = Math.Min(count, Next().Length - offset);
                n = Math.Min(n, MaxPacketSize - offset % MaxPacketSize);
                Read(buffer, n);
                pause = current == null || offset % MaxPacketSize == 0;
                return n;
            }
        }

        //The message being read, taken from the queue when there is none
        byte[] Next()
        {
            if (current == null)
            {
                current = messages.Dequeue();
                offset = 0;
            }
            return current;
        }

        //Copies n bytes of the current message into buffer and moves on past them.
        byte[] Read(byte[] buffer, int n)
        {
            Array.Copy(current, offset, buffer, 0, n);
            offset += n;
            if (offset == current.Length)
                current = null;
            return buffer;
        }
    }
}
