/*
 * Moves CAN frames between the program's CanMsgFrame and the native frame type of each supported
 * adapter family. DeviceType picks the branch, and the handle, device index and channel fields of
 * the partial class select the hardware. CanDeviceWrite converts one frame and sends it, padding
 * the data to the fixed 8 bytes the native structs hold. CanDeviceMultiRead takes at most
 * ReadFrameCount frames and turns each through NewFrame, which limits the length to 8 and makes a
 * data array exactly dlc bytes long. Both set IsDeviceBusy around the driver work, clear it in
 * finally, and swallow exceptions.
 */
namespace CanTest.CanDriver
{
    using System;
    using System.Collections.Generic;
    using Belrilor.Vci4;
    using Belrilor.Vci4.Bal.Can;

    /// <summary>
    /// The frame write and read of each adapter family. Both run on the update and receive
    /// threads, so a failure is reported by the return value (or by reading nothing), never by a
    /// message box.
    /// </summary>
    public partial class CanHelper
    {
        /// <summary>
        /// Most frames taken from the driver in one read.
        /// </summary>
        private const int ReadFrameCount = 100;

        /// <summary>
        /// CAN数据写入（按当前设备类型调用对应驱动）
        /// </summary>
        /// <returns><c>true</c> when the driver took the frame.</returns>
        public bool CanDeviceWrite(CanMsgFrame cmf)
        {
            // Stays false unless the chosen branch's driver reports success; a DeviceType with no
            // branch also returns false.
            bool result = false;
            // Classic CAN carries at most 8 data bytes.
            if (cmf.dlc > 8)
            {
                // Returns before IsDeviceBusy is set, so a rejected frame never touches the flag.
                return result;
            }
            // Cleared in finally, so the flag reads true only while a driver call or conversion is
            // running, whether it ends normally or by an exception.
            this.IsDeviceBusy = true;
            try
            {
                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    CXKJ_Can.VCI_CAN_OBJ obj = ToVciCanObj(cmf);
                    // One frame is passed, so success means the driver reports exactly one frame
                    // sent.
                    result = 1 == USBCan.VCI_Transmit(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref obj, 1);
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    CXKJ_Can.VCI_CAN_OBJ obj = ToVciCanObj(cmf);
                    // Same struct and success test as the branch above, through the other
                    // library's entry point.
                    result = 1 == CXKJ_Can.VCI_Transmit(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref obj, 1);
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    Laike.Can.CanCmd.CAN_DataFrame frame = new Laike.Can.CanCmd.CAN_DataFrame();
                    frame.uID = cmf.id;
                    frame.bRemoteFlag = (byte)(cmf.IsRemote ? 1 : 0);
                    frame.bExternFlag = (byte)(cmf.IsExtend ? 1 : 0);
                    frame.nDataLen = cmf.dlc;
                    // Pads to the 8 bytes the struct marshals inline; for example, dlc 3 gives d0,
                    // d1, d2 and five zeros. If cmf.data is shorter than dlc, Array.Copy throws,
                    // and the catch turns that into false.
                    frame.arryData = CopyData(cmf.data, cmf.dlc, 8);
                    result = 1 == Laike.Can.CanCmd.CanCmd.CAN_ChannelSend(this.Default_LK_Can_Handle, this.CanChannel, new[] { frame }, 1);
                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {
                    ICanMessage canMessage = (ICanMessage)VciServerImpl.Instance().MsgFactory.CreateMsg(typeof(ICanMessage));
                    canMessage.FrameType = CanMsgFrameType.Data;
                    canMessage.Identifier = cmf.id;
                    canMessage.ExtendedFrameFormat = cmf.IsExtend;
                    canMessage.RemoteTransmissionRequest = cmf.IsRemote;
                    canMessage.DataLength = cmf.dlc;
                    for (int i = 0; i < cmf.dlc; i++)
                    {
                        // Only the first dlc bytes are written into the message.
                        canMessage[i] = cmf.data[i];
                    }
                    result = this.canBelrilor.TransmitData(canMessage);
                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    Peak.Can.Basic.PcanMessage pcanMessage = new Peak.Can.Basic.PcanMessage();
                    pcanMessage.ID = cmf.id;
                    // The frame-format flag and the remote-request flag are combined into one
                    // MsgType value.
                    pcanMessage.MsgType = (cmf.IsExtend ? Peak.Can.Basic.MessageType.Extended : Peak.Can.Basic.MessageType.Standard)
                                        | (cmf.IsRemote ? Peak.Can.Basic.MessageType.RemoteRequest : Peak.Can.Basic.MessageType.Standard);
                    pcanMessage.DLC = cmf.dlc;
                    pcanMessage.Data = CopyData(cmf.data, cmf.dlc, 8);
                    result = Peak.Can.Basic.PcanStatus.OK == Peak.Can.Basic.Api.Write(this.pcanChannel, pcanMessage);
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    ZLGAPI.ZLGCAN.ZCAN_Transmit_Data transmitData = new ZLGAPI.ZLGCAN.ZCAN_Transmit_Data();
                    // Identifier and flag bits share one word; the read side masks them apart with
                    // CAN_ID_MASK, CAN_EFF_FLAG and CAN_RTR_FLAG.
                    transmitData.frame.can_id = cmf.id
                                              | (cmf.IsExtend ? ZLGAPI.ZLGCAN.CAN_EFF_FLAG : 0)
                                              | (cmf.IsRemote ? ZLGAPI.ZLGCAN.CAN_RTR_FLAG : 0);
                    transmitData.frame.can_dlc = cmf.dlc;
                    transmitData.frame.data = CopyData(cmf.data, cmf.dlc, 8);
                    result = 1 == ZLGAPI.ZLGCAN.ZCAN_Transmit(ZlgChnHandle, new[] { transmitData }, 1);
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    ECAN.CAN_OBJ obj = new ECAN.CAN_OBJ();
                    obj.ID = cmf.id;
                    obj.RemoteFlag = (byte)(cmf.IsRemote ? 1 : 0);
                    obj.ExternFlag = (byte)(cmf.IsExtend ? 1 : 0);
                    obj.DataLen = cmf.dlc;
                    obj.data = CopyData(cmf.data, cmf.dlc, 8);
                    obj.Reserved = new byte[3];
                    result = ECAN.ECANStatus.STATUS_OK == ECAN.ECANDLL.Transmit(this.Default_GC_Can_Device, this.CanDevIndex, this.CanChannel, new[] { obj }, 1);
                }
            }
            catch (Exception)
            {
                // Any exception from conversion or from a driver call ends as false rather than
                // reaching the calling thread.
                result = false;
            }
            finally
            {
                this.IsDeviceBusy = false;
            }

            return result;
        }

