/*
 * Binds zlgcan.dll: device type codes, frame ID flag bits, structures laid out as the native
 * records, and the imported calls. ZCAN_OpenDevice yields a device handle, and Init_chn_USBCAN
 * turns it into a started channel handle by setting the baud rate, initialising the channel and
 * starting it, in that order. Transmit, GetReceiveNum, Receive, ResetCAN and ClearBuffer take that
 * channel handle, while ZCAN_CloseDevice takes the device handle.
 */
using System;
using System.Runtime.InteropServices;

namespace ZLGAPI
{
	// 此为ZLG CAN盒子(zlgcan.dll)的C#头文件代码
	public class ZLGCAN
	{
		#region 设备类型
		public const uint ZCAN_USBCAN2 = 4;
		public const uint ZCAN_USBCAN_2E_U = 21;
		#endregion

		#region 帧ID标志位
		public const uint CAN_EFF_FLAG = 0x80000000;   // 扩展帧
		public const uint CAN_RTR_FLAG = 0x40000000;   // 远程帧
		/// <summary>
		/// can_id keeps the identifier in its low 29 bits and the flags above them; for example,
		/// 0x18DA00F1 sent as an extended frame is 0x98DA00F1, and masking with CAN_ID_MASK gives
		/// 0x18DA00F1 back.
		/// </summary>
		public const uint CAN_ID_MASK = 0x1FFFFFFF;
		#endregion

		#region
		// CAN通道初始化参数
		[StructLayout(LayoutKind.Sequential)]
		public struct ZCAN_CAN_INIT_CONFIG
		{
			public UInt32 acc_code;         // 验收码
			public UInt32 acc_mask;         // 屏蔽码
			public UInt32 reserved;
			public Byte filter;             // 过滤方式
			public Byte timing0;
			public Byte timing1;
			public Byte mode;               // 模式（0：正常 1：只听）
		}
		/// <summary>
		/// The native config is a union of the CAN and the larger CAN FD records; Size keeps it at
		/// the CAN FD size.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 28)]
		public struct ZCAN_CHANNEL_CONFIG
		{
			/// <summary>
			/// The 16-byte CAN record overlays the start of the 28-byte union, and the remaining 12
			/// bytes stay zero.
			/// </summary>
			[FieldOffset(0)]
			public ZCAN_CAN_INIT_CONFIG can;
		}
		[StructLayout(LayoutKind.Sequential)]
		public struct ZCAN_CHANNEL_INIT_CONFIG
		{
			/// <summary>
			/// With 0 the native side reads config as the can member.
			/// </summary>
			public UInt32 can_type;         // 0：CAN 1：CANFD
			public ZCAN_CHANNEL_CONFIG config;
		}
		// CAN信息帧
		[StructLayout(LayoutKind.Sequential)]
		public struct can_frame
		{
			public UInt32 can_id;           // ID与标志位
			/// <summary>
			/// Number of valid bytes at the front of data, 0 to 8.
			/// </summary>
			public Byte can_dlc;
			public Byte __pad;
			public Byte __res0;
			public Byte __res1;
			/// <summary>
			/// The array must be created with 8 elements before the struct is marshalled, since an
			/// embedded array of another length makes marshalling throw.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public Byte[] data;
		}
		[StructLayout(LayoutKind.Sequential)]
		public struct ZCAN_Transmit_Data
		{
			public can_frame frame;
			public UInt32 transmit_type;    // 0：正常发送
		}
		[StructLayout(LayoutKind.Sequential)]
		public struct ZCAN_Receive_Data
		{
			public can_frame frame;
			public UInt64 timestamp;        // 微秒
		}
		#endregion

		#region CAN动态库导入函数
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_OpenDevice")]
		public static extern IntPtr ZCAN_OpenDevice(uint device_type, uint device_index, uint reserved);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_CloseDevice")]
		public static extern uint ZCAN_CloseDevice(IntPtr device_handle);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_SetValue")]
		public static extern uint ZCAN_SetValue(IntPtr device_handle, string path, string value);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_InitCAN")]
		public static extern IntPtr ZCAN_InitCAN(IntPtr device_handle, uint can_index, ref ZCAN_CHANNEL_INIT_CONFIG pInitConfig);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_StartCAN")]
		public static extern uint ZCAN_StartCAN(IntPtr channel_handle);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_ResetCAN")]
		public static extern uint ZCAN_ResetCAN(IntPtr channel_handle);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_ClearBuffer")]
		public static extern uint ZCAN_ClearBuffer(IntPtr channel_handle);
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_Transmit")]
		public static extern uint ZCAN_Transmit(IntPtr channel_handle, ZCAN_Transmit_Data[] pTransmit, uint len);
		// type 0：CAN
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_GetReceiveNum")]
		public static extern uint ZCAN_GetReceiveNum(IntPtr channel_handle, byte type);
		/// <summary>
		/// The elements hold a byte array, so they are not blittable and the array is marshalled as
		/// a copy; [Out] copies the received records back into the caller's array.
		/// </summary>
		[DllImport("zlgcan.dll", EntryPoint = "ZCAN_Receive")]
		public static extern uint ZCAN_Receive(IntPtr channel_handle, [Out] ZCAN_Receive_Data[] pReceive, uint len, int wait_time);
		#endregion

		/// <summary>
		/// Sets the channel's baud rate (bit/s as a decimal string), then initialises and starts the
		/// channel. Returns the channel handle, or IntPtr.Zero if any step fails.
		/// </summary>
		public static IntPtr Init_chn_USBCAN(IntPtr device_handle, int channel, ZCAN_CHANNEL_INIT_CONFIG config, string baudrate)
		{
			// The path is the channel number followed by /baud_rate, so channel 0 with "500000"
			// sets "0/baud_rate". A null baudrate returns before any native call, and only a
			// result of 1 counts as success.
			if (baudrate == null || 1 != ZCAN_SetValue(device_handle, channel + "/baud_rate", baudrate))
			{
				return IntPtr.Zero;
			}
			// config is a by-value copy, so anything the native side writes into it is not seen by
			// the caller.
			IntPtr channel_handle = ZCAN_InitCAN(device_handle, (uint)channel, ref config);
			// The handle is returned only after both the initialisation and the start have
			// succeeded.
			if (channel_handle == IntPtr.Zero || 1 != ZCAN_StartCAN(channel_handle))
			{
				return IntPtr.Zero;
			}
			return channel_handle;
		}
	}
}
