/*
 * Holds the native socket and capability pointers for the second-kind CAN socket and a channel
 * built on it. Both types dispose their own state through Cleanup before handing off to the base.
 */
namespace Belrilor.Vci4.Bal.Can
{
    public partial class CanSocket2 : global::Belrilor.Vci4.Bal.BalResource, ICanSocket2
    {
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

        private unsafe global::ICanSocket2* m_pSocket;
        private unsafe global::_CANCAPABILITIES2* m_psCanCap;
    }

    internal partial class CanChannel2 : CanSocket2, ICanChannel2
    {
        internal unsafe CanChannel2(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
            : base(pBalObj, bPortNo, busTypeIndex)
        {
            // If anything in the try throws before the flag is set, the finally block disposes the
            // base socket so the half-built channel releases it.
            bool InitializeDone = false;
            try
            {
                m_pCanChn = null;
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
        /// <summary>
        /// The finally keeps base disposal running even if Cleanup throws.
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

        private unsafe global::ICanChannel2* m_pCanChn;
        private bool m_fExOpen;
    }
}
