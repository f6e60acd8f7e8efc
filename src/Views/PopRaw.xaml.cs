/*
 * Hosts a PopRawViewModel for one order and id pair and gives the view model a reference back to
 * this window; the window can be dragged by its grid and both buttons simply close it.
 */
using System.Windows;
using PelroLor.ViewModels;

namespace PelroLor.Views
{
    public partial class PopRaw : Window
    {
        public string RetMsg = string.Empty;
        PopRawViewModel myvm;

        public PopRaw(string _oid, string _hId)
        {
            // The view model and its back reference are set before InitializeComponent, so
            // bindings resolve as the XAML loads.
            myvm = new PopRawViewModel(_oid, _hId);
            DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();

            gridD.MouseLeftButtonDown += (o, e) => { DragMove(); }; // 额外处理鼠界面外的点击拖动
        }

        private void OnClosePop(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
