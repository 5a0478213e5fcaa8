/*
 * Wraps the native device API in managed objects. VciDeviceManager obtains the device manager, and
 * VciDeviceList keeps that pointer without releasing it. Each GetEnumerator starts a
 * VciDeviceEnumerator over its own native enumeration, and each MoveNext opens a VciDevice from a
 * copied device description. A VciDevice reports its bus controllers through Equipment and opens a
 * bus access layer on request. Every Cleanup releases or forgets its native pointer and sets it to
 * null, and a null pointer is what makes the public members throw ObjectDisposedException.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
    public partial class VciCtrlInfo : IEquipmentInfo
    {
        /// <summary>
        /// Unpacks the 16-bit bus controller type: the high byte is the bus type and the low byte
        /// is the controller type. For example, 0x0102 gives bus type 1 (Can) and controller type
        /// 2.
        /// </summary>
        private void Initialize(UInt16 wBusCtrlType)
        {
            m_BusType = (Bal.VciBusType)(wBusCtrlType >> 8);
            m_CtrlType = (int)(wBusCtrlType & 0xFF);
        }
    }

    internal partial class VciDevice
    {
        /// <summary>
        /// Opens the device that the enumerator described; the description is copied, so it stays
        /// valid after the enumerator moves on.
        /// </summary>
        internal unsafe VciDevice(global::_VCIDEVICEINFO* psDevInf)
        {
            // The caller's description is the local sInfo of MoveNext, which ends when that call
            // returns, so the device keeps its own unmanaged copy.
            m_psDevInf = (global::_VCIDEVICEINFO*)Marshal.AllocHGlobal(sizeof(global::_VCIDEVICEINFO));
            *m_psDevInf = *psDevInf;
            global::IVciDevice* pDevObj;
            int result = NativeMethods.vciOpenDevice(psDevInf->VciObjectId, out pDevObj);
            if (result != 0)
            {
                // Runs before the result goes to Check, so the copied description is freed on a
                // failed open; m_pDevObj is still null here, so only the copy is released.
                Cleanup();
                NativeMethods.Check(result);
            }
            // Assigned only after a successful open, because a null m_pDevObj is the disposed
            // marker the members test.
            m_pDevObj = pDevObj;
        }

        public virtual unsafe IEquipmentInfo[] Equipment
        {
            get
            {
                if (null == m_pDevObj)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                global::_VCIDEVICECAPS sCaps;
                // The caps are queried on every get, so each read builds a new array.
                NativeMethods.Check(NativeMethods.vciDeviceGetCaps(m_pDevObj, &sCaps));
                // One entry per bus controller; a count of zero gives an empty array.
                IEquipmentInfo[] aEquipment = new IEquipmentInfo[sCaps.BusCtrlCount];
                for (int i = 0; i < aEquipment.Length; i++)
                {
                    aEquipment[i] = new VciCtrlInfo(sCaps.BusCtrlTypes[i]);
                }
                return aEquipment;
            }
        }

        public virtual unsafe Bal.IBalObject OpenBusAccessLayer()
        {
            if (null == m_pDevObj)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            global::IBalObject* pBalObj;
            // Each call opens a new bus access layer, and the returned BalObject wraps that native
            // pointer.
            NativeMethods.Check(NativeMethods.vciDeviceOpenBal(m_pDevObj, out pBalObj));
            return new Bal.BalObject(pBalObj);
        }

        /// <summary>
        /// Releases the device object before freeing its description; each pointer is nulled, so a
        /// second call does nothing.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (null != m_pDevObj)
            {
                NativeMethods.vciRelease(m_pDevObj);
                m_pDevObj = null;
            }
            if (null != m_psDevInf)
            {
                Marshal.FreeHGlobal((IntPtr)m_psDevInf);
                m_psDevInf = null;
            }
        }
    }

    internal partial class VciDeviceList
    {
        /// <summary>
        /// The list does not own the manager; the caller disposes both.
        /// </summary>
        internal unsafe VciDeviceList(global::IVciDeviceManager* pDevMan)
        {
            m_pDevMan = pDevMan;
        }

        /// <summary>
        /// Each enumerator runs over its own native enumeration of the devices.
        /// </summary>
        public virtual unsafe IEnumerator GetEnumerator()
        {
            if (null == m_pDevMan)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            return new VciDeviceEnumerator(m_pDevMan);
        }

        private unsafe void Cleanup()
        {
            // Only forgets the pointer, since the list does not release the manager; after this,
            // GetEnumerator throws ObjectDisposedException.
            m_pDevMan = null;
        }
    }

    internal partial class VciDeviceEnumerator
    {
        internal unsafe VciDeviceEnumerator(global::IVciDeviceManager* pDevMan)
        {
            global::IVciEnumDevice* pEnuDev;
            NativeMethods.Check(NativeMethods.vciEnumDevices(pDevMan, out pEnuDev));
            m_pEnuDev = pEnuDev;
        }

        /// <summary>
        /// The devices handed out stay open; whoever takes Current disposes it.
        /// </summary>
        public virtual unsafe bool MoveNext()
        {
            if (null == m_pEnuDev)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            global::_VCIDEVICEINFO sInfo;
            int result = NativeMethods.vciEnumDeviceNext(m_pEnuDev, &sInfo);
            // Done marks the end of the enumeration and clears Current; any other result goes to
            // Check.
            if (result == NativeMethods.Done)
            {
                m_pCurDev = null;
                return false;
            }
            NativeMethods.Check(result);
            // The new device copies sInfo in its constructor, so it stays usable after this frame
            // returns.
            m_pCurDev = new VciDevice(&sInfo);
            return true;
        }

        public virtual unsafe void Reset()
        {
            if (null == m_pEnuDev)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            // Restarts the native enumeration; Current is cleared until the next MoveNext.
            NativeMethods.Check(NativeMethods.vciEnumDeviceReset(m_pEnuDev));
            m_pCurDev = null;
        }

        private unsafe void Cleanup()
        {
            if (null != m_pEnuDev)
            {
                NativeMethods.vciRelease(m_pEnuDev);
                m_pEnuDev = null;
            }
            // The current device is only dropped and not disposed.
            m_pCurDev = null;
        }
    }

    internal partial class VciDeviceManager
    {
        internal unsafe VciDeviceManager()
        {
            global::IVciDeviceManager* pDevMan;
            // The manager pointer is stored only after Check has seen the result.
            NativeMethods.Check(NativeMethods.vciGetDeviceManager(out pDevMan));
            m_pDevMan = pDevMan;
        }

        private unsafe void Cleanup()
        {
            if (null != m_pDevMan)
            {
                NativeMethods.vciRelease(m_pDevMan);
                m_pDevMan = null;
            }
        }
    }

    public sealed partial class VciServerImpl
    {
        private void Initialize()
        {
            // The native library's initialization result goes through the same Check as every
            // other native call.
            NativeMethods.Check(NativeMethods.vciInitialize());
        }
    }
}
