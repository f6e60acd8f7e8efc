/*
 * Dialog where the user picks a goods type by radio button, enters platform, model and tooth
 * positions, and can switch product catalog. SelSysViewModel holds the catalog and tooth text,
 * while the window keeps the chosen values in public properties. The caller reads those properties
 * once DialogResult is true.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    public partial class SelSys : Window
    {
        private SelSysViewModel myvm;
        public string goods_name { get; set; }
        public string goods_id { get; set; }
        public string goods_plat { get; set; }
        public string goods_model { get; set; }
        public string toothes { get; set; }
        /// <summary>
        /// Set to 1 only when the dialog is accepted through Copy_Click.
        /// </summary>
        public int chi_copy { get; set; }
        /// <summary>
        /// Empty until Cell4_Click picks a catalog; once set, Ok_Click asks an OrderAdd owner to
        /// change factory.
        /// </summary>
        public string business_id { get; set; }
        public string clinic_id { get; set; }
        public string factory_id { get; set; }
        public string factory_name { get; set; }
        public SelSys(OrderSubmit orderSave, Material mydemand, int _chi_hide)
        {
            goods_id = "";
            goods_name = "";
            business_id = "";
            clinic_id = orderSave.clinic_id;
            factory_id = orderSave.fid;
            factory_name = orderSave.factory_name;
            if (mydemand != null)
            {//初始值
                goods_id = mydemand.id;
                goods_name = mydemand.GoodsName;
                goods_plat = mydemand.JtPlat;
                goods_model = mydemand.JtModel;
            }
            myvm = new SelSysViewModel(orderSave, mydemand, _chi_hide);
            this.DataContext = myvm;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = null;
            this.Close();
        }
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Reuses all of Ok_Click's checks; chi_copy is set only if they passed and the dialog
            // was accepted.
            Ok_Click(null, null);
            if (this.DialogResult == true) chi_copy = 1;
        }
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Full-width commas and spaces become commas, and doubled commas are collapsed once,
            // e.g. "A1， A2" becomes "A1,,A2" and then "A1,A2".
            myvm.Toothes = myvm.Toothes.Trim().Replace("，", ",").Replace(" ", ",").Replace(",,", ",");
            toothes = myvm.Toothes.Trim();
            if (goods_name == "")
            {
                FunctionHelp.ShowMsgBox("请先选择基台类型！", 2);
                return;
            }
            goods_plat = txtPlat.Text.Trim();
            if (goods_plat == "")
            {
                FunctionHelp.ShowMsgBox("请先录入系统型号！", 2);
                return;
            }
            // If ChangeFactory on an OrderAdd owner returns false, the dialog stays open.
            if(business_id != "" && this.Owner is OrderAdd _add && _add.ChangeFactory(myvm.FactoryId, factory_name,business_id) == false)
            {
                return;
            }
            goods_model = txtModel.Text.Trim();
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
            // The radio button's Tag carries the goods id and its Content the displayed name.
            goods_id = ((RadioButton)sender).Tag.ToString();
            goods_name = ((RadioButton)sender).Content.ToString();
        }
        private void Cell4_Click(object sender, RoutedEventArgs e)
        {
            var ret = FunctionHelp.ShowFilter("2", "产品目录：", myvm.FactoryId, "", clinic_id, this);
            // Code 0 means nothing was chosen. Otherwise data holds factory id, factory name and
            // business id in that order, and goods are reloaded for the new factory.
            if (ret.code == 0)
            {
                return;
            }
            var strArray = (ArrayList)ret.data;
            myvm.FactoryId = strArray[0].ToString();
            factory_id = strArray[0].ToString();
            factory_name = strArray[1].ToString();
            business_id = strArray[2].ToString();
            myvm.GetGoods();
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "1";
        }
        private void Cancel2_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }
    }
}
