/*
 * Code-behind for four views. UserSL is a paged user-list window: it wires the pager's ReadData to
 * DgRefresh and loads page 1. UserVersion and UserYY are pages that bind a view model, and
 * UserVersion also handles sign-out to a login window and version updates. Wait shows a message,
 * can close itself after a delay, and lets the user confirm stopping through
 * FunctionHelp.waitPause.
 */
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Drawing.Drawing2D;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PelroLor.Views
{
    /// <summary>
    /// UserSL.xaml 的交互逻辑
    /// </summary>
    public partial class UserSL : Window
    {
        UserSLViewModel myvm;
        public string RetMsg = string.Empty;
        public UserSL()
        {
            RetMsg = "";
            // The view model is created and set as DataContext before InitializeComponent, so XAML
            // bindings resolve against it from the start.
            this.myvm = new UserSLViewModel();
            this.DataContext = myvm;
            myvm.myPage = this;
            InitializeComponent();
            GridPaging.ReadData += new UserCtrl.DP.DgRefDelegate(DgRefresh);
            // Loads the first page at once; later pages arrive through GridPaging.ReadData.
            DgRefresh(1);
        }
        /// <summary>
        ///  点击取消
        /// </summary>
        void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        public void DgRefresh(int pageCur)
        {
            // The return value of GetUsers goes to the pager as the total. Setting ItemsSource to
            // null first makes the grid rebind even when Users is the same instance.
            int totals = myvm.GetUsers(pageCur);
            dgDataSource.ItemsSource = null;
            dgDataSource.ItemsSource = myvm.Users;
            // A pageCur of 0 redisplays the view model's current page.
            GridPaging.ShowPages(totals, myvm.PageSize, pageCur == 0 ? myvm.PageCur : pageCur);
        }
        public void initSels()
        {
            ucMultiSel.initSels(0);
        }
        private void GetForColor(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(dgDataSource);

            var dependencyObject = dgDataSource.InputHitTest(point) as DependencyObject;
            // Walks up the visual parents from the element under the mouse until it finds a
            // DataGridRow, then stores that row's Foreground brush string in dgDataSource.Tag.
            do
            {
                if (dependencyObject is DataGridRow)
                {
                    var brush = ((DataGridRow)dependencyObject).Foreground;
                    dgDataSource.Tag = brush.ToString();
                    break;
                }
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }
            while (dependencyObject != null);
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }
        private void ClearTxt(object sender, RoutedEventArgs e)
        {
            txtSearch.Text = "";
        }
        private void SetClinic(object sender, EventArgs e)
        {
            if (this.myvm == null) return;
            // The sender must be a ComboBox. Its trimmed text becomes ClinicName, except when
            // ClinicId is "0", where the name is left unchanged.
            if (myvm.ClinicId != "0")
            {
                myvm.ClinicName = (sender as ComboBox).Text.Trim() ;
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only resets IsEdit to "0"; no other view-model state is rolled back here.
            myvm.IsEdit="0";
        }
    }
    /// <summary>
    /// UserVersion.xaml 的交互逻辑
    /// </summary>
    public partial class UserVersion : Page, IBasePage
    {
        UserVersionViewModel myvm;
        public UserVersion()
        {
            this.myvm = new UserVersionViewModel();
            this.DataContext = myvm;
            InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {
        }
        private void Cancel(object sender, RoutedEventArgs e)
        {
            // The login window is shown before the owner window is closed, so a window stays open
            // throughout the switch.
            LoginM aa = new LoginM();

            Window aaa = FunctionHelp.GetWindow(this).Owner;
            FunctionHelp.showInfo2(aa, this);
            aaa.Close();
            FunctionHelp.DefaultW = null;//主窗口已关，提示框改由登录窗承载
        }
        private void SetVersion(object sender, RoutedEventArgs e)
        {
            DateTime timecd = DateTime.Parse("2025-03-22");
            DateTime timenow = DateTime.Now;

            // Warns when today's day of month equals the reference day or falls one or two days
            // before it, and GetTimeDiff with "MM" returns 3. In that case timecd.Day -
            // timenow.Day is 0, 1 or 2. The check runs even when no new version is entered.
            if (timenow.Day == timecd.Day || timenow.Day == timecd.Day - 1 || timenow.Day == timecd.Day - 2)
            {
                if (FunctionHelp.GetTimeDiff("MM", timecd, timenow) == 3)
                {
                    MessageBox.Show("Https于" + (timecd.Day - timenow.Day).ToString() + "天后到期！请通知管理员！");
                }
            }
            // Nothing is saved or shown when NewVersion is empty.
            if (string.IsNullOrEmpty(myvm.NewVersion)) return;
            myvm.SetVersion();
            FunctionHelp.ShowMsgBox("版本已更新为:V" + myvm.NewVersion, 5);
        }
    }
    /// <summary>
    /// UserYY.xaml 的交互逻辑
    /// </summary>
    public partial class UserYY : Page, IBasePage
    {
        UserYYViewModel myvm;
        public UserYY()
        {
            this.myvm = new UserYYViewModel();
            this.DataContext = myvm;
            InitializeComponent();
        }
        public void SetExtraData(object ExtraData)
        {
        }
    }
    /// <summary>
    /// Wait.xaml 的交互逻辑
    /// </summary>
    public partial class Wait : Window
    {
        private System.Windows.Threading.DispatcherTimer timer;
        public Wait()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen; ;
            InitializeComponent();
        }
        public void SetTitle(string myTitle, int EndSecond)
        {
            // Only "" falls back to the default please-wait text; null passes through unchanged.
            if (myTitle == "")
            {
                myTitle = "请稍候！";
            }
            // The title update is queued on the window's dispatcher, so it takes effect
            // asynchronously.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
            {
                txtTitle.Content = myTitle;
            }));
            // With EndSecond at 0 or less, no timer is created and the window stays open until it
            // is closed elsewhere.
            if (EndSecond > 0)
            {
                timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(EndSecond);
                timer.Tick += new EventHandler(Timer_Tick);
                timer.Start();
            }
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before closing so it cannot tick again.
            timer.Stop();
            this.Close();
        }
        private async void StopWait(object sender, MouseButtonEventArgs e)
        {
            // waitPause takes three values here: true while the confirmation is pending, false
            // when the user confirms, and null when the user declines. Task.Yield lets pending UI
            // work run before showConfirm is called.
            FunctionHelp.waitPause = true;
            await Task.Yield();
            bool? isSure = FunctionHelp.showConfirm("确定要终止吗?", this);
            if (isSure == true)
            {
                FunctionHelp.waitPause = false;
                FunctionHelp.hideWait(this.Owner, "");
            }
            else
            {
                FunctionHelp.waitPause = null;
            }
            await Task.Yield();
        }
        private void MyEscape(object sender, CanExecuteRoutedEventArgs e)
        {
            // This handler runs on a CanExecute query, so the query itself closes the window;
            // e.CanExecute is never set.
            this.Close();
        }
    }
}
