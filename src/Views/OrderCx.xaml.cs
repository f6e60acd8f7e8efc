/*
 * Shows the orders found by a filter string in a paged grid and opens an order's detail view on
 * double-click. The constructor builds the view model from the filter, makes it the DataContext
 * and gives it a back-reference to this window. Both the constructor and the paging control's
 * ReadData event call DgRefresh, which asks the view model for a page and rebinds the grid. As
 * each row loads, DgLoadRow rewrites display fields on its OrderInfo item and sets the row colour
 * and button captions from the status and ask flags.
 */
#define TRACE
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderCx.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCx : Window
    {
        private OrderCxViewModel myvm;
        public string RetMsg = string.Empty;

        public OrderCx(string filter)
        {
            this.RetMsg = "";
            // The view model is set as DataContext before InitializeComponent, so XAML bindings
            // resolve against it as the markup loads.
            this.myvm = new OrderCxViewModel(filter);
            this.DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            // Subscribing before the first refresh lets the pager drive later page changes; the
            // first load shows page 1.
            this.GridPaging.ReadData += this.DgRefresh;
            this.DgRefresh(1);
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void DgRefresh(int pageCur)
        {
            // The view model fills OrderSh for the page; its return value goes to ShowPages
            // together with PageSize.
            var size = myvm.MultiSearch(pageCur);
            // Clearing ItemsSource first forces the grid to rebuild its rows even when OrderSh is
            // the same collection instance, so DgLoadRow runs again for every row.
            this.dgDataSource.ItemsSource = null;
            this.dgDataSource.ItemsSource = myvm.OrderSh;
            // A pageCur of 0 keeps the view model's current page; for example, DgRefresh(0)
            // redisplays page myvm.PageCur.
            GridPaging.ShowPages(size, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        public void ShowInfor(string OId, string IsReturn, string IsTestr)
        {
            FunctionHelp.CloseOpen("OrderDetailPg");
            var status = "1";
            // The owner is cast with as, so home is null when this window is not owned by a Main.
            Main home = this.Owner as Main;
            var retVal = FunctionHelp.showOrderDRT(OId, status, "0", home, IsReturn, IsTestr);
            FunctionHelp.showInfo(retVal, home, home);
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            var ptAuto = e.GetPosition(this.dgDataSource);
            // Walks up the visual tree from the element under the mouse to the first DataGridRow
            // and records its foreground in the grid's Tag.
            for (DependencyObject obj = this.dgDataSource.InputHitTest(ptAuto) as DependencyObject; obj != null; obj = VisualTreeHelper.GetParent(obj))
            {
                if (obj is DataGridRow)
                {
                    var newBrush = ((DataGridRow)obj).Foreground;
                    this.dgDataSource.Tag = newBrush.ToString();
                    break;
                }
            }
        }
        private void DgLoadRow(object sender, DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            if (row == null)
            {
                return;
            }
            OrderInfo order = (OrderInfo)row.Item;
            if (order == null)
            {
                return;
            }
            if (order.user != null && !string.IsNullOrWhiteSpace(order.user.nick_name))
            {
                order.user.company = order.user.nick_name;
            }
            if (order.design != null && !string.IsNullOrWhiteSpace(order.design.nick_name))
            {
                var len = order.design.nick_name.Length;
                // Keeps at most four characters: a six-character name becomes its first four, and
                // shorter names stay unchanged. The item itself is changed, so later loads of the
                // same row see the shortened name.
                order.design.nick_name = order.design.nick_name.Substring(0, (len > 4) ? 4 : len);
            }
            // Resets the foreground to its inherited value, so a colour set for an earlier item
            // does not carry over if the row container is reused.
            row.ClearValue(Control.ForegroundProperty);
            row.ToolTip = " 送件日期:" + order.send_time;
            // For example, is_urgent "1", is_return "0" and type "1" give "急-正做(全)", followed by
            // the GetTestName text.
            order.pro_types = (order.is_urgent == "1" ? "急-" : "")
                    + (order.is_return == "0" ? "正做" : "返工") + (order.type == "1" ? "(全)" : "(设)") + FunctionHelp.GetTestName(order.is_test, order.is_testr, "-");
            if (order.is_ask == "1") {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                // The EndsWith check keeps the suffix from being appended twice when the same item
                // loads again, and ?? handles a null status_name.
                order.status_name = (order.status_name ?? "").EndsWith("-审核待问") ? order.status_name : order.status_name + "-审核待问";
                row.Foreground = Brushes.Green;
            }
            if (order.is_ask == "2")
            {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                order.status_name = (order.status_name ?? "").EndsWith("-设计待问") ? order.status_name : order.status_name + "-设计待问";
                row.Foreground = Brushes.Green;
            }
            if (order.is_ask == "3") {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                order.status_name = (order.status_name ?? "").EndsWith("-工厂待问") ? order.status_name : order.status_name + "-工厂待问";
                row.Foreground = Brushes.Green;
            }
            // The checks below run after the ask checks and can override them. A status "1" row
            // always gets 接单, while statuses 10 and 11 get 处理 and their tooltip is replaced by the
            // return reason.
            if (order.status != "2")
            {
                if (order.status == "1")
                {
                    if (!string.IsNullOrEmpty(order.audit_id) && order.audit_id == LoginInfo.CurrentUser.id)
                    {
                        order.audit_btn = "接单";
                        row.Foreground = Brushes.Purple;
                    }
                    else {
                        order.audit_btn = "接单";
                    }
                }
                else
                {
                    if (order.status == "13")
                    {
                        order.cancel_btn = "取消暂停";
                    }
                    if (order.status == "-1")
                    {
                        order.cancel_btn = "取消删除";
                    }
                    // Rows that are waiting on a question keep an empty audit button.
                    if (order.cancel_btn != "取消待问")
                    {
                        order.audit_btn = "详情";
                    }
                }
                if (order.status == "10" || order.status == "11") { 
                    order.audit_btn = "处理";
                    row.ToolTip = "原因:" + (order.status == "10" ? order.return_design : order.return_factory);
                }
            }
            else
            {
                if (order.is_ask == "0") {
                    order.audit_btn = "审核";
                    row.Foreground = Brushes.Red;
                } 
                // An empty audit_id overrides the audit caption and the red colour with 接单 in
                // purple.
                if (string.IsNullOrEmpty(order.audit_id))
                {
                    order.audit_btn = "接单";
                    row.Foreground = Brushes.Purple;
                }
            }

        }
        #region 事件
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var ptAuto = e.GetPosition(this.dgDataSource);
            for (DependencyObject obj = this.dgDataSource.InputHitTest(ptAuto) as DependencyObject; obj != null; obj = VisualTreeHelper.GetParent(obj))
            {
                if (obj is DataGridRow)
                {
                    var order = (OrderInfo)((DataGridRow)obj).DataContext;
                    // Only rows that have an audit_id open the detail view; the hit-test walk
                    // stops at the first row found in either case.
                    if (order != null && !string.IsNullOrEmpty(order.audit_id))
                    {
                        ShowInfor(order.id, order.is_return, order.is_testr);
                    }
                    break;
                }
            }
        }
        #endregion


    }
}
