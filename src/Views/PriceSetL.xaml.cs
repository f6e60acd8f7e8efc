/*
 * Shows a paged product price grid bound to a PriceSetLViewModel, centred on screen. The paging
 * control calls back into DgRefresh, which asks the view model for one page and rebinds the grid.
 * Typing in the factory box queries matching factories, and each row's button opens a ProductCL
 * window for that product and the chosen factory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Models;

namespace PelroLor.Views
{
    public partial class PriceSetL : Window
    {
        public string RetMsg = string.Empty;
        int IsDes = 0;
        PriceSetLViewModel myvm;

        public PriceSetL()
        {
            IsDes = 1;
            RetMsg = "";

            myvm = new PriceSetLViewModel();
            DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();

            // 传入代理
            this.GridPaging.ReadData += new DP.DgRefDelegate(DgRefresh);
            // Must follow InitializeComponent, since it uses dgDataSource and GridPaging.
            DgRefresh(1);  // 绑定后，这里才能显示第一页数据
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void DgRefresh(int pageCur)
        {
            // GetProducts fills myvm.Products for the page and returns the total row count that
            // the pager needs.
            int totCnt = myvm.GetProducts(pageCur);
            // Setting ItemsSource to null first forces the grid to rebind even when Products is
            // the same collection object.
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Products;
            // A pageCur of 0 means show the view model's own current page; e.g. DgRefresh(0) with
            // PageCur 3 marks page 3.
            this.GridPaging.ShowPages(totCnt, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        // 点击时
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // Walks up from the clicked element to its DataGridRow and stores that row's
            // Foreground brush, as text, in the grid's Tag; clicks outside any row leave Tag
            // unchanged.
            Point pos = e.GetPosition(dgDataSource);
            DependencyObject dep = dgDataSource.InputHitTest(pos) as DependencyObject;
            while (dep != null)
            {
                if (dep is DataGridRow)
                {
                    DataGridRow line = dep as DataGridRow;
                    Brush backC = line.Foreground;
                    dgDataSource.Tag = backC.ToString();
                    break;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void FactoryKeyUp(object sender, KeyEventArgs e)
        {
            var text = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetFactory(text);
        }

        private void SetFactory(object sender, System.EventArgs e)
        {
            // Only copies the typed text into FactoryName when a factory id other than "0" is
            // selected.
            if (myvm == null) { return; }
            if (myvm.FactoryId != "0")
            {
                myvm.FactoryName = (sender as ComboBox).Text.Trim();
            }
        }

        // 点击展开clinic
        private void OnShowClinic(object sender, RoutedEventArgs e)
        {
            // Closes any open "ProductCLPg" window first, then opens ProductCL for the row's
            // Product and the current FactoryId.
            FunctionHelp.CloseOpen("ProductCLPg");
            FunctionHelp.showInfo2(new ProductCL((sender as Button).DataContext as Product, myvm.FactoryId), this);
        }
    }
}
