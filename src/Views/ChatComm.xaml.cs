/*
 * Shows one page at a time of view-model records in a data grid, with a paging control and add or
 * cancel actions. The constructor sets the view model as DataContext, gives it a back-reference to
 * this window, builds the UI, hooks the paging control's ReadData to DgRefresh, and loads page 1.
 * DgRefresh asks the view model for a page and rebinds the grid. Add and Cancel only switch the
 * view model's IsEdit flag between "1" and "0".
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Utils;
using PelroLor.UserCtrl;
using PelroLor.ViewModels;

using Button = System.Windows.Controls.Button;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using Brush = System.Windows.Media.Brush;
using DataGridRow = System.Windows.Controls.DataGridRow;

using DataGrid = System.Windows.Controls.DataGrid;



namespace PelroLor.Views
{
    /// <summary>
    /// ChatComm.xaml 的交互逻辑
    /// </summary>
    public partial class ChatComm
    {
        private ChatCommViewModel myvm;
        public string RetMsg = string.Empty;

        public ChatComm()
        {
            RetMsg = "";
            myvm = new ChatCommViewModel();
            this.DataContext = myvm;
            myvm.myPage = this;
            this.InitializeComponent();

            // The handler is attached before the first load, so later page changes in the paging
            // control all go through DgRefresh.
            GridPaging.ReadData += DgRefresh;

            this.DgRefresh(1);
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        public void DgRefresh(int pageCur)
        {
            var tCount = myvm.GetComm(pageCur);
            // Clearing ItemsSource first makes the grid rebind even when myvm.Comm is the same
            // collection object as before.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Comm;
            // A pageCur of 0 means "keep the view model's current page". For example, DgRefresh(0)
            // shows myvm.PageCur again, while DgRefresh(3) shows page 3.
            GridPaging.ShowPages(tCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        #region 获得选中行的背景色

        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point aPoint = e.GetPosition(dgDataSource);
            //利用命中测试获得坐标点的下组件    
            //测试结果与坐标有关，如果找不到原因就说明坐标点的下面没有DataGridRow类型的组件。       
            DependencyObject dep = dgDataSource.InputHitTest(aPoint) as DependencyObject;
            // Walks up the visual tree from the clicked element to its DataGridRow; if no row is
            // found, Tag keeps its old value.
            while (dep != null)
            {
                if (dep is DataGridRow)
                {
                    DataGridRow row = (DataGridRow)dep;
                    Brush bru = row.Foreground;

                    dgDataSource.Tag = bru.ToString();
                    return;
                }
                else
                {
                    dep = VisualTreeHelper.GetParent(dep);
                    continue;
                }
            }
        }

        #endregion

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);

        }

        #region 添加页面

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }

        private void OnAdd(object sender, RoutedEventArgs e)
        {
            myvm.Mypro = null;
            myvm.InitMypro();
            // The record is cleared and re-initialised before IsEdit becomes "1".
            myvm.IsEdit = "1";
        }

        #endregion
    }
}
