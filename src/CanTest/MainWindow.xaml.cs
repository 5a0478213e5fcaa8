using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Globalization;            //Get system language information
using System.IO;

using CanTest.SerialPortDriver;        //Serial port driver
using CanTest.UpdateProtocol;          //Update Protocol
using CanTest.MyHelperClass;           //class help function
using CanTest.CanDriver;               //Can driver

namespace CanTest
{
	/// <summary>
	/// Logique d'interaction pour MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Binding data declaration
		/// </summary>
		public static BindingDataModels dataModels = new BindingDataModels();
		/// <summary>
		/// System Functional method declaration
		/// 因状态转化时线程的退出，锁的释放
		/// </summary>
		private static object sign = new object();

		/// <summary>
		/// Not read or written by any code in this file.
		/// </summary>
		public static bool StartSend = false;
		/// <summary>
		/// hex 文件的操作类变量
		/// </summary>
		public static HexFileHelper hexFileHelper = new HexFileHelper();

		/// <summary>
		/// 声明串口的操作类变量
		/// </summary>
		public static SerialPortHelper spHelper = new SerialPortHelper();

		/// <summary>
		/// 声明使用的CAN的操作类变量
		/// </summary>
		public static CanHelper canHelper = new CanHelper();

		#region Jallera Logo（仅条码，无文字）

		/// <summary>
		/// Loads the embedded logo image and puts it at the top of the main grid.
		/// </summary>
		private void AddJalleraLogo()
		{
			// A missing or unreadable resource must not stop the window from opening, so any
			// failure is written to a log file next to the executable instead.
			try
			{
				var logo = new Image();
				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				// OnLoad reads the whole stream during EndInit, so the image stays valid without
				// keeping the resource stream open.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.StreamSource = typeof(MainWindow).Assembly.GetManifestResourceStream("JalleraLogo.png");
				bitmap.EndInit();
				logo.Source = bitmap;
				logo.Stretch = Stretch.Uniform;
				logo.HorizontalAlignment = HorizontalAlignment.Left;
				logo.VerticalAlignment = VerticalAlignment.Center;
				logo.Margin = new Thickness(12, 8, 0, 8);
				Grid.SetRow(logo, 0);
				Grid.SetColumn(logo, 0);
				Grid.SetColumnSpan(logo, 10);
				MainWindowGrid.Children.Add(logo);
			}
			catch (Exception ex)
			{
				File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalleraLogo_error.log"), ex.ToString());
			}
		}

		#endregion

		/// <summary>
		/// Constructor, used to initialize UI and data bindings
		/// </summary>
		public MainWindow()
		{
			InitializeComponent();
			// Every binding in the window resolves against the one shared static model, which the
			// update threads also write to.
			this.DataContext = dataModels;
			//**************************Initialize binding data start***********************************/
			//Device type
			dataModels.DeviceType.Add("Serial_Port");
			dataModels.DeviceType.Add("CAN");
			// Index 1 selects "CAN", the second entry added above, as the default device type.
			dataModels.CurrentDeviceTypeIndex = 1;

			//Device channel
			for (uint i = 0; i < 16; i++)
			{
				// Offers device indexes 0 to 15; channel choices are limited to 0 and 1.
				dataModels.DeviceIndex.Add(i);
			}
			dataModels.CurrentDeviceIndex = 0;
			dataModels.DeviceChannel.Add(0);
			dataModels.DeviceChannel.Add(1);
			dataModels.CurrentDeviceChannel = 0;
			//Device work mode
			dataModels.CurrentDeviceWorkMode = 0;
			//Device MCU Type
			dataModels.MCU.Add("PIC18F45K80");
			dataModels.MCU.Add("KV11Z128");
			//Update procedure percentage
			dataModels.UpdatePercentageValue = 0;
			//Update data ID
			dataModels.UpdateTxID = 0x40B;
			// Default CAN identifiers for the A2 and A3 exchanges; CanA1 uses its own fixed
			// extended identifiers.
			dataModels.UpdateRxID = 0x408;
			//Update time out
			dataModels.UpdateTimeOutLimit = 2500;
			//Device open/close like
			dataModels.FlagDeviceOpened = false;

			dataModels.FlagSendSingle = true;
			//Single send 
			dataModels.SingleFrame.data = new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 };

