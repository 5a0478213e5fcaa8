/*
 * Walks drivers through a native enumerator pointer, caching the current managed driver item;
 * disposing runs Destroy.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
	internal partial class VciDriverEnumerator : IEnumerator, IDisposable
	{
		private unsafe global::IVciEnumDriver* m_pEnuDrv;      // driver enumerator
		private IVciDriver m_pCurDrv;                          // current driver item

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Only explicit disposal reaches Destroy; the false path does nothing.
			if (disposing)
			{
				Destroy();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
