/*
 * A settings page that lets the user log out and back in. Cancel opens the login window, then
 * closes the window that owns this page's host window.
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
    /// UserSetInfo.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetInfo : Page,IBasePage
    {
        private UserSetInfoViewModel myvm;
        public UserSetInfo()
        {
            myvm = new UserSetInfoViewModel();
            this.DataContext = myvm;
            InitializeComponent();

        }
        public void SetExtraData(object ExtraData)
        {
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            LoginM userL = new LoginM();
            // The owner is captured before the login window opens; closing it afterwards keeps an
            // application window open throughout.
            Window splashWindow = FunctionHelp.GetWindow(this).Owner;
            //重新登录
            FunctionHelp.showInfo2(userL, this);
            splashWindow.Close();
            FunctionHelp.DefaultW = null;//主窗口已关，提示框改由登录窗承载
        }

    }
}
