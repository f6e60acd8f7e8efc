using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelroLor.Views
{
    /// <summary>
    /// UserCL.xaml 的交互逻辑：诊所、设计师、加工厂、运营公司账户
    /// </summary>
    public partial class UserCL : Window
    {
        public string RetMsg = string.Empty;
        private UserCLViewModel myvm;
        public UserCL(int type)
        {
            RetMsg = "";
            myvm = new UserCLViewModel(type);
            this.DataContext = myvm;
            myvm.myPage = this;

            InitializeComponent();
            //分页委托
            GridPaging.ReadData += DgRefresh;

            DgRefresh(1);
        }
        //退出
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //数据刷新
        public void DgRefresh(int pageCur)
        {
            int total = myvm.GetUsers(pageCur);

            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Users;

            //显示分页
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        //编辑时刷新多选框与头像
        public void initSels()
        {
            ucMultiSel.initSels(0);
            ucMultiSel2.initSels(0);
            SetIMg(myvm.Mypro.headimgurl);
        }
        //显示头像
        public void SetIMg(string url)
        {
            imgHead.Source = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? new BitmapImage(uri) : null;
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point pt = e.GetPosition(dgDataSource);
            for (DependencyObject dep = dgDataSource.InputHitTest(pt) as DependencyObject; dep != null; dep = VisualTreeHelper.GetParent(dep))
            {
                if (dep is DataGridRow)
                {
                    dgDataSource.Tag = ((DataGridRow)dep).Foreground.ToString();
                    return;
                }
            }
        }
        //页面加载后
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }
        private void ClinicKeyUp(object sender, KeyEventArgs e)
        {
            string val = (sender as ComboBox).Text.Trim();
            (sender as ComboBox).IsDropDownOpen = true;
            myvm.GetClinic(val);
        }
        //诊所/运营公司
        private void SetClinic(object sender, EventArgs e)
        {
            if (myvm == null) { return; }
            if (myvm.ClinicId != "0")
            {
                myvm.ClinicName = (sender as ComboBox).Text.Trim();
            }
        }
        //新增
        private void OnAdd(object sender, RoutedEventArgs e)
        {
            myvm.Mypro = null;
            myvm.InitMypro();
            myvm.ClinicId = "0";
            initSels();
            myvm.IsEdit = "1";
        }
        //启用/禁用
        private void OnStatus(object sender, RoutedEventArgs e)
        {
            myvm.SetStatus();
        }
        //取消
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            myvm.IsEdit = "0";
        }
    }
}
