/*
 * Code-behind for the main window. It creates a MainGViewModel as its data context and starts a
 * timer that checks for a date change and flushes memory. It also handles dragging, minimizing,
 * closing and the tab buttons, which swap between "0" and "1" background images and open child
 * windows through FunctionHelp. A TabControl selection change maps the tab to an operator type on
 * the view model and queues a reload. Closing sets a flag so the WebSocket Closed handler stops
 * reconnecting.
 */
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace PelroLor.Views
{
    /// <summary>
    /// MainG.xaml 的交互逻辑
    /// </summary>
    public partial class MainG : Window
    {
        /// <summary>
        /// Stays 0 until OnClosing sets it to 1; WebSocket_Closed reconnects only while it is 0.
        /// </summary>
        int closeing = 0; // -1:关窗进程开始
        public int RefLeft = 0; // 0:不刷新 1:读卡 2:出生具 3:植入具
        public string BindId = "";

        private Dictionary<string, int> ListMsg = new Dictionary<string, int>(); // 消息队列

        private int dispatchCs = 0;

        /// <summary>
        /// Ticks after one second, and then every hour once webSocket is non-null.
        /// </summary>
        private DispatcherTimer GCTimer = new DispatcherTimer();   // 垃圾回收

        /// <summary>
        /// 使用WebSocket绑定webQA
        /// </summary>
        public WebSocket4Net.WebSocket webSocket;

        private Chat ChatW;

        private MainGViewModel myvm;

        /// <summary>
        /// The highlighted tab button; ChangeTab sets it to the button named "Tab0" on its first
        /// call.
        /// </summary>
        private Button LastTag; // 上一次Tag按钮

        /// <summary>
        /// Captured at construction as yyyy-MM-dd, so CheckOtherDay sees a different string on the
        /// first tick after midnight.
        /// </summary>
        private string enterDate = DateTime.Now.ToString("yyyy-MM-dd");

        //锁定标识
        private string lastOid = "";

        public MainG()
        {
            InitializeComponent();

            this.Unloaded += OnUnLoaded;
            // This is an application-level event, so activating any window of the app runs
            // Current_Activated.
            Application.Current.Activated += Current_Activated;

            // mywin is set before DataContext, so the view model can already reach this window
            // when bindings first read it.
            myvm = new MainGViewModel();
            myvm.mywin = this;
            DataContext = myvm;

            // 垃圾回收
            GCTimer.Interval = TimeSpan.FromSeconds(1);
            // The timer starts before EventsRegistion attaches Tick. This is harmless, because
            // ticks run on this same dispatcher and cannot fire until the constructor returns.
            GCTimer.Start();

            EventsRegistion();
        }

        public void EventsRegistion()
        {
            GCTimer.Tick += OnGarbageCollection;
        }

        /// <summary>
        /// 卸载时关闭其他窗口
        /// </summary>
        private void OnUnLoaded(object sender, RoutedEventArgs e)
        {
            // The unloaded window is passed as sender, so CloseAll skips it while closing the
            // others.
            CloseAll("", sender);
        }

        // 关闭除指定外所有窗口
        private void CloseAll(string except, object sender)
        {
            // Skips the sender and any window whose Name contains a non-empty except; for example,
            // except "SPatPg" keeps a window named "SPatPg". Windows whose names contain LoginPg
            // or ReadWebPg are also kept. Exceptions from Close are swallowed so one failing
            // window does not stop the loop.
            foreach (Window window in Application.Current.Windows.OfType<Window>())
            {
                if (window != (Window)sender)
                {
                    try
                    {
                        if (except != "" && window.Name.IndexOf(except) >= 0)
                        {
                            continue;
                        }
                        if (window.Name.IndexOf("LoginPg") < 0 && window.Name.IndexOf("ReadWebPg") < 0)
                        {
                            window.Close();
                        }
                    }
                    catch { }
                }
            }
        }

        #region API
        /// <summary>
        /// 连接webSocket
        /// </summary>
        private void ConnectWebSocket()
        {
            // Opening is skipped when already open, so repeated calls do not reopen a live
            // connection.
            if (webSocket.State == WebSocket4Net.WebSocketState.Open)
            { return; }
            webSocket.Open();
        }

        /// <summary>
        /// 主动发送消息
        /// </summary>
        /// <param name="message"></param>
        private void SendMessage(string message)
        {
            // When the socket is not open, the message is dropped without any error or queuing.
            if (webSocket.State == WebSocket4Net.WebSocketState.Open)
            {
                webSocket.Send(message);
            }
        }

        /// <summary>
        /// webSocket关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WebSocket_Closed(object sender, EventArgs e)
        {
            // Reconnects after any close, except during window shutdown.
            if (closeing == 0)
            {
                ConnectWebSocket();
            }
        }

        #endregion

        #region 事件处理
        // 关窗,切换用户等处理
        private void CheckOtherDay()
        {
            string cDate = DateTime.Now.ToString("yyyy-MM-dd");
            if (enterDate != cDate)
            {
                myvm.CloseMain("1"); // 退出时间数据未关闭记录录入退出时间
                // Close and Shutdown are queued with BeginInvoke, so they run after the current
                // timer handler returns rather than inside it.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                { this.Close(); App.Current.Shutdown(); }));
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The flag is set before the socket is closed, so the resulting Closed event does not
            // reopen it.
            closeing = 1;
            if (webSocket != null && webSocket.State == WebSocket4Net.WebSocketState.Open)
            {
                webSocket.Close();
            }
            e.Cancel = false;
        }

        /// <summary>
        /// 垃圾回收事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGarbageCollection(object sender, EventArgs e)
        {
            // The date check runs before the memory flush. A day change therefore begins shutdown
            // on the same tick.
            CheckOtherDay();
            ClearMemory.FlushMemory();
            if (webSocket != null)
            {
                GCTimer.Interval = TimeSpan.FromHours(1);
                return;
            }
        }
        #endregion

        #region 窗体拖动等处理
        // 窗体拖动
        private void window_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove is only valid while the left button is down; WPF throws otherwise, hence
            // this check.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        // 退出
        private void OnExit(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 切换Tag
        private void ChangeTab(object sender, RoutedEventArgs e)
        {
            Button NewTag = sender as Button;
            int cIdx = 0;
            // With no previous selection, tab 0 is treated as the active tab.
            if (LastTag == null)
            {
                LastTag = ControlsSearchHelper.GetChildObject<Button>(this, "Tab0");
            }
            string tag = LastTag.Tag.ToString();
            // Re-clicking the active tab: "0" does nothing, while "1" and "3" reload. "2" reloads
            // only when UserSetPg is not already open. A cIdx of 0 returns with no change.
            if (LastTag == NewTag)
            {
                switch (tag)
                {
                    case "0":
                        break;
                    case "1":
                        cIdx = 1;   // 重新刷新
                        break;
                    case "2":
                        if (FunctionHelp.IsOpen("UserSetPg"))
                        {
                            cIdx = 0;
                        }
                        else
                        {
                            cIdx = 1;
                        }
                        break;
                    case "3":
                        cIdx = 1;
                        break;
                }
                if (cIdx == 0)
                {
                    return;
                }
            }
            // 恢复前一个Tag
            ImageBrush imgBr = new ImageBrush();
            // Inactive images end in "0.jpg" and active ones in "1.jpg"; for example, tag "2" uses
            // Images/mtab20.jpg and Images/mtab21.jpg.
            imgBr.ImageSource = new BitmapImage(new Uri("Images/mtab" + LastTag.Tag.ToString() + "0.jpg", UriKind.Relative));
            LastTag.Background = imgBr;

            tag = NewTag.Tag.ToString();
            if (tag != "3")
            {// 关闭附加子页
                // Tab 3 leaves other windows open. Tab 1 keeps SPatPg so the existing patient
                // window can be refreshed instead of recreated.
                CloseAll(tag == "1" ? "SPatPg" : "", this);
            }
            switch (tag)
            {
                case "0":
                    break;
                case "1":
                    // An existing SPatPg window is refreshed with "0"; otherwise a new
                    // PatientS("0", null) is shown.
                    Window pPstt = FunctionHelp.FindWin("SPatPg");
                    if (pPstt != null)
                    {
                        (pPstt as PatientS).Refresh("0");
                    }
                    else
                    {
                        FunctionHelp.showInfo2(new PatientS("0", null), this);
                    }
                    break;
                case "2":
                    // CloseOpen is called on the same window name before a new instance is shown.
                    FunctionHelp.CloseOpen("UserSetPg");
                    FunctionHelp.showInfo2(new UserSet(), this);
                    break;
                case "3":
                    // The config is read from AutoUpdater.config in the application base
                    // directory.
                    Config config = Config.LoadConfig(System.AppDomain.CurrentDomain.BaseDirectory + "\\AutoUpdater.config");
                    string fairyland;//包含用户标识
                    // Built as ServerA + "/" + group + ".html"; for example, UserType "1" gives
                    // ServerA/design.html. An unmatched type gives ServerA/.html.
                    fairyland = config.ServerA + "/" + getUDis() + ".html";
                    FunctionHelp.CloseOpen("ReadWebPg");
                    FunctionHelp.showInfo2(new ReadWeb(4, fairyland), this);
                    break;
            }
            // 设置当前Tag
            LastTag = NewTag;
            // NewTag is now LastTag, so this applies the active "1.jpg" image to the newly
            // selected button.
            imgBr = new ImageBrush();
            imgBr.ImageSource = new BitmapImage(new Uri("Images/mtab" + LastTag.Tag.ToString() + "1.jpg", UriKind.Relative));
            LastTag.Background = imgBr;
        }

        private string getUDis()
        { //用户分类设置区域
            string usrDis = "";
            // Types "0" and "3" share "clinic"; any type not listed returns an empty string.
            switch (myvm.UserType)
            {
                case "9":
                    usrDis = "audit";
                    break;
                case "0":
                case "3":
                    usrDis = "clinic";
                    break;
                case "1":
                    usrDis = "design";
                    break;
                case "2":
                    usrDis = "factory";
                    break;
                case "4":
                    usrDis = "company";
                    break;
            }
            return usrDis;
        }

        // 窗口最小化
        private void OnMinus(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 读取TAB数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSel(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested lists, so only events raised by the
            // TabControl itself pass this check.
            if (e.OriginalSource != sender) return; // 列表内的选择不重新加载
            TabControl tbc = sender as TabControl;
            int cIdx = 0;

            // 类型改变时加载
            if (myvm.TabIndex != (tbc.SelectedIndex + 1))
            {
                myvm.TabIndex = tbc.SelectedIndex + 1;
                myvm.CurPage = 1;
                // 0:下级检查 1:下级排程 2:手术协调 3:随访排程
                // OperatorType 4:术前检查 3:设计会议 2:统筹会议 1:术前会议
                switch (myvm.TabIndex)
                {
                    case 1:
                        myvm.OperatorType = "4";
                        break;
                    case 2: // 设计会议
                        myvm.OperatorType = "3";
                        break;
                    case 3: // 统筹会议
                        myvm.OperatorType = "2";
                        break;
                    case 4: // 术前会议
                        myvm.OperatorType = "1";
                        break;
                }
                cIdx = 1;
            }
            // GetUser runs on every accepted selection event, even when the tab is unchanged.
            myvm.GetUser();
            if (cIdx == 1)
            {
                // CheckLoaded is queued so it runs after the selection change has finished
                // processing.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    myvm.CheckLoaded();
                }));
            }
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // widthR equal to 0 means the ratios are unset, so sizing happens only on the first
            // load. The ratios compare the window to a 440 by 730 base, rounded to two places; a
            // width of 484 gives 1.1.
            if (FunctionHelp.widthR == 0)
            {
                FunctionHelp.widthR = (float)Math.Round(ActualWidth / 440, 2);
                FunctionHelp.heightR = (float)Math.Round(ActualHeight / 730, 2);
                FunctionHelp.leftM = -30;

                double height = System.Windows.SystemParameters.PrimaryScreenHeight;
                double top = ActualHeight;
                // A window taller than the screen is shrunk to the screen height minus 10 and the
                // caption height. Top is still computed from the old height; it then goes negative
                // and is reset to 0 below.
                if (height < top)
                {
                    this.Height = height - 10 - System.Windows.SystemParameters.CaptionHeight;
                }
                // Centres the window vertically and places it flush with the right edge of the
                // primary screen; for example, a 1080 screen and a 730 window give Top 175.
                Top = (height - top) / 2;
                Left = System.Windows.SystemParameters.PrimaryScreenWidth - ActualWidth;

                // Any top margin under 10 snaps to 0, pinning the window to the screen top.
                if (Top < 10)
                {
                    Top = 0;
                }

            }
        }

        // 术者选择
        private void OnOperator(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("OperatorLPg");
            FunctionHelp.showInfo2(new OperatorL(), this);
        }

        // 科室选择
        private void OnDepart(object sender, RoutedEventArgs e)
        {
            FunctionHelp.CloseOpen("DepartLPg");
            FunctionHelp.showInfo2(new DepartL(), this);
        }

        // 窗口激活
        private void Current_Activated(object sender, EventArgs e)
        {
            // While CipIng is 1, only PopCropPg is activated and the usual activation path is
            // skipped.
            if (FunctionHelp.CipIng == 1)
            {
                FunctionHelp.ActivateOpen("PopCropPg");
            }
            else
            {
                DoAct();
            }
        }
        private void DoAct()
        {
            // Passes null to ActivateOpen, then stops the taskbar flashing for this window.
            FunctionHelp.ActivateOpen(null);
            TaskBarAlert.StopFlashingWindow(this);
        }

        /// <summary>
        /// Pairs a BindData payload with a type string.
        /// </summary>
        private class BindInfor
        {
            public BindData data { get; set; }
            public string type { get; set; }
        }
    }

    #endregion
}
