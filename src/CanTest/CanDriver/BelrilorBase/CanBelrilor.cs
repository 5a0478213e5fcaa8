/*
 * Wraps the vendor VCI library to drive one CAN channel. SelectDevice takes the first device the
 * device manager lists and keeps it in mDevice. InitSocket opens a bus access layer on that device
 * and uses the same socket index for the channel, the optional scheduler and the controller. The
 * channel gets a reader with an AutoResetEvent and a writer before it is activated, and the
 * controller line is started last. TransmitData and the two read methods go straight to that
 * writer and reader. DisposeSockets releases everything InitSocket opens, and FinalizeApp also
 * releases the device.
 */
using System;
using Belrilor.Vci4;                   // VCI厂商库命名空间
using Belrilor.Vci4.Bal;               // VCI通讯总线访问层对象命名空间
using Belrilor.Vci4.Bal.Can;           // CAN控制器命名空间
using CanTest.CanDriver.BelrilorBase;
using System.Threading;             // 多线程接收事件对象类
using System.Collections;

namespace CanTest.CanDriver.BelrilorBase
{
    /// <summary>
    /// Drives a single BELRILOR device and channel. SelectDevice must succeed before InitSocket, and
    /// FinalizeApp assumes InitSocket has opened the controller.
    /// </summary>
    public class CanBelrilor
    {
        #region ================ 1.成员变量 ================
        /// <summary>
        /// Set by SelectDevice, and InitSocket returns false while it is null. DisposeSockets
        /// leaves it alone, so only FinalizeApp releases it.
        /// </summary>
        private IVciDevice mDevice;     // 选择CAN设备对象全局变量
        /// <summary>
        /// A non-null value means InitSocket has already run once, and the next call uses this to
        /// release the older objects first.
        /// </summary>
        private IBalObject bal;         // 通讯总线访问层对象全局变量
        private ICanControl mCanCtl;    // CAN控制器对象全局变量
        private ICanChannel mCanChn;    // CAN通道对象全局变量，用于读取或发送CAN报文对象
        /// <summary>
        /// Opened only when the channel reports the Scheduler feature, so it can stay null;
        /// DisposeVciObject skips nulls.
        /// </summary>
        private ICanScheduler mCanSched; // CAN调度对象全局变量，只用于发送CAN报文
        private ICanMessageWriter mWriter;  // CAN报文发送对象全局变量
        private ICanMessageReader mReader;  // CAN报文读取对象全局变量
        /// <summary>
        /// A new event is created on each InitSocket and handed to the reader; neither read method
        /// waits on it.
        /// </summary>
        private AutoResetEvent mRxEvent;    // 多线程接收事件对象类全局变量

