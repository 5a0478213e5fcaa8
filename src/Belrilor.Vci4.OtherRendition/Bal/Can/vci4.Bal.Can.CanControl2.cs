/*
 * Wraps a native second-kind CAN control pointer on top of CanSocket2. Disposal runs Cleanup
 * through Destroy, and the finally block still releases the base if that throws.
 */
namespace Belrilor.Vci4.Bal.Can
{
    internal partial class CanControl2 : CanSocket2, ICanControl2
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

        private unsafe global::ICanControl2* m_pCanCtl;
    }
}
