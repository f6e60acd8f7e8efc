/*
 * Dialog with two groups of radio choices, each group described by the matching elements of the
 * five string arrays given to its view model. Clicks in the first group fill ret_value slots 0 and
 * 1, clicks in the second fill slots 2 and 3. OK returns true only when both labels are set,
 * Cancel returns false and Exit null.
 */
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using PelroLor.Utils;

namespace PelroLor.Views
{
    /// <summary>
    /// Radio2.xaml 的交互逻辑
    /// </summary>
    public partial class Radio2 : Window
    {
        public string Atype;
        public ArrayList ret_value { get; set; }
        private Radio2ViewModel myvm { get; set; }
        //view 传的参数一律是字符串
        public Radio2(string[] _atype, string[] _title, string[] _value, string[] _text, string[] _param)
        {
            // Starts with ids "0" and empty labels, so OK refuses until both groups have a click,
            // e.g. picking only in the first group leaves slot 3 empty and the message is shown.
            ret_value = new ArrayList { "0", "", "0", "" };
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            InitializeComponent();
            myvm = new Radio2ViewModel(_atype, _title, _value, _text, _param);
            DataContext = myvm;
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = null;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (ret_value[1].ToString() == "" || ret_value[3].ToString()=="")
            {
                FunctionHelp.ShowMsgBox("请先选择！", 2);
                return;
            }

            this.DialogResult = true;
            this.Close();
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Rd0_Click(object sender, RoutedEventArgs e)
        {
            ret_value[0] = (sender as RadioButton).Tag.ToString();
            ret_value[1] = (sender as RadioButton).Content.ToString();
        }
        private void Rd1_Click(object sender, RoutedEventArgs e)
        {
            ret_value[2] = (sender as RadioButton).Tag.ToString();
            ret_value[3] = (sender as RadioButton).Content.ToString();
        }

    }
}
