using System;

namespace Belrilor.Vci4
{
	/// <summary>
	/// Object representing controller information.</summary>
	/// <remarks>The following code lines show how to use the members of this interface.
	///  <code>
	///   IVciDevice device;
	///   if (device.BusCtrlCount[0] &gt; 0)
	///   {
	///     VciCtrlInfo ctrlInfo = device.BusCtrlType[0,0];
	///     if ((CAN_CTRL_TYPE)ctrlInfo.ControllerType == CAN_CTRL_TYPE.MCP2515)
	///     {
	///       // this device has a bus controller of hardware type MCP 2515.
	///     }
	///   }
	///  </code>
	/// </remarks>
	public partial class VciCtrlInfo : IVciCtrlInfo
	{
		#region Private Declarations

		private VciBusType m_BusType;
		private object m_CtrlType;

		#endregion
		
		#region Public Members

		public virtual object ControllerType
		{
			get 
			{
				object objType = m_CtrlType;
				return objType;
			}
		}

		#endregion

		#region Internal Members

		/// <summary>
		/// Constructor of the controller type object.
		/// </summary>
		/// <param name="wBusCtrlType">A <c>ushort</c> that specifies the controller type.</param>
		internal VciCtrlInfo(ushort wBusCtrlType)
		{
			// Initialize sets both the bus type and the controller type from the single ushort
			// value.
			Initialize(wBusCtrlType);
		}

		#endregion

		#region System.Object Members

		/// <summary>
		/// Check whether two controller type objects are equal.</summary>
		/// <param name="obj">The object to check equality for.</param>
		/// <returns><c>true</c> if the both objects are equal, otherwise <c>false</c>.</returns>
		public override bool Equals(object obj)
		{
			// Instances of a subclass never equal a base instance, because the exact runtime types
			// must match.
			if (obj == null || GetType() != obj.GetType())
			{
				GC.KeepAlive(this);
				return false;
			}

			VciCtrlInfo objCtrlInfo = (VciCtrlInfo)obj;
			// Bus type goes in the high byte and controller type in the low byte. Example: bus
			// type 1, controller type 3 gives 0x0103 = 259. The unboxing casts need m_CtrlType to
			// hold a boxed ushort.
			ushort nCompAttr = (ushort)(((ushort)m_BusType << 8) | (ushort)m_CtrlType);
			ushort nThisAttr = (ushort)(((ushort)objCtrlInfo.m_BusType << 8) | (ushort)objCtrlInfo.m_CtrlType);
			/* checks whether attribute values match */
			bool fResult = (nCompAttr == nThisAttr);
			return fResult;
		}

		/// <summary>
		/// Function that provides the hash code.</summary>
		/// <returns>the hashcode</returns>
		public override int GetHashCode()
		{
			// Uses the same packing as Equals, so equal objects get equal hash codes. Example:
			// 0x0103 gives 259.
			int nHashCode = (int)((ushort)m_BusType << 8) | (ushort)m_CtrlType;
			return nHashCode;
		}

		#endregion
	}
}
