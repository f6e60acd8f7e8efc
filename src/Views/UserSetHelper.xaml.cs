/*
 * A settings page that records the selected proxy. Each radio button click copies that button's
 * Tag string into the view model's ProxyId. SetExtraData does nothing with navigation data.
 */
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using PelroLor.Views;
using System.Windows;
using System.Windows.Controls;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetHelper.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetHelper : Page,IBasePage
    {
        private UserSetHelperViewModel myvm;
        public UserSetHelper()
        {
            myvm = new UserSetHelperViewModel();
            this.DataContext = myvm;
            InitializeComponent();

        }
        public void SetExtraData(object ExtraData)
        {
        }
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            // The radio button needs a Tag value, since ToString is called on it.
            myvm.ProxyId=(sender as System.Windows.Controls.RadioButton).Tag.ToString();
        }
    }
}
