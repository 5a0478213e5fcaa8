/*
 * Backs a serial-port settings page bound to the shared MainWindow.dataModels object. Construction
 * selects a default baud-rate index. Each time the port drop-down opens, the page rescans the
 * system's port names into that model and selects the first one.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using System.IO.Ports;

namespace CanTest
{
    /// <summary>
    /// DeviceConfigSerial.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConfigSerial : Page
    {
        public DeviceConfigSerial()
        {
            InitializeComponent();
            this.DataContext = MainWindow.dataModels;
            MainWindow.dataModels.CurrentSerialBaudRateIndex = 3;//default value
        }

        /// <summary>
        /// 下拉列表打开后，扫描串口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            MainWindow.dataModels.SerialPortName.Clear();
            foreach (string port in SerialPort.GetPortNames())
            {
                MainWindow.dataModels.SerialPortName.Add(port);
            }
            // Index 0 is selected even when the scan found no ports.
            MainWindow.dataModels.CurrentSerialPortIndex = 0;
        }
    }
}
