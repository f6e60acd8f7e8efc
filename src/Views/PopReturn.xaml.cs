/*
 * Hosts a PopReturnViewModel built from an order id and an OrderDet, with a back reference from
 * the view model to this window. On Loaded it finds the Expander named "PopExp" inside PopList and
 * opens it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.ViewModels;
using PelroLor.Utils;

namespace PelroLor.Views
{
    public partial class PopReturn : Window
    {
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public string RetMsg = string.Empty;
        PopReturnViewModel myvm;

        public PopReturn(string _oid, OrderDet _orderUpdate)
        {
            myvm = new PopReturnViewModel(_oid, _orderUpdate);
            DataContext = myvm;
            // Gives the view model access to this window before the XAML is loaded.
            myvm.myPage = this;

            InitializeComponent();
        }

        private void OnClosePop(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // 初始化自动展开
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                var lb = ControlsSearchHelper.GetChildObject<Expander>(this.PopList, "PopExp");
                if (lb != null)
                    lb.IsExpanded = true;
            }), DispatcherPriority.Normal);
        }
    }
}
