using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace RisCaptureLib
{
    /// <summary>
    /// 截取的区域图片
    /// </summary>
    public class ScreenCaputredEventArgs : EventArgs
    {
        public BitmapSource Bmp { get; private set; }

        public ScreenCaputredEventArgs(BitmapSource bmp)
        {
            Bmp = bmp;
        }
    }

    /// <summary>
    /// 选区右下角位置（left/top，相对屏幕左上角），供放置确定/取消按钮
    /// </summary>
    public class ScreenPosEventArgs : EventArgs
    {
        public Hashtable Position { get; private set; }

        public ScreenPosEventArgs(Hashtable position)
        {
            Position = position;
        }
    }

    /// <summary>
    /// 截图：遮罩全屏，拖出选区（可拖动、八个把手调大小），saveRect 取图，closeRect 放弃
    /// </summary>
    public class ScreenCaputre
    {
        private MaskWindow mask;

        public event EventHandler<ScreenCaputredEventArgs> ScreenCaputred;
        public event EventHandler ScreenCaputreCancelled;
        public event EventHandler<ScreenPosEventArgs> ScreenPos;

        /// <summary>
        /// 开始截图；timeOutSeconds 秒内未选区则取消；lastSize 为上次截图大小，单击即按此大小选区
        /// </summary>
        public void StartCaputre(int timeOutSeconds, Size? lastSize)
        {
            closeRect();
            mask = new MaskWindow(this, timeOutSeconds, lastSize);
            mask.Show();
            mask.Activate();
        }

        public void saveRect()
        {
            if (mask == null)
            {
                return;
            }
            BitmapSource bmp = mask.Cut();
            closeRect();
            if (bmp != null)
            {
                ScreenCaputred?.Invoke(this, new ScreenCaputredEventArgs(bmp));
            }
        }

        public void closeRect()
        {
            if (mask != null)
            {
                MaskWindow old = mask;
                mask = null;
                old.Close();
            }
        }

        internal void Cancel()
        {
            closeRect();
            ScreenCaputreCancelled?.Invoke(this, EventArgs.Empty);
        }

        internal void Pos(double left, double top)
        {
            Hashtable ht = new Hashtable();
            ht["left"] = left;
            ht["top"] = top;
            ScreenPos?.Invoke(this, new ScreenPosEventArgs(ht));
        }
    }

    /// <summary>
    /// 覆盖整个虚拟屏幕的遮罩，底图为开始时的屏幕截图
    /// </summary>
    internal class MaskWindow : Window
    {
        private readonly ScreenCaputre owner;
        private readonly Size? lastSize;
        private readonly BitmapSource screen;
        private readonly double scale;
        private readonly Canvas canvas = new Canvas();
        private readonly Path shade = new Path { Fill = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)), IsHitTestVisible = false };
        private readonly Rectangle frame = new Rectangle { Stroke = Brushes.DeepSkyBlue, StrokeThickness = 1, Fill = Brushes.Transparent, Cursor = Cursors.SizeAll, Visibility = Visibility.Collapsed };
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private Rect sel = Rect.Empty;
        private Point start;
        private Rect startSel;
        private bool moving;

        public MaskWindow(ScreenCaputre _owner, int timeOutSeconds, Size? _lastSize)
        {
            owner = _owner;
            lastSize = _lastSize;
            System.Drawing.Rectangle vs = System.Windows.Forms.SystemInformation.VirtualScreen;
            scale = vs.Width / SystemParameters.VirtualScreenWidth;
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(vs.Width, vs.Height))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(vs.Left, vs.Top, 0, 0, bmp.Size);
                }
                IntPtr hbmp = bmp.GetHbitmap();
                screen = Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hbmp);
            }
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            Cursor = Cursors.Cross;
            canvas.Background = new ImageBrush(screen);
            canvas.Children.Add(shade);
            canvas.Children.Add(frame);
            foreach (ResizeThumbPlacement placement in Enum.GetValues(typeof(ResizeThumbPlacement)))
            {
                if (placement != ResizeThumbPlacement.None)
                {
                    canvas.Children.Add(NewThumb(placement));
                }
            }
            Content = canvas;
            Draw();
            canvas.MouseLeftButtonDown += OnDown;
            canvas.MouseMove += OnMove;
            canvas.MouseLeftButtonUp += OnUp;
            MouseRightButtonUp += (s, e) => owner.Cancel();
            KeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    owner.Cancel();
                }
            };
            Closed += (s, e) => timer.Stop();
            timer.Interval = TimeSpan.FromSeconds(timeOutSeconds);
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                owner.Cancel();
            };
            timer.Start();
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        private Thumb NewThumb(ResizeThumbPlacement placement)
        {
            Thumb thumb = new Thumb { Width = 8, Height = 8, Tag = placement, Background = Brushes.DeepSkyBlue, Visibility = Visibility.Collapsed };
            switch (placement)
            {
                case ResizeThumbPlacement.LeftTop:
                case ResizeThumbPlacement.RightBottom:
                    thumb.Cursor = Cursors.SizeNWSE;
                    break;
                case ResizeThumbPlacement.RightTop:
                case ResizeThumbPlacement.LeftBottom:
                    thumb.Cursor = Cursors.SizeNESW;
                    break;
                case ResizeThumbPlacement.TopCenter:
                case ResizeThumbPlacement.BottomCenter:
                    thumb.Cursor = Cursors.SizeNS;
                    break;
                default:
                    thumb.Cursor = Cursors.SizeWE;
                    break;
            }
            thumb.DragDelta += OnResize;
            thumb.DragCompleted += (s, e) => ShowPos();
            return thumb;
        }

        private void OnResize(object sender, DragDeltaEventArgs e)
        {
            double l = sel.Left, t = sel.Top, r = sel.Right, b = sel.Bottom;
            string p = ((ResizeThumbPlacement)((Thumb)sender).Tag).ToString();
            if (p.StartsWith("Left")) { l = Math.Min(l + e.HorizontalChange, r - 1); }
            if (p.StartsWith("Right")) { r = Math.Max(r + e.HorizontalChange, l + 1); }
            if (p.EndsWith("Top") || p.StartsWith("Top")) { t = Math.Min(t + e.VerticalChange, b - 1); }
            if (p.EndsWith("Bottom") || p.StartsWith("Bottom")) { b = Math.Max(b + e.VerticalChange, t + 1); }
            sel = new Rect(new Point(l, t), new Point(r, b));
            Draw();
        }

        private void OnDown(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is Thumb)
            {
                return;
            }
            timer.Stop();
            start = e.GetPosition(canvas);
            moving = e.OriginalSource == frame;
            startSel = sel;
            if (!moving)
            {
                sel = new Rect(start, start);
            }
            canvas.CaptureMouse();
            Draw();
        }

        private void OnMove(object sender, MouseEventArgs e)
        {
            if (!canvas.IsMouseCaptured)
            {
                return;
            }
            Point cur = e.GetPosition(canvas);
            if (moving)
            {
                sel = new Rect(startSel.X + cur.X - start.X, startSel.Y + cur.Y - start.Y, startSel.Width, startSel.Height);
            }
            else
            {
                sel = new Rect(start, cur);
            }
            Draw();
        }

        private void OnUp(object sender, MouseButtonEventArgs e)
        {
            if (!canvas.IsMouseCaptured)
            {
                return;
            }
            canvas.ReleaseMouseCapture();
            if (!moving && sel.Width < 4 && sel.Height < 4)
            {
                sel = lastSize.HasValue ? new Rect(start.X, start.Y, lastSize.Value.Width / scale, lastSize.Value.Height / scale) : Rect.Empty;
            }
            Draw();
            ShowPos();
        }

        private void ShowPos()
        {
            if (!sel.IsEmpty)
            {
                owner.Pos(sel.Left, sel.Bottom + 4);
            }
        }

        private void Draw()
        {
            Rect full = new Rect(0, 0, Width, Height);
            bool has = !sel.IsEmpty;
            shade.Data = has ? new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(full), new RectangleGeometry(sel)) : (Geometry)new RectangleGeometry(full);
            frame.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
            if (has)
            {
                frame.Width = sel.Width;
                frame.Height = sel.Height;
                Canvas.SetLeft(frame, sel.Left);
                Canvas.SetTop(frame, sel.Top);
            }
            foreach (UIElement child in canvas.Children)
            {
                Thumb thumb = child as Thumb;
                if (thumb == null)
                {
                    continue;
                }
                thumb.Visibility = frame.Visibility;
                if (!has)
                {
                    continue;
                }
                string p = thumb.Tag.ToString();
                double x = p.StartsWith("Left") ? sel.Left : (p.StartsWith("Right") ? sel.Right : sel.Left + sel.Width / 2);
                double y = (p.EndsWith("Top") || p.StartsWith("Top")) ? sel.Top : ((p.EndsWith("Bottom") || p.StartsWith("Bottom")) ? sel.Bottom : sel.Top + sel.Height / 2);
                Canvas.SetLeft(thumb, x - 4);
                Canvas.SetTop(thumb, y - 4);
            }
        }

        /// <summary>
        /// 按选区从底图截取（像素）
        /// </summary>
        public BitmapSource Cut()
        {
            if (sel.IsEmpty)
            {
                return null;
            }
            Int32Rect px = new Int32Rect((int)Math.Max(0, sel.X * scale), (int)Math.Max(0, sel.Y * scale), 0, 0);
            px.Width = (int)Math.Min(sel.Width * scale - Math.Max(0, -sel.X * scale), screen.PixelWidth - px.X);
            px.Height = (int)Math.Min(sel.Height * scale - Math.Max(0, -sel.Y * scale), screen.PixelHeight - px.Y);
            if (px.Width <= 0 || px.Height <= 0)
            {
                return null;
            }
            return new CroppedBitmap(screen, px);
        }
    }
}
