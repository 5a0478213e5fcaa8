/*
 * Drives one CAN adapter through one set of calls, whichever of several driver families it belongs
 * to: USB_CAN, CXKJ_CAN, LK_BLUE, BELRILOR, PCAN, ZLG_CAN or GC_CAN. The open, reset, init, clear
 * and close methods all branch on DeviceType. CanDeviceInit, called directly or through
 * GetCanDeviceType's probe of each family in turn, opens, configures and starts a channel, and on
 * success launches a background thread running CanRxProcess. That thread polls the driver through
 * CanDeviceMultiRead, passes frames through SoftFilter and queues them in CanMsgFrameRxBuffer,
 * while CanSendData hands outgoing frames to CanDeviceWrite. The static lockThis is shared by the
 * receive loop and the buffer-clearing methods, IsDeviceConnected and IsCloseDevice together gate
 * sending and receiving, and CanDeviceClose ends the loop, drops queued frames and closes the
 * family's handle.
 */
namespace CanTest.CanDriver
{
    using System;
    using System.Collections.Generic;
    using CircularBuffer;
    using System.Threading;
    using CanTest.MyHelperClass;
    using System.Windows;

    public partial class CanHelper
    {
       /// <summary>
       /// Receive thread started by CanDeviceInit on success and aborted by CanDeviceClose; each
       /// successful init creates a new thread rather than reusing this one.
       /// </summary>
       private Thread CanRxThread; // 接收线程

        /// <summary>
        /// BELRILOR wrapper, created anew by each BELRILOR attempt in CanDeviceInit and finalized
        /// by CanDeviceClose; it stays null until such an attempt is made.
        /// </summary>
        private CanDriver.BelrilorBase.CanBelrilor canBelrilor; // BELRILOR－CAN（驱动）

        /// <summary>
        /// CanDeviceInit and GetCanDeviceType derive this from devIndex by adding it to the raw
        /// value of Usb01, so devIndex 0 gives Usb01 and devIndex 2 gives Usb01's value plus 2.
        /// </summary>
        public Peak.Can.Basic.PcanChannel pcanChannel { get; set; }	       // PCAN－CAN(通道) 

        /// <summary>
        /// Passed by ref to USBCan.VCI_InitCAN; the USB_CAN branch of CanDeviceInit refills its
        /// timing, acceptance, filter and mode fields on every attempt.
        /// </summary>
        public USBCan.VCI_INIT_CONFIG CanInitConfig;   // USBCAN－CAN（初始化参数）
        /// <summary>
        /// CXKJ counterpart of CanInitConfig, filled the same way by the CXKJ_CAN branch of
        /// CanDeviceInit.
        /// </summary>
        public CXKJ_Can.VCI_INIT_CONFIG CxkjCanInitConfig;   // CXKJ－CAN（初始化参数）

        /// <summary>
        /// Passed by ref to CAN_ChannelStart; only the LK_BLUE branch of CanDeviceInit fills it.
        /// </summary>
        public Laike.Can.CanCmd.CAN_InitConfig LK_Config;   // LK－CAN（初始化参数）

        /// <summary>
        /// 设备操作同步锁
        /// </summary>
        public static object lockThis = new object();

        /// <summary>
        /// Channel settings passed to Init_chn_USBCAN; CanDeviceInit sets classic CAN type 0, mode
        /// 0 and a fixed acceptance code and mask before each ZLG attempt.
        /// </summary>
        public ZLGAPI.ZLGCAN.ZCAN_CHANNEL_INIT_CONFIG ZlgCanInitConfig; // ZLGCAN－CAN(初始化参数) 

        /// <summary>
        /// Static, so one value is shared by all CanHelper instances; IntPtr.Zero means no open
        /// device. CanDeviceOpen and CanDeviceInit overwrite it, and CanDeviceInit closes a
        /// non-zero value before opening again.
        /// </summary>
        public static IntPtr ZlgDevHandle = IntPtr.Zero;

        /// <summary>
        /// Channel handle from Init_chn_USBCAN, also static; the ZLG_CAN reset, buffer clear and
        /// close all act on this shared value, so they reach whichever channel was last initialised
        /// by any instance.
        /// </summary>
        public static IntPtr ZlgChnHandle = IntPtr.Zero;

        /// <summary>
        /// GC_CAN init structure; its timing bytes come from the switch in CanDeviceInit, not from
        /// the Timing0 and Timing1 tables.
        /// </summary>
        public ECAN.INIT_CONFIG GcCanInitConfig; // ECAN－CAN(初始化参数) 

        /// <summary>
        /// Supplies the short wait at the top of each CanRxProcess pass.
        /// </summary>
        private TimeHelper timeHelper = new TimeHelper();

        /// <summary>
        /// Holds up to 10000 received frames; CanRxProcess pushes into it under lockThis and drops
        /// new frames once it is full, and the clear methods and CanDeviceClose empty it.
        /// </summary>
        public CircularBuffer<CanMsgFrame> CanMsgFrameRxBuffer = new CircularBuffer<CanMsgFrame>(10000);

