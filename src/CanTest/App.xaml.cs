using System.Windows;

namespace CanTest
{
    /// <summary>
    /// App.xaml 的交互逻辑：启动后打开 MainWindow
    /// </summary>
    public partial class App : Application
    {
    }
}
