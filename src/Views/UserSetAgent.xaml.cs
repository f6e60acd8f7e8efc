/*
 * A settings page that records the selected proxy. Each radio button's click stores its Tag string
 * in the view model's ProxyId. SetExtraData is empty, so navigation data is ignored.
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
    /// UserSetAgent.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetAgent : Page,IBasePage
    {
        private UserSetAgentViewModel myvm;
        public UserSetAgent()
        {
            myvm = new UserSetAgentViewModel();
            this.DataContext = myvm;
            InitializeComponent();

        }
        public void SetExtraData(object ExtraData)
        {
        }
        private void Rd_Click(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag must be set, since ToString is called on it.
            myvm.ProxyId=(sender as System.Windows.Controls.RadioButton).Tag.ToString();
        }
    }
}
