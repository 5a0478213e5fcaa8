using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
	internal partial class VciDriverManager : IVciDriverManager
	{
		private unsafe global::IVciDriverManager* m_pDrvMan;   // the driver manager

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
		{
			if (t)
			{
				Destroy();
			}
		}

		public void Dispose()
		{
			// Finalization is suppressed only after Destroy has released the native manager.
			Dispose(t: true);
			GC.SuppressFinalize(this);
		}
	}
}
