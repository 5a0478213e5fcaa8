/*
 * Wraps native CAN channel objects in managed classes. CanChannel, built on CanSocket, hands out a
 * new CanMessageReader or CanMessageWriter from its native channel pointer each time one is asked
 * for. The reader and writer each hold a native FIFO pointer and reach Cleanup through
 * ReleaseResources when disposed. In the reader and writer only an explicit Dispose releases
 * anything. CanChannel always passes the call on to CanSocket after its own release.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591
#pragma warning disable 0169

namespace Belrilor.Vci4.Bal.Can
{
    internal partial class CanMessageReader : ICanMessageReader
    {
        #region Private data members

        private bool m_isCanChannel2;

        /// <summary>
        /// Native IFifoReader pointer that this reader wraps.
        /// </summary>
        private unsafe global::IFifoReader* m_pRxFifo;

        #endregion

        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        /// <exclude/>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only the explicit Dispose path releases native resources; a call with false does
            // nothing in this class.
            if (disposing)
            {
                // Free any other managed objects here.
                ReleaseResources();
            }
        }

        /// <exclude/>
        public void Dispose()
        {
            Dispose(true);
            // CA1816 : Microsoft.Usage : Modify 'Dispose()' so that it calls 'GC.SuppressFinalize(object)'.
            GC.SuppressFinalize(this);

            // Keeps this object reachable until the release above has finished, so it cannot be
            // collected while Dispose is still running.
            GC.KeepAlive(this);
        }
        #endregion
    }

    internal partial class CanMessageWriter : ICanMessageWriter
    {
        #region Private data members

        private bool m_isCanChannel2;

        /// <summary>
        /// Native IFifoWriter pointer that this writer wraps.
        /// </summary>
        private unsafe global::IFifoWriter* m_pTxFifo;

        #endregion

        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        /// <exclude/>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // As in the reader, a call with false releases nothing here.
            if (disposing)
            {
                // Free any other managed objects here.
                ReleaseResources();
            }
        }

        /// <exclude/>
        public void Dispose()
        {
            Dispose(true);
            // CA1816 : Microsoft.Usage : Modify 'Dispose()' so that it calls 'GC.SuppressFinalize(object)'.
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
        #endregion
    }

    internal partial class CanChannel : CanSocket , ICanChannel
    {
        #region Private data members

        /// <summary>
        /// Native channel interface pointer; both message getters build on it and refuse to work
        /// while it is null.
        /// </summary>
        private unsafe global::ICanChannel* m_pCanChn;

        private bool m_fExOpen;

        #endregion

        #region Constructors

        unsafe internal CanChannel(global::IBalObject* pBalObj, byte bPortNo, byte busTypeIndex)
        : 
            base(pBalObj, bPortNo, busTypeIndex)
        {
            // The flag stays false if anything in the try block throws, and the finally block then
            // disposes the base socket before the exception leaves the constructor.
            bool InitializeDone = false;
            try
            {
                // The channel starts with no native object, so GetMessageReader and
                // GetMessageWriter throw ObjectDisposedException while this stays null.
                m_pCanChn = null;
                InitializeDone = true;
            }
            finally
            {
                if (InitializeDone == false)
                {
                    base.Dispose(true);
                }
            }
        }
        #endregion

        private void ReleaseResources()
        {
            Cleanup();
        }

        #region ICanChannel Members

        /// <summary>
        /// Each call returns a new reader built on the same native channel pointer, so the caller
        /// owns and disposes each reader separately.
        /// </summary>
        public virtual unsafe ICanMessageReader GetMessageReader()
        {
            CanMessageReader aR = null;

            if (null != m_pCanChn)
            {
                aR = new CanMessageReader(m_pCanChn);
            }
            else
                throw (new ObjectDisposedException(GetType().FullName));

            // Keeps the channel reachable until the reader has been built from its native pointer.
            GC.KeepAlive(this);

            return (aR);
        }

        /// <summary>
        /// Same rules as GetMessageReader: a new writer per call, and ObjectDisposedException while
        /// no native channel is set.
        /// </summary>
        public virtual unsafe ICanMessageWriter GetMessageWriter()
        {
            CanMessageWriter aW = null;

            if (null != m_pCanChn)
            {
                aW = new CanMessageWriter(m_pCanChn);
            }
            else
                throw (new ObjectDisposedException(GetType().FullName));

            GC.KeepAlive(this);

            return (aW);
        }

        #endregion


        #region Dispose mechanism

        /// <exclude/>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {

            // ReleaseResources runs first, and the finally block makes sure CanSocket is still
            // disposed if it throws. The finalizer path skips this class's release and goes
            // straight to the base.
            if (disposing)
            {
                try
                {
                    // Free all other unmanaged data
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
