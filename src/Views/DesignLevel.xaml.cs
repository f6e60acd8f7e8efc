using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// 设计师级别
    /// </summary>
    public partial class DesignLevel : Window
    {
        private DesignLevelViewModel myvm;
        public DesignLevel()
        {
            myvm = new DesignLevelViewModel();
            DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            //分页委托
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //数据刷新
        public void DgRefresh(int pageCur)
        {
            int total = myvm.GetLevels(pageCur);
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Levels;
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        //新增
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            myvm.Mypro = null;
            myvm.InitMypro();
            myvm.IsEdit = "1";
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }
    }
}