        /// <summary>
        /// CAN数据读取（按当前设备类型调用对应驱动），读到的数据帧追加到 frames
        /// </summary>
        public void CanDeviceMultiRead(ref List<CanMsgFrame> frames)
        {
            // Frames are appended, so whatever the caller's list already holds is kept.
            this.IsDeviceBusy = true;
            try
            {
                if (CanDeviceType.USB_CAN == this.DeviceType || CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    // Both libraries share one struct, so one buffer and one conversion serve both
                    // branches; the wait time passed is 0.
                    CXKJ_Can.VCI_CAN_OBJ[] objs = new CXKJ_Can.VCI_CAN_OBJ[ReadFrameCount];
                    // The driver answers -1 on error, so nothing is taken then.
                    int count = (CanDeviceType.USB_CAN == this.DeviceType)
                        ? USBCan.VCI_Receive(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref objs[0], (uint)objs.Length, 0)
                        : CXKJ_Can.VCI_Receive(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref objs[0], (uint)objs.Length, 0);
                    // A count of -1 or 0 runs no iterations, and the length test keeps a count
                    // larger than the buffer inside it.
                    for (int i = 0; i < count && i < objs.Length; i++)
                    {
                        frames.Add(FromVciCanObj(objs[i]));
                    }
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    Laike.Can.CanCmd.CAN_DataFrame[] buffer = new Laike.Can.CanCmd.CAN_DataFrame[ReadFrameCount];
                    // The returned count bounds the loop, and the wait time passed is 0.
                    uint count = Laike.Can.CanCmd.CanCmd.CAN_ChannelReceive(this.Default_LK_Can_Handle, this.CanChannel, buffer, (uint)buffer.Length, 0);
                    for (int i = 0; i < count && i < buffer.Length; i++)
                    {
                        frames.Add(NewFrame(buffer[i].uID, buffer[i].bExternFlag != 0, buffer[i].bRemoteFlag != 0, buffer[i].nDataLen, buffer[i].arryData));
                    }
                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {
                    ICanMessage[] msgArray;
                    this.canBelrilor.ReadMultipleMsgsViaReadMessages(out msgArray);
                    foreach (ICanMessage canMessage in msgArray)
                    {
                        // Info and error frames of the controller are not bus traffic.
                        if (canMessage.FrameType == CanMsgFrameType.Data)
                        {
                            byte[] data = new byte[8];
                            // Copies DataLength bytes into an 8-byte buffer, which NewFrame then
                            // trims to the frame's length.
                            for (int i = 0; i < canMessage.DataLength; i++)
                            {
                                data[i] = canMessage[i];
                            }
                            frames.Add(NewFrame(canMessage.Identifier, canMessage.ExtendedFrameFormat, canMessage.RemoteTransmissionRequest, canMessage.DataLength, data));
                        }
                    }
                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    Peak.Can.Basic.PcanMessage pcanMessage;
                    // Reads one frame per call and stops at the first status other than OK, such
                    // as an empty queue, or after 100 frames.
                    for (int i = 0; i < ReadFrameCount && Peak.Can.Basic.PcanStatus.OK == Peak.Can.Basic.Api.Read(this.pcanChannel, out pcanMessage); i++)
                    {
                        frames.Add(NewFrame(pcanMessage.ID,
                                            pcanMessage.MsgType.HasFlag(Peak.Can.Basic.MessageType.Extended),
                                            pcanMessage.MsgType.HasFlag(Peak.Can.Basic.MessageType.RemoteRequest),
                                            pcanMessage.DLC, pcanMessage.Data));
                    }
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    uint waiting = ZLGAPI.ZLGCAN.ZCAN_GetReceiveNum(ZlgChnHandle, 0);
                    if (waiting > 0)
                    {
                        // The pending count sizes the buffer. With 250 frames waiting, 100 are
                        // read now and the rest on later calls.
                        ZLGAPI.ZLGCAN.ZCAN_Receive_Data[] buffer = new ZLGAPI.ZLGCAN.ZCAN_Receive_Data[Math.Min(waiting, ReadFrameCount)];
                        uint count = ZLGAPI.ZLGCAN.ZCAN_Receive(ZlgChnHandle, buffer, (uint)buffer.Length, 0);
                        for (int i = 0; i < count && i < buffer.Length; i++)
                        {
                            uint canId = buffer[i].frame.can_id;
                            // Splits the word back into the bare identifier and the two flags that
                            // the write side added.
                            frames.Add(NewFrame(canId & ZLGAPI.ZLGCAN.CAN_ID_MASK, (canId & ZLGAPI.ZLGCAN.CAN_EFF_FLAG) != 0,
                                                (canId & ZLGAPI.ZLGCAN.CAN_RTR_FLAG) != 0, buffer[i].frame.can_dlc, buffer[i].frame.data));
                        }
                    }
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    uint waiting = ECAN.ECANDLL.GetReceiveNum(this.Default_GC_Can_Device, this.CanDevIndex, this.CanChannel);
                    if (waiting > 0)
                    {
                        // Sized the same way as the branch above, from the pending count capped at
                        // 100.
                        ECAN.CAN_OBJ[] buffer = new ECAN.CAN_OBJ[Math.Min(waiting, ReadFrameCount)];
                        int count = ECAN.ECANDLL.Receive(this.Default_GC_Can_Device, this.CanDevIndex, this.CanChannel, buffer, (uint)buffer.Length, 0);
                        for (int i = 0; i < count && i < buffer.Length; i++)
                        {
                            frames.Add(NewFrame(buffer[i].ID, buffer[i].ExternFlag != 0, buffer[i].RemoteFlag != 0, buffer[i].DataLen, buffer[i].data));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failed read hands back the frames taken so far.
            }
            finally
            {
                // Runs after a caught exception as well, so the busy flag is cleared on every
                // path.
                this.IsDeviceBusy = false;
            }
        }

        /// <summary>
        /// A received frame with its data length held to 8 and its own copy of the data.
        /// </summary>
        private static CanMsgFrame NewFrame(uint id, bool isExtend, bool isRemote, byte dlc, byte[] data)
        {
            // The returned data array is exactly dlc bytes long, not 8. For example, dlc 12
            // becomes 8, and dlc 3 gives a 3-byte array; CanDeviceWrite pads it again before
            // sending.
            CanMsgFrame cmf = new CanMsgFrame();
            cmf.id = id;
            cmf.IsExtend = isExtend;
            cmf.IsRemote = isRemote;
            cmf.dlc = Math.Min(dlc, (byte)8);
            cmf.data = CopyData(data, cmf.dlc, cmf.dlc);
            return cmf;
        }

        /// <summary>
        /// The first count bytes of data in a new array of size bytes.
        /// </summary>
        private static byte[] CopyData(byte[] data, int count, int size)
        {
            // Array.Copy throws when data is null or shorter than count; every caller sits inside
            // a try whose catch absorbs that.
            byte[] copy = new byte[size];
            Array.Copy(data, copy, count);
            return copy;
        }

        /// <summary>
        /// Copies only the first dlc bytes into the struct's Data buffer, which is indexed inside
        /// the unsafe context; SendType 0 is the value every frame is given here.
        /// </summary>
        private static unsafe CXKJ_Can.VCI_CAN_OBJ ToVciCanObj(CanMsgFrame cmf)
        {
            CXKJ_Can.VCI_CAN_OBJ obj = new CXKJ_Can.VCI_CAN_OBJ();
            obj.ID = cmf.id;
            obj.SendType = 0;
            obj.RemoteFlag = (byte)(cmf.IsRemote ? 1 : 0);
            obj.ExternFlag = (byte)(cmf.IsExtend ? 1 : 0);
            obj.DataLen = cmf.dlc;
            for (int i = 0; i < cmf.dlc; i++)
            {
                obj.Data[i] = cmf.data[i];
            }
            return obj;
        }

        /// <summary>
        /// Copies all eight bytes whatever DataLen says, and NewFrame then trims the copy to the
        /// frame's length.
        /// </summary>
        private static unsafe CanMsgFrame FromVciCanObj(CXKJ_Can.VCI_CAN_OBJ obj)
        {
            byte[] data = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                data[i] = obj.Data[i];
            }
            return NewFrame(obj.ID, obj.ExternFlag != 0, obj.RemoteFlag != 0, obj.DataLen, data);
        }
    }
}
