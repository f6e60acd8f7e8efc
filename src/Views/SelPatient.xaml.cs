/*
 * Shows a paged order list as a picker and returns the picked order ids through RetMsg with
 * DialogResult true. The pager's ReadData event drives DgRefresh, which rebinds the grid to the
 * view model's orderInfo. As each row loads, DgLoadRow colors it and rewrites some display fields
 * on the bound OrderInfo. Checkbox and bulk-select handlers keep mySelVal and the comma-joined
 * SelCheck in step, and Ok_Click hands SelCheck back.
 */
using PelroLor.Models;
using PelroLor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.UserCtrl;
using PelroLor.Utils;


namespace PelroLor.Views {
    public partial class SelPatient {

        SelPatientViewModel myvm = null;
        public string RetMsg = string.Empty;  //返回值

        public SelPatient() {
            RetMsg = "";
            myvm = new SelPatientViewModel();
            DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }
        /// <summary>
        /// DialogResult null tells the caller nothing was chosen.
        /// </summary>
        private void OnExit(object sender, RoutedEventArgs e) { DialogResult = null; Close(); }//关闭窗口
        #region 加载数据
        /// <summary>
        /// 加载一次数据
        /// </summary>
        public void DgRefresh(int pageCur) {
            //1.取数据
            int ret = myvm.GetOrder(pageCur);
            // Clearing ItemsSource first forces a rebind even when orderInfo is the same
            // collection object.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.orderInfo;//呈现数据
            GridPaging.ShowPages(ret, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);//show
        }
        #endregion
        // 设置颜色
        private void DgLoadRow(object sender, DataGridRowEventArgs e) {
            DataGridRow row = e.Row;

            OrderInfo devTemp = (OrderInfo)row.Item;
            if (devTemp == null) {
                return;
            }

            #region
            // is_ask values "1", "2" and "3" give green text and "0" red; any other value leaves
            // the default color.
            if (devTemp.is_ask == "1") {
                row.Foreground = System.Windows.Media.Brushes.Green;
            }
            if (devTemp.is_ask == "2") {
                row.Foreground = System.Windows.Media.Brushes.Green;
            }
            if (devTemp.is_ask == "3") {
                row.Foreground = System.Windows.Media.Brushes.Green;
            }
            if (devTemp.is_ask == "0") {
                row.Foreground = System.Windows.Media.Brushes.Red;
            }

            // Overwrites company on the bound item with the nick name whenever one is set, so the
            // grid shows that name instead.
            if (devTemp.user != null && !string.IsNullOrWhiteSpace(devTemp.user.nick_name)) {
                devTemp.user.company = devTemp.user.nick_name;
            }
            if (devTemp.design != null && !string.IsNullOrWhiteSpace(devTemp.design.nick_name)) {
                int t = devTemp.design.nick_name.Length;
                // Cuts the designer nick name to at most 4 characters; a 6-character name keeps
                // its first 4. Because it changes the item itself, reloading the row cuts nothing
                // more.
                devTemp.design.nick_name = devTemp.design.nick_name.Substring(0, t>4? 4: t);
            }
            row.ToolTip = " 送件日期:" + devTemp.send_time;
            // Builds the type label from three flags; for example is_urgent "1", is_return "0" and
            // type "1" give "急-正做(全)". Any is_return other than "0" reads "返工", and any type other
            // than "1" reads "(设)".
            devTemp.pro_types = (devTemp.is_urgent == "1" ? "急-" : "") + (string.Equals(devTemp.is_return, "0") ? "正做" : "返工") + (string.Equals(devTemp.type, "1") ? "(全)" : "(设)");
            #endregion

        }
        #region 清空
        private void ClearTxt(object sender, System.Windows.RoutedEventArgs e) { txtSearch.Text = ""; }
        #endregion


        #region 选择整理
        private void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if ((System.Windows.Controls.ComboBoxItem)(cbx.SelectedItem) == null) {
                return;
            }
            string cb = ((ComboBoxItem)(cbx.SelectedItem)).Content.ToString();
            // Applies the chosen bulk action to each order on the current page, then rebuilds
            // SelCheck.
            foreach (OrderInfo item in dgDataSource.Items) {
                if (cb == "全选") {
                    FunctionHelp.AddAList(1, item.id, myvm.mySelVal);
                } else if (cb == "反选") {
                    FunctionHelp.AddAList(2, item.id, myvm.mySelVal);
                } else if (cb == "不选") {
                    FunctionHelp.AddAList(0, item.id, myvm.mySelVal);
                }
            }
            myvm.SelCheck = FunctionHelp.ArrToStr(myvm.mySelVal, ",");
            // Resets the combo so the same entry can be chosen again; the resulting empty
            // selection is skipped by the null check.
            cbx.SelectedIndex = -1;
        }
        #endregion

        #region 选择
        private void Ok_Click(object sender, RoutedEventArgs e) {
            if (myvm.SelCheck == "") {
                FunctionHelp.ShowMsgBox("请先选择！", 2);
                return;
            }
            RetMsg = myvm.SelCheck;
            DialogResult = true;
            Close();
        }
        #endregion

        private void Chk_Checked(object sender, RoutedEventArgs e) {

            CheckBox cb = (CheckBox)sender;
            // With the bulk-select box collapsed, earlier ids are cleared so only the checkbox
            // just changed remains in the list.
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

        #region 当前行字体颜色
        private void GetForColor(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            //1.取出当前行对象
            Point p = e.GetPosition(dgDataSource);
            // Finds the DataGridRow under the mouse by walking up the visual tree and stores its
            // foreground brush as text in the grid's Tag.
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
        private void OnLoad(object sender, RoutedEventArgs e) {
            FunctionHelp.SetCenter(this);

        }
    }
}
