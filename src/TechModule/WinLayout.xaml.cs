/*
 * Code-behind for a plain WPF window whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.TechModule
{
    /// <summary>
    /// WinLayout.xaml 的交互逻辑
    /// </summary>
    public partial class WinLayout : Window
    {
        public WinLayout()
        {
            InitializeComponent();
        }

    }
}
