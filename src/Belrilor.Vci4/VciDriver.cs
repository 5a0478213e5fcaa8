/*
 * Wraps a native VCI driver object and its driver info record. The object ID, driver class GUID
 * and version are read directly from the native info record on each access. A null info pointer
 * counts as disposed, and every getter throws ObjectDisposedException in that case. Explicit
 * disposal runs Cleanup and suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
  //-- VciDriver ------------------------------------------------------------
  //
  public partial class VciDriver : IVciDriver
  {
    //- construction / destruction -----------------------------------------
    //
    private unsafe global::IVciDriver* m_pDrvObj;
    /// <summary>
    /// A null value marks the wrapper as disposed, so every getter checks it before dereferencing.
    /// </summary>
    private unsafe _VCIDRIVERINFO* m_psDrvInf;


    //- public methods -----------------------------------------------------
    //
    public virtual unsafe Int64 VciObjectId
    {
      get
      {
        if (null == m_psDrvInf)
          throw new System.ObjectDisposedException(this.GetType().FullName);
        
        unsafe
        {
          return m_psDrvInf->liDrvId;
        }
      }
    }
    public virtual unsafe System.Guid DriverClass
    {
      get
      {
        if (null == m_psDrvInf)
          throw new System.ObjectDisposedException(this.GetType().FullName);
        unsafe
        {
          // The (uint, ushort, ushort, eight bytes) Guid constructor rebuilds the native CLSID
          // field by field. Data1 is cast because that overload takes an unsigned first part.
          return new System.Guid(
            (uint)m_psDrvInf->CLSID_VCIDriver.Data1,
            m_psDrvInf->CLSID_VCIDriver.Data2,
            m_psDrvInf->CLSID_VCIDriver.Data3,
            m_psDrvInf->CLSID_VCIDriver.Data4_0,
            m_psDrvInf->CLSID_VCIDriver.Data4_1,
            m_psDrvInf->CLSID_VCIDriver.Data4_2,
            m_psDrvInf->CLSID_VCIDriver.Data4_3,
            m_psDrvInf->CLSID_VCIDriver.Data4_4,
            m_psDrvInf->CLSID_VCIDriver.Data4_5,
            m_psDrvInf->CLSID_VCIDriver.Data4_6,
            m_psDrvInf->CLSID_VCIDriver.Data4_7
          );
        }
      }
    }
    public virtual unsafe System.Version DriverVersion
    {
      get
      {
        if (null == m_psDrvInf)
          throw new System.ObjectDisposedException(this.GetType().FullName);
        
        unsafe
        {
          // Only major and minor are carried over. For example, major 4 and minor 2 give 4.2, with
          // Build and Revision left at -1.
          return new Version((int)m_psDrvInf->dwVersionMajor,
            (int)m_psDrvInf->dwVersionMinor);
        }
      }
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Cleanup runs only on explicit disposal; a call with disposing false does nothing here.
      if (disposing)
      {
        Cleanup();
      }
    } // Dispose()
    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
