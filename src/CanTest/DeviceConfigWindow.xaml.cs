/*
 * Code-behind for a WPF window that only loads its XAML layout and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace CanTest
{
    /// <summary>
    /// DeviceConfigWindow.xaml 的交互逻辑
    /// </summary>

    public partial class DeviceConfigWindow : Window
    {

        public DeviceConfigWindow()
        {
            InitializeComponent(); 
        }
    }
}
