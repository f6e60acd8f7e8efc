using System;
using System.Windows;
using PelroLor.Utils;

namespace PelroLor.Views
{
    /// <summary>
    /// 远程会诊：在 WebView2 中打开会诊房间（ServerE 地址）
    /// </summary>
    public partial class RemoteMeet : Window
    {
        public string Url;

        public RemoteMeet(string uid, string nick, string serverE, string token, string rand)
        {
            Url = serverE + "?token=" + Uri.EscapeDataString(token ?? "") + "&uid=" + uid
                + "&userName=" + Uri.EscapeDataString(nick ?? "") + "&rand=" + rand;
            InitializeComponent();
            webview.Source = new Uri(Url);
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void OnMax(object sender, RoutedEventArgs e)
        {
            WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
        }

        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
