/*
 * Lists a factory's products by category in a window bound to a ProductLViewModel built from the
 * factory id. On load the category tree control is filled from CateGoryS and its SaveData event is
 * wired to SaveDataEvent. That handler stores the chosen category in the view model and reloads
 * the products. GoAdd opens the edit form only after a category has been chosen, and each row's
 * clinic button opens a ProductCL window for that row's product.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.Views
{
    public partial class ProductDL : System.Windows.Window
    {
        private ProductLViewModel myvm;
        public string RetMsg = string.Empty;
        public ProductDL(string _fId, string _fName)
        {
            this.RetMsg = "";
            this.myvm = new ProductLViewModel(_fId);
            // DataContext is set before InitializeComponent, so the bindings see the view model as
            // soon as the XAML builds them.
            this.DataContext = this.myvm;
            this.myvm.myPage = this;
            this.InitializeComponent();
            txtTitle.Text = _fName;
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Walks up from the clicked element to its DataGridRow and stores that row's foreground as
        /// text in the grid's Tag. A click outside any row leaves Tag unchanged.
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
            if (myvm.CateGoryS != null)
            {
                // Passes selectors for each category's title, id and parent id (pid), with "0" as
                // the last argument.
                LVDisplay1.SetItemsSourceData<CateGory, string>(myvm.CateGoryS, p => p.title, p => p.id, p => p.pid, "0");
            }
            //绑定类实例
            LVDisplay tempLV1 = ControlsSearchHelper.GetChildObject<LVDisplay>(this, "");
            if (tempLV1 != null)
            {
                tempLV1.SaveData += new LVDisplay.DgRefDelegate(SaveDataEvent);
            }
        }
        /// <summary>
        /// Runs when the tree raises SaveData. mytag is read as a CateGory, whose title goes to the
        /// header and whose id and type go to the view model before GetProducts reloads the list.
        /// </summary>
        public void SaveDataEvent(object mytag, string pTitle)
        {
            CateGory _cate = mytag as CateGory;
            lblDepart.Text = _cate.title;
            myvm.Cate_id = _cate.id;
            myvm.ProType = _cate.type;
            myvm.GetProducts();
        }
        private void GoUser(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("UserLPg");
            FunctionHelp.showInfo2(new UserL(), this);
        }

        private void GoAdd(object sender, RoutedEventArgs e)
        {
            // Cate_id still "0" means no category has been chosen, so the form is not opened.
            if (myvm.Cate_id == "0")
            {
                FunctionHelp.ShowAlert("请先选择产品类别！", 2);
                return;
            }
            myvm.ProId = "0";
            // The new product's title starts as the selected category's title shown in lblDepart.
            myvm.ProTitle = lblDepart.Text;
            myvm.DesignPrice = "0";
            myvm.IsEdit = "1";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }

        private void OnShowClinic(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("ProductCLPg");
            // The clicked button carries its row's Product as DataContext, so the row decides
            // which product the clinic window shows.
            Product _tempP = (sender as System.Windows.Controls.Button).DataContext as Product;
            FunctionHelp.showInfo2(new ProductCL(_tempP, myvm.FactoryId), this);
        }
    }
}
