namespace IsoTpLibrary
{
	/// <summary>
	/// 发送状态
	/// </summary>
	public enum IsoTpSendStatus
	{
		/// <summary>
		/// 空闲状态
		/// </summary>
		Idle = 0,
		/// <summary>
		/// 正在发送
		/// </summary>
		InProgress = 1,
		/// <summary>
		/// 发送错误
		/// </summary>
		Error = 2
	}
	/// <summary>
	/// 接收状态
	/// </summary>
	public enum IsoTpReceiveStatus
	{
		/// <summary>
		/// 空闲状态
		/// </summary>
		Idle = 0,
		/// <summary>
		/// 正在接收
		/// </summary>
		InProgress = 1,
		/// <summary>
		/// 接收缓冲区满
		/// </summary>
		Full = 2
	}
	/// <summary>
	/// ISO-TP的PCI类型
	/// </summary>
	public enum IsoTpPCIType : byte
	{
		/// <summary>
		/// 单帧
		/// </summary>
		SINGLE = 0,
		/// <summary>
		/// 首帧
		/// </summary>
		FIRST_FRAME = 1,
		/// <summary>
		/// 连续帧
		/// </summary>
		CONSECUTIVE_FRAME = 2,
		/// <summary>
		/// 流控帧
		/// </summary>
		FLOW_CONTROL_FRAME = 3,
	}
	/// <summary>
	/// Values are the flow-status nibble carried in the PCI byte of an ISO-TP flow-control frame.
	/// </summary>
	public enum IsoTpPCIFlowStatus : byte
	{
		/// <summary>
		/// 可以继续发送
		/// </summary>
		CONTINUE = 0x00,
		/// <summary>
		/// 等待一帧流控
		/// </summary>
		WAIT = 0x01,
		/// <summary>
		/// 缓存区溢出
		/// </summary>
		OVERFLOW = 0x02,
	}

	/// <summary>
	/// Copying this struct copies only the array reference, so all copies share one Elems buffer.
	/// </summary>
	public struct IsoTpDataArray
	{
		public byte[] Elems;
	}
}
