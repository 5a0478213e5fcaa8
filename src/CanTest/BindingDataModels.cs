/*
 * Holds every selection and status value that the window, the pages and the update threads bind
 * to. The constructor fills the fixed option lists: CAN baud rates, update protocols, serial baud
 * rates and parities. DeviceType, DeviceIndex, DeviceChannel, MCU and SerialPortName start empty.
 * Each property setter stores its value through Set, which raises PropertyChanged under the
 * setter's own name. The two index setters also raise the derived Current* name, and that name is
 * read through ItemAt, which returns the type's default for an index outside the list. Nothing is
 * guarded by a lock, so a setter raises its event on whichever thread calls it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Runtime.CompilerServices;

using CanTest.CanDriver;
using CanTest.UpdateProtocol;

namespace CanTest
{
    /// <summary>
    /// The one model the window, the pages and the update threads share. Every property raises
    /// PropertyChanged; the three Current* names without an Index are read from their list at the
    /// chosen index.
    /// </summary>
    public class BindingDataModels : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BindingDataModels()
        {
            // Adds one entry per CanBaudRateType value, in the order Enum.GetValues returns them.
            foreach (CanBaudRateType baudRate in Enum.GetValues(typeof(CanBaudRateType)))
            {
                DeviceBaudRate.Add(baudRate);
            }
            // Set through the property, so the default selection raises PropertyChanged like any
            // later change.
            CurrentDeviceBaudRate = CanBaudRateType.CAN500K;
            // Only these three protocols are offered. currentCanUpdateProtocol itself is left at
            // its field default.
            CanUpdateProtocols.Add(CanUpdateProtocol.A1);
            CanUpdateProtocols.Add(CanUpdateProtocol.A2);
            CanUpdateProtocols.Add(CanUpdateProtocol.A3);
            // Fixed list of rates. With currentSerialBaudRateIndex still 0, CurrentSerialBaudRate
            // starts at 1200, and index 3 would give 9600.
            foreach (int baudRate in new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 })
            {
                SerialBaudRate.Add(baudRate);
            }
            // One entry per Parity value; currentSerialParity stays at its default, Parity.None.
            foreach (Parity parity in Enum.GetValues(typeof(Parity)))
            {
                SerialParity.Add(parity);
            }
        }

        #region Device
        public ObservableCollection<string> DeviceType { get; } = new ObservableCollection<string>();
        private int currentDeviceTypeIndex;
        public int CurrentDeviceTypeIndex
        {
            get { return currentDeviceTypeIndex; }
            // Set raises the index name, and the second call raises CurrentDeviceType, which has
            // no setter of its own and would otherwise never refresh.
            set { Set(ref currentDeviceTypeIndex, value); OnPropertyChanged(nameof(CurrentDeviceType)); }
        }
        public string CurrentDeviceType
        {
            // Gives null while DeviceType is empty or the index is out of range.
            get { return ItemAt(DeviceType, currentDeviceTypeIndex); }
        }

        private bool flagDeviceOpened;
        public bool FlagDeviceOpened { get { return flagDeviceOpened; } set { Set(ref flagDeviceOpened, value); } }
        #endregion

        #region CAN
        public ObservableCollection<uint> DeviceIndex { get; } = new ObservableCollection<uint>();
        private uint currentDeviceIndex;
        public uint CurrentDeviceIndex { get { return currentDeviceIndex; } set { Set(ref currentDeviceIndex, value); } }

        public ObservableCollection<uint> DeviceChannel { get; } = new ObservableCollection<uint>();
        private uint currentDeviceChannel;
        public uint CurrentDeviceChannel { get { return currentDeviceChannel; } set { Set(ref currentDeviceChannel, value); } }

        public ObservableCollection<CanBaudRateType> DeviceBaudRate { get; } = new ObservableCollection<CanBaudRateType>();
        private CanBaudRateType currentDeviceBaudRate;
        public CanBaudRateType CurrentDeviceBaudRate { get { return currentDeviceBaudRate; } set { Set(ref currentDeviceBaudRate, value); } }

        private int currentDeviceWorkMode;
        public int CurrentDeviceWorkMode { get { return currentDeviceWorkMode; } set { Set(ref currentDeviceWorkMode, value); } }

        public ObservableCollection<CanUpdateProtocol> CanUpdateProtocols { get; } = new ObservableCollection<CanUpdateProtocol>();
        private CanUpdateProtocol currentCanUpdateProtocol;
        public CanUpdateProtocol CurrentCanUpdateProtocol { get { return currentCanUpdateProtocol; } set { Set(ref currentCanUpdateProtocol, value); } }

        private uint updateTxID;
        public uint UpdateTxID { get { return updateTxID; } set { Set(ref updateTxID, value); } }
        private uint updateRxID;
        public uint UpdateRxID { get { return updateRxID; } set { Set(ref updateRxID, value); } }
        private bool isExtendId;
        public bool IsExtendId { get { return isExtendId; } set { Set(ref isExtendId, value); } }
        /// <summary>
        /// Reply time-out of the update steps, in ms.
        /// </summary>
        private uint updateTimeOutLimit;
        public uint UpdateTimeOutLimit { get { return updateTimeOutLimit; } set { Set(ref updateTimeOutLimit, value); } }

        public ObservableCollection<string> MCU { get; } = new ObservableCollection<string>();
        #endregion

        #region Serial port
        public ObservableCollection<string> SerialPortName { get; } = new ObservableCollection<string>();
        private int currentSerialPortIndex;
        public int CurrentSerialPortIndex
        {
            get { return currentSerialPortIndex; }
            set { Set(ref currentSerialPortIndex, value); OnPropertyChanged(nameof(CurrentSerialPortName)); }
        }
        public string CurrentSerialPortName
        {
            // Gives null until SerialPortName has an item at the chosen index.
            get { return ItemAt(SerialPortName, currentSerialPortIndex); }
        }

        public ObservableCollection<int> SerialBaudRate { get; } = new ObservableCollection<int>();
        private uint currentSerialBaudRateIndex;
        public uint CurrentSerialBaudRateIndex
        {
            get { return currentSerialBaudRateIndex; }
            // Raises the derived rate name as well, for the same reason as CurrentDeviceTypeIndex.
            set { Set(ref currentSerialBaudRateIndex, value); OnPropertyChanged(nameof(CurrentSerialBaudRate)); }
        }
        public int CurrentSerialBaudRate
        {
            // The uint index is cast to int. Any value of 8 or above, and any value that wraps
            // negative (4294967295 becomes -1), gives 0 instead of a rate.
            get { return ItemAt(SerialBaudRate, (int)currentSerialBaudRateIndex); }
        }

        public ObservableCollection<Parity> SerialParity { get; } = new ObservableCollection<Parity>();
        private Parity currentSerialParity;
        public Parity CurrentSerialParity { get { return currentSerialParity; } set { Set(ref currentSerialParity, value); } }
        #endregion

        #region Update
        private string hexFilePath;
        public string HexFilePath { get { return hexFilePath; } set { Set(ref hexFilePath, value); } }
        /// <summary>
        /// Progress from 0 to 1.
        /// </summary>
        private double updatePercentageValue;
        public double UpdatePercentageValue { get { return updatePercentageValue; } set { Set(ref updatePercentageValue, value); } }
        private bool flagUpdating;
        public bool FlagUpdating { get { return flagUpdating; } set { Set(ref flagUpdating, value); } }
        private string statusMsg;
        public string StatusMsg { get { return statusMsg; } set { Set(ref statusMsg, value); } }
        /// <summary>
        /// True while English is shown.
        /// </summary>
        private bool changeLanguage;
        public bool ChangeLanguage { get { return changeLanguage; } set { Set(ref changeLanguage, value); } }
        #endregion

        #region Single send
        private bool flagSendSingle;
        public bool FlagSendSingle { get { return flagSendSingle; } set { Set(ref flagSendSingle, value); } }
        /// <summary>
        /// A get-only instance, so no PropertyChanged is ever raised for SingleFrame itself; edits
        /// go into the frame object.
        /// </summary>
        public CanMsgFrame SingleFrame { get; } = new CanMsgFrame();
        private int msgCountToSend;
        public int MsgCountToSend { get { return msgCountToSend; } set { Set(ref msgCountToSend, value); } }
        private int sendInterval;
        public int SendInterval { get { return sendInterval; } set { Set(ref sendInterval, value); } }
        #endregion

        /// <summary>
        /// The item at index, or the type's default when the list has no such item (as the port
        /// list before its first scan).
        /// </summary>
        private static T ItemAt<T>(ObservableCollection<T> list, int index)
        {
            // With three items, indices 0 to 2 return items, while 3 and -1 both return
            // default(T): null for strings and 0 for numbers.
            return (index >= 0 && index < list.Count) ? list[index] : default(T);
        }

        /// <summary>
        /// Always assigns and raises, even when the value is unchanged; CallerMemberName supplies
        /// the name of the property whose setter called it.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call makes a raise with no subscribers do nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
