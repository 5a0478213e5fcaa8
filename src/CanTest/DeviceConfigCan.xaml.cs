/*
 * Binds this page to the shared MainWindow.dataModels object, so its controls read and write the
 * same state that DeviceConfigSerial also uses.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanTest
{
    /// <summary>
    /// DeviceConfigCan.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConfigCan : Page
    {
        public DeviceConfigCan()
        {
            InitializeComponent();
            this.DataContext = MainWindow.dataModels;

        }

    }
}
