/*
 * Finds out which CAN update protocol the connected target speaks and hands the image to that
 * handler. It sends both the A1 and A2 handshakes, waits briefly for either reply, and maps the
 * index of the matching reply onto CanUpdateProtocol. An A2 reply must also pass CheckMCU.
 * UpdateProcess runs this detection once, then copies Data into the chosen handler and starts it,
 * or reports an error and clears the updating flag.
 */
using CanTest.CanDriver;
using System;
using System.Windows;
using System.Threading;

namespace CanTest.UpdateProtocol
{
    public class CanUpdateMain : CanUpdateBase
    {
        /// <summary>
        /// Both handlers live as long as this object. Only A2 receives the identifiers, and the
        /// timeouts are copied into both on each detection.
        /// </summary>
        CanA2 canA2 = new CanA2();
        CanA1 canA1 = new CanA1();

        private UpdateProtocol.CanUpdateProtocol JudgeCanUpdateProtocol()
        {
            CanUpdateProtocol proto = CanUpdateProtocol.None;
            int updateProtocol = -1;
            byte[] resData = null;

            canA2.CanA2Init(this.CanTxID, this.IsCanTxExtern, this.CanRxID, this.IsCanRxExtern, false);

            canA1.msTimeOutCount = msTimeOutCount;
            canA2.msTimeOutCount = msTimeOutCount;
            canA2.msEraseTimeOutCount = msEraseTimeOutCount;
            // WaitForMulitRes returns the array index, which is cast straight to
            // CanUpdateProtocol, so this order decides which enum value each reply maps to.
            CanUpdateCMD[] cmdTemp = { canA1.HandshakeRsCMD, canA2.HandshakeRsCMD };

            MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateHandshake");
            MainWindow.canHelper.CanClearRxBuffer();

            // Retries with a 10 ms pause plus a 45 ms wait per round for as long as the device
            // stays connected, with no attempt limit. The final return is reached only on
            // disconnect and then yields None.
            while (MainWindow.canHelper.IsDeviceConnected)
            {
                try
                {
                    lock (CanHelper.lockThis)
                    {
                        // Old frames are dropped before each round, so only replies to this
                        // round's handshakes are seen.
                        MainWindow.canHelper.CanMsgFrameRxBuffer.Clear();
                    }
                    Thread.Sleep(10);
                    MainWindow.canHelper.CanSendData(canA1.HandshakeCMD.CanId, canA1.HandshakeCMD.IsExtend, canA1.HandshakeCMD.Data);
                    MainWindow.canHelper.CanSendData(canA2.HandshakeCMD.CanId, canA2.HandshakeCMD.IsExtend, canA2.HandshakeCMD.Data);

                    updateProtocol = WaitForMulitRes(ref cmdTemp, 45, ref resData);
                    if (Enum.IsDefined(typeof(CanUpdateProtocol), updateProtocol))
                    {
                        proto = (CanUpdateProtocol)updateProtocol;
                        if (proto == CanUpdateProtocol.A2)
                        {
                            // A failed CheckMCU on the A2 reply ends detection with None, with no
                            // further handshakes.
                            if (false == canA2.CheckMCU(resData))
                            {
                                return CanUpdateProtocol.None;
                            }
                        }
                        if (proto != CanUpdateProtocol.None)
                        {
                            return proto;
                        }
                    }
                }
                catch
                {
                    // The error is reported and detection ends with None, so no later reply can
                    // start an update.
                    UpdateError();
                    return CanUpdateProtocol.None;
                }
            }

            return proto;
        }

        /// <summary>
        /// Turns off the device filter, clears the updating flag and shows the error text. It does
        /// not stop a handler that is already running.
        /// </summary>
        private void UpdateError()
        {
            MainWindow.canHelper.CanDeviceDisableFilter();
            MainWindow.dataModels.FlagUpdating = false;
            MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateError");
        }

        /// <summary>
        /// Runs at most once: the break leaves the loop after one detection whatever the result, so
        /// the while only checks the connection. A1 starts at eraseFlash because its handshake
        /// already happened during detection, and A2 starts at handshake2.
        /// </summary>
        public override void UpdateProcess()
        {
            while (MainWindow.canHelper.IsDeviceConnected)
            {
                
                CanUpdateProtocol proto = JudgeCanUpdateProtocol();
                if(proto != CanUpdateProtocol.None)
                {
                    switch (proto)
                    {
                        case CanUpdateProtocol.A1:
                            canA1.Data = this.Data;
                            MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateErase");
                            canA1.UpdateProcess(UpdateState.eraseFlash);
                            break;
                        case CanUpdateProtocol.A2:
                            canA2.Data = this.Data;
                            canA2.UpdateProcess(UpdateState.handshake2);
                            break;
                        default:
                            UpdateError();
                            break;
                    }
                }
                else
                {
                    UpdateError();
                }
                break;
            }
        }


    }
}
