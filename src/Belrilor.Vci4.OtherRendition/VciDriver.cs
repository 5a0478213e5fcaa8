/*
 * Holds native driver instance and information pointers behind IVciDriver; explicit Dispose hands
 * cleanup to Destroy.
 */
using System;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4
{
	public partial class VciDriver : IVciDriver
	{
		/// <summary>
		/// global:: selects the opaque native struct, not the same-named interface.
		/// </summary>
		private unsafe global::IVciDriver* m_pDrvObj;          // driver instance object
		private unsafe global::_VCIDRIVERINFO* m_psDrvInf;     // driver information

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
			GC.SuppressFinalize(this);
		}
	}
}
