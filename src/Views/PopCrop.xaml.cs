/*
 * Shows a topmost popup for one order that slides in from the right edge of the work area,
 * displays up to two receipt images stored under the application's OrderImg\<OId> folder, and lets
 * the user capture them with a global hotkey. Two hotkey registrations are made once the window
 * handle exists, and a message hook turns them into a call to OnClip, which opens a ScreenCut
 * window. SetClip is the path back after a capture: it clears the in-progress flag and reloads the
 * images. The clipdeal and hasClick flags are shared across these methods, and the
 * PopCroplViewModel records the check state and clears data on refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Input;
using PelroLor.ViewModels;
using PelroLor.Utils;

namespace PelroLor.Views
{
    public partial class PopCrop : Window
    {
        /// <summary>
        /// Win32 message id for a registered hotkey; its wParam carries the id passed at
        /// registration (100 or 101 here).
        /// </summary>
        private const int WM_HOTKEY = 0x0312;

        PopCroplViewModel myvm;

        public double TopFrom { get; set; }
        public string Title { get; set; }
        public string OId { get; set; }
        public string Content { get; set; }

        /// <summary>
        /// Set to 1 while a ScreenCut window is open from this popup, so repeated hotkey presses
        /// open only one; reset by SetClip.
        /// </summary>
        private int clipdeal = 0;
        public int clipnum = 0;
        private IntPtr myHandle;
        /// <summary>
        /// Becomes 1 once a check state has been chosen by hand or set by RefPic, after which
        /// RefPic no longer changes it.
        /// </summary>
        int hasClick = 0;

        public PopCrop(string title, string content, string oid, string hasUped, string hasCheck)
        {
            Title = title;
            Content = content;
            OId = oid;

            InitializeComponent();

            myvm = new PopCroplViewModel(oid, hasCheck);
            DataContext = myvm;

            this.Topmost = true;
            this.Loaded += this.NotificationWindow_Loaded;
            grid.MouseLeftButtonDown += (o, e) => { DragMove(); }; // 额外处理鼠界面外的点击拖动

            // Only the exact string "1" shows the txtUped text; any other value, including null,
            // leaves it at its XAML visibility.
            if (hasUped == "1")
            {
                txtUped.Visibility = Visibility.Visible;
            }
        }

        // 绑定esc事件
        private void MyEscape(object sender, CanExecuteRoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Slides the window out from its resting Left position to the right edge of the work
            // area and closes it only after the 500 ms animation completes.
            double ScreenWidth = SystemParameters.WorkArea.Right;
            // 滑动消失
            DoubleAnimation animation2 = new DoubleAnimation();
            animation2.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            animation2.Completed += (a, b) => { this.Close(); };
            animation2.From = ScreenWidth - (this as Window).ActualWidth;
            animation2.To = ScreenWidth;
            this.BeginAnimation(LeftProperty, animation2);
        }
        public void RefPic(int first)
        {
            // Both images are cleared first, so a file deleted since the last call no longer stays
            // on screen.
            pic1.Source = null;
            pic2.Source = null;
            // Counts how many of 1.png and 2.png were found, from 0 to 2.
            int n = 0;
            // 判断是否有图
            string imgFile = AppDomain.CurrentDomain.BaseDirectory + "OrderImg";
            if (System.IO.Directory.Exists(imgFile))
            {
                imgFile = imgFile + "\\" + OId + "\\";
                if (System.IO.File.Exists(imgFile + "1.png"))
                {
                    // 显示第一张小票
                    pic1.Source = FunctionHelp.GetBitmapImage(imgFile + "1.png");
                    n = n + 1;
                }

                if (System.IO.File.Exists(imgFile + "2.png"))
                {
                    // 显示第二张小票
                    pic2.Source = FunctionHelp.GetBitmapImage(imgFile + "2.png");
                    n = n + 1;
                }
            }

            // The check is set automatically only on a later refresh (first is 0), when no choice
            // was made yet, at least one image exists and the view model is not already "1"; e.g.
            // RefPic(0) after one capture with HsCheck "0" sets it to "1" once.
            if (first == 1 || hasClick == 1 || n == 0 || myvm.HsCheck == "1")
            {
                return;
            }

            myvm.HsCheck = "1";
            hasClick = 1;
            myvm.SetCheck("1");
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            tbTitle.Text = Title;
            tbContent.Text = Content;
            tbContent.ToolTip = Content;

            // Passing 1 loads the images without touching the check state.
            RefPic(1);

            // 滑动停止点
            var window = sender as Window;
            if (window == null) return;

            // 防止客户端更改屏幕像素曾至一下消失，引用工作区距离
            double ScreenWidth = SystemParameters.WorkArea.Right - 10;
            // TopFrom is set by the caller before showing; the window sits 160 units above it.
            window.Top = TopFrom - 160;

            // 滑动显示
            DoubleAnimation animation2 = new DoubleAnimation();
            animation2.Duration = new Duration(TimeSpan.FromMilliseconds(500));
            animation2.From = ScreenWidth;
            animation2.To = ScreenWidth - window.ActualWidth;
            window.BeginAnimation(LeftProperty, animation2);
        }

        private void OnClip()
        {
            if (clipdeal == 1)
            { return; }

            clipdeal = 1;

            // Closes any open window registered as "ScreenCutPg" before opening a new ScreenCut
            // bound to this order and this popup.
            FunctionHelp.CloseOpen("ScreenCutPg");
            ScreenCut pop1 = new ScreenCut(OId, this);
            pop1.Show();
            pop1.Topmost = true;
        }

        /// <summary>
        /// Called once a capture ends, allowing the next hotkey capture and reloading the images
        /// with first set to 0 so the check rule in RefPic can apply.
        /// </summary>
        public void SetClip()
        {
            clipdeal = 0;
            RefPic(0);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The handle only exists from OnSourceInitialized onward, which is why hotkeys and the
            // hook are set up here and not in the constructor; OnClose reuses it to unregister.
            myHandle = new WindowInteropHelper(this).Handle;

            uint f1 = 1;
            uint f2 = 2;
            // Registers Q twice under modifier values 1 and 2 with ids 100 and 101; both ids lead
            // to the same capture.
            HotKey.RegisterHotKey(myHandle, 100, (HotKey.KeyModifiers)f1, System.Windows.Forms.Keys.Q);
            HotKey.RegisterHotKey(myHandle, 101, (HotKey.KeyModifiers)f2, System.Windows.Forms.Keys.Q);

            var source = (HwndSource)PresentationSource.FromVisual(this);
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handle)
        {
            // The hotkey id is compared as a decimal string of wParam.
            string str = wParam.ToString();
            if (msg == WM_HOTKEY && (str == "101" || str == "100"))
            {  // 截图
                // FunctionHelp.CipIng is held at 1 only for the duration of OnClip, then set back
                // to 0.
                FunctionHelp.CipIng = 1;
                this.OnClip();
                FunctionHelp.CipIng = 0;
            }

            // Returns zero without setting handle, so every message, hotkeys included, still
            // reaches the normal window processing.
            return IntPtr.Zero;
        }

        // 页面关闭事件
        private void OnClose(object sender, CancelEventArgs e)
        {
            // Both ids must be unregistered while the handle is still valid, or the keys stay held
            // by this window.
            HotKey.UnregisterHotKey(myHandle, 100);
            HotKey.UnregisterHotKey(myHandle, 101);
        }

        // 重新截图
        private void OnRefresh(object sender, RoutedEventArgs e)
        {
            // Deletes both stored images for this order, ignoring any deletion error, then
            // reloads; with no files left RefPic returns before touching the check state, and the
            // view model is cleared.
            clipnum = 0;

            string imgFile = AppDomain.CurrentDomain.BaseDirectory + "OrderImg";
            if (System.IO.Directory.Exists(imgFile))
            {
                imgFile = imgFile + "\\" + OId + "\\";
                try
                {
                    if (System.IO.File.Exists(imgFile + "1.png"))
                    {
                        FunctionHelp.DeleteFile(imgFile + "1.png", 0);
                    }
                    if (System.IO.File.Exists(imgFile + "2.png"))
                    {
                        FunctionHelp.DeleteFile(imgFile + "2.png", 0);
                    }
                }
                catch { }
            }

            SetClip();
            myvm.ClearPro();
        }

        // 选定正确性
        private void SetCheck(object sender, RoutedEventArgs e)
        {
            // Marks a manual choice so later image reloads do not overwrite it; the radio button's
            // Tag is passed as the check value.
            hasClick = 1;
            myvm.SetCheck((sender as RadioButton).Tag.ToString());
        }
    }
}
