/*
 * Shows a paged user list in a data grid backed by UserLViewModel and lets the user add a new
 * user. The constructor binds the view model, hooks DgRefresh to the pager's ReadData and loads
 * page 1. DgRefresh fetches a page through GetUser, rebinds the grid to UserS and redraws the
 * pager. GoAdd collects a new user in a dialog, saves it through the view model and then refreshes
 * the list.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Net.WebRequestMethods;

namespace PelroLor.Views
{
    /// <summary>
    /// UserL.xaml 的交互逻辑
    /// </summary>
    public partial class UserL : Window
    {
        public string RetMsg = string.Empty;
        private UserLViewModel myvm;
        public UserL()
        {
            RetMsg = "";
            //用窗口打开
            myvm = new UserLViewModel();
            this.DataContext = myvm;
            myvm.myPage = this;

            // The view model is already the DataContext here, so XAML bindings find it while
            // loading.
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
            // GetUser fills myvm.UserS and returns the total count; pageCur 0 means the pager
            // keeps myvm.PageCur.
            int total= myvm.GetUser(pageCur);

            // Nulling ItemsSource forces a rebind even if UserS is the same collection object.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.UserS;

            //显示分页
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(dgDataSource);
            // Climbs the visual tree from the hit element to its enclosing DataGridRow and records
            // that row's Foreground brush string in the grid's Tag; clicks outside any row change
            // nothing.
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
        private void GoAdd(object sender, RoutedEventArgs e)
        {
            // An empty OperatorM is filled by the dialog that showInfo opens. Name, UserName and
            // Password are saved only when showInfo returns true. DgRefresh(0) then reloads while
            // the pager stays on the view model's current page.
            OperatorM blank = new ();
            if (FunctionHelp.showInfo(blank, this,this) == true)
            {
                myvm.SaveUser(blank.Name,blank.UserName, blank.Password);
                DgRefresh(0);
            }
        }
        //页面加载后
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

    }
}
