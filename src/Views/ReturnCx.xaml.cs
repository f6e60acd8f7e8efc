/*
 * Shows a paged order list for rework handling. The pager's ReadData event and the constructor
 * both go through DgRefresh, which asks ReturnCxViewModel for one page and rebinds the grid. As
 * each row loads, DgLoadRow rewrites display fields on its OrderInfo: the type label, the status
 * suffix and the two button captions. It also picks the row's text colour from the ask flag, the
 * status and whether the order has an auditor. Double-clicking a row with an auditor opens that
 * order's detail window under the owning Main window.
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
    /// ReturnCx.xaml 的交互逻辑
    /// </summary>
    public partial class ReturnCx : Window
    {
        ReturnCxViewModel myvm;
        public string RetMsg = string.Empty;
        public ReturnCx()
        {
            RetMsg = "";
            myvm = new ReturnCxViewModel();
            this.DataContext = myvm;
            // The view model gets a back-reference to this window before InitializeComponent runs.
            myvm.myPage = this;
            InitializeComponent();
            // DgRefresh runs only after InitializeComponent, because it uses the grid and the
            // pager that the XAML creates.
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// A pageCur of 0 still runs the search, but the pager is told the view model's own PageCur
        /// instead.
        /// </summary>
        public void DgRefresh(int pageCur)
        {
            int total = myvm.MultiSearch(pageCur);
            // Clearing ItemsSource first makes the grid rebind even when OrderSh is the same
            // collection instance.
            this.dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.OrderSh;
            this.GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        public void ShowInfor(string OId, string IsReturn, string IsTestr)
        {
            // Any open OrderDetailPg is closed first, so only one detail window is open at a time.
            FunctionHelp.CloseOpen("OrderDetailPg");
            string _CanEdit = "1";
            // Owner is cast with "as", so main is null when this window has no Main owner.
            var main = this.Owner as Main;
            FunctionHelp.showInfo(FunctionHelp.showOrderDRT(OId, _CanEdit, "0", main, IsReturn, IsTestr), main, main);
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // The hit test returns the innermost element under the pointer, and the loop climbs
            // the visual tree until it reaches the enclosing DataGridRow.
            Point p = e.GetPosition(dgDataSource);
            var result = dgDataSource.InputHitTest(p) as DependencyObject;
            while (result != null)
            {
                if (result is DataGridRow row)
                {
                    var fContent = ((DataGridRow)row).Foreground;
                    // The clicked row's foreground brush is stored as text in the grid's Tag; a
                    // click outside any row leaves Tag unchanged.
                    dgDataSource.Tag = fContent.ToString();
                    return;
                }
                result = VisualTreeHelper.GetParent(result);
            }
        }
        private void DgLoadRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row;
            if (row == null)
            {
                return;
            }
            // These changes go into the bound OrderInfo itself, so they persist and reach every
            // binding to it, not just this row.
            OrderInfo order = (OrderInfo)row.Item;
            if (order == null)
            {
                return;
            }
            if (order.user != null && !string.IsNullOrWhiteSpace(order.user.nick_name))
            {
                // The user's company field is overwritten by the nick name whenever one is
                // present.
                order.user.company = order.user.nick_name;
            }
            if (order.design != null && !string.IsNullOrWhiteSpace(order.design.nick_name))
            {
                int len = order.design.nick_name.Length;
                // Designer nick names are shortened to at most 4 characters, so a 6-character name
                // keeps its first 4 and a 3-character name is unchanged.
                order.design.nick_name = order.design.nick_name.Substring(0, len > 4 ? 4 : len);
            }
            // Rows can be reused for other items, so the brush a previous item set is cleared
            // before new colours are applied.
            row.ClearValue(Control.ForegroundProperty);
            row.ToolTip = " 送件日期:" + order.send_time;
            //订单情况
            order.pro_types = (order.is_urgent == "1" ? "急-" : "") + (order.is_return == "0" ? "正做" : "返工") + (order.type == "1" ? "(全)" : "(设)") + FunctionHelp.GetTestName(order.is_test, order.is_testr, "-");
            #region 状态与按钮
            //待问
            if (order.is_ask == "1")
            {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                // The EndsWith check stops the suffix being appended again when the same order's
                // row loads a second time.
                if (!(order.status_name ?? "").EndsWith("-审核待问", StringComparison.Ordinal)) order.status_name += "-审核待问";
                row.Foreground = Brushes.Green;
            }
            if (order.is_ask == "2")
            {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                if (!(order.status_name ?? "").EndsWith("-设计待问", StringComparison.Ordinal)) order.status_name += "-设计待问";
                row.Foreground = Brushes.Green;
            }
            if (order.is_ask == "3")
            {
                order.audit_btn = "";
                order.cancel_btn = "取消待问";
                if (!(order.status_name ?? "").EndsWith("-工厂待问", StringComparison.Ordinal)) order.status_name += "-工厂待问";
                row.Foreground = Brushes.Green;
            }
            // Status "2" is handled in the else branch: review or take-order captions. Any other
            // status goes through this branch.
            if (order.status != "2")
            {
                if (order.status == "1")
                {//处理中
                    //显示接单按钮
                    if (!String.IsNullOrEmpty(order.audit_id) && order.audit_id == LoginInfo.CurrentUser.id)
                    {
                        order.audit_btn = "接单";
                        row.Foreground = Brushes.Purple;//自己接的单
                    }
                    else
                    {
                        order.audit_btn = "接单";
                    }
                }
                else
                {
                    if (order.status == "13")
                    {//暂停
                        order.cancel_btn = "取消暂停";
                    }
                    if (order.status == "-1")
                    {//删除
                        order.cancel_btn = "取消删除";
                    }
                    // Status 13 or -1 overwrites the "取消待问" caption set above, so such rows still
                    // get "详情". For example, is_ask "1" with status "13" ends with cancel "取消暂停"
                    // and audit "详情".
                    if (order.cancel_btn != "取消待问")
                    {
                        order.audit_btn = "详情";
                    }
                }
                // This check runs after the branch above and overrides its audit caption. Statuses
                // 10 and 11 also swap the send-date tooltip for a reason text from return_design
                // or return_factory.
                if (order.status == "10" || order.status == "11")
                {//返工
                    order.audit_btn = "处理";
                    row.ToolTip = "原因:" + (order.status == "10" ? order.return_design : order.return_factory);
                }
            }
            else
            {
                // When both conditions hold, the later one wins: is_ask "0" with no audit_id ends
                // as "接单" in purple, not "审核" in red.
                if (order.is_ask == "0")
                {
                    order.audit_btn = "审核";
                    row.Foreground = Brushes.Red;
                }
                //未接单
                if (String.IsNullOrEmpty(order.audit_id))
                {
                    order.audit_btn = "接单";
                    row.Foreground = Brushes.Purple;
                }
            }
            #endregion
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        private void FactoryKeyUp(object sender, KeyEventArgs e)
        {
            string _factt = ((ComboBox)sender).Text.Trim();
            if (_factt == "")
            {
                // An empty box resets the id to "0" before the lookup. The drop-down is opened so
                // the filtered results from GetFactory are visible.
                myvm.FactoryId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetFactory(_factt);
        }
        private void DesKeyUp(object sender, KeyEventArgs e)
        {
            string _factt = ((ComboBox)sender).Text.Trim();
            if (_factt == "")
            {
                // Same pattern as FactoryKeyUp, applied to the designer filter and DesId.
                myvm.DesId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetDesigner(_factt);
        }
        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(dgDataSource);
            var result = dgDataSource.InputHitTest(p) as DependencyObject;
            while (result != null)
            {
                if (result is DataGridRow row)
                {
                    var dr = (DataGridRow)row;
                    OrderInfo mi = (OrderInfo)dr.DataContext;
                    // Rows whose order has no audit_id ignore the double-click; break leaves the
                    // loop without opening anything.
                    if (mi == null || String.IsNullOrEmpty(mi.audit_id))
                    {
                        break;
                    }
                    ShowInfor(mi.id, mi.is_return, mi.is_testr);
                    return;
                }
                result = VisualTreeHelper.GetParent(result);
            }
        }
    }
}
