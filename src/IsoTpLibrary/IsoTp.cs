using System;
using System.Diagnostics;

namespace IsoTpLibrary
{
	/// <summary>
	/// ISO 15765-2 transport over classic CAN (8-byte frames): one link with one send id, a send
	/// buffer and a receive buffer. Frames come in through OnCanMessage, go out through SendCan,
	/// and Poll paces consecutive frames and watches the time-outs.
	/// </summary>
	public class IsoTp
	{
		private const int RetOk = 0;
		private const int RetNoData = 1;
		private const int RetInProgress = -1;
		private const int RetOverflow = -2;
		private const int RetError = -3;

		/// <summary>
		/// Block size and separation time asked of the peer in our flow-control frames.
		/// </summary>
		private const byte RecvBlockSize = 8;
		private const byte RecvSTmin = 0;
		/// <summary>
		/// N_Bs (waiting for flow control) and N_Cr (waiting for a consecutive frame), in ms.
		/// </summary>
		private const long TimeoutMs = 1000;

		private static readonly Stopwatch clock = Stopwatch.StartNew();

		private uint sendId;
		private IsoTpDataArray sendBuf;
		private ushort sendBufSize;
		private ushort sendSize;
		private ushort sendOffset;
		private byte sendSN;
		private byte sendBSRemain;
		private long sendSTmin;
		private bool sendWaitFC;
		private long sendTimerST;
		private long sendTimerBs;
		private IsoTpSendStatus sendStatus;

		private IsoTpDataArray recvBuf;
		private ushort recvBufSize;
		private ushort recvSize;
		private ushort recvOffset;
		private byte recvSN;
		private byte recvBSCount;
		private long recvTimerCr;
		private IsoTpReceiveStatus recvStatus;

		/// <summary>
		/// Pads short frames to 8 bytes with SendPadByte.
		/// </summary>
		public bool isFramePadEnable { get; set; }
		public byte SendPadByte { get; set; }
		/// <summary>
		/// Puts one CAN frame on the bus; returns false when it could not.
		/// </summary>
		public Func<uint, bool, byte[], bool> SendCan { get; set; }

		public void InitLink(uint sendId, byte[] sendBuf, UInt16 sendBufSize, byte[] recvBuf, UInt16 recvBufSize)
		{
			this.sendId = sendId;
			this.sendBuf.Elems = sendBuf;
			this.sendBufSize = sendBufSize;
			this.recvBuf.Elems = recvBuf;
			this.recvBufSize = recvBufSize;
			sendStatus = IsoTpSendStatus.Idle;
			recvStatus = IsoTpReceiveStatus.Idle;
		}

		/// <summary>
		/// Sends up to 7 bytes as a single frame; a longer message goes out as a first frame and
		/// its consecutive frames follow from Poll as the peer's flow control allows.
		/// </summary>
		public int Send(byte[] data, UInt16 length)
		{
			if (length > sendBufSize || length > 0xFFF)
			{
				return RetOverflow;
			}
			if (sendStatus == IsoTpSendStatus.InProgress)
			{
				return RetInProgress;
			}
			Array.Copy(data, sendBuf.Elems, length);
			sendSize = length;
			if (length <= 7)
			{
				byte[] single = new byte[1 + length];
				single[0] = (byte)(((byte)IsoTpPCIType.SINGLE << 4) | length);
				Array.Copy(data, 0, single, 1, length);
				sendStatus = IsoTpSendStatus.Idle;
				return SendFrame(single) ? RetOk : RetError;
			}
			byte[] first = new byte[8];
			first[0] = (byte)(((byte)IsoTpPCIType.FIRST_FRAME << 4) | (length >> 8));
			first[1] = (byte)length;
			Array.Copy(data, 0, first, 2, 6);
			// The state is set before the frame goes out, so a flow control that comes back at
			// once finds the link waiting for it.
			sendOffset = 6;
			sendSN = 1;
			sendBSRemain = 0;
			sendWaitFC = true;
			sendTimerBs = Now + TimeoutMs;
			sendStatus = IsoTpSendStatus.InProgress;
			if (!SendFrame(first))
			{
				sendStatus = IsoTpSendStatus.Error;
				return RetError;
			}
			return RetOk;
		}

		/// <summary>
		/// Takes one received CAN frame addressed to this link.
		/// </summary>
		public void OnCanMessage(byte[] data, byte length)
		{
			if (data == null || length < 1 || length > data.Length)
			{
				return;
			}
			switch ((IsoTpPCIType)(data[0] >> 4))
			{
				case IsoTpPCIType.SINGLE:
					OnSingleFrame(data, length);
					break;
				case IsoTpPCIType.FIRST_FRAME:
					OnFirstFrame(data, length);
					break;
				case IsoTpPCIType.CONSECUTIVE_FRAME:
					OnConsecutiveFrame(data, length);
					break;
				case IsoTpPCIType.FLOW_CONTROL_FRAME:
					OnFlowControl(data, length);
					break;
			}
		}

