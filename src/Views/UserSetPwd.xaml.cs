/*
 * Password settings page whose only logic is setting a new view model as DataContext before the
 * XAML loads. SetExtraData ignores whatever it is given.
 */
using System.Windows;
using System.Windows.Controls;
using PelroLor.Utils;
using PelroLor.ViewModels;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSetPwd.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetPwd : Page, IBasePage
    {
        UserSetPwdViewModel myvm;
        public UserSetPwd()
        {

            myvm = new UserSetPwdViewModel();
            this.DataContext = myvm;
               InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {

        }

    }
}
