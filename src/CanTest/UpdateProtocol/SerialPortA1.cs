/*
 * Runs a serial-port firmware update as a state machine: handshake, erase, transfer of prepared
 * packets, finish, end. UpdateProcess loops while the device is open and calls the step for the
 * current state. Each step clears the helper's receive buffer, writes a fixed command or a packet,
 * waits for a fixed reply, and sets the next state, or end through UpdateError. Clearing first
 * keeps earlier bytes from being taken as the reply. Progress and status text go to
 * MainWindow.dataModels.
 */
using System;
using CanTest.CanDriver;
using System.Diagnostics;
using CanTest.MyHelperClass;
using System.Collections.Generic;
using System.Windows;

namespace CanTest.UpdateProtocol
{
    public class SerialPortA1
    {
        private UpdateStateSerialA1 updateState;
        #region PublicObj
        private TimeHelper timeHelper = new TimeHelper();
        #endregion

        #region Functions

        public SerialPortA1()
        {
            // Timeout for each packet and for finish; handshake and erase use their own fixed 50
            // ms and 5000 ms.
            msTimeOutCount = 1000;
        }

        public UpdateStateSerialA1 UpdateState
        {
            get { return updateState; }
        }

        public int msTimeOutCount { get; set; }
        /// <summary>
        /// Each entry is one complete packet written as is, and its byte 3 decides whether
        /// TransData sends it.
        /// </summary>
        public List<byte[]> Data { get; set; }

        /// <summary>
        /// Takes bytes from the front of the receive buffer until res has been seen in a row or
        /// msCount ms pass, and returns true on a match. Every byte taken is also kept as hex text
        /// in resFond. After a timeout, that text is searched for res, which also catches a reply
        /// the running count lost after a false start.
        /// </summary>
        private bool WaitForRes(byte[] res, int msCount)
        {
            bool state = false;

            int resLen = res.Length; //响应长度
            int tempDataLen = 0;//重复检测长度

            string resFond = null;

            //time count 等待
            Stopwatch baseTime = Stopwatch.StartNew();
            while (baseTime.ElapsedMilliseconds < msCount)
            {
                // Polls without sleeping; an empty buffer just loops until the timeout.
                if (false == MainWindow.spHelper.DataBuffer.IsEmpty)
                {
                    if (MainWindow.spHelper.DataBuffer.Front() == res[tempDataLen])
                    {
                        tempDataLen++;
                    }
                    else
                    {
                        // A mismatching byte may itself start the reply: for res A5 01 and input
                        // A5 A5 01, the second A5 is taken as the first byte of res.
                        tempDataLen = (MainWindow.spHelper.DataBuffer.Front() == res[0]) ? 1 : 0;
                    }

                    //记录所有数据，以便后续处理
                    resFond += MainWindow.spHelper.DataBuffer.Front().ToString("X2");

                    MainWindow.spHelper.DataBuffer.PopFront();
                    if (tempDataLen == resLen)
                    {
                        baseTime.Stop();
                        state = true;
                        return state;
                    }
                }
            }

            //分析判断是否存在指定数据流
            if ((state == false) && (resFond != null))
            {
                // The search relies on Hex2NoSpaceString giving the same two-digit form as
                // ToString("X2") above.
                string resStr = StaticMethods.Hex2NoSpaceString(res);
                // Only a match at an even offset lines up with whole bytes.
                int found = resFond.IndexOf(resStr, StringComparison.Ordinal);
                // IndexOf gives -1 once nothing more is found, and -1 % 2 is -1 in C#, so the loop
                // stops there.
                while (found % 2 == 1)
                {
                    found = resFond.IndexOf(resStr, found + 1, StringComparison.Ordinal);
                }
                if (found >= 0)
                {
                    state = true;
                }
            }
            return state;
        }

        /// <summary>
        /// Setting end makes UpdateProcess clear FlagUpdating and return on its next pass.
        /// </summary>
        private void UpdateError()
        {
            updateState = UpdateStateSerialA1.end;
            MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateError");
        }

        private void Handshake()
        {
            byte[] handshake = { 0xA5, 0x01, 0x00, 0x0C, 0x02, 0x4C };
            byte[] handshakeRs = { 0xA5, 0x01, 0x00, 0x0C, 0xA1, 0xAD };
            try
            {
                MainWindow.spHelper.SerialClearRecBuffer();
                MainWindow.spHelper.sPort.Write(handshake, 0, handshake.Length);
                // Without a reply the state stays at handshake, so UpdateProcess resends it after
                // each 50 ms wait until a reply arrives or the device closes.
                if (true == WaitForRes(handshakeRs, 50))
                {
                    timeHelper.WaitForMs(500);  //等待MCU准备切换
                    updateState = UpdateStateSerialA1.eraseFlash;
                    MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateErase");
                }
            }
            catch
            {
                UpdateError();
            }

        }

