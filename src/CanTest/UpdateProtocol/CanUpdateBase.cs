/*
 * Shared base for the CAN firmware update protocols. It holds the transmit and receive
 * identifiers, the timeouts and the image data. Its waits poll the global receive buffer on
 * MainWindow.canHelper for an expected reply: WaitForRes looks for one reply whose data starts
 * with a given prefix, and WaitForMulitRes looks for any of several and returns which one matched.
 * Both spin on a Stopwatch and consume frames from the buffer front. On success they clear the
 * whole buffer under CanHelper.lockThis, so leftover frames cannot satisfy the next wait. A
 * reflected CRC-32 and a padding helper prepare image data, and UpdateProcess is a hook for
 * subclasses.
 */
using CanTest.CanDriver;
using System.Diagnostics;
using System.Windows;
using System;

namespace CanTest.UpdateProtocol
{
    public class CanUpdateBase
    {
        public CanUpdateBase()
        {
            // Erase gets 8000 ms by default, while msTimeOutCount is left at 0 until a caller sets
            // it.
            msEraseTimeOutCount = 8000;
        }
        public uint CanRxID { get; set; }
        public uint CanTxID { get; set; }

        public bool IsCanRxExtern { get; set; }
        public bool IsCanTxExtern { get; set; }
        public int msTimeOutCount { get; set; }
        public int msEraseTimeOutCount { get; set; }

        public byte[] Data { get; set; }
        public int DataStartAddr { get; set; }

        /// <summary>
        /// Same busy wait as TimeHelper.WaitForMs; it holds the calling thread for ms milliseconds.
        /// </summary>
        public void WaitForMs(int ms)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            do
            {
            }
            while (stopWatch.ElapsedMilliseconds < ms);
            stopWatch.Reset();
            stopWatch.Stop();
        }

        /// <summary>
        /// Folds size bytes of buf, starting at index, into the running value crc. For each byte,
        /// the CRC's low byte is XORed with the input byte, expanded through CRC32_Init, and XORed
        /// with crc32 &gt;&gt; 8, since the shift binds tighter than ^. The caller supplies the
        /// start value and any final XOR, and passing the result back in continues the same
        /// checksum. With a 0xFFFFFFFF start and a final complement this is the standard reflected
        /// CRC-32. buf must hold index + size bytes.
        /// </summary>
        public uint GetCRC32Value(byte[] buf, UInt32 index, UInt32 size, uint crc)
        {
            UInt32 tmp;
            uint crc32 = (crc);

            for (; size != 0; size--)
            {
                tmp = (crc32) & 0xff;
                tmp = buf[index++] ^ tmp;
                crc32 = this.CRC32_Init(tmp) ^ crc32 >> 8;
            }

            return crc32;
        }

        

        /// <summary>
        /// CRC32隔离计算
        /// </summary>
        public uint CRC32_Init(UInt32 num)
        {
            const UInt32 POLYNOMIAL = 0xEDB88320;
            UInt32 i;
            UInt32 crc32 = num;

            for (i = 0; i < 8; i++)
            {
                // (crc32 & 1) - 1 is 0 when the low bit is 1 and wraps to all ones when it is 0,
                // so its complement lets POLYNOMIAL in only when a 1 is shifted out. For num = 1,
                // the first step gives 0 ^ 0xEDB88320, and seven more steps follow.
                crc32 = (crc32 >> 1) ^ (POLYNOMIAL & ~((crc32 & 1) - 1));
            }

            return crc32;
        }

        /// <summary>
        /// Rounds data up to the next multiple of length, copying data and filling the tail with
        /// 0xFF. For example, 10 bytes with length 8 give (10 + 7) / 8 * 8 = 16 bytes, the last six
        /// 0xFF, while 16 bytes stay 16. Empty data, or a length of 1 or less, returns an empty
        /// array even when data is not empty.
        /// </summary>
        public byte[] PadDataToFixedLength(byte[] data, int length)
        {
            byte[] padDataTo;

            if ((data.Length != 0) && (length > 1))
            {
                padDataTo = new byte[(((data.Length + length - 1) / length) * length)];
                for (int i = 0; i < padDataTo.Length; i++)
                {
                    if (i < data.Length)
                    {
                        padDataTo[i] = data[i];
                    }
                    else
                    {
                        padDataTo[i] = 0xff;
                    }
                }
            }
            else
            {
                padDataTo = new byte[0];
            }

            return padDataTo;

        }

