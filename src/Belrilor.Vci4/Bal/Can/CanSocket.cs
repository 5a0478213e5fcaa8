/*
 * Exposes the CAN controller's capabilities as read-only properties, each read from a native
 * capability block through m_psCanCap. The timer properties return raw divisor and tick fields
 * unchanged. The Supports properties each test one bit of the block's feature mask. A null
 * m_psCanCap counts as released, and every getter then throws ObjectDisposedException instead of
 * dereferencing it. Dispose releases this class's native data first and then always hands off to
 * BalResource.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Belrilor.Vci4.Bal.Can
{
    public partial class CanSocket : BalResource , ICanSocket
    {

        #region Private data members

        /// <summary>
        /// Native socket interface pointer wrapped by this object.
        /// </summary>
        private unsafe global::ICanSocket* m_pSocket;

        /// <summary>
        /// Native capability block that every property getter reads; every getter treats a null
        /// value as disposed.
        /// </summary>
        private unsafe global::_CANCAPABILITIES* m_psCanCap;

        #endregion

        #region Properties

        public unsafe uint ClockFrequency
        {

            get
            {
                // The check has to come before the field read, since reading through a null
                // m_psCanCap would dereference a null native pointer rather than throw
                // ObjectDisposedException.
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Returned exactly as the native block holds it, with no scaling or unit
                // conversion.
                return m_psCanCap->dwClockFreq;
            }
        }

        public unsafe uint TimeStampCounterDivisor
        {

            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Raw dwTscDivisor value, passed through unchanged like the other timer fields.
                return m_psCanCap->dwTscDivisor;
            }
        }

        public unsafe uint CyclicMessageTimerDivisor
        {

            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Raw dwCmsDivisor value; any conversion into time units is left to the caller.
                return m_psCanCap->dwCmsDivisor;
            }
        }

        public unsafe uint MaxCyclicMessageTicks
        {

            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // The upper tick limit is passed through as stored; this getter does not compare
                // it with any other field.
                return m_psCanCap->dwCmsMaxTicks;
            }
        }

        public unsafe uint DelayedTXTimerDivisor
        {

            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Raw dwDtxDivisor value, passed through unchanged.
                return m_psCanCap->dwDtxDivisor;
            }
        }

        public unsafe uint MaxDelayedTXTicks
        {

            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Raw dwDtxMaxTicks value; the caller applies it against DelayedTXTimerDivisor if
                // needed.
                return m_psCanCap->dwDtxMaxTicks;
            }
        }

        public unsafe bool SupportsStdOrExtFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
				GC.KeepAlive(this);

                // Each Supports property masks one bit of dwFeatures. For example, dwFeatures
                // 0x0005 has bits 0x0001 and 0x0004 set, so this property and SupportsRemoteFrames
                // return true while SupportsStdAndExtFrames returns false.
                return (0 != (m_psCanCap->dwFeatures & 0x0001));
            }
        }

        public unsafe bool SupportsStdAndExtFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0002 is tested on its own, independent of bit 0x0001: a mask of 0x0002
                // alone makes this true and SupportsStdOrExtFrames false.
                return (0 != (m_psCanCap->dwFeatures & 0x0002));
            }
        }

        public unsafe bool SupportsRemoteFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0004 of the feature mask; any other set bits do not affect the result.
                return (0 != (m_psCanCap->dwFeatures & 0x0004));
            }
        }

        public unsafe bool SupportsErrorFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0008; with dwFeatures 0x0008 this is the only Supports property that
                // returns true.
                return (0 != (m_psCanCap->dwFeatures & 0x0008));
            }
        }

        public unsafe bool SupportsBusLoadComputation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }

                GC.KeepAlive(this);

                // Bit 0x0010; with dwFeatures 0x0030, both this property and
                // SupportsExactMessageFilter return true.
                return (0 != (m_psCanCap->dwFeatures & 0x0010));
            }
        }

        public unsafe bool SupportsExactMessageFilter
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0020 of the feature mask.
                return (0 != (m_psCanCap->dwFeatures & 0x0020));
            }
        }

        public unsafe bool SupportsListenOnlyMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0040; a mask of 0 makes this and every other Supports property false.
                return (0 != (m_psCanCap->dwFeatures & 0x0040));
            }
        }

        public unsafe bool SupportsCyclicMessageScheduler
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Unlike its neighbours, this property takes its bit from the
                // CanFeatures.Scheduler enum value rather than a literal, so a change to that enum
                // changes what is tested here.
                return (0 != (m_psCanCap->dwFeatures & (uint)CanFeatures.Scheduler));
            }
        }

        public unsafe bool SupportsErrorFrameGeneration
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0100 is tested separately from bit 0x0200: a mask of 0x0300 makes both
                // this and SupportsDelayedTransmission true.
                return (0 != (m_psCanCap->dwFeatures & 0x0100));
            }
        }

        public unsafe bool SupportsDelayedTransmission
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                // Bit 0x0200, the highest bit that any property here tests; higher bits in
                // dwFeatures are ignored by all of them.
                return (0 != (m_psCanCap->dwFeatures & 0x0200));
            }
        }

        #endregion

  
        /// <summary>
        /// The native release is done by Cleanup, which both dispose paths here reach only when
        /// fDisposing is true.
        /// </summary>
        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        /// <summary>
        /// Runs ReleaseResources, then BalResource.Dispose(true); the finally block keeps the base
        /// release even if Cleanup throws. With fDisposing false, only the base is called.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool fDisposing)
        {

            if (fDisposing)
            {
                // Free any other managed objects here.
                //
                try
                {

                    ReleaseResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion
    }
}
