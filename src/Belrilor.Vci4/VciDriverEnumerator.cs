/*
 * Presents the native driver enumeration as a non-generic IEnumerator. Current hands back the
 * driver wrapper that MoveNext last produced. It throws ObjectDisposedException when the native
 * enumerator pointer is null, and InvalidOperationException before any driver has been fetched.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
  internal partial class VciDriverEnumerator : IEnumerator, IDisposable
  {
    //- construction / destruction -----------------------------------------
    //
    private unsafe global::IVciEnumDriver* m_pEnuDrv;
    private IVciDriver m_pCurDrv;

    //- public methods -----------------------------------------------------
    //
    public virtual unsafe System.Object Current
    {
      get
      {
        if (null == m_pEnuDrv)
          throw new System.ObjectDisposedException(this.GetType().FullName);

        // A null current driver means MoveNext has not produced one yet.
        if (null == m_pCurDrv)
          throw new System.InvalidOperationException("Enumeration has not started. Call MoveNext.");

        return m_pCurDrv;
      }
    }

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
    } // Dispose()

  } // class VciDriverEnumerator
}
