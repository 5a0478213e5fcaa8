using System;
using System.Collections.Generic;

using System.Windows;
using System.Threading;                 //Thread
using CanTest.MyHelperClass;            //class help function

namespace CanTest.UpdateProtocol
{
	///<summary>
	///CAN update protocol 1 communication process.
	///</summary>
	public class CanA1 : CanUpdateBase
	{
		/// <summary>
		/// The current update state.
		/// </summary>
		UpdateState updateState;

		/// <summary>
		/// Boot communication frame 1 send data and receive data
		/// </summary>
		CanUpdateCMD handshakeCMD = new CanUpdateCMD();
		CanUpdateCMD handshakeRsCMD = new CanUpdateCMD();

		/// <summary>
		/// Boot communication frame 2 send data and receive data
		/// </summary>
		CanUpdateCMD eraseCMD = new CanUpdateCMD();
		CanUpdateCMD eraseRsCMD = new CanUpdateCMD();

		/// <summary>
		/// Boot communication frame 3 send data and receive data
		/// </summary>
		CanUpdateCMD startCMD = new CanUpdateCMD();
		CanUpdateCMD startRsCMD = new CanUpdateCMD();

		/// <summary>
		/// Boot communication frame 4 send data and receive data
		/// </summary>
		CanUpdateCMD transCMD = new CanUpdateCMD();
		CanUpdateCMD transRsCMD = new CanUpdateCMD();

		/// <summary>
		/// Constructor, initializes the transmit and receive commands.
		/// </summary>
		public CanA1()
		{
			//CAN update protocol 1 communication first frame send data and receive data
			handshakeCMD.CanId = 0x14E1FFA1;
			handshakeCMD.IsExtend = true;
			handshakeCMD.Data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };
			handshakeRsCMD.CanId = 0x14E1A1FF;
			handshakeRsCMD.IsExtend = true;
			handshakeRsCMD.Data = new byte[] { 0xA1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };

			//CAN update protocol 1 communication second frame send data and receive data
			eraseCMD.CanId = 0x14D1FFA1;
			eraseCMD.IsExtend = true;
			eraseCMD.Data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };
			eraseRsCMD.CanId = 0x14D1A1FF;
			eraseRsCMD.IsExtend = true;
			eraseRsCMD.Data = new byte[] { 0xA1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };

			//CAN update protocol 1 communication third frame send data and receive data
			startCMD.CanId = 0x14D2FFA1;
			startCMD.IsExtend = true;
			startCMD.Data = new byte[] { 0x08, 0x00, 0x30, 0x00, 0x00, 0x00, 0x5D, 0xD5 };
			startRsCMD.CanId = 0x14D2A1FF;
			startRsCMD.IsExtend = true;
			startRsCMD.Data = new byte[] { 0xA1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };

