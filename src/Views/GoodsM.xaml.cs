/*
 * Manages products in a dialog: a radio button selects a product, and the view model deletes it or
 * adds a new one by name under the chosen category. Rd_Click keeps the selected product's id in
 * the view model and its caption in goods_name, which the delete confirmation and the add prompt's
 * default text both use. An id of "0" stands for no product or no category chosen.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    /// <summary>
    /// GoodsM.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsM : Window
    {
        GoodsMViewModel myvm;
        public string goods_name { get; set; }
        public GoodsM( )
        {
            // The view model becomes DataContext before InitializeComponent, so bindings find it
            // as soon as the XAML loads.
            myvm = new GoodsMViewModel();
            this.DataContext = myvm;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();

        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds the product id, and its Content holds the displayed
            // name.
            myvm.Goods_id = (sender as RadioButton).Tag.ToString();
            goods_name=(sender as RadioButton).Content.ToString();
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            if (myvm.Goods_id == "0")
            {
                FunctionHelp.ShowAlert("请先选择删除产品！", 2);
                return;
            }
            bool? bConfirm = FunctionHelp.showConfirm("确定要删除" + goods_name + "吗?", this);
            // Only an explicit false cancels; a null answer falls through to the delete.
            if (bConfirm == false)
            {
                return;
            }
            else
            {
                myvm.DelGoods();
            }

        }
       

        /// <summary>
        /// 新增产品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (myvm.Cate_id == "0")
            {
                FunctionHelp.ShowAlert("请先选择类别！", 2);
                return;
            }
            Result rst = FunctionHelp.ShowPrompt( "请录入产品名称：", goods_name, this);
            // A null msg ends the add without any change.
            if (rst.msg == null)
            {
                return; 
            }
            if (string.IsNullOrEmpty(rst.data.ToString()))
            {
                FunctionHelp.ShowAlert("请录入产品名称！", 2);
                return;
            }
            goods_name = rst.data.ToString();
            myvm.SetGoods(goods_name);
            // After saving, the selection is reset to "0" and the name cleared, so the next delete
            // requires a new choice.
            myvm.Goods_id = "0";
            goods_name = "";

        }
    }
}
