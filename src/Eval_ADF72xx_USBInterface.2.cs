using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Eval_ADF72xx_USB
{
    /// <summary>
    /// This GUID is the same as the other copy of this interface, so both builds must keep
    /// identical members and DispIds or COM clients will call the wrong slot.
    /// </summary>
    [ComVisible(true)]
    [Guid("2FF855B0-5E9F-4a36-A8DC-08D1A86B19F2")]
    public interface Eval_ADF72xx_USBInterface
    {
        /// <summary>
        /// COM late binding calls members by these DispIds, so existing numbers must not be reused
        /// or renumbered; add new members with new ids.
        /// </summary>
        [DispId(1)]
        void Reset_Device();

        [DispId(2)]
        bool GetHaveNewMessage();

        [DispId(3)]
        bool GetLastADFIntStatus();

        [DispId(4)]
        string GetFriendlyName();

        [DispId(5)]
        byte[] GetRawInData();

        [DispId(6)]
        void SetExpectedVidAndPid(int iExpectedVID, int iExpectedPID);

        [DispId(7)]
        void SetEndPoints(int outAddr, int inAddr, int interruptAddr);

        [DispId(8)]
        int PrepareDevice(bool bFlushBuffer);

        [DispId(9)]
        void SetUsbTimeouts(UInt32 iOutTimeout, UInt32 iInTimeout, UInt32 iInterruptTimeout);

        [DispId(10)]
        void LaunchUsbMonitor();

        [DispId(11)]
        void StopUsbMonitor();

        [DispId(12)]
        int SPIWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst);

        [DispId(13)]
        int SPIRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst);

        [DispId(14)]
        int RCWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst);

        [DispId(15)]
        int RCRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst);

        [DispId(16)]
        int SendFirmwareCmd(byte cmd, byte param, ref byte[] OutputRxData, ref int iRxLength);

        [DispId(17)]
        int ReadBinaryUnsolicited(ref byte[] OutputRxData, ref int iRxLength);
    }


    /// <summary>
    /// Declared as a pure IDispatch interface so scripting clients can receive the event through
    /// late binding.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("754536C1-3CE6-4388-AC3B-DA4E484DADD5")]
    public interface Eval_ADF72xx_USB_Events
    {
        /// <summary>
        /// The event DispId is matched by number on the client side, so it must stay fixed.
        /// </summary>
        [DispId(1024)]
        void SignalUnsolicitedMessageCallback();
    }
}
