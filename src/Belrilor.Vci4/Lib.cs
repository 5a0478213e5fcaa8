/*
 * Provides a managed layer over the native device API. VciServerImpl is a lazily created single
 * instance that supplies a message factory and a new VciDeviceManager on each request. The manager
 * hands out VciDeviceList objects over its native manager pointer. VciDevice reads the ID, class,
 * versions, texts and unique hardware ID from a native device-info block. The wrappers treat a
 * null native pointer as disposed and throw ObjectDisposedException. They reach Cleanup only on an
 * explicit Dispose. VciCtrlInfo compares controllers by a 16-bit key made of bus type and
 * controller type.
 */
using System;
using System.Collections.Generic;


#pragma warning disable 1591
#pragma warning disable 0169

namespace Belrilor.Vci4
{
    public partial class VciCtrlInfo : IVciCtrlInfo
    {
        #region Data members

        private Bal.VciBusType m_BusType;

        /// <summary>
        /// Held as object but must unbox to int, because Equals and GetHashCode cast it with (int),
        /// which throws InvalidCastException for any other boxed type.
        /// </summary>
        private object m_CtrlType;

        #endregion

        #region Constructors

        /// <summary>
        /// All field setup is done by Initialize from the 16-bit bus controller word.
        /// </summary>
        internal VciCtrlInfo(UInt16 wBusCtrlType)
        {
            Initialize(wBusCtrlType);
        }
        #endregion

        #region IVciCtrlInfo Members

        public virtual object ControllerType
        {
            get
            {
                return (m_CtrlType);
            }
        }

        #endregion

        #region Member functions

        public override bool Equals(object obj)
        {
            VciCtrlInfo right = null;

            // Only an object of exactly the same runtime type can be equal, so a subclass instance
            // compared with a VciCtrlInfo returns false.
            if ((null == obj) || (GetType() != obj.GetType()))
            {
                GC.KeepAlive(this);
                return false;
            }

            right = (VciCtrlInfo)obj;

            // Both sides are reduced to the same 16-bit key that GetHashCode uses. For example,
            // bus type 1 and controller type 3 give (1 << 8) | 3 = 0x0103, and two infos are equal
            // when their keys match.
            return ((UInt16)((int)m_BusType << 8 | (int)(m_CtrlType)) == (UInt16)((int)right.m_BusType << 8 | (int)(right.m_CtrlType))
                   );
        }

        public override int GetHashCode()
        {
            // Matches Equals, so equal objects share a hash; after the UInt16 cast the value never
            // exceeds 0xFFFF.
            return ((UInt16)((int)m_BusType << 8 | (int)(m_CtrlType)));
        }

        #endregion

    }


    internal partial class VciDevice : IVciDevice
    {
        #region Data members

        private unsafe global::IVciDevice* m_pDevObj;

        private unsafe global::_VCIDEVICEINFO* m_psDevInf;

        #endregion

        #region Member functions

        public override string ToString(
            )
        {
            String aRes;

            // The object ID prints as 16 upper-case hex digits: ID 26 with manufacturer M and
            // description D gives "[000000000000001A] M - D". Each of the three reads throws
            // ObjectDisposedException when the info pointer is null.
            aRes = String.Format("[{0:X16}] {1} - {2}", (UInt64)VciObjectId, Manufacturer, Description);

            GC.KeepAlive(this);
            return (aRes);
        }

        public virtual unsafe Int64 VciObjectId
        {
            get
            {
                // Every property checks this pointer before reading through it, and treats null as
                // disposed.
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);


                return m_psDevInf->VciObjectId;
            }
        }

