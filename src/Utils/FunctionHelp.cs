/*
 * Static helpers for the WPF client: layout printing and image export, window placement and dialog
 * plumbing, comma-list and position-code string handling, queued media playback, file, archive and
 * encrypted cache utilities, and uploads. Most string helpers split with f_split and rejoin with
 * ArrToStr. Dialog helpers share static state: widthR and heightR scale each dialog, DefaultW is a
 * lazily filled fallback owner, lastWin records opened window names, and showDeal, showWait and
 * hideWait share an overlay Grid whose Tag tracks nesting. Two MediaPlayer queues are drained by
 * PlayNext and released by the MediaEnded handler, and CheckOnLine schedules Reload on a timer to
 * restart the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PelroLor.Views;
using ImTools;
using Newtonsoft.Json;
using SevenZip;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;

namespace PelroLor.Utils
{
    /// <summary>
    /// Every member but GetListViewCellControl is static, so the playback flags, lastWin, waitPause
    /// and DefaultW are process-wide and shared by every window that calls in. No member takes a
    /// lock; PrintFull, SetDW, ShowMsgBox, ShowAlert and hideWait marshal part of their work
    /// through a Dispatcher themselves.
    /// </summary>
    public class FunctionHelp
    {
        #region property
        /// <summary>
        /// 2025-9-26 播放视频音频
        /// </summary>
        private static readonly MediaPlayer Player1 = new MediaPlayer();
        /// <summary>
        /// Player1 plays the numbered clips queued by PlayVideo from the relative Audio folder, and
        /// Player2 plays whatever path or URL PlayAudio queues. Each player has its own IsPlaying,
        /// IsPlayed and NeedPlay members, so the two queues run independently.
        /// </summary>
        private static readonly MediaPlayer Player2 = new MediaPlayer();
        /// <summary>
        /// Vedio是否正在播放
        /// </summary>
        public static bool IsPlaying1 { get; private set; } = false;
        /// <summary>
        /// Audie是否正在播放
        /// </summary>
        public static bool IsPlaying2 { get; private set; } = false;
        /// <summary>
        /// Vedio是否在计时
        /// </summary>
        public static bool IsPlayed1 { get; private set; } = true;
        /// <summary>
        /// Audio是否在计时
        /// </summary>
        public static bool IsPlayed2 { get; private set; } = true;
        /// <summary>
        /// Cleared by the first SetVolume call, which attaches the MediaEnded and MediaFailed
        /// handlers to both players; the flag keeps those handlers from being attached a second
        /// time on later plays.
        /// </summary>
        public static bool IsPlayFirst { get; private set; } = true;
        /// <summary>
        /// 待播放的
        /// </summary>
        public static List<string> NeedPlay1 { get; set; } = new List<string>();
        /// <summary>
        /// FIFO queues of pending items: PlayVideo and PlayAudio append at the end and PlayNext
        /// removes index 0 before opening it. Both have public setters, and PlayNext reads the
        /// property again on each recursion, so a replaced list is picked up on the next step.
        /// </summary>
        public static List<string> NeedPlay2 { get; set; } = new List<string>();

        /// <summary>
        /// 窗口缩放比例
        /// </summary>
        public static float widthR { get; set; }

        /// <summary>
        /// 窗口缩放比例
        /// </summary>
        public static float heightR { get; set; }
        /// <summary>
        /// 默认主的指定搜索的最后窗口
        /// </summary>
        public static string[] lastWin = new string[0];
        /// <summary>
        /// DefaultW 用于全局缺少Owner时使用
        /// </summary>
        public static System.Windows.Window DefaultW { get; set; }

        /// <summary>
        /// 连接cip数量
        /// </summary>
        public static int CipIng { get; set; }

        /// <summary>
        /// dpi是否为1.25，为1.25时需要调整table的行高
        /// </summary>
        public static double dpi { get; set; }

        /// <summary>
        /// dpi是否为1.25，为1.25时需要调整table的行高
        /// </summary>
        public static double leftM { get; set; }

        /// <summary>
        /// 从服务器更新时暂停解除wait
        /// </summary>
        public static bool? waitPause { get; set; } = null;

        /// <summary>
        /// 重启命令
        /// </summary>
        private static DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// One shared HttpClient serves every GetNetworkImageWidthAsync call instead of a client
        /// per request; it is never disposed and lives as long as the process.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();
        #endregion
        #region run
        /// <summary>
        /// 打印pdf
        /// </summary>
        /// <param name="pathStr"></param>
        /// <returns></returns>
        public static bool PrintHide(string pathStr)
        {
            // Hands the file to the shell with the Print verb and a hidden window, so the program
            // registered for that file type does the printing. The method returns true as soon as
            // Start returns, without waiting for the job; a missing file or any exception from
            // Start gives false.
            try
            {
                if (!File.Exists(pathStr))
                {
                    return false;
                }
                var process = new Process();
                process.StartInfo.FileName = pathStr;//打印文件类型都关联默认程序，如pdf是acrobat
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.Verb = "Print";//指定打印
                process.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 打印布局
        /// </summary>
        /// <param name="printGrid"></param>
        public static void PrintFull(Grid printGrid)
        {
            // The visual is built first from the grid's current ActualWidth and ActualHeight
            // scaled to fit A4, so the grid must already be laid out. The print call runs on the
            // grid's dispatcher only after the user confirms the dialog; cancelling prints
            // nothing.
            var tmpVisual = FormPic(printGrid);
            PrintDialog printDialog = new PrintDialog();
            if (printDialog.ShowDialog().GetValueOrDefault())
            {
                printGrid.Dispatcher.Invoke(new Action(() =>
                {
                    printDialog.PrintVisual(tmpVisual, "打印");
                }));
            }
        }

        /// <summary>
        /// 保存成png
        /// </summary>
        /// <param name="printGrid"></param>
        /// <param name="pathStr"></param>
        public static void DownFull(Grid printGrid, string pathStr)
        {
            // The bitmap is sized to the grid scaled to fit A4 at 96 DPI. For a 1000 x 1500 grid
            // the rate is min(793.7 / 1000, 1122.5 / 1500) = 0.7483, giving a 748 x 1122 PNG;
            // FormPic applies the same scale, so the render fills the bitmap.
            var rate = GetScale(printGrid);
            var bmp = new RenderTargetBitmap((int)(printGrid.ActualWidth * rate), (int)(printGrid.ActualHeight * rate), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(FormPic(printGrid));
            // FileMode.Create overwrites any existing file at pathStr.
            using (var fs = new FileStream(pathStr, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                encoder.Save(fs);
            }
        }

        /// <summary>
        /// Returns the factor that fits the grid inside an A4 page at 96 DPI (210 mm and 297 mm are
        /// 793.7 and 1122.5 pixels) while keeping its aspect ratio, by taking the smaller of the
        /// two axis ratios. A zero ActualWidth or ActualHeight makes that axis ratio positive
        /// infinity, so the other axis decides.
        /// </summary>
        private static double GetScale(Grid printGrid)
        {
            double a4Width = 793.7;    // A4 宽度（像素单位）
            double a4Height = 1122.5;  // A4 高度（像素单位）

            // 计算窗口和页面的比例关系
            double scaleX = a4Width / printGrid.ActualWidth;
            double scaleY = a4Height / printGrid.ActualHeight;
            return Math.Min(scaleX, scaleY);
        }

        /// <summary>
        /// 保存布局为图片
        /// </summary>
        /// <param name="printGrid"></param>
        private static DrawingVisual FormPic(Grid printGrid)
        {
            // 计算缩放比例，使布局适应A4纸大小
            double scale = GetScale(printGrid);
            // 创建 Drawing 对象
            DrawingVisual drawingVisual = new DrawingVisual();
            // A VisualBrush of the grid, whose Viewbox is the grid's full size in absolute units,
            // fills a rectangle of that same size, and the pushed ScaleTransform resizes the whole
            // drawing by the A4 factor from GetScale.
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                VisualBrush visualBrush = new VisualBrush(printGrid);
                visualBrush.Stretch = Stretch.Uniform;
                visualBrush.Viewbox = new Rect(0, 0, printGrid.ActualWidth, printGrid.ActualHeight);
                visualBrush.ViewboxUnits = BrushMappingMode.Absolute;
                // 设置缩放变换
                drawingContext.PushTransform(new ScaleTransform(scale, scale));
                // 添加矩形元素
                drawingContext.DrawRectangle(visualBrush, null, new Rect(0, 0, printGrid.ActualWidth, printGrid.ActualHeight));

            }
            return drawingVisual;
        }

        /// <summary>
        /// 计算窗口在屏幕上的位置
        /// </summary>
        /// <param name="mywin"></param>
        public static void SetCenter2(Window mywin)
        {
            // Centres the window on the primary screen from its current ActualHeight and
            // ActualWidth, so it must have been laid out first. A window taller or wider than the
            // screen is shrunk to the screen size less the caption size; because the offsets still
            // use the old size they go negative and are clamped to 0. Unlike SetCenter, the
            // horizontal offset is a fixed 24 rather than leftM.
            double screenH = SystemParameters.PrimaryScreenHeight;//屏幕高度
            double windH = mywin.ActualHeight;//窗口高度
            if (screenH < windH) mywin.Height = screenH - SystemParameters.CaptionHeight;
            // When leftM is positive the window is pushed 29 units lower; a 1080-high screen and
            // an 800-high window give 140 + 29 = 169.
            mywin.Top = (screenH - windH) / 2 + (leftM > 0 ? 29 : 0);//窗口距离屏幕上方的距离
            if (mywin.Top < 0)
            {
                mywin.Top = 0;
            }

            double screenW = SystemParameters.PrimaryScreenWidth;//屏幕宽度
            double windW = mywin.ActualWidth;//窗口宽度
            if (screenW < windW) mywin.Width = screenW - SystemParameters.CaptionWidth;
            // Example: a 1920-wide screen and a 1200-wide window give (1920 - 1200) / 2 + 24 =
            // 384.
            mywin.Left = (screenW - windW) / 2 + 24;//窗口距离屏幕左边距的距离
            if (mywin.Left < 0)
            {
                mywin.Left = 0;
            }
        }
        /// <summary>
        /// 计算窗口在屏幕上的位置
        /// </summary>
        /// <param name="mywin"></param>
        public static void SetCenter(Window mywin)
        {
            // Same vertical rule as SetCenter2; the horizontal position adds leftM instead of a
            // fixed 24, so a leftM of 0 gives exact centring.
            double screenH = SystemParameters.PrimaryScreenHeight;//屏幕高度
            double windH = mywin.ActualHeight;//窗口高度
            if (screenH < windH) mywin.Height = screenH - SystemParameters.CaptionHeight;
            mywin.Top = (screenH - windH) / 2 + (leftM > 0 ? 29 : 0);//窗口距离屏幕上方的距离
            if (mywin.Top < 0)
            {
                mywin.Top = 0;
            }

            double screenW = SystemParameters.PrimaryScreenWidth;//屏幕宽度
            double windW = mywin.ActualWidth;//窗口宽度
            if (screenW < windW) mywin.Width = screenW - SystemParameters.CaptionWidth;
            // Example: screen 1920, window 1200 and leftM 50 give 360 + 50 = 410.
            mywin.Left = (screenW - windW) / 2 + leftM;//窗口距离屏幕左边距的距离
            if (mywin.Left < 0)
            {
                mywin.Left = 0;
            }
        }

        /// <summary>
        /// 判断字符串主要是逗号还是-是否包含指定val
        /// </summary>
        /// <returns></returns>
        public static bool Contain(string val, string strs, string split = ",")
        {
            // Splits strs on split and looks for an element equal to val as a whole, so
            // Contain("1", "11,12") is false while Contain("12", "11,12") is true. Null or empty
            // strs splits to an empty list and yields false.
            if (f_split(strs, split).Contains(val))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 字符串后面相加
        /// </summary>
        /// <returns></returns>
        public static string Emerge(string vals, string strs, string split, int add)
        {
            // Both inputs are split with the same separator; add 1 appends each item of vals not
            // yet in strs, add 0 removes one matching occurrence per item, and any other value
            // changes nothing. The result is always joined with a comma whatever split was, so
            // Emerge("b,c", "a,b", ",", 1) gives "a,b,c" and Emerge("b", "a,b", ",", 0) gives "a".
            var Arr = f_split(vals, split);
            var Brr = f_split(strs, split);
            foreach (var item in Arr)
            {
                if (add == 1)
                {
                    if (!Brr.Contains(item))
                    {
                        Brr.Add(item);
                    }
                }
                if (add == 0)
                {
                    if (Brr.Contains(item))
                    {
                        Brr.Remove(item);
                    }
                }
            }
            return ArrToStr(Brr, ",");
        }

        /// <summary>
        /// 字符串打印预览
        /// </summary>
        public static bool PrintImg(string pathStr, System.Drawing.Bitmap mybmp, System.Windows.DependencyObject sender)
        {
            // Loads the PrintView FixedPage from XAML and puts either the file at pathStr or the
            // given bitmap into its photo Image; an empty pathStr means the bitmap is used. The
            // page is saved through FileHelper.SaveXPS, and the path returned by GetXPSFromDialog
            // is what PrintWindow opens.
            var page = (FixedPage)Application.LoadComponent(new Uri("../Views/PrintView.xaml", UriKind.Relative));
            var pho = page.FindName("photo") as System.Windows.Controls.Image;
            if (string.IsNullOrEmpty(pathStr))
            {
                pho.Source = BitmapToBitmapImage(mybmp);
            }
            else
            {
                pho.Source = new BitmapImage(new Uri(pathStr, UriKind.RelativeOrAbsolute));
            }

            FileHelper.SaveXPS(page);
            var xPSPath = FileHelper.GetXPSFromDialog();
            PrintWindow printWindow = new PrintWindow();
            printWindow.fixedDocFile = xPSPath;
            // The owner is the sender itself when it is a Window, otherwise its nearest parent
            // Window; a failure to set it is ignored and the preview opens unowned. Every path
            // that does not throw returns true.
            var isWin = sender is Window;
            try
            {
                if (isWin)
                {
                    printWindow.Owner = (Window)sender;
                }
                else
                {
                    printWindow.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch (Exception) { }
            printWindow.Show();
            return true;
        }

        /// <summary>
        /// 字符串分拆
        /// </summary>
        /// <param name="findStr"></param>
        public static ArrayList f_split(string findStr, string replaceStr = ",")
        {
            // Null or empty input gives an empty list rather than one empty element.
            if (string.IsNullOrEmpty(findStr))
            {
                return new ArrayList();
            }
            char[] rCh = replaceStr.ToCharArray();
            // To split on a separator of any length, existing @ characters are first hidden behind
            // a placeholder token, the separator is rewritten to @, and after splitting on @ the
            // placeholder is turned back into @ in each element. With ",", "a,b@c" splits into "a"
            // and "b@c". When the separator is @ itself the input is split directly.
            if (replaceStr != "@")
            {
                findStr = findStr.Replace("@", "highflytplit");//防止bug
                findStr = findStr.Replace(replaceStr, "highflysplit");
                findStr = findStr.Replace("highflysplit", "@");
            }
            // Empty pieces are kept: "a,,b" gives three elements with an empty middle one and "a,"
            // gives "a" and an empty string, which checkIns skips.
            string[] strArr = findStr.Split("@");
            findStr = "";
            ArrayList isArr = new ArrayList();
            for (int a = 0; a < strArr.Length; a++)
            {
                isArr.Add(strArr[a].Replace("highflytplit", "@").ToString());
            }
            return isArr;
        }
        /// <summary>
        /// 比较输入框变化
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int getDiff(string a, string b)
        {
            // Walks both strings from the start and stops at the end of the shorter one or at the
            // first differing character; same holds the loop index from the last matching step,
            // and a null a throws on Length.
            string[] array = new string[] { a, b };
            int length = array[0].Length;          //返回第一个字符串的长度  
            int same = 0;                          //相同的字符的个数  
            for (int i = 0; i < length; i++)      //以为着相同的字符不能超过较短字符串的长度短的  
            {
                if (i == array[1].Length)         //第二个字符串的长度（当第二个字符串的长度小于第一个的时候，为真）  
                {
                    break;
                }
                if (array[0].Substring(i, 1) != array[1].Substring(i, 1))          //如果相同的字符不相等的时候  
                {
                    break;
                }
                same = i;                         //相同的字符个数逐步加一操作  
            }
            return same;
        }

        /// <summary>
        /// 寻找新增部分
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static string[] getExtra(string a, string b, string sep)
        {
            // Returns, in b's order, the elements of b (split on sep) that do not occur in a;
            // duplicates in b are kept. ImTools' Append returns a new array each time. Example:
            // getExtra("1,2", "2,3,3", ",") gives ["3", "3"].
            string[] tmp = new string[0];
            ArrayList Arr = f_split(a, sep);
            ArrayList Brr = f_split(b, sep);
            foreach (string item in Brr)
            {
                if (!Arr.Contains(item))
                {
                    tmp = tmp.Append(item);
                }
            }
            return tmp;
        }

        /// <summary>
        /// 去掉,号
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static string getReg(string a)
        {
            // Only one leading comma is removed: ",,a" becomes ",a", and commas elsewhere stay.
            if (a.IndexOf(",") == 0)
            {
                return a.Substring(1);
            }
            return a;
        }

        /// <summary>
        /// 获取消息编号
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static string GetOId(int a, int b)
        {
            // Orders the two ids smallest first so both directions of a pair give the same key:
            // GetOId(7, 3) and GetOId(3, 7) both give "3,7".
            var myOID = (a > b ? b : a).ToString() + "," + (a < b ? b : a).ToString();
            return myOID;
        }

        /// <summary>
        /// 获取状态名称
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetStatusName(string val)
        {
            // Maps the status codes "-1" and "1" to "12" to display names; any other code,
            // including null, gives an empty string.
            string tmp = "";
            switch (val)
            {
                case "-1":
                    tmp = "删除";
                    break;
                case "1":
                    tmp = "待接手";
                    break;
                case "2":
                    tmp = "待审核";
                    break;
                case "3":
                    tmp = "设计待接单";
                    break;
                case "4":
                    tmp = "设计中";
                    break;
                case "5":
                    tmp = "工厂待接单";
                    break;
                case "6":
                    tmp = "制作中";
                    break;
                case "7":
                    tmp = "加工登记中";
                    break;
                case "8":
                    tmp = "拒绝通过";
                    break;
                case "9":
                    tmp = "已完成";
                    break;
                case "10":
                    tmp = "设计师退单";
                    break;
                case "11":
                    tmp = "加工厂退单";
                    break;
                case "12":
                    tmp = "审核员待问";
                    break;
            }
            return tmp;
        }

        /// <summary>
        /// 获取状态名称
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetTestName(string val1, string val2, string pre)
        {
            // val1 "1" gives pre plus 试戴; any val2 other than "0" then replaces that with pre plus
            // 试回, followed by 试戴 when the first step produced text. Example: ("1", "1", "X") gives
            // "X试回试戴", ("0", "2", "X") gives "X试回", and ("0", "0", "X") gives an empty string.
            string tmp = "";
            switch (val1)
            {
                case "0":
                    tmp = "";
                    break;
                case "1":
                    tmp = pre + "试戴";
                    break;
            }
            if (val2 != "0")
            {
                tmp = pre + "试回" + (tmp == "" ? "" : "试戴");
            }
            return tmp;
        }

        /// <summary>
        /// 取父节点－－可视树
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DependencyObject GetParentFromVisualTree<T>(object source)
        {
            // Starts at source itself, so a source that is already a T is returned; otherwise it
            // climbs VisualTreeHelper parents until a T or the root. A source that is not a
            // UIElement, or no T above it, gives null.
            DependencyObject parent = source as UIElement;
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// 取父节点－－逻辑树
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static DependencyObject GetParentFromMenu(object sender)
        {
            // For a MenuItem whose logical parent is a ContextMenu, this returns the element that
            // menu was opened on, read from the menu's placement target.
            return ContextMenuService.GetPlacementTarget(LogicalTreeHelper.GetParent(sender as MenuItem));
        }

        /// <summary>
        /// 取两个时间的间隔
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int GetTimeDiff(string tp, DateTime t1, DateTime t2)
        {
            // "yy" and "MM" compare calendar fields only, so two times minutes apart across a year
            // boundary give 1 for both. "dd" is whole days of t2 - t1, while "HH", "mm" and "ss"
            // are TimeSpan components, not totals: for t2 26 hours after t1, "dd" gives 1 and "HH"
            // gives 2. Any other tp gives DateTime.Compare's result, negative when t1 is earlier.
            switch (tp)
            {
                case "yy":
                    return t2.Year - t1.Year;
                case "MM":
                    return (t2.Year - t1.Year) * 12 + t2.Month - t1.Month;
                case "dd":
                    return (t2 - t1).Days;
                case "HH":
                    return (t2 - t1).Hours;
                case "mm":
                    return (t2 - t1).Minutes;
                case "ss":
                    return (t2 - t1).Seconds;
                default:
                    return DateTime.Compare(t1, t2);
            }
        }

        /// <summary>
        /// 转换为北京时间
        /// </summary>
        /// <param name="utc"></param>
        /// <returns></returns>
        static public string utc2beijing(string utc_datetime)
        {
            // Expects text with a 'T' between date and time and a closing 'Z'; the time is cut
            // between them, parsed with no time zone and shifted by eight hours, so 16:30:00
            // becomes 00:30:00 on the next day. Fractional seconds are parsed and then dropped by
            // the output format, and a string without 'T' or 'Z' makes Substring throw.
            int T_index = utc_datetime.IndexOf('T');
            int Z_index = utc_datetime.IndexOf('Z');
            string UTC_date = utc_datetime.Substring(0, T_index);
            string UTC_time = utc_datetime.Substring(T_index + 1, Z_index - T_index - 1);
            DateTime dt = DateTime.Parse(UTC_date + " " + UTC_time);
            dt = dt.AddHours(8);
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 计算总数
        /// </summary>
        /// <param name="_val"></param>
        /// <param name="_exclude"></param> 
        public static int ComputeNum(string _val, string _exclude = "")
        {
            // _exclude carries an extra count that may be followed by the 数量变化 marker; only the
            // text before the marker is kept, and anything that is then empty or not numeric
            // counts as 0. A marker at position 0 is not cut, so that text is non-numeric and
            // becomes 0.
            if (string.IsNullOrEmpty(_exclude))
            {
                _exclude = "";
            }
            if (_exclude.IndexOf("数量变化") > 0)
            {
                _exclude = _exclude.Substring(0, _exclude.IndexOf("数量变化"));
            }
            if (string.IsNullOrEmpty(_exclude) || !ChkIsNumber(_exclude))
            {
                _exclude = "0";
            }
            int tmp = 0;
            // An empty _val returns 0 here, before the minimum of 1 below is applied.
            if (string.IsNullOrEmpty(_val))
            {
                return tmp;
            }
            ArrayList oneArr = f_split(_val, ",");
            foreach (string item in oneArr)
            {
                // Each comma item counts as one unless it is a range: a plain item, or one
                // starting or ending with "-", adds 1. A range in one letter group adds the span
                // of its digits, "A3-A5" gives |3 - 5| + 1 = 3; a range across groups adds both
                // digits, "A2-B3" gives 2 + 3 = 5. Only the second character of each end is read,
                // so each end is one letter and one digit.
                if (item.IndexOf("-") == -1 || item.EndsWith("-") || item.StartsWith("-"))
                {
                    tmp += 1;
                }
                else
                {
                    ArrayList iArr = f_split(item, "-");
                    if (iArr[0].ToString() != "")
                    {
                        int i1 = int.Parse(iArr[0].ToString().Substring(1, 1));
                        int i2 = int.Parse(iArr[1].ToString().Substring(1, 1));
                        if (iArr[0].ToString().Substring(0, 1) == iArr[1].ToString().Substring(0, 1))
                        {
                            tmp += Math.Abs(i1 - i2) + 1;
                        }
                        else
                        {
                            tmp += i1 + i2;
                        }
                    }
                }
            }
            // The extra count is added and the total is raised to at least 1. Example: _val
            // "A1,A3-A5" with _exclude "2数量变化" gives 1 + 3 + 2 = 6.
            tmp += int.Parse(_exclude);
            if (tmp < 1)
            {
                tmp = 1;
            }
            return tmp;
        }

        /// <summary>
        /// 检查位置
        /// </summary>
        /// <param name="_val"></param>
        /// <param name="_exclude"></param> 
        public static int checkIdx(string checkVal, ArrayList myBrr)
        { 
            // Linear search comparing each element's ToString with checkVal; returns the first
            // matching index, or -1. A null element throws.
            int yyIdx = -1;
            for (int i = 0; i < myBrr.Count; i++)
            {
                if (checkVal == myBrr[i].ToString())
                {
                    yyIdx = i;
                    break;
                }
            }
            return yyIdx;
        }

        /// <summary>
        /// 检查是否图片附件
        /// </summary>
        /// <param name="f_link"></param>
        /// <returns></returns>
        public static bool checkPic(string fileEx)
        {
            // A value that does not start with a dot is cut to its last dot onward, so "photo.JPG"
            // becomes ".JPG"; with no dot the whole value is kept and the next test returns false.
            // The extension must then equal one of five lower-case names exactly, so ".JPG" is
            // rejected.
            if (!fileEx.StartsWith("."))
            {
                fileEx = fileEx.Substring(Math.Max(0, fileEx.LastIndexOf(".")));
            }
            if (!fileEx.StartsWith("."))
            {
                return false;
            }
            if (fileEx == ".bmp" || fileEx == ".jpg" || fileEx == ".png" || fileEx == ".jpeg" || fileEx == ".gif")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 检查是否图片附件
        /// </summary>
        /// <param name="f_link"></param>
        /// <returns></returns>
        public static bool checkPic2(string fileEx)
        {
            // Same extension cut as checkPic, but the test is a substring search, so ".jpeg",
            // ".pngx" or a value already starting with a dot and carrying more text, such as
            // ".png?x=1", are accepted. Matching is still case-sensitive.
            if (!fileEx.StartsWith("."))
            {
                fileEx = fileEx.Substring(Math.Max(0, fileEx.LastIndexOf(".")));
            }
            if (!fileEx.StartsWith("."))
            {
                return false;
            }
            if (fileEx.IndexOf(".bmp") >= 0 || fileEx.IndexOf(".jpg") >= 0 || fileEx.IndexOf(".png") >= 0 || fileEx.IndexOf(".jpeg") >= 0 || fileEx.IndexOf(".gif") >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将图片ArrayList加入或移除
        /// </summary> 
        public static ArrayList AddAList(int Add, string val, ArrayList listVal)
        {
            // Add 1 only ever adds and Add 0 only ever removes; any other value toggles, removing
            // val when present and adding it when absent. The same list instance is modified and
            // returned, and only the first equal element is removed.
            if (listVal.Contains(val))
            {
                if (Add != 1)
                {
                    listVal.Remove(val);
                }
            }
            else
            {
                if (Add != 0)
                {
                    listVal.Add(val);
                }
            }
            return listVal;
        }

        /// <summary>
        /// 播放结束事件
        /// </summary>
        private static void MediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            // Handles both MediaEnded and MediaFailed for both players. Setting IsPlayed back to
            // true releases the wait loop in PlayNext for that player; Stop and Close then release
            // the media before the next Open.
            var nowPlay = sender as MediaPlayer;
            if ((sender as MediaPlayer) == Player1)
            {
                IsPlayed1 = true;
            }
            else
            {
                IsPlayed2 = true;
            }
            nowPlay.Stop();
            nowPlay.Close();
        }

        /// <summary>
        /// 递归播放下一个，直接文件用相对游齿端路径
        /// </summary>
        private static async Task<bool> PlayNext(int seq)
        {
            // Takes the head of the chosen queue, waits for the previous item on the same player
            // to finish, opens and starts it, then recurses while items remain. The wait polls
            // IsPlayed every 3 seconds up to 3 times, so an item that never raises MediaEnded or
            // MediaFailed holds the next one back for at most 9 seconds before it is opened
            // anyway.
            var NeedPlay = seq == 1 ? NeedPlay1 : NeedPlay2;
            if (NeedPlay.Count == 0)
            {
                return true; // 播放队列为空，停止递归
            }
            var Player = seq == 1 ? Player1 : Player2;
            string nextFile = NeedPlay[0];
            // The item is removed before it is played, so a failure below drops it rather than
            // retrying it.
            NeedPlay.RemoveAt(0);

            try
            {
                int cs = 0;//最多等9秒
                if (seq == 1)
                {
                    while (!IsPlayed1 && cs < 3)
                    {
                        await Task.Delay(3000);
                        cs++;
                    }
                }
                if (seq == 2)
                {
                    while (!IsPlayed2 && cs < 3)
                    {
                        await Task.Delay(3000);
                        cs++;
                    }
                }
                //添加路径与赋值  指定路径为你本地wav文件路径  
                if (seq == 1)
                {
                    // IsPlayed is cleared before Open so the next PlayNext call waits until this
                    // item ends. Player 1 builds a relative path from the item, so "5" becomes
                    // Audio/v5.mp3; player 2 takes the item as a path or URL.
                    IsPlayed1 = false;
                    Player.Open(new System.Uri($"Audio/v{nextFile}.mp3", UriKind.Relative));
                }
                else
                {
                    IsPlayed2 = false;
                    Player.Open(new System.Uri($"{nextFile}", UriKind.RelativeOrAbsolute));
                }
                // SetVolume attaches the end handlers on first use and sets both volumes to 0.99;
                // errors from Open or Play are only logged and the queue carries on.
                SetVolume();
                System.Threading.Thread.Sleep(10);
                Player.Play();
            }
            catch (Exception ex)
            {
                Log("play", ex.Message);
            }

            // 递归调用，直到播放完成
            if (NeedPlay.Count > 0)
            {
                // Each recursion returns true only when the queue is empty at its end; on false
                // the call is made once more, which continues with the next queued item.
                if (!await PlayNext(seq))
                {
                    // 如果播放失败，重试一次
                    await PlayNext(seq);
                }
            }
            // Reports whether this player's queue was emptied; PlayVideo and PlayAudio ignore the
            // value.
            return NeedPlay.Count == 0;
        }

        /// <summary>
        /// 设置音量
        /// </summary>
        private static async void SetVolume()
        {
            // The handlers are attached only once, guarded by IsPlayFirst; the method is async
            // void but contains no await, so it runs to completion synchronously.
            if (IsPlayFirst)
            {
                IsPlayFirst = false;
                Player1.MediaEnded += new EventHandler(MediaPlayer_MediaEnded);
                Player1.MediaFailed += new EventHandler<ExceptionEventArgs>(MediaPlayer_MediaEnded);
                Player2.MediaEnded += new EventHandler(MediaPlayer_MediaEnded);
                Player2.MediaFailed += new EventHandler<ExceptionEventArgs>(MediaPlayer_MediaEnded);
            }
            //设置声音(0~1)
            Player1.Volume = 0.99;
            Player2.Volume = 0.99;
        }

        /// <summary>
        /// 播放视频
        /// </summary>
        public static async void PlayVideo(string playnum)
        {
            // The item always joins the queue; if a drain for player 1 is already running
            // (IsPlaying1), the item is left to that drain, so only the first caller starts
            // PlayNext. IsPlaying1 is cleared when the whole recursive drain returns.
            NeedPlay1.Add(playnum);
            if (NeedPlay1.Count == 0 || IsPlaying1)
            {
                return;
            }
            IsPlaying1 = true;
            await PlayNext(1);
            IsPlaying1 = false;
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        public static async void PlayAudio(string audioUrl)
        {
            // Same queueing rule as PlayVideo, for player 2 and NeedPlay2.
            NeedPlay2.Add(audioUrl);
            if (NeedPlay2.Count == 0 || IsPlaying2)
            {
                return;
            }
            IsPlaying2 = true;
            await PlayNext(2);
            IsPlaying2 = false;
        }

        /// <summary>
        /// 获取窗口的位置
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <returns></returns>
        public static System.Drawing.Rectangle GetWindowRectangle(Window mainWindow)
        {
            // Each value is truncated by the int casts, so a Left of 10.9 becomes 10; ActualWidth
            // and ActualHeight are 0 for a window not yet laid out.
            return new System.Drawing.Rectangle((int)mainWindow.Left, (int)mainWindow.Top, (int)mainWindow.ActualWidth, (int)mainWindow.ActualHeight);
        }

        /// <summary>
        /// json数据转换成Table 返回Table
        /// </summary>
        public static DataTable JsonToTable(string json, ArrayList colName)
        {
            // Every occurrence of the text null in the input is replaced with an empty JSON string
            // before parsing, so null fields read back as empty strings.
            json = json.Replace("null", "\"\"");
            DataTable dt = new DataTable();
            try
            {
                // The input must be a JSON array, and each element is re-read as a dictionary. An
                // element with no keys stops the import and returns the rows built so far.
                ArrayList items = JsonConvert.DeserializeObject<ArrayList>(json);
                if (items.Count > 0)
                {
                    foreach (var aa in items)
                    {
                        var result = JsonConvert.DeserializeObject<Dictionary<string, object>>(aa.ToString().Replace("\r\n  \"", "\""));
                        if (result.Keys.Count == 0)
                        {
                            return dt;
                        }
                        //定义集合
                        if (dt.Columns.Count == 0)
                        {
                            // Columns are created once, from colName in that order, all typed
                            // string ("string".GetType() is typeof(string)).
                            foreach (string item in colName)
                            {
                                dt.Columns.Add(item, "string".GetType());
                            }
                        }
                        //定义一行
                        DataRow dr = dt.NewRow();
                        foreach (string record in colName)
                        {
                            // A column name with a dot, such as "a.b", reads the nested object
                            // under "a" and takes its key "b"; before the nested text is parsed
                            // again, doubled braces are collapsed and line breaks before quoted
                            // keys are removed.
                            if (record.IndexOf(".") > 0)
                            {
                                var obkey = result[f_split(record, ".")[0].ToString()].ToString().Replace("{{", "{").Replace("}}", "}").Replace("\r\n  \"", "\""); 
                                if (!string.IsNullOrEmpty(obkey))
                                {
                                    var obkeyR = JsonConvert.DeserializeObject<Dictionary<string, object>>(obkey);
                                    if (obkeyR != null)
                                    {
                                        dr[record] = obkeyR[f_split(record, ".")[1].ToString()].ToString(); ;
                                    }
                                }
                            }
                            else
                            {
                                // A missing key throws; the catch below swallows it, so the table
                                // keeps the rows completed before the failing element.
                                dr[record] = result[record].ToString();
                            }
                        }
                        //将一行添加到集合进去
                        dt.Rows.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                var aa = ex.Message;
            }
            return dt;
        }

        /// <summary>
        /// 本地导出
        /// </summary>
        /// <param name="OrderSh"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public static bool Export(object OrderSh, string fileName, string title, string colName, string numcols)
        {
            try
            {
                // The model is serialised to JSON, flattened into a string table over the columns
                // in colName, and written with the titles from title; numcols is passed through to
                // ExcelHelper. Any exception is logged and reported as false.
                DataTable dt = JsonToTable(ModelToJson(OrderSh), f_split(colName, ","));
                return ExcelHelper.Export(fileName, f_split(title, ","), f_split(colName, ","), dt, "", "", numcols);
            }
            catch (Exception ex)
            {
                Log("ErrorExport.txt", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 模板导出
        /// </summary>
        /// <param name="OrderSh"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static void ExportModel(object OrderSh, string fileName, string title, string colName, string ModelFile, string ModelSheet)
        {
            // Asks for a target file first; cancelling returns before any work. Errors from the
            // template export are logged, not reported, since the method returns nothing.
            string filename = DownGet(fileName);
            if (filename == "")
            {
                return;
            }
            try
            {
                DataTable dt = JsonToTable(ModelToJson(OrderSh), f_split(colName, ","));
                ExcelHelper.ExportModel(filename, f_split(title, ","), f_split(colName, ","), dt, ModelFile, ModelSheet);
            }
            catch (Exception ex)
            {
                Log("ErrorExport", ex.Message);
            }
        }

        /// <summary>
        /// 网格增加边线
        /// </summary> 
        public static void InsertFrameForGrid(Grid grid)
        {
            // Tag "1" marks a grid that already has frames, so a second call does nothing; the
            // method overwrites any other Tag value the grid had.
            if (grid.Tag != null && grid.Tag.ToString() == "1")
            {
                return;
            }
            grid.Tag = "1";
            // A grid without row or column definitions is treated as one cell.
            int rows = Math.Max(1, grid.RowDefinitions.Count);
            int columns = Math.Max(1, grid.ColumnDefinitions.Count);
            // arr marks every cell covered by a child, including its row and column spans, so the
            // second pass can frame the empty cells.
            int[,] arr = new int[rows, columns];
            var children = grid.Children;
            int count = children.Count;
            int thickness = 1;
            SolidColorBrush borderColor = System.Windows.Media.Brushes.LightGray;

            for (int i = 0; i < count; i++)
            {
                var uiObj = children[i] as FrameworkElement;
                int row = System.Windows.Controls.Grid.GetRow(uiObj);
                int column = System.Windows.Controls.Grid.GetColumn(uiObj);
                int rowSpan = System.Windows.Controls.Grid.GetRowSpan(uiObj);
                int columnSpan = System.Windows.Controls.Grid.GetColumnSpan(uiObj);

                for (int r = 0; r < rowSpan; r++)
                {
                    for (int c = 0; c < columnSpan; c++)
                    {
                        arr[r + row, c + column] = 1;
                    }
                }

                Border border = CreateBorder(row, column, rowSpan, columnSpan, thickness);
                border.BorderBrush = borderColor;

                // The child is swapped for a Border at the same index and moved inside it, so the
                // child count stays the same and i still points at the next original child. The
                // Border takes over the child's row, column and spans.
                grid.Children.RemoveAt(i);
                border.Child = uiObj;
                grid.Children.Insert(i, border);
            }

            // 两层循环，判断整个区域是否被占用，没被占用的插入新的边框
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    // Each uncovered cell gets an empty single-cell Border so the grid lines stay
                    // continuous where no child sits.
                    if (arr[r, c] == 0)
                    {
                        Border border = CreateBorder(r, c, 1, 1, thickness);
                        border.BorderBrush = borderColor; 
                        grid.Children.Add(border);
                    }
                }
            }
        }

        /// <summary>
        /// Every border draws its right and bottom edges, and borders in row 0 or column 0 also
        /// draw top or left, so neighbouring cells share one line instead of doubling it. Example:
        /// a cell at row 0, column 2 gets thickness (0, 1, 1, 1).
        /// </summary>
        private static Border CreateBorder(int row, int column, int rowSpan, int columnSpan, double thickness)
        {

            Thickness borderThickness = new Thickness(0, 0, thickness, thickness);
            if (row == 0)
            {
                borderThickness.Top = thickness;
            }
            if (column == 0)
            {
                borderThickness.Left = thickness;
            }
            Border border = new Border { BorderThickness = borderThickness };
            System.Windows.Controls.Grid.SetRow(border, row);
            System.Windows.Controls.Grid.SetColumn(border, column);
            System.Windows.Controls.Grid.SetRowSpan(border, rowSpan);
            System.Windows.Controls.Grid.SetColumnSpan(border, columnSpan);
            return border;
        }

        /// <summary>
        /// 获取first窗口
        /// </summary> 
        private static void SetDW()
        {
            // Takes the first window in Application.Current.Windows as the fallback owner, reading
            // it directly on the UI thread or through Dispatcher.Invoke from another thread. With
            // no window open the indexer throws.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                DefaultW = Application.Current.Windows[0];
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { DefaultW = Application.Current.Windows[0]; }));
            }
        }

        /// <summary>
        /// 向first窗口发出MsgBox去调用
        /// </summary> 
        public static void ShowMsgBox(string msg, int second = 2)
        {
            try
            {
                // Shows a MsgBox with the grey colour, owned by DefaultW and passing second
                // through. Dispatcher.Invoke makes a caller on any thread wait until the box
                // closes. Any failure, including a missing DefaultW, is swallowed.
                if (DefaultW == null)
                {
                    SetDW();
                }
                DefaultW.Dispatcher.Invoke(new Action(() =>
                {
                    MsgBox myWin = new MsgBox(msg, second, "#555555");
                    myWin.Owner = DefaultW;
                    myWin.ShowDialog();
                    myWin.Close();
                }));
            }
            catch { }
        }

        /// <summary>
        /// 向first窗口发出MsgBox去调用
        /// </summary> 
        public static void ShowAlert(string msg, int second = 2)
        {
            try
            {
                if (DefaultW == null)
                {
                    SetDW();
                }
                // Identical to ShowMsgBox except for the red colour passed to MsgBox; exceptions
                // are caught and dropped.
                DefaultW.Dispatcher.Invoke(new Action(() =>
                {
                    MsgBox myWin = new MsgBox(msg, second, "#FF0000");
                    myWin.Owner = DefaultW;
                    myWin.ShowDialog();
                    myWin.Close();
                }));
            }
            catch (Exception ex)
            {
                var aa = ex.Message;
            }
        }

        /// <summary>
        /// 显示透明菜单PopBottom
        /// </summary> 
        public static void ShowPopB(string title, string value, System.Windows.Window myowner)
        {
            // Closing any open window named PopBottomPg first keeps a single bottom popup; TopFrom
            // is set two units above the bottom of the work area and the popup is shown modeless.
            CloseOpen("PopBottomPg");
            PopBottom myWin = new PopBottom(title, value);
            myWin.TopFrom = System.Windows.SystemParameters.WorkArea.Bottom - 2;
            myWin.Owner = myowner;
            myWin.Show();
        }
        /// <summary>
        /// 显示透明菜单PopBottomm
        /// </summary> 
        public static void ShowPopM(string title, string value, System.Windows.Window myowner)
        {
            // Closes an open msgAlert window before showing a new PopMsg; unlike ShowPopB this one
            // is modal and centred on the screen.
            CloseOpen("msgAlert");
            PopMsg myWin = new PopMsg(title, value);
            myWin.Owner = myowner;
            myWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            myWin.ShowDialog();
        }

        /// <summary>
        /// 显示转换提示PopCrop－－扫描端使用
        /// </summary> 
        public static void ShowCrop(string title, string value, string oid, string hasUped, string hasCheck)
        {
            // Keeps one PopCropPg at a time and shows it modeless near the bottom of the work
            // area; it gets no owner, so it is not tied to any window.
            CloseOpen("PopCropPg");
            PopCrop myWin = new PopCrop(title, value, oid, hasUped, hasCheck);
            myWin.TopFrom = System.Windows.SystemParameters.WorkArea.Bottom - 2;
            myWin.Show();
        }

        /// <summary>
        ///输入提示框－－返回Result
        /// </summary> 
        public static Result ShowPrompt(string title, string value, DependencyObject sender)
        {
            // Owner resolution matches PrintImg: the sender window itself or its nearest parent
            // window, failures ignored. Any result other than true, including closing the window,
            // returns Result.Error carrying whatever ret_value the prompt holds; true returns
            // Result.Success with it.
            Prompt myWin = new Prompt(title, value);
            var isWin = sender is Window;
            try
            {
                if (isWin)
                {
                    myWin.Owner = (Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch { }
            var s = myWin.ShowDialog();//调用窗口显示模式为无模式
            if (s != true)
            {
                myWin.Close();
                return Result.Error(myWin.ret_value);//点击取消
            }
            else
            {
                myWin.Close();
                return Result.Success(myWin.ret_value);
            }
        }

        /// <summary>
        ///输入提示框－－返回输入值
        /// </summary> 
        public static Result ShowFilter(string atype, string title, string value, string text, string param, DependencyObject sender)
        {
            // Same owner and result rules as ShowPrompt, except that a cancel returns Result.Error
            // with an empty string instead of the window's value.
            Filter myWin = new Filter(atype, title, value, text, param);
            var isWin = sender is Window;
            try
            {
                if (isWin)
                {
                    myWin.Owner = (Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch { }
            var s = myWin.ShowDialog();//调用窗口显示模式为无模式
            if (s != true)
            {
                myWin.Close();
                return Result.Error("");//点击取消
            }
            else
            {
                myWin.Close();
                return Result.Success(myWin.ret_value);
            }
        }

        /// <summary>
        ///选择提示框－－返回选择值
        /// </summary> 
        public static Result ShowRadio(string atype, string title, string value, string text, string param, DependencyObject sender)
        {
            // Same flow as ShowFilter with a Radio window; the five strings are passed through
            // unchanged.
            Radio myWin = new Radio(atype, title, value, text, param);
            var isWin = sender is Window;
            try
            {
                if (isWin)
                {
                    myWin.Owner = (Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch { }
            var s = myWin.ShowDialog();//调用窗口显示模式为无模式
            if (s != true)
            {
                myWin.Close();
                return Result.Error("");//点击取消
            }
            else
            {
                myWin.Close();
                return Result.Success(myWin.ret_value);
            }
        }

        /// <summary>
        ///选择提示框－－返回选择值
        /// </summary> 
        public static Result ShowRadio2(string[] atype, string[] title, string[] value, string[] text, string[] param, DependencyObject sender)
        {
            // Array form of ShowRadio; the arrays go to Radio2 as given and no lengths are checked
            // here.
            Radio2 myWin = new Radio2(atype, title, value, text, param);
            var isWin = sender is Window;
            try
            {
                if (isWin)
                {
                    myWin.Owner = (Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch { }
            var s = myWin.ShowDialog();//调用窗口显示模式为无模式
            if (s != true)
            {
                myWin.Close();
                return Result.Error("");//点击取消
            }
            else
            {
                myWin.Close();
                return Result.Success(myWin.ret_value);
            }
        }

        /// <summary>
        ///获取窗口
        /// </summary> 
        public static Window GetWindow(DependencyObject obj)
        {
            // Returns the Window hosting obj, or null when obj is not inside a window.
            return Window.GetWindow(obj);
        }

        /// <summary>
        /// ImageSource转System.Drawing.Bitmap
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap ImageSourceToBitmap(ImageSource imageSource)
        {
            // The cast fails unless the source is a BitmapSource. Pixels are copied straight into
            // a locked 32-bit premultiplied ARGB GDI+ bitmap using its stride, so the source must
            // also be 4 bytes per pixel for the rows to line up.
            BitmapSource m = (BitmapSource)imageSource;
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(m.PixelWidth, m.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bmp.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source; the buffer size is the height times the
            // destination stride.
            m.CopyPixels(System.Windows.Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bmp.UnlockBits(data);
            return bmp;
        }

        /// <summary>
        /// 功能：将Grid转化成bmp格式
        /// </summary>
        /// <param name="ui">需要转换成gif的Grid</param>
        /// <param name="lCtrlWidth">开始剪切的横坐标</param>
        /// <param name="lCtrlHeight">开始剪切的纵坐标</param>
        /// <param name="fileName"></param>
        public static System.Drawing.Bitmap SaveToImage(FrameworkElement ui, string fileName, int width, int height, float scale)
        {
            // Renders ui at 96 DPI into a width x height bitmap, converts it to a GDI+ bitmap and
            // scales it by scale through BitmapScaleHelper. The file is written only when fileName
            // is not empty. Any failure is swallowed and the method returns whatever bitmap was
            // built, null if none.
            System.Drawing.Bitmap bm = null;
            try
            {
                RenderTargetBitmap backing = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                backing.Render(ui);
                // The crop rectangle starts at the top-left and matches the render size, so the
                // whole render is kept.
                var crop = new CroppedBitmap(BitmapFrame.Create(backing), new Int32Rect(0, 0, width, height));
                bm = ImageSourceToBitmap(crop);
                bm = BitmapScaleHelper.ScaleToSize(bm, scale);
                if (fileName != "") bm.Save(fileName);
            }
            catch
            {
            }
            return bm;
        }

        /// <summary>
        ///获取结束事件
        /// </summary> 
        public static System.Windows.Input.ICommand GetAtEndCommand(DependencyObject obj, System.Windows.DependencyProperty AtEndCommandProperty)
        {
            // Reads the given dependency property from obj; a value that is not an ICommand makes
            // the cast throw, and that or any other exception gives null.
            try
            {
                return (System.Windows.Input.ICommand)((System.Windows.DependencyObject)obj).GetValue(AtEndCommandProperty);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        ///获取父级窗口
        /// </summary> 
        public static System.Windows.Window GetParentWin(DependencyObject sender)
        {
            return ControlsSearchHelper.GetParentObject<Window>(sender);
        }

        /// <summary>
        ///显示窗口
        /// </summary> 
        private static string showDeal(object myObj, object sender, System.Windows.Window mywin, bool retBool)
        {
            // Shows myObj modally over a dimmed mywin. When mywin is null it is looked up from
            // sender, and with neither the method returns null. retBool picks the result: the
            // dialog result as text, or else the shown window's Tag as text.
            if (mywin == null)
            {
                mywin = ControlsSearchHelper.GetParentObject<Window>((DependencyObject)sender);
            }
            if (mywin == null)
            {
                return null;
            }

            //要返回的结果
            System.Nullable<bool> rstVal = true;
            //自己的对象
            Grid mygrid = new Grid() { Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)) };
            mygrid.Tag = "1";
            // The first call wraps the window's content in a new Grid holding the old content and
            // a half-transparent black overlay as its second child; later calls find that
            // two-child Grid and reuse the overlay. The overlay Tag tracks nesting: "0" hidden,
            // "1" one dialog open, "2" a second dialog over it. A window whose own root Grid has
            // exactly two children is taken as already wrapped.
            if (mywin.Content is System.Windows.Controls.Grid && (mywin.Content as Grid).Children.Count == 2)
            {
                mygrid = (mywin.Content as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid;
                if (mygrid.Tag.ToString() == "1")
                {
                    mygrid.Tag = "2";
                }
                if (mygrid.Tag.ToString() == "0")
                {
                    mygrid.Tag = "1";
                }
            }
            else
            {
                //主窗口覆盖对象
                UIElement tmpgrid = mywin.Content as System.Windows.UIElement;
                mywin.Content = null;
                System.Windows.Controls.Grid gridDa = new System.Windows.Controls.Grid();
                gridDa.Children.Add(tmpgrid);
                gridDa.Children.Add(mygrid);
                mywin.Content = gridDa;
            }
            // The overlay is shown before the dialog opens and stays until the finally block
            // below.
            mygrid.Visibility = System.Windows.Visibility.Visible;
            Window myOrder = null;

            try
            {
                // Only a Window instance can be shown; any exception from sizing or ShowDialog is
                // logged under OpenErr and the finally block still restores the overlay.
                if (myObj is Window)
                {
                    myOrder = (Window)myObj;
                }
                myOrder.Owner = mywin;
                // The dialog is scaled by the global ratios before showing, so a 400 x 300 window
                // with widthR 1.5 and heightR 1.2 opens at 600 x 360.
                myOrder.Width = myOrder.Width * widthR;
                myOrder.Height = myOrder.Height * heightR;
                myOrder.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                rstVal = myOrder.ShowDialog();
                myOrder.Close();
            }
            catch (Exception ex)
            {
                FunctionHelp.Log("OpenErr", ex.Message);
            }

            finally
            {
                // Closing unwinds one nesting level: "2" drops back to "1" and leaves the overlay
                // visible for the outer dialog, while anything else becomes "0" and collapses it.
                if (mygrid.Tag.ToString() == "2")
                {
                    mygrid.Tag = "1";
                }
                else
                {
                    mygrid.Tag = "0";
                    mygrid.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            if (retBool)
            {
                // Nullable<bool>.ToString gives "True" or "False", or an empty string when the
                // dialog result is null; showInfo turns that empty text into false.
                return rstVal.ToString();
            }
            else
            {
                if (myOrder != null)
                {
                    // In this mode the shown window leaves its result in Tag; showInfoStr and
                    // UpFile return this text.
                    return myOrder.Tag.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// 锁定按钮1秒后置按钮为可用
        /// </summary>
        public static void preventSec(object sender, bool setEnable = true)
        {
            // Sets IsEnabled on sender when it is a Button; a null sender returns early, and
            // anything that is not a Button fails and is silently ignored.
            try
            {
                if (sender == null)
                {
                    return;
                }
                var btn = sender as System.Windows.Controls.Button;
                btn.IsEnabled = setEnable;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 主调用第三方 需要系统返回结果  阻隔
        /// </summary> 
        public static object showOrderDRT(string _OId, string _DetailType, string _Chat, object _MainWin, string _IsReturn, string _IsTestR)
        {
            // Picks the detail window class from two flag strings and returns it unshown: _IsTestR
            // "0" with _IsReturn "0" gives OrderDetail, _IsTestR "0" with any other _IsReturn
            // gives OrderRDetail, and any other _IsTestR gives OrderTDetail.
            object _Win = null;
            if (_IsTestR == "0")
            {
                if (_IsReturn == "0")
                {
                    _Win = new OrderDetail(_OId, _DetailType, _Chat, _MainWin);
                }
                else
                {
                    _Win = new OrderRDetail(_OId, _DetailType, _Chat, _MainWin);
                }
            }
            else
            {
                _Win = new OrderTDetail(_OId, _DetailType, _Chat, _MainWin);
            }
            return _Win;
        }

        /// <summary>
        /// 主调用第三方 需要系统返回结果  阻隔
        /// </summary> 
        public static object showOrderDRTC(string _OId, string _DetailType, object _MainWin, string _IsReturn, string _IsTestR)
        {
            // Same selection as showOrderDRT for the C variants, which take no chat argument.
            object _Win = null;
            if (_IsTestR == "0")
            {
                if (_IsReturn == "0")
                {
                    _Win = new OrderDetailC(_OId, _DetailType, _MainWin);
                }
                else
                {
                    _Win = new OrderRDetailC(_OId, _DetailType, _MainWin);
                }
            }
            else
            {
                _Win = new OrderTDetailC(_OId, _DetailType, _MainWin);
            }
            return _Win;
        }

        /// <summary>
        /// 主窗口等待层
        /// </summary> 
        public static void showWait(System.Windows.Window mywin, string myTitle)
        {
            // Opens the modeless Wait window over the same overlay used by showDeal, so a wait
            // started while a dialog is up moves the overlay Tag from "1" to "2". waitPause is
            // reset to null here, so a pause set earlier no longer blocks hideWait.
            if (mywin == null)
            {
                return;
            }
            waitPause = null;
            System.Threading.Tasks.Task.Yield();
            //自己的对象
            Grid mygrid = new Grid() { Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)) };
            mygrid.Tag = "1";
            if (mywin.Content is System.Windows.Controls.Grid && (mywin.Content as Grid).Children.Count == 2)
            {
                mygrid = (mywin.Content as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid;
                if (mygrid.Tag.ToString() == "1")
                {
                    mygrid.Tag = "2";
                }
                if (mygrid.Tag.ToString() == "0")
                {
                    mygrid.Tag = "1";
                }
            }
            else
            {
                //主窗口覆盖对象
                UIElement tmpgrid = mywin.Content as System.Windows.UIElement;
                mywin.Content = null;
                System.Windows.Controls.Grid gridDa = new System.Windows.Controls.Grid();
                gridDa.Children.Add(tmpgrid);
                gridDa.Children.Add(mygrid);
                mywin.Content = gridDa;
            }
            mygrid.Visibility = System.Windows.Visibility.Visible;
            // The title is set with mode 0 before showing; hideWait later looks for a window named
            // WaitWin.
            Wait myOrder = new Wait();
            myOrder.SetTitle(myTitle, 0);
            Window myWin = myOrder;
            try
            {
                myWin.Width = myWin.Width * widthR;
                myWin.Height = myWin.Height * heightR;
                myWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                myWin.Owner = mywin;
                // Shown modeless, so the caller keeps running while the wait window is up; errors
                // while sizing or showing are swallowed and the overlay stays visible.
                myWin.Show();
                myWin.Activate();
            }
            catch { }
        }
        /// <summary>
        /// 隐藏主窗口等待层
        /// </summary> 
        public static void hideWait(System.Windows.Window mywin, string myTitle = "")
        {
            // waitPause true makes this a no-op, so the overlay and wait window stay up; every
            // other call resets waitPause to null. mywin's Content must be the wrapper Grid made
            // by showWait or showDeal, otherwise the lookup below throws and is swallowed.
            if (mywin == null || waitPause == true)
            {
                return;
            }
            Window closeW = null;
            waitPause = null;
            try
            {
                // Runs on mywin's dispatcher so callers on worker threads can hide the wait; the
                // overlay unwinds one nesting level exactly as in showDeal's finally block.
                mywin.Dispatcher.Invoke(new Action(() =>
                {
                    Grid mygrid = (mywin.Content as System.Windows.Controls.Grid).Children[1] as System.Windows.Controls.Grid;
                    if (mygrid.Tag.ToString() == "2")
                    {
                        mygrid.Tag = "1";
                    }
                    else
                    {
                        mygrid.Tag = "0";
                        mygrid.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Only the first window named WaitWin is handled.
                    closeW = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals("WaitWin")).FirstOrDefault();
                }));
            }
            catch (Exception ex)
            {
                var aa = ex.Message;
            }
            if (closeW != null)
            {
                // An empty title closes the wait window; otherwise it stays open and its title is
                // replaced using mode 3.
                if (myTitle == "")
                {
                    closeW.Close();
                }
                else
                {
                    if ((closeW as Wait) != null)
                    {
                        (closeW as Wait).SetTitle(myTitle, 3);
                    }
                }
            }
        }

        /// <summary>
        /// 显示窗口
        /// </summary> 
        public static System.Nullable<bool> showInfo(object myObj, object sender, System.Windows.Window mywin)
        {
            // Modal variant: runs showDeal for its dialog result text and converts it, so a null
            // result, a missing window or a null return all become false.
            var aaa = widthR;
            string tmphttp = showDeal(myObj, sender, mywin, true);
            var returnRet = Convert.ToBoolean(string.IsNullOrEmpty(tmphttp) ? "False" : tmphttp);
            return returnRet;
        }

        /// <summary>
        /// 显示窗口
        /// </summary> 
        public static void showInfo2(object myObj, object sender)
        {
            // Modeless variant without the overlay: the window is scaled, centred, owned by sender
            // when sender is a Window, and shown. Its name is pushed onto lastWin unless it is
            // ReadHttpPg or RemoteMeetPg or already the last entry, so opening one window twice in
            // a row records it once.
            if (myObj == null)
            {
                return;
            }
            var aaa = widthR;
            if (myObj is System.Windows.Window)
            {
                try
                {
                    if ((myObj as System.Windows.Window).Name != "ReadHttpPg" && (myObj as System.Windows.Window).Name != "RemoteMeetPg")
                    {
                        if (lastWin.Length == 0 || !((myObj as System.Windows.Window).Name == lastWin[lastWin.Length - 1]))
                        {
                            // ImTools Append returns a new array with the name added at the end.
                            lastWin = lastWin.Append((myObj as System.Windows.Window).Name);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            object oldSender = sender;
            Window myOrder = (Window)myObj;
            myOrder.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            myOrder.Width = myOrder.Width * widthR;
            myOrder.Height = myOrder.Height * heightR;
            // The Closed handler works on the captured sender: closing a window whose ToString
            // text contains Audit reactivates the sender's window, and a PopAudit closed over an
            // OrderAudit also reloads that list with DealBack(1). A Main sender gets
            // OnFilter(false), and a MainM sender with PatientOpen 1 gets the hidden SPatPg window
            // shown again and PatientOpen reset to 0 when that window exists.
            myOrder.Closed += new EventHandler((object a, EventArgs args) =>
            {
                myOrder = null;
                if (a.ToString().Contains("Audit"))//小窗口关闭的话主窗口拿到焦点
                {
                    GetWindow((System.Windows.DependencyObject)oldSender).Activate();
                    if (a.ToString().Contains("PopAudit") && oldSender.ToString().Contains("OrderAudit"))
                    {
                        (oldSender as OrderAudit).DealBack(1);//重新刷新列表
                    }
                }
                if (oldSender is Main)
                {
                    (oldSender as Main).OnFilter(false);
                }
                if (oldSender is MainM && (oldSender as MainM).PatientOpen == 1)
                {
                    var openWin = FindWin("SPatPg");
                    if (openWin != null)
                    {
                        (oldSender as MainM).PatientOpen = 0;
                        openWin.Visibility = Visibility.Visible;
                    }
                }
            });
            try
            {
                // RemoteMeetPg is left without an owner even when sender is a Window.
                if (oldSender is Window && (myObj as Window).Name != "RemoteMeetPg")
                {
                    myOrder.Owner = (Window)oldSender;
                }
            }
            catch (Exception ex)
            {
            }

            if (myOrder == null)
            {
                return;
            }
            try
            {
                myOrder.Show();
                if (myOrder != null)
                {
                    myOrder.Activate();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 删除时的提示
        /// </summary> 
        public static System.Nullable<bool> showConfirmRed(string infor, string[] tsInfor, DependencyObject sender)
        {
            // Modal confirm with tsInfor passed through to ConfirmRed, scaled by widthR and
            // heightR and owned as in the other dialogs. The raw dialog result is returned, so
            // anything but true means not confirmed.
            ConfirmRed myWin = new ConfirmRed(infor, tsInfor);
            myWin.Width = myWin.Width * widthR;
            myWin.Height = myWin.Height * heightR;
            try
            {
                if (sender is System.Windows.Window)
                {
                    myWin.Owner = (System.Windows.Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch (Exception ex)
            {
            }
            System.Nullable<bool> rstVal = myWin.ShowDialog();
            myWin.Close();
            return rstVal;
        }

        /// <summary>
        /// 显示窗口
        /// </summary> 
        public static System.Nullable<bool> showConfirm(string infor, DependencyObject sender)
        {
            // Same as showConfirmRed with the plain Confirm window and a single message.
            Confirm myWin = new Confirm(infor);
            myWin.Width = myWin.Width * widthR;
            myWin.Height = myWin.Height * heightR;
            try
            {
                if (sender is System.Windows.Window)
                {
                    myWin.Owner = (System.Windows.Window)sender;
                }
                else
                {
                    myWin.Owner = ControlsSearchHelper.GetParentObject<Window>(sender);
                }
            }
            catch (Exception ex)
            {
            }
            System.Nullable<bool> rstVal = myWin.ShowDialog();
            myWin.Close();
            return rstVal;
        }

        /// <summary>
        /// 检查窗口有开启
        /// </summary> 
        public static bool IsOpen(string name)
        {
            // Matches Window.Name exactly; a window without a Name has an empty Name and never
            // matches a non-empty one.
            bool open = false;
            Window w = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals(name)).FirstOrDefault();
            if (w != null)
            {
                open = true;
            }
            return open;
        }

        /// <summary>
        /// 检查窗口有开启，开启关闭，不开启忽略
        /// </summary> 
        public static void CloseOpen(string name)
        {
            try
            {
                // Closes the first window with that name and drops the first matching entry from
                // lastWin, so ActivateOpen will not return to it. Errors are swallowed.
                Window w = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals(name)).FirstOrDefault();
                if (w != null)
                {
                    w.Close();
                    var idx = ArrayTools.IndexOf(lastWin, w.Name);
                    if (idx >= 0)
                    {
                        lastWin = ArrayTools.RemoveAt(lastWin, idx);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// 检查窗口是否开启，若开启主动提示
        /// </summary> 
        public static bool ActivateOpen(string name)
        {
            // An empty name falls back to the last name recorded in lastWin by showInfo2, so
            // ActivateOpen("") brings the most recently opened window forward. A minimised window
            // is restored before Activate; true means a window was found.
            if (string.IsNullOrEmpty(name) && lastWin.Length > 0 && name != "PopCropPg")
            {
                name = lastWin[lastWin.Length - 1];
            }
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            try
            {
                Window w = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals(name)).FirstOrDefault();
                if (w != null)
                {
                    if (w.WindowState == WindowState.Minimized)
                    {
                        w.WindowState = WindowState.Normal;
                    }
                    w.Activate();
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// 检查窗口是否开启，若开启主动提示
        /// </summary> 
        public static Window FindWin(string name)
        {
            try
            {
                // Returns the first window with that exact Name, or null; errors are swallowed
                // into null.
                Window w = Application.Current.Windows.OfType<Window>().Where(w => w.Name.Equals(name)).FirstOrDefault();
                if (w != null)
                {
                    return w;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 显示窗口返回HTTP值
        /// </summary> 
        public static string showInfoStr(object myObj, object sender, System.Windows.Window mywin)
        {
            return showDeal(myObj, sender, mywin, false);
        }

        /// <summary> 
        /// 主窗口操作 触发操作失效时的超时时间设为10秒后报错
        /// </summary> 
        public static (bool isSuccess, T result) InvokeAsyncMethod<T>(Func<Task<T>> func)
        {
            // Runs func on the thread pool and blocks the caller for a short Wait; if the task has
            // not finished by then, the result is (false, default) and the task keeps running
            // unobserved. An exception thrown by func within the wait is rethrown by Wait as an
            // AggregateException.
            var task = Task.Run(async () =>
            {
                return await func.Invoke();
            });

            //是否超时(10秒超时认为失败)
            if (task.Wait(10))
            {
                var returnRet = task.Result;
                return (isSuccess: true, result: returnRet);
            }
            return (isSuccess: false, result: default);
        }

        /// <summary>
        /// post body处理
        /// </summary>
        /// <param name="bodyp">附带参数名</param> 
        /// <param name="bodyv">附带参数值</param>  
        /// <returns></returns>
        public static string f_get_postbody(string[] bodyp, string[] bodyv)
        {
            // Builds a flat JSON object from parallel name and value arrays; bodyv must be at
            // least as long as bodyp, and names are not escaped. A null value becomes an empty
            // string. A value starting with { or [ is inserted raw as nested JSON, with control
            // characters escaped and every null text replaced by an empty string; anything else
            // has backslashes and quotes escaped and is quoted. Names a, b with values ab and
            // {"k":null} give {"a":"ab","b":{"k":""}}.
            StringBuilder b1 = new StringBuilder();
            b1.Append("{");
            for (int i = 0; i < bodyp.Length; i++)
            {
                if (i != 0)
                {
                    b1.Append(",");
                }
                b1.Append("\"");
                b1.Append(bodyp[i].ToString());
                b1.Append("\":");
                if (bodyv[i] == null)
                {
                    b1.Append("\"\"");
                }
                else
                {
                    string tmp = bodyv[i].ToString();
                    if (tmp.IndexOf("{") != 0 && tmp.IndexOf("[") != 0)
                    {
                        tmp = tmp.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    }
                    tmp = tmp.Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
                    if (tmp.IndexOf("{") == 0 || tmp.IndexOf("[") == 0)
                    {
                        b1.Append(tmp.Replace("null", "\"\""));
                    }
                    else
                    {
                        b1.Append("\"");
                        b1.Append(tmp);
                        b1.Append("\"");
                    }
                }
            }
            b1.Append("}");
            return b1.ToString();
        }

        /// <summary>
        /// 是否在线
        /// </summary> 
        public static bool CheckOnLine(int resCode = -1)
        {
            // Interprets a server result code: 1 means online, 0 and 403 mean offline with no
            // further action, and every other code schedules an application restart and returns
            // false.
            if (resCode == 1)
            {
                return true;
            }
            if (resCode == 0 || resCode == 403)
            {
                return false;
            }
            // The code is written to ErrExists.txt in the working directory before the restart is
            // scheduled.
            File.WriteAllText("ErrExists.txt", resCode.ToString());
            var restartSec = 2;
            // The default -1 asks the user through a red confirm: a true result restarts in 2
            // seconds and anything else in 60. Other codes show an alert and restart in 2 seconds.
            if (resCode == -1)
            {
                restartSec = 60;//需要重启需要考虑用户是否在线
                if (DefaultW == null)
                {
                    SetDW();
                }
                if (showConfirmRed("系统有重要更新！需要退出重新登录！", new string[] { "立即重启", "一分钟后重启" }, DefaultW).GetValueOrDefault())
                {
                    restartSec = 2;
                }
            }
            else
            {
                ShowAlert("登录信息失效！\n系统将在2秒后自启！", 2);
            }
            currentProcess = Process.GetCurrentProcess();
            timer.Interval = new TimeSpan(0, 0, restartSec);
            // Removing the handler before adding it keeps repeated calls from stacking several
            // Reload handlers on the shared timer; a later call also replaces the interval of a
            // pending restart.
            timer.Tick -= new EventHandler(Reload);
            timer.Tick += new EventHandler(Reload);
            timer.Start();
            return false;
        }
        /// <summary>
        /// 在线全真信息
        /// </summary> 
        public static string GenerateVerifiedNumber()
        {
            // 获取当前时间 HHMM
            var time = DateTime.Now.ToString("HHmm");

            // 加权累加 mod 100
            var weights = new int[] { 1, 2, 3, 4 };
            // The four HHmm digits are weighted 1 to 4 and summed, and the sum modulo 100 is
            // appended as two digits. At 14:37 the sum is 1 + 8 + 9 + 28 = 46, giving "143746".
            // The largest possible sum, at 19:59, is 1 + 18 + 15 + 36 = 70, so the modulo never
            // changes the value.
            int sum = time.Zip(weights, (digit, weight) => (int.Parse(digit.ToString()) * weight)).Sum();

            // 后缀两位
            var checkCode = sum % 100;

            return $"{time}{checkCode:D2}";
        }

        /// <summary>
        /// 重启端
        /// </summary> 
        private static Process currentProcess; // 全局进程对象
        /// <summary>
        /// Tick handler for the restart timer: asks the application to shut down, then starts a new
        /// process from the current executable's path with its file name replaced by a different
        /// executable name. A failure to start is swallowed, leaving only the shutdown.
        /// </summary>
        public static void Reload(object sender, EventArgs e)
        {
            Application.Current.Shutdown();//先退出
            try
            {
                //重新启动
                Process.Start(Process.GetCurrentProcess().MainModule.FileName.Replace("PelroLor.exe", "易齿盟口腔数字化平台.exe"));
            }
            catch { }
        }

        /// <summary>
        /// 检查是否手机格式
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static bool IsMobilePhone(string input)
        {
            // Requires exactly 11 characters and then the pattern: one or more leading 1s, one or
            // more of 3, 4, 5, 7, 8 or 9, then nine digits. The pattern has no end anchor, but the
            // length check limits input to 11, so a 1, a 3 and nine digits pass while a second
            // digit of 2 or 6 fails.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            else
            {
                if (input.Length != 11)
                {
                    return false;
                }
            }
            return Regex.IsMatch(input, @"^[1]+[345789]+\d{9}"); ;
        }

        /// <summary>
        /// 获取生成和性别
        /// </summary>
        /// <param name="identityCard">身份证号</param>
        /// <param name="Birthday">生日</param>
        /// <param name="Sex">性别</param>
        /// <param name="Age">年龄</param>
        public static void GetBirthdayAgeSex(string identityCard, ref string Birthday, ref string Sex, ref int Age)
        {
            // Only 15 or 18 characters are handled; other lengths leave the ref values unchanged.
            // For 18 characters the birthday is characters 7 to 14 as year, month and day and the
            // sex code is characters 15 to 17; for 15 characters the two-digit year gets "19" in
            // front and the sex code is characters 13 to 15. Non-digit text makes int.Parse or
            // DateTime.Parse throw.
            if (string.IsNullOrEmpty(identityCard))
                return;
            if ((identityCard.Length != 15) && (identityCard.Length != 18))
                return;
            string sex = string.Empty;
            if (identityCard.Length == 18)//处理18位的身份证号码从号码中得到生日和性别代码
            {
                Birthday = identityCard.Substring(6, 4) + "-" + identityCard.Substring(10, 2) + "-"
                + identityCard.Substring(12, 2);
                sex = identityCard.Substring(14, 3);
            }
            if (identityCard.Length == 15)
            {
                Birthday = "19" + identityCard.Substring(6, 2) + "-" + identityCard.Substring(8, 2) + "-"
                + identityCard.Substring(10, 2);
                sex = identityCard.Substring(12, 3);
            }
            // Age comes from the birthday string just built, in year-month-day form.
            Age = CalculateAge(Birthday);
            // The parity of the three-digit code equals the parity of its last digit, so that
            // digit alone decides: odd gives 男 and even gives 女.
            if (int.Parse(sex) % 2 == 0)//性别代码为偶数是女性奇数为男性
            {
                Sex = "女";
            }
            else
            {
                Sex = "男";
            }
        }
        /// <summary>
        /// Year difference, minus one when this year's month and day have not yet been reached;
        /// someone born on the 20th of a later month is one year younger than the plain year
        /// difference until then.
        /// </summary>
        private static int CalculateAge(string birthDay)
        {
            DateTime birthDate = DateTime.Parse(birthDay); // 你的生日
            DateTime today = DateTime.Now; // 当前日期
            int age = today.Year - birthDate.Year;
            if (today.Month < birthDate.Month || (today.Month == birthDate.Month && today.Day < birthDate.Day))
            {
                age--;
            }
            return age;
        }

        /// <summary>
        /// 时间戳转日期
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static string FormDate(string timestamp)
        {
            // Parses timestamp as seconds since the Unix epoch, truncating any fraction, and
            // formats it at a fixed UTC+8 offset regardless of the machine's zone; 3600 seconds
            // shows hour 09.
            DateTimeOffset d1 = DateTimeOffset.FromUnixTimeSeconds((long)Convert.ToDouble(timestamp));
            return d1.ToOffset(TimeSpan.FromHours(8)).ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 时间戳转日期
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public static DateTime FormDateTime(string timestamp)
        {
            // Same conversion, returning the UTC+8 clock time as a DateTime whose Kind is
            // Unspecified.
            DateTimeOffset d1 = DateTimeOffset.FromUnixTimeSeconds((long)Convert.ToDouble(timestamp));
            return d1.ToOffset(TimeSpan.FromHours(8)).DateTime;
        }

        /// <summary>
        /// ArrayList转换成字符串数组
        /// </summary>
        /// <param name="mylist"></param>
        /// <returns></returns>
        public static string[] ArrToStrA(ArrayList mylist)
        {
            // ToArray with the String type throws InvalidCastException if any element is not a
            // string.
            return (string[])mylist.ToArray(Type.GetType("System.String"));
        }

        /// <summary>
        /// ArrayList转换成带结果符字符串数组
        /// </summary>
        /// <param name="mylist"></param>
        /// <returns></returns>
        public static string ArrToStr(ArrayList mylist, string sep = ",")
        {
            // Same cast rule as ArrToStrA; an empty list gives an empty string.
            return string.Join(sep, ((string[])mylist.ToArray(Type.GetType("System.String"))));
        }

        /// <summary>
        /// ArrayList转换成带结果符字符串数组
        /// </summary>
        /// <param name="mylist"></param>
        /// <returns></returns>
        public static string ArrToStr2(string[] mylist, string sep)
        {
            return string.Join(sep, (mylist));
        }

        /// <summary>
        /// 寻找第一个T类型父对象
        /// </summary> 
        public static T FindVisualChild<T>(DependencyObject parent) where T : class
        {
            // Depth-first and pre-order: parent itself is returned when it is already a T, then
            // each child subtree is searched fully before the next sibling.
            if (parent == null) return null;

            var child = parent as T;
            if (child != null)
            {
                return child;
            }

            var count = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < count; i++)
            {
                var visual = VisualTreeHelper.GetChild(parent, i);

                var result = FindVisualChild<T>(visual);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// 寻找第一个指定类型对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <returns></returns>
        public static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            // Breadth-first from root, excluding root itself; children of each node are checked
            // from last to first, so of two matching siblings the later one wins. No match gives
            // null.
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (0 < queue.Count)
            {
                var current = queue.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = count - 1; 0 <= i; i--)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return default;
        }

        /// <summary>
        /// 寻找几行几列的对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="root"></param>
        /// <returns></returns>
        private UIElement GetListViewCellControl(System.Windows.Controls.ListView lv, int rowIndex, int cellIndex)
        {
            // Works only for a generated row: a virtualised row that is not realised has no
            // container and gives null. From the row it follows the first visual child down to the
            // GridViewRowPresenter, whose child at cellIndex is a cell wrapper, and returns that
            // wrapper's first child.
            var visual = lv.ItemContainerGenerator.ContainerFromIndex(rowIndex) as UIElement;//从listView.ItemsSource和rowIndex属性拿到行对象 
            if (visual == null) return null;

            while (true)
            {
                if (visual is System.Windows.Controls.GridViewRowPresenter)
                {
                    var element = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(visual, cellIndex), 0);//拿到单元格对象
                    return element as UIElement;
                }
                visual = VisualTreeHelper.GetChild(visual, 0) as UIElement;
                if (visual == null) break;
            }

            return visual;
        }

        /// <summary>
        ///拷贝文件夹
        /// </summary>
        public static void CopyFolder(string sourceFolder, string destFolder)
        {
            // Recursively copies files and subfolders, creating destinations as needed. File.Copy
            // is called without overwrite, so an existing target file stops the copy.
            try
            {
                if (!Directory.Exists(destFolder))      //判断文件夹是否存在，不存在则创建文件夹
                    Directory.CreateDirectory(destFolder);

                string[] files = Directory.GetFiles(sourceFolder);  //拷贝文件
                foreach (string file in files)
                {
                    string name = System.IO.Path.GetFileName(file);
                    string dest = System.IO.Path.Combine(destFolder, name);
                    File.Copy(file, dest);
                }

                string[] folders = Directory.GetDirectories(sourceFolder); //拷贝文件夹
                foreach (string folder in folders)
                {
                    // The subfolder name is the last backslash-separated segment of its path.
                    string name = folder.Split('\\')[folder.Split('\\').Length - 1];
                    string dest = System.IO.Path.Combine(destFolder, name);
                    CopyFolder(folder, dest);      //构建目标路径，递归复制文件
                }
            }
            catch (Exception e)
            {
                // The wrapper is thrown from every recursion level, so an error deep in the tree
                // reaches the caller wrapped once per folder level, each message carrying the
                // inner message and stack trace text.
                throw new Exception("copy file Error:" + e.Message + "\r\n source:" + e.StackTrace);
            }
        }

        /// <summary>
        /// 移动文件夹
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destFolder"></param>
        /// <exception cref="Exception"></exception>
        public static void MoveFolder(string sourceFolder, string destFolder)
        {
            // Same walk as CopyFolder, but files are moved with overwrite and each source folder
            // is deleted after its contents are gone; this Directory.Delete is not recursive, so
            // it fails if anything remains.
            try
            {
                if (!Directory.Exists(destFolder))      //判断文件夹是否存在，不存在则创建文件夹
                    Directory.CreateDirectory(destFolder);

                string[] files = Directory.GetFiles(sourceFolder);  //拷贝文件
                foreach (string file in files)
                {
                    string name = System.IO.Path.GetFileName(file);
                    string dest = System.IO.Path.Combine(destFolder, name);
                    File.Move(file, dest, true);
                }

                string[] folders = Directory.GetDirectories(sourceFolder); //拷贝文件夹
                foreach (string folder in folders)
                {
                    string name = folder.Split('\\')[folder.Split('\\').Length - 1];
                    string dest = System.IO.Path.Combine(destFolder, name);
                    MoveFolder(folder, dest);      //构建目标路径，递归复制文件
                }
                Directory.Delete(sourceFolder);
            }
            catch (Exception e)
            {
                throw new Exception("move file Error:" + e.Message + "\r\n source:" + e.StackTrace);
            }
        }

        /// <summary>
        ///删除文件包括文件夹
        /// </summary>
        public static void f_del_dir2(string root, int involve = 0, int days = 0)
        {
            // Deletes files under root last written more than days ago, or all files when days is
            // 0, and removes subfolders left with no files. involve 1 also removes root itself
            // when it has no files left; recursive calls pass 1 so inner folders are considered
            // for removal.
            if (!Directory.Exists(root)) return;
            string[] files = Directory.GetFiles(root);//获取根目录下的文件
            string[] dirs = Directory.GetDirectories(root);//获取根目录下的文件夹
            foreach (string s in files)
            {
                DeleteFile(s, days);//删除文件 
            }
            foreach (string d in dirs)
            {
                foreach (string k in Directory.GetFiles(d))
                {
                    DeleteFile(k, days);//删除文件 
                }
                foreach (string z in Directory.GetDirectories(d))
                {
                    f_del_dir2(z, 1, days);//删除文件夹以及文件
                }
                // Errors while removing d are swallowed so one locked folder does not stop the
                // rest.
                try
                {
                    if (Directory.GetFiles(d).Length == 0)
                    {
                        Directory.Delete(d, true);//删除完文件再把空文件夹删掉
                    }
                }
                catch { }
            }
            if (involve == 1)
            {
                if (Directory.GetFiles(root).Length == 0)
                {
                    Directory.Delete(root, true);
                }
            }
        }

        /// <summary>
        ///删除文件包括文件夹
        /// </summary>
        public static void f_del_dir(string root, int involve)
        {
            // Unconditional form of f_del_dir2: every file is deleted regardless of age, every
            // subfolder is removed, and involve 1 removes root as well. Subfolder removal errors
            // are swallowed, but a failure to delete root itself is thrown.
            if (!Directory.Exists(root)) return;
            string[] files = Directory.GetFiles(root);//获取根目录下的文件
            string[] dirs = Directory.GetDirectories(root);//获取根目录下的文件夹
            foreach (string s in files)
            {
                DeleteFile(s, 0);//删除文件 
            }
            foreach (string d in dirs)
            {
                foreach (string k in Directory.GetFiles(d))
                {
                    DeleteFile(k, 0);//删除文件 
                }
                foreach (string z in Directory.GetDirectories(d))
                {
                    f_del_dir(z, 1);//删除文件夹以及文件
                }
                try
                {
                    Directory.Delete(d, true);//删除完文件再把空文件夹删掉
                }
                catch { }
            }
            if (involve == 1)
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="days"></param> 
        public static void DeleteFile(string source, int days)
        {
            // days 0 deletes unconditionally; otherwise only files last written more than days
            // days ago go, so with days 7 a file from 8 days ago is deleted and one from 6 days
            // ago is kept. A missing file is ignored.
            if (!File.Exists(source)) return;
            DateTime writeTime = File.GetLastWriteTime(source);
            if (days == 0 || DateTime.Now.Subtract(writeTime).TotalDays > days)
            {
                File.Delete(source);
            }
        }

        /// <summary>
        /// 拷贝文件
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param> 
        public static bool CopyFile(string source, string target)
        {
            // Overwrites target when source exists and returns true; false only when source is
            // missing, and copy errors still throw.
            if (File.Exists(source))
            {
                File.Copy(source, target, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="dirPath"></param> 
        public static void CreateDir(string dirPath)
        {
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
        }

        /// <summary>
        /// 获得文件夹
        /// </summary>
        /// <param name="dirPath"></param> 
        public static string GetDeskTop(string dirPath)
        {
            // Replaces the second-to-last backslash segment with Public, turning a per-user path
            // such as C:\Users\name\Desktop into C:\Users\Public\Desktop.
            ArrayList fileArr = f_split(dirPath, "\\");
            fileArr[fileArr.Count - 2] = "Public";
            return String.Join("\\", (string[])fileArr.ToArray(Type.GetType("System.String")));
        }

        /// <summary>
        /// 获得文件名带扩展名
        /// </summary>
        /// <param name="dirPath"></param> 
        public static string GetFileName(string dirPath)
        {
            // Last backslash-separated segment; a path ending in a backslash gives an empty
            // string.
            ArrayList fileArr = f_split(dirPath, "\\");
            return fileArr[fileArr.Count - 1].ToString();
        }

        /// <summary>
        /// 获得文件名带扩展名
        /// </summary>
        /// <param name="dirPath"></param> 
        public static string GetFileName2(string dirPath)
        {
            // Same as GetFileName for forward slashes, as used in URLs.
            ArrayList fileArr = f_split(dirPath, "/");
            return fileArr[fileArr.Count - 1].ToString();
        }

        /// <summary>
        /// 获得文件名不带扩展名
        /// </summary>
        /// <param name="dirPath"></param> 
        public static string GetFileNet(string dirPath)
        {
            // Removes the dot and last extension of the final slash segment from the path:
            // "a/b.png" gives "a/b". A name without a dot leaves the path unchanged, since "."
            // plus the whole name does not occur.
            ArrayList fileArr = f_split(GetFileName2(dirPath), ".");
            return dirPath.Replace("." + fileArr[fileArr.Count - 1].ToString(), "");
        }

        /// <summary>
        /// 获得文件名扩展名
        /// </summary>
        /// <param name="dirPath"></param> 
        public static string GetFileExt(string dirPath)
        {
            // Looks only at the part after the last slash, so dots in folder names are ignored;
            // "x/y.tar.gz" gives ".gz" and "x/y" gives an empty string.
            dirPath = GetFileName2(dirPath);
            ArrayList fileArr = f_split(dirPath, ".");
            if (fileArr.Count == 1)
            {
                return "";
            }
            return "." + fileArr[fileArr.Count - 1].ToString();
        }

        /// <summary>
        /// 按文件编码读取文本文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="myenc"></param>    Encoding.UTF8
        /// <returns></returns>
        public static ArrayList ReadTxt2(string path, System.Text.Encoding myenc)
        {
            // Reads every line with the given encoding into a list, with line breaks removed.
            ArrayList configText = new ArrayList();
            StreamReader sr = new StreamReader(path, myenc);
            string tmpStr = null;
            while ((tmpStr = sr.ReadLine()) != null)
            {
                configText.Add(tmpStr.ToString());
            }
            sr.Close();
            sr.Dispose();
            return configText;
        }
        /// <summary>
        /// 按文件编码读取文本文件
        /// </summary>
        /// <param name="path"></param>
        /// <param name="myenc"></param>    Encoding.UTF8
        /// <returns></returns>
        public static string ReadTxtS(string path, System.Text.Encoding myenc)
        {
            // Joins all lines with commas, so a file with lines a, b and c gives "a,b,c"; an empty
            // file gives an empty string.
            StringBuilder configText = new StringBuilder();
            StreamReader sr = new StreamReader(path, myenc);
            string tmpStr = null;
            while ((tmpStr = sr.ReadLine()) != null)
            {
                if (configText.Length > 0)
                {
                    configText.Append(",");
                }
                configText.Append(tmpStr.ToString());
            }
            sr.Close();
            sr.Dispose();
            return configText.ToString();
        }

        /// <summary>
        /// 读取文本文件
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static ArrayList ReadTxt(string path)
        {
            ArrayList configText = new ArrayList();
            // Uses Encoding.Default, which on .NET Core and later is UTF-8.
            StreamReader sr = new StreamReader(path, System.Text.Encoding.Default);
            string tmpStr = null;
            while ((tmpStr = sr.ReadLine()) != null)
            {
                configText.Add(tmpStr.ToString());
            }
            sr.Close();
            sr.Dispose();
            return configText;
        }

        /// <summary>
        /// 检查输入是否有交集
        /// </summary>
        /// <param name="numb"></param>
        /// <param name="olds"></param>
        public static string checkIns(string pre, string olds, int begin, int end)
        {
            // Checks whether the number span begin..end overlaps entries in olds. With a non-empty
            // pre it tests only entries of that letter group and returns the index of the first
            // overlapping entry as text, or "-1" when none overlaps. With an empty pre it returns
            // olds without the overlapping entries and with "begin-end" appended.
            if (pre == "Z")
            {
                // pre "Z" means olds holds bare numbers, so each entry and range end is prefixed
                // with Z first: "3-5,7" becomes "Z3-Z5,Z7".
                olds = "Z" + olds.Replace(",", ",Z").Replace("-", "-Z");
            }
            ArrayList Arr = FunctionHelp.f_split(olds, ",");
            StringBuilder newPos = new StringBuilder();
            for (int loop1 = 0; loop1 < Arr.Count; loop1++)
            {
                string w0 = Arr[loop1].ToString();
                if (string.IsNullOrEmpty(w0))
                {
                    continue;
                }
                bool pas = true;
                ArrayList ArrSplit = FunctionHelp.f_split(w0, "-");
                if (pre != "")
                {
                    // A range with a letter prefix must be exactly five characters, one letter and
                    // one digit per end; other ranges are skipped. A range crossing groups is
                    // clipped to the part in pre's group, running to position 1: with pre "A",
                    // "B2-A3" becomes "A1-A3".
                    if (w0.IndexOf("-") > 0)
                    {
                        if (w0.Length != 5)
                        {
                            continue;
                        }
                        ArrayList ArrS = FunctionHelp.f_split(w0, "-");
                        if (ArrS[1].ToString() != "" && ArrS[0].ToString().Substring(0, 1) != ArrS[1].ToString().Substring(0, 1))
                        {
                            if (ArrS[0].ToString().Substring(0, 1) == pre)
                            {
                                w0 = ArrS[0].ToString() + "-" + pre + "1";
                            }
                            if (ArrS[1].ToString().Substring(0, 1) == pre)
                            {
                                w0 = pre + "1-" + ArrS[1].ToString();
                            }
                        }
                    }
                    if (w0.Substring(0, 1) != pre)
                    {
                        continue;
                    }
                    ArrSplit = FunctionHelp.f_split(w0.Replace(pre, ""), "-");
                }

                // Each number from begin to end is tested against the single digit at the start of
                // each end: inside the range in either direction, or equal to a single entry's
                // digit, marks an overlap. Example: pre "A", olds "A3-A5,B2" and 4 to 6 give "0",
                // because 4 lies in 3..5; olds "B2" alone gives "-1".
                for (int loop2 = begin; loop2 <= end; loop2++)
                {
                    if (ArrSplit.Count > 1)
                    {
                        if (loop2 >= int.Parse(ArrSplit[0].ToString().Substring(0, 1)) && loop2 <= int.Parse(ArrSplit[1].ToString().Substring(0, 1)) || loop2 <= int.Parse(ArrSplit[0].ToString().Substring(0, 1)) && loop2 >= int.Parse(ArrSplit[1].ToString().Substring(0, 1)))
                        {
                            pas = false;
                        }
                    }
                    if (ArrSplit.Count >= 1 && pas == true && loop2 == int.Parse(ArrSplit[0].ToString().Substring(0, 1)))
                    {
                        pas = false;
                    }
                    if (pas == false)//已经被内嵌现存本次被测试不符合，无需向下测试。
                    {
                        break;
                    }
                }
                // With a group prefix the first overlap ends the search and its index in olds is
                // returned; empty entries still count toward that index.
                if (pre != "" && pas == false)
                {
                    return loop1.ToString();
                } //不通过就退出返回原先的位置
                if (pas == true)//没有和本次测试交集视为无交集
                {
                    if (newPos.Length > 0)
                    {
                        newPos.Append(",");
                    }
                    newPos.Append(w0);
                }
            }
            // With empty pre, olds "1-2,5" and 3 to 6 drop "5" and keep "1-2", returning
            // "1-2,3-6".
            if (pre != "")
            {
                return "-1";
            }//没有交集将新的串添加进串内
            if (newPos.Length > 0)
            {
                newPos.Append(",");
            }
            // The new span is always appended last, as plain numbers without a group letter.
            newPos.Append(begin.ToString() + "-" + end.ToString());
            return newPos.ToString();
        }

        /// <summary>
        /// 恢复单个字符串
        /// </summary>
        /// <param name="olds"></param>
        public static ArrayList splitA(string compStr)
        {
            // Expands one entry into individual positions: "A3-A5" gives A3, A4, A5, and a
            // cross-group range "A2-B3" gives A1, A2 then B1, B2, B3, each side counted from
            // position 1. A single entry is returned as the only element and an empty string gives
            // an empty list. One letter and one digit per end are read.
            ArrayList Arr = new ArrayList();
            if (compStr == "")
            {
                return Arr;
            }
            string first = compStr.Substring(0, 1);
            if (compStr.IndexOf("-") > 0)
            {
                ArrayList ArrCompare = FunctionHelp.f_split(compStr, "-");
                string ld = ArrCompare[1].ToString().Substring(0, 1);
                int i1 = int.Parse(ArrCompare[0].ToString().Substring(1, 1));
                int i2 = int.Parse(ArrCompare[1].ToString().Substring(1, 1));
                int minD = 0;
                int maxD = 0;
                if (first != ld)
                {
                    minD = Math.Min(i1, 1);
                    maxD = Math.Max(i1, 1);
                    for (int wj1 = minD; wj1 <= maxD; wj1++)
                    {
                        Arr.Add(first + wj1.ToString());
                    }

                    minD = Math.Min(i2, 1);
                    maxD = Math.Max(i2, 1);
                    for (int wj2 = minD; wj2 <= maxD; wj2++)
                    {
                        Arr.Add(ld + wj2.ToString());
                    }
                }
                else
                {
                    minD = Math.Min(i1, i2);
                    maxD = Math.Max(i1, i2);
                    for (int wj1 = minD; wj1 <= maxD; wj1++)
                    {
                        Arr.Add(first + wj1.ToString());
                    }
                }
            }
            else
            {
                Arr.Add(compStr);
            }
            return Arr;
        }

        /// <summary>
        /// 恢复带逗号字符串
        /// </summary>
        /// <param name="olds"></param>
        public static ArrayList splitB(string compStr)
        {
            // Splits a comma list into range entries, each kept as its own element in order,
            // followed by one element joining all single positions. Example: "A1,A3-A5,B2" gives
            // "A3-A5" and "A1,B2". Empty items are skipped and an empty input gives an empty list.
            ArrayList Arr = new ArrayList();
            if (compStr == "")
            {
                return Arr;
            }
            string[] posArr = compStr.Split(",");
            StringBuilder onlyPos = new StringBuilder();//冗余编码规整
            foreach (var item in posArr)
            {
                if (item == "")
                {
                    continue;
                }
                if (item.IndexOf("-") > 0)
                {
                    Arr.Add(item);
                }
                else
                {
                    if (onlyPos.Length > 0)
                    {
                        onlyPos.Append(",");
                    }
                    onlyPos.Append(item);
                }
            }
            if (onlyPos.Length > 0)
            {
                Arr.Add(onlyPos.ToString());
            }
            return Arr;
        }

        /// <summary>
        /// 剔除excl
        /// </summary>
        /// <param name="olds"></param>
        public static string refExc(string Pos, string exclude)
        {
            // Expands a range as splitA does and returns the positions not found in exclude as a
            // comma list. The exclusion test is a substring search, so exclude can be any text
            // containing the codes. Example: refExc("A2-B2", "A1") keeps A2 from the first group
            // and B1, B2 from the second, giving "A2,B1,B2". An empty exclude returns Pos
            // unchanged and unexpanded.
            if (string.IsNullOrEmpty(exclude))
            {
                return Pos;
            }
            ArrayList ArrCompare = FunctionHelp.f_split(Pos, "-");
            string first = ArrCompare[0].ToString().Substring(0, 1);
            string ld = ArrCompare[1].ToString().Substring(0, 1);
            int i1 = int.Parse(ArrCompare[0].ToString().Substring(1, 1));
            int i2 = int.Parse(ArrCompare[1].ToString().Substring(1, 1));
            StringBuilder strPos = new StringBuilder();
            int minD = 0;
            int maxD = 0;
            int i3 = i2;
            if (first != ld)
            {
                maxD = Math.Max(i1, 1);
                minD = Math.Min(i1, 1);
                for (int wj1 = minD; wj1 <= maxD; wj1++)
                {
                    if (exclude.IndexOf(first + wj1.ToString()) < 0)
                    {
                        if (strPos.Length > 0)
                        {
                            strPos.Append(",");
                        }
                        strPos.Append(first + wj1.ToString());
                    }
                }
                // After a cross-group first side, the second side is counted from position 1 up to
                // its own digit.
                i1 = 1;
            }
            maxD = Math.Max(i1, i3);
            minD = Math.Min(i1, i3);

            for (int wj2 = minD; wj2 <= maxD; wj2++)
            {
                if (exclude.IndexOf(ld + wj2.ToString()) < 0)
                {
                    if (strPos.Length > 0)
                    {
                        strPos.Append(",");
                    }
                    strPos.Append(ld + wj2.ToString());
                }
            }
            return strPos.ToString();
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="myurl"></param>
        /// <param name="obj"></param> 
        public static bool SetCache(string pre, Object obj)
        {
            // Serialises obj to compact JSON, encrypts it with MyEncrypt and writes it to
            // Cache\{pre}.config under the working directory, creating the folder when needed.
            // Encryption runs before the try, so only file errors turn into false.
            string v = MyEncrypt.Encrypt(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None), "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
            try
            {
                if (!Directory.Exists("Cache"))
                {
                    Directory.CreateDirectory("Cache");
                }
                File.WriteAllText($@"Cache\{pre}.config", v);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns the decrypted JSON text, not an object; a missing or empty file gives an empty
        /// string, and the caller deserialises it.
        /// </summary>
        public static string GetCache(string pre)
        {
            var file = $@"Cache\{pre}.config";
            if (!File.Exists(file))
            {
                return "";
            }
            var tmp = File.ReadAllText(file);
            if (tmp == "")
            {
                return "";
            }
            return MyEncrypt.Decrypt(tmp, "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
        }
        /// <summary>
        /// Deletes Cache\{pre}.config when it exists; a missing file is ignored.
        /// </summary>
        public static void ClearCache(string pre)
        {
            var file = $@"Cache\{pre}.config";
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// 设置缓存值 startdt 更新时间
        /// </summary>
        /// <param name="myurl"></param>
        /// <param name="obj"></param> 
        public static bool SetChat(string pre, string startdt, Object obj)
        {
            // Same as SetCache in the Chat folder, but startdt is prepended to the JSON before
            // encryption, so GetChat returns startdt and JSON as one string and the reader has to
            // split them.
            string v = MyEncrypt.Encrypt(startdt + JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None), "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
            try
            {
                if (!Directory.Exists("Chat"))
                {
                    Directory.CreateDirectory("Chat");
                }
                File.WriteAllText($@"Chat\{pre}.config", v);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Mirror of GetCache for the Chat folder; the result still starts with the startdt text
        /// written by SetChat.
        /// </summary>
        public static string GetChat(string pre)
        {
            var file = $@"Chat\{pre}.config";
            if (!File.Exists(file))
            {
                return "";
            }
            var tmp = File.ReadAllText(file);
            if (tmp == "")
            {
                return "";
            }
            return MyEncrypt.Decrypt(tmp, "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
        }
        /// <summary>
        /// Deletes Chat\{pre}.config when present; the return value is an empty string in both
        /// paths.
        /// </summary>
        public static string DelChat(string pre)
        {
            var file = $@"Chat\{pre}.config";
            if (!File.Exists(file))
            {
                return "";
            }
            File.Delete(file);
            return "";
        }

        /// <summary>
        /// 设置缓存值
        /// </summary>
        /// <param name="myurl"></param>
        /// <param name="obj"></param> 
        public static bool SetMsg(string pre, string startdt, Object obj)
        {
            // Same layout as SetChat, stored under the Msg folder.
            string v = MyEncrypt.Encrypt(startdt + JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None), "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
            try
            {
                if (!Directory.Exists("Msg"))
                {
                    Directory.CreateDirectory("Msg");
                }
                File.WriteAllText($@"Msg\{pre}.config", v);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Mirror of GetChat for the Msg folder.
        /// </summary>
        public static string GetMsg(string pre)
        {
            var file = $@"Msg\{pre}.config";
            if (!File.Exists(file))
            {
                return "";
            }
            var tmp = File.ReadAllText(file);
            if (tmp == "")
            {
                return "";
            }
            return MyEncrypt.Decrypt(tmp, "YOUR_CACHE_KEY", "YOUR_CACHE_IV");
        }

        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="Info"></param>
        /// <returns></returns>
        public static bool Log(string pre, string Info)
        {
            // Appends to Log\{pre}.txt under the working directory, creating folder and file as
            // needed. Each entry is a millisecond timestamp line followed by Info; entries after
            // the first get a leading line break, so the file never starts with an empty line. Any
            // I/O failure gives false instead of throwing.
            try
            {
                if (!Directory.Exists("Log"))
                {
                    Directory.CreateDirectory("Log");
                }
                if (File.Exists($@"Log\" + pre + ".txt"))
                {
                    File.AppendAllText($@"Log\" + pre + ".txt", "\r\n" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n" + Info);
                }
                else
                {
                    File.WriteAllText($@"Log\" + pre + ".txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n" + Info);
                }
                return true;
            }
            catch (Exception ex)
            {
                var aaa = ex.Message;
                return false;
            }
        }

        #endregion

        #region 功能函数

        /// <summary>
        /// 检查数字
        /// </summary> 
        public static bool ChkIsNumber(string number)
        {
            try
            {
                Convert.ToDouble(number);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 下载另存为选择文件名
        /// </summary> 
        public static string DownGet(string filename)
        {
            // WinForms save dialog preset with filename; returns the chosen full path, or an empty
            // string on cancel, which ExportModel uses to stop.
            SaveFileDialog s = new SaveFileDialog();
            s.Title = "下载管理";
            s.OverwritePrompt = true;//覆盖提示，当选择的文件存在弹出提示
            //获取或设置一个值，指示如果用户省略扩展名，文件对话框是否自动在文件名中添加扩展名。
            s.AddExtension = true;
            s.FileName = filename;
            System.Windows.Forms.DialogResult d = s.ShowDialog();//调用ShowDialog方法显示该对话框，该方法的返回值代表用户是否点击了确定按钮
            if (d == System.Windows.Forms.DialogResult.OK)//点击确定按钮
            {
                string myfile = s.FileName.ToString();//获得文件名，包括文件路径
                return myfile;
            }
            return "";
        }

        /// <summary>
        /// 请选择目标文件夹路径
        /// </summary> 
        public static string DownFolder()
        {
            // Returns the selected folder, or an empty string on cancel; the dialog hides the
            // new-folder button.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() { UseDescriptionForTitle = true, ShowNewFolderButton = false })
            {
                var bottom = dialog.ShowDialog();
                if (bottom == System.Windows.Forms.DialogResult.OK)
                    return dialog.SelectedPath;
                else
                    return "";
            }
        }

        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="selectedPath"></param> 
        public static string ZipFolder(string selectedPath, string zipPath2)
        {
            // An empty selectedPath asks for a folder first, and an empty zipPath2 puts the
            // archive next to the folder as folder.zip. CreateFromDirectory throws if that zip
            // file already exists.
            if (selectedPath == "")
            {
                selectedPath = DownFolder();
            }
            string sPath = selectedPath;
            if (zipPath2 == "")
            {
                zipPath2 = selectedPath + ".zip";
            }
            System.IO.Compression.ZipFile.CreateFromDirectory(sPath, zipPath2);
            return zipPath2;
        }

        /// <summary>
        /// 解压zip文件,解压到当前目录
        /// </summary>
        /// <param name="selectedPath"></param> 
        public static string UnZipFolder(string zipPath)
        {
            // Extracts into the folder containing the zip, taken as the path minus its last
            // backslash segment, overwriting existing files and reading entry names as UTF-8, then
            // deletes the zip. Any failure is swallowed, and the folder path is returned either
            // way.
            ArrayList fileArr = f_split(zipPath, "\\");
            string tPath = zipPath.Replace("\\" + fileArr[fileArr.Count - 1].ToString(), "");
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, tPath, System.Text.Encoding.UTF8, true);
                File.Delete(zipPath);
            }
            catch (Exception ex)
            {
                var aa = ex.Message.ToString();
            }
            return tPath;
        }

        /// <summary>
        /// 解压7z文件
        /// </summary>
        /// <param name="selectedPath"></param> 
        public static string UnSevenFolder(string zipPath)
        {
            ArrayList fileArr = f_split(zipPath, "\\");
            // Extracts into a folder named after the archive without .7z, creating it first. The
            // 7z library is chosen by process bitness: IntPtr.Size 4 means a 32-bit process and
            // loads x86\7z.dll, otherwise x64\7z.dll. Extraction errors are swallowed and the
            // folder path is returned anyway.
            string tPath = zipPath.Replace(".7z", "");
            if (!Directory.Exists(tPath))
            {
                Directory.CreateDirectory(tPath);
            }
            try
            {
                if (IntPtr.Size == 4)
                {
                    SevenZipCompressor.SetLibraryPath("x86\\7z.dll");
                }
                else
                {
                    SevenZipCompressor.SetLibraryPath("x64\\7z.dll");
                }
                SevenZipExtractor extr = new SevenZipExtractor(zipPath);
                extr.ExtractArchive(tPath);
            }
            catch (Exception ex)
            {
                var aa = ex.Message.ToString();
            }
            return tPath;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="myweb"></param>
        /// <param name="savePath"></param>
        public static System.Nullable<bool> DownFile(string URL, string filename, object sender, System.Windows.Window mywin)
        {
            // Shows the DownLoad window modally through showInfo and returns its dialog result; a
            // failure building or showing it gives false.
            System.Nullable<bool> tmpstr = true;
            try
            {
                tmpstr = showInfo(new PelroLor.Views.DownLoad(URL, filename), sender, mywin);
            }
            catch (Exception ex)
            {
                tmpstr = false;
            }
            return tmpstr;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string UpFile(string uri, string fileNamePath, string ExtInfor, int timeout, object sender)
        {
            // Shows the UpLoad window modally over sender's window through showInfoStr and returns
            // the text that window leaves in its Tag; any exception gives an empty string.
            string retStr = string.Empty;
            try
            {
                var checkUp = new PelroLor.Views.UpLoad(uri, fileNamePath, ExtInfor, timeout);
                var mywin = GetWindow(sender as DependencyObject);
                retStr = showInfoStr(checkUp, sender, mywin);
            }
            catch (Exception ex)
            {
                retStr = "";
            }
            return retStr;

        }

        /// <summary>
        /// model转换成json
        /// </summary>
        /// <param name="Model"></param>
        /// <returns></returns>
        public static string ModelToJson(Object Model)
        {
            // Compact JSON via Newtonsoft; identical to SerializeObject below.
            return JsonConvert.SerializeObject(Model, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 序列化对象
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string SerializeObject(object data)
        {
            return JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 反序列化对象
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ArrayList DeSerializeObject(string json)
        {
            // Objects and arrays inside come back as Newtonsoft JObject and JArray, primitives as
            // plain values.
            return JsonConvert.DeserializeObject<ArrayList>(json);
        }

        //将Json字符串转换为Model类型
        public static T JsonToModel<T>(string json) where T : class
        {
            // Any parse error returns null instead of throwing; UpPics reads code from the result,
            // so an unparseable reply fails there and is caught by its handler.
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                return (T)null;
            }
        }

        /// <summary>
        ///返回窗体内指定控件值
        /// </summary>
        public static T GetControlObject<T>(object myobj, string controlName)
        {
            try
            {
                // Reads an instance field by name, ignoring case; only non-public fields are
                // searched, which covers the internal fields WPF generates for x:Name elements. A
                // missing field, a null myobj or a value that does not cast to T gives default(T).
                if (myobj == null) return default(T);
                var mybind = myobj.GetType().GetField(controlName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.NonPublic);
                if (mybind != null)
                {
                    T ret = (T)mybind.GetValue(myobj);
                    return ret;
                }
                return default(T);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// 生成二维码 图片使用 Bitmap 从系统引用
        /// </summary>
        /// <param name="msg">信息</param>
        /// <param name="width">长度</param>
        public static System.Drawing.Bitmap GeneratorQR(string msg, int width)
        {
            // Square QR code of width by width pixels, with UTF-8 text, the highest
            // error-correction level H and no quiet margin.
            ZXing.BarcodeWriter writer = new ZXing.BarcodeWriter();
            writer.Format = ZXing.BarcodeFormat.QR_CODE;
            writer.Options.Hints.Add(ZXing.EncodeHintType.CHARACTER_SET, "UTF-8");
            writer.Options.Hints.Add(ZXing.EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
            int QR_WIDTH = width;
            writer.Options.Height = QR_WIDTH;
            writer.Options.Width = QR_WIDTH;
            writer.Options.Margin = 0;//二维码白边
            // 调用ZXing.Net写出方法，生成二进制码
            ZXing.Common.BitMatrix a = writer.Encode(msg);
            // 生成ZXing.Net.Writer能解析的二维码图片
            return writer.Write(a);
        }

        /// <summary>
        /// 生成条形码 图片使用 Bitmap 从系统引用
        /// </summary>
        /// <param name="msg">信息</param>
        /// <param name="width">长度</param>
        /// <param name="height">高度</param>
        public static System.Drawing.Bitmap GeneratorBar(string msg, int width, int height)
        {
            // Encodes msg as Code 39 at the given size; characters outside the Code 39 set make
            // encode throw.
            ZXing.Common.BitMatrix a = new ZXing.MultiFormatWriter().encode(msg, ZXing.BarcodeFormat.CODE_39, width, height);

            return new ZXing.BarcodeWriter().Write(a);
        }

        /// <summary>
        /// Bitmap转BitmapImage
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            // Round-trips through an in-memory PNG so the WPF image does not depend on the GDI+
            // bitmap; Freeze makes it read-only and usable from any thread.
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // According to MSDN, "The default OnDemand cache option retains access to the stream until the image is needed."
                // Force the bitmap to load right now so we can dispose the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
                result.Freeze();
                return result;
            }
        }

        /// <summary>
        /// BitmapImage转Bitmap
        /// </summary>
        /// <param name="bitmapImage"></param>
        /// <returns></returns>
        public static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            // Encodes to BMP in memory and copies the decoded bitmap into a new Bitmap before the
            // stream is disposed, since a GDI+ Bitmap built from a stream needs that stream to
            // stay open.
            using (MemoryStream outStream = new MemoryStream())
            {
                BmpBitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(outStream);

                return new System.Drawing.Bitmap(bitmap);
            }
        }

        /// <summary>
        /// 根据图片路径获取图片
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static BitmapImage GetBitmapImage(string fileName)
        {
            // Returns null for a missing file. The image is re-encoded as JPEG in memory, so
            // transparency is lost, and loaded with OnLoad so the file stream can be closed
            // afterwards.
            if (!File.Exists(fileName)) return null;
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            System.Drawing.Image image = System.Drawing.Image.FromStream(fileStream);
            MemoryStream ms = new MemoryStream();
            image.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);//将图片以Jpeg的格式存储到缓存内存里面
            ms.Position = 0; //设置MemoryStream的初始位置
            var bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms; //将MemoryStream对象附给bitmapImage
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.EndInit();
            bitmapImage.Freeze();
            fileStream.Close();
            fileStream.Dispose();
            return bitmapImage;
        }

        /// <summary>
        /// 对象复制 忽略子属性 System.Web.Script.Serialization.JavaScriptSerializer 避开反射持久
        /// </summary>
        /// <param name="obj">被复制对象</param> 
        /// <returns>复制后对象</returns>
        public static object cloneObjectFn<T>(object obj)
        {
            // Deep copy by JSON round trip into T: only members Newtonsoft serialises survive, and
            // the copy is returned typed as object.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None));
        }
        #endregion
        /// <summary>
        /// Normalises typed position text: upper-cases, turns spaces into commas, collapses doubled
        /// commas and comma-dash, drops bare group digits standing alone between commas, and
        /// depending on UpDown turns a group digit after a separator into its letter (1 to A and 2
        /// to B for AB, 4 to C and 3 to D for CD, both when UpDown is empty). Tail rules then trim
        /// a character that would put two letters or two digits in a row, so "A34" becomes "A3" and
        /// "A3,1" becomes "A3,A".
        /// </summary>
        public static string regTxt(string raw, string UpDown)
        {
            //"数字和字母规整及去除正费合并的"
            string tmpRet = raw.ToUpper().Replace(" ", ",").Replace(",,", ",").Replace(",-", ",");
            tmpRet = tmpRet.Replace(",1,", ",").Replace(",2,", ",").Replace(",3,", ",").Replace(",4,", ",");
            if (UpDown == "AB" || UpDown == "")
            {
                tmpRet = tmpRet.Replace(",1", ",A").Replace(",2", ",B").Replace("-1", "-A").Replace("-2", "-B");
            }
            if (UpDown == "CD" || UpDown == "")
            {
                tmpRet = tmpRet.Replace(",4", ",C").Replace(",3", ",D").Replace("-4", "-C").Replace("-3", "-D");
            }
            // A single remaining character is cleared if it is only a separator or is still a
            // digit after the letter mapping, so "1" becomes "A" and "5" becomes empty.
            if (tmpRet.Length == 1)
            {
                if (tmpRet == "," || tmpRet == "-")
                {
                    tmpRet = "";
                }
                else
                {
                    if (UpDown == "AB" || UpDown == "") { tmpRet = tmpRet.Replace("1", "A").Replace("2", "B"); }
                    if (UpDown == "CD" || UpDown == "") { tmpRet = tmpRet.Replace("4", "C").Replace("3", "D"); }
                }
                if (ChkIsNumber(tmpRet))
                {
                    tmpRet = ""; //最后如果是数字改为空
                }
            }
            string tmpTxt = tmpRet.Replace(",", "").Replace("-", "");
            // A trailing separator is removed when the character before it is a letter, so "A-"
            // becomes "A" while "A3-" is kept.
            if (tmpRet.EndsWith(",") || tmpRet.EndsWith("-"))
            {
                if (tmpTxt.Length > 0 && !ChkIsNumber(tmpTxt.Substring(tmpTxt.Length - 1, 1)))//如果是结束如果是数字改为删除
                {
                    tmpRet = tmpRet.Substring(0, tmpRet.Length - 1);
                }
            }
            else if (tmpRet.Length > 1)
            {
                // Two letters or two digits at the end drop the last one, and a trailing group
                // letter not preceded by a separator is dropped as well, so "A3A" becomes "A3".
                if (tmpTxt.Length > 1 && ChkIsNumber(tmpTxt.Substring(tmpTxt.Length - 1, 1)) == ChkIsNumber(tmpTxt.Substring(tmpTxt.Length - 2, 1))) //如果连续两个结果类型相同则后个取消
                {
                    tmpRet = tmpRet.Substring(0, tmpRet.Length - 1);
                }
                if ((tmpRet.EndsWith("A") || tmpRet.EndsWith("B")) || (tmpRet.EndsWith("C") || tmpRet.EndsWith("D")))
                {
                    string cc = tmpRet.Length > 1 ? tmpRet.Substring(tmpRet.Length - 2, 1) : "";
                    if (cc != "," && cc != "-")
                    {
                        tmpRet = tmpRet.Substring(0, tmpRet.Length - 1);
                    }
                }
            }
            return tmpRet;
        }
        /// <summary>
        /// ArrayList.Sort uses the default culture-aware string comparison, so "B2,A1,A3" becomes
        /// "A1,A3,B2"; entries are compared as text.
        /// </summary>
        public static string GetSort(string _val)
        {
            var Arr = FunctionHelp.f_split(_val, ",");
            Arr.Sort();
            return FunctionHelp.ArrToStr(Arr, ",");
        }
        /// <summary>
        /// After the plain sort, the A entries before the first B entry are reversed to descending
        /// order, so "A1,A3,B2" becomes "A3,A1,B2"; the C entries before the first D entry get the
        /// same treatment while the A and B part is set aside and put back. A list without B or
        /// without D keeps that part ascending.
        /// </summary>
        public static string GetSortABCD(string _val)
        {
            _val = GetSort(_val);
            // f_split accepts ",B" as a multi-character separator, so ArrA[0] is the text before
            // the first B entry and the remaining pieces keep their digits for rejoining with
            // ",B".
            var ArrA = FunctionHelp.f_split(_val, ",B");
            if (ArrA.Count > 1 && ArrA[0].ToString() != "")
            {
                var ArrAA = FunctionHelp.f_split(ArrA[0].ToString(), ",");
                ArrAA.Sort();
                ArrAA.Reverse();
                ArrA[0] = FunctionHelp.ArrToStr(ArrAA, ",");
                _val = FunctionHelp.ArrToStr(ArrA, ",B");
            }
            if (FunctionHelp.f_split(_val, ",D").Count > 1)
            {
                // Splitting on "C" puts everything before the first C entry into ww, the A and B
                // part, which is removed while the C entries are reordered and then put back in
                // front.
                var ArrA11 = FunctionHelp.f_split(_val, "C");
                if (ArrA11.Count > 1)
                {
                    string ww = ArrA11[0].ToString();
                    if (ww != "")
                    {
                        _val = _val.Replace(ww, "");
                    }
                    var ArrA12 = FunctionHelp.f_split(_val, ",D");
                    if (ArrA12[0].ToString() != "")
                    {
                        var ArrAA = FunctionHelp.f_split(ArrA12[0].ToString(), ",");
                        ArrAA.Sort();
                        ArrAA.Reverse();
                        ArrA12[0] = FunctionHelp.ArrToStr(ArrAA, ",");
                        _val = FunctionHelp.ArrToStr(ArrA12, ",D");
                    }
                    _val = ww + _val;
                }
            }
            return _val;
        }
        /// <summary>
        /// Compresses a position list into runs: the list is ordered by GetSortABCD and consecutive
        /// entries that are neighbours by GetBA are merged into "start-end". zztype "2" returns the
        /// input untouched, and entries already holding a range end the current run. Example:
        /// "A1,A2,B1" is ordered "A2,A1,B1" and returned as "A2-B1"; "A1,A2,A3" has no B entry,
        /// stays ascending and becomes "A1-A3".
        /// </summary>
        public static string lgDis(string range, string zztype = "")
        {
            if (string.IsNullOrEmpty(range))
            {
                range = "";
            }
            if (zztype == "2")
            {
                return range;
            }
            range = GetSortABCD(range);
            var rangeA = range.Split(",");

            string startLg = "";
            string curLg = "";
            // The foreach walks the original array while rangeA is reassigned, so removing merged
            // entries does not disturb the loop. A run is written back by replacing its start text
            // with "start-end" in every element.
            foreach (var item in rangeA)
            {
                if (item.IndexOf("-") > 0)
                {
                    if (curLg != "" && startLg != "")
                    {
                        rangeA = rangeA.Select(s => s.Replace(startLg, startLg + "-" + curLg)).ToArray();
                    }
                    startLg = "";
                    continue;
                }
                if (startLg == "")
                {
                    startLg = item;
                    curLg = "";
                }
                else
                {
                    // An item extends the run when it neighbours the last merged item, or the
                    // start when nothing has been merged yet.
                    if (!GetBA(curLg == "" ? startLg : curLg).Contains(item))
                    {
                        if (curLg != "" && startLg != "")
                        {
                            rangeA = rangeA.Select(s => s.Replace(startLg, startLg + "-" + curLg)).ToArray();
                        }
                        startLg = item;
                        curLg = "";
                    }
                    else
                    {
                        curLg = item;
                        // Merged items are removed from the output array; only the start entry
                        // remains, to be rewritten as the range.
                        rangeA = rangeA.Remove(item);
                    }
                }
            }
            if (startLg != "" && curLg != "")
            {
                rangeA = rangeA.Select(s => s.Replace(startLg, startLg + "-" + curLg)).ToArray();
            }

            return ArrToStr2(rangeA, ",");
        }
        /// <summary>
        /// Lists the neighbours of a position: digits 2 to 7 have the digit below and above in the
        /// same group, 8 has only 7, and 1 has 2 in its group and 1 in the paired group, A with B
        /// and C with D. "A1" gives A2 and B1, "C5" gives C4 and C6.
        /// </summary>
        public static ArrayList GetBA(string jtTxt)
        {
            ArrayList Arr = new ArrayList();
            string first = jtTxt.Substring(0, 1);
            string ff = "";
            switch (first)
            {
                case "A":
                    ff = "B";
                    break;
                case "B":
                    ff = "A";
                    break;
                case "C":
                    ff = "D";
                    break;
                case "D":
                    ff = "C";
                    break;
            }
            // Only the second character is read as the digit, so the input must be one letter
            // followed by one digit.
            int i1 = int.Parse(jtTxt.Substring(1, 1));
            if (i1 == 1 || i1 == 8)
            {
                if (i1 == 1)
                {
                    Arr.Add(first + "2");
                    Arr.Add(ff + "1");
                }
                if (i1 == 8)
                {
                    Arr.Add(first + "7");
                }
            }
            else
            {
                Arr.Add(first + (i1 - 1).ToString());
                Arr.Add(first + (i1 + 1).ToString());
            }
            return Arr;
        }

        /// <summary>
        /// 本地搜致上传
        /// </summary>
        public static void UpPics()
        {
            // Uploads every file waiting in the OrderUpTooth and then OrderUpImg folders under the
            // working directory, deleting each file the server accepts with code 1. File names
            // must contain "OId_" followed by underscore-separated parts: "OId_123_scan.png" gives
            // 123 as the order id and scan as the name, uploaded as scan(HHmmss).png under a dated
            // server folder. A thrown error is logged and ends that folder's loop, leaving the
            // rest for a later call.
            var sDate1 = DateTime.Now.ToString("yyyy-MM-dd");
            var sDate2 = DateTime.Now.ToString("HHmmss");
            var FileLists = System.IO.Directory.GetFiles("OrderUpTooth");
            foreach (var item in FileLists)
            {
                var fileEx = item.Substring(item.LastIndexOf("."));
                // tmpPos[1] is the part between the first and second underscore after the id, so a
                // name with more underscores keeps only that part.
                ArrayList tmpPos = FunctionHelp.f_split(FunctionHelp.f_split(item, "OId_")[1].ToString().Replace(fileEx, ""), "_");

                var requstS = $"/api/common/upload";
                var timeout = 30;
                var serverPath = $"list2/{sDate1}";
                var name = $"{tmpPos[1].ToString()}({sDate2}){fileEx}";
                var strUp = $"?serverPath={serverPath}&name={name}";
                var content = "";
                try
                {
                    HttpValid.InitUpload();
                    content = HttpValid.HttpUpload(requstS + strUp, AppDomain.CurrentDomain.BaseDirectory + item, "fileName", timeout);
                    System.Threading.Tasks.Task.Delay(500);
                    if (!string.IsNullOrEmpty(content) && FunctionHelp.JsonToModel<Result>(content).code == 1)
                    {
                        File.Delete(item);
                    }
                }
                catch (Exception ex)
                {
                    FunctionHelp.Log("OrderUptoothErr", ex.Message);
                    break;
                }
            }
            FileLists = System.IO.Directory.GetFiles("OrderUpImg");
            foreach (var item in FileLists)
            {
                var fileEx = item.Substring(item.LastIndexOf("."));
                ArrayList tmpPos = FunctionHelp.f_split(FunctionHelp.f_split(item, "OId_")[1].ToString().Replace(fileEx, ""), "_");

                var requstS = $"/api/common/upload";
                var timeout = 30;
                var serverPath = $"list/{sDate1}";
                var name = $"{tmpPos[1].ToString()}({sDate2}){fileEx}";
                // Image uploads also pass the order id and a use tag, and go to the list folder
                // instead of list2.
                var strUp = $"?serverPath={serverPath}&name={name}&oid={tmpPos[0].ToString()}&use=hj_file";
                var content = "";
                try
                {
                    HttpValid.InitUpload();
                    content = HttpValid.HttpUpload(requstS + strUp, AppDomain.CurrentDomain.BaseDirectory + item, "fileName", timeout);
                    System.Threading.Tasks.Task.Delay(500);
                    if (!string.IsNullOrEmpty(content) && FunctionHelp.JsonToModel<Result>(content).code == 1)
                    {
                        File.Delete(item);
                    }
                }
                catch (Exception ex)
                {
                    FunctionHelp.Log("OrderUpErr", ex.Message);
                    break;
                }
            }
        }
        /// <summary>
        /// Uploads 1.png and then 2.png from OrderImg\{oid} and returns their server paths joined
        /// by a comma, with an empty part for a file missing or rejected; uploaded files are
        /// deleted locally. A missing folder or missing 1.png returns ",". Both accepted gives
        /// "p1,p2", only 1.png present gives "p1,", and a rejected 1.png with an accepted 2.png
        /// gives ",p2".
        /// </summary>
        public static string UpPict(string oid)
        {
            var sDate1 = DateTime.Now.ToString("yyyy-MM-dd");
            var dPath = $"OrderImg\\{oid}";
            if (!Directory.Exists(dPath))
            {
                return ",";
            }
            var fileEx = ".png";

            var requstS = $"/api/common/upload";
            var timeout = 30;
            var serverPath = $"list2/{sDate1}";
            var fileName = $"1{fileEx}";
            var strUp = $"?serverPath={serverPath}&name={fileName}";
            var content = "";
            try
            {
                HttpValid.InitUpload();
                var content1 = AppDomain.CurrentDomain.BaseDirectory + dPath + $"\\{fileName}";
                if (!File.Exists(content1))
                {
                    return ",";
                }
                // Each reply is parsed as a Result and its data re-read as a File model to get
                // filepath; a failing parse lands in the catch below.
                var res1 = HttpValid.HttpUpload(requstS + strUp, content1, "fileName", timeout);
                System.Threading.Tasks.Task.Delay(500);
                var result1 = Newtonsoft.Json.JsonConvert.DeserializeObject<Result>(res1);
                var file1 = Newtonsoft.Json.JsonConvert.DeserializeObject<PelroLor.Models.File>(Newtonsoft.Json.JsonConvert.SerializeObject(result1.data));
                if (result1.code == 1)
                {
                    content = file1.filepath;
                    File.Delete(content1);
                }
                fileName = $"2{fileEx}";
                content1 = AppDomain.CurrentDomain.BaseDirectory + dPath + $"\\{fileName}";
                if (!File.Exists(content1))
                {
                    return content + ",";
                }
                strUp = $"?serverPath={serverPath}&name={fileName}";
                var res2 = HttpValid.HttpUpload(requstS + strUp, content1, "fileName", timeout);
                System.Threading.Tasks.Task.Delay(500);
                var result2 = Newtonsoft.Json.JsonConvert.DeserializeObject<Result>(res2);
                var file2 = Newtonsoft.Json.JsonConvert.DeserializeObject<PelroLor.Models.File>(Newtonsoft.Json.JsonConvert.SerializeObject(result2.data));
                if (result2.code == 1)
                {
                    File.Delete(content1);
                    return content + "," + file2.filepath;
                }
            }
            catch (Exception ex)
            {
                // An error is logged under OrderUpPictErr and the path gathered before it is
                // returned with a trailing comma.
                FunctionHelp.Log("OrderUpPictErr", ex.Message);
            }
            return content + ",";
        }
        /// <summary>
        /// Sends a GET and treats the resource as present unless the request fails with a protocol
        /// error, which covers any non-success HTTP status, or a message containing 404. Timeouts
        /// and name or connection failures still return true, and other exception types propagate.
        /// ServicePointManager.Expect100Continue is turned off for the whole process.
        /// </summary>
        public static bool CheckServerFile(string url)
        {
            bool ret = true;
            var request = (HttpWebRequest)WebRequest.Create(new Uri(url));//向服务器请求，获取服务器回应数据
            ServicePointManager.Expect100Continue = false;
            try
            {
                using (var response = (HttpWebResponse)(request.GetResponse()))
                { //否则链接会超时
                    response.Close();
                }
            }
            catch (WebException wbException)
            {
                //404 Not Found
                if (wbException.Status == WebExceptionStatus.ProtocolError || wbException.Message.IndexOf("404") > 0)
                {
                    ret = false;
                    return ret;
                }
            }
            return ret;
        }
        /// <summary>
        /// Fetches the image with the shared HttpClient, buffers the whole body in memory because
        /// BitmapDecoder needs a seekable stream, and returns the first frame's pixel width. A
        /// non-success status, a body with no frames or any exception gives -1, with a message
        /// written to the console.
        /// </summary>
        public async static Task<int> GetNetworkImageWidthAsync(string imageUrl)
        {
            try
            {
                // ResponseHeadersRead returns once the headers arrive; the body is then streamed
                // into memory below.
                var response = await _httpClient.GetAsync(imageUrl, HttpCompletionOption.ResponseHeadersRead);

                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return -1;
                    }

                    // BitmapDecoder 需要支持流解码的图像数据，所以需要将下载的流复制到一个支持 Seeking 的内存流中。
                    // 创建一个 MemoryStream，将数据缓存在内存中，运行时需要消耗与图像文件大小一致的内存。
                    var memoryStream = new MemoryStream();
                    // we need a Seekable Stream so copy the stream from the server to memory【我们需要一个可查找的流，所以将流从服务器复制到内存】
                    await stream.CopyToAsync(memoryStream);
                    memoryStream.Position = 0; // 切换位置到内存流的起始

                    // DelayCreation defers creating the frames until they are accessed.
                    var decoder = BitmapDecoder.Create(memoryStream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);

                    if (decoder.Frames.Count == 0)  // 检查是否有有效的图像帧
                    {
                        return -1;
                    }

                    response.Dispose(); // 释放 HttpResponseMessage 资源

                    return decoder.Frames[0].PixelWidth; // 获取图像宽度
                }
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("网络请求失败：" + ex.Message);
                return -1;
            }
            catch (NotSupportedException ex)
            {
                Console.WriteLine("不支持的图像格式：" + ex.Message);
                return -1;
            }
            catch (InvalidDataException ex)
            {
                Console.WriteLine("无效的图像数据：" + ex.Message);
                return -1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取宽度失败：" + ex.Message);
                return -1;
            }
        }
    }
}
