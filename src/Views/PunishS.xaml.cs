/*
 * Shows penalty records in a paged grid and opens a detail window for the row that is
 * double-clicked. DgRefresh sets no ItemsSource here, so the grid relies on its bindings to the
 * view model; it only fetches a page and redraws the pager. The first load waits for the window's
 * Load event. Typing in the designer combo box refreshes the designer list from the typed text and
 * keeps the dropdown open.
 */
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PelroLor.Utils;
using PelroLor.UserCtrl;
using PelroLor.Models;

namespace PelroLor.Views
{
    public partial class PunishS : Window
    {
        PunishSViewModel myvm;

        public string RetMsg = string.Empty;
        public PunishS()
        {
            InitializeComponent();
            RetMsg = "";
            myvm = new PunishSViewModel();
            DataContext = myvm;
            myvm.myPage = this;

            // InitializeComponent has already run, so GridPaging exists; no page is loaded until
            // OnLoad.
            GridPaging.ReadData += DgRefresh;

        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void DgRefresh(int pageCur)
        {
            int IDataCount = myvm.GetPunish(pageCur, 0);
            GridPaging.ShowPages(IDataCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        private void dgDataSource_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dgDataSource);
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    var pt1 = (PelroLor.Models.Punish)((System.Windows.Controls.DataGridRow)obj).DataContext;
                    // A row with no data item is ignored.
                    if (pt1 == null)
                    {
                        return;
                    }
                    OpenPunishD(pt1.oid, pt1.id);
                    return;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }

        /// <summary>
        /// Any open page registered as PunishDPg is closed before a new detail window opens with
        /// this list passed as its owner.
        /// </summary>
        public void OpenPunishD(string _oId, string _Id)
        {
            FunctionHelp.CloseOpen("PunishDPg");
            FunctionHelp.showInfo2(new PunishD(_oId, _Id), this);
        }
 

        private void GetForColor(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(dgDataSource);
            DependencyObject obj = dgDataSource.InputHitTest(pt) as DependencyObject;
            while (obj != null)
            {
                if (obj is DataGridRow)
                {
                    var content = ((System.Windows.Controls.DataGridRow)obj).Foreground;
                    dgDataSource.Tag = content.ToString();
                    return;
                }
                obj = VisualTreeHelper.GetParent(obj);
            }
        }

        //窗口加载事件
        private async void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);

            // Page 0 keeps the view model's current page for the pager.
            DgRefresh(0);
        }

        private void DesKeyUp(object sender, KeyEventArgs e)
        {
            string text = (sender as System.Windows.Controls.ComboBox).Text.Trim();
            // An empty box resets the selected designer id to "0" before the list is refreshed
            // with an empty filter.
            if (text == "")
            {
                myvm.DesId = "0";
            }
            (sender as System.Windows.Controls.ComboBox).IsDropDownOpen = true;
            myvm.GetDesigner(text);
        }

    }
}
