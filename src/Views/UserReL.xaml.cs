/*
 * Shows a paged user list whose content depends on a type code passed to UserReLViewModel. Its
 * rows can open a related window. The constructor keeps isDes, binds the view model, hooks the
 * pager's ReadData to DgRefresh and loads page 1. A clinic combo box queries the view model as the
 * user types, and its text is copied back as the clinic name. OnShow reads the view model's
 * MyType. For type 0 it opens UserSetRelV for the clicked user. For type 2 it opens ProductL or
 * ProductDL, chosen by the isDes flag.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.Views
{
    /// <summary>
    /// UserReL.xaml 的交互逻辑
    /// </summary>
    public partial class UserReL : Window
    {
        /// <summary>
        /// Chosen in OnShow: 0 opens ProductL, any other value opens ProductDL.
        /// </summary>
        private int IsDes;
        public string RetMsg = string.Empty;
        private UserReLViewModel myvm;
        public UserReL(int type,int isDes)
        {
            IsDes = isDes;  
            RetMsg = "";
            //用窗口打开
            myvm = new UserReLViewModel(type);
            this.DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();
            //分页委托
            GridPaging.ReadData += DgRefresh;

            DgRefresh(1);
        }
        //退出
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close(); //关闭窗口
        }
        //数据刷新
        public void DgRefresh(int pageCur)
        {
            // GetUsers fills myvm.Users and returns the total count for the pager; pageCur 0 keeps
            // myvm.PageCur on the pager.
            int total= myvm.GetUsers(pageCur);

            // Nulling ItemsSource forces the grid to rebind even when Users is the same instance.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Users;

            //显示分页
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(dgDataSource);
            // Walks up from the hit element to its DataGridRow and puts that row's Foreground
            // brush string into the grid's Tag; a click outside a row leaves Tag as it was.
            for (DependencyObject dep = dgDataSource.InputHitTest(pt) as DependencyObject; dep != null; dep = VisualTreeHelper.GetParent(dep))
            {
                if (dep is System.Windows.Controls.DataGridRow)
                {
                    var grid = dgDataSource as DataGrid;
                    Brush RowBackground = ((System.Windows.Controls.DataGridRow)dep).Foreground;
                    grid.Tag = RowBackground.ToString();
                    return;
                }
            }
        }
        //页面加载后
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            // On every key release the drop-down is opened and clinics matching the trimmed text
            // are requested, with "0" as the second argument.
            string val = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(val,"0");
        }
        //诊所
        private void SetClinic(object sender, EventArgs e)
        {
            if (myvm == null) { return; }
            // The name is copied only when ClinicId is not "0".
            if (myvm.ClinicId != "0")
            {
                myvm.ClinicName = (sender as ComboBox).Text.Trim();
            }
        }
        private void OnShow(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the grid row's UserInfo; CloseOpen is called
            // with a page name before each new window is shown.
            UserInfo rec = (sender as Button).DataContext as UserInfo;
            if (myvm.MyType == 0)
            {
                FunctionHelp.CloseOpen("UserSetRelVPg");
                FunctionHelp.showInfo2(new UserSetRelV(rec.id, rec.company), this);
            }
            if (myvm.MyType == 2)
            {
                FunctionHelp.CloseOpen("ProductLPg");
                object blank;
                if (IsDes == 0)
                {
                    // Without a row record, the product window opens with id "0" and a fixed
                    // platform name.
                    if (rec == null)
                    {
                        blank = new ProductL("0","示例平台");
                    }
                    else
                    {
                        blank = new ProductL(rec.id, rec.company);
                    }
                }
                else {
                    if (rec == null)
                    {
                        blank = new ProductDL("0", "示例平台");
                    }
                    else
                    {
                        blank = new ProductDL(rec.id, rec.company);
                    }
                }
                FunctionHelp.showInfo2(blank, this);
            }
        }
    }
}
