/*
 * Wraps a native CAN channel pointer on top of CanSocket2 and hands out message reader and writer
 * objects built around that pointer. Both accessors treat a null pointer as disposed and throw
 * ObjectDisposedException. Disposal runs Cleanup first and then releases the socket base.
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
    internal partial class CanChannel2: CanSocket2, ICanChannel2
    {
        /// <summary>
        /// Native channel pointer that every reader and writer is built from; null makes both
        /// accessors throw.
        /// </summary>
        private unsafe global::ICanChannel2* m_pCanChn;
        private bool m_fExOpen;
        internal unsafe CanChannel2(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            // Stays false if the body throws, so the finally block can tell that construction
            // failed and dispose the base that is already built.
            bool fCleanup = false;
            try
            {
                m_pCanChn = null;
                fCleanup = true;
            }
            finally
            {
                if (!fCleanup)
                {
                    // Reached only on a failed constructor, and it releases what base(...)
                    // acquired before the exception leaves.
                    base.Dispose(true);
                }
            }
        }
        private void DestroyInstance()
        {
            Cleanup();
        }

        /// <seealso cref="ICanChannel2.GetMessageReader"/>
        public virtual unsafe ICanMessageReader GetMessageReader()
        {
            var result = default(CanMessageReader);

            if (null != m_pCanChn)
            {
                // Each call wraps the same native pointer in a new reader, so two calls give two
                // distinct reader objects.
                result = new CanMessageReader(m_pCanChn);
            }
            else
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            // Keeps this object reachable until the reader exists, so it can't be finalized while
            // the native pointer is in use.
            GC.KeepAlive(this);
            return result;
        }

        /// <seealso cref="ICanChannel2.GetMessageWriter"/>
        public virtual unsafe ICanMessageWriter GetMessageWriter()
        {
            var result = default(CanMessageWriter);

            if (null != m_pCanChn)
            {
                // Works like GetMessageReader: a new writer around the same native pointer on
                // every call.
                result = new CanMessageWriter(m_pCanChn);
            }
            else
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
            return result;
        }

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
                    // In finally so the socket base is released even when Cleanup throws.
                    base.Dispose(true);
                }
            }
            else
            {
                // With disposing false, only the base is asked to release, and Cleanup is not run.
                base.Dispose(false);
            }
        }
    }
}
