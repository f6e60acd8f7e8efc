using PelroLor.Utils;
using PelroLor.ViewModels;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// 规则文章（1:下单规则 2:接单规则 3:处罚标准）与帮助网页（4:url）
    /// </summary>
    public partial class ReadWeb : Window
    {
        private ReadWebViewModel myvm;
        private int ReadFlag;

        public ReadWeb(int flag, string url)
        {
            ReadFlag = flag;
            myvm = new ReadWebViewModel(flag, url);
            myvm.myPage = this;
            this.DataContext = myvm;
            InitializeComponent();
        }

        /// <summary>
        /// 显示文章内容（HTML）
        /// </summary>
        public async void SetInfor(string content)
        {
            await webview.EnsureCoreWebView2Async();
            webview.NavigateToString(content);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
            if (ReadFlag < 4)
            {
                myvm.Read();
            }
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
