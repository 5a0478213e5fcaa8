using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Belrilor.Vci4.Bal
{
    /// <summary>
    /// Bus type, the high byte of a packed bus controller type.
    /// </summary>
    public enum VciBusType : byte
    {
        Can = 1,
        Lin = 2,
    }

    public class BalResourceCollection : Collection<IBalResource>
    {
    }
}

namespace Belrilor.Vci4.Bal.Can
{
    /// <summary>
    /// CiA bit rates as the two bus timing register values of the controller, BTR0 in the high
    /// byte and BTR1 in the low byte.
    /// </summary>
    public enum CanBitrate : ushort
    {
        Cia50KBit = 0x091C,
        Cia100KBit = 0x041C,
        Cia125KBit = 0x031C,
        Cia250KBit = 0x011C,
        Cia500KBit = 0x001C,
        Cia800KBit = 0x0016,
        Cia1000KBit = 0x0014,
    }

    [Flags]
    public enum CanOperatingModes : byte
    {
        Standard = 0x01,
        Extended = 0x02,
    }

    /// <summary>
    /// Selects the acceptance filter of 11-bit or of 29-bit identifiers.
    /// </summary>
    public enum CanFilter : byte
    {
        Std = 1,
        Ext = 2,
    }

    /// <summary>
    /// Bits of the controller's feature word (CanSocket reads the others one by one).
    /// </summary>
    [Flags]
    public enum CanFeatures : uint
    {
        Scheduler = 0x0080,
    }

    public enum CanMsgFrameType : byte
    {
        Data = 0,
        Info = 1,
        Error = 2,
    }

    /// <summary>
    /// First data byte of an Info frame.
    /// </summary>
    public enum CanMsgInfoValue : byte
    {
        Start = 1,
        Stop = 2,
        Reset = 3,
    }

    /// <summary>
    /// First data byte of an Error frame.
    /// </summary>
    public enum CanMsgError : byte
    {
        Stuff = 1,
        Form = 2,
        Acknowledge = 3,
        Bit = 4,
        Fdb = 5,
        Crc = 6,
        Dlc = 7,
        Other = 8,
    }

    public enum CanCyclicTXStatus
    {
        Empty,
        Busy,
        Done,
    }

    public enum CanCyclicTXIncMode : byte
    {
    }

    public struct CanChannelStatus
    {
        internal bool m_fActivated;

        public bool IsActivated
        {
            get { return m_fActivated; }
        }
    }

    /// <summary>
    /// Frame type in bType; bFlags holds the data length in its low nibble, then RTR (0x40) and
    /// extended identifier (0x80).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct mgdCANMSGINFO
    {
        public byte bType;
        public byte bFlags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct mgdCANMSG
    {
        public uint dwTime;
        public uint dwMsgId;
        public mgdCANMSGINFO uMsgInfo;
        public byte bData1;
        public byte bData2;
        public byte bData3;
        public byte bData4;
        public byte bData5;
        public byte bData6;
        public byte bData7;
        public byte bData8;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct mgdCANMSG2
    {
        public uint dwTime;
        public uint dwMsgId;
        public mgdCANMSGINFO uMsgInfo;
        public byte bData1;
        public byte bData2;
        public byte bData3;
        public byte bData4;
        public byte bData5;
        public byte bData6;
        public byte bData7;
        public byte bData8;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct mgdCANCYCLICTXMSG
    {
        public uint dwMsgId;
        public ushort wCycleTime;
        public byte bIncrMode;
        public byte bByteIndex;
    }
}

namespace Belrilor.Vci4.Bal.Lin
{
    public enum LinMessageType : byte
    {
    }

    public struct mgdLINMSGINFO
    {
        public byte bPid;
        public byte bType;
        public byte bDlen;
    }

    public struct mgdLINMSG
    {
        public uint dwTime;
        public mgdLINMSGINFO uMsgInfo;
    }
}
