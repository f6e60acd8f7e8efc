/*
 * Shows one dental work order in a WPF window bound to an OrderPrintViewModel. It builds a
 * photo-status line, a barcode of "ECM" plus the order id, and a tiled rotated watermark. When
 * Print is nonzero it opens a print dialog one second after construction. A tooth chart uses
 * images named "Btn" plus area letter A–D plus digit 1–8, connector images named "Lq" plus the
 * same key, and Line shapes added to each area's canvas. Ranges such as "3-5" are drawn as linked
 * spans by DrawLg and DrawLp; a span that crosses into the partner area goes through tooth 1 of
 * both areas and the LqAB or LqCD line. Span state lives in myLgs, myLge and kqFlag, while the
 * per-area tooth lists jtB0 and jtB1 are shared by reference with the view model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.Linq;
using System.Printing;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PelroLor.Models;
using PelroLor.Utils;
using PelroLor.ViewModels;
using ImTools;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using FontFamily = System.Windows.Media.FontFamily;
using Graphics = System.Drawing.Graphics;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Timers;

namespace PelroLor.Views
{
    /// <summary>
    /// OrderPrint.xaml 的交互逻辑
    /// </summary>
    public partial class OrderPrint : Window
    {
        /// <summary>
        /// "0" makes DrawTooth use the TeethPic1 images and makes checkJt accept a hyphen; any
        /// other value uses the Teeth2 images, and "1" also rejects the hyphen in typed input.
        /// </summary>
        public string JtValue { get; set; }
        /// <summary>
        /// Holds "1" or "0", taken from a radio button Tag; DealJt sets it to "0" before redrawing
        /// a single tooth and back to "1" before drawing a range.
        /// </summary>
        public string LgValue { get; set; }
        public string OId;
        public string PassFlag;
        public int Print { get; set; }
        /// <summary>
        /// Start of a pending span as area letter plus digit, e.g. "A3"; an empty string means
        /// none. DrawLg reads its first character, so it must be non-empty when DrawLg runs.
        /// </summary>
        private string beginBtn;
        private string endBtn;
        private Result myres;
        public System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
        private Canvas mycanvas;
        private Window myPageW;
        public string ChatEnter = "0";
        private OrderPrintViewModel myvm;
        /// <summary>
        /// Counts finished RecoverSet runs; once it is positive, dispatcherTimer_Tick saves the
        /// grid image instead of restoring again.
        /// </summary>
        public int num = 0;
        private Tooth[] myTooth;
        /// <summary>
        /// myLgs maps every tooth key covered by a drawn span to the span's start key; myLge maps a
        /// span start to its end.
        /// </summary>
        private Hashtable myLines;
        private Hashtable myLgs;
        private Hashtable myLge;
        /// <summary>
        /// Per-area tooth lists keyed "A" to "D"; ClearTooths hands the same instances to the view
        /// model, and RecoverSet later reads them back from it.
        /// </summary>
        private Dictionary<string, ArrayList> jtB1;
        private Dictionary<string, ArrayList> jtB0;
        private int selTooth;
        private int manualSet;
        /// <summary>
        /// Keyed "AB" or "CD" (the last two characters of the midline line name), holding 1 when
        /// that midline link is shown and 0 when it is not.
        /// </summary>
        private Hashtable kqFlag;
        private System.Windows.Forms.NotifyIcon notifyIcon = null;
        /// <summary>
        /// Set to 1 while a timer tick's restore is pending, so overlapping ticks return early;
        /// RecoverSet's finally block, or an order id of "0", sets it back to 0.
        /// </summary>
        private int loading = 0;

        public OrderPrint(string _OId,int _print)
        {

            // Print is set first because RefPage reads it to decide whether to schedule automatic
            // printing.
            Print = _print;
            InitializeComponent();
            //DateContext是可以识别数据类型的一个属性，可以传递给ViewModel
            myvm = new OrderPrintViewModel(_OId);
            myvm.myPage = this;
            this.DataContext = myvm;


            // The view model is refreshed before RefPage queues its UI work, so that work reads
            // the loaded OrderUpdate.
            myvm.RefVM();
            RefPage();
        }
        public void RefPage()
        {

            // Queued at Normal priority, so it runs on the UI thread after the constructor has
            // returned.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                RecoverSet();

                // The next three steps build NoPicsm. With both photo arrays present and
                // nopic_mark "x", it becomes "有比色照片，有制作照片；无牙模截图原因：x". With only nopic_mark set, no
                // "；" is added, because NoPicsm is still empty.
                if(myvm.OrderUpdate.file_bs == null || myvm.OrderUpdate.file_bs.Length == 0)
                {
                    myvm.NoPicsm = "";
                }
                else
                {
                    myvm.NoPicsm = "有比色照片";
                }

                if (myvm.OrderUpdate.file_qt == null || myvm.OrderUpdate.file_qt.Length == 0)
                {
                    myvm.NoPicsm = myvm.NoPicsm ?? "";
                }
                else
                {
                    myvm.NoPicsm = myvm.NoPicsm + (myvm.NoPicsm == "" ? "" : "，") + "有制作照片";
                }
                myvm.NoPicsm = myvm.NoPicsm +(string.IsNullOrEmpty(myvm.OrderUpdate.nopic_mark) ? "" :  (string.IsNullOrEmpty(myvm.NoPicsm) ? "" : "；") + "无牙模截图原因：" + myvm.OrderUpdate.nopic_mark);
  
                // The barcode encodes "ECM" + OId, rendered at 200 by 60 and converted to a WPF
                // image source.
                imageBar.Source = FunctionHelp.BitmapToBitmapImage(FunctionHelp.GeneratorBar("ECM" + myvm.OId, 200, 60));
            }));

            // A Print value of 0 means display only, with no print dialog scheduled.
            if (this.Print == 0)
            {
                return;
            }

            //创建定时器
            System.Timers.Timer timer = new System.Timers.Timer();
            //设置延时时间1秒
            timer.Interval = 1000;
            // System.Timers.Timer raises Elapsed on a thread-pool thread, which is why theout has
            // to marshal back to the UI thread.
            timer.Elapsed += new System.Timers.ElapsedEventHandler(theout);
            timer.AutoReset = false; //设置C#是执行一次还是多次   false：一次   true：多次
            //是否执行System.Timers.Timer.Elapsed事件 
            timer.Enabled = true;
        }

        /// <summary>
        /// Runs once, about one second after RefPage, off the UI thread. The dialog and PrintVisual
        /// must run on the dispatcher, so the work is queued there, and the grid is printed only if
        /// the user confirms the dialog.
        /// </summary>
        public void theout(object source, System.Timers.ElapsedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                PrintDialog pd = new PrintDialog();
                if (pd.ShowDialog() == true)
                {
                    pd.PrintVisual(printGrid, "加工单");
                }
            }));
        }

        /// <summary>
        /// ActualWidth and ActualHeight are only meaningful after the first render, and
        /// InitWatermark sizes its grid from them.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            InitWatermark("牙科工坊");
        }

        /// <summary>
        /// Measures the text with the window's font and sets the row spacing to the column spacing
        /// divided by √3. Example: textHeight 150 gives columnWidth ≈ 259.8. If the text is 200
        /// wide, 300 &gt; 259.8, so columnWidth becomes 300 and textHeight ≈ 173.2. With
        /// ActualWidth 800 and columnWidth 259.8, ceil(3.08) − 1 gives 3 columns.
        /// </summary>
        private void InitWatermark(string watermark)
        {
            // Clearing first keeps a repeated render from stacking a second set of watermarks.
            canvas.Children.Clear();
            var ft = new FormattedText(
                    watermark,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(
                        FontFamily,
                        FontStyle,
                        FontWeight,
                        FontStretch
                        ),
                    FontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    TextFormattingMode.Display);
            var textHeight = 150.0;
            var columnWidth = textHeight * System.Math.Sqrt(3);// 根据文本设置合理的间距
            if (columnWidth < ft.Width + 100)
            {
                columnWidth = ft.Width + 100; // 保证横向间距比文本稍大 100
                textHeight = columnWidth / System.Math.Sqrt(3);
            }

            // 对照 Canvas 的坐校正文本的位置
            var offsetX = ft.Width / 2;

            var columns = (int)System.Math.Ceiling(ActualWidth / columnWidth) - 1;
            var rows = (int)System.Math.Ceiling((ActualHeight - offsetX) / textHeight) - 1;

            // 根据文本计算得到的行距、列距分别把整个画布铺满
            for (var i = 0; i < rows; ++i)
                for (var j = 0; j < columns; ++j)
                {
                    var tb = new TextBlock();
                    tb.Text = watermark;
                    Canvas.SetTop(tb, offsetX + i * textHeight);
                    Canvas.SetLeft(tb, 100 + j * columnWidth);

                    // 每个文本旋转 -30 度
                    RotateTransform rtf = new RotateTransform(-30, 0, 0);
                    tb.RenderTransform = rtf;

                    canvas.Children.Add(tb);
                }
        }
        // 清除指定Teeth3区域的错杂设置
        private void ClearArea(string _area)
        {
            // For teeth 1–8 of the area, resets each button to its Teeth0 image and hides its "Lq"
            // connector; a control that is not found is skipped.
            for (var i = 1; i < 9; i++)
            {
                var myname = _area + i.ToString();
                Image mybtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + myname);
                if (mybtn != null)
                {
                    mybtn.Source = new BitmapImage(new Uri("../Images/Teeth0/T0" + myname + ".png", UriKind.Relative));
                }
                myname = "Lq" + myname;
                Image mylg = ControlsSearchHelper.GetChildObject<Image>(this, myname);
                if (mylg != null)
                {
                    mylg.Visibility = Visibility.Hidden;
                }
            }
            mycanvas = ControlsSearchHelper.GetChildObject<Canvas>(this, "Canvas" + _area);
            // Walks the canvas children backwards because items are removed during the loop. Any
            // child whose type name contains "Line" after the first character is removed, except
            // the two midline lines LqAB and LqCD, which lgKq only shows or hides.
            for (var i = mycanvas.Children.Count - 1; i >= 0; i--)
            {
                var uie = mycanvas.Children[i];
                if (uie.GetType().ToString().IndexOf("Line") > 0)
                {
                    if ((uie as Line).Name != "LqAB" && (uie as Line).Name != "LqCD")
                    {
                        mycanvas.Children.Remove(uie);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the chart to its empty state: plain images, no spans, new per-area lists. The
        /// new dictionaries are assigned to the view model by reference, so later changes on either
        /// side are seen by both.
        /// </summary>
        private void ClearTooths()
        {
            JtValue = "0";
            LgValue = "1";
            beginBtn = "";

            ClearArea("A");
            ClearArea("B");
            ClearArea("C");
            ClearArea("D");
            jtB1 = new Dictionary<string, ArrayList> {
                { "A", new ArrayList() },    //牙号离散集合
                { "B", new ArrayList() },    //牙号离散集合
                { "C", new ArrayList() },    //牙号离散集合
                { "D", new ArrayList() }     //牙号离散集合
            };
            jtB0 = new Dictionary<string, ArrayList> {
                { "A", new ArrayList() },    //牙号离散集合
                { "B", new ArrayList() },    //牙号离散集合
                { "C", new ArrayList() },    //牙号离散集合
                { "D", new ArrayList() }     //牙号离散集合
            };
            myvm.jtB1 = jtB1;
            myvm.jtB0 = jtB0;
            // One empty display string per area A to D.
            myvm.JtB0Dis = new List<string>() { "", "", "", "" };
            myvm.JtB1Dis = new List<string>() { "", "", "", "" };

            myLgs = new Hashtable();
            myLge = new Hashtable();
            myLines = new Hashtable();
            myTooth = new Tooth[] { };
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            
            // A negative TaskIdx resets the restore counter and sets RecoverFlag to 1, which makes
            // the next RecoverSet wait until the view model clears it.
            if (myvm.TaskIdx < 0)
            {
                this.num = 0;
                myvm.RecoverFlag = 1;
                ClearMemory.FlushMemory();

                return;
            }

            if (loading == 1)
            {
                return;
            }

            loading = 1;

            try
            {
                // Once a restore has finished, the grid is saved to Order.png at 760 by 900;
                // loading is left at 1 on this path.
                if (this.num > 0)
                {
                    FunctionHelp.SaveToImage(printGrid, @"Order.png", 760, 900, 1.0f);
                    return;
                }
                // An order id of "0" means there is nothing to restore, so the guard is released
                // at once.
                if (myvm.OId != "0")
                {
                    RecoverSet();

                    imageBar.Source = FunctionHelp.BitmapToBitmapImage(FunctionHelp.GeneratorBar("ECM" + myvm.OId, 200, 60));
                }
                else
                {
                    loading = 0;
                }
            }
            catch
            {
            }
        }


        //恢复界面
        private async void RecoverSet()
        {
            
            // Yields so the caller, a tick handler or the queued RefPage work, continues before
            // the wait below.
            await Task.Yield();
            int waitCount = 0; // 最多等待50次，每次100毫秒
            // Polls every 100 ms while the view model reports RecoverFlag 1, giving up after 50
            // polls, roughly 5 seconds, and continuing anyway.
            while (myvm.RecoverFlag==1 && waitCount < 50)
            {
                await Task.Delay(100);
                waitCount++;
            }


            try
            {
                jtB1 = myvm.jtB1;
                jtB0 = myvm.jtB0;
            }
            catch
            {

            }
            finally
            {
                // Runs even if the copy throws, so the tick guard is always released and num
                // always advances.
                num = num + 1;
                loading = 0;
            }

        }



        /// <summary>
        /// Also called from code with a null RoutedEventArgs. The button name minus "Btn", e.g.
        /// "A3", selects "../Images/TeethPic1/T1A3.png" when JtValue is "0" and
        /// "../Images/Teeth2/T2A3.png" otherwise.
        /// </summary>
        private void DrawTooth(object sender, RoutedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            System.Uri resourceUri = null;

            Image mybtn = sender as Image;
            string xx = (mybtn.Name as string).Replace("Btn", "");

            if (JtValue == "0")
            {
                resourceUri = new Uri("../Images/TeethPic1/T1" + xx + ".png", UriKind.Relative);
            }
            else
            {
                resourceUri = new Uri("../Images/Teeth2/T2" + xx + ".png", UriKind.Relative);
            }

            mybtn.Source = new BitmapImage(resourceUri);
        }
        private void jtClick(object sender, RoutedEventArgs e)
        {
            Button mybtn = sender as Button;
            // The button Tag carries the JtValue string, e.g. "0" or "1".
            string index = mybtn.Tag.ToString();

            jtChangeVm(index);
        }

        public void jtChangeVm(string jtValue)
        {
            JtValue = jtValue;
            // Switching to "0" drops any pending span start and restores LgValue "1"; other values
            // leave both unchanged.
            if (JtValue == "0")
            {
                beginBtn = "";
                LgValue = "1";
            }
        }

        public void clearBeginBtn()
        {
            // Redraws the pending start tooth through DrawTooth and forgets it; nothing happens
            // when no start is pending.
            if (beginBtn != "")
            {
                Image curbtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + beginBtn);
                DrawTooth(curbtn, null);
                beginBtn = "";
            }
        }
        /// <summary>
        /// 绘制牙弓
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void setlgImg(object sender, RoutedEventArgs e)
        {
            RadioButton myImg = sender as RadioButton;
            LgValue = myImg.Tag.ToString();

            // Choosing LgValue "0" while a start is pending redraws that tooth. The pending start
            // is cleared whatever value was chosen.
            if (beginBtn != "")
            {
                if (LgValue == "0")
                {
                    clearBeginBtn();
                }
            }
            beginBtn = "";
        }

        private void lgTooth(String btnName, int Add)
        {
            Image mylg = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + btnName);
            // Add picks the image folder, e.g. Add 1 with "A3" gives "../Images/Teeth1/T1A3.png"
            // and Add 0 gives the Teeth0 image.
            Uri resourceUri = new Uri("../Images/Teeth" + Add.ToString() + "/T" + Add.ToString() + btnName + ".png", UriKind.Relative);
            if (mylg != null)
            {
                mylg.Source = new BitmapImage(resourceUri);
            }
        }

        /// <summary>
        /// Adds a 2-pixel line from connector FName to connector TName on FName's parent canvas.
        /// Its origin is at the first image's offset, and X2/Y2 hold the signed gaps. X is the
        /// vertical sign and Y the horizontal one; e.g. tops 10 and 30 give X = 1 and Y2 = 20.
        /// </summary>
        private void DrawLine(string FName, string TName, int Add)
        {

            Image img1 = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + FName);
            Image img2 = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + TName);
            if (img1 == null || img2 == null)
            {
                return;
            }
            mycanvas = ControlsSearchHelper.GetParentObject<Canvas>(img1, "");
            Line myLine = new Line();
            myLine.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2E6DD9"));
            myLine.StrokeThickness = 2;

            double p0, p1, q0, q1;
            p0 = 0; q0 = 0;
            p1 = (double)img1.GetValue(Canvas.TopProperty);
            q1 = (double)img2.GetValue(Canvas.TopProperty);

            var X = p1 < q1 ? 1 : -1;
            var Y = 0;
            // The small constant offsets here and below nudge the line onto the connector images
            // rather than their corners.
            myLine.SetValue(Canvas.TopProperty, p1 + 4);


            // Areas A and C are laid out with Canvas.Right, so the horizontal gap is measured from
            // the right edges; areas B and D use Canvas.Left.
            if (TName.IndexOf("A") >= 0 || TName.IndexOf("C") >= 0)
            {
                p0 = (double)img1.GetValue(Canvas.RightProperty);
                q0 = (double)img2.GetValue(Canvas.RightProperty);
                Y = p0 < q0 ? -1 : 1;
                if (Y == 1)
                {
                    myLine.SetValue(Canvas.RightProperty, p0 + 7);
                }
                else
                {
                    myLine.SetValue(Canvas.RightProperty, p0 + 4);
                }
            }
            else
            {
                p0 = (double)img1.GetValue(Canvas.LeftProperty);
                q0 = (double)img2.GetValue(Canvas.LeftProperty);
                Y = p0 < q0 ? 1 : -1;
                if (Y == 1)
                {
                    myLine.SetValue(Canvas.LeftProperty, p0 + 5);
                }
                else
                {
                    myLine.SetValue(Canvas.LeftProperty, p0 + 8);
                }
            }
            myLine.X1 = 0;
            myLine.Y1 = 0;
            myLine.X2 = Y * Math.Abs(q0 - p0);
            myLine.Y2 = X * Math.Abs(q1 - p1);
            mycanvas.Children.Add(myLine);

            // Both connector images are made visible so the ends of the new line are marked.
            img2.Visibility = Visibility.Visible;
            img1.Visibility = Visibility.Visible;
        }

        private bool DrawLg(int Add)
        {
            // Only the area letters are compared; the tooth digit is handled in DrawLp.
            string pre1 = beginBtn.Substring(0, 1);
            string pre2 = endBtn.Substring(0, 1);

            if (pre1 == pre2)
            {
                DrawLp(beginBtn, endBtn, Add);
            }
            else
            {
                string midTooth1 = "";
                string midTooth2 = "";

                // A span across areas is split at the midline. E.g. "A3" to "B2" draws A1..A3 and
                // B1..B2, then lgKq("A", 1, "B1") shows the LqAB link.
                switch (pre1)
                {
                    case "A":
                        midTooth1 = "A1";
                        midTooth2 = "B1";
                        break;
                    case "B":
                        midTooth1 = "B1";
                        midTooth2 = "A1";
                        break;
                    case "C":
                        midTooth1 = "C1";
                        midTooth2 = "D1";
                        break;
                    case "D":
                        midTooth1 = "D1";
                        midTooth2 = "C1";
                        break;
                }
                // If the end is not in the partner area, e.g. "A3" to "C2", nothing is drawn,
                // beginBtn is kept, and false is returned.
                if (midTooth2.Substring(0, 1) != pre2)
                {
                    return false;
                }

                // If either side of the split starts at tooth 1 itself, there is no span to draw
                // on that side.
                if (beginBtn != midTooth1)
                {
                    DrawLp(beginBtn, midTooth1, Add);
                }
                if (midTooth2 != endBtn)
                {
                    DrawLp(midTooth2, endBtn, Add);
                }

                lgKq(pre1, Add, midTooth2);
            }


            // Records the span start with its end when adding, or drops it when removing. An
            // already recorded start is not overwritten.
            if (myLge != null)
            {
                if (!myLge.Contains(beginBtn) && Add == 1)
                {
                    myLge.Add(beginBtn, endBtn);
                }
                else if (myLge.Contains(beginBtn) && Add == 0)
                {
                    myLge.Remove(beginBtn);
                }
            }

            beginBtn = "";
            return true;
        }

        private void lgKq(string Pre, int Add, string toTooth)
        {
            // Areas A and B share the LqAB midline line, and C and D share LqCD.
            string lid = "";
            if (Pre == "A" || Pre == "B")
            {
                lid = "LqAB";
            }
            else
            {
                lid = "LqCD";
            }

            // "LqAB".Substring(2, 2) gives "AB", so kqFlag holds one state per midline pair; it is
            // passed to the view model together with the current JtValue.
            kqFlag[lid.Substring(2, 2)] = Add;
            myvm.SetkqFlag(kqFlag, JtValue);


            Line myLine = ControlsSearchHelper.GetChildObject<Line>(this, lid);
            if (myLine != null)
            {
                if (Add == 1)
                {
                    myLine.Visibility = Visibility.Visible;
                }
                else
                {
                    myLine.Visibility = Visibility.Hidden;
                }
            }
            var TXpic = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + Pre + "1");
            // On removal, tooth 1's connector on this side is hidden even when toTooth is empty.
            if (Add == 0)
            {
                if (TXpic.Visibility != Visibility.Hidden)
                {
                    TXpic.Visibility = Visibility.Hidden;
                }
            }


            // An empty toTooth means only the midline state changes; there is no partner connector
            // to show.
            if (toTooth == "")
            {
                return;
            }
            Image TXpic2 = ControlsSearchHelper.GetChildObject<Image>(this, "Lq" + toTooth);
            if (Add == 1)
            {
                if (TXpic.Visibility != Visibility.Visible)
                {
                    TXpic.Visibility = Visibility.Visible;
                }
                if (TXpic2.Visibility != Visibility.Visible)
                {
                    TXpic2.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Reads exactly one digit after the area letter, so keys are two characters. Reversed
        /// input is swapped, e.g. "A5" to "A2" runs 2..5. Each tooth gets its image, a line to the
        /// next tooth, and a myLgs entry holding the overall beginBtn.
        /// </summary>
        private bool DrawLp(string bBtn, string eBtn, int Add)
        {
            if (bBtn == null)
            {
                return false;
            }
            string pre = bBtn.Substring(0, 1);
            int beginNum = int.Parse(bBtn.Substring(1, 1));
            int endNum = int.Parse(eBtn.Substring(1, 1));
            var ykk = endNum - beginNum;
            // Equal end points force Add to 0, so a one-tooth range is drawn as a removal.
            if (endNum - beginNum == 0)
            {
                Add = 0;
            }

            if (ykk < 0)
            {
                beginNum = endNum;
                endNum = int.Parse(bBtn.Substring(1, 1));
            }


            for (int i = beginNum; i <= endNum; i++)
            {
                lgTooth(pre + i.ToString(), Add);

                if (i < endNum)
                {
                    DrawLine(pre + i.ToString(), pre + (1 + i).ToString(), Add);
                }
                if (Add == 0)
                {
                    if (myLgs != null && myLgs.Contains(pre + i.ToString()))
                    {
                        myLgs.Remove(pre + i.ToString());
                    }
                }
                else
                {
                    if (myLgs != null && !myLgs.Contains(pre + i.ToString()))
                    {
                        myLgs.Add(pre + i.ToString(),beginBtn);
                    }
                }
            }
            return true;
        }



        private bool DealJt(string pre, string jtName, int jtFirst)
        {
            // A one-character name is a single tooth, e.g. "4", and a three-character name is a
            // range, e.g. "3-5". Other lengths draw nothing and still return true.
            int Len = jtName.Length;
            if (Len == 1)
            {
                // If the same tooth is already the pending start with LgValue "1", it is left
                // alone.
                if (beginBtn == pre + jtName && LgValue == "1")
                    return true;
                else
                {
                    LgValue = "0";
                    Image curbtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + pre + jtName);
                    DrawTooth(curbtn, null);
                }
            }
            if (Len == 3 && JtValue == "0")
            {
                ArrayList mytemp = FunctionHelp.f_split(jtName, "-");
                Image curbtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + pre + mytemp[0].ToString());

                // jtFirst 0 first redraws the range's starting tooth on its own before the whole
                // span is drawn.
                if (jtFirst == 0)
                {
                    if (curbtn != null)
                    {
                        LgValue = "0";
                        DrawTooth(curbtn, null);
                    }
                }

                LgValue = "1";
                beginBtn = pre + mytemp[0].ToString();
                endBtn = pre + mytemp[1].ToString();
                DrawLg(1);

            }
            return true;
        }


        /// <summary>
        /// Compares two lists and returns [de, dv, de2]. de is the first differing index, or -1 if
        /// there is none. dv is the last differing old index found from the end: -2 when the old
        /// entry was a range starting with the new item, and -3 when the old list was empty. de2 is
        /// the new count minus the number of trailing positions checked.
        /// </summary>
        private ArrayList GetDiff(ArrayList oldA, ArrayList newA)
        {
            int i;
            int de, dv, de2;
            int min;
            int j = 0;
            // An empty old list sets j to 1, so e.g. a new list ["5"] returns [0, -3, 0].
            if (oldA.Count == 0)
            {
                de = 0;
                dv = -3;
                j = 1;
            }
            else
            {
                de = -1;
                dv = -1;
            }
            if (newA.Count == 0)
            {
                de = -1;
            }
            else
            {
                if (oldA.Count != 0)
                {
                    if (newA.Count < oldA.Count)
                    {
                        min = newA.Count;
                    }
                    else
                    {
                        min = oldA.Count;
                    }
                    for (i = 0; i < min; i++)
                    {
                        if (i == newA.Count)
                        {
                            break;
                        }
                        if (oldA[i].ToString() != newA[i].ToString())
                        {
                            if (oldA[i].ToString().IndexOf("-") > 0 && FunctionHelp.f_split(oldA[i].ToString(), "-")[0].ToString() == newA[i].ToString())
                            {
                                dv = -2;
                            }
                            de = i;
                            break;
                        }
                    }

                    // Example: old ["1","2","3"] and new ["1","4","3"] give de = 1. The backward
                    // scan matches "3", then finds "2" ≠ "4" at i = 1 with j = 2. The result is
                    // [1, 1, 1].
                    if (de != -1 && dv != -2)
                    {
                        for (i = oldA.Count - 1; i >= 0; i--)
                        {
                            j++;

                            // Stops once the backward scan runs past the start of the new list.
                            // Since j is at least 1 by this point, the second test cannot be true.
                            if (newA.Count - j < 0 || newA.Count - j == newA.Count)
                            {
                                break;
                            }
                            if (oldA[i].ToString() != newA[newA.Count - j].ToString())
                            {
                                dv = i;
                                break;
                            }
                        }
                    }

                }
            }


            // If no difference was found, e.g. old ["1","2"] and new ["1","2","3"], j stays 0 and
            // the result is [-1, -1, 3].
            de2 = newA.Count - j;


            return new ArrayList() { de, dv, de2 };
        }

        /// <summary>
        /// Finds tooth 1 of the partner area. If myTooth has an entry at that position, the midline
        /// link is drawn as added; the return value says whether it was found.
        /// </summary>
        private bool checkAreaLg(string pre)
        {
            string Left_pre = "";
            switch (pre)
            {
                case "A":
                    Left_pre = "B1";
                    break;
                case "B":
                    Left_pre = "A1";
                    break;
                case "C":
                    Left_pre = "D1";
                    break;
                case "D":
                    Left_pre = "C1";
                    break;
            }
            bool has = myTooth.FindFirst(item => item.pos == Left_pre) != null ? true : false;
            if (has)
            {
                lgKq(pre, 1, Left_pre);
            }
            return has;
        }
        private bool DelAdd(string Pre, string myVal, int Add)
        {
            // The view model is notified before drawing, so a range rejected by DrawLg has already
            // been passed to CollectMate.
            CollectMat(Pre, myVal, Add);
            if (Add == 0)
            {
                // Ranges are split on "-" into start and end keys and drawn or removed as spans. A
                // single tooth is redrawn through DrawTooth in both the add and remove branches.
                if (myVal.IndexOf("-") > 0)
                {
                    ArrayList mytemp = FunctionHelp.f_split(myVal, "-");
                    beginBtn = Pre + mytemp[0].ToString();
                    endBtn = Pre + mytemp[1].ToString();
                    DrawLg(0);

                }
                else
                {
                    Image curbtn = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + Pre + myVal);
                    DrawTooth(curbtn, null);
                }
            }
            else
            {
                if (myVal.IndexOf("-") > 0)
                {
                    ArrayList mytemp = FunctionHelp.f_split(myVal, "-");
                    beginBtn = Pre + mytemp[0].ToString();
                    endBtn = Pre + mytemp[1].ToString();
                    bool Flag = DrawLg(1);
                    if (!Flag)
                    {
                        return false;
                    }
                }
                else
                {
                    Image curbtn1 = ControlsSearchHelper.GetChildObject<Image>(this, "Btn" + Pre + myVal);
                    DrawTooth(curbtn1, null);

                }
            }
            return true;
        }

        private void checkJt(object sender, TextCompositionEventArgs e)
        {
            // The leading "-" in the class is literal, so typing allows the hyphen, digits 1–8,
            // commas and whitespace. When JtValue is "1" the hyphen is also rejected, and Handled
            // = true blocks the character.
            Regex re = new Regex(@"[^-1-8,\s]");
            if (this.JtValue == "1")
            {
                re = new Regex(@"[^1-8,\s]");
            }
            e.Handled = re.IsMatch(e.Text);
        }
        private bool CollectMat(string Pre, string myVal, int Add)
        {
            if (Add == 0)
            {
                // The area letter is added to both ends of a range, e.g. Pre "A" and "3-5" give
                // "A3-A5". The two branches differ only in the first argument, 0 or 1.
                myvm.CollectMate(0, this.JtValue, "0", Pre + myVal.Replace("-", "-" + Pre), "", "", "");
            }
            else
            {
                myvm.CollectMate(1, this.JtValue, "0", Pre + myVal.Replace("-", "-" + Pre), "", "", "");
            }

            return true;
        }




        private void OnExit(object sender, RoutedEventArgs e)
        {
            // The view model's Loading is set before the window closes.
            myvm.Loading = 1;
            this.Close();
        }
        private void ListBind()
        {
            // Setting the source to null first forces the lists to rebind even when the view model
            // returns the same collection instances.
            listJt.ItemsSource = null;
            listJt.ItemsSource = myvm.Jt1Mate;

            listMt.ItemsSource = null;
            listMt.ItemsSource = myvm.Jt0Mate;

        }
 

   
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            FunctionHelp.SetCenter(this);
        }


        //下载加工单
        private void DownGrid(object sender, RoutedEventArgs e)
        {
            // The suggested file name is the patient name plus ".png"; an empty result skips the
            // download.
            string outName = FunctionHelp.DownGet(myvm.OrderUpdate.patient_name + ".png");
            
            if (outName != "") {

                FunctionHelp.DownFull(this.printGrid, outName);
            }
        }

        //打印加工单
        private void OnPrintGrid(object sender, RoutedEventArgs e)
        {
            // Sends the whole printGrid to FunctionHelp.PrintFull, unlike the timed dialog in
            // theout.
            FunctionHelp.PrintFull(this.printGrid);
        }


    }
}
