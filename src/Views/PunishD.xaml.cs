/*
 * Shows the detail of one record through a view model built from the two identifiers passed in,
 * which also keeps a reference back to this window. Edit swaps this window for a Punish editor on
 * the same record, first closing any open page registered as PunishPg; delete runs only after the
 * user confirms.
 */
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using PelroLor.Utils;

namespace PelroLor.Views
{
    /// <summary>
    /// PunishD.xaml 的交互逻辑
    /// </summary>
    public partial class PunishD : Window
    {
        PunishDViewModel myvm;

        public string RetMsg = string.Empty;
        public PunishD(string _oId, string _Id)
        {
            myvm = new PunishDViewModel(_oId, _Id);
            myvm.myPageW = this;
            DataContext = myvm;
            InitializeComponent();
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnUpdate(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("PunishPg");
            FunctionHelp.showInfo2(new Punish(myvm.OId, myvm.illegal_design, myvm.Id), null);
            this.Close();
        }

        private void OnDelete(object sender, RoutedEventArgs e)
        {
            // Only a true result deletes; a false or null answer from the dialog leaves the record
            // untouched.
            if (FunctionHelp.showConfirm("确定要删除该记录吗?", this) == true)
            {
                myvm.DelPunish();
            }
        }

        //窗口加载事件
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

    }
}