			//CAN update protocol 1 communication fourth frame send data and receive data
			transCMD.CanId = 0x14D3FFA1;
			transCMD.IsExtend = true;
			transCMD.Data = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };
			transRsCMD.CanId = 0x14D3A1FF;
			transRsCMD.IsExtend = true;
			transRsCMD.Data = new byte[] { 0xA1, 0x00, 0x00, 0x00, 0x00, 0x00, 0x5D, 0xD5 };
		}

		/// <summary>
		/// CAN update protocol 1 communication first frame send data
		/// </summary>
		public CanUpdateCMD HandshakeCMD
		{
			get { return handshakeCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication first frame receive data
		/// </summary>
		public CanUpdateCMD HandshakeRsCMD
		{
			get { return handshakeRsCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication second frame send data
		/// </summary>
		CanUpdateCMD EraseCMD
		{
			get { return eraseCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication second frame receive data
		/// </summary>
		CanUpdateCMD EraseRsCMD
		{
			get { return eraseRsCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication third frame send data
		/// </summary>
		CanUpdateCMD StartCMD
		{
			get { return startCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication third frame receive data
		/// </summary>
		CanUpdateCMD StartRsCMD
		{
			get { return startRsCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication fourth frame send data
		/// </summary>
		CanUpdateCMD TransCMD
		{
			get { return transCMD; }
		}

		/// <summary>
		/// CAN update protocol 1 communication fourth frame receive data
		/// </summary>
		CanUpdateCMD TransRsCMD
		{
			get { return transRsCMD; }
		}

		/// <summary>
		/// Status query attribute
		/// </summary>
		public UpdateState UpdateState
		{
			get { return updateState; }
		}

		/// <summary>
		/// Convert byte[] to List<byte[]>
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		List<byte[]> ConvertDataToFrame(byte[] data)
		{
			List<byte[]> ret = new List<byte[]>();
			if (data.Length == 0)
			{
				return ret;
			}
			// The data is padded to a fixed length (0x78) before slicing. Each frame then takes 6
			// bytes, so 0x78 = 120 bytes gives 20 frames; any remainder below 6 bytes after
			// padding is dropped.
			byte[] temp = PadDataToFixedLength(data, 0x78);
			for (int i = 0; i < temp.Length / 6; i++)
			{
				byte[] buf = new byte[8];
				buf[0] = temp[i * 6 + 0];
				buf[1] = temp[i * 6 + 1];
				buf[2] = temp[i * 6 + 2];
				buf[3] = temp[i * 6 + 3];
				buf[4] = temp[i * 6 + 4];
				buf[5] = temp[i * 6 + 5];
				// Every A1 frame ends with the same two trailer bytes as the fixed command frames.
				buf[6] = 0x5D;
				buf[7] = 0xD5;
				ret.Add(buf);
			}
			return ret;
		}

		/// <summary>
		/// Identify the upgrade failure status flag bit
		/// </summary>
		private void UpdateError()
		{
			// Setting end lets UpdateProcess leave its loop and clear FlagUpdating on its next
			// pass.
			updateState = UpdateState.end;
			MainWindow.canHelper.CanDeviceDisableFilter();
			MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateError");
		}

		/// <summary>
		/// Handshake
		/// </summary>
		void Handshake()
		{
			// The receive filter is narrowed to the expected reply identifier before sending, so
			// other bus traffic cannot match the wait.
			MainWindow.canHelper.CanDeviceSetFilter(HandshakeRsCMD.CanId, true);
			try
			{
				MainWindow.canHelper.CanSendDataWithRxBufferClear(HandshakeCMD.CanId,HandshakeCMD.IsExtend, HandshakeCMD.Data);
				// With no reply in 100 ms the state stays at handshake, and the loop sends the
				// handshake again until a device answers or the device is closed.
				if (WaitForRes(HandshakeRsCMD, 100))
				{
					// Pause after the handshake reply before erase is sent.
					WaitForMs(200);
					updateState = UpdateState.eraseFlash;
					MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateErase");
				}
			}
			catch
			{
				UpdateError();
			}
		}

		/// <summary>
		/// Erase Flash
		/// </summary>
		private void EraseFlash()
		{
			MainWindow.canHelper.CanDeviceSetFilter(EraseRsCMD.CanId, true);
			try
			{
				MainWindow.canHelper.CanSendDataWithRxBufferClear(EraseCMD.CanId, EraseCMD.IsExtend, EraseCMD.Data);
				// Erase uses its own timeout, msEraseTimeOutCount; the other steps use
				// msTimeOutCount.
				if (WaitForRes(EraseRsCMD, msEraseTimeOutCount))
				{
					updateState = UpdateState.start;
					MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateStart");
				}
				else
				{
					UpdateError();
				}
			}
			catch
			{
				UpdateError();
			}
		}

		/// <summary>
		/// Write the starting address and total number of bytes
		/// </summary>
		private void Start()
		{
			MainWindow.canHelper.CanDeviceSetFilter(StartRsCMD.CanId, true);
			try
			{
				// Start payload is fixed in the constructor; it does not use DataStartAddr or the
				// data length.
				MainWindow.canHelper.CanSendDataWithRxBufferClear(StartCMD.CanId, true, StartCMD.Data);
				if (WaitForRes(StartRsCMD, msTimeOutCount))
				{
					updateState = UpdateState.transData;
					MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateTransData");
				}
				else
				{
					UpdateError();
				}
			}
			catch
			{
				UpdateError();
			}
		}

		/// <summary>
		/// Transmit the hex file to the bootloader
		/// </summary>
		private void TransData()
		{
			if (this.Data == null)
			{
				UpdateError();
				return;
			}
			MainWindow.canHelper.CanDeviceSetFilter(TransRsCMD.CanId, true);
			List<byte[]> msgs = ConvertDataToFrame(this.Data);
			try
			{
				for (int i = 0; i < msgs.Count; i++)
				{
					// Each frame must be acknowledged before the next is sent; one missed reply
					// aborts the whole transfer.
					MainWindow.canHelper.CanSendDataWithRxBufferClear(TransCMD.CanId,TransCMD.IsExtend, msgs[i]);
					if (WaitForRes(TransRsCMD, msTimeOutCount))
					{
						// Progress is a fraction from 0 to 1. For example, after frame 5 of 20 it
						// is 0.25.
						MainWindow.dataModels.UpdatePercentageValue = (double)(i + 1) / msgs.Count;
					}
					else
					{
						UpdateError();
						return;
					}
					// Short gap between acknowledged frames before the next is sent.
					WaitForMs(2);
				}
				updateState = UpdateState.finish;
				MainWindow.dataModels.StatusMsg = (string)Application.Current.FindResource("MsgUpdateFinish");
			}
			catch
			{
				UpdateError();
			}
		}

		/// <summary>
		/// End the update state
		/// </summary>
		private void Finish()
		{
			MainWindow.dataModels.UpdatePercentageValue = 1;
			updateState=UpdateState.end;
		}

		/// <summary>
		/// Update thread
		/// </summary>
		public override void UpdateProcess(UpdateState updateS)
		{
			// The loop runs only while the device is marked open, so closing the device ends the
			// update at the next state check.
			updateState=updateS;
			while (MainWindow.dataModels.FlagDeviceOpened)
			{
				switch (updateState)
				{
					case UpdateState.handshake:
						MainWindow.dataModels.StatusMsg = (string)System.Windows.Application.Current.FindResource("MsgUpdateHandshake");
						Handshake();
						break;
					case UpdateState.eraseFlash:
						EraseFlash();
						break;
					case UpdateState.start:
						Start();
						break;
					case UpdateState.transData:
						TransData();
						break;
					case UpdateState.finish:
						Finish();
						break;
					case UpdateState.end:
						// On the end state, FlagUpdating is cleared and the receive filter is
						// opened again before the thread exits.
						MainWindow.dataModels.FlagUpdating = false;
						MainWindow.canHelper.CanDeviceDisableFilter();
						return;
				}
			}
			updateState = UpdateState.end;
		}

	}
}