        private void EraseFlash()
        {
            byte[] eraseMcu = { 0xA5, 0x01, 0x00, 0x08, 0x01, 0x51 };
            byte[] eraseMcuRs = { 0xA5, 0x01, 0x00, 0x08, 0xA1, 0xB1 };
            try
            {
                MainWindow.spHelper.SerialClearRecBuffer();
                MainWindow.spHelper.sPort.Write(eraseMcu, 0, eraseMcu.Length);
                // No reply within 5000 ms ends the update through UpdateError.
                if (true == WaitForRes(eraseMcuRs, 5000))
                {
                    updateState = UpdateStateSerialA1.transData;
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

        private void TransData()
        {
            byte[] transDataRs = { 0xA5, 0x01, 0x00, 0x08, 0xA1, 0xB1 };
            if (Data == null)
            {
                UpdateError();
                return;
            }
            try
            {
                int dataLen = Data.Count;
                for (int i = 0; i < dataLen; i++)
                {
                    MainWindow.spHelper.SerialClearRecBuffer();
                    // Only packets whose byte 3 is 0x04, 0x00 or 0x01 are sent and must be
                    // acknowledged, and the rest are skipped but still count in dataLen. After
                    // index 4 of 20 the value is 5/20 = 0.25, and a skipped packet leaves it
                    // unchanged. A packet shorter than 4 bytes throws and ends the update.
                    if ((Data[i][3] == 0x04) || (Data[i][3] == 0x00) || (Data[i][3] == 0x01))
                    {
                        MainWindow.spHelper.sPort.Write(Data[i], 0, Data[i].Length);
                        if (true == WaitForRes(transDataRs, this.msTimeOutCount))
                        {
                            MainWindow.dataModels.UpdatePercentageValue = (i + 1) / (double)(dataLen);
                        }
                        else
                        {
                            UpdateError();
                            return;
                        }
                    }
                }
                // Reached only after every sent packet was acknowledged; an empty list goes
                // straight to finish.
                updateState = UpdateStateSerialA1.finish;
                MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateFinish");
            }
            catch
            {
                UpdateError();
            }
        }

        private void Finish()
        {
            byte[] finish = { 0xA5, 0x01, 0x00, 0x08, 0x02, 0x50 };
            byte[] finishRs = { 0xA5, 0x01, 0x00, 0x08, 0xA1, 0xB1 };
            try
            {
                MainWindow.spHelper.SerialClearRecBuffer();
                MainWindow.spHelper.sPort.Write(finish, 0, finish.Length);
                // Either outcome sets progress to 1 and ends, so a missing finish reply is not
                // reported as an error.
                if (true == WaitForRes(finishRs, this.msTimeOutCount))
                {
                    MainWindow.dataModels.UpdatePercentageValue = 1;
                    updateState = UpdateStateSerialA1.end;
                }
                else
                {
                    MainWindow.dataModels.UpdatePercentageValue = 1;
                    updateState = UpdateStateSerialA1.end;
                }
            }
            catch
            {
                updateState = UpdateStateSerialA1.end;
            }

        }

        #endregion

        /// <summary>
        /// Always starts from handshake. The loop ends when a step reaches end, which clears
        /// FlagUpdating, or when FlagDeviceOpened turns false. In that second case the state is set
        /// to end without touching FlagUpdating.
        /// </summary>
        public void UpdateProcess()
        {
            updateState = UpdateStateSerialA1.handshake;
            while (MainWindow.dataModels.FlagDeviceOpened)
            {
                switch (updateState)
                {
                    case UpdateStateSerialA1.handshake:
                        MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateHandshake");
                        Handshake();
                        break;
                    case UpdateStateSerialA1.eraseFlash:
                        EraseFlash();
                        break;
                    case UpdateStateSerialA1.transData:
                        TransData();
                        break;
                    case UpdateStateSerialA1.finish:
                        Finish();
                        break;
                    case UpdateStateSerialA1.end:
                        MainWindow.dataModels.FlagUpdating = false;
                        return;
                    default:  //无异常将不会调用到此处
                        break;
                }
            }

            updateState = UpdateStateSerialA1.end;
        }

    }
}
