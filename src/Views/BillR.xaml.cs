/*
 * Shows a paged list of order bills with a clinic filter. The constructor sets the view model as
 * DataContext before it builds the XAML, subscribes DgRefresh to the pager and loads page 1
 * straight away. Each refresh runs MultiSearch, rebinds the grid to BillRh and updates the pager.
 * Double-clicking a row that has an audit_id opens the order detail window through FunctionHelp,
 * using the owner Main window.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.Views
{
    /// <summary>
    /// 回款账单界面
    /// </summary>
    public partial class BillR : Window
    {
        /// <summary>
        /// Provides the bill rows, paging values and clinic filter; myPage gives it a reference
        /// back to this window.
        /// </summary>
        private BillRViewModel myvm;
        public string RetMsg = string.Empty;

        public BillR()
        {
            RetMsg = "";
            myvm = new BillRViewModel();
            DataContext = myvm;
            myvm.myPage = this;

            // DataContext is set before this call, so bindings resolve against the view model as
            // soon as the XAML is loaded.
            InitializeComponent();
            GridPaging.ReadData += DgRefresh;
            // Page 1 is loaded here in the constructor, so OnLoad only centres the window.
            DgRefresh(1);
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        public void DgRefresh(int pageCur)
        {
            int totalPageCount = myvm.MultiSearch(pageCur);
            // Assigning the same collection object again would not make the grid re-read it, so
            // ItemsSource is cleared first to force the rows to rebind.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.BillRh;
            // A pageCur of 0 hands the view model's PageCur to the pager; any other value is used
            // as given.
            GridPaging.ShowPages(totalPageCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        public void ShowInfor(string OId, string IsReturn, string IsTestr)
        {
            FunctionHelp.CloseOpen("OrderDetailPg");
            string flag = "1"; // 按订单角度查询
            // If the owner is not a Main window, main is null and is passed on as null.
            Main main = Owner as Main;

            // showOrderDRT builds the detail view from the order id, the flag "1", "0" and the
            // return and test flags; showInfo then shows it with main in both owner arguments.
            FunctionHelp.showInfo(FunctionHelp.showOrderDRT(OId, flag, "0", main, IsReturn, IsTestr), main, main);
        }

        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject dep = (DependencyObject)dgDataSource.InputHitTest(pt);
            while (dep != null)
            {
                if (dep is DataGridRow)
                {
                    Brush backcolor = (dep as DataGridRow).Foreground;
                    dgDataSource.Tag = backcolor.ToString();
                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        /// <summary>
        /// 门店检索
        /// </summary>
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string vKey = (sender as ComboBox).Text.Trim();
            // An empty box sets ClinicId back to "0" before the clinic list is reloaded.
            if (vKey == "")
                myvm.ClinicId = "0";

            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(vKey);
        }

        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //---用hittest判断鼠标下面的项
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject dep = (DependencyObject)dgDataSource.InputHitTest(pt);
            while (dep != null)
            {
                if (dep is DataGridRow)  // 如果鼠标下面是DataGridRow所定义项，就进入if块
                {
                    OrderInfo rowView = (OrderInfo)((DataGridRow)dep).DataContext;
                    // A row with no audit_id opens nothing.
                    if (rowView == null || string.IsNullOrEmpty(rowView.audit_id))
                        return;
                    ShowInfor(rowView.id, rowView.is_return, rowView.is_testr);

                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }
    }
}
