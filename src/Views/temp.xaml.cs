using PelroLor.ViewModels;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// temp.xaml 的交互逻辑（Main 菜单 OrderOver）
    /// </summary>
    public partial class temp : Window
    {
        tempViewModel myvm;

        public temp()
        {
            myvm = new tempViewModel();
            this.DataContext = myvm;
            InitializeComponent();
        }
    }
}
