/*
 * Two vendor call results: STATUS_ERR is zero and STATUS_OK is one.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace ECAN
{
	#region CAN厂商定义的状态
	[Flags]
	public enum ECANStatus : uint
	{
		STATUS_ERR = 0,
		STATUS_OK = 1,
	}
	#endregion
}