        #endregion
        #region ================ 2.功能函数 ================
        // 2.1 匹配PC机与CAN盒子的序列号与设备ID
        public bool SelectDevice()
        {
            // Any exception in the lookup is swallowed, so false is the only sign of failure.
            bool retStatus = false;                 // 函数执行结果
            IVciDeviceManager pDevMgr = null;       // 获取VCI设备管理器
            IVciDeviceList pDevList = null;         // 获取VCI设备列表
            IEnumerator pEnum = null;               // 获取VCI设备列表中的设备枚举

            try
            {
                pDevMgr = VciServerImpl.Instance().DeviceManager;   // 1.获取VCI设备管理器
                pDevList = pDevMgr.GetDeviceList();             // 2.获取VCI设备列表
                pEnum = pDevList.GetEnumerator();               // 3.获取VCI设备列表中的设备枚举
                // Only the first enumerated device is used; later devices are never examined.
                pEnum.MoveNext();                               // 4.获取设备枚举的第一个设备对象
                // mDevice is assigned before the later steps, so it stays set even if one of them
                // throws and the method returns false. If the entry is not an IVciDevice, the 'as'
                // cast yields null and the next line throws, which also returns false.
                mDevice = pEnum.Current as IVciDevice;          // 5.当前选择的设备号 
                IEquipmentInfo  euipmentInfo = mDevice.Equipment[0];
                object pSerialNumberGuid = mDevice.UniqueHardwareId;        // 6.获取选中设备的序列号
                GetSerialNumberText(ref pSerialNumberGuid);     // 7.转换匹配设备的序列号
                retStatus = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Each of these is released whether or not the lookup succeeded. DisposeVciObject
                // skips any that were never obtained because an exception came first.
                DisposeVciObject(pDevMgr);
                DisposeVciObject(pDevList);
                DisposeVciObject(pEnum);
            }
            return retStatus;
        }
        // 2.2 初始化CAN通道对象（当前只支持单CAN设备）
        public bool InitSocket(byte canNo, CanBitrate canBitrate)
        {
            bool retStatus = false;

            // With no selected device, nothing is opened and no field is changed.
            if (mDevice == null) return false;
            // Calling this again releases the previous channel, controller and bus access layer
            // before new ones are opened.
            if (bal != null) DisposeSockets();
            try
            {
                bal = mDevice.OpenBusAccessLayer();
                // canNo is the socket index on the bus access layer. If that socket is not an
                // ICanChannel, the cast yields null and the method returns false.
                mCanChn = bal.OpenSocket(canNo, typeof(ICanChannel)) as ICanChannel;
                if (mCanChn != null)
                {
                    // When present, the scheduler is reset and then resumed right away, before the
                    // channel is set up.
                    if (mCanChn.Features.HasFlag(CanFeatures.Scheduler))
                    {
                        mCanSched = bal.OpenSocket(canNo, typeof(ICanScheduler)) as ICanScheduler;
                        if (mCanSched != null)
                        {
                            mCanSched.Reset();
                            mCanSched.Resume();
                        }
                    }
                    // The channel is deactivated before it is initialized. Exceptions from the
                    // status query or from Deactivate are ignored so that setup continues.
                    try
                    {
                        if (mCanChn.ChannelStatus.IsActivated)
                            mCanChn.Deactivate();
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        // An exception from Initialize is also ignored, and setup goes on to
                        // create the reader and writer.
                        mCanChn.Initialize(1024, 128, false);
                    }
                    catch (Exception)
                    {
                    }

                    mReader = mCanChn.GetMessageReader(); // 1.通过通道对象创建消息读取器
                    mReader.Threshold = 1;                // 2.设置消息读取器接收数据的阈值初始值
                    mRxEvent = new AutoResetEvent(false); // 3.关联的接收消息事件对象初始化
                    mReader.AssignEvent(mRxEvent);        // 4.将接收消息事件句柄分配给消息读取器
                    mWriter = mCanChn.GetMessageWriter(); // 5.通过通道对象创建消息发送器
                    mWriter.Threshold = 1;                // 6.设置报文发送阈值
                    mCanChn.Activate();                   // 7.通道激活

                    // If this socket is not an ICanControl, the cast gives null and InitLine
                    // throws. The catch below then disposes everything and returns false.
                    mCanCtl = bal.OpenSocket(canNo, typeof(ICanControl)) as ICanControl;  // 8.通过通道对象打开CAN控制器
                    // Combining Standard and Extended sets the line up for both 11-bit and 29-bit
                    // identifiers.
                    mCanCtl.InitLine(CanOperatingModes.Standard | CanOperatingModes.Extended, canBitrate); // 9.初始化波特率和工作模式
                    mCanCtl.SetAccFilter(CanFilter.Std, 0x00000000, 0x00000000); // 10.初始化标准帧滤波
                    mCanCtl.SetAccFilter(CanFilter.Ext, 0x00000000, 0x00000000); // 11.初始化扩展帧滤波
                    // Only after the line starts without an exception is success reported.
                    mCanCtl.StartLine();

                    retStatus = true;
                }
            }
            catch (Exception)
            {
                retStatus = false;
                // Everything opened so far is released on failure; the fields keep referring to
                // the disposed objects.
                DisposeSockets();
            }
            return retStatus;
        }
        // 2.3 发送数据
        public bool TransmitData(ICanMessage canMessage)
        {
            // Needs a successful InitSocket: before one, mWriter is null and this throws
            // NullReferenceException. The writer's result is returned unchanged.
            return mWriter.SendMessage(canMessage);
        }
        // 2.4 接收数据
        private void PrintMessage(ICanMessage canMessage)
        {
            // Sorts a frame by type. Data frames with the remote request flag set skip the payload
            // loop.
            switch (canMessage.FrameType)
            {
                case CanMsgFrameType.Data:
                    if (canMessage.RemoteTransmissionRequest == false)
                    {
                        for (int i = 0; i < canMessage.DataLength; i++)
                        {

                        }
                    }
                    break;
                case CanMsgFrameType.Info:
                    // Info and Error frames carry their code in data byte 0, which is cast to the
                    // matching enum.
                    switch ((CanMsgInfoValue)canMessage[0])
                    {
                        case CanMsgInfoValue.Start:
                            break;
                        case CanMsgInfoValue.Stop:
                            break;
                        case CanMsgInfoValue.Reset:
                            break;
                    }
                    break;
                case CanMsgFrameType.Error:
                    switch ((CanMsgError)canMessage[0])
                    {
                        case CanMsgError.Bit:
                            break;
                        case CanMsgError.Form:
                            break;
                        case CanMsgError.Stuff:
                            break;
                        case CanMsgError.Acknowledge:
                            break;
                        case CanMsgError.Fdb:
                            break;
                        case CanMsgError.Crc:
                            break;
                        case CanMsgError.Dlc:
                            break;
                        case CanMsgError.Other:
                            break;
                    }
                    break;
            }
        }

