// Stand-in for the PCAN-Basic .NET assembly (namespace Peak.Can.Basic), which this machine's
// registry does not serve. It is the driver API with no adapter attached: every call answers
// NoHardware, as the driver does when no PCAN hardware is present. Only the members CanHelper
// calls are here.
using System;

namespace Peak.Can.Basic
{
    /// <summary>
    /// USB channels are numbered on from Usb01.
    /// </summary>
    public enum PcanChannel : ushort
    {
        Usb01 = 0x51,
    }

    /// <summary>
    /// Bus timing registers BTR0 (high byte) and BTR1 (low byte) of each bit rate.
    /// </summary>
    public enum Bitrate : ushort
    {
        Pcan1000 = 0x0014,
        Pcan800 = 0x0016,
        Pcan500 = 0x001C,
        Pcan250 = 0x011C,
        Pcan125 = 0x031C,
        Pcan100 = 0x041C,
        Pcan50 = 0x091C,
    }

    public enum PcanStatus : uint
    {
        OK = 0,
        NoHardware = 0x1400,
    }

    public enum PcanParameter
    {
        BusOffAutoReset,
    }

    public static class ParameterValue
    {
        public enum Activation
        {
            Off,
            On,
        }
    }

    [Flags]
    public enum MessageType : byte
    {
        Standard = 0x00,
        RemoteRequest = 0x01,
        Extended = 0x02,
    }

    public class PcanMessage
    {
        public uint ID { get; set; }
        public MessageType MsgType { get; set; }
        public byte DLC { get; set; }
        public byte[] Data { get; set; }
    }

    public static class Api
    {
        public static PcanStatus Initialize(PcanChannel channel, Bitrate bitrate)
        {
            return PcanStatus.NoHardware;
        }

        public static PcanStatus Uninitialize(PcanChannel channel)
        {
            return PcanStatus.NoHardware;
        }

        public static PcanStatus Reset(PcanChannel channel)
        {
            return PcanStatus.NoHardware;
        }

        public static PcanStatus SetValue(PcanChannel channel, PcanParameter parameter, ParameterValue.Activation value)
        {
            return PcanStatus.NoHardware;
        }

        public static PcanStatus Write(PcanChannel channel, PcanMessage message)
        {
            return PcanStatus.NoHardware;
        }

        public static PcanStatus Read(PcanChannel channel, out PcanMessage message)
        {
            message = null;
            return PcanStatus.NoHardware;
        }
    }
}
