/*
 * Cyclic transmit scheduler over CanSocket. It creates CanCyclicTXMsg entries bound to itself and
 * resets through ResetScheduler after checking its native pointer. Disposal runs Cleanup, then
 * releases the socket base even if Cleanup throws.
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
    public partial class CanScheduler: CanSocket, ICanScheduler
    {
        private unsafe global::ICanScheduler* m_pCanShd;
        private CanCyclicTXMsg[] m_aCtxMsg;
        private void DestroyInstance()
        {
            Cleanup();
        }

        /// <seealso cref="ICanScheduler.Reset"/>
        public virtual unsafe void Reset()
        {
            // A null native scheduler pointer is treated as disposed, so ResetScheduler is not
            // reached.
            if (null == m_pCanShd)
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            ResetScheduler();
        }

        /// <seealso cref="ICanScheduler.AddMessage"/>
        public virtual ICanCyclicTXMsg AddMessage()
        {
            // Only builds the entry with this scheduler as owner; the entry itself calls the
            // scheduler when started, stopped or reset.
            return new CanCyclicTXMsg(this);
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
                    base.Dispose(true);
                }
            }
            else
            {
                // Finalizer path releases only the base.
                base.Dispose(false);
            }
        }
    }
}
