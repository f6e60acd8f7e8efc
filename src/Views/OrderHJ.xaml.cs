/*
 * Window that shows a paged grid of order records taken from its view model. The constructor wires
 * the pager's ReadData event to DgRefresh and loads page 1; each refresh asks the view model for
 * that page and rebinds the grid. Both mouse handlers start at the element under the pointer and
 * climb the visual tree to the enclosing DataGridRow. One stores that row's foreground brush in
 * the grid's Tag. The other opens details for a double-clicked row that has an audit id.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Models;
using System.Windows.Interop;
using ImTools;
using static System.Net.WebRequestMethods;
using PelroLor.UserCtrl;

namespace PelroLor.Views
{
    public partial class OrderHJ : Window
    {
        public string RetMsg = string.Empty;
        OrderHJViewModel myvm;

        public OrderHJ()
        {
            RetMsg = "";
            myvm = new OrderHJViewModel();
            // The DataContext and myPage back-reference are set before InitializeComponent, so
            // bindings created by the XAML resolve against this view model as soon as they exist.
            this.DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            // The pager calls back with the page number the user picked.
            this.GridPaging.ReadData += new DP.DgRefDelegate(DgRefresh);
            DgRefresh(1);
            string titleName = "恒久数据查询";
            myTitle.Content = titleName;
        }

        void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void DgRefresh(int pageCur)
        {
            int allNum = myvm.MultiSearch(pageCur);

            // Clearing ItemsSource first forces the grid to rebind even when OrderHJh is the same
            // collection instance as before.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.OrderHJh;

            // A pageCur of 0 means keep the current page, so DgRefresh(0) with PageCur 3 redraws
            // the pager at page 3 of allNum rows, PageSize per page.
            GridPaging.ShowPages(allNum, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        public void ShowInfor(string OId, string IsReturn)
        {
            FunctionHelp.CloseOpen("OrderDetailPg");
        }

        void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dgDataSource);
            // The hit test returns the innermost element, such as a cell's text, so the loop
            // climbs parents until it reaches a row or the top of the tree.
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    System.Windows.Media.Brush mk = ((DataGridRow)obj).Foreground;
                    dgDataSource.Tag = mk.ToString();
                    break;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void FactoryKeyUp(object sender, KeyEventArgs e)
        {
            string _P1 = (sender as ComboBox).Text.Trim();
            if (_P1 == "")
            {
                myvm.FactoryId = "0";
            }
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetFactory(_P1);
        }

        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    OrderInfo sm = ((DataGridRow)obj).DataContext as OrderInfo;
                    // Rows whose item is not an OrderInfo or has no audit_id are ignored, and the
                    // loop stops without opening anything.
                    if (sm == null || string.IsNullOrEmpty(sm.audit_id))
                    {
                        break;
                    }
                    else
                    {
                        ShowInfor(sm.id, sm.is_return);
                        return;
                    }
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }
    }
}
