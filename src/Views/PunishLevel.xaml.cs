/*
 * Lists level records in a paged grid and shows an inline edit form through the view model's
 * IsEdit flag. The constructor and the pager's ReadData event both go through DgRefresh, which
 * asks the view model for a page, rebinds the grid and redraws the pager with the returned total.
 * Cancel hides the form and reloads to drop unsaved edits, while Add resets the edited item before
 * showing the form.
 */
using PelroLor.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelroLor.Models;
using System.Windows.Media;
using PelroLor.Utils;
using ZXing;
using ZXing.Common;
using System.Drawing.Printing;
using PelroLor.UserCtrl;

namespace PelroLor.Views
{
    /// <summary>
    /// PunishLevel.xaml 的交互逻辑
    /// </summary>
    public partial class PunishLevel : Window
    {
        PunishLevelViewModel myvm;

        public string RetMsg = string.Empty;
        public PunishLevel()
        {
            RetMsg = "";
            myvm = new PunishLevelViewModel();
            DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();

            // GridPaging exists only after InitializeComponent, so the handler is attached here
            // and the first page is loaded at once.
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public void DgRefresh(int pageCur)
        {
            int IDataCount = myvm.GetLevels(pageCur);
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Levels;
            // A page of 0 tells the pager to stay on myvm.PageCur, e.g. Cancel while on page 3
            // redraws page 3.
            GridPaging.ShowPages(IDataCount, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }


        /// <summary>
        /// Walks up the visual tree from the clicked element to its DataGridRow and stores that
        /// row's foreground brush, as text, in the grid's Tag.
        /// </summary>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(dgDataSource);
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
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
            DgRefresh(0);//表单改的是行本身，重取设置以丢弃未保存的修改
        }
        private void OnAdd(object sender, System.Windows.RoutedEventArgs e)
        {
            myvm.Mypro = null;
            myvm.InitMypro();

            myvm.IsEdit = "1";
        }



    }
}
