using System;
using Belrilor.Vci4;

namespace Belrilor.Vci4
{
	/// <summary>
	/// Interface to the device manager of the v.c.i. interface.</summary>
	/// <remarks>The following code lines show how to use the members of this interface.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   foreach (VciDeviceInfo deviceInfo in server.DeviceManager)
	///   {
	///     Console.WriteLine(deviceInfo.ToString());
	///     IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId );
	///     device.Dispose();
	///   }
	///  </code>
	/// </remarks>
	internal partial class VciDeviceManager : IVciDeviceManager
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a IVciDeviceManager interface.
		/// </summary>
		unsafe private global::IVciDeviceManager* m_pDevMan;


		#endregion

		#region IDisposable Members

		/// <summary>
		/// Cleanup runs only on explicit disposal.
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
		/// Release the device manager.
		/// </summary>
		public void Dispose()
		{
			// Each DeviceManager property read creates a new manager, so every instance needs its
			// own Dispose call.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
