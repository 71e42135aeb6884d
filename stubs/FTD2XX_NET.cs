// Stand-in for the FTD2XX_NET library (the FTDI USB bridge's .NET API), which no registry
// serves: only the members that Eval_ADF72xx_USB_Object calls, working against the stand-in
// EvalBoard. Reads return at once with what the board has instead of waiting for a timeout.
using System.Collections.Generic;
using Stubs;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        EvalBoard board;

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            devcount = (uint)EvalBoard.Plugged(false).Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            List<EvalBoard> boards = EvalBoard.Plugged(false);
            for (int i = 0; i < devicelist.Length && i < boards.Count; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = boards[i].Name };
            return FT_STATUS.FT_OK;
        }

        //A board is open to one FTDI object at a time, until Close.
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            EvalBoard found = EvalBoard.Plugged(false).Find(b => b.Name == serialnumber);
            if (found == null)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            if (!found.Open(this))
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            board = found;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (board != null)
                board.Close(this);
            board = null;
            return FT_STATUS.FT_OK;
        }

        FT_STATUS Check()
        {
            if (board == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            return board.IsPlugged ? FT_STATUS.FT_OK : FT_STATUS.FT_IO_ERROR;
        }

        //The serial line settings mean nothing to the stand-in board; they need an open board.
        public FT_STATUS SetBaudRate(uint baudRate)
        {
            return Check();
        }

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity)
        {
            return Check();
        }

        public FT_STATUS SetFlowControl(ushort flowControl, byte xon, byte xoff)
        {
            return Check();
        }

        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout)
        {
            return Check();
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            numBytesRead = 0;
            FT_STATUS status = Check();
            if (status == FT_STATUS.FT_OK)
                numBytesRead = (uint)board.ReadStream(dataBuffer, (int)numBytesToRead);
            return status;
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            numBytesWritten = 0;
            FT_STATUS status = Check();
            if (status == FT_STATUS.FT_OK)
            {
                board.Receive(dataBuffer, numBytesToWrite);
                numBytesWritten = (uint)numBytesToWrite;
            }
            return status;
        }
    }
}
