/*
 * Shows a paged list of users for picking operators and passes the picked ids to the parent
 * window. The constructor hooks the pager's ReadData event to DgRefresh and loads page 1. Checkbox
 * and bulk-select handlers keep the view model's mySelVal list and its comma-joined SelCheck
 * string in step, and GoSeled sends that string to an OperatorL parent.
 */
using PelroLor.ViewModels;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelroLor.UserCtrl;
using PelroLor.Utils;

namespace PelroLor.Views {
    public partial class SelOperator {
        UserLViewModel myvm = null;
        Window WinP;  //父窗口
        public string RetMsg = string.Empty;  //返回值
        public SelOperator(Window winP) {
            RetMsg = ""; WinP = winP;
            myvm = new UserLViewModel();
            DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }
        private void OnExit(object sender, RoutedEventArgs e) { Close(); }//关闭窗口
        #region 加载数据
        /// <summary>
        /// 加载一次数据
        /// </summary>
        public void DgRefresh(int pageCur) {
            //1.取数据
            int ret = myvm.GetUser(pageCur);
            // Clearing ItemsSource first makes the grid rebind even when UserS is the same
            // collection object.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.UserS;//呈现数据
            // A page number of 0 keeps the view model's current page on the pager.
            GridPaging.ShowPages(ret, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);//show
        }
        #endregion
        #region 清空
        private void ClearTxt(object sender, System.Windows.RoutedEventArgs e) { txtSearch.Text = ""; }
        #endregion

        #region 当前行字体颜色
        private void GetForColor(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            //1.取出当前行对象
            Point p = e.GetPosition(dgDataSource);
            // Walks up the visual tree from the clicked element to its DataGridRow and stores that
            // row's foreground brush as text in the grid's Tag.
            object obj = dgDataSource.InputHitTest(p) as DependencyObject;
            while (obj != null) {
                if (obj is DataGridRow) {
                    Brush brush = ((DataGridRow)obj).Foreground;
                    dgDataSource.Tag = brush.ToString();
                    return;
                }
                obj = VisualTreeHelper.GetParent((System.Windows.DependencyObject)obj);
            }
        }
        #endregion
        #region 选择
        private void GoSeled(object sender, System.Windows.RoutedEventArgs e) {
            if (myvm.SelCheck == "") {
                FunctionHelp.ShowMsgBox("请先选择！", 2);
                return;
            }
            RetMsg = myvm.SelCheck;
            // The result goes straight to an OperatorL parent with mode 1; any other parent gets
            // it only through RetMsg.
            if (WinP is OperatorL) {
                (WinP as OperatorL).DealSels(RetMsg, 1);
            }
            Close();
        }
        #endregion

        #region 选择整理
        private void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if ((System.Windows.Controls.ComboBoxItem)(cbx.SelectedItem) == null) {
                return;
            }
            string cb = ((ComboBoxItem)(cbx.SelectedItem)).Content.ToString();
            // Applies the chosen bulk action to every row shown on the current page, then rebuilds
            // SelCheck from the list.
            foreach (Models.UserInfo item in dgDataSource.Items) {
                if (cb == "全选") {
                    FunctionHelp.AddAList(1, item.id, myvm.mySelVal);
                } else if (cb == "反选") {
                    FunctionHelp.AddAList(2, item.id, myvm.mySelVal);
                } else if (cb == "不选") {
                    FunctionHelp.AddAList(0, item.id, myvm.mySelVal);
                }
            }
            myvm.SelCheck = FunctionHelp.ArrToStr(myvm.mySelVal, ",");
            // Resetting the selection lets the same entry be chosen again; the reset raises this
            // event with no selected item, which the null check above ignores.
            cbx.SelectedIndex = -1;
        }
        #endregion

        private void Chk_Checked(object sender, RoutedEventArgs e) {

            CheckBox cb = (CheckBox)sender;
            // While the bulk-select box is collapsed, earlier ids are dropped first, so the list
            // only reflects the checkbox just changed.
            if (cbx.Visibility == System.Windows.Visibility.Collapsed && myvm.mySelVal.Count > 0) {
                myvm.mySelVal.Clear();
            }
            if (cb.IsChecked == true) {
                FunctionHelp.AddAList(1, cb.Tag.ToString(), myvm.mySelVal);
            } else {
                FunctionHelp.AddAList(0, cb.Tag.ToString(), myvm.mySelVal);
            }


            myvm.SelCheck = FunctionHelp.ArrToStr(myvm.mySelVal, ",");

        }
    }
}
