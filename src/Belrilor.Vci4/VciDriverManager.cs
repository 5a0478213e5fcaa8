/*
 * Wraps a native driver manager pointer and creates driver lists over it. GetDriverList throws
 * ObjectDisposedException once the pointer is null. Otherwise it passes that same native pointer
 * to a new VciDriverList.
 */
using System;
using System.Runtime.InteropServices;
namespace Belrilor.Vci4
{
  //-- VciDriverManager -----------------------------------------------------
  //
  internal partial class VciDriverManager : IVciDriverManager
  {
    //- construction / destruction -----------------------------------------
    //
    private unsafe global::IVciDriverManager* m_pDrvMan;

    //- public methods -----------------------------------------------------
    //
    public virtual unsafe IVciDriverList GetDriverList()
    {
      if (null == m_pDrvMan)
        throw new System.ObjectDisposedException(this.GetType().FullName);
      unsafe
      { 
        // Each call builds a fresh list that shares this manager's native pointer.
        return new VciDriverList(m_pDrvMan);
      }
    }


    //- protected methods --------------------------------------------------
    //
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Native resources are released through Cleanup only when disposing explicitly.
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
