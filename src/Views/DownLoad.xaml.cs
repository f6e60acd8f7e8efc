using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Windows;

namespace PelroLor.Views
{
    /// <summary>
    /// DownLoad.xaml 的交互逻辑：下载 url 到 fileName 并显示进度，成功后 DialogResult 为 true（FunctionHelp.DownFile 经 showInfo 取得）
    /// </summary>
    public partial class DownLoad : Window
    {
        private string url;
        private string fileName;
        private CancellationTokenSource cts = new CancellationTokenSource();

        public DownLoad(string _url, string _fileName)
        {
            url = _url;
            fileName = _fileName;
            InitializeComponent();
            txtInfor.Text = Path.GetFileName(fileName);
        }

        private async void OnLoad(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                {
                    response.EnsureSuccessStatusCode();
                    long total = response.Content.Headers.ContentLength ?? 0;
                    pbLoad.IsIndeterminate = total <= 0;
                    using (var stream = await response.Content.ReadAsStreamAsync(cts.Token))
                    using (var file = File.Create(fileName))
                    {
                        byte[] buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
                        {
                            await file.WriteAsync(buffer, 0, read, cts.Token);
                            done += read;
                            if (total > 0)
                            {
                                pbLoad.Value = done * 100 / total;
                                txtRate.Text = pbLoad.Value + "%";
                            }
                        }
                    }
                }
                DialogResult = true;
            }
            catch (Exception ex)
            {
                if (cts.IsCancellationRequested)
                {
                    return;
                }
                pbLoad.IsIndeterminate = false;
                txtRate.Text = "下载失败！" + ex.Message;
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            cts.Cancel();
        }
    }
}
