using Belrilor.Vci4.Bal;
using System;

namespace Belrilor.Vci4.Bal.Can
{
	/// <summary>
	/// Object identifiying a CAN socket by specifiying its port nubmer on CAN and the device.</summary>
	/// <remarks>If a device holds more than one CAN controllers instances of this interface 
	/// can be used to identify each specific CAN controller.
	/// <para>The following code line shows how to use the members of this interface.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   Belrilor.Vci4.VciDeviceInfo deviceInfo = server.DeviceManager[0];
	///   IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId );
	///   if ((device.BusCtrlCount[0] != 0) && (device.BusCtrlPortNo[0, 0] > 0))
	///   {
	///     Belrilor.Vci4.Bal.Can.CanSocket later = (Belrilor.Vci4.Bal.Can.CanSocket)device.BusCtrlResouce[0, 0];
	///     Console.WriteLine( "Bus name: {0}, Port number: {1}",
	///                       later.ToString(), 
	///                       later.BusPort );
	///   }
	///   device.Dispose();
	///  </code>
	/// </remarks>
	public partial class CanSocket : BalResource, ICanSocket
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a native CAN socket interface.
		/// </summary> 
		unsafe private global::ICanSocket* m_pSocket;

		/// <summary>
		/// Specifies a structure containing information about the capabilities of the bus controller specified.
		/// </summary>
		unsafe private global::_CANCAPABILITIES* m_psCanCap;

		#endregion

		private void ReleaseResources()
		{
			Cleanup();
		}

		#region IDisposable Members

		/// <summary>
		/// The base class is disposed with the same flag in both paths.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The finally block makes the base disposal run even if Cleanup throws.
				try
				{ 
					ReleaseResources();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}

		#endregion
	}
}
