/*
 * Holds native driver manager and driver enumerator pointers behind the driver list interface.
 * These are released through Cleanup only on explicit disposal.
 */
using System;
using System.Runtime.InteropServices;
namespace Belrilor.Vci4
{
  //-- VciDriverList --------------------------------------------------------
  //
  internal partial class VciDriverList : IVciDriverList
  {
    //- construction / destruction -----------------------------------------
    //
    private unsafe global::IVciDriverManager* m_pDrvMan;

    private unsafe global::IVciEnumDriver* m_pEnuDrv;


    /// <summary>
    /// Finalization (disposing false) releases nothing here.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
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
