/*
 * Declares the ControlCAN.dll entry points under the same names and signatures as CXKJ_Can, hiding
 * the base members with new, so that calls written through USBCan reach ControlCAN.dll. The
 * structures and device type constants are inherited from CXKJ_Can.
 */
using System;
using System.Runtime.InteropServices;

namespace CanTest.CanDriver
{
	// 此为USBCAN盒子(ControlCAN.dll)的C#头文件代码：与CXKJ盒子同一套接口，结构体与设备类型沿用CXKJ_Can
	public class USBCan : CXKJ_Can
	{
		#region CAN动态库导入函数
		/// <summary>
		/// Because new hides rather than overrides, the call site picks the library: a call written
		/// as CXKJ_Can.VCI_OpenDevice binds to the base declaration, not this one.
		/// </summary>
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_OpenDevice")]
		public static new extern int VCI_OpenDevice(uint DeviceType, uint DeviceInd, uint Reserved);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_CloseDevice")]
		public static new extern uint VCI_CloseDevice(uint DeviceType, uint DeviceInd);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_InitCAN")]
		public static new extern uint VCI_InitCAN(UInt32 DeviceType, uint DeviceInd, UInt32 CANInd, ref VCI_INIT_CONFIG pInitConfig);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_ClearBuffer")]
		public static new extern uint VCI_ClearBuffer(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_StartCAN")]
		public static new extern uint VCI_StartCAN(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_ResetCAN")]
		public static new extern uint VCI_ResetCAN(uint DeviceType, uint DeviceInd, uint CANInd);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_Transmit")]
		public static new extern Int32 VCI_Transmit(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_CAN_OBJ pSend, uint Len);
		[DllImport("ControlCAN.dll", EntryPoint = "VCI_Receive")]
		public static new extern Int32 VCI_Receive(uint DeviceType, uint DeviceInd, uint CANInd, ref VCI_CAN_OBJ pReceive, uint Len, Int32 WaitTime);
		#endregion
	}
}
