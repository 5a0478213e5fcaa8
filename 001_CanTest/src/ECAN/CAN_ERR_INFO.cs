using System;
using System.Runtime.InteropServices;

namespace ECAN
{
	#region CAN厂商定义的数据结构
	[StructLayout(LayoutKind.Sequential)]
	public struct CAN_ERR_INFO
	{
		public UInt32 ErrCode;
		/// <summary>
		/// This is an inline 3-byte array whose field order must match the native layout.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public Byte[] Passive_ErrData;
		public Byte ArLost_ErrData;
	}
	#endregion
}
