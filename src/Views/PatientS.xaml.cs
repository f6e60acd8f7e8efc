/*
 * Shows a paged list of orders for one status in a WPF window. The window binds to a
 * PatientSViewModel, and the GridPaging control's ReadData event calls DgRefresh to load pages. A
 * status change from the combo box or from a caller goes through Refresh2, which reloads the view
 * model and redraws the pager at page 1. As each grid row loads, DgLoadRow rewrites display fields
 * on its OrderInfo (status text, type label, button captions) and picks the row colour from the
 * audit state, ask state, status code and user type. The double-click, print and chat handlers
 * close any open window of the same name through FunctionHelp, then open a new one.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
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
    /// 患者下单列表
    /// </summary>
    public partial class PatientS : Window
    {
        /// <summary>
        /// Owner window asked to refresh its messages by OpenerRefresh; it may be null, so that
        /// call checks first.
        /// </summary>
        public MainM MainWin;
        private PatientSViewModel myvm;
        public string RetMsg = string.Empty;
        public PatientS(string status, MainM _MainWin)
        {
            RetMsg = "";
            MainWin = _MainWin;

            // The view model is attached before InitializeComponent, so the bindings created from
            // XAML find their data context at once; myPage gives the view model a reference back
            // to this window.
            myvm = new PatientSViewModel(status);
            this.DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            GridPaging.ReadData += this.DgRefresh;
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void OpenerRefresh()
        {
            if (MainWin != null)
            {
                MainWin.RefMsg();
            }
        }
        /// <summary>
        /// Refresh stores the status on the view model before reloading, while Refresh2 on its own
        /// (as OnChange uses it) leaves myvm.Status unchanged.
        /// </summary>
        public void Refresh(string status)
        {
            myvm.Status = status;
            Refresh2(status);
        }
        public void Refresh2(string status)
        {
            myvm.Ref(status);
            // GetOrder loads the given page and returns the total row count, which the pager needs
            // to work out how many pages there are.
            var count = myvm.GetOrder(1);
            GridPaging.ShowPages(count, myvm.PageSize, 1);
        }

        public void DgRefresh(int pageCur)
        {
            var count = myvm.GetOrder(pageCur);
            // A page of 0 keeps the view model's current page for the pager: DgRefresh(0) shows
            // myvm.PageCur, while DgRefresh(3) shows page 3.
            GridPaging.ShowPages(count, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        private void DgLoadRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row;
            var model = (OrderInfo)row.Item;
            if (model == null) return;
            // Removes any colour set locally on this row, so the default applies unless a rule
            // below sets a new one.
            row.ClearValue(Control.ForegroundProperty);

            //先判断审稿，决定颜色
            if (string.IsNullOrEmpty(model.audit_id))
            {
                // An order with no audit id is shown in red as awaiting review, whatever its
                // status code, though the status rules further down can still recolour it.
                row.Foreground = Brushes.Red;
                model.status_name = "待审核";
            }
            else
            {
                if (model.is_ask != "0")
                {
                    row.Foreground = Brushes.Green;
                }
                model.status_name = FunctionHelp.GetStatusName(model.status);
            }

            if (model.user != null && !string.IsNullOrWhiteSpace(model.user.nick_name))
            {
                model.user.company = model.user.nick_name;
            }

            if (model.design != null && !string.IsNullOrWhiteSpace(model.design.nick_name))
            {
                var L = model.design.nick_name.Length;
                // Shortens the designer name to four characters, for example "ABCDEF" becomes
                // "ABCD"; shorter names stay as they are. The change is written into the model
                // itself.
                model.design.nick_name = model.design.nick_name.Substring(0, L > 4 ? 4 : L);
            }

            row.ToolTip = " 送件日期:" + model.send_time;//订单悬浮提示;
            // For example, is_urgent "1", is_return "0" and type "1" give "急-正做(全)", followed by
            // whatever GetTestName returns.
            model.pro_types = (model.is_urgent == "1" ? "急-" : "")
                    + (model.is_return == "0" ? "正做" : "返工") + (model.type == "1" ? "(全)" : "(设)")
                    + FunctionHelp.GetTestName(model.is_test, model.is_testr, "-");

            // Ask states 1, 2 and 3 all clear the audit caption, which later falls back to "详情",
            // and set the cancel caption to "取消待问".
            if (model.is_ask == "1")
            {
                model.audit_btn = "";
                model.cancel_btn = "取消待问";
                row.Foreground = Brushes.Green;
            }
            if (model.is_ask == "2")
            {
                model.audit_btn = "";
                model.cancel_btn = "取消待问";
                row.Foreground = Brushes.Green;
            }
            if (model.is_ask == "3")
            {
                model.audit_btn = "";
                model.cancel_btn = "取消待问";
                row.Foreground = Brushes.Green;
            }

            // Reviewer rules. For status 4, "设为待问" is set only when no caption exists yet, so the
            // ask caption set above is kept. Statuses 3 and 31 clear the cancel caption.
            if (myvm.UserType == "1")
            {
                //审稿
                if (model.status == "4")
                {
                    model.audit_btn = "退单";
                    if (model.cancel_btn == null)
                        model.cancel_btn = "设为待问";
                    row.Foreground = Brushes.Red;
                }
                if (model.status == "3" || model.status == "31")
                {
                    model.audit_btn = "接单";
                    model.cancel_btn = "";
                    row.Foreground = Brushes.Purple;
                }
            }
            // Designer rules. Status 7 changes only the audit caption and colour, and keeps any
            // cancel caption already set.
            if (myvm.UserType == "2")
            {
                //设计师
                if (model.status == "6")
                {
                    if (model.cancel_btn == null)
                        model.cancel_btn = "设为待问";
                    row.Foreground = Brushes.Red;
                }
                if (model.status == "5")
                {
                    model.audit_btn = "接收";
                    model.cancel_btn = "";
                    row.Foreground = Brushes.Purple;
                }
                if (model.status == "7")
                {
                    model.audit_btn = "制作";
                    row.Foreground = Brushes.Purple;
                }
            }
            // Any row left without an audit caption shows a details button.
            if (model.audit_btn == null || model.audit_btn == "")
                model.audit_btn = "详情";
        }

        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }

        /// <summary>
        /// 将行前景色暂记为TAG
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element to the nearest DataGridRow and
            // keeps that row's brush text in the grid's Tag. A click outside any row leaves Tag
            // unchanged.
            Point point = e.GetPosition(dgDataSource);
            var dep = dgDataSource.InputHitTest(point) as DependencyObject;
            while (dep != null)
            {
                if (dep is DataGridRow)
                {
                    var fore = ((DataGridRow)dep).Foreground;
                    dgDataSource.Tag = fore.ToString();
                    break;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        /// <summary>
        ///  显示订单详情
        /// </summary>
        /// <param name="OId">订单Id</param>
        /// <param name="IsReturn"></param>
        /// <param name="IsTestr"></param>
        public void ShowOrder(string OId, string IsReturn, string IsTestr)
        {
            myvm.OId = OId;
            myvm.IsReturn = IsReturn;

            // Closes any detail window that is already open before opening a new one. IsTest is
            // always passed as "1".
            FunctionHelp.CloseOpen("OrderDetailPg");
            FunctionHelp.CloseOpen("OrderRDetailPg");
            FunctionHelp.CloseOpen("OrderTDetailPg");
            var IsTest = "1";
            var na = FunctionHelp.showOrderDRTC(myvm.OId, IsTest, this, IsReturn, IsTestr);
            var ower = this.Owner;
            FunctionHelp.showInfo2(na, ower);
            // Only when the owner is MainM are its PatientOpen flag and this window's visibility
            // set.
            if (ower is MainM)
            {
                (ower as MainM).PatientOpen = 1;
                this.Visibility = Visibility.Visible;
            }
        }

        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(dgDataSource);
            var dep = dgDataSource.InputHitTest(point) as DependencyObject;
            // Uses the same tree walk as GetForColor. A row whose DataContext is not an OrderInfo
            // opens nothing.
            while (dep != null)
            {
                if (dep is DataGridRow)
                {
                    var row = ((DataGridRow)dep).DataContext as OrderInfo;
                    if (row == null) break;
                    ShowOrder(row.id, row.is_return, row.is_testr);
                    break;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
            this.DgRefresh(1);
        }

        private void PrintGrid(object sender, RoutedEventArgs e)
        {
            try
            {
                FunctionHelp.CloseOpen("OrderPrintPg");
                // The button's Tag carries the order identifier for the print window. Any
                // exception here is swallowed, so a failure opens nothing.
                var na = new OrderPrint2((sender as Button).Tag.ToString(), 1);
                FunctionHelp.showInfo2(na, this);
            }
            catch { }
        }

        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            // Lets the window be dragged while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }

        private void GoChat(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("ChatPg");
            var ower = this.Owner;
            var model = (sender as Button).DataContext as OrderInfo;
            // The chat window is given this window's owner, not this window, as its owner.
            var na = new Chat((sender as Button).Tag.ToString(), model.is_testr, model.is_return, ower);
            FunctionHelp.showInfo2(na, ower);
            if (ower is MainM)
            {
                (ower as MainM).PatientOpen = 1;
                this.Visibility = Visibility.Visible;
            }
        }

        private void OnChange(object sender, EventArgs e)
        {
            // The selected value is used directly as the status. Refresh2 does not store it in
            // myvm.Status.
            var status = (sender as ComboBox).SelectedValue.ToString();
            Refresh2(status);
        }
    }
}
