/*
 * Defines the CAN message value types that wrap raw mgdCANMSG and mgdCANMSG2 records, plus the
 * disposal paths of the FIFO reader, the FIFO writer and the first-kind channel. CanMessage and
 * CanMessage2 expose the identifier and time of their raw record. Each converts to the other
 * record by copying identifier, time, info and eight data bytes field by field. Reader and writer
 * each keep a native FIFO pointer and an m_isCanChannel2 flag.
 */
namespace Belrilor.Vci4.Bal.Can
{
    public partial struct CanMessage : ICanMessage2
    {
        public uint TimeStamp
        {
            get
            {
                return m_CanMsg.dwTime;
            }
            set
            {
                m_CanMsg.dwTime = value;
            }
        }
        public uint Identifier
        {
            get
            {
                return m_CanMsg.dwMsgId;
            }
            set
            {
                m_CanMsg.dwMsgId = value;
            }
        }
        /// <summary>
        /// Runs once per type before first use, building the shared ms_EmptyMsg and clearing it
        /// through Clear.
        /// </summary>
        static CanMessage()
        {
            ms_EmptyMsg = new global::Belrilor.Vci4.Bal.Can.CanMessage();
            ms_EmptyMsg.Clear();
        }
        /// <summary>
        /// Hashes by identifier only, so two messages with the same identifier and different data
        /// collide; 0x123 hashes to 291.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)Identifier;
        }
        public mgdCANMSG ToCANMSG()
        {
            return m_CanMsg;
        }
        /// <summary>
        /// Builds the wider record from this one. Only the identifier, time, info and bData1 to
        /// bData8 are assigned; any further fields of mgdCANMSG2 keep their default values.
        /// </summary>
        public mgdCANMSG2 ToCANMSG2()
        {
            return new mgdCANMSG2
            {
                dwMsgId = m_CanMsg.dwMsgId,
                dwTime = m_CanMsg.dwTime,
                uMsgInfo = m_CanMsg.uMsgInfo,
                bData1 = m_CanMsg.bData1,
                bData2 = m_CanMsg.bData2,
                bData3 = m_CanMsg.bData3,
                bData4 = m_CanMsg.bData4,
                bData5 = m_CanMsg.bData5,
                bData6 = m_CanMsg.bData6,
                bData7 = m_CanMsg.bData7,
                bData8 = m_CanMsg.bData8
            };
        }
        /// <summary>
        /// Replaces the whole raw record at once, timestamp and identifier included.
        /// </summary>
        public void SetValue(mgdCANMSG rawmsg)
        {
            m_CanMsg = rawmsg;
        }

        private static global::Belrilor.Vci4.Bal.Can.CanMessage ms_EmptyMsg;
        internal global::Belrilor.Vci4.Bal.Can.mgdCANMSG m_CanMsg;
    }

    public partial struct CanMessage2 : ICanMessage2
    {
        public uint TimeStamp
        {
            get
            {
                return m_CanMsg.dwTime;
            }
            set
            {
                m_CanMsg.dwTime = value;
            }
        }
        public uint Identifier
        {
            get
            {
                return m_CanMsg.dwMsgId;
            }
            set
            {
                m_CanMsg.dwMsgId = value;
            }
        }
        static CanMessage2()
        {
            ms_EmptyMsg = new global::Belrilor.Vci4.Bal.Can.CanMessage2();
            ms_EmptyMsg.Clear();
        }
        public override int GetHashCode()
        {
            return (int)Identifier;
        }
        /// <summary>
        /// Narrows to the classic record by copying the same eleven fields. Anything in mgdCANMSG2
        /// beyond bData8 is not carried over.
        /// </summary>
        public mgdCANMSG ToCANMSG()
        {
            return new mgdCANMSG
            {
                dwMsgId = m_CanMsg.dwMsgId,
                dwTime = m_CanMsg.dwTime,
                uMsgInfo = m_CanMsg.uMsgInfo,
                bData1 = m_CanMsg.bData1,
                bData2 = m_CanMsg.bData2,
                bData3 = m_CanMsg.bData3,
                bData4 = m_CanMsg.bData4,
                bData5 = m_CanMsg.bData5,
                bData6 = m_CanMsg.bData6,
                bData7 = m_CanMsg.bData7,
                bData8 = m_CanMsg.bData8
            };
        }
        /// <summary>
        /// Returns the stored record as is, without a field-by-field copy.
        /// </summary>
        public mgdCANMSG2 ToCANMSG2()
        {
            return m_CanMsg;
        }
        public void SetValue(mgdCANMSG2 rawmsg)
        {
            m_CanMsg = rawmsg;
        }

        private static global::Belrilor.Vci4.Bal.Can.CanMessage2 ms_EmptyMsg;
        internal global::Belrilor.Vci4.Bal.Can.mgdCANMSG2 m_CanMsg;
    }

    internal partial class CanMessageReader : ICanMessageReader
    {
        private void Destroy()
        {
            this.Cleanup();
        }

        /// <summary>
        /// Only the disposing path runs Destroy; a call with false does nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
            }
        }

        /// <summary>
        /// Calls Dispose(true) and then SuppressFinalize, with KeepAlive holding this object
        /// reachable until both have run.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }

        private unsafe global::IFifoReader* m_pRxFifo;
        private bool m_isCanChannel2;
    }

    internal partial class CanMessageWriter : ICanMessageWriter
    {
        private void Destroy()
        {
            this.Cleanup();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }

        private unsafe global::IFifoWriter* m_pTxFifo;
        private bool m_isCanChannel2;
    }

    internal partial class CanChannel : CanSocket, ICanChannel
    {
        internal unsafe CanChannel(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            // The flag is set as the last step of the try. If an earlier step throws, the finally
            // disposes the base before the exception leaves the constructor.
            bool InitializeDone = false;
            try
            {
                m_pCanChn = null;
                InitializeDone = true;
            }
            finally
            {
                if (!InitializeDone)
                {
                    base.Dispose(true);
                }
            }
        }
        private void Destroy() { Cleanup(); }
        /// <summary>
        /// The try/finally guarantees base.Dispose(true) after Destroy even if Cleanup throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try { Destroy(); }
                finally { base.Dispose(true); }
            }
            else
                base.Dispose(false);
        }

        private unsafe global::ICanChannel* m_pCanChn;
        private bool m_fExOpen;
    }
}