        public virtual unsafe Guid DeviceClass
        {
            get
            {
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }

                Guid aRes;

                // Builds a managed Guid field by field from the native GUID.
                aRes = new Guid(m_psDevInf->DeviceClass.Data1, m_psDevInf->DeviceClass.Data2, m_psDevInf->DeviceClass.Data3, m_psDevInf->DeviceClass.Data4[0], m_psDevInf->DeviceClass.Data4[1], m_psDevInf->DeviceClass.Data4[2], m_psDevInf->DeviceClass.Data4[3], m_psDevInf->DeviceClass.Data4[4], m_psDevInf->DeviceClass.Data4[5], m_psDevInf->DeviceClass.Data4[6], m_psDevInf->DeviceClass.Data4[7]);
                GC.KeepAlive(this);


                return aRes;
            }
        }

        public virtual unsafe System.Version DriverVersion
        {
            get
            {
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);


                // Native Patch becomes Version.Revision; System.Version throws
                // ArgumentOutOfRangeException if any part is negative.
                return (new System.Version(m_psDevInf->DriverVersion.Major, m_psDevInf->DriverVersion.Minor, m_psDevInf->DriverVersion.Build, m_psDevInf->DriverVersion.Patch));
            }
        }

        public virtual unsafe Version HardwareVersion
        {
            get
            {
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);

                return (new System.Version(m_psDevInf->HardwareVersion.Major, m_psDevInf->HardwareVersion.Minor, m_psDevInf->HardwareVersion.Release, m_psDevInf->HardwareVersion.Build));
            }
        }

        public virtual unsafe Object UniqueHardwareId
        {
            get
            {
                int i;
                object aUniqueId = null;

                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                // Finds the last non-zero element among the 16. If all are zero, i ends at -1 and
                // the scan below does not run.
                for (i = 15; i >= 0; --i)
                {
                    if (m_psDevInf->dwReserved2[i] != 0)
                        break;
                }

                {
                    // Set to true as soon as isprint returns 0 for any element from i down to
                    // index 0.
                    bool printableString = false;

                    for (int j = i; j >= 0; --j)
                    {
                        if (0 == (NativeMethods.isprint(m_psDevInf->dwReserved2[j])))
                        {
                            printableString = true;
                            break;
                        }
                    }
                    // No bytes, a length of one byte, or any non-printable byte, makes the ID come
                    // from the native GUID field instead.
                    if ((0 >= i) || (printableString))
                    {
                        aUniqueId = new Guid(m_psDevInf->UniqueHardwareId.Data1, m_psDevInf->UniqueHardwareId.Data2, m_psDevInf->UniqueHardwareId.Data3, m_psDevInf->UniqueHardwareId.Data4[0], m_psDevInf->UniqueHardwareId.Data4[1], m_psDevInf->UniqueHardwareId.Data4[2], m_psDevInf->UniqueHardwareId.Data4[3], m_psDevInf->UniqueHardwareId.Data4[4], m_psDevInf->UniqueHardwareId.Data4[5], m_psDevInf->UniqueHardwareId.Data4[6], m_psDevInf->UniqueHardwareId.Data4[7]);
                    }
                    else
                    {
                        // Elements 'A','B','C' followed by zeros give i = 2 and the string "ABC".
                        // A single non-zero first element gives i = 0 and takes the Guid branch
                        // instead.
                        aUniqueId = new String(m_psDevInf->dwReserved2, 0, i + 1);
                    }

                    return aUniqueId;
                }
            }
        }

        public virtual unsafe string Description
        {
            get
            {
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }
                GC.KeepAlive(this);


                // Each read builds a new managed string from the native description text.
                return new string(m_psDevInf->Description);
            }
        }

        public virtual unsafe String Manufacturer
        {
            get
            {
                if (null == m_psDevInf)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }

                GC.KeepAlive(this);


                // Same pattern as Description: a new managed string per read.
                return new string(m_psDevInf->Manufacturer);
            }
        }
        #endregion

        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {

            // Native objects are released only on explicit disposal; the finalizer path does
            // nothing in this class.
            if (disposing)
            {
                // Free any other managed objects here.
                //
                ReleaseResources();
            }
        }

        /// <exclude/>
        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);


            // Keeps the device reachable until Cleanup has finished.
            System.GC.KeepAlive(this);
        }

        #endregion
    }



    internal partial class VciDeviceList : IVciDeviceList
    {
        #region Data members

        private unsafe global::IVciDeviceManager* m_pDevMan;

        /// <summary>
        /// Second native pointer held next to the manager; both are released through Cleanup.
        /// </summary>
        private unsafe global::IVciEnumDevice* m_pEnuDev;

        #endregion


        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {

            if (disposing)
            {
                // Free any other managed objects here.
                //
                ReleaseResources();
            }
        }

        /// <exclude/>
        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);


            System.GC.KeepAlive(this);
        }

        #endregion
    }


    internal partial class VciDeviceEnumerator : System.Collections.IEnumerator, IDisposable
    {
        #region Data members

        private unsafe global::IVciEnumDevice* m_pEnuDev;

        /// <summary>
        /// Null until there is a current device; Current relies on this to tell an enumeration that
        /// has not started from a valid position.
        /// </summary>
        private IVciDevice m_pCurDev;

        #endregion

        #region Overridden IEnumerator members

        public virtual unsafe object Current
        {
            get
            {
                // The disposed check comes before the position check, so a released enumerator
                // throws ObjectDisposedException even if enumeration never started.
                if (null == m_pEnuDev)
                {
                    throw (new ObjectDisposedException(GetType().FullName));
                }

                if (null == m_pCurDev)
                {
                    throw (new System.InvalidOperationException("Enumeration has not started. Call MoveNext."));
                }


                return m_pCurDev;
            }
        }


        #endregion
        private void ReleaseResources()
        {
            Cleanup();
        }

        #region Dispose mechanism

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {

            if (disposing)
            {
                // Free any other managed objects here.
                //
                ReleaseResources();
            }
        }

        /// <exclude/>
        public void Dispose()
        {
            Dispose(true);

            System.GC.SuppressFinalize(this);


            System.GC.KeepAlive(this);
        }

        #endregion
    }

    internal partial class VciDeviceManager : IVciDeviceManager
    {
        #region Data members

        private unsafe global::IVciDeviceManager* m_pDevMan;
        #endregion


        #region IVciDeviceManager members

        public virtual unsafe IVciDeviceList GetDeviceList()
        {
            if (null == m_pDevMan)
            {
                throw (new ObjectDisposedException(GetType().FullName));
            }
            GC.KeepAlive(this);


            // Each call returns a new list over the same native manager pointer, so callers
            // dispose each list separately.
            return (new VciDeviceList(m_pDevMan));
        }

        #endregion

        private void ReleaseResources()
        {

            Cleanup();
        }

        #region Dispose mechanism

        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool fDisposing)
        {

            if (fDisposing)
            {
                // Free any other managed objects here.
                //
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


    public sealed partial class VciServerImpl : IVciServer
    {
        #region Member funcs

        public static VciServerImpl Instance()
        {
            // Created on the first call and reused afterwards; with the constructor private, this
            // is the only way to get an instance.
            if (null == ms_instance)
            {
                ms_instance = new VciServerImpl();
            }

            return (ms_instance);
        }
        #endregion

        #region Data members

        static VciServerImpl ms_instance = null;

        private IMessageFactory m_msgFactory;

        #endregion

        #region Properties

        public IVciDeviceManager DeviceManager
        {
            get
            {
                // Returns a new manager on every read, so each read yields a separate object for
                // its caller to dispose.
                return (new VciDeviceManager());
            }
        }


        public IMessageFactory MsgFactory
        {
            get
            { return (m_msgFactory); }
        }

        #endregion

        #region Constructors


        private VciServerImpl()
        {
            // The factory is created before Initialize runs.
            m_msgFactory = new MsgFactory();

            Initialize();
        }
        #endregion
    }


    internal class MsgFactory : IMessageFactory
    {
        #region IMessageFactory members

        /// <summary>
        /// Matches the requested interface type exactly and returns a boxed default value of the
        /// matching struct. Passing the struct type itself, or any other type, throws
        /// ArgumentException. For example, typeof(ICanMessage2) yields a boxed default CanMessage2.
        /// </summary>
        virtual public System.Object CreateMsg(System.Type typ)
        {
            Object aRes;

            if (typ == typeof(Belrilor.Vci4.Bal.Can.ICanMessage))
            {
                aRes = default(Belrilor.Vci4.Bal.Can.CanMessage);
            }
            else if (typ == typeof(Belrilor.Vci4.Bal.Can.ICanMessage2))
            {
                aRes = default(Belrilor.Vci4.Bal.Can.CanMessage2);
            }
            else if (typ == typeof(Belrilor.Vci4.Bal.Lin.ILinMessage))
            {
                aRes = default(Belrilor.Vci4.Bal.Lin.LinMessage);
            }
            else
            {
                throw new ArgumentException("Requested type not supported", "typ");
            }
            return aRes;
        }

        #endregion
    }


}
