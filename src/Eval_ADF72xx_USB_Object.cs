using System;
using System.Collections.Generic;
using System.Threading;
using CyUSB;
using FTD2XX_NET;
using System.Runtime.InteropServices;

namespace Eval_ADF72xx_USB
{
    [Guid("3998A810-8810-4a4d-B7B1-7B3591184815")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(Eval_ADF72xx_USB_Events))]    
    public class Eval_ADF72xx_USB_Object : Eval_ADF72xx_USBInterface
    {
        //Constants
        [ComVisible(true)]
        public enum eSIZES : int
        {
            eXFERSIZE = 512
        }
        //Firmware commands from host, to modify firmware settings
        [ComVisible(true)]
        public enum eFIRMWARECMDS : int
        {
            eFIRMCMD_STATUSOFF      = 0,
            eFIRMCMD_STATUSON       = 1,
            eFIRMCMD_VERSION        = 2,
            eFIRMCMD_UPTIME         = 3,
            eFIRMCMD_FORCEUNSOL     = 4,
            eFIRMCMD_CSNCONTROL     = 5
        }
        [ComVisible(true)]
        public enum eCSNCONTROL_VALS : int
        {
            eCSNCONTROL_AUTO        = 0,
            eCSNCONTROL_ENABLE      = 1
        }
        //Op byte values in SPI and RC commands
        [ComVisible(true)]
        public enum eOpByteMasks : int
        {
            OP1_NOP_MASK            = 0x80,
            OP1_CMD_MASK            = 0x60,
            OP1_OP2_MASK            = 0x10,
            OP1_LEN_MASK            = 0x0F,

            OP1_SPIWRITE_VAL        = 0x00,
            OP1_SPIREAD_VAL         = 0x20,
            OP1_RCWRITE_VAL         = 0x40,
            OP1_RCREAD_VAL          = 0x60,     //OP1_SPIREAD_VAL + OP1_RCWRITE_VAL
            
            OP1_INTADF_ASSERTED_VAL = 0x80,     //same as NOP; it says 'the INTADF is asserted because data is being sent to host'
            
            OP1_INTADF_ASSERTED_ORMASK     = 0x80,      //OR mask to set the op1 bit to specify interrupt asserted
            OP1_INTADF_CLEAR_ANDMASK       = 0x7F,      //AND mask to clear op1 bit to NOT SPECIFY interrupt asserted                        
            OP1_INTADF_CLEAR_VAL           = 0x00      //value of the bit when clear
       }
        //Thread variables
        protected Thread m_thrUnsolicitedMessage;
        protected bool m_bUnsolicitedMessageActive;
        
        //Internal data variables        
        protected bool m_bHaveNewMessage;
        protected bool m_bLastADFIntStatus;
        protected bool m_bExpectingSolicitedResp;

        //Used so the host software knows what VID/PID is used, so if PnP occurs and the device
        //  is the same device, we can re-acquire it
        protected int m_iVID;
        protected int m_iPID;
        protected int m_iInLen;
        protected int m_iUnsolInLen;
        protected byte[] inData = new byte[(int)eSIZES.eXFERSIZE];
        protected byte[] outData = new byte[(int)eSIZES.eXFERSIZE];
        protected byte[] unsolicitedData = new byte[(int)eSIZES.eXFERSIZE];
        //First byte of an FTDI packet, read by the polling on the interrupt side
        protected byte[] firstByte = new byte[1];
        protected UsbMonitor m_usbMon;

        protected bool b_CypressDevice = true;              //NOT EXPOSED TO NON-C# CALLERS

        protected string m_strTxHumanString;
        protected string m_strFriendlyName = "";
        protected int m_iUsbResponseTimeout;

        private object m_bufferLock;
        //Cypress devices
        protected USBDeviceList m_usbDevices;
        protected CyUSBDevice m_Eval_ADF72xx_USBdevice;
        protected App_PnP_Callback m_evHandler;
        protected CyBulkEndPoint m_outEndPoint;     //OUT from host's perspective
        protected CyBulkEndPoint m_inEndPoint;      //IN from host's perspective
        protected CyBulkEndPoint m_interruptEndPoint;   //IN from host's perspective
        protected byte m_coutEndPointAddr;
        protected byte m_cinEndPointAddr;
        protected byte m_cinterruptEndPointAddr;

        //FTDI devices
        protected uint usedDeviceId;
        protected FTDI m_Eval_ADuCRFxx_USBdevice;
        protected FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList;
        protected FTDI.FT_STATUS ftStatus;
        protected uint ftdiDeviceCount;
        protected int m_deviceId;



        //Unsolicited message initialization
        public event SignalUnsolicitedMessage SignalUnsolicitedMessageCallback;
        public delegate void SignalUnsolicitedMessage();

        //Constructor
        public Eval_ADF72xx_USB_Object()
        {
            m_bufferLock = new object();

            m_evHandler = new App_PnP_Callback(PnP_Event_Handler);
            m_usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB, m_evHandler);

            m_Eval_ADF72xx_USBdevice = null;
            m_Eval_ADuCRFxx_USBdevice = null;

            m_strFriendlyName = "";
            m_iVID = 0;
            m_iPID = 0;

            m_bUnsolicitedMessageActive = false;
        }//Constructor Eval_ADF72xx_USB_Object

        //Destructor
        ~Eval_ADF72xx_USB_Object()
        {
            //Close the device, if it exists
            if (m_Eval_ADF72xx_USBdevice != null)
            {
                RemoveEval_ADF72xx_Device();
            }//if use device already exists

            //Make sure the unsolicited thread is stopped
            StopUnsolicitedMessageThread();

            // On FTDI the port is closed before the reference is dropped.
            if (m_Eval_ADuCRFxx_USBdevice != null)
            {
                //Close the device
                m_Eval_ADuCRFxx_USBdevice.Close();

                RemoveEval_ADF72xx_Device();
            }//if ft device already exists

            //Make sure usbDevices object is disposed
            if (m_usbDevices != null)
            {
                m_usbDevices.Dispose();
            }//if usbDevices not null

            if (m_usbMon != null)
            {
                m_usbMon.Dispose();
                m_usbMon = null;
            }//m_usbMon != null
        }//Destructor Eval_ADF72xx_USB_Object

        //ResetDevice
        public void Reset_Device()
        {
            //Close the device, if it exists
            if (m_Eval_ADF72xx_USBdevice != null)
            {
                RemoveEval_ADF72xx_Device();
            }//if use device already exists

            //Make sure the unsolicited thread is stopped
            StopUnsolicitedMessageThread();

            if (m_Eval_ADuCRFxx_USBdevice != null)
            {
                //Close the device
                m_Eval_ADuCRFxx_USBdevice.Close();

                RemoveEval_ADF72xx_Device();
            }//if ft device already exists

            //Make sure usbDevices object is disposed
            if (m_usbDevices != null)
            {
                m_usbDevices.Dispose();
                m_usbDevices = null;     //PrepareDevice makes a new list
            }//if usbDevices not null

            if (m_usbMon != null)
            {
                m_usbMon.Dispose();
                m_usbMon = null;
            }//m_usbMon != null
        }//Reset_Device

        //===================================================================
        //The following group of functions are internally accessible ONLY
        //===================================================================

        //Read into data buffer
        private bool ReceiveData(ref byte[] data, ref int iTemp, bool interruptPoint)
        {
            bool b_success = true;

            if (b_CypressDevice)
            {
                if (interruptPoint)
                {
                    b_success = m_interruptEndPoint.XferData(ref data, ref iTemp);
                }
                else
                {
                    b_success = m_inEndPoint.XferData(ref data, ref iTemp);
                }
            }
            else
            {
                if (interruptPoint)
                {
                    // The interrupt poll on FTDI uses a 1 ms read timeout so the poll returns
                    // quickly. The bulk read below uses 50 ms.
                    ftStatus = m_Eval_ADuCRFxx_USBdevice.SetTimeouts(1, 500);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                        b_success = false;
                }
                else
                {
                    ftStatus = m_Eval_ADuCRFxx_USBdevice.SetTimeouts(50, 500);
                    if (ftStatus != FTDI.FT_STATUS.FT_OK)
                        b_success = false;
                }

                uint numBytesRead = 0;
                uint numBytesToRead = Convert.ToUInt32(iTemp);
                ftStatus = m_Eval_ADuCRFxx_USBdevice.Read(data, numBytesToRead, ref numBytesRead);
                // A short read on FTDI counts as a failure. iTemp still reports how many bytes
                // arrived, so callers can use a partial packet.
                if (ftStatus != FTDI.FT_STATUS.FT_OK || numBytesRead != numBytesToRead)
                {
                    b_success = false;
                }
                iTemp = Convert.ToInt32(numBytesRead);
            }

            return b_success;
        }//ReceiveData

        //Write out of data buffer
        private bool TransmitData(ref byte[] data, ref int iTemp)
        {
            if (b_CypressDevice)
            {
                return m_outEndPoint.XferData(ref data, ref iTemp);
            }//if b_CypressDevice

            //else is FTDI device
            bool b_success = true;
            uint numBytesWritten = 0;
            ftStatus = m_Eval_ADuCRFxx_USBdevice.Write(data, iTemp, ref numBytesWritten);
            // A short write counts as a failure. iTemp is left at the number of bytes actually
            // written.
            if (ftStatus != FTDI.FT_STATUS.FT_OK || numBytesWritten != iTemp)
            {
                b_success = false;
            }
            iTemp = Convert.ToInt32(numBytesWritten);

            return b_success;
        }//TransmitData

        //Convert a group of hex digits (optionally prefixed by 0x) to a number
        //  Characters that are not hex digits count as 0.
        private uint HexToInt(string strHexGroup)
        {
            // Strips a leading "0x" only at index 0. An upper-case "0X" stays, and its 'X' counts
            // as 0.
            if (strHexGroup.IndexOf("0x") == 0)
            {
                strHexGroup = strHexGroup.Substring(2);
            }//if prefixed

            uint uiValue = 0;
            for (int i = 0; i < strHexGroup.Length; i++)
            {
                uiValue <<= 4;
                // Characters that are not hex digits give IndexOf -1 and add nothing. The test is
                // > 0, so a '0' digit also adds nothing, which gives the same sum.
                int iDigit = "0123456789ABCDEF".IndexOf(strHexGroup.Substring(i, 1).ToUpper()[0]);
                if (iDigit > 0)
                {
                    uiValue += (uint)iDigit;
                }
            }//for each digit

            return uiValue;
        }//HexToInt

        //Thread function - unsolicited message
        private void UnsolicitedMessageThread()
        {
            int iTemp = 0;
            //Okay, this thread function will poll on the interrupt endpoint, reading
            //  one byte, if it has a value and we're not in a solicited transfer.
            //  Upon having a value, we leave it and signal that there's a process waiting to do.
            while (m_bUnsolicitedMessageActive)
            {
                Thread.Sleep(10);
                // Polling pauses while a message is waiting to be read or a solicited transfer is
                // running. Otherwise this thread would take reply bytes meant for the command
                // handlers. The flags are tested and the read done under the lock that the
                // handlers set m_bExpectingSolicitedResp under.
                lock (m_bufferLock)
                if (!m_bHaveNewMessage && !m_bExpectingSolicitedResp)
                {
                    iTemp = 1;

                    if (b_CypressDevice)
                    {
                        ReceiveData(ref unsolicitedData, ref iTemp, true);
                        // On Cypress a zero on the interrupt endpoint means nothing is pending.
                        // Only a non-zero byte counts as a message.
                        if ((iTemp == 1) && (unsolicitedData[0] != 0))
                        {
                            m_bHaveNewMessage = true;

                            lock (m_bufferLock)
                            {
                                if (m_usbMon != null)
                                    m_usbMon.AddRawText("Unsolicited msg received\r\n");

                                //signal the delegate method here
                                if (SignalUnsolicitedMessageCallback != null)
                                    SignalUnsolicitedMessageCallback();
                                else if (m_usbMon != null)
                                    m_usbMon.AddRawText("New Message Available\r\n");
                            }//lock
                        }
                    }
                    else
                    {
                        ReceiveData(ref firstByte, ref iTemp, true);
                        // On FTDI any byte read counts as a message. That byte is kept in
                        // firstByte and the readers put it in front of the rest of the packet.
                        if (1 == iTemp)
                        {
                            m_bHaveNewMessage = true;

                            lock (m_bufferLock)
                            {
                                if (m_usbMon != null)
                                    m_usbMon.AddRawText("Unsolicited msg received\r\n");

                                //signal the delegate method here
                                if (SignalUnsolicitedMessageCallback != null)
                                    SignalUnsolicitedMessageCallback();
                                else if (m_usbMon != null)
                                    m_usbMon.AddRawText("New Message Available\r\n");
                            }//lock
                        }
                    }

                }//if no new message yet or expecting solicited
            }//while thread data is active
        }//UnsolicitedMessageThread

        //StartUnsolicitedMessageThread
        private void StartUnsolicitedMessageThread()
        {
            // Any earlier thread is signalled to stop before a new one is made, so two pollers do
            // not share firstByte.
            if (m_thrUnsolicitedMessage != null)        //if remaining thread, kill it
            {
                StopUnsolicitedMessageThread();
            }//if thread not null

            //Build the unsolicited message thread:
            m_thrUnsolicitedMessage = new System.Threading.Thread(this.UnsolicitedMessageThread);
            // A background thread does not keep the process alive. The loop also stops when
            // m_bUnsolicitedMessageActive is cleared.
            m_thrUnsolicitedMessage.IsBackground = true;
            m_thrUnsolicitedMessage.Priority = System.Threading.ThreadPriority.AboveNormal;
            m_bUnsolicitedMessageActive = true;
            m_thrUnsolicitedMessage.Start();

            //Reset the interrupt endpoint
            if (b_CypressDevice)
            {
                m_interruptEndPoint.Reset();
                m_interruptEndPoint.TimeOut = 0;    //no timeout.
            }//is Cypress device        
                            
        }//StartUnsolicitedMessageThread

        //StopUnsolicitedMessageThread
        private void StopUnsolicitedMessageThread()
        {
            // Clearing this flag ends the polling loop after its current iteration. The thread is
            // joined below, so it no longer touches the device once this returns.
            m_bUnsolicitedMessageActive = false;
            //do not assert line false now because we're not polling anymore.

            if (b_CypressDevice)
            {
                // The endpoint is reset and aborted so a pending interrupt read returns and the
                // loop can see the flag.
                if (m_interruptEndPoint != null)
                    m_interruptEndPoint.Reset();            //just in case it is hung up.

                //Abort it
                if (m_interruptEndPoint != null)
                    m_interruptEndPoint.Abort();
            }

            if (m_thrUnsolicitedMessage != null)
            {
                //if alive, wait for it to end, then release it
                if (m_thrUnsolicitedMessage.IsAlive)
                {
                    m_thrUnsolicitedMessage.Join();
                    m_thrUnsolicitedMessage = null;
                }
            }
        }//StopUnsolicitedMessageThread

        //PnP event handler
        public void PnP_Event_Handler(IntPtr pnpEvent, IntPtr hRemovedDevice)
        {
            if (b_CypressDevice)
            {
                if (pnpEvent.Equals(CyConst.DBT_DEVICEREMOVECOMPLETE))
                {
                    //Remove device from the USBDeviceList
                    //  If we don't and attempt to reacquire the device again without
                    //  restarting the software, we will get duplicates because the removed
                    //  device's handle is still in memory in the list box.
                    m_usbDevices.Remove(hRemovedDevice);

                    //Cypress has the ability to use IntPtr directly, but FTDI does not...
                    //  so, we'll just remove the device handle and have the user re-establish
                    //  it if it happens.
                    RemoveEval_ADF72xx_Device();
                }
                //Add device to USBDeviceList
                if (pnpEvent.Equals(CyConst.DBT_DEVICEARRIVAL))
                {
                    m_usbDevices.Add();

                    // On arrival the device is reacquired with the saved VID/PID and endpoint
                    // addresses, without flushing.
                    PrepareDevice(false);       //don't flush the buffer...
                }
            }//if cypress device, operate as below:
        }//PnP_Event_Handler


        //Remove extra bytes in receive buffer
        //Sometimes if a packet is missed due to slow response of the firmware, a user may receive
        //  extra bytes in their buffer when they do the NEXT command. They have to discard these
        //
        protected void FlushReceiveBuffer()
        {
            // Reads until a read returns zero bytes, logging what was dropped. The loop ends only
            // on an empty read.
            int iTemp = (int)eSIZES.eXFERSIZE;
            do
            {
                ReceiveData(ref inData, ref iTemp, false);
                if (iTemp == 0)
                    break;

                if (m_usbMon != null)
                {
                    for (int k = 0; k < iTemp; k++)
                        m_usbMon.AddRawText($"{inData[k]:X2} ");
                    m_usbMon.AddRawText("\r\n");
                }
            } while (true);
        }//FlushReceiveBuffer

        //Receive|Transmit handler
        //Return value 0 on successful transfer; -1 on unsuccessful transfer.
        protected int BinaryCommandHandler(int iOutLength)
        {
            m_iUsbResponseTimeout = 5;

            // Sets the flag so the polling thread stops reading the interrupt endpoint while this
            // exchange owns it.
            lock (m_bufferLock)
            {
                m_bExpectingSolicitedResp = true;
            }//the poller tests this flag and reads under the same lock.

            //print only what will be transferred.
            if (m_usbMon != null)
            {
                m_usbMon.AddRawText("\r\nTx: ");
                for (int j = 0; j < iOutLength; j++)                
                    m_usbMon.AddRawText($"{outData[j]:X2} ");                
                m_usbMon.AddRawText("\r\n");
            }            

            int iTemp = iOutLength;
            bool b_bytesTransferred = TransmitData(ref outData, ref iTemp);
            if (!b_bytesTransferred)
            {
                //associate a UI printout here
                if (m_usbMon != null)
                    m_usbMon.AddRawText("Incomplete USB TX transfer");
            }
            if (m_usbMon != null)
                m_usbMon.ResetLineFormatting();

            bool unknownDataSize = true;
            bool intWaitFound = false;
            int iLen = 0;
            int k = 0;
            m_iInLen = 0;

            while (unknownDataSize && b_bytesTransferred)
            {
                do
                {
                    iTemp = 1;
                    if (b_CypressDevice)
                    {
                        b_bytesTransferred = ReceiveData(ref unsolicitedData, ref iTemp, true);
                        if (iTemp == 1 && unsolicitedData[0] != 0)
                        {
                            m_bHaveNewMessage = true;
                            // On a Cypress board, a value of 4 on the interrupt endpoint marks an
                            // intWait reply. After the reply, the handler waits for that endpoint
                            // to read 0 again.
                            if (unsolicitedData[0] == 4)
                            {
                                intWaitFound = true;
                            }
                        }
                    }
                    else
                    {
                        b_bytesTransferred = ReceiveData(ref firstByte, ref iTemp, true);
                        if (iTemp == 1)
                            m_bHaveNewMessage = true;
                    }
                    Thread.Sleep(5);
                } while (k++ < (m_iUsbResponseTimeout * 200) && !m_bHaveNewMessage);

                if (m_bHaveNewMessage)
                {
                    byte[] receivedPacket = new byte[(int)eSIZES.eXFERSIZE];

                    iTemp = (int)eSIZES.eXFERSIZE;
                    b_bytesTransferred = ReceiveData(ref receivedPacket, ref iTemp, false);
                    if (b_CypressDevice)
                    {
                        if (iTemp > 0)
                        {
                            b_bytesTransferred = true;
                            Array.Copy(receivedPacket, 0, inData, m_iInLen, iTemp);
                            m_iInLen = m_iInLen + iTemp;
                            m_bHaveNewMessage = false;
                        }
                    }
                    else
                    {                                        
                        // On FTDI the polled first byte is part of the reply. It goes in front of
                        // the bulk read, and the count grows by one to cover it.
                        b_bytesTransferred = true;
                        Array.Copy(firstByte, 0, inData, m_iInLen, 1);
                        Array.Copy(receivedPacket, 0, inData, m_iInLen + 1, iTemp);
                        m_iInLen = m_iInLen + iTemp + 1;
                        m_bHaveNewMessage = false;
                    }
                    //print only what will be transferred.
                    if (m_usbMon != null)
                    {
                        m_usbMon.AddRawText("Rx: ");

                        //prints at most 128 received bytes (further bytes are truncated)
                        if( !b_CypressDevice)
                            m_usbMon.AddRawText($"{firstByte[0]:X2} ");
                        for (int j = 0; j < iTemp && j < 128; j++)
                            m_usbMon.AddRawText($"{receivedPacket[j]:X2} ");

                        if (iTemp >= 128)
                            m_usbMon.AddRawText($"+...<additional {(iTemp - 128).ToString("D")} items skipped>");

                        m_usbMon.AddRawText("\r\n");
                    }//m_usbMon

                    if (iLen == 0 && m_iInLen > 0)                                    
                    {
                        //find iLen if op1 received
                        int NUM_OP_BYTES_PLUS_SIZE = 1;

                        //If Op2 specified, add to iLen
                        iLen = (inData[0] & (int)eOpByteMasks.OP1_LEN_MASK);
                        // Reply length decoding: the low nibble of op1 is the base count. When the
                        // OP2 bit is set, op2 supplies the upper bits, so length = (op1 & 0x0F) +
                        // (op2 << 4). Example: op1 = 0x13, op2 = 0x02 gives 3 + 32 = 35 payload
                        // bytes, plus 2 op bytes, so 37 in total.
                        if ((int)eOpByteMasks.OP1_OP2_MASK == (inData[0] & (int)eOpByteMasks.OP1_OP2_MASK))
                        {
                            //Okay, since we have yet to satisfy the amount of data needed for size, we need to check 
                            //   if m_iInLen is big enough
                            if (m_iInLen > 1)
                            {
                                //Size now in op1's lower nibble and op2's nibble                            
                                iLen += (inData[1] << 4);
                                NUM_OP_BYTES_PLUS_SIZE = 2;
                            }
                            else
                            {
                                //in here until get OP2; for debugging purposes
                                iLen = 0;
                                // With OP2 flagged but only one byte received, iLen stays 0. This
                                // lets the size be decoded again on the next packet, once op2 has
                                // arrived.
                                NUM_OP_BYTES_PLUS_SIZE = 0;
                            }
                        }//if OP2 present
                        iLen = iLen + NUM_OP_BYTES_PLUS_SIZE;

                    }//if size not yet added
                                    
                    //If this condition is true we got what we want (ending condition)
                    //  iLen 0 means the size is not known yet, so reading goes on.
                    if ((iLen == m_iInLen && m_iInLen != 0) || (iLen != 0 && iLen < m_iInLen))
                    {
                        unknownDataSize = false;
                    }
                }
                else
                    b_bytesTransferred = false;
            }//while size unknown and transfers succeed

            if (!b_bytesTransferred)
            {
                FlushReceiveBuffer();
            }//if bytes not transferred, flush

            //If an intWait packet was received, wait for the interrupt endpoint to clear.
            if (intWaitFound)
            {
                k = 0;
                do
                {
                    Thread.Sleep(5);

                    iTemp = 1;
                    ReceiveData(ref unsolicitedData, ref iTemp, true);

                    if (unsolicitedData[0] == 0)
                        break;

                } while (k++ < (m_iUsbResponseTimeout * 200));


                if (unsolicitedData[0] != 0)
                    b_bytesTransferred = false;
            }

            // Clears the flag on every path, so polling for unsolicited messages starts again.
            lock (m_bufferLock)
            {
                m_bExpectingSolicitedResp = false;
            }//the poller tests this flag and reads under the same lock.
            if (b_bytesTransferred)
                return 0;
            else
                return -1;
        }//BinaryCommandHandler

        //Human|Space separated hex command handler
        protected int CommandHandler(string strAsHex)
        {
            m_iUsbResponseTimeout = 20;

            lock (m_bufferLock)
            {
                m_bExpectingSolicitedResp = true;
            }//the poller tests this flag and reads under the same lock.

            if (m_usbMon != null)
            {
                m_usbMon.AddRawText("\r\nTx: ");
                m_usbMon.AddRawText(strAsHex);
                m_usbMon.AddRawText("\r\n");
            }

            //Convert the string into raw bytes
            //First remove spaces.
            string strNoSpaces = strAsHex.Replace(" ", "");
            // Two hex characters make one byte, once spaces are removed. With an odd count the
            // last character is dropped. Example: "01 A2 3" gives 0x01, 0xA2.
            int iNumBytes = strNoSpaces.Length / 2;
            for (int j = 0; j < iNumBytes; j++)
            {
                string str = strNoSpaces.Substring(j * 2, 2);
                // HexToInt returns a uint. The cast keeps the low 8 bits, which are all a
                // two-digit group can hold.
                outData[j] = (byte)(HexToInt(str));
            }//for

            //Transfer the data
            int iTemp = iNumBytes;
            bool b_bytesTransferred = TransmitData(ref outData, ref iTemp);
            if (!b_bytesTransferred)
            {
                iNumBytes = iTemp;

                //associate a UI printout here
                if (m_usbMon != null)
                    m_usbMon.AddRawText("Incomplete USB TX transfer");
            }
            if (m_usbMon != null)
                m_usbMon.ResetLineFormatting();

            bool unknownDataSize = true;
            bool intWaitFound = false;
            int iLen = 0;
            int k = 0;
            m_iInLen = 0;

            while (unknownDataSize && b_bytesTransferred)
            {
                do
                {
                    iTemp = 1;
                    if (b_CypressDevice)
                    {
                        b_bytesTransferred = ReceiveData(ref unsolicitedData, ref iTemp, true);
                        if (iTemp == 1 && unsolicitedData[0] != 0)
                        {
                            m_bHaveNewMessage = true;
                            if (unsolicitedData[0] == 4)
                            {
                                intWaitFound = true;
                            }
                        }
                    }
                    else
                    {
                        b_bytesTransferred = ReceiveData(ref firstByte, ref iTemp, true);
                        if (iTemp == 1)
                            m_bHaveNewMessage = true;
                    }
                    Thread.Sleep(5);
                } while (k++ < (m_iUsbResponseTimeout * 200) && !m_bHaveNewMessage);

                if (m_bHaveNewMessage)
                {
                    byte[] receivedPacket = new byte[(int)eSIZES.eXFERSIZE];

                    iTemp = (int)eSIZES.eXFERSIZE;
                    b_bytesTransferred = ReceiveData(ref receivedPacket, ref iTemp, false);
                    if (b_CypressDevice)
                    {
                        if (iTemp > 0)
                        {
                            b_bytesTransferred = true;
                            Array.Copy(receivedPacket, 0, inData, m_iInLen, iTemp);
                            m_iInLen = m_iInLen + iTemp;
                            m_bHaveNewMessage = false;
                        }
                    }
                    else
                    {
                        // On FTDI the first byte comes from the polling read and is placed before
                        // the rest of the packet.
                        b_bytesTransferred = true;
                        Array.Copy(firstByte, 0, inData, m_iInLen, 1);
                        Array.Copy(receivedPacket, 0, inData, m_iInLen + 1, iTemp);
                        m_iInLen = m_iInLen + iTemp + 1;
                        m_bHaveNewMessage = false;
                    }
                    //print only what will be transferred.
                    if (m_usbMon != null)
                    {
                        m_usbMon.AddRawText("Rx: ");

                        //prints at most 128 received bytes (further bytes are truncated)
                        if (!b_CypressDevice)
                            m_usbMon.AddRawText($"{firstByte[0]:X2} ");
                        for (int j = 0; j < iTemp && j < 128; j++)
                            m_usbMon.AddRawText($"{receivedPacket[j]:X2} ");

                        if (iTemp >= 128)
                            m_usbMon.AddRawText($"+...<additional {(iTemp - 128).ToString("D")} items skipped>");

                        m_usbMon.AddRawText("\r\n");
                    }//m_usbMon

                    if (iLen == 0 && m_iInLen > 0)
                    {

                        //find iLen if op1 received
                        int NUM_OP_BYTES_PLUS_SIZE = 1;

                        //If Op2 specified, add to iLen
                        iLen = (inData[0] & (int)eOpByteMasks.OP1_LEN_MASK);
                        // Same length rule as in BinaryCommandHandler. Example: op1 = 0x15, op2 =
                        // 0x01 gives 5 + 16 = 21 payload bytes, plus 2 op bytes, so 23.
                        if ((int)eOpByteMasks.OP1_OP2_MASK == (inData[0] & (int)eOpByteMasks.OP1_OP2_MASK))
                        {
                            //Okay, since we have yet to satisfy the amount of data needed for size, we need to check 
                            //   if m_iInLen is big enough
                            if (m_iInLen > 1)
                            {
                                //Size now in op1's lower nibble and op2's nibble                            
                                iLen += (inData[1] << 4);
                                NUM_OP_BYTES_PLUS_SIZE = 2;
                            }
                            else
                            {
                                //in here until get OP2; for debugging purposes
                                iLen = 0;
                                // iLen stays 0 so that the next pass through the loop decodes the
                                // size again, once op2 is in inData.
                                NUM_OP_BYTES_PLUS_SIZE = 0;
                            }
                        }//if OP2 present
                        iLen = iLen + NUM_OP_BYTES_PLUS_SIZE;

                    }//if size not yet added

                    //If this condition is true we got what we want (ending condition)
                    //  iLen 0 means the size is not known yet, so reading goes on.
                    if ((iLen == m_iInLen && m_iInLen != 0) || (iLen != 0 && iLen < m_iInLen))
                    {
                        unknownDataSize = false;
                    }
                }
                else
                    b_bytesTransferred = false;
            }//while size unknown and transfers succeed

            if (!b_bytesTransferred)
            {
                FlushReceiveBuffer();
            }

            //If an intWait packet was received, wait for the interrupt endpoint to clear.
            if (intWaitFound)
            {
                k = 0;
                do
                {
                    Thread.Sleep(5);

                    iTemp = 1;
                    ReceiveData(ref unsolicitedData, ref iTemp, true);

                    if (unsolicitedData[0] == 0)
                        break;

                } while (k++ < (m_iUsbResponseTimeout * 200));


                if (unsolicitedData[0] != 0)
                    b_bytesTransferred = false;
            }

            // Polling for unsolicited messages starts again only after the whole exchange,
            // including the intWait drain, is done.
            lock (m_bufferLock)
            {
                m_bExpectingSolicitedResp = false;
            }//the poller tests this flag and reads under the same lock. 
            if (b_bytesTransferred)
                return 0;
            else
                return -1;

        }//CommandHandler



        //=========================================================
        // The functions below are made with intent to call them
        //  externally; they are COM callable (see the interface
        //  definitions)
        //=========================================================
        public bool GetLastADFIntStatus()
        {
            return m_bLastADFIntStatus;
        }//GetLastADFIntStatus

        public bool GetHaveNewMessage()
        {
            return m_bHaveNewMessage;
        }//GetHaveNewMessage

        //Get friendly name to determine if we reacquired
        //  for a new USB device...
        public string GetFriendlyName()
        {
            return m_strFriendlyName;
        }//GetFriendlyName

        //Raw input buffer access, for debugging.
        public byte[] GetRawInData()
        {
            return inData;
        }//GetRawInData


        //Set VID that you want:
        public void SetExpectedVidAndPid(int iExpectedVID, int iExpectedPID)
        {
            // A PID below 0x10000 selects a Cypress VID/PID. Larger values select FTDI, and the
            // low 16 bits become a 1-based device index.
            if (iExpectedPID < 0x10000)                                     //valid PID for Cypress deivce...
            {
                if ((m_iVID != iExpectedVID) || (m_iPID != iExpectedPID))   //ignore if unchanged, otherwise force reacquire
                {
                    //Is a Cypress Device - save VID/PID
                    b_CypressDevice = true;
                    m_iVID = iExpectedVID;
                    m_iPID = iExpectedPID;

                    //Force the device to be reacquired by setting null.
                    m_Eval_ADF72xx_USBdevice = null;
                }//if change in VID/PID specified.
            }//if Cypress device specified
            else
            {
                b_CypressDevice = false;    
                // Example: passing 0x10002 selects the second FTDI device found.
                m_deviceId = iExpectedPID & 0xFFFF; //use iExpectedPID as a device index
            }//is an ftdi device index.
        }//SetExpectedVidAndPid

        //Set Output and Input endpoints:
        //  IN endpoint addresses get the direction bit set.
        public void SetEndPoints(int outAddr, int inAddr, int interruptAddr)
        {
            if (b_CypressDevice)
            {
                //OUT endpoint
                m_coutEndPointAddr = (byte)outAddr;

                //IN endpoint 
                m_cinEndPointAddr = (byte)(0x80 | inAddr);

                //INterrupt message
                m_cinterruptEndPointAddr = (byte)(0x80 | interruptAddr);
            }
        }//SetEndPoints


        //Unsol msg msg receiver accessors
        public void OnSignalUnsolicitedMessage(SignalUnsolicitedMessage clientMethod)
        {
            this.SignalUnsolicitedMessageCallback = clientMethod;
        }//OnSignalUnsolicitedMessage
        public void UnregSignalUnsolicitedMessage()
        {
            SignalUnsolicitedMessageCallback = null;
        }//UnregSignalUnsolicitedMessage

        public int PrepareDevice(bool bFlushBuffer)
        {
            if (b_CypressDevice)
            {
                //After Reset_Device, list the devices again
                if (m_usbDevices == null)
                    m_usbDevices = new USBDeviceList(CyConst.DEVICES_CYUSB, m_evHandler);

                //Try to find the device, if not found, there is no device to close
                if (m_usbDevices.Count == 0)
                {
                    return -1;              //No cypress device with VID:PID specified
                }//if no devices

                m_Eval_ADF72xx_USBdevice = m_usbDevices[m_iVID, m_iPID] as CyUSBDevice;
                if (m_Eval_ADF72xx_USBdevice == null)
                {
                    //device not found.
                    return -2;                  //no device at VID/PID specified
                }//no device found, don't try to do the rest...

                //- Acquire the Endpoints (by number) -------
                m_outEndPoint = (m_Eval_ADF72xx_USBdevice.EndPointOf(m_coutEndPointAddr) as CyBulkEndPoint);
                if (m_outEndPoint == null)
                {
                    return -3;                  //couldn't get out endpoint
                }//if Out endpoint not found.

                m_inEndPoint = (m_Eval_ADF72xx_USBdevice.EndPointOf(m_cinEndPointAddr) as CyBulkEndPoint);
                if (m_inEndPoint == null)
                {
                    return -4;                  //couldn't get in endpoint
                }
                    
                // The interrupt channel is fetched as a bulk endpoint. If the cast fails, setup
                // stops with -5.
                m_interruptEndPoint = (m_Eval_ADF72xx_USBdevice.EndPointOf(m_cinterruptEndPointAddr) as CyBulkEndPoint);
                if (m_interruptEndPoint == null)
                {
                    return -5;                  //couldn't get interrupt endpoint
                }//if interrupt endpoint not found

                m_strFriendlyName = m_Eval_ADF72xx_USBdevice.FriendlyName;

                // Cypress timeouts: OUT 1000, IN 2000, interrupt 2. StartUnsolicitedMessageThread
                // later sets the interrupt timeout to 0.
                SetUsbTimeouts(1000, 2000, 2);
            }
            else
            {
                //ftdi initialization sequence
                m_Eval_ADuCRFxx_USBdevice = new FTDI();

                ftStatus = m_Eval_ADuCRFxx_USBdevice.GetNumberOfDevices(ref ftdiDeviceCount);
                ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[ftdiDeviceCount];
                if (ftStatus != FTDI.FT_STATUS.FT_OK || (ftdiDeviceCount == 0))
                {
                    return -1;              //No FT devices
                }

                ftStatus = m_Eval_ADuCRFxx_USBdevice.GetDeviceList(ftdiDeviceList);
                if (ftStatus == FTDI.FT_STATUS.FT_OK)
                {
                    usedDeviceId = 0;
                    int accessedDeviceId = 0;
                    // The index counts from 1. If it is 0 or larger than the device count, the
                    // loop runs to the end and the -2 below is returned.
                    for (; usedDeviceId < ftdiDeviceCount; usedDeviceId++)
                    {
                        accessedDeviceId++;
                        if (accessedDeviceId == m_deviceId)
                        {
                            break;
                        }//if found the one we're looking for
                    }//for number of devices attached
                }//if no error getting device list
                else
                {
                    return -2;              //Couldn't list devices
                }

                // The loop reaches the count only when no index matched.
                if (usedDeviceId == ftdiDeviceCount)
                {
                    return -2;              //couldn't find device with specified index
                }//if couldn't find desired device

                ftStatus = m_Eval_ADuCRFxx_USBdevice.OpenBySerialNumber(ftdiDeviceList[usedDeviceId].SerialNumber);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return -6;              //couldn't open device.
                }

                //19200 baud, 8 data bits, no parity, 1 stop bit, no flow control
                ftStatus = m_Eval_ADuCRFxx_USBdevice.SetBaudRate(19200);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return -6;              //couldn't open device.
                }
                ftStatus = m_Eval_ADuCRFxx_USBdevice.SetDataCharacteristics(8, 0, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return -6;              //couldn't open device.
                }
                ftStatus = m_Eval_ADuCRFxx_USBdevice.SetFlowControl(0, 0, 0);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return -6;              //couldn't open device.
                }
                ftStatus = m_Eval_ADuCRFxx_USBdevice.SetTimeouts(2, 1000);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    return -6;              //couldn't open device.
                }

                m_strFriendlyName = "";
            }

            //Common to both ftdi and cypress
            {//unsolicited msg test    
                //Startup thread for unsolicited messages - this is
                //  our attempt to determine if a device is "in"
                //  after a USB OnInit. All subsequent communication
                //  should then occur in the solicited device context.
                StartUnsolicitedMessageThread();
            }

            // The flush comes after the thread starts. It reads only the bulk endpoint, so an
            // interrupt byte already seen is kept.
            if (bFlushBuffer)
            {
                FlushReceiveBuffer();
            }
            //
            return 0;
        }//PrepareDevice

        //Set USB timeouts
        public void SetUsbTimeouts(uint iOutTimeout, uint iInTimeout, uint iInterruptTimeout)
        {
            if (b_CypressDevice)
            {
                m_outEndPoint.TimeOut = iOutTimeout;
                m_inEndPoint.TimeOut = iInTimeout;
                m_interruptEndPoint.TimeOut = iInterruptTimeout;
            }//Cypress
            
        }//SetUsbTimeouts

        //RemoveDevAttribs
        protected void RemoveEval_ADF72xx_Device()
        {
            if (b_CypressDevice)
            {
                // Only the device reference is cleared. The endpoints stay set until PrepareDevice
                // replaces them.
                m_Eval_ADF72xx_USBdevice = null;
                //no need to null other things - visible to the outside world is the same.
            }
            else
            {
                m_Eval_ADuCRFxx_USBdevice = null;
            }
            m_strFriendlyName = "";             //no longer valid

        }//RemoveEval_ADF72xx_Device

        //Launch USB Monitor
        public void LaunchUsbMonitor()
        {
            //if launched, deallocate and reallocate to go to foreground
            if (m_usbMon != null)
            {
                m_usbMon.Dispose();
                m_usbMon = null;
            }//if isn't empty
            // A fresh monitor window is made each time, which brings it to the front.
            m_usbMon = new UsbMonitor();
            m_usbMon.Show();
        }//LaunchUsbMonitor

        //Close USB Monitor
        public void StopUsbMonitor()
        {
            if (m_usbMon != null)
            {
                m_usbMon.Dispose();

                m_usbMon = null;
            }//if it's not closed already
        }//StopUsbMonitor


        public int SendHumanCommand(string InputTxHumanString, ref string OutputHumanString)
        {
            // Sending is refused while an unsolicited message is waiting. The message has to be
            // read first, or its bytes would mix with the reply.
            if (m_bHaveNewMessage)
            {
                // The returned value is -1, the same as a transfer failure, so the caller has to
                // check GetHaveNewMessage to tell them apart.
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            int iRet = 0;
            m_strTxHumanString = InputTxHumanString;
            iRet = CommandHandler(m_strTxHumanString);

            if (iRet == 0)
            {
                OutputHumanString = "";
                // The reply is written as upper-case hex pairs, each followed by a space, for
                // example "21 0A ".
                for (int i = 0; i < m_iInLen; i++)
                {
                    OutputHumanString = OutputHumanString + $"{inData[i]:X2} ";
                }//for input buffer length
            }//no error
            //else, OutputHumanString remains unchanged.
            return iRet;
        }//SendHumanCommand

        public int SendBinaryCommand(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength)
        {
            if (m_bHaveNewMessage)
            {
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            int iRet = 0;
            // InputTxData is copied whole, not just iOutLength bytes, so it must fit in the
            // 512-byte buffer.
            InputTxData.CopyTo(outData, 0);
            iRet = BinaryCommandHandler(iOutLength);

            if (iRet == 0)
            {
                iRxLength = m_iInLen;
                // The whole 512-byte inData is copied, so OutputRxData needs at least that size.
                // iRxLength gives the valid part.
                inData.CopyTo(OutputRxData, 0);
            }
            return iRet;
        }//SendBinaryCommand

        public int SPIWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength)
        {
            return SPIWrite(InputTxData, iOutLength, ref OutputRxData, ref iRxLength, false);
        }//SPIWrite

        public int SPIWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst)
        {
            byte opCmd = (0);
            byte op2 = (0);
            int off = 1;

            if (m_bHaveNewMessage)
            {
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            //opByte 
            if (bSendNOPFirst)
                opCmd |= (byte)(eOpByteMasks.OP1_NOP_MASK);
            // SPI write uses the op1 command bits 00. The low nibble holds the length. Above 15
            // the OP2 bit is set and op2 holds the upper bits, for example 20 gives op1 0x14 and
            // op2 0x01.
            opCmd |= (byte)(iOutLength & (int)(eOpByteMasks.OP1_LEN_MASK));

            if (iOutLength > (int)eOpByteMasks.OP1_LEN_MASK)
            {
                opCmd |= (byte)(eOpByteMasks.OP1_OP2_MASK);
                op2 = (byte)(iOutLength >> 4);

                outData[1] = op2;
                off = 2;
            }//if op2 present

            outData[0] = opCmd;
            // The payload starts after op1, or after op2 when a length byte is present.
            // InputTxData must fit in outData from that offset.
            InputTxData.CopyTo(outData, off);

            // The transfer length adds the op bytes. Example: 20 payload bytes plus 2 op bytes is
            // 22.
            int iRet = BinaryCommandHandler(iOutLength + off);
            if (iRet == 0)
            {
                if (m_iInLen > 0)
                {
                    off = 1;

                    // Bit 7 of the first reply byte shows whether INTADF was asserted when the
                    // reply was sent.
                    m_bLastADFIntStatus = ((inData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));

                    iRxLength = (inData[0] & (int)(eOpByteMasks.OP1_LEN_MASK));
                    if ((inData[0] & (int)(eOpByteMasks.OP1_OP2_MASK)) == (int)(eOpByteMasks.OP1_OP2_MASK))
                    {
                        iRxLength = iRxLength + (inData[1] << 4);
                        off = 2;
                    }
                    OutputRxData = new byte[iRxLength];
                    for (int i = 0; i < iRxLength; i++)
                    {
                        // Reply payload starts after op1, or after op2 when OP2 is set. The
                        // decoded length can go past the bytes actually received.
                        OutputRxData[i] = inData[i + off];
                    }//for no of return bytes
                }
                else
                {
                    iRxLength = 0;
                }
            }
            //else, other output fields are on the calling function's responsibility
            return iRet;
        }//SPIWrite
        public int SPIRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength)
        {
            return SPIRead(InputTxData, iOutLength, iReadLength, ref OutputRxData, ref iRxLength, false);
        }//SPIRead (Simple version, see below full version
        public int SPIRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst)
        {
            byte opCmd = (byte)(eOpByteMasks.OP1_SPIREAD_VAL);
            byte op2 = (0);
            int off = 1;

            if (m_bHaveNewMessage)
            {
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            //opByte
            //  iReadLength is added to the outLength request in this fn.       
            iOutLength++;

            if (bSendNOPFirst)
                opCmd |= (byte)(eOpByteMasks.OP1_NOP_MASK);
            opCmd |= (byte)(iOutLength & (int)(eOpByteMasks.OP1_LEN_MASK));

            if (iOutLength > (int)eOpByteMasks.OP1_LEN_MASK)
            {
                opCmd |= (byte)(eOpByteMasks.OP1_OP2_MASK);
                op2 = (byte)(iOutLength >> 4);

                outData[1] = op2;
                off = 2;
            }//if op2 present

            outData[0] = opCmd;
            // The read-length byte comes right after the op bytes, before the command payload.
            outData[off] = (byte)iReadLength;
            InputTxData.CopyTo(outData, off + 1);

            // Total sent is the op bytes plus the payload plus the read-length byte. iOutLength
            // was already raised by one to cover that last byte.
            int iRet = BinaryCommandHandler(iOutLength + off);
            if (iRet == 0)
            {
                if (m_iInLen > 0)
                {
                    off = 1;

                    m_bLastADFIntStatus = ((inData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));

                    iRxLength = (inData[0] & (int)(eOpByteMasks.OP1_LEN_MASK));
                    if ((inData[0] & (int)(eOpByteMasks.OP1_OP2_MASK)) == (int)(eOpByteMasks.OP1_OP2_MASK))
                    {
                        iRxLength = iRxLength + (inData[1] << 4);
                        off = 2;
                    }
                    OutputRxData = new byte[iRxLength];
                    for (int i = 0; i < iRxLength; i++)
                    {
                        OutputRxData[i] = inData[i + off];
                    }//for no of return bytes
                }
                else
                {
                    iRxLength = 0;
                }
            }
            //else, other output fields are on the calling function's responsibility
            return iRet;
        }//SPIRead


        public int RCWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength)
        {
            return RCWrite(InputTxData, iOutLength, ref OutputRxData, ref iRxLength, false);
        }//RCWrite
        public int RCWrite(byte[] InputTxData, int iOutLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst)
        {
            byte opCmd = (byte)(eOpByteMasks.OP1_RCWRITE_VAL);
            byte op2 = (0);
            int off = 1;

            if (m_bHaveNewMessage)
            {
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            //opByte
            if (bSendNOPFirst)
                opCmd |= (byte)(eOpByteMasks.OP1_NOP_MASK);
            opCmd |= (byte)(iOutLength & (int)(eOpByteMasks.OP1_LEN_MASK));

            if (iOutLength > (int)eOpByteMasks.OP1_LEN_MASK)
            {
                opCmd |= (byte)(eOpByteMasks.OP1_OP2_MASK);
                op2 = (byte)(iOutLength >> 4);

                outData[1] = op2;
                off = 2;
            }//if op2 present

            outData[0] = opCmd;
            InputTxData.CopyTo(outData, off);

            int iRet = BinaryCommandHandler(iOutLength + off);
            if (iRet == 0)
            {
                if (m_iInLen > 0)
                {
                    off = 1;

                    m_bLastADFIntStatus = ((inData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));

                    iRxLength = (inData[0] & (int)(eOpByteMasks.OP1_LEN_MASK));
                    if ((inData[0] & (int)(eOpByteMasks.OP1_OP2_MASK)) == (int)(eOpByteMasks.OP1_OP2_MASK))
                    {
                        iRxLength = iRxLength + (inData[1] << 4);
                        off = 2;
                    }
                    OutputRxData = new byte[iRxLength];
                    for (int i = 0; i < iRxLength; i++)
                    {
                        OutputRxData[i] = inData[i + off];
                    }//for no of return bytes
                }
                else
                {
                    iRxLength = 0;
                }
            }
            //else, other output fields are on the calling function's responsibility
            return iRet;
        }//RCWrite
        public int RCRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength)
        {
            return RCRead(InputTxData, iOutLength, iReadLength, ref OutputRxData, ref iRxLength, false);
        }//RCRead (Simple version, see below full version)
        public int RCRead(byte[] InputTxData, int iOutLength, int iReadLength, ref byte[] OutputRxData, ref int iRxLength, bool bSendNOPFirst)
        {
            // RC read uses command bits 0x60, the SPI read and RC write bits combined.
            byte opCmd = (byte)(eOpByteMasks.OP1_RCREAD_VAL);
            byte op2 = (0);
            int off = 1;

            if (m_bHaveNewMessage)
            {
                return -1;              //Fail - unexpected new message.
            }//if have new message already

            //opByte
            //  iReadLength is added to the outLength request in this fn.
            iOutLength++;

            if (bSendNOPFirst)
                opCmd |= (byte)(eOpByteMasks.OP1_NOP_MASK);
            opCmd |= (byte)(iOutLength & (int)(eOpByteMasks.OP1_LEN_MASK));

            if (iOutLength > (int)eOpByteMasks.OP1_LEN_MASK)
            {
                opCmd |= (byte)(eOpByteMasks.OP1_OP2_MASK);
                op2 = (byte)(iOutLength >> 4);

                outData[1] = op2;
                off = 2;
            }//if op2 present

            outData[0] = opCmd;
            outData[off] = (byte)iReadLength;
            InputTxData.CopyTo(outData, off + 1);

            int iRet = BinaryCommandHandler(iOutLength + off);
            if (iRet == 0)
            {
                if (m_iInLen > 0)
                {
                    off = 1;

                    m_bLastADFIntStatus = ((inData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));

                    iRxLength = (inData[0] & (int)(eOpByteMasks.OP1_LEN_MASK));
                    if ((inData[0] & (int)(eOpByteMasks.OP1_OP2_MASK)) == (int)(eOpByteMasks.OP1_OP2_MASK))
                    {
                        iRxLength = iRxLength + (inData[1] << 4);
                        off = 2;
                    }
                    OutputRxData = new byte[iRxLength];
                    for (int i = 0; i < iRxLength; i++)
                    {
                        OutputRxData[i] = inData[i + off];
                    }//for no of return bytes
                }
                else
                {
                    iRxLength = 0;
                }
            }
            //else, other output fields are on the calling function's responsibility
            return iRet;
        }//RCRead

        //The "SendFirmwareCmd should return 0 and set output buffers 0 length for the normal case, any other
        //  WILL be an error. This is intended to allow forcing of unsolicited msgs and maintenance by clients, and
        //  would be able to report the protocol back easily enough downwards.
        public int SendFirmwareCmd(eFIRMWARECMDS cmd, byte param, ref byte[] OutputRxData, ref int iRxLength)
        {
            byte[] SF_Cmd = new byte[2];
            SF_Cmd[0] = (byte)(cmd);
            SF_Cmd[1] = param;

            //Send as an SPI read operation with zero read length.
            return SPIRead(SF_Cmd, 2, 0, ref OutputRxData, ref iRxLength);
        }//SendFirmwareCmd
        public int SendFirmwareCmd(byte cmd, byte param, ref byte[] OutputRxData, ref int iRxLength)
        {
            return SendFirmwareCmd((eFIRMWARECMDS)(cmd), param, ref OutputRxData, ref iRxLength);
        }//SendFirmwareCmd
        public int SendFirmwareCmd(eFIRMWARECMDS cmd, ref byte[] OutputRxData, ref int iRxLength)
        {
            byte[] SF_Cmd = new byte[1];
            SF_Cmd[0] = (byte)(cmd);

            //Send as an SPI read operation with zero read length.
            return SPIRead(SF_Cmd, 1, 0, ref OutputRxData, ref iRxLength);

        }//SendFirmwareCmd
        public int SendFirmwareCmd(byte cmd, ref byte[] OutputRxData, ref int iRxLength)
        {
            return SendFirmwareCmd((eFIRMWARECMDS)(cmd), ref OutputRxData, ref iRxLength);
        }//SendFirmwareCmd

        //Logger - populate the fields being returned with the information from the
        //Unsolicted endpoint
        //=====================================================
        //May err if called when SendBinryCommand or SendHumanCommand have
        //  sent a new message first... A sync error is guaranteed to occur
        //  so the user should first handshake. And will err if messages not present.
        public int ReadHumanUnsolicited(ref string OutputHumanString)
        {
            int iRet = 0;

            // Works only after the poller or a handler has flagged a message. The flag is cleared
            // after the read.
            if (m_bHaveNewMessage == false)
            {
                return -1;  //Doesn't have a message. Can't do this command
            }//if have new message already

            //Receipt - read the data out
            int iTemp = (int)eSIZES.eXFERSIZE;
            bool b_bytesTransferred;

            if (b_CypressDevice)
            {
                b_bytesTransferred = ReceiveData(ref unsolicitedData, ref iTemp, false);
            }
            else
            {
                // On FTDI the polling thread has already used up the first byte of the packet, so
                // it is put back in front and counted in iTemp.
                b_bytesTransferred = true;
                byte[] receivedPacket = new byte[(int)eSIZES.eXFERSIZE];
                ReceiveData(ref receivedPacket, ref iTemp, false);

                Array.Copy(firstByte, 0, unsolicitedData, 0, 1);
                Array.Copy(receivedPacket, 0, unsolicitedData, 1, iTemp);
                iTemp++;
            }
            //normal case (something was transferred), 
            if (b_bytesTransferred)
            {
                // On a failed Cypress read, m_iUnsolInLen keeps its old value, and the output
                // repeats the earlier message's length.
                m_iUnsolInLen = iTemp;
            }//bytes were transferred
            if (iTemp > 0)
            {
                m_bLastADFIntStatus = ((unsolicitedData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));
            }

            if (m_usbMon != null)
            {
                if (iTemp > 0)
                    m_usbMon.AddRawText("Unsol Rx data: ");

                for (int j = 0; j < iTemp && j < 128; j++)
                    m_usbMon.AddRawText($"{unsolicitedData[j]:X2} ");

                if (iTemp >= 128)
                    m_usbMon.AddRawText("+...<additional " + (iTemp - 128).ToString("D") + " items skipped>");

                m_usbMon.AddRawText("\r\n");
            }//m_usbMon

            // Clearing the flag lets the polling thread look for the next message.
            m_bHaveNewMessage = false;

            //Okay, we're expected a human string, so let's output it.
            OutputHumanString = "";
            for (int i = 0; i < m_iUnsolInLen; i++)
            {
                OutputHumanString = OutputHumanString + $"{unsolicitedData[i]:X2} ";
            }//for input buffer length
            //end copy unsolicitedData to OutputHumanString

            //Else ... cannot do any parsing - the data could be part of a prior message or it could be
            //   an event. Following the through-the-firmware communication (which too, could be an event happening
            //  at the same time as the Binary Command) is the only way to ensure that message ordering coherence
            //  is maintained.
            return iRet;
        }//ReadHumanUnsolicited

        //ReadBinaryUnsolicited
        public int ReadBinaryUnsolicited(ref byte[] OutputRxData, ref int iRxLength)
        {
            int iRet = 0;

            if (m_bHaveNewMessage == false)
            {
                return -1;  //Fail -  Doesn't have a message. Can't do this command
            }//if have new message already

            int iTemp = (int)eSIZES.eXFERSIZE;
            bool b_bytesTransferred;

            if (b_CypressDevice)
            {
                b_bytesTransferred = ReceiveData(ref unsolicitedData, ref iTemp, false);
            }
            else
            {
                // On FTDI the polling thread has already read the first byte, so it is added in
                // front here and iTemp is raised by one.
                b_bytesTransferred = true;
                byte[] receivedPacket = new byte[(int)eSIZES.eXFERSIZE];
                ReceiveData(ref receivedPacket, ref iTemp, false);

                Array.Copy(firstByte, 0, unsolicitedData, 0, 1);
                Array.Copy(receivedPacket, 0, unsolicitedData, 1, iTemp);
                iTemp++;
            }
            //normal case (something was transferred), 
            if (b_bytesTransferred)
            {
                // Keeps the previous length when the Cypress read fails.
                m_iUnsolInLen = iTemp;
            }//bytes were transferred
            if (iTemp > 0)
            {
                m_bLastADFIntStatus = ((unsolicitedData[0] & (int)eOpByteMasks.OP1_INTADF_ASSERTED_VAL) == (int)(eOpByteMasks.OP1_INTADF_ASSERTED_VAL));
            }

            if (m_usbMon != null)
            {
                if (iTemp > 0)
                    m_usbMon.AddRawText("Unsol Rx data: ");

                for (int j = 0; j < iTemp && j < 128; j++)
                    m_usbMon.AddRawText($"{unsolicitedData[j]:X2} ");

                if (iTemp >= 128)
                    m_usbMon.AddRawText("+...<additional " + (iTemp - 128).ToString("D") + " items skipped>");

                m_usbMon.AddRawText("\r\n");
            }//m_usbMon

            m_bHaveNewMessage = false;

            //populate output regardless...
            iRxLength = m_iUnsolInLen;
            // The whole 512-byte buffer is copied, so OutputRxData must be at least that long.
            // iRxLength gives the valid part.
            unsolicitedData.CopyTo(OutputRxData, 0);

            return iRet;
        }//ReadBinaryUnsolicited

    }//class Eval_ADF72xx_USB_Object
}//namespace
