/*
 * Asks the user to pick a filter value from an editable combo box and returns it in ret_value as
 * three slots: the selected value, which defaults to "0", the combo text, and the selected
 * UserInfo's business_id. Typing reloads the view model's list by keyword. Ok_Click requires a
 * selection only when Atype is "1".
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace PelroLor.Views
{
    /// <summary>
    /// Filter.xaml 的交互逻辑
    /// </summary>
    public partial class Filter : Window
    {
        FilterViewModel myvm;
        public ArrayList ret_value { get; set; }
        public string Atype;
        public Filter(string _atype, string _title, string _value, string _text, string _param)
        {
            // These defaults remain when the dialog is not confirmed, and "0" in slot 0 means
            // nothing was chosen.
            ret_value = new ArrayList() { "0", "", "" };
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            myvm = new FilterViewModel(_atype, _title, _value, _text, _param);
            DataContext = myvm;
            myvm.myPage = this;
            Atype = _atype;
            // Types "2" and "3" show their items by the company property.
            if (Atype == "2" || Atype == "3")
            {
                this.cmbFilt.DisplayMemberPath = "company";
            }
        }

        #region  事件函数

        /// <summary>
        /// 窗口退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = null;
            this.Close();
        }

        /// <summary>
        /// 确认过滤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A null retVal is stored as "0", so the check below also catches the case where
            // nothing was selected.
            ret_value[0] = myvm.retVal ?? "0";//未选中时为“0”
            ret_value[1] = cmbFilt.Text;
            // Only type "1" insists on a choice; other types may confirm with "0".
            if ("0".Equals(ret_value[0]) && Atype == "1")
            {
                FunctionHelp.ShowMsgBox("请先选择！", 2);
                return;
            }
            else
            {
                // Slot 2 is filled only when the selected item is a UserInfo; otherwise it keeps
                // its default.
                UserInfo cs = cmbFilt.SelectedItem as UserInfo;
                if (cs != null)
                {
                    ret_value[2] = (Object)cs.business_id;
                }
            }
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        ///  退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {

            // Cancel returns false, while Exit_Click returns null.
            this.DialogResult = false;
            this.Close();
        }
        #endregion

        #region ComboBox

        private void AUserKeyUp(object sender, KeyEventArgs e)
        {
            // Enter and the arrow keys move through the list, and reloading on them would clear
            // the highlighted item.
            if (e.Key == Key.Enter || e.Key == Key.Up || e.Key == Key.Down) return;//选择项时不重载列表，免得选中项被清掉
            string mkey = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            // Every other key stores the trimmed text as the keywords and reloads the list with
            // the dropdown open.
            myvm.keywords = mkey;
            myvm.RefGet();

        }

        private void SetAUser(object sender, EventArgs e)
        {

        }
    }
    #endregion
}
