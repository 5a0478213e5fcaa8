/*
 * Declares the native entry points and structures of the CanCmd.dll adapter library. A device is
 * opened for a handle, and that handle with a channel number is passed to start, register-write,
 * clear, send and receive calls. The structures use sequential layout, so field order and sizes
 * must match the native definitions. Send and receive return the number of frames actually moved,
 * and CanDeviceWrite and CanDeviceMultiRead rely on that count.
 */
using System;
using System.Runtime.InteropServices;

namespace Laike.Can.CanCmd
{
	// 此为隆科CAN盒子(CanCmd.dll)的C#头文件代码
	public enum VCI_DeviceType : uint
	{
		DEV_CAN_MINI = 1,
	}

	#region
	// CAN通道初始化参数
	[StructLayout(LayoutKind.Sequential)]
	public struct CAN_InitConfig
	{
		public UInt32 dwAccCode;        // 验收码
		public UInt32 dwAccMask;        // 屏蔽码
		public Byte nFilter;            // 过滤方式
		public Byte bMode;              // 工作模式
		public Byte nBtrType;           // 波特率设置方式（1：定时器值）
		public Byte dwBtr0;             // 波特率定时器0
		public Byte dwBtr1;             // 波特率定时器1
	}
	// CAN信息帧
	[StructLayout(LayoutKind.Sequential)]
	public struct CAN_DataFrame
	{
		public UInt32 uTimeFlag;        // 时间标识
		public Byte nSendType;          // 发送方式（0：正常发送）
		public Byte bRemoteFlag;        // 是否是远程帧
		public Byte bExternFlag;        // 是否是扩展帧
		public Byte nDataLen;
		public UInt32 uID;
		/// <summary>
		/// Marshalled as eight inline bytes, which is why frames written through this struct are
		/// padded to 8 by CopyData first.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public Byte[] arryData;
	}
	#endregion

	/// <summary>
	/// Only static extern declarations; the class holds no state of its own.
	/// </summary>
	public class CanCmd
	{
		#region CAN动态库导入函数
		// 返回设备句柄，0表示打开失败
		[DllImport("CanCmd.dll", EntryPoint = "CAN_DeviceOpen")]
		public static extern uint CAN_DeviceOpen(uint dwType, uint dwIndex, ref char pDescription);
		/// <summary>
		/// Takes the handle that CAN_DeviceOpen returned.
		/// </summary>
		[DllImport("CanCmd.dll", EntryPoint = "CAN_DeviceClose")]
		public static extern uint CAN_DeviceClose(uint dwDeviceHandle);
		/// <summary>
		/// The configuration is passed by reference, so the native side reads the struct in place.
		/// </summary>
		[DllImport("CanCmd.dll", EntryPoint = "CAN_ChannelStart")]
		public static extern uint CAN_ChannelStart(uint dwDeviceHandle, uint dwChannel, ref CAN_InitConfig pInitConfig);
		[DllImport("CanCmd.dll", EntryPoint = "CAN_WriteRegister")]
		public static extern uint CAN_WriteRegister(uint dwDeviceHandle, uint dwChannel, uint dwAddr, ref byte pBuff, uint nLen);
		/// <summary>
		/// Takes the same device handle and channel as the send and receive calls.
		/// </summary>
		[DllImport("CanCmd.dll", EntryPoint = "CAN_ClearReceiveBuffer")]
		public static extern uint CAN_ClearReceiveBuffer(uint dwDeviceHandle, uint dwChannel);
		// 返回实际发送的帧数
		[DllImport("CanCmd.dll", EntryPoint = "CAN_ChannelSend")]
		public static extern uint CAN_ChannelSend(uint dwDeviceHandle, uint dwChannel, CAN_DataFrame[] pSend, uint nCount);
		// 返回实际读到的帧数
		[DllImport("CanCmd.dll", EntryPoint = "CAN_ChannelReceive")]
		public static extern uint CAN_ChannelReceive(uint dwDeviceHandle, uint dwChannel, [Out] CAN_DataFrame[] pReceive, uint nCount, int nWaitTime);
		#endregion
	}
}
