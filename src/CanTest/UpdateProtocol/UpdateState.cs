namespace CanTest.UpdateProtocol
{
	/// <summary>
	/// 升级流程状态
	/// </summary>
	public enum UpdateState
	{
		handshake,
		handshake2,
		start,
		eraseFlash,
		transData,
		verify,
		finish,
		reset,
		end
	}
	/// <summary>
	/// 串口A1升级流程状态
	/// </summary>
	public enum UpdateStateSerialA1
	{
		/// <summary>
		/// The serial A1 flow has no second handshake, start, verify or reset step.
		/// </summary>
		handshake,
		eraseFlash,
		transData,
		finish,
		end
	}
	/// <summary>
	/// CAN升级协议
	/// </summary>
	public enum CanUpdateProtocol
	{
		/// <summary>
		/// A1 and A2 are the indexes of their handshake replies in CanUpdateMain's detection.
		/// </summary>
		None = -1,
		A1 = 0,
		A2 = 1,
		A3 = 2
	}
}