        public int ReadMultipleMsgsViaReadMessages(out ICanMessage[] msgArray) {
            // Returns the count the reader reports and passes back the array it fills. Needs
            // InitSocket like TransmitData.
            return mReader.ReadMessages(out msgArray); // 1.批量读取报文
        }
        public bool ReadMsgsViaReadMessage(out ICanMessage canMessage) {
            // Returns the reader's result at the moment of the call, without waiting on mRxEvent.
            return mReader.ReadMessage(out canMessage);
        }
        #endregion
        #region ================ 3.辅助代码 ================

        // 3.1 功能函数的私有辅助代码
        // 获取序列号（把Guid转为普通序列号字符串）
        private string GetSerialNumberText(ref object serialNumberGuid)
        {
            string txStr;
            // Only Guid and string are handled: any other type fails the string cast below with
            // InvalidCastException, and null throws at GetType.
            if (serialNumberGuid.GetType() == typeof(Guid))
            {
                Guid pGuid = (Guid)serialNumberGuid;
                byte[] pArray = pGuid.ToByteArray();
                // A Guid whose first two bytes are ASCII 'H' and 'W' holds NUL-terminated text
                // instead of a real GUID. For example, the bytes 'H','W','1','2',0,… give "HW12".
                // Any other Guid uses its standard string form.
                if (pArray[0] == (byte)'H' && pArray[1] == (byte)'W')
                {
                    txStr = "";
                    // Stops at the first zero byte, or after the 16th byte when no zero is found.
                    for (int i = 0; ; i++)
                    {
                        if (pArray[i] == 0) break;
                        txStr += ((char)pArray[i]).ToString();
                        if (i + 1 == pArray.Length) break;
                    }
                }
                else txStr = serialNumberGuid.ToString();
            }
            else
            {
                // 'serialNumerGuid' has type 'String'
                string pString = (string)serialNumberGuid;
                txStr = "";
                // Copies characters up to the first NUL character, or the whole string if it has
                // none.
                for (int i = 0; i < pString.Length; i++)
                {
                    if (pString[i] == 0) break;
                    txStr += (pString[i]).ToString();
                }
            }
            return txStr;
        }

        // 3.2 初始化函数的私有辅助代码
        public void FinalizeApp()
        {
            // Takes the controller line offline before anything is disposed. This throws if
            // mCanCtl was never opened.
            mCanCtl.ResetLine();

            DisposeVciObject(mRxEvent);
            DisposeVciObject(mReader);
            DisposeVciObject(mWriter);
            DisposeVciObject(mCanSched);
            DisposeVciObject(mCanChn);
            DisposeVciObject(mCanCtl);
            // Unlike DisposeSockets, this also releases the selected device.
            DisposeVciObject(mDevice);
            DisposeVciObject(bal);
        }

        // Releases what InitSocket opens, in FinalizeApp's order, with bal last.
        private void DisposeSockets()
        {
            DisposeVciObject(mRxEvent);
            DisposeVciObject(mReader);
            DisposeVciObject(mWriter);
            DisposeVciObject(mCanSched);
            DisposeVciObject(mCanChn);
            DisposeVciObject(mCanCtl);
            DisposeVciObject(bal);
        }

        // 3.3 释放设备
        private void DisposeVciObject(object obj)
        {
            // Null objects and objects that are not IDisposable are skipped without error.
            if (obj != null)
            {
                IDisposable d = obj as IDisposable;
                if (d != null)
                {
                    d.Dispose();
                    obj = null;
                }
            }
        }
        #endregion
    }
}
