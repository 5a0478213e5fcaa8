/*
 * Reports controller capabilities by reading a native capability record through m_psCanCap. Every
 * getter first treats a null record pointer as disposed and throws ObjectDisposedException, then
 * keeps this object alive with GC.KeepAlive and reads from the record. Clock rates, divisors and
 * tick limits come back as uint, bitrate limits are copied into new CanBitrate2 values, and each
 * Supports property tests one CanFeatures flag against the features word. Disposal runs Cleanup
 * and then releases the BalResource base even if Cleanup throws.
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
    public partial class CanSocket2: BalResource, ICanSocket2
    {
        private unsafe global::ICanSocket2* m_pSocket;
        /// <summary>
        /// Capability record behind every getter; the getters only read through it and never write.
        /// </summary>
        private unsafe _CANCAPABILITIES2* m_psCanCap;
        private void DestroyInstance()
        {
            Cleanup();
        }
        
        /// <seealso cref="ICanSocket2.CanClockFrequency"/>
        public virtual unsafe uint CanClockFrequency
        {
            get
            {
                // The exception names the runtime type through GetType().FullName, so a subclass
                // reports its own name.
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Keeps this instance reachable through the read, so it can't be finalized
                // mid-call.
                GC.KeepAlive(this);
                // Cast to uint so the public type stays fixed whatever width the native field has.
                return (uint)(m_psCanCap->m_dwClockFreq);
            }
        }

        /// <seealso cref="ICanSocket2.MinimumArbitrationBitrate"/>
        public virtual unsafe CanBitrate2 MinimumArbitrationBitrate
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Copies mode, bit rate, TSEG1, TSEG2, SJW and SAM from m_MinArbiBitrate into a
                // new CanBitrate2. m_wMode converts to CanBitrateMode whether or not the enum
                // names that value.
                CanBitrate2 bitrate = new CanBitrate2((CanBitrateMode)(m_psCanCap->m_MinArbiBitrate.m_wMode), m_psCanCap->m_MinArbiBitrate.m_dwBPS, m_psCanCap->m_MinArbiBitrate.m_wTSEG1, m_psCanCap->m_MinArbiBitrate.m_wTSEG2, m_psCanCap->m_MinArbiBitrate.m_wSJW, m_psCanCap->m_MinArbiBitrate.m_wSAM);
                // Placed after the six reads so this object can't be finalized while they run.
                GC.KeepAlive(this);
                return bitrate;
            }
        }

        /// <seealso cref="ICanSocket2.MaximumArbitrationBitrate"/>
        public virtual unsafe CanBitrate2 MaximumArbitrationBitrate
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Same six-field copy as MinimumArbitrationBitrate, taken from m_MaxArbiBitrate.
                CanBitrate2 bitrate = new CanBitrate2((CanBitrateMode)(m_psCanCap->m_MaxArbiBitrate.m_wMode), m_psCanCap->m_MaxArbiBitrate.m_dwBPS, m_psCanCap->m_MaxArbiBitrate.m_wTSEG1, m_psCanCap->m_MaxArbiBitrate.m_wTSEG2, m_psCanCap->m_MaxArbiBitrate.m_wSJW, m_psCanCap->m_MaxArbiBitrate.m_wSAM);
                GC.KeepAlive(this);
                return bitrate;
            }
        }

        /// <seealso cref="ICanSocket2.MinimumFastDataBitrate"/>
        public virtual unsafe CanBitrate2 MinimumFastDataBitrate
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Same six-field copy, taken from m_MinDataBitrate.
                CanBitrate2 bitrate = new CanBitrate2((CanBitrateMode)(m_psCanCap->m_MinDataBitrate.m_wMode), m_psCanCap->m_MinDataBitrate.m_dwBPS, m_psCanCap->m_MinDataBitrate.m_wTSEG1, m_psCanCap->m_MinDataBitrate.m_wTSEG2, m_psCanCap->m_MinDataBitrate.m_wSJW, m_psCanCap->m_MinDataBitrate.m_wSAM);
                GC.KeepAlive(this);
                return bitrate;
            }
        }

        /// <seealso cref="ICanSocket2.MaximumFastDataBitrate"/>
        public virtual unsafe CanBitrate2 MaximumFastDataBitrate
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Same six-field copy, taken from m_MaxDataBitrate.
                CanBitrate2 bitrate = new CanBitrate2((CanBitrateMode)(m_psCanCap->m_MaxDataBitrate.m_wMode), m_psCanCap->m_MaxDataBitrate.m_dwBPS, m_psCanCap->m_MaxDataBitrate.m_wTSEG1, m_psCanCap->m_MaxDataBitrate.m_wTSEG2, m_psCanCap->m_MaxDataBitrate.m_wSJW, m_psCanCap->m_MaxDataBitrate.m_wSAM);
                GC.KeepAlive(this);
                return bitrate;
            }
        }

        /// <seealso cref="ICanSocket2.TimeStampCounterClockFrequency"/>
        public virtual unsafe uint TimeStampCounterClockFrequency
        {
            get
            {
                // Null check comes first, so a disposed object throws instead of dereferencing.
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Field value returned as stored, with no scaling applied.
                return (uint)(m_psCanCap->m_dwTSClockFreq);
            }
        }

        /// <seealso cref="ICanSocket2.TimeStampCounterDivisor"/>
        public virtual unsafe uint TimeStampCounterDivisor
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Returned as stored; a stored 0 reaches the caller unchanged.
                return (uint)(m_psCanCap->m_dwTSDivisor);
            }
        }

        /// <seealso cref="ICanSocket2.CyclicMessageTimerClockFrequency"/>
        public virtual unsafe uint CyclicMessageTimerClockFrequency
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Read fresh on every call; nothing is cached in managed fields.
                return (uint)(m_psCanCap->m_dwCycTMRClockFreq);
            }
        }

        /// <seealso cref="ICanSocket2.CyclicMessageTimerDivisor"/>
        public virtual unsafe uint CyclicMessageTimerDivisor
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Returned as stored, including 0.
                return (uint)(m_psCanCap->m_dwCycTMRDivisor);
            }
        }
        
        /// <seealso cref="ICanSocket2.MaxCyclicMessageTicks"/>
        public virtual unsafe uint MaxCyclicMessageTicks
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Plain pass-through of m_dwMaxCyclicMsgTicks.
                return (uint)(m_psCanCap->m_dwMaxCyclicMsgTicks);
            }
        }
        
        /// <seealso cref="ICanSocket2.DelayedTXTimerClockFrequency"/>
        public virtual unsafe uint DelayedTXTimerClockFrequency
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Plain pass-through of m_dwDlyTXTMRClockFreq.
                return (uint)(m_psCanCap->m_dwDlyTXTMRClockFreq);
            }
        }
        
        /// <seealso cref="ICanSocket2.DelayedTXTimerDivisor"/>
        public virtual unsafe uint DelayedTXTimerDivisor
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Returned as stored; a 0 is not replaced.
                return (uint)(m_psCanCap->m_dwDlyTXTMRDivisor);
            }
        }

        /// <seealso cref="ICanSocket2.MaxDelayedTXTicks"/>
        public virtual unsafe uint MaxDelayedTXTicks
        {
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Plain pass-through of m_dwMaxDlyTXTicks.
                return (uint)(m_psCanCap->m_dwMaxDlyTXTicks);
            }
        }

        /// <seealso cref="ICanSocket2.SupportsStdOrExtFrames"/>
        public virtual unsafe bool SupportsStdOrExtFrames
        {
            // U1 marshals this bool as a single byte for callers across interop.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                // Reachable only after the null check, so the features word is read from a live
                // record.
                GC.KeepAlive(this);
                // Any set bit of the flag gives true.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.StdOrExtFrames));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsStdAndExtFrames"/>
        public virtual unsafe bool SupportsStdAndExtFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Read independently of SupportsStdOrExtFrames, so the two can both be true at
                // once.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.StdAndExtFrames));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsRemoteFrames"/>
        public virtual unsafe bool SupportsRemoteFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // A features word of 0 makes this and every other Supports property false.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.RemoteFrames));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsErrorFrames"/>
        public virtual unsafe bool SupportsErrorFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // The mask result is compared with 0, so the flag's bit position does not matter
                // to the bool.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.ErrorFrames));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsBusLoadComputation"/>
        public virtual unsafe bool SupportsBusLoadComputation
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // The features word is re-read on each call; nothing is cached.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.BusLoad));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsExactMessageFilter"/>
        public virtual unsafe bool SupportsExactMessageFilter
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // False whenever the ExactMsgFilter bits are all clear, whatever other bits are
                // set.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.ExactMsgFilter));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsListenOnlyMode"/>
        public virtual unsafe bool SupportsListenOnlyMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the ListenOnly flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.ListenOnly));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsCyclicMessageScheduler"/>
        public virtual unsafe bool SupportsCyclicMessageScheduler
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the CyclicMessages flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.CyclicMessages));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsErrorFrameGeneration"/>
        public virtual unsafe bool SupportsErrorFrameGeneration
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the ErrCreation flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.ErrCreation));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsDelayedTransmission"/>
        public virtual unsafe bool SupportsDelayedTransmission
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the DelayedTxMessages flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.DelayedTxMessages));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsSingleShotMessages"/>
        public virtual unsafe bool SupportsSingleShotMessages
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the SingleShotMessages flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.SingleShotMessages));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsHighPriorityMessages"/>
        public virtual unsafe bool SupportsHighPriorityMessages
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the HighPriorityMessages flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.HighPriorityMessages));
            }
        }
       
        /// <seealso cref="ICanSocket2.SupportsAutoBaudrateDetection"/>
        public virtual unsafe bool SupportsAutoBaudrateDetection
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the AutoBaudrate flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.AutoBaudrate));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsExtendedDataLength"/>
        public virtual unsafe bool SupportsExtendedDataLength
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the ExtendedDataLength flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.ExtendedDataLength));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsFastDataRate"/>
        public virtual unsafe bool SupportsFastDataRate
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the FastDataRate flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.FastDataRate));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsIsoCanFdFrames"/>
        public virtual unsafe bool SupportsIsoCanFdFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Read independently of SupportsNonIsoCanFdFrames; each checks its own flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.IsoFDFrames));
            }
        }

        /// <seealso cref="ICanSocket2.SupportsNonIsoCanFdFrames"/>
        public virtual unsafe bool SupportsNonIsoCanFdFrames
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the NonIsoFDFrames flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.NonIsoFDFrames));
            }
        }
        
        /// <seealso cref="ICanSocket2.Supports64BitTimeStamps"/>
        public virtual unsafe bool Supports64BitTimeStamps
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (null == m_psCanCap)
                {
                    throw new System.ObjectDisposedException(GetType().FullName);
                }
                GC.KeepAlive(this);
                // Same mask test, against the Extended64BitTimeStamp flag.
                return 0 != ((m_psCanCap->m_dwFeatures) & (uint)(CanFeatures.Extended64BitTimeStamp));
            }
        }

        /// <summary>
        /// Cleanup runs before base.Dispose(true), and the finally makes the BalResource base
        /// release even if Cleanup throws. The finalizer path calls only base.Dispose(false).
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DestroyInstance();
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
    }
}
