/*
 * Gives a bus resource its display name and wraps a native bus access layer object. The
 * constructor reads the port count into an unmanaged block. OpenSocket checks the port against
 * that count and builds the CAN wrapper for the requested interface type. Cleanup releases the
 * native object and frees the block.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4.Bal
{
    public partial class BalResource
    {
        /// <summary>
        /// Bus type and number of the resource on that bus type, for example "Can-1".
        /// </summary>
        public virtual string BusName
        {
            // The stored index is zero-based but shown one-based, so index 2 yields "Can-3".
            get { return String.Format("{0}-{1}", m_BusType, m_bBusTypeIndex + 1); }
        }
    }

    internal partial class BalObject
    {
        /// <summary>
        /// Takes ownership of pBalObj: if reading the features fails, Cleanup releases it and frees
        /// the block before Check throws.
        /// </summary>
        internal unsafe BalObject(global::IBalObject* pBalObj)
        {
            m_pBalObj = pBalObj;
            m_psBalInf = (global::_BALFEATURES*)Marshal.AllocHGlobal(sizeof(global::_BALFEATURES));
            int result = NativeMethods.balGetFeatures(pBalObj, m_psBalInf);
            if (result != 0)
            {
                Cleanup();
                NativeMethods.Check(result);
            }
        }

        /// <summary>
        /// Opens a new socket on the port; the caller owns and disposes it.
        /// </summary>
        public virtual unsafe IBalResource OpenSocket(byte portNumber, Type socketType)
        {
            if (null == m_pBalObj)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            // Ports are numbered from 0, so with a BusSocketCount of 2 only 0 and 1 pass.
            if (portNumber >= m_psBalInf->BusSocketCount)
            {
                throw new ArgumentOutOfRangeException("portNumber");
            }
            if (socketType == typeof(Can.ICanChannel))
            {
                // The port number is passed again as the bus type index, which BusName later shows
                // one-based.
                return new Can.CanChannel(m_pBalObj, portNumber, portNumber);
            }
            if (socketType == typeof(Can.ICanControl))
            {
                return new Can.CanControl(m_pBalObj, portNumber, portNumber);
            }
            if (socketType == typeof(Can.ICanScheduler))
            {
                return new Can.CanScheduler(m_pBalObj, portNumber, portNumber);
            }
            throw new ArgumentException("Requested socket type not supported", "socketType");
        }

        /// <summary>
        /// Each pointer is nulled after release, so a second call does nothing.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (null != m_pBalObj)
            {
                NativeMethods.vciRelease(m_pBalObj);
                m_pBalObj = null;
            }
            if (null != m_psBalInf)
            {
                Marshal.FreeHGlobal((IntPtr)m_psBalInf);
                m_psBalInf = null;
            }
        }
    }
}

namespace Belrilor.Vci4.Bal.Lin
{
    internal partial class LinSocket
    {
        internal LinSocket(byte bPortNo, byte busTypeIndex)
            : base(bPortNo, VciBusType.Lin, busTypeIndex)
        {
        }

        private unsafe void Cleanup()
        {
            // Only drops the references; no native release call is made here.
            m_pSocket = null;
            m_psLinCap = null;
        }
    }

    public partial struct LinMessage
    {
        public void Clear()
        {
            this = ms_EmptyMsg;
        }
    }
}