		/// <summary>
		/// Sends the consecutive frames that are due and ends a send or a reception whose peer has
		/// gone quiet.
		/// </summary>
		public void Poll()
		{
			while (sendStatus == IsoTpSendStatus.InProgress && !sendWaitFC && Now >= sendTimerST)
			{
				int count = Math.Min(7, sendSize - sendOffset);
				byte[] frame = new byte[1 + count];
				frame[0] = (byte)(((byte)IsoTpPCIType.CONSECUTIVE_FRAME << 4) | sendSN);
				Array.Copy(sendBuf.Elems, sendOffset, frame, 1, count);
				sendOffset += (ushort)count;
				sendSN = (byte)((sendSN + 1) & 0x0F);
				if (sendOffset >= sendSize)
				{
					sendStatus = IsoTpSendStatus.Idle;
				}
				else if (sendBSRemain > 0 && --sendBSRemain == 0)
				{
					sendWaitFC = true;
					sendTimerBs = Now + TimeoutMs;
				}
				else
				{
					sendTimerST = Now + sendSTmin;
				}
				if (!SendFrame(frame))
				{
					sendStatus = IsoTpSendStatus.Error;
				}
			}
			if (sendStatus == IsoTpSendStatus.InProgress && sendWaitFC && Now > sendTimerBs)
			{
				sendStatus = IsoTpSendStatus.Error;
			}
			if (recvStatus == IsoTpReceiveStatus.InProgress && Now > recvTimerCr)
			{
				recvStatus = IsoTpReceiveStatus.Idle;
			}
		}

		/// <summary>
		/// Copies a whole received message into buffer (at most size bytes) and returns 0; any
		/// other value means no whole message is waiting.
		/// </summary>
		public int Receive(byte[] buffer, UInt16 size, ref UInt16 length)
		{
			if (recvStatus != IsoTpReceiveStatus.Full)
			{
				return RetNoData;
			}
			length = Math.Min(recvSize, size);
			Array.Copy(recvBuf.Elems, buffer, length);
			recvStatus = IsoTpReceiveStatus.Idle;
			return RetOk;
		}

		private static long Now
		{
			get { return clock.ElapsedMilliseconds; }
		}

		private void OnSingleFrame(byte[] data, byte length)
		{
			int size = data[0] & 0x0F;
			if (size == 0 || size > length - 1 || size > recvBufSize)
			{
				return;
			}
			// A single frame also ends any segmented reception still in progress.
			Array.Copy(data, 1, recvBuf.Elems, 0, size);
			recvSize = (ushort)size;
			recvStatus = IsoTpReceiveStatus.Full;
		}

		private void OnFirstFrame(byte[] data, byte length)
		{
			int size = ((data[0] & 0x0F) << 8) | data[1];
			if (length < 8 || size < 8)
			{
				return;
			}
			if (size > recvBufSize)
			{
				recvStatus = IsoTpReceiveStatus.Idle;
				SendFlowControl(IsoTpPCIFlowStatus.OVERFLOW);
				return;
			}
			Array.Copy(data, 2, recvBuf.Elems, 0, 6);
			recvSize = (ushort)size;
			recvOffset = 6;
			recvSN = 1;
			recvBSCount = 0;
			recvTimerCr = Now + TimeoutMs;
			recvStatus = IsoTpReceiveStatus.InProgress;
			SendFlowControl(IsoTpPCIFlowStatus.CONTINUE);
		}

		private void OnConsecutiveFrame(byte[] data, byte length)
		{
			if (recvStatus != IsoTpReceiveStatus.InProgress)
			{
				return;
			}
			if ((data[0] & 0x0F) != recvSN)
			{
				// A lost or repeated frame spoils the message, so the reception is dropped.
				recvStatus = IsoTpReceiveStatus.Idle;
				return;
			}
			int count = Math.Min(Math.Min(7, length - 1), recvSize - recvOffset);
			Array.Copy(data, 1, recvBuf.Elems, recvOffset, count);
			recvOffset += (ushort)count;
			recvSN = (byte)((recvSN + 1) & 0x0F);
			recvTimerCr = Now + TimeoutMs;
			if (recvOffset >= recvSize)
			{
				recvStatus = IsoTpReceiveStatus.Full;
			}
			else if (++recvBSCount >= RecvBlockSize)
			{
				recvBSCount = 0;
				SendFlowControl(IsoTpPCIFlowStatus.CONTINUE);
			}
		}

		private void OnFlowControl(byte[] data, byte length)
		{
			if (sendStatus != IsoTpSendStatus.InProgress || !sendWaitFC || length < 3)
			{
				return;
			}
			switch ((IsoTpPCIFlowStatus)(data[0] & 0x0F))
			{
				case IsoTpPCIFlowStatus.CONTINUE:
					sendBSRemain = data[1];
					sendSTmin = STminToMs(data[2]);
					sendWaitFC = false;
					sendTimerST = Now;
					break;
				case IsoTpPCIFlowStatus.WAIT:
					sendTimerBs = Now + TimeoutMs;
					break;
				default:
					sendStatus = IsoTpSendStatus.Error;
					break;
			}
		}

		/// <summary>
		/// 0x00-0x7F are milliseconds; 0xF1-0xF9 are 100-900 us, waited as 1 ms; reserved values
		/// count as the longest time, 127 ms.
		/// </summary>
		private static long STminToMs(byte stMin)
		{
			if (stMin <= 0x7F)
			{
				return stMin;
			}
			if (stMin >= 0xF1 && stMin <= 0xF9)
			{
				return 1;
			}
			return 0x7F;
		}

		private void SendFlowControl(IsoTpPCIFlowStatus flowStatus)
		{
			SendFrame(new byte[] { (byte)(((byte)IsoTpPCIType.FLOW_CONTROL_FRAME << 4) | (byte)flowStatus), RecvBlockSize, RecvSTmin });
		}

		private bool SendFrame(byte[] frame)
		{
			if (SendCan == null)
			{
				return false;
			}
			if (isFramePadEnable && frame.Length < 8)
			{
				byte[] padded = new byte[8];
				Array.Copy(frame, padded, frame.Length);
				for (int i = frame.Length; i < 8; i++)
				{
					padded[i] = SendPadByte;
				}
				frame = padded;
			}
			// Identifiers above 11 bits can only go out as extended frames.
			return SendCan(sendId, sendId > 0x7FF, frame);
		}
	}
}
