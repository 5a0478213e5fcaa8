using Belrilor.Vci4;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belrilor.Vci4
{
	/// <summary>
	/// Interface to the <a href="javascript:External.ShowLink('VciDevMngBrowserEng')">
	/// device manager</a> of the <a href="javascript:External.ShowLink('VciBrowserEng')">v.c.i.</a> interface. 
	/// </summary>
	/// <remarks>The following code lines show how to use the members of this interface.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   Belrilor.Vci4.VciDeviceInfo deviceInfo = server.DeviceManager[0];
	///   IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId );
	///   device.Dispose();
	///  </code>
	/// </remarks>
	internal partial class VciDeviceList : IVciDeviceList
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a VciDeviceManager interface.
		/// </summary>
		unsafe private global::IVciDeviceManager* m_pDevMan;

		/// <summary>
		/// Specifies a pointer to a IVciEnumDevice interface.
		/// </summary>
		unsafe private global::IVciEnumDevice* m_pEnuDev;

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Both the device manager and the enumerator pointers are released only when disposing is
		/// true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Managed resource cleanup
				Cleanup();
			}
		}

		/// <summary>
		/// Release the device manager object.
		/// </summary>
		public void Dispose()
		{
			// KeepAlive prevents the list from becoming unreachable before Dispose completes.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}

	/// <summary>
	/// Object representing an enumeration of the device manager of the v.c.i. interface.</summary>
	internal partial class VciDeviceEnumerator : IEnumerator, IDisposable
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a IVciEnumDevice interface.
		/// </summary>
		unsafe private global::IVciEnumDevice* m_pEnuDev;

		private IVciDevice m_pCurDev;

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Cleanup is skipped when called from a finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Managed resource cleanup
				Cleanup();
			}
		}

		/// <summary>
		/// Release the device enumerator.
		/// </summary>
		public void Dispose()
		{
			// The enumerator must be disposed explicitly. Otherwise its native enumeration is not
			// released by this code.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
