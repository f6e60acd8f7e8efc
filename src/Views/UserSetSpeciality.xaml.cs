/*
 * Speciality settings page that keeps the selected ids as a comma-separated ExcelIds string in its
 * view model. The string is updated by clicks on check boxes whose Tag holds each id.
 */
using System.Windows;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Models;
using System.Collections;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetSpeciality.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetSpeciality : Page, IBasePage
    {
        UserSetSpecialityViewModel myvm;
        public UserSetSpeciality()
        {

            myvm = new UserSetSpecialityViewModel();
            this.DataContext = myvm;
               InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {

        }
        /// <summary>
        /// The sender is cast to CheckBox. An empty ExcelIds takes the Tag as is; otherwise the
        /// string is split on commas, passed to AddAList with mode 2 and joined back.
        /// </summary>
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            CheckBox rd = sender as CheckBox;
            if (myvm.ExcelIds == "")
            {
                myvm.ExcelIds = rd.Tag.ToString();
            }
            else
            {
                ArrayList _temp = FunctionHelp.f_split(myvm.ExcelIds, ",");
                _temp = FunctionHelp.AddAList(2, rd.Tag.ToString(), _temp);
                myvm.ExcelIds = FunctionHelp.ArrToStr(_temp, ",");
            }
        }

    }
}
