/*
 * Drives a firmware update over plain 8-byte CAN frames as a state machine. UpdateProcess loops
 * while the device stays open and calls one step method per UpdateState; each step sends a fixed
 * command frame, waits for its reply, then moves updateState on or hands off to UpdateError. The
 * normal order is handshake, handshake2, start, eraseFlash, transData, verify, reset, end, and a
 * step whose reply times out may leave the state unchanged so the loop repeats it. Command and
 * reply templates live in paired CanUpdateCMD fields whose ids are bound by CanA2Init, and some
 * steps patch bytes into them in place. Handshake2 writes the image length and MCU type into the
 * start command, and ConvertDataToFrame (run by TransData) writes the image CRC into the verify
 * command, so transfer must come before Verify.
 */
using CanTest.CanDriver;
using CircularBuffer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace CanTest.UpdateProtocol
{
    /// <summary>
    /// A2 升级协议类
    /// </summary>
    public class CanA2 : CanUpdateBase
    {
        #region Public API
        /// <summary>
        /// MCU 型号
        /// </summary>
        public enum MCU_Type
        {
            /// <summary>
            /// The numeric values are what the device reports in byte 1 of its handshake reply and
            /// what Handshake2 sends back in byte 5 of the start command. The GD32 names also serve
            /// as the text GetMcuTypeFromBinData looks for inside the image.
            /// </summary>
            PIC18F45K80 = 0,
            PIC18F46K80,
            GD32F103CB,
            GD32F103C8,
            GD32F303CC,
            GD32F303CB,
            unKnown = ushort.MaxValue
        }

        /// <summary>
        /// 芯片类型
        /// </summary>
        public MCU_Type McuType
        {
            // Filled in by CheckMCU from the handshake reply, then compared with the type found in
            // the image and sent in the start command.
            get { return mcuType; }

            set
            {
                mcuType = value;
            }
        }
        /// <summary>
        /// 升级数据的校验码
        /// </summary>
        public uint CRC32Value { get => crc32Value; }
        public CanUpdateCMD HandshakeCMD { get =>handshakeCMD; }

        public CanUpdateCMD HandshakeRsCMD { get => handshakeRsCMD; }
        
        private CanUpdateCMD StartCMD { get => startCMD; }
        private CanUpdateCMD StartRsCMD { get=> startRsCMD; }
        private CanUpdateCMD EraseCMD { get => eraseCMD; }
        private CanUpdateCMD EraseRsCMD { get => eraseRsCMD; }
        private CanUpdateCMD TransCMD { get => transCMD; }
        private CanUpdateCMD TransRsCMD { get => transRsCMD; }
        private CanUpdateCMD VerifyCMD { get => verifyCMD; }
        private CanUpdateCMD VerifyRsCMD { get => verifyRsCMD; }
        private CanUpdateCMD ResetCMD { get => resetCMD; }
        private CanUpdateCMD ResetRsCMD { get => resetRsCMD; }
        public UpdateState UpdateState { get => updateState; }

        public CanA2()
        {
            // Each command template is 8 bytes, with its command code from UpdateCMD in byte 0 and
            // 0xFF filler. Bytes 1 to 5 of the start and verify templates are overwritten later.
            // Reply templates hold the expected leading bytes: 0xFE for the handshake and 0xFF
            // 0x00 (ack, ok) for every other step.
            handshakeCMD.Data = new byte[8] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            handshakeRsCMD.Data= new byte[1] { 0xFE};
            startCMD.Data= new byte[8] { 0xA0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            startRsCMD.Data = new byte[2] { 0xFF,0X00};
            eraseCMD.Data = new byte[8] { 0xA1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            eraseRsCMD.Data = new byte[2] { 0xFF, 0X00 };
            transCMD.Data = new byte[8] { 0xA2, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            transRsCMD.Data = new byte[2] { 0xFF, 0X00 };
            verifyCMD.Data = new byte[8] { 0xA3, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            verifyRsCMD.Data = new byte[2] { 0xFF, 0X00 };
            resetCMD.Data = new byte[8] { 0xA4, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            resetRsCMD.Data = new byte[2] { 0xFF, 0X00 };
            // The default ids are standard 11-bit frames. CanA2Init copies them into every
            // template and, with the filter flag left false, disables the receive filter, so
            // MainWindow.canHelper must exist before this object is built.
            CanTxID = 1638;
            IsCanTxExtern = false;
            CanRxID = 1639;
            IsCanRxExtern = false;
            CanA2Init(CanTxID, IsCanTxExtern, CanRxID, IsCanRxExtern);
        }
        /// <summary>
        /// 枚举芯片升级类型
        /// </summary>
        public enum UpdateACK : int
        {
            ok = 0x00,
            err = 0x01,
            err_mcu = 0x02,
            err_length = 0x03,
            err_erase = 0x04,
            err_write = 0x05,
            err_verify = 0x6,
            err_ng = 0xff
        }
        /// <summary>
        /// 枚举升级命令
        /// </summary>
        public enum UpdateCMD: int
        {
            /// <summary>
            /// These codes match byte 0 of the command templates; data frames built by
            /// ConvertDataToFrame also start with data (0xA2).
            /// </summary>
            query=0x00,
            start=0XA0,
            erase=0xA1,
            data=0xA2,
            verify=0xA3,
            reset=0xA4,
            unlock=0xAA,
            res=0xfe,
            ack=0xff
        }
        /// <summary>
        /// CAN A2 协议升级初始化
        /// </summary>
        /// <param name="canTxId">发送Id值</param>
        /// <param name="isCanTxExtend">发送ID是否扩展帧</param>
        /// <param name="canRxId">接受ID值</param>
        /// <param name="isCanRxExtend">接受ID是否扩展帧</param>
        /// <param name="isFilterEnable">过滤器是否启用</param>
        public void CanA2Init(uint canTxId,bool isCanTxExtend, uint canRxId, bool isCanRxExtend, bool isFilterEnable = false)
        {
            //Parameters
            CanTxID = canTxId;
            IsCanTxExtern = isCanTxExtend;
            CanRxID = canRxId;
            IsCanRxExtern = isCanRxExtend;
            //Flow CMD
            handshakeCMD.CanId = canTxId;
            // Every outgoing command gets the transmit id and every reply template gets the
            // receive id, so calling CanA2Init again rebinds all twelve templates at once.
            handshakeCMD.IsExtend = isCanTxExtend;
            handshakeRsCMD.CanId = canRxId;
            handshakeRsCMD.IsExtend = isCanRxExtend;
            startCMD.CanId = canTxId;
            startCMD.IsExtend = isCanTxExtend;
            startRsCMD.CanId = canRxId;
            startRsCMD.IsExtend = isCanRxExtend;
            eraseCMD.CanId = canTxId;
            eraseCMD.IsExtend = isCanTxExtend;
            eraseRsCMD.CanId = canRxId;
            eraseRsCMD.IsExtend = isCanRxExtend;
            transCMD.CanId = canTxId;
            transCMD.IsExtend = isCanTxExtend;
            transRsCMD.CanId = canRxId;
            transRsCMD.IsExtend = isCanRxExtend;
            verifyCMD.CanId = canTxId;
            verifyCMD.IsExtend = isCanTxExtend;
            verifyRsCMD.CanId = canRxId;
            verifyRsCMD.IsExtend = isCanRxExtend;
            resetCMD.CanId = canTxId;
            resetCMD.IsExtend = isCanTxExtend;
            resetRsCMD.CanId = canRxId;
            resetRsCMD.IsExtend = isCanRxExtend;
            //Filter
            if(isFilterEnable==true)
            {
                // With filtering on, only the receive id is let through; otherwise the filter is
                // cleared here. The step methods set the filter again before they send.
                MainWindow.canHelper.CanDeviceSetFilter(canRxId, isCanRxExtend);
            }
            else
            {
                MainWindow.canHelper.CanDeviceDisableFilter();
            }
        }

        /// <summary>
        /// CAN A2 升级主过程
        /// </summary>
        /// <param name="updateS">升级状态</param>
        public override void UpdateProcess(UpdateState updateS)
        {
            // The caller chooses the entry state. The loop keeps dispatching the current state
            // until a step sets end, or leaves once FlagDeviceOpened turns false, in which case
            // FlagUpdating is not cleared here.
            updateState = updateS;
            while (MainWindow.dataModels.FlagDeviceOpened)
            {
                // Each pass runs one step. A step that times out without changing updateState
                // simply runs again on the next pass, so handshake repeats until the device
                // answers.
                switch (updateState)
                {
                    case UpdateState.handshake: //握手信号数据来自APP按钮
                        MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateHandshake");
                        Handshake();
                        break;
                    case UpdateState.handshake2://握手信号数据来自bin文件中的关键字符串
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
                        // Reached both after a normal Reset and after UpdateError, so this cleanup
                        // covers success and failure alike.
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
        #region Private methods

        /// <summary>
        /// Reads the whole image as ASCII, upper-cases it and searches for the GD32 enum names in
        /// order. A null image gives unKnown, and an image naming none of them falls back to
        /// GD32F103CB; the PIC types are never returned. Example: an image containing the text
        /// gd32f303cc becomes GD32F303CC after ToUpper and matches the third test.
        /// </summary>
        private MCU_Type GetMcuTypeFromBinData(byte[] binData)
        {
            MCU_Type mcuTypeResult = MCU_Type.unKnown;
            if (binData == null) return mcuTypeResult;            
            // ASCII decoding turns bytes above 0x7F into '?', so only plain ASCII text in the
            // image can match.
            string strChars = Encoding.ASCII.GetString(binData);
            string keyString;
            keyString = strChars.ToUpper();
            if (keyString.Contains(MCU_Type.GD32F103CB.ToString()))
            {
                mcuTypeResult = MCU_Type.GD32F103CB;
            }
            else if(keyString.Contains(MCU_Type.GD32F103C8.ToString()))
            {
                mcuTypeResult = MCU_Type.GD32F103C8;
            }
            else if (keyString.Contains(MCU_Type.GD32F303CC.ToString()))
            {
                mcuTypeResult = MCU_Type.GD32F303CC;
            }
            else if (keyString.Contains(MCU_Type.GD32F303CB.ToString()))
            {
                mcuTypeResult = MCU_Type.GD32F303CB;
            }
            else
            {
                mcuTypeResult = MCU_Type.GD32F103CB;
            }
            return mcuTypeResult;
        }


        /// <summary>
        /// Splits the padded image into 64-byte blocks and each block into 11 frames. Frames 0 to 9
        /// carry 6 payload bytes in bytes 2 to 7; frame 10 carries the last 4 plus two 0xFF
        /// fillers, giving 60 + 4 = 64. Byte 0 is the data command and byte 1 is the frame index
        /// within the block, which restarts at 0 for every block. Example: block 1, frame 3 reads
        /// image offsets 64 + 18 = 82 to 87, and a 128-byte image yields 22 frames. An empty image
        /// returns an empty list without touching the CRC.
        /// </summary>
        private List<byte[]> ConvertDataToFrame(byte[] data)
        {
            List<byte[]> list = new List<byte[]>();
            if (data.Length != 0)
            {
                //待传输数据
                byte[] dataToTrans = PadDataToFixedLength(data, 0x40);
                //计算校验码
                crc32Value = GetCRC32Value(dataToTrans, 0x00, (uint)dataToTrans.Length, 0x00);

                // The CRC of the padded data, not the raw file, goes big-endian into bytes 1 to 4
                // of the verify command; for example, 0x12345678 becomes 12 34 56 78.
                verifyCMD.Data[1] = (byte)((CRC32Value >> 24) & 0xff);
                verifyCMD.Data[2] = (byte)((CRC32Value >> 16) & 0xff);
                verifyCMD.Data[3] = (byte)((CRC32Value >> 8) & 0xff);
                verifyCMD.Data[4] = (byte)((CRC32Value >> 0) & 0xff);
                //构成数据帧
                int frameCountBig = dataToTrans.Length / 0x40;
                //最后一帧只有4字节
                for (int j = 0; j < frameCountBig; j++)
                {
                    
                    // Integer division keeps only whole 64-byte blocks, so bytes past the last
                    // full block are not framed.
                    for (int i = 0; i < 11; i++)
                    {
                        byte[] frame = new byte[8];
                        frame[2] = dataToTrans[j *0x40+ i*6+0];
                        frame[3] = dataToTrans[j * 0x40 + i * 6+1];
                        frame[4] = dataToTrans[j * 0x40 + i * 6+2];
                        frame[5] = dataToTrans[j * 0x40 + i * 6+3];
                        if (i < 10)
                        {
                            frame[6] = dataToTrans[j *0x40+ i * 6+4];
                            frame[7] = dataToTrans[j * 0x40 + i * 6+5];
                        }
                        else
                        {
                            frame[6] = 0xff;
                            frame[7] = 0xff;
                        }
                        
                      
                        frame[0] = (byte)UpdateCMD.data;
                        frame[1] = (byte)i;
                        list.Add(frame);
                    }
                   
                }
            }
            return list;
        }
        /// <summary>
        /// Setting end makes UpdateProcess clean up and return on its next pass, so the calling
        /// step must not change updateState afterwards or the loop would continue.
        /// </summary>
        private void UpdateError()
        {
            //升级结束
            updateState = UpdateState.end;
            //接除CAN过滤器
            MainWindow.canHelper.CanDeviceDisableFilter();
            MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateError");
        }

        /// <summary>
        /// Accepts a reply of at least two bytes whose byte 1 is a defined MCU_Type value, and
        /// stores it in McuType; for example, {0xFE, 0x02} sets GD32F103CB. A byte cannot reach
        /// 65535, so unKnown is never chosen here, and a null array throws.
        /// </summary>
        public bool CheckMCU(byte[] rsData)
        {
            bool chkResult = false;
            if(rsData.Length>=2)
            {
                if (Enum.IsDefined(typeof(MCU_Type), (int)rsData[1]))
                {
                    McuType = (MCU_Type)rsData[1];
                    chkResult = true;
                }
            }
            return chkResult;
        }
        /// <summary>
        /// Sends the query frame and waits 100 ms for the 0xFE reply. A timeout leaves the state at
        /// handshake so it is retried, a reply with an unknown MCU byte ends the update, and
        /// success moves to handshake2.
        /// </summary>
        private void Handshake()
        {
            MainWindow.canHelper.CanDeviceSetFilter(HandshakeRsCMD.CanId, HandshakeRsCMD.IsExtend);
            try
            {
                MainWindow.canHelper.CanSendDataWithRxBufferClear(HandshakeCMD.CanId, HandshakeCMD.IsExtend, HandshakeCMD.Data);
                byte[] rsData = null;
                if (WaitForRes(HandshakeRsCMD, 100, ref rsData))
                {
                    if (CheckMCU(rsData))
                    {
                        updateState = UpdateState.handshake2;
                        MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateHandshake");
                    }
                    else
                    {
                        UpdateError();
                    }
                }

            }
            catch
            {
                UpdateError();
            }
        }

        /// <summary>
        /// Builds the start command: bytes 1 to 4 hold the raw image length big-endian (0x00012345
        /// gives 00 01 23 45), and byte 5 holds the MCU type from the handshake. The update
        /// continues only if the type named inside the image equals the device's type. It then
        /// sends start and waits 50 ms, staying in handshake2 on timeout so the whole check and
        /// send repeat.
        /// </summary>
        private void Handshake2()
        {
            MainWindow.canHelper.CanDeviceSetFilter(StartRsCMD.CanId, StartRsCMD.IsExtend);
            int iLength = Data.Length;
            startCMD.Data[1] = (byte)((iLength >>24) & 0xff);
            startCMD.Data[2] = (byte)((iLength >> 16) & 0xff);
            startCMD.Data[3] = (byte)((iLength >> 8) & 0xff);
            startCMD.Data[4] = (byte)((iLength >> 0) & 0xff);
            startCMD.Data[5] = (byte)(McuType);
            try
            {
                if (McuType != GetMcuTypeFromBinData(Data))
                {
                    UpdateError();
                    // Set after UpdateError, so the reason is not replaced by the generic error.
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgFileFormatError");
                }
                else
                {
                    MainWindow.canHelper.CanSendDataWithRxBufferClear(StartCMD.CanId, StartCMD.IsExtend, StartCMD.Data);
                    if (WaitForRes(StartRsCMD, 50))
                    {
                        updateState = UpdateState.start;
                        // A 5 ms pause before Start sends the same start command again with the
                        // normal timeout.
                        WaitForMs(5);
                        MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateStart");
                    }
                }
                
            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Resends the already patched start command. On timeout the state stays at start and the
        /// loop tries again for as long as the device stays open.
        /// </summary>
        private void Start()
        {
            MainWindow.canHelper.CanDeviceSetFilter(StartRsCMD.CanId, StartRsCMD.IsExtend);
            try
            {
                MainWindow.canHelper.CanSendDataWithRxBufferClear(StartCMD.CanId, StartCMD.IsExtend, StartCMD.Data);
                if (WaitForRes(StartRsCMD,msTimeOutCount))
                {
                    updateState = UpdateState.eraseFlash;
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateErase");
                }
            }
            catch
            {
                UpdateError();
            }
        }
        /// <summary>
        /// Uses the separate erase timeout, and unlike the earlier steps a missing reply ends the
        /// update. After the acknowledgement it waits 100 ms before data transfer begins.
        /// </summary>
        private void EraseFlash()
        {
            MainWindow.canHelper.CanDeviceSetFilter(EraseRsCMD.CanId, EraseRsCMD.IsExtend);
            try
            {
                MainWindow.canHelper.CanSendDataWithRxBufferClear(EraseCMD.CanId, EraseCMD.IsExtend, EraseCMD.Data);
                if (WaitForRes(EraseRsCMD, msEraseTimeOutCount))
                {
                    updateState = UpdateState.transData;
                    WaitForMs(100);
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateTransData");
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
        /// Frames are rebuilt from Data on each call, which also refreshes the CRC in the verify
        /// command. Each frame must be acknowledged within the timeout before the next is sent,
        /// with a 2 ms gap between frames, and one missing reply aborts the update. Progress is the
        /// share of frames acknowledged; 11 of 22 frames gives 0.5. A null image ends the update,
        /// while an empty one sends nothing and goes straight to verify.
        /// </summary>
        private void TransData()
        {
            if (Data != null)
            {
                MainWindow.canHelper.CanDeviceSetFilter(TransRsCMD.CanId, TransRsCMD.IsExtend);
                List<byte[]> frames = ConvertDataToFrame(Data);
                try
                {
                   
                    for (int i = 0; i < frames.Count; i++)
                    {
                        MainWindow.canHelper.CanSendDataWithRxBufferClear(TransCMD.CanId, TransCMD.IsExtend, frames[i]);
                        if (WaitForRes(TransRsCMD, msTimeOutCount))
                        {
                            MainWindow.dataModels.UpdatePercentageValue = (double)(i + 1) / frames.Count;
                        }
                        else
                        {
                            UpdateError();
                            return;
                        }
                        WaitForMs(2);
                    }
                    updateState = UpdateState.verify;
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateVerify");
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
        /// Sends the verify command carrying the CRC written by ConvertDataToFrame. An
        /// acknowledgement sets progress to full and moves to reset; anything else ends the update.
        /// </summary>
        private void Verify()
        {
            MainWindow.canHelper.CanDeviceSetFilter(VerifyRsCMD.CanId, VerifyRsCMD.IsExtend);
            try
            {
              MainWindow.canHelper.CanSendDataWithRxBufferClear(VerifyCMD.CanId, VerifyCMD.IsExtend, VerifyCMD.Data);
                if (WaitForRes(VerifyRsCMD, msTimeOutCount))
                {
                    MainWindow.dataModels.UpdatePercentageValue = 1.0;
                    updateState = UpdateState.reset;
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateReset");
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
        /// The update is marked finished whether or not the reset is acknowledged; only the
        /// progress value depends on the reply. An exception still goes to UpdateError.
        /// </summary>
        private void Reset()
        {
            MainWindow.canHelper.CanDeviceSetFilter(ResetRsCMD.CanId, ResetRsCMD.IsExtend);
            try
            {
                MainWindow.canHelper.CanSendDataWithRxBufferClear(ResetCMD.CanId, ResetCMD.IsExtend, ResetCMD.Data);
                if (WaitForRes(ResetRsCMD, msTimeOutCount))
                {
                    MainWindow.dataModels.UpdatePercentageValue = 1.0;
                }
                updateState = UpdateState.end;
                MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateFinish");
            }
            catch
            {
                UpdateError();
            }
        }
        #endregion
        #region Private variables
        /// <summary>
        /// Shared between steps: mcuType and crc32Value are written by one step and read by later
        /// ones, so the steps must run in state order.
        /// </summary>
        private MCU_Type mcuType;
        private uint crc32Value;
        private UpdateState updateState;
        private CanUpdateCMD handshakeCMD = new CanUpdateCMD();
        private CanUpdateCMD handshakeRsCMD = new CanUpdateCMD();
        private CanUpdateCMD startCMD= new CanUpdateCMD();
        private CanUpdateCMD startRsCMD= new CanUpdateCMD();
        private CanUpdateCMD eraseCMD= new CanUpdateCMD();
        private CanUpdateCMD eraseRsCMD= new CanUpdateCMD();
        private CanUpdateCMD transCMD= new CanUpdateCMD();
        private CanUpdateCMD transRsCMD= new CanUpdateCMD();
        private CanUpdateCMD verifyCMD= new CanUpdateCMD();
        private CanUpdateCMD verifyRsCMD= new CanUpdateCMD();
        private CanUpdateCMD resetCMD= new CanUpdateCMD();
        private CanUpdateCMD resetRsCMD= new CanUpdateCMD();
        #endregion

    }
}
