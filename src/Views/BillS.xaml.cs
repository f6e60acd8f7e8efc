/*
 * Shows a paged list of bills, and the constructor's type argument picks the view model mode and
 * the window title. The constructor sets the view model as DataContext before it builds the XAML,
 * subscribes DgRefresh to the pager and loads page 1. Each refresh rebinds the grid to BillSh and
 * updates the pager. Clinic, factory, operations-staff and designer boxes filter their dropdowns
 * through the view model. Double-clicking a row that has an audit_id opens the order detail
 * window.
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
    /// 账单界面
    /// </summary>
    public partial class BillS : Window
    {
        private BillSViewModel myvm;
        public string RetMsg = string.Empty;

        public BillS(int _type)
        {
            RetMsg = "";
            // The same _type goes to the view model, so the data query and the title below follow
            // the same type.
            myvm = new BillSViewModel(_type);
            DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();
            GridPaging.ReadData += DgRefresh;

            // Page 1 is loaded before the title is set, so the title is not yet shown during the
            // first query.
            DgRefresh(1);

            string titile = "";
            // Types 0, 1, 2 and 4 pick the clinic, designer, factory and operations titles;
            // BillS(2) shows the factory-bill title, and any other value, such as 3, leaves the
            // title empty.
            switch (_type)
            {
                case 0:
                    titile = "门诊账单";
                    break;
                case 1:
                    titile = "设计师账单";
                    break;
                case 2:
                    titile = "加工厂账单";
                    break;
                case 4:
                    titile = "运营账单";
                    break;
            }
            myTitle.Content = titile;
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
            // The grid is cleared before BillSh is assigned, which forces the rows to rebind even
            // when the collection object is the same.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.BillSh;
            GridPaging.ShowPages(totalPageCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        public void ShowInfor(string OId, string IsReturn, string IsTestr)
        {
            // Closes the "OrderDetailPg" window before opening the detail for the order that was
            // clicked.
            FunctionHelp.CloseOpen("OrderDetailPg");
            string flag = "1"; // 按订单角度查询
            // If the owner is not a Main window, main is null and is passed on as null.
            Main main = Owner as Main;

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
            if (vKey == "")
                myvm.ClinicId = "0";

            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(vKey);
        }
        /// <summary>
        /// 工厂检索
        /// </summary>
        private void FactoryKeyUp(object sender, KeyEventArgs e)
        {
            string vKey = (sender as ComboBox).Text.Trim();
            // An empty box sets FactoryId back to "0" before the factory list is reloaded.
            if (vKey == "")
                myvm.FactoryId = "0";

            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetFactory(vKey);
        }

        /// <summary>
        /// 运营人员检索
        /// </summary>
        private void YyKeyUp(object sender, KeyEventArgs e)
        {
            (sender as ComboBox).IsDropDownOpen = true;
            // Unlike the other search boxes, an empty box here resets no id; it only asks GetYyRy
            // for the list matching the empty key.
            myvm.GetYyRy((sender as ComboBox).Text.Trim());
        }

        /// <summary>
        /// 设计师检索
        /// </summary>
        private void DesKeyUp(object sender, KeyEventArgs e)
        {
            string vKey = (sender as ComboBox).Text.Trim();
            // An empty box sets DesId back to "0".
            if (vKey == "")
                myvm.DesId = "0";

            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetDesigner(vKey);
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

        /// <summary>
        /// 下拉关闭后重新取得运营人员
        /// </summary>
        private void initYyRy(object sender, EventArgs e)
        {
            // Calling GetYyRy with an empty key fetches the operations-staff list with no text
            // filter.
            myvm.GetYyRy("");
        }
    }
}
