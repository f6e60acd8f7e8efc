/*
 * Shows a paged list of download records for a patient in a dialog and lets the user bind or
 * unbind rows to the caller's file list. The constructor joins the incoming file ids into a comma
 * list for the view model. A 50 ms timer polls the view model's NeedRef flag and reloads page 0
 * whenever it is set, while the pager's ReadData event reloads any other page through the same
 * DgRefresh. GoBind updates both the view model's id list and the Files array, and Ok_Click or
 * OnExit copy FileInfor into RetMsg before closing.
 */
using PelroLor.Models;
using PelroLor.UserCtrl;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelroLor.Views
{
    /// <summary>
    /// FetchData.xaml 的交互逻辑
    /// </summary>
    public partial class FetchData : Window
    { 
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so the tick handler can rebind the grid
        /// directly.
        /// </summary>
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public string RetMsg;
        /// <summary>
        /// Starts as the array passed to the constructor and is reassigned by GoBind on each bind
        /// or unbind.
        /// </summary>
        public PelroLor.Models.File[] Files;
        PelroLor.ViewModels.FetchDataViewModel myvm;
        public FetchData(string _patient_name, PelroLor.Models.File[] _files)
        {
            InitializeComponent();
            if (String.IsNullOrEmpty(_patient_name))
            {
                // A null or empty name falls back to a generic label before it reaches the view
                // model.
                _patient_name = "患者";
            }
            StringBuilder fIds = new StringBuilder();
            Files = _files;
            foreach (PelroLor.Models.File ff in Files)
            {
                // The separator goes only between ids: files with ids 3 and 7 give "3,7", and an
                // empty array gives an empty string; a null array would throw in the foreach.
                if (fIds.Length > 0)
                {
                    fIds.Append(",");
                }
                fIds.Append(ff.id);
            }
            myvm = new PelroLor.ViewModels.FetchDataViewModel(_patient_name, fIds.ToString());
            this.DataContext = myvm;
            myvm.myPage = this;
            // The pager calls DgRefresh with the page it wants, the same path the timer uses for
            // page 0.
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
            // Clearing the flag before reloading turns each request into a single reload of page
            // 0.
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
            // Any exception from loading or binding is discarded, so the grid keeps the rows it
            // already had.
            try
            {

                // GetDownLoads fills MyData and PageCur for the requested page and returns the
                // count that is handed to the pager.
                int iCtn = myvm.GetDownLoads(pageCur);
                if (myvm.MyData != null)
                {
                    // Setting ItemsSource to null first makes the grid rebind even when MyData is
                    // the same collection instance.
                    this.dgDataSource.ItemsSource = null;
                    this.dgDataSource.ItemsSource = myvm.MyData;
                    GridPaging.ShowPages(iCtn, myvm.PageSize, myvm.PageCur);
                }
            }
            catch (Exception)
            { }
        }
        public void OnExit(object sender, RoutedEventArgs e)
        {
            RetMsg = myvm.FileInfor;
            // Unlike Ok_Click, the result is null, but RetMsg still carries FileInfor.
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
            // Confirmation is ignored while the view model reports Loading == 1.
            if (myvm.Loading == 1)
            {
                return;
            }

            RetMsg = myvm.FileInfor;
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
            // Walks up the visual tree from the element under the mouse to its DataGridRow and
            // stores that row's foreground brush text in the grid's Tag; a click outside any row
            // leaves Tag unchanged.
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

        private void OnSwitch(object sender, RoutedEventArgs e)
        {
            // The three type checks are independent; an owner of none of these types makes this
            // handler do nothing.
            if (this.Owner is OrderDetail)
            {
                (this.Owner as OrderDetail).FetchDataOld(this.Owner, null);
            }
            if (this.Owner is OrderRDetail)
            {
                (this.Owner as OrderRDetail).FetchDataOld(this.Owner, null);
            }
            if (this.Owner is OrderTDetail)
            {
                (this.Owner as OrderTDetail).FetchDataOld(this.Owner, null);
            }

        }

        private void GoBind(object sender, RoutedEventArgs e)
        {
            // The button caption picks the action: exactly "绑定" binds, and any other caption
            // unbinds.
            string bt = ((sender as Button).Content).ToString();
            bool? bConfirm = FunctionHelp.showConfirm("确定需" + (bt == "绑定" ? "绑定" : "解绑") + "吗?", this);
            // Only an explicit false cancels; a null answer goes ahead.
            if (bConfirm == false)
            {
                return;
            }
            PelroLor.Models.FetchData myData = (sender as Button).DataContext as PelroLor.Models.FetchData;
            // FIds is rebuilt by Emerge from the row id, the current list, the separator and a
            // flag that is 1 for bind and 0 for unbind.
            myvm.FIds = FunctionHelp.Emerge(myData.Id, myvm.FIds, ",", (bt == "绑定" ? 1 : 0));
            // FileInfor is the row type, a semicolon, then the id list: type "x" with ids "3,7"
            // gives "x;3,7", which RetMsg later returns.
            myvm.FileInfor = myData.type + ";" + myvm.FIds;
            string ext = FunctionHelp.GetFileExt(myData.name);
            // The name gets a fixed prefix and an (HHmmss) time stamp; when GetFileExt finds an
            // extension, it is removed and appended after the stamp, so if it returned ".stl" for
            // "a.stl" at 14:05:09 the result ends in "a(140509).stl".
            string fName = "口扫数据-" + myData.name + DateTime.Now.ToString("(HHmmss)");
            if (!String.IsNullOrEmpty(ext))
            {
                fName = "口扫数据-" + myData.name.Replace(ext, "") + DateTime.Now.ToString("(HHmmss)") + ext;
            }

            if (bt == "绑定")
            {
                // Append returns the updated array, which must be assigned back to Files.
                Files = Files.Append(new PelroLor.Models.File() { id = myData.Id, name = fName, filepath = myData.filepath });

            }
            else
            {
                // Only the first file with the row's id is removed; unbinding an id that is not in
                // Files leaves the array unchanged.
                PelroLor.Models.File ff = Files.FindFirst(item => item.id == myData.Id);
                if (ff != null)
                {
                    Files = Files.Remove(ff);
                }
            }
        }

        private void GoPreview(object sender, RoutedEventArgs e)
        {
            // The button's TabIndex is used as the record id appended to the preview address.
            FunctionHelp.showInfo2(new ReadHttp("http://login.scanportal.example/#/screen?id=" + (sender as Button).TabIndex.ToString(),""),this);
        }
    }
}
