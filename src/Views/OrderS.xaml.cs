/*
 * Shows orders in a paged DataGrid and opens their details. The constructor binds a new
 * OrderSViewModel, hooks the pager's ReadData event to DgRefresh and loads page 1. DgRefresh has
 * the view model run the search, rebinds the grid and redraws the pager. DgLoadRow then rewrites
 * each row's display text, button labels and colour as the row loads, caching each order's
 * original text in rawText so repeated loads start from clean values. Double-clicking a row opens
 * its detail window, and the material dialog narrows the search and reloads page 1.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.UserCtrl;
using PelroLor.ViewModels;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace PelroLor.Views
{
    public partial class OrderS : Window
    {
        private OrderSViewModel myvm;

        /// <summary>
        /// Holds the original type and status_name of each OrderInfo, keyed by object reference.
        /// DgLoadRow overwrites both fields, so without this cache every reload would stack
        /// prefixes such as "急-" or suffixes such as "-审核待问" onto text that was already rewritten.
        /// </summary>
        private readonly ConditionalWeakTable<OrderInfo, string[]> rawText = new ConditionalWeakTable<OrderInfo, string[]>();

        public string RetMsg = string.Empty;

        public OrderS()
        {
            this.RetMsg = "";
            myvm = new OrderSViewModel();
            this.DataContext = myvm;
            // Gives the view model a reference back to this window.
            myvm.myPage = this;
            InitializeComponent();
            // This handler is registered after InitializeComponent because GridPaging is only
            // created there.
            this.GridPaging.ReadData += new DP.DgRefDelegate(this.DgRefresh);
            this.DgRefresh(1);
        }

        //退出
        void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //刷新DataGrid
        public void DgRefresh(int PageCur)
        {
            // MultiSearch fills myvm.OrderSh for the page and returns the total row count that the
            // pager needs.
            int totalCount = this.myvm.MultiSearch(PageCur);
            // ItemsSource is cleared first so the grid rebuilds its rows even when OrderSh is the
            // same collection instance. This makes DgLoadRow run again for every row.
            this.dgDataSource.ItemsSource = null;
            this.dgDataSource.ItemsSource = this.myvm.OrderSh;
            // A PageCur of 0 keeps the view model's current page. For example, DgRefresh(0) with
            // myvm.PageCur = 3 shows page 3.
            this.GridPaging.ShowPages(totalCount, this.myvm.PageSize, PageCur == 0 ? this.myvm.PageCur : PageCur);
        }

        //详情
        public void ShowInfor(string OId,string IsReturn, string IsTestr)
        {
            string _OId;
            string _IsReturn;
            string _TestR;
            string _OrderWF;
            var _pAId = "1";
            _OId = OId;
            _IsReturn = IsReturn;
            _TestR = IsTestr;
            _OrderWF = "0";
            // Closes any open "OrderDetailPg" window first, so only one detail view is open at a
            // time.
            FunctionHelp.CloseOpen("OrderDetailPg");
            // This is null when the owner is not a Main window, and the null is passed on as is.
            var myowner = this.Owner as Main;
            FunctionHelp.showInfo2(FunctionHelp.showOrderDRT(_OId, _pAId, _OrderWF, myowner, _IsReturn, _TestR),myowner);
        }

        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests the click point and walks up the visual tree to the enclosing DataGridRow.
            // The row's foreground colour is stored as a string in the grid's Tag. Clicks on
            // headers or empty space find no row, and Tag is left unchanged.
            var item = e.GetPosition(this.dgDataSource);
            DependencyObject vis = this.dgDataSource.InputHitTest(item) as DependencyObject;
            while (vis != null)
            {
                if (vis is DataGridRow)
                {
                    Brush bg = ((DataGridRow)vis).Foreground;
                    this.dgDataSource.Tag = bg.ToString();
                    break;
                }
                vis = VisualTreeHelper.GetParent(vis);
            }
        }

        //加载行
        private void DgLoadRow(object sender, DataGridRowEventArgs e)
        {
            var row = e.Row;
            if (row == null)
            {
                return;
            }
            var item = (OrderInfo)row.Item;
            if (item == null)
            {
                return;
            }
            if (item.user != null && !string.IsNullOrWhiteSpace(item.user.nick_name))
            {
                // Replaces the user's company with the nickname whenever the nickname is not
                // blank. The change stays on the model.
                item.user.company = item.user.nick_name;
            }
            if (item.design != null && !string.IsNullOrWhiteSpace(item.design.nick_name))
            {
                var k = item.design.nick_name.Length;
                // Cuts the designer's nickname to at most 4 characters. A 6-character name keeps
                // its first 4 characters, and a 3-character name is kept whole, so running this
                // again changes nothing.
                item.design.nick_name = item.design.nick_name.Substring(0, k >4 ? 4 : k);
            }
            // Clears any colour left over from the row's earlier item, because only some of the
            // branches below set a colour.
            row.ClearValue(Control.ForegroundProperty);
            row.ToolTip = " 送件日期:" + item.send_time;
            string[] raw;
            // Restores the cached originals so that every load derives its text from the server
            // values.
            if (!rawText.TryGetValue(item, out raw))
            {
                raw = new[] { item.type, item.status_name };
                rawText.Add(item, raw);
            }
            item.type = raw[0];
            item.status_name = raw[1];
            // Composes the type label. For example, is_urgent "1", is_return "0" and type "1" give
            // "急-正做(全)" followed by the test name. Any is_return other than "0" gives "返工", and
            // any type other than "1" gives "(设)".
            item.type = (item.is_urgent == "1" ? "急-" : "") + (item.is_return == "0" ? "正做" : "返工") + (item.type == "1" ? "(全)" : "(设)") + FunctionHelp.GetTestName(item.is_test, item.is_testr, "-");

            // is_ask values 1, 2 and 3 each clear the audit button, offer the "取消待问" cancel label,
            // tag the status text and colour the row green.
            if (item.is_ask == "1")
            {
                item.audit_btn = "";
                item.cancel_btn = "取消待问";
                item.status_name += "-审核待问";
                row.Foreground = Brushes.Green;
            }
            if (item.is_ask == "2")
            {
                item.audit_btn = "";
                item.cancel_btn = "取消待问";
                item.status_name += "-设计待问";
                row.Foreground = Brushes.Green;
            }
            if (item.is_ask == "3")
            {
                item.audit_btn = "";
                item.cancel_btn = "取消待问";
                item.status_name += "-工厂待问";
                row.Foreground = Brushes.Green;
            }
            // Any status other than "2" is labelled in this block and the method returns. Only
            // status "2" reaches the review logic below.
            if (item.status != "2")
            {
                if (item.status == "1")//是否接单
                {
                    // Every status "1" row gets the "接单" label. The row is coloured purple only
                    // when its audit_id is the logged-in user's id.
                    if (!string.IsNullOrEmpty(item.audit_id) && item.audit_id == LoginInfo.CurrentUser.id)
                    {
                        item.audit_btn = "接单";
                        row.Foreground = Brushes.Purple;
                    }
                    else
                    {
                        item.audit_btn = "接单";
                    }
                }
                else
                {
                    if (item.status == "13")
                    {
                        item.cancel_btn = "取消暂停";
                    }
                    if (item.status == "-1")
                    {
                        item.cancel_btn = "取消删除";
                    }
                    // Rows with a pending-question cancel label keep an empty audit button.
                    if (item.cancel_btn != "取消待问")
                    {
                        item.audit_btn = "详情";
                    }                   
                }
                // Statuses 10 and 11 override the button with "处理". Their tooltip shows
                // return_design for 10 and return_factory for 11, in place of the send date.
                if (item.status == "10" || item.status == "11")
                {
                    item.audit_btn = "处理";
                    row.ToolTip = "原因:" + (item.status == "10"? item.return_design : item.return_factory);
                }
                return;
            }
           

            // For status "2", is_ask "0" marks the row for review in red.
            if (item.is_ask == "0")
            {
                item.audit_btn = "审核";
                row.Foreground = Brushes.Red;
            }
            // This check runs last, so an empty audit_id wins. A status "2" row with is_ask "0"
            // and no auditor ends up as "接单" in purple.
            if (string.IsNullOrEmpty(item.audit_id))
            {
                item.audit_btn = "接单";
                row.Foreground = Brushes.Purple;
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The value of FunctionHelp.leftM chooses which centring helper places the window.
            if (FunctionHelp.leftM > 80)
            {
                FunctionHelp.SetCenter2(this);
            }
            else
            { 
                FunctionHelp.SetCenter(this);
            }
        }

        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            // An empty search text resets the clinic filter to "0". The drop-down is then opened
            // and the clinic list reloaded for the typed text. The factory and designer handlers
            // below follow the same pattern.
            var txtV = (sender as ComboBox).Text.Trim();
            if (txtV == "")
            {
                myvm.ClinicId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(txtV);
        }

        private void FactoryKeyUp(object sender, KeyEventArgs e)
        {
            var txtV = (sender as ComboBox).Text.Trim();
            if (txtV == "")
            {
                myvm.FactoryId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetFactory(txtV);
        }

        private void DesKeyUp(object sender, KeyEventArgs e)
        {
            var txtV = (sender as ComboBox).Text.Trim();
            if (txtV == "")
            {
                myvm.DesId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetDesigner(txtV);
        }

        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = e.GetPosition(this.dgDataSource);
            DependencyObject vis = this.dgDataSource.InputHitTest(item) as DependencyObject;
            while (vis != null)
            {
                if (vis is DataGridRow)
                {
                    // The row's DataContext is the OrderInfo it displays.
                    var row = (OrderInfo)(vis as DataGridRow).DataContext;                //就是这里拿到窗体DataContext的对应实体对象
                    // Rows without an audit_id do not open a detail window.
                    if(row == null || string.IsNullOrEmpty(row.audit_id))
                    {
                        break;
                    }
                    ShowInfor(row.id,row.is_return,row.is_testr);
                    break;
                }
                vis = VisualTreeHelper.GetParent(vis);
            }
        }

        private void OnFiltXm(object sender, RoutedEventArgs e)
        {
            // The dialog receives the current id and name lists and returns the edited selection.
            var ss = new OrderSMaterial(myvm.xmV,myvm.xmT)
            {
                Owner = this
            };
            var result = ss.ShowDialog();
            ss.Close();
            // Only a result of exactly false stops here. Otherwise the selected ids become a
            // comma-joined PIds filter and the grid reloads from page 1.
            if (result == false) return;
            myvm.PIds = FunctionHelp.ArrToStr(ss.xmV, ",");
            myvm.xmV = ss.xmV;
            myvm.xmT = ss.xmT;
            this.DgRefresh(1);
        }
    }
}
