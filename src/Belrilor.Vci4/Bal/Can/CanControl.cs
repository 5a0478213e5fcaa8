/*
 * Controller wrapper over CanSocket that holds a native control pointer. When disposing is true,
 * Cleanup runs first and the socket base is released afterward, even if Cleanup throws.
 */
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
    internal partial class CanControl: CanSocket, ICanControl
    {
        private unsafe global::ICanControl* m_pCanCtl;
        private void DestroyInstance()
        {
            Cleanup();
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
                // With disposing false, Cleanup is skipped and only the base releases.
                base.Dispose(false);
            }
        }
    }
}
