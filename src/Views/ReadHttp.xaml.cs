/*
 * Hosts a web page in a WebView2 control inside a draggable window that Escape closes. Navigation
 * is deferred: once the WebView2 core finishes initialising, zoom control is turned off, a startup
 * script is registered and a one-shot 10 ms timer posts the Source change back to the UI thread.
 * URLs containing certain markers get a scaled fixed width with the caption hidden. The button
 * handlers call functions in the loaded page's script.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PelroLor.Utils;
using PelroLor.Models;

namespace PelroLor.Views
{
    public partial class ReadHttp : Window
    {
        private string Url;
        /// <summary>
        /// Set to 1 after the first initialisation so a repeated completion event neither registers
        /// the script again nor starts another timer.
        /// </summary>
        private int inited = 0;

        public ReadHttp(string url,string title)
        {
            Url = url;

            InitializeComponent();
            txtURL.Text = string.IsNullOrEmpty(title) ? url : title;
            this.KeyDown += ModifyPrice_KeyDown;

            // IndexOf > 0 matches only when the marker is not at the very start, e.g. "screen" at
            // index 0 would not count.
            if (url.IndexOf("screen") > 0 || url.IndexOf("userName=") > 0) {
                grid.Width = (double)(1369 * FunctionHelp.widthR);
                txtURL.Visibility = Visibility.Hidden;
            }

            grid.MouseLeftButtonDown += (o, e) =>
            {
                DragMove();
            };

            try
            {
                // Navigation waits for this event, since CoreWebView2 is null until initialisation
                // completes.
                webview.CoreWebView2InitializationCompleted += Webview_Initialized;
            }
            catch (System.Exception ex)
            {
                FunctionHelp.Log("ReadHttp", ex.Message);
            }
        }

        #region

        private void callJS_Click(object sender, RoutedEventArgs e)
        {
            webview.CoreWebView2.ExecuteScriptAsync("ShowMessage()");
        }

        private void callJSArg_Click(object sender, RoutedEventArgs e)
        {
            webview.CoreWebView2.ExecuteScriptAsync("ShowMessageArg('')");
        }

        private async void callJSGetData_Click(object sender, RoutedEventArgs e)
        {
            // ExecuteScriptAsync returns the result as JSON, so a string comes back quoted and a
            // missing value as "null", which still shows.
            string data = await webview.CoreWebView2.ExecuteScriptAsync("GetData('')");
            if (!string.IsNullOrEmpty(data))
            {
                MessageBox.Show(data);
            }
        }

        private void ModifyPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        #endregion

        private void Webview_Initialized(object sender, EventArgs e)
        {
            if (inited == 1) return;
            try
            {
                webview.CoreWebView2.Settings.IsZoomControlEnabled = false;
                // Registered before navigation so every document created afterwards defines
                // webBrowserObj from the host objects.
                webview.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("var webBrowserObj=window.chrome.webview.hostObjects.webBrowserObj;");
            }
            catch (System.Exception ex)
            {
                FunctionHelp.Log("ReadHttp1", ex.Message);
            }

            var t2 = new System.Timers.Timer() { Interval = 10 }; //创建计时器实例
            t2.Elapsed += new System.Timers.ElapsedEventHandler(theout); //每到指定间隔时发生
            t2.AutoReset = false; //设置是执行一次（false）还是一直执行(true)默认为true；
            t2.Enabled = true; //是否执行System.Timers.Timer.Elapsed事件
            inited = 1;

        }

        public void theout(object? source, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread, so setting Source, which needs the UI thread,
            // is posted through the Dispatcher.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                try
                {
                    webview.Source = new Uri(Url);
                }
                catch (System.Exception ex)
                {
                    FunctionHelp.Log("ReadHttp2", ex.Message);
                }


            }));

            return;

        }



        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //窗口加载事件
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }

        private void OnMax(object sender, RoutedEventArgs e)
        {
            WindowState = (WindowState == WindowState.Normal) ? WindowState.Maximized : WindowState.Normal;
        }

    }
}
