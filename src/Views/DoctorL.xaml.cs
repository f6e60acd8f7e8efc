using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// 诊所医生列表
    /// </summary>
    public partial class DoctorL : Window
    {
        private DoctorLViewModel myvm;

        public DoctorL()
        {
            myvm = new DoctorLViewModel();
            this.DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            GridPaging.ReadData += DgRefresh;
            DgRefresh(1);
        }

        public void DgRefresh(int pageCur)
        {
            int total = myvm.GetDoctor(pageCur);
            GridPaging.ShowPages(total, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }

        private void GoAdd(object sender, RoutedEventArgs e)
        {
            DoctorM DocM = new DoctorM();
            if (FunctionHelp.showInfo(DocM, this, this) == true)
            {
                myvm.SaveDoctor(DocM.Name, DocM.Phone);
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
    }
}
