/*
 * Wraps one native driver manager pointer as IVciDriverManager, with Destroy called on explicit
 * Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
	internal partial class VciDriverManager : IVciDriverManager
	{
		private unsafe global::IVciDriverManager* m_pDrvMan;   // the driver manager

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// A false disposing flag skips Destroy entirely.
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
