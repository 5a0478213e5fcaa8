/*
 * Creates a LIN monitor on a LinSocket with its native monitor pointer starting null. Disposal
 * runs Cleanup before the base socket.
 */
namespace Belrilor.Vci4.Bal.Lin
{
    internal partial class LinMonitor : LinSocket, ILinMonitor
    {
        internal unsafe LinMonitor(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            // Should the try body throw before the flag is set, the finally disposes the base
            // socket so the constructor leaves nothing open.
            bool InitializeDone = false;
            try
            {
                m_pLinMon = null;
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

        private unsafe global::ILinMonitor* m_pLinMon;
        private bool m_fExOpen;
    }
}
