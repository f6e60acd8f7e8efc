/*
 * Runs a material-picking dialog for an order: the constructor seeds the chosen goods and factory
 * from the passed order and demand, then hands both to a SelMaterialViewModel used as DataContext.
 * Radio-button clicks record the chosen goods and tooth type. Ok_Click normalizes the view model's
 * input into public properties, which the caller reads once the dialog closes with DialogResult
 * true. Picking another factory updates both the view model and the shared order object and
 * reloads the goods list. A tooth-position filter rewrites typed text into a letter-and-separator
 * form.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections;
using System.Net.Http;
using System.Windows;
using static System.Net.Mime.MediaTypeNames;

namespace PelroLor.Views {
    public partial class SelMaterial {
        private SelMaterialViewModel myvm = null;
        public string goods_name { get; set; } = "";
        public string goods_id { get; set; }
        public string cate_title { get; set; }
        public string toothes { get; set; }
        public string chi_type { get; set; }
        public int chi_copy { get; set; }
        public string business_id { get; set; }
        public string factory_id { get; set; }
        public string factory_name { get; set; }
        public SelMaterial(OrderSubmit orderSave, Material mydemand , int _chi_hide, int _cateFlag) {

            goods_id = "";
            goods_name = "";
            business_id = "";
            // Starts from the order's own factory, so these fields are filled even if Cell4_Click
            // never runs.
            factory_id = orderSave.fid;
            factory_name = orderSave.factory_name;
            if (mydemand != null) {
                goods_id = mydemand.id;
                goods_name = mydemand.GoodsName;
            }
            myvm = new SelMaterialViewModel(orderSave, mydemand, _chi_hide, _cateFlag);
            // DataContext is set before InitializeComponent so bindings in the markup resolve
            // against this view model while the window is built.
            DataContext = myvm;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();
        }
        private void Copy_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Reuses the full OK validation; chi_copy is set only when that path accepted the
            // selection, so a failed check leaves it at 0.
            Ok_Click(null, null);
            if (DialogResult == true) chi_copy = 1;
        }
        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (goods_id == "") {
                FunctionHelp.ShowMsgBox("请先选择材料！", 2); return;
            }
            if (myvm == null) {
                return;
            }
            // Unifies separators in the tooth text, e.g. " 11，12  13" becomes "11,12,13":
            // full-width commas and spaces turn into commas, then doubled commas collapse.
            myvm.Toothes = myvm.Toothes.Trim().Replace("，", ",").Replace(" ", ",").Replace(",,", ",");
            if (myvm.Cate_title != null) {
                cate_title = myvm.Cate_title.Trim();
            }
            toothes = myvm.Toothes.Trim();
            if (myvm.ChiType != null) {
                chi_type = myvm.ChiType.Trim();
            } else {
                // A missing tooth type falls back to "1".
                chi_type = "1";
            }
            // The owner is asked to switch factories only after a new factory with a business id
            // was picked in Cell4_Click and the owner is an OrderAdd; if ChangeFactory returns
            // false the dialog stays open.
            if (business_id != "" && Owner is OrderAdd && !(Owner as OrderAdd).ChangeFactory(myvm.FactoryId, myvm.FactoryName, business_id)) {
                return;
            }
            DialogResult = true; Close();
        }
        private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e) { DialogResult = null; Close(); }
     
       
        private void Rd_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The radio button's Tag holds the goods id and its Content the display name.
            goods_id = (sender as System.Windows.Controls.RadioButton).Tag.ToString();
            goods_name = (sender as System.Windows.Controls.RadioButton).Content.ToString();
        }
        private void Chi_Click(object sender, System.Windows.RoutedEventArgs e) {
            myvm.ChiType = (sender as System.Windows.Controls.RadioButton).Tag.ToString();
        }
        private void Cell4_Click(object sender, System.Windows.RoutedEventArgs e) {
            SelMaterialViewModel vm_ = DataContext as SelMaterialViewModel;
            // ShowFilter returns code 0 when nothing was chosen; otherwise data is an ArrayList of
            // factory id, factory name and an optional business id, in that order.
            Result ret = FunctionHelp.ShowFilter("2", "承接加工厂：", vm_.orderSave.fid, vm_.orderSave.factory_name, vm_.orderSave.clinic_id, this);
            if (ret.code == 0) {
                return;
            }
            ArrayList demands = (ArrayList)ret.data;
            vm_.FactoryId = demands[0].ToString();
            vm_.FactoryName = demands[1].ToString();
            // Writes the choice back into the order object shared with the caller, so the new
            // factory survives even if this dialog is cancelled.
            vm_.orderSave.fid = vm_.FactoryId;
            vm_.orderSave.factory_name = demands[1].ToString();
            if (demands[2] != null) {
                business_id = demands[2].ToString();
            }

            factory_id = demands[0].ToString();
            factory_name = demands[1].ToString();

            // Reloads the goods for the current category, since the available goods follow the
            // chosen factory.
            vm_.GetGoods(vm_.Cate_id);
        }
        private void Cell5_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Toggles between 0 and 1; any value other than 0 becomes 0.
            if (myvm.Cate0_show == 0) {
                myvm.Cate0_show =1;

            } else {
                myvm.Cate0_show = 0;
            }

        }
        private void onCheck(object sender, System.Windows.RoutedEventArgs e) {
            System.Windows.Controls.TextBox tbx = sender as System.Windows.Controls.TextBox;
            // Rewrites the box's text with the filtered form, applying both letter mappings
            // because an empty mode is passed.
            tbx.Text = regTxt(tbx.Text, "");
        }
        /// <summary>
        /// UpDown picks the mapping: "AB" maps 1 and 2 after a separator to A and B, "CD" maps 4
        /// and 3 to C and D, and "" applies both. For example "11,1" becomes "11,A" and "1-2"
        /// becomes "1-B". A lone separator is cleared, and a single remaining character is cleared
        /// if ChkIsNumber accepts it. The trailing checks then drop a final separator, or a final
        /// character whose numeric-ness matches the one before it, or a final A to D letter that
        /// does not follow a separator.
        /// </summary>
        private string regTxt(string raw, string UpDown) {
            string temp = raw.ToUpper().Replace(" ", ",").Replace(",,", ",").Replace(",-", ",");
            if (UpDown == "AB" || UpDown == "") {
                temp = temp.Replace(",1", ",A").Replace(",2", ",B").Replace("-1", "-A").Replace("-2", "-B");
            }
            if (UpDown == "CD" || UpDown == "") {
                temp = temp.Replace(",4", ",C").Replace(",3", ",D").Replace("-4", "-C").Replace("-3", "-D");
            }
            if (temp.Length == 1) {
                if (temp == "," || temp == "-") {
                    temp = "";
                } else {
                    if (UpDown == "AB" || UpDown == "") {
                        temp = temp.Replace("1", "A").Replace("2", "B");
                    }
                    if (UpDown == "CD" || UpDown == "") {
                        temp = temp.Replace("4", "C").Replace("3", "D");
                    }
                }
                if (FunctionHelp.ChkIsNumber(temp)) {
                    temp = "";
                }
            }
            // t holds the text without separators, so the checks below compare real characters
            // only.
            string t = temp.Replace(",", "").Replace("-", "");
            if (temp.EndsWith(",") || temp.EndsWith("-")) {
                if (t.Length > 0 && !FunctionHelp.ChkIsNumber(t.Substring(t.Length - 1, 1))) {
                    temp = temp.Substring(0, temp.Length - 1);
                }
            } else if (temp.Length > 1) {
                if (t.Length > 1 &&
                    FunctionHelp.ChkIsNumber(t.Substring(t.Length - 1, 1)) == FunctionHelp.ChkIsNumber(t.Substring(t.Length - 2, 1))) {
                    temp = temp.Substring(0, temp.Length - 1);
                }
                if (temp.EndsWith("A") || temp.EndsWith("B") || temp.EndsWith("C") || temp.EndsWith("D")) {
                    string p = temp.Length > 1 ? temp.Substring(temp.Length - 2, 1) : "";
                    if (p != "," && p != "-") {
                        temp = temp.Substring(0, temp.Length - 1);
                    }
                }
            }
            return temp;
        }
        private void Add_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (myvm.Cate_id == "0") {
                FunctionHelp.ShowMsgBox("请先选择产品类别！", 2); return;
            }
            var ret = FunctionHelp.showConfirm("确定在["+ myvm .Cate_title + "]下新增产品？", this);
            // Only an explicit false from the confirm stops here; a null result still goes on into
            // edit mode.
            if (ret != null && ret == false) {
                return;
            }
            myvm.IsEdit = "1";
        }

        private void Cancel2_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Leaves add mode by resetting the flag set in Add_Click.
            myvm.IsEdit = "0";
        }

    }
}
