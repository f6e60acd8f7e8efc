/*
 * Lets the user pick product items for an order filter. The caller's id list (xmV) and name list
 * (xmT) are edited in place by checkbox toggles, and each change is mirrored into the view model
 * as comma-joined SelV and SelT strings. The factory picker and the category actions reload the
 * goods list through the view model, and after the dialog closes the caller reads xmV and xmT
 * back.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    public partial class OrderSMaterial : Window
    {

        public string goods_name { get; set; } = "";
        public string goods_id { get; set; } = "";
        public string cate_title { get; set; }
        public string toothes { get; set; } //产品牙位
        public string chi_type { get; set; }  //工艺
        public int chi_copy { get; set; } = 0; //参考复制

        private OrderSMaterialViewModel myvm;

        public string business_id { get; set; } = "";
        public string factory_id { get; set; } = "0";
        public string factory_name { get; set; } = "示例义齿";

        /// <summary>
        /// These are the caller's ArrayList instances, not copies, so every toggle or Clear also
        /// changes the caller's lists. Rd_Click keeps the two lists parallel.
        /// </summary>
        public ArrayList xmV { get; set; }
        public ArrayList xmT { get; set; }

        public OrderSMaterial(ArrayList _xmV,ArrayList _xmT)
        {
            this.goods_id = "";
            this.goods_name = "";
            this.business_id = "";
            this.factory_id = "0";
            this.factory_name = "示例义齿";
            xmV = _xmV;
            xmT = _xmT;
            // Note the argument order: the joined names are passed before the joined ids.
            myvm = new OrderSMaterialViewModel(factory_id,factory_name, FunctionHelp.ArrToStr(_xmT, ","), FunctionHelp.ArrToStr(_xmV, ","));
            this.DataContext = myvm;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }

        //参考复制
        private void Copy_Click(object sender, RoutedEventArgs e)
        {   
            // Ok_Click closes the dialog first, and chi_copy is then set so the caller can read it
            // afterwards.
            Ok_Click(null, null);
            chi_copy = 1;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection only produces a warning, and the dialog still returns true.
            if (xmV.Count == 0 )
            {
                FunctionHelp.ShowMsgBox("注意，当前未选择项目！", 2);
            }
            this.DialogResult = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = null;
            this.Close();
        }

        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox Tag holds the goods id and its Content holds the name. Clicking a
            // selected id removes both entries, and clicking an unselected one appends both,
            // keeping the two lists aligned.
            goods_id = ((CheckBox)sender).Tag.ToString();
            goods_name = ((CheckBox)sender).Content.ToString();
            if (xmV.Contains(goods_id))
            {
                xmV.Remove(goods_id);
                xmT.Remove(goods_name);
            }
            else
            {
                xmV.Add(goods_id);
                xmT.Add(goods_name);
            }
            myvm.SelV = FunctionHelp.ArrToStr(xmV, ",");
            myvm.SelT = FunctionHelp.ArrToStr(xmT, ",");
        }
        //--主目录
        private void Cell5_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the main-category panel flag between 0 and 1.
            if (myvm.Cate0_show == 0)
            {
                myvm.Cate0_show = 1;
            }
            else
            {
                myvm.Cate0_show = 0;
            }
        }

        //--新增产品
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // A Cate_id of "0" means no category is chosen, so no product can be added.
            if (myvm.Cate_id == "0")
            {
                FunctionHelp.ShowMsgBox("请先选择产品类别！", 2);
                return;
            } 
            if (FunctionHelp.showConfirm("确定在[" + myvm.Cate_title + "]下新增产品？", this) == false) return;
            // An IsEdit of "1" puts the view model into add mode, and Cancel2_Click returns it to
            // "0".
            myvm.IsEdit = "1";
        }

        private void Cancel2_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Empties the shared lists and their mirrored strings, then reloads goods for category
            // "0".
            xmV.Clear();
            xmT.Clear();
            myvm.SelV = "";
            myvm.SelT = "";
            myvm.GetGoods("0");
        }

        private void Cell4_Click(object sender, RoutedEventArgs e)
        {
            // A code of 0 means no factory was picked. Otherwise data is an ArrayList holding the
            // id at index 0 and the name at index 1, which are pushed into the view model before
            // the goods of the current category are reloaded.
            var COA = FunctionHelp.ShowFilter("3", "加工厂：", factory_id, factory_name, "0",this);
            if (COA.code == 0) return;
            var ConOv = (ArrayList)COA.data;
            factory_id = ConOv[0].ToString();
            factory_name = ConOv[1].ToString();
            var ctx = this.DataContext as OrderSMaterialViewModel;
            ctx.FactoryName = factory_name;
            ctx.FactoryId = factory_id;
            ctx.GetGoods(ctx.Cate_id);
        }
    }
}
