/*
 * Presents a driver list built on native manager and enumerator pointers; explicit disposal
 * delegates release to Destroy.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
	internal partial class VciDriverList : IVciDriverList
	{
		private unsafe global::IVciDriverManager* m_pDrvMan;   // the driver manager
		private unsafe global::IVciEnumDriver* m_pEnuDrv;      // the driver enumerator

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Destroy();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			// Tells the runtime not to finalize after this cleanup.
			GC.SuppressFinalize(this);
		}
	}
}
