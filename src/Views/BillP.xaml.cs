/*
 * Shows a paged list of penalty records in a window. The constructor makes a view model the
 * binding source and gives it a reference back to the window. It then subscribes DgRefresh to the
 * pager's ReadData event, so each page click reloads the grid. Loading the window centres it and
 * asks for page 0. Double-clicking a row opens a detail window for that record, and typing in the
 * designer box refreshes the designer dropdown.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;


namespace PelroLor.Views
{
    /// <summary>
    /// 账单流水界面
    /// </summary>
    public partial class BillP : Window
    {
        /// <summary>
        /// Holds the rows, paging values and designer filter; it also keeps a reference back to
        /// this window through myPage.
        /// </summary>
        private BillPViewModel myvm; 
        public string RetMsg = string.Empty;

        public BillP()
        {
            InitializeComponent();
            RetMsg = "";
            myvm = new BillPViewModel();
            DataContext = myvm;
            myvm.myPage = this;
            // From here on, a page chosen in the pager calls DgRefresh with that page number.
            GridPaging.ReadData += DgRefresh;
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
            // GetPunish loads the requested page and returns the total page count that the pager
            // needs.
            int totalPageCount = myvm.GetPunish(pageCur, 0);

            // A pageCur of 0 means no page was picked, so the view model's own PageCur is shown as
            // current: OnLoad's DgRefresh(0) highlights myvm.PageCur, while DgRefresh(3)
            // highlights 3.
            GridPaging.ShowPages(totalPageCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }


        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            //---用hittest判断鼠标下面的项
            Point pt = e.GetPosition(dgDataSource);
            // Walks up the visual tree from the element under the cursor until it reaches a
            // DataGridRow; a click on a header or an empty area reaches null and does nothing.
            DependencyObject dep = (DependencyObject)dgDataSource.InputHitTest(pt);
            while (dep != null)
            {
                if (dep is DataGridRow)  // 如果鼠标下面是DataGridRow所定义项，就进入if块
                {
                    // The row's DataContext must be a Punish, because any other type makes this
                    // cast throw.
                    Models.Punish rowView = (Models.Punish)((DataGridRow)dep).DataContext;
                    if (rowView != null)
                    {
                        // Closes the "PunishDPg" window first, then opens a detail window for this
                        // row's oid and id.
                        FunctionHelp.CloseOpen("PunishDPg");
                        FunctionHelp.showInfo2(new PunishD(rowView.oid, rowView.id), this);
                    }

                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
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
                    // The foreground brush's text is left in the grid's Tag; a click outside any
                    // row leaves Tag unchanged.
                    dgDataSource.Tag = backcolor.ToString();
                    return;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }


        private async void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
            // The first load runs after the window is centred.
            DgRefresh(0);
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
            // The dropdown is opened first so the list that GetDesigner fetches for the typed key
            // is shown at once.
            myvm.GetDesigner(vKey);
        }
    }
}
