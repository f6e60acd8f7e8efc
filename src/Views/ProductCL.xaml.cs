/*
 * Shows one product's per-clinic entries in a window bound to a ProductCLViewModel built from the
 * product and a factory id. The buttons only set view-model fields: GoAdd and GoDirect fill the
 * edit form with the product's own prices and then set IsEdit to "1", and Cancel_Click sets it
 * back to "0". The clinic combo box passes its typed text to GetClinic as a search key and copies
 * the chosen text into ClinicName. GetForColor records the foreground of the clicked grid row in
 * the grid's Tag.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Input;

using System;
using Microsoft.Win32;


using DataTable = System.Data.DataTable;

using ZXing;
using System.Drawing;
using ZXing.QrCode;
using System.Security.Policy;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelroLor.Views
{
    public partial class ProductCL : System.Windows.Window
    {
        private ProductCLViewModel myvm;
        public string RetMsg = string.Empty;
        public ProductCL(Product _product, string _FactoryId)
        {
            this.RetMsg = "";
            // The view model is created and set as DataContext before InitializeComponent, so the
            // XAML bindings resolve against it as soon as they are built.
            this.myvm = new ProductCLViewModel(_product, _FactoryId);
            this.DataContext = this.myvm;
            this.myvm.myPage = this;
            this.InitializeComponent();
            lblPName.Text = _product.title;
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Hit-tests the click point, then climbs the visual tree until it reaches a DataGridRow. A
        /// click outside any row ends the loop with Tag unchanged.
        /// </summary>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // 获取鼠标当前点击的位置
            System.Windows.Point point = e.GetPosition(dgDataSource);
            // 通过命中测试获取相应测试的结果
            DependencyObject obj = dgDataSource.InputHitTest(point) as DependencyObject;

            while (obj != null)
            {
                // 判断测试结果是否为DataGridRow(行的类型)  
                if (obj is System.Windows.Controls.DataGridRow)
                {
                    // 如果是行，就获取选中行的Foreground的属性
                    System.Windows.Media.Brush tagBrush = ((System.Windows.Controls.DataGridRow)obj).Foreground;
                    // Tag holds the brush as text; a solid brush gives its colour string, for
                    // example #FF000000 for black.
                    this.dgDataSource.Tag = tagBrush.ToString();
                    break;
                }

                // 通过可视化树获取指定对象的上一级对象
                obj = VisualTreeHelper.GetParent(obj);
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void GoUser(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("UserLPg");
            FunctionHelp.showInfo2(new UserL(), this);
        }

        private void GoAdd(object sender, RoutedEventArgs e)
        {
            // The clinic list is loaded with an empty search key the first time the form opens;
            // later openings reuse the loaded list.
            if (myvm.Clinics == null)
            {
                myvm.GetClinic("");
            }
            // ProId "0" marks the form as a new entry; GoDirect uses "-1" instead.
            myvm.ProId = "0";
            myvm.CreatePrice = myvm.MyProduct.create_price;
            myvm.SalePrice = myvm.MyProduct.sale_price;
            // IsEdit is set last, after the fields the form shows have been filled.
            myvm.IsEdit = "1";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }

        /// <summary>
        /// Each key release reads the trimmed combo text, opens the dropdown and passes that text
        /// to GetClinic as the search key.
        /// </summary>
        private void ClinicKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string searchkey = (sender as System.Windows.Controls.ComboBox).Text.Trim();
            (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(searchkey);
        }

        private void SetClinic(object sender, EventArgs e)
        {
            // Returns early while the view model is still null.
            if (myvm == null)
            {
                return;
            }
            // The combo text is copied into ClinicName only when Clinic_Id is not "0"; with "0"
            // the previous name stays.
            if (myvm.Clinic_Id != "0")
            {
                myvm.ClinicName = (sender as System.Windows.Controls.ComboBox).Text.Trim();
            }
        }

        private void GoDirect(object sender, RoutedEventArgs e)
        {
            // Sets up the form as GoAdd does, but with ProId "-1" and without loading the clinic
            // list first.
            myvm.ProId = "-1";
            myvm.CreatePrice = myvm.MyProduct.create_price;
            myvm.SalePrice = myvm.MyProduct.sale_price;
            myvm.IsEdit = "1";
        }
    }
}
