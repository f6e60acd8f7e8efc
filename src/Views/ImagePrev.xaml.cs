/*
 * Shows one image in a window that can be zoomed, panned, rotated, downloaded or closed. The
 * scale, translate and rotate steps all act on the shared TransformGroup resource
 * "ImageTransformResource", reached by index as Children[0], [1] and [2], so that resource must
 * keep this order. Dragging uses two fields that hold state between the mouse handlers. The
 * window's DataContext is a nested view model that exposes a close command.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interactivity;
using PelroLor.Utils;
using Prism.Commands;
using Prism.Mvvm;

namespace PelroLor.Views
{
    /// <summary>
    /// ImagePrev.xaml 的交互逻辑
    /// </summary>
    public partial class ImagePrev : Window
    {
        string filename;
        /// <summary>
        /// Images wider than 1100 or taller than 900 switch myRecVb to Stretch.Uniform so they fit
        /// the view; smaller images keep the XAML stretch setting.
        /// </summary>
        public ImagePrev(string filename)
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            this.filename = filename;
            BitmapImage bi = new BitmapImage(new Uri(filename));
            // DownloadCompleted fires only when the image is fetched from a remote source, so this
            // repeats the size check once the real pixel size is known.
            bi.DownloadCompleted += (s, e) =>
            {
                if (bi.Width > 1100 || bi.Height > 900)
                {
                    this.myRecVb.Stretch = Stretch.Uniform;
                }
            };
            showimage.Source = bi;
            // The same check also runs right away, which covers images whose size is known as soon
            // as the BitmapImage is created; any exception here is ignored.
            try
            {
                if (bi.Width > 1100 || bi.Height > 900)
                {
                    this.myRecVb.Stretch = Stretch.Uniform;
                }
            }
            catch { }
            this.KeyDown += new KeyEventHandler(ModifyPrice_KeyDown);
            this.DataContext = new ImagePViewModel(this);
        }

        //键盘事件
        private void ModifyPrice_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Close();
            }
        }

        /// <summary>
        /// The Image built here is never added to the visual tree.
        /// </summary>
        private void printMenu_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Source = new BitmapImage(new Uri(this.filename, UriKind.RelativeOrAbsolute));
        }

        //旋转顺时针
        private void fix_RotateClockwise_Click(object sender, RoutedEventArgs e)
        {
            // Children[2] is the rotation; a center of (550, 450) is half of the 1100 by 900 size
            // limit, so each click turns 90 degrees about that point.
            RotateTransform rotateTransform = (MainPanel.FindResource("ImageTransformResource") as TransformGroup
                    ).Children[2] as RotateTransform;
            rotateTransform.CenterX = 550;
            rotateTransform.CenterY = 450;
            rotateTransform.Angle += 90;
        }

        //旋转逆时针
        private void fix_RotateCounterclockwise_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the clockwise handler but subtracts 90; the angle is not wrapped, so two
            // clicks give -180.
            RotateTransform rotateTransform = (MainPanel.FindResource("ImageTransformResource") as TransformGroup
                    ).Children[2] as RotateTransform;
            rotateTransform.CenterX = 550;
            rotateTransform.CenterY = 450;
            rotateTransform.Angle -= 90;
        }

        private void fix_exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The part of the path after the last "/" is passed to FunctionHelp.DownGet as the
        /// suggested name; an empty result skips the download, and a name with no "." gets ".png",
        /// so "scan" becomes "scan.png". The window closes either way.
        /// </summary>
        private void fix_download_Click(object sender, RoutedEventArgs e)
        {
            string fileName = FunctionHelp.DownGet(filename.Substring(filename.LastIndexOf("/") + 1));
            if (fileName != "" && fileName.IndexOf(".") < 0) fileName += ".png";
            if (fileName != "") FunctionHelp.DownFile(filename, fileName, sender,null);
            this.Close();
        }

        #region 移动图片
        // 是否处于拖动图片状态
        private bool m_IsMouseLeftButtonDown = false;
        // 前一个鼠标指针位置
        private Point m_PreviousMousePoint = new Point();

        /// <summary>
        /// Ends a drag: the rectangle gives up mouse capture and later moves no longer pan.
        /// </summary>
        private void MasterImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            if (rectangle == null) return;
            // 释放鼠标点
            rectangle.ReleaseMouseCapture();
            m_IsMouseLeftButtonDown = false;
        }

        /// <summary>
        /// Capturing the mouse keeps move events coming to the rectangle even when the pointer
        /// leaves it, and the stored start point is the origin of the first move delta.
        /// </summary>
        private void MasterImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            if (rectangle == null) return;
            // 捕捉鼠标
            rectangle.CaptureMouse();
            m_IsMouseLeftButtonDown = true;
            // 获取当前鼠标指针在 rectangle 这个 UIElement 元素中的坐标值
            m_PreviousMousePoint = e.GetPosition(rectangle);
        }

        private void MasterImage_MouseMove(object sender, MouseEventArgs e)
        {
            Rectangle rectangle = sender as Rectangle;
            if (rectangle == null) return;
            if (m_IsMouseLeftButtonDown)
            {
                this.DoImageMove(rectangle, e);
            }
        }

        // 核心方法之一
        private void DoImageMove(Rectangle rectangle, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;

            TranslateTransform translateTransformation = (MainPanel.FindResource("ImageTransformResource") as TransformGroup
                    ).Children[1] as TranslateTransform;

            Point pointNew = e.GetPosition(rectangle);
            translateTransformation.X += pointNew.X - m_PreviousMousePoint.X;
            translateTransformation.Y += pointNew.Y - m_PreviousMousePoint.Y;
            m_PreviousMousePoint = pointNew;
        }

        // 核心方法之一
        private void MasterImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScaleTransform scaleTransform = (MainPanel.FindResource("ImageTransformResource") as TransformGroup
                    ).Children[0] as ScaleTransform;
            scaleTransform.CenterX = 550;
            scaleTransform.CenterY = 450;
            scaleTransform.ScaleX += e.Delta * 0.001;
            scaleTransform.ScaleY += e.Delta * 0.001;
        }
        #endregion
        #region 伸缩图片
        /// <summary>
        /// The button's Tag picks the direction: "1" adds 0.1 to both axes, so 1.0 becomes 1.1, and
        /// any other Tag subtracts 0.1.
        /// </summary>
        private void fix_Size_Click(object sender, RoutedEventArgs e)
        {
            string myvalue = ((sender as Button).Tag).ToString();
            ScaleTransform scaleTransform = (MainPanel.FindResource("ImageTransformResource") as TransformGroup
                    ).Children[0] as ScaleTransform;
            scaleTransform.CenterX = 550;
            scaleTransform.CenterY = 450;
            if (myvalue == "1")
            {
                scaleTransform.ScaleX += 0.1;
                scaleTransform.ScaleY += 0.1;
            }
            else
            {
                scaleTransform.ScaleX -= 0.1;
                scaleTransform.ScaleY -= 0.1;
            }
        }
        #endregion
        /// <summary>
        /// Holds the window so that the MyEscape command can close it.
        /// </summary>
        public class ImagePViewModel
        {
            ImagePrev MyWin;
            public ImagePViewModel(ImagePrev mywin)
            {
                MyWin = mywin;
                MyEscape = new DelegateCommand<object>(OnEscape);
            }
            public DelegateCommand<object> MyEscape { get; set; }
            void OnEscape(object cmdParams)
            {
                MyWin.Close();
            }
        }
    }
}
