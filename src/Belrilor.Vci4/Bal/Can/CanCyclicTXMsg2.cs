/*
 * Holds one cyclic transmit entry for a CanScheduler2. Setters edit a local message record and
 * flag real changes. Start re-registers a changed entry by removing and adding it again, then
 * starts it with a repeat count, while Stop goes straight to the scheduler. Start and Stop throw
 * ObjectDisposedException when the scheduler reference is null. Reset, Clear and Dispose all lead
 * to Reset, which unregisters when a scheduler is set and always calls Cleanup.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using Belrilor.Vci4;
using Belrilor.Vci4.Bal;
using Belrilor.Vci4.Bal.Can;

namespace Belrilor.Vci4.Bal.Can
{
    public sealed partial class CanCyclicTXMsg2: ICanCyclicTXMsg2, IDisposable
    {
                internal CanScheduler2 m_pCanShd;
        internal mgdCANCYCLICTXMSG2 m_CanMsg;
        internal ushort m_wHandle;
        internal CanCyclicTXStatus m_eStatus;
        /// <summary>
        /// Raised by any setter whose value differs from the stored one and lowered only by Start
        /// once the entry is re-registered.
        /// </summary>
        internal bool m_isDirty;

        /// <summary>
        /// Not tied to m_CanMsg: reads give 0 and writes are dropped.
        /// </summary>
        public uint TimeStamp
        {
            get
            {
                return 0;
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
                // Same value leaves the flag untouched; a different one sets it. For example,
                // dwMsgId 0x200 written with 0x200 stays clean, but 0x201 marks it dirty.
                m_isDirty = (m_isDirty || (m_CanMsg.dwMsgId != value));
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
                m_isDirty = (m_isDirty || (m_CanMsg.wCycleTime != value));
                m_CanMsg.wCycleTime = value;
            }
        }

        public CanCyclicTXIncMode AutoIncrementMode
        {
            set
            {
                m_isDirty = (m_isDirty || (m_CanMsg.bIncrMode != (byte)value));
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
                // Index range is 0 to 63 here; 64 or more throws and the stored index keeps its
                // old value.
                if (value < 64)
                {
                    m_isDirty = (m_isDirty || (m_CanMsg.bByteIndex != (byte)value));
                    m_CanMsg.bByteIndex = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("index");
                }
            }
        }

        public void Start(ushort repeatCount)
        {

            if (null != m_pCanShd)
            {
                // New settings reach the scheduler only by removing and re-adding the entry, and
                // the flag is cleared after both calls.
                if (m_isDirty)
                {
                    m_pCanShd.InternalRemMessage(this);
                    m_pCanShd.InternalAddMessage(this);
                    m_isDirty = false;
                }
                // Runs on every Start, changed or not.
                m_pCanShd.InternalStartMessage(this, repeatCount);
            }
            else
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
        }

        public void Stop()
        {

            if (null != m_pCanShd)
            {
                m_pCanShd.InternalStopMessage(this);
            }
            else
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
        }

        public void Reset()
        {

            if (null != m_pCanShd)
            {
                // Skipped when no scheduler is set, while Cleanup still runs.
                m_pCanShd.InternalRemMessage(this);
            }
            Cleanup();
        }

        internal void SetStat(CanCyclicTXStatus status)
        {
            m_eStatus = status;
        }

        private void DestroyInstance()
        {
            Reset();
        }

        /// <seealso cref="ICanCyclicTXMsg2.Clear"/>
        public void Clear()
        {
            Reset();
        }

        public sealed override int GetHashCode()
        {
            // Unchecked cast in the default context, so 0xFFFFFFFF gives -1; the hash follows the
            // identifier alone.
            return (int)Identifier;
        }

        public CanCyclicTXMsg2(CanScheduler2 pSched)
        {
            m_pCanShd = pSched;
            Cleanup();
        }

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // With disposing false nothing is done here.
                DestroyInstance();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Follows the disposing pass so no finalizer runs afterward.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
