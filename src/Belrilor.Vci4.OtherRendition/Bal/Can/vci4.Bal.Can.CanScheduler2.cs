/*
 * Mirrors the classic cyclic message for the CanScheduler2 path, storing its settings in an
 * mgdCANMSG2 and accepting auto-increment indexes up to 63. Each setter flags m_isDirty only when
 * the stored raw field actually changes. Start turns that flag into a remove-and-add with the
 * scheduler before starting transmission. Disposal, Reset and Clear share one path: removal from
 * the scheduler if one is referenced, then Cleanup.
 */
namespace Belrilor.Vci4.Bal.Can
{
    public sealed partial class CanCyclicTXMsg2 : ICanCyclicTXMsg2, global::System.IDisposable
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
                // Not stored: gets return 0 and sets are ignored, so changing it never forces
                // re-registration.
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
                // Follows the same rule as Identifier. Assigning CycleTicks 10 over a stored 10
                // keeps m_isDirty unchanged, while assigning 20 sets it until Start clears it.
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
                // Accepts 0 to 63. A value of 64 or more throws ArgumentOutOfRangeException with
                // parameter name "index", leaving the field and the flag untouched.
                if (value < 64)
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
                // Re-registration happens only when a setter changed something, so repeated Start
                // calls on an unchanged message go straight to InternalStartMessage.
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
        /// Reached from Clear and from Dispose(true) via Destroy. A null scheduler skips removal
        /// instead of throwing.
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
        /// The hash equals the identifier bits, so messages with equal Identifier share a hash; for
        /// example, 0x7FF gives 2047.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return (int)Identifier;
        }

        public CanCyclicTXMsg2(CanScheduler2 pSched)
        {
            m_pCanShd = pSched;
            this.Cleanup();
        }

        internal CanScheduler2 m_pCanShd;
        internal mgdCANCYCLICTXMSG2 m_CanMsg;
        internal ushort m_wHandle;
        internal CanCyclicTXStatus m_eStatus;
        internal bool m_isDirty;
    }

    public partial class CanScheduler2 : CanSocket2, ICanScheduler2
    {
        private void Destroy() { Cleanup(); }
        public virtual ICanCyclicTXMsg2 AddMessage()
        {
            return new CanCyclicTXMsg2(this);
        }
        /// <summary>
        /// On dispose, Destroy runs inside the try so the base still disposes if Cleanup throws. On
        /// the finalizer path only the base runs.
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

        private unsafe global::ICanScheduler2* m_pCanShd;
        private CanCyclicTXMsg2[] m_aCtxMsg;
    }
}
