/*
 * Wraps a region screen capture for one order. When the window loads, it starts ScreenCaputre and
 * moves MyBord to the position the capture reports. A finished capture is saved as a PNG under
 * OrderImg\<OId>, and the file name comes from the owning PopCrop's clipnum counter. Escape, the
 * exit button, a cancelled capture and a saved capture all close the window. Closing also closes
 * the capture rectangle and calls MyWin.SetClip.
 */
using PelroLor.Utils;
using RisCaptureLib;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Size = System.Windows.Size;

namespace PelroLor.Views
{
    /// <summary>
    /// ScreenCut.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenCut : Window
    {
        private readonly ScreenCaputre screenCaputre = new ScreenCaputre();
        //上一次截图大小
        private Size? lastSize;
        public string OId { get; set; }
        public PopCrop MyWin { get; set; }
        public ScreenCut(string oid, object mywin)
        {
            this.OId = oid;
            // MyWin is null when mywin is not a PopCrop.
            MyWin = mywin as PopCrop;
            InitializeComponent();
            this.Topmost = true;
            screenCaputre.ScreenCaputred += OnScreenCaputred;
            screenCaputre.ScreenCaputreCancelled += OnScreenCaputreCancelled;
            screenCaputre.ScreenPos += OnScreenPos;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void OnScreenPos(object sender, ScreenPosEventArgs e)
        {
            Hashtable ht = e.Position;
            // The position table must hold "left" and "top" entries that double.Parse accepts;
            // otherwise this throws.
            this.MyBord.Margin = new Thickness(double.Parse(ht["left"].ToString()), double.Parse(ht["top"].ToString()), 0, 0);
            this.MyBord.Visibility = Visibility.Visible;
            this.Activate();
        }
        private void OnScreenCaputreCancelled(object sender, EventArgs e)
        {
            try
            {
                this.Show();
                this.Focus();
            }
            catch { }
            this.Close();
        }
        private void OnScreenCaputred(object sender, ScreenCaputredEventArgs e)
        {
            try
            {
                lastSize = new Size(e.Bmp.Width, e.Bmp.Height);
                this.Show();
                Bitmap bmp = FunctionHelp.ImageSourceToBitmap(e.Bmp);
                // The folder path is relative, so it resolves against the process's current
                // directory.
                string pathtw = "OrderImg\\" + OId;
                if (!Directory.Exists(pathtw))
                {
                    Directory.CreateDirectory(pathtw);
                }
                string ImgPath = pathtw + "\\" + "1.png";
                // The first capture (clipnum 0) is written to 1.png and bumps clipnum to 1. Every
                // later capture overwrites 2.png. Any exception, including a null MyWin, is only
                // logged, and the window still closes.
                if (MyWin.clipnum != 0)
                {
                    ImgPath = pathtw + "\\" + "2.png";
                }
                else
                {
                    MyWin.clipnum++;
                }
                //先判断是否有同名文件
                if (File.Exists(ImgPath))
                {
                    File.Delete(ImgPath);
                }
                bmp.Save(ImgPath);
            }
            catch (Exception ex)
            {
                FunctionHelp.Log("ErrorToothCut", ex.Message);
            }
            this.Close();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Blocks the UI thread for 300 ms before the capture starts.
            Thread.Sleep(300);
            screenCaputre.StartCaputre(30, lastSize);
        }

        private void OnSave(object sender, RoutedEventArgs e)
        {
            screenCaputre.saveRect();
        }
        private void OnExit(object sender, RoutedEventArgs e)
        {
            screenCaputre.closeRect();
            this.Close();
        }
        /// <summary>
        /// This overload is for the window's closing event, so every close path, including the
        /// Close calls above, runs SetClip on the owning PopCrop.
        /// </summary>
        private void OnExit(object sender, CancelEventArgs e)
        {
            screenCaputre.closeRect();
            MyWin.SetClip();
        }
    }
}
