/*
 * Cyclic transmit scheduler over CanSocket2. It creates CanCyclicTXMsg2 entries bound to itself
 * and resets through ResetScheduler after checking its native pointer. Disposal runs Cleanup, then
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
    public partial class CanScheduler2: CanSocket2, ICanScheduler2
    {
        private unsafe global::ICanScheduler2* m_pCanShd;
        private CanCyclicTXMsg2[] m_aCtxMsg;
        private void DestroyInstance()
        {
            Cleanup();
        }

        /// <seealso cref="ICanScheduler2.Reset"/>
        public virtual unsafe void Reset()
        {
            // A null native scheduler pointer counts as disposed and throws before ResetScheduler
            // is reached.
            if (null == m_pCanShd)
            {
                throw new System.ObjectDisposedException(GetType().FullName);
            }
            ResetScheduler();
        }

        /// <seealso cref="ICanScheduler2.AddMessage"/>
        public virtual ICanCyclicTXMsg2 AddMessage()
        {
            // Builds the entry with this scheduler as owner and nothing more; registration happens
            // later, from the entry's own calls.
            return new CanCyclicTXMsg2(this);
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
