/*
 * Shows a paged list of users in a data grid backed by UserDLViewModel. The constructor creates
 * the view model, makes it the DataContext and gives it a reference back to this window. It then
 * subscribes DgRefresh to the pager's ReadData and loads page 1. DgRefresh pulls one page from the
 * view model, rebinds the grid and redraws the pager. The remaining handlers store the clicked
 * row's foreground brush in the grid's Tag, clear the search box, copy a chosen clinic name into
 * the view model and reset its edit flag.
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
    /// UserDL.xaml 的交互逻辑
    /// </summary>
    public partial class UserDL : Window
    {
        public string RetMsg = string.Empty;
        private UserDLViewModel myvm;
        public UserDL()
        {
            RetMsg = "";
            //用窗口打开
            myvm = new UserDLViewModel();
            // DataContext is set before InitializeComponent, so bindings created while the XAML
            // loads already resolve against this view model.
            this.DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();
            //分页委托
            GridPaging.ReadData += DgRefresh;

            // This first load must follow InitializeComponent, because DgRefresh uses dgDataSource
            // and GridPaging, which exist only after it.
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
            // GetUsers fills myvm.Users for the requested page and returns the total row count for
            // the pager; a pageCur of 0 makes the pager show myvm.PageCur instead.
            int total= myvm.GetUsers(pageCur);

            // Clearing ItemsSource first makes the grid rebind even when Users is the same
            // collection instance as before.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Users;

            //显示分页
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        public void initSels()
        {
            ucMultiSel.initSels(0);
        }

        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(dgDataSource);
            // Walks up the visual parents of the element under the mouse until it reaches a
            // DataGridRow; a click on a header or empty area finds none and leaves Tag unchanged.
            for (DependencyObject dep = dgDataSource.InputHitTest(pt) as DependencyObject; dep != null; dep = VisualTreeHelper.GetParent(dep))
            {
                if (dep is System.Windows.Controls.DataGridRow)
                {
                    var grid = dgDataSource as DataGrid;
                    // Tag receives the brush's string form, which for a SolidColorBrush is a color
                    // such as #FF000000.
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
        //诊所
        private void SetClinic(object sender, EventArgs e)
        {
            if (myvm == null) { return; }
            // The combo text is copied as the clinic name only when ClinicId is something other
            // than "0".
            if (myvm.ClinicId != "0")
            {
                myvm.ClinicName = (sender as ComboBox).Text.Trim();
            }
        }
        //取消
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This only sets IsEdit to the string "0"; no other view model state is reset here.
            myvm.IsEdit = "0";
        }
    }
}
