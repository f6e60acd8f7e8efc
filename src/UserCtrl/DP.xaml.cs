using System.Windows;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// DP.xaml 的交互逻辑：列表分页，翻页时发出 ReadData(页码)，宿主刷新后调 ShowPages
    /// </summary>
    public partial class DP : UserControl
    {
        public delegate void DgRefDelegate(int pageCur);
        public event DgRefDelegate ReadData;
        private int pageCur = 1;
        private int pageCount = 0;

        public DP()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示总记录数、每页条数和当前页
        /// </summary>
        public void ShowPages(int total, int size, int cur)
        {
            pageCount = size > 0 ? (total + size - 1) / size : 0;
            pageCur = cur;
            txtTotal.Text = "共" + total + "条  每页" + size + "条";
            txtPage.Text = cur + "/" + pageCount;
            btnFirst.IsEnabled = cur > 1;
            btnPrev.IsEnabled = cur > 1;
            btnNext.IsEnabled = cur < pageCount;
            btnLast.IsEnabled = cur < pageCount;
        }

        private void OnPage(object sender, RoutedEventArgs e)
        {
            int page = pageCur;
            switch ((sender as Button).Name)
            {
                case "btnFirst":
                    page = 1;
                    break;
                case "btnPrev":
                    page = pageCur - 1;
                    break;
                case "btnNext":
                    page = pageCur + 1;
                    break;
                case "btnLast":
                    page = pageCount;
                    break;
            }
            if (page < 1 || page > pageCount || page == pageCur || ReadData == null)
            {
                return;
            }
            ReadData(page);
        }
    }
}
