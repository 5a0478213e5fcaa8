/*
 * Declares the native side used by the wrappers. Empty 8-byte structs represent native objects and
 * appear only behind pointers. Records with sequential layout mirror native data, and
 * NativeMethods holds the P/Invoke entry points of vciapi. These structs live in the global
 * namespace, so the wrappers name them with global:: to tell them apart from the public interfaces
 * of the same name. Wrappers pass each entry point's int result to Check and later hand the
 * pointers they received to vciRelease.
 */
using System;
using System.Runtime.InteropServices;
using Belrilor.Vci4.Bal.Can;

// opaque native device manager object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciDeviceManager
{
	/// <summary>
	/// Fixes the size at 8 bytes. The field is never read, since in this code the object is reached
	/// only through pointers.
	/// </summary>
	private long reserved;
}

// opaque native device enumerator object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciEnumDevice
{
	private long reserved;
}

// opaque native device object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IVciDevice
{
	private long reserved;
}

// opaque native bus access layer object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IBalObject
{
	private long reserved;
}

// opaque native CAN socket object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICanSocket
{
	private long reserved;
}

// opaque native CAN channel object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICanChannel
{
	private long reserved;
}

// opaque native CAN controller object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICanControl
{
	private long reserved;
}

// opaque native cyclic transmit scheduler object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ICanScheduler
{
	private long reserved;
}

// opaque native receive FIFO object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IFifoReader
{
	private long reserved;
}

// opaque native transmit FIFO object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct IFifoWriter
{
	private long reserved;
}

// opaque native LIN socket object
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct ILinSocket
{
	private long reserved;
}

// opaque native LIN capabilities record
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _LINCAPABILITIES
{
	private long reserved;
}

/// <summary>
/// 16 bytes in total (4 + 2 + 2 + 8), matching the standard GUID layout; the fixed buffer keeps
/// Data4 inline.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _GUID
{
	public uint Data1;
	public ushort Data2;
	public ushort Data3;
	public fixed byte Data4[8];
}

