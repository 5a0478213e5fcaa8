/*
 * Owns a native LIN receive FIFO pointer. Public Dispose runs Cleanup through Destroy and then
 * suppresses finalization, while the false path of Dispose(bool) does nothing.
 */
namespace Belrilor.Vci4.Bal.Lin
{
    internal partial class LinMessageReader : ILinMessageReader
    {
        private void Destroy()
        {
            this.Cleanup();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Destroy();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }

        private unsafe global::IFifoReader* m_pRxFifo;
    }
}
