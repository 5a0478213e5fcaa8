/*
 * Declares P/Invoke bindings to the native ECANVCI.dll library, along with device type numbers and
 * error codes. The bindings open and close a CAN device and set up, start, reset and clear its
 * channels. They also send and receive frames and read error and board information. Each call
 * names its target by device type and device index, plus the CAN channel index for channel calls,
 * and most calls return an ECANStatus.
 */
using System;
using System.Runtime.InteropServices;

namespace ECAN
{
    public static class ECANDLL
    {
#pragma warning disable RCS1123 // Add parentheses when necessary.
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus OpenDevice(UInt32 DeviceType, UInt32 DeviceInd, UInt32 Reserved);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus CloseDevice(UInt32 DeviceType, UInt32 DeviceInd);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus InitCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, ref INIT_CONFIG InitConfig);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus StartCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus ResetCAN(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus ClearBuffer(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);
        /// <summary>
        /// Returns a plain count rather than a status.
        /// </summary>
        [DllImport("ECANVCI.dll")]
        public static extern UInt32 GetReceiveNum(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus Transmit(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, CAN_OBJ[] Send, UInt16 length);
        /// <summary>
        /// Returns int rather than ECANStatus. [Out] copies what the library writes into the array
        /// back to the caller's managed array.
        /// </summary>
        [DllImport("ECANVCI.dll")]
        public static extern int Receive(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, [Out] CAN_OBJ[] Receive, UInt32 length, UInt32 WaitTime);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus ReadErrInfo(UInt32 DeviceType, UInt32 DeviceInd, UInt32 CANInd, out CAN_ERR_INFO ReadErrInfo);
        [DllImport("ECANVCI.dll")]
        public static extern ECANStatus ReadBoardInfo(UInt32 DeviceType, UInt32 DeviceInd, out BOARD_INFO BoardInfo);
#pragma warning restore RCS1123 // Add parentheses when necessary.

        /// <summary>
        /// Values passed as DeviceType to the calls above.
        /// </summary>
        public static UInt32 GC_USBCAN1 = 3;
        public static UInt32 GC_USBCAN2 = 4;

        /// <summary>
        /// Each error is its own bit, so one reported value can combine several, and 0 means none.
        /// E.g. 0x0011 is ERR_CAN_OVERFLOW together with ERR_CAN_BUSERR.
        /// </summary>
        public enum GC_CAN_ERROR_CODE
        {
            STATUS_OK = 0,//状态值正常
            ERR_CAN_OVERFLOW = 0x0001,	//CAN controller内部FIFO溢出
            ERR_CAN_ERRALARM = 0x0002,	//CAN controller错误报警
            ERR_CAN_PASSIVE = 0x0004,	//CAN controller 错误被动
            ERR_CAN_LOSE = 0x0008,	//CAN controller仲裁丢失
            ERR_CAN_BUSERR = 0x0010,	//CAN controller总线错误
            ERR_CAN_REG_FULL = 0x0020,//CAN控制器寄存器满
            ERR_CAN_REC_OVER = 0x0040,	//CAN接收寄存器中的数据超过了10帧
            ERR_CAN_ACTIVE = 0x0080,	//CAN 控制器总线关闭

            ERR_DEVICEOPENED = 0x0100, //打开设备错误
            ERR_DEVICEOPEN = 0x0200,//打开设备错误
            ERR_DEVICENOTOPEN = 0x0400, //打开设备错误
            ERR_BUFFEROVERFLOW = 0x0800, //缓冲区溢出
            ERR_DEVICENOTEXIST = 0x1000, //此设备不存在
            ERR_LOADKERNELDLL = 0x2000, //装载动态库错误
            ERR_CMDFAILED = 0x4000, //执行命令失败错误码
            ERR_BUFFERCREATE = 0x8000, //内存不足
        }

    }
}
