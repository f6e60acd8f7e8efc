/*
 * Designer list window. DesignViewModel loads one page of rows, and the GridPaging control both
 * shows the page links and requests other pages through its ReadData event. DgRefresh joins the
 * two: it loads a page, then passes the total, the page size and the current page back to the
 * pager. Clicking the grid records the clicked row's foreground colour in the grid's Tag.
 */
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelroLor.Views
{
    public partial class Design : Window
    {
        private DesignViewModel myvm;

        public string RetMsg = string.Empty;

        public Design()
        {
            RetMsg = "";
            myvm = new DesignViewModel();
            DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            // 在合理的地方绑定分页（涉及两个函数调用，两个用户控件自己不能相互知道对方）
            GridPaging.ReadData += DgRefresh;
            // The first page is loaded after the handler is attached, so the window opens already
            // filled.
            DgRefresh(1);
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void DgRefresh(int pageCur)
        {
            int tot = myvm.GetDesigner(pageCur);
            // A pageCur of 0 makes the pager show myvm.PageCur instead, while GetDesigner still
            // receives the 0.
            GridPaging.ShowPages(tot, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }

        private void GetForColor(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point currentPoint = e.GetPosition(dgDataSource);
            // Hit-tests at the click point and walks up the visual tree to the enclosing
            // DataGridRow. A click outside any row leaves Tag unchanged.
            DependencyObject dp = dgDataSource.InputHitTest(currentPoint) as DependencyObject;
            while (dp != null)
            {
                if (dp is DataGridRow)
                {
                    Brush bc = (dp as DataGridRow).Foreground;
                    // The brush is stored in string form, for example "#FF000000" for opaque
                    // black.
                    dgDataSource.Tag = bc.ToString();
                    break;
                }
                dp = VisualTreeHelper.GetParent(dp);
            }
        }

        private void OnChange(object sender, RoutedEventArgs e)
        {
            // Restarts from page 1, because a page number from the previous result may not exist
            // in the new one.
            DgRefresh(1);
        }
    }
}
