/*
 * Declares the platform-invoke surface of the native CXKJ_ControlCAN.dll CAN library. It gives
 * device-type codes, sequential-layout structs that mirror the native configuration, frame,
 * board-info and destination records, and static extern entry points. These cover opening,
 * initializing, starting, resetting and closing a device, plus transmitting, receiving, buffer
 * queries and USB search. Nothing here enforces a call order. Each call takes the device type, the
 * device index and, where relevant, the channel index as separate arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace CanTest.CanDriver
{
	// 此为CAN盒子的C#头文件代码
	public class CXKJ_Can
	{
		#region
		// 设备类型
		public enum VCI_DeviceType : uint
		{
			/// <summary>
			/// These values are passed as the uint DeviceType or DevType argument of the imported
			/// functions.
			/// </summary>
			VCI_USBCAN1 = 3,
			VCI_USBCAN2A = 4,
		}
		// CAN配置
		[StructLayout(LayoutKind.Sequential)]
		public struct VCI_INIT_CONFIG
		{
			/// <summary>
			/// Passed by reference to VCI_InitCAN. Sequential layout keeps the fields in this order
			/// with default packing, so the native side reads them at matching offsets.
			/// </summary>
			public UInt32 AccCode;			// 验收仲裁码
			public UInt32 AccMask;          // 验收屏蔽码
			public UInt32 Reserved;			// 保留值
			public Byte   Filter;           // 过滤方式
			public Byte   Timing0;			// 波特率定时器0
			public Byte   Timing1;			// 波特率定时器1
			public Byte   Mode;             // 模式
		}
		// CAN信息帧 
		[StructLayout(LayoutKind.Sequential)]
		public unsafe struct VCI_CAN_OBJ
		{
			/// <summary>
			/// The struct is unsafe because Data and Reserved are fixed buffers. These sit inline
			/// and keep the struct blittable, so it can be passed by ref without copying arrays.
			/// Reading them needs unsafe code.
			/// </summary>
			public uint ID;
			public uint TimeStamp;			// 设备接收到某一帧的时间标识
			public byte TimeFlag;				// 是否使用时间标识
			public byte SendType;
			public byte RemoteFlag;			// 是否是远程帧
			public byte ExternFlag;		// 是否是扩展帧
			public byte DataLen;
			/// <summary>
			/// The 8 payload bytes, inline in the frame struct.
			/// </summary>
			public fixed byte Data[8];
			public fixed byte Reserved[3];
		}
		/// <summary>
		/// Each ByValArray with SizeConst is laid out inline at a fixed length, here 20, 40 and 4
		/// bytes, so the managed struct matches the native record size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct VCI_BOARD_INFO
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
		// USB设备信息 
		[StructLayout(LayoutKind.Sequential)]
		public struct VCI_BOARD_INFO1
		{
			public UInt16 hw_Version;
			public UInt16 fw_Version;
			public UInt16 dr_Version;
			public UInt16 in_Version;
			public UInt16 irq_Num;
			public Byte can_Num;
			/// <summary>
			/// Differs from VCI_BOARD_INFO by this extra byte after can_Num and by shorter arrays
			/// of 8, 16 and 16 bytes. VCI_FindUsbDevice fills it.
			/// </summary>
			public Byte Reserved;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public Byte[] str_Serial_Num;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public Byte[] str_hw_Type;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public Byte[] str_Usb_Serial;
		}
		// 修改目的IP和端口结构体
		[StructLayout(LayoutKind.Sequential)]
		public struct CHGDESIPANDPORT
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
			public byte[] szpwd;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public byte[] szdesip;
			public int desport;
			/// <summary>
			/// A default struct leaves both arrays null, so this allocates them at exactly their
			/// SizeConst lengths before fields are written.
			/// </summary>
			public void Init()
			{
				this.szpwd = new byte[10];
				this.szdesip = new byte[20];
			}
		}
		#endregion

		#region CAN动态库导入函数
		/// <summary>
		/// No CharSet or CallingConvention is given, so every import uses the .NET defaults. Each
		/// result is returned as the native call reports it, with no checking here.
		/// </summary>
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_OpenDevice")]
		public static extern int VCI_OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_CloseDevice")]
		public static extern uint VCI_CloseDevice(uint DeviceType, uint DeviceInd);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_InitCAN")]
		public static extern uint VCI_InitCAN(UInt32 DeviceType, uint DeviceInd, UInt32 CANInd, ref VCI_INIT_CONFIG pInitConfig);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_ReadBoardInfo")]
		public static extern uint VCI_ReadBoardInfo(uint DeviceType, uint DeviceInd, ref VCI_BOARD_INFO pInfo);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_GetReceiveNum")]
		public static extern int VCI_GetReceiveNum(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_ClearBuffer")]
		public static extern uint VCI_ClearBuffer(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_StartCAN")]
		public static extern uint VCI_StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_ResetCAN")]
		public static extern uint VCI_ResetCAN(uint DeviceType, uint DeviceInd, uint CANInd);
		/// <summary>
		/// pSend points the native side at one blittable VCI_CAN_OBJ. VCI_Receive below takes its
		/// pReceive buffer the same way, plus a wait time.
		/// </summary>
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_Transmit")]
		public static extern Int32 VCI_Transmit(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_CAN_OBJ pSend, uint Len);
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_Receive")]
		public static extern Int32 VCI_Receive(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_CAN_OBJ pReceive, uint Len, Int32 WaitTime);
		// TCP-CAN专用函数
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_ConnectDevice")]
		public static extern UInt32 VCI_ConnectDevice(UInt32 DevType, UInt32 DevIndex);
		/// <summary>
		///  Reset USB-CAN Bus
		///  复位USB总线(使用中发现最好复位总线，可以自动重新上线总线)
		/// </summary>
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_UsbDeviceReset")]
		public static extern UInt32 VCI_UsbDeviceReset(UInt32 DevType, UInt32 DevIndex, UInt32 Reserved);//复位USB总线 
		// 搜索USB设备
		[DllImport("CXKJ_ControlCAN.dll", EntryPoint = "VCI_FindUsbDevice")]
		public static extern UInt32 VCI_FindUsbDevice(ref VCI_BOARD_INFO1 pInfo);
		#endregion
	}
}