        /// <summary>
        /// Polls until msCount ms pass. A frame is a candidate only if its id and extended flag
        /// match and dlc is at least data.Length. Its first dlc bytes go to resData, and its first
        /// data.Length bytes must equal data. Other frames are popped and skipped. A candidate with
        /// a differing prefix ends the wait with false at once instead of waiting out the time.
        /// </summary>
        public virtual bool WaitForRes(uint canId, bool isExtern, byte[] data, int msCount, ref byte[] resData)
        {
            bool state = false;
            resData = null;
            int tempDataLen = 0;//重复检测长度

            //time count 等待
            Stopwatch baseTime = Stopwatch.StartNew();
            // Spins without sleeping while the buffer is empty.
            while (baseTime.ElapsedMilliseconds < msCount)
            {
                CanTest.CanDriver.CanMsgFrame tempFrame;
                // A missing buffer returns false at once rather than waiting out msCount.
                if (MainWindow.canHelper.CanMsgFrameRxBuffer == null)
                {
                    return state;
                }
                else if (MainWindow.canHelper.CanMsgFrameRxBuffer.IsEmpty == false)
                {
                    tempFrame = MainWindow.canHelper.CanMsgFrameRxBuffer.Front();
                    tempDataLen = 0;
                    if (tempFrame != null)
                    {
                        if (tempFrame.id == canId && tempFrame.IsExtend == isExtern && tempFrame.dlc >= data.Length)
                        {
                            resData = new byte[tempFrame.dlc];
                            for (int i = 0; i < tempFrame.dlc; i++)
                            {
                                resData[i] = tempFrame.data[i];
                            }

                            do
                            {
                                if (tempFrame.data[tempDataLen] == data[tempDataLen])
                                {
                                    tempDataLen++;
                                }
                                else
                                {
                                    resData = null;
                                    // The frame is consumed too, so the next wait does not meet it
                                    // again.
                                    MainWindow.canHelper.CanMsgFrameRxBuffer.PopFront();
                                    return state;
                                }
                            }
                            while (tempDataLen < data.Length);
                        }
                        else
                        {
                            tempDataLen = 0;
                        }
                    }


                    MainWindow.canHelper.CanMsgFrameRxBuffer.PopFront();
                    // Equals data.Length only after a full prefix match, because tempDataLen is
                    // reset to 0 for each frame.
                    if (tempDataLen == data.Length)
                    {
                        baseTime.Reset();
                        baseTime.Stop();
                        // Clear runs under CanHelper.lockThis, the same lock
                        // JudgeCanUpdateProtocol takes around its own Clear. Front and PopFront
                        // above run without it.
                        lock (CanHelper.lockThis)
                        {
                            MainWindow.canHelper.CanMsgFrameRxBuffer.Clear();
                        }
                        state = true;
                        return state;
                    }
                }
            }

            baseTime.Reset();
            baseTime.Stop();
            return state;
        }

        /// <summary>
        /// Overloads that discard the reply bytes, or take id, frame format and expected prefix
        /// from a CanUpdateCMD.
        /// </summary>
        public virtual bool WaitForRes(uint canId, bool isExtern, byte[] data, int msCount)
        {
            byte[] tempData = null;
            return WaitForRes(canId, isExtern, data, msCount, ref tempData);
        }

        public virtual bool WaitForRes(CanUpdateCMD cmd, int msCount)
        {
            return WaitForRes(cmd.CanId, cmd.IsExtend, cmd.Data, msCount);
        }

        public virtual bool WaitForRes(CanUpdateCMD cmd, int msCount, ref byte[] resData)
        {
            return WaitForRes(cmd.CanId, cmd.IsExtend, cmd.Data, msCount, ref resData);
        }

        /// <summary>
        /// Like WaitForRes, but it tests the front frame against each command in order. It returns
        /// the index of the first one whose id, format and data prefix match, or -1 on timeout. A
        /// differing prefix only moves on to the next command rather than ending the wait, and the
        /// frame is popped once every command has been tried. The array passed by ref is never
        /// replaced.
        /// </summary>
        public virtual int WaitForMulitRes(ref CanUpdateCMD[] canUpdateCMDs, int msCount, ref byte[] resData)
        {
            int state = -1;
            resData = null;
            int tempDataLen = 0;//重复检测长度

            //time count 等待
            Stopwatch baseTime = Stopwatch.StartNew();
            while (baseTime.ElapsedMilliseconds < msCount)
            {
                CanTest.CanDriver.CanMsgFrame tempFrame;

                if (MainWindow.canHelper.CanMsgFrameRxBuffer.IsEmpty == false)
                {
                    tempFrame = MainWindow.canHelper.CanMsgFrameRxBuffer.Front();
                    tempDataLen = 0;
                    for (int msgNum = 0; msgNum < canUpdateCMDs.Length; msgNum++)
                    {
                        // For commands [A, B] with the same id, a frame carrying B's prefix fails
                        // A's compare, which resets tempDataLen, then matches B and returns 1.
                        if (tempFrame.id == canUpdateCMDs[msgNum].CanId && tempFrame.IsExtend == canUpdateCMDs[msgNum].IsExtend && tempFrame.dlc >= canUpdateCMDs[msgNum].Data.Length)
                        {
                            resData = new byte[tempFrame.dlc];
                            for (int i = 0; i < tempFrame.dlc; i++)
                            {
                                resData[i] = tempFrame.data[i];
                            }

                            do
                            {
                                if (tempFrame.data[tempDataLen] == canUpdateCMDs[msgNum].Data[tempDataLen])
                                {
                                    tempDataLen++;
                                }
                                else
                                {
                                    tempDataLen = 0;
                                    resData = null;
                                    break;
                                }
                            }
                            while (tempDataLen < canUpdateCMDs[msgNum].Data.Length);

                            if (tempDataLen == canUpdateCMDs[msgNum].Data.Length)
                            {
                                // The returned index is what JudgeCanUpdateProtocol casts straight
                                // to CanUpdateProtocol.
                                baseTime.Stop();
                                lock (CanHelper.lockThis)
                                {
                                    MainWindow.canHelper.CanMsgFrameRxBuffer.Clear();
                                }
                                state = msgNum;
                                return state;
                            }
                        }
                        else
                        {
                            tempDataLen = 0;
                        }


                    }
                    MainWindow.canHelper.CanMsgFrameRxBuffer.PopFront();
                }
            }
            return state;
        }

        /// <summary>
        /// Empty hook for subclasses. The parameterless overload starts it at
        /// UpdateState.handshake, and CanUpdateMain overrides that overload to pick a protocol
        /// first.
        /// </summary>
        public virtual void UpdateProcess(UpdateState updateS)
        {

        }

        public virtual void UpdateProcess()
        {
            UpdateProcess(UpdateState.handshake);
        }
    }
}
