using PelroLor.Utils;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// UpLoad.xaml 的交互逻辑：上传文件，成功后 Tag 为服务器回复并关闭（FunctionHelp.UpFile 经 showInfoStr 取 Tag）
    /// </summary>
    public partial class UpLoad : Window
    {
        private string uri;
        private string filePath;
        private string extInfor;
        private int timeout;
        private bool closed = false;

        public UpLoad(string _uri, string _filePath, string _extInfor, int _timeout)
        {
            uri = _uri;
            filePath = _filePath;
            extInfor = _extInfor;
            timeout = _timeout;
            Tag = "";
            InitializeComponent();
            txtInfor.Text = Path.GetFileName(filePath);
        }

        private async void OnLoad(object sender, RoutedEventArgs e)
        {
            string reply = await Task.Run(() =>
            {
                HttpValid.InitUpload();
                return HttpValid.HttpUpload(uri, filePath, extInfor, timeout);
            });
            if (closed)
            {
                return;
            }
            if (string.IsNullOrEmpty(reply))
            {
                pbLoad.IsIndeterminate = false;
                txtRate.Text = "上传失败！";
                return;
            }
            Tag = reply;
            DialogResult = true;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            closed = true;
        }
    }
}