        /// <summary>
        /// Timing register pairs, indexed by (int)canConfig.CanBaud, for the USB_CAN, CXKJ_CAN and
        /// LK_BLUE branches. Entry by entry, the seven pairs equal the pairs the GC_CAN switch
        /// assigns, from CAN50K (0x09, 0x1C) up to CAN1000K (0x00, 0x14). The tables therefore
        /// agree with that switch only while CanBaudRateType's integer values run from 0 for CAN50K
        /// to 6 for CAN1000K. An index outside 0 to 6 throws IndexOutOfRangeException, and
        /// CanDeviceInit's catch then leaves the init failed.
        /// </summary>
        private byte[] Timing0 = new byte[7] { 0x09, 0x04, 0x03, 0x01, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Second byte of each pair; it must keep the same length and order as Timing0, since both
        /// are read with the same index.
        /// </summary>
        private byte[] Timing1 = new byte[7] { 0x1C, 0x1C, 0x1C, 0x1C, 0x1C, 0x16, 0x14 };

        /// <summary>
        /// Channel on the adapter, passed to each family's init, start, clear and reset calls; the
        /// ZLG branch casts it to int.
        /// </summary>
        public uint CanChannel { get; set; }

        /// <summary>
        /// Adapter index; CanDeviceOpen and CanDeviceInit record the index they used, and the
        /// reset, clear and close calls reuse it.
        /// </summary>
        public uint CanDevIndex { get; set; }

        /// <summary>
        /// Family in use. CanDeviceInit stores it before trying, and a failed init sets it back to
        /// NONE, which is what GetCanDeviceType reports when nothing answers.
        /// </summary>
        public CanDeviceType DeviceType { get; set; }

        /// <summary>
        /// True from a successful CanDeviceInit until CanDeviceClose; CanSendData and the receive
        /// loop both require it.
        /// </summary>
        public bool IsDeviceConnected { get; set; }

        /// <summary>
        /// CanDeviceClose spins on this flag before closing a USB_CAN, CXKJ_CAN, LK_BLUE, ZLG_CAN
        /// or GC_CAN device, so whoever sets it must clear it again or that close does not return.
        /// </summary>
        public bool IsDeviceBusy { get; set; }

        /// <summary>
        /// Set by CanDeviceClose before it stops the receive thread, and cleared by a successful
        /// init; while it is true, sends are refused and the receive loop exits.
        /// </summary>
        public bool IsCloseDevice { get; set; }

        // 默认驱动设备
        public uint Default_USB_Can_Device { get; set; }
        /// <summary>
        /// Open and init try ZCAN_USBCAN_2E_U first and leave here whichever constant finally
        /// opened.
        /// </summary>
        public uint Default_ZLG_Can_Device { get; set; }
        /// <summary>
        /// The constructor, CanDeviceOpen and CanDeviceInit all set this to GC_USBCAN2; open, init,
        /// clear and close pass it to the ECAN calls.
        /// </summary>
        public uint Default_GC_Can_Device { get; set; }
        // 默认驱动设备
        public uint Default_LK_Can_Device { get; set; }
        /// <summary>
        /// LK_BLUE handle from CAN_DeviceOpen; 0 means the open failed or nothing has been opened,
        /// which is why the constructor starts it at 0.
        /// </summary>
        public uint Default_LK_Can_Handle { get; set; }

        // PCAN波特率
        public Peak.Can.Basic.Bitrate pCANBaudrate { get; set; }        // PCAN－CAN（波特率）
        /// <summary>
        /// Picked by CanDeviceInit's switch; a CanBaud outside the seven listed cases leaves the
        /// previous value in place.
        /// </summary>
        public Belrilor.Vci4.Bal.Can.CanBitrate belrilorCANBaudrate { get; set; }  // BELRILOR－CAN（波特率）

        public int sendRetryCount { get; set; }

        /// <summary>
        /// Single-ID software filter applied in CanRxProcess, set by CanDeviceSetFilter and
        /// switched off by CanDeviceDisableFilter.
        /// </summary>
        public CanSoftFilter SoftFilter { get; set; }

        /// <summary>
        /// Starts disconnected, with DeviceType NONE, channel 0 and the filter off; the per-family
        /// defaults only matter until an open or init call replaces them.
        /// </summary>
        public CanHelper()
        {
            // Created first, because the filter's enable flag is set on it further down.
            this.SoftFilter = new CanSoftFilter();
            // USB_CAN starts as VCI_USBCAN2A; open and init may switch this to VCI_USBCAN1, and
            // the CXKJ_CAN branches store their own type constant in this same field.
            this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN2A;
            this.Default_LK_Can_Device = (uint)Laike.Can.CanCmd.VCI_DeviceType.DEV_CAN_MINI;
            this.Default_LK_Can_Handle = 0;
            // PCAN defaults, first USB channel and Pcan500, which CanDeviceInit replaces from
            // devIndex and the configured baud.
            this.pcanChannel = Peak.Can.Basic.PcanChannel.Usb01;
            this.pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan500;        // PCAN－CAN（波特率）
            this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN2;
            this.Default_GC_Can_Device = ECAN.ECANDLL.GC_USBCAN2;
            this.IsDeviceConnected = false;
            this.IsDeviceBusy = false;
            this.IsCloseDevice = false;
            this.DeviceType = CanDeviceType.NONE;
            this.CanChannel = 0;
            this.SoftFilter.IsEnable = false;
            this.sendRetryCount = 0;
        }

        /// <summary>
        /// 打开CAN设备(获取设备类型)
        /// </summary>
        public CanDeviceType GetCanDeviceType(CanConfig canConfig, uint devIndex, uint channel)
        {
            // These three assignments repeat what each CanDeviceInit call below does itself.
            this.CanDevIndex = devIndex;
            this.CanChannel = channel;
            this.pcanChannel = (Peak.Can.Basic.PcanChannel)(ushort)((uint)Peak.Can.Basic.PcanChannel.Usb01 + devIndex);

            // Probes the families in a fixed order, USB_CAN, CXKJ_CAN, LK_BLUE, BELRILOR, PCAN,
            // ZLG_CAN, GC_CAN, and stops at the first CanDeviceInit that succeeds, leaving that
            // device open with its receive thread running. For example, if neither a USB_CAN nor a
            // CXKJ_CAN device starts but an LK_BLUE one does, the third call succeeds and PCAN,
            // ZLG_CAN and GC_CAN are never tried.
            if (this.CanDeviceInit(CanDeviceType.USB_CAN, devIndex, channel, canConfig))
            {
                // CanDeviceInit has already stored this type on success, so the assignment
                // restates it.
                this.DeviceType = CanDeviceType.USB_CAN;
            }
            else if (this.CanDeviceInit(CanDeviceType.CXKJ_CAN, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.CXKJ_CAN;
            }
            else if (this.CanDeviceInit(CanDeviceType.LK_BLUE, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.LK_BLUE;
            }
            else if (this.CanDeviceInit(CanDeviceType.BELRILOR, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.BELRILOR;
            }
            else if (this.CanDeviceInit(CanDeviceType.PCAN, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.PCAN;
            }
            else if (this.CanDeviceInit(CanDeviceType.ZLG_CAN, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.ZLG_CAN;
            }
            else if (this.CanDeviceInit(CanDeviceType.GC_CAN, devIndex, channel, canConfig))
            {
                this.DeviceType = CanDeviceType.GC_CAN;
            }

            // If every probe fails, each failed CanDeviceInit has already reset DeviceType to
            // NONE, so NONE is returned.
            return this.DeviceType;
        }

        /// <summary>
        /// Reset the specified canDeviceType.不带参数
        /// </summary>
        /// <param name="canDeviceType">Can device type.</param>
        public void CanReset(CanDeviceType canDeviceType)
        {
            // The branch follows the DeviceType property, not the canDeviceType argument, which is
            // not read. Only USB_CAN, CXKJ_CAN, PCAN and ZLG_CAN issue a reset, the other families
            // do nothing, and any exception is swallowed, so the caller never learns of a failure.
            try
            {
                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    USBCan.VCI_ResetCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    // CXKJ_CAN keeps its device type constant in Default_USB_Can_Device too,
                    // because its open and init branches write that field.
                    CXKJ_Can.VCI_ResetCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);//  都是VCI_USBCAN2
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {

                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {

                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    // Resets the PCAN channel computed from devIndex.
                    Peak.Can.Basic.Api.Reset(this.pcanChannel);
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    // Uses the static channel handle, so this resets whatever ZLG channel was last
                    // initialised by any instance.
                    ZLGAPI.ZLGCAN.ZCAN_ResetCAN(ZlgChnHandle);
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {

                }
                else
                {

                }

            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// CAN设备连接
        /// </summary>
        /// <returns>The device open.</returns>
        public bool CanDeviceOpen(CanDeviceType canDeviceType, uint devIndex)
        {
            // Opens the adapter without configuring or starting a channel and without starting the
            // receive thread. Like CanReset, it branches on DeviceType rather than on the
            // canDeviceType argument, and NONE and BELRILOR fall through to false.
            bool result = false;

            try
            {
                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    // Tries VCI_USBCAN2A first and then VCI_USBCAN1, treating a driver return of 1
                    // as success; Default_USB_Can_Device keeps the type that opened, and later
                    // init, clear and close calls reuse it.
                    this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN2A;   // USBCAN－CAN（设备--生成---查询）
                    if (1 == USBCan.VCI_OpenDevice(Default_USB_Can_Device, devIndex, Convert.ToUInt32(0)))
                    {
                        CanDevIndex = devIndex;
                        result = true;
                    }
                    else
                    {
                        this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN1;   // USBCAN－CAN（设备--生成---查询）
                        if (1 == USBCan.VCI_OpenDevice(Default_USB_Can_Device, devIndex, Convert.ToUInt32(0)))  //打开设备   
                        {
                            CanDevIndex = devIndex;
                            result = true;
                        }
                    }
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    // Same two-type fallback as USB_CAN, through the CXKJ_Can API and the shared
                    // Default_USB_Can_Device field.
                    this.Default_USB_Can_Device = (uint)CXKJ_Can.VCI_DeviceType.VCI_USBCAN2A;   // CXKJ－CAN（设备--生成---查询）
                    if (1 == CXKJ_Can.VCI_OpenDevice(Default_USB_Can_Device, devIndex, Convert.ToUInt32(0)))
                    {
                        CanDevIndex = devIndex;
                        result = true;
                    }
                    else
                    {
                        this.Default_USB_Can_Device = (uint)CXKJ_Can.VCI_DeviceType.VCI_USBCAN1;   // CXKJ－CAN（设备--生成---查询）
                        if (1 == CXKJ_Can.VCI_OpenDevice(Default_USB_Can_Device, devIndex, Convert.ToUInt32(0)))
                        {
                            CanDevIndex = devIndex;
                            result = true;
                        }
                    }
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    // 参考隆科驱动库VC参考文件
                    char strError = '0';
                    // A non-zero handle counts as success and is kept for later clear, start and
                    // close calls.
                    this.Default_LK_Can_Handle = Laike.Can.CanCmd.CanCmd.CAN_DeviceOpen(Default_LK_Can_Device, devIndex, ref strError);
                    if (this.Default_LK_Can_Handle != 0)  //值为0：打开设备失败；值为1：设备初始化成功
                    {
                        CanDevIndex = devIndex;
                        byte BtrType = 1;
                        // Writes the value 1 to registers 0xFE and 0xFF for CanChannel, the same
                        // writes CanDeviceInit makes before starting a channel. Because this
                        // method takes no channel argument, CanChannel is whatever the last init
                        // or probe stored.
                        Laike.Can.CanCmd.CanCmd.CAN_WriteRegister(this.Default_LK_Can_Handle, this.CanChannel, 0xFE, ref BtrType, 1);
                        byte WorkMode = 1;
                        Laike.Can.CanCmd.CanCmd.CAN_WriteRegister(this.Default_LK_Can_Handle, this.CanChannel, 0xFF, ref WorkMode, 1);
                        result = true;
                    }
                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    // PCAN has no separate open step here: success is reported without calling the
                    // driver, and the channel is brought up only by CanDeviceInit.
                    result = true;
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    // Tries ZCAN_USBCAN_2E_U and, if no handle comes back, ZCAN_USBCAN2; the
                    // handle goes into the static ZlgDevHandle shared by all instances.
                    this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN_2E_U;
                    ZlgDevHandle = ZLGAPI.ZLGCAN.ZCAN_OpenDevice(this.Default_ZLG_Can_Device, devIndex, Convert.ToUInt32(0));
                    if (ZlgDevHandle != IntPtr.Zero)
                    {
                        CanDevIndex = devIndex;
                        result = true;
                    }
                    else
                    {
                        this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN2;
                        ZlgDevHandle = ZLGAPI.ZLGCAN.ZCAN_OpenDevice(this.Default_ZLG_Can_Device, devIndex, Convert.ToUInt32(0));
                        if (ZlgDevHandle != IntPtr.Zero)
                        {
                            CanDevIndex = devIndex;
                            result = true;
                        }
                    }
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    // Only GC_USBCAN2 is tried, and success means OpenDevice returned STATUS_OK.
                    this.Default_GC_Can_Device = ECAN.ECANDLL.GC_USBCAN2;
                    if (ECAN.ECANStatus.STATUS_OK == ECAN.ECANDLL.OpenDevice(this.Default_GC_Can_Device, devIndex, Convert.ToUInt32(0)))
                    {
                        CanDevIndex = devIndex;
                        result = true;
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Each branch sets result as its last step, so an exception shown here always
                // returns false.
                MessageBox.Show(ex.Message.ToString());
                return result;
            }

            return result;
        }

        /// <summary>
        /// CAN设备关闭
        /// </summary>
        /// <returns>The device close.</returns>
        public bool CanDeviceClose()
        {
            bool result = false;

            try
            {
                // Raising IsCloseDevice first makes the receive loop's condition false and makes
                // CanSendData refuse new frames before any driver call is made.
                this.IsCloseDevice = true;               // 新增设备关闭动作
                if (this.CanRxThread != null)
                {
                    // Abort is repeated until the thread no longer reports itself alive; the field
                    // is not set to null afterwards.
                    while (this.CanRxThread.IsAlive)
                    {
                        this.CanRxThread.Abort();
                    }
                }
                // This clear is not taken under lockThis, so it relies on the receive thread
                // having stopped above.
                this.CanMsgFrameRxBuffer.Clear();

                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    // The channel is reset and the driver buffer cleared before the device is
                    // closed; only the close call's return of 1 decides the result.
                    USBCan.VCI_ResetCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);  //复位CAN1通道    
                    USBCan.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);  //复位CAN1通道    
                    // Busy-waits until IsDeviceBusy is false, so the close does not overlap an
                    // operation that has flagged the device busy.
                    while (this.IsDeviceBusy) { }
                    if (1 == USBCan.VCI_CloseDevice(this.Default_USB_Can_Device, Convert.ToUInt32(this.CanDevIndex)))  //关闭设备
                    {
                        result = true;
                    }
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    // Same reset, clear, wait and close order as USB_CAN, through the CXKJ_Can
                    // API.
                    CXKJ_Can.VCI_ResetCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);  //复位CAN1通道    
                    CXKJ_Can.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);  //复位CAN1通道    
                    while (this.IsDeviceBusy) { }
                    if (1 == CXKJ_Can.VCI_CloseDevice(this.Default_USB_Can_Device, Convert.ToUInt32(this.CanDevIndex)))  //关闭设备
                    {
                        result = true;
                    }
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    while (this.IsDeviceBusy) { }
                    // The close result is not checked, so LK_BLUE reports success whenever no
                    // exception occurs.
                    Laike.Can.CanCmd.CanCmd.CAN_DeviceClose(this.Default_LK_Can_Handle);
                    result = true;
                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {
                    // Finalizes the wrapper created by the last BELRILOR init; success is reported
                    // unconditionally.
                    this.canBelrilor.FinalizeApp();
                    result = true;
                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    // Only an OK status from Uninitialize counts as closed.
                    if (Peak.Can.Basic.PcanStatus.OK == Peak.Can.Basic.Api.Uninitialize(this.pcanChannel))
                    {
                        result = true;
                    }
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    // Reset uses the static channel handle and close uses the static device
                    // handle; both static handles keep their values after the close.
                    ZLGAPI.ZLGCAN.ZCAN_ResetCAN(ZlgChnHandle);
                    while (this.IsDeviceBusy) { }
                    if (1 == ZLGAPI.ZLGCAN.ZCAN_CloseDevice(ZlgDevHandle))
                    {
                        result = true;
                    }
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    while (this.IsDeviceBusy) { }
                    // The CloseDevice status is not checked; GC_CAN reports success once the call
                    // returns.
                    ECAN.ECANDLL.CloseDevice(this.Default_GC_Can_Device, this.CanDevIndex);
                    result = true;
                }

            }
            catch (Exception ex)
            {
                // An exception shows its message and returns early, which skips the
                // IsDeviceConnected reset below.
                MessageBox.Show(ex.Message.ToString());
                return result;
            }

            // Reached on each path that does not throw, including a DeviceType with no branch,
            // which returns false but still marks the object disconnected; DeviceType itself is
            // left unchanged.
            this.IsDeviceConnected = false;
            return result;
        }

        /// <summary>
        /// CAN设备初始化
        /// </summary>
        /// <returns>The device init.</returns>
        /// <param name="canDeviceType">Can device type.</param>
        /// <param name="canConfig">Can config.</param>
        public bool CanDeviceInit(CanDeviceType canDeviceType, uint devIndex, uint channel, CanConfig canConfig)
        {
            // Brings one family's adapter up to a started channel. Type, index, channel and PCAN
            // channel are stored first, and the family branch then opens and configures the
            // device. A true result starts the receive thread, while a false one resets DeviceType
            // to NONE, which GetCanDeviceType relies on to report NONE when nothing answers.
            bool result = false;  // 执行结果
            this.DeviceType = canDeviceType;
            this.CanDevIndex = devIndex;
            this.CanChannel = channel;
            // Same mapping as GetCanDeviceType: devIndex 1 gives the raw value of Usb01 plus 1.
            this.pcanChannel = (Peak.Can.Basic.PcanChannel)(ushort)((uint)Peak.Can.Basic.PcanChannel.Usb01 + devIndex);

            try
            {
                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    // Closing first lets a device left open by an earlier attempt be opened again.
                    // The sequence is open, InitCAN, ClearBuffer and StartCAN, and each driver
                    // call counts as successful only when it returns 1.
                    this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN2A;  //USBCAN（设备--生成---查询）
                    USBCan.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                    if (USBCan.VCI_OpenDevice(this.Default_USB_Can_Device, this.CanDevIndex, Convert.ToUInt32(0)) == 1)  //打开设备 
                    {
                        // The timing pair is looked up from the shared tables by baud index. The
                        // acceptance code and mask are fixed, and per-ID filtering is done in
                        // software by SoftFilter instead. The configured Filter is written one
                        // higher, so a Filter of 0 is stored as 1, and Mode is copied as its
                        // integer value.
                        CanInitConfig.Timing0 = Timing0[(int)canConfig.CanBaud];
                        CanInitConfig.Timing1 = Timing1[(int)canConfig.CanBaud];
                        CanInitConfig.AccCode = 0x00000000; //验收代码
                        CanInitConfig.AccMask = 0xFFFFFFFF; //屏蔽代码
                        CanInitConfig.Filter = (byte)(canConfig.Filter + 1);
                        CanInitConfig.Mode = (byte)canConfig.Mode;  //正常模式
                        if (USBCan.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CanInitConfig) == 1)
                        {
                            // Clearing between init and start discards anything the driver
                            // buffered before the channel starts.
                            USBCan.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                            if (USBCan.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            // If InitCAN fails on the device opened as VCI_USBCAN2A, the type
                            // constant switches to VCI_USBCAN1 and init and start are retried on
                            // the already open device without reopening it.
                            this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN1;  //USBCAN（设备--生成---查询）
                            if (USBCan.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CanInitConfig) == 1)
                            {
                                USBCan.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                                if (USBCan.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                    else  //打开设备 
                    {
                        // If the VCI_USBCAN2A open fails, the whole close, open, init, clear and
                        // start sequence is repeated as VCI_USBCAN1.
                        this.Default_USB_Can_Device = (uint)USBCan.VCI_DeviceType.VCI_USBCAN1;
                        USBCan.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                        if (USBCan.VCI_OpenDevice(this.Default_USB_Can_Device, this.CanDevIndex, Convert.ToUInt32(0)) == 1)  //打开设备 
                        {
                            CanInitConfig.Timing0 = Timing0[(int)canConfig.CanBaud];
                            CanInitConfig.Timing1 = Timing1[(int)canConfig.CanBaud];
                            CanInitConfig.AccCode = 0x00000000; //验收代码
                            CanInitConfig.AccMask = 0xFFFFFFFF; //屏蔽代码
                            CanInitConfig.Filter = (byte)(canConfig.Filter + 1);
                            CanInitConfig.Mode = (byte)canConfig.Mode;  //正常模式
                            if (USBCan.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CanInitConfig) == 1)
                            {
                                USBCan.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                                if (USBCan.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                    // A device whose channel did not start is closed again, so that it is not left
                    // open while DeviceType is reset to NONE.
                    if (!result)
                    {
                        USBCan.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                    }
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    // Same sequence and fallbacks as USB_CAN, through the CXKJ_Can API, using
                    // CxkjCanInitConfig and the shared Default_USB_Can_Device field.
                    this.Default_USB_Can_Device = (uint)CXKJ_Can.VCI_DeviceType.VCI_USBCAN2A;  //CXKJ（设备--生成---查询）
                    CXKJ_Can.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                    if (CXKJ_Can.VCI_OpenDevice(this.Default_USB_Can_Device, this.CanDevIndex, Convert.ToUInt32(0)) == 1)  //打开设备 
                    {
                        CxkjCanInitConfig.Timing0 = Timing0[(int)canConfig.CanBaud];
                        CxkjCanInitConfig.Timing1 = Timing1[(int)canConfig.CanBaud];
                        CxkjCanInitConfig.AccCode = 0x00000000; //验收代码
                        CxkjCanInitConfig.AccMask = 0xFFFFFFFF; //屏蔽代码
                        CxkjCanInitConfig.Filter = (byte)(canConfig.Filter + 1);
                        CxkjCanInitConfig.Mode = (byte)canConfig.Mode;  //正常模式
                        if (CXKJ_Can.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CxkjCanInitConfig) == 1)
                        {
                            CXKJ_Can.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                            if (CXKJ_Can.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            this.Default_USB_Can_Device = (uint)CXKJ_Can.VCI_DeviceType.VCI_USBCAN1;  //CXKJ（设备--生成---查询）
                            if (CXKJ_Can.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CxkjCanInitConfig) == 1)
                            {
                                CXKJ_Can.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                                if (CXKJ_Can.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                                {
                                    this.CanChannel = channel;
                                    result = true;
                                }
                            }
                        }
                    }
                    else  //打开设备 
                    {
                        this.Default_USB_Can_Device = (uint)CXKJ_Can.VCI_DeviceType.VCI_USBCAN1;
                        CXKJ_Can.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                        if (CXKJ_Can.VCI_OpenDevice(this.Default_USB_Can_Device, this.CanDevIndex, Convert.ToUInt32(0)) == 1)  //打开设备 
                        {
                            CxkjCanInitConfig.Timing0 = Timing0[(int)canConfig.CanBaud];
                            CxkjCanInitConfig.Timing1 = Timing1[(int)canConfig.CanBaud];
                            CxkjCanInitConfig.AccCode = 0x00000000; //验收代码
                            CxkjCanInitConfig.AccMask = 0xFFFFFFFF; //屏蔽代码
                            CxkjCanInitConfig.Filter = (byte)(canConfig.Filter + 1);
                            CxkjCanInitConfig.Mode = (byte)canConfig.Mode;  //正常模式
                            if (CXKJ_Can.VCI_InitCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel, ref CxkjCanInitConfig) == 1)
                            {
                                CXKJ_Can.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                                if (CXKJ_Can.VCI_StartCAN(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel) == 1)
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                    // A CXKJ device whose channel did not start is closed using whichever type
                    // constant was tried last.
                    if (!result)
                    {
                        CXKJ_Can.VCI_CloseDevice(this.Default_USB_Can_Device, this.CanDevIndex);
                    }
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    // 参考隆科驱动库VC参考文件
                    char strError = '0';
                    // Opens with CanDevIndex, set from devIndex at the top; a zero handle means
                    // the open failed, so result stays false and there is nothing to close.
                    this.Default_LK_Can_Handle = Laike.Can.CanCmd.CanCmd.CAN_DeviceOpen(Default_LK_Can_Device, CanDevIndex, ref strError);
                    if (this.Default_LK_Can_Handle != 0)  //值为0：打开设备失败；值为1：设备初始化成功
                    {
                        byte BtrType = 1;
                        // Same register writes as in CanDeviceOpen, made before the channel is
                        // started.
                        Laike.Can.CanCmd.CanCmd.CAN_WriteRegister(this.Default_LK_Can_Handle, this.CanChannel, 0xFE, ref BtrType, 1);
                        byte WorkMode = 1;
                        Laike.Can.CanCmd.CanCmd.CAN_WriteRegister(this.Default_LK_Can_Handle, this.CanChannel, 0xFF, ref WorkMode, 1);

                        // Timing comes from the shared tables, but filter and mode are fixed at 0
                        // here, so canConfig.Filter and canConfig.Mode are not used by this
                        // branch.
                        this.LK_Config.dwAccCode = 0x00000000; //验收代码
                        this.LK_Config.dwAccMask = 0xFFFFFFFF; //屏蔽代码
                        this.LK_Config.nBtrType = 1;
                        this.LK_Config.dwBtr0 = Timing0[(int)canConfig.CanBaud];
                        this.LK_Config.dwBtr1 = Timing1[(int)canConfig.CanBaud];
                        this.LK_Config.nFilter = 0;
                        this.LK_Config.bMode = 0;
                        // A return of 1 means the channel started.
                        var canOpenState = Laike.Can.CanCmd.CanCmd.CAN_ChannelStart(this.Default_LK_Can_Handle, this.CanChannel, ref this.LK_Config);
                        if (1 == canOpenState)//值为0：打开设备失败；值为1：打开设备成功
                        {
                            result = true;
                        }
                        else
                        {
                            // The handle is closed before a later open overwrites it.
                            Laike.Can.CanCmd.CanCmd.CAN_DeviceClose(this.Default_LK_Can_Handle);
                        }
                    }
                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {
                    // A new BELRILOR wrapper is created on every init attempt. It is the object that
                    // CanDeviceClose finalizes.
                    this.canBelrilor = new CanDriver.BelrilorBase.CanBelrilor();   // BELRILOR－CAN（对象初始化）

                    // SelectDevice must succeed before a bitrate is chosen; a false return ends
                    // the attempt with result false.
                    if (canBelrilor.SelectDevice() == true)
                    {
                        // Maps the configured baud to a BELRILOR bitrate; a CanBaud outside these
                        // seven cases keeps belrilorCANBaudrate from the previous call.
                        switch (canConfig.CanBaud)
                        {
                            case CanBaudRateType.CAN50K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia50KBit;
                                break;
                            case CanBaudRateType.CAN100K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia100KBit;
                                break;
                            case CanBaudRateType.CAN125K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia125KBit;
                                break;
                            case CanBaudRateType.CAN250K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia250KBit;
                                break;
                            case CanBaudRateType.CAN500K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia500KBit;
                                break;
                            case CanBaudRateType.CAN800K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia800KBit;
                                break;
                            case CanBaudRateType.CAN1000K:
                                belrilorCANBaudrate = Belrilor.Vci4.Bal.Can.CanBitrate.Cia1000KBit;
                                break;
                        }

                        // Socket 0 is always used here. The channel argument is not passed to the
                        // BELRILOR wrapper.
                        if (canBelrilor.InitSocket(0,  //可以知道可以选择的CAN口数
                                                belrilorCANBaudrate  //设置波特率
                                                ) == true)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    // Same mapping onto PCAN bitrates; an unmatched CanBaud keeps the last
                    // pCANBaudrate, which is Pcan500 after construction.
                    switch (canConfig.CanBaud)
                    {
                        case CanBaudRateType.CAN50K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan50;
                            break;
                        case CanBaudRateType.CAN100K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan100;
                            break;
                        case CanBaudRateType.CAN125K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan125;
                            break;
                        case CanBaudRateType.CAN250K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan250;
                            break;
                        case CanBaudRateType.CAN500K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan500;
                            break;
                        case CanBaudRateType.CAN800K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan800;
                            break;
                        case CanBaudRateType.CAN1000K:
                            pCANBaudrate = Peak.Can.Basic.Bitrate.Pcan1000;
                            break;
                    }
                    // Uninitializing first lets Initialize succeed on a channel that an earlier
                    // probe or init left initialized; the status of this call is ignored.
                    Peak.Can.Basic.Api.Uninitialize(this.pcanChannel);
                    if (Peak.Can.Basic.PcanStatus.OK == Peak.Can.Basic.Api.Initialize(this.pcanChannel, this.pCANBaudrate))
                    {
                        // Bus-off auto reset is switched on after a successful Initialize, and the
                        // SetValue status does not affect the result.
                        Peak.Can.Basic.Api.SetValue(this.pcanChannel, Peak.Can.Basic.PcanParameter.BusOffAutoReset, Peak.Can.Basic.ParameterValue.Activation.On);
                        result = true;
                    }
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN_2E_U;
                    // A device handle left in the static field, by this instance or another, is
                    // closed and zeroed before reopening.
                    if (IntPtr.Zero != ZlgDevHandle)
                    {
                        ZLGAPI.ZLGCAN.ZCAN_CloseDevice(ZlgDevHandle);
                        ZlgDevHandle = IntPtr.Zero;
                    }
                    // These channel settings are the same for both device types tried below.
                    this.ZlgCanInitConfig.can_type = 0;  // 0-CAN 1-CANFD
                    this.ZlgCanInitConfig.config.can.mode = 0; // 正常模式
                    this.ZlgCanInitConfig.config.can.acc_code = 0x00000000;
                    this.ZlgCanInitConfig.config.can.acc_mask = 0x1FFFFFFF;
                    // The bitrate is passed to Init_chn_USBCAN as a decimal string, e.g. CAN250K
                    // becomes "250000"; an unmatched CanBaud leaves it null.
                    string baudrateString = null;
                    switch (canConfig.CanBaud)
                    {
                        case CanBaudRateType.CAN50K:
                            baudrateString = "50000";
                            break;
                        case CanBaudRateType.CAN100K:
                            baudrateString = "100000";
                            break;
                        case CanBaudRateType.CAN125K:
                            baudrateString = "125000";
                            break;
                        case CanBaudRateType.CAN250K:
                            baudrateString = "250000";
                            break;
                        case CanBaudRateType.CAN500K:
                            baudrateString = "500000";
                            break;
                        case CanBaudRateType.CAN800K:
                            baudrateString = "800000";
                            break;
                        case CanBaudRateType.CAN1000K:
                            baudrateString = "1000000";
                            break;
                    }
                    // ZCAN_USBCAN_2E_U is tried first; a zero device handle or a zero channel
                    // handle moves the attempt on to ZCAN_USBCAN2.
                    ZlgDevHandle = ZLGAPI.ZLGCAN.ZCAN_OpenDevice(this.Default_ZLG_Can_Device, CanDevIndex, Convert.ToUInt32(0));
                    if (ZlgDevHandle != IntPtr.Zero)
                    {
                        ZlgChnHandle = ZLGAPI.ZLGCAN.Init_chn_USBCAN(ZlgDevHandle, (int)CanChannel, this.ZlgCanInitConfig, baudrateString);
                        if (ZlgChnHandle != IntPtr.Zero)
                        {
                            // The channel buffer is cleared once the channel is initialised,
                            // before the receive thread starts.
                            ZLGAPI.ZLGCAN.ZCAN_ClearBuffer(ZlgChnHandle);
                            result = true;
                        }
                        else
                        {
                            // If the channel init fails on USBCAN_2E_U, the first handle is closed,
                            // the device is reopened as USBCAN2 and the channel init is retried.
                            ZLGAPI.ZLGCAN.ZCAN_CloseDevice(ZlgDevHandle);
                            this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN2;
                            ZlgDevHandle = ZLGAPI.ZLGCAN.ZCAN_OpenDevice(this.Default_ZLG_Can_Device, CanDevIndex, Convert.ToUInt32(0));
                            if (ZlgDevHandle != IntPtr.Zero)
                            {
                                ZlgChnHandle = ZLGAPI.ZLGCAN.Init_chn_USBCAN(ZlgDevHandle, (int)CanChannel, this.ZlgCanInitConfig, baudrateString);
                                if (ZlgChnHandle != IntPtr.Zero)
                                {
                                    ZLGAPI.ZLGCAN.ZCAN_ClearBuffer(ZlgChnHandle);
                                    result = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the first open fails there is nothing to close, so ZCAN_USBCAN2 is
                        // opened directly.
                        this.Default_ZLG_Can_Device = ZLGAPI.ZLGCAN.ZCAN_USBCAN2;
                        ZlgDevHandle = ZLGAPI.ZLGCAN.ZCAN_OpenDevice(this.Default_ZLG_Can_Device, CanDevIndex, Convert.ToUInt32(0));
                        if (ZlgDevHandle != IntPtr.Zero)
                        {
                            ZlgChnHandle = ZLGAPI.ZLGCAN.Init_chn_USBCAN(ZlgDevHandle, (int)CanChannel, this.ZlgCanInitConfig, baudrateString);
                            if (ZlgChnHandle != IntPtr.Zero)
                            {
                                ZLGAPI.ZLGCAN.ZCAN_ClearBuffer(ZlgChnHandle);
                                result = true;
                            }
                        }
                    }
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    // As in the USB_CAN branch, the device is closed before being opened so that
                    // one left open by an earlier attempt can be opened again.
                    this.Default_GC_Can_Device = ECAN.ECANDLL.GC_USBCAN2;
                    ECAN.ECANDLL.CloseDevice(this.Default_GC_Can_Device, this.CanDevIndex);
                    this.GcCanInitConfig.AccCode = 0x000000;
                    this.GcCanInitConfig.AccMask = 0xFFFFFF;
                    this.GcCanInitConfig.Filter = 0; // 接收所有帧
                    this.GcCanInitConfig.Mode = 0;   // 正常模式
                    // GC_CAN takes its timing pair from this switch rather than from the Timing0
                    // and Timing1 tables; an unmatched CanBaud keeps the pair from the previous
                    // init.
                    switch (canConfig.CanBaud)
                    {
                        case CanBaudRateType.CAN1000K:
                            this.GcCanInitConfig.Timing0 = 0x00;
                            this.GcCanInitConfig.Timing1 = 0x14;
                            break;
                        case CanBaudRateType.CAN800K:
                            this.GcCanInitConfig.Timing0 = 0x00;
                            this.GcCanInitConfig.Timing1 = 0x16;
                            break;
                        case CanBaudRateType.CAN500K:
                            this.GcCanInitConfig.Timing0 = 0x00;
                            this.GcCanInitConfig.Timing1 = 0x1C;
                            break;
                        case CanBaudRateType.CAN250K:
                            this.GcCanInitConfig.Timing0 = 0x01;
                            this.GcCanInitConfig.Timing1 = 0x1C;
                            break;
                        case CanBaudRateType.CAN125K:
                            this.GcCanInitConfig.Timing0 = 0x03;
                            this.GcCanInitConfig.Timing1 = 0x1C;
                            break;
                        case CanBaudRateType.CAN100K:
                            this.GcCanInitConfig.Timing0 = 0x04;
                            this.GcCanInitConfig.Timing1 = 0x1C;
                            break;
                        case CanBaudRateType.CAN50K:
                            this.GcCanInitConfig.Timing0 = 0x09;
                            this.GcCanInitConfig.Timing1 = 0x1C;
                            break;
                    }
                    // Open, InitCAN and StartCAN must each return STATUS_OK; a failed open leaves
                    // result false with nothing to close.
                    if (ECAN.ECANDLL.OpenDevice(this.Default_GC_Can_Device, CanDevIndex, Convert.ToUInt32(0)) == ECAN.ECANStatus.STATUS_OK)
                    {
                        if (ECAN.ECANDLL.InitCAN(this.Default_GC_Can_Device, CanDevIndex, this.CanChannel, ref GcCanInitConfig) == ECAN.ECANStatus.STATUS_OK)
                        {
                            // Like the other families, the channel is started once it is initialised.
                            result = ECAN.ECANDLL.StartCAN(this.Default_GC_Can_Device, CanDevIndex, this.CanChannel) == ECAN.ECANStatus.STATUS_OK;
                        }
                        if (!result)
                        {
                            // If InitCAN or StartCAN fails, the device is closed again so that it is
                            // not left open while DeviceType is reset to NONE.
                            ECAN.ECANDLL.CloseDevice(this.Default_GC_Can_Device, CanDevIndex);
                        }
                    }
                }
                else
                {
                    // NONE, or any type not listed above, fails, and the code below resets
                    // DeviceType to NONE.
                    result = false;
                }
            }
            catch (Exception)
            {
                // An exception, for example IndexOutOfRangeException from a baud index outside the
                // Timing tables, ends the attempt with result still false.
                this.IsDeviceConnected = false;
            }

            // IsCloseDevice must be cleared before the thread starts, because CanRxProcess exits
            // at once while it is true, for instance after an earlier CanDeviceClose. IsBackground
            // keeps the thread from holding the process open at exit.
            if (result)
            {
                this.IsDeviceConnected = true;
                this.IsCloseDevice = false;               // 新增设备关闭动作
                this.CanRxThread = new Thread(CanRxProcess);
                this.CanRxThread.IsBackground = true;
                this.CanRxThread.Start();
            }
            else
            {
                // Reset so that a failed attempt does not leave DeviceType naming a family that
                // did not start; later calls then take no family branch.
                this.DeviceType = CanDeviceType.NONE;
            }

            return result;
        }

        /// <summary>
        /// 设置CAN软件过滤
        /// </summary>
        /// <returns><c>true</c>, if the filter was set, <c>false</c> otherwise.</returns>
        /// <param name="canId">Can identifier.</param>
        /// <param name="isExtern">If set to <c>true</c> is extern.</param>
        public bool CanDeviceSetFilter(uint canId, bool isExtern)
        {
            // Sets the single ID that CanRxProcess lets into the receive buffer, replacing any
            // earlier ID; frames already queued are kept.
            bool status = false;

            // 0x1FFFFFFF is the largest 29-bit ID; anything above it is rejected with false, and
            // the current filter stays as it was.
            if (canId > 0x1FFFFFFF)
            {
                return status;
            }

            this.SoftFilter.CanId = canId;
            this.SoftFilter.IsExtend = false;
            // IDs above 0x7FF do not fit in 11 bits, so they are always treated as extended, while
            // smaller IDs are extended only when isExtern is true. For example, 0x18FF50E5 becomes
            // extended regardless of isExtern, and 0x123 with isExtern false matches only standard
            // frames.
            if (canId > 0x7FF)
            {
                this.SoftFilter.IsExtend = true;
            }
            else
            {
                if (isExtern == true)
                {
                    this.SoftFilter.IsExtend = true;
                }
            }
            // Enabled only after CanId and IsExtend hold the new values.
            this.SoftFilter.IsEnable = true;

            status = true;
            return status;
        }

        /// <summary>
        /// 禁用CAN过滤
        /// </summary>
        /// <returns>
        /// The can device.
        /// </returns>
        public bool CanDeviceDisableFilter()
        {
            bool status = false;

            // Only the enable flag is cleared, so CanId and IsExtend keep their values; the result
            // is always true.
            this.SoftFilter.IsEnable = false;
            status = true;

            return status;
        }

        /// <summary>
        /// CAN数据发送
        /// </summary>
        /// <returns>The can send.</returns>
        /// <param name="canId">Can identifier.</param>
        /// <param name="isExtern">If set to <c>true</c> is extern.</param>
        /// <param name="data">Data.</param>
        public bool CanSendData(uint canId, bool isExtern, byte[] data)
        {
            bool result = false; //发送结果
            // Refused while disconnected, or once CanDeviceClose has begun, returning false
            // without any driver call.
            if (this.IsDeviceConnected != true || this.IsCloseDevice == true)
            {
                return result;
            }
            // The frame is always a data frame, with IsRemote false, and its dlc is the array
            // length: a 3-byte array gives dlc 3. A null data array throws NullReferenceException
            // to the caller, since nothing here catches it.
            CanMsgFrame cmf = new CanMsgFrame();

            cmf.id = canId;
            cmf.dlc = (byte)data.Length;
            cmf.IsRemote = false;
            cmf.IsExtend = isExtern;
            cmf.data = data;

            // The frame goes to CanDeviceWrite, and its result is returned unchanged.
            result = this.CanDeviceWrite(cmf);

            return result;
        }

        /// <summary>
        /// CAN数据发送(清理缓冲区）
        /// </summary>
        /// <returns>The can send.</returns>
        /// <param name="canId">Can identifier.</param>
        /// <param name="isExtern">If set to <c>true</c> is extern.</param>
        /// <param name="data">Data.</param>
        public bool CanSendDataWithRxBufferClear(uint canId, bool isExtern, byte[] data)
        {
            // Clearing under lockThis cannot overlap a receive-loop push, so afterwards only
            // frames read after the clear, such as a reply to the frame sent next, remain queued;
            // the driver's own buffer is not cleared here.
            lock (lockThis)
            {
                try
                {
                    this.CanMsgFrameRxBuffer.Clear();
                }
                catch (Exception)
                {

                    throw;
                }
            }

            return this.CanSendData(canId, isExtern, data);
        }

        /// <summary>
        /// Cans the rec.
        /// </summary>
        /// <returns>The rec.</returns>
        public void CanDeviceClearRecBuffer()
        {
            try
            {
                // Under the receive loop's lock, so the clear cannot meet a push.
                lock (lockThis)
                {
                    this.CanMsgFrameRxBuffer.Clear();
                }
                // The driver's own buffer is cleared next, per family: BELRILOR has no clear step,
                // and PCAN uses a channel Reset.
                if (CanDeviceType.USB_CAN == this.DeviceType)
                {
                    USBCan.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                }
                else if (CanDeviceType.CXKJ_CAN == this.DeviceType)
                {
                    CXKJ_Can.VCI_ClearBuffer(this.Default_USB_Can_Device, this.CanDevIndex, this.CanChannel);
                }
                else if (CanDeviceType.LK_BLUE == this.DeviceType)
                {
                    Laike.Can.CanCmd.CanCmd.CAN_ClearReceiveBuffer(this.Default_LK_Can_Handle, this.CanChannel);
                }
                else if (CanDeviceType.BELRILOR == this.DeviceType)
                {

                }
                else if (CanDeviceType.PCAN == this.DeviceType)
                {
                    Peak.Can.Basic.Api.Reset(this.pcanChannel);
                }
                else if (CanDeviceType.ZLG_CAN == this.DeviceType)
                {
                    ZLGAPI.ZLGCAN.ZCAN_ClearBuffer(ZlgChnHandle);
                }
                else if (CanDeviceType.GC_CAN == this.DeviceType)
                {
                    ECAN.ECANDLL.ClearBuffer(this.Default_GC_Can_Device, this.CanDevIndex, this.CanChannel);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box and are not reported to the caller.
                MessageBox.Show(ex.Message.ToString());
                return;
            }
        }

        /// <summary>
        /// Cans the clear rx buffer.
        /// </summary>
        public void CanClearRxBuffer()
        {
            try
            {
                // Clears the software and driver buffers, then clears the software buffer again
                // under the lock. The second clear drops frames the receive loop queued between
                // the first clear and the driver flush, and any exception here is swallowed.
                this.CanDeviceClearRecBuffer();
                lock (lockThis)
                {
                    this.CanMsgFrameRxBuffer.Clear();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Cans rx process.
        /// </summary>
        public void CanRxProcess()
        {
            // Runs on the thread started by CanDeviceInit and first empties the buffer of frames
            // left from before the thread started.
            this.CanMsgFrameRxBuffer.Clear();
            // Both flags are checked once per pass, so after CanDeviceClose raises IsCloseDevice
            // the loop ends at its next check.
            while (this.IsDeviceConnected == true && this.IsCloseDevice != true)
            {
                // The wait sits outside the lock, leaving a gap in each pass in which the clear
                // methods and CanSendDataWithRxBufferClear can take lockThis.
                this.timeHelper.WaitForMs(1);
                // A new list each pass, so frames from one read are not handled twice.
                var readData = new List<CanMsgFrame>();
                // Reading and queuing happen under lockThis, so a buffer clear on another thread
                // sees either none or all of one pass's frames. Because lockThis is static, the
                // receive loops of separate CanHelper instances also take turns.
                lock (lockThis)
                {
                    // Any exception from the read or the pushes is swallowed and the loop goes on
                    // to the next pass; frames from that pass that were not yet pushed are lost.
                    try
                    {
                        // CanDeviceMultiRead fills readData through the ref argument.
                        this.CanDeviceMultiRead(ref readData);
                        if (readData.Count > 0)
                        {
                            // Checking IsFull before each push means that once all 10000 slots are
                            // taken, new frames are dropped and the queued ones are kept.
                            foreach (CanMsgFrame cmf in readData)
                            {
                                // 接收帧未满
                                if (this.CanMsgFrameRxBuffer.IsFull != true)
                                {
                                    // 允许过滤
                                    if (this.SoftFilter.IsEnable == true)
                                    {
                                        // 扩展帧/标准帧符合
                                        if (cmf.IsExtend == this.SoftFilter.IsExtend)
                                        {
                                            // ID符合
                                            if (cmf.id == this.SoftFilter.CanId)
                                            {
                                                // With the filter on, a frame is queued only when
                                                // both its extended flag and its id equal the
                                                // filter's; e.g. a standard filter for 0x123 rejects
                                                // an extended frame with id 0x123.
                                                this.CanMsgFrameRxBuffer.PushBack(cmf);
                                            }
                                        }
                                    }
                                    else  // 不过滤
                                    {
                                        // Filter off: each frame is queued while space remains.
                                        this.CanMsgFrameRxBuffer.PushBack(cmf);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                }

            }

        }

    }
}
