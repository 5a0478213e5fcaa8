/*
 * Drives a firmware update through an ISO-TP link using diagnostic-service style requests. Each
 * expected positive reply starts with the request's first byte plus 0x40: 0x10 to 0x50, 0x34 to
 * 0x74, 0x31 to 0x71, 0x36 to 0x76, 0x37 to 0x77 and 0x11 to 0x51. UpdateProcess loops over
 * UpdateState, but here the order is handshake, handshake2, eraseFlash, start, transData, verify,
 * reset, end. Handshake2 prepares the frames with ConvertDataToFrame, which also sets
 * dataLengthToTrans and the CRC read by the erase, start and verify requests. Every request after
 * handshake2 goes through isotp.Send and is answered via IsoTpRecProcess.
 */
using CanTest.CanDriver;
using CircularBuffer;
using IsoTpLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CanTest.UpdateProtocol
{
    /// <summary>
    /// A3 升级协议类
    /// </summary>
    public class CanA3 : CanUpdateBase
    {
        #region Public API
        #region Public properties
        /// <summary>
        /// Padded image length, set by ConvertDataToFrame and sent as the length field in the erase
        /// and start requests; it stays 0 until Handshake2 succeeds.
        /// </summary>
        public int dataLengthToTrans { get; set; }
        /// <summary>
        /// 升级数据的校验码
        /// </summary>
        public uint CRC32Value { get => crc32Value; }
        public CanUpdateCMD HandshakeCMD { get => handshakeCMD; }
        public UpdateState UpdateState { get => updateState; }
        #endregion
        public CanA3()

        {
            // The handshake frame uses its own fixed id rather than the transmit id. CanA3Init
            // then binds the link and the filter, so MainWindow.canHelper must exist before this
            // object is built.
            handshakeCMD.Data = new byte[8] { 0x02, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff,0xff };
            handshakeCMD.CanId = 0x405;
            handshakeCMD.IsExtend = false;
            CanTxID = 1638;
            IsCanTxExtern = false;
            CanRxID = 1639;
            IsCanRxExtern = false;
            CanA3Init(CanTxID, IsCanTxExtern, CanRxID, IsCanRxExtern);
        }
       
        public void CanA3Init(uint canTxId, bool isCanTxExtend, uint canRxId, bool isCanRxExtend, bool isFilterEnable = false)
        {
            //Parameters
            CanTxID = canTxId;
            IsCanTxExtern = isCanTxExtend;
            CanRxID = canRxId;
            IsCanRxExtern = isCanRxExtend;
            // Short ISO-TP frames are padded with 0x55, the same filler Handshake2 uses in its
            // hand-built frame.
            isotp.isFramePadEnable = true;
            isotp.SendPadByte = 0x55;
            //Filter
            if (isFilterEnable == true)
            {
                MainWindow.canHelper.CanDeviceSetFilter(canRxId, isCanRxExtend);
            }
            else
            {
                MainWindow.canHelper.CanDeviceDisableFilter();
            }
            //ISOTP config
            isotp.InitLink(CanTxID, sendBuf, (UInt16)sendBuf.Length, recvBuf, (UInt16)recvBuf.Length);
            isotp.SendCan =
                    delegate (uint id, bool isExtend, byte[] data)
                    {
                        MainWindow.canHelper.CanSendData(id, isExtend, data);
                        return true;
                    };
        }
        /// <summary>
        /// Waits up to msCount ms for one complete ISO-TP message from the device. Each pass takes
        /// at most one frame off the shared receive buffer: frames with another id or frame format
        /// are discarded, and matching ones go into the link. Once Receive reports a full message,
        /// a copy of exactly rcvLen bytes is returned. Every pass then waits 1 ms and polls the
        /// link so it can progress while waiting. Returns null on timeout or when no receive buffer
        /// exists.
        /// </summary>
        private byte[] IsoTpRecProcess(int msCount)
        {
            byte[] rsCode = null;
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.ElapsedMilliseconds < msCount)
            {
                if (MainWindow.canHelper.CanMsgFrameRxBuffer == null)
                    return null;
                if (MainWindow.canHelper.CanMsgFrameRxBuffer.IsEmpty == false)
                {
                    CanMsgFrame frame = MainWindow.canHelper.CanMsgFrameRxBuffer.Front();
                    MainWindow.canHelper.CanMsgFrameRxBuffer.PopFront();


                    if (frame != null && frame.id == CanRxID && frame.IsExtend == IsCanRxExtern)
                    {
                        isotp.OnCanMessage(frame.data, frame.dlc);
                        ushort rcvLen = 0;
                        byte[] rxBuffer = new byte[recvBuf.Length];
                        if (isotp.Receive(rxBuffer, (ushort)recvBuf.Length, ref rcvLen) == 0 && rcvLen > 0)
                        {
                            //接收到数据
                            byte[] frameData = new byte[rcvLen];
                            Array.Copy(rxBuffer, frameData, rcvLen);
                            return frameData;
                        }
                    }
                }
                WaitForMs(1);
                isotp.Poll();
            }
            timer.Reset();
            timer.Stop();
            return rsCode;
        }

        /// <summary>
        /// Each 64-byte block of the padded image becomes a 66-byte transfer message: 0x36, a block
        /// counter, then the 64 bytes. The counter is i % 0xff, so it runs 0 to 254 and wraps to 0
        /// at block 255 (block 256 gives 1). TransData expects the same counter echoed after 0x76.
        /// Empty input returns an empty list and leaves dataLengthToTrans and the CRC unchanged.
        /// </summary>
        private List<byte[]> ConvertDataToFrame(byte[] data)
        {
            List<byte[]> list = new List<byte[]>();
            if (data.Length != 0)
            {
                //待传输数据
                byte[] dataToTrans = PadDataToFixedLength(data, 0x40);
                // Stored for the erase and start requests, which announce the padded length rather
                // than the file length.
                dataLengthToTrans = dataToTrans.Length;
                //计算校验码
                crc32Value = GetCRC32Value(dataToTrans, 0x00, (uint)dataToTrans.Length, 0x00);
                //构成数据帧
                int frameCountBig = dataToTrans.Length / 0x40;
                for (int i = 0; i < frameCountBig; i++)
                {
                    byte[] frame = new byte[66];
                    frame[0] = 0x36;                    
                    frame[1] = (byte)(i % 0xff);
                    Array.Copy(dataToTrans, i * 0x40, frame, 0x2, 0x40);
                    list.Add(frame);                    
                }
            }
            return list;
        }
        /// <summary>
        /// Setting end lets UpdateProcess clean up and leave on its next pass.
        /// </summary>
        private void UpdateError()
        {
            //升级结束
            updateState = UpdateState.end;
            //接除CAN过滤器
            MainWindow.canHelper.CanDeviceDisableFilter();
            MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateError");
        }

        /// <summary>
        /// Sends the handshake frame once, without waiting for any reply, and moves to handshake2.
        /// It has no exception handling, so an exception from the send propagates out of
        /// UpdateProcess.
        /// </summary>
        private void Handshake()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            MainWindow.canHelper.CanSendDataWithRxBufferClear(HandshakeCMD.CanId, HandshakeCMD.IsExtend, HandshakeCMD.Data);
            MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateHandshake");
            updateState = UpdateState.handshake2;
        }
        /// <summary>
        /// Bypasses the link and sends a raw single frame: byte 0 is the ISO-TP length (2),
        /// followed by the request 0x10 0x02 and 0x55 filler. The whole 8-byte reply must match cRS
        /// within 50 ms; on timeout the state stays at handshake2 and the request repeats. On
        /// success the frames are built now, because EraseFlash reads dataLengthToTrans straight
        /// after.
        /// </summary>
        private void Handshake2()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            byte[] cCMD = new byte[8] { 0x02, 0x10, 0x02, 0x55, 0x55, 0x55, 0x55, 0x55 };
            byte[] cRS = new byte[8] { 0x06,0x50,0x02, 0x00, 0x32, 0x01, 0xf4, 0xaa };
            try
            {
                MainWindow.canHelper.CanSendDataWithRxBufferClear(CanTxID, IsCanTxExtern, cCMD);
                if (WaitForRes(CanRxID, IsCanRxExtern, cRS, 50))
                {
                    updateState = UpdateState.eraseFlash;
                    dataToFrame = ConvertDataToFrame(Data);
                    MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateErase");
                }
            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Sends an 11-byte request: 0x34, 0x00, 0x44, then the start address and the padded
        /// length, each as 4 big-endian bytes. The reply must be exactly 74 20 00 42; a different
        /// reply, a wrong length or a timeout ends the update.
        /// </summary>
        private void Start()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            try
            {
                byte[] cCMD =  new byte[11];                             
                    byte[] cRS = new byte[] { 0x74,0x20,0x00, 0x42 };
                    cCMD[0] = 0x34;
                    cCMD[1] = 0x00;
                    cCMD[2] = 0x44;
                    cCMD[3] = (byte)((DataStartAddr >> 0x18) & 0xff);
                    cCMD[4] = (byte)((DataStartAddr >> 0x10) & 0xff);
                    cCMD[5] = (byte)((DataStartAddr >> 0x08) & 0xff);
                    cCMD[6] = (byte)((DataStartAddr >> 0x00) & 0xff);
                    cCMD[7] = (byte)((dataLengthToTrans >> 0x18) & 0xff);
                    cCMD[8] = (byte)((dataLengthToTrans >> 0x10) & 0xff);
                    cCMD[9] = (byte)((dataLengthToTrans >> 0x08) & 0xff);
                    cCMD[10]= (byte)((dataLengthToTrans >> 0x00) & 0xff);

                isotp.Send(cCMD, (UInt16)cCMD.Length);
                byte[] recvData = IsoTpRecProcess(msTimeOutCount);
                if (recvData != null && recvData.Length == cRS.Length)
                {
                    if (recvData.SequenceEqual(cRS))
                    {
                        updateState = UpdateState.transData;
                        MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateTransData");
                    }
                    else
                    {
                        UpdateError();
                    }
                
                    
                }
                else
                {
                    UpdateError();
                }
            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Sends 31 01 DF FF, then 0x44, the 4-byte address, the 4-byte padded length and a
        /// trailing 0xFF, 14 bytes in all. The reply must be exactly 71 01 DF FF. Success leads to
        /// start, so in this protocol erase comes before the download request.
        /// </summary>
        private void EraseFlash()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            try
            {
                byte[] cCMD = new byte[14];
                byte[] cRS = new byte[] { 0x71 ,0x01,0xdf, 0xff};

                cCMD[0] = 0x31;
                cCMD[1] = 0x01;
                cCMD[2] = 0xdf;
                cCMD[3] = 0xff;
                cCMD[4] = 0x44;
                cCMD[5] = (byte)((DataStartAddr >> 0x18) & 0xff);
                cCMD[6] = (byte)((DataStartAddr >> 0x10) & 0xff);
                cCMD[7] = (byte)((DataStartAddr >> 0x08) & 0xff);
                cCMD[8] = (byte)((DataStartAddr >> 0x00) & 0xff);
                cCMD[9] = (byte)((dataLengthToTrans >> 0x18) & 0xff);
                cCMD[10] = (byte)((dataLengthToTrans >> 0x10) & 0xff);
                cCMD[11] = (byte)((dataLengthToTrans >> 0x08) & 0xff);
                cCMD[12] = (byte)((dataLengthToTrans >> 0x00) & 0xff);
                cCMD[13] = 0xff;

                isotp.Send(cCMD, (UInt16)cCMD.Length);
                byte[] recvData = IsoTpRecProcess(msTimeOutCount);
                if (recvData != null && recvData.Length == cRS.Length)
                {
                    if (recvData.SequenceEqual(cRS))
                    {
                        updateState = UpdateState.start;
                        MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateStart");
                    }
                    else
                    {
                        UpdateError();
                    }

                }
                else
                {
                    UpdateError();
                }
            }
            catch
            {
                UpdateError();
            }           
        }
        /// <summary>
        /// Sends the messages built in Handshake2 rather than a fresh conversion, so a change to
        /// Data after that step is not sent. After each message the reply must be exactly 0x76
        /// followed by the same counter as byte 1 of the message; any mismatch or timeout ends the
        /// update. There is no pause between messages beyond the waiting inside IsoTpRecProcess; 3
        /// of 12 messages gives progress 0.25.
        /// </summary>
        private void TransData()
        {
            if (Data != null)
            {
                MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
                byte[] cCMD = new byte[2] { 0x76,0x00 };
                try
                {
                    for (int i = 0; i < dataToFrame.Count; i++)
                    {
                        isotp.Send(dataToFrame[i], (UInt16)dataToFrame[i].Length);
                        // cCMD holds the expected reply here, and its counter uses the same i %
                        // 0xff as ConvertDataToFrame, so message 255 expects 76 00.
                        cCMD[1]= (byte)(i % 0xff);
                        byte[] recvData = IsoTpRecProcess(msTimeOutCount);
                        if (recvData != null && recvData.Length == cCMD.Length)
                        {
                            if (recvData.SequenceEqual(cCMD))
                            {
                                MainWindow.dataModels.UpdatePercentageValue = (double)(i + 1) / dataToFrame.Count;
                            }
                            else
                            {
                                UpdateError();
                                return;
                            }


                        }
                        else
                        {
                            UpdateError();
                            return;
                        }
                    }
                    updateState = UpdateState.verify;
                    MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateVerify");
                }
                catch
                {
                    UpdateError();
                }
            }
            else//数据有问题
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Two exchanges: 0x37 must be answered by 0x77, then 31 01 DF FE plus the CRC big-endian
        /// (0x12345678 becomes 12 34 56 78) must be answered by 71 01 DF FE. A timeout gives null,
        /// on which SequenceEqual throws, so the catch ends the update.
        /// </summary>
        private void Verify()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            try
            {
                byte[] cCMD = new byte[] { 0x37 };
                byte[] cRS = new byte[] { 0x77};

                isotp.Send(cCMD, (UInt16)cCMD.Length);
                byte[] recvData = IsoTpRecProcess(msTimeOutCount);

                if (recvData.SequenceEqual(cRS))
                {
                    //发送校验码
                    cCMD = new byte[8];
                    cCMD[0] = 0x31;
                    cCMD[1]= 0x01;
                    cCMD[2]=0xdf;
                    cCMD[3]=0xfe;
                    cCMD[4] = (byte)((CRC32Value >> 24) & 0xff);
                    cCMD[5] = (byte)((CRC32Value >> 16) & 0xff);
                    cCMD[6] = (byte)((CRC32Value >> 8) & 0xff);
                    cCMD[7] = (byte)((CRC32Value >> 0) & 0xff);
                    cRS = new byte[] { 0x71,0x01,0xdf,0xfe };

                    isotp.Send(cCMD, (UInt16)cCMD.Length);
                    recvData = IsoTpRecProcess(msTimeOutCount);
                    if (recvData.SequenceEqual(cRS))
                    {
                        MainWindow.dataModels.UpdatePercentageValue = 1.0;
                        updateState = UpdateState.reset;
                        MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateReset");
                    }
                    else
                    {
                        UpdateError();
                    }
                }
                else
                {
                    UpdateError();
                }

            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Sends 11 01 and requires 51 01. Unlike the A2 protocol, a missing or different reply
        /// ends the update as an error rather than as finished.
        /// </summary>
        private void Reset()
        {
            MainWindow.canHelper.CanDeviceSetFilter(CanRxID, IsCanRxExtern);
            try
            {
                byte[] cCMD = new byte[] { 0x11,0x01 };
                byte[] cRS = new byte[] { 0x51,0x01};

                isotp.Send(cCMD, (UInt16)cCMD.Length);
                byte[] recvData = IsoTpRecProcess(msTimeOutCount);
                if (recvData.SequenceEqual(cRS))
                {
                    MainWindow.dataModels.UpdatePercentageValue = 1;
                    updateState = UpdateState.end;
                    MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateFinish");
                }
                else
                {
                    UpdateError();
                }
            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// CAN A3 升级主过程
        /// </summary>
        /// <param name="updateS">升级状态</param>
        public override void UpdateProcess(UpdateState updateS)
        {
            // Runs one step per pass until a step sets end, or until the device is closed, which
            // leaves without clearing FlagUpdating.
            updateState = updateS;
            while (MainWindow.dataModels.FlagDeviceOpened)
            {
                switch (updateState)
                {
                    case UpdateState.handshake: //握手信号数据来自APP按钮
                        MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateHandshake");
                        Handshake();
                        break;
                    case UpdateState.handshake2:
                        Handshake2();
                        break;
                    case UpdateState.start:
                        Start();
                        break;
                    case UpdateState.eraseFlash:
                        EraseFlash();
                        break;
                    case UpdateState.transData:
                        TransData();
                        break;
                    case UpdateState.verify:
                        Verify();
                        break;
                    case UpdateState.reset:
                        Reset();
                        break;
                    case UpdateState.end:
                        MainWindow.dataModels.FlagUpdating = false;
                        MainWindow.canHelper.CanDeviceDisableFilter();
                        return;
                }
            }
        }

        public bool CheckProtocol()
        {
            return false;
        }
        #endregion
        #region Private variables
        private uint crc32Value;
        private UpdateState updateState;
        /// <summary>
        /// One link per object; CanA3Init configures it, and every step after handshake2 sends
        /// through it.
        /// </summary>
        private IsoTp isotp = new IsoTp();
        /// <summary>
        /// Filled by Handshake2 and consumed by TransData.
        /// </summary>
        private List<byte[]> dataToFrame = new List<byte[]>();
        /// <summary>
        /// Link buffers whose 4096-byte size caps a single message, well above the 66-byte transfer
        /// messages.
        /// </summary>
        byte[] sendBuf = new byte[4096];
        byte[] recvBuf = new byte[4096];
        private CanUpdateCMD handshakeCMD = new CanUpdateCMD();
        #endregion

    }
}