			dataModels.MsgCountToSend = 1;

			dataModels.SendInterval = 0;

			AddJalleraLogo();

			//******************************Initialize binding data end********************************/
		}

		private System.Threading.Thread updateThread;
		/// <summary>
		/// Tab selection change event
		/// 标签切换时，如果切换到非 Configuration Table 的标签页，使得窗口为全屏状态
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.tabControl.SelectedIndex == 0)
			{
				this.WindowState = WindowState.Normal;
			}
			if (this.tabControl.SelectedIndex == 1)
			{
				this.WindowState = WindowState.Maximized;
			}
		}

		/// <summary>
		/// Button OpenHex click event
		/// 点击 Hex open 按钮时打开相关 Hex 文件
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnOpenHex_Click(object sender, RoutedEventArgs e)
		{
			Microsoft.Win32.OpenFileDialog openHexFileDialog = new Microsoft.Win32.OpenFileDialog();
			openHexFileDialog.Filter = "(*.hex)|*.hex";
			if (openHexFileDialog.ShowDialog() == true)
			{
				dataModels.HexFilePath = openHexFileDialog.FileName;
			}
		}

		/// <summary>
		/// Button DeviceOpen click event
		/// Open the device based on the device type and device parameters selected by the upper computer.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnOpenDevice_Click(object sender, RoutedEventArgs e)
		{
			if (dataModels.FlagDeviceOpened == false)
			{
				if (dataModels.CurrentDeviceType == "Serial_Port")
				{
					//Initialize the serial port
					if (spHelper.SerialInit(dataModels.CurrentSerialPortName, dataModels.CurrentSerialBaudRate, dataModels.CurrentSerialParity))
					{
						dataModels.FlagDeviceOpened = true;
						dataModels.StatusMsg = (string)this.FindResource("MsgInitDeviceSucceed");
					}
					else
					{
						dataModels.StatusMsg = (string)this.FindResource("MsgOpenDeviceFail");
					}
				}
				else if (dataModels.CurrentDeviceType == "CAN")
				{
					//Initialize the can channel
					CanConfig canConfig = new CanConfig();
					canConfig.CanBaud = dataModels.CurrentDeviceBaudRate;
					canConfig.Mode = CanWorkMode.Normal;
					canConfig.Filter = CanFilterType.All;
					// Cleared before probing so a device type from an earlier open cannot be taken
					// as success.
					canHelper.DeviceType = CanDeviceType.NONE;
					if (canHelper.GetCanDeviceType(canConfig, dataModels.CurrentDeviceIndex, dataModels.CurrentDeviceChannel) != CanDeviceType.NONE)
					{
						dataModels.FlagDeviceOpened = true;
						dataModels.StatusMsg = (string)this.FindResource("MsgInitDeviceSucceed");
					}
					else
					{
						dataModels.StatusMsg = (string)this.FindResource("MsgOpenDeviceFail");
					}
				}
			}
		}

		/// <summary>
		/// Button DeviceClose click event
		/// Close the device based on the device type and configuration parameters selected by the upper computer.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnCloseDevice_Click(object sender, RoutedEventArgs e)
		{
			//Close the serial port and reset the COM port indicator light.
			if (dataModels.CurrentDeviceType == "Serial_Port")
			{
				// The port is closed before the update thread is aborted, so a running exchange
				// may fail on the closed port before the abort reaches it.
				spHelper.SerialClose();
				if (updateThread != null && updateThread.IsAlive)
				{
					// Thread.Abort raises ThreadAbortException inside the update loop; the
					// protocol's catch blocks may then run UpdateError and write the status before
					// the message below replaces it.
					updateThread.Abort();
				}
				dataModels.StatusMsg = (string)this.FindResource("MsgDeviceClose");
				dataModels.FlagDeviceOpened = false;
				dataModels.FlagUpdating = false;
			}
			else if (dataModels.CurrentDeviceType == "CAN")
			{
				//Close the can channel and reset the COM port indicator light.
				if (updateThread != null && updateThread.IsAlive)
				{
					// Here the thread is stopped first and only then is the CAN channel closed.
					updateThread.Abort();
				}
				canHelper.CanDeviceClose();
				dataModels.StatusMsg = (string)this.FindResource("MsgDeviceClose");
				dataModels.FlagDeviceOpened = false;
				dataModels.FlagUpdating = false;
			}
		}

		/// <summary>
		/// Window load event
		/// Used to display the correct language type window after window loading.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// These LCIDs (2052, 3076, 5124, 4100, 1028) select the Chinese resources; every other
			// culture falls back to English.
			switch (CultureInfo.CurrentCulture.LCID)
			{
				case 2052:
				case 3076:
				case 5124:
				case 4100:
				case 1028:
					SetLangToZH_CN();
					// ChangeLanguage is true while English is shown; the toggle button flips it
					// and reloads the matching dictionary.
					dataModels.ChangeLanguage = false;
					break;
				default:
					SetLangToEN_US();
					dataModels.ChangeLanguage = true;
					break;
			}
		}

		/// <summary>
		/// English switch button
		/// Change to English display when the window is not English, and change to Chinese display when it is English.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonChangeLang(object sender, RoutedEventArgs e)
		{
			dataModels.ChangeLanguage = !dataModels.ChangeLanguage;
			if (dataModels.ChangeLanguage == true)
			{
				SetLangToEN_US();
			}
			else
			{
				SetLangToZH_CN();
			}
		}

		/// <summary>
		/// Language setting function
		/// Ensure that when the text box is changed, the data binding can dynamically change the language.
		/// </summary>
		private static void SetLangToZH_CN()
		{
			// If the dictionary cannot be loaded the exception is swallowed and the current
			// language stays in place.
			ResourceDictionary dict = null;
			try
			{
				dict = Application.LoadComponent(new Uri(@"lang\zh_CN.xaml",
					 UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
				// ignored
			}
			if (dict != null)
			{
				if (Application.Current.Resources.MergedDictionaries.Count > 0)
				{
					// Clearing first makes the new dictionary the only merged one, so lookups by
					// FindResource and DynamicResource switch at once.
					Application.Current.Resources.MergedDictionaries.Clear();
				}
				Application.Current.Resources.MergedDictionaries.Add(dict);
			}
		}

		/// <summary>
		/// Language setting function
		/// Ensure that when the text box is changed, the data binding can dynamically change the language.
		/// </summary>
		private static void SetLangToEN_US()
		{
			ResourceDictionary dict = null;
			try
			{
				dict = Application.LoadComponent(new Uri(@"lang\en_US.xaml",
					 UriKind.Relative)) as ResourceDictionary;
			}
			catch
			{
				// ignored
			}
			if (dict != null)
			{
				if (Application.Current.Resources.MergedDictionaries.Count > 0)
				{
					Application.Current.Resources.MergedDictionaries.Clear();
				}
				Application.Current.Resources.MergedDictionaries.Add(dict);
			}
		}

		/// <summary>
		/// Start the upgrade
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnUpdate_Click(object sender, RoutedEventArgs e)
		{
			if (dataModels.FlagDeviceOpened)
			{
				// Only a null path is rejected here; an empty path reaches the extension check
				// below.
				if (dataModels.HexFilePath == null)
				{
					dataModels.StatusMsg = (string)this.FindResource("MsgPathError");
					return;
				}
				// Reset before any update thread starts, so progress starts from zero for a new
				// attempt and the thread's first value is not overwritten.
				dataModels.UpdatePercentageValue = 0;
				if (dataModels.CurrentDeviceType == "Serial_Port")
				{
					// The check is a substring test, so any path that contains ".hex" anywhere
					// passes.
					if (dataModels.HexFilePath.ToLower().Contains(@".hex") == false)
					{
						dataModels.StatusMsg = (string)this.FindResource("MsgFileFormatError");
						return;
					}
					//Create instance
					SerialPortA1 msgA1 = new SerialPortA1();
					msgA1.msTimeOutCount = (int)dataModels.UpdateTimeOutLimit;
					msgA1.Data = hexFileHelper.ConvertHexFileToLines(dataModels.HexFilePath);
					updateThread = new System.Threading.Thread(msgA1.UpdateProcess);
					updateThread.IsBackground = true;
					updateThread.Start();
					dataModels.FlagUpdating = true;
				}
				else if (dataModels.CurrentDeviceType == "CAN")
				{
					if (dataModels.HexFilePath.ToLower().Contains(@".hex") == false)
					{
						dataModels.StatusMsg = (string)this.FindResource("MsgFileFormatError");
						return;
					}
					// On the CAN path the hex file is converted to one binary image with a start
					// address; the serial path sends the file line by line instead.
					if (hexFileHelper.ConvertHexToBin(dataModels.HexFilePath, false) == true)
					{
						// Images starting below 0x8003000 are refused as a format error before any
						// protocol object is created.
						if (hexFileHelper.StartAddress < 0x8003000)
						{
							dataModels.StatusMsg = (string)this.FindResource("MsgFileFormatError");
							dataModels.UpdatePercentageValue = 0;
							return;
						}

						if (dataModels.CurrentCanUpdateProtocol == CanUpdateProtocol.A3)
						{
							CanA3 msgA3 = new CanA3();
							msgA3.msTimeOutCount = (int)dataModels.UpdateTimeOutLimit;
							msgA3.Data = hexFileHelper.BinData;
							msgA3.DataStartAddr = hexFileHelper.StartAddress;
							msgA3.CanRxID = dataModels.UpdateRxID;
							msgA3.CanTxID = dataModels.UpdateTxID;
							msgA3.IsCanRxExtern = dataModels.IsExtendId;
							msgA3.IsCanTxExtern = dataModels.IsExtendId;
							// A3 and A2 are set up with the configured identifiers and their ID
							// type; the A1 branch is not, because CanA1 uses the fixed identifiers
							// set in its constructor.
							msgA3.CanA3Init(msgA3.CanTxID, msgA3.IsCanTxExtern, msgA3.CanRxID, msgA3.IsCanRxExtern, true);
							updateThread = new System.Threading.Thread(msgA3.UpdateProcess);
						}
						else if (dataModels.CurrentCanUpdateProtocol == CanUpdateProtocol.A1)
						{
							CanA1 msgA1 = new CanA1();
							msgA1.msTimeOutCount = (int)dataModels.UpdateTimeOutLimit;
							msgA1.Data = hexFileHelper.BinData;
							msgA1.DataStartAddr = hexFileHelper.StartAddress;

							updateThread = new System.Threading.Thread(msgA1.UpdateProcess);
						}
						else if (dataModels.CurrentCanUpdateProtocol == CanUpdateProtocol.A2)
						{
							CanA2 msgA2 = new CanA2();
							msgA2.msTimeOutCount = (int)dataModels.UpdateTimeOutLimit;
							msgA2.Data = hexFileHelper.BinData;
							msgA2.DataStartAddr = hexFileHelper.StartAddress;
							msgA2.CanRxID = dataModels.UpdateRxID;
							msgA2.CanTxID = dataModels.UpdateTxID;
							msgA2.IsCanRxExtern = dataModels.IsExtendId;
							msgA2.IsCanTxExtern = dataModels.IsExtendId;
							msgA2.CanA2Init(msgA2.CanTxID, msgA2.IsCanTxExtern, msgA2.CanRxID, msgA2.IsCanRxExtern, true);
							updateThread = new System.Threading.Thread(msgA2.UpdateProcess);
						}
						else
						{
							dataModels.StatusMsg = (string)this.FindResource("MsgFileFormatError");
							dataModels.UpdatePercentageValue = 0;
							return;
						}
						// Background threads do not keep the process alive after the window
						// closes.
						updateThread.IsBackground = true;
						updateThread.Start();
						if (updateThread.IsAlive == true)
						{
							dataModels.FlagUpdating = true;
						}
					}
					else
					{
						dataModels.StatusMsg = (string)this.FindResource("MsgFileFormatError");
					}
				}
			}
		}

		/// <summary>
		/// Close the software to release resources
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Window_Closed(object sender, EventArgs e)
		{
			dataModels.FlagDeviceOpened = false;
			// Kills the process outright, so no device close or thread cleanup runs after this
			// point.
			Process.GetCurrentProcess().Kill();
		}
	}
}
