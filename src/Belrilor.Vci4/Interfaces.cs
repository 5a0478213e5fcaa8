using System;
using System.Collections;
using System.Threading;

namespace Belrilor.Vci4
{
    /// <summary>
    /// Entry point of the v.c.i. interface; VciServerImpl.Instance() returns the one server.
    /// </summary>
    public interface IVciServer
    {
        IVciDeviceManager DeviceManager { get; }
        IMessageFactory MsgFactory { get; }
    }

    /// <summary>
    /// Creates messages by interface type: ICanMessage, ICanMessage2 or ILinMessage.
    /// </summary>
    public interface IMessageFactory
    {
        object CreateMsg(Type typ);
    }

    public interface IVciDeviceManager : IDisposable
    {
        IVciDeviceList GetDeviceList();
    }

    /// <summary>
    /// The devices present; its enumerator yields IVciDevice objects.
    /// </summary>
    public interface IVciDeviceList : IEnumerable, IDisposable
    {
    }

    public interface IVciDevice : IDisposable
    {
        /// <summary>
        /// A Guid, or a string when the device reports a printable serial number.
        /// </summary>
        object UniqueHardwareId { get; }
        /// <summary>
        /// One entry for each bus controller of the device.
        /// </summary>
        IEquipmentInfo[] Equipment { get; }
        Bal.IBalObject OpenBusAccessLayer();
    }

    public interface IVciCtrlInfo
    {
        object ControllerType { get; }
    }

    /// <summary>
    /// A bus controller of a device, as listed in IVciDevice.Equipment.
    /// </summary>
    public interface IEquipmentInfo : IVciCtrlInfo
    {
    }
}

namespace Belrilor.Vci4.Bal
{
    public interface IBalResource : IDisposable
    {
        byte BusPort { get; }
    }

    /// <summary>
    /// Bus access layer of an open device; it opens the sockets of its bus ports.
    /// </summary>
    public interface IBalObject : IDisposable
    {
        /// <summary>
        /// socketType is the interface wanted: ICanChannel, ICanControl or ICanScheduler.
        /// </summary>
        IBalResource OpenSocket(byte portNumber, Type socketType);
    }
}

namespace Belrilor.Vci4.Bal.Can
{
    public interface ICanSocket : IBalResource
    {
        CanFeatures Features { get; }
    }

    public interface ICanChannel : ICanSocket
    {
        CanChannelStatus ChannelStatus { get; }
        /// <summary>
        /// Sets the FIFO sizes, in messages; exclusive keeps every other channel off the
        /// controller.
        /// </summary>
        void Initialize(ushort receiveFifoSize, ushort transmitFifoSize, bool exclusive);
        void Activate();
        void Deactivate();
        ICanMessageReader GetMessageReader();
        ICanMessageWriter GetMessageWriter();
    }

    public interface ICanControl : ICanSocket
    {
        void InitLine(CanOperatingModes operatingMode, CanBitrate bitrate);
        void SetAccFilter(CanFilter select, uint code, uint mask);
        void StartLine();
        void ResetLine();
    }

    public interface ICanScheduler : ICanSocket
    {
        void Reset();
        void Resume();
    }

    public interface ICanMessageReader : IDisposable
    {
        /// <summary>
        /// Fill level of the receive FIFO at which the assigned event is signalled.
        /// </summary>
        ushort Threshold { set; }
        void AssignEvent(AutoResetEvent rxEvent);
        bool ReadMessage(out ICanMessage message);
        int ReadMessages(out ICanMessage[] messages);
    }

    public interface ICanMessageWriter : IDisposable
    {
        ushort Threshold { set; }
        /// <summary>
        /// Returns false when the transmit FIFO is full.
        /// </summary>
        bool SendMessage(ICanMessage message);
    }

    public interface ICanMessage
    {
        uint TimeStamp { get; set; }
        uint Identifier { get; set; }
        CanMsgFrameType FrameType { get; set; }
        byte DataLength { get; set; }
        bool ExtendedFrameFormat { get; set; }
        bool RemoteTransmissionRequest { get; set; }
        byte this[int index] { get; set; }
    }

    public interface ICanMessage2
    {
    }

    public interface ICanCyclicTXMsg
    {
    }
}

namespace Belrilor.Vci4.Bal.Lin
{
    public interface ILinSocket : IBalResource
    {
    }

    public interface ILinMessage
    {
    }
}
