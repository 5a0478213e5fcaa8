/*
 * Declares the marshaling layouts the ECAN vendor library exchanges: error info, init
 * configuration, a CAN frame and board info. Each uses sequential layout, and fixed-size byte
 * arrays are laid out inline by ByValArray.
 */
using System;
using System.Runtime.InteropServices;

namespace ECAN
{
	#region CAN厂商定义的数据结构
	[StructLayout(LayoutKind.Sequential)]
	public struct CAN_ERR_INFO
	{
		public UInt32 ErrCode;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public Byte[] Passive_ErrData;
		public Byte ArLost_ErrData;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct INIT_CONFIG
	{
		public UInt32 AccCode;
		public UInt32 AccMask;
		public UInt32 Reserved;
		public Byte Filter;
		public Byte Timing0;
		public Byte Timing1;
		public Byte Mode;
	}

	/// <summary>
	/// Unlike the fixed-buffer frame struct, data and Reserved here are managed arrays. The
	/// marshaler copies them, and they must hold 8 and 3 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CAN_OBJ
	{
		public UInt32 ID;
		public UInt32 TimeStamp;
		public Byte TimeFlag;
		public Byte SendType;
		public Byte RemoteFlag;
		public Byte ExternFlag;
		public Byte DataLen;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public Byte[] data;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
		public Byte[] Reserved;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct BOARD_INFO
	{
		public UInt16 hw_Version;
		public UInt16 fw_Version;
		public UInt16 dr_Version;
		public UInt16 in_Version;
		public UInt16 irq_Num;
		public Byte can_Num;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
		public Byte[] str_Serial_Num;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
		public Byte[] str_hw_Type;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
		public Byte[] Reserved;
	}
	#endregion
}
