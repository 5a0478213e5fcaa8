using System;
using Belrilor.Vci4.Bal;

namespace Belrilor.Vci4
{
	/// <summary>
	/// Interface to a bus controller.</summary>
	/// <remarks>The following source code line shows how to use the members of this interface.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   foreach (VciDeviceInfo deviceInfo in server.DeviceManager)
	///   {
	///     Console.WriteLine(deviceInfo.ToString());
	///     IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId ); 
	///     // determine the number of CAN controllers available within a device
	///     uint uiControlCount = device.BusCtrlCount[Belrilor.Vci4.Bal.Can.CanControl.CanBusType];
	///     // go through each control with the help of the bus controller type CAN
	///     for (uint i=0; i &lt; uiControlCount; i++)
	///     {
	///       // get the port number of the CAN control namend by index i
	///       byte bPortNumber = device.BusCtrlPortNo[Belrilor.Vci4.Bal.Can.CanControl.CanBusType, i];
	///       // get the name of the CAN control namend by index i
	///       string szBusCtrlName = device.BusCtrlName[Belrilor.Vci4.Bal.Can.CanControl.CanBusType, i];
	///       Console.WriteLine("bus controller {0} ({1})", szBusCtrlName, bPortNumber);
	///     }
	///     device.Dispose();
	///   }
	///  </code>
	/// </remarks>
	internal partial class VciDevice : IVciDevice
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a IVciDevice interface.
		/// </summary> 
		unsafe private global::IVciDevice* m_pDevObj;

		/// <summary>
		/// Specifies a structure containing information about the device
		/// </summary>
		unsafe private global::_VCIDEVICEINFO* m_psDevInf;

		#endregion

		#region Public Members

		/// <summary>
		/// Returns a String that represents the current device.</summary>
		/// <returns>A String that represents the current device description</returns>
		public override string ToString()
		{
			// X16 prints the 64-bit object id as 16 hex digits with leading zeros. For example, id
			// 0x1F prints as 000000000000001F.
			string szDevice = String.Format("[{0:X16}] {1} - {2}", (ulong)this.VciObjectId, this.Manufacturer, this.Description);
			// Keeps the device reachable until the properties above have read their data, so
			// finalization cannot run in between.
			GC.KeepAlive(this);
			return szDevice;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Native cleanup happens only through Dispose(true). The finalizer path does nothing.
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
		/// Release the device.
		/// </summary>
		public void Dispose()
		{
			// SuppressFinalize comes after cleanup. KeepAlive holds the object until this point.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}
}
