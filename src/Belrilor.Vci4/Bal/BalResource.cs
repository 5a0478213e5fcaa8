using System;

namespace Belrilor.Vci4.Bal
{
	/// <summary>
	/// BAL resource that has been identified by providing its specific bus type and its port 
	/// number on the specific bus type. </summary>
	/// <remarks>The following code lines show how to use the members of this interface
	///  with a CAN resource.
	///  <code>
	///   Belrilor.Vci4.VciServer server = Belrilor.Vci4.VciServer.Instance();
	///   foreach (VciDeviceInfo deviceInfo in server.DeviceManager)
	///   {
	///     // this section loops over all available devices...
	///     Console.WriteLine(deviceInfo.ToString());
	///     IVciDevice device = server.OpenDevice( deviceInfo.UniqueHardwareId );
	///     uint uiCount = device.BusCtrlCount[CanControl.CanBusType];
	///     if (uiCount != 0)
	///     {
	///       // the device has at least one CAN controller
	///       // go on checking the number of CAN controller by requesting them...
	///       for (uint i = 0; i &lt; uiCount; i++)
	///       {
	///         // get the CAN controller's port number...
	///         byte bPortNumber = device.BusCtrlPortNo[CanControl.CanBusType, i];
	///         Console.WriteLine("{0} port number {1}", 
	///                           device.BusCtrlName[CanControl.CanBusType, i], 
	///                           bPortNumber);
	///       }
	///       Belrilor.Vci4.Bal.Can.CanControl control = server.OpenBusCtrl( device.UniqueHardwareId );
	///       // this example function prints all available CAN bit timing constants to the console
	///       PrintCanBitRateInfo(control);
	///       control.Dispose();
	///     }
	///     device.Dispose();
	///   }
	///  </code>
	/// </remarks>
	public partial class BalResource : IBalResource
	{
		#region Private Declarations

		private byte m_bPortNo;
		private VciBusType m_BusType;
		private byte m_bBusTypeIndex;

		#endregion

		#region Internal Members
				
		/// <summary>
		/// Internal property that gets the bus type index value as it is passed to the method of the
		/// v.c.i. interface.</summary>
		/// <value>The value of this property is equal to the value of the property <see cref="BusPort"/>
		/// minus one. </value>
		internal byte BusTypeIndex
		{
			// This value is stored as given to the constructor. Nothing here derives it from
			// BusPort.
			get
			{
				return m_bBusTypeIndex;
			}
		}

		#endregion
		
		#region Internal Protected Members

		/// <summary>
		/// Internal constructor of a BAL resource object.</summary>
		internal BalResource(byte portNumber, VciBusType fieldBusType, byte busTypeIndex)
		{
			// All three values are fixed at construction. Equality and hashing depend on port and
			// bus type, so they must not change while the object is a key.
			m_bPortNo = portNumber;
			m_BusType = fieldBusType;
			m_bBusTypeIndex = busTypeIndex;
		}

		/// <summary>
		/// Release all resources.
		/// </summary>
		private void ReleaseResources()
		{
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Public method to return a string representing the name of the BAL resource.</summary>
		/// <returns>A string representing the name of the BAL resource.</returns>
		public override string ToString()
		{
			return BusName;
		}

		#endregion

		#region System.Object Members

		#region Operators

		/// <summary>
		/// Two resources are equal when port number and bus type match. The bus type index is not
		/// compared. Two null references are equal, and null never equals a non-null resource.
		/// </summary>
		public static bool operator ==(BalResource value1, BalResource value2)
		{
			/* check whether both objects are null */
			if (Object.ReferenceEquals(value1, null) && Object.ReferenceEquals(value2, null))
				return true;

			/* check whether one object is null without the other */
			if (Object.ReferenceEquals(value1, null) || Object.ReferenceEquals(value2, null))
				return false;
			
			/* both objects are not null lets check data of class members */
			return ((value1.m_bPortNo == value2.m_bPortNo) && (value1.m_BusType == value2.m_BusType));
		}

		public static bool operator !=(BalResource value1, BalResource value2)
		{
			return !(value1 == value2);
		}
		/// <summary>
		/// Casting to object makes == compare references, not the overloaded operator. So Equals is
		/// true only for the same instance, even when operator == says two resources match.
		/// </summary>
		public override bool Equals(Object obj)
		{
			/* since the BAL resource is used as key within the resource objects 
			 * and as such sometimes duplicates are detected which is correct
			 */
			return (obj == (object)this);
		}

		#endregion
		
		public override int GetHashCode()
		{
			/* used to build hash table structures */
			return ((int)m_BusType << 8) + m_bPortNo;
		}

		#endregion

		#region IBalResource Members

		public virtual byte BusPort
		{
			get 
			{
				return m_bPortNo;
			}
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Only explicit disposal releases anything. The finalizer path (disposing false) does
		/// nothing here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// Release the BAL resource object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion
	}

	#region Internal Classes

	/// <summary>
	/// Internal base implementation of the interface IBalObject.
	/// </summary>
	internal partial class BalObject : IBalObject
	{
		#region Private Declarations

		/// <summary>
		/// Specifies a pointer to a native BAL object interface.
		/// </summary> 
		unsafe private global::IBalObject* m_pBalObj;

		/// <summary>
		/// Specifies a structure containing information about the capabilities of the BAL specified.
		/// </summary>
		unsafe private global::_BALFEATURES* m_psBalInf;

		/// <summary>
		/// Local SocketCollection pointer
		/// </summary>
		private BalResourceCollection m_pSocCol;

		#endregion

		private void ReleaseResources()
		{
			Cleanup();
		}

		#region IDisposable Members

		/// <summary>
		/// Cleanup runs only on explicit disposal. The finalizer path leaves the native pointers
		/// untouched.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// Release the CapabilitiesObject.
		/// </summary>
		public void Dispose()
		{
			// KeepAlive keeps this object reachable until Dispose has returned, so it cannot be
			// finalized while Cleanup is still running.
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		#endregion
	}

	#endregion
}