[StructLayout(LayoutKind.Sequential)]
internal struct _DRIVERVERSION
{
	public ushort Major;
	public ushort Minor;
	public ushort Build;
	public ushort Patch;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _HARDWAREVERSION
{
	public ushort Major;
	public ushort Minor;
	public ushort Release;
	public ushort Build;
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _VCIDEVICEINFO
{
	/// <summary>
	/// Field order and sizes must match the native record, since vciEnumDeviceNext writes straight
	/// into it.
	/// </summary>
	public long VciObjectId;
	public _GUID DeviceClass;
	public _DRIVERVERSION DriverVersion;
	public _HARDWAREVERSION HardwareVersion;
	public _GUID UniqueHardwareId;
	/// <summary>
	/// The text fields are fixed inline buffers of signed bytes, not managed strings, so they must
	/// be converted before use.
	/// </summary>
	public fixed sbyte Description[128];
	public fixed sbyte Manufacturer[128];
	public fixed sbyte dwReserved2[16];
}

/// <summary>
/// Bus controllers of a device, each as bus type (high byte) and controller type (low byte).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _VCIDEVICECAPS
{
	/// <summary>
	/// Tells how many BusCtrlTypes entries are filled, at most 32. An entry of 0x0105 splits into
	/// bus type 0x01 and controller type 0x05.
	/// </summary>
	public ushort BusCtrlCount;
	public fixed ushort BusCtrlTypes[32];
}

[StructLayout(LayoutKind.Sequential)]
internal struct _BALFEATURES
{
	/// <summary>
	/// OpenSocket accepts only port numbers below this count.
	/// </summary>
	public ushort BusSocketCount;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _CANCAPABILITIES
{
	/// <summary>
	/// Read by CanSocket.Features and cast to CanFeatures.
	/// </summary>
	public uint dwFeatures;
	public uint dwClockFreq;
	public uint dwTscDivisor;
	public uint dwCmsDivisor;
	public uint dwCmsMaxTicks;
	public uint dwDtxDivisor;
	public uint dwDtxMaxTicks;
}

[StructLayout(LayoutKind.Sequential)]
internal struct _CANCHANSTATUS
{
	/// <summary>
	/// An int rather than a bool so it maps one-to-one onto the native field; ChannelStatus treats
	/// any nonzero value as true.
	/// </summary>
	public int fActivated;
}

namespace Belrilor.Vci4
{
	/// <summary>
	/// Entry points of the native VCI runtime (vciapi). Every call returns 0 on success; a few
	/// return Done (1) for "no more" or "FIFO full", and anything else is an error code, which
	/// Check turns into an exception.
	/// </summary>
	internal static unsafe class NativeMethods
	{
		/// <summary>
		/// Returned by fifoWriterPutMessage when the message could not be queued; SendMessage tests
		/// for it before calling Check.
		/// </summary>
		internal const int Done = 1;
		/// <summary>
		/// The runtime loader resolves this name to the platform's library file.
		/// </summary>
		private const string Lib = "vciapi";

		internal static void Check(int result)
		{
			// Done is also nonzero, so Check throws on it; callers that expect Done test for it
			// first. The code is printed as eight hex digits, so -1 reads 0xFFFFFFFF.
			if (result != 0)
			{
				throw new InvalidOperationException(String.Format("VCI call failed with 0x{0:X8}", result));
			}
		}

		/// <summary>
		/// Printable 7-bit character, as the C library's isprint in the "C" locale.
		/// </summary>
		internal static int isprint(int c)
		{
			// Values from 0x20 (space) to 0x7E return 1. Control codes, 0x7F and anything outside
			// 0 to 127, negative values included, return 0.
			return (c >= 0x20 && c < 0x7F) ? 1 : 0;
		}

		[DllImport(Lib)] internal static extern int vciInitialize();
		/// <summary>
		/// Takes any native object pointer. The CAN and bus access layer wrappers release their
		/// pointers here in Cleanup and then null them.
		/// </summary>
		[DllImport(Lib)] internal static extern int vciRelease(void* obj);

		/// <summary>
		/// Pointer results come back through out parameters, so the return value stays a status
		/// code for Check.
		/// </summary>
		[DllImport(Lib)] internal static extern int vciGetDeviceManager(out global::IVciDeviceManager* ppDevMan);
		[DllImport(Lib)] internal static extern int vciEnumDevices(global::IVciDeviceManager* pDevMan, out global::IVciEnumDevice* ppEnum);
		[DllImport(Lib)] internal static extern int vciEnumDeviceNext(global::IVciEnumDevice* pEnum, global::_VCIDEVICEINFO* pInfo);
		[DllImport(Lib)] internal static extern int vciEnumDeviceReset(global::IVciEnumDevice* pEnum);
		[DllImport(Lib)] internal static extern int vciOpenDevice(long vciObjectId, out global::IVciDevice* ppDevice);
		[DllImport(Lib)] internal static extern int vciDeviceGetCaps(global::IVciDevice* pDevice, global::_VCIDEVICECAPS* pCaps);
		[DllImport(Lib)] internal static extern int vciDeviceOpenBal(global::IVciDevice* pDevice, out global::IBalObject* ppBal);

		[DllImport(Lib)] internal static extern int balGetFeatures(global::IBalObject* pBal, global::_BALFEATURES* pFeatures);
		[DllImport(Lib)] internal static extern int balOpenCanSocket(global::IBalObject* pBal, byte portNo, out global::ICanSocket* ppSocket);
		[DllImport(Lib)] internal static extern int balOpenCanControl(global::IBalObject* pBal, byte portNo, out global::ICanControl* ppControl);
		[DllImport(Lib)] internal static extern int balOpenCanScheduler(global::IBalObject* pBal, byte portNo, out global::ICanScheduler* ppScheduler);

		[DllImport(Lib)] internal static extern int canSocketGetCaps(global::ICanSocket* pSocket, global::_CANCAPABILITIES* pCaps);
		/// <summary>
		/// exclusive is an int, 1 or 0, as CreateChannel passes it.
		/// </summary>
		[DllImport(Lib)] internal static extern int canSocketCreateChannel(global::ICanSocket* pSocket, int exclusive, out global::ICanChannel* ppChannel);

		[DllImport(Lib)] internal static extern int canChannelInitialize(global::ICanChannel* pChannel, ushort rxFifoSize, ushort txFifoSize);
		[DllImport(Lib)] internal static extern int canChannelActivate(global::ICanChannel* pChannel);
		[DllImport(Lib)] internal static extern int canChannelDeactivate(global::ICanChannel* pChannel);
		[DllImport(Lib)] internal static extern int canChannelGetStatus(global::ICanChannel* pChannel, global::_CANCHANSTATUS* pStatus);
		[DllImport(Lib)] internal static extern int canChannelGetReader(global::ICanChannel* pChannel, out global::IFifoReader* ppReader);
		[DllImport(Lib)] internal static extern int canChannelGetWriter(global::ICanChannel* pChannel, out global::IFifoWriter* ppWriter);

		[DllImport(Lib)] internal static extern int fifoReaderSetThreshold(global::IFifoReader* pReader, ushort threshold);
		[DllImport(Lib)] internal static extern int fifoReaderAssignEvent(global::IFifoReader* pReader, IntPtr hEvent);
		/// <summary>
		/// pMsgs must have room for maxCount records; count reports how many were written, 0 when
		/// the FIFO is empty.
		/// </summary>
		[DllImport(Lib)] internal static extern int fifoReaderGetMessages(global::IFifoReader* pReader, mgdCANMSG* pMsgs, ushort maxCount, out ushort count);
		[DllImport(Lib)] internal static extern int fifoWriterSetThreshold(global::IFifoWriter* pWriter, ushort threshold);
		[DllImport(Lib)] internal static extern int fifoWriterPutMessage(global::IFifoWriter* pWriter, mgdCANMSG* pMsg);

		/// <summary>
		/// bt0 and bt1 receive the high and low byte of the bit rate, as split by InitLine.
		/// </summary>
		[DllImport(Lib)] internal static extern int canControlInitLine(global::ICanControl* pControl, byte operatingMode, byte bt0, byte bt1);
		[DllImport(Lib)] internal static extern int canControlSetAccFilter(global::ICanControl* pControl, byte select, uint code, uint mask);
		[DllImport(Lib)] internal static extern int canControlStartLine(global::ICanControl* pControl);
		[DllImport(Lib)] internal static extern int canControlResetLine(global::ICanControl* pControl);

		[DllImport(Lib)] internal static extern int canSchedulerReset(global::ICanScheduler* pScheduler);
		[DllImport(Lib)] internal static extern int canSchedulerResume(global::ICanScheduler* pScheduler);
		/// <summary>
		/// The record is passed by reference, and the chosen handle comes back in handle, which
		/// CanScheduler uses as its array index.
		/// </summary>
		[DllImport(Lib)] internal static extern int canSchedulerAddMessage(global::ICanScheduler* pScheduler, ref mgdCANCYCLICTXMSG msg, out ushort handle);
		[DllImport(Lib)] internal static extern int canSchedulerRemMessage(global::ICanScheduler* pScheduler, ushort handle);
		/// <summary>
		/// Start, stop and remove identify the message by the handle that canSchedulerAddMessage
		/// returned.
		/// </summary>
		[DllImport(Lib)] internal static extern int canSchedulerStartMessage(global::ICanScheduler* pScheduler, ushort handle, ushort repeatCount);
		[DllImport(Lib)] internal static extern int canSchedulerStopMessage(global::ICanScheduler* pScheduler, ushort handle);
	}
}
