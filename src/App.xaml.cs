using System.Windows;

namespace PelroLor
{
    /// <summary>
    /// App.xaml 的交互逻辑：启动登录窗口 LoginM
    /// </summary>
    public partial class App : Application
    {
    }
}
