/*
 * Wraps the native CAN objects behind the public CAN interfaces and packs CAN messages. CanMessage
 * keeps the data length and the RTR and extended-format flags together in one flags byte. A
 * CanSocket opens the native socket of a port and reads its capabilities. CanChannel creates its
 * native channel through CreateChannel on the first Initialize, and the reader and writer move
 * messages through that channel's FIFOs. CanControl and CanScheduler open their own native objects
 * on top of the socket, and the scheduler tracks registered cyclic messages in an array indexed by
 * native handle. The socket-side classes reach their pointer through a guard that throws
 * ObjectDisposedException once it is null, and Cleanup releases and nulls it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Belrilor.Vci4.Bal.Can
{
    public partial struct CanMessage : ICanMessage
    {
        /// <summary>
        /// The data length code sits in the low four bits of bFlags, RTR in bit 6 and extended
        /// format in bit 7. For example, bFlags 0xC5 means 5 data bytes with RTR and extended
        /// format set.
        /// </summary>
        private const byte DlcMask = 0x0F;
        private const byte RtrFlag = 0x40;
        private const byte ExtFlag = 0x80;

        public CanMsgFrameType FrameType
        {
            get { return (CanMsgFrameType)m_CanMsg.uMsgInfo.bType; }
            set { m_CanMsg.uMsgInfo.bType = (byte)value; }
        }

        /// <summary>
        /// 0 to 8; a larger value throws.
        /// </summary>
        public byte DataLength
        {
            get { return (byte)(m_CanMsg.uMsgInfo.bFlags & DlcMask); }
            set
            {
                if (value > 8)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                // Keeps the flag bits and replaces only the length: bFlags 0xC3 with value 5
                // becomes 0xC0 | 5 = 0xC5.
                m_CanMsg.uMsgInfo.bFlags = (byte)((m_CanMsg.uMsgInfo.bFlags & ~DlcMask) | value);
            }
        }

        public bool ExtendedFrameFormat
        {
            get { return (m_CanMsg.uMsgInfo.bFlags & ExtFlag) != 0; }
            set { SetFlag(ExtFlag, value); }
        }

        public bool RemoteTransmissionRequest
        {
            get { return (m_CanMsg.uMsgInfo.bFlags & RtrFlag) != 0; }
            set { SetFlag(RtrFlag, value); }
        }

        /// <summary>
        /// Data byte 0 to 7.
        /// </summary>
        public unsafe byte this[int index]
        {
            get
            {
                CheckIndex(index);
                // Pins the struct and treats bData1 as the start of eight consecutive bytes, so
                // the code relies on the remaining data fields following bData1 in order.
                fixed (byte* pData = &m_CanMsg.bData1)
                {
                    return pData[index];
                }
            }
            set
            {
                CheckIndex(index);
                fixed (byte* pData = &m_CanMsg.bData1)
                {
                    pData[index] = value;
                }
            }
        }

        public void Clear()
        {
            // Overwrites the whole struct, identifier and timestamp included, with the shared
            // empty message.
            this = ms_EmptyMsg;
        }

        private void SetFlag(byte flag, bool value)
        {
            // Sets or clears only the given bit: flag 0x40 on bFlags 0x05 gives 0x45, and clearing
            // it gives 0x05 again.
            m_CanMsg.uMsgInfo.bFlags = (byte)(value ? (m_CanMsg.uMsgInfo.bFlags | flag) : (m_CanMsg.uMsgInfo.bFlags & ~flag));
        }

        private static void CheckIndex(int index)
        {
            // The range is fixed at 0 to 7 and does not depend on DataLength, so bytes past the
            // current length can still be read and written.
            if (index < 0 || index >= 8)
            {
                throw new ArgumentOutOfRangeException("index");
            }
        }
    }

    public partial struct CanMessage2
    {
        public void Clear()
        {
            this = ms_EmptyMsg;
        }
    }

    public partial class CanSocket
    {
        /// <summary>
        /// If opening the socket fails, Check throws before anything is allocated. If reading the
        /// capabilities fails, Cleanup releases the socket and frees the block before the error is
        /// thrown.
        /// </summary>
        internal unsafe CanSocket(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(bPortNo, VciBusType.Can, busTypeIndex)
        {
            global::ICanSocket* pSocket;
            NativeMethods.Check(NativeMethods.balOpenCanSocket(pBalObj, bPortNo, out pSocket));
            m_pSocket = pSocket;
            m_psCanCap = (global::_CANCAPABILITIES*)Marshal.AllocHGlobal(sizeof(global::_CANCAPABILITIES));
            int result = NativeMethods.canSocketGetCaps(pSocket, m_psCanCap);
            if (result != 0)
            {
                Cleanup();
                NativeMethods.Check(result);
            }
        }

        public unsafe CanFeatures Features
        {
            get
            {
                // Only Cleanup frees the capabilities block, so a null block means the socket has
                // been cleaned up.
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return (CanFeatures)m_psCanCap->dwFeatures;
            }
        }

        /// <summary>
        /// Creates a native message channel on this socket's controller.
        /// </summary>
        internal unsafe global::ICanChannel* CreateChannel(bool exclusive)
        {
            if (null == m_pSocket)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            global::ICanChannel* pChannel;
            // The native call takes the exclusive flag as an int, 1 or 0. The returned channel
            // pointer belongs to the caller, which must release it, as CanChannel.Cleanup does.
            NativeMethods.Check(NativeMethods.canSocketCreateChannel(m_pSocket, exclusive ? 1 : 0, out pChannel));
            return pChannel;
        }

        private unsafe void Cleanup()
        {
            if (null != m_pSocket)
            {
                NativeMethods.vciRelease(m_pSocket);
                m_pSocket = null;
            }
            if (null != m_psCanCap)
            {
                Marshal.FreeHGlobal((IntPtr)m_psCanCap);
                m_psCanCap = null;
            }
        }
    }

    internal partial class CanChannel
    {
        /// <summary>
        /// The native channel exists from Initialize on; before that every member throws.
        /// </summary>
        private unsafe global::ICanChannel* Channel
        {
            get
            {
                if (null == m_pCanChn)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return m_pCanChn;
            }
        }

        public virtual unsafe CanChannelStatus ChannelStatus
        {
            get
            {
                global::_CANCHANSTATUS sStatus;
                NativeMethods.Check(NativeMethods.canChannelGetStatus(Channel, &sStatus));
                CanChannelStatus aStatus = default(CanChannelStatus);
                // Only the activated flag is copied, and any nonzero native value counts as
                // activated.
                aStatus.m_fActivated = sStatus.fActivated != 0;
                return aStatus;
            }
        }

        public virtual unsafe void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive)
        {
            // Reads the field directly because the Channel guard would throw before the channel
            // exists. Only the first call creates the channel and stores exclusive. Later calls
            // keep the existing channel and ignore exclusive, but still reinitialize the FIFO
            // sizes.
            if (null == m_pCanChn)
            {
                m_pCanChn = CreateChannel(exclusive);
                m_fExOpen = exclusive;
            }
            NativeMethods.Check(NativeMethods.canChannelInitialize(m_pCanChn, receiveFifoSize, transmitFifoSize));
        }

        public virtual unsafe void Activate()
        {
            // Throws ObjectDisposedException if Initialize has not run yet, since the channel is
            // created there.
            NativeMethods.Check(NativeMethods.canChannelActivate(Channel));
        }

        public virtual unsafe void Deactivate()
        {
            NativeMethods.Check(NativeMethods.canChannelDeactivate(Channel));
        }

        private unsafe void Cleanup()
        {
            // Releases only the native channel; readers and writers obtained from it hold their
            // own pointers and release them in their own Cleanup.
            if (null != m_pCanChn)
            {
                NativeMethods.vciRelease(m_pCanChn);
                m_pCanChn = null;
            }
        }
    }

    internal partial class CanMessageReader
    {
        /// <summary>
        /// Maximum number of messages fetched per native call in ReadMessages, and the size of its
        /// stack buffer.
        /// </summary>
        private const int ReadChunk = 64;

        internal unsafe CanMessageReader(global::ICanChannel* pChannel)
        {
            global::IFifoReader* pReader;
            // The reader owns the FIFO pointer it receives and releases it in Cleanup.
            NativeMethods.Check(NativeMethods.canChannelGetReader(pChannel, out pReader));
            m_pRxFifo = pReader;
        }

        private unsafe global::IFifoReader* Fifo
        {
            get
            {
                if (null == m_pRxFifo)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return m_pRxFifo;
            }
        }

        public unsafe ushort Threshold
        {
            set { NativeMethods.Check(NativeMethods.fifoReaderSetThreshold(Fifo, value)); }
        }

        public unsafe void AssignEvent(AutoResetEvent rxEvent)
        {
            // DangerousGetHandle passes the raw handle without adding a reference, so the event
            // must stay undisposed for as long as it is assigned.
            NativeMethods.Check(NativeMethods.fifoReaderAssignEvent(Fifo, rxEvent.SafeWaitHandle.DangerousGetHandle()));
        }

        /// <summary>
        /// Takes the oldest message; false when the FIFO is empty.
        /// </summary>
        public unsafe bool ReadMessage(out ICanMessage message)
        {
            mgdCANMSG sMsg;
            ushort count;
            // Asks for at most one message, written into the single local record.
            NativeMethods.Check(NativeMethods.fifoReaderGetMessages(Fifo, &sMsg, 1, out count));
            message = null;
            if (count == 0)
            {
                return false;
            }
            CanMessage aMsg = default(CanMessage);
            aMsg.SetValue(sMsg);
            message = aMsg;
            return true;
        }

        /// <summary>
        /// Takes every message now in the FIFO and returns how many there were.
        /// </summary>
        public unsafe int ReadMessages(out ICanMessage[] messages)
        {
            List<ICanMessage> aList = new List<ICanMessage>();
            mgdCANMSG* pMsgs = stackalloc mgdCANMSG[ReadChunk];
            ushort count;
            // A call that fills the whole chunk may have left more behind, so the loop asks again,
            // and a short call ends it. For example, 150 waiting messages take calls returning 64,
            // 64 and 22. Exactly 64 take a second call that returns 0. An empty FIFO yields an
            // empty array and 0.
            do
            {
                NativeMethods.Check(NativeMethods.fifoReaderGetMessages(Fifo, pMsgs, ReadChunk, out count));
                for (int i = 0; i < count; i++)
                {
                    CanMessage aMsg = default(CanMessage);
                    aMsg.SetValue(pMsgs[i]);
                    aList.Add(aMsg);
                }
            }
            while (count == ReadChunk);
            messages = aList.ToArray();
            return messages.Length;
        }

        private unsafe void Cleanup()
        {
            if (null != m_pRxFifo)
            {
                NativeMethods.vciRelease(m_pRxFifo);
                m_pRxFifo = null;
            }
        }
    }

    internal partial class CanMessageWriter
    {
        internal unsafe CanMessageWriter(global::ICanChannel* pChannel)
        {
            global::IFifoWriter* pWriter;
            NativeMethods.Check(NativeMethods.canChannelGetWriter(pChannel, out pWriter));
            m_pTxFifo = pWriter;
        }

        private unsafe global::IFifoWriter* Fifo
        {
            get
            {
                if (null == m_pTxFifo)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return m_pTxFifo;
            }
        }

        public unsafe ushort Threshold
        {
            set { NativeMethods.Check(NativeMethods.fifoWriterSetThreshold(Fifo, value)); }
        }

        /// <summary>
        /// Takes a message made by the message factory.
        /// </summary>
        public unsafe bool SendMessage(ICanMessage message)
        {
            // The cast needs a CanMessage behind the interface; any other implementation throws
            // InvalidCastException.
            mgdCANMSG sMsg = ((CanMessage)message).ToCANMSG();
            int result = NativeMethods.fifoWriterPutMessage(Fifo, &sMsg);
            // Done must be tested before Check, which would throw on it; it means the message was
            // not queued.
            if (result == NativeMethods.Done)
            {
                return false;
            }
            NativeMethods.Check(result);
            return true;
        }

        private unsafe void Cleanup()
        {
            if (null != m_pTxFifo)
            {
                NativeMethods.vciRelease(m_pTxFifo);
                m_pTxFifo = null;
            }
        }
    }

    internal partial class CanControl
    {
        internal unsafe CanControl(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            global::ICanControl* pControl;
            // On failure, the socket already opened by the base constructor is disposed before
            // Check throws, and m_pCanCtl stays null.
            int result = NativeMethods.balOpenCanControl(pBalObj, bPortNo, out pControl);
            if (result != 0)
            {
                base.Dispose(true);
                NativeMethods.Check(result);
            }
            m_pCanCtl = pControl;
        }

        private unsafe global::ICanControl* Control
        {
            get
            {
                if (null == m_pCanCtl)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return m_pCanCtl;
            }
        }

        /// <summary>
        /// Sets the operating mode and the bit rate of the stopped controller.
        /// </summary>
        public virtual unsafe void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate)
        {
            // The bit rate is split into two bytes: 0x1234 goes out as 0x12 for the first timing
            // byte and 0x34 for the second.
            NativeMethods.Check(NativeMethods.canControlInitLine(Control, (byte)operatingMode, (byte)((ushort)bitrate >> 8), (byte)bitrate));
        }

        /// <summary>
        /// An identifier passes when it equals code in every bit that is set in mask.
        /// </summary>
        public virtual unsafe void SetAccFilter(CanFilter select, uint code, uint mask)
        {
            // The filter selector is narrowed to a byte for the native call.
            NativeMethods.Check(NativeMethods.canControlSetAccFilter(Control, (byte)select, code, mask));
        }

        public virtual unsafe void StartLine()
        {
            NativeMethods.Check(NativeMethods.canControlStartLine(Control));
        }

        public virtual unsafe void ResetLine()
        {
            NativeMethods.Check(NativeMethods.canControlResetLine(Control));
        }

        private unsafe void Cleanup()
        {
            if (null != m_pCanCtl)
            {
                NativeMethods.vciRelease(m_pCanCtl);
                m_pCanCtl = null;
            }
        }
    }

    public partial class CanScheduler
    {
        internal unsafe CanScheduler(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            global::ICanScheduler* pScheduler;
            int result = NativeMethods.balOpenCanScheduler(pBalObj, bPortNo, out pScheduler);
            // Same failure path as CanControl: the base socket is disposed and the scheduler
            // pointer stays null.
            if (result != 0)
            {
                base.Dispose(true);
                NativeMethods.Check(result);
            }
            m_pCanShd = pScheduler;
            // Starts empty so that InternalAddMessage can grow it by handle and ResetScheduler can
            // iterate it.
            m_aCtxMsg = new CanCyclicTXMsg[0];
        }

        private unsafe global::ICanScheduler* Scheduler
        {
            get
            {
                if (null == m_pCanShd)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                return m_pCanShd;
            }
        }

        public virtual unsafe void Resume()
        {
            NativeMethods.Check(NativeMethods.canSchedulerResume(Scheduler));
        }

        /// <summary>
        /// Removes every message from the native scheduler; the messages register again on their
        /// next Start.
        /// </summary>
        private unsafe void ResetScheduler()
        {
            // The native reset runs first, so if it throws, the managed handles and statuses stay
            // as they were.
            NativeMethods.Check(NativeMethods.canSchedulerReset(Scheduler));
            foreach (CanCyclicTXMsg aMsg in m_aCtxMsg)
            {
                if (null != aMsg)
                {
                    // With NoHandle and the dirty mark, the message is in the same unregistered
                    // state that CanCyclicTXMsg.Cleanup produces.
                    aMsg.m_wHandle = CanCyclicTXMsg.NoHandle;
                    aMsg.m_isDirty = true;
                    aMsg.SetStat(CanCyclicTXStatus.Empty);
                }
            }
            m_aCtxMsg = new CanCyclicTXMsg[0];
        }

        internal unsafe void InternalAddMessage(CanCyclicTXMsg msg)
        {
            // The native scheduler chooses the handle and writes it straight into the message.
            NativeMethods.Check(NativeMethods.canSchedulerAddMessage(Scheduler, ref msg.m_CanMsg, out msg.m_wHandle));
            // The array is indexed by handle and grows to fit. Handle 3 on an empty array resizes
            // it to 4, leaving slots 0 to 2 null; Array.Resize keeps the existing entries.
            if (msg.m_wHandle >= m_aCtxMsg.Length)
            {
                Array.Resize(ref m_aCtxMsg, msg.m_wHandle + 1);
            }
            m_aCtxMsg[msg.m_wHandle] = msg;
        }

        /// <summary>
        /// A message that is not registered is left alone.
        /// </summary>
        internal unsafe void InternalRemMessage(CanCyclicTXMsg msg)
        {
            if (msg.m_wHandle == CanCyclicTXMsg.NoHandle)
            {
                return;
            }
            // If the native removal throws, the slot, handle and status are left unchanged.
            NativeMethods.Check(NativeMethods.canSchedulerRemMessage(Scheduler, msg.m_wHandle));
            m_aCtxMsg[msg.m_wHandle] = null;
            msg.m_wHandle = CanCyclicTXMsg.NoHandle;
            msg.SetStat(CanCyclicTXStatus.Empty);
        }

        internal unsafe void InternalStartMessage(CanCyclicTXMsg msg, ushort repeatCount)
        {
            // The status becomes Busy only after the native start succeeds; repeatCount goes to
            // the scheduler unchanged.
            NativeMethods.Check(NativeMethods.canSchedulerStartMessage(Scheduler, msg.m_wHandle, repeatCount));
            msg.SetStat(CanCyclicTXStatus.Busy);
        }

        internal unsafe void InternalStopMessage(CanCyclicTXMsg msg)
        {
            NativeMethods.Check(NativeMethods.canSchedulerStopMessage(Scheduler, msg.m_wHandle));
            // As with start, the status changes only after the native call succeeds.
            msg.SetStat(CanCyclicTXStatus.Done);
        }

        /// <summary>
        /// Detaches the messages, which then throw on Start and Stop.
        /// </summary>
        private unsafe void Cleanup()
        {
            // Messages keep their own pointer to the scheduler; clearing it first stops them from
            // reaching the native object that is about to be released.
            if (null != m_aCtxMsg)
            {
                foreach (CanCyclicTXMsg aMsg in m_aCtxMsg)
                {
                    if (null != aMsg)
                    {
                        aMsg.m_pCanShd = null;
                    }
                }
                // A null array makes a second Cleanup skip this block.
                m_aCtxMsg = null;
            }
            if (null != m_pCanShd)
            {
                NativeMethods.vciRelease(m_pCanShd);
                m_pCanShd = null;
            }
        }
    }

    public sealed partial class CanCyclicTXMsg
    {
        /// <summary>
        /// Sentinel kept in m_wHandle while a message has no scheduler slot; InternalRemMessage
        /// tests it to skip unregistered messages.
        /// </summary>
        internal const ushort NoHandle = 0xFFFF;

        /// <summary>
        /// Back to a blank, unregistered message; the next Start registers it.
        /// </summary>
        private void Cleanup()
        {
            m_CanMsg = default(mgdCANCYCLICTXMSG);
            m_wHandle = NoHandle;
            m_eStatus = CanCyclicTXStatus.Empty;
            m_isDirty = true;
        }
    }
}
