/*
 * Models a cyclic CAN transmit message owned by a CanScheduler, together with the scheduler's
 * AddMessage and disposal. Setters write the raw mgdCANMSG fields and raise m_isDirty only when a
 * value actually changes. Start then removes and re-adds the message with the scheduler before
 * starting it. Reset, Clear and Dispose all end in removal plus Cleanup, while Start and Stop
 * throw ObjectDisposedException when no scheduler is referenced.
 */
namespace Belrilor.Vci4.Bal.Can
{
    public sealed partial class CanCyclicTXMsg : ICanCyclicTXMsg, global::System.IDisposable
    {
        internal void SetStat(CanCyclicTXStatus status)
        {
            m_eStatus = status;
        }

        private void Destroy()
        {
            Reset();
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
                Destroy();
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }

        public uint TimeStamp
        {
            get
            {
                // Always reads zero. The setter discards the value and does not mark the message
                // dirty.
                return 0U;
            }
            set
            {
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
                // The |= keeps an earlier change pending. With dwMsgId at 0x100, assigning 0x100
                // leaves m_isDirty as it was, assigning 0x101 sets it, and only Start clears it.
                m_isDirty |= m_CanMsg.dwMsgId != value;
                m_CanMsg.dwMsgId = value;
            }
        }
        public ushort CycleTicks
        {
            get
            {
                return m_CanMsg.wCycleTime;
            }
            set
            {
                m_isDirty |= m_CanMsg.wCycleTime != value;
                m_CanMsg.wCycleTime = value;
            }
        }
        public CanCyclicTXIncMode AutoIncrementMode
        {
            set
            {
                m_isDirty |= m_CanMsg.bIncrMode != (byte)value;
                m_CanMsg.bIncrMode = (byte)value;
            }
        }
        public byte AutoIncrementIndex
        {
            get
            {
                return m_CanMsg.bByteIndex;
            }
            set
            {
                // Accepts 0 to 7. A value of 8 or more throws ArgumentOutOfRangeException before
                // the field or the dirty flag changes.
                if (value < 8)
                {
                    m_isDirty |= m_CanMsg.bByteIndex != value;
                    m_CanMsg.bByteIndex = value;
                }
                else
                {
                    throw new global::System.ArgumentOutOfRangeException("index");
                }
            }
        }

        public void Start(ushort repeatCount)
        {
            if (null != m_pCanShd)
            {
                // Removing and then adding hands the scheduler the current settings. The flag is
                // cleared only after both calls return.
                if (m_isDirty)
                {
                    m_pCanShd.InternalRemMessage(this);
                    m_pCanShd.InternalAddMessage(this);
                    m_isDirty = false;
                }
                m_pCanShd.InternalStartMessage(this, repeatCount);
            }
            else
                throw new System.ObjectDisposedException(this.GetType().FullName);
            System.GC.KeepAlive(this);
        }
        public void Stop()
        {
            if (null != m_pCanShd)
            {
                m_pCanShd.InternalStopMessage(this);
            }
            else
                throw new System.ObjectDisposedException(this.GetType().FullName);
            System.GC.KeepAlive(this);
        }
        /// <summary>
        /// Does not throw when no scheduler is referenced. It skips removal and still runs Cleanup.
        /// </summary>
        public void Reset()
        {
            if (null != m_pCanShd)
            {
                m_pCanShd.InternalRemMessage(this);
            }
            this.Cleanup();
        }
        public void Clear()
        {
            Reset();
        }
        /// <summary>
        /// The cast reinterprets the bits: Identifier 0x1FFFFFFF gives 536870911, while 0x80000000
        /// gives int.MinValue.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return (int)Identifier;
        }

        public CanCyclicTXMsg(CanScheduler pSched)
        {
            m_pCanShd = pSched;
            this.Cleanup();
        }

        internal CanScheduler m_pCanShd;
        internal mgdCANCYCLICTXMSG m_CanMsg;
        internal ushort m_wHandle;
        internal CanCyclicTXStatus m_eStatus;
        internal bool m_isDirty;
    }

    public partial class CanScheduler : CanSocket, ICanScheduler
    {
        private void Destroy() { Cleanup(); }
        public virtual ICanCyclicTXMsg AddMessage()
        {
            return new CanCyclicTXMsg(this);
        }
        /// <summary>
        /// Destroy runs inside the try, so base.Dispose(true) still runs if Cleanup throws. The
        /// finalizer path skips Destroy and only disposes the base.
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

        private unsafe global::ICanScheduler* m_pCanShd;
        private CanCyclicTXMsg[] m_aCtxMsg;
    }
}
