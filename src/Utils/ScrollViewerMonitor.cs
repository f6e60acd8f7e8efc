using System.Windows;
using System.Windows.Input;

namespace PelroLor.Utils
{
    /// <summary>
    /// 列表滚动到底时执行的命令：ListBox 的 Tag 指向 AtEndCommandProperty，由 FunctionHelp.GetAtEndCommand 读取
    /// </summary>
    public static class ScrollViewerMonitor
    {
        public static readonly DependencyProperty AtEndCommandProperty = DependencyProperty.RegisterAttached(
            "AtEndCommand", typeof(ICommand), typeof(ScrollViewerMonitor), new PropertyMetadata(null));

        public static ICommand GetAtEndCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(AtEndCommandProperty);
        }

        public static void SetAtEndCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(AtEndCommandProperty, value);
        }
    }
}
