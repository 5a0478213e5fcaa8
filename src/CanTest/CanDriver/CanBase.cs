using CanTest.CanDriver.BelrilorBase;
using Belrilor.Vci4.Bal.Can;

namespace CanTest.CanDriver
{
	/// <summary>
	/// Can设备类型
	/// </summary>
	public enum CanDeviceType
	{
		/// <summary>
		/// Values are implicit ordinals starting at zero, so inserting or reordering a member
		/// shifts every later value.
		/// </summary>
		NONE,
		USB_CAN,
		CXKJ_CAN,
        PCAN,
		LK_BLUE,
        BELRILOR,
		ZLG_CAN,
		GC_CAN,
	}
	/// <summary>
	/// Can波特率
	/// </summary>
	public enum CanBaudRateType
	{
		CAN50K,
		CAN100K,
		CAN125K,
		CAN250K,
		CAN500K,
		CAN800K,
		CAN1000K
	}
	/// <summary>
	/// CAN滤波类型
	/// </summary>
	public enum CanFilterType
	{
		All,        // 接收所有类型报文
		Standard,   // 只接收标准帧
		Extended    // 只接收扩展阵
	}
	/// <summary>
	/// CAN工作模式
	/// </summary>
	public enum CanWorkMode
	{
		Normal,     // 正常工作模式
		Listen,     // 监听模式
		SelfTest    // 自检模式
	}
}
