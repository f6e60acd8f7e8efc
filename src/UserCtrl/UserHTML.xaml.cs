/*
 * Displays an HTML string held in the Cont dependency property inside the browser control MyIE.
 * When the control loads with a non-null Cont, read starts a one-shot 100 ms timer. Its Elapsed
 * handler, theout, runs on a worker thread and hands the work back to the UI thread through the
 * Dispatcher, which prefixes a UTF-8 meta tag and navigates to the string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Timers;
using PelroLor.Utils;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// UserHTML.xaml 的交互逻辑
    /// </summary>
    public partial class UserHTML : UserControl
    {
        public UserHTML()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 加载内容
        /// </summary>
        private void read()
        {
            System.Timers.Timer t = new System.Timers.Timer();
            t.Interval = 100;//实例化Timer类，设置间隔时间为100毫秒；   
            t.Elapsed += new System.Timers.ElapsedEventHandler(theout);//到达时间的时候执行事件；          
            t.AutoReset = false;//设置是执行一次（false）还是一直执行(true)；                   
            t.Enabled = true;//是否执行System.Timers.Timer.Elapsed事件；  
        }
        public static readonly DependencyProperty ContProperty =
    DependencyProperty.Register("Cont", typeof(string), typeof(UserHTML));
        public string Cont
        {
            get { return (string)GetValue(ContProperty); }
            set { SetValue(ContProperty, value); }
        }
        /// <summary>
        /// 执行加载
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void theout(object source, ElapsedEventArgs e)
        {
            try
            {
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so reading Cont and
                // calling NavigateToString have to be queued onto the control's Dispatcher.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                {
                    try
                    {
                        // The prefixed text is written back into Cont, so after this step the
                        // property itself holds the meta tag.
                        Cont = "<meta charset=\"utf-8\" />" + Cont;
                        if (!string.IsNullOrEmpty(Cont))
                        {
                            MyIE.NavigateToString(Cont);
                        }
                        
                    }
                    catch { }
                });
            }
            catch (Exception e1) { }
        }

        private void Onload(object sender, RoutedEventArgs e)
        {
            if (Cont != null)
            {
                read();
            }
        }
    }
}
