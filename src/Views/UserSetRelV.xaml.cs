/*
 * Window form of the relation editor, scoped to one clinic id given to its view model. SelIds text
 * and the mySelVal list are kept in step by check boxes and the bulk combo box. Radio buttons edit
 * SelIds directly, and an invitation code can be saved through SaveRel. The title shows the clinic
 * name, and OnExit closes the window.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Models;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetRelV.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetRelV : Window
    {
        UserSetRelVViewModel myvm;
        public UserSetRelV(string clinicId,string clinicName)
        {

            myvm = new UserSetRelVViewModel(clinicId);
            this.DataContext = myvm;
               InitializeComponent();
               // txtTitle exists only after InitializeComponent, so the title is set afterwards. A
               // null name concatenates as empty, giving "业务关系()".
               this.txtTitle.Text="业务关系("+clinicName+")";
        }
        /// <summary>
        /// Edits SelIds through a list split from it, not through mySelVal, with mode 2 and the
        /// button's Tag. An empty SelIds takes the Tag directly.
        /// </summary>
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            RadioButton rd = sender as RadioButton;
            if (myvm.SelIds == "")
            {
                myvm.SelIds = rd.Tag.ToString();
            }
            else
            {
                ArrayList _temp = FunctionHelp.f_split(myvm.SelIds, ",");
                _temp = FunctionHelp.AddAList(2, rd.Tag.ToString(), _temp);
                myvm.SelIds = FunctionHelp.ArrToStr(_temp, ",");
            }
        }
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            Result result = FunctionHelp.ShowPrompt("请输入业务邀请码:", "", this);

            // A null msg ends the handler.
            if (result.msg == null)
            {
                return;
            }
            // Non-empty text overwrites SelIds, discarding the current selection, and SaveRel(1)
            // follows.
            if (result.data.ToString() != "")
            {
                myvm.SelIds = result.data.ToString();
                myvm.SaveRel(1);
            }
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point point = e.GetPosition(dgDataSource);
            DependencyObject dependencyObj = dgDataSource.InputHitTest(point) as DependencyObject;
            while (dependencyObj != null)
            {
                if (dependencyObj is DataGridRow)
                {
                    Brush color = ((Control)dependencyObj).Foreground;
                    dgDataSource.Tag = color.ToString();
                    return;
                }
                dependencyObj = VisualTreeHelper.GetParent(dependencyObj);
            }
        }

        /// <summary>
        /// The -1 reset at the end re-raises this event with no selected item, so this guard
        /// returns early.
        /// </summary>
        private void Cbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbx.SelectedItem as ComboBoxItem == null)
            {
                return;
            }
            string str = ((cbx.SelectedItem as ComboBoxItem).Content.ToString());
            // Each item must be a RelPay. Mode 1, 2 or 0 is passed for "全选", "反选" or "不选", and
            // AddAList's return value is ignored, so mySelVal has to be changed by the call
            // itself.
            foreach (RelPay rps in dgDataSource.Items)
            {
                if (str == "全选")
                {
                    FunctionHelp.AddAList(1, rps.id, myvm.mySelVal);
                }
                else if (str == "反选")
                {
                    FunctionHelp.AddAList(2, rps.id, myvm.mySelVal);
                }
                else if (str == "不选")
                {
                    FunctionHelp.AddAList(0, rps.id, myvm.mySelVal);
                }
            }
            // Rebuilding SelIds keeps the text in step with mySelVal after a bulk change.
            myvm.SelIds = FunctionHelp.ArrToStr(myvm.mySelVal, ",");
            cbx.SelectedIndex = -1;
        }

        private void Chk_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox chk = (CheckBox)sender;
            // A null IsChecked takes the else branch with mode 0.
            if (chk.IsChecked == true)
            {
                FunctionHelp.AddAList(1, chk.Tag.ToString(), myvm.mySelVal);
            }
            else
            {
                FunctionHelp.AddAList(0, chk.Tag.ToString(), myvm.mySelVal);
            }
            myvm.SelIds = FunctionHelp.ArrToStr(myvm.mySelVal, ",");
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    
    }
}
