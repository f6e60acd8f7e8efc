/*
 * Shows a paged list of download records for a patient in a dialog and, on confirmation, returns
 * the view model's TabIndex as text. A 50 ms dispatcher timer polls NeedRef and reloads page 0
 * when it is set, while the pager's ReadData event reloads other pages through the same DgRefresh.
 * Confirmation is refused while loading, and exit closes with a null result without setting
 * RetMsg.
 */
using PelroLor.UserCtrl;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelroLor.Views
{
    /// <summary>
    /// FetchDataBak.xaml 的交互逻辑
    /// </summary>
    public partial class FetchDataBak : Window
    {

        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public string RetMsg;
        PelroLor.ViewModels.FetchDataBakViewModel myvm;
        public FetchDataBak(string _patient_name)
        {
            InitializeComponent();
            if (String.IsNullOrEmpty(_patient_name))
            {
                // A null or empty name falls back to the generic label.
                _patient_name = "患者";
            }
            myvm = new PelroLor.ViewModels.FetchDataBakViewModel(_patient_name);
            this.DataContext = myvm;
            myvm.myPage = this;
            this.GridPaging.ReadData += DgRefresh;
            //定义一个DispatcherTimer,50ms 
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);//50ms
            dispatcherTimer.Start();//启动计数器

        }

        /// <summary>
        /// 检测多任务更新画面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Clearing NeedRef before reloading gives one reload per request, and because ticks
            // run on the UI thread the grid can be updated directly.
            if (myvm.NeedRef == 0)
            {
                return;
            }
            myvm.NeedRef = 0;
            DgRefresh(0);
        }

        /// <summary>
        /// 分页刷新列表
        /// </summary>
        /// <param name="pageCur"></param>
        public void DgRefresh(int pageCur)
        {
            // Any exception from GetDownLoads or from binding is discarded, and the grid keeps its
            // previous rows.
            try
            {

                int iCtn = myvm.GetDownLoads(pageCur);
                if (myvm.MyData != null)
                {
                    // Setting ItemsSource to null first forces a rebind even if MyData is the same
                    // instance.
                    this.dgDataSource.ItemsSource = null;
                    this.dgDataSource.ItemsSource = myvm.MyData;
                    // The count returned by GetDownLoads, together with the page size and current
                    // page, drives the pager.
                    GridPaging.ShowPages(iCtn, myvm.PageSize, myvm.PageCur);
                }
            }
            catch (Exception)
            { }
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            // RetMsg stays unset here, unlike in Ok_Click.
            this.DialogResult = null;
            this.Close();
        }

        /// <summary>
        /// 订单确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (myvm.Loading == 1)
            {
                return;
            }

            // RetMsg is set only when the view model is not loading.
            RetMsg = myvm.TabIndex.ToString();
            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// 列表着色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            // The nearest DataGridRow ancestor of the clicked element supplies its foreground
            // brush text to the grid's Tag; clicks outside rows change nothing.
            Point hitPoint = e.GetPosition(dgDataSource);

            DependencyObject element = dgDataSource.InputHitTest(hitPoint) as DependencyObject;

            while (element != null)
            {
                if (element is DataGridRow)
                {
                    Brush brush = ((DataGridRow)(object)element).Foreground;
                    dgDataSource.Tag = brush.ToString();
                    return;
                }
                else
                    element = VisualTreeHelper.GetParent(element);
            }
        }

    }

}
